/*
 * Builds the payroll import text files from a list of prepared DataTables. WriteLodasImportFiles
 * first writes one record-description line per table into a shared buffer. It then routes each
 * table's data rows into per-month buffers by table name, and calls WriteExportTXT once for each
 * filled buffer. The ReadTableData overloads turn a single row, a row collection or a selected row
 * array into semicolon-separated lines prefixed with the table's record id, using GetRowValue to
 * format each field by its column type. Every written file carries the same description block but
 * only its own slot's data rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Result = De.Torderel.CPWS.Framework.Utils.Helpers.Result;

namespace Torderel.Custom.Pws.LuG2LODAS.Business.LodasImport
{
    public class LodasImportFileWriter
    {
        /// <summary>
        /// Only a null list returns early with an error message. OpSucceeded is set once the loops
        /// finish without an exception escaping. The Results of ReadTableData are not checked, so
        /// failures it catches itself do not change the outcome; a failed WriteExportTXT ends the
        /// run with its error message.
        /// </summary>
        public Result WriteLodasImportFiles(List<DataTable> lodasDataTableList, MetaData metaData)
        {
            var result = new Result { OpSucceeded = false };

            if (lodasDataTableList == null)
            {
                result.ErrorMessage = "LodasDataTableList ist leer";
                return result;
            }

            try
            {
                StringBuilder sbTableData = new StringBuilder();
                // The apostrophe quotes string values in the data rows. The semicolon is handed to
                // WriteExportTXT, whose parameters come in the opposite order, so the header names
                // the apostrophe as Stringbegrenzer and the semicolon as Feldtrennzeichen.
                string fieldBorder = "'";
                string stringBorder = ";";

                // Counts the months of the period inclusively, in either order because of
                // Math.Abs; November of one year to February of the next gives 3 + 1 = 4.
                var iCountExportSetEntries = Math.Abs(12 * metaData.DateTo.Year + metaData.DateTo.Month - (12 * metaData.DateFrom.Year + metaData.DateFrom.Month)) + 1;
                // January runs use a single buffer for everything. Other runs get one buffer per
                // period month plus a final slot for the tables routed to the last index below.
                var iCountStringBuilderValues = metaData.IsJanuary ? 1 : iCountExportSetEntries + 1;

                var sbDataValues = new StringBuilder[iCountStringBuilderValues];
                var sbRowValue = new StringBuilder();

                for (var idxTable = 0; idxTable < lodasDataTableList.Count; idxTable++)
                {
                    var tableRow = "";
                    var sourceDataTable = lodasDataTableList[idxTable];
                    // Record ids are the 1-based list position, and each data row gets the same id
                    // as a prefix, so it pairs with its description line.
                    var tableId = idxTable + 1;

                    // For id 2, table t and columns a, temp_monat, b, this gives "2;t;a;b;".
                    // temp_monat is left out here and in ReadTableData so that description and
                    // data columns line up.
                    tableRow = string.Format("{0};{1};", tableId, sourceDataTable.TableName);
                    for (var iCol = 0; iCol < sourceDataTable.Columns.Count; iCol++)
                    {
                        if ("temp_monat" != sourceDataTable.Columns[iCol].ColumnName)
                        {
                            tableRow += sourceDataTable.Columns[iCol].ColumnName + ";";
                        }
                    }

                    // The description is added before the switch, so tables whose data is skipped
                    // below still appear in every file's description block.
                    sbTableData.Append(tableRow).AppendLine();

                    switch (sourceDataTable.TableName)
                    {
                        case "u_lod_mpd_betriebsstaette":
                            {
                                // The continue applies to the for loop, so a site table with
                                // exactly one row adds no data rows; any other row count goes on
                                // to slot 0.
                                if (sourceDataTable.Rows.Count == 1) continue;
                                sbRowValue = new StringBuilder();
                                ReadTableData(sourceDataTable, sourceDataTable.Rows, tableId, fieldBorder, ref sbRowValue, false);
                                if (sbDataValues[0] == null)
                                    sbDataValues[0] = new StringBuilder();

                                sbDataValues[0].Append(sbRowValue.ToString()).AppendLine();
                            }
                            break;

                        case "u_lod_psd_lk_steuer":
                        case "u_lod_psd_lk_brutto_netto_vwl":
                        case "u_lod_psd_lk_sozialvers":
                        case "u_lod_psd_lk_sv_priv_sv_werte":
                        case "u_lod_psd_lk_sv_frw_sv_werte":
                        case "u_lod_psd_lk_altersvorsorge":
                        case "u_lod_psd_lk_kug_wag":
                            {
                                // Without ApplyLA these tables add no data rows, only their
                                // description.
                                if (!metaData.ApplyLA) continue;

                                // iMonth counts calendar months from the month of DateFrom and
                                // wraps after December, while iMonthAdd is the buffer slot. With a
                                // 14-month period starting in January, slots 0 to 11 take months
                                // 1 to 12 and slots 12 and 13 take months 1 and 2 again.
                                var iMonth = metaData.DateFrom.Month;
                                var iMonthAdd = 0;

                                while (iMonthAdd < iCountExportSetEntries)
                                {
                                    if (iMonth == 13)
                                        iMonth = 1;

                                    // Rows are picked by comparing datum_mm#lk with the month
                                    // number as text. The brackets are needed because # delimits
                                    // date literals in DataTable filter expressions.
                                    var sourceRows = sourceDataTable.Select(string.Format("[datum_mm#lk] = '{0}'", iMonth));

                                    if ((sourceRows != null) && (sourceRows.Length > 0))
                                    {
                                        sbRowValue = new StringBuilder();
                                        ReadTableData(sourceDataTable, sourceRows, tableId, fieldBorder, ref sbRowValue, false);
                                        // Buffers are created only when a month has rows; a slot
                                        // left null later produces no file.
                                        if (sbDataValues[iMonthAdd] == null)
                                            sbDataValues[iMonthAdd] = new StringBuilder();
                                        sbDataValues[iMonthAdd].Append(sbRowValue.ToString()).AppendLine();
                                    }

                                    iMonth++;
                                    iMonthAdd++;
                                }
                            }
                            break;

                        case "u_lod_mpd_fibu_konten_basis":
                            {
                                sbRowValue = new StringBuilder();
                                // Passing true makes ReadTableData drop rows whose text contains
                                // "Standard".
                                ReadTableData(sourceDataTable, sourceDataTable.Rows, tableId, fieldBorder, ref sbRowValue, true);
                                if (sbDataValues[0] == null)
                                    sbDataValues[0] = new StringBuilder();

                                sbDataValues[0].Append(sbRowValue.ToString()).AppendLine();
                            }
                            break;

                        case "u_lod_psd_avs_basis":
                        case "u_lod_psd_avs_pausch":
                        case "u_lod_psd_avs_ag_anteil_ein":
                        case "u_lod_psd_avs_ag_anteil_lfd":
                        case "u_lod_psd_avs_an_anteil_ein":
                        case "u_lod_psd_avs_an_anteil_lfd":
                        case "u_lod_psd_avs_ag_proz_lfd":
                        case "u_lod_psd_avs_ag_proz_ein":
                        case "u_lod_psd_avs_an_proz_lfd":
                        case "u_lod_psd_avs_an_proz_ein":
                            // With ApplyLA all rows go to the first slot. Otherwise the rows are
                            // split over the period months by temp_monat.
                            if (metaData.ApplyLA)
                            {
                                sbRowValue = new StringBuilder();
                                ReadTableData(sourceDataTable, sourceDataTable.Rows, tableId, fieldBorder, ref sbRowValue, false);
                                if (sbDataValues[0] == null)
                                    sbDataValues[0] = new StringBuilder();

                                sbDataValues[0].Append(sbRowValue.ToString()).AppendLine();
                            }
                            else
                            {
                                var dtExportDate = metaData.DateFrom;
                                var iMonthAdd = 0;

                                while (iMonthAdd < iCountExportSetEntries)
                                {
                                    DateTime dtTemp = dtExportDate.AddMonths(iMonthAdd);

                                    sbRowValue = new StringBuilder();

                                    // temp_monat is matched against the year followed by the
                                    // two-digit month, so month 3 of year Y is looked up as Y
                                    // followed by 03. Rows of months outside the period are never
                                    // picked.
                                    var sourceRows = sourceDataTable.Select(string.Format("temp_monat = '{0}{1:00}'", dtTemp.Year, dtTemp.Month));

                                    if ((sourceRows != null) && (sourceRows.Length > 0))
                                    {
                                        ReadTableData(sourceDataTable, sourceRows, tableId, fieldBorder, ref sbRowValue, false);
                                        if (sbDataValues[iMonthAdd] == null)
                                            sbDataValues[iMonthAdd] = new StringBuilder();

                                        sbDataValues[iMonthAdd].Append(sbRowValue.ToString()).AppendLine();
                                    }

                                    iMonthAdd++;
                                }
                            }
                            break;
                        case "u_lod_psd_arbeitszeitkonto":
                        case "u_lod_psd_arbeitszeit_monat":
                        case "u_lod_mpd_fibu_konten_la":
                        case "u_lod_mpd_fibu_konten_sonst":
                        case "u_lod_mpd_kk_svschuld_betrag":
                        case "u_lod_mpd_vortragswerte_kk":
                        case "u_lod_mpd_kk_beitragsschuld":
                        case "u_lod_mpd_differenzvortraege":
                            {
                                sbRowValue = new StringBuilder();
                                ReadTableData(sourceDataTable, sourceDataTable.Rows, tableId, fieldBorder, ref sbRowValue, false);
                                // These tables always land in the last slot. In January runs that
                                // is slot 0. Otherwise it is the extra slot after the period,
                                // which the final loop dates DateFrom plus the month count.
                                if (sbDataValues[iCountStringBuilderValues - 1] == null)
                                    sbDataValues[iCountStringBuilderValues - 1] = new StringBuilder();

                                sbDataValues[iCountStringBuilderValues - 1].Append(sbRowValue.ToString()).AppendLine();
                            }
                            break;

                        default:
                            {
                                // Tables not named above go with all their rows into slot 0.
                                sbRowValue = new StringBuilder();
                                ReadTableData(sourceDataTable, sourceDataTable.Rows, tableId, fieldBorder, ref sbRowValue, false);
                                if (sbDataValues[0] == null)
                                    sbDataValues[0] = new StringBuilder();

                                sbDataValues[0].Append(sbRowValue.ToString()).AppendLine();
                            }
                            break;
                    }
                }

                var dtBaseExportDate = metaData.DateFrom;

                if (metaData.IsJanuary)
                {
                    var writeResult = WriteExportTXT(metaData, dtBaseExportDate, stringBorder, fieldBorder, sbTableData, sbDataValues[0]);
                    if (!writeResult.OpSucceeded)
                    {
                        result.ErrorMessage = writeResult.ErrorMessage;
                        return result;
                    }
                }
                else
                {
                    // The loop runs up to the month count inclusive so that it reaches the extra
                    // last slot, and it skips slots never filled. A 3-month period writes at most
                    // 4 files, dated DateFrom plus 0 to 3 months.
                    for (var iLoopDataMonth = 0; iLoopDataMonth <= iCountExportSetEntries; iLoopDataMonth++)
                    {
                        DateTime dateTime = dtBaseExportDate.AddMonths(iLoopDataMonth);
                        if (sbDataValues[iLoopDataMonth] != null)
                        {
                            var writeResult = WriteExportTXT(metaData, dateTime, stringBorder, fieldBorder, sbTableData, sbDataValues[iLoopDataMonth]);
                            if (!writeResult.OpSucceeded)
                            {
                                result.ErrorMessage = writeResult.ErrorMessage;
                                return result;
                            }
                        }
                    }
                }
                result.OpSucceeded = true;
            }
            catch (System.Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "LodasImportFileWriter.WriteLODASImportFiles() failed : " + ex.Message);
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Joins the fields of one row into a line and appends it, prefixed with the record id, to
        /// sbRowValue. Values are read by column index from ItemArray. Text already in sbRowValue
        /// is never changed; the buffer only grows.
        /// </summary>
        private Result ReadTableData(DataTable sourceDataTable, DataRow dataRow, int tableId, string stringBorder, ref StringBuilder sbRowValue, bool bMAGruppeStandard)
        {
            var result = new Result { OpSucceeded = false };

            try
            {
                var rowValue = "";
                var sourceValue = "";
                for (var iCol = 0; iCol < sourceDataTable.Columns.Count; iCol++)
                {
                    if ("temp_monat" != sourceDataTable.Columns[iCol].ColumnName)
                    {
                        // A null value becomes just the separator, an empty field, so column
                        // positions stay aligned with the description line.
                        if (System.DBNull.Value == dataRow.ItemArray[iCol])
                        {
                            sourceValue = ";";
                        }
                        else
                        {
                            sourceValue = GetRowValue(sourceDataTable.Columns[iCol].DataType, dataRow.ItemArray[iCol], stringBorder);
                        }

                        rowValue += sourceValue;
                    }
                }

                // rowValue is empty only when the table has no column besides temp_monat; in that
                // case nothing is written.
                if ("" != rowValue)
                {
                    var bSkipRow = false;
                    // A match at index 0 is not skipped. String fields begin with the quote, so a
                    // first field 'Standard' is found at index 1 and the row is dropped. The
                    // search is case-sensitive and culture-sensitive.
                    if (bMAGruppeStandard && rowValue.IndexOf("Standard") > 0)
                    {
                        bSkipRow = true;
                    }

                    if (!bSkipRow)
                    {
                        // With id 3 and fields "'x';1;" the line becomes "3;'x';1;".
                        rowValue = string.Format("{0};{1}", tableId, rowValue);
                        sbRowValue.Append(rowValue).AppendLine();
                        rowValue = "";
                    }
                }

                result.OpSucceeded = true;
            }
            catch (System.Exception ex)
            {
                result.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "ExportLODAS.ReadTableData(...) failed : " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Formats one non-null value according to its column's CLR type name, always ending with
        /// the separator. Types not listed, such as Int64 or Double, yield an empty field.
        /// </summary>
        private string GetRowValue(System.Type columnType, object rowDataValue, string stringBorder)
        {
            var rowValue = "";

            switch (columnType.FullName)
            {
                case "System.String":
                    // With the apostrophe border, abc becomes 'abc'; and the value is inserted as
                    // it stands.
                    rowValue = string.Format("{0}{1}{0};", stringBorder, rowDataValue);
                    break;
                case "System.Boolean":
                    if (System.Convert.ToBoolean(rowDataValue))
                    {
                        rowValue = "1;";
                    }
                    else
                    {
                        rowValue = "0;";
                    }
                    break;
                case "System.Int32":
                case "System.Byte":
                    rowValue = rowDataValue + ";";
                    break;
                case "System.Char":
                    rowValue = rowDataValue + ";";
                    break;
                case "System.Decimal":
                    // The header declares a comma as decimal mark; HelperRoutines.ChangeDotKomma
                    // turns a dot of the decimal text into that comma, e.g. 6.50 becomes 6,50.
                    rowValue = HelperRoutines.ChangeDotKomma(rowDataValue.ToString(), false) + ";";
                    break;
                case "System.DateTime":
                    // This matches the TT.MM.JJJJ date format declared in the header; the time
                    // part is dropped.
                    rowValue = System.Convert.ToDateTime(rowDataValue).ToString(@"dd.MM.yyyy") + ";";
                    break;
                default:
                    rowValue = ";";
                    break;
            }

            return rowValue;
        }

        /// <summary>
        /// Passes each row of the collection to the single-row overload. A failing row is caught
        /// and logged there, and the remaining rows are still processed.
        /// </summary>
        private Result ReadTableData(DataTable sourceDataTable, DataRowCollection dataRowCollection, int tableId, string stringBorder, ref StringBuilder sbRowValue, bool bMAGruppeStandard)
        {
            var result = new Result { OpSucceeded = false };

            try
            {
                for (var iRow = 0; iRow < dataRowCollection.Count; iRow++)
                {
                    ReadTableData(sourceDataTable, dataRowCollection[iRow], tableId, stringBorder, ref sbRowValue, bMAGruppeStandard);
                }
                result.OpSucceeded = true;
            }
            catch (System.Exception ex)
            {
                result.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "ExportLODAS.ReadTableData(...) failed : " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Works like the collection overload, but on the array returned by DataTable.Select.
        /// </summary>
        private Result ReadTableData(DataTable sourceDataTable, DataRow[] dataRows, int tableId, string stringBorder, ref StringBuilder sbRowValue, bool bMAGruppeStandard)
        {
            var result = new Result { OpSucceeded = false };

            try
            {
                for (var iRow = 0; iRow < dataRows.Count(); iRow++)
                {
                    ReadTableData(sourceDataTable, dataRows[iRow], tableId, stringBorder, ref sbRowValue, bMAGruppeStandard);
                }
                result.OpSucceeded = true;
            }
            catch (System.Exception ex)
            {
                result.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "ExportLODAS.ReadTableData(...) failed : " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes one month's file. The header values are set through IniFile, and the description
        /// and data sections are then appended.
        /// </summary>
        private Result WriteExportTXT(MetaData metaData, DateTime dtExportDate, string fieldBorder, string stringBorder, StringBuilder sbTableData, StringBuilder sbDataValue)
        {
            var result = new Result { OpSucceeded = false };

            try
            {
                FileIO.EnsureDirectoryExists(metaData.OutputDir);

                var lodasMandant = 0;
                // A client number above zero in MandantLODASSpec overrides MandantLODAS for both
                // the file name and the header.
                if (metaData.MandantLODASSpec > 0)
                {
                    lodasMandant = metaData.MandantLODASSpec;
                }
                else
                {
                    lodasMandant = metaData.MandantLODAS;
                }

                // Advisor 123 and client 45 give _0000123_00045_ followed by year and month.
                // Numbers wider than the padding keep all their digits.
                var exportFile = string.Format(@"{0}\{1}_{2:0000000}_{3:00000}_{4}.txt", metaData.OutputDir, metaData.OutputFile, metaData.BeraterLODAS, lodasMandant, dtExportDate.ToString("yyyyMM"));
                // The header is written into this file and the sections are then appended, so the
                // file is removed first to keep content of an earlier run out of it.
                FileIO.RemoveFile(exportFile, true);

                var version_DB = "10.6";
                // Version_DB becomes 10.8 once the configured component reports at least 10.8;
                // otherwise it stays 10.6.
                if (Common.GetVersionAsDouble(Common.LODASConfig.ComponentId, "1.0", "DATA") >= 10.8)
                {
                    version_DB = "10.8";
                }

                var version_SST = "1.0";
                IniFile.WriteIniStringValue("ALLGEMEIN", "Ziel", "LODAS", exportFile);
                IniFile.WriteIniStringValue("ALLGEMEIN", "Version_SST", version_SST, exportFile);
                IniFile.WriteIniStringValue("ALLGEMEIN", "Version_DB", version_DB, exportFile);
                IniFile.WriteIniStringValue("ALLGEMEIN", "BeraterNr", metaData.BeraterLODAS.ToString(), exportFile);
                IniFile.WriteIniStringValue("ALLGEMEIN", "MandantenNr", lodasMandant.ToString(), exportFile);
                IniFile.WriteIniStringValue("ALLGEMEIN", "Stringbegrenzer", stringBorder, exportFile);
                IniFile.WriteIniStringValue("ALLGEMEIN", "Zahlenkomma", ",", exportFile);
                IniFile.WriteIniStringValue("ALLGEMEIN", "Feldtrennzeichen", fieldBorder, exportFile);
                IniFile.WriteIniStringValue("ALLGEMEIN", "Datumsformat", "TT.MM.JJJJ", exportFile);
                // The valid-from date is always the first of the export month, written with dots
                // as declared in Datumsformat; March gives 01.03. followed by the year.
                IniFile.WriteIniStringValue("ALLGEMEIN", "StammdatenGueltigAb", dtExportDate.ToString(@"01.MM.yyyy"), exportFile);

                // windows-1252 stores umlauts as single bytes, and the encoder replaces characters
                // outside that code page.
                var fileEncoding = "windows-1252";

                // The file is opened in append mode so the sections land after the header lines
                // written above.
                using (StreamWriter output = new StreamWriter(exportFile, true, Encoding.GetEncoding(fileEncoding)))
                {
                    output.WriteLine("");
                    output.WriteLine(@"[SATZBESCHREIBUNG]");
                    // Every file repeats the full description block, even when it carries data of
                    // only some tables.
                    output.WriteLine(sbTableData.ToString());
                    output.WriteLine("");
                    output.WriteLine(@"[STAMMDATEN]");
                    output.WriteLine(sbDataValue.ToString());
                    output.WriteLine("");
                    output.Close();
                }

                result.OpSucceeded = true;
            }
            catch (System.Exception ex)
            {
                result.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "LodasImportFileWriter.WriteExportTXT(...) failed : " + ex.Message);
            }

            return result;
        }
    }
}
