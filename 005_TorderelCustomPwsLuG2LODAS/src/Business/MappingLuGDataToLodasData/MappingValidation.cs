/*
 * Checks five edited mapping tables (health insurers, wage types, net pay items, company pension
 * and other wage types) and gathers the problems it finds into one error text and one warning
 * text. ValidateMappingImport takes each grid's DataTable and passes it to its own validator.
 * AddToMessage then adds that validator's result under a section caption. Two checks ask the
 * repository for target numbers already stored for the opposite wage-type mapping, so the two
 * kinds of wage type cannot share a target number. The small Check helpers hold the shared rules
 * for nulls, ranges, digit counts, uniqueness and overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using Torderel.Custom.Pws.LuG2LODAS.Presentation.UserControls;


namespace Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData
{
    public class MappingValidation
    {
	    /// <summary>
	    /// Ends every message line and separates the section blocks that AddToMessage builds.
	    /// </summary>
	    private const string CRLF = "\r\n";
	    /// <summary>
	    /// Used only by the two cross-table checks, which read stored target numbers with a
	    /// single-column query.
	    /// </summary>
	    private readonly LuGToLodasDbRepository _luGToLodasDbRepository;

        /// <summary>
        /// An inclusive or exclusive bound pair. It is used for value ranges and also for
        /// digit-count ranges.
        /// </summary>
        private struct IntegerRange
        {
            public readonly int MinValue;
            public readonly int MaxValue;

            public IntegerRange(int minValue, int maxValue)
            {
                MinValue = minValue;
                MaxValue = maxValue;
            }
        }

        /// <summary>
        /// Source wage-type numbers whose rows are left out of the strict uniqueness check in
        /// ValidateLohnarten; duplicates among these rows only raise a warning.
        /// </summary>
        private static readonly IList<int> LA_NUMBER_NOT_UNIQUE = new List<int> {3000, 3010, 3020, 3030, 3040, 3050, 3060, 3090, 4700, 4710, 4720, 4730, 4750, 4760, 4770, 4780, 4790, 4800, 4810, 4820, 4830, 4840, 4850, 4860, 4870, 4880, 4890, 5900, 9801, 9820};
        /// <summary>
        /// The same exemption for net pay items in ValidateNBA.
        /// </summary>
        private static readonly IList<int> NB_NA_NUMBER_NOT_UNIQUE = new List<int> { 9840, 9841 };

        public MappingValidation(LuGToLodasDbRepository luGToLodasDbRepository)
		{
			_luGToLodasDbRepository = luGToLodasDbRepository;
        }

		/// <summary>
		/// The caller must check both texts; an empty text means nothing was found. Sections run in
		/// a fixed order, so the messages always appear in that order.
		/// </summary>
		public void ValidateMappingImport(out string errorMessage, out string warningMessage, UCDataGridView kkGridControl, UCDataGridView laGridControl, UCDataGridView nbaGridControl, 
			UCDataGridView bavGridControl, UCDataGridView laSonstigeGridControl)
		{
			warningMessage = string.Empty;
			errorMessage = string.Empty;

			try
			{
				string kkErrorMessage;
				string laErrorMessage;
				string laWarningMessage;
				string nbaErrorMessage;
				string nbaWarningMessage;
				string bavErrorMessage;
				string laSonstigeErrorMessage;
				

				// If the grid is not bound to a DataTable, the `as` cast gives null, and the
				// validator then skips the section without reporting anything.
				var kkDt = kkGridControl.DataSource as DataTable;
				ValidateKrankenkassen(kkDt, out kkErrorMessage);
				AddToMessage(ref errorMessage, "[Krankenkassen]", kkErrorMessage);

				var laDt = laGridControl.DataSource as DataTable;
				ValidateLohnarten(laDt, out laErrorMessage, out laWarningMessage);
				AddToMessage(ref errorMessage, "[Lohnarten]", laErrorMessage);
				AddToMessage(ref warningMessage, "[Lohnarten]", laWarningMessage);

				var nbaDt = nbaGridControl.DataSource as DataTable;
				ValidateNBA(nbaDt, out nbaErrorMessage, out nbaWarningMessage);
				AddToMessage(ref errorMessage, "[Nettobezüge & -abzüge]", nbaErrorMessage);
				AddToMessage(ref warningMessage, "[Nettobezüge & -abzüge]", nbaWarningMessage);

				var bavDt = bavGridControl.DataSource as DataTable;
				ValidateBAV(bavDt, out bavErrorMessage);
				AddToMessage(ref errorMessage, "[Betriebliche Altervorsorge]", bavErrorMessage);
				
                var laSonstigeDt = laSonstigeGridControl.DataSource as DataTable;
				ValidateSonstigeLohnarten(laSonstigeDt, out laSonstigeErrorMessage);
				AddToMessage(ref errorMessage, "[Sonstige Lohnarten]", laSonstigeErrorMessage);
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FrmMapping.CheckDoubleValue(...) failed : " + ex.Message);
				errorMessage = ex.Message;
			}
		}

		/// <summary>
		/// Returns true as soon as one row has a non-DBNull value in the given column. It returns
		/// false for an empty table, a column with nothing but DBNull, or any failure, which is
		/// logged.
		/// </summary>
		public bool CheckValueExist(DataGridView gridControl, int columnIndex)
		{
			try
			{
				var dataSource = (DataTable) gridControl.DataSource;

				for (int i = 0; i < dataSource.Rows.Count; i++)
				{
					object item = dataSource.Rows[i].ItemArray[columnIndex];

					if (item != DBNull.Value)
					{
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FrmMapping.CheckDoubleValue() failed : " + ex.Message);
			}

			return false;
		}

		/// <summary>
		/// Inclusive by default, and every caller here uses that default. With the range 9000–9999,
		/// the value 9000 passes inclusively but would fail in exclusive mode.
		/// </summary>
		private bool CheckIsNumberBetweenRange(IntegerRange integerRange, int value, bool inclusive = true)
        {
            if (inclusive)
            {
                return value >= integerRange.MinValue && value <= integerRange.MaxValue;
            }

            return value > integerRange.MinValue && value < integerRange.MaxValue;
        }

        /// <summary>
        /// Counts the characters of the decimal string: 120 gives "120", which is 3 characters and
        /// fits the range (3,3); 42 gives 2 characters and fails.
        /// </summary>
        private bool CheckIsNumberOfDigitsBetweenRange(IntegerRange range, int value)
        {
            var numberOfDigits = value.ToString().Length;
            return numberOfDigits >= range.MinValue && numberOfDigits <= range.MaxValue;
        }

        private bool CheckHasDbNullValues(DataTable dt, string columnName)
        {
            return dt.AsEnumerable().Any(r => r.IsNull(columnName));
        }
        
        /// <summary>
        /// Reports whether the lists share a value. With ignoreEmptyValues, shared empty strings do
        /// not count, and a first list made only of empty values never counts as a clash. Example:
        /// ["12",""] and ["","12"] intersect to ["12",""], so the result is true. ["",""] and [""]
        /// give false.
        /// </summary>
        private bool CheckValuesExistsInList(IList<string> firstList, IList<string> secondList, bool ignoreEmptyValues = true)
        {
			var intersect = firstList.Intersect(secondList).ToList();

            if (ignoreEmptyValues)
            {
                if (firstList.Any(l => !string.IsNullOrEmpty(l)))
                {
                    return intersect.Any(l => !string.IsNullOrEmpty(l));
                }

                return false;
            }

            return intersect.Any();
        }

        /// <summary>
        /// Returns false if any value occurs more than once. With ignoreEmptyValues, repeated empty
        /// strings are allowed, so ["5","",""] counts as unique and ["5","5"] does not.
        /// </summary>
        private bool CheckUniquenessInList(IList<string> list, bool ignoreEmptyValues = true)
        {
            if (ignoreEmptyValues)
            {
                return !list.GroupBy(la => la).Any(l => l.Count() > 1 && !string.IsNullOrEmpty(l.Key));
            }

            return !list.GroupBy(la => la).Any(l => l.Count() > 1);
        }

        /// <summary>
        /// Adds nothing for an empty message, so a caption appears only above a section that has
        /// findings.
        /// </summary>
        private void AddToMessage(ref string sourceMessage, string caption, string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                sourceMessage += CRLF + caption + CRLF + message + CRLF;
            }
        }

        private void ValidateKrankenkassen(DataTable krankenkassenDt, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (krankenkassenDt != null)
            {
                // Missing target numbers are reported once here. They are then left out of the
                // duplicate check below, so they are not also counted as duplicates.
                if (this.CheckHasDbNullValues(krankenkassenDt, "KK-Nr. LODAS"))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1018") + CRLF;
                }

                var newValues = krankenkassenDt.AsEnumerable().Where(r => !r.IsNull("KK-Nr. LODAS")).Select(r => r["KK-Nr. LODAS"].ToString()).ToList();
                if (!this.CheckUniquenessInList(newValues))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1017") + CRLF;
                }
            }
        }

        private void ValidateLohnarten(DataTable lohnartenDt, out string errorMessage, out string warningMessage)
        {
            errorMessage = string.Empty;
            warningMessage = string.Empty;
            if (lohnartenDt != null)
            {
                if (this.CheckHasDbNullValues(lohnartenDt, "LA-Nr. LODAS"))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1013") + CRLF;
                }
             
				// Each check adds its own line. A table can report missing numbers, bad digit
				// counts and clashes all in one pass.
				if (this.CheckHasDbNullValues(lohnartenDt, "Stammlohnart"))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1012") + CRLF;
                }
                
                var newValuesInt = lohnartenDt.AsEnumerable().Where(r => !r.IsNull("Stammlohnart")).Select(r => (int)r["Stammlohnart"]).ToList();
                // Every source number must have exactly three digits. The loop stops at the first
                // failure, so message 1011 appears at most once.
                foreach (var newValueInt in newValuesInt)
                {
                    var range = new IntegerRange(3, 3);
                    if (!this.CheckIsNumberOfDigitsBetweenRange(range, newValueInt))
                    {
                        errorMessage += XmlErrorMessageTranslator.GetMessageValue("1011") + CRLF;
                        break;
                    }
                }

                var newValues = lohnartenDt.AsEnumerable().Where(r => !r.IsNull("LA-Nr. LODAS")).Select(r => r["LA-Nr. LODAS"].ToString()).ToList();
                
                // Target numbers already stored for the other wage types must not be reused here.
                var laMappingDbValues =_luGToLodasDbRepository.GetResultColumn("SELECT LodasLANummer FROM TORDEREL.LuG_map_LAsonstige").ToList();
				if (this.CheckValuesExistsInList(newValues, laMappingDbValues))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1015") + CRLF;
                }

                // DBNull target numbers become empty strings through ToString, and
                // CheckUniquenessInList then ignores them. Missing values were already reported by
                // message 1013.
                var firstKeyFigureLANumbers = lohnartenDt.AsEnumerable().Where(r => !LA_NUMBER_NOT_UNIQUE.Contains((int)r["LA.-Nr"])).Select(r => r["LA-Nr. LODAS"].ToString()).ToList();
                
				if (!this.CheckUniquenessInList(firstKeyFigureLANumbers))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1014") + CRLF;
					// A strict duplicate ends the validation, so none of the warning checks below
					// run.
					return;
                }

                var secondKeyFigureLANumbers = lohnartenDt.AsEnumerable().Where(r => LA_NUMBER_NOT_UNIQUE.Contains((int)r["LA.-Nr"])).Select(r => r["LA-Nr. LODAS"].ToString()).ToList();
				// An exempt row that reuses a number from a non-exempt row gives a warning, not an
				// error. The return keeps warning 1016 from being added a second time.
				if (this.CheckValuesExistsInList(secondKeyFigureLANumbers, firstKeyFigureLANumbers))
				{
					warningMessage += XmlErrorMessageTranslator.GetMessageValue("1016") + CRLF;
					return;
				}
				
                if (!this.CheckUniquenessInList(secondKeyFigureLANumbers))
                {
					warningMessage += XmlErrorMessageTranslator.GetMessageValue("1016") + CRLF;
                }
            }
        }

        private void ValidateNBA(DataTable nbaDt, out string errorMessage, out string warningMessage)
        {
			warningMessage = string.Empty;
            errorMessage = string.Empty;
            var fieldname = "Nr. LODAS";
            if (nbaDt != null)
            {
                // Unlike the wage-type checks, a missing number does not stop the sections that
                // follow, so the later checks still run on the same table.
                if (CheckHasDbNullValues(nbaDt, fieldname))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1009") + CRLF;
                }

                var firstKeyFigureLANumbers = nbaDt.AsEnumerable().Where(r => !NB_NA_NUMBER_NOT_UNIQUE.Contains((int)r["NB/NA-Nummer"])).Select(r => r[fieldname].ToString()).ToList();
                
				if (!CheckUniquenessInList(firstKeyFigureLANumbers))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1007") + CRLF;
                }

                var secondKeyFigureLANumbers = nbaDt.AsEnumerable().Where(r => NB_NA_NUMBER_NOT_UNIQUE.Contains((int)r["NB/NA-Nummer"])).Select(r => r[fieldname].ToString()).ToList();
                // Both branches give the same warning. The else makes sure it appears at most
                // once.
                if (this.CheckValuesExistsInList(secondKeyFigureLANumbers, firstKeyFigureLANumbers))
                {
                    warningMessage += XmlErrorMessageTranslator.GetMessageValue("1010") + CRLF;
                }
				else if (!this.CheckUniquenessInList(secondKeyFigureLANumbers))
                {
                    warningMessage += XmlErrorMessageTranslator.GetMessageValue("1010") + CRLF;
                }
                
				// Target numbers must lie in 9000–9999 inclusive. The loop stops at the first
				// value outside that range, so message 1008 appears only once.
				var newValuesInt = nbaDt.AsEnumerable().Where(r => !r.IsNull(fieldname)).Select(r => (int)r[fieldname]).ToList();
                foreach (var newValueInt in newValuesInt)
                {
                    var range = new IntegerRange(9000, 9999);
                    if (!this.CheckIsNumberBetweenRange(range, newValueInt))
                    {
                        errorMessage += XmlErrorMessageTranslator.GetMessageValue("1008") + CRLF;
                        break;
                    }
                }
            }
        }

        private void ValidateBAV(DataTable bavDt, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (bavDt != null)
            {
                var fieldName = "Nettoabzug LODAS";
                if (this.CheckHasDbNullValues(bavDt, fieldName))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1006") + CRLF;
                }

                // The pension target number must lie in 9000–9899 inclusive. For example, 9900
                // fails here even though ValidateNBA would accept it.
                var newValuesInt = bavDt.AsEnumerable().Where(r => !r.IsNull(fieldName)).Select(r => (int)r[fieldName]).ToList();
                foreach (var newValueInt in newValuesInt)
                {
                    var range = new IntegerRange(9000, 9899);
                    if (!this.CheckIsNumberBetweenRange(range, newValueInt))
                    {
                        errorMessage += XmlErrorMessageTranslator.GetMessageValue("1004") + CRLF;
                        break;
                    }
                }
            }
        }

        private void ValidateSonstigeLohnarten(DataTable sonstigeLaDt, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (sonstigeLaDt != null)
            {
                if (this.CheckHasDbNullValues(sonstigeLaDt, "LA- Nr. LODAS"))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1001") + CRLF;
                }

                // This is the reverse of the check in ValidateLohnarten: target numbers already
                // stored for the wage-type mapping must not be reused here.
                var laMappingDbValues = _luGToLodasDbRepository.GetResultColumn("SELECT LodasLANummer FROM TORDEREL.LuG_map_LA").ToList();
                // Null rows are kept here as empty strings, and both checks below skip empty
                // values, so the only report for a missing number is message 1001.
                var newValues = sonstigeLaDt.AsEnumerable().Select(r => r["LA- Nr. LODAS"].ToString()).ToList();
				if (this.CheckValuesExistsInList(newValues, laMappingDbValues))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1003") + CRLF;
                }

                if (!this.CheckUniquenessInList(newValues))
                {
                    errorMessage += XmlErrorMessageTranslator.GetMessageValue("1002") + CRLF;
                }
            }
        }
    }
}
