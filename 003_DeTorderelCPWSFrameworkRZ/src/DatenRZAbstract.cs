/*
 * Defines the common base for a computing-centre data exchange. Derived classes build the query
 * XML file for an advisor, a set of clients and a billing period, then store the returned raw
 * bytes or a DataSet in the database. The base holds no logic of its own. It carries the shared
 * state (database config and DBFunctions object, folder manager, advisor, client, billing month,
 * table names and prefixes, timestamp, month, year, template and data directories) as plain
 * properties that are filled before the abstract steps run. It also fixes the separator characters
 * and a Windows-1252 encoding for derived classes to use.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

using De.Torderel.CPWS.Framework.Utils;

namespace De.Torderel.CPWS.Framework.RZ
{
    public abstract class DatenRZAbstract
    {
        #region Abstrakte Methoden
        /// <summary>
        /// Marked obsolete in favour of GenerateQueryXMLFile, which takes exactly the same
        /// parameters, so a caller can switch by changing only the method name. Both hand back the
        /// query file through strQueryFile. The strMandant array lets one call cover several
        /// clients.
        /// </summary>
        [Obsolete("Use Method GenerateQueryXMLFile")]
        public abstract Result GetData(string strBerater, string[] strMandant, out string strQueryFile, int iAbrechnungsMonat, bool bCurrentYear, int iAbrechnungsMonatVon, bool bCurrentYearVon, bool bSubsequentCalculation, bool bDeleteResponseFileAfterImport);
        /// <summary>
        /// Each deriving class decides how the month values, the two year flags,
        /// bSubsequentCalculation and bDeleteResponseFileAfterImport are applied. The base fixes
        /// only the signature and that the outcome comes back as a Result.
        /// </summary>
        public abstract Result GenerateQueryXMLFile(string strBerater, string[] strMandant, out string strQueryFile, int iAbrechnungsMonat, bool bCurrentYear, int iAbrechnungsMonatVon, bool bCurrentYearVon, bool bSubsequentCalculation, bool bDeleteResponseFileAfterImport);

        /// <summary>
        /// Speichert die empfangenen Werte in der Datenbank
        /// </summary>
        /// <param name="rawData">Die Empfangenen Werte</param>
        public abstract Result SaveData(byte[] rawData);

        /// <summary>
        /// Speichert die empfangenen Werte in der Datenbank
        /// </summary>
        /// <param name="rawData">Die Empfangenen Werte</param>
        /// <param name="bDeleteTable">Soll die Tabelle geleert werden?</param>
        public abstract Result SaveData(byte[] rawData, bool bDeleteTable);

        /// <summary>
        /// Speichert die empfangenen Werte in der Datenbank
        /// </summary>
        /// <param name="rawData">Die Empfangenen Werte</param>
        /// <param name="bDeleteTable">Soll die Tabelle geleert werden?</param>
        /// <param name="bUseBUH1Separator">If true, set new RZ-BUH1-Separator, otherwise DatenRZ.First|Sec|ThirdSep.</param>
        public abstract Result SaveData(byte[] rawData, bool bDeleteTable, bool bUseBUH1Separator);

        /// <summary>
        /// Speichert die Daten. DataSet-Variante.
        /// </summary>
        /// <param name="dsData">Die zu speichernden Daten.</param>
        public abstract Result SaveData(DataSet dsData);
        #endregion

        #region Attribute
        /// <summary>
        /// The second, third and extra separators are compile-time constants with code points above
        /// 0x7F. They keep their value only when bytes are decoded with a single-byte code page
        /// such as the Windows-1252 encoding below. Decoding with UTF-8 would turn a lone byte in
        /// that range into a replacement character.
        /// </summary>
        protected const char _chSecondSep = (char)0xFA; //'ú'; //VDSD
        protected const char _chThirdSep = (char)0xFF; //'ÿ'; //VDSD
        /// <summary>
        /// Unlike the other separators, this one is static and not const. It can be reassigned at
        /// run time, and any change is seen by every instance and subclass at once.
        /// </summary>
        protected static char _chFirstSep = '?'; // default value; only for displaying the separator
        protected const char _chZusatzZeichen = (char)0xFD; //'ý'; //VDSD
        /// <summary>
        /// Exposes the third separator publicly, so outside code can split fields without deriving
        /// from this class. It always returns the same constant as _chThirdSep.
        /// </summary>
        public static char MALISep { get { return _chThirdSep; } }

        // Konfigurationsobjekt der DB
        private ConfigDBNet _myConfig;
        // DB-Objekt
        private DBFunctions _myDB;
        // Standard-SQL-Datenadapter (für Lohn, Auftragsbearbeitung)
        protected SqlDataAdapter _sdAdapter;
        // Daten aus der Tabelle
        protected DataSet _dsData;
        // Verzeichnisverwaltung
        private RzFolderMgr _rzFldMgr;
        /// <summary>
        /// Created once per instance. In .NET Framework the windows-1252 code page is available
        /// through GetEncoding without registering a provider. Each byte maps to exactly one char,
        /// which keeps the separator constants intact when raw data is turned into text.
        /// </summary>
        protected System.Text.Encoding _encWin1252 = System.Text.Encoding.GetEncoding("windows-1252");

        // Zeiten in Tagen, wann die Datein aus dem Arbeitsverzeichnis gelöscht werden sollen
        private int _iDaysToKeep = 30;

        // Berater
        private string _strBerater;
        // Mandant
        private string _strMandant;
        // Abrechnungsmonat
        private string _strAbrechnungsmonat;
        // Datenbank-Schema
        private string _strDBScheme;
        // Index
        private int _iIndex;
        // Tabellenname
        private string _strTableName;
        // Tabellennamen als Array
        private string[] _strTableNames;
        // Tabellenvorsilbe
        private string _strTablePrefix;

        // Tabellenname Kanzleiverfahren
        private string _strTableNameKZF;
        // Tabellenvorsilbe Kanzleiverfahren
        private string _strTablePrefixKZF;


        // Timestamp
        private string _strTimestamp;

        // Monat
        private int _iMonth;
        // Jahr
        private int _iYear;


        // Dir mit den Templates
        private string _templateDir;

        // Root-Dir mit den Daten
        private string _dataRootDir;

        // XML-Name
        private string _queryXmlFileName;
        #endregion //Attribute

        #region Hilfsklassen
        /// <summary>
        /// Describes one column: its name and, in bNeccessary, a required flag. As a struct it is
        /// copied on assignment. Changing a copy held in a local variable therefore leaves the
        /// element in an array or list unchanged.
        /// </summary>
        protected struct Spalten
        {
            public string strColName;
            public bool bNeccessary;
        }
        #endregion //Hilfsklassen

        #region Konstruktoren
        /// <summary>
        /// Konstruktor
        /// </summary>
        protected DatenRZAbstract()
        {
        }
        #endregion //Konstruktoren

        #region Abstrakte Methoden

        /// <summary>
        /// Abstract hook with no arguments. Which data it removes is defined entirely by each
        /// deriving class.
        /// </summary>
        protected abstract void DeleteOldData();

        /// <summary>
        /// Will generate the query file for the current version. This file has to be returned as reference and not as value.
        /// </summary>
        /// <param name="currentQueryXml">Undefined reference</param>
        /// <param name="iCount">The counter of retrieving the same request. Mostly 0 but if there are mistakes with the response count it should be increased.</param>
        /// <returns>Result set. If the xml file creation was successfully</returns>
        protected abstract Result CreateCurrentQueryXmlFile(out string currentQueryXml, int iCount);
        #endregion //Abstrakte Methoden

        #region Methoden
        /// <summary>
        /// Takes the request/response directory path and reports the outcome as a Result, like the
        /// other abstract steps.
        /// </summary>
        protected abstract Result CreateWorkingDirectory(string currentRequestResponseDir);
        /// <summary>
        /// Public and without arguments, so whatever it checks has to come from state already set
        /// on the instance.
        /// </summary>
        public abstract Result CheckNumberOfReceivedOrders();
        #endregion //Methoden

        #region Eigenschaften
        /// <summary>
        /// Property für die Konfig der DB
        /// </summary>
        public ConfigDBNet MyConfig
        {
            get
            {
                // Every property in this region is a plain field accessor without validation or
                // change notification. A value takes effect only when some method later reads it.
                return this._myConfig;
            }
            set
            {
                this._myConfig = value;
            }
        }

        /// <summary>
        /// Property für das DBFunctions-Objekt
        /// </summary>
        public DBFunctions MyDB
        {
            get
            {
                return this._myDB;
            }
            set
            {
                this._myDB = value;
            }
        }

        /// <summary>
        /// Property für das RZ_FolderMgr-Objekt
        /// </summary>
        public RzFolderMgr RzFldMgr
        {
            get
            {
                return this._rzFldMgr;
            }
            set
            {
                this._rzFldMgr = value;
            }
        }

        /// <summary>
        /// Days to keep
        /// </summary>
        public int DaysToKeep
        {
            // The default of 30 applies until the setter is used. The setter accepts any value,
            // including zero or negatives.
            get
            {
                return this._iDaysToKeep;
            }
            set
            {
                this._iDaysToKeep = value;
            }
        }

        /// <summary>
        /// Property für den Berater
        /// </summary>
        public string Berater
        {
            get
            {
                return this._strBerater;
            }
            set
            {
                this._strBerater = value;
            }
        }

        /// <summary>
        /// Property für den Mandanten
        /// </summary>
        public string Mandant
        {
            get
            {
                return this._strMandant;
            }
            set
            {
                this._strMandant = value;
            }
        }

        /// <summary>
        /// Property für den Abrechnungsmonat
        /// </summary>
        public string Abrechnungsmonat
        {
            get
            {
                return this._strAbrechnungsmonat;
            }
            set
            {
                this._strAbrechnungsmonat = value;
            }
        }
        /// <summary>
        /// Protected, unlike Berater and Mandant, so only deriving classes can set the database
        /// schema. It stays null until one does.
        /// </summary>
        protected string DBScheme
        {
            get
            {
                return this._strDBScheme;
            }
            set
            {
                this._strDBScheme = value;
            }
        }
        /// <summary>
        /// Property für das Array-Index
        /// </summary>
        public int Index
        {
            // Plain stored integer, zero by default. Nothing here checks it against the length of
            // TableNames.
            get
            {
                return this._iIndex;
            }
            set
            {
                this._iIndex = value;
            }
        }

        /// <summary>
        /// Property für den Tabellenname
        /// </summary>
        public string TableName
        {
            get
            {
                return this._strTableName;
            }
            set
            {
                this._strTableName = value;
            }
        }

        /// <summary>
        /// Property für die Tabellennamen
        /// </summary>
        public string[] TableNames
        {
            get
            {
                // Returns the stored array itself, not a copy. A caller that changes an element
                // changes what this instance sees.
                return this._strTableNames;
            }
            set
            {
                this._strTableNames = value;
            }
        }

        /// <summary>
        /// Property für den Tabellenname
        /// </summary>
        protected string TablePrefix
        {
            get
            {
                return this._strTablePrefix;
            }
            set
            {
                this._strTablePrefix = value;
            }
        }

        /// <summary>
        /// Property für den Tabellenname Kanzleiverfahren
        /// </summary>
        public string TableNameKZF
        {
            get
            {
                return this._strTableNameKZF;
            }
            set
            {
                this._strTableNameKZF = value;
            }
        }

        /// <summary>
        /// Property für den Tabellenname-Prefix Kanzleiverfahren
        /// </summary>
        protected string TablePrefixKZF
        {
            get
            {
                return this._strTablePrefixKZF;
            }
            set
            {
                this._strTablePrefixKZF = value;
            }
        }

        /// <summary>
        /// Property für den Importdatum (Timestamp)
        /// </summary>
        public string Timestamp
        {
            // Kept as a string, so no date format is enforced here.
            get
            {
                return this._strTimestamp;
            }
            set
            {
                this._strTimestamp = value;
            }
        }

        /// <summary>
        /// Property für den Monat
        /// </summary>
        public int Month
        {
            // Month and Year are separate from the string Abrechnungsmonat, and nothing here keeps
            // them in step. No range such as 1 to 12 is checked.
            get
            {
                return this._iMonth;
            }
            set
            {
                this._iMonth = value;
            }
        }

        /// <summary>
        /// Property für das Jahr
        /// </summary>
        public int Year
        {
            get
            {
                return this._iYear;
            }
            set
            {
                this._iYear = value;
            }
        }

        /// <summary>
        /// Property für die Template-Dir
        /// </summary>
        protected string TemplateDir
        {
            get
            {
                return this._templateDir;
            }
            set
            {
                this._templateDir = value;
            }
        }

        /// <summary>
        /// Property für die rootDir der Daten
        /// </summary>
        protected string DataRootDir
        {
            get
            {
                return this._dataRootDir;
            }
            set
            {
                this._dataRootDir = value;
            }
        }


        /// <summary>
        /// The only virtual property. A deriving class can compute the query file name in an
        /// override, and then _queryXmlFileName is bypassed.
        /// </summary>
        protected virtual string QueryXmlFileName
        {
            get
            {
                return this._queryXmlFileName;
            }
            set
            {
                this._queryXmlFileName = value;
            }
        }
        #endregion //Eigenschaften
    }
}
