/*
 * Wraps one SQL Server connection and exposes query, command, stored-procedure, schema-change and
 * bulk-insert helpers around it. Each helper logs its failures through LoggingService and then
 * either throws DBFunctionsException or returns a Result whose OpSucceeded is false. Every
 * constructor builds the connection through DBAccess and opens it at once, so a constructed
 * instance always starts with an open connection. The config-based constructors can also create
 * the database from a make script. They then bring it up to date with numbered transform scripts,
 * rebuilding the connection around each one and appending a row to the version table. Helpers that
 * go through OpenConnection reopen a closed connection on demand, while the bulk-insert,
 * stored-procedure, BLOB and most AddTableToDataSet helpers only check it and fail when it is not
 * already open.
 */
namespace De.Torderel.CPWS.Framework.Utils.DB
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using ConfigDB;
    using global::Torderel.Framework.Data;
    using Helpers;
    using Logging;

    /// <summary>
    /// 
    /// </summary>
    public class DBFunctions : IDisposable
    {
        #region private fields

        /// <summary>
        /// The single connection wrapper all helpers work through. Every constructor assigns it,
        /// the upgrade path in the config constructors replaces it after each transform script, and
        /// Dispose disposes it and sets it to null.
        /// </summary>
        private ITorderelSqlConnection _con;

        /// <summary>
        /// Config wrapper given to the constructor that takes a config wrapper and a string key;
        /// that constructor is the only place in this class that assigns it.
        /// </summary>
        private ConfigDBNet _myConfigWrapper = null;

        /// <summary>
        /// Database file name relative to the component's data directory, assigned together with
        /// the config wrapper and only by that same constructor.
        /// </summary>
        private string _strDBFile = string.Empty;

        #endregion private fields

        #region public properties

        /// <summary>
        /// Gets the <see cref="Torderel.Framework.Data.ITorderelSqlConnection">ITorderelSqlConnection</see>
        /// used to communicate to a Sql instance
        /// </summary>
        public ITorderelSqlConnection Connection
        {
            // Hands out the live wrapper itself, so closing or disposing it through this property
            // affects every helper of this instance; after Dispose it returns null.
            get { return _con; }
        }

        #endregion public properties

        #region constructors

        /// <summary>
        /// <b>THIS IS THE ONLY CONSTRUCTOR OUTSIDE OF CPWS THAT SHOULD BE USED WHEN
        /// THE CPWS TECHNOLOGY IS USED !!!</b>
        /// Builds <see cref="DBFunctions">DBFunctions</see> instance using a standard
        /// user connection string and an opened connection.
        /// </summary>
        /// <param name="strCompleteDBPath"> The complete db path. </param>
        /// <param name="strKey">The key which was used to encrypt the user name and password
        /// for the sql connection </param>
        public DBFunctions(string strCompleteDBPath, out string strKey)
        {
            // ReSharper disable once RedundantAssignment
            var result = new Result(false, string.Empty);

            try
            {
                // DBAccess builds the connection for the standard user from the full database path
                // and returns through strKey the key it used for the stored credentials.
                _con = DBAccess.GetConnectionStandardUser(strCompleteDBPath, out strKey);

                // Forcing the connection to open upon creation
                result = OpenConnection();
                // OpenConnection never throws; it logs and returns a Result, so this check is what
                // turns a failed open into an exception and keeps an instance with a closed
                // connection from ever being returned.
                if (!result.OpSucceeded)
                {
                    // This exception is caught by the handler just below, which logs it again and
                    // throws a fresh DBFunctionsException with the same message, so a failed open
                    // shows up twice in the log.
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception e)
            {
                // Every failure during construction, including exceptions raised inside DBAccess,
                // is logged with this prefix before it leaves the constructor.
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + e.Message);
                // Only the message is carried over: the original exception type and stack trace
                // are not attached, so callers always see DBFunctionsException whatever went
                // wrong.
                throw new DBFunctionsException(e.Message);
            }
        }

        /// <summary>
        /// Builds <see cref="DBFunctions">DBFunctions</see> instance using a standard
        /// user connection string and an opened connection.
        /// </summary>
        /// <param name="strCompleteDBPath"> The complete db path. </param>
        /// <param name="strKey">The key to encrypt the user name and password for
        /// the sql connection </param>
        /// Parameter ist etwas eigenartig. Parameter allein sind verwirrend ohne Satz/Kontext
        public DBFunctions(string strCompleteDBPath, string strKey)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // Same flow as the out-key constructor, except that the caller supplies the key
                // and DBAccess receives it instead of producing one.
                _con = DBAccess.GetConnectionStandardUser(strCompleteDBPath, strKey);

                // Forcing the connection to open upon creation
                result = OpenConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + e.Message);
                throw new DBFunctionsException(e.Message);
            }
        }

        /// <summary>
        /// Builds DBFunctions instance using a provider connection string
        /// and an opened connection. 
        /// <para/>
        /// Es wird die zu nutzende Datenbank (strCompleteDBPath), der zu nutzende
        /// Datenbank-Benutzer (dbUser) und sein Passwort (strKey) zum Verbindungsaufbau
        /// übergeben.
        /// <para/>
        /// !! Die Implementation verwischt den Unterschied zwischen der gewünschten Datenbank
        /// und der Datei, in der die Infrastrukturdaten der ConfigDB abgelegt sind. Das letztere
        /// Datenbankobjekt stammt noch aus einer alten Entwurfsentscheidung, in der es einmal
        /// nötig schien, alle Konfiguration und Daten in derselben Datenbankdatei abzulegen. Diese
        /// Entscheidung haben wir aber wieder aufgehoben, aber einige Methoden, die früher nur fürs
        /// Anlegen der ConfigDB nötig waren, sind so bindend geworden, dass es nicht trivial wäre,
        /// die bestehende Entwurfsidee zu verändern. 
        /// </summary>
        /// <param name="strCompleteDBPath">The complete db path.</param>
        /// <param name="dbUser">The user to be used to log into the SQL database</param>
        /// <param name="strKey">The key to encrypt the user name and password for
        /// the sql connection</param>
        /// Parameter ist etwas eigenartig. Parameter allein sind verwirrend ohne Satz/Kontext
        public DBFunctions(string strCompleteDBPath, string dbUser, out string strKey)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // Connects as the named database user instead of the standard user; the key still
                // comes back through strKey as in the standard-user out overload.
                _con = DBAccess.GetConnection(strCompleteDBPath, dbUser, out strKey);

                // Forcing the connection to open upon creation
                result = OpenConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + e.Message);
                throw new DBFunctionsException(e.Message);
            }
        }

        /// <summary>
        /// Builds DBFunctions instance using a provider connection string
        /// and an opened connection. 
        /// <para/>
        /// All diese Konstruktoren werden mit unterschiedlichen Annahmen in der Datenbank
        /// zum Aufbau der Datenbankverbindung benutzt. Die Verwendung weiterer
        /// Überladungen ist noch unklar. Die vorliegende Überladung wird nicht
        /// benutzt.
        /// </summary>
        /// <param name="strCompleteDBPath"> The complete db path. </param>
        /// <param name="dbUser"> The db user. </param>
        /// <param name="strKey">The key to encrypt the user name and password for
        /// the sql connection </param>
        /// Parameter ist etwas eigenartig. Parameter allein sind verwirrend ohne Satz/Kontext
        public DBFunctions(string strCompleteDBPath, string dbUser, string strKey)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // Caller-supplied user and key both go to DBAccess unchanged; opening, logging and
                // wrapping of failures follow the other constructors exactly.
                _con = DBAccess.GetConnection(strCompleteDBPath, dbUser, strKey);

                // Forcing the connection to open upon creation
                result = OpenConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + e.Message);
                throw new DBFunctionsException(e.Message);
            }
        }

        /// <summary>
        /// Builds DBFunctions instance using a user connection string
        /// and an opened connection
        /// <para/>
        /// Diese Methode wird im CPWS-Framework benutzt. Sie
        /// übergibt implizit den standard-User als Benutzer an
        /// die Raw-Datenbankfunktion, mithin ist der Konstruktor
        /// ohne CPWS nutzlos.
        /// <para/>
        /// Diese Methode wird nicht von den Spezialisten benutzt,
        /// die sonst die DBFunctions ausgiebig benutzen.
        /// </summary>
        /// <param name="completeDbPath">Die bezeichnete Datenbank,
        /// die vom Anwendungsprogram geöffnet werden.</param>
        public DBFunctions(string completeDbPath)
        {
            // This overload has no try/catch, so an exception thrown while DBAccess builds the
            // connection reaches the caller unchanged and is not logged here.
            _con = DBAccess.GetConnection(completeDbPath);

            // Forcing the connection to open upon creation
            if (!OpenConnection().OpSucceeded)
            {
                // Thrown without a message; the reason for the failure is only in the log entry
                // that OpenConnection wrote.
                throw new DBFunctionsException();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBFunctions"/> class.
        /// </summary>
        /// <param name="con">The con.</param>
        public DBFunctions(ITorderelSqlConnection con)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // The caller's wrapper is adopted as is, not copied: Dispose on this instance
                // disposes it too. A null argument makes OpenConnection fail, so the constructor
                // throws DBFunctionsException.
                _con = con;

                // Forcing the connection to open upon creation
                result = OpenConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + e.Message);
                throw new DBFunctionsException(e.Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBFunctions"/> class.
        /// </summary>
        /// <param name="configCompSpec">The config comp spec.</param>
        /// <param name="strDBFile">Datenbankdateiname relativ zum DataDir der Komponentenspezifikation</param>
        /// <param name="strKey">The key.</param>
        /// <param name="bCreateDBIfNotExists">if set to <c>true</c> [b create DB if not exists].</param>
        public DBFunctions(ConfigDBCompSpec configCompSpec, string strDBFile, string strKey, bool bCreateDBIfNotExists)
            : this(new ConfigDBNet(configCompSpec), strDBFile, strKey, bCreateDBIfNotExists)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBFunctions"/> class.
        /// </summary>
        /// <param name="configWrapper">The config wrapper.</param>
        /// <param name="strDBFile">Datenbankdateiname relativ zum DataDir der Komponentenspezifikation</param>
        /// <param name="strKey">The key.</param>
        /// <param name="bCreateDBIfNotExists">if set to <c>true</c> [b create DB if not exists].</param>
        public DBFunctions(ConfigDBNet configWrapper, string strDBFile, string strKey, bool bCreateDBIfNotExists)
        {
            var result = new Result(false, string.Empty);
            // A second config wrapper for the framework's own component spec. Its config directory
            // supplies the make script and the framework transform scripts, and its log directory
            // receives the framework transform logs, whichever component is being opened.
            var refConfigWrapper = new ConfigDBNet(ConfigDBCompSpec.GetCpwsFrameworkSpec());
            // Set when the component id is listed in DoNotChangeDB_CID; such databases are only
            // opened here, never created or transformed, even when bCreateDBIfNotExists is true.
            var bDoNotChangeDbName = false;

            _myConfigWrapper = configWrapper;
            _strDBFile = strDBFile;

            // Compares the component id with every name of the DoNotChangeDB_CID enum by exact,
            // case-sensitive string equality; a single match is enough, and the loop just runs on
            // without further effect.
            foreach (var name in Enum.GetNames(typeof(ConfigDBCompSpec.DoNotChangeDB_CID)))
            {
                if (configWrapper.ComponentId == name)
                {
                    bDoNotChangeDbName = true;
                }
            }

            try
            {
                // The database path is the component's current active data directory joined with
                // strDBFile; every reconnect below rebuilds it the same way and with the same key.
                _con = DBAccess.GetConnectionStandardUser(
                    Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);

                // Forcing the connection to open upon creation
                result = OpenConnection();
                // A failed first open is treated as a possibly missing database: the make script
                // runs only when creation is allowed and the component is not protected, otherwise
                // the failure is thrown below.
                if (!result.OpSucceeded)
                {
                    // ReSharper disable once InvertIf
                    if (!bDoNotChangeDbName && bCreateDBIfNotExists)
                    {
                        // Runs the framework make script from the framework config directory for
                        // the component's config and database file, with its log written to the
                        // component's log directory; a failing Result stops construction.
                        result = DBAccess.EnsureDatabase(
                            configWrapper,
                            Path.Combine(refConfigWrapper.KonfigDir, "DBMakeCPWSFW.xml"),
                            configWrapper.LogDir,
                            strDBFile);
                        if (!result.OpSucceeded)
                        {
                            throw new DBFunctionsException(result.ErrMsg);
                        }

                        // After the make script a new wrapper replaces the one that failed, and
                        // the Result of opening it decides whether construction continues.
                        _con = DBAccess.GetConnectionStandardUser(
                            Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                        result = OpenConnection();
                    }
                    // ReSharper disable once InvertIf
                    if (!result.OpSucceeded)
                    {
                        // Reached with a failed Result when creation was not allowed, when the
                        // component is protected, or when the reopen after the make script failed
                        // as well.
                        throw new DBFunctionsException(result.ErrMsg);
                    }
                }

                // Transforming the database if necessary
                // ! This should not be done for system DBs
                if (!bDoNotChangeDbName && bCreateDBIfNotExists)
                {
                    // --------- Check to Transform CPWSFrameworkDB-Datenbank ---------
                    // - read in DBFW_database version
                    var iDBFWVersion = HelperRoutines.GetIntValue(
                        GetResultScalar("SELECT MAX([DbvDBFWVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));

                    // - read in DBProg_database version
                    var iDBProgVersion = HelperRoutines.GetIntValue(
                        GetResultScalar("SELECT MAX([DbvDBProgVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));

                    // - check if any transformation is necessary
                    var dictAllTransformFiles = new SortedList<int, string>();

                    // Strings are not sorted by default so we need a SortedList and need to read into a int-value
                    foreach (var strTransfromFile in
                             Directory.GetFiles(refConfigWrapper.KonfigDir, "DBTransformCPWSFW*.xml"))
                    {
                        // The framework transform files are collected from the framework config
                        // directory by name pattern, each keyed by the version number in its file
                        // name. The maximum framework version read from the version table just
                        // before decides which of them run.
                        if (strTransfromFile != null)
                        {
                            // Cutting the directory plus file prefix from the full path, and then
                            // everything from the last dot, leaves the number: for
                            // <dir>\<prefix>12.xml the remainder is "12.xml", then "12", and
                            // GetIntValue turns it into the key 12.
                            var str = strTransfromFile.Replace(
                                Path.Combine(refConfigWrapper.KonfigDir, "DBTransformCPWSFW"), "");
                            // SortedList orders by the integer key, so script 9 runs before script
                            // 10, where string order would put "10" first. Two files yielding the
                            // same number make Add throw ArgumentException, which the outer
                            // handler turns into DBFunctionsException.
                            dictAllTransformFiles.Add(
                                HelperRoutines.GetIntValue(str.Remove(str.LastIndexOf("."))), strTransfromFile);
                        }
                    }

                    // - do all necessary transfomations
                    foreach (var dbTransform in dictAllTransformFiles)
                    {
                        // Only scripts numbered above the recorded framework version run, in
                        // ascending order. Example: recorded version 3 and files 2, 4 and 5: 2 is
                        // skipped, 4 runs and is recorded, the maximum is re-read as 4, then 5
                        // runs and is recorded.
                        if (dbTransform.Key > iDBFWVersion)
                        {
                            // The connection is closed and its pool cleared before the script
                            // runs, so no pooled physical connection of this instance stays
                            // attached to the database during the transform.
                            CloseConnection();
                            // A framework transform writes its log to the framework log directory,
                            // while the program transforms further down log to the component's
                            // directory.
                            result = DBAccess.TransformDatabase(
                                configWrapper, dbTransform.Value, refConfigWrapper.LogDir, strDBFile);
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // A fresh wrapper replaces the closed one, because the version insert
                            // and the following MAX query both need an open connection again.
                            _con = DBAccess.GetConnectionStandardUser(
                                Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                            result = OpenConnection();
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // The version row is written only after the script and the reopen have
                            // both succeeded. It keeps the current program version and stores the
                            // script number as framework version, so the program column's maximum
                            // stays unchanged.
                            result = ExecuteStmt(
                                "INSERT INTO " +
                                "[TORDEREL].[u_cpwsfw_DBVersion] ([DbvDBProgVersion], [DbvDBFWVersion]) VALUES (" +
                                " " + iDBProgVersion + ", " + dbTransform.Key + ")");

                            // If this insert fails, the script has already run but is not
                            // recorded, and construction ends with DBFunctionsException.
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // update iDBFWVersion
                            iDBFWVersion = HelperRoutines.GetIntValue(
                                GetResultScalar("SELECT MAX([DbvDBFWVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));
                        }
                    }

                    // --------- Check to Transform specific Datenbank ---------
                    // - check if any transformation is necessary
                    dictAllTransformFiles.Clear();

                    // Strings are not sorted by default so we need a SortedList and need to read into a int-value
                    foreach (var strTransfromFile in Directory.GetFiles(configWrapper.KonfigDir, "DBTransform*.xml"))
                    {
                        // The component's own transform files come from the component config
                        // directory with the shorter prefix. The list was cleared first, so no
                        // framework entry carries over, and keys are parsed the same way.
                        if (strTransfromFile != null)
                        {
                            // For <dir>\<prefix>7.xml the remainder after the cut is "7.xml",
                            // which becomes "7" and then the key 7.
                            var str = strTransfromFile.Replace(
                                Path.Combine(configWrapper.KonfigDir, "DBTransform"), "");
                            // As in the framework list, two files with the same number make Add
                            // throw and construction fails.
                            dictAllTransformFiles.Add(
                                HelperRoutines.GetIntValue(str.Remove(str.LastIndexOf("."))), strTransfromFile);
                        }
                    }

                    // - do all necassary transfomations
                    foreach (var dbTransform in dictAllTransformFiles)
                    {
                        // ReSharper disable once InvertIf
                        if (dbTransform.Key > iDBProgVersion)
                        {
                            // Program scripts run only above the recorded program version. Their
                            // version rows use the framework version reached after the framework
                            // loop: with framework version 5 and program version 2, script 3
                            // inserts the pair program 3, framework 5.
                            CloseConnection();
                            // Same close, transform and reopen sequence as in the framework loop,
                            // but both the script path and the log directory come from the
                            // component wrapper.
                            result = DBAccess.TransformDatabase(
                                configWrapper, dbTransform.Value, configWrapper.LogDir, strDBFile);
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Reconnects with the same path and key as the very first connect.
                            _con = DBAccess.GetConnectionStandardUser(
                                Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                            result = OpenConnection();
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Stores the script number as program version next to the current
                            // framework version; the program maximum is re-read afterwards so the
                            // next script is compared against it.
                            result = ExecuteStmt(
                                "INSERT INTO " +
                                "[TORDEREL].[u_cpwsfw_DBVersion] " +
                                "([DbvDBProgVersion], [DbvDBFWVersion]) VALUES " +
                                "(" + dbTransform.Key + ", " + iDBFWVersion + ")");
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // update iDBProgVersion
                            iDBProgVersion = HelperRoutines.GetIntValue(
                                GetResultScalar("SELECT MAX([DbvDBProgVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));
                        }
                    }

                    // After both loops a brand-new wrapper is built and opened even when no script
                    // ran, so an instance with upgrading enabled always ends on a fresh
                    // connection.
                    _con.Dispose();
                    _con = DBAccess.GetConnectionStandardUser(
                        Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                    result = OpenConnection();
                    if (!result.OpSucceeded)
                    {
                        throw new DBFunctionsException(result.ErrMsg);
                    }
                }
            }
            catch (Exception e)
            {
                // Everything from the first connect to the last version row ends here on failure.
                // No transaction spans the scripts, so scripts and version rows completed before
                // the failure stay in place.
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + e.Message);
                throw new DBFunctionsException(e.Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBFunctions"/> class.
        /// </summary>
        /// <param name="configCompSpec">The config comp spec.</param>
        /// <param name="strDBFile">Datenbankdateiname relativ zum DataDir der Komponentenspezifikation</param>
        /// <param name="strKey">The key.</param>
        /// <param name="bCreateDBIfNotExists">if set to <c>true</c> [b create DB if not exists].</param>
        public DBFunctions(ConfigDBCompSpec configCompSpec, string strDBFile, out string strKey, bool bCreateDBIfNotExists)
            : this(new ConfigDBNet(configCompSpec), strDBFile, out strKey, bCreateDBIfNotExists)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBFunctions"/> class.
        /// </summary>
        /// <param name="configWrapper">The config wrapper.</param>
        /// <param name="strDBFile">Datenbankdateiname relativ zum DataDir der Komponentenspezifikation</param>
        /// <param name="strKey">The key.</param>
        /// <param name="bCreateDBIfNotExists">if set to <c>true</c> [b create DB if not exists].</param>
        public DBFunctions(ConfigDBNet configWrapper, string strDBFile, out string strKey, bool bCreateDBIfNotExists)
        {
            var result = new Result(false, string.Empty);
            var refConfigWrapper = new ConfigDBNet(ConfigDBCompSpec.GetCpwsFrameworkSpec());
            var bDoNotChangeDbName = false;

            foreach (var name in Enum.GetNames(typeof(ConfigDBCompSpec.DoNotChangeDB_CID)))
            {
                if (configWrapper.ComponentId == name)
                {
                    bDoNotChangeDbName = true;
                }
            }

            try
            {
                // Here the key comes back from the first connect through strKey and is reused for
                // every later reconnect, so the caller receives the key the whole upgrade ran
                // with. Unlike the string-key variant, this constructor does not assign the stored
                // config wrapper and file name.
                _con = DBAccess.GetConnectionStandardUser(
                    Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), out strKey);

                // Forcing the connection to open upon creation
                result = OpenConnection();
                // Failure handling for the first open follows the string-key constructor:
                // protected components and disabled creation go straight to the throw below.
                if (!result.OpSucceeded)
                {
                    // ReSharper disable once InvertIf
                    if (!bDoNotChangeDbName && bCreateDBIfNotExists)
                    {
                        // Make script from the framework config directory, log to the component's
                        // log directory, exactly as in the string-key constructor.
                        result = DBAccess.EnsureDatabase(
                            configWrapper,
                            Path.Combine(refConfigWrapper.KonfigDir, "DBMakeCPWSFW.xml"),
                            configWrapper.LogDir,
                            strDBFile);
                        if (!result.OpSucceeded)
                        {
                            throw new DBFunctionsException(result.ErrMsg);
                        }

                        // Reconnects with the key obtained from the first connect above.
                        _con = DBAccess.GetConnectionStandardUser(
                            Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                        result = OpenConnection();
                    }

                    // Thrown when creation was skipped or the reopen after the make script failed
                    // too.
                    if (!result.OpSucceeded)
                    {
                        throw new DBFunctionsException(result.ErrMsg);
                    }
                }

                // Transforming the database if necessary
                // ! This should not be done for system DBs
                if (!bDoNotChangeDbName && bCreateDBIfNotExists)
                {
                    // --------- Check to Transform CPWSFrameworkDB-Datenbank ---------
                    // - read in DBFW_database version
                    var iDBFWVersion = HelperRoutines.GetIntValue(
                        GetResultScalar("SELECT MAX([DbvDBFWVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));

                    // - read in DBProg_database version
                    var iDBProgVersion = HelperRoutines.GetIntValue(
                        GetResultScalar("SELECT MAX([DbvDBProgVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));

                    // - check if any transformation is necessary
                    var dictAllTransformFiles = new SortedList<int, string>();

                    // Strings are not sorted by default so we need a SortedList and need to read into a int-value
                    foreach (var strTransfromFile in
                             Directory.GetFiles(refConfigWrapper.KonfigDir, "DBTransformCPWSFW*.xml"))
                    {
                        // Builds the framework transform list as in the string-key constructor;
                        // keys at or below the recorded framework version are skipped later.
                        if (strTransfromFile != null)
                        {
                            // For <dir>\<prefix>3.xml the cut leaves "3.xml" and then "3", which
                            // becomes the key 3.
                            var str = strTransfromFile.Replace(
                                Path.Combine(refConfigWrapper.KonfigDir, "DBTransformCPWSFW"), "");
                            // A duplicate number makes Add throw ArgumentException, reported as
                            // DBFunctionsException.
                            dictAllTransformFiles.Add(
                                HelperRoutines.GetIntValue(str.Remove(str.LastIndexOf("."))), strTransfromFile);
                        }
                    }

                    // - - do all necassary transfomations
                    foreach (var dbTransform in dictAllTransformFiles)
                    {
                        // Example: with recorded framework version 0 and files 1 and 2, both run
                        // in order, and the version table gains rows with framework versions 1 and
                        // then 2.
                        if (dbTransform.Key > iDBFWVersion)
                        {
                            // Closes the connection and clears its pool so the transform runs
                            // without this instance holding a pooled connection.
                            CloseConnection();
                            // Framework scripts log to the framework wrapper's log directory.
                            result = DBAccess.TransformDatabase(
                                configWrapper, dbTransform.Value, refConfigWrapper.LogDir, strDBFile);
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // New wrapper with the same path and key, since the old one was closed
                            // before the script.
                            _con = DBAccess.GetConnectionStandardUser(
                                Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                            result = OpenConnection();
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Records the applied framework script together with the unchanged
                            // program version.
                            result = ExecuteStmt(
                                "INSERT INTO " +
                                "[TORDEREL].[u_cpwsfw_DBVersion] ([DbvDBProgVersion], [DbvDBFWVersion]) VALUES (" +
                                " " + iDBProgVersion + ", " + dbTransform.Key + ")");
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // update iDBFWVersion
                            iDBFWVersion = HelperRoutines.GetIntValue(
                                GetResultScalar("SELECT MAX([DbvDBFWVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));
                        }
                    }

                    // --------- Check to Transform specific Datenbank ---------
                    // - check if any transformation is necessary
                    dictAllTransformFiles.Clear();

                    // Strings are not sorted by default so we need a SortedList and need to read into a int-value
                    foreach (var strTransfromFile in Directory.GetFiles(configWrapper.KonfigDir, "DBTransform*.xml"))
                    {
                        // The component transform list is read from the component config directory
                        // after the list was cleared.
                        if (strTransfromFile != null)
                        {
                            var str = strTransfromFile.Replace(
                                Path.Combine(configWrapper.KonfigDir, "DBTransform"), "");
                            dictAllTransformFiles.Add(
                                HelperRoutines.GetIntValue(str.Remove(str.LastIndexOf("."))), strTransfromFile);
                        }
                    }

                    // - - do all necassary transfomations
                    foreach (var dbTransform in dictAllTransformFiles)
                    {
                        // Example: program version 4 and files 3, 5 and 6: only 5 and 6 run, each
                        // recorded with the framework version reached above.
                        if (dbTransform.Key > iDBProgVersion)
                        {
                            // Same close and clear as in the framework loop, for the same reason.
                            CloseConnection();
                            // Component scripts take both their path and their log directory from
                            // the component wrapper.
                            result = DBAccess.TransformDatabase(
                                configWrapper, dbTransform.Value, configWrapper.LogDir, strDBFile);
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            _con = DBAccess.GetConnectionStandardUser(
                                Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                            result = OpenConnection();
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // Records the applied program script with the current framework
                            // version; the program maximum is re-read right after.
                            result = ExecuteStmt(
                                "INSERT INTO " +
                                "[TORDEREL].[u_cpwsfw_DBVersion] ([DbvDBProgVersion], [DbvDBFWVersion]) VALUES " +
                                "(" + dbTransform.Key + ", " + iDBFWVersion + ")");
                            if (!result.OpSucceeded)
                            {
                                throw new DBFunctionsException(result.ErrMsg);
                            }

                            // update iDBProgVersion
                            iDBProgVersion = HelperRoutines.GetIntValue(
                                GetResultScalar("SELECT MAX([DbvDBProgVersion]) FROM [TORDEREL].[u_cpwsfw_DBVersion]"));
                        }
                    }

                    // A final new wrapper is opened even when nothing ran, matching the string-key
                    // constructor.
                    _con.Dispose();
                    _con = DBAccess.GetConnectionStandardUser(
                        Path.Combine(configWrapper.CurrentActiveDataDir, strDBFile), strKey);
                    result = OpenConnection();
                    if (!result.OpSucceeded)
                    {
                        throw new DBFunctionsException(result.ErrMsg);
                    }
                }
            }
            catch (Exception e)
            {
                // Logs and rethrows with the message only; work done before the failure is not
                // undone.
                LoggingService.Log(LogLevelEnum.Error, "Error while trying to initialize DBFunctions: " + e.Message);
                throw new DBFunctionsException(e.Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBFunctions"/> class.
        /// </summary>
        /// <param name="cfg">The config-Information.</param>
        /// <param name="dbName">Name of the database file to open.</param>
        /// <param name="dbmScriptName">Name of the database creation script.</param>
        /// <param name="sqlScriptHome">The p script home.</param>
        public DBFunctions(ConfigDBNet cfg, string dbName, string dbmScriptName, string sqlScriptHome)
        {
            // Asks DBAccess to ensure the database from the given make script and script home.
            // Only the open below decides whether construction succeeds.
            DBAccess.EnsureDatabaseSimple(cfg, dbName, dbmScriptName, sqlScriptHome);
            string outkey;
            // Path built as in the other config constructors: active data directory joined with
            // dbName.
            string absDataFile = System.IO.Path.Combine(cfg.CurrentActiveDataDir, dbName);
            // The key DBAccess returns for the standard user is not needed again here and goes out
            // of scope.
            _con = DBAccess.GetConnectionStandardUser(absDataFile, out outkey);
            Result res = OpenConnection();
            // No try/catch: exceptions from DBAccess propagate unchanged, and only a failed open
            // becomes DBFunctionsException carrying OpenConnection's message.
            if (!res.OpSucceeded)
            {
                throw new DBFunctionsException(res.ErrMsg);
            }
        }

        #endregion constructors

        #region public methods

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            // Runs the shared cleanup with managed resources included; GC.SuppressFinalize then
            // tells the runtime not to finalize this object, which matters only for a subclass
            // that declares a finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion public methods

        #region protected methods

        /// <summary>
        /// Dispose(bool bCleanNative) Executes in two distinct scenarios.
        /// If bCleanNative is Trying to clean up both managed and unmanaged resources
        /// true, then the method has been called by user code, and
        /// If bCleanNative is Trying to clean up unmanaged resources
        /// false, then the method has been called by system.
        /// </summary>
        /// <param name="bCleanNative">Clean up managed and unmanaged resources</param>
        protected virtual void Dispose(bool bCleanNative)
        {
            // Managed cleanup happens only when called from Dispose(); a call with false does
            // nothing here. A second Dispose is harmless because the field is already null.
            if (bCleanNative)
            {
                // Free up managed resources
                if (_con != null)
                {
                    // Disposing the wrapper also ends any connection the caller passed into the
                    // wrapper-taking constructor.
                    _con.Dispose();
                }
                // With the field null, later calls fail in a predictable way: CheckDBConnection
                // reports that no connection is set, and OpenConnection catches the null access
                // and returns a failed Result.
                _con = null;
            }
        }

        #endregion protected methods

        #region database access methods

        /// <summary>
        /// Forces the database connection to open.
        /// </summary>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        private Result OpenConnection()
        {
            // Central open routine for ExecuteStmt, GetResultScalar, GetDataAdapter and
            // GetDataReader, which call it first and so keep working after CloseConnection has
            // shut the connection.
            Result result = new Result(false, string.Empty);
            try
            {
                // Any state other than Open triggers an Open call; an already open connection is
                // left alone and reported as success.
                if (_con.Connection.State != ConnectionState.Open)
                {
                    _con.Connection.Open();
                    result.OpSucceeded = true;
                }
                else
                {
                    result.OpSucceeded = true;
                }
            }
            catch (Exception e)
            {
                // Failures, including a null wrapper after Dispose, are logged with the runtime
                // type name as prefix, or with ToString() for a type named String.
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " OpenConnection " + e.Message);
                result.OpSucceeded = false;
                // Callers use this text as the message of the DBFunctionsException they throw.
                result.ErrMsg = "OpenConnection: Error getting open connection: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Checks if the database is open / active.
        /// </summary>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        public Result CheckDBConnection()
        {
            Result result = new Result(false, string.Empty);

            // Unlike OpenConnection this never opens anything: helpers that call it fail on a
            // closed connection even when a reopen would succeed.
            if (_con == null)
            {
                result.OpSucceeded = false;
                result.ErrMsg = "CheckConnection: Error connection not set.";
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " CheckConnection: Error connection not set.");
            }
            else if (_con.Connection.State == ConnectionState.Open)
            {
                // Only the Open state counts as usable.
                result.OpSucceeded = true;
            }
            else
            {
                // Closed, Connecting, Broken and every other non-Open state count as failure and
                // are logged at Error level.
                result.OpSucceeded = false;
                result.ErrMsg = "CheckConnection: Error connection is closed.";
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " CheckConnection: Error connection is closed.");
            }

            return result;
        }

        /// <summary>
        /// Closes the database connection completely by emptying the connection pool.
        /// </summary>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        public Result CloseConnection()
        {
            Result result = new Result(false, string.Empty);
            try
            {
                // No connection yet counts as success, with an explanatory SuccessMsg instead of
                // an error.
                if (_con == null)
                {
                    result.SuccessMsg = "CloseConnection: Connection has not been set yet.";
                    result.OpSucceeded = true;
                }
                else if (_con.Connection.State != ConnectionState.Closed)
                {
                    // Any state other than Closed leads to Close, which hands the physical
                    // connection back to its pool.
                    _con.Connection.Close();
                    // ClearPool then empties the pool for this connection, so the next open
                    // creates a new physical connection instead of reusing a pooled one.
                    SqlConnection.ClearPool(_con.Connection);
                }
                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (SqlException e)
            {
                // Only SqlException is caught; any other exception, such as
                // InvalidOperationException, propagates to the caller unlogged.
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " CloseConnection " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "CloseConnection: Error while trying to close database connection. " + e.Message;
            }
            return result;
        }

        #endregion database access methods

        #region data access methods

        /// <summary>
        /// Gets the SqlDataAdapter.
        /// </summary>
        /// <param name="sqlSelect">The SQL select.</param>
        /// <returns>SqlDataAdapter</returns>
        public SqlDataAdapter GetDataAdapter(string sqlSelect)
        {
            // Opens the connection if needed, then binds the adapter to it; the caller owns the
            // returned adapter and disposes it or passes it on to UpdateTable.
            Result result = OpenConnection();
            if (!result.OpSucceeded)
            {
                throw new DBFunctionsException(result.ErrMsg);
            }

            // The adapter uses the shared connection, so closing that connection affects later
            // Fill calls only until the adapter opens it again itself.
            return new SqlDataAdapter(sqlSelect, _con.Connection);
        }

        /// <summary>
        /// Wrapper funtion for the SqlDataReader. Performs a basic read
        /// operation on a database through a specified Sql statement.
        /// </summary>
        /// <param name="sqlStmt"> SQL statement defining database operation. </param>
        /// <returns> SqlDataReader object which holds the result of the query. </returns>
        public SqlDataReader GetDataReader(string sqlStmt)
        {
            SqlDataReader sqlReader = null;
            try
            {
                // The full statement text is logged at Info level before it runs.
                LoggingService.Log(LogLevelEnum.Info, "Start SelectSQL: " + sqlStmt);

                // Reopens a closed connection first; a failed open surfaces as
                // DBFunctionsException with this method's prefix.
                Result result = OpenConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // The command is bound to the shared connection; the returned reader keeps that
                // connection busy until the caller closes it, and SqlClient rejects another
                // command on it meanwhile unless multiple active result sets are enabled in the
                // connection string.
                var sqlCommand = new SqlCommand(sqlStmt, _con.Connection);
                // The reader is returned open; closing it is the caller's job, as GetDataTable
                // does in its finally block.
                sqlReader = sqlCommand.ExecuteReader();
            }
            catch (Exception e)
            {
                // Open and execution failures are logged and rethrown as DBFunctionsException
                // prefixed with the method name.
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataReader " + e.Message);
                throw new DBFunctionsException("GetDataReader: " + e.Message);
            }
            return sqlReader;
        }

        /// <summary>
        /// Wrapper funtion for the SqlDataReader. Performs a basic read
        /// operation on a database through a specified Sql statement.
        /// </summary>
        /// <param name="sqlStmt"> SQL statement defining database operation. </param>
        /// <param name="cmdBehave">Comand behavior.</param>
        /// <returns> SqlDataReader object which holds the result of the query. </returns>
        public SqlDataReader GetDataReader(string sqlStmt, CommandBehavior cmdBehave)
        {
            SqlDataReader sqlReader = null;
            try
            {
                // Logs the statement at Info level, as the other reader overload does.
                LoggingService.Log(LogLevelEnum.Info, "Start SelectSQL: " + sqlStmt);

                Result result = OpenConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                var sqlCommand = new SqlCommand(sqlStmt, _con.Connection);
                // The behavior passes straight to ExecuteReader; with
                // CommandBehavior.CloseConnection, closing the reader also closes the shared
                // connection, after which on-demand helpers reopen it but CheckDBConnection-based
                // helpers fail.
                sqlReader = sqlCommand.ExecuteReader(cmdBehave);
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataReader " + e.Message);
                throw new DBFunctionsException("GetDataReader: " + e.Message);
            }
            return sqlReader;
        }

        /// <summary>
        /// Gets the data set.
        /// </summary>
        /// <param name="sqlSelect">
        /// SQL statement defining database operation.
        /// </param>
        /// <returns>
        /// SqlDataSet object which holds the result of the query
        /// </returns>
        public DataSet GetDataSet(string sqlSelect)
        {
            DataSet dsData = null;
            try
            {
                // GetDataAdapter opens the connection first; its DBFunctionsException is caught
                // below and wrapped once more.
                var daAdapter = GetDataAdapter(sqlSelect);
                // AddWithKey copies primary-key and constraint information into the DataTable, so
                // later Find calls and key-based merges work on the result.
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                // The command builder lives only for the duration of Fill and is disposed
                // immediately afterwards.
                using (new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    // Fill without a table name puts the rows into a table named Table in the new
                    // DataSet.
                    daAdapter.Fill(dsData);
                }
                // The adapter is disposed here, so this overload returns data only; the
                // out-adapter overloads keep it for writing changes back.
                daAdapter.Dispose();
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataSet " + e.Message);

                // Any failure, including an open failure from GetDataAdapter, is logged and
                // rethrown with this method's prefix.
                throw new DBFunctionsException("GetDataSet: " + e.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Gets the data set.
        /// </summary>
        /// <param name="sqlSelect">The SQL select.</param>
        /// <param name="dtName">The name of the resulting table in the dataset</param>
        /// <returns>
        /// SqlDataSet object which holds the result of the query
        /// </returns>
        public DataSet GetDataSet(string sqlSelect, string dtName)
        {
            DataSet dsData = null;
            try
            {
                var daAdapter = GetDataAdapter(sqlSelect);
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                using (new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    // The result table carries the caller's name, so Fill(dsData, "Items") yields
                    // dsData.Tables["Items"].
                    daAdapter.Fill(dsData, dtName);
                }
                // Disposed here as in the unnamed overload; no adapter leaves this method.
                daAdapter.Dispose();
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataSet " + e.Message);

                throw new DBFunctionsException("GetDataSet: " + e.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Gets the data set.
        /// </summary>
        /// <param name="sqlSelect">The SQL select.</param>
        /// <param name="daAdapter">The da adapter.</param>
        /// <returns></returns>
        public DataSet GetDataSet(string sqlSelect, out SqlDataAdapter daAdapter)
        {
            DataSet dsData = null;
            try
            {
                // The adapter is handed out still bound to the shared connection and is not
                // disposed here; passing it with the DataSet to UpdateTable writes changes back
                // through the same SELECT.
                daAdapter = GetDataAdapter(sqlSelect);
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                using (new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    daAdapter.Fill(dsData);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataSet " + e.Message);

                throw new DBFunctionsException("GetDataSet: " + e.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Gets the data set.
        /// </summary>
        /// <param name="sqlSelect">The SQL select.</param>
        /// <param name="dtName">Name of the dt.</param>
        /// <param name="daAdapter">The da adapter.</param>
        /// <returns></returns>
        public DataSet GetDataSet(string sqlSelect, string dtName, out SqlDataAdapter daAdapter)
        {
            DataSet dsData = null;
            try
            {
                // Same as the previous overload, with the rows placed in a table named dtName.
                daAdapter = GetDataAdapter(sqlSelect);
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                using (new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    daAdapter.Fill(dsData, dtName);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataSet " + e.Message);

                throw new DBFunctionsException("GetDataSet: " + e.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Gets the data set.
        /// </summary>
        /// <param name="daAdapter">The da adapter.</param>
        /// <returns></returns>
        public DataSet GetDataSet(SqlDataAdapter daAdapter)
        {
            DataSet dsData = null;
            try
            {
                // Reuses the caller's adapter and its SelectCommand without checking the
                // connection; Fill opens a closed connection itself and closes it again
                // afterwards.
                using (new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    // Every call fills a new DataSet, so refreshing gives new objects rather than
                    // updating an earlier result.
                    daAdapter.Fill(dsData);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataSet " + e.Message);

                throw new DBFunctionsException("GetDataSet: " + e.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Gets the data set.
        /// </summary>
        /// <param name="dtName">Name of the dt.</param>
        /// <param name="daAdapter">The da adapter.</param>
        /// <returns></returns>
        public DataSet GetDataSet(string dtName, SqlDataAdapter daAdapter)
        {
            DataSet dsData = null;
            try
            {
                using (new SqlCommandBuilder(daAdapter))
                {
                    dsData = new DataSet();
                    // Fills a new DataSet into a table named dtName using the caller's adapter.
                    daAdapter.Fill(dsData, dtName);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataSet " + e.Message);

                throw new DBFunctionsException("GetDataSet: " + e.Message);
            }
            return dsData;
        }

        /// <summary>
        /// Gets the data table.
        /// </summary>
        /// <param name="sqlSelect">SQL statement defining database operation.</param>
        /// <returns> DataTable object which holds the result of the query. </returns>
        public DataTable GetDataTable(string sqlSelect)
        {
            DataTable dtData = null;

            // The SELECT is logged here and again inside GetDataReader.
            LoggingService.Log(LogLevelEnum.Info, "Start SelectSQL: " + sqlSelect);

            SqlDataReader rdReader = null;
            try
            {
                dtData = new DataTable();
                // The current culture becomes the table's locale, which governs string comparisons
                // in later Select and filter expressions on this table.
                dtData.Locale = CultureInfo.CurrentCulture;
                // GetDataReader opens the connection if needed and throws DBFunctionsException on
                // failure; the catch below wraps it with this method's prefix.
                rdReader = GetDataReader(sqlSelect);
                // Load reads every row; a query without rows still yields a table with its columns
                // and zero rows.
                dtData.Load(rdReader);
            }
            catch (Exception e)
            {
                // Failures are logged and rethrown, never returned as null.
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataTable " + e.Message);
                throw new DBFunctionsException("GetDataTable: " + e.Message);
            }
            finally
            {
                // The reader is closed in every case so the shared connection is free for the next
                // command; it is still null when GetDataReader threw.
                if (rdReader != null)
                {
                    rdReader.Close();
                    rdReader.Dispose();
                }
            }

            return dtData;
        }

        /// <summary>
        /// Wrapper funtion for the SqlDataReader. Performs a basic read
        /// operation on a database through a specified SQL statement.
        /// </summary>
        /// <param name="sqlSelect">SQL statement defining database operation.</param>
        /// <param name="dtName">Name of the data table.</param>
        /// <returns> DataTable object which holds the result of the query. </returns>
        public DataTable GetDataTable(string sqlSelect, string dtName)
        {
            DataTable dtData = null;

            LoggingService.Log(LogLevelEnum.Info, "Start SelectSQL: " + sqlSelect);

            SqlDataReader rdReader = null;
            try
            {
                // The table carries the caller's name, which counts when it is later added to a
                // DataSet or used as a target for Fill.
                dtData = new DataTable(dtName);
                dtData.Locale = CultureInfo.CurrentCulture;
                rdReader = GetDataReader(sqlSelect);
                dtData.Load(rdReader);
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataTable " + e.Message);
                throw new DBFunctionsException("GetDataTable: " + e.Message);
            }
            finally
            {
                if (rdReader != null)
                {
                    rdReader.Close();
                    rdReader.Dispose();
                }
            }

            return dtData;
        }

        /// <summary>
        /// Gets the data table.
        /// </summary>
        /// <param name="dsData">The dataset that was returned by the instance method GetDataSet(...).</param>
        /// <param name="dtName">Name of the DataTable.</param>
        /// <returns></returns>
        public DataTable GetDataTable(DataSet dsData, string dtName)
        {
            DataTable dtData = null;
            try
            {
                // A name lookup on the table collection returns null for a missing table instead
                // of throwing, so a wrong name yields null; only a null DataSet ends in the catch.
                dtData = dsData.Tables[dtName];
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataTable " + e.Message);
                throw new DBFunctionsException("GetDataTable: " + e.Message);
            }
            return dtData;
        }

        /// <summary>
        /// Gets the row of a table which fits the condition
        /// It is basically a wrapper function for DataTable.Select(...)
        /// </summary>
        /// <param name="sqlSelect">Where-string for the Select-Statement</param>
        /// <param name="dtTable">DataTable where the rows should be select</param>
        /// <returns>Array of DataRows which fits the condition</returns>
        public DataRow[] GetDataRows(string sqlSelect, DataTable dtTable)
        {
            // Select works in memory on already loaded rows and sends nothing to the server.
            DataRow[] drRows = null;
            try
            {
                // The filter uses DataColumn expression syntax, not T-SQL, for example "Qty > 5
                // AND Name LIKE 'A%'"; a malformed expression throws and is rethrown as
                // DBFunctionsException, and an empty filter returns all rows.
                drRows = dtTable.Select(sqlSelect);
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataRows " + e.Message);
                throw new DBFunctionsException("GetDataRows: " + e.Message);
            }
            return drRows;
        }

        /// <summary>
        /// Gets the row of a table which fits the condition
        /// It is basically a wrapper function for DataTable.Select(...)
        /// </summary>
        /// <param name="sqlSelect">Where-string for the Select-Statement</param>
        /// <param name="dsData">DataSet to select the table from</param>
        /// <param name="dtName">Name of the DataTable in the DataSet</param>
        /// <returns>Array of DataRows which fits the condition</returns>
        public DataRow[] GetDataRows(string sqlSelect, DataSet dsData, string dtName)
        {
            DataRow[] drRows = null;
            try
            {
                // A missing table name yields null from the lookup, so Select throws
                // NullReferenceException, which is reported as DBFunctionsException.
                drRows = dsData.Tables[dtName].Select(sqlSelect);
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataRows " + e.Message);
                throw new DBFunctionsException("GetDataRows: " + e.Message);
            }
            return drRows;
        }

        /// <summary>
        /// Gets the row of a table which fits the condition
        /// It is basically a wrapper function for DataTable.Select(...)
        /// </summary>
        /// <param name="sqlSelect">Where-string for the Select-Statement</param>
        /// <param name="dsData">DataSet to select the table from</param>
        /// <param name="dtIndex">Index of the DataTable in the DataSet</param>
        /// <returns>Array of DataRows which fits the condition</returns>
        public DataRow[] GetDataRows(string sqlSelect, DataSet dsData, int dtIndex)
        {
            DataRow[] drRows = null;
            try
            {
                // An index at or beyond the table count throws IndexOutOfRangeException, which is
                // reported as DBFunctionsException.
                drRows = dsData.Tables[dtIndex].Select(sqlSelect);
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetDataRows " + e.Message);
                throw new DBFunctionsException("GetDataRows: " + e.Message);
            }
            return drRows;
        }

        /// <summary>
        /// Gets the data dictionary.
        /// </summary>
        /// <param name="strTableName">Name of the string table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <returns></returns>
        public DataTable GetDataDictionary(string strTableName, string strDBSchema)
        {
            // The catalog query text comes from DBSQLStatements and runs through GetDataTable, so
            // failures throw instead of returning a Result.
            var sqlSelect = DBSQLStatements.GetDataDictionarySQL(strTableName, strDBSchema);
            return GetDataTable(sqlSelect);
        }

        /// <summary>
        /// Gets the result column.
        /// </summary>
        /// <param name="sqlSelect">The SQL select.</param>
        /// <returns></returns>
        public string[] GetResultColumn(string sqlSelect)
        {
            // Only the first column of every row is kept, converted with ToString: NULL becomes an
            // empty string, three rows give an array of length three, and no rows give an empty
            // array.
            DataTable dtData = GetDataTable(sqlSelect);
            string[] strResults = new string[dtData.Rows.Count];

            for (var iRowPos = 0; iRowPos < dtData.Rows.Count; ++iRowPos)
            {
                DataRow rwItem = dtData.Rows[iRowPos];
                strResults[iRowPos] = rwItem[0].ToString();
            }

            // The table is only an intermediate here and is disposed once the strings are copied
            // out.
            dtData.Dispose();

            return strResults;
        }

        /// <summary>
        /// Gets the result row.
        /// </summary>
        /// <param name="sqlSelect">The SQL select.</param>
        /// <returns></returns>
        public string[] GetResultRow(string sqlSelect)
        {
            // Only the first row is read and extra rows are ignored; no rows returns null rather
            // than an empty array.
            DataTable dtData = GetDataTable(sqlSelect);
            // ReSharper disable once InvertIf
            if (dtData.Rows.Count == 0)
            {
                return null;
            }
            string[] strResults = new string[dtData.Columns.Count];
            for (var iColPos = 0; iColPos < dtData.Columns.Count; ++iColPos)
            {
                // Each value is converted with ToString, so NULL becomes an empty string and
                // numbers and dates follow the current culture's format.
                strResults[iColPos] = dtData.Rows[0].ItemArray[iColPos].ToString();
            }

            dtData.Dispose();

            return strResults;
        }

        /// <summary>
        /// Gets the result scalar.
        /// </summary>
        /// <param name="sqlStmt">The SQL statement.</param>
        /// <returns></returns>
        public object GetResultScalar(string sqlStmt)
        {
            object oResult = null;
            try
            {
                // Opens the connection on demand, which the upgrade code in the config
                // constructors depends on to read the version maxima between transform scripts.
                Result result = OpenConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // The statement is logged at Info level only once the connection is open.
                LoggingService.Log(LogLevelEnum.Info, "Start ExecScalar: " + sqlStmt);

                // Create a new SqlCommand object
                var sqlCmd = new SqlCommand(sqlStmt, _con.Connection);

                // Execute the scalar and get the result
                oResult = sqlCmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " GetResultScalar " + e.Message);
                throw new DBFunctionsException("GetResultScalar: " + e.Message);
            }
            // ExecuteScalar yields the first column of the first row, null when there is no row
            // and DBNull when that value is NULL; callers receive exactly that object.
            return oResult;
        }

        /// <summary>
        /// Gets the name of the table names.
        /// </summary>
        /// <param name="strDBSchema">The database schema.</param>
        /// <returns></returns>
        public string[] GetTableNames(string strDBSchema)
        {
            // Every table name arrives as a string from the first column of the generated catalog
            // query.
            var sqlStmt = DBSQLStatements.GetTableNamesSQL(strDBSchema);
            return GetResultColumn(sqlStmt);
        }

        /// <summary>
        /// Gets the BLOB string.
        /// </summary>
        /// <param name="sqlSelect">The SQL select.</param>
        /// <returns></returns>
        public string GetBLOBString(string sqlSelect)
        {
            // Defaults to the first result column.
            return GetBLOBString(sqlSelect, 0);
        }

        /// <summary>
        /// Gets the BLOB string.
        /// </summary>
        /// <param name="sqlSelect">The SQL select.</param>
        /// <param name="iColIndex">Index of the col.</param>
        /// <returns></returns>
        public string GetBLOBString(string sqlSelect, int iColIndex)
        {
            // Only checks the connection; a closed connection throws DBFunctionsException instead
            // of being reopened.
            Result result = CheckDBConnection();
            if (!result.OpSucceeded)
            {
                throw new DBFunctionsException(result.ErrMsg);
            }

            // Runs on the shared connection, so no other reader may be open on it at the same
            // time.
            SqlCommand sqlCmd = new SqlCommand(sqlSelect, _con.Connection);

            // But notice we use the SequentialAccess command behavior
            SqlDataReader drResult = sqlCmd.ExecuteReader(CommandBehavior.SequentialAccess);

            // We put the resulting character data here
            StringBuilder sbResult = new StringBuilder();

            // Read character data in 1KB chunks into char buffer
            char[] cBlob = new char[1024];

            // This index tells GetChars() which character of the source array to begin reading from
            long sqlIdx = 0;

            // With SequentialAccess the value is streamed rather than loaded whole, so it is read
            // forward in chunks by offset. Example: a 2500-character value comes in as 1024, 1024
            // and 452 characters, with the offset moving 0, 1024, 2048 and 2500, and the next call
            // returning 0 ends the inner loop.
            try
            {
                while (drResult.Read())
                {
                    long iCharsRead;
                    sqlIdx = 0;

                    // GetChars copies at most the buffer length starting at sqlIdx and returns how
                    // many characters it really copied.
                    while ((iCharsRead = drResult.GetChars(iColIndex, sqlIdx, cBlob, 0, cBlob.Length)) > 0)
                    {
                        // Update the position in the source array to begin reading from
                        sqlIdx += iCharsRead;

                        // Convert to string type and append
                        for (var i = 0; i < iCharsRead; i++)
                        {
                            // Only the characters read in this chunk are appended; the tail of the
                            // buffer may still hold characters from the previous chunk.
                            sbResult.Append(cBlob[i]);
                        }
                    }
                }
            }
            finally
            {
                // Always close the reader when done with it
                drResult.Close();
            }

            // A result without rows gives an empty string.
            return sbResult.ToString();
        }

        /// <summary>
        /// Adds the table to DataSet.
        /// </summary>
        /// <param name="dsData">The dataset where the new table should be added to.</param>
        /// <param name="sqlSelect">The SQL select for the table that should be added to the DataSet.</param>
        /// <returns></returns>
        public Result AddTableToDataSet(ref DataSet dsData, string sqlSelect)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // Failures return a Result instead of throwing; only this Info entry and the Error
                // entries below record the statement.
                LoggingService.Log(LogLevelEnum.Info, "Start AddTableToDataSet: " + sqlSelect);

                // The connection has to be open already; this method turns a closed connection
                // into a failed Result and never reopens it.
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // A new adapter on the shared connection; AddWithKey brings key information along
                // with the rows so merging works.
                var daAdapter = new SqlDataAdapter
                                {
                                    SelectCommand = new SqlCommand(sqlSelect, _con.Connection),

                                    // ReSharper disable once SuspiciousTypeConversion.Global
                                    MissingSchemaAction = MissingSchemaAction.AddWithKey
                                };
                using (new SqlCommandBuilder(daAdapter))
                {
                    // Without a table name Fill targets the table named Table: the first call
                    // creates it, and a later call with another SELECT adds its rows and new
                    // columns to that same table, merging by primary key, instead of adding a
                    // second table.
                    daAdapter.Fill(dsData);
                }

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                // The statement and the error are logged as separate entries, and the failure is
                // returned in the Result rather than thrown.
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlSelect);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " AddTableToDataSet " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "AddTableToDataSet: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Adds the table to DataSet.
        /// </summary>
        /// <param name="dsData">The dataset where the new table should be added to.</param>
        /// <param name="sqlSelect">The SQL select for the table that should be added to the DataSet.</param>
        /// <param name="dtName">Name of the datatable.</param>
        /// <returns></returns>
        public Result AddTableToDataSet(ref DataSet dsData, string sqlSelect, string dtName)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start AddTableToDataSet: " + sqlSelect);

                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                var daAdapter = new SqlDataAdapter
                                {
                                    SelectCommand = new SqlCommand(sqlSelect, _con.Connection),

                                    // ReSharper disable once SuspiciousTypeConversion.Global
                                    MissingSchemaAction = MissingSchemaAction.AddWithKey
                                };
                using (new SqlCommandBuilder(daAdapter))
                {
                    // Naming the target lets one DataSet collect several results, one table per
                    // name; reusing a name fills the existing table instead.
                    daAdapter.Fill(dsData, dtName);
                }

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlSelect);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " AddTableToDataSet " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "AddTableToDataSet: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Adds the table to DataSet.
        /// </summary>
        /// <param name="daAdapter">The da adapter.</param>
        /// <param name="dsData">The dataset where the new table should be added to.</param>
        /// <param name="sqlSelect">The SQL select for the table that should be added to the DataSet.</param>
        /// <returns></returns>
        public Result AddTableToDataSet(ref SqlDataAdapter daAdapter, ref DataSet dsData, string sqlSelect)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start AddTableToDataSet: " + sqlSelect);

                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // The caller's adapter gets a new SelectCommand on the shared connection,
                // replacing any earlier one, so a later UpdateTable with this adapter derives its
                // commands from this SELECT.
                daAdapter.SelectCommand = new SqlCommand(sqlSelect, _con.Connection);

                // ReSharper disable once SuspiciousTypeConversion.Global
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                using (new SqlCommandBuilder(daAdapter))
                {
                    // Rows land in the table named Table, merged with whatever it already holds.
                    daAdapter.Fill(dsData);
                }

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlSelect);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " AddTableToDataSet " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "AddTableToDataSet: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Adds the table to DataSet.
        /// </summary>
        /// <param name="daAdapter">The da adapter.</param>
        /// <param name="dsData">The dataset where the new table should be added to.</param>
        /// <param name="sqlSelect">The SQL select for the table that should be added to the DataSet.</param>
        /// <param name="dtName">Name of the datatable.</param>
        /// <returns></returns>
        public Result AddTableToDataSet(ref SqlDataAdapter daAdapter, ref DataSet dsData, string sqlSelect, string dtName)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // This overload has no connection check; Fill opens a closed connection itself and
                // closes it afterwards. A null adapter throws NullReferenceException, which is
                // returned as a failed Result.
                daAdapter.SelectCommand = new SqlCommand(sqlSelect, _con.Connection);

                // ReSharper disable once SuspiciousTypeConversion.Global
                daAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                using (new SqlCommandBuilder(daAdapter))
                {
                    daAdapter.Fill(dsData, dtName);
                }

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlSelect);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " AddTableToDataSet " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "AddTableToDataSet: " + e.Message;
            }
            return result;
        }

        #endregion data access methods

        #region create methods

        /// <summary>
        /// Creates the database or if the database already exists the schema in this database.
        /// </summary>
        /// <param name="schemaName">Name of the schema</param>
        /// <param name="strAuthorization">Defines to whom the schema belongs</param>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        public Result CreateSchema(string schemaName, string strAuthorization)
        {
            // The statement text comes from DBSQLStatements and runs through ExecuteStmt, so a
            // failure is returned in the Result rather than thrown.
            var strSql = DBSQLStatements.GetCreateSchemaSQL(schemaName, strAuthorization);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates an user with a mapping to a login which must exists prior to calling this function
        /// Note: Grants and Permissions are not set but are area of applications
        /// For more infos please read SQL documentation
        /// </summary>
        /// <param name="strUser">Name of the user to create</param>
        /// <param name="strLogin">Existing login the user should be associated with</param>
        /// <param name="strDefaultSchema">The schema in the database the user gets activated in</param>
        /// <returns>
        /// Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation
        /// </returns>
        public Result CreateUser(string strUser, string strLogin, string strDefaultSchema)
        {
            // The login has to exist on the server already; otherwise SQL Server rejects the
            // statement and the failed Result carries its message.
            var strSql = DBSQLStatements.GetCreateUserSQL(strUser, strLogin, strDefaultSchema);
            return ExecuteStmt(strSql);
        }

        #endregion create methods

        #region database creation methods

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <returns>Result</returns>
        public Result CreateTable(string strTableName, DataTable dtTable)
        {
            // The cast to int[] is needed because a bare null would match both the int[] and the
            // Dictionary<string, int> overloads and the call would not compile.
            return CreateTable(strTableName, dtTable, (int[]) null);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBScheme">The database schema.</param>
        /// <param name="dtTable">The data table.</param>
        /// <returns></returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable)
        {
            // Same cast to pick the int[] overload, with the schema passed through.
            return CreateTable(strTableName, strDBScheme, dtTable, (int[]) null);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="strColPrefix">The string col prefix.</param>
        /// <returns></returns>
        public Result CreateTable(string strTableName, DataTable dtTable, string strColPrefix)
        {
            // Same cast, with the column prefix passed through.
            return CreateTable(strTableName, dtTable, (int[]) null, strColPrefix);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBScheme">The database schema.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="strColPrefix">The string col prefix.</param>
        /// <returns></returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable, string strColPrefix)
        {
            // Same cast, with schema and column prefix passed through.
            return CreateTable(strTableName, strDBScheme, dtTable, (int[]) null, strColPrefix);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="iPrimaryKeys">The i primary keys.</param>
        /// <returns></returns>
        public Result CreateTable(string strTableName, DataTable dtTable, int[] iPrimaryKeys)
        {
            // The table and the primary-key argument go unchanged to DBSQLStatements; any SQL
            // error comes back in the Result.
            var strSql = DBSQLStatements.GetCreateTableSQL(strTableName, dtTable, iPrimaryKeys);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBScheme">The database schema.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="iPrimaryKeys">The i primary keys.</param>
        /// <returns></returns>
        public Result CreateTable(string strTableName, string strDBScheme, DataTable dtTable, int[] iPrimaryKeys)
        {
            // Schema-qualified variant; statement built by DBSQLStatements and run through
            // ExecuteStmt.
            var strSql = DBSQLStatements.GetCreateTableSQL(strTableName, strDBScheme, dtTable, iPrimaryKeys);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="iPrimaryKeys">The i primary keys.</param>
        /// <param name="strColPrefix">The string col prefix.</param>
        /// <returns></returns>
        public Result CreateTable(string strTableName, DataTable dtTable, int[] iPrimaryKeys, string strColPrefix)
        {
            // Column prefix variant; the prefix is handed to DBSQLStatements unchanged.
            var strSql = DBSQLStatements.GetCreateTableSQL(strTableName, dtTable, iPrimaryKeys, strColPrefix);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBScheme">The database schema.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="iPrimaryKeys">The i primary keys.</param>
        /// <param name="strColPrefix">The string col prefix.</param>
        /// <returns></returns>
        public Result CreateTable(
            string strTableName, string strDBScheme, DataTable dtTable, int[] iPrimaryKeys, string strColPrefix)
        {
            // Schema and prefix variant; all arguments pass straight into the statement builder.
            var strSql = DBSQLStatements.GetCreateTableSQL(
                strTableName, strDBScheme, dtTable, iPrimaryKeys, strColPrefix);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="fieldToDecimalPlace">The dictionary with decimal places for the specific fields.</param>
        /// <returns></returns>
        public Result CreateTable(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // fieldToDecimalPlace maps column names to the decimal places used for those columns
            // in the generated statement.
            var strSql = DBSQLStatements.GetCreateTableSQL(strTableName, dtTable, fieldToDecimalPlace);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBScheme">The database schema.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="fieldToDecimalPlace">The dictionary with decimal places for the specific fields.</param>
        /// <returns></returns>
        public Result CreateTable(
            string strTableName, string strDBScheme, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // Schema-qualified variant of the decimal-place overload.
            var strSql = DBSQLStatements.GetCreateTableSQL(strTableName, strDBScheme, dtTable, fieldToDecimalPlace);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="fieldToDecimalPlace">The dictionary with decimal places for the specific fields.</param>
        /// <param name="strColPrefix">The string col prefix.</param>
        /// <returns></returns>
        public Result CreateTable(
            string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            // Decimal-place overload with a column prefix.
            var strSql = DBSQLStatements.GetCreateTableSQL(
                strTableName, dtTable, fieldToDecimalPlace, strColPrefix);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBScheme">The database schema.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="fieldToDecimalPlace">The dictionary with decimal places for the specific fields.</param>
        /// <param name="strColPrefix">The string col prefix.</param>
        /// <returns></returns>
        public Result CreateTable(
            string strTableName,
            string strDBScheme,
            DataTable dtTable,
            Dictionary<string, int> fieldToDecimalPlace,
            string strColPrefix)
        {
            // Decimal-place overload with both schema and column prefix.
            var strSql = DBSQLStatements.GetCreateTableSQL(
                strTableName, strDBScheme, dtTable, fieldToDecimalPlace, strColPrefix);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates a table that contains a auto-increment column as the primary key.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="fieldToDecimalPlace">The dictionary with decimal places for the specific fields.</param>
        /// <returns></returns>
        /// <remarks>
        /// Additionally to the other CreateTable-methods this methods creates a column
        /// with the name "strTableName"ID which is used a auto-increment primary key column
        /// in the table.
        /// </remarks>
        public Result CreateTableAddIdColumn(
            string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // The statement, including the extra ID column, is built by DBSQLStatements; failures
            // come back in the Result.
            var strSql = DBSQLStatements.GetCreateTableWithIDColumnSQL(
                strTableName, dtTable, fieldToDecimalPlace);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates a table that contains a auto-increment column as the primary key.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="fieldToDecimalPlace">The dictionary with decimal places for the specific fields.</param>
        /// <param name="strColPrefix">The string col prefix.</param>
        /// <returns></returns>
        /// <remarks>
        /// Additionally to the other CreateTable-methods this methods creates a column
        /// with the name "strTableName"ID which is used a auto-increment primary key column
        /// in the table.
        /// </remarks>
        public Result CreateTableAddIdColumn(
            string strTableName,
            DataTable dtTable,
            Dictionary<string, int> fieldToDecimalPlace,
            string strColPrefix)
        {
            // Prefix variant of the ID-column table creation.
            var strSql = DBSQLStatements.GetCreateTableWithIDColumnSQL(
                strTableName, dtTable, fieldToDecimalPlace, strColPrefix);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates a table that contains a auto-increment column as the primary key.
        /// </summary>
        /// <param name="strDBScheme">Name of the database schema.</param>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="fieldToDecimalPlace">The dictionary with decimal places for the specific fields.</param>
        /// <returns></returns>
        /// <remarks>
        /// Additionally to the other CreateTable-methods this methods creates a column
        /// with the name "strTableName"ID which is used a auto-increment primary key column
        /// in the table.
        /// </remarks>
        public Result CreateTableAddIdColumn(
            string strDBScheme, string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // This overload takes the schema first, but the builder takes the table name first, so
            // the two are swapped in the call; both sides need to stay in step when either order
            // changes.
            var strSql = DBSQLStatements.GetCreateTableWithIDColumnSQL(
                strTableName, strDBScheme, dtTable, fieldToDecimalPlace);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Creates a table that contains a auto-increment column as the primary key.
        /// </summary>
        /// <param name="strDBScheme">Name of the database schema.</param>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <param name="fieldToDecimalPlace">The dictionary with decimal places for the specific fields.</param>
        /// <param name="strColPrefix">The string col prefix.</param>
        /// <returns></returns>
        /// <remarks>
        /// Additionally to the other CreateTable-methods this methods creates a column
        /// with the name "strTableName"ID which is used a auto-increment primary key column
        /// in the table.
        /// </remarks>
        public Result CreateTableAddIdColumn(
            string strDBScheme,
            string strTableName,
            DataTable dtTable,
            Dictionary<string, int> fieldToDecimalPlace,
            string strColPrefix)
        {
            // Same swapped order as the overload above, with the column prefix appended.
            var strSql = DBSQLStatements.GetCreateTableWithIDColumnSQL(
                strTableName, strDBScheme, dtTable, fieldToDecimalPlace, strColPrefix);
            return ExecuteStmt(strSql);
        }

        #endregion database creation methods

        #region database update methods

        /// <summary>
        /// Updates the table.
        /// </summary>
        /// <param name="daAdapter">The data adapter.</param>
        /// <param name="dsData">The data set.</param>
        /// <param name="strDataTable">The string data table.</param>
        /// <returns></returns>
        public Result UpdateTable(SqlDataAdapter daAdapter, DataSet dsData, string strDataTable)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // The command builder is alive during Update, so it generates INSERT, UPDATE and
                // DELETE statements from the adapter's SELECT; that requires the SELECT to return
                // a primary key or unique column, otherwise Update throws for changed or deleted
                // rows.
                using (new SqlCommandBuilder(daAdapter))
                {
                    // Only rows of the named table with a pending change are sent; after a
                    // successful Update those rows are accepted and count as unchanged.
                    daAdapter.Update(dsData, strDataTable);
                }
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " UpdateTable " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "UpdateTable: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Updates the table.
        /// This function is used primierily with the DBFunctions.GetDataAdapter
        /// function
        /// </summary>
        /// <param name="daAdapter">SqlDataAdapter reference</param>
        /// <param name="dsData">DataSet to be updated</param>
        /// <param name="strDataTable">Data table to update</param>
        /// <param name="strUpdate">SQL Update string</param>
        /// <param name="strInsert">SQL Insert string</param>
        /// <param name="strDelete">SQL Delete string</param>
        /// <returns></returns>
        public Result UpdateTable(
            SqlDataAdapter daAdapter, DataSet dsData, string strDataTable,
            string strUpdate, string strInsert, string strDelete)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // The three given statements replace the adapter's commands, so Update sends each
                // modified, added or deleted row through the matching one; no command builder is
                // involved.
                daAdapter.UpdateCommand = new SqlCommand(strUpdate, _con.Connection);
                daAdapter.InsertCommand = new SqlCommand(strInsert, _con.Connection);
                daAdapter.DeleteCommand = new SqlCommand(strDelete, _con.Connection);

                daAdapter.Update(dsData, strDataTable);
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " UpdateTable " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "UpdateTable: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Updates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strFields">The string fields.</param>
        /// <param name="oValues">The objects values.</param>
        /// <param name="iWherePos">The position of the where condition. Specified as counter from 0 - n</param>
        /// <returns></returns>
        public Result UpdateTable(string strTableName, string[] strFields, object[] oValues, int iWherePos)
        {
            // iWherePos is a zero-based position, as the parameter description states; the
            // generated statement runs through ExecuteStmt.
            var strSql = DBSQLStatements.GetUpdateTableSQL(strTableName, strFields, oValues, iWherePos);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Updates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="strFields">The string fields.</param>
        /// <param name="oValues">The objects values.</param>
        /// <param name="iWherePos">The position of the where condition. Specified as counter from 0 - n</param>
        /// <returns></returns>
        public Result UpdateTable(
            string strTableName, string strDBSchema, string[] strFields, object[] oValues, int iWherePos)
        {
            // Schema-qualified variant; arguments pass unchanged to DBSQLStatements.
            var strSql = DBSQLStatements.GetUpdateTableSQL(strTableName, strDBSchema, strFields, oValues, iWherePos);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Updates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dictSet">The dictionary with fieldnames and vales which should be updated.</param>
        /// <param name="strWhere">The where condition.</param>
        /// <returns></returns>
        public Result UpdateTable(string strTableName, Dictionary<string, object> dictSet, string strWhere)
        {
            // dictSet supplies column and value pairs and strWhere the condition text; both go
            // unchanged into DBSQLStatements.
            var strSql = DBSQLStatements.GetUpdateTableSQL(strTableName, dictSet, strWhere);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Updates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="dictSet">The dictionary with fieldnames and vales which should be updated.</param>
        /// <param name="strWhere">The where condition.</param>
        /// <returns></returns>
        public Result UpdateTable(string strTableName, string strDBSchema, Dictionary<string, object> dictSet, string strWhere)
        {
            // Schema-qualified variant of the dictionary update.
            var strSql = DBSQLStatements.GetUpdateTableSQL(strTableName, strDBSchema, dictSet, strWhere);
            return ExecuteStmt(strSql);
        }

        #endregion database update methods

        #region database alter methods

        /// <summary>
        /// Existses the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <returns></returns>
        public bool ExistTable(string strTableName)
        {
            String strSql = DBSQLStatements.GetExistTableSQL(strTableName);
            // Any non-null scalar counts as an existing table, so the generated query has to
            // return no row when the table is missing; a DBNull result also counts as existing,
            // and query failures throw DBFunctionsException.
            var oResult = GetResultScalar(strSql);
            // ReSharper disable once InvertIf
            if (oResult != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Truncates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <returns></returns>
        public Result TruncateTable(string strTableName)
        {
            // Statement text from DBSQLStatements; like all schema helpers here, errors come back
            // in the Result.
            String strSql = DBSQLStatements.GetTruncateTableSQL(strTableName);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Truncates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBScheme">The database schema.</param>
        /// <returns></returns>
        public Result TruncateTable(string strTableName, string strDBScheme)
        {
            // Schema-qualified variant.
            var strSql = DBSQLStatements.GetTruncateTableSQL(strTableName, strDBScheme);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Deletes the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <returns></returns>
        public Result DeleteTable(string strTableName)
        {
            // Statement text from DBSQLStatements, run through ExecuteStmt.
            var strSql = DBSQLStatements.GetDeleteTableSQL(strTableName);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Drops the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <returns></returns>
        public Result DropTable(string strTableName)
        {
            // Statement text from DBSQLStatements; a failure is returned, not thrown.
            var strSql = DBSQLStatements.GetDropTableSQL(strTableName);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Drops the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <returns></returns>
        public Result DropTable(string strTableName, string strDBSchema)
        {
            // Schema-qualified variant.
            var strSql = DBSQLStatements.GetDropTableSQL(strTableName, strDBSchema);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strColName">Name of the col.</param>
        /// <param name="strColType">Type of the col.</param>
        /// <returns></returns>
        public Result AddColumn(string strTableName, string strColName, string strColType)
        {
            // strColType is passed on as text, so it has to be a type the server accepts.
            var strSql = DBSQLStatements.GetAddColumnSQL(strTableName, strColName, strColType);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="strColName">Name of the col.</param>
        /// <param name="strColType">Type of the col.</param>
        /// <returns></returns>
        public Result AddColumn(string strTableName, string strDBSchema, string strColName, string strColType)
        {
            // Schema-qualified variant with a textual column type.
            var strSql = DBSQLStatements.GetAddColumnSQL(
                strTableName, strDBSchema, strColName, strColType);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dcColumn">The data column.</param>
        /// <returns></returns>
        public Result AddColumn(string strTableName, DataColumn dcColumn)
        {
            // Name and type come from the DataColumn through DBSQLStatements.
            String strSql = DBSQLStatements.GetAddColumnSQL(strTableName, dcColumn);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="dcColumn">The data column.</param>
        /// <returns></returns>
        public Result AddColumn(string strTableName, string strDBSchema, DataColumn dcColumn)
        {
            // Schema-qualified DataColumn variant.
            var strSql = DBSQLStatements.GetAddColumnSQL(strTableName, strDBSchema, dcColumn);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Deletes the column.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strColName">Name of the col.</param>
        /// <returns></returns>
        public Result DeleteColumn(string strTableName, string strColName)
        {
            // Statement built from the column name by DBSQLStatements.
            var strSql = DBSQLStatements.GetDeleteColumnSQL(strTableName, strColName);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Deletes the column.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="strColName">Name of the col.</param>
        /// <returns></returns>
        public Result DeleteColumn(string strTableName, string strDBSchema, string strColName)
        {
            // Schema-qualified variant.
            var strSql = DBSQLStatements.GetDeleteColumnSQL(strTableName, strDBSchema, strColName);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Deletes the column.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dcColumn">The data column.</param>
        /// <returns></returns>
        public Result DeleteColumn(string strTableName, DataColumn dcColumn)
        {
            // Column taken from the DataColumn.
            var strSql = DBSQLStatements.GetDeleteColumnSQL(strTableName, dcColumn);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Deletes the column.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="dcColumn">The data column.</param>
        /// <returns></returns>
        public Result DeleteColumn(string strTableName, string strDBSchema, DataColumn dcColumn)
        {
            // Schema-qualified DataColumn variant.
            var strSql = DBSQLStatements.GetDeleteColumnSQL(
                strTableName, strDBSchema, dcColumn);
            return ExecuteStmt(strSql);
        }

        #endregion database alter methods

        #region data insert methods

        /// <summary>
        /// Inserts the rows.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="drRows">The data rows.</param>
        /// <returns></returns>
        public Result InsertRows(string strTableName, DataRow[] drRows)
        {
            Result result = new Result(false, string.Empty);
            // CopyToDataTable runs before the try, so a null array throws ArgumentNullException
            // and an empty one InvalidOperationException straight to the caller instead of a
            // failed Result; the copy only supplies column names for the mappings.
            var dtTable = drRows.CopyToDataTable();
            try
            {
                // The connection has to be open already; bulk insert does not reopen it.
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // SqlBulkCopy works over the shared connection, which the check above has
                // confirmed open.
                using (SqlBulkCopy bcSave = new SqlBulkCopy(_con.Connection))
                {
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        // Each source column maps to the destination column of the same name, so
                        // column order is irrelevant; a source column missing in the destination
                        // makes WriteToServer throw, and destination columns without a source get
                        // their default or NULL.
                        SqlBulkCopyColumnMapping map = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                        bcSave.ColumnMappings.Add(map);
                    }
                    // The name is used exactly as given and may already be schema-qualified; the
                    // schema overloads build [schema].[table] instead.
                    bcSave.DestinationTableName = strTableName;
                    // The original rows are written, not the copy.
                    bcSave.WriteToServer(drRows);
                }

                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " InsertRows " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + e.Message;
            }
            finally
            {
                // The copy is disposed whether or not the write succeeded.
                dtTable.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Inserts the rows.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="drRows">The data rows.</param>
        /// <returns></returns>
        public Result InsertRows(string strTableName, string strDBSchema, DataRow[] drRows)
        {
            var result = new Result(false, string.Empty);
            // Thrown before the try for a null or empty array, as in the unqualified overload.
            var dtTable = drRows.CopyToDataTable();
            try
            {
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                using (SqlBulkCopy bcSave = new SqlBulkCopy(_con.Connection))
                {
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        SqlBulkCopyColumnMapping map = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                        bcSave.ColumnMappings.Add(map);
                    }
                    // Schema and table are wrapped in brackets: schema dbo and table Items give
                    // [dbo].[Items].
                    bcSave.DestinationTableName = "[" + strDBSchema + "].[" + strTableName + "]";
                    bcSave.WriteToServer(drRows);
                }

                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " InsertRows " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + e.Message;
            }
            finally
            {
                dtTable.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Inserts the rows.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="dtTable">The data table.</param>
        /// <returns></returns>
        public Result InsertRows(string strTableName, DataTable dtTable)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // Requires an open connection, as all bulk-insert overloads do.
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // The column mappings come straight from dtTable, so no copy is made here.
                using (SqlBulkCopy bcSave = new SqlBulkCopy(_con.Connection))
                {
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        SqlBulkCopyColumnMapping map = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                        bcSave.ColumnMappings.Add(map);
                    }
                    bcSave.DestinationTableName = strTableName;
                    // Writes every row of dtTable regardless of its RowState.
                    bcSave.WriteToServer(dtTable);
                }

                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " InsertRows " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + e.Message;
            }

            return result;
        }

        /// <summary>
        /// Inserts the rows.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="dtTable">The data table.</param>
        /// <returns></returns>
        public Result InsertRows(string strTableName, string strDBSchema, DataTable dtTable)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                using (SqlBulkCopy bcSave = new SqlBulkCopy(_con.Connection))
                {
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        SqlBulkCopyColumnMapping map = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                        bcSave.ColumnMappings.Add(map);
                    }
                    // Bracketed schema-qualified destination, as in the DataRow overload.
                    bcSave.DestinationTableName = "[" + strDBSchema + "].[" + strTableName + "]";
                    bcSave.WriteToServer(dtTable);
                }

                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " InsertRows " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + e.Message;
            }

            return result;
        }

        /// <summary>
        /// Inserts the rows.
        /// </summary>
        /// <param name="strTableName">Name of the string table.</param>
        /// <param name="drReader">The data reader.</param>
        /// <returns></returns>
        public Result InsertRows(string strTableName, IDataReader drReader)
        {
            Result result = new Result(false, string.Empty);
            // GetSchemaTable returns one row per reader column, and its ColumnName field supplies
            // the mapping names; it runs before the try, so a null reader throws straight to the
            // caller.
            var dtTable = drReader.GetSchemaTable();
            try
            {
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                using (SqlBulkCopy bcSave = new SqlBulkCopy(_con.Connection))
                {
                    // One name mapping per schema row, that is per reader column.
                    foreach (DataRow row in dtTable.Rows)
                    {
                        SqlBulkCopyColumnMapping map =
                            new SqlBulkCopyColumnMapping(row["ColumnName"].ToString(), row["ColumnName"].ToString());
                        bcSave.ColumnMappings.Add(map);
                    }
                    bcSave.DestinationTableName = strTableName;
                    // WriteToServer reads the reader forward to its end; the reader is not closed
                    // here, so the caller closes it.
                    bcSave.WriteToServer(drReader);
                }

                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " InsertRows " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + e.Message;
            }
            finally
            {
                // Only the schema table is disposed here, not the reader.
                dtTable.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Inserts the rows.
        /// </summary>
        /// <param name="strTableName">Name of the string table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="drReader">The data reader.</param>
        /// <returns></returns>
        public Result InsertRows(string strTableName, string strDBSchema, IDataReader drReader)
        {
            Result result = new Result(false, string.Empty);
            // Schema read before the try, as in the unqualified reader overload.
            var dtTable = drReader.GetSchemaTable();
            try
            {
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                using (SqlBulkCopy bcSave = new SqlBulkCopy(_con.Connection))
                {
                    foreach (DataRow row in dtTable.Rows)
                    {
                        SqlBulkCopyColumnMapping map =
                            new SqlBulkCopyColumnMapping(row["ColumnName"].ToString(), row["ColumnName"].ToString());
                        bcSave.ColumnMappings.Add(map);
                    }
                    // Bracketed schema-qualified destination.
                    bcSave.DestinationTableName = "[" + strDBSchema + "].[" + strTableName + "]";
                    bcSave.WriteToServer(drReader);
                }

                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " InsertRows " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "InsertRows: " + e.Message;
            }
            finally
            {
                dtTable.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Inserts the rows.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strFields">The string fields.</param>
        /// <param name="oValues">The objects values.</param>
        /// <returns></returns>
        public Result InsertRows(string strTableName, string[] strFields, object[] oValues)
        {
            // Field and value arrays are passed unchanged to DBSQLStatements, and the statement
            // runs through ExecuteStmt.
            var strSql = DBSQLStatements.GetInsertRowsSQL(
                strTableName, strFields, oValues);
            return ExecuteStmt(strSql);
        }

        /// <summary>
        /// Inserts the rows.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strDBSchema">The database schema.</param>
        /// <param name="strFields">The string fields.</param>
        /// <param name="oValues">The objects values.</param>
        /// <returns></returns>
        public Result InsertRows(string strTableName, string strDBSchema, string[] strFields, object[] oValues)
        {
            // Schema-qualified variant of the array insert.
            var strSql = DBSQLStatements.GetInsertRowsSQL(
                strTableName, strDBSchema, strFields, oValues);
            return ExecuteStmt(strSql);
        }

        #endregion data insert methods

        #region direct database statement execution methods

        /// <summary>
        /// Executes a database query which requires no return value
        /// </summary>
        /// <param name="sqlStmt">The SQL statement.</param>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        public Result ExecuteStmt(string sqlStmt)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                // The full statement is logged before it runs and again at Error level if it
                // fails.
                LoggingService.Log(LogLevelEnum.Info, "Start ExecSQL: " + sqlStmt);

                // Reopens a closed connection first, so ExecuteStmt works after CloseConnection,
                // unlike the stored-procedure helpers.
                result = OpenConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                // The affected-row count is discarded; success means only that no exception
                // occurred.
                new SqlCommand(sqlStmt, _con.Connection).ExecuteNonQuery();

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + sqlStmt);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " ExecuteStmt " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStmt: " + e.Message;
            }

            return result;
        }

        /// <summary>
        /// Executes the stored procedure where no parameters are used.
        /// </summary>
        /// <param name="strProcName">Name of the string proc.</param>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        public Result ExecuteStoredProc(string strProcName)
        {
            Result result = new Result(false, string.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start ExecNonQuery: " + strProcName);
                // Requires an already open connection; a closed one gives a failed Result without
                // any reopen attempt.
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                SqlCommand sqlCommand = new SqlCommand(strProcName, _con.Connection);
                // CommandType.StoredProcedure makes strProcName the procedure name rather than SQL
                // text.
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.ExecuteNonQuery();

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + strProcName);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " ExecuteStoredProc " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStoredProc: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Executes the stored procedure where one parameter has to be passed.
        /// </summary>
        /// <param name="strProcName">Name of the string proc.</param>
        /// <param name="sqlParam">The SQL parameter.</param>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        public Result ExecuteStoredProc(string strProcName, SqlParameter sqlParam)
        {
            SqlCommand sqlCommand = null;
            Result result = new Result(false, string.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start ExecNonQuery: " + strProcName);
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                sqlCommand = new SqlCommand(strProcName, _con.Connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                // A null parameter is allowed and simply runs the procedure without arguments.
                if (sqlParam != null)
                {
                    sqlCommand.Parameters.Add(sqlParam);
                }
                sqlCommand.ExecuteNonQuery();

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + strProcName);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " ExecuteStoredProc " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStoredProc: " + e.Message;
            }
            // A SqlParameter can belong to only one parameter collection at a time; removing it
            // after the call, whether the call succeeded or not, lets the caller add the same
            // object to another command, and output values stay on that object.
            if (sqlCommand != null && sqlParam != null)
            {
                sqlCommand.Parameters.Remove(sqlParam);
            }
            return result;
        }

        /// <summary>
        /// Executes the stored procedure where an array of parameters has to passed.
        /// </summary>
        /// <param name="strProcName">Name of the string proc.</param>
        /// <param name="lstParams">The params list.</param>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        public Result ExecuteStoredProc(string strProcName, SqlParameter[] lstParams)
        {
            SqlCommand sqlCommand = null;
            Result result = new Result(false, string.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start ExecNonQuery: " + strProcName);
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                sqlCommand = new SqlCommand(strProcName, _con.Connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                // A null array throws inside the try and comes back as a failed Result.
                foreach (var param in lstParams)
                {
                    sqlCommand.Parameters.Add(param);
                }
                sqlCommand.ExecuteNonQuery();

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + strProcName);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " ExecuteStoredProc " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStoredProc: " + e.Message;
            }

            // The parameters are detached again so the same objects can be reused elsewhere; the
            // count check skips this when none were added.
            if (sqlCommand != null && sqlCommand.Parameters.Count > 0)
            {
                foreach (var param in lstParams)
                {
                    sqlCommand.Parameters.Remove(param);
                }
            }

            return result;
        }

        /// <summary>
        /// Executes the stored procedure where an array of parameters has to passed.
        /// </summary>
        /// <param name="strProcName">Name of the string proc.</param>
        /// <param name="lstParams">The params list.</param>
        /// <returns> Result object. Holds the OpSucceeded bool value and
        /// a success or error message depending on the outcome of the operation </returns>
        public Result ExecuteStoredProc(string strProcName, ArrayList lstParams)
        {
            SqlCommand sqlCommand = null;
            Result result = new Result(false, string.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Info, "Start ExecNonQuery: " + strProcName);
                result = CheckDBConnection();
                if (!result.OpSucceeded)
                {
                    throw new DBFunctionsException(result.ErrMsg);
                }

                sqlCommand = new SqlCommand(strProcName, _con.Connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                // Each element is cast to SqlParameter; an element of another type throws
                // InvalidCastException inside the try and is reported as a failed Result.
                foreach (SqlParameter param in lstParams)
                {
                    sqlCommand.Parameters.Add(param);
                }
                sqlCommand.ExecuteNonQuery();

                // Forcing a success because no other operation has failed up to this point
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "SQL: " + strProcName);
                LoggingService.Log(
                    LogLevelEnum.Error,
                    (GetType().Name.Equals("String") ? ToString() : GetType().Name) + " ExecuteStoredProc " + e.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "ExecuteStoredProc: " + e.Message;
            }
            // Detaches the parameters afterwards, as the array overload does, so the caller can
            // reuse them.
            if (sqlCommand != null && sqlCommand.Parameters.Count > 0)
            {
                foreach (SqlParameter param in lstParams)
                {
                    sqlCommand.Parameters.Remove(param);
                }
            }

            return result;

        }
        #endregion direct database statement execution methods

        /// <summary>
        /// Check wether a schema table is valid or not
        /// <a href="http://msdn.microsoft.com/en-us/library/system.data.schematype.aspx"/>
        /// </summary>
        /// <param name="dtSchema">The dt schema.</param>
        /// <returns></returns>
        public static Result IsSchemaTable(DataTable dtSchema)
        {
            Result result = new Result(false, string.Empty);

            // Only the presence of these column names is tested, not their types or any rows;
            // every one of them, including Expression, has to be present for success.
            if (dtSchema.Columns.Contains("ColumnName")
                && dtSchema.Columns.Contains("ColumnOrdinal")
                && dtSchema.Columns.Contains("ColumnSize")
                && dtSchema.Columns.Contains("NumericPrecision")
                && dtSchema.Columns.Contains("NumericScale")
                && dtSchema.Columns.Contains("DataType")
                && dtSchema.Columns.Contains("ProviderType")
                && dtSchema.Columns.Contains("IsLong")
                && dtSchema.Columns.Contains("AllowDBNull")
                && dtSchema.Columns.Contains("IsReadOnly")
                && dtSchema.Columns.Contains("IsRowVersion")
                && dtSchema.Columns.Contains("IsUnique")
                && dtSchema.Columns.Contains("IsKey")
                && dtSchema.Columns.Contains("IsAutoIncrement")
                && dtSchema.Columns.Contains("BaseCatalogName")
                && dtSchema.Columns.Contains("BaseSchemaName")
                && dtSchema.Columns.Contains("BaseTableName")
                && dtSchema.Columns.Contains("BaseColumnName")
                && dtSchema.Columns.Contains("AutoIncrementSeed")
                && dtSchema.Columns.Contains("AutoIncrementStep")
                && dtSchema.Columns.Contains("DefaultValue")
                && dtSchema.Columns.Contains("Expression")
                && dtSchema.Columns.Contains("ColumnMapping")
                && dtSchema.Columns.Contains("BaseTableNamespace")
                && dtSchema.Columns.Contains("BaseColumnNamespace"))
            {
                // Success carries no message.
                result.OpSucceeded = true;
            }

            // Returns OpSucceeded false with an empty message when any column is missing; a null
            // table throws NullReferenceException straight to the caller.
            return result;
        }
    }
}
