/*
 * Passes each IFileSystem call straight to the static File and Directory methods without changing
 * the paths, so relative paths resolve against the process's current directory and exceptions
 * reach the caller unchanged. The class keeps no state, so the one shared Instance can be used
 * from anywhere.
 */
using System.Collections.Generic;
using System.IO;

namespace galverex.IO.FileSystem
{
  using Stream = System.IO.Stream;
    /// <summary>
    /// A file-system backed by files on disk.
    /// </summary>
    public sealed class PhysicalFileSystem : IFileSystem
    {
        /// <summary>
        /// The one shared object; since the class has no fields, callers need no setup or ordering.
        /// </summary>
        public static IFileSystem Instance { get; } = new PhysicalFileSystem();

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(directory);
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
        }

        public void DeleteDirectory(string directory, bool recursive)
        {
            Directory.Delete(directory, recursive);
        }

        public bool FileExists(string file)
        {
            return File.Exists(file);
        }

        public Stream OpenFile(string file, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.None)
        {
            return File.Open(file, mode, access, share);
        }

        public void DeleteFile(string file)
        {
            File.Delete(file);
        }

        public void MoveFile(string oldPath, string newPath)
        {
            File.Move(oldPath, newPath);
        }

        public void MoveDirectory(string oldPath, string newPath)
        {
            Directory.Move(oldPath, newPath);
        }

        public IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return Directory.EnumerateFileSystemEntries(directory, searchPattern, searchOption);
        }

        /// <summary>
        /// For a missing path File.GetAttributes throws FileNotFoundException or
        /// DirectoryNotFoundException, both IOExceptions, which IsFilePath and IsDirectoryPath turn
        /// into false.
        /// </summary>
        public FileAttributes GetFileSystemEntryAttributes(string path)
        {
            return File.GetAttributes(path);
        }
    }
}
