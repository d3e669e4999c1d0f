/*
 * Checks a form control by reading its Tag as a key from DataTypes and testing the control's text
 * or checked state. It returns a Result whose ErrMsg holds a German correction message when the
 * check fails. The other static methods stand alone: adding prefixes, suffixes and separators to
 * strings, swapping dot and comma, parsing dates in the invariant culture, converting strings and
 * objects loosely to numbers or booleans, and dictionary lookups that fall back to a default. The
 * only shared state is the Regex instances in DataTypes, which CheckDataValue reads on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Text.RegularExpressions;
using De.Torderel.CPWS.Framework.Utils.Files;

namespace De.Torderel.CPWS.Framework.Utils.Helpers
{
  public static class HelperRoutines
  {
    /// <summary>
    /// Tag values that CheckDataValue switches on. The match is an exact, case-sensitive string
    /// comparison, so a Tag of "decimal" falls to the default case and passes.
    /// </summary>
    public static class DataTypes
    {
      public const string Decimal = "Decimal";
      public const string IBAN = "IBAN";
      public const string Bool = "Bool";
      public const string Path = "Path";
      public const string MMJJJJ = "MM/JJJJ";
      public const string FileName = "FileName";

      /// <summary>
      /// Accepts zero or more ASCII digits, so an empty field also matches, while any letter or
      /// space makes it fail.
      /// </summary>
      public static Regex PatternIBAN = new Regex(@"^[0-9]*$");
      /// <summary>
      /// Needs a month from 01 to 12, a slash, then a four-digit year whose first digit
      /// is not 0. The whole text must match.
      /// </summary>
      public static Regex PaternMMJJJJ = new Regex(@"^(0[1-9]|1[0-2])[\/][1-9][0-9]{3}$");
      /// <summary>
      /// Matches text containing none of the characters \ / : * ? " &lt; &gt; |, and the empty
      /// string matches as well.
      /// </summary>
      public static Regex PaternFileName = new Regex(@"^[^\\/:\*\?\""<>|]*$");
    }

    /// <summary>
    /// Tag must not be null, because Tag.ToString() is called directly. The result starts as failed
    /// with an empty message. Each case sets OpSucceeded and appends a German message when it is
    /// false.
    /// </summary>
    public static Result CheckDataValue(Control ctrlToCheck)
    {
      Result testResult = new Result(false, string.Empty);

      switch (ctrlToCheck.Tag.ToString())
      {
        case DataTypes.Decimal:
          decimal decValue = 0;

          // Parses with the current culture, so under a German culture "1,5" is accepted as 1.5.
          // The parsed value itself is discarded; only the success flag is kept.
          testResult.OpSucceeded = decimal.TryParse(ctrlToCheck.Text, out decValue);
          if (!testResult.OpSucceeded)
            testResult.ErrMsg += "Fehlerhaftes Format bei den Angaben! \r\nDer Wert muss eine Zahl sein!\r\nKorrigieren Sie Ihre Angaben.";

          break;

        case DataTypes.IBAN:
          testResult.OpSucceeded = DataTypes.PatternIBAN.IsMatch(ctrlToCheck.Text);
          if (!testResult.OpSucceeded)
            testResult.ErrMsg += "Fehlerhaftes Format bei den Angaben! \r\nDer Wert darf nur aus Zahlen bestehen!\r\nKorrigieren Sie Ihre Angaben.";

          break;

        case DataTypes.MMJJJJ:
          testResult.OpSucceeded = DataTypes.PaternMMJJJJ.IsMatch(ctrlToCheck.Text);
          if (!testResult.OpSucceeded)
            testResult.ErrMsg += "Fehlerhaftes Format bei den Angaben! \r\nDer Wert muss das Format MM/JJJJ besitzen!\r\nKorrigieren Sie Ihre Angaben.";

          break;

        case DataTypes.FileName:
          testResult.OpSucceeded = DataTypes.PaternFileName.IsMatch(ctrlToCheck.Text);
          if (!testResult.OpSucceeded)
            testResult.ErrMsg += "Fehlerhaftes Format bei den Angaben! \r\nDer Wert darf keines der folgenden Zeichen beinhalten: \\/:*?\"<>|\r\nKorrigieren Sie Ihre Angaben.";

          break;

        case DataTypes.Path:
          {
            // Replaces the whole result with the one FileIO.EnsureDirectoryExists returns. On
            // failure, any message it carried is overwritten with a fixed German text.
            testResult = FileIO.EnsureDirectoryExists(ctrlToCheck.Text);
            if (!testResult.OpSucceeded)
              testResult.ErrMsg = "Fehlerhafte Angaben! \r\nGeben Sie einen gültigen Pfad an.";
          }
          break;

        case DataTypes.Bool:
          // Compares exact types, so a class derived from CheckBox or RadioButton goes to the text
          // branch. An unchecked box fails. Any other control passes only when its trimmed text
          // equals "True", ignoring case.
          if (ctrlToCheck.GetType() == typeof(CheckBox))
            testResult.OpSucceeded = ((CheckBox)ctrlToCheck).Checked;
          else if (ctrlToCheck.GetType() == typeof(RadioButton))
            testResult.OpSucceeded = ((RadioButton)ctrlToCheck).Checked;
          else testResult.OpSucceeded = ctrlToCheck.Text.ToUpper().Trim() == bool.TrueString.ToUpper().Trim();

          if (!testResult.OpSucceeded)
            testResult.ErrMsg += "Fehlerhaftes Format bei den Angaben! \r\nDer Wert darf nur \"True\" oder \"False\" sein.\r\nKorrigieren Sie Ihre Angaben.";

          break;

        // An unknown Tag passes without its text being inspected.
        default:
          testResult.OpSucceeded = true;

          break;
      }

      return testResult;
    }

    /// <summary>
    /// Fügt den Appendix mittels des Trennzeichens an;
    /// das Trennzeichen wird nur ergänzt, wenn strBasis nicht mit strSep endet
    /// </summary>
    /// <param name="strBasis">
    /// Ziel-String
    /// </param>
    /// <param name="strSep">
    /// Trennzeichen
    /// </param>
    /// <param name="strAppendix">
    /// anzufügender String
    /// </param>
    /// <returns>
    /// zusammengesetzter String
    /// </returns>
    public static string AppendWithSep(string strBasis, string strSep, string strAppendix)
    {
      // A null or empty base returns the appendix with no separator, e.g. ("", ";", "b") gives
      // "b". An empty appendix returns the base unchanged, so no trailing separator is added.
      if (strBasis == null || strBasis.Length == 0)
        return strAppendix;
      if (strAppendix == null || strAppendix.Length == 0)
        return strBasis;

      // EnsureSuffix adds the separator only when it is missing, so ("a", ";", "b") and ("a;",
      // ";", "b") both give "a;b".
      return EnsureSuffix(strBasis, strSep) + strAppendix;
    }

    /// <summary>
    /// EnsurePrefix sorgt dafür, daß strData mit strPrefix beginnt
    /// </summary>
    /// <param name="strPrefix"></param>
    /// <param name="strData"></param>
    /// <returns>String</returns>
    public static string EnsurePrefix(string strPrefix, string strData)
    {
      // A null side returns the other one, so two nulls give null. An empty prefix always counts
      // as present, so strData comes back unchanged.
      if (strData == null)
        return strPrefix;

      if (strPrefix == null)
        return strData;

      if (strData.StartsWith(strPrefix))
        return strData;
      else
        return strPrefix + strData;
    }

    /// <summary>
    /// EnsureSuffix sorgt dafür, daß strData mit strSuffix endet
    /// </summary>
    /// <param name="strData"></param>
    /// <param name="strSuffix"></param>
    /// <returns>String</returns>
    public static string EnsureSuffix(string strData, string strSuffix)
    {
      // Mirrors EnsurePrefix: a null side returns the other, and an empty suffix leaves strData
      // unchanged because EndsWith("") is true.
      if (strData == null)
        return strSuffix;

      if (strSuffix == null)
        return strData;

      if (strData.EndsWith(strSuffix))
        return strData;
      else
        return strData + strSuffix;
    }

    /// <summary>
    /// IsCharInString prüft ob ein char in einem String enthalten ist
    /// </summary>
    /// <param name="ch"></param>
    /// <param name="target"></param>
    /// <returns>bool</returns>
    public static bool IsCharInString(char ch, string target)
    {
      bool result = false;
      // Wraps the char in a one-character string for Contains. A null target throws
      // NullReferenceException.
      string chString = new string(new char[] { ch });
      if (target.Contains(chString))
      { result = true; }

      return result;
    }

    /// <summary>
    /// isNumeric prüft ob der übergebene String nur aus Ziffern besteht
    /// </summary>
    /// <param name="str"></param>
    /// <returns>bool</returns>
    public static bool isNumeric(string str)
    {
      // Compares each char only against the ASCII digits through LINQ Contains, so "-1" and "1.5"
      // return false. An empty string returns true, and a null argument throws.
      foreach (char ch in str.ToCharArray())
      {
        if (!"0123456789".Contains(ch))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Entfernt das letzte Vorkommen eines Kommas
    /// </summary>
    /// <param name="strData"></param>
    /// <returns>String</returns>
    public static string DeleteLastComma(string strData)
    {
      return DeleteLastOccurenceOfString(strData, ",");
    }

    /// <summary>
    /// Entfernt das letzte Vorkommen eines strings
    /// </summary>
    /// <param name="strData"></param>
    /// <param name="strToDelete"></param>
    /// <returns>String</returns>
    public static string DeleteLastOccurenceOfString(string strData, string strToDelete)
    {
      // Removing strToDelete.Length characters at the last match deletes only that match, e.g.
      // "1,2,3," becomes "1,2,3" and "a,b" becomes "ab". With no match the input is returned as
      // is.
      int index = strData.LastIndexOf(strToDelete);

      if (index != -1)
      {
        strData = strData.Remove(index, strToDelete.Length);
      }

      return strData;
    }


    /// <summary>
    /// Überarbeitet das "." "," in einer Datatable
    /// </summary>
    /// <param name="dtData"></param>
    /// <returns>DataTable</returns>
    public static DataTable ChangeDotKomma(DataTable dtData, bool bChangeDotToKomma)
    {
      // Returns the same DataTable instance it was given, not a copy.
      DataTable dtResult = dtData;
      char sep1, sep2;

      if (bChangeDotToKomma == true)
      {
        sep1 = ',';
        sep2 = '.';
      }
      else
      {
        sep1 = '.';
        sep2 = ',';
      }


      foreach (DataRow dr in dtResult.Rows)
      {
        foreach (DataColumn dc in dtResult.Columns)
        {
          if (dr[dc.ColumnName] is string)
            dr[dc.ColumnName] = dr[dc.ColumnName].ToString().Replace(sep1, sep2);
        }
      }

      return dtResult;
    }


    /// <summary>
    /// Überarbeitet das "." "," in einem DataRow-Array
    /// </summary>
    /// <param name="drData"></param>
    /// <returns>DataRow-Array</returns>
    public static DataRow[] ChangeDotKomma(DataRow[] drData, bool bChangeDotToKomma)
    {
      DataRow[] drResult = drData;
      char sep1, sep2;

      if (bChangeDotToKomma == true)
      {
        sep1 = ',';
        sep2 = '.';
      }
      else
      {
        sep1 = '.';
        sep2 = ',';
      }


      foreach (DataRow dr in drResult)
      {
        for (int i = 0; i < dr.ItemArray.Length; i++)
        {
          if (dr[i] is string)
            dr[i] = dr[i].ToString().Replace(sep1, sep2);
        }
      }

      return drResult;
    }


    /// <summary>
    /// Überarbeitet das "." "," in einer Datarow
    /// </summary>
    /// <param name="drData"></param>
    /// <returns>DataRow</returns>
    public static DataRow ChangeDotKomma(DataRow drData, bool bChangeDotToKomma)
    {
      DataRow drResult = drData;
      char sep1, sep2;

      if (bChangeDotToKomma == true)
      {
        sep1 = ',';
        sep2 = '.';
      }
      else
      {
        sep1 = '.';
        sep2 = ',';
      }


      for (int i = 0; i < drResult.ItemArray.Length; i++)
      {
        if (drResult[i] is string)
          drResult[i] = drResult[i].ToString().Replace(sep1, sep2);
      }

      return drResult;
    }

    /// <summary>
    /// Überarbeitet das "." "," in einem Array aus Strings
    /// </summary>
    /// <param name="strData"></param>
    /// <returns>String-Array</returns>
    public static string[] ChangeDotKomma(string[] strData, bool bChangeDotToKomma)
    {
      string[] strResult = strData;
      char sep1, sep2;

      // Same mapping as the single-string overload: true turns ',' into '.', false turns '.' into
      // ','.
      if (bChangeDotToKomma == true)
      {
        sep1 = ',';
        sep2 = '.';
      }
      else
      {
        sep1 = '.';
        sep2 = ',';
      }


      // strResult refers to the caller's array, so its elements are rewritten in place and the
      // same array is returned. A null element throws NullReferenceException.
      for (int i = 0; i < strResult.Length; i++)
      {
        strResult[i] = strResult[i].Replace(sep1, sep2);
      }

      return strResult;
    }



    /// <summary>
    /// Überarbeitet das "." "," in einem String
    /// </summary>
    /// <param name="strData"></param>
    /// <returns>String</returns>
    public static string ChangeDotKomma(string strData, bool bChangeDotToKomma)
    {
      string strResult = strData;
      char sep1, sep2;

      // true replaces every comma with a dot and false every dot with a comma, e.g. "1,5" with
      // true gives "1.5". A null strData throws at Replace.
      if (bChangeDotToKomma == true)
      {
        sep1 = ',';
        sep2 = '.';
      }
      else
      {
        sep1 = '.';
        sep2 = ',';
      }


      strResult = strResult.Replace(sep1, sep2);

      return strResult;
    }

    #region DateTime

    public static DateTime DateFromStringDdMmYyyy(string s)
    {
      // ParseExact with the invariant culture requires two-digit day and month and a four-digit
      // year separated by dots, and throws FormatException otherwise.
      string format = "dd.MM.yyyy";

      return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture);
    }

    public static DateTime DateFromString(string s, string format)
    {
      // Throws FormatException when s does not fit format, and ArgumentNullException when either
      // is null.
      return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture);
    }

    #endregion

    public static int? SafeConvertNullableInt32(string val)
    {
      int? ret = null;
      int tmpInt32;

      // Null, empty, non-numeric or out-of-range text gives null instead of throwing; "12" gives
      // 12 and "12.5" gives null.
      if (Int32.TryParse(val, out tmpInt32))
        ret = tmpInt32;

      return ret;
    }

    public static bool? SafeConvertNullableBool(string val)
    {
      bool? ret = null;
      bool tmpBool;

      // Boolean.TryParse accepts "true" or "false" in any case with surrounding whitespace.
      // Anything else, including "1", gives null.
      if (Boolean.TryParse(val, out tmpBool))
        ret = tmpBool;

      return ret;
    }

    public static bool SafeConvertBool(string val)
    {
      bool ret = false;

      // A failed TryParse sets ret to false, so unparsable or null input reads as false.
      Boolean.TryParse(val, out ret);

      return ret;
    }

    #region Reflection

    public static string GetStringValue(object oData)
    {
      string strResult;

      // Null becomes an empty string; otherwise the object's own ToString is used.
      if (oData == null)
        strResult = "";
      else strResult = oData.ToString();

      return strResult;
    }

    public static int GetIntValue(object oData)
    {
      bool bTmpResult = false;
      int iResult = 0;

      if (oData == null)
        iResult = 0;
      else if (oData is Boolean)
        iResult = (bool)oData ? 1 : 0;
      else if (oData is int)
        iResult = (int)oData;
      else if (oData is string)
      {
        String strTmpData = (string)oData;

        // Trims one character at a time from the end until int.TryParse succeeds: "12.7" fails,
        // "12." fails, and "12" gives 12. "abc" shrinks to empty and leaves 0, because a failed
        // TryParse sets iResult to 0.
        while (bTmpResult == false && strTmpData.Length > 0)
        {
          if (int.TryParse(strTmpData, out iResult))
            bTmpResult = true;
          else
          {
            strTmpData = strTmpData.Remove(strTmpData.Length - 1, 1);
            bTmpResult = false;
          }
        }
      }
      else if (oData is decimal)
      {
        // decimal.ToString uses the current culture, so 3.9m becomes "3.9" or "3,9" and is trimmed
        // to 3. Values beyond the int range lose trailing digits until they fit: 9999999999m gives
        // 999999999.
        String strTmpData = ((decimal)oData).ToString();

        while (bTmpResult == false && strTmpData.Length > 0)
        {
          if (int.TryParse(strTmpData, out iResult))
            bTmpResult = true;
          else
          {
            strTmpData = strTmpData.Remove(strTmpData.Length - 1, 1);
            bTmpResult = false;
          }
        }
      }
      else
      {
        // Any other type goes through ToString and the same trimming, so the double 2.5 gives 2.
        String strTmpData = oData.ToString();

        while (bTmpResult == false && strTmpData.Length > 0)
        {
          if (int.TryParse(strTmpData, out iResult))
            bTmpResult = true;
          else
          {
            strTmpData = strTmpData.Remove(strTmpData.Length - 1, 1);
            bTmpResult = false;
          }
        }
      }

      return iResult;
    }
    public static double GetDoubleValue(object oData)
    {
      double dResult = 0;

      if (oData == null)
        dResult = 0;
      else if (oData is bool)
        dResult = (bool)oData ? 1.0 : 0.0;
      else if (oData is double)
        dResult = (double)oData;
      else if (oData is string)
      {
        // Parses with the current culture and default number styles, so under a German culture
        // "1,5" gives 1.5. Unparsable text gives 0.
        if (double.TryParse((string)oData, out dResult) == false)
          dResult = 0;
      }
      else if (oData is int)
      {
        if (double.TryParse(((int)oData).ToString(), out dResult) == false)
          dResult = 0;
      }
      else
      {
        if (double.TryParse(oData.ToString(), out dResult) == false)
          dResult = 0;
      }

      return dResult;
    }

    public static bool GetValue(Dictionary<string, string> dict, string key, out string value)
    {
      // A null key throws ArgumentNullException from the dictionary. A missing key sets value to
      // null and returns false.
      if (dict.ContainsKey(key))
      {
        value = dict[key];
        return true;
      }

      value = null;
      return false;
    }

    public static string GetValueOrDefault(Dictionary<string, string> dict, string key, string defaultIfNotExists)
    {
      if (dict.ContainsKey(key))
        return dict[key];

      return defaultIfNotExists;
    }

    public static TimeSpan GetValueOrDefault(Dictionary<string, string> dict, string key, TimeSpan defaultIfNotExists)
    {
      TimeSpan tmpTimeSpan;
      // A missing key and an unparsable value both give the default. A present value such as
      // "01:30:00" gives ninety minutes.
      if (dict.ContainsKey(key) && TimeSpan.TryParse(dict[key], out tmpTimeSpan))
        return tmpTimeSpan;

      return defaultIfNotExists;
    }

    #endregion

    public static void ThrowExOnUnmatchedCondition(bool conditionComplied, string msg)
    {
      // Throws a plain Exception carrying msg only when the condition is false.
      if (!conditionComplied)
      {
        throw new Exception(msg);
      }
    }

    public static void WaitOnExit()
    {
      Console.WriteLine("Press any key to exit");
      Console.ReadLine();
    }
  }
}
