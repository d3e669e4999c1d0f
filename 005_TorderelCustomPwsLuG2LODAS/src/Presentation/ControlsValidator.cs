/*
 * Checks and formats values typed into grid cells, keeping all logic in static helpers that hold
 * no state of their own. Numeric IDs go from the cell text through ValidateControlNumValue, and
 * successful values are written back in a form set by the control type. A billing month takes two
 * passes over the same text: ValidateControlDateFormat only checks the shape, then
 * FormatDateTimeMMYYYY parses it again through ValidateDateTime, which checks the range against
 * the current date and produces the MM/YYYY text. Key press handlers suppress characters before
 * they reach the cell. CheckNukoConfiguration replaces the shared Common.L2LSecurity instance
 * before it runs its two checks.
 */
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Torderel.Custom.Pws.LuG2LODAS.Presentation
{
    /// <summary>
    /// Static helpers only; the one piece of shared state it touches is Common.L2LSecurity, which
    /// is written in CheckNukoConfiguration.
    /// </summary>
    public class ControlsValidator
    {
        #region public const/properties

        /// <summary>
        /// Custom DateTime pattern: four-digit year, then two-digit month and day, with no
        /// separators.
        /// </summary>
        public const string DateFormat = "yyyyMMdd";

        public static DateTime NotDate = new DateTime(1000,01,01);
        
        #endregion
        #region Common method

        /// <summary>
        /// Validates a numeric control value
        /// </summary>
        /// <param name="control">Control to validate</param>
        /// <param name="bValidateLengthMin">Validate for minimum length</param>
        /// <param name="bValidateLengthMax">Validate for maximum length</param>
        /// <param name="minLength">Minimum length i.e number of characters</param>
        /// <param name="maxLength">Maximum length i.e number of characters</param>
        /// <param name="minLengthErrorMessage">Custom error message for minimum length validation</param>
        /// <param name="maxLengthErrorMessage">Custom error message for maximum length validation</param>
        /// <returns>Operation result object</returns>
        public static Result ValidateNumValue(DataGridViewCell control,
                                              bool bValidateLengthMin,
                                              bool bValidateLengthMax,
                                              int minLength,
                                              int maxLength,
                                              string minLengthErrorMessage,
                                              string maxLengthErrorMessage,
                                              ControlTypes controlType)
        {
            // Starts below 1 so that the cell is only rewritten when a positive number was really
            // parsed and assigned.
            var value = -1;
            var result = ValidateControlNumValue(control.EditedFormattedValue.ToString(), bValidateLengthMin, bValidateLengthMax, minLength, maxLength, minLengthErrorMessage, maxLengthErrorMessage, ref value);
            // A successful parse of a negative number fails the value > 0 test, so the cell keeps
            // the text as typed.
            if (result.OpSucceeded && value > 0)
            {
                var formattedValue = "";

                // For control types not listed here, formattedValue stays empty and the cell is
                // set to an empty string.
                switch (controlType)
                {
                    case ControlTypes.Betreuer:
                        formattedValue = value.ToString();
                        break;
                    case ControlTypes.Pruefer:
                        formattedValue = value.ToString();
                        break;
                    case ControlTypes.IdentMittel:
                        // Pads to four digits, e.g. 7 becomes "0007"; longer numbers are written
                        // as they are.
                        formattedValue = String.Format("{0:0000}", value);
                        break;
                    case ControlTypes.Mandantennr:
                        formattedValue = value.ToString();
                        break;
                    default:
                        break;
                }

                control.Value = formattedValue;
            }
            return result;
        }

        /// <summary>
        /// Validates a date control
        /// </summary>
        /// <param name="control">Control to validate</param>
        /// <returns>Date Control</returns>
        public static Result ValidateDate(DataGridViewCell control)
        {

            var strDate = control.EditedFormattedValue.ToString();
            // Only the shape is checked here; strDate itself is left unchanged, because
            // ValidateControlDateFormat gets a copy of the reference and rewrites only its own
            // local copy.
            var result = ValidateControlDateFormat(strDate);

            if (result.OpSucceeded)
            {
                // Parses the original text again and checks the range, e.g. "0324" gives month 3
                // and year 2024, written back as "03/2024".
                result = FormatDateTimeMMYYYY(ref strDate);
                if (result.OpSucceeded)
                {
                    control.Value = strDate;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Formats the date control value to MM/YYYY format
        /// </summary>
        /// <param name="date">Date value to format</param>
        /// <returns> Operation result object</returns>
        public static Result FormatDateTimeMMYYYY(ref string date)
        {
            var result = new Result(false, "");

            try
            {
                int month, year;

                result = ValidateDateTime(date, out month, out year);
                // On a failed range check, date is left as it was, so callers must test
                // OpSucceeded before using it.
                if (!result.OpSucceeded)
                {
                    return result;
                }

                date = String.Format("{0:00}/{1:0000}", month, year);
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error,  "ControlsValidator.FormatDateTimeMMYYYY(...) failed : " + e.Message);
            }

            return result;
        }

        public static Result FormatDateTimeDDMMYYYY(ref string date, bool isLastDate = false)
        {
            var result = new Result(false, "");

            try
            {
                int month, year;

                result = ValidateDateTime(date, out month, out year);
                if (!result.OpSucceeded)
                {
                    return result;
                }

                // Example for "02/2024": with isLastDate it becomes "29/02/2024", without it
                // "01/02/2024".
                if (isLastDate)
                {
                    date = String.Format("{0:00}/{1:00}/{2:0000}", GetLastDay(month, year), month, year);
                }
                else
                {
                    date = String.Format("01/{0:00}/{1:0000}", month, year);
                }
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error,  "ControlsValidator.FormatDateTimeDDMMYYYY(...) failed : " + e.Message);
            }

            return result;
        }

        public static int GetLastDay(int month, int year)
        {
            // The arguments are swapped to match DateTime.DaysInMonth(year, month), which throws
            // for a month outside 1 to 12; the callers in this class only reach it after the month
            // has passed ValidateDateTime.
            return DateTime.DaysInMonth(year, month);
        }

        public static void SetReadOnlyDataGridStyle(DataGridViewColumn column, bool isReadOnly)
        {
            // Only the background colour changes; whether the column can be edited is not set
            // here.
            if (!isReadOnly)
            {
                column.DefaultCellStyle.BackColor = Color.White;
            }
            else
            {
                column.DefaultCellStyle.BackColor = Color.FromArgb(240, 240, 240);
            }
        }

        /// <summary>
        /// Sets the curent cell on the data grid view
        /// </summary>
        /// <param name="control">Control to update</param>
        /// <param name="row">Row index</param>
        /// <param name="cell">Column index</param>
        public static void DataGridView_CellFocus(DataGridView control, int row, int cell)
        {
            // Indices outside the grid are ignored without notice rather than throwing when the
            // rows or cells are accessed.
            if ((row <= control.RowCount - 1 && row >= 0) && (cell <= control.ColumnCount - 1 && cell >= 0))
            {
                control.CurrentCell = control.Rows[row].Cells[cell];
            }
        }

        /// <summary>
        /// Enables columns editing i.e number validation
        /// </summary>
        /// <param name="columnIndex">Column index</param>
        /// <param name="e">Event argument object</param>
        /// <param name="controlText">Constent of the control </param>
        public static void DataGridViewColumn_KeyPress(int columnIndex, KeyPressEventArgs e, string controlText)
        {
            // Setting Handled to true swallows the key, so every branch states which characters
            // may reach the cell.
            switch (columnIndex)
            {
                case (int)ColumnIndex.Datum:
                    // Digits, tab and backspace are allowed, plus a single '/' only when the
                    // current text has none yet.
                    e.Handled = !IsValidDateInput(e.KeyChar, controlText);
                    break;
                case (int)ColumnIndex.Inventurmonat:
                    // Only tab is let through, so nothing can be typed or deleted in this column
                    // from the keyboard.
                    if (e.KeyChar == '\t')
                    {
                        e.Handled = false;
                    }
                    else
                    {
                        e.Handled = true;
                    }
                    break;
                default:
                    e.Handled = !IsValidNumberInput(e.KeyChar);
                    break;
            }
        }


        public static void DataGridViewColumn_KeyPress(KeyPressEventArgs e)
        {
           e.Handled = !IsValidNumberInput(e.KeyChar);
        }


        public static bool CheckNukoConfiguration(int beraterLodas, int mandantLodas)
        {
            Common.L2LSecurity = new Security();
            // Both checks must pass; because && short-circuits, CheckObLodas only runs when
            // CheckObL2L has returned true.
            if (Common.L2LSecurity.CheckObL2L(beraterLodas, mandantLodas) && Common.L2LSecurity.CheckObLodas(beraterLodas, mandantLodas))
            {
                return true;
            }
            return false;
        }

        private static Result ValidateControlDateFormat(string date)
        {
            // Starts as the failure result, so a null or empty date and every early return report
            // the month-format message.
            var result = new Result(false, "Abrechnungsmonat: Datumseingabewert ist nicht zulässig!\r\n" + XmlErrorMessageTranslator.GetMessageValue("012"));

            try
            {
                if (!String.IsNullOrEmpty(date))
                {
                    // The patterns are anchored only at the start, so trailing characters are not
                    // rejected here; the length checks below decide on them.
                    var checkForMM_YYYY = new Regex(@"^(([0][1-9]{1})|([1][0-2]{1}))(/{1})([20]\d\d{1})");

                    var checkForMM_YY = new Regex(@"^(([0][1-9]{1})|([1][0-2]{1}))(/{1})(\d\d{1})");

                    var checkForMMYYYY = new Regex(@"^(([0][1-9]{1})|([1][0-2]{1}))([20]\d\d)");

                    var checkForMMYY = new Regex(@"^(([0][1-9]{1})|([1][0-2]{1}))(\d\d{1})");

                    if (!(checkForMM_YYYY.IsMatch(date) || checkForMM_YY.IsMatch(date) || checkForMMYYYY.IsMatch(date) || checkForMMYY.IsMatch(date)))
                    {
                        return result;
                    }

                    // Only shapes are normalised below; the rewritten date never leaves this
                    // method, and only the success flag and message are returned.
                    var strSplitDate = date.Split('/');
                    if (1 < strSplitDate.Length)
                    {
                        if (2 == strSplitDate[1].Length)
                        {
                            // The parts are strings, so the numeric format specifiers have no
                            // effect; a two-digit year simply gets "20" put in front, e.g. "03/24"
                            // becomes "03/2024".
                            date = String.Format("{0:00}/20{1:00}", strSplitDate[0], strSplitDate[1]);
                        }
                        else if (4 == strSplitDate[1].Length)
                        {
                            // Four-digit years below 2000 are rejected here, before
                            // ValidateControlDateValue checks the range again.
                            if (Convert.ToInt32(strSplitDate[1]) >= 2000)
                            {
                                date = String.Format("{0:00}/{1:0000}", strSplitDate[0], strSplitDate[1]);
                            }
                            else
                            {
                                return result;
                            }
                        }
                        else
                        {
                            return result;
                        }
                    }
                    else
                    {
                        // Text without a slash must be exactly MMYY (4 characters) or MMYYYY (6
                        // characters).
                        if (4 == date.Length)
                        {
                            date = String.Format("{0:00}/20{1:00}", date.Substring(0, 2), date.Substring(2, 2));
                        }
                        else if (6 == date.Length)
                        {
                            date = String.Format("{0:00}/{1:0000}", date.Substring(0, 2), date.Substring(2, 4));
                        }
                        else
                        {
                            return result;
                        }
                    }

                    result = new Result(true, "");
                }
            }
            catch (Exception e)
            {
                // A failed conversion (e.g. a non-numeric year part) becomes a failed result that
                // carries the exception text.
                result.ErrorMessage = e.Message;
            }

            return result;
        }


        private static Result ValidateControlDateValue(int month, int year)
        {
            var result = new Result(false, "");

            // Both being zero means nothing could be parsed, which gets its own message rather
            // than the month error.
            if (month == 0 && year == 0)
            {
                result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("013");
                return result;
            }
            if (month > 12 || month == 0)
            {
                result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("012");
                return result;
            }
            if (year < 2000)
            {
                result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("011");
                return result;
            }
            // Years after the current one are rejected, except January of next year while the
            // current month is December; e.g. in 12/2024, "01/2025" passes and "02/2025" fails.
            if (DateTime.Now.Year < year && !(DateTime.Now.Month == 12 && DateTime.Now.Year == year - 1 && month == 1))
            {
                result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("010");
                return result;
            }
            // Within the current year, at most next month is accepted; e.g. in 05/2024, "06/2024"
            // passes and "07/2024" fails.
            if (DateTime.Now.Year == year && DateTime.Now.Month < month - 1)
            {
                result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("010");
                return result;
            }
            result.ErrorMessage = "";
            result.OpSucceeded = true;

            return result;
        }

        private static bool IsValidNumberInput(char keyChar)
        {
            // Character code 8 is backspace; together with tab it lets the user move and correct
            // without typing other characters.
            if (('0' <= keyChar && keyChar <= '9') || (keyChar == '\t') || (keyChar == 8))
            {
                return true;
            }
            return false;
        }

        private static bool IsValidDateInput(char keyChar, string currentText)
        {
            return IsValidNumberInput(keyChar) || ((keyChar == '/') && (!currentText.Contains("/")));
        }

        /// <summary>
        /// Validates date control
        /// </summary>
        /// <param name="date">Date control value</param>
        /// <param name="month">Month number of the valid date</param>
        /// <param name="year">Year number of the valid date</param>
        /// <returns>Operation result object</returns>
        private static Result ValidateDateTime(string date, out int month, out int year)
        {
            var result = new Result(false, "");
            month = 0;
            year = 0;
            try
            {
                // A text without a slash gives a one-element array and falls through to the
                // length-based parsing.
                var arrDate = date.Split('/');

                if (arrDate.Length > 1)
                {
                    // TryParse leaves month at 0 on failure, which ValidateControlDateValue then
                    // rejects.
                    int.TryParse(arrDate[0], out month);
                    if (arrDate[1].Length == 2)
                    {
                        // Unlike the TryParse calls, int.Parse throws on non-digits; the catch
                        // below turns that into a failed result with the message logged.
                        year = 2000 + int.Parse(arrDate[1]);
                    }
                    else
                    {
                        int.TryParse(arrDate[1], out year);
                    }
                }
                else
                {
                    // Lengths other than 4 or 6 leave month and year at 0, which gives the "013"
                    // message.
                    if (4 == date.Length)
                    {
                        int.TryParse(date.Substring(0, 2), out month);
                        year = 2000 + int.Parse(date.Substring(2, 2));
                    }
                    if (6 == date.Length)
                    {
                        // E.g. "122023" gives month 12 and year 2023.
                        int.TryParse(date.Substring(0, 2), out month);
                        int.TryParse(date.Substring(2, 4), out year);
                    }
                }

                return ValidateControlDateValue(month, year);
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error,  "ControlsValidator.ValidateDateTime(...) failed : " + e.Message);
            }
            return result;
        }

        #endregion Common method

        #region Private method

        private static Result ValidateControlNumValue(string controlValue, bool bValidateLengthMin, bool bValidateLengthMax, int minLength, int maxLength, string minLengthErrorMessage, string maxLengthErrorMessage, ref int value)
        {
            var result = new Result(false, "");
            try
            {
                if (string.IsNullOrEmpty(controlValue))
                {
                    result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("003");
                    return result;
                }

                // Convert.ToInt32 throws on non-numeric text or values beyond the int range; the
                // catch then reports message "004".
                var num = Convert.ToInt32(controlValue);

                if (num == 0)
                {
                    result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("002");
                    return result;
                }

                // A minimum length is only checked together with a maximum; bValidateLengthMin
                // alone has no effect.
                if (bValidateLengthMin && bValidateLengthMax)
                {
                    // Length is taken from the parsed number, so leading zeros don't count; e.g.
                    // "0042" is measured as "42", two digits.
                    if (num.ToString().Length < minLength || num.ToString().Length > maxLength)
                    {
                        result.ErrorMessage = string.Format(XmlErrorMessageTranslator.GetMessageValue("000"), minLengthErrorMessage, maxLengthErrorMessage);

                        return result;
                    }
                }
                else if (bValidateLengthMax && num.ToString().Length > maxLength)
                {
                    result.ErrorMessage = string.Format(XmlErrorMessageTranslator.GetMessageValue("001"), maxLengthErrorMessage);
                    return result;
                }

                // value is only assigned on success, so the caller's initial -1 survives every
                // failure path.
                value = num;

                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                result.OpSucceeded = false;
                result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("004");
                LoggingService.Log(LogLevelEnum.Error,  "ValidateNumValue(...) failed : " + e.Message);
            }
            return result;
        }

        #endregion Private method
    }
}
