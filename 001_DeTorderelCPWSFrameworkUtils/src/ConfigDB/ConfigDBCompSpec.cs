/*
 * Holds the four values that identify a component's entry in the ConfigDB (component id, data
 * category, registered version and sub-component id) and hands out one shared instance per known
 * product through lazily created static getters. ConfigDBNet takes such a spec, copies it and uses
 * its values to look up paths, the active data folder and settings. The shared instances have
 * public setters, so a change made by one caller is seen by every later caller of the same getter.
 */
namespace De.Torderel.CPWS.Framework.Utils.ConfigDB
{
    /// <summary>
    /// provides a class to hold a data structure wich is needed to fetch configuration elements from ConfigDB
    /// </summary>
    public class ConfigDBCompSpec
    {
        /// <summary>
        /// define here all component your program is using directly (you should only define your own program here together with the used frameworks)
        /// </summary>
        public enum DoNotChangeDB_CID
        {
            /// <summary>
            /// Each member name matches one of the component id strings declared below, numbered 1
            /// to 5 in the same order as the getters further down.
            /// </summary>
            CPWS0000 = 1,
            P0000004 = 2,
            P0000000 = 3,
            B0000126 = 4,
            P0000028 = 5,//PWS
        };

        /* fixed  ConfigDB parameter for CPWS */

        /// <summary>
        /// the component Id of the CPWS framework
        /// </summary>
        private static string CPWS_FRAMEWORK_CID = "CPWS0000";

        /// <summary>
        /// the data category of any CPWS component
        /// </summary>
        private static string CPWS_FRAMEWORK_DTA = "Data";

        /// <summary>
        /// the version of the CPWS framework
        /// </summary>
        private static string CPWS_FRAMEWORK_VER = "1.0";


        /// <summary>
        /// the component Id of the LODAS framework
        /// </summary>
        private static string LODAS_CID = "P0000004";

        /// <summary>
        /// the data category of any LODAS component
        /// </summary>
        private static string LODAS_DTA = "Data";

        /// <summary>
        /// the version of the LODAS
        /// </summary>
        private static string LODAS_VER = "2.0";


        /// <summary>
        /// the component Id of the LuG framework
        /// </summary>
        private static string LUG_CID = "P0000000";

        /// <summary>
        /// the data category of any LuG component
        /// </summary>
        private static string LUG_DTA = "Database";

        /// <summary>
        /// the version of the LuG
        /// </summary>
        private static string LUG_VER = "1.0";


        /// <summary>
        /// the component Id of the DALY framework
        /// </summary>
        private static string DALY_CID = "B0000126";

        /// <summary>
        /// the data category of any DALY component
        /// </summary>
        private static string DALY_DTA = "Data";

        /// <summary>
        /// the version of the DALY
        /// </summary>
        private static string DALY_VER = "1.0";

        /// <summary>
        /// the component Id of the PWS
        /// </summary>
        private static string PWS_CID = "P0000028";

        /// <summary>
        /// the data category of PWS
        /// </summary>
        private static string PWS_DTA = "Data";

        /// <summary>
        /// the version of the PWS
        /// </summary>
        private static string PWS_VER = "1.0";

        /// <summary>
        /// One cached spec per getter; each field stays null until its getter first runs and then
        /// holds that instance for the life of the process.
        /// </summary>
        private static ConfigDBCompSpec _cpwsFrameworkSpec;
        private static ConfigDBCompSpec _lodasSpec;
        private static ConfigDBCompSpec _lugSpec;
        private static ConfigDBCompSpec _dalySpec;
        private static ConfigDBCompSpec _pwsSpec;
        /// <summary>
        /// get the Spec to the ConfigDBNet of the CPWS framework
        /// </summary>
        /// <returns></returns>
        public static ConfigDBCompSpec GetCpwsFrameworkSpec()
        {
            // Lazy creation: the first call builds the spec from the CPWS constants and every
            // later call returns that same object, so callers share one mutable instance.
            if (_cpwsFrameworkSpec == null)
            {
                _cpwsFrameworkSpec = new ConfigDBCompSpec(CPWS_FRAMEWORK_CID, CPWS_FRAMEWORK_DTA, CPWS_FRAMEWORK_VER);
            }
            return _cpwsFrameworkSpec;
        }

        /// <summary>
        /// get the Spec to the ConfigDBNet of the LODAS framework
        /// </summary>
        /// <returns></returns>
        public static ConfigDBCompSpec GetLodasSpec()
        {
            // Same lazy pattern as the CPWS getter, built from the LODAS id, category and version
            // "2.0", the only version here other than "1.0".
            if (_lodasSpec == null)
            {
                _lodasSpec = new ConfigDBCompSpec(LODAS_CID, LODAS_DTA, LODAS_VER);
            }
            return _lodasSpec;
        }

        /// <summary>
        /// get the Spec to the ConfigDBNet of the LuG framework
        /// </summary>
        /// <returns></returns>
        public static ConfigDBCompSpec GetLuGSpec()
        {
            // LuG is the only product here whose data category is "Database" rather than "Data";
            // ConfigDBNet uses this string as the name of the data category whose active directory
            // it reads.
            if (_lugSpec == null)
            {
                _lugSpec = new ConfigDBCompSpec(LUG_CID, LUG_DTA, LUG_VER);
            }
            return _lugSpec;
        }

        /// <summary>
        /// get the Spec to the ConfigDBNet of the DALY framework
        /// </summary>
        /// <returns></returns>
        public static ConfigDBCompSpec GetDalySpec()
        {
            // Same lazy pattern, built from the DALY constants.
            if (_dalySpec == null)
            {
                _dalySpec = new ConfigDBCompSpec(DALY_CID, DALY_DTA, DALY_VER);
            }
            return _dalySpec;
        }

        /// <summary>
        /// get the Spec to the ConfigDBNet of the PWS
        /// </summary>
        /// <returns></returns>
        public static ConfigDBCompSpec GetPWSSpec()
        {
            // Same lazy pattern, built from the PWS constants; these match the last member of
            // DoNotChangeDB_CID.
            if (_pwsSpec == null)
            {
                _pwsSpec = new ConfigDBCompSpec(PWS_CID, PWS_DTA, PWS_VER);
            }
            return _pwsSpec;
        }

        /// <summary>
        /// data for a IConfigDBNet implementation
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="dataCategory"></param>
        /// <param name="regVersion"></param>
        public ConfigDBCompSpec(string componentId, string dataCategory, string regVersion)
            : this(componentId, dataCategory, regVersion, "")
        {
        }

        /// <summary>
        /// componentId - id of the running component
        /// dataCategory - Category1, Category2 etc.
        /// regVersion - 1.0
        /// subCompId - used mainly by the LuG; contains an id of a sub-component like a client for that ini file should be stored
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="dataCategory"></param>
        /// <param name="regVersion"></param>
        /// <param name="subCompId"></param>
        public ConfigDBCompSpec(string componentId, string dataCategory, string regVersion, string subCompId)
        {
            // The sub-component id must not be null, because ConfigDBNet reads its Length. The
            // three-argument constructor passes an empty string, which ConfigDBNet treats as
            // having no sub-component.
            this.ComponentId = componentId;
            this.DataCategory = dataCategory;
            this.RegVersion = regVersion;
            this.SubComponentId = subCompId;
        }

        /// <summary>
        /// Copies the four strings, so the new spec can be changed without touching the original.
        /// ConfigDBNet uses this to keep its own snapshot of a possibly shared spec. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public ConfigDBCompSpec(ConfigDBCompSpec other)
        {
            this.ComponentId = other.ComponentId;
            this.DataCategory = other.DataCategory;
            this.RegVersion = other.RegVersion;
            this.SubComponentId = other.SubComponentId;
        }

        /// <summary>
        /// Id of the component. See most of factories for getting the Id
        /// T00001234 - Trainings
        /// A00001234 - Addins (LODAS Plugin)
        /// </summary>
        public string ComponentId { get; set; }

        /// <summary>
        /// data category of the component - was systemdaten/grundeinstellungen before
        /// </summary>
        public string DataCategory { get; set; }

        /// <summary>
        /// version your ProdVsn - that value is used from the Installer
        /// </summary>
        public string RegVersion { get; set; }

        /// <summary>
        /// id for the name space
        /// </summary>
        public string SubComponentId { get; set; }

    };
}
