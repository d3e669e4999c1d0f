/*
 * Decrypts a response file and parses its delimiter-separated text into rows of a DataTable
 * supplied by the caller. Import drives the flow: GetRawData yields the decrypted bytes,
 * DetermineHeader consumes the header up to its seventh delimiter, and ReadChunk then pulls one
 * record at a time as a fixed number of delimited values. Only the first record is used, through
 * DetermineResponseRzFieldOrder and FindChunkIdx, to decide which value position feeds each table
 * column. AddDataRow applies that mapping to every record and converts each value by its field's
 * type. All reads share one StreamReader that each call leaves where the next must start, so the
 * calls must run in this order.
 */
using System;
using De.Torderel.CPWS.Framework.RZ.Enums;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;

using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Security;

namespace De.Torderel.CPWS.Framework.RZ
{
    public class FvImportAdapter
    {
        /// <summary>
        /// Defaults to true, and the deletion in Import's finally block runs whether the import
        /// succeeds or fails.
        /// </summary>
        private bool _deleteResponseFile = true;
        /// <summary>
        /// The same encoding decrypts the file, turns the text back into bytes and reads those
        /// bytes in Import, so all three steps use one character mapping. Windows-1252, as DatenRZ
        /// reads the raw data, so the euro sign put back in GetRawData stays a euro sign (byte 0x80).
        /// </summary>
        private Encoding _encWin1252 = Encoding.GetEncoding("windows-1252");

        public bool DeleteFileAfterImport
        {
            set { _deleteResponseFile = value; }
            get { return _deleteResponseFile; }
        }

        // Die Antwortdatei wird zeichenweise gelesen: zuerst der Header (bis zum 7. Trennzeichen),
        // danach die Datensätze, deren Felder durch das RZ-Trennzeichen separiert sind.

        public byte[] GetRawData(string fqResponseFile, string strSafety)
        {
            // 1. Entschlüsselung der Antwortdatei
            string decrypted = Crypto.DecryptFile(fqResponseFile, _encWin1252, strSafety);

            // 2. Ersetzen von &x20AC durch Eurozeichen
            decrypted = decrypted.Replace("&x20AC", "€");

            // 3. Rückgabewert sind die Rohdaten (byte[]) in der verwendeten Encodierung
            return _encWin1252.GetBytes(decrypted);
        }

        /// <summary>
        /// Returns true when no exception escapes and false after logging one. Rows that AddDataRow
        /// cannot build are skipped there and do not make the result false.
        /// </summary>
        public bool Import(RzOrderDefinition rzOrderDef, string fqResponseFile, DataTableCreationStyle dtCreationStyle, DataTable dt, char rzDelim, string strSafety, string strBasisInfo)
        {
            try
            {
                // With any other column style nothing is read and the method returns true; the
                // finally block still deletes the file and adds the two extra columns.
                if (dtCreationStyle.dtColumnStyle == DataTableColumnStyle.USE_FIELDNAME)
                {
                    Byte[] rawData = GetRawData(fqResponseFile, strSafety);

                    using (StreamReader sr = new StreamReader(new MemoryStream(rawData), _encWin1252))
                    {
                        int currentOffset;
                        string header;
                        List<string> record1;

                        // Moves the reader past the header, so ReadChunk starts at the first
                        // record.
                        DetermineHeader(rzDelim, sr, out header, out currentOffset);
                        string[] headerFields = header.Split(new char[] { rzDelim });

                        int currentDataPosition;

                        if (strBasisInfo == "DALM")
                        {
                            // With N field definitions this reads 2N-1 values per record, one
                            // fewer than the other branch; for N = 3 that is 5 values instead of
                            // 6.
                            record1 = ReadChunk(sr, currentOffset, (rzOrderDef.FieldsByName.Count * 2) - 1, rzDelim, out currentDataPosition);
                        }
                        else
                        {
                            record1 = ReadChunk(sr, currentOffset, (rzOrderDef.FieldsByName.Count * 2), rzDelim, out currentDataPosition);
                        }

                        // der Datenstring muss so organisiert werden, dass er in die Reihenfolge der DataTable-Spalten passt
                        // (Datensätze/Datenstring ist in RZ-Reihenfolge vorliegend)

                        List<int> orderByDataTableColumns;      // chunkIdx auf Basis DataTable-Spalten bestimmen
                        Dictionary<int, RzField> dictChunkIdxToRzField = new Dictionary<int, RzField>();     // pro chunkIdx das zugehörige RzField

                        // Column positions are fixed from the first record only, so every later
                        // record must keep the same field order.
                        DetermineResponseRzFieldOrder(rzOrderDef, dt, record1, out orderByDataTableColumns, out dictChunkIdxToRzField);
                        AddDataRow(dt, orderByDataTableColumns, record1, dictChunkIdxToRzField);

                        // jetzt alle weiteren Datensätze lesen
                        if (strBasisInfo == "DALM")
                        {
                            List<string> record;
                            // The loop ends when ReadChunk returns an empty list at the end of the
                            // stream. A trailing value with no delimiter after it is never added.
                            while ((record = ReadChunk(sr, currentOffset, (rzOrderDef.FieldsByName.Count * 2) - 1, rzDelim, out currentDataPosition)).Count > 0)
                            {
                                AddDataRow(dt, orderByDataTableColumns, record, dictChunkIdxToRzField);
                            }
                        }
                        else
                        {
                            List<string> record;
                            while ((record = ReadChunk(sr, currentOffset, rzOrderDef.FieldsByName.Count * 2, rzDelim, out currentDataPosition)).Count > 0)
                            {
                                AddDataRow(dt, orderByDataTableColumns, record, dictChunkIdxToRzField);
                            }
                        }
                    }   // end using (streamreader erzeugen)

                    // Zusätzliches Feld 'Berater', wird immer hinzugefügt
                    if (!dt.Columns.Contains(DataTableCreationStyle.instance.columnNameBerater))
                    {
                        // The column is filled with Consultant only when it is added here. A table
                        // that already has the column keeps whatever values its rows hold.
                        dt.Columns.Add(DataTableCreationStyle.instance.columnNameBerater, Type.GetType("System.Int32"));
                        foreach (DataRow dr in dt.Rows)
                        {
                            dr[DataTableCreationStyle.instance.columnNameBerater] = rzOrderDef.Consultant;
                        }
                    }

                    // Zusätzliches Feld 'Mandant', wird immer hinzugefügt
                    if (!dt.Columns.Contains(DataTableCreationStyle.instance.columnNameMandant))
                    {
                        dt.Columns.Add(DataTableCreationStyle.instance.columnNameMandant, Type.GetType("System.Int32"));
                        foreach (DataRow dr in dt.Rows)
                        {
                            dr[DataTableCreationStyle.instance.columnNameMandant] = rzOrderDef.Client;
                        }
                    }

                }    // end if
                return true;
            }
            catch (Exception e)
            {
                // The exception is only logged; the caller learns of the failure through the false
                // return value.
                LoggingService.Log(LogLevelEnum.LL_DEBUG, "Import failed : " + e.Message);
                return false;
            }
            finally
            {
                // Runs in finally, so the response file is removed even when decryption or parsing
                // has thrown.
                if (_deleteResponseFile)
                {
                    FileIO.RemoveFile(fqResponseFile, true);
                }

                // Zusätzliches Feld 'Berater', wird immer hinzugefügt
                if (!dt.Columns.Contains(DataTableCreationStyle.instance.columnNameBerater))
                {
                    // Ensures both extra columns exist after a failure as well; columns added here
                    // stay empty.
                    dt.Columns.Add(DataTableCreationStyle.instance.columnNameBerater, Type.GetType("System.Int32"));
                }

                // Zusätzliches Feld 'Mandant', wird immer hinzugefügt
                if (!dt.Columns.Contains(DataTableCreationStyle.instance.columnNameMandant))
                {
                    dt.Columns.Add(DataTableCreationStyle.instance.columnNameMandant, Type.GetType("System.Int32"));
                }
            }
        }

        /// <summary>
        /// Reads one character at a time until the seventh delimiter or the end of the stream. The
        /// delimiter is kept in header, and currentIdx counts the characters consumed.
        /// </summary>
        private static void DetermineHeader(char rzDelim, StreamReader sr, out string header, out int currentIdx)
        {
            char[] buf = new char[1];
            int cntDelim = 0;
            int numDelimUntilHeaderIsFound = 7;
            header = String.Empty;
            currentIdx = 0;
            while (sr.Peek() >= 0)
            {
                //Read Returns the next character(s) or -1 if no more characters are present(afterwards Peek() = -1).
                sr.Read(buf, 0, 1);
                header += buf[0].ToString();
                currentIdx++;
                if (buf[0] == rzDelim) cntDelim++;
                if (cntDelim >= numDelimUntilHeaderIsFound) break;
            }
        }

        /// <summary>
        /// Every column already in the table is looked up in FieldsByName. The Berater and Mandant
        /// columns are added only after this mapping and all rows, so they are not looked up here.
        /// </summary>
        private void DetermineResponseRzFieldOrder(RzOrderDefinition rzOrderDef, DataTable dt, List<string> firstRecord, out List<int> orderByDataTableColumns, out Dictionary<int, RzField> dictChunkIdxToRzField)
        {
            orderByDataTableColumns = new List<int>();
            dictChunkIdxToRzField = new Dictionary<int, RzField>();

            // im ersten erhaltenen Datensatz werden die RZ-Fields ihren Positionen zugeordnet:
            // der Feldname (KZF) steht an einer ungeraden Position, der Wert an der darauf folgenden.
            // Die Spaltenposition bestimmt die Reihenfolge -> Eintrag pro Spalte = chunkIdx

            foreach (DataColumn dc in dt.Columns)
            {
                RzField curRzField = null;
                int chunkIdx;
                string dataTableColumnName = dc.ColumnName;

                if (dataTableColumnName == "_ABR_INTERVAL")
                {
                    curRzField = rzOrderDef.FieldsByName["_ABR_INTERVAL"];
                    // Index 0 of a record holds this field's value; it has no name entry before
                    // it.
                    chunkIdx = 0;   // wird vom RZ immer als 1-tes Feld zurückgegeben
                }
                else
                {
                    curRzField = rzOrderDef.FieldsByName[dataTableColumnName];
                    // A Kzf not found at an odd position gives -1, which is checked on the next
                    // line.
                    chunkIdx = FindChunkIdx(firstRecord, curRzField.Kzf);
                    HelperRoutines.ThrowExOnUnmatchedCondition(chunkIdx != -1, "cannot determine chunk field idx for RzField " + curRzField.Name);
                }

                orderByDataTableColumns.Add(chunkIdx);
                // Two columns that resolve to the same position make Add throw on the duplicate
                // key, and the whole import then fails.
                dictChunkIdxToRzField.Add(chunkIdx, curRzField);
            }

        }

        /// <summary>
        /// If a record is too short for a mapped index, or a conversion throws, the exception is
        /// logged and the row is not added.
        /// </summary>
        private void AddDataRow(DataTable dt, List<int> orderByDataTableColumns, List<string> record, Dictionary<int, RzField> dictChunkIdxToRzField)
        {
            try
            {
                DataRow row = dt.NewRow();
                for (int dcPos = 0; dcPos < dt.Columns.Count; dcPos++)
                {
                    // orderByDataTableColumns[dcPos] is the record index chosen for column dcPos,
                    // so table order and record order can differ.
                    string curValue = record[orderByDataTableColumns[dcPos]];
                    RzField curRzField = dictChunkIdxToRzField[orderByDataTableColumns[dcPos]];

                    // A field whose ClrType is not string, decimal or DateTime leaves its column
                    // unset in the new row.
                    if (curRzField.ClrType == typeof(string))
                    {
                        if (curValue.Trim().Length == 0)
                        {
                            row[dcPos] = DBNull.Value;
                        }
                        else
                        {
                            row[dcPos] = curValue.Trim();
                        }
                    }
                    else if (curRzField.ClrType == typeof(decimal))
                    {
                        curValue = curValue.Trim();
                        if (curValue.Length == 0)
                        {
                            row[dcPos] = DBNull.Value;
                        }
                        else
                        {
                            // Convert.ToDecimal and Convert.ToDateTime below parse with the
                            // current culture.
                            decimal ddVal = Convert.ToDecimal(curValue);
                            if (curRzField.DecimalPlace != null)
                            {
                                if (curRzField.DecimalPlace != (int)0)
                                {
                                    // Shifts the decimal point by DecimalPlace: "12345" with
                                    // DecimalPlace 2 becomes 12345 / 10^2 = 123.45. A null or zero
                                    // DecimalPlace keeps the parsed value as it is.
                                    ddVal = ddVal / (decimal)Math.Pow(10, (int)curRzField.DecimalPlace);
                                }
                            }
                            row[dcPos] = ddVal;
                        }
                    }
                    else if (curRzField.ClrType == typeof(DateTime))
                    {
                        curValue = curValue.Trim();
                        if (curValue.Length == 0)
                        {
                            row[dcPos] = DBNull.Value;
                        }
                        else
                        {
                            row[dcPos] = Convert.ToDateTime(curValue);
                        }
                    }
                }
                dt.Rows.Add(row);
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.LL_DEBUG, "AddDataRow failed : " + e.Message);
            }
        }

        private int FindChunkIdx(List<string> record, string kzf)
        {
            int chunkIdx = -1;

            for (int i = 0; i < record.Count; i++)
            {
                if (record[i] == kzf)
                {
                    // die Feldnamen (KZF) stehen an ungeraden Positionen, der zugehörige Wert
                    // steht an der Folgeposition
                    if (((i % 2) != 0))
                    {
                        // Example: in ["Q1","K1","10","K2","20"] the Kzf "K2" is found at 3 and
                        // gives 4, the position of "20". A match at an even index is a value, not
                        // a name, so it is ignored.
                        chunkIdx = i + 1;
                        break;
                    }
                }
            }
            return chunkIdx;
        }

        /// <summary>
        /// Collects values up to untilDelimCount delimiters. Each value is added without its
        /// delimiter, and an empty list means the stream was already at its end. currentPos is
        /// offSet plus the characters read in this call.
        /// </summary>
        private List<string> ReadChunk(StreamReader sr, int offSet, int untilDelimCount, char rzDelim, out int currentPos)
        {
            List<string> record = new List<string>();
            try
            {
                currentPos = offSet;
                char[] buf = new char[1];
                int cntDelim = 0;
                string dataValue = String.Empty;

                while (sr.Peek() >= 0)
                {
                    sr.Read(buf, 0, 1);
                    dataValue += buf[0].ToString();
                    currentPos++;
                    if (buf[0] == rzDelim)
                    {
                        cntDelim++;
                        // Removes the delimiter that was just appended, so "abc;" is stored as
                        // "abc" and ";" alone as an empty string.
                        dataValue = dataValue.Replace(rzDelim.ToString(), String.Empty);
                        record.Add(dataValue);
                        dataValue = String.Empty;
                    }
                    if (cntDelim >= untilDelimCount)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LL_DEBUG, "ReadChunk failed : " + ex);
                // The values read before the error are still returned, so the caller may receive a
                // partial record.
                currentPos = -1;
            }
            return record;
        }
    }

}
