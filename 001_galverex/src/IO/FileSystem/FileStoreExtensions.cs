/*
 * Adds helpers to any IFileSystem for testing whether a path is a file or a directory, opening
 * streams, and reading or writing text, bitmaps and IDataProtector-protected data. Every read and
 * write goes through the file system's OpenFile, so the helpers work on whatever implementation is
 * passed in. The whole-file writers use Truncate for an existing file and OpenOrCreate otherwise,
 * so they replace old content. The whole-file readers open with FileShare.None and load everything
 * before returning. The path helpers only call System.IO.Path and never reach the file system.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using galverex.Extensions;
using galverex.DataProtection;

namespace galverex.IO.FileSystem
{
  using Stream = System.IO.Stream;
    [Browsable(false)]
    public static class FileStoreExtensions
    {
        #region Delegates
        /// <summary>
        /// Returns its argument unchanged; passing a lambda through it gives the lambda a concrete
        /// Func&lt;T&gt; type, which a bare lambda lacks, so the Catch extension can be chained
        /// onto it.
        /// </summary>
        private static Func<T> Func<T>(Func<T> func)
        {
            return func;
        }
        #endregion

        /// <summary>
        /// A path counts as a file when it exists and is not a directory.
        /// </summary>
        public static bool IsFilePath(this IFileSystem fileSystem, string path)
        {
            return Func(() =>
            {
                // A missing entry (or folder above it) reports false rather than throw.
                return !fileSystem.GetFileSystemEntryAttributes(path).HasFlag(FileAttributes.Directory);
            }).Catch<IOException, bool>(false);
        }

        public static bool IsDirectoryPath(this IFileSystem fileSystem, string path)
        {
            // Same shape as IsFilePath with the test inverted, so at most one of the two returns
            // true for any path, and both return false when reading the attributes raises an
            // IOException.
            return Func(() =>
            {
                return fileSystem.GetFileSystemEntryAttributes(path).HasFlag(FileAttributes.Directory);
            }).Catch<IOException, bool>(false);
        }

        /// <summary>
        /// Opens the specified file for reading only. <br />
        /// It's probably better to wrap the result in
        /// a using-statement.
        /// </summary>
        /// <param name="fileSystem">The one to open the file.</param>
        /// <param name="file">The path to read from.</param>
        public static Stream OpenRead(
            this IFileSystem fileSystem, string file)
        {
            // FileMode.Open throws for a missing file; FileShare.Read lets other readers open it
            // meanwhile but keeps writers out.
            return fileSystem.OpenFile(
                file, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Opens the specified file for writing only. <br />
        /// </summary>
        /// <param name="fileSystem">The one to open the file.</param>
        /// <param name="file">The path to write to.</param>
        public static Stream OpenWrite(
            this IFileSystem fileSystem,
            string file)
        {
            // OpenOrCreate creates a missing file and opens an existing one at position 0 without
            // truncating it, unlike the whole-file writers below; FileShare.None makes access
            // exclusive.
            return fileSystem.OpenFile(
                file, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
        }

        public static string FileReadAllText(
            this IFileSystem fileSystem,
            string file)
        {
            // StreamReader honours a byte-order mark and otherwise decodes as UTF-8.
            using (var target = fileSystem.OpenFile(
                file, FileMode.Open, FileAccess.Read, FileShare.None))
            using (var streamReader = new StreamReader(target))
                return streamReader.ReadToEnd();
        }

        public static Bitmap FileReadBitmap(
            this IFileSystem fileSystem,
            string filename)
        {
            // The file stream is disposed as soon as it has been copied, so the Bitmap keeps an
            // in-memory copy of the data for its whole lifetime.
            using (var target = fileSystem.OpenFile(
                filename, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                var memory = new MemoryStream();
                target.CopyTo(memory);
                // CopyTo leaves the position at the end; without rewinding, the Bitmap constructor
                // would start reading there and find no image data.
                memory.Position = 0;
                return new Bitmap(memory);
            }
        }

        public static void FileWriteAllText(
            this IFileSystem fileSystem,
            string file,
            string text)
        {
            // FileMode.Truncate throws on a missing file, so it is chosen only when the file
            // exists; either way the file ends up holding just the new text.
            var action = fileSystem.FileExists(file) ?
                FileMode.Truncate : FileMode.OpenOrCreate;

            using (var target = fileSystem.OpenFile(
                file, action, FileAccess.Write, FileShare.None))
            using (var streamWriter = new StreamWriter(target))
                streamWriter.Write(text);
        }

        public static void FileWriteBitmap(
            this IFileSystem fileSystem,
            string filename,
            Bitmap bmp)
        {
            var extension = Path.GetExtension(filename);
            var imageFormat = ImageFormat.Bmp;

            // Extensions are compared exactly: "a.png" is saved as Png, "a" and "a.gif" both
            // become "a.bmp" saved as Bmp, and "a.PNG" matches no branch, so it is also renamed to
            // "a.bmp".
            if (string.IsNullOrWhiteSpace(extension))
            {
                filename = Path.ChangeExtension(filename, ".bmp");
            }
            else if (extension == ".bmp")
            {
                imageFormat = ImageFormat.Bmp;
            }
            else if (extension == ".png")
            {
                imageFormat = ImageFormat.Png;
            }
            else if (extension == ".jpg" || extension == ".jpeg")
            {
                imageFormat = ImageFormat.Jpeg;
            }
            else if (extension == ".tiff")
            {
                imageFormat = ImageFormat.Tiff;
            }
            else
            {
                filename = Path.ChangeExtension(filename, ".bmp");
            }

            // The existence test uses the name after any .bmp rename, so it checks the file that
            // is actually written.
            var action = fileSystem.FileExists(filename) ?
                FileMode.Truncate : FileMode.OpenOrCreate;

            using (var target = fileSystem.OpenFile(
                filename, action, FileAccess.Write, FileShare.None))
                bmp.Save(target, imageFormat);
        }

        public static void WriteProtectedFile(
            this IFileSystem fileSystem,
            IDataProtector dataProtector,
            string file,
            byte[] data)
        {
            // Protection runs before the file is opened, so if Protect throws, the existing file
            // is left as it was rather than truncated.
            var protectedData = dataProtector.Protect(data);

            var action = fileSystem.FileExists(file) ?
                FileMode.Truncate : FileMode.OpenOrCreate;

            using (var target = fileSystem.OpenFile(
                file, action, FileAccess.Write, FileShare.None))
            {
                target.Write(protectedData, 0, protectedData.Length);
            }
        }

        public static byte[] ReadProtectedFile(
            this IFileSystem fileSystem,
            IDataProtector dataProtector,
            string file)
        {
            using (var target = fileSystem.OpenFile(
                file, FileMode.Open, FileAccess.Read, FileShare.None))
            using (var temp = new MemoryStream())
            {
                // Unprotect receives the complete file contents as one array.
                target.CopyTo(temp);
                var contents = temp.ToArray();

                return dataProtector.Unprotect(contents);
            }
        }

        public static void WriteProtectedFile(
            this IFileSystem fileSystem,
            IDataProtector dataProtector,
            string file,
            string text)
        {
            var protectedData = dataProtector.ProtectText(text);

            var action = fileSystem.FileExists(file) ?
                FileMode.Truncate : FileMode.OpenOrCreate;

            using (var target = fileSystem.OpenFile(
                file, action, FileAccess.Write, FileShare.None))
            {
                target.Write(protectedData, 0, protectedData.Length);
            }
        }

        public static string ReadTextFromProtectedFile(
            this IFileSystem fileSystem,
            IDataProtector dataProtector,
            string file)
        {
            using (var target = fileSystem.OpenFile(
                file, FileMode.Open, FileAccess.Read, FileShare.None))
            using (var temp = new MemoryStream())
            {
                target.CopyTo(temp);
                var contents = temp.ToArray();

                return dataProtector.UnprotectText(contents);
            }
        }

        public static string CombinePath(
            this IFileSystem fileSystem, string p0, string p1, params string[] pn)
        {
            // With no extra parts the two-argument Path.Combine is used; otherwise all parts are
            // joined in order, e.g. ("a", "b", "c") gives "a/b/c" on Linux. A rooted later part
            // discards the parts before it, as Path.Combine does.
            if (pn == null || pn.Length == 0)
            {
                return System.IO.Path.Combine(p0, p1);
            }

            var paths = new List<string>() { p0, p1 };
            for (int i = 0; i < pn.Length; i++)
                paths.Add(pn[i]);

            return System.IO.Path.Combine(paths.ToArray());
        }

        /// <summary>
        /// These four helpers use only System.IO.Path string handling; for example,
        /// GetFileExtension("x/y.tar.gz") returns ".gz", and GetRandomFileName returns a name
        /// without creating any file.
        /// </summary>
        public static string GetDirectoryName(this IFileSystem fileSystem, string path)
            => System.IO.Path.GetDirectoryName(path);

        public static string GetFileName(this IFileSystem fileSystem, string path)
            => System.IO.Path.GetFileName(path);

        public static string GetFileExtension(this IFileSystem fileSystem, string path)
            => System.IO.Path.GetExtension(path);

        public static string GetRandomFileName(this IFileSystem fileSystem)
            => System.IO.Path.GetRandomFileName();
    }
}
