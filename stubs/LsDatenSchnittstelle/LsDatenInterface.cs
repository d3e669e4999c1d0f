/*
 * Stand-in for LODAS's import interface (the COM class behind ILsDatenInterface), written for this
 * project. LODAS itself cannot be had here, and Mono has no COM. The program's project compiles this
 * file into the program where the build is not on Windows (only the program's own assembly can
 * implement its embedded interop interface), and LodasImporter finds the class by its type name.
 * DatenEinlesen reads an import file as LodasImportFileWriter writes it and checks it:
 *   [ALLGEMEIN]        Ziel=LODAS, BeraterNr and MandantenNr as numbers, Feldtrennzeichen (default ';'),
 *                      Stringbegrenzer (optional), Datumsformat TT.MM.JJJJ when given
 *   [SATZBESCHREIBUNG] lines "<satz>;<tabelle>;<feld>;...;": every record number once, with a table
 *                      and at least one field
 *   [STAMMDATEN], [BEWEGUNGSDATEN]  lines "<satz>;<wert>;...;": the record must be described and the
 *                      line must have as many values as its description has fields; a string value
 *                      stands in the Stringbegrenzer
 * Empty lines and lines starting with "//" are skipped; any other section is an error. Nothing is
 * stored in a LODAS database: the file is accepted (true) or rejected (false), and the protocol text
 * of the last call (GetLastProtocolText) says what was read and which lines failed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TORDEREL.InterOp.LsDatenSchnittstelle
{
    public class LsDatenInterface : ILsDatenInterface
    {
        private static readonly string[] DataSections = { "STAMMDATEN", "BEWEGUNGSDATEN" };
        private string _protocol = string.Empty;
        private short _silentMode;

        public bool SetSilentMode(short iSilentModeKz)
        {
            _silentMode = iSilentModeKz;
            return true;
        }

        public bool GetLastProtocolText(ref string pbstrProtText)
        {
            pbstrProtText = _protocol;
            return true;
        }

        public bool DatenEinlesen(string pszDateiName)
        {
            var protocol = new StringBuilder();
            var errors = new List<string>();
            protocol.AppendLine("LODAS-Import (Stand-in): " + pszDateiName);
            try
            {
                var lines = File.ReadAllLines(pszDateiName.Replace('\\', Path.DirectorySeparatorChar), Encoding.GetEncoding(1252));
                var allgemein = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var descriptions = new Dictionary<string, string[]>();
                var sectionsSeen = new List<string>();
                var records = 0;
                string section = null;
                string separator = ";", delimiter = "";

                for (var i = 0; i < lines.Length; i++)
                {
                    var line = lines[i].Trim();
                    var where = "Zeile " + (i + 1) + ": ";
                    if (line.Length == 0 || line.StartsWith("//")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim().ToUpperInvariant();
                        sectionsSeen.Add(section);
                        if (section != "ALLGEMEIN" && section != "SATZBESCHREIBUNG" && !DataSections.Contains(section))
                            errors.Add(where + "unbekannter Abschnitt [" + section + "]");
                        if (section == "SATZBESCHREIBUNG" || DataSections.Contains(section))
                        {
                            // the header is complete once the first other section starts
                            separator = Value(allgemein, "Feldtrennzeichen", ";");
                            delimiter = Value(allgemein, "Stringbegrenzer", "");
                        }
                        continue;
                    }

                    switch (section)
                    {
                        case null:
                            errors.Add(where + "Text vor dem ersten Abschnitt");
                            break;
                        case "ALLGEMEIN":
                            var eq = line.IndexOf('=');
                            if (eq <= 0) errors.Add(where + "kein Eintrag Name=Wert: " + line);
                            else allgemein[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                            break;
                        case "SATZBESCHREIBUNG":
                            var description = Split(line, separator, "");
                            if (description.Count < 3 || !IsNumber(description[0]) || description.Skip(1).Any(string.IsNullOrEmpty))
                                errors.Add(where + "ungültige Satzbeschreibung: " + line);
                            else if (descriptions.ContainsKey(description[0]))
                                errors.Add(where + "Satz " + description[0] + " ist doppelt beschrieben");
                            else
                                descriptions[description[0]] = description.Skip(1).ToArray();
                            break;
                        default:
                            if (!DataSections.Contains(section)) break;
                            records++;
                            string error;
                            if (!CheckRecord(line, separator, delimiter, descriptions, out error))
                                errors.Add(where + error);
                            break;
                    }
                }

                CheckHeader(allgemein, sectionsSeen, errors);
                protocol.AppendLine(string.Format("Berater {0}, Mandant {1}: {2} Satzbeschreibungen, {3} Datensätze",
                    Value(allgemein, "BeraterNr", "?"), Value(allgemein, "MandantenNr", "?"), descriptions.Count, records));
            }
            catch (Exception e)
            {
                errors.Add("Die Datei kann nicht gelesen werden: " + e.Message);
            }

            foreach (var error in errors)
                protocol.AppendLine("Fehler: " + error);
            protocol.AppendLine(errors.Count == 0 ? "Die Daten wurden fehlerfrei eingelesen." : "Die Daten wurden nicht übernommen (" + errors.Count + " Fehler).");
            _protocol = protocol.ToString();
            return errors.Count == 0;
        }

        private static void CheckHeader(Dictionary<string, string> allgemein, List<string> sectionsSeen, List<string> errors)
        {
            if (!sectionsSeen.Contains("ALLGEMEIN")) errors.Add("Abschnitt [ALLGEMEIN] fehlt");
            if (!sectionsSeen.Contains("SATZBESCHREIBUNG")) errors.Add("Abschnitt [SATZBESCHREIBUNG] fehlt");
            if (!sectionsSeen.Any(s => DataSections.Contains(s))) errors.Add("kein Datenabschnitt ([STAMMDATEN] oder [BEWEGUNGSDATEN])");
            if (!sectionsSeen.Contains("ALLGEMEIN")) return;
            if (!"LODAS".Equals(Value(allgemein, "Ziel", ""), StringComparison.OrdinalIgnoreCase)) errors.Add("[ALLGEMEIN] Ziel ist nicht LODAS");
            if (!IsNumber(Value(allgemein, "BeraterNr", ""))) errors.Add("[ALLGEMEIN] BeraterNr fehlt oder ist keine Zahl");
            if (!IsNumber(Value(allgemein, "MandantenNr", ""))) errors.Add("[ALLGEMEIN] MandantenNr fehlt oder ist keine Zahl");
            var dateFormat = Value(allgemein, "Datumsformat", "TT.MM.JJJJ");
            if (dateFormat != "TT.MM.JJJJ") errors.Add("[ALLGEMEIN] Datumsformat " + dateFormat + " wird nicht unterstützt");
        }

        private static bool CheckRecord(string line, string separator, string delimiter, Dictionary<string, string[]> descriptions, out string error)
        {
            error = null;
            List<string> values;
            try
            {
                values = Split(line, separator, delimiter);
            }
            catch (FormatException e)
            {
                error = e.Message + ": " + line;
                return false;
            }
            string[] description;
            if (!descriptions.TryGetValue(values[0], out description))
            {
                error = "Satz " + values[0] + " hat keine Satzbeschreibung: " + line;
                return false;
            }
            var fields = description.Length - 1;
            if (values.Count - 1 != fields)
            {
                error = string.Format("Satz {0} ({1}) hat {2} Werte, die Satzbeschreibung {3} Felder: {4}", values[0], description[0], values.Count - 1, fields, line);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The fields of a line; a separator at its end closes the last field. Text in the string
        /// delimiter may hold the separator; the delimiter must close it.
        /// </summary>
        private static List<string> Split(string line, string separator, string delimiter)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                if (delimiter.Length > 0 && string.CompareOrdinal(line, i, delimiter, 0, delimiter.Length) == 0)
                {
                    quoted = !quoted;
                    i += delimiter.Length - 1;
                    continue;
                }
                if (!quoted && string.CompareOrdinal(line, i, separator, 0, separator.Length) == 0)
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                    i += separator.Length - 1;
                    continue;
                }
                field.Append(line[i]);
            }
            if (quoted) throw new FormatException("Stringbegrenzer nicht geschlossen");
            if (field.Length > 0 || !line.EndsWith(separator)) fields.Add(field.ToString().Trim());
            return fields;
        }

        private static string Value(Dictionary<string, string> allgemein, string key, string fallback)
        {
            string value;
            return allgemein.TryGetValue(key, out value) ? value : fallback;
        }

        private static bool IsNumber(string text)
        {
            long number;
            return long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
        }
    }
}
