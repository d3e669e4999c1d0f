/*
 * Stand-in for the host's DBMpro shuttle-file export, written for this project: builds a complete
 * SIHO.dvsdpws from a folder of CSV files, so that sample backups can be kept as readable sources
 * (the computing-centre stand-in, CC/RzStandIn.cs, builds it from <advisor>/<client>/Sicherung/).
 *
 * File = 643-byte header + payload.
 *   Header: "dvshuttle" and a blank-padded text at offset 0, the password at offset 611 (32 bytes,
 *   Windows-1252, padded with blanks). ShuttleFileDbWriter (004) takes the password from there and
 *   cuts the header off.
 *   Payload: a ZIP archive (read by DBMService.cs):
 *     password.sha256                                 lowercase hex SHA-256 of the password (PasswordHash)
 *     Torderel.Pws.LugW32.Dbm/0/0/<k>_<schema>.<table>.csv   table k: the CSV file, byte for byte
 *     Torderel.Pws.LugW32.Dbm/1_TableOfContent.xml    the table of contents (last sub-stream of the topic)
 *   The table of contents is the DataContract XML of 004's TableOfContent (namespace
 *   http://xml.torderel.de/pws/basis/dbm) with one ProductivityContent (StreamIndex 0) and one
 *   DataStreamContent per CSV (StreamIndex k); its AdditionalMetaInformation is 004's PackageMetadata
 *   XML (namespace http://xml.torderel.de/pws/lug/dbm) naming schema and table as the "Productive"
 *   entity and ExportedRows = the CSV's records after the header line.
 * CSV files are named <schema>.<table>.csv, taken in ordinal order of their names; the dialect is the
 * one of 004's DataReader2StreamBase, described in stubs/RzStore/README.md.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Torderel.DBMpro.StandIn
{
    public static class ShuttleFileBuilder
    {
        public const string DefaultPassword = "LUG2LODAS";
        public const string PasswordEntry = "password.sha256";
        public const int HeaderLength = 643;
        public const int PasswordOffset = 611;
        public const int PasswordLength = 32;
        private const string Topic = "Torderel.Pws.LugW32.Dbm";

        private static readonly XNamespace Toc = "http://xml.torderel.de/pws/basis/dbm";
        private static readonly XNamespace Pkg = "http://xml.torderel.de/pws/lug/dbm";
        private static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);

        /// <summary>The file built from the folder's CSV files, or null when the folder is missing or has none.</summary>
        public static byte[] TryBuildFromFolder(string csvFolder, string password = DefaultPassword)
        {
            return Directory.Exists(csvFolder) && Directory.GetFiles(csvFolder, "*.csv").Length > 0
                ? Build(csvFolder, password)
                : null;
        }

        /// <summary>The complete shuttle file (header + payload) for the folder's CSV files.</summary>
        public static byte[] Build(string csvFolder, string password)
        {
            var csvFiles = Directory.GetFiles(csvFolder, "*.csv")
                                    .Where(f => f.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                                    .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToList();
            var contents = new XElement(Toc + "DataStreamContents");
            var payload = new MemoryStream();
            using (var zip = new ZipArchive(payload, ZipArchiveMode.Create, true))
            {
                WriteEntry(zip, PasswordEntry, Encoding.ASCII.GetBytes(PasswordHash(password)));
                for (int k = 0; k < csvFiles.Count; k++)
                {
                    var name = Path.GetFileNameWithoutExtension(csvFiles[k]);
                    var dot = name.IndexOf('.');
                    if (dot <= 0 || dot == name.Length - 1)
                        throw new InvalidDataException("Shuttle file builder: '" + csvFiles[k] + "' is not named <schema>.<table>.csv.");
                    string schema = name.Substring(0, dot), table = name.Substring(dot + 1);
                    var csv = File.ReadAllBytes(csvFiles[k]);
                    WriteEntry(zip, string.Format("{0}/0/0/{1}_{2}.csv", Topic, k, name), csv);

                    var package = new XElement(Pkg + "Package",
                        new XElement(Pkg + "DatabaseVersion", ""),
                        new XElement(Pkg + "ExportedRows", Math.Max(0, CountRecords(csv) - 1)),
                        new XElement(Pkg + "MetadataVersion", "1.0"),
                        new XElement(Pkg + "PackageContentType", "Table"),
                        new XElement(Pkg + "PackageDefinition", name),
                        new XElement(Pkg + "PackageDescription",
                            new XElement(Pkg + "Entities",
                                new XElement(Pkg + "EntityDescription",
                                    new XElement(Pkg + "EntityType", "Productive"),
                                    new XElement(Pkg + "SchemaName", schema),
                                    new XElement(Pkg + "TableName", table))),
                            new XElement(Pkg + "LogicalName", name)),
                        new XElement(Pkg + "PackageType", "ClientData"));
                    contents.Add(new XElement(Toc + "DataStreamContent",
                        new XElement(Toc + "AdditionalMetaInformation", package.ToString(SaveOptions.DisableFormatting)),
                        new XElement(Toc + "PackageName", name),
                        new XElement(Toc + "StreamIndex", k)));
                }
                var toc = new XElement(Toc + "TableOfContent",
                    new XElement(Toc + "ProductivityContents",
                        new XElement(Toc + "ProductivityContent",
                            contents,
                            new XElement(Toc + "Productivity"),
                            new XElement(Toc + "StreamIndex", 0),
                            new XElement(Toc + "Version", "1.0"))));
                WriteEntry(zip, Topic + "/1_TableOfContent.xml", Encoding.UTF8.GetBytes(toc.ToString()));
            }
            return Header(password).Concat(payload.ToArray()).ToArray();
        }

        /// <summary>Lowercase hex SHA-256 of the password's Windows-1252 bytes, trailing blanks and NULs removed.</summary>
        public static string PasswordHash(string password)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Cp1252.GetBytes((password ?? "").TrimEnd(' ', '\0')));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        private static byte[] Header(string password)
        {
            var pw = Cp1252.GetBytes(password ?? "");
            if (pw.Length > PasswordLength) throw new ArgumentException("Shuttle file builder: the password has more than 32 bytes.");
            var header = Cp1252.GetBytes("dvshuttle DBMpro stand-in; payload: ZIP (stubs/RzStore/README.md)".PadRight(HeaderLength));
            for (int i = 0; i < PasswordLength; i++) header[PasswordOffset + i] = i < pw.Length ? pw[i] : (byte)' ';
            return header;
        }

        private static void WriteEntry(ZipArchive zip, string name, byte[] bytes)
        {
            using (var s = zip.CreateEntry(name).Open()) s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>CSV records as DataReader2StreamBase reads them: line breaks inside quotes do not end one.</summary>
        private static int CountRecords(byte[] csv)
        {
            int records = 0;
            bool inQuotes = false, any = false;
            foreach (var b in csv)
            {
                any = true;
                if (b == '"') inQuotes = !inQuotes;
                else if (b == '\n' && !inQuotes) { records++; any = false; }
            }
            return any ? records + 1 : records;
        }
    }
}
