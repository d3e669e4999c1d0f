/*
 * Prepares a database and loads a folder of exported .asc table files into it, reporting each
 * outcome as a Result whose ErrMsg holds a numeric code. Initialize must run first. It lists the
 * backup folder, builds the database file path from the two numbers, opens an admin connection,
 * runs the setup statements and works out a local fallback folder. DeleteDatabaseContent then
 * empties the table named by each .asc file. BulkCopyInsertDatabase bulk-inserts the files,
 * switches to another source folder when a load fails, and finally revokes the rights and closes
 * the shared connection. All three methods share the file list, the DBFunctions wrapper and the
 * folder path that Initialize sets.
 */
#region

using System;
using System.IO;
using Torderel.Framework.Data;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.Logging;

#endregion

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Rz
{
    /// <summary>
    /// Obsolete makes every use of this class raise a compiler warning; the class itself still runs
    /// unchanged.
    /// </summary>
    [Obsolete]
    public class BulkCopyRzSicherung
    {
        /// <summary>
        /// Wraps the admin connection. It is created only in Initialize, and both later methods run
        /// every statement through it.
        /// </summary>
        private DBFunctions _dbFunktion;
        /// <summary>
        /// Admin connection, either passed to the constructor or opened by Initialize, which always
        /// replaces it.
        /// </summary>
        private ITorderelSqlConnection _idscBcRights;
        private DirectoryInfo _dirInformation;
        /// <summary>
        /// Listed once in Initialize; both later methods work on this snapshot, so files added to
        /// the folder afterwards are not seen.
        /// </summary>
        private FileInfo[] _fileInformation;

        /// <summary>
        /// Folder named in the BULK INSERT statements. It starts as the folder passed to
        /// Initialize, and BulkCopyInsertDatabase replaces it when a load fails.
        /// </summary>
        private string _sicherungsverzeichnis;
        /// <summary>
        /// Filled through the out parameter of GetConnectionAdmin and exposed as DbKey.
        /// </summary>
        private string _keyAdmin;

        /// <summary>
        /// Der Key der verschlüsselten Datenbank
        /// </summary>
        public string DbKey => _keyAdmin;

        /// <summary>
        /// Der Pfad zur TempDB
        /// </summary>
        public string DbPfad { get; private set; }

        private XmlDataContext xmlDataContext = new XmlDataContext();

        /// <summary>
        /// Local path of the database file, and the backup folder derived from it, which is the
        /// first fallback source for the bulk load.
        /// </summary>
        private string _lokalerDbPath;
        private string _lokalerSicherungspfad;

        public BulkCopyRzSicherung()
        {
        }

        /// <summary>
        /// Stores the given connection, path and key. Initialize overwrites all three and is the
        /// only place that creates the DBFunctions wrapper, so it is still required.
        /// </summary>
        public BulkCopyRzSicherung(ITorderelSqlConnection torderelSqlConnection, string dBpfad, string dBkey)
        {
            _idscBcRights = torderelSqlConnection;
            DbPfad = dBpfad;
            _keyAdmin = dBkey;
        }

        /// <summary>
        /// OpSucceeded is true only when every required step ran. Otherwise ErrMsg is 119 for a
        /// missing folder, 120 for a DBFunctionsException, 320 to 324 for the failing setup step,
        /// or 121 for anything else.
        /// </summary>
        public Result Initialize(string dataPath, string berater, string mandant, string sihoVerzeichnis)
        {
            Result result = new Result(false, "");

            try
            {
                Result erghelper = null;

                _sicherungsverzeichnis = sihoVerzeichnis;

                _dirInformation = new DirectoryInfo(sihoVerzeichnis);
                // GetFiles throws DirectoryNotFoundException for a missing folder, which the catch
                // below turns into code 119 with both numbers in the log.
                _fileInformation = _dirInformation.GetFiles();

                // Both numbers are zero-padded: dataPath D:\Daten, berater 123 and mandant 45 give
                // D:\Daten\0000123_00045\LUG.mdf. A non-numeric value makes int.Parse throw
                // FormatException, which ends as code 121.
                DbPfad = string.Format(@"{0}\{1:0000000}_{2:00000}\LUG.mdf", dataPath, int.Parse(berater), int.Parse(mandant));

                // Opens the admin connection and fills _keyAdmin; every setup statement below runs
                // on this connection.
                _idscBcRights = DBAccess.GetConnectionAdmin(DbPfad, out _keyAdmin);
                _dbFunktion = new DBFunctions(_idscBcRights);
                // Passes the current database name and a fixed certificate name to a procedure in
                // master; failure gives code 320.
                string strQuery =
                    "DECLARE @db_name sysname = DB_NAME()," +
                    " @cer_name sysname = N'DATEVU15_CER';" +
                    "EXEC [master].[dbo].[stp_dgp_set_db_cer]" +
                    " @db_name," +
                    " @cer_name;";

                erghelper = _dbFunktion.ExecuteStmt(strQuery);
                if (erghelper.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Succ DECLARE: " + erghelper.OpSucceeded + " Error: " + erghelper.ErrMsg);
                    throw new Exception("320");
                }

                //sp_grant
                StringBuilder sqlquery = null;
                // The statement text is looked up by name in the LODAS set of XML queries. This
                // one and the next two must each succeed, in this order, or Initialize stops with
                // code 321, 322 or 323.
                xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.LODAS, "sp_grant", null, null, out sqlquery);

                erghelper = _dbFunktion.ExecuteStmt(sqlquery.ToString());
                if (erghelper.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Succ sp_grant: " + erghelper.OpSucceeded + " Error: " + erghelper.ErrMsg);
                    throw new Exception("321");
                }

                //sp_bulkcopy
                sqlquery = null;
                xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.LODAS, "sp_bulkcopy", null, null, out sqlquery);

                erghelper = _dbFunktion.ExecuteStmt(sqlquery.ToString());
                if (erghelper.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Succ sp_bulkcopy: " + erghelper.OpSucceeded + " Error: " + erghelper.ErrMsg);
                    throw new Exception("322");
                }

                //sp_signatur
                sqlquery = null;
                xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.LODAS, "sp_signatur", null, null, out sqlquery);

                erghelper = _dbFunktion.ExecuteStmt(sqlquery.ToString());
                if (erghelper.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Succ sp_signatur: " + erghelper.OpSucceeded + " Error: " + erghelper.ErrMsg);
                    throw new Exception("323");
                }

                //sp_revoke_grant
                sqlquery = null;
                // The three revoke statements only log their outcome at debug level; a failure
                // here does not stop Initialize.
                xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.LODAS, "sp_revoke_grant", null, null, out sqlquery);

                erghelper = _dbFunktion.ExecuteStmt(sqlquery.ToString());
                LoggingService.Log(LogLevelEnum.Debug, "Succ sp_revoke_grant: " + erghelper.OpSucceeded + " Error: " + erghelper.ErrMsg);

                //sp_revoke_bulkcopy
                sqlquery = null;
                xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.LODAS, "sp_revoke_bulkcopy", null, null, out sqlquery);

                erghelper = _dbFunktion.ExecuteStmt(sqlquery.ToString());
                LoggingService.Log(LogLevelEnum.Debug, "Succ sp_revoke_bulkcopy: " + erghelper.OpSucceeded + "  Error: " + erghelper.ErrMsg);

                //sp_revoke_signatur
                sqlquery = null;
                xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.LODAS, "sp_revoke_signatur", null, null, out sqlquery);

                erghelper = _dbFunktion.ExecuteStmt(sqlquery.ToString());
                LoggingService.Log(LogLevelEnum.Debug, "Succ sp_revoke_signatur: " + erghelper.OpSucceeded + "  Error: " + erghelper.ErrMsg);

                // Rechteverleihung auf die Tabellen durch Stored Procedure
                erghelper = _dbFunktion.ExecuteStmt("Exec TORDEREL.stp_dgp_grant_bulk_to_lug_dbo");

                // A failure of the table rights procedure gives code 324 and leaves the local
                // paths below unset.
                if (erghelper.OpSucceeded == false)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Succ Execution Grant: " + erghelper.OpSucceeded + " Error: " + erghelper.ErrMsg);
                    throw new Exception("324");
                }

                // Takes the local path of the connection's database file and replaces LUG.mdf with
                // Sicherung, so C:\Lug\0000123_00045\LUG.mdf becomes
                // C:\Lug\0000123_00045\Sicherung. Replace is case-sensitive, so a file name
                // spelled otherwise leaves the path unchanged.
                _lokalerDbPath = _idscBcRights.DatabaseManager.GetLocalDatabasePathName(_idscBcRights.DatabasePathName, true);
                _lokalerSicherungspfad = _lokalerDbPath.Replace(@"LUG.mdf", "Sicherung");

                result.OpSucceeded = true;
            }
            catch (DirectoryNotFoundException exc)
            {
                LoggingService.Log(LogLevelEnum.Error, string.Format(XmlErrorMessageTranslator.GetMessageValue("119"), berater, mandant) + "\r\n" + exc.Message);
                result.ErrMsg = "119";
            }
            catch (DBFunctionsException exc)
            {
                LoggingService.Log(LogLevelEnum.Error, XmlErrorMessageTranslator.GetMessageValue("120") + "\r\n" + exc.Message);
                result.ErrMsg = "120";
            }
            catch (Exception exc)
            {
                LoggingService.Log(LogLevelEnum.Error, XmlErrorMessageTranslator.GetMessageValue("121") + "\r\n" + exc.Message);

                // Each setup step throws a plain exception whose message is its code, so the code
                // is read back from the message. Any other message, such as a parse error, becomes
                // 121.
                if(exc.Message == "320" ||
                    exc.Message == "321" ||
                    exc.Message == "322" ||
                    exc.Message == "323" ||
                    exc.Message == "324")
                {
                    result.ErrMsg = exc.Message;
                }
                else
                {
                    result.ErrMsg = "121";
                }
            }

            return result;
        }

        /// <summary>
        /// Löschen aller Datensätze in den Tabellen der Lug-Datenbank. 
        /// Notwendig um auch gelöschte Datensätze in der Übernahmedatenbank zu entfernen
        /// </summary>
        /// <returns></returns>
        public Result DeleteDatabaseContent()
        {
            // Starts as failure. Code 100 means a failed delete, and 101 to 104 mean a file, I/O,
            // connection or other error.
            Result result = new Result(false, "");

            try
            {
                for (int i = 0; i < _fileInformation.Length; i++)
                {
                    // The table name is the file name with every .asc removed and any ] doubled,
                    // wrapped in brackets: Lohn.asc gives delete from TORDEREL.[Lohn]. A non-empty
                    // ErrMsg stops the loop at once with code 100 and leaves the earlier tables
                    // already emptied.
                    if (_fileInformation[i].Name.Contains(".asc"))
                    {
                        LoggingService.Log(LogLevelEnum.Debug, DateTime.Now + " " + DateTime.Now.Millisecond + " delete from TORDEREL." + _fileInformation[i].Name.Replace(".asc", ""));

                        Result erghelper = _dbFunktion.ExecuteStmt("delete from TORDEREL.[" + _fileInformation[i].Name.Replace(".asc", "").Replace("]", "]]") + "]");
                        if (erghelper.ErrMsg != "")
                        {
                            LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("125") +
                                                "\r\n" + erghelper.ErrMsg);
                            result.ErrMsg = "100";
                            return result;
                        }

                        continue;
                    }

                    // A file without .asc does not stop the loop. It is logged and its question
                    // text goes into ErrMsg, while OpSucceeded still ends true, so the caller sees
                    // success together with a question for the user.
                    LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + " In der Sicherung ist eine unerwartete Datei enthalten, die nicht in die Lohn und Gehalt Datenbank eingespielt werden kann: " + _fileInformation[i].Name);
                    result.ErrMsg = "In der Sicherung ist eine unerwartete Datei enthalten, die nicht in die Lohn und Gehalt Datenbank eingespielt werden kann. Dies hat keine negativen Auswirkungen auf die Datenübernahme. Möchten Sie die Datenübernahme fortsetzen?";
                }

                result.OpSucceeded = true;
            }
            catch (FileNotFoundException exc)
            {
                LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("109") + "\r\n" + exc.Message);
                result.ErrMsg = "101";
            }
            catch (IOException exc)
            {
                LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("110") + "\r\n" + exc.Message);
                result.ErrMsg = "102";
            }
            catch (TorderelSqlConnectionException exc)
            {
                LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("111") + "\r\n" + exc.Message);
                result.ErrMsg = "103";
            }
            catch (Exception exc)
            {
                LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("112") + "\r\n" + exc.Message);
                result.ErrMsg = "104";
            }

            return result;
        }

        /// <summary>
        /// Einspielen der Asc-Dateien in die Lodas-Sicherung im Rechenzentrum
        /// </summary>
        /// <returns></returns>
        public Result BulkCopyInsertDatabase()
        {
            // _bIsFailure marks that the current pass hit a failed insert; failureCounter counts
            // the passes, at most three.
            bool _bIsFailure = false;
            Result result = new Result(false, "");

            int failureCounter = 0;
            int startIndex = 0;
            try
            {
                // Each pass starts at the file that failed in the previous pass, using the current folder. Example:
                // pass 1 fails and the folder switches to the local backup folder; pass 2 fails
                // and it switches to the folder on the first line of filepath.txt, if that file
                // and folder exist; pass 3 fails, the loop stops and the result is code 129. A
                // pass without a failed insert ends the loop.
                do
                {
                    _bIsFailure = false;
                    failureCounter += 1;

                    for (int i = startIndex; i < _fileInformation.Length; i++)
                    {
                        try
                        {
                            // Files whose name contains k600.asc are never inserted, although
                            // DeleteDatabaseContent still empties their table.
                            if (_fileInformation[i].Name.Contains("k600.asc"))
                            {
                                continue;
                            }
                            
                            if (_fileInformation[i].Name.Contains(".asc"))
                            {
                                LoggingService.Log(LogLevelEnum.Debug, DateTime.Now + " " + DateTime.Now.Millisecond + " BULK INSERT TORDEREL." + _fileInformation[i].Name.Replace(".asc", "") + " FROM '" +
                                        Path.Combine(_sicherungsverzeichnis, _fileInformation[i].Name) + @"' WITH (DATAFILETYPE = 'native')");

                                // Built like the delete statement, with single quotes in the path
                                // doubled for the T-SQL string literal. BULK INSERT opens the file
                                // from the database server, so the folder must be reachable from
                                // there.
                                string strQuery = "BULK INSERT TORDEREL.[" + _fileInformation[i].Name.Replace(".asc", "").Replace("]", "]]") + "] FROM '" +
                                    Path.Combine(_sicherungsverzeichnis, _fileInformation[i].Name).Replace("'", "''") + @"' WITH (DATAFILETYPE = 'native')";

                                // If the connection check fails, the pass is marked as failed and
                                // the next pass retries this file.
                                if (_dbFunktion.CheckDBConnection().OpSucceeded)
                                {
                                    try
                                    {
                                        // CommandTimeout 0 lets a large file load without a time
                                        // limit.
                                        var command = new System.Data.SqlClient.SqlCommand(strQuery, _dbFunktion.Connection.Connection) { CommandTimeout = 0 };
                                        command.ExecuteNonQuery();
                                        command.Dispose();
                                    }
                                    catch (Exception exc)
                                    {
                                        LoggingService.Log(LogLevelEnum.Error, "Fehlermeldung BC: " + exc.Message);
                                        LoggingService.Log(LogLevelEnum.Error, "Fehlermeldung BC: " + exc.StackTrace);
                                        LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "Zugriff auf das Verzeichnis der Freigabe verweigert");
                                        _bIsFailure = true;
                                        startIndex = i;

                                        if (failureCounter == 1)
                                        {
                                            _sicherungsverzeichnis = _lokalerSicherungspfad;
                                        }

                                        // The config file is read only on the second failure. A
                                        // missing line or a folder that does not exist keeps the
                                        // current folder, so pass 3 retries the local folder.
                                        if (failureCounter == 2 && File.Exists(Path.Combine(Common.AppConfigDirectory, "filepath.txt")))
                                        {
                                            string asciipfad;
                                            using (var sr = new StreamReader(Path.Combine(Common.AppConfigDirectory, "filepath.txt")))
                                            {
                                                asciipfad = sr.ReadLine();
                                            }

                                            if (asciipfad != null && Directory.Exists(asciipfad))
                                            {
                                                _sicherungsverzeichnis = asciipfad;
                                            }
                                        }
                                        // break leaves the file loop, so the do-while starts a new
                                        // pass from the failed file with the new folder.
                                        break;
                                    }
                                }
                                else
                                {
                                    _bIsFailure = true;
                                    startIndex = i;
                                    break;
                                }

                            }
                        }
                        catch (Exception exc)
                        {
                            // Any other error for one file is logged and sets code 105, but the
                            // pass goes on and no retry follows. The code can stay in ErrMsg even
                            // when OpSucceeded ends true.
                            LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("126") +
                                        "\r\n" + exc.Message);
                            result.ErrMsg = "105";
                        }
                    }
                }
                while (_bIsFailure && failureCounter < 3);

                result.OpSucceeded = true;

                // Only three failed passes turn the result into a failure, with code 129.
                if (failureCounter == 3 & _bIsFailure == true)
                {
                    result.OpSucceeded = false;
                    result.ErrMsg = "129";
                }
            }
            catch (FileNotFoundException exc)
            {
                LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("109") + "\r\n" + exc.StackTrace + "\r\n" + exc.Message);
                result.ErrMsg = "106";
            }
            catch (IOException exc)
            {
                LoggingService.Log(LogLevelEnum. Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("110") + "\r\n" + exc.StackTrace + "\r\n" + exc.Message);
                result.ErrMsg = "107";
            }
            catch (TorderelSqlConnectionException exc)
            {
                LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("111") + "\r\n" + exc.StackTrace + "\r\n" + exc.Message);
                result.ErrMsg = "108";
            }
            catch (Exception exc)
            {
                LoggingService.Log(LogLevelEnum.Error, DateTime.Now + " " + DateTime.Now.Millisecond + "\r\n" + XmlErrorMessageTranslator.GetMessageValue("112") + "\r\n" + exc.StackTrace + "\r\n" + exc.Message);
                result.ErrMsg = "109";
            }
            finally
            {
                // Runs on every path. The revoke procedure runs only when the connection's user
                // name matches the fixed name, and the connection is closed afterwards either way.
                try
                {
                    if (_dbFunktion.Connection.UserName == "D_A_LUG")
                    {
                        _dbFunktion.ExecuteStmt("EXECUTE TORDEREL.stp_dgp_revoke_bulk_from_lug_dbo");
                    }
                }
                catch (Exception e)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Revoke Grant Bulk Copy: " + e.Message);
                }
                _dbFunktion.CloseConnection();
            }

           
            return result;
        }
    }
}
