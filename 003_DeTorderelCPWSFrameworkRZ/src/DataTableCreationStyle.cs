/*
 * Holds process-wide settings for building data tables. A single lazily created instance exposes
 * the column style and the column names used for advisor and client.
 */
using De.Torderel.CPWS.Framework.RZ.Enums;
namespace De.Torderel.CPWS.Framework.RZ
{
    public class DataTableCreationStyle
    {
        private static DataTableCreationStyle _instance;
        public static DataTableCreationStyle instance
        {
            get
            {
                // Created on first access. Later reads return the same object, so changes to its
                // public fields reach every caller.
                if (_instance == null)
                {
                    _instance = new DataTableCreationStyle();
                }
                return _instance;
            }
        }

        public DataTableColumnStyle dtColumnStyle = DataTableColumnStyle.USE_FIELDNAME;

        public string columnNameBerater = "Berater";
        
        public string columnNameMandant = "Mandant";

        private DataTableCreationStyle()
        {

        }
    }
}
