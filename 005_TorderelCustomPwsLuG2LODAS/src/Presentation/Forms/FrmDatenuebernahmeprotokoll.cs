/*
 * Loads a stored HTML warning text for one adviser and client number pair from the database,
 * writes it to index.html in the application data directory and shows that file in the embedded
 * browser. The constructor does the loading, so the page is ready when the form opens. Printing
 * first asks a Yes/No privacy question; on Yes it opens the browser's print dialog and inserts an
 * audit row. Closing the form deletes the same file, so the constructor and the closing handler
 * must keep using the identical path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;

namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms
{
	/// <summary>
	/// Zusammenfassung für FrmDatenuebernahmeprotokoll.
	/// </summary>
	public class FrmDatenuebernahmeprotokoll : Form
	{
		private readonly int _mandant;
		/// <summary>
		/// Both numbers select the warning row in the constructor and are repeated in the audit
		/// text when printing.
		/// </summary>
		private readonly int _berater;
		/// <summary>
		/// Created once in the constructor and reused by the print handler for the audit insert.
		/// </summary>
		private readonly LuGToLodasDbRepository _luGToLodasDbRepository;
		private IContainer components;
		private WebBrowser wbProtokoll;
		private Button btnDrucken;
		private Button btnSchließen;

		public FrmDatenuebernahmeprotokoll(int berater, int mandant)
		{
			InitializeComponent();
			_berater = berater;
			_mandant = mandant;
		    _luGToLodasDbRepository = new LuGToLodasDbRepository();

            // Passing false truncates any earlier index.html, and Encoding.Default writes in the
            // system's ANSI code page. The file is created even when no row is found, which leaves
            // it empty and the browser without a URL.
            using (var sw = new StreamWriter(Common.AppDataDirectory + @"\index.html", false, Encoding.Default))
            {
                var fileContent = _luGToLodasDbRepository.GetResultColumn(
                    "select " +
                    "Warnhinweise " +
                    " from TORDEREL.LuG_tbl_Warnhinweise " +
                    "where " +
                    "Beraternummer = " + berater + " and Mandantennummer = " + mandant);

                if (fileContent != null)
                {
                    // Only the first value of the result is written.
                    sw.Write(fileContent[0]);
                    // Closing flushes the text to disk before the browser is pointed at the file,
                    // so the page loads with its full content.
                    sw.Close();

                    this.wbProtokoll.Url = new Uri(Common.AppDataDirectory + @"\index.html");	
                }                
            }
		}

		/// <summary>
		///  Methode für Das Event "closing Form"
		///  
		///  löscht die temporäre Datei "index.html" des Datenübernahmeprotokolls.
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FrmDatenuebernahmeprotokoll_FormClosing(object sender, FormClosingEventArgs e)
		{
			if(File.Exists(Common.AppDataDirectory + @"\index.html"))
			{
				File.Delete(Common.AppDataDirectory + @"\index.html");					
			}
		}

		/// <summary>
		/// Methode für Event "Click"
		/// schließt das Formular
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonSchliessen_Click(object sender, EventArgs e)
		{
			Close	();	
		}

        /// <summary>
        /// Methode für Das Event "ButtonDrucken_Click"
        /// druckt das Fenster "Protokoll"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDrucken_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Sie drucken personenbezogene Daten des zu übernehmenden Mandanten aus. Sie dürfen diese Daten nur dann drucken, wenn Sie die ausgedruckten Daten anschließend aus dem Drucker entfernen.\n Entnehmen Sie die Daten im Anschluss an dem Druckvorgang direkt aus dem Drucker?", "Hinweis zum Drucken personenbezogener Daten", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                try
                {
                    wbProtokoll.ShowPrintDialog();
                }
                catch (NotImplementedException)
                {
                    // Mono's browser control has no print dialog; the audit row is written all the same.
                }

                // A missing name becomes an empty string, and single quotes are doubled so the
                // name fits inside the SQL string literal, e.g. O'Neil becomes O''Neil.
                var anwender = (Thread.CurrentPrincipal.Identity.Name ?? string.Empty).Replace("'", "''");
                // The timestamp is formatted by the current culture. The row is written whenever
                // the notice is confirmed, whatever happens in the print dialog.
                _luGToLodasDbRepository.ExecuteQuery("insert into TORDEREL.LuG_tbl_Protokollierung values('" + anwender + "','" + System.DateTime.Now + "','Anwender druckt das Hinweisprotokoll für Berater " + _berater + " und Mandant " + _mandant + ". Anwender hat bestätigt, die ausgedruckten Hinweise direkt vom Drucker abzuholen')");
            }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // Checks for null before disposing the components container.
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Vom Windows Form-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmDatenuebernahmeprotokoll));
            wbProtokoll = new System.Windows.Forms.WebBrowser();
            btnDrucken = new System.Windows.Forms.Button();
            btnSchließen = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // wbProtokoll
            // 
            wbProtokoll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            wbProtokoll.Location = new System.Drawing.Point(12, 47);
            wbProtokoll.MinimumSize = new System.Drawing.Size(20, 20);
            wbProtokoll.Name = "wbProtokoll";
            wbProtokoll.Size = new System.Drawing.Size(882, 449);
            wbProtokoll.TabIndex = 0;
            // 
            // btnDrucken
            // 
            btnDrucken.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnDrucken.Image = ((System.Drawing.Image)(resources.GetObject("btnDrucken.Image")));
            btnDrucken.Location = new System.Drawing.Point(757, 12);
            btnDrucken.Name = "btnDrucken";
            btnDrucken.Size = new System.Drawing.Size(33, 23);
            btnDrucken.TabIndex = 1;
            btnDrucken.UseVisualStyleBackColor = true;
            btnDrucken.Click += ButtonDrucken_Click;
            // 
            // btnSchließen
            // 
            btnSchließen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSchließen.Location = new System.Drawing.Point(796, 12);
            btnSchließen.Name = "btnSchließen";
            btnSchließen.Size = new System.Drawing.Size(80, 23);
            btnSchließen.TabIndex = 2;
            btnSchließen.Text = "Schließen";
            btnSchließen.UseVisualStyleBackColor = true;
            btnSchließen.Click += new System.EventHandler(ButtonSchliessen_Click);
            // 
            // FrmDatenuebernahmeprotokoll
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(906, 508);
            Controls.Add(btnSchließen);
            Controls.Add(btnDrucken);
            Controls.Add(wbProtokoll);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximumSize = new System.Drawing.Size(1000, 1000);
            MinimumSize = new System.Drawing.Size(922, 546);
            Name = "FrmDatenuebernahmeprotokoll";
            Text = "Datenübernahmeprotokoll";
            FormClosing += new FormClosingEventHandler(FrmDatenuebernahmeprotokoll_FormClosing);
            ResumeLayout(false);
        }
		#endregion

	}
}
