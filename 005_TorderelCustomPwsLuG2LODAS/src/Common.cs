/*
 * Prepares the process-wide settings that LuG2LODAS's other code reads through static properties,
 * modelled on FV's Common. StartUp must run first: it builds the configuration objects of this
 * program, LODAS and the institutions component, makes sure the data, configuration and log
 * directories exist, sets up file logging, derives the SIHOResponse folder (the same one as FV's)
 * and takes the host's security services. OpenWorkDb opens the work database.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms;
using Torderel.Framework.Security;
using Torderel.Framework.Security.Authorization;

namespace Torderel.Custom.Pws.LuG2LODAS
{
    public static class Common
    {
        public const string APP_COMPONENT_ID = "P0000130";
        public const string APP_KEYNAME_DFL = "LuG2LODAS";
        public const string APP_DATACATEGORY = "DATA";
        public const string APP_REGISTRY_VER = "1.0";
        public const string IV_COMPONENT_ID = "P0000040";
        public const string WORKDB_NAME = "LuG2LODAS.mdf";
        public const string WORKDB_USER = "d_ex_l2l";

        private static ConfigDBNet _appDtvConfig;
        private static ConfigDBNet _lodasConfig;
        private static ConfigDBNet _appIVConfig;
        private static Directories _directories;

        public static ConfigDBNet AppDtvConfig { get { return _appDtvConfig; } }
        public static ConfigDBNet LODASConfig { get { return _lodasConfig; } }
        public static ConfigDBNet AppIVConfig { get { return _appIVConfig; } }
        public static Directories DirectoryPaths { get { return _directories; } }

        /// <summary>the active data directory of this program; every client folder lies below it</summary>
        public static string AppDataDirectory { get { return _appDtvConfig.CurrentActiveDataDir; } }

        /// <summary>the configuration directory (ErrorMessages.xml, DBSQL\, RzQuery\, Datenbanken\)</summary>
        public static string AppConfigDirectory { get { return _appDtvConfig.KonfigDir; } }

        public static string AppVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>the work database, open from OpenWorkDb on</summary>
        public static DBFunctions AppWorkDb { get; private set; }

        public static string AppWorkDbPath { get { return Path.Combine(AppDataDirectory, WORKDB_NAME); } }

        public static DatabaseService DatabaseService { get; } = new DatabaseService();

        public static DirectHelp DirectHelp { get; set; }

        public static Security L2LSecurity { get; set; }

        public static SecurityManager SecurityManager { get; private set; }

        public static AuthorizationService AuthorizationService { get; private set; }

        #region Startup
        public static void StartUp()
        {
            EnsureConfiguration();
            EnsureLogging();

            Common._directories = new Directories(Path.Combine(AppDataDirectory, "SIHOResponse"));

            SecurityManager = Globals.RootWorkItem.Services.Get<SecurityManager>();
            AuthorizationService = Globals.RootWorkItem.Services.Get<AuthorizationService>();
        }

        private static void EnsureConfiguration()
        {
            _appDtvConfig = new ConfigDBNet(new ConfigDBCompSpec(APP_COMPONENT_ID, APP_DATACATEGORY, APP_REGISTRY_VER));
            _lodasConfig = new ConfigDBNet(ConfigDBCompSpec.GetLodasSpec());
            _appIVConfig = new ConfigDBNet(new ConfigDBCompSpec(IV_COMPONENT_ID, APP_DATACATEGORY, APP_REGISTRY_VER));

            foreach (var dir in new[] { _appDtvConfig.CurrentActiveDataDir, _appDtvConfig.KonfigDir, _appDtvConfig.LogDir })
            {
                var result = FileIO.EnsureDirectoryExists(dir);
                if (!result.OpSucceeded)
                {
                    throw new Exception(result.ErrorMessage);
                }
            }
        }

        private static void EnsureLogging()
        {
            LoggingService.RemoveAllLoggers();

            var result = LoggingService.SetupFileLogging(_appDtvConfig.LogDir, APP_KEYNAME_DFL, LogLevelEnum.Debug, TimeSpan.FromHours(1), 90);
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        /// <summary>
        /// Opens the work database; it must exist (the creation tool makes it at start).
        /// </summary>
        public static void OpenWorkDb()
        {
            string key;
            AppWorkDb = new DBFunctions(AppWorkDbPath, WORKDB_USER, out key);
        }

        /// <summary>
        /// Closes the work database, so that its file can be replaced.
        /// </summary>
        public static void CloseWorkDb()
        {
            AppWorkDb?.Dispose();
            AppWorkDb = null;
        }

        #endregion

        /// <summary>
        /// The product version of a component as a number: "10.8" gives 10.8; an unreadable
        /// version gives 0.
        /// </summary>
        public static double GetVersionAsDouble(string componentId, string regVersion, string dataCategory)
        {
            var version = new ConfigDBNet(new ConfigDBCompSpec(componentId, dataCategory, regVersion)).Version ?? string.Empty;
            var parts = version.Split('.');
            double value;
            return double.TryParse(parts.Length > 1 ? parts[0] + "." + parts[1] : parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// The readonly field can only be set through the constructor.
        /// </summary>
        public struct Directories
        {
            public readonly string SIHOResponseDirectory;

            public Directories(string sihoResponseDir)
            {
                SIHOResponseDirectory = sihoResponseDir;
            }
        }
    }
}
