using System.Collections.Generic;
using System.IO;

namespace galverex.IO
{
    /// <summary>
    /// A formatter that transforms a specified fileTemplate into a new
    /// <see cref="string">filename</see>. Basically it just calls <see cref="FileNameGenerator.CreateFilename(string,int)"/>.
    /// </summary>
    public class FileNameGenerator
    {
        private readonly string _fileTemplate;
        private readonly int _autoNumberSize;

        /// <summary>
        /// The default constructor. Parameters are the same as of <see cref="FileNameGenerator.CreateFilename(string,int)"/>.
        /// </summary>
        /// <param name="fileTemplate">A formatted file template like "typeHeights{0:0000}.csv".</param>
        /// <param name="autoNumberSize">The number of digits used when the file template holds no number placeholder. See <see cref="FileNameGenerator.CreateFilename(string,int)"/></param>
        public FileNameGenerator(string fileTemplate, int autoNumberSize = -1)
        {
            _fileTemplate = fileTemplate;
            _autoNumberSize = autoNumberSize;
        }

        /// <summary>
        /// A first glance version of creating a new <see cref="string">filename</see>.
        /// </summary>
        /// <param name="path">The path to use when creating the new filename.</param>
        /// <param name="fileTemplate">A formatted file template. Ex.: "typeHeights{0:0000}.csv"</param>
        /// <param name="autoNumberSize">The number of digits used when the <paramref name="fileTemplate"/> holds no number placeholder.</param>
        /// <returns>The expected filename with full path.</returns>
        /// <example>
        /// To create a unique <see cref="string">filename</see> you can use numbered string formatting:
        /// <code>
        /// FileNameGenerator.CreateFilename("data", "typeHeights{0:0000}.csv"); // "...\data\typeHeights0001.csv"
        /// FileNameGenerator.CreateFilename("data", "typeHeights{0:0000}.csv"); // "...\data\typeHeights0002.csv"
        /// </code>
        /// 
        /// Without a number placeholder, one with <paramref name="autoNumberSize"/> digits is appended:
        /// <code>
        /// FileNameGenerator.CreateFilename("data", "typeHeights.csv", 2); // "...\data\typeHeights01.csv"
        /// </code>
        /// </example>
        public static string CreateFilename(string path, string fileTemplate, int autoNumberSize = -1)
        {
            return CreateFilename(Path.Combine(path, fileTemplate), autoNumberSize);
        }

        /// <summary>
        /// Per process cache mapping a full template path to the last number handed out for it, so
        /// repeated calls don't rescan the folder. It is static and shared by all instances; every
        /// access goes through a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, int> _existingFiles = new Dictionary<string, int>();

        private static void ScanExistingFiles(string fullDirectory, string fileTemplateName)
        {
            string fullFilename = Path.Combine(fullDirectory, fileTemplateName);
            lock (_existingFiles)
            {
                // The only caller holds this lock across the whole scan, so a template is scanned
                // once.
                if (_existingFiles.ContainsKey(fullFilename))  // already scanned
                    return;
            }

            // Assumes the name holds a "{...}" placeholder; the only caller passes templates
            // containing "{0". Example: "C:\d\a{0:0000}.csv" becomes the pattern "C:\d\a*.csv".
            int templateStart = fullFilename.IndexOf('{');
            int templateEnd = fullFilename.IndexOf('}', templateStart);
            string searchPattern = fullFilename.Remove(templateStart, templateEnd - templateStart + 1);
            searchPattern = searchPattern.Insert(templateStart, "*");

            // A missing folder holds no files yet.
            var existing = Directory.Exists(fullDirectory) ? Directory.GetFiles(Path.GetDirectoryName(searchPattern), Path.GetFileName(searchPattern)) : new string[0];
            // existing -> "xxx{(NUMBER)}.ext"

            System.Text.RegularExpressions.Regex numberRx = new System.Text.RegularExpressions.Regex(@"^\d+");

            int max = 0;
            for (int i = 0; i < existing.Length; i++)
            {
                // The number is read from the same offset as the placeholder in the template.
                // Names with no leading digits there are skipped, and so are numbers too large for
                // an int.
                if (!int.TryParse(numberRx.Match(existing[i].Substring(templateStart)).Value, out int number))
                    continue;
                if (number > max)
                    max = number;
            }

            lock (_existingFiles)
            {
                // Stores the highest existing number, or 0 if none, so the first number handed out
                // is max + 1.
                _existingFiles[fullFilename] = max;
            }
        }

        /// <summary>
        /// Given a template file name create a new filename by applying some formatting options.
        /// </summary>
        /// <param name="fileTemplate">
        /// The given file template follows a special syntax.
        /// See the examples below for futher explanation.
        /// </param>
        /// <param name="autoNumberSize">The numerical size of the file number uses (if any).</param>
        /// <returns>The final, expected filename (with directory).</returns>
        /// <example>
        /// To create a unique <see cref="string">filename</see> you can use numbered string formatting:
        /// <code>
        /// FileNameGenerator.CreateFilename("data/typeHeights{0:0000}.csv"); // "...\data\typeHeights0001.csv"
        /// FileNameGenerator.CreateFilename("data/typeHeights{0:0000}.csv"); // "...\data\typeHeights0002.csv"
        /// </code>
        /// 
        /// Without a number placeholder, one with <paramref name="autoNumberSize"/> digits is appended:
        /// <code>
        /// FileNameGenerator.CreateFilename("data/typeHeights.csv", 2); // "...\data\typeHeights01.csv"
        /// </code>
        /// </example>
        public static string CreateFilename(string fileTemplate, int autoNumberSize = -1)
        {
            // Zero or negative sizes fall back to four digits, e.g. "a.csv" becomes
            // "a{0:0000}.csv".
            if (autoNumberSize < 1)
                autoNumberSize = 4;

            var filenameTrimmed = Path.GetDirectoryName(fileTemplate);
            // A bare file name lies in the current folder.
            var filenameDir = Path.GetFullPath(filenameTrimmed == string.Empty ? "." : filenameTrimmed);
            // Splits off the file part, then rebuilds the path with the absolute directory so
            // cache keys match those built in ScanExistingFiles.
            var filenameFile = Path.GetFileName(fileTemplate);
            fileTemplate = Path.Combine(filenameDir, filenameFile);

            if (fileTemplate.Contains("{0"))
            {
                int suggestedIndex = 0;

                // One lock spans scan, read and store, so two threads never get the same number.
                lock (_existingFiles)
                {
                    // The scan runs before the cache read, so a template's first use starts after
                    // the highest number already on disk.
                    ScanExistingFiles(filenameDir, filenameFile);
                    if (_existingFiles.ContainsKey(fileTemplate))
                        suggestedIndex = _existingFiles[fileTemplate] + 1;

                    // The folder can change after the scan, so the loop keeps increasing the number
                    // until the name is free. The file is not created here, so another process can
                    // still take the name before the caller uses it.
                    while (File.Exists(string.Format(fileTemplate, suggestedIndex)))
                    {
                        suggestedIndex++;
                    }

                    // Records the number handed out, so the next call starts one higher even if
                    // this file is never written.
                    _existingFiles[fileTemplate] = suggestedIndex;
                }

                return string.Format(fileTemplate, suggestedIndex);
            }
            else
            {
                string path = Path.GetDirectoryName(fileTemplate);
                string filename = Path.GetFileNameWithoutExtension(fileTemplate);
                string ext = Path.GetExtension(fileTemplate);

                // Inserts a placeholder before the extension and recurses; that call always takes
                // the placeholder branch.
                return CreateFilename(Path.Combine(path, filename + @"{0:" + new string('0', autoNumberSize) + @"}" + ext), autoNumberSize);
            }
        }

        /// <summary>
        /// Create a new <see cref="string">filename</see> based in the data specified in the <see cref="FileNameGenerator"/> constructor.
        /// </summary>
        /// <returns>The file name generated.</returns>
        public string CreateFilename()
        {
            return CreateFilename(_fileTemplate, _autoNumberSize);
        }
    }
}
