/*
 * Prepares and removes the working databases of one Berater and Mandant pair. A zipped LuG
 * database is unpacked into a folder named after the pair; later the attached database is
 * detached, optionally deleted, and the folder removed. The path overload of DetachDeleteDatabase
 * does the detach work both for the number overload, which finds the path by SQL, and for the
 * folder cleanup. Every method catches its exceptions, logs them and returns a Result whose
 * ErrorMessage is a short numeric code string rather than readable text.
 */
using De.Torderel.CPWS.Framework.Utils.Files;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using De.Torderel.CPWS.Framework.Utils.DB;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Framework.Compression;
using System;
using System.IO;
using System.Text;

namespace Torderel.Custom.Pws.LuG2LODAS.Business
{
    public class DatabaseService
    {
        /// <summary>
        /// Holds no state; it only writes a debug log entry with the time and milliseconds.
        /// </summary>
        public DatabaseService()
        {
            LoggingService.Log(LogLevelEnum.Debug,
                DateTime.Now.ToString() + " "+DateTime.Now.Millisecond + "Compression Objekt instantiiert...");
        }

        #region Database

        /// <summary>
        /// The archive name comes from lugVersion and the target folder from the two numbers.
        /// databasePath is set before extraction, so the caller gets the folder even when unpacking
        /// fails. It stays empty when a number cannot be parsed.
        /// </summary>
        public Result UnzipDatabase(string dataPath, string configPath, string berater, string mandant, string lugVersion, string lugDbName, out string databasePath)
        {
            var result = new Result(false, "");
            databasePath = string.Empty;

            try
            {
                string source = string.Format("{0}\\Datenbanken\\LUG{1}.zip", configPath, lugVersion);
                // Both numbers are parsed and zero-padded to 7 and 5 digits, so berater "1234" and
                // mandant "56" give dataPath\0001234_00056. A non-numeric string throws
                // FormatException and ends in code 127.
                databasePath = string.Format("{0}\\{1:0000000}_{2:00000}",
                                             dataPath, int.Parse(berater), int.Parse(mandant));

                result = this.UnzipData(source, databasePath);
            }
            catch (DBFunctionsException ex)
            {
                // Failures raised by the database helper get their own code; every other
                // exception, including a parse failure, ends in 127.
                result.ErrorMessage = "128";
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
            }
            catch (Exception ex)
            {
                result.ErrorMessage = "127";
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Finds the pair's database by running the query stored under
        /// select_Anwendung_Berater_Mandantenuebernahme_DBPath in DB_Current.xml. Only BeraterLODAS
        /// and MandantLODAS are set, and all other placeholders keep their -1 defaults. The first
        /// value of the result column is then handed to the path overload.
        /// </summary>
        public Result DetachDeleteDatabase(int berater, int mandant, bool dbDelete)
        {
            Result result = new Result(false, "");
            try
            {
                var lstGateway = new LuGToLodasDbRepository();
                XmlQueryProvider xmlProvider = new XmlQueryProvider();

                MetaData md = new MetaData();
                md.MandantLODAS = mandant;
                md.BeraterLODAS = berater;

                StringBuilder sb;
                result = xmlProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_Anwendung_Berater_Mandantenuebernahme_DBPath", md, out sb);
                if (!result.OpSucceeded)
                    return result;

                // A missing tag leaves sb null, and the method then returns null instead of a
                // Result, so callers must check for null before reading OpSucceeded.
                if (sb == null)
                    return null;

                var csvPath = lstGateway.GetResultColumn(sb.ToString());
                // Only the first returned path is used; further rows are ignored.
                if (csvPath != null && csvPath.Length > 0)
                {
                    result = DetachDeleteDatabase(csvPath[0], dbDelete);
                }
                else
                {
                    result.ErrorMessage = string.Format("Die Datenbank {0} \r\nist nicht vorhanden!", string.Empty);
                    return result;
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "DatabaseService.DeleteDatabase() failed : " + ex.Message);
                result.ErrorMessage = "124";
            }
            return result;
        }

        /// <summary>
        /// DBFunctions turns the file path into a connection string before the path is checked. The
        /// database is detached first and deleted only if the detach succeeded and dbDelete is set.
        /// The delete result then replaces the detach result.
        /// </summary>
        public Result DetachDeleteDatabase(string path, bool dbDelete = false)
        {
            Result result = new Result(false, "");
            try
            {
                string connectionString;
                var dbFunc = new DBFunctions(path, out connectionString);
                if (path != "")
                {
                    result = DBAccess.DetachDatabase(connectionString);
                    if (!result.OpSucceeded)
                        return result;

                    if (dbDelete)
                        result = DBAccess.DeleteDatabase(connectionString);
                }
                else
                {
                    result.ErrorMessage = "Die Datenbank ist nicht vorhanden!";
                    return result;
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "DatabaseService.DeleteDatabase() failed : " + ex.Message);
                result.ErrorMessage = "124";
            }
            return result;
        }

        public Result DeleteConsultClientDirectory(int berater, int mandant)
        {
            Result result = new Result(false, "");
            try
            {
                // Uses the same folder naming as UnzipDatabase, rooted at Common.AppDataDirectory.
                // If the folder is absent, nothing is done and the Result stays unsuccessful with
                // an empty message.
                var consultClientDir = string.Format("{0}\\{1:0000000}_{2:00000}", Common.AppDataDirectory, berater, mandant);
                if (Directory.Exists(consultClientDir))
                {
                    foreach (var file in Directory.GetFiles(consultClientDir))
                    {
                        // Database files are matched on the upper-cased full path. The data file
                        // is detached and deleted through the path overload, and the log file is
                        // skipped, so neither goes through FileIO.RemoveFile.
                        if (file.ToUpper().Contains(Constants.DBPath.LuGLDF) || file.ToUpper().Contains(Constants.DBPath.LuGMDF))
                        {
                            if (file.ToUpper().Contains(Constants.DBPath.LuGMDF))
                                this.DetachDeleteDatabase(file, true);

                            continue;
                        }
                        FileIO.RemoveFile(file, true);
                    }

                    // On this path the Result comes straight from FileIO.RemoveDirectory.
                    return FileIO.RemoveDirectory(consultClientDir, true, true);
                }
            }
            catch (DirectoryNotFoundException ex1)
            {
                LoggingService.Log(LogLevelEnum.Error, "Das zu löschende Verzeichnis existiert nicht: " + ex1.StackTrace + "\r\n" + ex1.Message);
                result.ErrorMessage = "124";
            }
            catch (FileNotFoundException ex2)
            {
                LoggingService.Log(LogLevelEnum.Error,
                    "Eine zu löschende Datei  existiert nicht:  " + ex2.StackTrace + "\r\n" + ex2.Message);
                result.ErrorMessage = "124";
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error,
                    "Allgemeiner Fehler beim Löschen eines Verzeichnisses:  " + ex.StackTrace + "\r\n" + ex.Message);
                result.ErrorMessage = "124";
            }
            return result;
        }


        public Result DeleteSihoResponseDirectory()
        {
            // Starts as success, so an absent directory counts as done; only a failed delete turns
            // it into code 124.
            Result result = new Result(true, string.Empty);
            string dirPath = Common.DirectoryPaths.SIHOResponseDirectory;
            if (Directory.Exists(dirPath))
            {
                try
                {
                    // Deletes the directory together with all its files and subfolders in one
                    // call.
                    Directory.Delete(dirPath, true);
                }
                catch (IOException ex)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Verzeichnis konnte nicht gefunden werden, bzw. die Berechtigung fehlt." + ex.StackTrace + "\r\n" + ex.Message);
                    result.OpSucceeded = false;
                    result.ErrorMessage = "124";
                }
                catch (Exception ex)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Verzeichnis konnte nicht gelöscht werden." + ex.StackTrace + "\r\n" + ex.Message);
                    result.OpSucceeded = false;
                    result.ErrorMessage = "124";
                }
            }
            return result;
        }


        /// <summary>
        /// Removes each subfolder of RZDaten with its files, leaving files directly inside RZDaten
        /// and the RZDaten folder itself. The result is never marked succeeded, so an empty
        /// ErrorMessage is what tells a finished run from a caught failure with code 124.
        /// </summary>
        public Result DeleteRzDaten()
        {
            Result result = new Result(false, "");
            try
            {
                var rZDatenDir = string.Format("{0}\\RZDaten", Common.AppDataDirectory);
                if (Directory.Exists(rZDatenDir))
                {
                    foreach (var dir in Directory.GetDirectories(rZDatenDir))
                    {
                        foreach(var fileString in Directory.GetFiles(dir))
                        {
                            FileIO.RemoveFile(fileString, true);
                        }

                        FileIO.RemoveDirectory(dir, true, true);
                    }
                }
            }
            catch (DirectoryNotFoundException ex1)
            {
                LoggingService.Log(LogLevelEnum.Error, "Das zu löschende Verzeichnis existiert nicht: " + ex1.StackTrace + "\r\n" + ex1.Message);
                result.ErrorMessage = "124";
            }
            catch (FileNotFoundException ex2)
            {
                LoggingService.Log(LogLevelEnum.Error,
                    "Eine zu löschende Datei  existiert nicht:  " + ex2.StackTrace + "\r\n" + ex2.Message);
                result.ErrorMessage = "124";
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error,
                    "Allgemeiner Fehler beim Löschen eines Verzeichnisses:  " + ex.StackTrace + "\r\n" + ex.Message);
                result.ErrorMessage = "124";
            }
            return result;
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Returns code 127 when the archive file is missing; otherwise it creates the target
        /// folder if needed and extracts into it. Success is set whenever no exception occurs,
        /// including when the archive reports Exists as false and nothing is extracted. Exceptions
        /// map to codes: archive errors 110, missing directory 123, missing file 111, anything else
        /// 112.
        /// </summary>
        private Result UnzipData(string sourceFile, string destinationDir)
        {
            Result result = new Result(false, "");
            try
            {
                if (!File.Exists(sourceFile))
                {
                    result.ErrorMessage = "127";
                    // Logs the bare code, not a message text.
                    LoggingService.Log(LogLevelEnum.Error, result.ErrorMessage);
                    return result;
                }

                if (!Directory.Exists(destinationDir))
                {
                    FileIO.EnsureDirectoryExists(destinationDir);
                }

                CompressionService compressionService = new CompressionService();
                IArchive archive = compressionService.OpenDiskArchive(sourceFile);

                if (archive.Exists)
                {
                    archive.ExtractContentsTo(destinationDir);
                }
                archive = null;

                LoggingService.Log(LogLevelEnum.Debug, DateTime.Now.ToString() + " " + DateTime.Now.Millisecond + "Archiv entpackt...");

                result.OpSucceeded = true;
            }
            catch (Torderel.Framework.Compression.ArchiveException ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Fehler beim Entzippen der Datei " + sourceFile + ": " + ex.StackTrace);
                result.ErrorMessage = "110";
            }
            catch (DirectoryNotFoundException ex1)
            {
                LoggingService.Log(LogLevelEnum.Error,
                    "Das Verzeichnis " + sourceFile + " existiert nicht: " + ex1.StackTrace);
                result.ErrorMessage = "123";
            }
            catch (FileNotFoundException ex2)
            {
                LoggingService.Log(LogLevelEnum.Error,
                    "Die Datei " + sourceFile + " existiert nicht:  " + ex2.StackTrace);
                result.ErrorMessage = "111";
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error,
                    "Allgemeiner Fehler beim Entzippen der Datei " + sourceFile + ":  " + ex.StackTrace);
                result.ErrorMessage = "112";
            }
            return result;
        }

        #endregion
    }
}
