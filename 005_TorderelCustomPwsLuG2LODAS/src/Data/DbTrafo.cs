/*
 * Compares the version recorded in the working database with the running assembly's version and,
 * if they differ, copies the rows of twelve tables into static DataTables so they can later be
 * written back as INSERT statements. CompareDBVersion reads the stored version. If no version is
 * stored, it records the current one through SetDBVersion. If the versions differ, it fills the
 * DataTables through GetDataTable and reports OpSucceeded false. TablesInsert must run after that
 * mismatch: it turns each table into INSERT text via CreateInsertStmt and executes it, so these
 * static fields are the state shared between the two calls. The connection and XmlData are created
 * on demand by every public method; only CompareDBVersion and TablesInsert close and null the
 * connection.
 */
using De.Torderel.CPWS.Framework.Utils;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Torderel.Custom.Pws.LuG2LODAS.Data
{
    /// <summary>
    /// Klasse mit Methoden zur Transformation der LuG-Datenbank in die LODAS-Datenbank.
    /// </summary>
    internal class DbTrafo
    {
        /// <summary>
        /// Enthält das SQL-Statements für den Datenbankzugriff
        /// </summary>
        private static XmlData _xmlData;
        
        /// <summary>
        /// Enthält die Datenbankzugriffsobjekt
        /// </summary>
        private static DbLugToLodas _dbLugToLodas;

        #region Die Datatable-Objekte der Arbeits-DB (Kopie)
        // Objekt zur Aufnahme der KK-Vorbelegungs- und Speicherungsdaten
        private static DataTable _kkTemplate;
        /// <summary>
        /// Filled only when CompareDBVersion finds a version mismatch, like the other backup tables
        /// here. Stays null otherwise, and TablesInsert then skips it.
        /// </summary>
        private static DataTable _kkTemplateSave;
        
        // Objekt zur Aufnahme der LA-Vorbelegungs- und Speicherungsdaten
        private static DataTable _laTemplate;
        private static DataTable _laTemplateSave;

        // Objekt zur Aufnahme der NBA-Vorbelegungs- und Speicherungsdaten
        private static DataTable _nbaTemplate;
        private static DataTable _nbaTemplateSave;

        // Objekt zur Aufnahme der BAV-Vorbelegungs- und Speicherungsdaten
        private static DataTable _bavTemplate;
        private static DataTable _bavTemplateSave;

        // Objekt zur Aufnahme der Mandantenübernahmedaten des RZ
        private static DataTable _rzConsultClient;
        // Objekt zur Aufnahme der Mandantenübernahmedaten der App
        private static DataTable _appConsultClient;

        // Objekt zur Aufnahme der Protokollierungsdaten der Transformation
        private static DataTable _protokollierung;

        // Objekt zur Aufnahme der Datensätze aus der Tabelle TORDEREL.LuG_tbl_Warnhinweise
        private static DataTable _warnhinweise;


        #endregion

        /// <summary>
        /// Aktuelle Version der Anwendung
        /// </summary>
        private static string _appVersion = Assembly.GetCallingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Prüft welche Daten in der LODAS-Datenbank gespeichert werden müssen.
        /// </summary>
        /// <returns>Result-Wert</returns>
        public static Result CompareDBVersion()
        {
            // Stays successful on a matching version and on a first run. Only the mismatch branch
            // sets OpSucceeded to false.
            Result result = new Result(true, "");

            try
            {
                // Created here if missing, but the finally block below always closes and nulls it,
                // so every call to this method starts with a fresh connection.
                if (_dbLugToLodas == null)
                {
                    // Datenbankverbindung herstellen
                    _dbLugToLodas = new DbLugToLodas(Common.AppWorkDb);
                }

                if (_xmlData == null)
                {
                    // Klasse für den Zugriff auf die auf die App-Datenbank anlegen
                    _xmlData = new XmlData();
                }

                // SQL-Statement für den Datenbankzugriff und den Vergleich der Datenbankversionen besorgen
                StringBuilder sqlStmt = null;

                // The "<appversion>" placeholder in the SQL template from the XML file is replaced
                // with the running version before the query is returned.
                Dictionary<string, string> metaParams = new Dictionary<string, string>();
                metaParams.Add("<appversion>", _appVersion);

                // A failed lookup or a missing statement throws, which the catch below logs and
                // rethrows wrapped.
                result = _xmlData.GetSqlQuery(XmlMode.XML_CURRENT, "select_appdbversion", null, metaParams, out sqlStmt);
                if (!result.OpSucceeded || sqlStmt == null)
                {
                    // Abbruch
                    throw new Exception(result.ErrMsg);
                }

                // Vergleich mit der Datenbankversion
                string[] result4Compare = _dbLugToLodas.GetResultColumn(sqlStmt.ToString());
                // An empty result means no version row exists yet. That is treated as a first run:
                // the current version is written, success is returned and no data is backed up.
                // The finally block still closes the connection after this return.
                if (result4Compare == null || result4Compare.Length == 0)
                {
                    // erster Lauf
                    SetDBVersion();
                    return result;
                }

                // Only the first value of the returned column is compared, as an exact string
                // match against the assembly version text. Any difference, in any of its parts,
                // triggers the backup.
                if (result4Compare[0] != _appVersion)
                {
                    // Daten aus der Arbeits-Datenbank sichern
                    _kkTemplate = GetDataTable("select_KK_Vorbelegung");
                    // All twelve reads share the connection opened above. GetDataTable rethrows
                    // its errors, so a failing query aborts the backup through the catch below.
                    _kkTemplateSave = GetDataTable("select_KK_Speicherung");
                    _laTemplate = GetDataTable("select_LA_Vorbelegung");
                    _laTemplateSave = GetDataTable("select_LA_Speicherung");
                    _nbaTemplate = GetDataTable("select_NBA_Vorbelegung");
                    _nbaTemplateSave = GetDataTable("select_NBA_Speicherung");
                    _bavTemplate = GetDataTable("select_BAV_Vorbelegung");
                    _bavTemplateSave = GetDataTable("select_BAV_Speicherung");
                    _appConsultClient = GetDataTable("select_AppConsultClient");
                    _rzConsultClient = GetDataTable("select_RZConsultClient");

                    _protokollierung = GetDataTable("select_Protokollierung");
                    _warnhinweise = GetDataTable("select_Trafo_Warnhinweise");

                    // Here false means "versions differ, backup taken", which tells the caller
                    // that TablesInsert has data to restore. It does not signal an error.
                    result.OpSucceeded = false;
                }
                return result;
            }
            catch (Exception e)
            {
                // Logged first, then rethrown with the original exception kept as the inner
                // exception and its message reused.
                LoggingService.Log(LogLevelEnum.Error, e.Message);
                throw new Exception(e.Message, e);
            }
            finally
            {
                // Datenbankverbindung trennen
                if (_dbLugToLodas != null)
                {
                    _dbLugToLodas.Close();
                }
                // Nulling the field makes the next method that needs the connection open a new
                // one.
                _dbLugToLodas = null;
            }
        }

        /// <summary>
        /// Ausführung eines SQL-Statements
        /// </summary>
        /// <param name="stmtTag">Schlüssel für das SQL-Statement</param>
        /// <returns>Rückgabe eines DataTable-Objekts</returns>
        public static DataTable GetDataTable(string stmtTag)
        {
            // This empty table is replaced by the query result. On a failure the catch logs the
            // error and rethrows it.
            var dataTable = new DataTable();
            try
            {
                // The connection is left open on purpose: CompareDBVersion calls this method
                // repeatedly and closes the connection once, in its own finally.
                if (_dbLugToLodas == null)
                {
                    // Datenbankverbindung herstellen
                    _dbLugToLodas = new DbLugToLodas(Common.AppWorkDb);
                }

                if( _xmlData == null)
                {
                    // Klasse für den Zugriff auf die auf die App-Datenbank anlegen
                    _xmlData = new XmlData();
                }

                // SQL-Statement für den Datenbankzugriff besorgen
                StringBuilder sqlStmt = null;
                // No parameters or placeholders are passed, so the statement for stmtTag is used
                // exactly as stored in the XML file.
                Result result = _xmlData.GetSqlQuery(XmlMode.XML_CURRENT, stmtTag, null, null, out sqlStmt);
                // Both checks throw into the local catch, which logs the error and rethrows it
                // to the caller.
                if (!result.OpSucceeded)
                {
                    // Abbruch
                    throw new Exception(result.ErrMsg);
                }

                if (sqlStmt == null)
                {
                    // Abbruch
                    throw new Exception(result.ErrMsg);
                }
                // Replaces the empty placeholder table with the query result.
                dataTable = _dbLugToLodas.GetDataTable(sqlStmt.ToString());
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, e.Message);
                throw;
            }
            return dataTable;
        }

        /// <summary>
        /// Ausführung der INSERT Statements für die gesicherten Daten
        /// </summary>
        public static void TablesInsert()
        {
            // Depends on the static tables set by an earlier CompareDBVersion mismatch. Without
            // that call all of them are null, every builder stays null, and no statement is
            // executed.
            try
            {
                if (_dbLugToLodas == null)
                {
                    // Datenbankverbindung herstellen
                    _dbLugToLodas = new DbLugToLodas(Common.AppWorkDb);
                }

                // Für jede Konstellation aus der Arbeits-Datenbank ein Insert Statement erstellen
                StringBuilder sqlStmt0and1;
                // Each out builder is null when its table is null or has no rows, and holds one
                // INSERT line per row otherwise. The target table names are fixed here and must
                // match the tables the select statements read from.
                CreateInsertStmt(_kkTemplate, "LuG_tbl_KK_Vorbelegung", out sqlStmt0and1);
                
                StringBuilder sqlStmt0and2;
                CreateInsertStmt(_kkTemplateSave, "LuG_tbl_KK_Speicherung", out sqlStmt0and2);

                StringBuilder sqlStmt0and3;
                CreateInsertStmt(_laTemplate, "LuG_tbl_LA_Vorbelegung", out sqlStmt0and3);

                StringBuilder sqlStmt0and4;
                CreateInsertStmt(_laTemplateSave, "LuG_tbl_LA_Speicherung", out sqlStmt0and4);

                StringBuilder sqlStmt0and5;
                CreateInsertStmt(_nbaTemplate, "LuG_tbl_NBA_Vorbelegung", out sqlStmt0and5);

                StringBuilder sqlStmt0and6;
                CreateInsertStmt(_nbaTemplateSave, "LuG_tbl_NBA_Speicherung", out sqlStmt0and6);

                StringBuilder sqlStmt0and7;
                CreateInsertStmt(_bavTemplate, "LuG_tbl_BAV_Vorbelegung", out sqlStmt0and7);

                StringBuilder sqlStmt0and8;
                CreateInsertStmt(_bavTemplateSave, "LuG_tbl_BAV_Speicherung", out sqlStmt0and8);

                StringBuilder sqlStmt0and9;
                // For this target table CreateInsertStmt writes the column "Status" as "StatusID".
                CreateInsertStmt(_appConsultClient, "LuG_tbl_Anwendung_Berater_Mandantenuebernahme", out sqlStmt0and9);
                StringBuilder sqlStmt0and10;
                CreateInsertStmt(_rzConsultClient, "LuG_tbl_RZ_Berater_Mandantenuebernahme", out sqlStmt0and10);

                StringBuilder sqlStmt0and11;
                CreateInsertStmt(_protokollierung, "LuG_tbl_Protokollierung", out sqlStmt0and11);

                StringBuilder sqlStmt0and12;
                CreateInsertStmt(_warnhinweise, "LuG_tbl_Warnhinweise", out sqlStmt0and12);

                // Insert Statements in der LODAS-Datenbank ausfuehren
                if (sqlStmt0and1 != null)
                {
                    // Statements run in the order the tables were listed. If one batch throws, the
                    // remaining batches are skipped, and the catch logs the error and rethrows it
                    // to the caller.
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and1.ToString());
                }
                if (sqlStmt0and2 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and2.ToString());
                }
                if (sqlStmt0and3 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and3.ToString());
                }
                if (sqlStmt0and4 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and4.ToString());
                }
                if (sqlStmt0and5 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and5.ToString());
                }
                if (sqlStmt0and6 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and6.ToString());
                }
                if (sqlStmt0and7 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and7.ToString());
                }
                if (sqlStmt0and8 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and8.ToString());
                }
                if (sqlStmt0and9 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and9.ToString());
                }
                if (sqlStmt0and10 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and10.ToString());
                }
                if (sqlStmt0and11 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and11.ToString());
                }

                if (sqlStmt0and12 != null)
                {
                    _dbLugToLodas.ExecuteQuery(sqlStmt0and12.ToString());
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, e.Message);
                throw;
            }
            finally
            {
                // Datenbankverbindung trennen
                _dbLugToLodas.Close();
                // Runs even after an error, so the connection opened above is always released.
                _dbLugToLodas = null;
            }
        }

        /// <summary>
        /// Erstellung der INSERT Statements für die angegebene Datenhaltung in die Tabelle tableName
        /// </summary>
        /// <param name="dataTable">Datenobjekt</param>
        /// <param name="tableName">Tabellenname</param>
        /// <param name="sqlStmt">Rückgabeparameter für SQL-Statement</param>
        private static void CreateInsertStmt(DataTable dataTable, string tableName, out StringBuilder sqlStmt)
        {
            // Callers test for null to decide whether anything needs to be executed, so null must
            // be the result for empty input.
            sqlStmt = null;
            try
            {
                StringBuilder columnNames = new StringBuilder();
                StringBuilder columnValues = new StringBuilder();
                // Null or empty tables return with sqlStmt still null.
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    // Kein Abgleich notwendig
                    return;
                }

                // Values are rebuilt for every row, while the column list is built only during the
                // first row and reused for all later rows.
                for (int rows = 0; rows < dataTable.Rows.Count; rows++)
                {
                    columnValues.Clear();
                    for (int columns = 0; columns < dataTable.Columns.Count; columns++)
                    {
                        if (rows == 0)
                        {
                            // Each name gets a ", " prefix. Example: columns Id and Name first
                            // give ", Id, Name", and the removal below drops only the comma,
                            // leaving " Id, Name".
                            columnNames.Append(", ");
                            // This rename applies only to this one target table and only to a
                            // column named exactly "Status".
                            if ("LuG_tbl_Anwendung_Berater_Mandantenuebernahme" == tableName && "Status" == dataTable.Columns[columns].ColumnName)
                            {
                                // StatusID statt Status einsetzen
                                columnNames.Append("StatusID");
                            }
                            else
                            {
                                columnNames.Append(dataTable.Columns[columns].ColumnName);
                            }
                            
                            // Runs once, after the last column of the first row has been appended.
                            if (columns == dataTable.Columns.Count - 1 && columnNames.Length > 1)
                            {
                                // Führendes Komma aus der Aufzählung entfernen
                                columnNames.Remove(0, 1);
                            }
                        }

                        // Werte in der Var abspeichern
                        string val = "NULL";
                        // DBNull values keep the unquoted SQL literal NULL set just above.
                        if (System.DBNull.Value != dataTable.Rows[rows].ItemArray[columns])
                        {
                            if (dataTable.Columns[columns].DataType.FullName == "System.String")
                            {
                                // Single quotes are doubled so the text stays one literal: O'Brien
                                // becomes 'O''Brien'.
                                string help = dataTable.Rows[rows].ItemArray[columns].ToString().Replace("'", "''");
                                val = string.Format("'{0}'", help);
                            }
                            else if (dataTable.Columns[columns].DataType.FullName == "System.DateTime")
                            {
                                // The date is written in quotes in the culture-independent
                                // ISO 8601 form.
                                val = string.Format("'{0}'", Convert.ToDateTime(dataTable.Rows[rows].ItemArray[columns]).ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
                            }
                            else if (dataTable.Columns[columns].DataType.FullName == "System.Double" || dataTable.Columns[columns].DataType.FullName == "System.Decimal")
                            {
                                // Dezimaltrennzeichen "," muss durch "." ersetzt werden.
                                val = string.Format("{0}", dataTable.Rows[rows].ItemArray[columns]).Replace(',', '.');
                            }
                            else if (dataTable.Rows[rows].ItemArray[columns].ToString() == "True" || dataTable.Rows[rows].ItemArray[columns].ToString() == "False")
                            {
                                // Values whose text is "True" or "False" are recognised as
                                // booleans only by that string and written quoted, e.g. 'True'.
                                val = string.Format("'{0}'", dataTable.Rows[rows].ItemArray[columns]);
                            }
                            else
                            {
                                // All remaining types, such as integers, are written unquoted
                                // using their default string form.
                                val = string.Format("{0}", dataTable.Rows[rows].ItemArray[columns]);
                            }
                        }
                        // Values use the same prefix-then-strip scheme as the names: a row with 5
                        // and null yields ", 5, NULL", which becomes " 5, NULL".
                        columnValues.Append(", ");
                        columnValues.Append(val);

                        if (columns == dataTable.Columns.Count - 1 && columnValues.Length > 1)
                        {
                            // Führendes Komma aus der Aufzählung entfernen
                            columnValues.Remove(0, 1);
                        }
                    }

                    // Zusammenstellung des INSERT Statements
                    if (sqlStmt == null)
                    {
                        // Created only once the first row has been processed, so the builder stays
                        // null when no row is reached.
                        sqlStmt = new StringBuilder();
                    }
                    // One INSERT per row, each ending in "; " and a line break, so a whole table
                    // runs as a single batch. The schema TORDEREL is fixed here.
                    sqlStmt.AppendLine(string.Format("INSERT INTO TORDEREL.{0} ({1}) VALUES ({2}); ", tableName, columnNames.ToString(), columnValues.ToString()));
                }
            }
            catch (Exception e)
            {
                // On an error, sqlStmt keeps the INSERT lines of the rows already processed, and
                // the caller still executes those.
                LoggingService.Log(LogLevelEnum.Error, e.Message);
            }
        }

        /// <summary>
        /// Setzen der aktuellen Datenbankversion in die dafür entprechende Tabelle der LODAS-Datenbank
        /// </summary>
        public static void SetDBVersion()
        {
            // Does not close the connection itself. When called from CompareDBVersion, that
            // method's finally closes it.
            try
            {
                if (_dbLugToLodas == null)
                {
                    // Datenbankverbindung herstellen
                    _dbLugToLodas = new DbLugToLodas(Common.AppWorkDb);
                }

                if (_xmlData == null)
                {
                    // Klasse für den Zugriff auf die auf die App-Datenbank anlegen
                    _xmlData = new XmlData();
                }

                StringBuilder sqlStmt = null;
                // Tag im XML-SQL-File, welches das SQL-Statement enthält: insert_appdbversion
                Dictionary<string, string> metaParams = new Dictionary<string, string>();
                // Both placeholders receive the running version, so the stored application version
                // and database version are always equal after this call.
                metaParams.Add("<appversion>", _appVersion);
                metaParams.Add("<dbversion>", _appVersion);
                // The statement is fetched before the table is truncated, so a failed lookup
                // throws before anything is deleted.
                Result result = _xmlData.GetSqlQuery(XmlMode.XML_CURRENT, "insert_appdbversion", null, metaParams, out sqlStmt);
                if (!result.OpSucceeded)
                {
                    // Abbruch
                    throw new Exception(result.ErrMsg);
                }

                if (sqlStmt == null)
                {
                    // Abbruch
                    throw new Exception(result.ErrMsg);
                }

                // Löschen der Einträge die in der Datenbank liegen
                _dbLugToLodas.GetDB.TruncateTable("TORDEREL.LuG_tbl_AppDBVersion");
                // Neuer Eintrag einfügen
                result = _dbLugToLodas.ExecuteQuery(sqlStmt.ToString());
            }
            catch (Exception e)
            {
                // Errors are only logged, and the Result returned by ExecuteQuery is not checked,
                // so the caller cannot tell whether the version row was written.
                LoggingService.Log(LogLevelEnum.Error, e.Message);
            }
        }
    }
}
