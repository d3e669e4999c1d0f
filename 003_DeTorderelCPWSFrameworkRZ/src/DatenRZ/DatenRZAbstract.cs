/*
 * Holds the shared settings and the abstract operations for modules that build request XML, import
 * returned raw data into database tables and check returned orders. Nothing in this class fills
 * its state. The caller assigns the configuration, database helper, folder manager, advisor,
 * client, month, year, timestamp and table names through the properties before it calls the
 * abstract methods. Until then, every value keeps its default: null, zero or thirty days to keep.
 * Derived classes use the separator characters and the Windows-1252 encoding field to split and
 * decode raw bytes, and they share the protected data adapter and dataset for storing the results.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.DB;

namespace De.Torderel.CPWS.Framework.RZ.DatenRZ
{
    /// <summary>
    /// abstract class for the functions in DatenRZ
    /// </summary>
    public abstract class DatenRZAbstract
    {
	    #region Constructors

        /// <summary>
        /// empty constructor
        /// </summary>
        protected DatenRZAbstract()
        {
        }

        #endregion

        #region Protected Fields

        /// <summary>
        /// This separator is a const, so its value is copied into any compiled code that reads it.
        /// Changing it means recompiling those callers as well as this class.
        /// </summary>
        protected const char _chSecondSep = 'ú'; // the second separator for the data

        /// <summary>
        /// Unlike the other separators, this one is a static field and not a const. It is read at
        /// run time, and one assignment changes it for every instance and every derived class in
        /// the process.
        /// </summary>
        protected static char _chFirstSep = '?'; // the first separator for the data

        /// <summary>
        /// The static MALISep property also returns this value, so code outside the class hierarchy
        /// splits on exactly the same character.
        /// </summary>
        protected const char _chThirdSep = 'ÿ'; // the third separator for the data

        protected const char _chZusatzZeichen = 'ý'; // the flag for an counter ( needed in some tables in BWA )

        /// <summary>
        /// Each instance gets its own reference, created when the object is constructed.
        /// Windows-1252 is a single-byte codepage, so each separator character above takes exactly
        /// one byte when raw data is decoded or encoded with it.
        /// </summary>
        protected Encoding _encWin1252 = Encoding.GetEncoding("windows-1252"); // the codepage for windows latin-1

	    #endregion

        #region Private Fields

        /// <summary>
        /// This is null until a caller assigns MyConfig; nothing in this class creates it.
        /// </summary>
        private ConfigDBNet _myConfig;

        /// <summary>
        /// This is null until a caller assigns MyDB; derived classes that query the database depend
        /// on that assignment happening first.
        /// </summary>
        private DBFunctions _myDB;

        /// <summary>
        /// The default of thirty applies unless DaysToKeep is assigned before derived code reads
        /// it.
        /// </summary>
        private int _iDaysToKeep = 30; // Days to keep for the export directories

        /// <summary>
        /// The adapter and the dataset below are protected and start as null, so derived classes
        /// create them. Both belong to a single instance and are not shared between modules.
        /// </summary>
        protected SqlDataAdapter _sdAdapter = null;    // Dataadapter for the data

        protected DataSet _dsData = null; // Dataset for the data

        /// <summary>
        /// This is null until RzFldMgr is assigned; any derived code that needs the state or temp
        /// folders relies on the caller setting it first.
        /// </summary>
        private RzFolderMgr _rzFldMgr = null; // the folders for states and temp files

        private string _strBerater; // the advisor number

        private string _strMandant; // the client number

        private string _strAbrechnungsmonat; // the settlement month

        private string _strDBScheme; // the scheme for the database

        /// <summary>
        /// It starts at zero, which is the first entry of the client array.
        /// </summary>
        private int _iIndex = 0; // the index in the client array

        private string _strTableName; // the name of the datatable

        /// <summary>
        /// This is null by default. It holds several names when a result check covers more than one
        /// table, while the single-name field above holds one.
        /// </summary>
        private string[] _strTableNames = null; // the names of the datatable ( for the checking of result procedures )

        private string _strTablePrefix; // the table prefix ( for the old table styles )

        private string _strTableNameKZF; // the name of the KZF datatable

        private string _strTablePrefixKZF; // the table prefix ( for the old table styles )

        /// <summary>
        /// The same value feeds both table names and file names, so it must be set once before
        /// either is built for the two to match.
        /// </summary>
        private string _strTimestamp; // the timestamp for the table and file names

        private int _iMonth; // the actual month

        /// <summary>
        /// Month and year are stored exactly as assigned, and this class does not check their
        /// ranges.
        /// </summary>
        private int _iYear; // the actual year

        private string _templateDir; // the templates folder

        private string _dataRootDir; // the data root folder

        private string _queryXmlFileName; // the name of the current ip xmlfile e.g. 1122233_0902010101.xml

	    #endregion

	    #region Protected Nested Types

        /// <summary>
        /// Spalten is a value type, so assigning or passing it copies both fields, and a change to
        /// a copy leaves the original untouched. Its default is a null column list with bNeccessary
        /// false, which means empty fields are allowed.
        /// </summary>
        protected struct Spalten
        {
            public string strColName; // comma seperated list of column names
            public bool bNeccessary; // true, if data fields can't be empty
        }

	    #endregion

	    #region Public Properties

        /// <summary>
        /// MALISep is static, so callers can read the third separator without an instance. Because
        /// it always returns the const, it cannot drift from the separator used inside the class.
        /// </summary>
        static public char MALISep
        {
            get
            {
                return _chThirdSep;
            }
        }

        public ConfigDBNet MyConfig
        {
            // These are plain pass-through accessors with no null check, so derived classes
            // receive whatever instance the caller assigned, including null.
            get { return _myConfig; }
            set { _myConfig = value; }
        }
			
        public DBFunctions MyDB
        {
            get { return _myDB; }
            set { _myDB = value; }
        }

        /// <summary>
        /// Returns the folders for states and temp files or sets the values
        /// </summary>
        public RzFolderMgr RzFldMgr
        {
            get { return this._rzFldMgr; }
            set { this._rzFldMgr = value; }
        }

        public int DaysToKeep
        {
            get { return this._iDaysToKeep; }
            set { this._iDaysToKeep = value; }
        }

        /// <summary>
        /// Returns the advisor number or sets the value
        /// </summary>
        public string Berater
        {
            get { return _strBerater; }
            set { _strBerater = value; }
        }

        /// <summary>
        /// Returns the client number or sets the value
        /// </summary>
        public string Mandant
        {
            get { return _strMandant; }
            set { _strMandant = value; }
        }

        /// <summary>
        /// Returns the settlement month or sets the value
        /// </summary>
        public string Abrechnungsmonat
        {
            // Abrechnungsmonat is a string and is kept apart from the integer Month. Setting one
            // does not update the other, so a caller must keep the two consistent.
            get { return _strAbrechnungsmonat; }
            set { _strAbrechnungsmonat = value; }
        }

        /// <summary>
        /// Returns the schema of a database or sets the value
        /// </summary>
        protected string DBScheme
        {
            get { return _strDBScheme; }
            set { _strDBScheme = value; }
        }

        /// <summary>
        /// Returns the index in a client array or sets the value
        /// </summary>
        public int Index
        {
            get { return _iIndex; }
            set { _iIndex = value; }
        }

        /// <summary>
        /// Returns the table name or sets the value
        /// </summary>
        public string TableName
        {
            get { return _strTableName; }
            set { _strTableName = value; }
        }

        /// <summary>
        /// Returns the table names or sets the value
        /// </summary>
        public string[] TableNames
        {
            get { return _strTableNames; }
            set { _strTableNames = value; }
        }

        /// <summary>
        /// Returns the table prefix or sets the value
        /// </summary>
        protected string TablePrefix
        {
            get { return _strTablePrefix; }
            set { _strTablePrefix = value; }
        }

        /// <summary>
        /// Returns the KZF table name or sets the value
        /// </summary>
        public string TableNameKZF
        {
            get { return _strTableNameKZF; }
            set { _strTableNameKZF = value; }
        }

        /// <summary>
        /// Returns the table prefix or sets the value
        /// </summary>
        protected string TablePrefixKZF
        {
            get { return _strTablePrefixKZF; }
            set { _strTablePrefixKZF = value; }
        }


        /// <summary>
        /// Returns the timestamp of a table or sets the value
        /// </summary>
        public string Timestamp
        {
            get { return _strTimestamp; }
            set { _strTimestamp = value; }
        }

        /// <summary>
        /// Returns the actual month or sets the value
        /// </summary>
        public int Month
        {
            get { return _iMonth; }
            set { _iMonth = value; }
        }

        /// <summary>
        /// Returns the actual year or sets the value
        /// </summary>
        public int Year
        {
            get { return _iYear; }
            set { _iYear = value; }
        }

        /// <summary>
        /// Returns the templates folder or sets the value
        /// </summary>
        protected string TemplateDir
        {
            get { return this._templateDir; }
            set { this._templateDir = value; }
	    }

        /// <summary>
        /// Returns the data root folder or sets the value
        /// </summary>
        protected string DataRootDir
        {
            get { return this._dataRootDir; }
            set { this._dataRootDir = value; }
        }

        /// <summary>
        /// Returns the current query xml file name without path or sets the value
        /// </summary>
	    protected virtual string QueryXmlFileName
	    {
		    // QueryXmlFileName is virtual, so a derived class may build the name instead of
		    // storing it. The base getter only returns the backing field, which stays null until
		    // it is set.
		    get { return this._queryXmlFileName; }
		    set { this._queryXmlFileName = value; }
	    }

	    #endregion

	    #region Public Methods

        /// <summary>
        /// generates the XML file for the request to TORDEREL
        /// </summary>
        /// <param name="strBerater">the advisor number</param>
        /// <param name="strMandant">the client number</param>
        /// <param name="strQueryFile"></param>
        /// <param name="iAbrechnungsMonat">the settlement month</param>
        /// <param name="bCurrentYear">is in the current year</param>
        /// <param name="iAbrechnungsMonatVon">the settlement month</param>
        /// <param name="bCurrentYearVon">is in the current year</param>
        /// <param name="bSubsequentCalculation"></param>
        /// <param name="bDeleteResponseFileAfterImport"></param>
        /// <returns></returns>
        abstract public Result GenerateQueryXMLFile(string strBerater, string[] strMandant, out string strQueryFile, 
            int iAbrechnungsMonat, bool bCurrentYear, int iAbrechnungsMonatVon, bool bCurrentYearVon, bool bSubsequentCalculation
            , bool bDeleteResponseFileAfterImport
            );

        /// <summary>
        /// Saves the raw data from the import file to db
        /// </summary>
        /// <param name="rawData">the raw data to save</param>
        /// <returns>the amount of imported lines</returns>
        abstract public Result SaveData(byte[] rawData);

        /// <summary>
        /// Saves the raw data from the import file to db
        /// </summary>
        /// <param name="rawData">the raw data to save</param>
        /// <param name="bDeleteTable">whether or not the table should be cleared after turn</param>
        /// <returns>the amount of imported lines</returns>
        abstract public Result SaveData(byte[] rawData, bool bDeleteTable);

        /// <summary>
        /// Saves the raw data into the database
        /// </summary>
        public abstract Result SaveData(byte[] rawData, bool bDeleteTable, bool bUseBUH1Separator);

        /// <summary>
        /// Saves the dataset into the database
        /// </summary>
        public abstract Result SaveData(DataSet dsData);

	    #endregion

	    #region Protected Methods

        /// <summary>
        /// Deletes all old data from the db
        /// </summary>
        abstract protected void DeleteOldData();

        /// <summary>
        /// changes the request number in the IP_Xml file to the current id in the database
        /// </summary>
        /// <param name="currentQueryXml">the current IP_Xml file name</param>
        /// <param name="iCount">the number of queries for the current client</param>
        /// <returns>the result</returns>
        abstract protected Result CreateCurrentQueryXmlFile(out string currentQueryXml, int iCount);

    	/// <summary>
        /// Create the working directory for this request
    	/// </summary>
    	/// <param name="currentRequestResponseDir"></param>	
    	/// <returns></returns>
    	abstract protected Result CreateWorkingDirectory(string currentRequestResponseDir);

        /// <summary>
        /// Check the return procedures of the TORDEREL Recht3000
        /// </summary>
        /// <returns></returns>
        abstract public Result CheckNumberOfReceivedOrders();

	    #endregion
    }
}
