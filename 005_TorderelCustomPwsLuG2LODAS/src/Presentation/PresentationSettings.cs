/*
 * Fixed values of the main form: the progress bar positions of the backup import (rising within
 * 0-100 in the order the steps run) and the codes that the hint query (erstelle_Hinweismeldung)
 * returns for a client's backup date and LuG version.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Presentation
{
    public static class PresentationSettings
    {
        public enum ProgressBarManagement
        {
            EksecutionStart = 5,
            UnzipStart = 15,
            DbShuttleFileWrittenToDb = 60,
            OpSucceededInstitutionDataManager = 75,
            InstitutionsDataManagerUpdated = 90,
            MdtUepTableUpdated = 100
        }

        public enum SicherungsdatumMeldung
        {
            Initial = 0,
            SicherungVorhanden = 1,
            KeineSicherungVorhanden = 2
        }

        public enum SicherungVersionMeldung
        {
            KeineLuGVersionVorhanden = 0,
            LuGVersionVorhanden = 1
        }
    }

    /// <summary>
    /// Grid columns with their own key rules: the date column (month/year) and a column that
    /// takes no typing.
    /// </summary>
    public enum ColumnIndex
    {
        Datum = 5,
        Inventurmonat = 6
    }
}
