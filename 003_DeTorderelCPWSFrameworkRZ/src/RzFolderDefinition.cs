/*
 * Plain data holder for an order folder's identity and settings: consultant, client and year
 * numbers, component and application values, name, description, an XML request file path and a
 * nullable id. RzFolder keeps one instance and routes its own Id, Client, Year and Consultant
 * properties straight into it, so this object is the only store for those values.
 */
namespace De.Torderel.CPWS.Framework.RZ
{
    public class RzFolderDefinition
    {
        private string _componentId;
        private string _applicationName;
        private string _applicationVersion;
        private string _basisInfo;
        private string _name;
        private string _description;
        /// <summary>
        /// Consultant, client and year are plain ints, so they are 0 until set, unlike the nullable
        /// counterparts in the order definition.
        /// </summary>
        private int _consultant;
        private int _client;
        private int _year;
        private string _fqXmlRequestFile;
        /// <summary>
        /// Stays null while the folder has no id; RzFolder.Id reads and writes this value directly.
        /// </summary>
        private int? _id;       // database id

        //******************************
        //  properties
        //******************************

        public int? Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public int Consultant
        {
            get { return _consultant; }
            set { _consultant = value; }
        }

        public int Client
        {
            get { return _client; }
            set { _client = value; }
        }

        public int Year
        {
            get { return _year; }
            set { _year = value; }
        }

        public string ComponentId
        {
            get { return _componentId; }
            set { _componentId = value; }
        }

        public string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; }
        }

        public string ApplicationVersion
        {
            get { return _applicationVersion; }
            set { _applicationVersion = value; }
        }

        public string BasisInfo
        {
            get { return _basisInfo; }
            set { _basisInfo = value; }
        }

        public string FqXmlRequestFile
        {
            get { return _fqXmlRequestFile; }
            set { _fqXmlRequestFile = value; }
        }
    }

} // end namespace
