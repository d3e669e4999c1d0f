/*
 * Provides static helpers that register and fetch database connections in the shared
 * Globals.ConnectionManager, run detach, delete, backup and restore through a managed connection
 * or Globals.SQLAdmin, and create or upgrade database files by configuring and running the shared
 * Globals.Dimitra tool. The connection helpers come in two kinds. Key-generating overloads return
 * the new key through an out parameter, while key-supplying overloads register under the caller's
 * key. The StandardUser, Admin and PcdbAdmin variants only fix the user name before delegating.
 * Maintenance methods log errors and report them as Result objects, and DbAccessException carries
 * a failure from one step into the enclosing catch. Because Globals.Dimitra is one shared object,
 * each creation method assigns the properties it needs immediately before calling Execute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Torderel.Framework.Data;
using System.IO;
using Torderel.CC.Main.ConfigDBSubsystem;
using ODBCUtils;

namespace De.Torderel.CPWS.Framework.Utils
{
    /// <summary>
    /// Serializable, with the protected serialization constructor, so it can be serialized like
    /// other exceptions. In this class it turns a failed Result or a non-success tool code into an
    /// exception for a catch block or caller to handle.
    /// </summary>
    [Serializable]
    public class DbAccessException : Exception
    {
        public DbAccessException(){}
        public DbAccessException( string msg ) : base( msg ){}
        public DbAccessException( string msg, Exception ex ) : base(msg, ex) {}
        protected DbAccessException( SerializationInfo si, StreamingContext sc ) : base(si, sc){}
    }
    
    /// <summary>
    /// All members are static and act on the shared Globals objects. A key returned by a
    /// GetConnection method is the handle that DetachDatabase and DeleteDatabase later use to find
    /// the same connection.
    /// </summary>
    public class DBAccess
    {	
    /// <summary>
    /// Gibt Connection zu Datenbank (entweder Datei oder der aktuellen des Users) zurück.
    /// Verwendet entweder den aktuellen Datenbank Anwender oder übergebenen.
    /// Benutzt SMO.
    /// </summary>
    /// <param name="strDBPath">Pfaddes Datenbankdatei.</param>
    /// <param name="strUser">Anwender mit dem der Datenbankzugriff erfolgen soll.</param>
    /// <param name="strKey">Schlüssel zum Auffinden der Connection im ConnectionManager.</param>
    /// <returns>Datenbank Connection</returns>
    public static ITorderelSqlConnection GetConnection( string strDBPath, string strUser, out string strKey)
    {
	    ITorderelSqlConnection conn = null;
	    strKey = "";
	    try
	    {
		    // AddNewGenerateKey registers the path/user pair and returns the key under which Get
		    // then finds the connection. The key is handed to the caller for later lookups.
		    strKey = Globals.ConnectionManager.AddNewGenerateKey(strDBPath, strUser);
		    conn = Globals.ConnectionManager.Get( strKey );
	    }
	    catch(TorderelSqlConnectionException dscex)
	    {
            // Only TorderelSqlConnectionException is caught, logged and rethrown; any other
            // exception type propagates without being logged here.
            LoggingService.Log( LogLevelEnum.Error, string.Format("DBAccess GetConStr: '{0}'", dscex) );
            throw;
        }
	    return conn;
    }

        /// <summary>
        /// Registers a connection the same way as GetConnection with an out key, but swallows every
        /// exception. It logs a warning plus the details at Info level and returns null, so callers
        /// must check for null. strKey stays empty if key generation itself failed.
        /// </summary>
        public static ITorderelSqlConnection GetConnectionAdminUser(string strDBPath, string strUser, out string strKey)
        {
            ITorderelSqlConnection conn = null;
            strKey = "";
            try
            {
                strKey = Globals.ConnectionManager.AddNewGenerateKey(strDBPath, strUser);
                conn = Globals.ConnectionManager.Get(strKey);
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Warning, $"DBAccess GetConStr: Zugriff auf PC_DB_Admin nich möglich: Access denied");
                LoggingService.Log(LogLevelEnum.Info, $"DBAccess GetConStr: '{e}'");
            }
            return conn;
        }

        /// <summary>
        /// Gibt Connection zu Datenbank (entweder Datei oder der aktuellen des Users) zurück.
        /// Verwendet übergebenen Key für den Datenbankzugriff.
        /// Benutzt SMO.
        /// </summary>
        /// <param name="strDBPath">Pfadder Datenbankdatei.</param>
        /// <param name="strUser">Anwender mit dem der Datenbankzugriff erfolgen soll.</param>
        /// <param name="strKey">Schlüssel zum Auffinden der Connection im ConnectionManager.</param>
        /// <returns>Datenbank Connection</returns>
        public static ITorderelSqlConnection GetConnection( string strDBPath, string strUser, string strKey)
        {
            ITorderelSqlConnection conn = null;
            try
            {
                // Removing an existing entry first lets AddNew register the same key again with
                // the new path and user, so the key is reused instead of meeting an entry that is
                // already there.
                if( Globals.ConnectionManager.ContainsKey(strKey) )
                {
                    Globals.ConnectionManager.Remove(strKey);
                }
                // AddNew returns the key it stored, and that key goes straight to Get.
                conn = Globals.ConnectionManager.Get( Globals.ConnectionManager.AddNew( strKey, strDBPath, strUser ) );
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed, so the method returns null on failure. If
                // AddNew fails, the old entry under strKey has already been removed.
                LoggingService.Log( LogLevelEnum.Error, string.Format("DBAccess GetConStr: '{0}'", ex) );
            }
            return conn;
        }

        
        /// <summary>
        /// Get Connection to a database created with DBManager
        /// </summary>
        /// <param name="dbPath">Pfad der Datenbankdatei.</param>
        /// <returns>Connection to database</returns>
	    public static ITorderelSqlConnection GetConnection(string dbPath)
	    {
	        var dbName = Path.GetFileNameWithoutExtension(dbPath);
	        // GetFileNameWithoutExtension returns null only for a null path, so this check rejects
	        // a null argument with a message naming the path.
	        if (dbName == null) throw new Exception("Das Pfad " + dbPath + " ist nicht gültig.");
            // For 'C:\Daten\Kunde.mdf' the user becomes 'D_A_KUNDE', the same name
            // GetConnectionStandardUser builds from a path.
            var strUser = "D_A_" + dbName.ToUpper();
	        var strKey = Globals.ConnectionManager.AddNewGenerateKey( dbPath, strUser );

            // The key was just generated for this path and user. If the manager holds it, the
            // entry is removed and added again under the same key, so the returned connection
            // comes from a new registration.
            if (Globals.ConnectionManager.ContainsKey(strKey))
	            Globals.ConnectionManager.Remove(strKey);
	        
	        // There is no catch in this overload, so any failure from the manager reaches the
	        // caller unlogged.
	        return Globals.ConnectionManager.Get( Globals.ConnectionManager.AddNew( strKey, dbPath, strUser ) );
	    }
        

        /// <summary>
        /// Identifies the database by component ID, data category and file name instead of a path.
        /// It logs and swallows errors and returns null, leaving strKey empty when key generation
        /// failed.
        /// </summary>
        public static ITorderelSqlConnection GetConnection(
            string strCompID, string strDataCategory,
            string strDBFileName, string strUser, out string strKey)
        {
            ITorderelSqlConnection conn = null;
            strKey = "";
            try
            {
                strKey = Globals.ConnectionManager.AddNewGenerateKey(strCompID,
                    strDataCategory, strDBFileName, strUser);
                conn = Globals.ConnectionManager.Get(strKey);
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, $"DBAccess GetConStr: '{e}'");
            }
            return conn;
        }
        
        public static ITorderelSqlConnection GetConnection(
            string strCompID, string strDataCategory,
            string strDBFileName, string strUser, string strKey)
        {
            ITorderelSqlConnection conn = null;
            try
            {
                // Unlike the path-based overload with a given key, this one does not remove an
                // existing entry under strKey before calling AddNew.
                conn = Globals.ConnectionManager.Get(
                    Globals.ConnectionManager.AddNew( strKey, strCompID
                        , strDataCategory, strDBFileName, strUser));
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, $"DBAccess GetConStr: '{e}'");
            }
            return conn;
        }

        public static ITorderelSqlConnection GetConnectionStandardUser(string strDBPath, out string strKey)
        {
            // Derives the user from the file name, e.g. 'D:\x\Lager.mdf' gives 'D_A_LAGER'. A null
            // path throws a NullReferenceException here, because ToUpper runs on null before
            // GetConnection and its logging are reached.
            return GetConnection(strDBPath, "D_A_" + Path.GetFileNameWithoutExtension(strDBPath).ToUpper(), out strKey);
        }
        
        public static ITorderelSqlConnection GetConnectionStandardUser(string strDBPath, string strKey)
        {
            return GetConnection(strDBPath, "D_A_" + Path.GetFileNameWithoutExtension(strDBPath).ToUpper(), strKey);
        }
        
        public static ITorderelSqlConnection GetConnectionStandardUser(
            string strCompID, string strDataCategory, string strDBFileName, out string strKey)
        {
            return GetConnection(
                strCompID, strDataCategory,
                strDBFileName, "D_A_" + strDBFileName.ToUpper(), out strKey);
        }
        
        public static ITorderelSqlConnection GetConnectionStandardUser(
            string strCompID, string strDataCategory, string strDBFileName, string strKey)
        {
            return GetConnection(
                strCompID, strDataCategory,
                strDBFileName, "D_A_" + strDBFileName.ToUpper(), strKey);
        }

        public static ITorderelSqlConnection GetConnectionAdmin(string strDBPath, out string strKey)
        {
            // All admin variants use the fixed user 'D_A_LUG'. This one rethrows connection errors
            // through GetConnection, while the key-supplying and triple-based admin variants
            // return null on failure.
            return GetConnection(strDBPath, "D_A_LUG", out strKey);
        }
        
        public static ITorderelSqlConnection GetConnectionPcdbAdmin(string strDBPath, out string strKey)
        {
            // Goes through GetConnectionAdminUser, so a refused login yields null and a warning
            // instead of an exception.
            return GetConnectionAdminUser(strDBPath, "D_PCDB_ADMIN", out strKey);
        }
        
        public static ITorderelSqlConnection GetConnectionAdmin(string strDBPath, string strKey)
        {
            return GetConnection(strDBPath, "D_A_LUG", strKey);
        }
        
        public static ITorderelSqlConnection GetConnectionAdmin(
            string strCompID, string strDataCategory, string strDBFileName, out string strKey)
        {
            return GetConnection(strCompID,
                strDataCategory, strDBFileName, "D_A_LUG", out strKey);
        }
        
        public static ITorderelSqlConnection GetConnectionAdmin(
            string strCompID, string strDataCategory, string strDBFileName, string strKey)
        {
            return GetConnection(strCompID,
                strDataCategory, strDBFileName, "D_A_LUG", strKey);
        }

        /// <summary>
        /// Detaschen und Löschen der Datenbank mittels strKey.
        /// </summary>
        /// <param name="strKey">Schlüssel zum Auffinden der Connection im ConnectionManager</param>
        /// <returns>Result-Objekt</returns>
        public static Result DetachDatabase(string strKey)
        {
            Result completeResult = new Result(false, String.Empty);
            try
            {
                // The connection registered under strKey supplies both the manager that performs
                // the detach and the database path to detach. The key must first have been
                // registered by one of the GetConnection methods.
                Globals.ConnectionManager.Get(strKey).DatabaseManager.DetachDatabase(Globals.ConnectionManager.Get(strKey).DatabasePathName, true);
                completeResult.OpSucceeded = true;
            }
            catch (Exception e)
            {
                // Any failure, including a failed lookup of the key, is logged and returned as a
                // failed Result with the exception message appended.
                LoggingService.Log( LogLevelEnum.Error, string.Format("DBAccess DetachDatabase: '{0}'", e) );
                completeResult.OpSucceeded = false;
                completeResult.ErrMsg = @"DBAccess DetachDatabase: Error while trying to detach database. " + e.Message;
            }
            return completeResult;
        }

        /// <summary>
        /// Detaschen und Löschen der Datenbank mittels strKey.
        /// </summary>
        /// <param name="strKey">Schlüssel zum Auffinden der Connection im ConnectionManager</param>
        /// <returns>Result-Objekt</returns>
        public static Result DeleteDatabase(string strKey)
        {
            Result completeResult = new Result(false, String.Empty);
            try
            {
                // Uses the same key lookup as DetachDatabase, but calls DeleteDatabase with false
                // as the second argument where the detach passes true.
                Globals.ConnectionManager.Get(strKey).DatabaseManager.DeleteDatabase(Globals.ConnectionManager.Get(strKey).DatabasePathName, false);
                completeResult.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log( LogLevelEnum.Error, string.Format("DBAccess DetachDatabase: '{0}'", e) );
                completeResult.OpSucceeded = false;
                completeResult.ErrMsg = @"DBAccess DetachDatabase: Error while trying to detach database. " + e.Message;
            }
            return completeResult;
        }

        /// <summary>
        /// Erstellt Backup von Datenbankdatei. <br />
        /// Tip: Bei kleinen Datenbanken wird eine MDF-Kopie erstellt. Für minimale Anzahl an Schreibvorgängen Datenbankdatei verkleinern!
        /// </summary>
        /// <param name="strDBPath">Pfad zur Datenbankdatei.</param>
        /// <param name="strBackupFile">Pfad zur Backupdatei</param>
        /// <param name="strDescription">Beschreibung des Backupsatzes</param>
        /// <returns>Result-Objekt</returns>
        public static Result BackupDatabase(
            string strDBPath, string strBackupFile, string strDescription)
        {
            Result completeResult = new Result(false, String.Empty);
            // A trailing '.bak' is stripped before the call, e.g. 'C:\Sich\kunde.bak' becomes
            // 'C:\Sich\kunde'. The comparison is case-sensitive, so '.BAK' and other extensions
            // pass unchanged.
            if (Path.GetExtension(strBackupFile) == ".bak")
                strBackupFile = strBackupFile.Remove(strBackupFile.LastIndexOf("."));
            try
            {
	            // Backs up by database file path through the shared SQLAdmin, so no connection key
	            // is needed.
	            Globals.SQLAdmin.BackupDatabase(strDBPath, strBackupFile, false, strDescription);
                completeResult.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log( LogLevelEnum.Error, string.Format("DBAccess DetachDatabase: '{0}'", e) );
                completeResult.OpSucceeded = false;
                completeResult.ErrMsg = @"DBAccess BackupDatabase: Error while trying to create backup of database. " + e.Message;
            }
            return completeResult;
        }
        /// <summary>
        /// Restore der Datenbankdatei
        /// </summary>
        /// <param name="strDBPath">Pfad der Datenbankdatei.</param>
        /// <param name="strBackupFile">Pfad des Backups</param>
        /// <returns>Result-Objekt</returns>
        public static Result RestoreDatabase(string strDBPath, string strBackupFile)
        {
            Result completeResult = new Result(false, String.Empty);
            try
            {
                // SQLAdmin.RestoreDatabase takes the backup file first and the target database
                // path second, the reverse of this method's parameter order.
                Globals.SQLAdmin.RestoreDatabase(strBackupFile, strDBPath, false, true);
                completeResult.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log( LogLevelEnum.Error,string.Format("DBAccess DetachDatabase: '{0}'", e) );
                completeResult.OpSucceeded = false;
                completeResult.ErrMsg = @"DBAccess RestoreDatabase: Error while trying to restore database. " + e.Message;
            }
            return completeResult;
        }
        /// <summary>
        /// Löscht Backupdatei der Datenbankdatei
        /// </summary>
        /// <param name="strBackupFile">Pfad der Backupdatei</param>
        /// <returns>Result-Objekt mit Erfolg.</returns>
        public static Result DeleteDBBackup(string strBackupFile)
        {
            Result completeResult = new Result(false, String.Empty);
            try
            {
                // Any exception from SQLAdmin becomes a failed Result rather than propagating, so
                // the caller learns of the failure only through OpSucceeded and ErrMsg.
                Globals.SQLAdmin.DeleteBackup(strBackupFile);
                completeResult.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log( LogLevelEnum.Error,string.Format("DBAccess DetachDatabase: '{0}'", e) );
                completeResult.OpSucceeded = false;
                completeResult.ErrMsg = @"DBAccess DeleteDBBackup: Error while trying to delete database backup. " + e.Message;
            }
            return completeResult;
        }
        /// <summary>
        /// Prüft und legt wenn nötig die angegebene Datenbank im Programmverzeichnis an
        /// </summary>
        /// <param name="cfg">Konfiguration des Programms</param>
        /// <param name="dbName">Name der Datenbankdatei mit Endung</param>
        /// <param name="dbmScriptName">Datenbank-Erstellungsskript</param>
        /// <param name="sqlScriptHome">Verzeichnis der SQL-Skripte</param>
        /// <returns>Result-Objekt mit Erfolg.</returns>
        public static Result EnsureDatabaseSimple(
            ConfigDBNet cfg, string dbName, string dbmScriptName, string sqlScriptHome)
        {
	        var completeResult = new Result(false, String.Empty);
	        var dataDir = cfg.CurrentActiveDataDir;
	        // The database file is expected at CurrentActiveDataDir joined with dbName, e.g.
	        // 'C:\Daten' and 'arbeit.mdf' give 'C:\Daten\arbeit.mdf'.
	        var dbPath = Path.Combine(dataDir, dbName);
	        try
	        {
		        // Creation runs only when SQLAdmin reports no database at that path. The data
		        // directory is ensured first, before the tool is started.
		        if (!Globals.SQLAdmin.ExistDatabase(dbPath, false))
		        {
			        FileIO.EnsureDirectoryExists(dataDir);
			        LoggingService.Log( LogLevelEnum.Info,
				        $"DBAccess EnsureDatabase: Versuche die Datenbankdatei '{dbPath}' anzulegen");
			        LoggingService.Log(LogLevelEnum.Info,
				        $"DBAccess EnsureDatabase: Datenbank-Erstellungsskript '{dbmScriptName}' wird verwendet");
			
			        completeResult = CreateDatabaseSimple(cfg, dbName, dbmScriptName, sqlScriptHome);
			
			        // CreateDatabaseSimple reports failure as a Result. Turning it into
			        // DbAccessException routes it through the single catch below, which prefixes
			        // 'EnsureDatabase: ' to the message.
			        if (!completeResult.OpSucceeded) throw new DbAccessException(completeResult.ErrMsg);
			        LoggingService.Log( LogLevelEnum.SuccessAudit,
				        $"DBAccess EnsureDatabase: Datenbank '{dbPath}' wurde erfolgreich angelegt.");
		        }
	        }
	        catch (Exception e)
	        {
		        LoggingService.Log( LogLevelEnum.Error,$"DBAccess EnsureDatabase: Datenbank nicht erreichbar: '{dbPath}'\r\nFehler: {e}");
		        completeResult.OpSucceeded = false;
		        completeResult.ErrMsg = @"EnsureDatabase: " + e.Message;
	        }
	        return completeResult;
        }


        /// <summary>
        /// Prüft und legt wenn nötig die angegebene Datenbank im Programmverzeichnis an
        /// </summary>
        /// <param name="strScriptFile">Pfad der parameterverwendenden Skript-/XML-Datei</param>
        /// <param name="strLogDir">Standardpfad für Logdateien</param>
        /// <param name="strDBName">Name der Datenbankdatei mit Endung</param>
        /// <returns>Result-Objekt mit Erfolg.</returns>
        public static Result EnsureDatabase(
            ConfigDBNet configOfProgToEnsureDB, string strScriptFile, string strLogDir, string strDBName)
        {
            Result completeResult = new Result(false, String.Empty);
            string strDataFileName = configOfProgToEnsureDB.CurrentActiveDataDir;
	        try
            {
                // Follows the same check-then-create flow as EnsureDatabaseSimple, but calls
                // CreateDatabase with the caller's script file and log directory instead of the
                // fixed parameter file.
                if (!Globals.SQLAdmin.ExistDatabase(Path.Combine(strDataFileName, strDBName), false))
                {
                    FileIO.EnsureDirectoryExists(strDataFileName);
                    LoggingService.Log(LogLevelEnum.Info, $"DBAccess EnsureDatabase: Versuche die Datenbankdatei '{strDataFileName}' anzulegen");
                    // CreateDatabase can also throw DbAccessException for a non-success tool code.
                    // The catch here handles that exception and a failed Result the same way.
                    completeResult = CreateDatabase(configOfProgToEnsureDB, strScriptFile, strLogDir, strDBName);
                    if (!completeResult.OpSucceeded)
                        throw new DbAccessException(completeResult.ErrMsg);
                    LoggingService.Log(LogLevelEnum.SuccessAudit, $"DBAccess EnsureDatabase: Datenbank '{strDataFileName}' wurde erfolgreich angelegt.");
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, $"DBAccess EnsureDatabase: Datenbank nicht erreichbar: '{strDataFileName}'\r\nFehler: {e}");
                completeResult.OpSucceeded = false;
                completeResult.ErrMsg = @"EnsureDatabase: " + e.Message;
            }
            return completeResult;
        }

        /// <summary>
        /// Erstellt Datebankdatei mit frischence Schema.
        /// </summary>
        /// <param name="cfg">wird <strong>nicht</strong> geändert.</param>
        /// <param name="dbName">Filename der DB file</param>
        /// <param name="dbmScriptName">Dimitra script</param>
        /// <param name="sqlScriptHome">where the plain SQL scripts reside</param>
        /// <returns>Result-Objekt mit Erfolg.</returns>
        public static Result CreateDatabaseSimple(
	        ConfigDBNet cfg, string dbName, string dbmScriptName, string sqlScriptHome)
        {
	        Result completeResult = new Result(false, String.Empty);
	        try
	        {
		        var konfigDir = cfg.KonfigDir;
		        var logDir = cfg.LogDir;
		        // The tool's parameter file is always dimistd.xml in the configuration directory;
		        // the script to run is passed through ConditionString instead.
		        var parmFilePath = Path.Combine(konfigDir, "dimistd.xml");

		        IDimitra dimitra = Globals.Dimitra;
		        dimitra.Caption = "Arbeitsdatenbank wird erzeugt";
		        dimitra.TorderelComponentId = cfg.ComponentId;
		        dimitra.DatapathName = cfg.CurrentActiveDataDir;
		        // ConditionString packs three pipe-separated values, e.g.
		        // 'neu.dbm|arbeit.mdf|C:\Skripte'. Here dbName keeps its extension, unlike in
		        // CreateDatabase.
		        dimitra.ConditionString = dbmScriptName + "|" + dbName + "|" + sqlScriptHome;
		        dimitra.LogPath = cfg.LogDir;
		        dimitra.UseVC9Runtime = true;
		        dimitra.XmlFile = parmFilePath;

		        DimitraErrorCode dr = dimitra.Execute();
		        // A non-success code only clears OpSucceeded and sets no error message, so
		        // EnsureDatabaseSimple then throws a DbAccessException carrying that message-less
		        // Result's ErrMsg.
		        completeResult.OpSucceeded = dr.Equals(DimitraErrorCode.Success);
	        }
	        catch (Exception ex)
	        {
		        LoggingService.Log( LogLevelEnum.Error, $"DBAccess CreateDatabase: Error while creating database: {ex.Message}");
		        completeResult.OpSucceeded = false;
		        completeResult.ErrMsg = @"CreateDatabase: " + ex.Message;
	        }
	        return completeResult;
        }

	    /// <summary>
        /// Legt die Datenbankdatei im Programmverzeichnis an.
        /// </summary>
        public static Result CreateDatabase(
            ConfigDBNet configOfProgToCreateDB, string strScriptFile, string strLogDir, string strDBName)
        {
            //Rueckgabe der Infos:Erfolgsmeldung, ErrMsg
            return CreateDatabase(configOfProgToCreateDB, strScriptFile, strLogDir, strDBName, true);
        }

        /// <summary>
        /// Legt die Datenbankdatei im Programmverzeichnis an.
        /// </summary>
        /// <param name="strScriptFile">Pfad der parameterverwendenden Skript-/XML-Datei</param>
        /// <param name="strLogDir">Standardpfad für Logdateien</param>
        /// <param name="strDBName">Name der Datenbankdatei mit Endung</param>
        /// <param name="bMinimizeWindow">Gibt an, ob das Fenster des Tools minimiert werden soll.</param>
        /// <returns>Result-Objekt mit Erfolg.</returns>
        public static Result CreateDatabase(
            ConfigDBNet configOfProgToCreateDB,
            string strScriptFile, string strLogDir, string strDBName, bool bMinimizeWindow)
        {
            Result completeResult = new Result(false, String.Empty);

            try
            {
	            Globals.Dimitra.DatapathName = configOfProgToCreateDB.CurrentActiveDataDir;
                Globals.Dimitra.DisableCancel = true;
                Globals.Dimitra.MinimizeWindow = bMinimizeWindow;
                // ConditionString holds the component ID and the bare file name, e.g. strDBName
                // 'arbeit.mdf' contributes 'arbeit' after the pipe.
                Globals.Dimitra.ConditionString = configOfProgToCreateDB.ComponentId + "|" + Path.GetFileNameWithoutExtension(strDBName);

                Globals.Dimitra.XmlFile = strScriptFile;
                Globals.Dimitra.LogPath = strLogDir;

                DimitraErrorCode ec = Globals.Dimitra.Execute();
                // The tool's own log text goes to the console, not to LoggingService.
                Console.WriteLine( Globals.Dimitra.ToLogging() );
                if(ec != DimitraErrorCode.Success)
                {
                    // Only COMException is caught below. A non-success code therefore leaves this
                    // method as a DbAccessException named after the code, not as a failed Result,
                    // and EnsureDatabase is the caller that catches it.
                    throw new DbAccessException(ec.ToString());
                }
                completeResult.OpSucceeded = true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                LoggingService.Log( LogLevelEnum.Error, @"DBAccess CreateDatabase: Error while creating database: " + ex.Message);
                completeResult.OpSucceeded = false;
                completeResult.ErrMsg = @"CreateDatabase: "+ ex.Message;
            }
            return completeResult;
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call fails to compile. The body only
        /// returns a new Result without doing any work.
        /// </summary>
        [Obsolete("Use overloaded method with ConfigDBNet-object", true)]
        public static Result TransformDatabase(string strDBPath, string strScriptFile, string strLogDir, string strSqlScriptDir, string strScriptLabelDBPath, string strScriptLabelSQLDir)
        {
            return new Result(false, String.Empty);
        }
        /// <summary>
        /// Runs the tool exactly like CreateDatabase with a minimized window. Which script runs,
        /// and so what is done to the database, depends only on strScriptFile.
        /// </summary>
        public static Result TransformDatabase(ConfigDBNet configOfProgToTransformDB, string strScriptFile, string strLogDir, string strDBName)
        {
            Result completeResult = new Result(false, String.Empty);

            try
            {
                Globals.Dimitra.DatapathName = configOfProgToTransformDB.CurrentActiveDataDir;
                Globals.Dimitra.DisableCancel = true;
                Globals.Dimitra.MinimizeWindow = true;
                Globals.Dimitra.ConditionString = configOfProgToTransformDB.ComponentId + "|" + Path.GetFileNameWithoutExtension(strDBName);

                Globals.Dimitra.XmlFile = strScriptFile;
                Globals.Dimitra.LogPath = strLogDir;

                DimitraErrorCode ec = Globals.Dimitra.Execute();
                Console.WriteLine(Globals.Dimitra.ToLogging());
                if (ec != DimitraErrorCode.Success)
                {
                    // As in CreateDatabase, a non-success code escapes to the caller as
                    // DbAccessException, because only COMException is caught here.
                    throw new DbAccessException(ec.ToString());
                }
                completeResult.OpSucceeded = true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                LoggingService.Log( LogLevelEnum.Error, @"DBAccess CreateDatabase: Error while creating database: " + ex.Message);
                completeResult.OpSucceeded = false;
                completeResult.ErrMsg = @"CreateDatabase: "+ ex.Message;
            }

            return completeResult;
        }
    }

}
