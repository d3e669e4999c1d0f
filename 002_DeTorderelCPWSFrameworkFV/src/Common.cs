/*
 * Prepares the process-wide settings that the batch step's other code reads through static
 * properties. StartUp must run first. It may replace the component ID from the application config,
 * and then builds both configuration objects from that ID. It then makes sure the data,
 * configuration and log directories exist and sets up file logging in the log directory. Finally
 * it derives the SIHOResponse folder under the active data directory, and any directory or logging
 * failure reaches the caller as an exception.
 */
using System;
using System.IO;
using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;


namespace De.Torderel.CPWS.Framework.FV
{
    public static class Common
    {
        /// <summary>
        /// Not const, so StartUp can overwrite it; it must be set before EnsureConfiguration reads
        /// it.
        /// </summary>
        public static string APP_COMPONENT_ID = "CPWS0000";
        public const string APP_KEYNAME_DFL = "CPWSFV";
        public const string APP_DATACATEGORY = "Data";
        public const string APP_REGISTRY_VER = "1.0";

        private static ConfigDBNet _configDbPWS;
        private static ConfigDBNet _appDtvConfig;
        private static Directories _directories;

        public static ConfigDBNet ConfigDbPWS { get { return _configDbPWS; } }
        public static ConfigDBNet AppDtvConfig { get { return _appDtvConfig; } }
        /// <summary>
        /// Holds a default value with a null SIHOResponseDirectory until StartUp has completed.
        /// </summary>
        public static Directories DirectoryPaths { get { return _directories; } }

        #region Startup
        public static void StartUp()
        {

            // A missing key makes AppSettingsReader.GetValue throw, and the empty catch then keeps
            // the default ID.
            try
                // Kap. 37 Spezielle Komponenten-IDs (Abweichung vom APP_KEYNAME)           
            {
                var appCompIdWS = new System.Configuration.AppSettingsReader();
                var customAppCompID = (string)appCompIdWS.GetValue("Abweichende Komponenten-ID", typeof(System.String));
                // An empty setting also leaves the default ID in place.
                if (customAppCompID != string.Empty)
                {
                    APP_COMPONENT_ID = customAppCompID;
                }
            }
            catch (Exception)
            {
                // no changes if no custom app ID
            }

            // Configuration has to exist before logging, because the log directory comes from it,
            // and both must come before the active data directory is read below.
            EnsureConfiguration();
            EnsureLogging();

            var sihoResponseDir = Common.AppDtvConfig.CurrentActiveDataDir;

            sihoResponseDir = Path.Combine(sihoResponseDir, "SIHOResponse");

            // Assigned last, so if an earlier step throws, DirectoryPaths keeps its previous
            // value.
            Common._directories = new Directories(sihoResponseDir);
        }

        /// <summary>
        /// Each directory check stops at the first failure and rethrows its error message, so later
        /// directories are not checked.
        /// </summary>
        private static void EnsureConfiguration()
        {
            // configuration for current process
            _appDtvConfig = new ConfigDBNet(new ConfigDBCompSpec(APP_COMPONENT_ID,
                                                                APP_DATACATEGORY,
                                                                APP_REGISTRY_VER));

            // configuration for (possible) multiple processes (in different subfolders!)
            _configDbPWS = new ConfigDBNet(ConfigDBCompSpec.GetPWSSpec());

            // ensure that currently active data directory exists
            var result = FileIO.EnsureDirectoryExists(_appDtvConfig.CurrentActiveDataDir);

            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }

            // ensure that configuration data directory exists
            result = FileIO.EnsureDirectoryExists(_appDtvConfig.KonfigDir);

            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }

            // ensure that log directory exists
            result = FileIO.EnsureDirectoryExists(_appDtvConfig.LogDir);

            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        private static void EnsureLogging()
        {
            LoggingService.RemoveAllLoggers();

            var relPath = APP_KEYNAME_DFL;

            // The fixed key name, not the possibly overridden component ID, is passed as the
            // relative log path, so the path does not change with the configured ID.
            var result = LoggingService.SetupFileLogging(_appDtvConfig.LogDir, relPath, LogLevelEnum.Debug, TimeSpan.FromHours(1), 90);

            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        #endregion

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
