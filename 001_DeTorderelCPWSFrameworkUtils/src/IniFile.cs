using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Text;

namespace De.Torderel.CPWS.Framework.Utils
{
    /// <summary>
    /// Functions dealing with INI files.
    /// </summary>
    public class IniFile : IIniFile
    {
        /// <summary>
        /// Fills the value of the private Profile.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="strKey">Key name.</param>
        /// <param name="strValue">Value name.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>Return true if the assertion succeeds.</returns>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool WritePrivateProfileString(String strSection, String strKey, String strValue, String strFilePath);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool WritePrivateProfileSection(String strSection, byte[] byValue, String strFilePath);

        /// <summary>
        /// Gets the key value of the given section in the INI file.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="strKey">Key name.</param>
        /// <param name="strDefault">Default value for given key.</param>
        /// <param name="strReturnedValue">The value reference.</param>
        /// <param name="nSize">Size of the value reference that needs to be got.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>Returned the length of the value that has been copied into the buffer.</returns>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(String strSection, String strKey, String strDefault, StringBuilder strReturnedValue, Int32 nSize, String strFilePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(String strSection, String strKey, Int32 nDefault, String strFilePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSection(String strSection, byte[] byReturnedValue, Int32 nSize, String strFilePath);

        /// <summary>
        /// Copies the section names of an INI file into the destination buffer.
        /// </summary>
        /// <param name="byReturnedValue">A pointer to the destination buffer.</param>
        /// <param name="nSize">The size of the destination buffer.</param>
        /// <param name="strFilePath">The file name with path.</param>
        /// <returns>Returned the length of the value that has been copied into the buffer.</returns>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSectionNames(byte[] byReturnedValue, Int32 nSize, String strFilePath);

        /// <summary>
        /// Writes a value named strKey to an existing INI file.
        /// If the strKey isn't existing it will be added.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="strKey">Key name.</param>
        /// <param name="strValue">Value name.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>Result.</returns>
        public Result WriteStringValue(String strSection, String strKey, String strValue, String strFilePath)
        {
            return WriteIniStringValue(strSection, strKey, strValue, strFilePath);
        }

        /// <summary>
        /// Writes a value named strKey to an existing INI file.
        /// If the strKey isn't existing it will be added.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="strKey">Key name.</param>
        /// <param name="strValue">Value name.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>Result.</returns>
        public static Result WriteIniStringValue(String strSection, String strKey, String strValue, String strFilePath)
        {
            Result result = new Result(true, string.Empty);
            try
            {
                if (!WritePrivateProfileString(strSection, strKey, strValue, strFilePath))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "IniFile WriteIniStringValue: " + ex.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "WriteIniStringValue: " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Writes content in a section to an existing INI file.
        /// If the section isn't existing it will be added.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="sbItems">StringCollection with content.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>Result.</returns>
        public Result WriteSection(String strSection, StringCollection sbItems, String strFilePath)
        {
            return WriteIniSection(strSection, sbItems, strFilePath);
        }

        /// <summary>
        /// Writes content in a section to an existing INI file.
        /// If the section isn't existing it will be added.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="sbItems">StringCollection with content.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>Result.</returns>
        public static Result WriteIniSection(String strSection, StringCollection sbItems, String strFilePath)
        {
            Result result = new Result(true, string.Empty);
            try
            {
                byte[] aItems = new byte[32768];
                int iCount = 0;
                foreach (String item in sbItems)
                {
                    Encoding.ASCII.GetBytes(item, 0, item.Length, aItems, iCount);
                    iCount += item.Length;

                    // add Null as seperator
                    aItems[iCount] = 0;
                    iCount += 1;
                }

                // next two byte mus be zero to seperate the next section
                aItems[iCount] = 0;
                if (!WritePrivateProfileSection(strSection, aItems, strFilePath))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "IniFile WriteIniSection: " + ex.Message);
                result.ErrMsg = "WriteIniSection: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Gets the string key value of the given section in the INI file.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="strKey">Key name.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>The string value.</returns>
        public String ReadStringValue(String strSection, String strKey, String strFilePath)
        {
            return ReadIniStringValue(strSection, strKey, strFilePath);
        }

        /// <summary>
        /// Gets the string key value of the given section in the INI file.
        /// </summary>
        /// <param name="strSection">Section name path.</param>
        /// <param name="strKey">Key name.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>The string value.</returns>
        public static String ReadIniStringValue(String strSection, String strKey, String strFilePath)
        {
            StringBuilder strValue = new StringBuilder(256);
            int iValue = GetPrivateProfileString(strSection, strKey, "", strValue, strValue.Capacity, strFilePath);
            while (iValue == strValue.Capacity - 1)
            {
                strValue = new StringBuilder(strValue.Capacity * 2);
                iValue = GetPrivateProfileString(strSection, strKey, "", strValue, strValue.Capacity, strFilePath);
            }

            if (iValue != 0)
            {
                return strValue.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the int key value of the given section in the INI file.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="strKey">Key name.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>The int value.</returns>
        public Int32 ReadIntValue(String strSection, String strKey, String strFilePath)
        {
            return ReadIniIntValue(strSection, strKey, strFilePath);
        }

        /// <summary>
        /// Gets the int key value of the given section in the INI file.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="strKey">Key name.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>The int value.</returns>
        public static Int32 ReadIniIntValue(String strSection, String strKey, String strFilePath)
        {
            Int32 iDefault = -1;
            return GetPrivateProfileInt(strSection, strKey, iDefault, strFilePath);
        }

        /// <summary>
        /// Gets the complete content of a section.
        /// </summary>
        /// <param name="strSection">Section name.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>String collection.</returns>
        public StringCollection ReadSection(String strSection, String strFilePath)
        {
            return ReadIniSection(strSection, strFilePath);
        }

        /// <summary>
        /// Gets the complete content of a section.
        /// </summary>
        /// <param name="strSection">Section name path.</param>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>String collection.</returns>
        public static StringCollection ReadIniSection(String strSection, String strFilePath)
        {
            StringCollection strValue = new StringCollection();
            byte[] aValue = new byte[32768];
            int iCount = 0;
            iCount = GetPrivateProfileSection(strSection, aValue, aValue.GetUpperBound(0), strFilePath);
            if (iCount > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < iCount; i++)
                {
                    if (aValue[i] != 0)
                    {
                        stringBuilder.Append((char)aValue[i]);
                    }
                    else if (stringBuilder.Length > 0)
                    {
                        strValue.Add(stringBuilder.ToString());
                        stringBuilder = new StringBuilder();
                    }
                }
            }
            return strValue;
        }

        /// <summary>
        /// Reads the sections of an INI file.
        /// </summary>
        /// <param name="strFilePath">The file name with path.</param>
        /// <returns>List of sections.</returns>
        public StringCollection ReadSectionNames(String strFilePath)
        {
            return ReadIniSectionNames(strFilePath);
        }

        /// <summary>
        /// Reads the sections of an INI file.
        /// </summary>
        /// <param name="strFilePath">The file name with path.</param>
        /// <returns>List of sections.</returns>
        public StringCollection ReadIniSectionNames(String strFilePath)
        {
            StringCollection strValue = new StringCollection();
            byte[] aValue = new byte[32768];
            int iCount = 0;
            iCount = GetPrivateProfileSectionNames(aValue, aValue.GetUpperBound(0), strFilePath);
            if (iCount > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < iCount; i++)
                {
                    if (aValue[i] != 0)
                    {
                        stringBuilder.Append((char)aValue[i]);
                    }
                    else if (stringBuilder.Length > 0)
                    {
                        strValue.Add(stringBuilder.ToString());
                        stringBuilder = new StringBuilder();
                    }
                }
            }
            return strValue;
        }
    }
}
