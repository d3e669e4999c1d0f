/*
 * Wraps one SQL Server connection, obtained from DBAccess or passed in, and sends every query, DDL
 * statement, bulk insert and stored-procedure call through it. Most write operations report their
 * outcome as a Result object, while read helpers throw DBFunctionsException. All constructors end
 * by opening that connection. The config-based constructors may first create the database from a
 * make script, then bring it up to date by running numbered transform scripts and writing a row to
 * the version table after each one. Query helpers call OpenConnection and so reopen a closed
 * connection; bulk inserts, BLOB reads, AddTableToDataSet and stored procedures only test it with
 * CheckDBConnection and fail when it is closed. Dispose releases the connection and leaves the
 * field null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;

namespace De.Torderel.CPWS.Framework.Utils
{
    /// <summary>
    /// Holds a single connection for its whole life, except during the upgrade in the config
    /// constructors, which replace it after each transform. Callers reach the same object through
    /// the Connection property, so closing or disposing it there affects every method of this
    /// instance.
    /// </summary>
    public class DBFunctions : IDisposable
    {
        /// <summary>
        /// The only connection every method uses. It is null after Dispose, and CheckDBConnection
        /// then reports "connection not set" instead of throwing.
        /// </summary>
        private global::Torderel.Framework.Data.ITorderelSqlConnection _con;
        /// <summary>
        /// Set only by the ConfigDBNet constructor that takes the key as input; every other
        /// constructor leaves it null.
        /// </summary>
        private ConfigDBNet _myConfigWrapper;
        /// <summary>
        /// Assigned together with _myConfigWrapper in the same single constructor; it holds the
        /// bare database file name, not the full path.
        /// </summary>
        private string _strDBFile;

        /// <summary>
        /// Created <see cref="SqlConnection"/> shared across component.
        /// </summary>
        public global::Torderel.Framework.Data.ITorderelSqlConnection Connection => _con;

        #region Constructors/Destructors

        // With Key out parameter
        public DBFunctions(string strCompleteDBPath, out string strKey)
        {
            // Starts as a failed Result, but OpenConnection overwrites it before it is read, so
            // the initial value never decides anything.
            var result = new Result(false, String.Empty);

            // Everything, including the deliberate throw below, ends in the catch, which gives
            // callers one exception type for every construction failure.
            try
            {
                // DBAccess supplies both the connection and the key it used for the standard user;
                // the key is handed back to the caller through the out parameter.
                _con = DBAccess.GetConnectionStandardUser(strCompleteDBPath, out strKey);

                //make sure db is open
                result = OpenConnection();
                // OpenConnection signals failure through its Result rather than by throwing, so
                // the constructor converts a failed open into an exception; no instance is
                // returned whose connection could not be opened.
                if (result.OpSucceeded == false)
                {
                    // The error text from OpenConnection already starts with "OpenConnection: ",
                    // so it is carried into the exception message.
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception ex)
            {
                // Logged at Error level with a fixed prefix before rethrowing, so a construction
                // failure leaves a trace even if the caller swallows the exception.
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + ex.Message);
                // Only the message is carried over into the new DBFunctionsException; the original
                // exception type and its stack trace do not reach the caller.
                throw new DBFunctionsException(ex.Message);
            }
        }

        //With Key in parameter
        public DBFunctions(string strCompleteDBPath, string strKey)
        {
            // Same sequence as the constructor above, except that the caller provides the key
            // instead of receiving it.
            var result = new Result(false, String.Empty);

            try
            {
                // The caller's key is passed on to DBAccess for the standard user; this class
                // never stores it.
                _con = DBAccess.GetConnectionStandardUser(strCompleteDBPath, strKey);

                //make sure db is open
                result = OpenConnection();
                // A failed open throws here and is rewrapped by the catch, so the message reaches
                // the caller after two wrappings of the same text.
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + ex.Message);
                throw new DBFunctionsException(ex.Message);
            }
        }

        // With Key out parameter
        public DBFunctions(string strCompleteDBPath, string dbUser, out string strKey)
        {
            // Like the key-out constructor, but the connection is made for the named dbUser
            // instead of the standard user.
            var result = new Result(false, String.Empty);

            try
            {
                // DBAccess.GetConnection with a user name returns the key through the out
                // parameter, as the standard-user variant does.
                _con = DBAccess.GetConnection(strCompleteDBPath, dbUser, out strKey);

                //make sure db is open
                result = OpenConnection();
                // An open failure for the named user surfaces the same way as for the standard
                // user: logged, then thrown as DBFunctionsException.
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + ex.Message);
                throw new DBFunctionsException(ex.Message);
            }
        }

        //With Key in parameter
        public DBFunctions(string strCompleteDBPath, string dbUser, string strKey)
        {
            // Variant that takes both an explicit user and a caller-supplied key; nothing is
            // returned besides the instance.
            var result = new Result(false, String.Empty);

            try
            {
                // The user and key are forwarded unchanged to DBAccess.GetConnection; validation
                // of either happens there or when the open below fails.
                _con = DBAccess.GetConnection(strCompleteDBPath, dbUser, strKey);

                //make sure db is open
                result = OpenConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + ex.Message);
                throw new DBFunctionsException(ex.Message);
            }
        }

        //Without Key parameter
        public DBFunctions(string completeDbPath)
        {
            // Unlike the other constructors this one has no try/catch: exceptions from
            // GetConnection or from the open propagate unchanged, and nothing is logged here.
            _con = DBAccess.GetConnection(completeDbPath);

            //make sure db is open
            var result = OpenConnection();
            // A failed open throws a DBFunctionsException without a message, so the Result's
            // ErrMsg from OpenConnection is not passed on to the caller.
            if (result.OpSucceeded == false)
            {
                throw new DBFunctionsException();
            }
        }

        //With con parameter
        public DBFunctions(global::Torderel.Framework.Data.ITorderelSqlConnection con)
        {
            // Adopts an existing connection object; the Result starts failed and is replaced by
            // the open attempt.
            var result = new Result(false, String.Empty);

            try
            {
                // The reference is stored, not copied, so Dispose on this instance also disposes
                // the caller's connection object, and the caller's later use of it sees the same
                // state.
                _con = con;

                //make sure db is open
                result = OpenConnection();
                // If the passed connection is already open, OpenConnection leaves it alone and
                // reports success without contacting the server.
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + ex.Message);
                throw new DBFunctionsException(ex.Message);
            }
        }

        //streamline the Wrapper constructor
        public DBFunctions(ConfigDBCompSpec configCompSpec, string strDBFile, string strKey, bool bCreateDBIfNotExists) : this(new ConfigDBNet(configCompSpec), strDBFile, strKey, bCreateDBIfNotExists)
        {
        }

        //create a DBFunctions object and pass in the deployment wrapper
        public DBFunctions(ConfigDBNet configWrapper, string strDBFile, string strKey, bool bCreateDBIfNotExists)
        {
            // Builds the connection for a component database under its active data directory,
            // optionally creating it and running pending framework and component transform
            // scripts.
            Result result = new Result(false, String.Empty);

            // cfg is the framework's own configuration. Its KonfigDir supplies the make script and
            // the framework transform scripts, and its LogDir receives framework transform logs,
            // while configWrapper supplies the data directory, the component scripts and the
            // component logs.
            ConfigDBNet cfg = new ConfigDBNet(ConfigDBCompSpec.GetCpwsFrameworkSpec());
            // Despite its name, this flag becomes true when the component must be left untouched,
            // and then creation and all transforms are skipped.
            bool bDoTransform = false;

            // Stored before the try, so the fields are set even when the constructor later throws.
            _myConfigWrapper = configWrapper;
            _strDBFile = strDBFile;

            //skip DB creation / transformation if the DB ComponentId is in the list of read-only DBs
            foreach (string dbsetName in Enum.GetNames(typeof(ConfigDBCompSpec.DoNotChangeDB_CID)))
            {
                // ComponentId is compared, case-sensitively, with each member name of the
                // DoNotChangeDB_CID enum; any match sets the flag, and later members never clear
                // it.
                if (configWrapper.ComponentId == dbsetName)
                {
                    bDoTransform = true;
                }
            }

            try
            {
                // The database path is the active data directory joined with strDBFile. This first
                // open is an attempt, and its failure is how a missing database is detected.
                _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                result = OpenConnection();
                // A failed first open is not yet an error: it may mean the database does not exist
                // and can still be created below.
                if (result.OpSucceeded == false)
                {
                    // Creation runs only when the caller allows it and the component is not in the
                    // do-not-change list; otherwise the failed Result falls through to the throw
                    // below.
                    if (!bDoTransform && bCreateDBIfNotExists)
                    {
                        // The make script always comes from the framework config directory,
                        // whichever component database is being opened; its log goes to the
                        // component's log directory.
                        result = DBAccess.EnsureDatabase(configWrapper, Path.Combine(cfg.KonfigDir, "DBMakeCPWSFW.xml"), configWrapper.LogDir, strDBFile);

                        if (result.OpSucceeded == false)
                        {
                            // A failed creation stops construction at once, without a second open
                            // attempt.
                            throw new DBFunctionsException(result.ErrMsg);
                        }

                        // A new connection object is requested after creation, since the first one
                        // failed to open; its open Result is checked by the shared test just
                        // below.
                        _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                        result = OpenConnection();
                    }

                    // Reached both when creation was skipped and after creation, so a database
                    // that still cannot be opened always ends the constructor with an exception.
                    if (result.OpSucceeded == false)
                    {
                        throw new DBFunctionsException(result.ErrMsg);
                    }
                }

                // The upgrade uses the same condition as creation, so read-only components and
                // callers passing false for bCreateDBIfNotExists never run transforms or write
                // version rows.
                if (!bDoTransform && bCreateDBIfNotExists)
                {
                    // get CPWSFW DB version
                    int dbFwVersion = HelperRoutines.GetIntValue(GetResultScalar("SELECT MAX([DbvDBFWVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));

                    // get Comp DB version
                    int dbProgVersion = HelperRoutines.GetIntValue(GetResultScalar("SELECT MAX([DbvDBProgVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));

                    // check if we need to run a DBTransform
                    var nIxs = new SortedList<int, string>();
                    // Directory.GetFiles returns full paths that begin with the searched
                    // directory, so the Replace below can cut away the directory and the file
                    // prefix in one step.
                    var strFileList = Directory.GetFiles(cfg.KonfigDir, "DBTransformCPWSFW*.xml");
                    for (int ix = 0; ix < strFileList.Length; ix++)
                    {
                        // Entries are checked for null before parsing; each remaining path becomes
                        // one entry keyed by its script number.
                        if (strFileList[ix] != null)
                        {
                            // For "<KonfigDir>\DBTransformCPWSFW12.xml" the Replace leaves
                            // "12.xml", removing from the last dot leaves "12", and that string
                            // becomes key 12.
                            string strIx = strFileList[ix].Replace(Path.Combine(cfg.KonfigDir, "DBTransformCPWSFW"), "");
                            // SortedList keeps keys ascending, so scripts run in numeric order (2,
                            // 10, 12) rather than the string order (10, 12, 2). Two files giving
                            // the same number make Add throw, which ends in a
                            // DBFunctionsException.
                            nIxs.Add(HelperRoutines.GetIntValue(strIx.Remove(strIx.LastIndexOf("."))), strFileList[ix]);
                        }
                    }

                    // Walks the scripts from the lowest number up; the comparison inside decides
                    // which of them still have to run.
                    foreach (KeyValuePair<int, string> kvItem in nIxs)
                    {
                        // Only scripts numbered above the current level run. With level 3 and
                        // files 2, 4 and 5, script 2 is skipped, then 4 and 5 are applied in that
                        // order.
                        if (kvItem.Key > dbFwVersion)
                        {
                            // The connection is closed, and its pool cleared, before DBAccess
                            // transforms the database. The Result of closing is overwritten
                            // without being checked.
                            result = CloseConnection();

                            // Framework transforms log to the framework log directory from cfg,
                            // unlike the component transforms further down.
                            result = DBAccess.TransformDatabase(configWrapper, kvItem.Value, cfg.LogDir, strDBFile);
                            if (result.OpSucceeded == false)
                            {
                                // A failed transform stops construction; scripts applied earlier
                                // in this loop keep their version rows.
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // A fresh connection replaces the one closed before the transform, and
                            // the version row below is written through it.
                            _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                            result = OpenConnection();
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Each applied script adds a row that pairs the unchanged component
                            // level with the script's number, e.g. (7, 4) after script 4 when the
                            // component level is 7. Both numbers are inserted into the SQL text
                            // directly.
                            result = ExecuteStmt("INSERT INTO [TORDEREL].[u_cpwsfw_DBVersion] ([DbvDBProgVersion], [DbvDBFWVersion]) VALUES ( " + dbProgVersion + ", " + kvItem.Key.ToString() + ")");
                            if (result.OpSucceeded == false)
                            {
                                // If the version row cannot be written, construction fails even
                                // though the transform itself has already run.
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Re-reading the maximum after each insert means the next pass
                            // compares against the level just written; with files 4 and 5 the
                            // second pass sees level 4 and runs 5.
                            dbFwVersion = HelperRoutines.GetIntValue(GetResultScalar("SELECT MAX([DbvDBFWVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));
                        }
                    }

                    //check if we need to run a DBTransform
                    nIxs.Clear();
                    // Component scripts are searched in the component's own config directory with
                    // the shorter "DBTransform" prefix and are numbered the same way.
                    strFileList = Directory.GetFiles(configWrapper.KonfigDir, "DBTransform*.xml");
                    for (int ix = 0; ix < strFileList.Length; ix++)
                    {
                        if (strFileList[ix] != null)
                        {
                            // For "<KonfigDir>\DBTransform3.xml" the prefix removal leaves "3.xml"
                            // and then "3", giving key 3.
                            string strIx = strFileList[ix].Replace(Path.Combine(configWrapper.KonfigDir, "DBTransform"), "");
                            nIxs.Add(HelperRoutines.GetIntValue(strIx.Remove(strIx.LastIndexOf("."))), strFileList[ix]);
                        }
                    }

                    foreach (KeyValuePair<int, string> kvItem in nIxs)
                    {
                        // Compared against the component level; a script numbered at or below the
                        // highest DbvDBProgVersion already recorded is skipped.
                        if (kvItem.Key > dbProgVersion)
                        {
                            result = CloseConnection();

                            // Component transforms log to configWrapper.LogDir.
                            result = DBAccess.TransformDatabase(configWrapper, kvItem.Value, configWrapper.LogDir, strDBFile);
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                            result = OpenConnection();
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Here the column roles swap: the script number goes into
                            // DbvDBProgVersion, and the framework level, possibly raised by the
                            // loop above, is repeated in DbvDBFWVersion.
                            result = ExecuteStmt("INSERT INTO [TORDEREL].[u_cpwsfw_DBVersion] ([DbvDBProgVersion], [DbvDBFWVersion]) VALUES (" + kvItem.Key.ToString() + ", " + dbFwVersion + ")");
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Keeps dbProgVersion in step with the table, so each later script is
                            // compared against the level just recorded.
                            dbProgVersion = HelperRoutines.GetIntValue(GetResultScalar("SELECT MAX([DbvDBProgVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));
                        }
                    }

                    // After both loops a new connection is requested and opened even when no
                    // script ran, so the instance always ends with a connection created after the
                    // upgrade checks.
                    result = CloseConnection();
                    _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                    result = OpenConnection();
                    if (result.OpSucceeded == false)
                    {
                        throw new DBFunctionsException(result.ErrMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + ex.Message);
                throw new DBFunctionsException(ex.Message);
            }
        }

        //streamline the Wrapper constructor
        public DBFunctions(ConfigDBCompSpec configCompSpec, string strDBFile, out string strKey, bool bCreateDBIfNotExists) : this(new ConfigDBNet(configCompSpec), strDBFile, out strKey, bCreateDBIfNotExists)
        {
        }

        //create a DBFunctions object and pass in the deployment wrapper
        public DBFunctions(ConfigDBNet configWrapper, string strDBFile, out string strKey, bool bCreateDBIfNotExists)
        {
            // Same create-and-upgrade sequence as the constructor that takes the key as input, but
            // DBAccess produces the key here, and the two config fields are not set.
            Result result = new Result(false, String.Empty);

            // Framework configuration for the make script and the framework transforms, as in the
            // sibling constructor.
            ConfigDBNet cfg = new ConfigDBNet(ConfigDBCompSpec.GetCpwsFrameworkSpec());
            // True means the component is in the do-not-change list, and creation and transforms
            // are skipped.
            bool bDoTransform = false;

            //skip DB creation / transformation if the DB ComponentId is in the list of read-only DBs
            foreach (string dbsetName in Enum.GetNames(typeof(ConfigDBCompSpec.DoNotChangeDB_CID)))
            {
                // Case-sensitive name match against the enum member names; any hit is final.
                if (configWrapper.ComponentId == dbsetName)
                {
                    bDoTransform = true;
                }
            }

            try
            {
                // The key is produced by this first call and reused for every later connection,
                // including those after creation and after each transform; it is assigned even
                // when this open then fails.
                _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), out strKey);
                result = OpenConnection();
                if (result.OpSucceeded == false)
                {
                    // Creation requires both permission from the caller and a component outside
                    // the do-not-change list.
                    if (!bDoTransform && bCreateDBIfNotExists)
                    {
                        // Make script from the framework config directory, log in the component's
                        // log directory.
                        result = DBAccess.EnsureDatabase(configWrapper, Path.Combine(cfg.KonfigDir, "DBMakeCPWSFW.xml"), configWrapper.LogDir, strDBFile);

                        if (result.OpSucceeded == false)
                        {
                            throw new DBFunctionsException(result.ErrMsg);
                        }

                        // The key obtained from the first call is passed back in, so the new
                        // connection uses the same key.
                        _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                        result = OpenConnection();
                    }

                    // Covers both the skipped-creation path and a second open that still failed.
                    if (result.OpSucceeded == false)
                    {
                        throw new DBFunctionsException(result.ErrMsg);
                    }
                }

                // Upgrade only for changeable components whose caller allowed creation.
                if (!bDoTransform && bCreateDBIfNotExists)
                {
                    // get CPWSFW DB version
                    int dbFwVersion = HelperRoutines.GetIntValue(GetResultScalar("SELECT MAX([DbvDBFWVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));

                    // get Comp DB version
                    int dbProgVersion = HelperRoutines.GetIntValue(GetResultScalar("SELECT MAX([DbvDBProgVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));

                    // check if we need to run a DBTransform
                    var nIxs = new SortedList<int, string>();
                    // Full paths of the framework transform scripts in the framework config
                    // directory.
                    var strFileList = Directory.GetFiles(cfg.KonfigDir, "DBTransformCPWSFW*.xml");
                    for (int ix = 0; ix < strFileList.Length; ix++)
                    {
                        if (strFileList[ix] != null)
                        {
                            // Strips directory and prefix, leaving e.g. "5.xml" for script 5.
                            string strIx = strFileList[ix].Replace(Path.Combine(cfg.KonfigDir, "DBTransformCPWSFW"), "");
                            // Key is the number before the extension; a duplicate number throws
                            // from Add.
                            nIxs.Add(HelperRoutines.GetIntValue(strIx.Remove(strIx.LastIndexOf("."))), strFileList[ix]);
                        }
                    }

                    foreach (KeyValuePair<int, string> kvItem in nIxs)
                    {
                        // Runs only scripts above the recorded framework level, in ascending
                        // order.
                        if (kvItem.Key > dbFwVersion)
                        {
                            // Close and pool clear before the external transform; the close Result
                            // is not checked.
                            result = CloseConnection();

                            // Framework transform with its log in the framework log directory.
                            result = DBAccess.TransformDatabase(configWrapper, kvItem.Value, cfg.LogDir, strDBFile);
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Fresh connection with the same key for writing the version row.
                            _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                            result = OpenConnection();
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Records (component level, script number) after each framework
                            // script.
                            result = ExecuteStmt("INSERT INTO [TORDEREL].[u_cpwsfw_DBVersion] ([DbvDBProgVersion], [DbvDBFWVersion]) VALUES ( " + dbProgVersion + ", " + kvItem.Key.ToString() + ")");
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Refreshes the framework level for the next comparison and for the
                            // component rows below.
                            dbFwVersion = HelperRoutines.GetIntValue(GetResultScalar("SELECT MAX([DbvDBFWVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));
                        }
                    }

                    //check if we need to run a DBTransform
                    nIxs.Clear();
                    // Component scripts from the component config directory.
                    strFileList = Directory.GetFiles(configWrapper.KonfigDir, "DBTransform*.xml");
                    for (int ix = 0; ix < strFileList.Length; ix++)
                    {
                        if (strFileList[ix] != null)
                        {
                            // Same number extraction as for the framework scripts.
                            string strIx = strFileList[ix].Replace(Path.Combine(configWrapper.KonfigDir, "DBTransform"), "");
                            nIxs.Add(HelperRoutines.GetIntValue(strIx.Remove(strIx.LastIndexOf("."))), strFileList[ix]);
                        }
                    }

                    foreach (KeyValuePair<int, string> kvItem in nIxs)
                    {
                        // Runs only scripts above the recorded component level.
                        if (kvItem.Key > dbProgVersion)
                        {
                            result = CloseConnection();

                            // Component transform with its log in the component log directory.
                            result = DBAccess.TransformDatabase(configWrapper, kvItem.Value, configWrapper.LogDir, strDBFile);
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                            result = OpenConnection();
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Records (script number, framework level) after each component
                            // script.
                            result = ExecuteStmt("INSERT INTO [TORDEREL].[u_cpwsfw_DBVersion] ([DbvDBProgVersion], [DbvDBFWVersion]) VALUES (" + kvItem.Key.ToString() + ", " + dbFwVersion + ")");
                            if (result.OpSucceeded == false)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Refreshes the component level for the next pass.
                            dbProgVersion = HelperRoutines.GetIntValue(GetResultScalar("SELECT MAX([DbvDBProgVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));
                        }
                    }

                    // Ends with a newly requested, opened connection whether or not any script
                    // ran.
                    result = CloseConnection();
                    _con = DBAccess.GetConnectionStandardUser(Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                    result = OpenConnection();
                    if (result.OpSucceeded == false)
                    {
                        throw new DBFunctionsException(result.ErrMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + ex.Message);
                throw new DBFunctionsException(ex.Message);
            }
        }

        // new Constructors to ensure a sql database with the connection settings of the app immediately
        public DBFunctions(ConfigDBNet cfg, string dbName, string dbmScriptName, string sqlScriptHome)
        {
            // Runs before any connection exists. Its return value is not read here; whether the
            // database can be used is decided only by the open below.
            DBAccess.EnsureDatabaseSimple(cfg, dbName, dbmScriptName, sqlScriptHome);
            // dbName serves both as the database name for EnsureDatabaseSimple and as the file
            // name under the active data directory.
            var dbFile = Path.Combine(cfg.CurrentActiveDataDir, dbName);
            // Receives the key from DBAccess; this constructor keeps only the connection and lets
            // the key go out of scope.
            string key;
            _con = DBAccess.GetConnectionStandardUser(dbFile, out key);

            var result = OpenConnection();
            // A failed open is thrown directly, without the logging that the try/catch
            // constructors add.
            if (result.OpSucceeded == false)
            {
                throw new DBFunctionsException(result.ErrMsg);
            }
        }

        // end new Constructors

        /// <summary>
        /// Cleanup unmanged code and dispose database ressources
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the connection. SuppressFinalize follows the standard dispose
            // pattern for derived classes that add a finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Implementation of Dispose.
        /// </summary>
        /// <param name="bCleanNative">Also clean up native code</param>
        protected virtual void Dispose(bool bCleanNative)
        {
            // Only the managed path does any work; a call with false releases nothing.
            if (bCleanNative)
            {
                ((IDisposable)_con)?.Dispose();
                // Clearing the field makes later use fail predictably: CheckDBConnection reports
                // "connection not set", OpenConnection's null access is caught into a failed
                // Result, and a second Dispose does nothing through the null-conditional call.
                _con = null;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// OpenConnection() - Opens a connection to a local database
        /// </summary>
        /// <returns>Result object</returns>
        private Result OpenConnection()
        {
            // Starts as failure; every path below sets OpSucceeded explicitly.
            Result result = new Result(false, String.Empty);

            try
            {
                // Open is called only when the state is not Open, so every helper can call this
                // before each command without a second Open on a live connection.
                if (_con.Connection.State != ConnectionState.Open)
                {
                    _con.Connection.Open();
                    result.OpSucceeded = true;
                }
                else
                {
                    // An already open connection counts as success without a round trip to the
                    // server.
                    result.OpSucceeded = true;
                }
            }
            catch (Exception excep)
            {
                // The log prefix is the runtime type name, so a derived class shows its own name.
                // The message is also copied into ErrMsg, which callers turn into
                // DBFunctionsException.
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " OpenConnection " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "OpenConnection: Error getting open connection: " + excep.Message;
            }
            return result;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// CheckConnection() - checks if connection object is open
        /// </summary>
        /// <returns>Result object</returns>
        public Result CheckDBConnection()
        {
            // Unlike OpenConnection this never opens anything, so methods that rely on it fail on
            // a closed connection, for example after Dispose or after a reader run with
            // CommandBehavior.CloseConnection has been closed.
            Result result = new Result(false, String.Empty);

            // A null field, as after Dispose, is reported as a failure with its own message rather
            // than as a NullReferenceException.
            if (_con == null)
            {
                result.OpSucceeded = false;
                result.ErrMsg = "CheckConnection: Error connection not set.";
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " CheckConnection: Error connection not set.");
            }
            else if (_con.Connection.State == ConnectionState.Open)
            {
                // Only the Open state passes; Connecting, Executing, Fetching and Broken all fall
                // into the closed branch.
                result.OpSucceeded = true;
            }
            else
            {
                // Every non-open state gets the same "connection is closed" message, both in
                // ErrMsg and in the log.
                result.OpSucceeded = false;
                result.ErrMsg = "CheckConnection: Error connection is closed.";
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " CheckConnection: Error connection is closed.");
            }
            return result;
        }

        /// <summary>
        /// Close database connection
        /// </summary>
        /// <returns>Result object</returns>
        public Result CloseConnection()
        {
            // Used by the constructors before each transform, and by callers who want the database
            // file released.
            Result result = new Result(false, String.Empty);

            try
            {
                // Closing before any connection exists counts as success, with a note in
                // SuccessMsg.
                if (_con == null)
                {
                    result.SuccessMsg = "CloseConnection: Connection has not been set yet.";
                    result.OpSucceeded = true;
                }
                else if (_con.Connection.State != ConnectionState.Closed)
                {
                    // Close returns the connection to the ADO.NET pool; ClearPool then discards
                    // the pooled physical connections for that connection string, so the database
                    // is really released.
                    _con.Connection.Close();
                    SqlConnection.ClearPool(_con.Connection);
                }
                // Also reached when the state was already Closed, so closing twice succeeds.
                result.OpSucceeded = true;
            }
            catch (SqlException excep)
            {
                // Only SqlException is caught; any other exception from Close or ClearPool reaches
                // the caller.
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " CloseConnection " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "CloseConnection: Error while trying to close database connection. " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Returns SqlDataAdapter.
        /// </summary>
        /// <param name="sqlSelect">SQL SELECT statement</param>
        /// <returns>Result object</returns>
        public SqlDataAdapter GetDataAdapter(string sqlSelect)
        {
            // open project database connection
            Result result = OpenConnection();
            // Reopens a closed connection first and throws instead of returning a Result, because
            // the return value is the adapter. The adapter is bound to the shared connection, and
            // the caller owns and disposes it.
            if (result.OpSucceeded == false)
            {
                throw new DBFunctionsException(result.ErrMsg);
            }

            // create a data adapter and assign the sqlSelect
            return new SqlDataAdapter(sqlSelect, _con.Connection);
        }

        /// <summary>
        /// Executes sql statement and returns the resulting data reader
        /// </summary>
        /// <param name="sqlStmt">sql statement</param>
        /// <returns>Data reader object</returns>
        public SqlDataReader GetDataReader(string sqlStmt)
        {
            // The returned reader keeps the shared connection busy. Until it is closed, other
            // commands on this instance fail unless the connection string enables multiple active
            // result sets, so callers must close it.
            SqlDataReader dataReader = null;

            try
            {
                // The full statement text is logged at Info level before running.
                LoggingService.Log(LogLevelEnum.Info, "Start SelectSQL: " + sqlStmt);

                // Reopens the connection if needed, so readers work even after an earlier
                // CloseConnection.
                Result result = OpenConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // create command
                SqlCommand cmdRead = new SqlCommand(sqlStmt, _con.Connection);
                // get data reader
                dataReader = cmdRead.ExecuteReader();
            }
            catch (Exception excep)
            {
                // Every failure, including a failed open, is logged and rethrown with the prefix
                // "GetDataReader: ".
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataReader " + excep.Message);
                throw new DBFunctionsException("GetDataReader: " + excep.Message);
            }
            return dataReader;
        }

        /// <summary>
        /// Executes sql statement and returns the resulting data reader
        /// </summary>
        /// <param name="sqlStmt">sql statement</param>
        /// <param name="cmdBehave">command behavior of reader</param>
        /// <returns>Data reader object</returns>
        public SqlDataReader GetDataReader(string sqlStmt, CommandBehavior cmdBehave)
        {
            // With CommandBehavior.CloseConnection, closing the reader also closes the shared
            // connection. Helpers that call OpenConnection reopen it, but those relying on
            // CheckDBConnection then fail.
            SqlDataReader dataReader = null;

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start SelectSQL: " + sqlStmt);

                // Reopens the shared connection before creating the command, as the overload above
                // does.
                Result result = OpenConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // create command
                SqlCommand cmdRead = new SqlCommand(sqlStmt, _con.Connection);
                // get data reader
                dataReader = cmdRead.ExecuteReader(cmdBehave);
            }
            catch (Exception excep)
            {
                // Failure path identical to the overload without CommandBehavior.
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataReader " + excep.Message);
                throw new DBFunctionsException("GetDataReader: " + excep.Message);
            }
            return dataReader;
        }

        /// <summary>
        /// Executes sql statement and returns a new dataset, containing data and data schema.
        /// </summary>
        /// <param name="sqlSelect">SQL SELECT statement</param>
        /// <returns>New dataset containing the dataset, table and all requested data and the data schema.</returns>
        public DataSet GetDataSet(string sqlSelect)
        {
            // Loads one query into a new, detached DataSet together with key information.
            DataSet dsData = null;

            try
            {
                // create a data adapter and assign the sqlSelect
                SqlDataAdapter daAdapter = GetDataAdapter(sqlSelect);
                // AddWithKey makes Fill also load primary-key and constraint information into the
                // new tables, so Rows.Find and duplicate-key checks work on the returned data.
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                // The command builder lives only while filling, and the adapter is disposed
                // afterwards, so the returned DataSet keeps no adapter for writing changes back.
                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    // create a data set and try to fill it
                    dsData = new DataSet();
                    // Without a table name Fill names the result table "Table", and further result
                    // sets "Table1", "Table2" and so on.
                    daAdapter.Fill(dsData);
                }
                // destroy data adapter
                daAdapter.Dispose();
            }
            catch (Exception excep)
            {
                // Errors from GetDataAdapter arrive already as DBFunctionsException and are
                // wrapped again with the "GetDataSet: " prefix.
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataSet " + excep.Message);
                throw new DBFunctionsException("GetDataSet: " + excep.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Executes sql statement and returns a new dataset, containing data and data schema.
        /// </summary>
        /// <param name="sqlSelect">SQL SELECT statement</param>
        /// <param name="dtName">이름</param>
        /// <returns>New dataset containing the dataset, table and all requested data and the data schema.</returns>
        public DataSet GetDataSet(string sqlSelect, string dtName)
        {
            // Same as the overload above, but the filled table gets the caller's name.
            DataSet dsData = null;

            try
            {
                // create a data adapter and assign the sqlSelect
                SqlDataAdapter daAdapter = GetDataAdapter(sqlSelect);
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    // create a data set and try to fill it
                    dsData = new DataSet();
                    // The first result set becomes table dtName; further result sets become
                    // dtName1, dtName2 and so on.
                    daAdapter.Fill(dsData, dtName);
                }
                // destroy data adapter
                daAdapter.Dispose();
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataSet " + excep.Message);
                throw new DBFunctionsException("GetDataSet: " + excep.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Runs sql statement and returns a new dataset and a new data adapter.
        /// </summary>
        /// <param name="sqlSelect">sql select statement</param>
        /// <param name="daAdapter">reference to a new data adapter object</param>
        /// <returns>New dataset containing the dataset, table and all requested data.</returns>
        public DataSet GetDataSet(string sqlSelect, out SqlDataAdapter daAdapter)
        {
            // Returns the adapter to the caller instead of disposing it, so it can later be passed
            // with the DataSet to UpdateTable.
            DataSet dsData = null;

            try
            {
                // The out adapter is bound to the shared connection; from here on the caller owns
                // it and must dispose it.
                daAdapter = GetDataAdapter(sqlSelect);
                // Key information is loaded so rows can later be matched by primary key.
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    daAdapter.Fill(dsData);
                }
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataSet " + excep.Message);
                throw new DBFunctionsException("GetDataSet: " + excep.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Runs DatabaseFunctions.GetDataAdapter(sqlSelect) and assigns the result to the DatabaseFunctions object which is returned to you. 
        /// </summary>
        /// <param name="sqlSelect">sql select statement</param>
        /// <param name="dtName">name of the table to be filled</param>
        /// <param name="daAdapter">reference to data adapter to be returned</param>
        /// <returns>New dataset containing the dataset, table and all requested data.</returns>
        public DataSet GetDataSet(string sqlSelect, string dtName, out SqlDataAdapter daAdapter)
        {
            // Named-table variant that also hands back the adapter.
            DataSet dsData = null;

            try
            {
                // The caller receives and owns the adapter created here.
                daAdapter = GetDataAdapter(sqlSelect);
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    // Result rows go into table dtName of the new DataSet.
                    daAdapter.Fill(dsData, dtName);
                }
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataSet " + excep.Message);
                throw new DBFunctionsException("GetDataSet: " + excep.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Creates a new dataset and tries to fill it using daAdapter.
        /// </summary>
        /// <param name="daAdapter">reference to data adapter to be returned</param>
        /// <returns>New dataset containing the dataset, table and all requested data.</returns>
        public DataSet GetDataSet(SqlDataAdapter daAdapter)
        {
            // Uses the caller's adapter exactly as configured: no connection check is made and
            // MissingSchemaAction is not changed. If the adapter's connection is closed, Fill
            // opens it and closes it again.
            DataSet dsData = null;

            try
            {
                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    // Fills a brand-new DataSet, so earlier data held by the caller is never
                    // merged in.
                    daAdapter.Fill(dsData);
                }
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataSet " + excep.Message);
                throw new DBFunctionsException("GetDataSet: " + excep.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Creates a new dataset and tries to fill it using daAdapter.
        /// </summary>
        /// <param name="dtName">이름</param>
        /// <param name="daAdapter">reference to data adapter to be returned</param>
        /// <returns>New dataset containing the dataset, table and all requested data.</returns>
        public DataSet GetDataSet(string dtName, SqlDataAdapter daAdapter)
        {
            // Named-table variant of the caller-adapter overload; the table name comes first in
            // the parameter list here.
            DataSet dsData = null;

            try
            {
                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    // Creates table dtName in the new DataSet from the adapter's SelectCommand.
                    daAdapter.Fill(dsData, dtName);
                }
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataSet " + excep.Message);
                throw new DBFunctionsException("GetDataSet: " + excep.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Returns a DataTable
        /// </summary>
        /// <param name="sqlSelect">sql statement</param>
        /// <returns>New datatable containing all requested data and the data schema.</returns>
        public DataTable GetDataTable(string sqlSelect)
        {
            // Loads a whole query result into a new DataTable through a data reader.
            DataTable dtTable = null;
            // Logged here and again inside GetDataReader, so every query shows up twice at Info
            // level.
            LoggingService.Log(LogLevelEnum.Info, "Start SelectSQL: " + sqlSelect);

            SqlDataReader myReader = null;

            try
            {
                // create data table
                dtTable = new DataTable();
                // Locale governs how the table compares and sorts strings in Select, filters and
                // sorting, so results follow the current user culture.
                dtTable.Locale = CultureInfo.CurrentCulture;
                // get reader
                myReader = GetDataReader(sqlSelect);
                // load data from reader into datatable
                dtTable.Load(myReader);
            }
            catch (Exception excep)
            {
                // A reader failure arrives already prefixed, so the message reads e.g.
                // "GetDataTable: GetDataReader: ...".
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataTable " + excep.Message);
                throw new DBFunctionsException("GetDataTable: " + excep.Message);
            }
            finally
            {
                // Closing in finally frees the shared connection for the next command even when
                // Load fails; when GetDataReader throws, myReader stays null and this is skipped.
                if (myReader != null)
                {
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            return dtTable;
        }

        /// <summary>
        /// Returns a DataTable
        /// </summary>
        /// <param name="sqlSelect">sql statement</param>
        /// <param name="dtName">database table name</param>
        /// <returns>New datatable containing all requested data and the data schema.</returns>
        public DataTable GetDataTable(string sqlSelect, string dtName)
        {
            // Same as the overload above, but the new DataTable carries the given name.
            DataTable dtTable = null;
            LoggingService.Log(LogLevelEnum.Info, "Start SelectSQL: " + sqlSelect);

            SqlDataReader myReader = null;

            try
            {
                // create data table
                dtTable = new DataTable(dtName);
                // Culture for string comparison within the loaded table.
                dtTable.Locale = CultureInfo.CurrentCulture;
                // get reader
                myReader = GetDataReader(sqlSelect);
                // load data from reader into datatable
                dtTable.Load(myReader);
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataTable " + excep.Message);
                throw new DBFunctionsException("GetDataTable: " + excep.Message);
            }
            finally
            {
                // The reader is always closed, so the connection is free after both success and
                // failure.
                if (myReader != null)
                {
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            return dtTable;
        }

        /// <summary>
        /// Returns a DataTable from a DataSet.
        /// </summary>
        /// <param name="dsData">DataSet.</param>
        /// <param name="dtName">database table name</param>
        /// <returns>DataTable.</returns>
        public DataTable GetDataTable(DataSet dsData, string dtName)
        {
            // Pure in-memory lookup; nothing is sent to the server.
            DataTable dtTable = null;

            try
            {
                // The string indexer of DataTableCollection returns null for an unknown name, so a
                // missing dtName yields null here; only a null dsData reaches the catch.
                dtTable = dsData.Tables[dtName];
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataTable " + excep.Message);
                throw new DBFunctionsException("GetDataTable: " + excep.Message);
            }
            return dtTable;
        }

        /// <summary>
        /// Returns the DataRows which correspond to the passed in sql statement.
        /// </summary>
        /// <param name="sqlSelect">sqlSelect string</param>
        /// <param name="dtTable">DataTable param</param>
        /// <returns>array of DataRows</returns>
        public DataRow[] GetDataRows(string sqlSelect, DataTable dtTable)
        {
            // Despite the parameter name, sqlSelect is a DataTable filter expression such as "Qty
            // > 5", not SQL; nothing is sent to the server.
            DataRow[] drRow = null;

            try
            {
                // Select returns an empty array when no row matches; a malformed expression throws
                // and is rethrown as DBFunctionsException.
                drRow = dtTable.Select(sqlSelect);
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataRows " + excep.Message);
                throw new DBFunctionsException("GetDataRows: " + excep.Message);
            }
            return drRow;
        }

        /// <summary>
        /// Returns the DataRows which correspond to the passed in sql statement
        /// </summary>
        /// <param name="sqlSelect">sqlSelect string</param>
        /// <param name="dsData">DataSet param</param>
        /// <param name="dtName">Desired DataTable</param>
        /// <returns>array of DataRows</returns>
        public DataRow[] GetDataRows(string sqlSelect, DataSet dsData, string dtName)
        {
            // Filters rows of a named table in the DataSet with a filter expression.
            DataRow[] drRow = null;

            try
            {
                // An unknown table name gives null from Tables[...], and the Select call then
                // throws, which surfaces as DBFunctionsException.
                drRow = dsData.Tables[dtName].Select(sqlSelect);
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataRows " + excep.Message);
                throw new DBFunctionsException("GetDataRows: " + excep.Message);
            }
            return drRow;
        }

        /// <summary>
        /// Returns the DataRows which correspond to the passed in sql statement
        /// </summary>
        /// <param name="sqlSelect">sqlSelect string</param>
        /// <param name="dsData">DataSet param</param>
        /// <param name="dtIndex">Index of desired DataTable</param>
        /// <returns>array of DataRows</returns>
        public DataRow[] GetDataRows(string sqlSelect, DataSet dsData, int dtIndex)
        {
            // Filters rows of a table chosen by position in the DataSet.
            DataRow[] drRow = null;

            try
            {
                // An index outside 0 to Tables.Count - 1 throws and is rethrown as
                // DBFunctionsException.
                drRow = dsData.Tables[dtIndex].Select(sqlSelect);
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetDataRows " + excep.Message);
                throw new DBFunctionsException("GetDataRows: " + excep.Message);
            }
            return drRow;
        }

        /// <summary>
        /// Retrieves the data dictionary for a passed in table name from SQL Server.
        /// </summary>
        /// <param name="strTableName">table name</param>
        /// <param name="strDBSchema">database schema</param>
        /// <returns>data table containing data dictionary</returns>
        public DataTable GetDataDictionary(string strTableName, string strDBSchema)
        {
            // The query text comes from DBSQLStatements and runs through GetDataTable, so failures
            // arrive as DBFunctionsException.
            string strSQL = DBSQLStatements.GetDataDictionarySQL(strTableName, strDBSchema);
            return GetDataTable(strSQL);
        }

        /// <summary>
        /// Returns a string array which contains the first column of the result of the sql statement.
        /// The first element corresponds to the first row and so on.
        /// </summary>
        /// <param name="sqlSelect">sql statement</param>
        /// <returns>string array</returns>
        public string[] GetResultColumn(string sqlSelect)
        {
            //get result data and write it to the string array
            DataTable dtResult = GetDataTable(sqlSelect);
            // The array length equals the row count, so an empty result gives an empty array
            // rather than null, unlike GetResultRow.
            string[] strArray = new string[dtResult.Rows.Count];

            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                DataRow resultRow = dtResult.Rows[i];
                // Concatenating with "" turns each value into text: DBNull becomes "", and numbers
                // use the current culture, so 1.5 may become "1,5".
                strArray[i] = resultRow[0] + "";
            }

            //cleanup
            dtResult.Dispose();

            return strArray;
        }

        /// <summary>
        /// Returns a string array which contains the result of the sql statement
        /// </summary>
        /// <param name="sqlSelect">sql statement</param>
        /// <returns>string array</returns>
        public string[] GetResultRow(string sqlSelect)
        {
            //get result data and write it to the string array
            DataTable dtResult = GetDataTable(sqlSelect);
            // No rows yields null rather than an empty array, so callers must test for null.
            if(dtResult.Rows.Count == 0)
              return null;
            
            // Only the first row is read; any further rows are ignored.
            string[] strArray = new string[dtResult.Columns.Count];

            for (int i = 0; i < dtResult.Columns.Count; i++)
            {
                // Each field of the first row becomes text, with DBNull as "".
                strArray[i] = dtResult.Rows[0].ItemArray[i] + "";
            }

            //cleanup
            dtResult.Dispose();

            return strArray;
        }

        /// <summary>
        /// Returns first field of first row of result
        /// </summary>
        /// <param name="sqlStmt">sql statement</param>
        /// <returns>object</returns>
        public object GetResultScalar(string sqlStmt)
        {
            // Runs a statement and returns the first column of the first row as it comes from the
            // server.
            object objResult = null;

            try
            {
                // Reopens the connection if needed; the constructors rely on this for the version
                // reads after a transform.
                Result result = OpenConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // ExecuteScalar gives null when the query returns no rows and DBNull.Value when
                // the first field is NULL; callers such as ExistTable and the constructors'
                // version reads receive these unchanged.
                LoggingService.Log(LogLevelEnum.Info, "Start ExecScalar: " + sqlStmt);
                //execute sql stmt
                objResult = new SqlCommand(sqlStmt, _con.Connection).ExecuteScalar();
            }
            catch (Exception excep)
            {
                // Any error, including a failed open, becomes a DBFunctionsException with the
                // prefix "GetResultScalar: ".
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " GetResultScalar " + excep.Message);
                throw new DBFunctionsException("GetResultScalar: " + excep.Message);
            }
            return objResult;
        }

        /// <summary>
        /// Returns a string array which contains all table names of all existing tables in the database.
        /// </summary>
        /// <param name="strDBSchema">database schema</param>
        /// <returns>string array containing table names</returns>
        public string[] GetTableNames(string strDBSchema)
        {
            // The query comes from DBSQLStatements; the names are the first column of its result,
            // as strings.
            string strSQL = DBSQLStatements.GetTableNamesSQL(strDBSchema);
            return GetResultColumn(strSQL);
        }

        /// <summary>
        /// Reads the first column of the query result.
        /// </summary>
        public string GetBLOBString(string sqlSelect)
        {
            // Delegates with column index 0.
            return GetBLOBString(sqlSelect, 0);
        }

        public string GetBLOBString(string sqlSelect, int iColIndex)
        {
            // check project database connection
            Result result = CheckDBConnection();
            // Requires an already open connection; unlike GetResultScalar, this does not reopen a
            // closed one.
            if (result.OpSucceeded == false)
            {
                throw new DBFunctionsException(result.ErrMsg);
            }

            SqlCommand cmdResult = new SqlCommand(sqlSelect, _con.Connection);
            // SequentialAccess streams each row instead of buffering it, so columns must be read
            // in ascending order and each one by increasing offset, which the GetChars loop does.
            SqlDataReader rdrData = cmdResult.ExecuteReader(CommandBehavior.SequentialAccess);
            StringBuilder sb = new StringBuilder();
            // Text is fetched in chunks of 1024 characters.
            char[] buf = new char[1024];
            // Offset of the next character to fetch within the field.
            long lOffset = 0;

            try
            {
                // Keep reading until there is no more data
                while (rdrData.Read())
                {
                    lOffset = 0;
                    // Read bytes into output buffer
                    long lBytesRead = rdrData.GetChars(iColIndex, lOffset, buf, 0, buf.Length);
                    // For one row holding 2500 characters, GetChars returns 1024, 1024, 452 and then
                    // 0, so three chunks are appended and the loop ends.
                    while (lBytesRead > 0)
                    {
                        // Keep track of the buffer offset
                        lOffset += lBytesRead;

                        // Only the first lBytesRead entries of the buffer hold new characters; for the
                        // last chunk of 452 the rest is left over from before.
                        for (int i = 0; i < lBytesRead; i++)
                        {
                            sb.Append(buf[i]);
                        }

                        // Read more bytes
                        lBytesRead = rdrData.GetChars(iColIndex, lOffset, buf, 0, buf.Length);
                    }
                }
            }
            finally
            {
                // Close the reader
                rdrData.Close();
            }

            // The reader was closed above, so the connection is free again when the text is
            // returned.
            return sb.ToString();
        }

        /// <summary>
        /// Adds a table to a data set and returns that populated table. Uses the default database connection and the connection passed in as a parameter.
        /// </summary>
        /// <param name="dsData">DataSet into which the new table will be written.</param>
        /// <param name="sqlSelect">sql statement which will make up the table.</param>
        /// <returns>Result object</returns>
        public Result AddTableToDataSet(ref DataSet dsData, string sqlSelect)
        {
            // Appends a query result to the caller's DataSet, reporting the outcome as a Result.
            Result result = new Result(false, String.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start AddTableToDataSet: " + sqlSelect);

                // The connection must already be open; a closed one ends in a failed Result.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // A temporary adapter bound to the shared connection, used only for this fill.
                SqlDataAdapter tmpDataAdapter = new SqlDataAdapter();
                tmpDataAdapter.SelectCommand = new SqlCommand(sqlSelect, _con.Connection);
                // Key information lets Fill merge rows into an existing table by primary key.
                tmpDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(tmpDataAdapter))
                {
                    // Fill adds the result as table "Table". If that table already exists, rows
                    // are merged into it, and with key information rows with the same primary key
                    // are updated rather than duplicated.
                    tmpDataAdapter.Fill(dsData);
                }

                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                // The failing SQL text is logged on its own line before the exception message.
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlSelect);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " AddTableToDataSet " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "AddTableToDataSet: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Adds a table to a data set and returns that populated table. Uses the default database connection and the connection passed in as a parameter.
        /// </summary>
        /// <param name="dsData">DataSet into which the new table will be written.</param>
        /// <param name="dtName">Name of table to be returned.</param>
        /// <param name="sqlSelect">sql statement which will make up the table.</param>
        /// <returns>Result object</returns>
        public Result AddTableToDataSet(ref DataSet dsData, string sqlSelect, string dtName)
        {
            // Named-table variant of the append.
            Result result = new Result(false, String.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start AddTableToDataSet: " + sqlSelect);

                // Requires an open connection.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                SqlDataAdapter tmpDataAdapter = new SqlDataAdapter();
                tmpDataAdapter.SelectCommand = new SqlCommand(sqlSelect, _con.Connection);
                tmpDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(tmpDataAdapter))
                {
                    // Rows go into table dtName, which is created if missing or merged into if
                    // present.
                    tmpDataAdapter.Fill(dsData, dtName);
                }

                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlSelect);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " AddTableToDataSet " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "AddTableToDataSet: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Sets up a data adapter and adds the result of the sql statement to a data set and returns that populated dataset. Uses the default database connection and the connection passed in as a parameter.
        /// </summary>
        /// <param name="daAdapter">data adapter</param>
        /// <param name="dsData">DataSet into which the new table will be written.</param>
        /// <param name="sqlSelect">sql statement which will make up the table.</param>
        /// <returns>Result object</returns>
        public Result AddTableToDataSet(ref SqlDataAdapter daAdapter, ref DataSet dsData, string sqlSelect)
        {
            // Uses the caller's adapter and leaves the new SelectCommand on it.
            Result result = new Result(false, String.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start AddTableToDataSet: " + sqlSelect);

                // Requires an open connection.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // Overwrites the caller's SelectCommand. The adapter keeps it afterwards, so later
                // UpdateTable calls derive their generated commands from this query.
                daAdapter.SelectCommand = new SqlCommand(sqlSelect, _con.Connection);
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    // Rows go into table "Table" of the caller's DataSet.
                    daAdapter.Fill(dsData);
                }

                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlSelect);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " AddTableToDataSet " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "AddTableToDataSet: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Sets up a data adapter and adds the result of the sql statement to a data set and returns that populated dataset. Uses the default database connection and the connection passed in as a parameter.
        /// </summary>
        /// <param name="daAdapter">data adapter</param>
        /// <param name="dsData">DataSet into which the new table will be written.</param>
        /// <param name="dtName">Name of table to be returned.</param>
        /// <param name="sqlSelect">sql statement which will make up the table.</param>
        /// <returns>Result object</returns>
        public Result AddTableToDataSet(ref SqlDataAdapter daAdapter, ref DataSet dsData, string sqlSelect, string dtName)
        {
            // Named-table variant with the caller's adapter.
            Result result = new Result(false, String.Empty);

            try
            {
                // This overload does not check the connection first. Fill opens a closed
                // connection itself and closes it again, and any error, including a null adapter,
                // comes back as a failed Result.
                daAdapter.SelectCommand = new SqlCommand(sqlSelect, _con.Connection);
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    daAdapter.Fill(dsData, dtName);
                }

                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlSelect);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " AddTableToDataSet " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "AddTableToDataSet: " + excep.Message;
            }
            return result;
        }

        #endregion
        #region DDL
        /// <summary>
        /// Create new DB schema
        /// </summary>
        /// <param name="schemaName">Name of DB Schema</param>
        /// <param name="strAuthorization">User or Role that owns the schema</param>
        /// <returns>Result object</returns>
        public Result CreateSchema(string schemaName, string strAuthorization)
        {
            // The statement text is built by DBSQLStatements and run through ExecuteStmt, so
            // failures come back as a failed Result rather than an exception.
            string strSQL = DBSQLStatements.GetCreateSchemaSQL(schemaName, strAuthorization);
            return ExecuteStmt(strSQL);
        }

        // add new user and map it to a (possibly existing database)
        public Result CreateUser(string strUser, string strLogin, string strDefaultSchema)
        {
            // Same pattern for a database user: text from DBSQLStatements, executed by
            // ExecuteStmt, outcome as a Result.
            string strSQL = DBSQLStatements.GetCreateUserSQL(strUser, strLogin, strDefaultSchema);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, DataTable dtTable)
        {
            // The (int[])null cast picks the int[] overload; a bare null would be ambiguous
            // between int[] and Dictionary<string, int>.
            return CreateTable(strTableName, dtTable, (int[])null);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="strDBScheme">Database schema.</param>
        /// <param name="dtTable">Data table.</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable)
        {
            // Same cast, so the schema-qualified call reaches the int[] overload.
            return CreateTable(strTableName, strDBScheme, dtTable, (int[])null);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="strColPrefix"></param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, DataTable dtTable, string strColPrefix)
        {
            // Prefix variant without primary keys, again selected through the int[] cast.
            return CreateTable(strTableName, dtTable, (int[])null, strColPrefix);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="strDBScheme">Database schema.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="strColPrefix">Column prefix.</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable, string strColPrefix)
        {
            // Schema and prefix variant without primary keys.
            return CreateTable(strTableName, strDBScheme, dtTable, (int[])null, strColPrefix);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="iPrimaryKeys">Index position of primary keys [can be null].</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, DataTable dtTable, int[] iPrimaryKeys)
        {
            // The column definitions are taken from dtTable by DBSQLStatements; only the generated
            // text reaches the server.
            string strSQL = DBSQLStatements.GetCreateTableSQL(strTableName, dtTable, iPrimaryKeys);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="strDBScheme">Database schema.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="iPrimaryKeys">Index position of primary keys [can be null].</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable, int[] iPrimaryKeys)
        {
            // Schema-qualified creation; the schema argument is passed to the SQL builder
            // unchanged.
            string strSQL = DBSQLStatements.GetCreateTableSQL(strTableName, strDBScheme, dtTable, iPrimaryKeys);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="iPrimaryKeys">Index position of primary keys [can be null].</param>
        /// <param name="strColPrefix">Column prefix.</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, DataTable dtTable, int[] iPrimaryKeys, string strColPrefix)
        {
            // The column prefix is handed to the SQL builder together with the key positions.
            string strSQL = DBSQLStatements.GetCreateTableSQL(strTableName, dtTable, iPrimaryKeys, strColPrefix);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="strDBScheme">Database schema.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="iPrimaryKeys">Index position of primary keys [can be null].</param>
        /// <param name="strColPrefix">Column prefix.</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable, int[] iPrimaryKeys, string strColPrefix)
        {
            // Widest int[] overload: table, schema, columns, key positions and prefix.
            string strSQL = DBSQLStatements.GetCreateTableSQL(strTableName, strDBScheme, dtTable, iPrimaryKeys, strColPrefix);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="fieldToDecimalPlace">Mapping of field name to decimal place</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // The dictionary maps field names to decimal places for the SQL builder; these
            // overloads take no primary-key positions.
            string strSQL = DBSQLStatements.GetCreateTableSQL(strTableName, dtTable, fieldToDecimalPlace);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="strDBScheme">Database schema.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="fieldToDecimalPlace">Mapping of field name to decimal place</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // Schema-qualified variant with decimal places.
            string strSQL = DBSQLStatements.GetCreateTableSQL(strTableName, strDBScheme, dtTable, fieldToDecimalPlace);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="fieldToDecimalPlace">Mapping of field name to decimal place</param>
        /// <param name="strColPrefix">Column prefix.</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            // Decimal places plus column prefix.
            string strSQL = DBSQLStatements.GetCreateTableSQL(strTableName, dtTable, fieldToDecimalPlace, strColPrefix);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table.
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="strDBScheme">Database schema.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="fieldToDecimalPlace">Mapping of field name to decimal place</param>
        /// <param name="strColPrefix">Column prefix.</param>
        /// <returns>Result object</returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            // Schema, decimal places and prefix are all passed to the SQL builder.
            string strSQL = DBSQLStatements.GetCreateTableSQL(strTableName, strDBScheme, dtTable, fieldToDecimalPlace, strColPrefix);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table with automatically generated unique identifying column
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="fieldToDecimalPlace">Mapping of field name to decimal place</param>
        /// <returns>Result object</returns>
        public Result CreateTableAddIdColumn(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // The identifying column is added by the SQL builder, not taken from dtTable.
            string strSQL = DBSQLStatements.GetCreateTableWithIDColumnSQL(strTableName, dtTable, fieldToDecimalPlace);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table with automatically generated unique identifying column
        /// </summary>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="fieldToDecimalPlace">Mapping of field name to decimal place</param>
        /// <param name="strColPrefix">Column prefix.</param>
        /// <returns>Result object</returns>
        public Result CreateTableAddIdColumn(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            // Same as above with a column prefix.
            string strSQL = DBSQLStatements.GetCreateTableWithIDColumnSQL(strTableName, dtTable, fieldToDecimalPlace, strColPrefix);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table with automatically generated unique identifying column
        /// </summary>
        /// <param name="strDBScheme">Database schema.</param>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="fieldToDecimalPlace">Mapping of field name to decimal place</param>
        /// <returns>Result object</returns>
        public Result CreateTableAddIdColumn(string strDBScheme, string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // The schema comes first in this signature, unlike CreateTable, and is passed after
            // the table name to the SQL builder.
            string strSQL = DBSQLStatements.GetCreateTableWithIDColumnSQL(strTableName, strDBScheme, dtTable, fieldToDecimalPlace);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Creates new table with automatically generated unique identifying column
        /// </summary>
        /// <param name="strDBScheme">Database schema.</param>
        /// <param name="strTableName">Table name.</param>
        /// <param name="dtTable">Data table.</param>
        /// <param name="fieldToDecimalPlace">Mapping of field name to decimal place</param>
        /// <param name="strColPrefix">Column prefix.</param>
        /// <returns>Result object</returns>
        public Result CreateTableAddIdColumn(string strDBScheme, string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            // Schema-first signature with prefix; the arguments are reordered when handed on.
            string strSQL = DBSQLStatements.GetCreateTableWithIDColumnSQL(strTableName, strDBScheme, dtTable, fieldToDecimalPlace, strColPrefix);
            return ExecuteStmt(strSQL);
        }

        #endregion

        #region DML
        /// <summary>
        /// Updates an existing table.
        /// </summary>
        /// <param name="daAdapter">Data adapter</param>
        /// <param name="dsData">Data set</param>
        /// <param name="strDataTable">Data table</param>
        /// <returns>Result object</returns>
        public Result UpdateTable(SqlDataAdapter daAdapter, DataSet dsData, string strDataTable)
        {
            // Writes the pending changes of one DataSet table back to the server.
            Result result = new Result(false, String.Empty);

            try
            {
                // SqlCommandBuilder derives insert, update and delete commands from the adapter's
                // SelectCommand, which must therefore be set and return a key column for updates
                // and deletes.
                using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(daAdapter))
                {
                    // Update sends each Added, Modified or Deleted row of strDataTable and accepts
                    // its changes; an unknown table name makes Update throw, which ends in a
                    // failed Result.
                    daAdapter.Update(dsData, strDataTable);
                }
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " UpdateTable " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "UpdateTable: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Updates an existing table.
        /// </summary>
        /// <param name="daAdapter">Data adapter</param>
        /// <param name="dsData">Data set</param>
        /// <param name="strDataTable">Data table</param>
        /// <param name="strUpdate">Update statement</param>
        /// <param name="strInsert">Insert statement</param>
        /// <param name="strDelete">Delete statement</param>
        /// <returns>Result object</returns>
        public Result UpdateTable(SqlDataAdapter daAdapter, DataSet dsData, string strDataTable, string strUpdate, string strInsert, string strDelete)
        {
            // Uses caller-supplied statement texts instead of generated commands.
            Result result = new Result(false, String.Empty);

            try
            {
                // The three texts become new commands assigned to the adapter, replacing any
                // earlier ones, before Update processes the pending rows.
                daAdapter.UpdateCommand = new SqlCommand(strUpdate, _con.Connection);
                daAdapter.InsertCommand = new SqlCommand(strInsert, _con.Connection);
                daAdapter.DeleteCommand = new SqlCommand(strDelete, _con.Connection);
                daAdapter.Update(dsData, strDataTable);
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " UpdateTable " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "UpdateTable: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Updates existing data table.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strFields">Comma separated list of columns</param>
        /// <param name="oValues">Object array of values</param>
        /// <param name="iWherePos">Where index</param>
        /// <returns>Result object</returns>
        public Result UpdateTable(string strTableName, string[] strFields, object[] oValues, int iWherePos)
        {
            // Field names and values travel as parallel arrays; the SQL builder pairs them by
            // position.
            string strSQL = DBSQLStatements.GetUpdateTableSQL(strTableName, strFields, oValues, iWherePos);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Updates existing data table.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="strFields">Comma separated list of columns</param>
        /// <param name="oValues">Object array of values</param>
        /// <param name="iWherePos">Where index</param>
        /// <returns>Result object</returns>
        public Result UpdateTable(string strTableName, string strDBSchema, string[] strFields, object[] oValues, int iWherePos)
        {
            // Schema-qualified variant of the array form.
            string strSQL = DBSQLStatements.GetUpdateTableSQL(strTableName, strDBSchema, strFields, oValues, iWherePos);
            return ExecuteStmt(strSQL);
        }

        // New overloads which take a dictionary instead of two parallel arrays. Preferred
        // solution because you will not accidentally swap a field name and a field value

        public Result UpdateTable(string strTableName, Dictionary<string, object> dictSet, string strWhere)
        {
            // The SQL builder receives the dictionary of column assignments and the where text as
            // given.
            string strSQL = DBSQLStatements.GetUpdateTableSQL(strTableName, dictSet, strWhere);
            return ExecuteStmt(strSQL);
        }

        public Result UpdateTable(string strTableName, string strDBSchema, Dictionary<string, object> dictSet, string strWhere)
        {
            // Schema-qualified dictionary variant.
            string strSQL = DBSQLStatements.GetUpdateTableSQL(strTableName, strDBSchema, dictSet, strWhere);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Checks the existence of a table.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <returns>boolean</returns>
        public bool ExistTable(string strTableName)
        {
            string strSQL = DBSQLStatements.GetExistTableSQL(strTableName);

            // True whenever the query returns a row, even if its first field is DBNull, and false
            // only when no row comes back. Query errors throw DBFunctionsException from
            // GetResultScalar instead of returning false.
            if (GetResultScalar(strSQL) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Truncate table.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <returns>Result object</returns>
        public Result TruncateTable(string strTableName)
        {
            // Text from DBSQLStatements, run through ExecuteStmt.
            string strSQL = DBSQLStatements.GetTruncateTableSQL(strTableName);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Truncate table.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBScheme">Database schema</param>
        /// <returns>Result object</returns>
        public Result TruncateTable(string strTableName, string strDBScheme)
        {
            // Schema-qualified variant.
            string strSQL = DBSQLStatements.GetTruncateTableSQL(strTableName, strDBScheme);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Deletes from table.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <returns>Result object</returns>
        public Result DeleteTable(string strTableName)
        {
            // Text from DBSQLStatements, run through ExecuteStmt; the outcome comes back as a
            // Result.
            string strSQL = DBSQLStatements.GetDeleteTableSQL(strTableName);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Deletes (drops) table.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <returns>Result object</returns>
        public Result DropTable(string strTableName)
        {
            // Text from DBSQLStatements; a failure is reported in the Result, not thrown.
            string strSQL = DBSQLStatements.GetDropTableSQL(strTableName);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Deletes (drops) table.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <returns>Result object</returns>
        public Result DropTable(string strTableName, string strDBSchema)
        {
            // Schema-qualified variant.
            string strSQL = DBSQLStatements.GetDropTableSQL(strTableName, strDBSchema);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Adds a column.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strColName">Column name</param>
        /// <param name="strColType">Column type</param>
        /// <returns>Result object</returns>
        public Result AddColumn(string strTableName, string strColName, string strColType)
        {
            // The column type is passed on as text.
            string strSQL = DBSQLStatements.GetAddColumnSQL(strTableName, strColName, strColType);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Adds a column.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="strColName">Column name</param>
        /// <param name="strColType">Column type</param>
        /// <returns>Result object</returns>
        public Result AddColumn(string strTableName, string strDBSchema, string strColName, string strColType)
        {
            // Schema-qualified variant with a type given as text.
            string strSQL = DBSQLStatements.GetAddColumnSQL(strTableName, strDBSchema, strColName, strColType);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Adds a column to a table.  The type property of the croColumn argument is treated as a CLR type. The is no support for
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="dcColumn">Data Column</param>
        /// <returns>Result object</returns>
        public Result AddColumn(string strTableName, DataColumn dcColumn)
        {
            // The DataColumn supplies name and type to the SQL builder.
            string strSQL = DBSQLStatements.GetAddColumnSQL(strTableName, dcColumn);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Adds a column to a table.  The type property of the croColumn argument is treated as a CLR type. The is no support for
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="dcColumn">Data Column</param>
        /// <returns>Result object</returns>
        public Result AddColumn(string strTableName, string strDBSchema, DataColumn dcColumn)
        {
            // Schema-qualified DataColumn variant.
            string strSQL = DBSQLStatements.GetAddColumnSQL(strTableName, strDBSchema, dcColumn);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Deletes a column.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strColName">Column name</param>
        /// <returns>Result object</returns>
        public Result DeleteColumn(string strTableName, string strColName)
        {
            // Removes a column by name through the generated statement.
            string strSQL = DBSQLStatements.GetDeleteColumnSQL(strTableName, strColName);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Deletes a column.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="strColName">Column name</param>
        /// <returns>Result object</returns>
        public Result DeleteColumn(string strTableName, string strDBSchema, string strColName)
        {
            // Schema-qualified variant.
            string strSQL = DBSQLStatements.GetDeleteColumnSQL(strTableName, strDBSchema, strColName);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Deletes a column.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="dcColumn">Column name</param>
        /// <returns>Result object</returns>
        public Result DeleteColumn(string strTableName, DataColumn dcColumn)
        {
            // The DataColumn stands in for the column name when the statement is built.
            string strSQL = DBSQLStatements.GetDeleteColumnSQL(strTableName, dcColumn);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Deletes a column.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="dcColumn">Column name</param>
        /// <returns>Result object</returns>
        public Result DeleteColumn(string strTableName, string strDBSchema, DataColumn dcColumn)
        {
            // Schema-qualified DataColumn variant.
            string strSQL = DBSQLStatements.GetDeleteColumnSQL(strTableName, strDBSchema, dcColumn);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Inserts rows.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="drRows">Data rows</param>
        /// <returns>Result object</returns>
        public Result InsertRows(string strTableName, DataRow[] drRows)
        {
            // The copy is made before the try, so an empty array (CopyToDataTable throws
            // InvalidOperationException) or a null one throws to the caller instead of producing a
            // failed Result.
            Result result = new Result(false, String.Empty);

            // create the datatable from datarows drRows
            DataTable dtTable = drRows.CopyToDataTable();

            try
            {
                // Bulk copy needs an already open connection; this test does not reopen it.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // SqlBulkCopy on the shared, open connection uses it as is and does not close it
                // when disposed.
                using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(_con.Connection))
                {
                    // The copied table serves only for its column names. Each source column maps
                    // to the destination column of the same name, so every source column must
                    // exist there; destination columns left out receive their defaults or NULL.
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        SqlBulkCopyColumnMapping tableMapping = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                        sqlBulkCopy.ColumnMappings.Add(tableMapping);
                    }

                    // An unqualified name is resolved through the connection user's default
                    // schema.
                    sqlBulkCopy.DestinationTableName = strTableName;
                    // The original rows, not the copy, are written to the server.
                    sqlBulkCopy.WriteToServer(drRows);
                }
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " InsertRows " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + excep.Message;
            }
            finally
            {
                // destroy temporary objects
                dtTable.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Inserts rows.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="drRows">Data rows</param>
        /// <returns>Result object</returns>
        public Result InsertRows(string strTableName, string strDBSchema, DataRow[] drRows)
        {
            // Schema-qualified variant of the DataRow[] bulk insert.
            Result result = new Result(false, String.Empty);

            // create the datatable from datarows drRows
            DataTable dtTable = drRows.CopyToDataTable();

            try
            {
                // Requires an already open connection.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(_con.Connection))
                {
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        SqlBulkCopyColumnMapping tableMapping = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                        sqlBulkCopy.ColumnMappings.Add(tableMapping);
                    }

                    // Schema and table are each wrapped in brackets, e.g. "dbo" and "Orders" give
                    // "[dbo].[Orders]".
                    sqlBulkCopy.DestinationTableName = "[" + strDBSchema + "].[" + strTableName + "]";
                    sqlBulkCopy.WriteToServer(drRows);
                }
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " InsertRows " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + excep.Message;
            }
            finally
            {
                // destroy temporary objects
                dtTable.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Inserts rows.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="dtTable">Data table</param>
        /// <returns>Result object</returns>
        public Result InsertRows(string strTableName, DataTable dtTable)
        {
            // Bulk-inserts every row of the caller's table; the table is not disposed here.
            Result result = new Result(false, String.Empty);

            try
            {
                // Fails with a Result if the connection is not already open.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(_con.Connection))
                {
                    // Maps each DataTable column to a destination column of the same name.
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        SqlBulkCopyColumnMapping tableMapping = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                        bulkCopy.ColumnMappings.Add(tableMapping);
                    }

                    bulkCopy.DestinationTableName = strTableName;
                    // All rows of the table are sent in one bulk operation.
                    bulkCopy.WriteToServer(dtTable);
                }
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " InsertRows " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Inserts rows.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="dtTable">Data table</param>
        /// <returns>Result object</returns>
        public Result InsertRows(string strTableName, string strDBSchema, DataTable dtTable)
        {
            // Schema-qualified DataTable variant.
            Result result = new Result(false, String.Empty);

            try
            {
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // Uses the shared connection without opening or closing it.
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(_con.Connection))
                {
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        SqlBulkCopyColumnMapping tableMapping = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                        bulkCopy.ColumnMappings.Add(tableMapping);
                    }

                    // Bracketed schema and table name, as in the DataRow[] variant.
                    bulkCopy.DestinationTableName = "[" + strDBSchema + "].[" + strTableName + "]";
                    bulkCopy.WriteToServer(dtTable);
                }
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " InsertRows " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Inserts rows.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="drReader">Data reader</param>
        /// <returns>Result object</returns>
        public Result InsertRows(string strTableName, IDataReader drReader)
        {
            // The schema table is read before the try, so an exception from GetSchemaTable escapes
            // instead of producing a failed Result.
            Result result = new Result(false, String.Empty);

            // create schema table from data reader
            DataTable schemaTable = drReader.GetSchemaTable();

            try
            {
                // Requires an open connection on this instance; the source reader may use another
                // connection.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(_con.Connection))
                {
                    // Each schema-table row describes one reader column; its "ColumnName" value
                    // maps that column to the destination column of the same name.
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        SqlBulkCopyColumnMapping tableMapping = new SqlBulkCopyColumnMapping(row["ColumnName"].ToString(), row["ColumnName"].ToString());
                        sqlBulkCopy.ColumnMappings.Add(tableMapping);
                    }

                    sqlBulkCopy.DestinationTableName = strTableName;
                    // WriteToServer consumes the reader's remaining rows; the caller keeps
                    // ownership of the reader.
                    sqlBulkCopy.WriteToServer(drReader);
                }
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " InsertRows " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + excep.Message;
            }
            finally
            {
                // destroy temporary objects
                schemaTable.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Inserts rows.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="drReader">Data reader</param>
        /// <returns>Result object</returns>
        public Result InsertRows(string strTableName, string strDBSchema, IDataReader drReader)
        {
            // Schema-qualified reader variant.
            Result result = new Result(false, String.Empty);

            // create schema table from data reader
            DataTable schemaTable = drReader.GetSchemaTable();

            try
            {
                // Requires an already open connection.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }


                using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(_con.Connection))
                {
                    // One mapping per reader column, matched by name.
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        SqlBulkCopyColumnMapping tableMapping = new SqlBulkCopyColumnMapping(row["ColumnName"].ToString(), row["ColumnName"].ToString());
                        sqlBulkCopy.ColumnMappings.Add(tableMapping);
                    }

                    // Bracketed "[schema].[table]" destination.
                    sqlBulkCopy.DestinationTableName = "[" + strDBSchema + "].[" + strTableName + "]";
                    sqlBulkCopy.WriteToServer(drReader);
                }
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " InsertRows " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + excep.Message;
            }
            finally
            {
                // destroy temporary objects
                schemaTable.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Inserts rows.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strFields">Comma separated list of columns</param>
        /// <param name="oValues">Object array of values</param>
        /// <returns>Result object</returns>
        public Result InsertRows(string strTableName, string[] strFields, object[] oValues)
        {
            // Builds an INSERT from parallel arrays of field names and values and runs it through
            // ExecuteStmt.
            string strSQL = DBSQLStatements.GetInsertRowsSQL(strTableName, strFields, oValues);
            return ExecuteStmt(strSQL);
        }

        /// <summary>
        /// Inserts rows.
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strDBSchema">Database schema</param>
        /// <param name="strFields">Comma separated list of columns</param>
        /// <param name="oValues">Object array of values</param>
        /// <returns>Result object</returns>
        public Result InsertRows(string strTableName, string strDBSchema, string[] strFields, object[] oValues)
        {
            // Schema-qualified variant of the array INSERT.
            string strSQL = DBSQLStatements.GetInsertRowsSQL(strTableName, strDBSchema, strFields, oValues);
            return ExecuteStmt(strSQL);
        }
        #endregion

        #region SQL (other)
        /// <summary>
        /// Execute a sql statement which does not return any values
        /// </summary>
        /// <param name="sqlStmt">sql statement</param>
        /// <returns>Result object</returns>
        public Result ExecuteStmt(string sqlStmt)
        {
            // Errors never escape this method; the Result carries "ExecuteStmt: " plus the
            // message, and callers such as the constructors decide whether to throw.
            Result result = new Result(false, String.Empty);

            try
            {
                // The statement text is logged at Info level before running.
                LoggingService.Log(LogLevelEnum.Info, "Start ExecSQL: " + sqlStmt);

                // Unlike the stored-procedure methods, it reopens a closed connection first.
                result = OpenConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                //execute sql stmt
                new SqlCommand(sqlStmt, _con.Connection).ExecuteNonQuery();
                // The affected-row count from ExecuteNonQuery is not used; success means only that
                // no exception occurred.
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                // The failing SQL text is logged on its own line ahead of the exception message.
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlStmt);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " ExecuteStmt " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStmt: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Executes a stored procedure.
        /// </summary>
        /// <param name="strProcName">Procedure name</param>
        /// <returns>Result object</returns>
        public Result ExecuteStoredProc(string strProcName)
        {
            // Runs a stored procedure without parameters.
            Result result = new Result(false, String.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start ExecNonQuery: " + strProcName);

                // The connection must already be open; a closed one gives a failed Result.
                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // The procedure name alone is the command text, and CommandType.StoredProcedure
                // makes ADO.NET call it as a procedure, so no EXEC text is needed.
                SqlCommand cmdRead = new SqlCommand(strProcName, _con.Connection);
                cmdRead.CommandType = CommandType.StoredProcedure;
                cmdRead.ExecuteNonQuery();
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + strProcName);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " ExecuteStoredProc " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStoredProc: " + excep.Message;
            }
            return result;
        }

        /// <summary>
        /// Executes a stored procedure
        /// </summary>
        /// <param name="strProcName">Procedure name</param>
        /// <param name="sqlParam">SqlParameter to be added to Execution Command</param>
        /// <returns>Result object</returns>
        public Result ExecuteStoredProc(string strProcName, SqlParameter sqlParam)
        {
            // Runs a stored procedure with at most one parameter.
            SqlCommand cmdRead = null;
            Result result = new Result(false, String.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start ExecNonQuery: " + strProcName);

                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                cmdRead = new SqlCommand(strProcName, _con.Connection);
                cmdRead.CommandType = CommandType.StoredProcedure;
                // A null parameter runs the procedure with no parameters.
                if (sqlParam != null)
                {
                    cmdRead.Parameters.Add(sqlParam);
                }
                cmdRead.ExecuteNonQuery();
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + strProcName);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " ExecuteStoredProc " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStoredProc: " + excep.Message;
            }
            // Removing the parameter detaches it from this command; a SqlParameter can belong to
            // only one collection at a time, so the caller can reuse it elsewhere. This runs on
            // success and failure, but not when the command was never created.
            if (cmdRead != null && sqlParam != null)
            {
                cmdRead.Parameters.Remove(sqlParam);
            }
            return result;
        }

        /// <summary>
        /// Executes a stored procedure
        /// </summary>
        /// <param name="strProcName">Sql command text</param>
        /// <param name="lstParams">List of SqlParameter to be added to Execution Command, or null</param>
        /// <returns>Result object</returns>
        public Result ExecuteStoredProc(string strProcName, SqlParameter[] lstParams)
        {
            // Runs a stored procedure with an array of parameters.
            SqlCommand cmdRead = null;
            Result result = new Result(false, String.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start ExecNonQuery: " + strProcName);

                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                cmdRead = new SqlCommand(strProcName, _con.Connection);
                cmdRead.CommandType = CommandType.StoredProcedure;
                // Parameters are added in array order.
                foreach (SqlParameter sqlParam in lstParams ?? new SqlParameter[0])
                {
                    cmdRead.Parameters.Add(sqlParam);
                }
                cmdRead.ExecuteNonQuery();
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + strProcName);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " ExecuteStoredProc " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStoredProc: " + excep.Message;
            }
            // Count > 0 means at least one parameter was added; every entry of lstParams is then
            // removed so each can be reused in another command.
            if (cmdRead != null && cmdRead.Parameters.Count > 0)
            {
                foreach (SqlParameter sqlParam in lstParams)
                {
                    cmdRead.Parameters.Remove(sqlParam);
                }
            }
            return result;
        }

        /// <summary>
        /// Executes a stored procedure
        /// </summary>
        /// <param name="strProcName">Sql command text</param>
        /// <param name="lstParams">List of SqlParameter to be added to Execution Command, or null</param>
        /// <returns>Result object</returns>
        public Result ExecuteStoredProc(string strProcName, ArrayList lstParams)
        {
            // Same as the array overload, for an untyped ArrayList.
            SqlCommand cmdRead = null;
            Result result = new Result(false, String.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start ExecNonQuery: " + strProcName);

                result = CheckDBConnection();
                if (result.OpSucceeded == false)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                cmdRead = new SqlCommand(strProcName, _con.Connection);
                cmdRead.CommandType = CommandType.StoredProcedure;
                // The foreach casts every element to SqlParameter; an element of another type
                // throws InvalidCastException, which ends in a failed Result.
                foreach (SqlParameter sqlParam in lstParams ?? new ArrayList())
                {
                    cmdRead.Parameters.Add(sqlParam);
                }
                cmdRead.ExecuteNonQuery();
                result.OpSucceeded = true;
            }
            catch (Exception excep)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + strProcName);
                LoggingService.Log(LogLevelEnum.Error, (this.GetType().Name.Equals("String") ? this.ToString() : this.GetType().Name) + " ExecuteStoredProc " + excep.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStoredProc: " + excep.Message;
            }
            // Detaches the parameters after the call so they can be added to another command.
            if (cmdRead != null && cmdRead.Parameters.Count > 0)
            {
                foreach (SqlParameter sqlParam in lstParams)
                {
                    cmdRead.Parameters.Remove(sqlParam);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns data table schema toger with indicator if it fits the data table schema criteria as defined for a DataViewGrid
        /// </summary>
        /// <param name="dtSchema">data table schema</param>
        /// <returns>Result object</returns>
        public static Result IsSchemaTable(DataTable dtSchema)
        {
            // Static, so it needs no connection or instance.
            Result result = new Result(false, String.Empty);

            // Only the column set is checked, by exact name; rows and column types are not
            // inspected, and all 25 names must be present.
            if (dtSchema.Columns.Contains("ColumnName") &&
                dtSchema.Columns.Contains("ColumnOrdinal") &&
                dtSchema.Columns.Contains("ColumnSize") &&
                dtSchema.Columns.Contains("NumericPrecision") &&
                dtSchema.Columns.Contains("NumericScale") &&
                dtSchema.Columns.Contains("DataType") &&
                dtSchema.Columns.Contains("ProviderType") &&
                dtSchema.Columns.Contains("IsLong") &&
                dtSchema.Columns.Contains("AllowDBNull") &&
                dtSchema.Columns.Contains("IsReadOnly") &&
                dtSchema.Columns.Contains("IsRowVersion") &&
                dtSchema.Columns.Contains("IsUnique") &&
                dtSchema.Columns.Contains("IsKey") &&
                dtSchema.Columns.Contains("IsAutoIncrement") &&
                dtSchema.Columns.Contains("BaseCatalogName") &&
                dtSchema.Columns.Contains("BaseSchemaName") &&
                dtSchema.Columns.Contains("BaseTableName") &&
                dtSchema.Columns.Contains("BaseColumnName") &&
                dtSchema.Columns.Contains("AutoIncrementSeed") &&
                dtSchema.Columns.Contains("AutoIncrementStep") &&
                dtSchema.Columns.Contains("DefaultValue") &&
                dtSchema.Columns.Contains("Expression") &&
                dtSchema.Columns.Contains("ColumnMapping") &&
                dtSchema.Columns.Contains("BaseTableNamespace") &&
                dtSchema.Columns.Contains("BaseColumnNamespace"))
            {
                // On any missing name the Result stays failed with an empty ErrMsg, so callers get
                // no hint which column was absent.
                result.OpSucceeded = true;
            }
            return result;
        }
        #endregion
    }
}
