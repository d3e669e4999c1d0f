/*
 * Looks up message texts and captions by id in ErrorMessages.xml from the configuration folder.
 * The file is loaded once into a static field kept for the life of the process.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Xml
{
    public static class XmlErrorMessageTranslator
    {
        private static XElement _xmlFile;

        /// <summary>
        /// Loads only while nothing is cached; a missing or malformed file throws to the caller.
        /// </summary>
        public static void LoadXmlFile()
        {
            if (_xmlFile == null)
                _xmlFile = XElement.Load(Path.Combine(Common.AppConfigDirectory, "ErrorMessages.xml"));
        }

        /// <summary>
        /// Compares each child element's id text exactly with errorId. First throws when no element
        /// matches, and an element lacking id or value also throws.
        /// </summary>
        public static string GetMessageValue(string errorId)
        {
            XmlErrorMessageTranslator.LoadXmlFile();
            return
                _xmlFile.Elements()
                    .Where(xElement => xElement.Element("id").Value == errorId)
                    .Select(xElement => xElement.Element("value")).First().Value;
        }

        /// <summary>
        /// Same lookup, but returns the text of the header element.
        /// </summary>
        public static string GetMessageCaption(string errorId)
        {
            XmlErrorMessageTranslator.LoadXmlFile();
            return
                _xmlFile.Elements()
                    .Where(xElement => xElement.Element("id").Value == errorId)
                    .Select(xElement => xElement.Element("header")).First().Value;
        }
    }
}
