using galverex.CollectionExtensions;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace galverex.IO
{
    /// <summary>
    /// A class that offers various operations regarding path handling.
    /// </summary>
    public static class PathHandling
    {
        /// <summary>
        /// Get the relative path of <paramref name="path"/> given a reference <paramref name="refPath"/>.
        /// </summary>
        /// <param name="refPath">The reference path.</param>
        /// <param name="path">The path of interest.</param>
        public static string GetRelativePath(string refPath, string path)
        {
            // normalize paths
            path = Path.GetFullPath(Path.IsPathRooted(path) ? path : path.Trim(Path.DirectorySeparatorChar));
            if (path.Length > Path.GetPathRoot(path).Length)
                path = path.TrimEnd(Path.DirectorySeparatorChar);

            // Relative inputs are made absolute against the current directory, so both paths are
            // compared on the same footing.
            refPath = Path.GetFullPath(Path.IsPathRooted(refPath) ? refPath : refPath.Trim(Path.DirectorySeparatorChar));

            string[] pathDirectories = path.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            string[] refPathDirectories = refPath.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            StringBuilder relativePath = new StringBuilder();

            int matchingCount = 0;
            // Walks both segment lists in step, comparing case-insensitively, until they differ or
            // one runs out. If they never differ (equal paths), nothing is appended and the result
            // is an empty string.
            for (matchingCount = 0; matchingCount < Math.Max(pathDirectories.Length, refPathDirectories.Length); matchingCount++)
            {
                if (matchingCount >= pathDirectories.Length || matchingCount >= refPathDirectories.Length ||
                   string.Compare(pathDirectories[matchingCount], refPathDirectories[matchingCount], true) != 0)
                {
                    // Different path roots, such as different drive letters, mean no relative path
                    // exists.
                    if (matchingCount == 0 && string.Compare(Path.GetPathRoot(path), Path.GetPathRoot(refPath), true) != 0)
                        throw new ArgumentException("Unable to get relative path. Reference path and path have different drives.");

                    // matching ends here
                    // 1. for each non-matching dir in refPath, insert ".."
                    for (int j = 0; j < refPathDirectories.Length - matchingCount; j++)
                        relativePath.Append(".." + Path.DirectorySeparatorChar);
                    // 2. append all non-matching directories of path
                    relativePath.Append(string.Join(Path.DirectorySeparatorChar.ToString(), pathDirectories, matchingCount, pathDirectories.Length - matchingCount));

                    break;
                }
            }

            // Example: ref "C:\a\b" and path "C:\a\c\d" gives "..\c\d".
            string retVal = relativePath.ToString().Trim(Path.DirectorySeparatorChar);

            // Round-trip check: the reference path combined with the result must resolve back to
            // the original path, ignoring case.
            if (!string.Equals(Path.GetFullPath(Path.Combine(refPath, retVal)), path, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("An unknown error occured. The computed relative path does not match the original path.");

            return retVal;
        }

        /// <summary>
        /// Get the full path of <paramref name="path"/> given a reference <paramref name="refPath"/>.
        /// </summary>
        /// <param name="refPath">The reference path.</param>
        /// <param name="path">The path of interest.</param>
        public static string GetFullPath(string refPath, string path)
        {
            if (!Path.IsPathRooted(path))
                return Path.GetFullPath(Path.Combine(refPath, path));

            return path;
        }

        /// <summary>
        /// From an list of given <paramref name="paths"/> tries to find the most common path.
        /// </summary>
        /// <param name="paths">The list of paths.</param>
        /// <returns>The most common path found.</returns>
        public static string FindCommonPath(IEnumerable<string> paths)
        {
            var splittedDirs = new List<string[]>();
            var minDepth = Int32.MaxValue;

            foreach (var p in paths)
            {
                // Splits on both separators and appends the separator to each segment, so segments compare
                // as whole directory names. Only the directory part of each entry is used; a path
                // with no directory makes GetDirectoryName return null and the call throws.
                var paddedPath = Path.GetDirectoryName(p).Split(new[] { '\\', '/' }).ToArray(v => v + Path.DirectorySeparatorChar);

                splittedDirs.Add(paddedPath);
                minDepth = Math.Min(minDepth, paddedPath.Length);
            }

            var commonPath = String.Empty;

            // An empty input leaves minDepth at int.MaxValue and splittedDirs empty, so
            // splittedDirs[0] throws.
            for (int level = 0; level < minDepth; level++)
            {
                var sample = splittedDirs[0][level];

                bool allMatch = true;
                for (int i = 1; i < splittedDirs.Count; i++)
                {
                    // The comparison is case-sensitive, unlike GetRelativePath.
                    if (String.Compare(sample, splittedDirs[i][level]) != 0)
                    {
                        allMatch = false;
                        break;
                    }
                }

                if (!allMatch)
                {
                    break;
                }

                commonPath = Path.Combine(commonPath, sample);
            }

            return commonPath;
        }

        /// <summary>
        /// Copies all directories and its subdirectories files from a <paramref name="sourceDirectory"/> to another directory.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="targetDirectory">The target directory.</param>
        /// <param name="overrideFiles">Replace existing files with matching names.</param>
        public static void CopyDirectory(string sourceDirectory, string targetDirectory, bool overrideFiles = true)
        {
            // Maps a source path onto the target by removing the source prefix. This assumes every
            // enumerated path starts with sourceDirectory exactly as it was passed in.
            string move(string path) => Path.Combine(targetDirectory, path.Substring(sourceDirectory.Length).Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            // Every directory, including empty ones, is created first, so each file copy below has
            // an existing parent folder.
            foreach (var directory in Directory.GetDirectories(sourceDirectory, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(move(directory));

            foreach (var file in Directory.GetFiles(sourceDirectory, "*", SearchOption.AllDirectories))
                File.Copy(file, move(file), overrideFiles);
        }
    }
}
