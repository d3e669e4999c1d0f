/*
 * Wraps an order definition, turns it into the fixed-format strings sent to the data centre, and
 * then holds what comes back. Most properties pass straight through to the definition, so every
 * holder of that definition sees the same values and the same field dictionary. The DALM command
 * lists each field's code, while QueryCommand emits labelled slots I01 to I11, both joined by
 * RzDelimiter. BuildResponseDataTable creates one typed column per field.
 * PopulateResponseDataTable builds that table if needed and fills it through FvImportAdapter,
 * which PopulateRawData also uses to load the file's bytes.
 */
using System;
using De.Torderel.CPWS.Framework.RZ.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;

namespace De.Torderel.CPWS.Framework.RZ
{
    public class RzOrder
    {
        #region Fields
        /// <summary>
        /// The DALM command skips the field list entry stored under this key, so its code is never
        /// sent.
        /// </summary>
        public const string _ABR_INTERVAL = "_ABR_INTERVAL";
        /// <summary>
        /// Separator appended after the tokens of the query commands built here; it can be changed
        /// through RzDelimiter, and the same value is handed to the import.
        /// </summary>
        private char _rzDelimiter = (char)160;

        private RzOrderDefinition _rzOrderDef = new RzOrderDefinition();
        private Dictionary<string, string> _customProperties;
        private DataTable _dtResponse;
        private byte[] _rawData;
        #endregion

        public RzOrder(RzOrderDefinition rzOrderDef)
        {
            _rzOrderDef = rzOrderDef;
        }

        #region Auto Properties

        /// <summary>
        /// Returns a copy, so callers can't change the stored bytes. Reading it before
        /// PopulateRawData has run throws NullReferenceException, because the field is still null.
        /// </summary>
        public byte[] RawData
        {
            get { return (byte[])_rawData.Clone(); }
        }

        public DataTable ResponseData
        {
            get { return _dtResponse; }
            set { _dtResponse = value; }
        }

        public Dictionary<string, string> CustomProperties
        {
            get { return _customProperties; }
            set { _customProperties = value; }
        }

        public char RzDelimiter
        {
            get { return _rzDelimiter; }
            set { _rzDelimiter = value; }
        }

        public RzOrderDefinition Definition
        {
            get { return _rzOrderDef; }
        }

        // access methods for the Definition class
        public string Name
        {
            get { return _rzOrderDef.Name; }
        }

        public int? Client
        {
            get { return _rzOrderDef.Client; }
            set { _rzOrderDef.Client = value; }
        }

        public int? ClientBis
        {
            get { return _rzOrderDef.ClientBis; }
            set { _rzOrderDef.ClientBis = value; }
        }

        public int? Year
        {
            get { return _rzOrderDef.Year; }
            set { _rzOrderDef.Year = value; }
        }

        public int? Consultant
        {
            get { return _rzOrderDef.Consultant; }
            set { _rzOrderDef.Consultant = value; }
        }

        public string TimeStamp
        {
            get { return _rzOrderDef.TimeStamp; }
            set { _rzOrderDef.TimeStamp = value; }
        }

        // flag specifying whether the the response to this rz order is to be deleted after import
        public bool DeleteResponseAfterImport { get; set; }

        public int? Id
        {
            get { return _rzOrderDef.Id; }
            set { _rzOrderDef.Id = value; }
        }

        public Dictionary<string, RzField> FieldsByName
        {
            get { return _rzOrderDef.FieldsByName; }
            set { _rzOrderDef.FieldsByName = value; }
        }

        public string FqResponseFilename
        {
            get { return _rzOrderDef.FqReponseFilename; }
            set { _rzOrderDef.FqReponseFilename = value; }
        }

        public bool SubsequentCalculation
        {
            get { return _rzOrderDef.SubsequentCalculation; }
            set { _rzOrderDef.SubsequentCalculation = value; }
        }

        public bool? MonthFromCurrentYear
        {
            get { return _rzOrderDef.MonthFromCurrentYear; }
            set { _rzOrderDef.MonthFromCurrentYear = value; }
        }

        public int? MonthFrom
        {
            get { return _rzOrderDef.MonthFrom; }
            set { _rzOrderDef.MonthFrom = value; }
        }

        public bool? MonthToCurrentYear
        {
            get { return _rzOrderDef.MonthToCurrentYear; }
            set { _rzOrderDef.MonthToCurrentYear = value; }
        }

        public int? MonthTo
        {
            get { return _rzOrderDef.MonthTo; }
            set { _rzOrderDef.MonthTo = value; }
        }

        public string Filter
        {
            get { return _rzOrderDef.Filter; }
            set { _rzOrderDef.Filter = value; }
        }
        #endregion

        #region RZ Commands and Queries

        public string QueryCommandDALM
        {
            get
            {
                // Token order is version, NBW flag, month range, each field code, then the filter,
                // with a delimiter after every token except the filter. For example, version V1,
                // SubsequentCalculation false, months 3 (current year flag true) to 12 (flag
                // false) and field codes A and B give V1, NBW=N, MON=03AJ-12VJ, A, B.
                StringBuilder sb = new StringBuilder();
                sb.Append(_rzOrderDef.Version).Append(_rzDelimiter);
                sb.Append("NBW=").Append(_rzOrderDef.SubsequentCalculation ? "J" : "N").Append(_rzDelimiter);

                // Both year flags are read with .Value, so either one being null throws
                // InvalidOperationException. True gives "AJ" and false gives "VJ", and months are
                // padded to two digits, so 3 becomes "03".
                sb.Append(string.Format("MON={0}{1}-{2}{3}",
                             string.Format("{0:00}", _rzOrderDef.MonthFrom),
                             _rzOrderDef.MonthFromCurrentYear.Value ? "AJ" : "VJ",
                             string.Format("{0:00}", _rzOrderDef.MonthTo),
                             _rzOrderDef.MonthToCurrentYear.Value ? "AJ" : "VJ")
                             )
                             .Append(_rzDelimiter);

                // Fields come out in the dictionary's enumeration order, and only their Code
                // values are sent.
                foreach (KeyValuePair<string, RzField> pair in _rzOrderDef.FieldsByName)
                {
                    if (pair.Key == RzOrder._ABR_INTERVAL)
                        continue;
                    sb.Append(pair.Value.Code).Append(_rzDelimiter);
                }

                // The filter is appended last with no trailing delimiter; a null filter adds
                // nothing.
                sb.Append(Filter);
                return sb.ToString();
            }
        }

        public string QueryCommandSIIN
        {
            get
            {
                // Left-pads the consultant number with zeros to seven digits, so 1234 becomes
                // "0001234" and null becomes seven zeros. A number longer than seven digits is not
                // cut, so every fixed position after it moves.
                string cons_string = _rzOrderDef.Consultant.ToString();
                for (int i = cons_string.Length; i < 7; i++)
                    cons_string = "0" + cons_string;

                // The five zeros sit where QueryCommandSIHO puts the client number; the rest of
                // the line is fixed text.
                return "00000069STRGP001" +
                             cons_string + "00000             000000                  END" + "³";
            }
        }

        public string QueryCommandSIHO
        {
            get
            {
                string cons_string = _rzOrderDef.Consultant.ToString();
                for(int i = cons_string.Length; i < 7; i++)
                    cons_string = "0" + cons_string;

                // The client is padded the same way to five digits, so 42 becomes "00042", and
                // fills the slot that QueryCommandSIIN leaves as zeros.
                string cli_string = _rzOrderDef.Client.ToString();
                for (int i = cli_string.Length; i < 5; i++)
                    cli_string = "0" + cli_string;

                return "00000069STRGP001" +
                             cons_string + cli_string + "             000000                  END" + "³";
            }
        }

        public string QueryCommand
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // The command opens with '³' and then carries label and value pairs, each part
                // followed by the delimiter.
                sb.Append('³');

                // I01
                sb.Append("I01").Append(_rzDelimiter);
                sb.Append(_rzOrderDef.Version).Append(_rzDelimiter);

                // I02
                sb.Append("I02").Append(_rzDelimiter);
                // A null Client, ClientBis, MonthFrom or Year appends nothing, which leaves an
                // empty value between two delimiters.
                sb.Append(_rzOrderDef.Client).Append(_rzDelimiter);

                // I03
                sb.Append("I03").Append(_rzDelimiter);
                sb.Append(_rzOrderDef.ClientBis).Append(_rzDelimiter);

                // I04
                sb.Append("I04").Append(_rzDelimiter);
                sb.Append(_rzOrderDef.MonthFrom).Append(_rzDelimiter);

                // I05
                sb.Append("I05").Append(_rzDelimiter);
                sb.Append(_rzOrderDef.Year).Append(_rzDelimiter);

                // I06
                sb.Append("I06").Append(_rzDelimiter);
                // I06 to I09 carry no value, so three delimiters in a row follow each of these
                // labels.
                sb.Append(_rzDelimiter).Append(_rzDelimiter); //i06
                
                // I07
                sb.Append("I07").Append(_rzDelimiter);
                sb.Append(_rzDelimiter).Append(_rzDelimiter); //i07

                // I08
                sb.Append("I08").Append(_rzDelimiter);
                sb.Append(_rzDelimiter).Append(_rzDelimiter); //i08

                // I09
                sb.Append("I09").Append(_rzDelimiter);
                sb.Append(_rzDelimiter).Append(_rzDelimiter); //i09

                // I10
                sb.Append("I10").Append(_rzDelimiter);
                // Counts the months in the range inclusively, so MonthFrom 3 and MonthTo 12 give
                // 10. Both must be set, or .Value throws InvalidOperationException.
                sb.Append((_rzOrderDef.MonthTo.Value - _rzOrderDef.MonthFrom.Value + 1
                    + ((_rzOrderDef.MonthFromCurrentYear == false && _rzOrderDef.MonthToCurrentYear == true) ? 12 : 0)).ToString()).Append(_rzDelimiter);

                // I11
                sb.Append("I11").Append(_rzDelimiter);
                sb.Append(_rzOrderDef.TimeStamp).Append(_rzDelimiter);

                return sb.ToString();
            }
        }

        public bool BuildResponseDataTable(DataTableCreationStyle dtCreationStyle)
        {
            try
            {
                // An exception anywhere in this block ends in the catch below, which logs it and
                // returns false.
                HelperRoutines.ThrowExOnUnmatchedCondition((_rzOrderDef.FieldsByName.Count > 0),
                    "calling BuildReponseDataTable requires previously defined order fields");

                // The table takes the order's name, and each column takes its field's ClrType.
                // Columns are named by Kzf or by Name depending on the style.
                _dtResponse = new DataTable(this.Name);
                foreach (KeyValuePair<string, RzField> pair in _rzOrderDef.FieldsByName)
                {
                    switch (dtCreationStyle.dtColumnStyle)
                    {
                        case DataTableColumnStyle.USE_KZF:
                            {
                                // Two fields with the same Kzf make Columns.Add throw
                                // DuplicateNameException, which the catch reports as false.
                                _dtResponse.Columns.Add(pair.Value.Kzf, pair.Value.ClrType);
                                break;
                            }
                        case DataTableColumnStyle.USE_FIELDNAME:
                            {
                                _dtResponse.Columns.Add(pair.Value.Name, pair.Value.ClrType);
                                break;
                            }
                        // DataTableColumnStyle.NONE lands here and adds no column for the field.
                        default:
                            {
                                HelperRoutines.ThrowExOnUnmatchedCondition(false, "BuildReponseDataTable : no process rule defined for DataTableColumnStyle : " + dtCreationStyle.dtColumnStyle.ToString());
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "BuildReponseDataTable failed : " + ex.Message);
                return false;
            }
            return true;
        }

        public bool PopulateResponseDataTable(DataTableCreationStyle dtCreationStyle, string fqResponseFile, string strSafety, string strBasisInfo)
        {
            bool bResult = true;
            try
            {
                // Builds the columns first when no table exists yet, using the same style that is
                // then passed to the import.
                if (_dtResponse == null && !BuildResponseDataTable(dtCreationStyle))
                {
                    _dtResponse = null;
                    HelperRoutines.ThrowExOnUnmatchedCondition(false, "BuildResponseDataTable failed");
                }

                // no need to re-populate
                if (_dtResponse.Rows.Count > 0)
                    return true;

                // A fresh adapter per call is given the order's DeleteResponseAfterImport flag
                // before importing.
                FvImportAdapter fvImp = new FvImportAdapter();
                fvImp.DeleteFileAfterImport = DeleteResponseAfterImport;

                // Uses the fqResponseFile argument rather than the order's FqResponseFilename, and
                // passes _dtResponse as the target table.
                if (!fvImp.Import(_rzOrderDef, fqResponseFile, dtCreationStyle, _dtResponse, _rzDelimiter, strSafety, strBasisInfo))
                    HelperRoutines.ThrowExOnUnmatchedCondition(false, "fvImp.Import failed");
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "PopulateResponseDataTable failed : " + ex.Message);
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Keys are the dictionary keys, which are the field names when fields were added with
        /// AddField. Fields with a null DecimalPlace are left out, so an order with none set yields
        /// an empty map.
        /// </summary>
        public Dictionary<string, int> GetFieldNameToDecimalPlace()
        {
            Dictionary<string, int> fieldNameToDecimalPlace = new Dictionary<string, int>();

            foreach (KeyValuePair<string, RzField> pair in _rzOrderDef.FieldsByName)
            {
                if (pair.Value.DecimalPlace != null)
                    fieldNameToDecimalPlace[pair.Key] = pair.Value.DecimalPlace.Value;
            }

            return fieldNameToDecimalPlace;
        }

        public void PopulateRawData(string fqResponseFilename, string strSafety)
        {
            FvImportAdapter fvImp = new FvImportAdapter();
            fvImp.DeleteFileAfterImport = DeleteResponseAfterImport;
            // Replaces any earlier raw data; RawData hands out copies of this array.
            this._rawData = fvImp.GetRawData(fqResponseFilename, strSafety);
        }
        #endregion
    } // end class RzOrder


} // end namespace De.Torderel.CPWS.Framework.RZ
