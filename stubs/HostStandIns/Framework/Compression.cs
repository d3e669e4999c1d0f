/*
 * Stand-in for the host's compression service (Torderel.Framework.Compression): opens a zip
 * archive on disk and extracts it (System.IO.Compression).
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Torderel.Framework.Compression
{
    public class ArchiveException : Exception
    {
        public ArchiveException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public interface IArchive
    {
        bool Exists { get; }
        void ExtractContentsTo(string directory);
    }

    public class CompressionService
    {
        public IArchive OpenDiskArchive(string path)
        {
            return new DiskArchive(path);
        }

        private class DiskArchive : IArchive
        {
            private readonly string _path;

            public DiskArchive(string path)
            {
                _path = path;
            }

            public bool Exists { get { return File.Exists(_path); } }

            /// <summary>Extracts every entry, replacing files that are there already.</summary>
            public void ExtractContentsTo(string directory)
            {
                try
                {
                    Directory.CreateDirectory(directory);
                    using (var zip = ZipFile.OpenRead(_path))
                    {
                        foreach (var entry in zip.Entries)
                        {
                            var target = Path.Combine(directory, entry.FullName);
                            if (entry.FullName.EndsWith("/"))
                            {
                                Directory.CreateDirectory(target);
                                continue;
                            }
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
                {
                    throw new ArchiveException("Archiv " + _path + " kann nicht entpackt werden: " + e.Message, e);
                }
            }
        }
    }
}
