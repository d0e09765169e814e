/*
 * Writes ResourceExtractInfo payloads to files under a root directory and skips files whose
 * current content already matches. The single-item overload decides per file and records the path
 * as extracted, ignored or failed in a Result. The collection overloads merge those per-item
 * results, and the IResourceExtractable overloads first ask the item for its list. Exceptions are
 * caught per file, so one failure does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using galverex.CollectionExtensions;
using galverex.Log;

namespace galverex.IO.Resources
{
    public class ResourceExtractor
    {
        /// <summary>
        /// Absolute root fixed at construction; every DestinationPath is combined with it.
        /// </summary>
        private readonly string _rootDirectory;

        /// <summary>
        /// Gathers the outcome of one or more extractions; Count adds up all three lists.
        /// </summary>
        public class Result
        {
            public void Merge(Result result)
            {
                Extracted.AddRange(result.Extracted);
                Ignored.AddRange(result.Ignored);
                Error.AddRange(result.Error);
            }

            public int Count => Extracted.Count + Ignored.Count + Error.Count;

            public List<string> Extracted { get; } = new List<string>();
            public List<string> Ignored { get; } = new List<string>();
            public List<Exception> Error { get; } = new List<Exception>();
        }

        public ResourceExtractor()
        {
            _rootDirectory = Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Null or blank falls back to the current directory. GetFullPath resolves a relative root
        /// now, so a later change of the current directory does not move the output.
        /// </summary>
        public ResourceExtractor(string rootDestinationDirectory)
        {
            if (String.IsNullOrWhiteSpace(rootDestinationDirectory))
            {
                rootDestinationDirectory = Directory.GetCurrentDirectory();
            }
            _rootDirectory = Path.GetFullPath(rootDestinationDirectory);
        }

        /// <summary>
        /// This is an iterator: each item is extracted only when the caller enumerates its Result,
        /// and nothing is written if the sequence is never enumerated.
        /// </summary>
        public IEnumerable<Result> ExtractResources(IEnumerable<IResourceExtractable> items, bool force = false)
        {
            foreach (var item in items)
            {
                yield return ExtractResources(item, force);
            }
        }

        public Result ExtractResources(IEnumerable<ResourceExtractInfo> reinfos, bool force = false)
        {
            var result = new Result();
            foreach (var rei in reinfos)
            {
                result.Merge(ExtractResources(rei, force));
            }
            return result;
        }

        /// <summary>
        /// A file is written when its directory or the file is missing, when force is set, or when
        /// the existing bytes hash differently from Data. Example: the file exists with identical
        /// bytes and force is false, so nothing is written and the path goes to Ignored.
        /// </summary>
        public Result ExtractResources(ResourceExtractInfo rei, bool force = false)
        {
            var result = new Result();
            // Path.Combine returns DestinationPath unchanged when it is rooted, so an absolute
            // destination bypasses the root.
            string tmpPath = Path.Combine(_rootDirectory, rei.DestinationPath);
            try
            {
                bool fileExists = true;
                // A directory that had to be created cannot already hold the file, so the content
                // check is skipped.
                if (!Directory.Exists(Path.GetDirectoryName(tmpPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(tmpPath));
                    fileExists = false;
                }

                if (!File.Exists(tmpPath))
                {
                    fileExists = false;
                }

                if (force)
                {
                    fileExists = false;
                }

                // file not exists- extract
                bool extract = true;
                if (fileExists)
                {
                    // check sha1 of existing
                    byte[] existingData = File.ReadAllBytes(tmpPath);
                    byte[] newData = rei.Data;
                    if (existingData.SHA1() != newData.SHA1())
                    {
                        extract = true;
                    }
                    else
                    {
                        extract = false;
                    }
                }


                if (extract)
                {
                    // WriteAllBytes replaces any existing file completely.
                    File.WriteAllBytes(tmpPath, rei.Data);
                    result.Extracted.Add(tmpPath);
                }
                else
                {
                    result.Ignored.Add(tmpPath);
                }
            }
            catch (Exception e)
            {
                // The message is the target path and the original exception is the inner
                // exception, so the caller can tell which file failed and why.
                var exception = new SystemException(tmpPath, e);
                result.Error.Add(exception);
            }
            return result;
        }

        public Result ExtractResources(IResourceExtractable item, bool force = false)
        {
            return ExtractResources(item.GetResourcesToExtract(), force);
        }
    }
}
