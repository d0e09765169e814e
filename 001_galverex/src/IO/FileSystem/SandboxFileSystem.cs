using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace galverex.IO.FileSystem
{
  using Stream = System.IO.Stream;
    /// <summary>
    /// A file system abstraction decorator that enforces a certain root.
    /// That root can never be escaped. <br />
    /// Normally, to get this functionality, users would need to ensure every provided path is under the root.
    /// This just does that.
    /// </summary>
    public sealed class SandboxFileSystem : IFileSystem
    {
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Create a new instance of <see cref="SandboxFileSystem"/> with a given root
        /// and an implementation for the actual low level file operations.
        /// </summary>
        /// <param name="directory">The path to the directory to make the root.</param>
        public SandboxFileSystem(string directory)
        {
            // The root is fixed to an absolute path at construction, so later changes to the
            // current directory do not move the sandbox.
            Root = Path.GetFullPath(directory ?? throw new ArgumentNullException(nameof(directory)));

            // All real I/O always goes to the disk-backed instance; this class only rewrites
            // paths.
            _fileSystem = PhysicalFileSystem.Instance;
        }

        /// <summary>
        /// The full path of the root directory.
        /// </summary>
        public string Root { get; }

        private string GetSandboxPath(string path)
        {
            // make the path rooted explicitly since on linux, /foo/../bar always combines to /bar, on windows it would become currentDrive:\bar
            // we have to have this for all platforms for the GetFullPath call to work correctly
            // getting the path root just gets us something like '/' on linux or 'C:\' on Windows
            var root = Path.GetPathRoot(Path.DirectorySeparatorChar == '\\' ? "C:/" : "/");
            var fullPath = Path.GetFullPath(Path.Combine(root, path));
            // cutting the root off leaves the part of this path that we want to interpret as relative
            var relativePart = fullPath.Substring(root.Length);
            // The "..", "." and rooted parts were already collapsed before this point. On Windows,
            // "../../x/y" becomes "C:\x\y", then "x\y", then Root\x\y.
            return Path.Combine(Root, relativePart);
        }

        #region IFileSystem

        public void CreateDirectory(string directory)
        {
            _fileSystem.CreateDirectory(GetSandboxPath(directory));
        }

        public void DeleteDirectory(string directory, bool recursive = false)
        {
            _fileSystem.DeleteDirectory(GetSandboxPath(directory), recursive);
        }

        public void DeleteFile(string file)
        {
            _fileSystem.DeleteFile(GetSandboxPath(file));
        }

        public bool DirectoryExists(string directory)
        {
            return _fileSystem.DirectoryExists(GetSandboxPath(directory));
        }

        public IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // underlying fs provides results with the sandbox root so we must take our machine specific results and
            // convert them into their relative paths as they're part of our contract
            var results = _fileSystem.EnumerateFileSystemEntries(GetSandboxPath(directory), searchPattern, searchOption);
            // Callers get paths relative to Root, matching the form they pass back in.
            return results.Select(x => PathHandling.GetRelativePath(Root, x));
        }

        public bool FileExists(string file)
        {
            return _fileSystem.FileExists(GetSandboxPath(file));
        }

        public FileAttributes GetFileSystemEntryAttributes(string path)
        {
            return _fileSystem.GetFileSystemEntryAttributes(GetSandboxPath(path));
        }

        public void MoveDirectory(string oldPath, string newPath)
        {
            _fileSystem.MoveDirectory(GetSandboxPath(oldPath), GetSandboxPath(newPath));
        }

        public void MoveFile(string oldPath, string newPath)
        {
            _fileSystem.MoveFile(GetSandboxPath(oldPath), GetSandboxPath(newPath));
        }

        public Stream OpenFile(string file, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.None)
        {
            // Missing parent folders are created before opening, even when the mode or access only
            // reads.
            return _fileSystem.OpenFile(EnsureParentDirectoryExists(GetSandboxPath(file)), mode, access, share);
        }

        #endregion

        private string EnsureParentDirectoryExists(string file)
        {
            var directory = Path.GetDirectoryName(file);
            // A path with no directory part, such as a bare drive root, has no parent to create.
            if (!string.IsNullOrEmpty(directory))
            {
                _fileSystem.CreateDirectory(directory);
            }
            return file;
        }
    }
}
