/*
 * Holds one backup entry read from XML, with every field kept as text. From these fields it
 * derives a combined date-time and a parenthesised text line.
 */
using System;
using System.Xml.Serialization;

namespace LugSicherungLib.SIIN
{
    public class LugSicherungInfoData : Interfaces.ILugSicherungInfoData
    {
        [XmlElement(ElementName = "Beraternummer")]
        public string BeraterNr { get; set; }

        [XmlElement(ElementName = "Mandantennummer")]
        public string MandantenNr { get; set; }

        [XmlElement]
        public string Sicherungsdatum { get; set; }

        [XmlElement]
        public string Sicherungszeit { get; set; }

        [XmlElement]
        public string LfdNummer { get; set; }

        [XmlElement(ElementName = "PCVersion")]
        public string LugVersion { get; set; }

        [XmlElement]
        public string OB5 { get; set; }

        [XmlElement]
        public string Mandantenname { get; set; }

        /// <summary>
        /// Joins the first 10 characters of Sicherungsdatum and the last 8 of Sicherungszeit with a
        /// 'T' and parses the result. A null field, a field that is too short or text that cannot
        /// be parsed gives null instead of an exception.
        /// </summary>
        [XmlIgnore]
        public virtual DateTime? FullSicherungsdatum
        {
            get
            {
                try
                {
                    var datum = Sicherungsdatum.Substring(0, 10);
                    var zeit = Sicherungszeit.Substring(Sicherungszeit.Length - 8, 8);

                    return DateTime.Parse(datum + "T" + zeit);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Mandantenname must not be null, because Replace is called on it. Its single quotes are
        /// removed so the quoted field stays intact. A null FullSicherungsdatum appears as an empty
        /// field.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                    "({0},{1},'{2}','{3}',{4},'{5}','{6}')",
                        BeraterNr,
                        MandantenNr,
                        Mandantenname.Replace("'", ""),
                        FullSicherungsdatum,
                        LfdNummer,
                        LugVersion,
                        OB5
                        );
        }
    }
}
