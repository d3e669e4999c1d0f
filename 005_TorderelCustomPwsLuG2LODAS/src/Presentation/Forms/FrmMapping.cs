/*
 * The mapping dialog of one client: shows the client and its five mapping grids (health
 * insurers, wage types, net pay items, pension contracts, other wage types) as
 * TemplateDataRepository gives them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;

namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms
{
    public class FrmMapping : Form
    {
        private readonly MetaData _metaData;
        private readonly TemplateDataRepository _templateDataRepository = new TemplateDataRepository();
        private readonly TabControl tabGrids;
        private readonly Label lblMandant;

        private SqlCommand _selectKK, _selectLA, _selectNBA, _selectBAV, _selectSonstigeLA;
        private SqlCommand _updateKK, _updateLA, _updateNBA, _updateBAV, _updateSonstigeLA;

        public FrmMapping(MetaData metaData)
        {
            _metaData = metaData;

            Text = "TORDEREL Datenübernahme nach LODAS - Zuordnung";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(820, 560);

            lblMandant = new Label
            {
                Location = new Point(10, 10),
                Size = new Size(800, 20),
                Text = $"Berater {metaData.BeraterLODAS}, Mandant {metaData.MandantLODAS}"
            };
            tabGrids = new TabControl { Location = new Point(10, 40), Size = new Size(800, 470) };
            var btnAbbrechen = new Button { Text = "Abbrechen", Location = new Point(715, 522), DialogResult = DialogResult.Cancel };

            Controls.Add(lblMandant);
            Controls.Add(tabGrids);
            Controls.Add(btnAbbrechen);
            CancelButton = btnAbbrechen;

            LoadGrids();
        }

        /// <summary>
        /// Fills the five map tables of the client and shows each in its own tab.
        /// </summary>
        private void LoadGrids()
        {
            var result = _templateDataRepository.GetLuGTemplateTables(_metaData.MandantLuG, _metaData.BeraterLuG,
                ref _selectKK, ref _selectLA, ref _selectNBA, ref _selectBAV, ref _selectSonstigeLA,
                ref _updateKK, ref _updateLA, ref _updateNBA, ref _updateBAV, ref _updateSonstigeLA);
            if (!result.OpSucceeded)
            {
                LoggingService.Log(LogLevelEnum.Error, "FrmMapping: GetLuGTemplateTables failed : " + result.ErrorMessage);
            }
            AddGrid("Krankenkassen", _selectKK);
            AddGrid("Lohnarten", _selectLA);
            AddGrid("Nettobe-/abzüge", _selectNBA);
            AddGrid("bAV", _selectBAV);
            AddGrid("sonstige Lohnarten", _selectSonstigeLA);
        }

        private void AddGrid(string title, SqlCommand select)
        {
            var table = new DataTable(title);
            if (select != null)
            {
                new SqlDataAdapter(select).Fill(table);
            }
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                DataSource = table,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false
            };
            var page = new TabPage(title);
            page.Controls.Add(grid);
            tabGrids.TabPages.Add(page);
        }
    }
}
