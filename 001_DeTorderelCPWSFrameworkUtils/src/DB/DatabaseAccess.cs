/*
 * Static helpers that sit on a shared connection manager and an admin object, both held in
 * Globals. Connections are registered in the manager under a key, either generated or supplied by
 * the caller, and fetched back by that key. The wrapper overloads only choose the user: a
 * per-database user built from the file name, or a fixed admin user. Detach and delete take such a
 * key, so a connection must be registered first, while backup, restore and backup deletion go
 * straight to the admin object by path. Creating and transforming databases set properties on one
 * shared tool instance and then run it, so those properties carry over between calls.
 */
using System;
using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using Torderel.Framework.Data;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using System.IO;
using System.Runtime.Serialization;

namespace De.Torderel.CPWS.Framework.Utils.DB
{
    /// <summary>
    /// Exception thrown inside the helpers below when the database tool returns a non-OK code or a
    /// nested Result reports failure. The constructors cover the plain, message, wrapped-exception
    /// and serialization cases, and the protected one lets the type be rebuilt by .NET Framework
    /// serialization.
    /// </summary>
    [Serializable]
    public class DbAccessException : Exception
    {
        #region Constructors

        /// <summary>
        ///     constructor of default 
        /// </summary>
        public DbAccessException()
        {
        }

        /// <summary>
        ///     constructor with message
        /// </summary>
        /// <param name="msg"></param>
        public DbAccessException(string msg) : base(msg)
        {
        }

        /// <summary>
        ///     constructor with message and inner exception
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ex"></param>
        public DbAccessException(string msg, Exception ex) : base(msg, ex)
        {
        }

        /// <summary>
        ///     constructor with serialization information and streamingcontext
        /// </summary>
        /// <param name="si"></param>
        /// <param name="sc"></param>
        protected DbAccessException(SerializationInfo si, StreamingContext sc) : base(si, sc)
        {
        }

        #endregion
    }

    /// <summary>
    /// This class contains common functionality and defines several methods overloads for several usages:
    /// e.g. dabase operations (create, detach, backup, restore, delete...), database connection queries...
    /// </summary>
    public class DBAccess
    {
        /// <summary>
        /// neue Datenbank-Connection holen
        /// </summary>
        /// <param name="strDBPath">Pfad der Datenbankdatei</param>
        /// <param name="strUser">User zum Verbinden</param>
        /// <param name="strKey">Schluessel der DB-Connection im ConnectionManager</param>
        /// <returns>Datenbank-Connection</returns>
        public static ITorderelSqlConnection GetConnection(string strDBPath, string strUser, out string strKey)
        {
            // strKey starts empty so the out parameter is always assigned; it only takes the
            // generated key once AddNewGenerateKey has returned, and the connection is then
            // fetched by that key.
            ITorderelSqlConnection DBCon = null;
            strKey = "";
            try
            {
                strKey = Globals.ConnectionManager.AddNewGenerateKey(strDBPath, strUser);
                DBCon = Globals.ConnectionManager.Get(strKey);
            }
            catch (TorderelSqlConnectionException e)
            {
                // Failures of the manager's own connection exception type are logged, with the
                // inner message as a second entry when there is one, and then rethrown unchanged.
                // Other exception types are not caught here and also reach the caller.
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess GetConStr: '{0}'", e));
                if (e.InnerException != null)
                {
                    LoggingService.Log(LogLevelEnum.Error, e.InnerException.Message);
                }
                throw;
            }
            return DBCon;
        }

        /// <summary>
        /// Does the same registration as GetConnection with an out key, but any failure is logged
        /// as a warning plus an info entry with the full exception and then swallowed. Callers must
        /// test the result for null, and strKey may still be empty.
        /// </summary>
        public static ITorderelSqlConnection GetConnectionAdminUser(string strDBPath, string strUser, out string strKey)
        {
            ITorderelSqlConnection dbCon = null;
            strKey = "";
            try
            {
                strKey = Globals.ConnectionManager.AddNewGenerateKey(strDBPath, strUser);
                dbCon = Globals.ConnectionManager.Get(strKey);
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Warning,
                    $"DBAccess GetConStr: Zugriff auf PC_DB_Admin nich möglich: Access denied");
                LoggingService.Log(LogLevelEnum.Info, $"DBAccess GetConStr: '{e}'");
            }
            return dbCon;
        }

        /// <summary>
        /// Re-registers a connection under a key chosen by the caller. Any entry already stored
        /// under that key is removed first, so the new path/user pair replaces it, and the value
        /// AddNew returns is used as the key for Get. On failure the error is logged and null is
        /// returned, and the old entry may already have been removed by then.
        /// </summary>
        public static ITorderelSqlConnection GetConnection(string strDBPath, string strUser, string strKey)
        {
            ITorderelSqlConnection DBCon = null;
            try
            {
                if (Globals.ConnectionManager.ContainsKey(strKey))
                {
                    Globals.ConnectionManager.Remove(strKey);
                }
                DBCon = Globals.ConnectionManager.Get(Globals.ConnectionManager.AddNew(strKey, strDBPath, strUser));
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess GetConStr: '{0}'", e));
            }
            return DBCon;
        }

        /// <summary>
        /// Opens a connection as the per-database standard user and catches nothing, so failures
        /// reach the caller. Example: dbPath C:\Data\Kasse.db gives dbName Kasse and user
        /// D_A_KASSE.
        /// </summary>
        public static ITorderelSqlConnection GetConnection(string dbPath)
        {
            string dbName = Path.GetFileNameWithoutExtension(dbPath);
            // Path.GetFileNameWithoutExtension returns null only for a null path, so this guard
            // turns a null argument into an exception. An empty path gives an empty name and
            // passes the check.
            if (dbName == null)
            {
                throw new Exception("Das Pfad " + dbPath + " ist nicht gültig.");
            }
            string dbUser = "D_A_" + dbName.ToUpper();
            // The key is generated from path and user. If the manager holds that key, its entry is
            // removed and registered again under the same key with AddNew, and the connection from
            // that fresh registration is returned.
            string key = Globals.ConnectionManager.AddNewGenerateKey(dbPath, dbUser);
            if (Globals.ConnectionManager.ContainsKey(key))
            {
                Globals.ConnectionManager.Remove(key);
            }
            return Globals.ConnectionManager.Get(Globals.ConnectionManager.AddNew(key, dbPath, dbUser));
        }

        /// <summary>
        /// neue Datenbank-Connection holen
        /// </summary>
        /// <param name="strCompID">Component ID</param>
        /// <param name="strDataCategory">Datenverzeichnis, in dem die DB liegt</param>
        /// <param name="strDBFileName">Name der Datenbank ohne Dateiendung</param>
        /// <param name="strUser">User zum Verbinden</param>
        /// <param name="strKey">Schluessel der DB-Connection im ConnectionManager</param>
        /// <returns></returns>
        public static ITorderelSqlConnection GetConnection(string strCompID, string strDataCategory, string strDBFileName,
            string strUser, out string strKey)
        {
            // Finds the database by component id, data category and file name instead of by a full
            // path; strKey stays empty if key generation fails.
            ITorderelSqlConnection DBCon = null;
            strKey = "";
            try
            {
                strKey = Globals.ConnectionManager.AddNewGenerateKey(strCompID, strDataCategory, strDBFileName,
                    strUser);
                DBCon = Globals.ConnectionManager.Get(strKey);
            }
            catch (Exception e)
            {
                // Any exception is logged and null is returned, so callers must check both the
                // connection and the key.
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess GetConStr: '{0}'", e));
            }
            return DBCon;
        }

        /// <summary>
        /// neue Datenbank-Connection holen
        /// </summary>
        /// <param name="strCompID">Component ID</param>
        /// <param name="strDataCategory">Datenverzeichnis, in dem die DB liegt</param>
        /// <param name="strDBFileName">Name der Datenbank ohne Dateiendung</param>
        /// <param name="strUser">User zum Verbinden</param>
        /// <param name="strKey">Schluessel der DB-Connection im ConnectionManager</param>
        /// <returns></returns>
        public static ITorderelSqlConnection GetConnection(string strCompID, string strDataCategory, string strDBFileName,
            string strUser, string strKey)
        {
            // Unlike the path-based overload that takes a key, this one removes no existing entry
            // before AddNew, so the manager decides what a duplicate key does. Failures are logged
            // and give null.
            ITorderelSqlConnection DBCon = null;
            try
            {
                DBCon =
                    Globals.ConnectionManager.Get(Globals.ConnectionManager.AddNew(strKey, strCompID,
                        strDataCategory,
                        strDBFileName, strUser));
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess GetConStr: '{0}'", e));
            }
            return DBCon;
        }

        /// <summary>
        /// Builds the standard user from the file name, so C:\Data\kasse.db becomes D_A_KASSE. The
        /// name is derived outside any try block, so a null path throws a NullReferenceException
        /// here before GetConnection runs.
        /// </summary>
        public static ITorderelSqlConnection GetConnectionStandardUser(string strDBPath, out string strKey)
        {
            return GetConnection(strDBPath,
                "D_A_" + System.IO.Path.GetFileNameWithoutExtension(strDBPath).ToUpper(), out strKey);
        }

        /// <summary>
        /// Derives the user the same way as the out-key variant, then registers under the given
        /// key, replacing any entry already stored under it.
        /// </summary>
        public static ITorderelSqlConnection GetConnectionStandardUser(string strDBPath, string strKey)
        {
            return GetConnection(strDBPath,
                "D_A_" + System.IO.Path.GetFileNameWithoutExtension(strDBPath).ToUpper(), strKey);
        }

        /// <summary>
        /// strDBFileName already has no extension, so it is upper-cased as it is: kasse gives
        /// D_A_KASSE. A null name throws before the connection call.
        /// </summary>
        public static ITorderelSqlConnection GetConnectionStandardUser(string strCompID, string strDataCategory,
            string strDBFileName,
            out string strKey)
        {
            return GetConnection(strCompID, strDataCategory, strDBFileName, "D_A_" + strDBFileName.ToUpper(), out strKey);
        }

        /// <summary>
        /// Supplied-key form of the component-based standard-user connection. The user is built the
        /// same way, and the entry is added without removing an existing one.
        /// </summary>
        public static ITorderelSqlConnection GetConnectionStandardUser(string strCompID, string strDataCategory,
            string strDBFileName,
            string strKey)
        {
            return GetConnection(strCompID, strDataCategory, strDBFileName, "D_A_" + strDBFileName.ToUpper(), strKey);
        }

        /// <summary>
        /// Datenbank-Connection mit unterem Verwaltungs-User holen
        /// </summary>
        /// <param name="strDBPath">Pfad der Datenbankdatei</param>
        /// <param name="strKey">Schluessel der DB-Connection im ConnectionManager</param>
        /// <returns></returns>
        public static ITorderelSqlConnection GetConnectionAdmin(string strDBPath, out string strKey)
        {
            // Connects as the fixed user D_A_LUG for every database instead of the per-database
            // D_A_ user. Errors of the manager's connection exception type are rethrown.
            return GetConnection(strDBPath, "D_A_LUG", out strKey);
        }

        /// <summary>
        /// Datenbank-Connection mit unterem Verwaltungs-User holen, der auf die PCDB-System-Datenbank PC_DB_Admin hat
        /// </summary>
        /// <param name="strDBPath">Pfad zur PC_DB_Admin</param>
        /// <param name="strKey">Schluessel der DB-Connection im ConnectionManager</param>
        /// <returns></returns>
        public static ITorderelSqlConnection GetConnectionPcdbAdmin(string strDBPath, out string strKey)
        {
            // Goes through GetConnectionAdminUser, so a refused D_PCDB_ADMIN login gives null and
            // a warning instead of an exception.
            return GetConnectionAdminUser(strDBPath, "D_PCDB_ADMIN", out strKey);
        }

        /// <summary>
        /// Datenbank-Connection mit unterem Verwaltungs-User holen
        /// </summary>
        /// <param name="strDBPath">Pfad der Datenbankdatei</param>
        /// <param name="strKey">Schluessel der DB-Connection im ConnectionManager</param>
        /// <returns></returns>
        public static ITorderelSqlConnection GetConnectionAdmin(string strDBPath, string strKey)
        {
            // Replaces the entry under strKey with a D_A_LUG connection; returns null on failure.
            return GetConnection(strDBPath, "D_A_LUG", strKey);
        }

        /// <summary>
        /// Datenbank-Connection mit unterem Verwaltungs-User holen
        /// </summary>
        /// <param name="strCompID">Component ID des Datenverzeichnisses</param>
        /// <param name="strDataCategory">Datenverzeichnis, in dem die DB liegt</param>
        /// <param name="strDBFileName">Name der Datenbank ohne Dateiendung</param>
        /// <param name="strKey">Schluessel der DB-Connection im ConnectionManager</param>
        /// <returns></returns>
        public static ITorderelSqlConnection GetConnectionAdmin(string strCompID, string strDataCategory,
            string strDBFileName,
            out string strKey)
        {
            // Component-based admin connection with a generated key; on failure it returns null
            // and leaves the key empty.
            return GetConnection(strCompID, strDataCategory, strDBFileName, "D_A_LUG", out strKey);
        }

        /// <summary>
        /// Datenbank-Connection mit unterem Verwaltungs-User holen
        /// </summary>
        /// <param name="strCompID">Component ID des Datenverzeichnisses</param>
        /// <param name="strDataCategory">Datenverzeichnis, in dem die DB liegt</param>
        /// <param name="strDBFileName">Name der Datenbank ohne Dateiendung</param>
        /// <param name="strKey">Schluessel der DB-Connection im ConnectionManager</param>
        /// <returns></returns>
        public static ITorderelSqlConnection GetConnectionAdmin(string strCompID, string strDataCategory,
            string strDBFileName,
            string strKey)
        {
            // Adds the D_A_LUG connection under the given key without removing an earlier entry;
            // returns null on failure.
            return GetConnection(strCompID, strDataCategory, strDBFileName, "D_A_LUG", strKey);
        }

        /// <summary>
        /// Detach database / Datenbank loslösen
        /// </summary>
        /// <param name="strKey">ConnectionManager Schluessel der DB-Connection</param>
        /// <returns></returns>
        public static Result DetachDatabase(string strKey)
        {
            // The Result starts as failed with an empty message, so it reports success only after
            // the manager call has returned.
            Result result = new Result(false, string.Empty);
            try
            {
                // The key must already be registered. The connection is fetched twice, once for
                // its DatabaseManager and once for the path of its own database, which is then
                // detached with the flag set to true.
                Globals.ConnectionManager.Get(strKey).DatabaseManager.DetachDatabase(
                    Globals.ConnectionManager.Get(strKey).DatabasePathName, true);
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                // The log entry gets the full exception, while ErrMsg holds only the exception
                // message after a fixed prefix.
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess DetachDatabase: '{0}'", e));
                result.OpSucceeded = false;
                result.ErrMsg = "DBAccess DetachDatabase: Error while trying to detach database. " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Delete database / Datenbank loeschen
        /// </summary>
        /// <param name="strKey">ConnectionManager Schluessel der DB-Connection</param>
        /// <returns></returns>
        public static Result DeleteDatabase(string strKey)
        {
            Result result = new Result(false, string.Empty);
            try
            {
                // Deletes the file behind the connection registered under strKey, passing false as
                // the second argument where detaching passes true. The key must have been
                // registered first.
                Globals.ConnectionManager.Get(strKey).DatabaseManager.DeleteDatabase(
                    Globals.ConnectionManager.Get(strKey).DatabasePathName, false);
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess DetachDatabase: '{0}'", e));
                result.OpSucceeded = false;
                result.ErrMsg = "DBAccess DetachDatabase: Error while trying to detach database. " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Backup of database
        /// </summary>
        /// <param name="strDBPath">Pfad der Datenbankdatei</param>
        /// <param name="strBackupFile">Pfad der Backup-Datei</param>
        /// <param name="strDescription">Backupbeschreibung</param>
        /// <returns></returns>
        public static Result BackupDatabase(string strDBPath, string strBackupFile, string strDescription)
        {
            Result result = new Result(false, string.Empty);
            // A trailing .bak is cut off before the admin call, so both C:\Save\kasse.bak and
            // C:\Save\kasse reach BackupDatabase as C:\Save\kasse. The extension test is
            // case-sensitive, and any other extension is kept.
            if (System.IO.Path.GetExtension(strBackupFile) == ".bak")
                strBackupFile = strBackupFile.Remove(strBackupFile.LastIndexOf("."));

            try
            {
                // Backs up the database at strDBPath with the description, passing false as the
                // third argument; any exception becomes a failed Result.
                Globals.SQLAdmin.BackupDatabase(strDBPath, strBackupFile, false, strDescription);
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess DetachDatabase: '{0}'", e));
                result.OpSucceeded = false;
                result.ErrMsg = "DBAccess BackupDatabase: Error while trying to create backup of database. " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Restore database
        /// </summary>
        /// <param name="strDBPath">Pfad der Datenbankdatei</param>
        /// <param name="strBackupFile">Pfad der Backup-Datei</param>
        /// <returns></returns>
        public static Result RestoreDatabase(string strDBPath, string strBackupFile)
        {
            Result result = new Result(false, string.Empty);
            try
            {
                // The argument order differs from BackupDatabase: the backup file comes first and
                // the target database path second, followed by the flags false and true.
                Globals.SQLAdmin.RestoreDatabase(strBackupFile, strDBPath, false, true);
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess DetachDatabase: '{0}'", e));
                result.OpSucceeded = false;
                result.ErrMsg = "DBAccess RestoreDatabase: Error while trying to restore database. " + e.Message;
            }
            return result;
        }
        
        /// <summary>
        /// delete database backup
        /// </summary>
        /// <param name="strBackupFile">Pfad der Backup-Datei</param>
        /// <returns></returns>
        public static Result DeleteDBBackup(string strBackupFile)
        {
            Result result = new Result(false, string.Empty);
            try
            {
                // The path goes to the admin object unchanged, without the .bak handling that
                // BackupDatabase applies.
                Globals.SQLAdmin.DeleteBackup(strBackupFile);
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, String.Format("DBAccess DetachDatabase: '{0}'", e));
                result.OpSucceeded = false;
                result.ErrMsg = "DBAccess DeleteDBBackup: Error while trying to delete database backup. " + e.Message;
            }
            return result;
        }

        
        /// <summary>
        /// checks if the database exists and creates a new one, if it doesn't.
        /// </summary>
        /// <returns>Success / no success</returns>
        public static Result EnsureDatabaseSimple(ConfigDBNet cfg, string dbName, string dbmScriptName, string sqlScriptHome)
        {
            Result result = new Result(false, string.Empty);

            // The database sits directly in the config's current active data directory, so data
            // directory C:\Data and dbName work.db give C:\Data\work.db.
            string strDBPath = cfg.CurrentActiveDataDir;
            string strDBPathName = Path.Combine(strDBPath, dbName);
            try
            {
                // Creation runs only when the admin object reports the file missing. The directory
                // is ensured first so the tool has a place to write the file.
                if (!Globals.SQLAdmin.ExistDatabase(strDBPathName, false))
                {
                    FileIO.EnsureDirectoryExists(strDBPath);
                    LoggingService.Log(LogLevelEnum.Info,
                        $"DBAccess EnsureDatabase: Versuche die Datenbankdatei '{strDBPathName}' anzulegen");

                    LoggingService.Log(LogLevelEnum.Info,
                        $"DBAccess EnsureDatabase: Datenbank-Erstellungsskript '{dbmScriptName}' wird verwendet");

                    // Builds the database through the script tool with the given script name and
                    // SQL script directory; its Result replaces the initial one.
                    result = CreateDatabaseSimple(cfg, dbName, dbmScriptName, sqlScriptHome);

                    // first check if execution was successful, then log
                    if (!result.OpSucceeded)
                    {
                        // Throwing hands the failure to the catch below, which logs it and adds
                        // its own prefix, so ErrMsg CreateDatabase: X ends up as EnsureDatabase:
                        // CreateDatabase: X.
                        throw new DbAccessException(result.ErrMsg);
                    }

                    LoggingService.Log(LogLevelEnum.SuccessAudit, 
                        $"DBAccess EnsureDatabase: Datenbank '{strDBPathName}' wurde erfolgreich angelegt.");
                }
            }
            catch (Exception e)
            {
                // Exceptions from the existence check, the directory creation or the creation
                // itself all end here as a failed Result; nothing is rethrown.
                LoggingService.Log(LogLevelEnum.Error,
                    $"DBAccess EnsureDatabase: Datenbank nicht erreichbar: '{strDBPathName}'\r\nFehler: {e}");
                result.OpSucceeded = false;
                result.ErrMsg = "EnsureDatabase: " + e.Message;
            }
            return result;
        }
        
        /// <summary>
        /// checks if the database exists and creates a new one, if it doesn't.
        /// </summary>
        /// <param name="configOfProgToEnsureDB">To run this method its necessary to have full access to the DBAdministration</param>
        /// <param name="strScriptFile">savely compacted script</param>
        /// <param name="strLogDir">pfad fpr log file</param>
        /// <param name="strDBName">file name of the database (without path)</param>
        /// <returns>Success / no success</returns>
        public static Result EnsureDatabase(ConfigDBNet configOfProgToEnsureDB, string strScriptFile, string strLogDir,
            string strDBName)
        {
            Result result = new Result(false, string.Empty);

            string strDBPath = configOfProgToEnsureDB.CurrentActiveDataDir;
            try
            {
                // The existence check uses the data directory plus strDBName as given, while the
                // tool later receives the name without its extension.
                if (!Globals.SQLAdmin.ExistDatabase(Path.Combine(strDBPath, strDBName), false))
                {
                    FileIO.EnsureDirectoryExists(strDBPath);
                    LoggingService.Log(LogLevelEnum.Info,
                        $"DBAccess EnsureDatabase: Versuche die Datenbankdatei '{strDBPath}' anzulegen");

                    // CreateDatabase throws a DbAccessException named after the tool's error code
                    // when a run is not OK. That exception lands in this method's catch, so the
                    // caller still gets a Result: a code X gives ErrMsg EnsureDatabase: X.
                    result = CreateDatabase(configOfProgToEnsureDB, strScriptFile, strLogDir, strDBName);

                    // first check if execution was successful, then log
                    if (!result.OpSucceeded)
                    {
                        // A failed Result, which comes from a COM failure, is thrown here so that
                        // both failure paths share one catch block.
                        throw new DbAccessException(result.ErrMsg);
                    }

                    LoggingService.Log(LogLevelEnum.SuccessAudit,
                        $"DBAccess EnsureDatabase: Datenbank '{strDBPath}' wurde erfolgreich angelegt.");
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, $"DBAccess EnsureDatabase: Datenbank nicht erreichbar: '{strDBPath}'\r\nFehler: {e}");
                result.OpSucceeded = false;
                result.ErrMsg = "EnsureDatabase: " + e.Message;
            }
            return result;
        }
        
        /// <summary>
        /// Create database by DMDBMgmtX script
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dbName"></param>
        /// <param name="dbmScriptName"></param>
        /// <param name="sqlScriptHome"></param>
        /// <returns></returns>
        public static Result CreateDatabaseSimple(ConfigDBNet cfg, string dbName, string dbmScriptName, string sqlScriptHome)
        {
            Result result = new Result(false, string.Empty);
            
            try
            {
                // Reads the configuration's directories. The script definition is always
                // dimistd.xml inside the configuration directory, not a file the caller passes in.
                var konfigDir = cfg.KonfigDir;
                var logDir = cfg.LogDir;

                var xmlFile = Path.Combine(konfigDir, "dimistd.xml");
                
                // The tool is the shared instance from Globals, so every property set here stays
                // on it after the call. CreateDatabase and TransformDatabase do not reset the
                // caption, the component id or the runtime flag.
                IDimitra dimitra = Globals.Dimitra;
                dimitra.Caption = @"Arbeitsdatenbank wird erzeugt";
                dimitra.TorderelComponentId = cfg.ComponentId;
                dimitra.DatapathName = cfg.CurrentActiveDataDir;
                // The script gets its arguments as one pipe-separated string: script name
                // create_db, database work.db and home C:\Sql give create_db|work.db|C:\Sql.
                dimitra.ConditionString = $"{dbmScriptName}|{dbName}|{sqlScriptHome}";
                dimitra.LogPath = cfg.LogDir;
                dimitra.UseVC9Runtime = true;
                dimitra.XmlFile = xmlFile;
                // Only the return code decides success. A non-OK code leaves ErrMsg empty; only
                // thrown exceptions fill it.
                DimitraErrorCode runResult = dimitra.Execute();
                
                result.OpSucceeded = (runResult == DimitraErrorCode.ERR_OK);
            }
            catch (Exception e)
            {
                // Every exception type is caught here, unlike the other creation methods, which
                // catch only COM exceptions.
                LoggingService.Log(LogLevelEnum.Error,
                    $"DBAccess CreateDatabase: Error while creating database: {e.Message}");
                result.OpSucceeded = false;
                result.ErrMsg = "CreateDatabase: " + e.Message;
            }
            return result;
        }
        
        /// <summary>
        /// Create database by DMDBMgmtX script
        /// </summary>
        /// <param name="configOfProgToCreateDB">To run this method its necessary to have full access to the DBAdministration</param>
        /// <param name="strScriptFile">savely compacted script</param>
        /// <param name="strLogDir">pfad fpr log file</param>
        /// <param name="strDBName">file name of the database (without path)</param>
        /// <returns></returns>
        public static Result CreateDatabase(ConfigDBNet configOfProgToCreateDB, string strScriptFile, string strLogDir, string strDBName)
        {
            // Default is minimized.
            return (CreateDatabase(configOfProgToCreateDB, strScriptFile, strLogDir, strDBName, true));
        }


        /// <summary>
        /// Create database by DMDBMgmtX script
        /// </summary>
        /// <param name="configOfProgToCreateDB">To run this method its necessary to have full access to the DBAdministration</param>
        /// <param name="strScriptFile">savely compacted script</param>
        /// <param name="strLogDir">pfad fpr log file</param>
        /// <param name="strDBName">file name of the database (without path)</param>
        /// <param name="bMinimizeWindow">true, use minimized window, false use the normal one.</param>
        /// <returns></returns>
        public static Result CreateDatabase(ConfigDBNet configOfProgToCreateDB, string strScriptFile, string strLogDir, string strDBName, bool bMinimizeWindow)
        {
            Result result = new Result(false, string.Empty);
            
            try
            {
                // Sets up the shared tool for this run. Properties not set here, such as the
                // caption and the runtime flag, keep whatever an earlier call left on the
                // instance.
                Globals.Dimitra.DatapathName = configOfProgToCreateDB.CurrentActiveDataDir;
                Globals.Dimitra.DisableCancel = true; // Cancel not available in ppDimitraDataService .
                Globals.Dimitra.MinimizeWindow = bMinimizeWindow;
                // Here the script gets two fields, the component id and the database name without
                // extension, so component ABC and work.db give ABC|work.
                Globals.Dimitra.ConditionString = configOfProgToCreateDB.ComponentId + "|" + Path.GetFileNameWithoutExtension(strDBName); // Parameters passed to dimitra Script.
                Globals.Dimitra.XmlFile = strScriptFile; // DIMISTD.XML
                Globals.Dimitra.LogPath = strLogDir; // for logging Dimitra

                // The tool's log text is written to the console after every run, successful or
                // not, before the code is checked.
                DimitraErrorCode runResult = Globals.Dimitra.Execute();
                Console.WriteLine(Globals.Dimitra.ToLogging());

                if (runResult != DimitraErrorCode.ERR_OK)
                {
                    // A non-OK code is thrown as a DbAccessException that carries the code name.
                    // The catch below handles only COM exceptions, so this exception, like any
                    // other non-COM error, leaves the method instead of becoming a Result.
                    throw new DbAccessException(runResult.ToString());
                }

                result.OpSucceeded = true;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // COM failures from the tool become a failed Result carrying the COM message after
                // a fixed prefix.
                LoggingService.Log(LogLevelEnum.Error,
                    "DBAccess CreateDatabase: Error while creating database: " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "CreateDatabase: " + e.Message;
            }

            return result;
        }

        /// <summary>
        /// Transform the database by  DMDBMgmtX.exe
        /// </summary>
        /// <param name="strDBPath">pfad to database</param>
        /// <param name="strScriptFile">savely compacted script</param>
        /// <param name="strLogDir">pfad fpr log file</param>
        /// <param name="strSqlScriptDir"></param>
        /// <param name="strScriptLabelDBPath"></param>
        /// <param name="strScriptLabelSQLDir"></param>
        /// <returns></returns>
        [Obsolete("Use overloaded method with ConfigDBNet-object", true)] 
        public static Result TransformDatabase(string strDBPath, string strScriptFile, string strLogDir, string strSqlScriptDir, string strScriptLabelDBPath, string strScriptLabelSQLDir)
        {
            // Marked obsolete as an error, so any call site fails to compile. The body only
            // returns a failed Result with an empty message.
            Result result = new Result(false, string.Empty);

            return (result);
        }
        

        /// <summary>
        /// Transform the database by  DMDBMgmtX.exe
        /// </summary>
        /// <param name="configOfProgToTransformDB">To run this method its necessary to have full access to the DBAdministration</param>
        /// <param name="strScriptFile">savely compacted script</param>
        /// <param name="strLogDir">pfad fpr log file</param>
        /// <param name="strDBName">file name of the database (without path)</param>
        /// <returns></returns>
        public static Result TransformDatabase(ConfigDBNet configOfProgToTransformDB, string strScriptFile, string strLogDir, string strDBName)
        {
            Result result = new Result(false, string.Empty);
            
            try
            {
                // Runs the same tool sequence as CreateDatabase on the shared instance, always
                // minimized. Only strScriptFile decides what the run does to the database.
                Globals.Dimitra.DatapathName = configOfProgToTransformDB.CurrentActiveDataDir;

                Globals.Dimitra.DisableCancel = true; // Cancel not available in ppDimitraDataService .
                Globals.Dimitra.MinimizeWindow = true;
                // Uses the same two-field argument string as CreateDatabase: the component id and
                // the database name without extension.
                Globals.Dimitra.ConditionString = configOfProgToTransformDB.ComponentId + "|" + Path.GetFileNameWithoutExtension(strDBName); // Parameters passed to dimitra Script.
                Globals.Dimitra.XmlFile = strScriptFile; // DIMISTD.XML
                Globals.Dimitra.LogPath = strLogDir; // for logging Dimitra

                DimitraErrorCode runResult = Globals.Dimitra.Execute();
                Console.WriteLine(Globals.Dimitra.ToLogging());
                if (runResult != DimitraErrorCode.ERR_OK)
                {
                    // As in CreateDatabase, this exception is not caught by the COM-only handler
                    // and reaches the caller.
                    throw new DbAccessException(runResult.ToString());
                }

                result.OpSucceeded = true;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // COM errors become a failed Result carrying the COM message after a fixed prefix.
                LoggingService.Log(LogLevelEnum.Error,
                    "DBAccess CreateDatabase: Error while creating database: " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "CreateDatabase: " + e.Message;
            }

            return result;
        }
    }
}
