/*
 * Loads one component's settings from the ConfigDB once, in the constructor, and then serves them
 * from fields. These are the program, log and config paths, the product name and version, the
 * active data folder, and two settings keys: one machine-wide and one per user. The spec passed in
 * is copied first. Property reads and writes go through GetConfigEntry, which throws
 * ConfigException for a missing entry. GetProperty and SetProperty try the user key first and fall
 * back to the machine key on any failure.
 */
using Torderel.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.Helpers;

namespace De.Torderel.CPWS.Framework.Utils.ConfigDB
{
    /// <summary>
    /// provides access to the paths, product data and properties of a component stored in the ConfigDB
    /// </summary>
    public class ConfigDBNet
    {
        private ConfigDBCompSpec _cmpSpec;
        private string _progDir;
        private string _logDir;
        private string _konfigDir;
        private string _progName;
        private string _version;
        private string _actDataDir;
        /// <summary>
        /// Both keys point at the Settings section, narrowed to the sub-component's child key when
        /// one is set; the user key stays null if it could not be read in the constructor.
        /// </summary>
        private IConfigKey _cfgCustomProperties;
        private IConfigKey _cfgAdminProperties;

        /// <summary>
        /// the component Id
        /// </summary>
        public string ComponentId
        {
            get { return _cmpSpec.ComponentId; }
        }

        /// <summary>
        /// the data category
        /// </summary>
        public string DataCategory
        {
            get { return _cmpSpec.DataCategory; }
        }

        /// <summary>
        /// the registered version
        /// </summary>
        public string RegVersion
        {
            get { return _cmpSpec.RegVersion; }
        }

        /// <summary>
        /// program directory, extended by the sub component id
        /// </summary>
        public string ProgDir
        {
            // The stored directory and the sub-component id are joined with a backslash separator
            // by HelperRoutines.AppendWithSep; LogDir and KonfigDir are built the same way.
            get { return HelperRoutines.AppendWithSep(_progDir, "\\", _cmpSpec.SubComponentId); }
        }

        /// <summary>
        /// log directory, extended by the sub component id
        /// </summary>
        public string LogDir
        {
            get { return HelperRoutines.AppendWithSep(_logDir, "\\", _cmpSpec.SubComponentId); }
        }

        /// <summary>
        /// configuration directory, extended by the sub component id
        /// </summary>
        public string KonfigDir
        {
            get { return HelperRoutines.AppendWithSep(_konfigDir, "\\", _cmpSpec.SubComponentId); }
        }

        /// <summary>
        /// the product name
        /// </summary>
        public string ProgName
        {
            get { return _progName; }
        }

        /// <summary>
        /// the product version
        /// </summary>
        public string Version
        {
            get { return _version; }
        }

        /// <summary>
        /// the currently active data directory; empty if none could be determined
        /// </summary>
        public string CurrentActiveDataDir
        {
            get { return _actDataDir; }
        }

        /// <summary>
        /// the sub component id
        /// </summary>
        public string SubComponentId
        {
            get { return _cmpSpec.SubComponentId; }
        }

        /// <summary>
        /// reads all data of the given component from the ConfigDB
        /// </summary>
        /// <param name="cmpSpec"></param>
        public ConfigDBNet(ConfigDBCompSpec cmpSpec)
        {
            // Copy the spec so that a later change to a shared spec from ConfigDBCompSpec's
            // getters does not alter this instance.
            _cmpSpec = new ConfigDBCompSpec(cmpSpec);
            // Fetch the component by id; every value read below comes from this one object.
            IConfigComponent component = ((IConfigDBBase)Globals.ConfigDBManager.ConfigDB).GetComponent(cmpSpec.ComponentId);
            try
            {
                // Log and config paths are optional: if reading either one throws, its field stays
                // null and construction goes on.
                _logDir = component.LogPath;
            }
            catch
            {
            }
            try
            {
                _konfigDir = component.ConfigPath;
            }
            catch
            {
            }
            // Product name, version and program path are read without a guard, so a component that
            // does not implement IConfigProduct makes the constructor throw InvalidCastException.
            _progName = ((IConfigProduct)component).ProductName;
            _version = ((IConfigProduct)component).ProductVersion;
            _progDir = component.ProgPath;
            try
            {
                string category = cmpSpec.DataCategory;
                // The data category is qualified by the sub-component id: for example category
                // "Data" with sub-component "M1" becomes "Data.M1", while an empty id leaves
                // "Data" unchanged.
                if (cmpSpec.SubComponentId.Length > 0)
                {
                    category = category + "." + _cmpSpec.SubComponentId;
                }
                IConfigAvailableDirectory activeDir = component.GetDataCategory(category).GetActiveDirectory();
                _actDataDir = activeDir.PathDnc;
            }
            catch
            {
                // Any exception while resolving the category or its active directory yields an
                // empty string rather than null, so callers can test CurrentActiveDataDir by its
                // length.
                _actDataDir = string.Empty;
            }
            // The machine-wide key is read outside a try, so a failure here makes the constructor
            // throw. It is narrowed to the sub-component's child key in the same way as the
            // category.
            _cfgAdminProperties = ((IConfigProduct)component).GetAppSectionMachine(ConfigKeySection.Settings);
            if (cmpSpec.SubComponentId.Length > 0)
            {
                _cfgAdminProperties = _cfgAdminProperties.GetKey(cmpSpec.SubComponentId);
            }
            try
            {
                // The per-user key is optional: if it cannot be read, _cfgCustomProperties stays
                // null, and GetProperty and SetProperty then fall through to the machine-wide key.
                _cfgCustomProperties = component.GetAppSectionCurrentUser(ConfigKeySection.Settings);
                if (cmpSpec.SubComponentId.Length > 0)
                {
                    _cfgCustomProperties = _cfgCustomProperties.GetKey(cmpSpec.SubComponentId);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// writes a machine wide property
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="propValue"></param>
        public void SetAdminProperty(string propName, string propValue)
        {
            // Only an existing entry is overwritten. A missing one raises ConfigException from
            // GetConfigEntry, and no entry is created.
            GetConfigEntry(_cfgAdminProperties, propName).Value = propValue;
        }

        /// <summary>
        /// reads a machine wide property
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        public string GetAdminProperty(string propName)
        {
            // string.Concat turns a null entry value into an empty string, so this never returns
            // null.
            return string.Concat(GetConfigEntry(_cfgAdminProperties, propName).Value);
        }

        private void SetCustomProperty(string propName, string propValue)
        {
            GetConfigEntry(_cfgCustomProperties, propName).Value = propValue;
        }

        private string GetCustomProperty(string propName)
        {
            return string.Concat(GetConfigEntry(_cfgCustomProperties, propName).Value);
        }

        private IConfigEntry GetConfigEntry(IConfigKey key, string propName)
        {
            // This is the shared lookup for all property access. A null key throws
            // NullReferenceException here rather than ConfigException, and GetProperty and
            // SetProperty catch both alike.
            IConfigEntry entry = key.GetEntry(propName);
            if (entry == null)
            {
                throw new ConfigException("Property '" + propName + "' is not provided");
            }
            return entry;
        }

        /// <summary>
        /// reads a property of the current user; falls back to the machine wide property
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        public string GetProperty(string propName)
        {
            try
            {
                // Any exception counts as "not found". For example, a property "X" missing from
                // the user key throws ConfigException, and the machine-wide value of "X" is
                // returned instead. If "X" is missing there too, that ConfigException reaches the
                // caller.
                return GetCustomProperty(propName);
            }
            catch
            {
                return GetAdminProperty(propName);
            }
        }

        /// <summary>
        /// writes a property of the current user; falls back to the machine wide property
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="value"></param>
        public void SetProperty(string propName, string value)
        {
            try
            {
                // The value goes to the user key if the entry exists there. Otherwise the
                // machine-wide entry is changed, which affects every user on the machine.
                SetCustomProperty(propName, value);
            }
            catch
            {
                SetAdminProperty(propName, value);
            }
        }
    }
}
