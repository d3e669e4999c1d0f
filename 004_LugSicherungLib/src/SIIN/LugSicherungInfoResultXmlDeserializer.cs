/*
 * Turns an XML answer string into a LugSicherungInfoResult with XmlSerializer. Malformed XML or a
 * different root element makes Deserialize throw InvalidOperationException.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LugSicherungLib.SIIN
{
    public static class LugSicherungInfoResultXmlDeserializer
    {
        public static LugSicherungInfoResult Deserialize(string data)
        {
            LugSicherungInfoResult info;
            using (var reader = XmlReader.Create(new StringReader(data)))
            {
                var serializer = new XmlSerializer(typeof(LugSicherungInfoResult));
                info = serializer.Deserialize(reader) as LugSicherungInfoResult;
            }

            return info;
        }
    }
}
