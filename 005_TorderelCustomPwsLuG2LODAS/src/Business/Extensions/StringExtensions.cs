/*
 * Turns free text into a cleaned name of at most 60 characters by blanking a fixed set of
 * punctuation and collapsing repeated underscores and spaces.
 */
using System;

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Extensions
{
    public static class StringExtensions
    {
        public static string RemoveNonAlphaNumericChars(this string value)
        {
            // A null value throws NullReferenceException here.
            value = value.Trim();
            value = value.Replace('\\', ' ');
            value = value.Replace("'", " ");
            value = value.Replace('?', ' ');
            value = value.Replace('"', ' ');
            value = value.Replace('|', ' ');
            value = value.Replace(':', ' ');
            value = value.Replace(';', ' ');
            value = value.Replace('!', ' ');
            value = value.Replace('`', ' ');
            value = value.Replace('[', ' ');
            value = value.Replace(']', ' ');
            value = value.Replace('§', ' ');
            value = value.Replace('´', ' ');
            value = value.Replace('^', ' ');
            // Only the listed characters are replaced; letters, digits and everything else stay,
            // e.g. "a::b" becomes "a  b" and then "a b".
            while (value.LastIndexOf("__") >= 0)
                value = value.Replace("__", "_");
            while (value.LastIndexOf("  ") > 0)
                value = value.Replace("  ", " ");
            // Cutting at 60 can leave a trailing space, which the final Trim removes, so the
            // result may be shorter than 60.
            if (value.Length > 60)
                value = value.Substring(0, 60);

            value = value.Trim();
            return value;
        }
    }
}
