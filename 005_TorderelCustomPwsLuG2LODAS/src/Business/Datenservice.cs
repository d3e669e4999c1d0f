/*
 * Manages the per-client working folder and the database attached from it. UnzipDatabase builds
 * the folder name from the Berater and Mandant numbers and extracts the versioned LUG zip into it
 * through the private UnzipData helper. The DetachDeleteDatabase overloads either look up a
 * database path in the application work database or take one directly, then detach it and
 * optionally delete it. The remaining methods empty and remove the client folder, the SIHO
 * response folder and the RZDaten subfolders. Every public method reports through a Result whose
 * ErrMsg carries a numeric code string or a text, and logs exceptions instead of throwing them.
 */
using System;
using System.IO;
using System.Text;
using Torderel.Framework.Compression;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using De.Torderel.CPWS.Framework.Utils.DB;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;

namespace Torderel.Custom.Pws.LuG2LODAS.Business
{
    /// <summary>
    /// Business object for all actions with databases and files
    /// </summary>
    public class DatenService
    {
        /// <summary>
        /// File name markers matched against upper-cased paths in DeleteConsultClientDirectory;
        /// they must stay upper case because only the file path is upper-cased before the
        /// comparison.
        /// </summary>
        private const string LugLdf = "LUG.LDF";
        private const string LugMdf = "LUG.MDF";

        /// <summary>
        /// ctor logs its instantiation
        /// </summary>
        public DatenService()
        {
            // Only logs a timestamp with its millisecond part; the class has no instance state,
            // just the two constants.
            LoggingService.Log(LogLevelEnum.Info,
                    DateTime.Now.ToString() + " " + DateTime.Now.Millisecond +
                    "Compression Objekt instantiiert...");
        }

        /// <summary>
        /// Entpackt die für die Institutionen benötigte Datenbank LUG.zip
        /// für die spätere Ermittlung der IV-Besonderheiten in das Arbeitsverzeichnis
        /// </summary>
        /// <param name="dataPath"></param>
        /// <param name="configPath"></param>
        /// <param name="berater"></param>
        /// <param name="mandant"></param>
        /// <param name="lugVersion"></param>
        /// <param name="lugDbName"></param>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public Result UnzipDatabase(string dataPath, string configPath, string berater, string mandant,
            string lugVersion, string lugDbName, out string databasePath)
        {
            // Starts as failed with an empty message, so an exception before UnzipData returns
            // still yields a failure that carries only the catch block's code.
            var result = new Result(false, "");
            databasePath = string.Empty;
            try
            {
                // The archive name includes the LuG version, e.g. configPath C:\Cfg and lugVersion
                // 12 give C:\Cfg\Datenbanken\LUG12.zip.
                var source = string.Format("{0}\\Datenbanken\\LUG{1}.zip", configPath, lugVersion);

                // Parsing then formatting pads both numbers: berater "123" and mandant "45" give
                // dataPath\0000123_00045, the same naming DeleteConsultClientDirectory uses. A
                // non-numeric value throws FormatException and ends in code 127. The out value is
                // set before unzipping, so callers receive the path even when UnzipData fails.
                databasePath = string.Format("{0}\\{1:0000000}_{2:00000}", dataPath, int.Parse(berater), int.Parse(mandant));
                result = UnzipData(source, databasePath);
            }
            catch (DBFunctionsException dbEx)
            {
                // DBFunctionsException has to stay before the general catch so it keeps its own
                // code, 128.
                result.ErrMsg = "128";
                LoggingService.Log(LogLevelEnum.Error, dbEx.Message);
            }
            catch (Exception ex)
            {
                result.ErrMsg = "127";
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Löscht die LuG-Datenbank im Hintergrund
        /// </summary>
        /// <param name="berater"></param>
        /// <param name="mandant"></param>
        /// <param name="dbDelete"></param>
        /// <returns></returns>
        public Result DetachDeleteDatabase(
            int berater,
            int mandant,
            bool dbDelete
            )
        {
            // Looks up the client database's stored path by Berater and Mandant, then hands it to
            // the path overload below.
            var result = new Result(false, "");

            try
            {
                // Opens the work database named by Common.AppWorkDb only to look up where the
                // client database lives.
                var lugToLodasDbContext = new LugToLodasDbContext(Common.AppWorkDb);
                StringBuilder sqlQueryStmt = null;

                var xmlDataContext = new Xml.XmlDataContext();

                var data = new MetaData { MandantLODAS = mandant, BeraterLODAS = berater };
                // The named query template comes from the current XML query set and is filled with
                // the client numbers in MetaData; a failed lookup returns its Result unchanged.
                result = xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.Current, "select_Anwendung_Berater_Mandantenuebernahme_DBPath", data, null, out sqlQueryStmt);
                if (!result.OpSucceeded)
                {
                    return result;
                }

                if (sqlQueryStmt == null)
                {
                    // With no statement built, the method returns null instead of a Result, so
                    // callers must check for null as well as OpSucceeded.
                    return null;
                }

                // GetResultColumn yields one column of values, of which only the first, the stored
                // database path, is used; the context is closed right after this single query.
                var sqlResult = lugToLodasDbContext.GetResultColumn(sqlQueryStmt.ToString());
                lugToLodasDbContext.Close();

                // A found path goes to the string overload, which does the detach and the optional
                // delete.
                if (sqlResult != null && sqlResult.Length > 0)
                {
                    //Datenbank löschen
                    result = DetachDeleteDatabase(sqlResult[0],dbDelete);
                }
                else
                {
                    result.OpSucceeded = false;
                    result.ErrMsg = string.Format("Die Datenbank {0} \r\nist nicht vorhanden!", string.Format("{0:0000000}_{1:00000}", berater, mandant));
                    return result;
                }

            }
            catch (System.Exception ex)
            {
                // Any exception from the lookup or the detach is logged and turned into code 124.
                LoggingService.Log(LogLevelEnum.Error, "DatenService.DeleteDatabase() failed : " + ex.Message);
                result.ErrMsg = "124";
            }
            return result;
        }


        /// <summary>
        /// Works on a database file path: DBFunctions derives the key that DBAccess uses to address
        /// the attached database. The detach always runs first and a failed detach returns at once,
        /// so DeleteDatabase only runs after a successful detach. With dbDelete false, the default,
        /// the database is only detached.
        /// </summary>
        public Result DetachDeleteDatabase(string path, bool dbDelete = false)
        {
            var result = new Result(false, "");

            try
            {
                string key;
                var dbFunction = new DBFunctions(path, out key);
                if (path != "")
                {
                    //Datenbank aus SQL-Server entfernen
                    result = DBAccess.DetachDatabase(key);

                    if (!result.OpSucceeded)
                    {
                        return result;
                    }

                    //Datenbank löschen
                    if(dbDelete)
                        result = DBAccess.DeleteDatabase(key);
                }
                else
                {
                    // An empty path yields a text message instead of a numeric code.
                    result.ErrMsg = "Die Datenbank ist nicht vorhanden!";
                    return result;
                }

            }
            catch (System.Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "DatenService.DeleteDatabase() failed : " + ex.Message);
                result.ErrMsg = "124";
            }
            return result;
        }
        /// <summary>
        /// Löscht das ConsultClient-Verzeichnis des angegebenen Beraters und Mandanten
        /// </summary>
        /// <param name="berater"></param>
        /// <param name="mandant"></param>
        /// <returns></returns>
        public Result DeleteConsultClientDirectory(
            int berater,
            int mandant
            )
        {
            var result = new Result(false, "");
            try
            {
                // The folder follows the UnzipDatabase naming, e.g. berater 123 and mandant 45
                // give 0000123_00045 under Common.AppDataDirectory.
                var directory = string.Format("{0}\\{1:0000000}_{2:00000}", Common.AppDataDirectory, berater, mandant);
                if (Directory.Exists(directory))
                {
                    var files = Directory.GetFiles(directory);

                    for (int index = 0; index < files.Length; index++)
                    {
                        // Matching is by upper-cased substring, so lug.mdf and LUG.MDF both count
                        // as database files. The LDF file is never removed directly here, while
                        // the MDF is detached and deleted through DetachDeleteDatabase with delete
                        // set.
                        if (files[index].ToUpper().Contains(LugLdf) || files[index].ToUpper().Contains(LugMdf))
                        {
                            if (files[index].ToUpper().Contains(LugMdf))
                            {
                                result = DetachDeleteDatabase(files[index], true);
                                if (!result.OpSucceeded)
                                {
                                    return result;
                                }
                            }
                        }
                        else
                        {
                            // All other files are removed one by one before the folder itself.
                            FileIO.RemoveFile(files[index], true);
                        }
                    }

                    // The directory removal's Result becomes the method's result. When the folder
                    // does not exist, the method falls through and returns the initial failure
                    // with an empty ErrMsg.
                    result = FileIO.RemoveDirectory(directory, true, true);
                    return result;
                }

            }
            catch (DirectoryNotFoundException dnfex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Das zu löschende Verzeichnis existiert nicht: " + dnfex.StackTrace + "\r\n" + dnfex.Message);
                result.ErrMsg = "124";
                return result;
            }
            catch (FileNotFoundException fnfex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Eine zu löschende Datei  existiert nicht:  " + fnfex.StackTrace + "\r\n" + fnfex.Message);
                result.ErrMsg = "124";
                return result;
            }
            catch (Exception dex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Allgemeiner Fehler beim Löschen eines Verzeichnisses:  " + dex.StackTrace + "\r\n" + dex.Message);
                result.ErrMsg = "124";
                return result;
            }
            return result;
        }

        /// <summary>
        /// Löscht das SihoResponse-Verzeichnis
        /// </summary>
        public Result DeleteSihoResponseDirectory()
        {
            // Starts as success, so a response folder that does not exist counts as already
            // deleted.
            var result = new Result(true, string.Empty);
            if (Directory.Exists(Common.DirectoryPaths.SIHOResponseDirectory))
            {
                try
                {
                    // The recursive flag removes all subfolders and files along with the folder.
                    Directory.Delete(Common.DirectoryPaths.SIHOResponseDirectory, true);
                }
                catch(System.IO.IOException ex)
                {
                    // IOException, e.g. a file still held open, is logged with its own text; both
                    // handlers set the same code 124.
                    LoggingService.Log(LogLevelEnum.Error, "Verzeichnis konnte nicht gefunden werden, bzw. die Berechtigung fehlt." + ex.StackTrace + "\r\n" + ex.Message);
                    result.OpSucceeded = false;
                    result.ErrMsg = "124";
                }
                catch (System.Exception ex)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Verzeichnis konnte nicht gelöscht werden." + ex.StackTrace + "\r\n" + ex.Message);
                    result.OpSucceeded = false;
                    result.ErrMsg = "124";
                }                
            }
            return result;
        }

        /// <summary>
        /// Löscht alle Verzeichnisse unter ..\BriveRa\LUG\RZDaten
        /// </summary>
        public Result DeleteRzDaten()
        {
            var result = new Result(false, "");
            
            try
            {
                // Only the subfolders of RZDaten are emptied and removed; files lying directly in
                // RZDaten and the RZDaten folder itself stay.
                var directory = string.Format("{0}\\RZDaten", Common.AppDataDirectory);
                if (Directory.Exists(directory))
                {
                    var dirList = Directory.GetDirectories(directory);

                    for (int index = 0; index < dirList.Length; index++)
                    {
                        // Files are removed one level deep before each subfolder is removed.
                        var files = Directory.GetFiles(dirList[index]);
                        foreach (var zip in files)
                        {
                            FileIO.RemoveFile(zip, true);
                        }

                        var removeResult = FileIO.RemoveDirectory(dirList[index], true, true);
                        if (!removeResult.OpSucceeded)
                        {
                            return removeResult;
                        }
                    }
                    result.OpSucceeded = true;
                }

            }
            catch (DirectoryNotFoundException dnfex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Das zu löschende Verzeichnis existiert nicht: " + dnfex.StackTrace + "\r\n" + dnfex.Message);
                result.ErrMsg = "124";
                return result;
            }
            catch (FileNotFoundException fnfex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Eine zu löschende Datei  existiert nicht:  " + fnfex.StackTrace + "\r\n" + fnfex.Message);
                result.ErrMsg = "124";
                return result;
            }
            catch (Exception dex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Allgemeiner Fehler beim Löschen eines Verzeichnisses:  " + dex.StackTrace + "\r\n" + dex.Message);
                result.ErrMsg = "124";
                return result;
            }
            return result;
        }
        #region Helper functions
        /// <summary>
        /// Entpacken der ZIP-Datei
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destinationDir"></param>
        /// <returns></returns>
        private Result UnzipData(
            string sourceFile,
            string destinationDir
            )
        {
            // Each failure maps to its own code: missing archive 127, archive error 110, missing
            // folder 123, missing file 111, anything else 112. UnzipDatabase passes this Result
            // through unchanged.
            var result = new Result(false, "");
            try
            {
                //wenn nicht vorhanden...gibt Fehler
                if (!File.Exists(sourceFile))
                {
                    // Checked up front, so a missing zip returns code 127 without creating the
                    // destination folder.
                    result.ErrMsg = "127";
                    LoggingService.Log(LogLevelEnum.Error, result.ErrMsg);
                    return result;
                }
                //Verzeichnis anlegen, wenn nicht vorhanden
                if (!Directory.Exists(destinationDir))
                {
                    // Creates the client folder so the extraction has a target.
                    FileIO.EnsureDirectoryExists(destinationDir);
                }
                var compressionService = new CompressionService();
                var archive = compressionService.OpenDiskArchive(sourceFile);

                // An archive whose Exists is false is skipped without an error, and the method
                // still reports success below.
                if (archive.Exists)
                {
                    archive.ExtractContentsTo(destinationDir);
                }

                archive = null;

                LoggingService.Log(LogLevelEnum.Info,
                    DateTime.Now.ToString() + " " + DateTime.Now.Millisecond +
                    "Archiv entpackt...");
                // Success is set once opening and extracting returned without throwing.
                result.OpSucceeded = true;

            }
            catch (ArchiveException archEx)
            {
                LoggingService.Log(LogLevelEnum.Error,
                    "Fehler beim Entzippen der Datei " + sourceFile + ": " + archEx.StackTrace);
                result.ErrMsg = "110";
            }
            catch (DirectoryNotFoundException dnfex)
            {
                LoggingService.Log(LogLevelEnum.Error,
                   "Das Verzeichnis " + sourceFile + " existiert nicht: " + dnfex.StackTrace);
                result.ErrMsg = "123";
            }
            catch (FileNotFoundException fnfex)
            {
                LoggingService.Log(LogLevelEnum.Error,
                   "Die Datei " + sourceFile + " existiert nicht:  " + fnfex.StackTrace);
                result.ErrMsg = "111";
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error,
                       "Allgemeiner Fehler beim Entzippen der Datei " + sourceFile + ":  " + ex.StackTrace);
                result.ErrMsg = "112";
            }
            return result;
        }
        #endregion
    }
}
