using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Quanorix.API.FileWriter
{
    public static class XMLExtensions
    {

        /// <summary>
        /// Merge all xml files into 'outputFile'; '?' character in inputFileNamePattern is wildcard
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="inputFileNamePattern"></param>
        /// <param name="outputFile"></param>
        public static void MergeMultipleFiles(
      string directory, string inputFileNamePattern, string outputFile)
        {
            // The pattern follows Directory.GetFiles wildcard rules. If outputFile itself matches
            // the pattern and already exists, it is left out of this list.
            string outputFullPath = Path.GetFullPath(outputFile);
            string[] fileNames = Directory.GetFiles(directory, inputFileNamePattern)
                .Where(f => !string.Equals(Path.GetFullPath(f), outputFullPath, StringComparison.OrdinalIgnoreCase))
                .ToArray();

            using (FileStream outputStream = File.Create(outputFile))
            {
                foreach (string inputFile in fileNames)
                {
                    byte[] buffer;
                    using (var inputStream = File.OpenRead(inputFile))
                    {
                        // Each input file is appended byte for byte, so every XML declaration is
                        // kept. SplitXMLFiles depends on those declarations to find the document
                        // boundaries again.
                        inputStream.CopyTo(outputStream);
                    }

                    // Each input is deleted as soon as it has been copied, so if an exception
                    // occurs partway through, the files already merged exist only in the output.
                    File.Delete(inputFile);

                    // A carriage return separates documents so that the next declaration begins on
                    // a new line.
                    buffer = System.Text.Encoding.UTF8.GetBytes("\r");
                    outputStream.Write(buffer, 0, buffer.Length);
                    
                }

            }
        }

        /// <summary>
        /// Split a file of concatenated xml documents into one numbered file per document, next to 'inputFile'
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="outputFileNamePattern"></param>
        public static void SplitXMLFiles(string inputFile, string outputFileNamePattern)
        {
            int n = 0;
            using (StreamReader sr = new StreamReader(inputFile))
            {
                string line = null;
                // The first output file is opened before any line is read, so any text before the
                // first "<?xml" line goes into file 0.
                StreamWriter tempSW = new StreamWriter(Path.GetDirectoryName(inputFile) + "\\" + outputFileNamePattern + n.ToString() + ".xml");
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    if (line.Contains("<?xml"))
                    {
                        // The first declaration reuses file 0 and each later declaration starts
                        // the next numbered file. Three documents give files 0, 1 and 2.
                        if(n > 0)
                        {
                            tempSW.Close();
                            tempSW = new StreamWriter(Path.GetDirectoryName(inputFile) + "\\" + outputFileNamePattern + n.ToString() + ".xml");
                        }
                        n++;
                    }
                    tempSW.WriteLine(line);

                }
                tempSW.Close();
            }
        }

    }
}
