/*
 * Builds per-client mapping tables and works with the grid data and saved templates that go with
 * them. GetLuGTemplateTables empties each mapping table and refills it from a list view filtered
 * by mandant and berater, with a truncate followed by INSERT ... SELECT. It then hands back a
 * select and update SqlCommand pair for each table, all on one shared connection, with update
 * parameters bound to the select's column aliases. LoadTemplateDataTable and SaveTemplate read and
 * write grid rows through a caller's SqlDataAdapter. Other SQL comes from XmlQueryProvider, looked
 * up by tag and filled from MetaData, which CheckIfTemplateExists and
 * DeleteFromSpeicherungTemplateTables also use.
 */
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Torderel.Custom.Pws.LuG2LODAS.Business
{
    /// <summary>
    /// Keeps one XmlQueryProvider and one LuGToLodasDbRepository for its lifetime, while the
    /// private ExecuteQuery helper creates a fresh repository on every call.
    /// </summary>
    public class TemplateDataRepository
    {
        private readonly XmlQueryProvider _xmlQueryProvider;
        private readonly LuGToLodasDbRepository _luGToLodasDbRepository;

        #region private const

        /// <summary>
        /// These are the target tables that GetLuGTemplateTables truncates and refills. The select
        /// and update commands it returns read and write these same names.
        /// </summary>
        private const string KKMapTable = "TORDEREL.LuG_map_KK";
        private const string LAMapTable = "TORDEREL.LuG_map_LA";
        private const string NBAMapTable = "TORDEREL.LuG_map_NBA";
        private const string BAVMapTable = "TORDEREL.LuG_map_BAV";
        private const string LASonstigeMapTable = "TORDEREL.LuG_map_LAsonstige";
        /// <summary>
        /// The column lists become the INSERT target list in UpdateTemplateTable, so they must line
        /// up position by position with the columns of the SELECT that feeds them. The LA, NBA and
        /// BAV queries reuse the same constant on both sides, and the KK query spells out the
        /// identical list.
        /// </summary>
        private const string KKTableColumns =
            "LuGBerater, LuGMandant, KK_Betriebsnummer, KK_Gesch_stellen_Nr, KK_Art, KK_Name, KK_GS_Name, KK_GF, KK_Beitragskontonummer, Zahlungsart, KK_Konto, KK_BLZ, KK_Bankname, KK_IBAN, KK_BIC, KK_IBANkorrekt, UmlageArt, VW, VB ";
        private const string LATableColumns = "LuGBerater, LuGMandant, LuGLANummer, LuGLAName";
        private const string NBATableColumns = "LuGBerater, LuGMandant, LuGNBANummer, LuGNBAName";
        private const string BAVTableColumns = "LuGBerater, LuGMandant, BAVName, Vertragsart ";

        #endregion

        #region Constructor

        public TemplateDataRepository()
        {
            _xmlQueryProvider = new XmlQueryProvider();
            _luGToLodasDbRepository = new LuGToLodasDbRepository();
        }
        #endregion

        /// <summary>
        /// This method loads the grid rows for the requested template 
        /// and returns a Datatable
        /// </summary>
        /// <param name="sqlDataAdapter"></param>
        /// <param name="templateTag"></param>
        /// <param name="metaData"></param>
        /// <returns></returns>
        public DataTable LoadTemplateDataTable(
            SqlDataAdapter sqlDataAdapter, string templateTag,
            MetaData metaData)
        {
            try
            {
                // The query for templateTag, filled in from metaData, is run once only to check
                // that it executes. A failure is logged and raised as an Exception, and the catch
                // below logs it a second time and rethrows it. The rows that reach the grid come
                // from the adapter's own SelectCommand at Fill.
                _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, templateTag, metaData, out var sbSqlSelect);

                var dbResult = _luGToLodasDbRepository.ExecuteQuery(sbSqlSelect.ToString());
                if (dbResult.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error, dbResult.ErrorMessage);
                    throw new Exception(dbResult.ErrorMessage);
                }
                
                // Creating a SqlCommandBuilder on the adapter registers it, so a later Update on
                // this adapter can get INSERT, UPDATE and DELETE commands generated for any
                // command the adapter does not already have.
                var sqlCmdBuilder = new SqlCommandBuilder(sqlDataAdapter);
                var gridViewDataTable = new DataTable {TableName = "GridTable"};

                // Fill opens and closes the adapter's connection if it is closed and creates
                // columns named after the select's aliases, so these aliases become the grid
                // column names.
                sqlDataAdapter.Fill(gridViewDataTable);

                return gridViewDataTable;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "LoadTemplateDataTable(...) failed : " + e.Message);
                // The bare throw keeps the original stack trace for the caller after the failure
                // has been logged.
                throw;
            }

        }

        /// <summary>
        /// This method checks if a template exists for a Template tag
        /// </summary>
        /// <param name="templateSelectTag"></param>
        /// <returns></returns>
        public bool CheckIfTemplateExists(string templateSelectTag)
        {
            try
            {
                // Null is passed for metaData, so only the tag selects the query.
                _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, templateSelectTag, null, out var sbSqlSelect);

                var dt = _luGToLodasDbRepository.GetDataTable(sbSqlSelect.ToString());

                // Returns true only when the query gives at least one row. A null table, zero rows
                // or any exception all give false, so a failing query is reported the same way as
                // a missing template.
                return dt != null && dt.Rows.Count > 0;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "CheckIfTemplateExists(...) failed : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// This method saves the grid data to the table as per sqlDataAdapter and also executes the 
        /// queries for the save templates
        /// </summary>
        /// <param name="gridViewDataTable"></param>
        /// <param name="sqlDataAdapter"></param>
        /// <param name="templateTag"></param>
        /// <param name="metaData"></param>
        /// <returns></returns>
        public Result SaveTemplate(
            DataTable gridViewDataTable, SqlDataAdapter sqlDataAdapter, 
            string templateTag, MetaData metaData)
        {
            // Starts as a failed result with an empty message. Each step below replaces it, so the
            // final state comes from the last call plus the errMsg check after the block.
            var result = new Result(false, "");

            try
            {
                var errMsg = "";
                if (sqlDataAdapter != null)
                {
                    // The grid rows are written through the adapter's commands before the template
                    // queries are fetched and run, so those queries run against rows that are
                    // already updated.
                    sqlDataAdapter.Update(gridViewDataTable);

                    result = _xmlQueryProvider.GetTemplateSqlQueryFromXmlDoc(templateTag, metaData, out var sbSqlStr);

                    if (result.OpSucceeded == false)
                    {
                        return result;
                    }
                    
                    // When the provider succeeds but returns no query set, its result is returned
                    // as it is, without the errMsg handling below.
                    if (sbSqlStr == null)
                    {
                        //ReSharper disable once RedundantJumpStatement
                        return result;
                    }
                    else
                    {

                        // Every query runs even after an earlier one fails. Error messages are
                        // appended to errMsg in order, with no separator between them.
                        foreach (var sqlQuery in sbSqlStr)
                        {
                            result = _luGToLodasDbRepository.ExecuteQuery(sqlQuery.ToString());
                            if (result.OpSucceeded == false)
                            {
                               
                                errMsg = errMsg + result.ErrorMessage;
                            }
                        }
                    }
                }

                // This point is also reached when sqlDataAdapter is null. In that case nothing is
                // written, errMsg stays empty and the result is marked as succeeded.
                if (string.IsNullOrEmpty(errMsg))
                {
                    result.OpSucceeded = true;
                }
                else
                {
                    result.OpSucceeded = false;
                    result.ErrorMessage = errMsg;
                }
            }
            catch (Exception e)
            {
                // Exceptions from Update or from the queries are not rethrown. The message is
                // stored on the returned result instead.
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error, "FrmMapping.TemplateLoad(...) failed : " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// This method deletes all the temporaray save tables as per the meta data
        /// </summary>
        /// <param name="metaData"></param>
        public void DeleteFromSpeicherungTemplateTables(MetaData metaData)
        {
            try
            {
                var res = new Result();

                // The five delete tags run in a fixed order: KK, LA, NBA, BAV, then LAsonstige. A
                // failed delete is only logged with a message naming its table, and the next
                // delete still runs. Only an exception stops the sequence.
                _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "delete_Speicherung_KK", metaData, out var sbSqlStr);

                res = _luGToLodasDbRepository.ExecuteQuery(sbSqlStr.ToString());

                if (res.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error,
                        "Die Tabelle Speicherung_KK konnte nicht gelöscht werden.");
                }

                _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "delete_Speicherung_LA", metaData, out sbSqlStr);

                res = _luGToLodasDbRepository.ExecuteQuery(sbSqlStr.ToString());
                if (res.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error,
                        "Die Tabelle Speicherung_LA konnte nicht gelöscht werden.");
                }

                _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "delete_Speicherung_NBA", metaData,
                    out sbSqlStr);

                res = _luGToLodasDbRepository.ExecuteQuery(sbSqlStr.ToString());
                if (res.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error,
                        "Die Tabelle Speicherung_NBA konnte nicht gelöscht werden.");
                }

                _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "delete_Speicherung_BAV", metaData, out sbSqlStr);

                res = _luGToLodasDbRepository.ExecuteQuery(sbSqlStr.ToString());
                if (res.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error,
                        "Die Tabelle Speicherung_BAV konnte nicht gelöscht werden.");
                }

                _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "delete_Speicherung_LAsonstige", metaData, out sbSqlStr);

                res = _luGToLodasDbRepository.ExecuteQuery(sbSqlStr.ToString());
                if (res.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error,
                        "Die Tabelle Speicherung_LAsonstige konnte nicht gelöscht werden.");
                }
            }
            catch (Exception e)
            {
                // An exception is written to the console and rethrown, so any deletes after the
                // failing one do not run.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// This method gets the Mapping template tables from LuG 
        /// using liste views and writes them in the mapping template tables as per LODAS database.
        /// After this the datatables are created to be used for the Mapping Grid Views
        /// </summary>
        /// <param name="mandant"></param>
        /// <param name="berater"></param>
        /// <param name="selectDTableCmdKK"></param>
        /// <param name="selectDTableCmdLA"></param>
        /// <param name="selectDTableCmdNBA"></param>
        /// <param name="selectDTableCmdBAV"></param>
        /// <param name="selectDTableCmdSonsigeLA"></param>
        /// <param name="updateDTableCmdKK"></param>
        /// <param name="updateDTableCmdLA"></param>
        /// <param name="updateDTableCmdNBA"></param>
        /// <param name="updateDTableCmdBAV"></param>
        /// <param name="updateDTableCmdSonstigeLA"></param>
        /// <returns></returns>
        public Result GetLuGTemplateTables(
            int mandant
            , int berater
            , ref SqlCommand selectDTableCmdKK
            , ref SqlCommand selectDTableCmdLA
            , ref SqlCommand selectDTableCmdNBA
            , ref SqlCommand selectDTableCmdBAV
            , ref SqlCommand selectDTableCmdSonsigeLA
            , ref SqlCommand updateDTableCmdKK
            , ref SqlCommand updateDTableCmdLA
            , ref SqlCommand updateDTableCmdNBA
            , ref SqlCommand updateDTableCmdBAV
            , ref SqlCommand updateDTableCmdSonstigeLA)
        {
            // The result stays failed unless every section completes. The early returns below hand
            // back this result without the failing step's error message.
            var result = new Result { OpSucceeded = false };

            // Every command returned through the ref parameters is bound to this one shared
            // connection.
            var connection = Common.AppWorkDb.Connection.Connection;

            // All ten commands are reset first. After an early return or an exception, every
            // section not yet reached therefore gives the caller null, while sections already
            // finished keep their commands.
            selectDTableCmdKK = null;
            selectDTableCmdLA = null;
            selectDTableCmdNBA = null;
            selectDTableCmdBAV = null;
            selectDTableCmdSonsigeLA = null;
            updateDTableCmdKK = null;
            updateDTableCmdLA = null;
            updateDTableCmdNBA = null;
            updateDTableCmdBAV = null;
            updateDTableCmdSonstigeLA = null;

            try
            {
                #region KK

                // Fuellen der KK Tabelle
                var selectStr = "SELECT LuGBerater, LuGMandant, KK_Betriebsnummer, KK_Gesch_stellen_Nr, KK_Art, KK_Name, KK_GS_Name, KK_GF, KK_Beitragskontonummer, Zahlungsart, KK_Konto, KK_BLZ, KK_Bankname, KK_IBAN, KK_BIC, KK_IBANkorrekt, UmlageArt, VW, VB " 
                                + "FROM         TORDEREL.LuG_qry_Map_KK_Liste " 
                                + "WHERE     (KK_Betriebsnummer <> 0 AND KK_Betriebsnummer IS NOT NULL) AND (KK_Gesch_stellen_Nr IS NOT NULL " 
                                + $"AND KK_Gesch_stellen_Nr <> 0) AND (LuGMandant = '{mandant}') AND (LuGBerater = '{berater}') "
                                + "ORDER BY LuGBerater, LuGMandant, KK_Betriebsnummer";
                // The mandant and berater values go into the filter as quoted literals. For
                // example, mandant 12 and berater 3456 give "LuGMandant = '12' AND LuGBerater =
                // '3456'". The view rows are copied into the KK table after it is truncated, and a
                // failed copy returns at once.
                if (!UpdateTemplateTable(KKMapTable, KKTableColumns, selectStr).OpSucceeded) { return result; }

                //Tabelle für KK-Auswahl   
                selectDTableCmdKK =
                    new SqlCommand(
                        "SELECT ID 'Nr.', KK_Betriebsnummer 'Betriebs-Nr. KK', KK_Gesch_stellen_Nr 'Geschäftsstelle', VB 'KK. f. Vers.bezug', KK_Name 'Bezeichnung',  LodasNummer 'KK-Nr. LODAS' " +
                        $"FROM {KKMapTable} ORDER BY LuGBerater, LuGMandant, KK_Betriebsnummer", connection);

                // A row is matched on ID plus the key columns shown in the grid, and only
                // LodasNummer is written. Each parameter's source column is a select alias, for
                // example @ID reads 'Nr.', so renaming an alias in the select needs the same
                // change here.
                updateDTableCmdKK =
                    new SqlCommand(
                        $"UPDATE {KKMapTable} SET LodasNummer = @LodasNummer  " +
                            "WHERE (ID = @ID AND KK_Gesch_stellen_Nr = @KK_Gesch_stellen_Nr AND KK_Betriebsnummer = @KK_Betriebsnummer and VB = @KK_VB)",
                        connection);
                // The parameters are matched by name, so their order here does not have to follow
                // the placeholders in the UPDATE text.
                updateDTableCmdKK.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
                updateDTableCmdKK.Parameters.Add("@KK_Betriebsnummer", SqlDbType.Int, 9, "Betriebs-Nr. KK");
                updateDTableCmdKK.Parameters.Add("@LodasNummer", SqlDbType.Int, 5, "KK-Nr. LODAS");
                updateDTableCmdKK.Parameters.Add("@KK_Gesch_stellen_Nr", SqlDbType.Int, 5, "Geschäftsstelle");
                // The parameter is named @KK_VB but compares the column VB, fed from the alias
                // 'KK. f. Vers.bezug'.
                updateDTableCmdKK.Parameters.Add("@KK_VB", SqlDbType.VarChar, 1, "KK. f. Vers.bezug");

                #endregion KK

                #region LA

                // Fuellen der LA Tabelle
                selectStr = 
                $"SELECT DISTINCT {LATableColumns} FROM TORDEREL.LuG_qry_Map_LA_Liste WHERE (LuGMandant = '{mandant}' AND LuGBerater = '{berater}' " +
                            "AND (LuGLANummer <> 0 AND LuGLANummer IS NOT NULL)) ORDER BY LuGBerater, LuGMandant, LuGLANummer";
                // SELECT DISTINCT keeps each combination of the four columns only once in the LA
                // map table before the grid reads it.
                if (!UpdateTemplateTable(LAMapTable, LATableColumns, selectStr).OpSucceeded) { return result; }

                //Tabelle für Lohn- & Gehaltsartenauswahl
                selectDTableCmdLA = new SqlCommand("SELECT ID 'Nr.', LuGLANummer 'LA.-Nr', LuGLAName 'Bezeichnung', LodasLANummer 'LA-Nr. LODAS', LodasLAStamm 'Stammlohnart' " +
                                                    $"FROM {LAMapTable} ORDER BY LuGBerater, LuGMandant, LuGLANummer ", connection);

                // Two target columns are written per row. The LA number and name must still equal
                // their loaded values, or no row matches, and DbDataAdapter.Update then raises
                // DBConcurrencyException for a zero-row update.
                updateDTableCmdLA = new SqlCommand($"UPDATE {LAMapTable} SET  LodasLANummer = @LodasLANummer, LodasLAStamm = @LodasLAStamm " +
                                                    "WHERE (ID = @ID  AND  LuGLANummer = @LuGLANummer AND LuGLAName = @LuGLAName)", connection);
                updateDTableCmdLA.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
                updateDTableCmdLA.Parameters.Add("@LuGLANummer", SqlDbType.Int, 9, "LA.-Nr");
                updateDTableCmdLA.Parameters.Add("@LuGLAName", SqlDbType.VarChar, 50, "Bezeichnung");
                updateDTableCmdLA.Parameters.Add("@LodasLANummer", SqlDbType.Int, 5, "LA-Nr. LODAS");
                updateDTableCmdLA.Parameters.Add("@LodasLAStamm", SqlDbType.Int, 5, "Stammlohnart");

                #endregion LA

                #region NBA

                // Fuellen der NBA Tabelle
                selectStr = 
                $"SELECT DISTINCT {NBATableColumns} FROM TORDEREL.LuG_qry_Map_NBA_Liste WHERE (LuGMandant = '{mandant}' AND LuGBerater = '{berater}' " +
                            "AND (LuGNBANummer <> 0 AND LuGNBANummer IS NOT NULL)) ORDER BY LuGBerater, LuGMandant, LuGNBANummer";
                // This follows the same truncate-and-copy pattern for NBA, filtered by the same
                // mandant and berater literals, and stops the method if the copy fails.
                if (!UpdateTemplateTable(NBAMapTable, NBATableColumns, selectStr).OpSucceeded) { return result; }

                //Tabelle für Nettobezüge- & abzüge
                selectDTableCmdNBA =
                    new SqlCommand(
                        "SELECT ID 'Nr.', LuGNBANummer 'NB/NA-Nummer', LuGNBAName 'Nettobezug/ -abzug-Bezeichnung', LodasNBANummer 'Nr. LODAS' " +
                        $"FROM {NBAMapTable} ORDER BY LuGBerater, LuGMandant, LuGNBANummer ", connection);

                // A row is matched on ID, number and name, and only LodasNBANummer is written back
                // from the alias 'Nr. LODAS'.
                updateDTableCmdNBA =
                    new SqlCommand(
                        $"UPDATE {NBAMapTable} SET LodasNBANummer = @LodasNBANummer " +
                            "WHERE (ID = @ID AND LuGNBANummer = @LuGNBANummer AND LuGNBAName = @LuGNBAName )",
                        connection);
                updateDTableCmdNBA.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
                updateDTableCmdNBA.Parameters.Add("@LuGNBANummer", SqlDbType.Int, 9, "NB/NA-Nummer");
                updateDTableCmdNBA.Parameters.Add("@LuGNBAName", SqlDbType.VarChar, 50, "Nettobezug/ -abzug-Bezeichnung");
                updateDTableCmdNBA.Parameters.Add("@LodasNBANummer", SqlDbType.Int, 5, "Nr. LODAS");

                #endregion NBA

                #region BAV

                // Fuellen der BAV Tabelle
                selectStr =
                $"SELECT DISTINCT  {BAVTableColumns} FROM TORDEREL.LuG_qry_Map_BAV_Liste WHERE (LuGMandant = '{mandant}' AND LuGBerater = '{berater}' " +
                            "AND (Vertragsart <> 0 AND Vertragsart IS NOT NULL)) ORDER BY LuGBerater, LuGMandant, Vertragsart ";

                // BAV rows are filtered and sorted by Vertragsart. Vertragsart is not part of the
                // grid select below.
                if (!UpdateTemplateTable(BAVMapTable, BAVTableColumns, selectStr).OpSucceeded) { return result; }

                //Tabelle für BetrAVG Liste
                selectDTableCmdBAV =
                    new SqlCommand(
                        "SELECT ID 'Nr.', BAVName 'Vertragstyp der Betrieblichen Altersvorsorge', BAVNummer 'Nettoabzug LODAS' " +
                        $"FROM {BAVMapTable} ORDER BY LuGBerater, LuGMandant ", connection);

                // A row is matched on ID and BAVName only. The value shown as 'Nettoabzug LODAS'
                // is written to BAVNummer.
                updateDTableCmdBAV =
                    new SqlCommand(
                        $"UPDATE {BAVMapTable} SET BAVNummer = @BAVNummer " +
                            "WHERE (ID = @ID AND BAVName = @BAVName )",
                        connection);
                updateDTableCmdBAV.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
                updateDTableCmdBAV.Parameters.Add("@BAVNummer", SqlDbType.Int, 9, "Nettoabzug LODAS");
                updateDTableCmdBAV.Parameters.Add("@BAVName", SqlDbType.VarChar, 50, "Vertragstyp der Betrieblichen Altersvorsorge");

                #endregion BAV

                #region Sonstige LA

                // The LAsonstige table is not copied from a view. It is cleared through the
                // private helper, and a failed clear stops the method. It is then refilled with
                // fixed rows.
                if (!ExecuteQuery("TRUNCATE TABLE TORDEREL.LuG_map_LAsonstige").OpSucceeded) { return result; }
                // Each block inserts fixed names with LodasLANummer set to NULL, for the grid to
                // fill through the update command, and a fixed LodasLAStamm value. Here mandant
                // and berater are written unquoted, as numbers.
                var azkStr = $@"Insert into TORDEREL.LuG_map_LAsonstige
                        ( LuGMandant, LuGBerater, LuGLAName, LodasLANummer, LodasLAStamm)
                        VALUES ( {mandant}, {berater}, 'Az-Konto manuell', NULL, 460),
	                           ( {mandant}, {berater}, 'Ausgleich Az-Konto', NULL, 461),
	                           ( {mandant}, {berater}, 'Automatik Az-Konto', NULL, 462)";
                var fwStr = $@"Insert into TORDEREL.LuG_map_LAsonstige
                        ( LuGMandant, LuGBerater, LuGLAName, LodasLANummer, LodasLAStamm)
                        VALUES ( {mandant}, {berater}, 'Privatfahrten', NULL, 873),
	                           ( {mandant}, {berater}, 'Whg/Arbeit ST+SV pfl', NULL, 874),
	                           ( {mandant}, {berater}, 'Whg/Arbeit p. St.', NULL, 875),
	                           ( {mandant}, {berater}, 'Familienheimfahrten', NULL, 876),
	                           ( {mandant}, {berater}, 'Zuzahl. Firmenw. stpfl.', NULL, 881),
	                           ( {mandant}, {berater}, 'Zuzahl. Firmenw. p.St.', NULL, 882)";
                var mutterStr = $@"Insert into TORDEREL.LuG_map_LAsonstige
                        ( LuGMandant, LuGBerater, LuGLAName, LodasLANummer, LodasLAStamm)
                        VALUES ( {mandant}, {berater}, 'Muttersch.geldzuschuss', NULL, 859)";

                // The three temp tables are read in full only to count their rows. Each adapter is
                // disposed after its Fill.
                var dTableFrmAzk = new DataTable("AZK");
                using (var da = new SqlDataAdapter("SELECT * FROM TORDEREL.TBL_TMP_MDT_AZK", connection))
                {
                    da.Fill(dTableFrmAzk);
                }

                var dTableFrmFirmenwagen = new DataTable("Firmenwagen");
                using (var da = new SqlDataAdapter("SELECT *  FROM TORDEREL.TBL_TMP_MDT_FIRMENWAGEN", connection))
                {
                    da.Fill(dTableFrmFirmenwagen);
                }

                var dTableFrmMutterschutz = new DataTable("Mutterschutz");
                using (var da = new SqlDataAdapter("SELECT *  FROM TORDEREL.TBL_TMP_PSD_MUTTERSCHUTZ", connection))
                {
                    da.Fill(dTableFrmMutterschutz);
                }

                // if all the tables are empty then clean up and quit
                if (dTableFrmAzk.Rows.Count == 0 && dTableFrmFirmenwagen.Rows.Count == 0 && dTableFrmMutterschutz.Rows.Count == 0)
                {
                    // When all three tables are empty, the method reports success but leaves the
                    // LAsonstige select and update commands null, because the code that creates
                    // them comes later.
                    result.OpSucceeded = true;
                    return result;
                }

                // Each block is inserted only when its source table has rows. For example, AZK
                // rows alone add three rows with LodasLAStamm 460, 461 and 462, and Firmenwagen
                // rows alone add six rows.
                if (dTableFrmAzk.Rows.Count != 0)
                {
                    if (!ExecuteQuery(azkStr).OpSucceeded) { return result; }
                }

                if (dTableFrmFirmenwagen.Rows.Count != 0)
                {
                    if (!ExecuteQuery(fwStr).OpSucceeded) { return result; }
                }

                if (dTableFrmMutterschutz.Rows.Count != 0)
                {
                    if (!ExecuteQuery(mutterStr).OpSucceeded) { return result; }
                }

                //Tabelle für sonstige Lohnkomponenten
                selectDTableCmdSonsigeLA = new SqlCommand("SELECT ID 'Nr.', LuGLAName 'Bezeichnung',  LodasLAStamm 'Stammlohnart', LodasLANummer 'LA- Nr. LODAS' " +
                                                        $"FROM {LASonstigeMapTable} ORDER BY LuGBerater, LuGMandant ", connection);

                // A row is matched on ID and LodasLAStamm, and only LodasLANummer is written back
                // from the alias 'LA- Nr. LODAS'.
                updateDTableCmdSonstigeLA = new SqlCommand("UPDATE " + LASonstigeMapTable + " SET LodasLANummer = @LodasLANummer " +
                                                            "WHERE (ID = @ID AND LodasLAStamm = @LodasLAStamm )", connection);
                updateDTableCmdSonstigeLA.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
                updateDTableCmdSonstigeLA.Parameters.Add("@LodasLANummer", SqlDbType.Int, 5, "LA- Nr. LODAS");
                updateDTableCmdSonstigeLA.Parameters.Add("@LodasLAStamm", SqlDbType.VarChar, 50, "Stammlohnart");

                #endregion Sonstige LA

                // Success is set only after all five sections have built their commands.
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                // Any exception ends up here, for example one from a Fill or from building a
                // command. Commands created before the exception stay set on the ref parameters.
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error, "GetLUGMappingTables(...) failed : " + e.Message);
            }

            return result;
        }

        #region private methods

        /// <summary>
        /// This method updates the template table as per the parameters
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="insertTableColumns"></param>
        /// <param name="insertQuery"></param>
        private Result UpdateTemplateTable(string tableName, string insertTableColumns, string insertQuery)
        {
            // Starts as failed, and each call below replaces it with that call's own result.
            var result = new Result { OpSucceeded = false };

            try
            {
                // The table is cleared first so the refill does not append to old rows. A failed
                // truncate returns before any insert runs.
                result = Common.AppWorkDb.TruncateTable(tableName);
                
                if (!result.OpSucceeded)
                {
                    return result;
                }

                // The insert query must be a SELECT whose columns match insertTableColumns. For LA
                // this gives "INSERT INTO TORDEREL.LuG_map_LA (LuGBerater, LuGMandant,
                // LuGLANummer, LuGLAName) SELECT DISTINCT ...".
                var sqlQuery = $"INSERT INTO {tableName} ({insertTableColumns}) {insertQuery}";

                result = _luGToLodasDbRepository.ExecuteQuery(sqlQuery);
                if (!result.OpSucceeded)
                {
                    return result;
                }

                // Reached only when both the truncate and the insert succeeded.
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error, "UpdateTemplateTable(...) failed : " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// This method calls the Repository method to execute the query
        /// </summary>
        /// <param name="sqlQuery"></param>
        /// <returns></returns>
        private Result ExecuteQuery(string sqlQuery)
        {
            // Uses a new repository for each call instead of the shared field, and returns its
            // Result unchanged.
            var dataRepository = new LuGToLodasDbRepository();

            return dataRepository.ExecuteQuery(sqlQuery);
        }

        #endregion private methods
    }
}
