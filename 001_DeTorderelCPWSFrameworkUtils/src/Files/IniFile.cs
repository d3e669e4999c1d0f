using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Specialized;

using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;

namespace De.Torderel.CPWS.Framework.Utils.Files
{
    public class IniFile : IIniFile
    {
        //WinAPI Prototypes
        //WritePrivateProfileString to set a particular string value
        [DllImport("kernel32", SetLastError = true)]
        static extern bool WritePrivateProfileString(String strSection,
                                      String strKey,
                                      String strValue,
                                      String strFilePath);

        //WritePrivateProfileSection to set a complete section with key/value pairs
        [DllImport("kernel32", SetLastError = true)]
        static extern bool WritePrivateProfileSection(String strSection, byte[] byValue, String strFilePath);

        //GetPrivateProfileString to retrieve a particular string value
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(String strSection,
                                      String strKey,
                                      String strDefault,
                                      StringBuilder strReturnedValue,
                                      int nSize,
                                      String strFilePath);

        [DllImport("kernel32")]
        static extern int GetPrivateProfileInt(String strSection,
                                      String strKey,
                                      int nDefault,
                                      String strFilePath);

        [DllImport("kernel32")]
        static extern int GetPrivateProfileSection(String strSection, byte[] byReturnedValue, int nSize, String strFilePath);

        [DllImport("kernel32")]
        static extern int GetPrivateProfileSectionNames(byte[] byReturnedValue, int nSize, String strFilePath);

        #region IIniFile Members

        public Result WriteStringValue(string strSection, string strKey, string strValue, string strFilePath)
        {
            return IniFile.WriteIniStringValue(strSection, strKey, strValue, strFilePath);
        }

        /// <summary>
        /// WriteIniStringValue
        /// Write a particular valuetype to the requested section in a Ini File
        /// </summary>
        /// <param name="strSection">Section in the Ini File</param>
        /// <param name="strKey">Keyname to be used</param>
        /// <param name="strValue">Value for the key</param>
        /// <param name="strFilePath">Path to the Ini File</param>
        public static Result WriteIniStringValue(String strSection, String strKey, String strValue, String strFilePath)
        {
            Result oResult = new Result(true, String.Empty);

            try
            {
                if (!WritePrivateProfileString(strSection, strKey, strValue, strFilePath))
                {
                    throw (new Win32Exception(Marshal.GetLastWin32Error()));
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "IniFile WriteIniStringValue: " + ex.Message);
                oResult.OpSucceeded = false;
                oResult.ErrMsg = "WriteIniStringValue: " + ex.Message;
            }

            return oResult;
        }

        public Result WriteSection(string strSection, StringCollection sbItems, string strFilePath)
        {
            return IniFile.WriteIniSection(strSection, sbItems, strFilePath);
        }

        /// <summary>
        /// WriteIniSection
        /// Write a complete INI-File section with key/value pairs to the requested section in a Ini File
        /// </summary>
        /// <param name="strSection">Section in the Ini File</param>
        /// <param name="sbItems">complete Section with key/value pairs</param>
        /// <param name="strFilePath">Path to the Ini File</param>
        public static Result WriteIniSection(String strSection, StringCollection sbItems, String strFilePath)
        {
            Result oResult = new Result(true, String.Empty);
            
            try
            {
                //byte array holding the section data to write to the INI file
                byte[] byValue = new byte[32768];
                Int32 iIndex = 0;

                for (Int32 i = 0; i < sbItems.Count; i++)
                {
                    String strKeyValueKey = sbItems[i];
                    int cbKeyValue = Encoding.Default.GetBytes(strKeyValueKey, 0, strKeyValueKey.Length, byValue, iIndex);
                    iIndex += cbKeyValue;
                    byValue[iIndex] = 0;
                    iIndex += 1;
                }

                byValue[iIndex] = 0;

                if (!WritePrivateProfileSection(strSection, byValue, strFilePath))
                {
                    throw (new Win32Exception(Marshal.GetLastWin32Error()));
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "IniFile WriteIniSection: " + ex.Message);
                oResult.ErrMsg = "WriteIniSection: " + ex.Message;
                oResult.OpSucceeded = false;
            }

            return oResult;
        }

        public string ReadStringValue(string strSection, string strKey, string strFilePath)
        {
            return IniFile.ReadIniStringValue(strSection, strKey, strFilePath);
        }

        /// <summary>
        /// ReadIniStringValue
        /// Read a String-Value from a requested section and key in an Ini-File
        /// </summary>
        /// <param name="strSection">Section in the Ini-File</param>
        /// <param name="strKey">Key that should be read</param>
        /// <param name="strFilePath">Path of the Ini-File</param>
        public static String ReadIniStringValue(String strSection, String strKey, String strFilePath)
        {
            StringBuilder strTemp = new StringBuilder(256);
            Int32 iReturn = GetPrivateProfileString(strSection, strKey, "", strTemp, strTemp.Capacity, strFilePath);
            while (iReturn >= strTemp.Capacity - 2)
            {
                strTemp = new StringBuilder(strTemp.Capacity * 2);
                iReturn = GetPrivateProfileString(strSection, strKey, "", strTemp, strTemp.Capacity, strFilePath);
            }
            if (iReturn != 0)
            {
                return strTemp.ToString();
            }
            return null; // yes this is the expected behavior otherwise 0 would have been returned
        }

        public int ReadIntValue(string strSection, string strKey, string strFilePath)
        {
            return IniFile.ReadIniIntValue(strSection, strKey, strFilePath);
        }

        /// <summary>
        /// ReadIniIntValue
        /// Read an Int-Value from a requested section and key in an Ini-File
        /// When no Int-Value is found, return -1
        /// </summary>
        /// <param name="strSection">Section in the Ini-File</param>
        /// <param name="strKey">Key that should be read</param>
        /// <param name="strFilePath">Path of the Ini-File</param>
        public static Int32 ReadIniIntValue(String strSection, String strKey, String strFilePath)
        {
            Int32 iReturn = -1; //not possible, therefore indicator

            return GetPrivateProfileInt(strSection, strKey, iReturn, strFilePath);
        }

        public StringCollection ReadSection(string strSection, string strFilePath)
        {
            return IniFile.ReadIniSection(strSection, strFilePath);
        }

        /// <summary>
        /// ReadIniSection
        /// Read a complete section and store it in a StringCollection
        /// </summary>
        /// <param name="strSection">Section in the Ini-File</param>
        /// <param name="strFilePath">Path of the Ini-File</param>
        public static StringCollection ReadIniSection(String strSection, String strFilePath)
        {
            StringCollection oValues = new StringCollection();

            byte[] byReturn = new byte[32768];
            Int32 iResult = 0;
            iResult = GetPrivateProfileSection(strSection, byReturn, byReturn.GetUpperBound(0), strFilePath);

            if (iResult > 0)
            {
                StringBuilder strBuilder = new StringBuilder();
                for (Int32 i = 0; i < iResult; i++)
                {
                    if (byReturn[i] != 0)
                    {
                        strBuilder.Append((char)byReturn[i]);
                    }
                    else
                    {
                        if (strBuilder.Length > 0)
                        {
                            oValues.Add(strBuilder.ToString());
                            strBuilder = new StringBuilder();
                        }
                    }
                }
            }

            return oValues;
        }

        public StringCollection ReadSectionNames(string strFilePath)
        {
            return ReadIniSectionNames(strFilePath);
        }

        /// <summary>
        /// ReadIniSectionNames
        /// Read all sections names from INI file and store it in a StringCollection
        /// </summary>
        /// <param name="strFilePath">Path of the Ini-File</param>
        public StringCollection ReadIniSectionNames(String strFilePath)
        {
            StringCollection oValues = new StringCollection();

            byte[] byReturn = new byte[32768];
            Int32 iResult = 0;
            iResult = GetPrivateProfileSectionNames(byReturn, byReturn.GetUpperBound(0), strFilePath);

            if (iResult > 0)
            {
                StringBuilder strBuilder = new StringBuilder();
                for (int i = 0; i < iResult; i++)
                {
                    if (byReturn[i] != 0)
                    {
                        strBuilder.Append((char)byReturn[i]);
                    }
                    else
                    {
                        if (strBuilder.Length > 0)
                        {
                            oValues.Add(strBuilder.ToString());
                            strBuilder = new StringBuilder();
                        }
                    }
                }
            }

            return oValues;
        }
        #endregion
    }
}
