/*
 * Puts directory and file operations behind one interface that uses System.IO types in its
 * signatures: existence checks, create, open, delete, enumerate, read attributes and move.
 */
namespace galverex.IO.FileSystem
{
    using System.Collections.Generic;
    using System.IO;

    public interface IFileSystem
    {
        bool DirectoryExists(string directory);
        void CreateDirectory(string directory);
        void DeleteDirectory(string directory, bool recursive = false);

        bool FileExists(string file);
        /// <summary>
        /// By default the file is opened or created for read-write with FileShare.None, so other
        /// opens of that file can fail while this stream is held.
        /// </summary>
        Stream OpenFile(string file, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.None);
        void DeleteFile(string file);

        /// <summary>
        /// The default pattern "*" with TopDirectoryOnly lists every entry in the given directory,
        /// not in subdirectories.
        /// </summary>
        IEnumerable<string> EnumerateFileSystemEntries(string directory, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly);

        FileAttributes GetFileSystemEntryAttributes(string path);

        void MoveFile(string oldPath, string newPath);
        void MoveDirectory(string oldPath, string newPath);
    }
}
