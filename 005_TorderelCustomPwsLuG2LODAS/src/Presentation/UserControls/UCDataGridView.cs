/*
 * Extends the grid so that each editing control it hosts, and every control nested in one, reports
 * key presses, key downs, focus and mouse clicks back to the grid. Subscriptions follow controls
 * as they are added or removed at any depth. Typed characters go to a shared validator with the
 * current column. F1 opens one shared help window for that column. While the grid shows the help
 * cursor, a click or a repeated focus sends F1 itself.
 */
using Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.UserControls
{
    public class UCDataGridView : DataGridView
    {
        #region class instance variables

        /// <summary>
        /// Column index recorded at the last focus of a hosted control; it starts at 0, so a first
        /// focus in column 0 counts as the same column.
        /// </summary>
        private int iCurrentCell = 0;
        private System.ComponentModel.IContainer components = null;
        #endregion
        #region constructor
        public UCDataGridView()
        {
            InitializeComponent();
        }
        #endregion

        #region event subscription
        /// <summary>
        /// Hosted editing controls arrive here, so each one's whole subtree is hooked before the
        /// base handler runs; OnControlRemoved unhooks it the same way.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            SubscribeEvents(e.Control);
            base.OnControlAdded(e);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            UnsubscribeEvents(e.Control);
            base.OnControlRemoved(e);
        }

        /// <summary>
        /// A control added inside an already hooked control gets the same handlers, which keeps
        /// nested controls covered at any depth.
        /// </summary>
        private void Control_ControlAdded(object sender, ControlEventArgs e)
        {
            SubscribeEvents(e.Control);
        }

        private void Control_ControlRemoved(object sender, ControlEventArgs e)
        {
            UnsubscribeEvents(e.Control);
        }
        #endregion
        #region subscribe and unsubscribe events
        /// <summary>
        /// subscribe events for the hosted control and all child controls
        /// </summary>
        /// <param name="control">control to subscribe events for</param>
        private void SubscribeEvents(Control control)
        {
            // add any events here
            control.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Control_KeyPress);
            control.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // Subscribe to the controlAdded and ControlRemoved default events to
            // manage controls added after the initial Add.
            control.ControlAdded += new ControlEventHandler(Control_ControlAdded);
            control.ControlRemoved += new ControlEventHandler(Control_ControlRemoved);

            // Subscribe to the GotFocus and MouseClick to trigger the help while the help cursor is active
            control.GotFocus += new EventHandler(control_GotFocus);
            control.MouseClick += new MouseEventHandler(control_MouseClick);

            // A control hooked twice would get each handler twice, because += does not check for
            // duplicates.
            foreach (Control childControl in control.Controls)
            {
                SubscribeEvents(childControl);
            }
        }


        /// <summary>
        /// Help fires on focus only if the current column equals the one recorded at the previous
        /// focus; a change of column just records it. Example: focusing column 1, then column 2,
        /// sends nothing and stores 2; focusing column 2 again with the help cursor sends F1.
        /// </summary>
        void control_GotFocus(object sender, EventArgs e)
        {
            if (iCurrentCell == this.CurrentCell.ColumnIndex)
            {
                if (this.Cursor == Cursors.Help)
                {
                    // SendKeys posts F1 to the focused control, which raises KeyDown on a hooked
                    // control and so reaches Control_KeyDown.
                    SendKeys.Send("{F1}");
                }
            }
            else
            {
                iCurrentCell = this.CurrentCell.ColumnIndex;
            }
        }
        /// <summary>
        /// Unlike focus, a click sends F1 whenever the help cursor shows, whatever the column.
        /// </summary>
        void control_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.Cursor == Cursors.Help)
            {
                SendKeys.Send("{F1}");
            }
        }
        /// <summary>
        /// unsubscribe events for the hosted control and all child controls
        /// </summary>
        /// <param name="control">control to unsubscribe events from</param>
        private void UnsubscribeEvents(Control control)
        {
            // remove any events here
            control.KeyPress -= new System.Windows.Forms.KeyPressEventHandler(this.Control_KeyPress);
            // Removing a newly created delegate works because delegates to the same method on the
            // same instance compare equal.
            control.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // Unsubscribe from the controlAdded and ControlRemoved default events.
            control.ControlAdded -= new ControlEventHandler(Control_ControlAdded);
            control.ControlRemoved -= new ControlEventHandler(Control_ControlRemoved);
            
          
            control.GotFocus -= new EventHandler(control_GotFocus);
            control.MouseClick -= new MouseEventHandler(control_MouseClick);

            foreach (Control childControl in control.Controls)
            {
                UnsubscribeEvents(childControl);
            }
        }
        #endregion
        #region event handlers
        private void Control_KeyPress(object sender, KeyPressEventArgs e)
        {
            // When the data source's string form is exactly "GridTable", only the key event is
            // passed; otherwise the column index and the cell's edited text are passed too.
            if (this.DataSource != null && this.DataSource.ToString() == "GridTable")
            {
                Torderel.Custom.Pws.LuG2LODAS.Presentation.ControlsValidator.DataGridViewColumn_KeyPress(e);
            }
            else
            {
                Torderel.Custom.Pws.LuG2LODAS.Presentation.ControlsValidator.DataGridViewColumn_KeyPress(this.CurrentCell.ColumnIndex, e, this.CurrentCell.EditedFormattedValue.ToString());
            }
        }
        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                // Help opens only when the data source is null or its string form is not
                // "GridTable".
                if (this.DataSource == null || this.DataSource.ToString() != "GridTable")
                {
                    string strType = "";
                    string strText = "";
                    // Only columns 0, 1, 2 and 5 have texts; any other column opens the window
                    // with an empty title and body.
                    switch (this.CurrentCell.ColumnIndex)
                    {
                        case 0:
                            strType = "Beraternummer (Eingabefeld)";
                            strText = "Hier geben Sie die Beraternummer ein, unter der Sie die Daten übernehmen möchten. Eine Eingabe ist zwingend erforderlich.";
                            break;
                        case 1:
                            strType = "Mandantennummer (Sicherung)(Eingabefeld)";
                            strText = "Hier geben Sie die Mandantennummer ein, unter der der zu übernehmende Mandant im RZ gespeichert ist.\nBei einem Übertrag geben Sie Ihre Mandantennummer vom Mandantenübertragungsbeleg ein. Nutzen Sie Lohn und Gehalt und stellen auf LODAS um, geben Sie die Lohn und Gehalt Mandantennummer ein.";
                            break;
                        case 2:
                            strType = "Mandantennummer (LODAS)(Eingabefeld)";
                            strText = "Falls Sie den Mandanten in LODAS unter einer neuen Nummer verwalten möchten, dann geben Sie hier die neue Mandantennummer ein.\nWenn Sie in dieses Feld nichts eingeben, werden die Daten für Mandanten-Nr. (Sicherung) aufbereitet und eingespielt.";
                            break;
                        case 5:
                            strType = "Abrechnung ab (MM/JJJJ)";
                            strText = "Hier geben Sie den Monat (MM/JJJJ) ein, ab dem Sie den Mandanten zum ersten Mal mit LODAS abrechnen möchten.";
                            break;
                    }

                    // Common.DirectHelp holds the single open help window, so pressing F1 twice
                    // closes the first window and leaves one.
                    if (Common.DirectHelp != null) 
                        Common.DirectHelp.Close();
                    Common.DirectHelp = new Forms.DirectHelp(strType, strText);
                    Common.DirectHelp.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen ;
                    Common.DirectHelp.Show();
                    // Leaving help mode here stops the next click or focus from sending F1 again.
                    CursorReset();
                }
            }
            // Escape leaves help mode without opening a window.
            if (e.KeyCode == Keys.Escape)
            {
                CursorReset();
            }
        }
        #endregion
        /// <summary>
        /// The focus and click handlers test only the grid's own cursor; the grandparent's cursor
        /// is reset as well.
        /// </summary>
        private void CursorReset()
        {
            this.Cursor = Cursors.Default;
            this.Parent.Parent.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Rows cannot be added, deleted or resized, only one cell is selected, and editing starts
        /// on entering a cell, which creates the editing controls hooked above.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();

            // UCDataGridView
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.AllowUserToResizeColumns = false;
            this.AllowUserToResizeRows = false;
            this.BackgroundColor = System.Drawing.SystemColors.Window;
            this.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.MultiSelect = false;
            this.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;


            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #region Dispose
        /// <summary>
        /// components is never assigned in this class, so only the base disposal does work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
