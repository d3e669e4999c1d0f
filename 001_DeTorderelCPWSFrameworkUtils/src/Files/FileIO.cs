/*
 * Wraps System.IO file and folder operations so that each public method returns a Result instead
 * of throwing. An exception raised inside a try block is logged through LoggingService and turned
 * into an ErrMsg that starts with the method name, with OpSucceeded set to false. The larger
 * operations are built from the smaller ones: copying, moving and renaming call
 * EnsureDirectoryExists, CopyFile, RemoveFile, RemoveDirectory and the attribute helpers. When an
 * inner Result fails, it is raised again as an IOException, so messages nest, for example
 * "CopyDirectory: CopyFile: ...", and one failure is logged once at each level. Read-only flags
 * are cleared before a file or folder is moved or deleted and, where captured, put back
 * afterwards; no state is kept between calls.
 */
using System;
using System.IO;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;

namespace De.Torderel.CPWS.Framework.Utils.Files
{

	/// <summary>
	/// FileIO provides working methods with files and directories.
	/// </summary>
	public static class FileIO
	{

		/// <summary>
		/// Creates the folder, including any missing parent folders, when it is absent, and reports
		/// success only if the folder exists afterwards. An existing folder counts as success and
		/// is left unchanged. A null path is raised into the catch, so the call returns a failed
		/// Result instead of throwing.
		/// </summary>
		public static Result EnsureDirectoryExists(string strPath)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				if (strPath != null)
				{
					if (!Directory.Exists(strPath))
					{
						Directory.CreateDirectory(strPath);
					}

					// Checked again rather than trusting CreateDirectory, so OpSucceeded reflects
					// what is actually on disk.
					if (Directory.Exists(strPath))
					{
						erg.OpSucceeded = true;
					}
				}
				else
				{
					throw new ArgumentNullException("Invalid Path!");
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO EnsureDirectoryExists: " + ex.Message);
				erg.ErrMsg = "EnsureDirectoryExists: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		/// <summary>
		/// Copies the source folder's files first, then each subfolder by recursion, into the
		/// destination, which is created when missing. The first failed copy stops the walk, so a
		/// partly copied tree can remain. bOverwriteExisting is passed to every CopyFile, so
		/// without it any file already present in the destination ends the whole copy.
		/// </summary>
		public static Result CopyDirectory(string strSourcePath, string strDestinationPath, bool bOverwriteExisting)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				if (strSourcePath == null || !Directory.Exists(strSourcePath))
				{
					throw new DirectoryNotFoundException("Invalid source path!");
				}

				// erg is replaced here, so from this point on it carries the result of the latest
				// inner call.
				erg = EnsureDirectoryExists(strDestinationPath);

				if (!erg.OpSucceeded)
				{
					throw new IOException(erg.ErrMsg);
				}

				string[] strFiles = Directory.GetFiles(strSourcePath);

				for (int i = 0; i < strFiles.Length; i++)
				{
					erg = CopyFile(strFiles[i], Path.Combine(strDestinationPath, Path.GetFileName(strFiles[i])), bOverwriteExisting);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}

				string[] strSubDirectories = Directory.GetDirectories(strSourcePath);

				for (int i = 0; i < strSubDirectories.Length; i++)
				{
					// Attributes are read before the copy and applied only after the subfolder has
					// been filled, so a read-only flag on the copy can't block writing its
					// contents.
					FileAttributes faSourceAttributes = new DirectoryInfo(strSubDirectories[i]).Attributes;
					DirectoryInfo di = new DirectoryInfo(strSubDirectories[i]);

					erg = CopyDirectory(strSubDirectories[i], Path.Combine(strDestinationPath, di.Name),
						bOverwriteExisting);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}

					// SetDirectoryAttributes only adds flags, so attributes the destination folder
					// already had stay in place.
					erg = SetDirectoryAttributes(Path.Combine(strDestinationPath, di.Name), faSourceAttributes);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO CopyDirectory: " + ex.Message);
				erg.ErrMsg = "CopyDirectory: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		/// <summary>
		/// Fails when a folder with the new name already exists instead of replacing it.
		/// </summary>
		public static Result RenameDirectory(string strOldDirectoryName, string strNewDirectoryName)
		{
			return RenameDirectory(strOldDirectoryName, strNewDirectoryName, false);
		}

		/// <summary>
		/// Renames within the same parent folder: only the text after the last backslash of
		/// strNewDirectoryName is used. When overwriting is allowed, an existing folder of that
		/// name is removed first with all its content, read-only items included.
		/// </summary>
		public static Result RenameDirectory(string strOldDirectoryName, string strNewDirectoryName, bool bOverwriteExisting)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				if (strOldDirectoryName == null || !Directory.Exists(strOldDirectoryName))
				{
					throw new DirectoryNotFoundException("Invalid source directory name!");
				}

				if (strNewDirectoryName == null)
				{
					throw new ArgumentNullException("Invalid destination directory name!");
				}

				// Example: old "D:\data\old" with new "X:\other\new" gives "D:\data\new"; a bare
				// name such as "new" gives the same result.
				string[] strDest = strNewDirectoryName.Split(new[] { '\\' });
				strNewDirectoryName = $"{Path.GetDirectoryName(strOldDirectoryName)}\\{strDest[strDest.Length - 1]}";

				if (Directory.Exists(strNewDirectoryName) && !bOverwriteExisting)
				{
					throw new IOException("Destination directory already exists and mustn't be deleted!");
				}

				// Read-only is cleared on the folder itself before RemoveDirectory, which, with
				// both flags true, also clears it on everything inside.
				if (Directory.Exists(strNewDirectoryName) && !string.Equals(Path.GetFullPath(strNewDirectoryName), Path.GetFullPath(strOldDirectoryName), StringComparison.OrdinalIgnoreCase))
				{
					erg = RemoveDirectoryAttributes(strNewDirectoryName, FileAttributes.ReadOnly);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}

					erg = RemoveDirectory(strNewDirectoryName, true, true);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}

				// Captured before the read-only flag is cleared, so SetFileAttributes below can
				// put it back on the renamed folder.
				FileAttributes faSourceAttributes = new DirectoryInfo(strOldDirectoryName).Attributes;

				erg = RemoveDirectoryAttributes(strOldDirectoryName, FileAttributes.ReadOnly);
				if (!erg.OpSucceeded)
				{
					throw new IOException(erg.ErrMsg);
				}

				Directory.Move(strOldDirectoryName, strNewDirectoryName);

				erg = SetFileAttributes(strNewDirectoryName, faSourceAttributes);
				if (!erg.OpSucceeded)
				{
					throw new IOException(erg.ErrMsg);
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO RenameDirectory: " + ex.Message);
				erg.ErrMsg = "RenameDirectory: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		/// <summary>
		/// Fails when the destination folder already exists.
		/// </summary>
		public static Result MoveDirectory(string strSourcePath, string strDestinationPath)
		{
			return MoveDirectory(strSourcePath, strDestinationPath, false);
		}

		/// <summary>
		/// Moves the folder to strDestinationPath exactly as given, unlike RenameDirectory, which
		/// keeps the parent folder. The source folder's own attributes are neither cleared nor
		/// restored here.
		/// </summary>
		public static Result MoveDirectory(string strSourcePath, string strDestinationPath, bool bOverwriteExisting)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				if (strSourcePath == null || !Directory.Exists(strSourcePath))
				{
					throw new DirectoryNotFoundException("Invalid source directory name!");
				}

				if (strDestinationPath == null)
				{
					throw new ArgumentNullException("Invalid destination directory name!");
				}

				if (Directory.Exists(strDestinationPath) && !bOverwriteExisting)
				{
					throw new IOException("Destination directory already exists and mustn't be deleted!");
				}

				// Reached only with bOverwriteExisting set. The existing destination is deleted
				// with all its content so that Directory.Move, which needs a free target name, can
				// succeed.
				if (Directory.Exists(strDestinationPath))
				{
					erg = RemoveDirectoryAttributes(strDestinationPath, FileAttributes.ReadOnly);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}

					erg = RemoveDirectory(strDestinationPath, true, true);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}

				Directory.Move(strSourcePath, strDestinationPath);

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO MoveDirectory: " + ex.Message);
				erg.ErrMsg = "MoveDirectory: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		/// <summary>
		/// Deletes the files in strPath, optionally its subfolders by recursion, and then the
		/// folder itself. Read-only files and folders that stay read-only are skipped rather than
		/// failing the call; this is reported through SuccessMsg while OpSucceeded stays true. A
		/// null or missing path counts as already deleted.
		/// </summary>
		public static Result RemoveDirectory(string strPath, bool bRemoveSubDirectorys, bool bRemoveReadOnly)
		{
			// Starts as success because a folder with nothing to delete and nothing blocking has
			// no step that would set it.
			Result erg = new Result(true, string.Empty);
			// Set whenever something had to be left behind; it becomes the SuccessMsg at the end.
			bool bShowReadOnly = false;

			try
			{
				if (strPath == null || !Directory.Exists(strPath))
				{
					erg.SuccessMsg = "Directory has already been deleted!";
					erg.OpSucceeded = true;
					return erg;
				}

				string[] strFiles = Directory.GetFiles(strPath);

				for (int i = 0; i < strFiles.Length; i++)
				{
					if (bRemoveReadOnly)
					{
						erg = RemoveFileAttributes(strFiles[i], FileAttributes.ReadOnly);
						if (!erg.OpSucceeded)
						{
							throw new IOException(erg.ErrMsg);
						}
					}

					FileInfo file = new FileInfo(strFiles[i]);

					// Without bRemoveReadOnly, a read-only file is left in place and the loop
					// moves on to the next file.
					if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						bShowReadOnly = true;
						continue;
					}
					File.Delete(strFiles[i]);
				}

				if (bRemoveSubDirectorys)
				{
					string[] strDirectories = Directory.GetDirectories(strPath);

					foreach (string strDir in strDirectories)
					{
						// A child that could not be removed fully returns success with a
						// SuccessMsg, which the check after this loop reads.
						erg = RemoveDirectory(strDir, bRemoveSubDirectorys, bRemoveReadOnly);
						if (!erg.OpSucceeded)
						{
							throw new IOException(erg.ErrMsg);
						}
						if (erg.SuccessMsg != string.Empty)
						{
							bShowReadOnly = true;
						}
					}
				}

				// A skipped file here, or a non-empty SuccessMsg from any subfolder, means content
				// remained and this folder is kept.
				if ((bShowReadOnly || erg.SuccessMsg != string.Empty) && Directory.Exists(strPath))
				{
					bShowReadOnly = true;
				}
				else
				{
					if (bRemoveReadOnly)
					{
						erg = RemoveDirectoryAttributes(strPath, FileAttributes.ReadOnly);
						if (!erg.OpSucceeded)
						{
							throw new IOException(erg.ErrMsg);
						}
					}

					DirectoryInfo dir = new DirectoryInfo(strPath);

					if ((dir.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						bShowReadOnly = true;
					}
					else
					{
						// Directory.Delete without recursion removes only an empty folder; if
						// anything is still inside, it throws and the catch returns a failed
						// Result.
						Directory.Delete(strPath);
					}
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO RemoveDirectory: " + ex.Message);
				erg.ErrMsg = "RemoveDirectory: " + ex.Message;
				erg.OpSucceeded = false;
			}

			// Runs after the catch as well, so the read-only note is added to a failed Result too,
			// unless a message was already set.
			if (erg.SuccessMsg == string.Empty & bShowReadOnly)
			{
				erg.SuccessMsg = "Directory can't be deleted because of existing readonly file or directory!";
			}

			return erg;
		}

		/// <summary>
		/// Returns a path that no existing file uses by adding a three-digit counter before the
		/// extension. A path that is not in use, or null, comes back unchanged.
		/// </summary>
		public static string CheckFilePath(string strFilePath)
		{
			bool bCheckIteration = true;
			int iCounter = 0;

			while (bCheckIteration)
			{
				if (strFilePath != null && File.Exists(strFilePath))
				{
					// Example: if "C:\a\report.txt" exists, the first pass gives
					// "C:\a\report(001).txt". If that exists too, the second pass takes the five
					// characters before ".txt", "(001)", and replaces them with "(002)", and so on
					// until File.Exists is false.
					iCounter++;

					if (iCounter > 1)
					{
						// From the second pass on, the name already ends in a five-character
						// counter, which is why exactly five characters before the extension are
						// swapped.
						int iExtensionStart = strFilePath.Length - Path.GetExtension(strFilePath).Length;
						strFilePath = strFilePath.Substring(0, iExtensionStart - 5) + $"({iCounter:000})" + strFilePath.Substring(iExtensionStart);

						LoggingService.Log(LogLevelEnum.SuccessAudit, "FileIO CheckFile: File has been renamed to " + strFilePath);
					}
					else
					{
						// First pass: the counter is appended to the name without its extension,
						// and the folder and extension are put back around it.
						strFilePath = $"{Path.GetDirectoryName(strFilePath)}\\{Path.GetFileNameWithoutExtension(strFilePath)}({iCounter:000}){Path.GetExtension(strFilePath)}";
					}
				}
				else
				{
					bCheckIteration = false;
				}
			}

			return strFilePath;
		}

		/// <summary>
		/// A null or missing file is reported as success with a SuccessMsg; this is checked before
		/// the try block. Without bRemoveReadOnly, a read-only file is not deleted and the call
		/// fails.
		/// </summary>
		public static Result RemoveFile(string strFilePath, bool bRemoveReadOnly)
		{
			Result erg = new Result(false, string.Empty);

			if (strFilePath == null || !File.Exists(strFilePath))
			{
				erg.SuccessMsg = "File has already been deleted!";
				erg.OpSucceeded = true;
				return erg;
			}

			try
			{
				if (bRemoveReadOnly)
				{
					erg = RemoveFileAttributes(strFilePath, FileAttributes.ReadOnly);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}

				// Checked after the optional clearing, so it only trips when bRemoveReadOnly was
				// false.
				if ((GetFileAttributes(strFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					throw new IOException("File is readonly and mustn't be removed!");
				}

				File.Delete(strFilePath);

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO RemoveFile: " + ex.Message);
				erg.ErrMsg = "RemoveFile: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		/// <summary>
		/// Copies one file, creating the destination folder first. An existing destination file
		/// fails the call unless bOverwriteExisting is set; in that case the file is deleted,
		/// read-only or not, before the copy.
		/// </summary>
		public static Result CopyFile(string strSourceFile, string strDestinationFile, bool bOverwriteExisting)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				if (strSourceFile == null || !File.Exists(strSourceFile))
				{
					throw new DirectoryNotFoundException("Invalid source file name!");
				}

				if (strDestinationFile == null)
				{
					throw new ArgumentNullException("Invalid destination file name!");
				}

				erg = EnsureDirectoryExists(Path.GetDirectoryName(strDestinationFile));
				if (!erg.OpSucceeded)
				{
					throw new IOException(erg.ErrMsg);
				}

				if (File.Exists(strDestinationFile) && !bOverwriteExisting)
				{
					throw new IOException("Destination file already exists and musn't be removed!");
				}

				if (File.Exists(strDestinationFile))
				{
					erg = RemoveFile(strDestinationFile, true);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}

				// File.Copy is called without its overwrite flag, which is why the destination
				// must already be gone at this point.
				File.Copy(strSourceFile, strDestinationFile);

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO CopyFile: " + ex.Message);
				erg.ErrMsg = "CopyFile: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		public static Result RenameFile(string strOldFileName, string strNewFileName)
		{
			return RenameFile(strOldFileName, strNewFileName, false);
		}

		/// <summary>
		/// Renames within the source file's folder: as in RenameDirectory, only the part after the
		/// last backslash of strNewFileName is kept. The source's attributes, read-only included,
		/// are put back on the renamed file.
		/// </summary>
		public static Result RenameFile(string strOldFileName, string strNewFileName, bool bOverwriteExisting)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				if (strOldFileName == null || !File.Exists(strOldFileName))
				{
					throw new DirectoryNotFoundException("Invalid source file name!");
				}

				if (strNewFileName == null)
				{
					throw new ArgumentNullException("Invalid destination file name!");
				}

				string[] strDest = strNewFileName.Split(new[] { '\\' });
				strNewFileName = $"{Path.GetDirectoryName(strOldFileName)}\\{strDest[strDest.Length - 1]}";

				if (File.Exists(strNewFileName) && !bOverwriteExisting)
				{
					throw new IOException("File with new name already exists and mustn't be removed!");
				}

				// Read before read-only is cleared, so the original flags can be restored after
				// the move.
				FileAttributes faSourceAttributes = GetFileAttributes(strOldFileName);

				erg = RemoveFileAttributes(strOldFileName, FileAttributes.ReadOnly);
				if (!erg.OpSucceeded)
				{
					throw new IOException(erg.ErrMsg);
				}

				if (File.Exists(strNewFileName) && !string.Equals(Path.GetFullPath(strNewFileName), Path.GetFullPath(strOldFileName), StringComparison.OrdinalIgnoreCase))
				{
					erg = RemoveFile(strNewFileName, true);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}

				File.Move(strOldFileName, strNewFileName);

				erg = SetFileAttributes(strNewFileName, faSourceAttributes);
				if (!erg.OpSucceeded)
				{
					throw new IOException(erg.ErrMsg);
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO RenameFile: " + ex.Message);
				erg.ErrMsg = "RenameFile: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		public static Result MoveFile(string strSourceFile, string strDestinationFile)
		{
			return MoveFile(strSourceFile, strDestinationFile, false);
		}

		/// <summary>
		/// Moves a file to a full destination path, creating its folder when missing, and restores
		/// the source's attributes on the moved file. An existing destination file fails the call
		/// unless bOverwriteExisting is set.
		/// </summary>
		public static Result MoveFile(string strSourceFile, string strDestinationFile, bool bOverwriteExisting)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				if (strSourceFile == null || !File.Exists(strSourceFile))
				{
					throw new DirectoryNotFoundException("Invalid source file name!");
				}

				if (strDestinationFile == null)
				{
					throw new ArgumentNullException("Invalid destination file name!");
				}

				if (File.Exists(strDestinationFile) && !bOverwriteExisting)
				{
					throw new IOException("File already exists at destination and mustn't be removed!");
				}

				string strDestinationPath = Path.GetDirectoryName(strDestinationFile);

				if (!Directory.Exists(strDestinationPath))
				{
					erg = EnsureDirectoryExists(strDestinationPath);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}

				FileAttributes faSourceAttributes = GetFileAttributes(strSourceFile);

				erg = RemoveFileAttributes(strSourceFile, FileAttributes.ReadOnly);
				if (!erg.OpSucceeded)
				{
					throw new IOException(erg.ErrMsg);
				}

				if (File.Exists(strDestinationFile))
				{
					erg = RemoveFile(strDestinationFile, true);
					if (!erg.OpSucceeded)
					{
						throw new IOException(erg.ErrMsg);
					}
				}

				File.Move(strSourceFile, strDestinationFile);

				erg = SetFileAttributes(strDestinationFile, faSourceAttributes);
				if (!erg.OpSucceeded)
				{
					throw new IOException(erg.ErrMsg);
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO MoveFile: " + ex.Message);
				erg.ErrMsg = "MoveFile: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		/// <summary>
		/// Builds the result one flag at a time from FileInfo.Attributes. When File.Exists is
		/// false, nothing is added, the returned value is zero, and a FailureAudit entry is logged.
		/// </summary>
		public static FileAttributes GetFileAttributes(string strFile)
		{
			FileAttributes faAttributes = new FileAttributes();

			if (File.Exists(strFile))
			{
				FileInfo file = new FileInfo(strFile);
				if ((file.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
				{
					faAttributes |= FileAttributes.Archive;
				}
				if ((file.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
				{
					faAttributes |= FileAttributes.Compressed;
				}
				if ((file.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					faAttributes |= FileAttributes.Encrypted;
				}
				if ((file.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
				{
					faAttributes |= FileAttributes.Encrypted;
				}
				if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
				{
					faAttributes |= FileAttributes.Hidden;
				}
				if ((file.Attributes & FileAttributes.Normal) == FileAttributes.Normal)
				{
					faAttributes |= FileAttributes.Normal;
				}
				if ((file.Attributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
				{
					faAttributes |= FileAttributes.NotContentIndexed;
				}
				if ((file.Attributes & FileAttributes.Offline) == FileAttributes.Offline)
				{
					faAttributes |= FileAttributes.Offline;
				}
				if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					faAttributes |= FileAttributes.ReadOnly;
				}
				if ((file.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
				{
					faAttributes |= FileAttributes.ReparsePoint;
				}
				if ((file.Attributes & FileAttributes.SparseFile) == FileAttributes.SparseFile)
				{
					faAttributes |= FileAttributes.SparseFile;
				}
				if ((file.Attributes & FileAttributes.System) == FileAttributes.System)
				{
					faAttributes |= FileAttributes.System;
				}
				if ((file.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
				{
					faAttributes |= FileAttributes.Temporary;
				}
			}
			else
			{
				LoggingService.Log(LogLevelEnum.FailureAudit, "FileIO GetFileAttributes: File does not exist!");
			}

			return faAttributes;
		}

		/// <summary>
		/// Adds the given flags with a bitwise OR and never clears any. Example: a file marked
		/// Archive that is given ReadOnly ends up as Archive | ReadOnly; passing zero leaves the
		/// attributes unchanged.
		/// </summary>
		public static Result SetFileAttributes(string strFileName, FileAttributes faFileAttributes)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				FileInfo fi = new FileInfo(strFileName);

				fi.Attributes = fi.Attributes | faFileAttributes;

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO SetFileAttributes: " + ex.Message);
				erg.ErrMsg = "SetFileAttributes: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		/// <summary>
		/// Clears only the given flags with AND NOT and keeps all others. Example: Archive |
		/// ReadOnly with ReadOnly removed leaves Archive.
		/// </summary>
		public static Result RemoveFileAttributes(string strFileName, FileAttributes faFileAttributes)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				FileInfo fi = new FileInfo(strFileName);

				fi.Attributes = fi.Attributes & ~faFileAttributes;

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO RemoveFileAttributes: " + ex.Message);
				erg.OpSucceeded = false;
				erg.ErrMsg = "RemoveFileAttributes: " + ex.Message;
			}

			return erg;
		}

		/// <summary>
		/// Folder counterpart of SetFileAttributes; flags are only ever added.
		/// </summary>
		public static Result SetDirectoryAttributes(string strDirectoryPath, FileAttributes faFileAttributes)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				DirectoryInfo di = new DirectoryInfo(strDirectoryPath);

				di.Attributes = di.Attributes | faFileAttributes;

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO SetDirectoryAttributes: " + ex.Message);
				erg.OpSucceeded = false;
				erg.ErrMsg = "SetDirectoryAttributes: " + ex.Message;
			}

			return erg;
		}

		/// <summary>
		/// Folder counterpart of RemoveFileAttributes; used to clear read-only before a folder is
		/// moved or deleted.
		/// </summary>
		public static Result RemoveDirectoryAttributes(string strDirectoryPath, FileAttributes faFileAttributes)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				DirectoryInfo di = new DirectoryInfo(strDirectoryPath);

				di.Attributes = di.Attributes & ~faFileAttributes;

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO RemoveDirectoryAttributes: " + ex.Message);
				erg.OpSucceeded = false;
				erg.ErrMsg = "RemoveDirectoryAttributes: " + ex.Message;
			}

			return erg;
		}

		/// <summary>
		/// Creates the file, or truncates an existing one, and writes content in enc.
		/// FileShare.Write lets other writers open the file while it is being written.
		/// </summary>
		public static Result WriteEncoded(string fqFilename, Encoding enc, string content)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				using (FileStream fs = new FileStream(fqFilename, FileMode.Create, FileAccess.Write, FileShare.Write))
				{
					// Whether a byte order mark is written depends on the Encoding object passed
					// in; Encoding.UTF8, for example, writes one.
					using (StreamWriter sw = new StreamWriter(fs, enc))
					{
						sw.Write(content);
						sw.Flush();
						sw.Close();
					}
					fs.Close();
				}

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "FileIO WriteEncoded: " + ex.Message);
				erg.ErrMsg = "WriteEncoded: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}

		/// <summary>
		/// Reads the whole file as one string. content is assigned on every path, and set to null
		/// on failure, because an out parameter must be set before the method returns.
		/// </summary>
		public static Result ReadEncoded(string fqFilename, Encoding enc, out string content)
		{
			Result erg = new Result(false, string.Empty);

			try
			{
				using (FileStream fs = new FileStream(fqFilename, FileMode.Open, FileAccess.Read))
				{
					// This StreamReader constructor also looks for a byte order mark, which takes
					// precedence over enc when one is present.
					using (StreamReader sr = new StreamReader(fs, enc))
					{
						content = sr.ReadToEnd();
						sr.Close();
					}

					fs.Close();
				}

				erg.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				content = null;
				LoggingService.Log(LogLevelEnum.Error, "FileIO ReadEncoded: " + ex.Message);
				erg.ErrMsg = "ReadEncoded: " + ex.Message;
				erg.OpSucceeded = false;
			}

			return erg;
		}
	}
}
