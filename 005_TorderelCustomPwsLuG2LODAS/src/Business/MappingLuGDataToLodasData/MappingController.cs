/*
 * Converts a client's source payroll tables into target import tables in two steps.
 * GetLuGDataTableList loads every listed source table for the configured Berater and Mandant and
 * names it tblImport_ plus an ID. ConvertLuGDataTablesToLodasDataTables then maps each loaded
 * table on its own. For each table, CreateMappingTablesInfos reads its field rules from
 * LuG_tbl_Mapping by that ID, CreateTableColumn builds one typed target column per rule, and the
 * row loop copies, looks up (through LuG_tbl_MappingWb) or rewrites each value. The name suffix
 * set in the first step is what ties a table to its rules, so the steps must run in that order.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData
{
    using De.Torderel.CPWS.Framework.Utils.Helpers;
    using De.Torderel.CPWS.Framework.Utils.Logging;
    using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Holds no per-run state besides its collaborators, so one instance can serve both steps as
    /// long as the same MetaData applies.
    /// </summary>
    public class MappingController
    {
        /// <summary>
        /// Supplies BeraterLuG and MandantLuG, which filter every source table; when it is null,
        /// GetLuGDataTableList fails at once.
        /// </summary>
        private readonly MetaData _metaData;
        private readonly De.Torderel.CPWS.Framework.Utils.DB.DBFunctions _db;
        private readonly LuGToLodasDbRepository _luGToLodasDbRepository;

        public MappingController(MetaData metaData)
        {
            // All reads go through the shared work database connection, while conversion-problem
            // rows are written through the repository.
            _db = Common.AppWorkDb;
            _metaData = metaData;
            _luGToLodasDbRepository = new LuGToLodasDbRepository();
        }

        /// <summary>
        /// Returns OpSucceeded true even when some listed tables could not be read or had no rows;
        /// those are just missing from luGDataTableList. The out list stays null only when the call
        /// fails before loading starts.
        /// </summary>
        public Result GetLuGDataTableList(out List<DataTable> luGDataTableList)
        {
            var result = new Result { OpSucceeded = false };
            luGDataTableList = null;
            try
            {
                if (_metaData == null)
                {
                    result.ErrorMessage = "MetaData ist nicht initialisiert!";
                    return result;
                }

                // Only import-list rows flagged Version1060 = 1 are used, and the ORDER BY fixes
                // the order of the output list and so the order of the later conversion.
                var defSql = "SELECT * FROM TORDEREL.LuG_tbl_ImportList where Version1060 = 1 ORDER BY TableType, TabImportID ";
                var estDefinition = _db.GetDataTable(defSql);
                if (estDefinition == null || estDefinition.Rows.Count == 0)
                {
                    result.ErrorMessage = "GetLuGImportTableList(...) failed : Die Importtabelle ist leer.";
                    return result;
                }

                luGDataTableList = new List<DataTable>();
                for (var i = 0; i < estDefinition.Rows.Count; i++)
                {
                    // Column 1 of the import list holds the source table name; rows without one
                    // are skipped.
                    if (string.IsNullOrEmpty(estDefinition.Rows[i].ItemArray[1].ToString()))
                        continue;

                    // Each source table is filtered to the rows of the current Berater and
                    // Mandant.
                    var selSql = string.Format("SELECT * FROM TORDEREL.{0} WHERE LuGBerater = {1} AND LuGMandant = {2}", estDefinition.Rows[i].ItemArray[1], _metaData.BeraterLuG, _metaData.MandantLuG);
                    if (string.IsNullOrEmpty(selSql)) continue;

                    try
                    {
                        var luGImportTable = _db.GetDataTable(selSql);
                        // Tables with no rows for this client are left out, so the list holds only
                        // tables with data.
                        if (luGImportTable.Rows.Count > 0)
                        {
                            // Column 3 of the import list becomes the suffix after the underscore,
                            // which CreateMappingTablesInfos later reads back as the TabImportID.
                            // A value containing an underscore would make that lookup fail.
                            luGImportTable.TableName = string.Format("tblImport_{0}", estDefinition.Rows[i].ItemArray[3]);
                            luGDataTableList.Add(luGImportTable);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log(LogLevelEnum.Error, "GetLuGImportTableList(...) failed : Die Tabelle " + estDefinition.Rows[i].ItemArray[1] + "  konnte nicht eingelesen werden. " +
                            ex.Message);
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "MappingController.GetLuGDataTableList() failed : " + e.Message);
                result.ErrorMessage = e.Message;
            }
            return result;
        }


        /// <summary>
        /// Collects the mapped tables of all inputs into one flat list. An empty input list gives
        /// an empty output list with success; a null list is rejected.
        /// </summary>
        public Result ConvertLuGDataTablesToLodasDataTables(List<DataTable> luGDataTableList, out List<DataTable> lodasImportDataTableList)
        {
            var result = new Result { OpSucceeded = false };
            lodasImportDataTableList = null;
            if (luGDataTableList == null)
            {
                result.ErrorMessage = "LuGDataTableList ist leer";
                return result;
            }

            try
            {
                lodasImportDataTableList = new List<DataTable>();
                // The problem table is emptied before any mapping, so after a run it lists only
                // the problems of this run.
                _luGToLodasDbRepository.ExecuteQuery("delete from TORDEREL.LuG_tbl_Konvertierungsproblem");
                foreach (var luGDataTable in luGDataTableList)
                {                    
                    var exportDataTableList = new List<DataTable>();
                    // A table whose mapping fails is logged inside that call and adds nothing
                    // here; the remaining tables are still converted.
                    GetMappingDataLuGToLodas(luGDataTable, ref exportDataTableList);
                    if (exportDataTableList != null)
                    {
                        foreach (var exportDataTable in exportDataTableList)
                        {
                            lodasImportDataTableList.Add(exportDataTable);
                        }
                    }
                }

                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "MappingController.ConvertLuGDataTablesToLodasDataTables() failed : " + e.Message);
                result.ErrorMessage = e.Message;
                
            }
            
            return result;
        }

        /// <summary>
        /// Builds one target table from one source table. Columns come from the mapping rules, rows
        /// from the distinct source rows, and the table is appended to exportDataTableList only
        /// when it has at least one row.
        /// </summary>
        private Result GetMappingDataLuGToLodas(DataTable sourceDataTable, ref List<DataTable> exportDataTableList)
        {
            var result = new Result { OpSucceeded = false };
            try
            {
                string tableName;
                List<MappingField> tableInfo;
                bool bLKMonth;
                // The month flag is set when the source table has a temp_monat column; that column
                // then gets an extra slot after the mapped ones.
                result = CreateMappingTablesInfos(sourceDataTable, out tableName, out tableInfo, out bLKMonth);
                if (!result.OpSucceeded)
                    return result;

                if (tableInfo == null)
                {
                    result.OpSucceeded = false;
                    result.ErrorMessage = "Keine Infos über den Feldern!";
                    return result;
                }

                var mappingTable = new DataTable(tableName);
                var nCaption = tableInfo.Count;
                // Reserves the extra slot for temp_monat so it is both selected from the source
                // and added as the last string column of the target.
                if (bLKMonth) nCaption++;
                var lngColumns = new string[nCaption];

                for (var i = 0; i < tableInfo.Count; i++)
                {
                    // Target columns are added in rule order, so column j of the target, column j
                    // of tmpTable and tableInfo[j] all describe the same field.
                    CreateTableColumn(tableInfo[i], ref mappingTable);
                    lngColumns[i] = tableInfo[i].FieldNameFS;
                }

                if (bLKMonth)
                {
                    lngColumns[lngColumns.Length - 1] = "temp_monat";
                    mappingTable.Columns.Add(lngColumns[lngColumns.Length - 1], Type.GetType("System.String"));
                }

                var tmpView = sourceDataTable.DefaultView;
                // ToTable with distinct set to true keeps only the listed source columns in
                // lngColumns order and merges identical source rows into one.
                var tmpTable = tmpView.ToTable(sourceDataTable.TableName, true, lngColumns);
                var bRowIsNotEmpty = false;
                for (var i = 0; i < tmpTable.Rows.Count; i++)
                {
                    var lngIndex = 0;
                    bRowIsNotEmpty = false;
                    var dr = mappingTable.NewRow();
                    for (var j = 0; j < tmpTable.Columns.Count; j++)
                    {
                        // Null or empty source values are written as DBNull whatever the field's
                        // rule says.
                        if (DBNull.Value != tmpTable.Rows[i].ItemArray[j] &&
                            !string.IsNullOrEmpty(tmpTable.Rows[i].ItemArray[j].ToString()))
                        {
                            if (!bRowIsNotEmpty) bRowIsNotEmpty = true;

                            #region Sonderfall für den Monat
                            // The month column is the last one and has no entry in tableInfo, so
                            // this check has to come before any tableInfo[j] access; its value is
                            // copied unchanged.
                            if (j == tmpTable.Columns.Count - 1 & bLKMonth)
                            {
                                dr[lngIndex] = tmpTable.Rows[i].ItemArray[j];
                                lngIndex++;
                                continue;
                            }
                            #endregion

                            // Value-range fields are translated through LuG_tbl_MappingWb. When no
                            // translation is found the cell is not set and keeps the new row's
                            // default.
                            if (tableInfo[j].WerteBereich)
                            {
                                #region Mapping für die Wertbereiche
                                object objValue;
                                var resultFieldMapping = GetFieldMappingValue(tableInfo[j], tmpTable.Rows[i].ItemArray[j], out objValue);
                                if (resultFieldMapping.OpSucceeded)
                                {
                                    if (objValue != null)
                                        dr[lngIndex] = objValue;
                                    else
                                        dr[lngIndex] = DBNull.Value;
                                }
                                #endregion
                            }
                            else
                            {
                                #region alle WB (siehe GD/Mapping.bas ... MapZeile() )

                                // ConvertProblem of 1 or more means the value must fit the
                                // target's integer digits, which are Stellen minus NKStellen. With
                                // Stellen 7 and NKStellen 2 the limit is 10^5, so 100000 is logged
                                // and replaced by 0, while 99999.99 is copied. double.Parse uses
                                // the current culture.
                                if (1 <= tableInfo[j].ConvertProblem)
                                {
                                    #region Fehlereintrag in die Tabelle TORDEREL.LuG_tbl_Konvertierungsproblem
                                    // Type 1 logs the first source column and the field's long
                                    // target name under a fixed period.
                                    if (1 == tableInfo[j].ConvertProblem)
                                    {
                                        var colStellen = tableInfo[j].Stellen - tableInfo[j].NKStellen;
                                        if (Math.Pow(10, colStellen) <=
                                            double.Parse(tmpTable.Rows[i].ItemArray[j].ToString()))
                                        {
                                            _luGToLodasDbRepository.ExecuteQuery(string.Format(
                                                "insert into TORDEREL.LuG_tbl_Konvertierungsproblem values ('{0}','01/1900','{1}','{2}')",
                                                EscapeSqlValue(tmpTable.Rows[i].ItemArray[0]),
                                                EscapeSqlValue(tableInfo[j].FieldLngNameLS),
                                                EscapeSqlValue(tmpTable.Rows[i].ItemArray[j])));

                                            dr[lngIndex] = 0;
                                        }
                                        else
                                        {
                                            dr[lngIndex] = tmpTable.Rows[i].ItemArray[j];
                                        }
                                    }
                                    else if (2 == tableInfo[j].ConvertProblem)
                                    {
                                        // Type 2 builds the period from column 1 of the source
                                        // row: its first two characters, a slash, then characters
                                        // 6 to 9. This needs that value's text to be at least ten
                                        // characters long.
                                        var colStellen = tableInfo[j].Stellen - tableInfo[j].NKStellen;
                                        if (Math.Pow(10, colStellen) <=
                                            double.Parse(tmpTable.Rows[i].ItemArray[j].ToString()))
                                        { 
                                            _luGToLodasDbRepository.ExecuteQuery(string.Format(
                                                "insert into TORDEREL.LuG_tbl_Konvertierungsproblem values ('{0}','{1}','{2}','{3}')",
                                                EscapeSqlValue(tmpTable.Rows[i].ItemArray[0]),
                                                EscapeSqlValue(tmpTable.Rows[i].ItemArray[1].ToString().Substring(0,2) + "/" + tmpTable.Rows[i].ItemArray[1].ToString().Substring(6,4)),
                                                EscapeSqlValue(tableInfo[j].FieldLngNameLS),
                                                EscapeSqlValue(tmpTable.Rows[i].ItemArray[j])));

                                            dr[lngIndex] = 0;
                                        }
                                        else
                                        {
                                            dr[lngIndex] = tmpTable.Rows[i].ItemArray[j];
                                        }
                                    }
                                    else
                                    {
                                        // Any other type above 2 logs a fixed 0 with the field's
                                        // long target name and the first source column.
                                        var colStellen = tableInfo[j].Stellen - tableInfo[j].NKStellen;
                                        if (Math.Pow(10, colStellen) <=
                                            double.Parse(tmpTable.Rows[i].ItemArray[j].ToString()))
                                        {    
                                            _luGToLodasDbRepository.ExecuteQuery(string.Format(
                                                "insert into TORDEREL.LuG_tbl_Konvertierungsproblem values (0,'01/1900','{0}','{1}')",
                                                EscapeSqlValue(tableInfo[j].FieldLngNameLS),
                                                EscapeSqlValue(tmpTable.Rows[i].ItemArray[0])));

                                            dr[lngIndex] = 0;
                                        }
                                        else
                                        {
                                            dr[lngIndex] = tmpTable.Rows[i].ItemArray[j];
                                        }
                                    }

                                    #endregion

                                }
                                else
                                {
                                    // LK_MONAT is reduced to its month number: the value is read
                                    // as a date, formatted as a two-digit month and parsed, so a
                                    // May value becomes "05" and then 5.
                                    if ("LK_MONAT" == tableInfo[j].FieldNameFS)
                                    {
                                        dr[lngIndex] = Convert.ToInt32(Convert.ToDateTime(tmpTable.Rows[i].ItemArray[j]).ToString("MM"));
                                    }
                                    else if ("FIBU_MA_GRUPPE" == tableInfo[j].FieldNameFS)
                                    {
                                        // A group of 0 becomes the text "Standard"; any other
                                        // group is copied unchanged. The value must be convertible
                                        // to an integer.
                                        if (Convert.ToInt32(tmpTable.Rows[i].ItemArray[j]) == 0)
                                            dr[lngIndex] = "Standard";
                                        else
                                            dr[lngIndex] = tmpTable.Rows[i].ItemArray[j];
                                    }
                                    else if ("System.DateTime" == mappingTable.Columns[j].DataType.FullName)
                                    {
                                        if ("NULL" == tmpTable.Rows[i].ItemArray[j].ToString())
                                            dr[lngIndex] = DBNull.Value;
                                        else
                                            dr[lngIndex] = tmpTable.Rows[i].ItemArray[j];
                                    }
                                    else
                                        dr[lngIndex] = tmpTable.Rows[i].ItemArray[j];
                                }
                                #endregion
                            }
                        }
                        else
                        {
                            dr[lngIndex] = DBNull.Value;
                        }
                        // lngIndex advances for every column, including empty ones, so it always
                        // equals j here.
                        lngIndex++;
                    }

                    if (bRowIsNotEmpty)
                    {
                        mappingTable.Rows.Add(dr);
                    }
                }

                if (mappingTable.Rows.Count > 0)
                {
                    // Tables where no row was kept are not exported at all.
                    exportDataTableList.Add(mappingTable);
                }

                tmpTable.Dispose();
                tmpView.Dispose();
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error,
                        "GetMappingLuGToLodas(DataTable sourceDataTable, ref  List<DataTable> exportDataTableList) failed : " +
                        e.Message);
            }
            return result;
        }
        /// <summary>
        /// Reads the mapping rules for one source table, matched by the TabImportID in the table
        /// name and by the source column names, ordered by ID. When the name does not have exactly
        /// one underscore, it returns a failed result with tableInfo left null.
        /// </summary>
        private Result CreateMappingTablesInfos(DataTable sourceDataTable, out string tableName, out List<MappingField> tableInfo, out bool bLKMonth)
        {
            var result = new Result(false, "");
            tableInfo = null;
            tableName = "";
            bLKMonth = false;

            var strWhere = "";
            for (var i = 0; i < sourceDataTable.Columns.Count; i++)
            {
                // Column names are compared in upper case, and each one adds an "OR FldNameFS =
                // ..." term to the filter.
                strWhere += string.Format("OR FldNameFS = '{0}' ", EscapeSqlValue(sourceDataTable.Columns[i].ColumnName.ToUpper()));
                if ("temp_monat" == sourceDataTable.Columns[i].ColumnName)
                {
                    bLKMonth = true;
                }
            }
            // Strips the leading "OR" of the first term. A source table with no columns makes
            // Remove throw here, outside the try, so the caller's catch handles it.
            strWhere = strWhere.Remove(0, 2);

            var tableNameInfos = sourceDataTable.TableName.Split('_');
            if (2 != tableNameInfos.Length)
                return result;

            var tabImportID = tableNameInfos[1];

            try
            {
                var sql = "SELECT  ID, TblName, FldNameFS, FldKrzNameLS,FldLngNameLS, Feld_de_id, WB, Ums, Typ, Stellen, NKStellen, KonvertProblem "
                            + "FROM  TORDEREL.LuG_tbl_Mapping " + string.Format("WHERE ((TabImportID = '{0}') AND ({1})) ORDER BY ID, TblName", EscapeSqlValue(tabImportID), strWhere);

                // Rows come back ordered by ID, which fixes the column order of the target table.
                using (var dataReader = _db.GetDataReader(sql))
                {
                    tableInfo = new List<MappingField>();
                    tableName = "";

                    while (dataReader.Read())
                    {
                        var mappingField = new MappingField();
                        // Null rule columns keep the defaults of MappingField, such as 0 for the
                        // numbers and an empty string for the texts.
                        if (DBNull.Value != dataReader[0]) mappingField.Id = Convert.ToInt32(dataReader[0]);
                        if (DBNull.Value != dataReader[1]) mappingField.TblName = dataReader[1].ToString().Trim();
                        if (DBNull.Value != dataReader[2]) mappingField.FieldNameFS = dataReader[2].ToString().Trim();
                        if (DBNull.Value != dataReader[3]) mappingField.FieldKrzNameLS = dataReader[3].ToString();
                        if (DBNull.Value != dataReader[4]) mappingField.FieldLngNameLS = dataReader[4].ToString();
                        if (DBNull.Value != dataReader[5]) mappingField.FieldDeId = Convert.ToInt32(dataReader[5]);
                        if (DBNull.Value != dataReader[6]) mappingField.WerteBereich = Convert.ToBoolean(dataReader[6]);
                        if (DBNull.Value != dataReader[7]) mappingField.UmsTyp = Convert.ToInt32(dataReader[7]);
                        if (DBNull.Value != dataReader[8]) mappingField.TypName = dataReader[8].ToString();
                        if (DBNull.Value != dataReader[9]) mappingField.Stellen = Convert.ToInt32(dataReader[9]);
                        if (DBNull.Value != dataReader[10]) mappingField.NKStellen = Convert.ToInt32(dataReader[10]);
                        if (DBNull.Value != dataReader[11]) mappingField.ConvertProblem = Convert.ToInt32(dataReader[11]);
                        // The target table takes the TblName of the first rule row that has one.
                        if (tableName == "") tableName = mappingField.TblName;

                        tableInfo.Add(mappingField);
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error, "CreateMappingTablesInfos(...) failed : " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Maps UmsTyp to the column type: 1 Int32, 2 Char, 3 Byte, 5 Decimal, 6 DateTime, and 4, 0
        /// or any other value String. The column is named by the short target name FieldKrzNameLS,
        /// not by the source name.
        /// </summary>
        private void CreateTableColumn(MappingField mappingField, ref DataTable dataTable)
        {
            var mappingType = Type.GetType("System.String");
            switch (mappingField.UmsTyp)
            {
                case 1:
                    {
                        mappingType = Type.GetType("System.Int32");
                        break;
                    }

                case 2:
                    {
                        mappingType = Type.GetType("System.Char");
                        break;
                    }

                case 3:
                    {
                        mappingType = Type.GetType("System.Byte");
                        break;
                    }

                case 4:
                    {
                        mappingType = Type.GetType("System.String");
                        break;
                    }

                case 5:
                    {
                        mappingType = Type.GetType("System.Decimal");
                        break;
                    }

                case 6:
                    {
                        mappingType = Type.GetType("System.DateTime");
                        break;
                    }
            }

            dataTable.Columns.Add(mappingField.FieldKrzNameLS, mappingType);
        }

        /// <summary>
        /// Succeeds only when a non-null WertBerLS exists for this rule's Id and FieldDeId and the
        /// source value as text; an unmatched value gives a failed result and a null output.
        /// </summary>
        private Result GetFieldMappingValue(MappingField mappingField, object sourceObjectValue, out object mappingObjectValue)
        {
            var result = new Result { OpSucceeded = false };
            mappingObjectValue = null;

            var strSql = "SELECT WertBerLS FROM TORDEREL.LuG_tbl_MappingWb "
            + string.Format("WHERE tblMappingId = {0} AND feld_de_id = {1} AND WertBerFS='{2}'", mappingField.Id, mappingField.FieldDeId, EscapeSqlValue(sourceObjectValue));
            var resultLocal = ExecuteReaderObject(strSql, out mappingObjectValue);
            if (resultLocal.OpSucceeded && mappingObjectValue != null)
            {
                result.OpSucceeded = true;
                return result;
            }

            return result;
        }

        /// <summary>
        /// Returns the first column of the last row whose value is not null. A query without rows
        /// still succeeds with a null output, while read errors fail it without logging.
        /// </summary>
        private Result ExecuteReaderObject(string query, out object objectValue)
        {
            var result = new Result { OpSucceeded = false };
            objectValue = null;

            var dataReader = _db.GetDataReader(query);
            try
            {
                while (dataReader.Read())
                {
                    if (DBNull.Value != dataReader[0])
                    {
                        objectValue = new object();
                        objectValue = dataReader[0];
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
            }
            finally
            {
                // Closes the reader in all cases so the shared connection is free for the next
                // query.
                if (!dataReader.IsClosed)
                {
                    dataReader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example a'b
        /// becomes a''b; null gives an empty string.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
    }
}
