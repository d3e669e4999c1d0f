using De.Torderel.CPWS.Framework.Utils.Helpers;
using System.Collections.Specialized;

namespace De.Torderel.CPWS.Framework.Utils.Files
{
    /// <summary>
    /// Interface of all ini files
    /// </summary>
    internal interface IIniFile
    {

        /// <summary>
        /// Writes a String Value to an Ini - File
        /// </summary>
        /// <param name="strSection">name of the section in the ini file</param>
        /// <param name="strKey">name of the key in the section</param>
        /// <param name="strValue">the value itself</param>
        /// <param name="strFilePath">filesystem path to the ini file</param>
        /// <returns>Object which holds the result</returns>
        Result WriteStringValue(string strSection, string strKey, string strValue, string strFilePath);

        /// <summary>
        /// Writes a whole section into an Ini-File
        /// </summary>
        /// <param name="strSection">name of the section in the ini file</param>
        /// <param name="sbItems">container which holds all key=value pairs which should be written into the section</param>
        /// <param name="strFilePath">filesystem path to the ini file</param>
        /// <returns>Object which holds the result</returns>
        Result WriteSection(string strSection, StringCollection sbItems, string strFilePath);

        /// <summary>
        /// reads a value from an ini file
        /// </summary>
        /// <param name="strSection">name of the section in the ini file</param>
        /// <param name="strKey">name of the key in the section</param>
        /// <param name="strFilePath">filesystem path to the ini file</param>
        /// <returns>the value which was read from the given location in the ini file</returns>
        string ReadStringValue(string strSection, string strKey, string strFilePath);

        /// <summary>
        /// reads a value from an ini file as int
        /// </summary>
        /// <param name="strSection">name of the section in the ini file</param>
        /// <param name="strKey">name of the key in the section</param>
        /// <param name="strFilePath">filesystem path to the ini file</param>
        /// <returns>the value which was read from the given location in the ini file</returns>
        int ReadIntValue(string strSection, string strKey, string strFilePath);


        /// <summary>
        /// reads a section from an ini file
        /// </summary>
        /// <param name="strSection">name of the section in the ini file</param>
        /// <param name="strFilePath">filesystem path to the ini file</param>
        /// <returns>collection of the values which were read from the given location in the ini file</returns>
        StringCollection ReadSection(string strSection, string strFilePath);


        /// <summary>
        /// reads all the Section names from an ini file
        /// </summary>
        /// <param name="strFilePath">filesystem path to the ini file</param>
        /// <returns>collection of the value names which were read from the given location in the ini file</returns>
        StringCollection ReadSectionNames(string strFilePath);

    }
}
