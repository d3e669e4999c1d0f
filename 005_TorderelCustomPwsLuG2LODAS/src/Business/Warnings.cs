/*
 * Collects the findings of the migration check and renders them as an HTML report.
 * GetWarningTableList runs a fixed sequence of queries through GetWarningDataTableList.
 * FillWarningDataTableList keeps only the result sets that have rows and stores each one's HTML
 * heading in its TableName. WriteWarningFiles then walks that list in order, printing each
 * TableName as a section caption followed by a bordered table of its columns and rows. When no
 * query returned rows the list stays null, and WriteEmptyWarningFiles builds the same header with
 * a single no-findings sentence instead. Both writers return the HTML in Result.SuccessMsg rather
 * than storing it themselves.
 */
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace Torderel.Custom.Pws.LuG2LODAS.Business
{
    /// <summary>
    /// One instance serves one adviser and client pair. Every query filter and both report headers
    /// read their numbers from the MetaData passed to the constructor, and every query goes through
    /// the one database helper taken at construction.
    /// </summary>
    public class Warnings
    {
        /// <summary>
        /// Database helper used by FillWarningDataTableList for every check query. It is read from
        /// Common.AppWorkDb once in the constructor, so all checks of an instance run against the
        /// same helper object.
        /// </summary>
        readonly private DBFunctions _db;
        /// <summary>
        /// Supplies the LuG adviser and client numbers for the WHERE clauses and the LODAS numbers
        /// for the report header. It also gives the output directory, the date range for the
        /// registration-period check, and the ApplyLA and LSTDataToLODAS switches that decide which
        /// checks run at all.
        /// </summary>
        private readonly MetaData _metaData;
        /// <summary>
        /// No database argument is taken; the helper always comes from Common.AppWorkDb, so that
        /// must be set up before an instance is created.
        /// </summary>
        public Warnings(MetaData metaData)
        {
            _metaData = metaData;
            _db = Common.AppWorkDb;
        }

        #region WriteWarningFiles
        /// <summary>
        /// Erstellt das Warn- und Hinweisprotokoll als HTML
        /// </summary>
        /// <param name="warningDataTableList"></param>
        public Result WriteWarningFiles(List<DataTable> warningDataTableList, string mandantenName)
        {
            // Starts as a failure so that the null-list return and any caught exception leave
            // OpSucceeded false. It is set true only after the whole document has been built.
            Result result = new Result
            {
                OpSucceeded = false
            };
            // A null list is what GetWarningTableList yields when nothing was found or ApplyLA is
            // off. This method treats it as an error, and the no-findings page comes from
            // WriteEmptyWarningFiles. An empty but non-null list passes this check and produces a
            // page with only the header.
            if (warningDataTableList == null)
            {
                result.ErrorMessage = "WarningDataTableList ist leer";
                return result;
            }
            try
            {
                // The output directory is created if needed, although the HTML itself is handed
                // back in SuccessMsg rather than written here. A failure here lands in the catch
                // below and the whole call fails.
                FileIO.EnsureDirectoryExists(_metaData.OutputDir);

                int mandantLodasNumber = 0;

                // The header shows MandantLODASSpec when it is positive and otherwise falls back
                // to MandantLODAS. For example, Spec 0 with MandantLODAS 12 prints 12, while Spec
                // 7 prints 7 whatever MandantLODAS holds. A negative Spec also falls back.
                if (_metaData.MandantLODASSpec > 0)
                    mandantLodasNumber = _metaData.MandantLODASSpec;
                else
                    mandantLodasNumber = _metaData.MandantLODAS;

                string html = "";

                html += "<html>";
                html += "</body>";
                // Title line carrying Common.AppVersion, so the report shows which build produced
                // it.
                html += "<h3 align=\"center\"><font face=\"Arial\">TORDEREL Datenübernahme nach LODAS " + Common.AppVersion + "</font></h3>"; // Versionsnummer
                html += "<h3 align=\"center\"><font face=\"Arial\">Prüf- und Hinweisprotokoll der Datenübernahme</font></h3>";
                // Identification line in the form adviser/client/name. For example, BeraterLODAS
                // 1234, client 12 and name Beispiel give 1234/12/Beispiel. The client part is the
                // number chosen above, not the LuG client used in the queries.
                html += "<p><b><font face=\"Arial\" size=\"2.5\">" + _metaData.BeraterLODAS + "/" + mandantLodasNumber + "/" +  mandantenName + "</font></b></p><hr>";
                // The check time is DateTime.Now with the default ToString, so its format follows
                // the current culture of the machine running the migration.
                html += "<p><b><font face=\"Arial\" size=\"2\">Prüfergebnis vom " + DateTime.Now.ToString() + "</font></b></p>";

                // One section per table, in the order GetWarningDataTableList added them. Checks
                // that found nothing have no entry, so the sections present follow the query order
                // with gaps.
                for (int indexDataTables = 0; indexDataTables < warningDataTableList.Count; indexDataTables++)
                {
                    // Concatenating the DataTable calls its ToString, which yields the TableName.
                    // FillWarningDataTableList stored the heading and explanation HTML there, so
                    // this line prints the section caption, with its underline, bold and line
                    // breaks taking effect as markup.
                    html += "<p><font face=\"Arial\" size=\"2\">" + warningDataTableList[indexDataTables] + "</font></p>";
                    if (warningDataTableList[indexDataTables] != null)
                    {
                        // Each section gets its own bordered table with no padding or spacing;
                        // columns differ per check, so header and rows are rebuilt from this
                        // table's own schema.
                        html += "<table cellpadding = 0 cellspacing = 0 border = 1>";
                        string stringColumn = "";
                        string stringValue = "";
                        DataTable warningDataTable = warningDataTableList[indexDataTables];
                        // Sachen als tabellendaten schreiben....
                        html += "<tr>";
                        // Header row, with one cell per column holding the column name padded with
                        // non-breaking spaces. The names are the aliases from the SQL, for example
                        // Personalnummer for PNr, so renaming an alias changes the visible header.
                        for (int indexColumns = 0; indexColumns < warningDataTable.Columns.Count; indexColumns++)
                        {
                            stringColumn += "<td><font face=\"Arial\" size=\"2\">&nbsp;" + warningDataTable.Columns[indexColumns].ColumnName + "&nbsp;</font></td>";
                        }
                        html += stringColumn;
                        html += "</tr>";
                        // Every row of the table is printed, with no limit, so a large check
                        // result makes a correspondingly long section.
                        for (int indexRows = 0; indexRows < warningDataTable.Rows.Count; indexRows++)
                        {
                            html += "<tr>";
                            stringColumn = "";
                            for (int indexColumns = 0; indexColumns < warningDataTable.Columns.Count; indexColumns++)
                            {
                                // DBNull cells print as a non-breaking space so the bordered cell
                                // still has content and keeps its frame.
                                if (warningDataTable.Rows[indexRows].ItemArray[indexColumns] != DBNull.Value)
                                {
                                    // Only in a column named exactly Monat is the text 01/1900
                                    // shown blank. Any other Monat value prints as is, and 01/1900
                                    // in any other column is kept. The test compares the ToString
                                    // text, so it only fires when the value renders as exactly
                                    // that string.
                                    if (warningDataTable.Columns[indexColumns].ColumnName == "Monat" && warningDataTable.Rows[indexRows].ItemArray[indexColumns].ToString() == "01/1900")
                                    {
                                        stringValue = "&nbsp;";
                                    }
                                    else
                                    {
                                        // All other values use their ToString. Numbers and dates
                                        // therefore follow the current culture, and the text is
                                        // placed into the cell as it comes from the database.
                                        stringValue = warningDataTable.Rows[indexRows].ItemArray[indexColumns].ToString();
                                    }
                                }
                                else
                                {
                                    stringValue = "&nbsp;";
                                }
                                // Each cell is appended straight to html, so cells for a row
                                // appear in column order between the row's opening and closing
                                // tags.
                                html = html + "<td><font face=\"Arial\" size=\"2\">" + stringValue + "</font></td>";
                            }
                            html += "</tr>";
                        }
                        // Each section ends with the table close, a line break and a horizontal
                        // rule, which separate consecutive checks visually.
                        html += "</table>";
                        html += "<br><hr>";
                    }
                }
                html += "</body>";
                html += "</html>";
                // The finished document is returned only on success, in SuccessMsg; the caller
                // decides where it is stored.
                result.SuccessMsg = html;
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                // Any exception while building, including one from EnsureDirectoryExists, is
                // logged and its message copied to ErrorMessage. OpSucceeded stays false and
                // SuccessMsg is never set, so no partial HTML is returned.
                LoggingService.Log(LogLevelEnum.Issue, "LodasImportFileWriter.WriteWarningFiles() failed : " + ex.Message);
                result.ErrorMessage = ex.Message;
            }
            return result;
        }
        #endregion

        #region WriteEmptyWarningFiles
        /// <summary>
        /// Builds the same header as WriteWarningFiles, followed by a fixed sentence saying that no
        /// warnings or notices exist for this adviser and client number. It takes no table list, so
        /// it is the page for the case where GetWarningTableList returned null.
        /// </summary>
        public Result WriteEmptyWarningFiles(string mandantenname)
        {
            // Failure by default; only a completed build sets OpSucceeded true.
            Result result = new Result
            {
                OpSucceeded = false
            };
            try
            {
                FileIO.EnsureDirectoryExists(_metaData.OutputDir);

                // Same fallback as in WriteWarningFiles: MandantLODASSpec when positive, otherwise
                // MandantLODAS, so both pages identify the client the same way.
                int mandantLodasNumber = _metaData.MandantLODASSpec > 0 ? _metaData.MandantLODASSpec : _metaData.MandantLODAS;

                string html = "";

                html += "<html>";
                html += "</body>";
                html += "<h3 align=\"center\"><font face=\"Arial\">TORDEREL Datenübernahme nach LODAS " + Common.AppVersion + "</font></h3>"; // Versionsnummer
                html += "<h3 align=\"center\"><font face=\"Arial\">Prüf- und Hinweisprotokoll der Datenübernahme</font></h3>";
                html += "<p><b><font face=\"Arial\" size=\"2.5\">" + _metaData.BeraterLODAS + "/" + mandantLodasNumber + "/" + mandantenname + "</font></b></p><hr>";
                html += "<p><b><font face=\"Arial\" size=\"2\">Prüfergebnis vom " + DateTime.Now.ToString() + "</font></b></p>";
                // The only body text of this page; there are no tables or section rules after it.
                html += "<p><font face=\"Arial\" size=\"2\">Für diese Beraternummer und Mandantennummer existieren keine Warn- bzw. Hinweismeldungen.</font></p>";
                html += "</body>";
                html += "</html>";
                // The notice page is returned in SuccessMsg just like the full report, so callers
                // can handle both pages in the same way.
                result.SuccessMsg = html;
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                // Exceptions, for example from creating the output directory, are logged and
                // copied to ErrorMessage, leaving OpSucceeded false.
                LoggingService.Log(LogLevelEnum.Issue, "LodasImportFileWriter.WriteEmptyWarningFiles() failed : " + ex.Message);
                result.ErrorMessage = ex.Message;
            }
            return result;
        }
        #endregion

        #region GetWarningExportDataTableList
        #region #GetWarningTableList()
        /// <summary>
        /// Entry point for the checks. When ApplyLA is false no query runs and null is returned.
        /// Otherwise the list from GetWarningDataTableList is returned. If that call failed, the
        /// failure is logged and a section naming the error is appended after the tables collected
        /// before the failing query. Null also comes back when every query returned no rows.
        /// </summary>
        public List<DataTable> GetWarningTableList()
        {
            // Stays null unless at least one query returns rows, because FillWarningDataTableList
            // creates the list only when it first has something to add.
            List<DataTable> dataTableList = null;
            if (_metaData.ApplyLA)
            {
                var result = GetWarningDataTableList(out dataTableList, _metaData);
                // A failed check run does not stop the caller; its message is logged at issue
                // level and added as a last section, so the report shows it is incomplete.
                if (result.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Issue, result.ErrorMessage);
                    DataTable errorTable = new DataTable("<u><b><i>Prüfung abgebrochen</i></b></u>" +
                        "<br>Die Prüfung konnte nicht vollständig durchgeführt werden. Die Ergebnisse der folgenden Prüfungen fehlen in diesem Protokoll.");
                    errorTable.Columns.Add("Fehler");
                    errorTable.Rows.Add(result.ErrorMessage ?? "");
                    if (dataTableList == null)
                        dataTableList = new List<DataTable>();
                    dataTableList.Add(errorTable);
                }
            }
            return dataTableList;
        }
        #endregion
        /// <summary>
        /// Runs the checks one after another. Each check is a query paired with an HTML heading and
        /// explanation, handed to FillWarningDataTableList. The first failing query ends the run
        /// and its Result is returned, while the out list keeps what earlier checks added. Most
        /// queries filter a view by BeraterLuG and MandantLuG inserted with string.Format. The
        /// sections therefore cover the LuG adviser and client, while the report header shows the
        /// LODAS numbers.
        /// </summary>
        private Result GetWarningDataTableList(out List<DataTable> warningExportDataTableList, MetaData metaData)
        {
            Result result = new Result
            {
                OpSucceeded = false
            };
            // As an out parameter it must be assigned on every path. Starting at null lets
            // FillWarningDataTableList create the list lazily, so an all-empty run ends with null.
            warningExportDataTableList = null;
            try
            {
                string query = "";
                string queryOutPutText = "";
                // First check: per personnel number and month, the values the view reports for
                // VWL, gross, net pay and net deductions. Which rows count as negative is decided
                // inside the view, not here.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat, Gesamt_VWL as 'VWL Gesamt',Gesamt_Brutto as 'Gesamtbrutto',Netto_Bezuege as 'Nettobezüge', Netto_Abzuege as 'Nettoabzüge'  FROM TORDEREL.LuG_qry_xx_Analyse_Brutto_Netto_VWL WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                // The heading text is HTML and becomes the TableName. WriteWarningFiles prints it
                // as the section caption above the table.
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Brutto/ Netto/ VWL</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte im Bereich Brutto/Netto/ VWL. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                // After each check OpSucceeded is tested at once. A query that returns no rows
                // still counts as success and simply adds nothing.
                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Cost centres for which the view finds no name; only the number column is
                // selected, so the section is a one-column list.
                query = string.Format(
                    "SELECT Kostenstelle_Nr as Kostenstelle FROM TORDEREL.LuG_qry_xx_Analyse_Kostenstelle_leer WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Kostenstellenbezeichnung fehlt</i></b></u>" +
                    "<br>In den folgenden Kostenstellen wurden keine Kostenstellenbezeichnungen gefunden. Ergänzen Sie die fehlenden Kostenstellenbezeichnungen.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Same check for Kostenträger numbers without a name; the alias carries the umlaut
                // because it is shown as the column header.
                query = string.Format(
                    "SELECT Kostentraeger_Nr as 'Kostenträger' FROM TORDEREL.LuG_qry_xx_Analyse_Kostentraeger_leer WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Kostenträgerbezeichnung fehlt</i></b></u>" +
                    "<br>In den folgenden Kostenträgern wurden keine Kostenträgerbezeichnungen gefunden. Ergänzen Sie die fehlenden Kostenträgerbezeichnungen.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // BAV values per person and month, split into taxable and flat-taxed amounts as
                // the view supplies them.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,BAV_Gesamt as 'BAV Gesamt',Betrag_StPfl  as steuerpflichtig,Betrag_Pauschal as 'pauschal versteuert' FROM TORDEREL.LuG_qry_xx_Analyse_LKVortrag_BAV_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Betriebliche Altersvorsorge</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren für die betriebliche Altersvorsorge negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // KUG contributions; the three contribution columns have no alias, so the report
                // headers show the raw names Beitrag_KV, Beitrag_PV and Beitrag_RV.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,Beitrag_KV,Beitrag_PV,Beitrag_RV FROM TORDEREL.LuG_qry_xx_Analyse_LKVortrag_KUG_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| KUG</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren im Bereich KUG negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Severance-related tax values: tax, wage tax, church tax and Soli, each shown
                // with its own header.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,Abfindung_Steuer as 'Steuer Abfindung',Abfindung_LSt as 'Lohnsteuer Abfindung',Abfindung_KiSt as 'Kirchensteuer Abfindung', Abfindung_Soli as 'Soli Abfindung'  FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Abfindung WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Lohnsteuer</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren im Bereich Steuer/Abfindungen negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Tax-free items of the wage tax certificate, one column per kind, up to nine
                // amounts besides person and month.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat, LB_StFr_Gesamt as 'Steuerfr. Bezüge',LB_Stfr_DBA as 'Bezüge nach DBA',LB_Stfr_ATE as 'Auslandstätigkeitserlass',LB_Stfr_Verpflegung as 'Verpflegungszuschuss',LB_Stfr_Fahrkosten as 'Fahrtkosten',LB_Stfr_Bundesseuchengesetz as 'Bundesseuchenges',LB_Stfr_dopp_Haushaltsfuerung as 'Doppelte Haushaltsführung',LB_Stfr_KiGa_Zuschuss as 'KiGa-Zuschuss' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Bescheinigung_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Lst-Bescheinigung</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte im Bereich Steuer|Lst-Bescheinigung. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Annual tax values. This check and the next two share the same heading text, so
                // the report can show three sections with identical captions that differ only in
                // their (j), (lfd) and (mj) columns.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_jhrl as 'StBrutto (j)',LSt_jhrl  as 'Lohnsteuer (j)',KiSt_jhrl  as 'Kirchensteuer (j)',Soli_jhrl as 'Soli (j)',Versorg_jhrl as 'Versorungsbezug (j)',Sterbegeld_jhrl as 'Sterbegeld (j)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_jaehrlich_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Running (lfd) tax values; same caption as the annual and multi-year checks.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_lfd as 'StBrutto (lfd)',LSt_lfd  as 'Lohnsteuer (lfd)',KiSt_lfd  as 'Kirchensteuer (lfd)',Soli_lfd as 'Soli (lfd)',Versorg_lfd as 'Versorungsbezug (lfd)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_laufend_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText =
                    "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Multi-year (mj) tax values plus Kapitalauszahlung; same caption as the two
                // checks before it.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_mehrj as 'StBrutto (mj)',LSt_mehrj  as 'Lohnsteuer (mj)',KiSt_mehrj  as 'Kirchensteuer (mj)',Soli_mehrj as 'Soli (mj)',Versorg_mehrj as 'Versorungsbezug (mj)', Kapitalausz_Mehrj as 'Kapitalauszahlung' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_mehrjaehrig_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Flat-rate tax values, including the 2% items and flat-taxed travel costs.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,Pauschal_2_Proz_Arbeitslohn as 'Arbeitslohn (p) 2%',Pauschal_2_Proz_Steuer as '2% ggf. beschäftigt',Pauschal_Bezuege as 'Pauschalbezüge',Pauschal_LSt as 'Lohnsteuer (p)',Pauschal_KiSt as 'Kirchensteuer (p)',Pauschal_Soli  as 'Soli (p)',Pauschal_Fahrkosten  as 'Fahrtkosten (p)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Pauschal WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Pauschalsteuer</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Remaining leave per person. There is no month column, so the 01/1900 blanking in
                // WriteWarningFiles never applies to this section.
                query = string.Format(
                    "SELECT PNr as Personalnummer,Resturlaub FROM TORDEREL.LuG_qry_xx_Analyse_Resturlaub_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negativer Resturlaub</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existiert ein negativer Resturlaubswert. Negative Werte für den Resturlaub sind in LODAS nicht erlaubt.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Statutory AV and PV shares plus UV gross. Its caption is the same as the KV/RV
                // check further down, so both sections carry one heading.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,AV_Gesamt as 'AV Gesamt',AV_AG as 'AV AG',AV_AN as 'AV AN',PV_Gesamt as 'PV Gesamt',PV_AG  as 'PV AG',PV_AN  as 'PV AN',UV_Brutto as 'UV Brutto' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_AVPV WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (gesetzliche Vers.)</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Voluntary insurance values including the KUG shares, under its own caption.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,KV_KUG as 'KV KUG',PV_KUG as 'PV KUG',KV_AG as 'KV AG',KV_Gesamt as 'KV Gesamt',PV_AG as 'PV AG',PV_Gesamt as 'PV Gesamt' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_freiwillig WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (freiwillige Vers.)</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Statutory KV and RV totals with employer and employee shares; caption identical
                // to the AV/PV check.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,KV_Gesamt as 'KV Gesamt',KV_AG as 'KV AG',KV_AN as 'KV AN',RV_Gesamt as 'RV Gesamt',RV_AG  as 'RV AG',RV_AN  as 'RV AN' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_KVRV WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (gesetzliche Vers.)</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Private insurance values, split into running and annual employer shares.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,KV_Gesamt as 'KV Gesamt',KV_AG as 'KV AG',KV_AG_lfd  as 'KV AG lfd',KV_AG_jhrl as 'KV AG jährl.',PV_Gesamt as 'PV Gesamt',PV_AG as 'PV AG',PV_AG_lfd as 'PV AG lfd',PV_AG_jhrl as 'PV AG jährl.' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_privat WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte private Vers.)</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Actual remuneration for KV, PV, AV and RV per person and month.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,Tats_KV as 'Krankenversicherung',Tats_PV as 'Pflegeversicherung',Tats_AV as 'Arbeitslosenversicherung',Tats_RV as 'Rentenversicherung' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_Tatsaechlich WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte gesetzliche Vers.| Tatsächliches Arbeitsentgelt)</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Employer contributions to the Versorgungswerk, including the KUG and
                // partial-retirement subsidies.
                query = string.Format(
                    "SELECT PNr as Personalnummer,LK_Monat as Monat,VW_AG_Beitrag as 'AG-Anteil',VW_AG_WertG_West as 'AG-Anteil WGH alte BL',VW_AG_WertG_Ost as 'AG-Anteil WGH neue BL',VW_AG_Zuschuss_KUG as 'AG-Zuschuss KUG',VW_AG_Zuschuss_ATZ as 'AG-Zuschuss Altersteilzeit' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_Versorgungswerk WHERE LuGBerater = {0} AND LuGMandant={1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte gesetzliche Vers.| Arbeitgeberzuschuss Versorgungswerk)</i></b></u>" +
                    "<br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. " +
                    "Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Reads the Konvertierungsproblem table directly instead of an analysis view, with
                // no adviser or client filter. It orders by personnel number and field, so the
                // section lists every stored row grouped by person.
                query = "SELECT Personalnummer,Lohnkontomonat as Monat, Feld ,Wert from TORDEREL.LuG_tbl_Konvertierungsproblem order by Personalnummer, Feld";
                queryOutPutText = "<u><b><i>Wert in Lohn und Gehalt ist größer als maximal zulässiger Wert in LODAS</i></b></u>" +
                    "<br>In folgender Auflistung finden Sie Daten, die in LODAS aufgrund des eingeschränkten Wertebereiches im Programm nicht übernommen werden konnten. Die Werte wurden in LODAS mit 0 angelegt, da sonst die Datenübernahme nicht möglich gewesen wäre. In der Auflistung erhalten Sie eine Auflistung der in Lohn und Gehalt hinterlegten Werte. Ergänzen Sie die Werte in LODAS.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // This view is filtered on temp_berater and temp_mandant rather than LuGBerater
                // and LuGMandant; the same BeraterLuG and MandantLuG values are passed.
                query = string.Format(
                    "select PNr as Personalnummer, BAV_stfrei as BAV_Wert, LSB_Lkto as Lohnkontowert from TORDEREL.LuG_qry_xx_Analyse_BAV_Lkto_Stfrei where temp_berater = {0} and temp_mandant = {1}",
                    metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Lohnkontowert BAV in der Maske Lohnkonto Ergebniswerte| Betriebliche Altersvorsorge| Davon st.frei Pensionskasse/ Pensionsfonds/ DirektVers/ Direktzusage/ Unterstützungskasse</i></b></u>" +
                    "<br>Für die betriebliche Altersvorsorge wurden steuerfreie Bezüge ermittelt. Die erbrachten BAV-Werte folgender Personalnummern weichen allerdings von den Werten für die steuerfreien Bezüge aus dem Lohnkonto ab. Korrigieren Sie diese Werte.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Employing establishments whose numbers the view flags as five-digit, listed with
                // their address details so they can be entered manually.
                query = string.Format(
                    @"SELECT BeschaeftNr as Beschaeftigungsbetriebsnummer,
                                           BetriebsNr as Betriebsnummer,
                                           BB_Ort as Ort,
                                           BB_PLZ as PLZ,
                                           BB_Strasse as Strasse, 
                                           BB_Name as Bezeichnung
                                          FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Beschaeftigungsbetrieb where LugBerater = {0} and LugMandant = {1} "
                    , metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Mandantendaten| Sozialversicherung| Beschäftigungsbetriebe</i></b></u>" +
                    "<br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. " +
                                    "Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Same check for Betriebsstätten: number, company number, name and address.
                query = string.Format(
                    @"SELECT  BetriebsNr_Lfd as Betriebsstaettenummer
                                          , BetriebsNr as Betriebsnummer
                                          , BS_Name as Bezeichnung
                                          , BS_Strasse as Strasse
                                          , BS_PLZ as PLZ
                                          , BS_Ort as Ort
                                      FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Betriebsstaette where  LugBerater = {0} and LugMandant = {1} "
                    , metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Mandantendaten| Sozialversicherung| Betriebsstätte</i></b></u>" +
                    "<br>Für folgende Betriebsstätte wurden fünfstellige Betriebsstättenummern in Lohn und Gehalt hinterlegt. " +
                                    "Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie die Betriebsstätte manuell in LODAS an.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Contribution-record data of flagged employing establishments. Bracketed aliases
                // allow headers with spaces and hyphens; PV keeps its raw name.
                query = string.Format(
                    @"SELECT KK_Betriebsnummer as [Krankenkasse Betriebsnummer]
                                      ,BA_halb as [AV halb]
                                      ,BA_voll as [AV voll]
                                      ,KV_U1 as [Umlage-Krankheit]
                                      ,KV_U2 as [Umlage-Mutterschaft]
                                      ,Insolvenzumlage as [Umlage-Insolvenz]
                                      ,KV_allg as [KV allg]
                                      ,KV_erm as [KV erm]
                                      ,KV_geringf as [KV geringfuegig]
                                      ,RV_voll as [RV voll] 
                                      ,RV_halb as [RV halb]
                                      ,ZBF as [Zusatzbetrag frw.]
                                      ,PV_freiw as [PV freiwilig]
                                      ,PV 
                                      ,ZBP as [Zusatzbeitrag pfl.]
                                      ,PauschSt as Pauschalsteuer
                                      ,RV_geringf as [RV geringfuegig]
                                      ,KV_freiw as [KV freiwilig]
                                      ,Grund_Bezeichnung as [Grund Bezeichnung]
                                      ,KrankenkasseNr as Krankenkassenummer
                                      ,BeschaeftNr as Beschaeftigungsbetriebsnummer  
                                  FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Beitragsnachweis_BeschBetr where  LugBerater = {0} and LugMandant = {1} "
                    , metaData.BeraterLuG, metaData.MandantLuG);
                // Same caption and text as the difference check below, so both sections appear
                // under one heading.
                queryOutPutText = "<u><b><i>Mandantendaten| Krankenkassen | Voraussuchtliche Beitragsschuld</i></b></u>" +
                    "<br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. " +
                                    "Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Difference values for the same establishments, with the columns in a different
                // order from the previous check.
                query = string.Format(
                    @"SELECT 
                                       BeschaeftNr as Beschaeftigungsbetriebsnummer
                                      ,KrankenkasseNr as Krankenkassenummer
                                      ,KV_allg as [KV allg]
                                      ,KV_erm as [KV erm]
                                      ,ZBP as [Zusatzbetrag pfl.]
                                      ,KV_geringf as [KV geringfuegig] 
                                      ,RV_voll as [RV voll] 
                                      ,RV_halb as [RV halb]
                                      ,RV_geringf as [RV geringfuegig]
                                      ,BA_voll as [AV voll]
                                      ,BA_halb as [AV halb]
                                      ,PV as PV
                                      ,KV_U1 as [Umlage-Krankheit]
                                      ,KV_U2 as [Umlage-Mutterschaft]
                                      ,Insolvenzumlage as [Umlage-Insolvenz]
                                      ,PauschSt as Pauschalsteuer
                                      ,KV_freiw as [KV frw.]
                                      ,ZBF as [Zusatzbeitrag frw.]
                                      ,PV_freiw as [PV freiwillig]
                                  FROM TORDEREL.LuG_qry_xx_Analyse_MDT_BeitragsnachweisDifferenz_BeschBetr where LugBerater = {0} and LugMandant = {1} "
                    , metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Mandantendaten| Krankenkassen | Voraussuchtliche Beitragsschuld</i></b></u>" +
                    "<br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. " +
                                    "Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // Per-person activity data for employees assigned to a flagged employing
                // establishment; the date columns may contain DBNull, which renders blank.
                query = string.Format(
                    @"SELECT PNr as Personalnummer
                                  ,BESCHAEFTIGUNGSBETRIEB as Beschaeftigungsbetriebnummer
                                  ,Ausg_Taetigkeit as [Ausgeuebte Taetigkeit]
                                  ,Schulabschluss 
                                  ,Ausbildungsabschluss
                                  ,Zeitarbeit
                                  ,Vertragsform
                                  ,BerufsBez
                                  ,Arbeitnehmertyp
                                  ,Personengruppenschluessel
                                  ,Abteilungsnummer
                                  ,Stammkostenstelle
                                  ,Stammkostentraeger
                                  ,Ausbildung_Beginn as Ausbildungsbeginn
                                  ,Ausbildung_Ende as Ausbildungsende
                                  , Ausbildung_Ende_Tatsaechlich as [Tatsaechliches Ausbildungsende]
                              FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Taetigkeit_BeschBetr
                            where LugBerater = {0} and LugMandant = {1} "
                    , metaData.BeraterLuG, metaData.MandantLuG);
                queryOutPutText = "<u><b><i>Personaldaten| Beschaeftigung | Taetigkeit </i></b></u>" +
                    "<br>Für die folgenden Personalnummern wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. " +
                                    "Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;

                // The next three checks run only when LSTDataToLODAS is set. Without it, no wage
                // tax registration findings appear in the report.
                if (metaData.LSTDataToLODAS)
                {
                    // Selects every column of the view with no adviser or client filter, so the
                    // section headers are the view's own column names.
                    query = @"select * FROM TORDEREL.LuG_qry_xx_Analyse_LST_Bescheinigungen_Konfessionen";
                    queryOutPutText = "<u><b><i>Lohnsteueranmeldung einer länderspezifischen Konfession</i></b></u>" +
                    "<br>Sie übernehmen ein Mandat, für das eine quartalsweise bzw. eine jährliche Lohnsteueranmeldung erfolgen muss. " +
                                    "Bei diesem Mandat ist mindestens ein Mitarbeiter beschäftigt, der eine länderspezifische Konfession geschlüsselt hat. " +
                                    "Überprüfen Sie, ob für diese Konfession eine Lohnsteueranmeldung der Kirchensteuer in dem Bundesland des Arbeitgebers " +
                                    "gültig ist und ergänzen Sie die Werte unter Mandantendaten| Steuer| Allgemeine Daten| Nebenbuchführung im Feld Eingabe länderspezifischer Werte.";

                    result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                    if (result.OpSucceeded == false) return result;

                    // Federal states from the KammerBL view; only the Bundesland column is shown.
                    query = string.Format(
                        @"select Bundesland from TORDEREL.LuG_qry_xx_Analyse_LST_Bescheinigungen_KammerBL where LuGBerater = {0} and LuGMandant = {1}"
                        , metaData.BeraterLuG, metaData.MandantLuG);
                    queryOutPutText = "<u><b><i>Bundesland mit Kammerbeiträgen</i></b></u>" +
                    "<br>Sie übernehmen ein Mandat, für das unter <b>Mandant| Steuer| Allgemeine Daten</b> der Länderschlüssel Bremen oder das Saarland geschlüsselt wurde." +
                                    "<br>Für die Lohnsteuerquartalsmeldung bzw. Lohnsteuerjahresmeldung können die Kammerbeiträge in der aktuellen Version von TORDEREL Datenübernahme nach LODAS nicht ermittelt werden." +
                                    "<br>Fügen Sie deshalb die Kammerbeiträge manuell unter <b>Mandant| Steuer| Allgemeine Daten| Nebenbuchführung</b> ein." +
                                    "<br>Ermitteln Sie zuerst die für den aktuellen Lohnsteueranmeldungszeitraum angefallenen Kammerbeiträge und wählen anschließend im Feld <b>Eingabe länderspezifischer Werte</b> den Wert <b>Beiträge zur Arbeitskammer</b>. Ergänzen Sie sodann den EUR-Betrag.";

                    result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                    if (result.OpSucceeded == false) return result;

                    // The inner query joins the current registration period from
                    // TBL_TMP_MDT_STEUER with the recorded periods of
                    // TBL_TMP_MDT_LST_ANMELDEZEITRAUM. It marks rows where the two differ and
                    // keeps only those with no Abr_Datum or an Abr_Datum inside DateFrom to
                    // DateTo. The outer query returns each distinct pair of differing current and
                    // previous period; no rows means no change of period.
                    query = string.Format(@" SELECT DISTINCT LSt_Anm_zeitraum as 'Anmeldezeitraum aktuell', LSt_An_zeitr as 'Anmeldezeitraum vorher'
        FROM (SELECT DISTINCT 
                      CASE WHEN TORDEREL.TBL_TMP_MDT_STEUER.LSt_Anm_zeitraum <> TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM.LSt_An_zeitr THEN 1
                      ELSE 0 END AS Unterschied, TORDEREL.TBL_TMP_MDT_STEUER.LSt_Anm_zeitraum, 
                      TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM.LSt_An_zeitr, TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM.Abr_Datum
              FROM    TORDEREL.TBL_TMP_MDT_STEUER INNER JOIN
                      TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM ON 
                      TORDEREL.TBL_TMP_MDT_STEUER.temp_mandant = TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM.temp_mandant AND 
                      TORDEREL.TBL_TMP_MDT_STEUER.temp_berater = TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM.temp_berater
              WHERE   (TORDEREL.TBL_TMP_MDT_STEUER.temp_berater = {0}) 
                      AND (TORDEREL.TBL_TMP_MDT_STEUER.temp_mandant = {1}) 
                      AND (TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM.Abr_Datum IS NULL 
                          OR
                          ((TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM.Abr_Datum >= CONVERT(DATETIME, '{2}', 102)) AND 
                          (TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM.Abr_Datum <= CONVERT(DATETIME, '{3}', 102))))) AS Tab
        WHERE     (Unterschied = 1)"
                    , metaData.BeraterLuG, metaData.MandantLuG, metaData.DateFrom.ToString("yyyyMMdd"), metaData.DateTo.ToString("yyyyMMdd"));
                    // Shown only when the query above found at least one differing pair.
                    queryOutPutText = "<u><b><i>Lohnsteueranmeldungsdaten konnten nicht ermittelt werden</i></b></u>" +
                                    "<br>Sie übernehmen ein Mandat, für das eine quartalsweise bzw. eine jährliche Lohnsteueranmeldung erfolgen muss. Bei diesem Mandat ist ein Wechsel des Anmeldezeitraums erfolgt. " +
                                    "Deshalb können die Anmeldedaten für die Lohnsteuer nicht ermittelt werden." +
                                    "<br>Ermitteln Sie die Werte für die Lohnsteueranmeldung manuell und tragen Sie die Werte in die Maske Mandantendaten| Steuer| Allgemeine Daten| Nebenbuchführung ein.";

                    result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                    if (result.OpSucceeded == false) return result;
                }
                // Runs regardless of LSTDataToLODAS and selects every column and row of the view
                // without an adviser or client filter.
                query = @"SELECT * FROM TORDEREL.LuG_qry_xx_Analyse_AnoMitarbeiter ";
                queryOutPutText = "<u><b><i>In Lohn und Gehalt wurde der Mandant für Arbeitnehmer online freigeschaltet.</i></b></u>" +
                    "<br>Die Registrierung muss in LODAS erneut unter Mandantendaten | Auswertungsdaten | Arbeitnehmer online durchgeführt werden. Informationen finden Sie auch in der Informationsdatenbank im Dokument 1080833. " +
                    "Die folgenden Personalnummern\u00A0besitzen in Lohn und Gehalt eine gültige Arbeitnehmer Online Registrierung:";

                result = FillWarningDataTableList(query, queryOutPutText, ref warningExportDataTableList);
                if (result.OpSucceeded == false) return result;
                // Reached only when every check succeeded. The last FillWarningDataTableList call
                // already set this, so it restates the overall outcome.
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                // Catches exceptions raised outside FillWarningDataTableList, for example while
                // building a query string or formatting the dates. The list keeps whatever was
                // collected so far.
                result.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Issue, "GetWarningExportDataTableList(...) failed : " + ex.Message);
            }
            return result;
        }

        #region private Result FillWarningDataTableList(string query, string tableName, ref List<DataTable> warningExportDataTableList)
        /// <summary>
        /// Runs one query and, if it returns at least one row, appends the table with its heading
        /// stored in TableName. The tableName parameter receives the heading HTML, not a database
        /// name. Exceptions from the query are caught here and turned into a failed Result, which
        /// makes GetWarningDataTableList stop.
        /// </summary>
        private Result FillWarningDataTableList(string query, string tableName, ref List<DataTable> warningExportDataTableList)
        {
            Result result = new Result
            {
                OpSucceeded = false
            };
            // Failure by default, so an exception from GetDataTable leaves OpSucceeded false.
            try
            {
                DataTable dataTable = _db.GetDataTable(query);
                // Null or zero-row results are dropped, so a check that finds nothing leaves
                // neither a section nor an empty table in the report.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // The TableName is the only place the heading lives; WriteWarningFiles reads
                    // it back through the table's ToString.
                    dataTable.TableName = tableName;
                    // The list is created on the first table that has rows. Because it is passed
                    // by ref, the new list reaches the caller's out variable.
                    if (warningExportDataTableList == null)
                        warningExportDataTableList = new List<DataTable>();
                    warningExportDataTableList.Add(dataTable);
                }
                // Success also covers the case where nothing was added.
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
                // The failure is logged here and its message returned, so the caller can both stop
                // and report the same text.
                LoggingService.Log(LogLevelEnum.Issue, "FillWarningExportDataTableList(...) failed : " + ex.Message);
            }
            return result;
        }
        #endregion
        #endregion
    }
}
