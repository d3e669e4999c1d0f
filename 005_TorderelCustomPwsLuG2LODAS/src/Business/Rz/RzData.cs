/*
 * Sets up the framework's data-centre query object for this module: a fixed table and schema,
 * template and data folders taken from the configuration, and a call to DeleteOldData on every
 * construction.
 */
using De.Torderel.CPWS.Framework.RZ;
using De.Torderel.CPWS.Framework.RZ.DatenRZ;
using De.Torderel.CPWS.Framework.RZ.Enums;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Logging;

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Rz
{
    public class RzData : DatenRZ
    {
        public RzData(ConfigDBNet myKonfig, DBFunctions myDB)
        {
            TableName = "RZ_Mandantenuebersicht";
            DBScheme = "TORDEREL";
            MyConfig = myKonfig;
            MyDB = myDB;
            TemplateDir = MyConfig.KonfigDir + "\\RzQuery";
            DataRootDir = MyConfig.CurrentActiveDataDir + "\\RZDaten";
            Berater = "Berater";
            Mandant = "Mandant";

            this.DeleteOldData();
        }

        /// <summary>
        /// Write-only; passes the template file name on to QueryXmlFileName.
        /// </summary>
        public string MyQueryXmlFileName
        {
            set
            {
                QueryXmlFileName = value;
            }
        }

        /// <summary>
        /// Set by the polling driver: 1 when the data centre answered in time, 0 after a timeout.
        /// </summary>
        public int Abfragezustand;
    }
}
