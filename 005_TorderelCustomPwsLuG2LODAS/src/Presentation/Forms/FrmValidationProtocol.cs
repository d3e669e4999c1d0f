/*
 * "Prüfprotokoll" > "Öffnen": lists the stored take-over protocols (one per advisor and client in
 * LuG_tbl_Warnhinweise) and opens the chosen one in FrmDatenuebernahmeprotokoll.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;

namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms
{
    public class FrmValidationProtocol : Form
    {
        private readonly DataGridView dgvProtokolle;

        public FrmValidationProtocol()
        {
            Text = "Prüfprotokolle";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 300);

            dgvProtokolle = new DataGridView
            {
                Location = new Point(10, 10),
                Size = new Size(400, 240),
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            dgvProtokolle.DataSource = new LuGToLodasDbRepository().GetDataTable(
                "SELECT Beraternummer, Mandantennummer FROM TORDEREL.LuG_tbl_Warnhinweise ORDER BY Beraternummer, Mandantennummer");
            dgvProtokolle.CellDoubleClick += (sender, e) => OpenSelected();

            var btnOeffnen = new Button { Text = "Öffnen", Location = new Point(250, 262) };
            btnOeffnen.Click += (sender, e) => OpenSelected();
            var btnSchliessen = new Button { Text = "Schließen", Location = new Point(335, 262), DialogResult = DialogResult.Cancel };

            Controls.Add(dgvProtokolle);
            Controls.Add(btnOeffnen);
            Controls.Add(btnSchliessen);
            CancelButton = btnSchliessen;
        }

        /// <summary>Opens the protocol of the selected advisor and client.</summary>
        private void OpenSelected()
        {
            if (dgvProtokolle.CurrentRow == null)
            {
                return;
            }
            var berater = Convert.ToInt32(dgvProtokolle.CurrentRow.Cells["Beraternummer"].Value);
            var mandant = Convert.ToInt32(dgvProtokolle.CurrentRow.Cells["Mandantennummer"].Value);
            using (var frm = new FrmDatenuebernahmeprotokoll(berater, mandant))
            {
                frm.ShowDialog(this);
            }
        }
    }
}
