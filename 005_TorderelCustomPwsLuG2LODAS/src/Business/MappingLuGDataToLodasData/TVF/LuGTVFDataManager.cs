/*
 * Fills staging tables in the work database by running one table-valued function per table in a
 * source database, whose location is given by the path passed in. The constructor builds a fixed
 * map from each staging table to a function name plus its parameter list, reading the adviser,
 * client and date range from the metadata once. InsertLuGDataToL2LDb then walks that map, turns
 * each parameter list into an argument string and runs an insert-select on the work database's
 * shared connection. Each entry succeeds or fails on its own: empty results and errors are logged
 * and the loop moves on, so one failed table never stops the rest.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData.TVF
{
    using De.Torderel.CPWS.Framework.Utils.DB;
    using De.Torderel.CPWS.Framework.Utils.Logging;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;

    public class LuGTVFDataManager
    {
        private readonly MetaData _metaData;
        /// <summary>
        /// Used in square brackets as the first part of a three-part name, so it names the database
        /// that holds the functions rather than the work database.
        /// </summary>
        private readonly string _lugPath;
        /// <summary>
        /// Key is the staging table that receives rows; value is the function that supplies them.
        /// Keys must be unique, because a duplicate key in the initializer throws ArgumentException
        /// when the constructor runs.
        /// </summary>
        private readonly Dictionary<string, TableValuedFunction> _tvfDictionary;
        /// <summary>
        /// Taken from Common.AppWorkDb; its connection is the one every insert runs on.
        /// </summary>
        private readonly DBFunctions _lugToLodasDb;

        public LuGTVFDataManager(MetaData metaData, string lugPath)
        {
            _metaData = metaData;
            _lugPath = lugPath;
            _lugToLodasDb = Common.AppWorkDb;

            // These values are copied into the map once, so later changes to these metadata fields
            // do not reach the inserts. Only the flag checked in InsertLuGDataToL2LDb is read from
            // the metadata later.
            var berater = metaData.BeraterLuG;
            var mandant = metaData.MandantLuG;
            var toDate = metaData.DateTo;
            var fromDate = metaData.DateFrom;
            
            // The constructor chosen for each entry decides the arguments: adviser and client
            // only, those plus the end date, or those plus both dates. Each function must accept
            // exactly that many arguments, because the SQL passes every parameter in the list and
            // nothing else.
            _tvfDictionary = new Dictionary<string, TableValuedFunction>
            {
                {"TORDEREL.TBL_TMP_MDT_ABTEILUNG", new TableValuedFunction("TORDEREL.L2L_MDT_ABTEILUNG", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_ADR_DATEN", new TableValuedFunction("TORDEREL.L2L_MDT_ADR_DATEN", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_ANOBEMERKUNG", new TableValuedFunction("TORDEREL.L2L_MDT_ANOBEMERKUNG", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_ARBEITSZEIT_SONST", new TableValuedFunction("TORDEREL.L2L_MDT_ARBEITSZEIT_SONST", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_AZK", new TableValuedFunction("TORDEREL.L2L_MDT_AZK", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_BANKVERBINDUNG", new TableValuedFunction("TORDEREL.L2L_MDT_BANKVERBINDUNG", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_BETRIEBSSTAETTE", new TableValuedFunction("TORDEREL.L2L_MDT_BETRIEBSSTAETTE", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_BNW", new TableValuedFunction("TORDEREL.L2L_MDT_BNW", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_BNW_Differenz", new TableValuedFunction("TORDEREL.L2L_MDT_BNW_Differenz", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_FIBU_KONTEN_BASIS", new TableValuedFunction("TORDEREL.L2L_MDT_FIBU_KONTEN_BASIS", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_FIBU_SONSTKONTEN", new TableValuedFunction("TORDEREL.L2L_MDT_SONSTKOSTEN", berater, mandant)},
                {"TORDEREL.TBL_TMP_MDT_FIBUKONTO", new TableValuedFunction("TORDEREL.L2L_MDT_FIBUKONTO", berater, mandant) },
                {"TORDEREL.TBL_TMP_MDT_FIBULOHNART", new TableValuedFunction("TORDEREL.L2L_MDT_FIBULOHNART", berater, mandant)},
                {"TORDEREL.TBL_TMP_MDT_FIRMENWAGEN", new TableValuedFunction("TORDEREL.L2L_MDT_FIRMENWAGEN", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_KOSTENSTELLE", new TableValuedFunction("TORDEREL.L2L_MDT_KOSTENSTELLE", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_KOSTENTRAEGER", new TableValuedFunction("TORDEREL.L2L_MDT_KOSTENTRAEGER", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_KRANKENKASSE_GESAMT", new TableValuedFunction("TORDEREL.L2L_MDT_KRANKENKASSE_GESAMT", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_KRANKENKASSE_VB", new TableValuedFunction("TORDEREL.L2L_MDT_KRANKENKASSE_VB", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_KRANKENKASSE_VW", new TableValuedFunction("TORDEREL.L2L_MDT_KRANKENKASSE_VW", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_LOHNSTEUERBESCHEINIGUNG", new TableValuedFunction("TORDEREL.L2L_MDT_LOHNSTEUERBESCHEINIGUNG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM", new TableValuedFunction("TORDEREL.L2L_MDT_LST_ANMELDEZEITRAUM", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_MDT_LST_ANMELDUNG", new TableValuedFunction("TORDEREL.L2L_MDT_LST_ANMELDUNG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_MDT_LST_MITARBEITER_ANZAHL", new TableValuedFunction("TORDEREL.L2L_MDT_LST_MITARBEITER_ANZAHL", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_STEUER", new TableValuedFunction("TORDEREL.L2L_MDT_STEUER", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_SV", new TableValuedFunction("TORDEREL.L2L_MDT_SV", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_UMLAGE", new TableValuedFunction("TORDEREL.L2L_MDT_UMLAGE", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_UNFALLVERSICHERUNG", new TableValuedFunction("TORDEREL.L2L_MDT_UNFALLVERSICHERUNG", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_MDT_Bank_Zahlungsarten", new TableValuedFunction("TORDEREL.L2L_MDT_ZAHLUNGSARTEN", berater, mandant)},
                {"TORDEREL.TBL_TMP_MDT_ZAHLUNGSERSTELLUNG", new TableValuedFunction("TORDEREL.L2L_MDT_ZAHLUNGSERSTELLUNG", berater, mandant, toDate) },

                {"TORDEREL.TBL_TMP_PSD_ALTERSTEILZEIT", new TableValuedFunction("TORDEREL.L2L_PSD_ALTERSTEILZEIT", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_ANOREGISTRIERUNG", new TableValuedFunction("TORDEREL.L2L_PSD_ANOREGISTRIERUNG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_ARBEITSZEIT_REGELM", new TableValuedFunction("TORDEREL.L2L_PSD_ARBEITSZEIT_REGELM", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_AZK_MONATSWERTE", new TableValuedFunction("TORDEREL.L2L_PSD_AZK_MONATSWERTE", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_AZK_SALDOVORTRAEGE", new TableValuedFunction("TORDEREL.L2L_PSD_AZK_SALDOVORTRAEGE", berater, mandant, toDate) },
                {"TORDEREL.TBL_TMP_PSD_BAV_DV", new TableValuedFunction("TORDEREL.L2L_PSD_BAV_DV", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_BAV_DZ", new TableValuedFunction("TORDEREL.L2L_PSD_BAV_DZ", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_BAV_PF", new TableValuedFunction("TORDEREL.L2L_PSD_BAV_PF", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_BAV_PK", new TableValuedFunction("TORDEREL.L2L_PSD_BAV_PK", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_BAV_UK", new TableValuedFunction("TORDEREL.L2L_PSD_BAV_UK", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_BAV_VertrUebergreifend", new TableValuedFunction("TORDEREL.L2L_PSD_BAV_VertrUebergreifend", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_DARLEHEN", new TableValuedFunction("TORDEREL.L2L_PSD_DARLEHEN", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_FB", new TableValuedFunction("TORDEREL.L2L_PSD_ENTLOHNUNG_FB", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_NETTO", new TableValuedFunction("TORDEREL.L2L_PSD_ENTLOHNUNG_NETTO", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_STD_LOHN", new TableValuedFunction("TORDEREL.L2L_PSD_ENTLOHNUNG_STD_LOHN", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_FIRMENWAGEN", new TableValuedFunction("TORDEREL.L2L_PSD_FIRMENWAGEN", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_FREIBETRAG", new TableValuedFunction("TORDEREL.L2L_PSD_FREIBETRAG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_INDIVIDUELLEFELDER", new TableValuedFunction("TORDEREL.L2L_PSD_INDIVIDUELLEFELDER", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_KSTELLEN_VERTEIL", new TableValuedFunction("TORDEREL.L2L_PSD_KSTELLEN_VERTEIL", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_KINDERVERWALTUNG", new TableValuedFunction("TORDEREL.L2L_PSD_KINDERVERWALTUNG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_KURZARBEIT", new TableValuedFunction("TORDEREL.L2L_PSD_KURZARBEIT", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_BAV", new TableValuedFunction("TORDEREL.L2L_PSD_LK_BAV", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_ALTERSVORSORGE", new TableValuedFunction("TORDEREL.L2L_PSD_LK_ALTERSVORSORGE", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_KUG_WAG", new TableValuedFunction("TORDEREL.L2L_PSD_LK_KUG_WAG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_BRUTTO_NETTO_VWL", new TableValuedFunction("TORDEREL.L2L_PSD_LK_BRUTTO_NETTO_VWL", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_SOZIALVERS", new TableValuedFunction("TORDEREL.L2L_PSD_LK_SOZIALVERS", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_SOZIALVERS_VW", new TableValuedFunction("TORDEREL.L2L_PSD_LK_SOZIALVERS_VW", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_STEUER_BESCHEINIGUNGEN", new TableValuedFunction("TORDEREL.L2L_PSD_LK_STEUER_BESCHEINIGUNGEN", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_STEUER_LST", new TableValuedFunction("TORDEREL.L2L_PSD_LK_STEUER_LST", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_STEUER_PAUSCHAL", new TableValuedFunction("TORDEREL.L2L_PSD_LK_STEUER_PAUSCHAL", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_SV_FRW_SV_WERTE", new TableValuedFunction("TORDEREL.L2L_PSD_LK_SV_FRW_SV_WERTE", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_LK_SV_PRIV_SV_WERTE", new TableValuedFunction("TORDEREL.L2L_PSD_LK_SV_PRIV_SV_WERTE", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_MA_BANK", new TableValuedFunction("TORDEREL.L2L_PSD_MA_BANK", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_MEHRFACHBESCHAEFTIGUNG", new TableValuedFunction("TORDEREL.L2L_PSD_MEHRFACHBESCHAEFTIGUNG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_MITARBEITER", new TableValuedFunction("TORDEREL.L2L_PSD_MITARBEITER", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_PFAENDUNG", new TableValuedFunction("TORDEREL.L2L_PSD_PFAENDUNG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_PRIV_VERSICHERUNG", new TableValuedFunction("TORDEREL.L2L_PSD_PRIV_VERSICHERUNG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_SBA", new TableValuedFunction("TORDEREL.L2L_PSD_SBA", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_SOZIALVERSICHERUNG", new TableValuedFunction("TORDEREL.L2L_PSD_SOZIALVERSICHERUNG", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_STEUER", new TableValuedFunction("TORDEREL.L2L_PSD_STEUER", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_STEUER_NSF", new TableValuedFunction("TORDEREL.L2L_PSD_STEUER_NSF", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_STEUER_PAUSCHAL", new TableValuedFunction("TORDEREL.L2L_PSD_STEUER_PAUSCHAL", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_SV_VERSBEZ", new TableValuedFunction("TORDEREL.L2L_PSD_SV_VERSBEZ", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_TAETIGKEIT", new TableValuedFunction("TORDEREL.L2L_PSD_TAETIGKEIT", berater, mandant, toDate, fromDate) },
                {"TORDEREL.TBL_TMP_PSD_VERMOEGENSBILDUNG", new TableValuedFunction("TORDEREL.L2L_PSD_VERMOEGENSBILDUNG", berater, mandant, toDate, fromDate) },

                {"TORDEREL.TBL_TMP_PSD_MUTTERSCHUTZ", new TableValuedFunction("TORDEREL.L2L_PSD_MUTTERSCHUTZ", berater, mandant, toDate, fromDate) }
            };
        }
        
        /// <summary>
        /// Runs one insert-select per map entry and returns nothing, so the outcome of each step
        /// shows only in the log. The connection must already be open, because ExecuteNonQuery is
        /// called without opening it; if it is closed, every step throws and is logged.
        /// </summary>
        public void InsertLuGDataToL2LDb()
        {
            foreach (var tableValuedFunction in _tvfDictionary)
            {
                // The staging table checked here is filled only when the metadata flag is true.
                // When it is false, the entry is skipped without a log line and no rows are
                // inserted into that table.
                if (tableValuedFunction.Key == "TORDEREL.TBL_TMP_MDT_LST_ANMELDUNG"
                    && _metaData.LSTDataToLODAS == false)
                {
                    continue;
                }
                
                // For example, an entry built with both dates yields
                // @FromDate,@ToDate,@Berater,@Mandant.
                var sqlParametersString = GetSqlParametersString(tableValuedFunction.Value.SqlParameterList);

                // The function is called with parameter names as arguments, and their values come
                // from the same SqlParameter objects added below. With a path of SourceDb the text
                // reads insert Staging select * from
                // [SourceDb].Schema.Fn(@ToDate,@Berater,@Mandant). select * requires the
                // function's columns to match the staging table's columns in count and order; a
                // mismatch makes that step fail and be logged.
                var commandString = $@"insert {tableValuedFunction.Key} select * 
                              from [{_lugPath}].{tableValuedFunction.Value.Name}({sqlParametersString})";
                
                // The command is disposed after each entry, but disposing it does not close the
                // connection, which the work database object owns and which serves the next entry.
                using (var command = new SqlCommand(commandString, _lugToLodasDb.Connection.Connection))
                {
                    // The parameters are added inside the try, so an error while adding them is
                    // logged like a failed query.
                    try
                    {
                        command.Parameters.AddRange(tableValuedFunction.Value.SqlParameterList.ToArray());
                        
                        // ExecuteNonQuery returns the number of rows inserted. Zero means the
                        // function gave no rows for this adviser, client and period, which is
                        // logged but not treated as an error.
                        if (command.ExecuteNonQuery() == 0)
                            LoggingService.Log(LogLevelEnum.Information, "Die SQL Query liefert keine Ergebnisse: " + commandString);
                    }
                    catch (Exception e)
                    {
                        // This is logged at Information level, the same as the empty case. The
                        // exception is not rethrown, so a caller cannot tell from this method that
                        // any step failed.
                        LoggingService.Log(LogLevelEnum.Information, "Die SQL Query liefert einen Fehler: " + commandString);
                        LoggingService.Log(LogLevelEnum.Information, e.Message);
                        //Continue with next TVF
                    }
                }
            }
        }

        /// <summary>
        /// Joins the parameters with commas. SqlParameter.ToString returns ParameterName, so the
        /// result lists names, not values. Function arguments in SQL are positional, so the order
        /// set in each TableValuedFunction constructor must match the function's declared parameter
        /// order, whatever the names are. An empty list yields an empty string, which gives a call
        /// with empty parentheses.
        /// </summary>
        private string GetSqlParametersString(List<SqlParameter> sqlParameters)
        {
            var sqlParametersString = string.Empty;

            for (int currentIndex = 0; currentIndex < sqlParameters.Count; currentIndex++)
            {
                var sqlParameter = sqlParameters[currentIndex];
                sqlParametersString += sqlParameter;

                // A comma follows every item but the last; with a single parameter none is added,
                // giving just @Berater.
                if(currentIndex != sqlParameters.Count -1)
                {
                    sqlParametersString += ",";
                }
            }

            return sqlParametersString;
        }
    }
}
