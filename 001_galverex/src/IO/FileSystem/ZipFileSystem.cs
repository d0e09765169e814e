/*
 * Presents a zip archive as an IFileSystem, storing the archive file itself through another
 * IFileSystem. Each operation opens a fresh ZipFile through OpenArchive and closes it before
 * returning. OpenFile is the exception: it hands the open archive to a ZipEntryStream, which
 * closes it on disposal. Directories are name prefixes ending in '/', so a directory exists once
 * any entry lies below it. ZipEntryStream buffers one entry in memory and writes it back as a
 * single update, and moves are copy-then-delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using galverex;
using galverex.CollectionExtensions;
using ICSharpCode.SharpZipLib.Zip;

namespace galverex.IO.FileSystem
{
  using Stream = System.IO.Stream;
    /// <summary>
    /// Provides a file system abstraction for an underlying zip archive file.
    /// </summary>
    public sealed class ZipFileSystem : IFileSystem
    {
        private const string DirectorySeparator = "/";
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Used for every entry this class writes; the shorter constructor picks Deflated.
        /// </summary>
        private readonly CompressionMethod _compressionMethod;

        public ZipFileSystem(string archivePath, IFileSystem fileSystem = null) : this(archivePath, CompressionMethod.Deflated, fileSystem)
        {
        }

        public ZipFileSystem(string archivePath, CompressionMethod compressionMethod, IFileSystem fileSystem = null)
        {
            if (string.IsNullOrEmpty(archivePath))
            {
                throw new ArgumentNullException(nameof(archivePath));
            }

            ArchivePath     = archivePath;
            // All archive-file I/O goes through this, so the zip can live on any IFileSystem.
            _fileSystem        = fileSystem ?? PhysicalFileSystem.Instance;
            _compressionMethod = compressionMethod;
        }

        private static string AsFileName(string path)
        {
            // CleanName turns the path into zip entry form, for example converting backslashes to
            // '/'.
            return ZipEntry.CleanName(path);
        }

        private static string AsDirectoryName(string path)
        {
            var name = ZipEntry.CleanName(path);
            // Example: "logs" becomes "logs/"; the trailing separator keeps prefix tests from
            // matching siblings such as "logs2/x".
            name = name.EndsWith(DirectorySeparator) ? name : name + DirectorySeparator;
            // Entry names are compared without a leading slash, so one left after cleaning is
            // removed.
            name = name.StartsWith(DirectorySeparator) ? name.Substring(1) : name;
            return name;
        }

        private static string PatternToRegex(string pattern)
        {
            // equivalent of "*.*" in the .NET Framework
            // taken from referencesource.microsoft.com/#mscorlib/system/io/enumfs.cs
            if (pattern.Contains("????????"))
            {
                pattern = "*";
            }
            pattern = Regex.Replace(pattern, @"\*{2,}", "*");
            // A trailing "*.*" becomes an alternation of "*" and "*.*", so names without any dot
            // still match.
            pattern = Regex.Replace(pattern, @"\*\.\*$", "(*|(*.*))");
            pattern = Regex.Replace(pattern, @"\?\.\?", "(?|(?.?))");
            // Literal dots are escaped before the wildcards expand, so the last step can tell them
            // from regex dots by their backslash.
            pattern = Regex.Replace(pattern, @"\.", @"\.");
            // Each '?' matches at most one character that is not a dot.
            pattern = Regex.Replace(pattern, @"\?", @"[^\.]?");
            pattern = Regex.Replace(pattern, @"\*", ".*");
            // Worked example for "*.txt": escaping gives "*\.txt", the star becomes ".*", and this
            // step turns that unescaped dot into a class excluding '*', '?', '\' and '/', giving
            // ^(.*[\\/])?[^\*\?\\/]*\.txt$.
            pattern = Regex.Replace(pattern, @"(?<!\\)\.", @"[^\*\?\\/]");
            // The optional leading group lets the pattern match the last segment of a nested name,
            // so "*.txt" matches "sub/a.txt"; nested names are dropped unless AllDirectories.
            return '^' + @"(.*[\\/])?" + pattern + '$';
        }

        /// <summary>
        /// Gets the path of the underlying zip archive.
        /// </summary>
        public string ArchivePath { get; }

        public bool DirectoryExists(string directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }

            var name = AsDirectoryName(directory);

            using (var zipFile = OpenArchive(FileAccess.Read))
            {
                // Culture-aware, case-sensitive prefix test: true when any entry lies below the
                // directory, whether or not the directory has an entry of its own.
                return zipFile.OfType<ZipEntry>().Any(x => x.Name.StartsWith(name));
            }
        }

        public void CreateDirectory(string directory)
        {
            // Nothing is written after the check; DirectoryExists reports the directory only once
            // an entry is stored under it.
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }
        }

        public void DeleteDirectory(string directory, bool recursive = false)
        {
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }

            var name = AsDirectoryName(directory);
            using (var zipFile = OpenArchive(FileAccess.ReadWrite))
            {
                var entries = zipFile.OfType<ZipEntry>().Where(x => x.Name.StartsWith(name)).ToArray();
                // A stored entry for the directory itself also matches the prefix, so it counts as
                // content here and is deleted along with the rest.
                if (entries.Any())
                {
                    if (!recursive)
                    {
                        throw new IOException("The directory specified by directory is not empty.");
                    }

                    // All matching entries are removed in one update, committed once.
                    zipFile.BeginUpdate();
                    entries.ForEach(zipFile.Delete);
                    zipFile.CommitUpdate();
                }
            }
        }

        public void DeleteFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException(nameof(file));
            }

            using (var zipFile = OpenArchive(FileAccess.ReadWrite))
            {
                var name  = AsFileName(file);
                var entry = zipFile.GetEntry(name);
                // A missing entry is ignored, so deleting a nonexistent file still succeeds.
                if (entry != null)
                {
                    zipFile.BeginUpdate();
                    zipFile.Delete(entry);
                    zipFile.CommitUpdate();
                }
            }
        }

        public bool FileExists(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException(nameof(file));
            }

            using (var zipFile = OpenArchive(FileAccess.Read))
            {
                var name = AsFileName(file);
                return zipFile.GetEntry(name) != null;
            }
        }

        public Stream OpenFile(string file, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.None)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException(nameof(file));
            }

            // Not disposed here: the returned stream takes ownership and closes the archive on
            // disposal, or at once if its constructor throws.
            var      zipFile = OpenArchive(access);
            var      name    = AsFileName(file);
            return new ZipEntryStream(zipFile, name, mode, access, _compressionMethod);
        }

        public IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Because this method is an iterator, these checks and the archive opening run only
            // when enumeration starts, and the archive stays open until enumeration ends or is
            // disposed.
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }

            if (string.IsNullOrEmpty(searchPattern))
            {
                throw new ArgumentNullException(nameof(searchPattern));
            }

            using (var zipFile = OpenArchive(FileAccess.Read))
            {
                var name  = AsDirectoryName(directory);

                // To imitate behavior of FileSystem for enumerate file system entries, this is also done
                // in zip: *.* matches everything.
                var regex = PatternToRegex(searchPattern);
                // Unlike the other members, this prefix match ignores case. The pattern is tested
                // only against the part after the prefix. With TopDirectoryOnly, that part, minus
                // any trailing '/', must contain no further '/'. For directory "a", "a/x.txt" and
                // "a/sub/" are returned, while "a/sub/y.txt" is returned only with AllDirectories.
                // Names are yielded in full, prefix included.
                var query = from x in zipFile.OfType<ZipEntry>().Where(x => x.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                                .Where(x=>Regex.IsMatch(x.Name.Substring(name.Length), regex, RegexOptions.IgnoreCase|RegexOptions.Singleline))
                            .Where(x => searchOption == SearchOption.AllDirectories || !x.Name.Substring(name.Length).TrimEnd('/').Contains('/'))
                            select x.Name;
                foreach (var entry in query)
                {
                    yield return entry;
                }
            }
        }

        public FileAttributes GetFileSystemEntryAttributes(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            using (var zipFile = OpenArchive(FileAccess.Read))
            {
                // The file-style name is tried first, then the directory-style name with a
                // trailing '/'.
                var entry = zipFile.GetEntry(AsFileName(path)) ?? zipFile.GetEntry(AsDirectoryName(path));
                // A folder needs no entry of its own, any entry below it will do; a missing path
                // throws as on disk, and a file yields no attributes at all.
                if (entry == null && !zipFile.OfType<ZipEntry>().Any(x => x.Name.StartsWith(AsDirectoryName(path))))
                    throw new FileNotFoundException("The file does not exist.", path);
                return (entry?.IsDirectory ?? true) ? FileAttributes.Directory : default;
            }
        }

        public void MoveFile(string oldPath, string newPath)
        {
            if (string.IsNullOrEmpty(oldPath))
            {
                throw new ArgumentNullException(nameof(oldPath));
            }

            if (string.IsNullOrEmpty(newPath))
            {
                throw new ArgumentNullException(nameof(newPath));
            }

            using (var zipFile = OpenArchive(FileAccess.ReadWrite))
            {
                var oldName = AsFileName(oldPath);
                var newName = AsFileName(newPath);
                // Both names are resolved within this one open archive, which MoveEntry uses
                // without taking ownership.
                MoveEntry(zipFile, oldName, newName);
            }
        }

        private void MoveEntry(ZipFile zipFile, string oldName, string newName)
        {
            // Open throws FileNotFoundException if the source is missing, and CreateNew throws
            // IOException if the target exists, before any update is made.
            using (var source = new ZipEntryStream(zipFile, oldName, FileMode.Open, FileAccess.Read, isOwner: false))
            using (var target = new ZipEntryStream(zipFile, newName, FileMode.CreateNew, FileAccess.Write, _compressionMethod, isOwner: false))
            {
                source.CopyTo(target);
                target.Flush();
            }
            // Deletion runs only after both streams are disposed, by which time the target's
            // Dispose has already committed the copied entry.
            zipFile.BeginUpdate();
            zipFile.Delete(zipFile.GetEntry(oldName));
            zipFile.CommitUpdate();
        }
        
        public void MoveDirectory(string oldPath, string newPath)
        {
            if (string.IsNullOrEmpty(oldPath))
            {
                throw new ArgumentNullException(nameof(oldPath));
            }

            if (string.IsNullOrEmpty(newPath))
            {
                throw new ArgumentNullException(nameof(newPath));
            }

            // Both paths are brought to "dir/" form so that oldName.Length below is exactly the
            // prefix to cut off.
            var oldName = AsDirectoryName(oldPath);
            var newName = AsDirectoryName(newPath);
            using (var zipFile = OpenArchive(FileAccess.ReadWrite))
            {
                // https://stackoverflow.com/questions/13783824/why-does-the-use-of-c-sharpziplib-rename-deletes-my-file
                EnumerateFileSystemEntries(oldName, "*", SearchOption.AllDirectories).ForEach(entry =>
                {
                    // EnumerateFileSystemEntries lists every nested entry, and each one is renamed
                    // by copy-and-delete through zipFile. Example: moving "a" to "b" maps
                    // "a/x/y.txt" to "b/" + "x/y.txt".
                    MoveEntry(zipFile, entry, newName + entry.Substring(oldName.Length));
                });
            }
        }

        private ZipFile OpenArchive(FileAccess access)
        {
            // Opens a fresh stream and ZipFile on each call, and any write access is widened to
            // ReadWrite. FileShare.ReadWrite lets several instances open the file at once, and
            // IsStreamOwner makes closing the ZipFile close that stream.
            return new ZipFile(_fileSystem.OpenFile(ArchivePath, FileMode.OpenOrCreate, access == FileAccess.Read ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                IsStreamOwner = true
            };
        }

        /// <summary>
        /// Implements a stream backed by a zip archive.
        /// Reading is from upon initialization. Writing happens upon disposal of the object.
        /// </summary>
        private sealed class ZipEntryStream : MemoryStream, IStaticDataSource
        {
            /// <summary>
            /// May be null for streams that are only read; Dispose needs it only when writing back.
            /// </summary>
            private readonly CompressionMethod? _compressionMethod;
            /// <summary>
            /// When true, this stream closes the ZipFile on disposal or on constructor failure;
            /// MoveEntry passes false because two streams share one archive there.
            /// </summary>
            private readonly bool _isOwner;
            private          bool _isDisposed;
            private readonly string _name;
            /// <summary>
            /// Starts as Write so that CopyTo(this) in the constructor finds CanWrite true while
            /// loading; the caller's access is set only after loading.
            /// </summary>
            private FileAccess _access = FileAccess.Write;
            private readonly ZipFile _zipFile;

            public ZipEntryStream(ZipFile zipFile, string name, FileMode mode, FileAccess access, CompressionMethod? compressionMethod = null, bool isOwner = true)
            {
                _zipFile           = zipFile;
                _name              = name;
                _compressionMethod = compressionMethod;
                _isOwner           = isOwner;
                try
                {
                    var entry = _zipFile.GetEntry(_name);

                    if (entry == null)
                    {
                        if (mode == FileMode.Open || mode == FileMode.Truncate)
                        {
                            throw new FileNotFoundException("The file does not exist.", name);
                        }
                    }
                    else
                    {
                        if (mode == FileMode.CreateNew)
                        {
                            throw new IOException("The file already exists.");
                        }

                        // The existing contents are loaded, as on disk, unless Truncate or Create
                        // starts the stream empty.
                        if (mode == FileMode.Open || mode == FileMode.OpenOrCreate || mode == FileMode.Append)
                        {
                            using var source = _zipFile.GetInputStream(entry);
                            source.CopyTo(this);
                            // Append leaves the position at the end of the loaded bytes; the other
                            // loading modes rewind to the start.
                            if (mode != FileMode.Append)
                            {
                                Seek(0, SeekOrigin.Begin);
                            }
                        }
                    }
                }
                catch
                {
                    // On failure the caller never receives the stream, so an owned archive is
                    // closed here; any error from Close is swallowed so the original exception is
                    // rethrown.
                    if (_isOwner) try{_zipFile.Close();}catch{}
                    throw;
                }

                _access = access;
            }

            public override bool CanRead => _access.HasFlag(FileAccess.Read);
            public override bool CanWrite => _access.HasFlag(FileAccess.Write);

            protected override void Dispose(bool disposing)
            {
                // Locking on the archive keeps updates from streams that share it from running at
                // the same time.
                lock (_zipFile)
                {
                    if (disposing && !_isDisposed)
                    {
                        try
                        {
                            // Only writable streams write back: the whole buffer is added under
                            // _name in one update, and a null compression method throws
                            // ArgumentException.
                            if (_access.HasFlag(FileAccess.Write))
                            {
                                _zipFile.BeginUpdate();
                                _zipFile.Add(this, _name, _compressionMethod ?? throw new ArgumentException("compression method undefined"), true);
                                _zipFile.CommitUpdate();
                            }
                        }
                        finally
                        {
                            // Runs in finally so the archive is closed and the stream marked
                            // disposed even when the commit throws; a repeated Dispose skips the
                            // write.
                            if (_isOwner) _zipFile.Close();
                            _isDisposed = true;
                        }
                    }
                }

                base.Dispose(disposing);
            }

            Stream IStaticDataSource.GetSource()
            {
                // Switching to Read makes CanRead true for the CopyTo below, even on write-only
                // streams, and leaves CanWrite false afterwards.
                _access = FileAccess.Read;
                Seek(0, SeekOrigin.Begin);
                // The library receives an independent copy rewound to the start, so whatever it
                // does to that copy leaves this buffer intact.
                var stream = new MemoryStream();
                CopyTo(stream);
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
        }
    }
}
