/*
 * Wraps System.IO file and directory work in static helpers that report the outcome through a
 * Result object (OpSucceeded, ErrMsg, SuccessMsg) and log errors through LoggingService rather
 * than letting exceptions reach the caller. The composite operations (copy, move, rename, remove)
 * are built from the smaller ones: each calls a helper, checks OpSucceeded, and on failure
 * rethrows the helper's ErrMsg as an IOException so its own catch block prefixes its name. A
 * nested failure therefore reads like "CopyDirectory: CopyFile: ..." and is logged once at every
 * level. The ReadOnly attribute is cleared before moves or deletes and the saved attributes are
 * ORed back afterwards, so read-only items can still be moved or renamed.
 */
using System;
using System.IO;

namespace De.Torderel.CPWS.Framework.Utils
{
    /// <summary>
    /// Functions dealing with files and directories.
    /// </summary>
    public static class FileIO
    {
        /// <summary>
        /// Ensures that the specified directory exists.
        /// If the directory does not exist, it will be created.
        /// </summary>
        /// <param name="strPath">Directory path.</param>
        /// <returns>Result.</returns>
        public static Result EnsureDirectoryExists(string strPath)
        {
            // Starts as a failure; OpSucceeded only becomes true once the directory is confirmed
            // to exist.
            Result result = new Result(false, string.Empty);
            try
            {
                // A null path skips all file system calls and goes straight to the throw below, so
                // the caller gets a failed Result rather than an exception.
                if (strPath != null)
                {
                    // Directory.CreateDirectory also creates any missing parent directories, so a
                    // deep path such as a\b\c is built in one call.
                    if (!Directory.Exists(strPath))
                    {
                        Directory.CreateDirectory(strPath);
                    }

                    // Success is judged by checking again after creation, not by the create call
                    // returning, so a directory that already existed also counts as success.
                    if (Directory.Exists(strPath))
                    {
                        result.OpSucceeded = true;
                    }
                }
                else
                {
                    // Thrown only to reach the shared catch block, which logs it and turns it into
                    // ErrMsg.
                    throw new ArgumentNullException("Invalid Path!");
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO EnsureDirectoryExists: " + ex.Message);
                result.ErrMsg = "EnsureDirectoryExists: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Copies a directory and its contents from one path to another.
        /// </summary>
        /// <param name="strSourcePath">Source directory path name.</param>
        /// <param name="strDestinationPath">Destination drectory path name.</param>
        /// <param name="bOverwriteExisting">If true overwrite existing file.</param>
        /// <returns>Result.</returns>
        public static Result CopyDirectory(string strSourcePath, string strDestinationPath, bool bOverwriteExisting)
        {
            // The same variable is reused for every helper call below, so after the loops it holds
            // the Result of the last step that ran.
            Result result = new Result(false, string.Empty);
            try
            {
                // The source must be an existing directory; a null or missing source ends the copy
                // before anything is created at the destination.
                if ((strSourcePath == null) || !Directory.Exists(strSourcePath))
                {
                    throw new DirectoryNotFoundException("Invalid source path!");
                }

                // The destination root is created first (with any missing parents) so that files
                // can be copied straight into it.
                result = EnsureDirectoryExists(strDestinationPath);
                if (!result.OpSucceeded)
                {
                    throw new IOException(result.ErrMsg);
                }

                // Files at this level are copied before subdirectories are recursed into; the
                // first failing file stops the whole copy and leaves the already copied items in
                // place.
                string[] files = Directory.GetFiles(strSourcePath);
                for (int i = 0; i < files.Length; i++)
                {
                    // Each file keeps its name and lands directly under the destination, e.g.
                    // C:\src\a.txt copied to D:\dst becomes D:\dst\a.txt; bOverwriteExisting is
                    // passed through to CopyFile.
                    result = CopyFile(files[i], Path.Combine(strDestinationPath, Path.GetFileName(files[i])), bOverwriteExisting);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }
                }

                // Subdirectories are handled depth first through recursion, each one finishing
                // completely before the next starts.
                string[] dirs = Directory.GetDirectories(strSourcePath);
                for (int i = 0; i < dirs.Length; i++)
                {
                    // The source attributes are read before the recursive copy and applied only
                    // afterwards, so a read-only flag is not set on the new directory while its
                    // contents are still being written.
                    FileAttributes attrs = new DirectoryInfo(dirs[i]).Attributes;
                    DirectoryInfo dirInfo = new DirectoryInfo(dirs[i]);

                    // The recursive call creates the subdirectory under the same name, e.g.
                    // C:\src\sub becomes D:\dst\sub.
                    result = CopyDirectory(dirs[i], Path.Combine(strDestinationPath, dirInfo.Name), bOverwriteExisting);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }

                    // SetDirectoryAttributes ORs the flags in, so the copy keeps any attributes it
                    // already had and gains those of its source; the top-level destination itself
                    // gets no attributes from the source.
                    result = SetDirectoryAttributes(Path.Combine(strDestinationPath, dirInfo.Name), attrs);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including those rethrown from helper failures above, ends up
                // here, so the ErrMsg chain grows by one "CopyDirectory: " prefix per recursion
                // level.
                LoggingService.Log(LogLevelEnum.Error, "FileIO CopyDirectory: " + ex.Message);
                result.ErrMsg = "CopyDirectory: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Renames a directory.
        /// </summary>
        /// <param name="strOldDirectoryName">Old directory name.</param>
        /// <param name="strNewDirectoryName">New directory name.</param>
        /// <returns>Result.</returns>
        public static Result RenameDirectory(string strOldDirectoryName, string strNewDirectoryName)
        {
            // Defaults to not overwriting, so an existing target directory makes the rename fail.
            return RenameDirectory(strOldDirectoryName, strNewDirectoryName, false);
        }

        /// <summary>
        /// Renames a directory.
        /// </summary>
        /// <param name="strOldDirectoryName">Old directory name.</param>
        /// <param name="strNewDirectoryName">New directory name.</param>
        /// <param name="bOverwriteExisting">If true overwrite existing directory.</param>
        /// <returns>Result.</returns>
        public static Result RenameDirectory(string strOldDirectoryName, string strNewDirectoryName, bool bOverwriteExisting)
        {
            // Initial failure state; later steps replace result with each helper's own Result.
            Result result = new Result(false, string.Empty);
            try
            {
                if ((strOldDirectoryName == null) || !Directory.Exists(strOldDirectoryName))
                {
                    throw new DirectoryNotFoundException("Invalid source directory name!");
                }

                if (strNewDirectoryName == null)
                {
                    throw new ArgumentNullException("Invalid destination directory name!");
                }

                // Only the last backslash-separated part of the new name is used, so renaming
                // keeps the directory under its current parent.
                String[] strNewDirectoryNamesplitted = strNewDirectoryName.Split(new Char[] { '\\' });
                // Worked example: old C:\data\old with new D:\x\new gives C:\data\new, because the
                // parent of the old path is combined with the final segment "new".
                strNewDirectoryName = string.Format("{0}\\{1}", Path.GetDirectoryName(strOldDirectoryName), strNewDirectoryNamesplitted[strNewDirectoryNamesplitted.Length - 1]);
                // Without permission to overwrite, an existing target stops the rename before
                // anything is changed.
                if (Directory.Exists(strNewDirectoryName) && !bOverwriteExisting)
                {
                    throw new IOException("Destination directory already exists and mustn't be deleted!");
                }

                // An existing target is cleared of ReadOnly and then deleted recursively with
                // read-only items unlocked, so the move below does not collide with it.
                if (Directory.Exists(strNewDirectoryName))
                {
                    result = RemoveDirectoryAttributes(strNewDirectoryName, FileAttributes.ReadOnly);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }

                    // Both flags are true, so files and subdirectories inside the target are
                    // unlocked and deleted as well.
                    result = RemoveDirectory(strNewDirectoryName, true, true);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }
                }

                // The original attributes are saved before ReadOnly is cleared so they can be
                // restored on the renamed directory.
                FileAttributes fileAttributes = new DirectoryInfo(strOldDirectoryName).Attributes;
                // The ReadOnly flag is removed from the source directory before it is moved.
                result = RemoveDirectoryAttributes(strOldDirectoryName, FileAttributes.ReadOnly);
                if (!result.OpSucceeded)
                {
                    throw new IOException(result.ErrMsg);
                }

                // The directory and all of its contents are moved to the computed sibling path.
                Directory.Move(strOldDirectoryName, strNewDirectoryName);

                // ORing the saved attributes back restores ReadOnly and any other saved flag; for
                // example a saved ReadOnly|Hidden set on a directory that now has only Hidden
                // yields ReadOnly|Hidden again.
                result = SetDirectoryAttributes(strNewDirectoryName, fileAttributes);
                if (!result.OpSucceeded)
                {
                    throw new IOException(result.ErrMsg);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO RenameDirectory: " + ex.Message);
                result.ErrMsg = "RenameDirectory: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Moves a directory from one path to another.
        /// </summary>
        /// <param name="strSourcePath">Old directory path.</param>
        /// <param name="strDestinationPath">New directory path.</param>
        /// <returns>Result.</returns>
        public static Result MoveDirectory(string strSourcePath, string strDestinationPath)
        {
            // Defaults to not overwriting an existing destination directory.
            return MoveDirectory(strSourcePath, strDestinationPath, false);
        }

        /// <summary>
        /// Moves a directory from one path to another.
        /// </summary>
        /// <param name="strSourcePath">Old directory path.</param>
        /// <param name="strDestinationPath">New directory path.</param>
        /// <param name="bOverwriteExisting">If true overwrite existing directory.</param>
        /// <returns>Result.</returns>
        public static Result MoveDirectory(string strSourcePath, string strDestinationPath, bool bOverwriteExisting)
        {
            // Unlike RenameDirectory, this takes the destination path as given and does not save
            // or restore the source attributes.
            Result result = new Result(false, string.Empty);
            try
            {
                if ((strSourcePath == null) || !Directory.Exists(strSourcePath))
                {
                    throw new DirectoryNotFoundException("Invalid source directory name!");
                }

                if (strDestinationPath == null)
                {
                    throw new ArgumentNullException("Invalid destination directory name!");
                }

                // A destination that already exists is only replaced when bOverwriteExisting is
                // true; otherwise nothing is touched.
                if (Directory.Exists(strDestinationPath) && !bOverwriteExisting)
                {
                    throw new IOException("Destination directory already exists and mustn't be deleted!");
                }

                // The existing destination is unlocked and removed recursively before the move,
                // the same cleanup sequence RenameDirectory uses.
                if (Directory.Exists(strDestinationPath))
                {
                    result = RemoveDirectoryAttributes(strDestinationPath, FileAttributes.ReadOnly);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }

                    // Recursive removal with read-only clearing, so protected files in the old
                    // destination do not block its deletion.
                    result = RemoveDirectory(strDestinationPath, true, true);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }
                }

                // The whole tree is moved in one call; the destination path becomes the new name
                // of the source directory.
                Directory.Move(strSourcePath, strDestinationPath);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO MoveDirectory: " + ex.Message);
                result.ErrMsg = "MoveDirectory: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Removes a directory.
        /// </summary>
        /// <param name="strPath">Directory path.</param>
        /// <param name="bRemoveSubDirectorys">If true delete all subdirectories.</param>
        /// <param name="bRemoveReadOnly">If true delete directory readonly attribute.</param>
        /// <returns>Result.</returns>
        public static Result RemoveDirectory(string strPath, bool bRemoveSubDirectorys, bool bRemoveReadOnly)
        {
            // Starts as success, because a missing directory is treated as already removed rather
            // than as an error.
            Result result = new Result(true, string.Empty);
            // Set whenever a read-only file or directory is left in place; it only affects
            // SuccessMsg at the end, not OpSucceeded.
            bool readonlyexists = false;
            try
            {
                // A null or missing path reports success with an explanatory SuccessMsg, which
                // makes repeated calls harmless.
                if ((strPath == null) || !Directory.Exists(strPath))
                {
                    result.SuccessMsg = "Directory has already been deleted!";
                    result.OpSucceeded = true;
                }
                else
                {
                    // Files at this level are handled first; only files directly inside strPath
                    // are listed here, and subdirectories are handled by recursion below.
                    string[] files = Directory.GetFiles(strPath);
                    for (int i = 0; i < files.Length; i++)
                    {
                        // With bRemoveReadOnly the flag is cleared first, so the read-only check
                        // just below then passes and the file is deleted.
                        if (bRemoveReadOnly)
                        {
                            result = RemoveFileAttributes(files[i], FileAttributes.ReadOnly);
                            if (!result.OpSucceeded)
                            {
                                throw new IOException(result.ErrMsg);
                            }
                        }

                        // A file that is still read-only is skipped rather than deleted, and the
                        // skip is recorded in readonlyexists.
                        if (((new FileInfo(files[i])).Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            readonlyexists = true;
                        }
                        else
                        {
                            File.Delete(files[i]);
                        }
                    }

                    // Without bRemoveSubDirectorys the subdirectories are not visited at all.
                    if (bRemoveSubDirectorys)
                    {
                        string[] subdirs = Directory.GetDirectories(strPath);
                        foreach (string subdir in subdirs)
                        {
                            // Each recursive call returns its own Result, which replaces result
                            // here, so a SuccessMsg set by that call is still visible at the check
                            // below.
                            result = RemoveDirectory(subdir, bRemoveSubDirectorys, bRemoveReadOnly);
                            if (!result.OpSucceeded)
                            {
                                throw new IOException(result.ErrMsg);
                            }
                        }
                    }

                    // A non-empty SuccessMsg carried over from the last recursive call, such as
                    // the read-only notice set at the end of this method, together with the
                    // directory still existing means a read-only item remains inside, so deleting
                    // the directory itself is not attempted.
                    if ((result.SuccessMsg != string.Empty) && Directory.Exists(strPath))
                    {
                        readonlyexists = true;
                    }
                    else
                    {
                        // The directory's own ReadOnly flag is cleared only when requested;
                        // otherwise a read-only directory is left in place by the check below.
                        if (bRemoveReadOnly)
                        {
                            result = RemoveDirectoryAttributes(strPath, FileAttributes.ReadOnly);
                            if (!result.OpSucceeded)
                            {
                                throw new IOException(result.ErrMsg);
                            }
                        }

                        // The directory's attributes are read fresh here so that a flag cleared
                        // just above is taken into account.
                        if (((new DirectoryInfo(strPath)).Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            readonlyexists = true;
                        }
                        else
                        {
                            // Directory.Delete without the recursive flag removes only an empty
                            // directory, so this relies on the file and subdirectory passes above
                            // having emptied it.
                            Directory.Delete(strPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Helper failures rethrown above land here, so OpSucceeded becomes false and
                // ErrMsg gains a "RemoveDirectory: " prefix.
                LoggingService.Log(LogLevelEnum.Error, "FileIO RemoveDirectory: " + ex.Message);
                result.ErrMsg = "RemoveDirectory: " + ex.Message;
                result.OpSucceeded = false;
            }

            // Runs after the catch, so even a failed call can get this notice; when no other
            // message was set and something read-only was kept, SuccessMsg explains why the
            // directory may still exist while OpSucceeded stays as it was.
            if ((result.SuccessMsg == string.Empty) & readonlyexists)
            {
                result.SuccessMsg = "Directory can't be deleted because of existing readonly file or directory!";
            }

            return result;
        }

        /// <summary>
        /// Checks if file is already existing and rename it.
        /// </summary>
        /// <param name="strFilePath">File name with path.</param>
        /// <returns>Return name of file with path.</returns>
        public static string CheckFilePath(string strFilePath)
        {
            // The loop keeps renaming until it finds a path that does not exist; a null or free
            // path leaves the loop on the first pass unchanged.
            bool bExit = true;
            int iName = 0;
            while (bExit)
            {
                // Only an existing file forces a new name; the counter iName rises by one per
                // taken candidate.
                if ((strFilePath != null) && File.Exists(strFilePath))
                {
                    iName++;
                    // The first collision appends a counter to the original name, and later
                    // collisions replace that counter in place.
                    if (iName > 1)
                    {
                        // oldname Backup01_001.txt --> newname Backup01_002.txt
                        int iTemp = strFilePath.Length - Path.GetExtension(strFilePath).Length;
                        // The five characters before the extension are the "(001)" style counter
                        // written below, e.g. C:\a\b(001).txt with iName 2 becomes
                        // C:\a\b(002).txt.
                        strFilePath = strFilePath.Remove(iTemp - 5, 5).Insert(iTemp - 5, string.Format("({0:000})", iName));
                        LoggingService.Log(LogLevelEnum.SuccessAudit, "FileIO CheckFile: File has been renamed to " + strFilePath);
                    }
                    else
                    {
                        // The first rename inserts a three-digit counter before the extension,
                        // e.g. C:\a\b.txt becomes C:\a\b(001).txt.
                        strFilePath = string.Format(@"{0}\{1}({2:000}){3}", Path.GetDirectoryName(strFilePath), Path.GetFileNameWithoutExtension(strFilePath), iName, Path.GetExtension(strFilePath));
                    }
                }
                else
                {
                    bExit = false;
                }
            }
            // Returns the first candidate path that did not exist when it was checked, or null
            // when the input was null.
            return strFilePath;
        }

        /// <summary>
        /// Removes a file.
        /// </summary>
        /// <param name="strFilePath">File name with path.</param>
        /// <param name="bRemoveReadOnly">If true remove readonly attribute.</param>
        /// <returns>Result.</returns>
        public static Result RemoveFile(string strFilePath, bool bRemoveReadOnly)
        {
            // A missing file is reported as success with an explanatory SuccessMsg, the same
            // convention RemoveDirectory uses.
            Result result = new Result(false, string.Empty);
            // The existence check runs outside the try, so only the deletion branch has its errors
            // caught and logged.
            if ((strFilePath == null) || !File.Exists(strFilePath))
            {
                result.SuccessMsg = "File has already been deleted!";
                result.OpSucceeded = true;
            }
            else
            {
                try
                {
                    // When bRemoveReadOnly is set, ReadOnly is cleared first, so the check below
                    // passes and the file is deleted.
                    if (bRemoveReadOnly)
                    {
                        result = RemoveFileAttributes(strFilePath, FileAttributes.ReadOnly);
                        if (!result.OpSucceeded)
                        {
                            throw new IOException(result.ErrMsg);
                        }
                    }

                    // Without bRemoveReadOnly a read-only file is refused with an error rather
                    // than being skipped silently as RemoveDirectory does.
                    if ((GetFileAttributes(strFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        throw new IOException("File is readonly and mustn't be removed!");
                    }

                    // OpSucceeded is set only after File.Delete returns without throwing.
                    File.Delete(strFilePath);
                    result.OpSucceeded = true;
                }
                catch (Exception ex)
                {
                    LoggingService.Log(LogLevelEnum.Error, "FileIO RemoveFile: " + ex.Message);
                    result.ErrMsg = "RemoveFile: " + ex.Message;
                    result.OpSucceeded = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Copy a file from one path to another.
        /// </summary>
        /// <param name="strSourceFile">Source file name with path.</param>
        /// <param name="strDestinationFile">Destination file name with path.</param>
        /// <param name="bOverwriteExisting">If true overwrite existing file.</param>
        /// <returns>Result.</returns>
        public static Result CopyFile(string strSourceFile, string strDestinationFile, bool bOverwriteExisting)
        {
            // Initial failure state; result is reused for the directory check and the overwrite
            // removal below.
            Result result = new Result(false, string.Empty);
            try
            {
                if ((strSourceFile == null) || !File.Exists(strSourceFile))
                {
                    throw new DirectoryNotFoundException("Invalid source file name!");
                }

                if (strDestinationFile == null)
                {
                    throw new ArgumentNullException("Invalid destination file name!");
                }

                // A bare file name has no directory part and is treated as already in place;
                // otherwise the destination's parent directory is created if needed.
                result = string.IsNullOrEmpty(Path.GetDirectoryName(strDestinationFile)) ? new Result(true, string.Empty) : EnsureDirectoryExists(Path.GetDirectoryName(strDestinationFile));
                if (!result.OpSucceeded)
                {
                    throw new IOException(result.ErrMsg);
                }

                // Without permission to overwrite, an existing destination ends the copy with an
                // error.
                if (File.Exists(strDestinationFile) && !bOverwriteExisting)
                {
                    throw new IOException("Destination file already exists and musn't be removed!");
                }

                // With permission, the old destination is removed with read-only clearing first,
                // so File.Copy never meets an existing file and its no-overwrite form suffices.
                if (File.Exists(strDestinationFile) && bOverwriteExisting)
                {
                    result = RemoveFile(strDestinationFile, true);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }
                }

                // Copies the file contents to the new path; OpSucceeded is set only if File.Copy
                // returns without throwing.
                File.Copy(strSourceFile, strDestinationFile);
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO CopyFile: " + ex.Message);
                result.ErrMsg = "CopyFile: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Renames a file.
        /// </summary>
        /// <param name="strOldFileName">Old file name with path.</param>
        /// <param name="strNewFileName">New file name with path.</param>
        /// <returns>Result.</returns>
        public static Result RenameFile(string strOldFileName, string strNewFileName)
        {
            // Defaults to not overwriting an existing file with the new name.
            return RenameFile(strOldFileName, strNewFileName, false);
        }

        /// <summary>
        /// Renames a file.
        /// </summary>
        /// <param name="strOldFileName">Old file name with path.</param>
        /// <param name="strNewFileName">New file name with path.</param>
        /// <param name="bOverwriteExisting">If true overwrite existing file.</param>
        /// <returns>Result.</returns>
        public static Result RenameFile(string strOldFileName, string strNewFileName, bool bOverwriteExisting)
        {
            // Initial failure state; the final value comes from SetFileAttributes after the move.
            Result result = new Result(false, string.Empty);
            try
            {
                if ((strOldFileName == null) || !File.Exists(strOldFileName))
                {
                    throw new DirectoryNotFoundException("Invalid source file name!");
                }

                if (strNewFileName == null)
                {
                    throw new ArgumentNullException("Invalid destination file name!");
                }

                // Only the last backslash-separated segment of the new name is kept, so the file
                // stays in its current directory.
                String[] strNewFileNamesplitted = strNewFileName.Split(new char[] { '\\' });
                // Worked example: old C:\a\x.txt with new D:\b\y.txt gives C:\a\y.txt.
                strNewFileName = string.Format(@"{0}\{1}", Path.GetDirectoryName(strOldFileName), strNewFileNamesplitted[strNewFileNamesplitted.Length - 1]);

                if (File.Exists(strNewFileName) && !bOverwriteExisting)
                {
                    throw new IOException("File with new name already exists and mustn't be removed!");
                }

                // The attributes are saved before ReadOnly is cleared so they can be put back on
                // the renamed file.
                FileAttributes fileAttributes = GetFileAttributes(strOldFileName);

                // Clearing ReadOnly before the move lets a read-only file be renamed.
                result = RemoveFileAttributes(strOldFileName, FileAttributes.ReadOnly);
                if (!result.OpSucceeded)
                {
                    throw new IOException(result.ErrMsg);
                }

                // Reaching here with an existing target means overwriting was allowed, so that
                // file is removed, read-only or not, to make room.
                if (File.Exists(strNewFileName))
                {
                    result = RemoveFile(strNewFileName, true);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }
                }

                // The file is moved to its new name inside the same directory.
                File.Move(strOldFileName, strNewFileName);

                // ORing the saved attributes restores ReadOnly; e.g. saved ReadOnly|Archive onto a
                // file now having only Archive gives ReadOnly|Archive.
                result = SetFileAttributes(strNewFileName, fileAttributes);
                if (!result.OpSucceeded)
                {
                    throw new IOException(result.ErrMsg);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO RenameFile: " + ex.Message);
                result.ErrMsg = "RenameFile: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Moves a file from one path to another.
        /// </summary>
        /// <param name="strSourceFile">Source file name with path.</param>
        /// <param name="strDestinationFile">Destination file name with path.</param>
        /// <returns>Result.</returns>
        public static Result MoveFile(string strSourceFile, string strDestinationFile)
        {
            // Defaults to not overwriting an existing destination file.
            return MoveFile(strSourceFile, strDestinationFile, false);
        }

        /// <summary>
        /// Moves a file from one path to another.
        /// </summary>
        /// <param name="strSourceFile">Source file name with path.</param>
        /// <param name="strDestinationFile">Destination file name with path.</param>
        /// <param name="bOverwriteExisting">If true overwrite existing file.</param>
        /// <returns>Result.</returns>
        public static Result MoveFile(string strSourceFile, string strDestinationFile, bool bOverwriteExisting)
        {
            // Initial failure state; the final value comes from SetFileAttributes after the move.
            Result result = new Result(false, string.Empty);
            try
            {
                if ((strSourceFile == null) || !File.Exists(strSourceFile))
                {
                    throw new DirectoryNotFoundException("Invalid source file name!");
                }

                if (strDestinationFile == null)
                {
                    throw new ArgumentNullException("Invalid destination file name!");
                }

                // The overwrite check comes before any change, so a refusal leaves both files
                // untouched.
                if (File.Exists(strDestinationFile) && !bOverwriteExisting)
                {
                    throw new IOException("File already exists at destination and mustn't be removed!");
                }

                // A destination directory that does not exist yet is created, including any
                // missing parents, before the move.
                String destinationPath = Path.GetDirectoryName(strDestinationFile);
                if (!Directory.Exists(destinationPath))
                {
                    result = EnsureDirectoryExists(destinationPath);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }
                }

                // Same save, unlock, move and restore sequence as RenameFile, but the full
                // destination path is used as given.
                FileAttributes fileAttributes = GetFileAttributes(strSourceFile);

                result = RemoveFileAttributes(strSourceFile, FileAttributes.ReadOnly);
                if (!result.OpSucceeded)
                {
                    throw new IOException(result.ErrMsg);
                }

                // An existing destination is removed with read-only clearing so File.Move, which
                // does not overwrite, can succeed.
                if (File.Exists(strDestinationFile))
                {
                    result = RemoveFile(strDestinationFile, true);
                    if (!result.OpSucceeded)
                    {
                        throw new IOException(result.ErrMsg);
                    }
                }

                // Moves the file to the destination path, which may lie in a different directory
                // than the source.
                File.Move(strSourceFile, strDestinationFile);

                // The saved attributes are ORed back onto the moved file, restoring ReadOnly that
                // was cleared before the move.
                result = SetFileAttributes(strDestinationFile, fileAttributes);
                if (!result.OpSucceeded)
                {
                    throw new IOException(result.ErrMsg);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO MoveFile: " + ex.Message);
                result.ErrMsg = "MoveFile: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Get file attributes.
        /// </summary>
        /// <param name="strFile">File name with path.</param>
        /// <returns>File attributes.</returns>
        public static FileAttributes GetFileAttributes(string strFile)
        {
            // Zero means no attributes; it is also the value returned for a missing file, so
            // callers see such a file as not read-only.
            FileAttributes status = 0;
            // Each listed flag is tested one by one against fileInfo.Attributes and ORed into
            // status when present; flags that are not tested are dropped from the result.
            if (File.Exists(strFile))
            {
                FileInfo fileInfo = new FileInfo(strFile);

                // Sets the FileAttributes to the
                // appropriate values.
                if ((fileInfo.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
                {
                    status |= FileAttributes.Archive;
                }

                if ((fileInfo.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                {
                    status |= FileAttributes.Compressed;
                }

                if ((fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    status |= FileAttributes.Encrypted;
                }

                if ((fileInfo.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
                {
                    status |= FileAttributes.Encrypted;
                }

                if ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    status |= FileAttributes.Hidden;
                }

                if ((fileInfo.Attributes & FileAttributes.Normal) == FileAttributes.Normal)
                {
                    status |= FileAttributes.Normal;
                }

                if ((fileInfo.Attributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                {
                    status |= FileAttributes.NotContentIndexed;
                }

                if ((fileInfo.Attributes & FileAttributes.Offline) == FileAttributes.Offline)
                {
                    status |= FileAttributes.Offline;
                }

                if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    status |= FileAttributes.ReadOnly;
                }

                if ((fileInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                {
                    status |= FileAttributes.ReparsePoint;
                }

                if ((fileInfo.Attributes & FileAttributes.SparseFile) == FileAttributes.SparseFile)
                {
                    status |= FileAttributes.SparseFile;
                }

                if ((fileInfo.Attributes & FileAttributes.System) == FileAttributes.System)
                {
                    status |= FileAttributes.System;
                }

                if ((fileInfo.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                {
                    status |= FileAttributes.Temporary;
                }
            }
            else
            {
                // A missing file is logged as a failure audit, not an error, and the method still
                // returns zero.
                LoggingService.Log(LogLevelEnum.FailureAudit, "FileIO GetFileAttributes: File does not exist!");
            }
            return status;
        }

        /// <summary>
        /// Sets file attributes.
        /// </summary>
        /// <param name="strFileName">File name with path.</param>
        /// <param name="faFileAttributes">File attributes to set.</param>
        /// <returns>Result.</returns>
        public static Result SetFileAttributes(string strFileName, FileAttributes faFileAttributes)
        {
            // Initial failure state, replaced by success once the attributes are written.
            Result result = new Result(false, string.Empty);
            try
            {
                FileInfo fileInfo = new System.IO.FileInfo(strFileName);
                // Flags are only ever added; existing attributes are kept and none are cleared,
                // e.g. Archive | ReadOnly gives Archive|ReadOnly.
                fileInfo.Attributes = fileInfo.Attributes | faFileAttributes;
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO SetFileAttributes: " + ex.Message);
                result.ErrMsg = "SetFileAttributes: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Remove file attributes.
        /// </summary>
        /// <param name="strFileName">File name with path.</param>
        /// <param name="faFileAttributes">File attributes to remove.</param>
        /// <returns>Result.</returns>
        public static Result RemoveFileAttributes(string strFileName, FileAttributes faFileAttributes)
        {
            // Initial failure state, replaced by success once the attributes are written.
            Result result = new Result(false, string.Empty);
            try
            {
                FileInfo fileInfo = new System.IO.FileInfo(strFileName);
                // Clears only the given flags, e.g. Archive|ReadOnly & ~ReadOnly gives Archive;
                // clearing a flag that is not set changes nothing.
                fileInfo.Attributes = fileInfo.Attributes & ~faFileAttributes;
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO RemoveFileAttributes: " + ex.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "RemoveFileAttributes: " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Set directory attributes.
        /// </summary>
        /// <param name="strDirectoryPath">Directory path.</param>
        /// <param name="faFileAttributes">File attributes to set.</param>
        /// <returns>Result.</returns>
        public static Result SetDirectoryAttributes(string strDirectoryPath, FileAttributes faFileAttributes)
        {
            // Directory counterpart of SetFileAttributes with the same OR behaviour.
            Result result = new Result(false, string.Empty);
            try
            {
                DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(strDirectoryPath);
                // Adds the given flags to the directory's current attributes without removing any.
                directoryInfo.Attributes = directoryInfo.Attributes | faFileAttributes;
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO SetDirectoryAttributes: " + ex.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "SetDirectoryAttributes: " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Remove directory attributes.
        /// </summary>
        /// <param name="strDirectoryPath">Directory path.</param>
        /// <param name="faFileAttributes">File attributes to remove.</param>
        /// <returns>Result.</returns>
        public static Result RemoveDirectoryAttributes(string strDirectoryPath, FileAttributes faFileAttributes)
        {
            // Directory counterpart of RemoveFileAttributes with the same mask behaviour.
            Result result = new Result(false, string.Empty);
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(strDirectoryPath);
                // Masks out the given flags; used with ReadOnly before moves and deletes
                // throughout this class.
                directoryInfo.Attributes = directoryInfo.Attributes & ~faFileAttributes;
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO RemoveDirectoryAttributes: " + ex.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "RemoveDirectoryAttributes: " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Writes a content to a file with a given encoding.
        /// </summary>
        /// <param name="fqFilename">The file name with path.</param>
        /// <param name="enc">The encoding used for this file.</param>
        ///  <param name="content">The content to write.</param>
        ///  <returns>Result.</returns>
        public static Result WriteEncoded(String fqFilename, System.Text.Encoding enc, String content)
        {
            // Starts as a failure and turns into success only after the writer and stream have
            // been closed without an exception.
            Result result = new Result(false, string.Empty);
            try
            {
                // FileMode.Create replaces any existing content, so the file holds only the new
                // text; FileShare.Write lets other handles open the file for writing meanwhile.
                using (FileStream stream = new FileStream(fqFilename, FileMode.Create, FileAccess.Write, FileShare.Write))
                {
                    // The StreamWriter encodes the text with enc; an encoding that has a preamble,
                    // such as Encoding.UTF8, writes it at the start of the file.
                    using (StreamWriter writer = new StreamWriter(stream, enc))
                    {
                        writer.Write(content);
                        writer.Flush();
                        writer.Close();
                    }
                    stream.Close();
                }
                // Reached only when writing, flushing and closing all completed without an
                // exception.
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FileIO WriteEncoded: " + ex.Message);
                result.ErrMsg = "WriteEncoded: " + ex.Message;
                result.OpSucceeded = false;
            }

            return result;
        }

        /// <summary>
        /// Reads the content of a file with a given encoding.
        /// </summary>
        /// <param name="fqFilename">The file name with path.</param>
        /// <param name="enc">The encoding used for this file.</param>
        /// <param name="content">The digest.</param>
        /// <returns>Result.</returns>
        public static Result ReadEncoded(String fqFilename, System.Text.Encoding enc, out String content)
        {
            // Starts as a failure; on error the out value is set to null in the catch so the out
            // parameter is always assigned.
            Result result = new Result(false, string.Empty);
            try
            {
                // FileMode.Open requires the file to exist; a missing file throws and is reported
                // through the catch below.
                using (FileStream stream = new FileStream(fqFilename, FileMode.Open, FileAccess.Read))
                {
                    // The StreamReader decodes with enc, though a byte order mark found at the
                    // start of the file takes precedence over it.
                    using (StreamReader reader = new StreamReader(stream, enc))
                    {
                        content = reader.ReadToEnd();
                        reader.Close();
                    }
                    stream.Close();
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                // Callers get null content together with a failed Result, so they can test either
                // one.
                content = null;
                LoggingService.Log(LogLevelEnum.Error, "FileIO ReadEncoded: " + ex.Message);
                result.ErrMsg = "ReadEncoded: " + ex.Message;
                result.OpSucceeded = false;
            }
            return result;
        }
    }
}
