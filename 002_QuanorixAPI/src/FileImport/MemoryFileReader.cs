/*
 * Parses a tab-separated memory map into a MemoryMapping for one chip. The first line only
 * triggers creation of the mapping and the second is a table header; every later line becomes one
 * MemoryEntry keyed by its OTP address. Each chip owns two columns after the shared name, address
 * and length columns, so chipIndex selects which page and max offset columns are read.
 */
using Quanorix.API.Hardware;
using Quanorix.API.Product;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Quanorix.API.FileImport
{
    public class MemoryFileReader:FileReader<Product.MemoryMapping>
    {
        /// <summary>
        /// Returns null for empty input, because the mapping is created only when the first line is
        /// read.
        /// </summary>
        protected override MemoryMapping fromStreamReader(StreamReader reader, int chipIndex)
        {
            Product.MemoryMapping mapping = null;
            int line = 0;
            
            while (!reader.EndOfStream)
            {
                var readline = reader.ReadLine();

                // The counter includes every line read, so a blank line after the header is
                // treated as an entry and fails the column count check.
                switch (line)
                {
                    case 1:
                        // Head of table
                        break;
                    case 0:
                        mapping = new MemoryMapping(chipIndex);
                        break;

                    default:
                        var columns = readline.Split('\t');
                        // The chip's page column must exist. For chipIndex 1 the page is in column
                        // 5 and the optional max offset in column 6, so at least six columns are
                        // needed.
                        if (columns.Length >= 4 + chipIndex * 2)
                        {
                            // These all-ones values remain for any optional field whose column is
                            // empty.
                            ushort otpAddr = 0xFFFF;
                            ushort otpLength = 0xFFFF;
                            byte page = 0xFF;
                            byte maxOffset = 0xFF;

                            // The prefix check is case-sensitive, so "0X1A" is rejected while
                            // "0x1A" parses to 26. The address column can never be empty.
                            if (columns[1].StartsWith("0x"))
                            {
                                 // Invalid hex after "0x" is rejected.
                                 if (!UInt16.TryParse(columns[1].Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out otpAddr))
                                 {
                                     throw new FileReaderException("Hex number representation awaited but not found.");
                                 }
                            }
                            else
                            {
                                throw new FileReaderException("Hex number representation awaited but not found.");
                            }

                            if (columns[2].StartsWith("0x"))
                            {
                                 // The length may be empty, but any text that is not "0x" hex
                                 // aborts the import.
                                 if (!UInt16.TryParse(columns[2].Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out otpLength))
                                 {
                                     throw new FileReaderException("Hex number representation awaited but not found.");
                                 }
                            }
                            else if(columns[2]!="")
                            {
                                throw new FileReaderException("Hex number representation awaited but not found.");
                            }

                            if (columns[3 + chipIndex * 2].StartsWith("0x"))
                            {
                                 // A page above 0xFF, such as "0x1FF", does not fit in a byte and
                                 // fails TryParse.
                                 if (!byte.TryParse(columns[3 + chipIndex * 2].Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out page))
                                 {
                                     throw new FileReaderException("Hex number representation awaited but not found.");
                                 }
                            }
                            else if (columns[3+chipIndex * 2] != "")
                            {
                                throw new FileReaderException("Hex number representation awaited but not found.");
                            }
                                
                            // The max offset column may be left off entirely when the line ends
                            // after the page column; maxOffset then stays 0xFF.
                            if (columns.Length > 4 + chipIndex *2)
                            {
                                if (columns[4 + chipIndex * 2].StartsWith("0x"))
                                {
                                     if (!byte.TryParse(columns[4+chipIndex * 2].Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out maxOffset))
                                     {
                                         throw new FileReaderException("Hex number representation awaited but not found.");
                                     }
                                }
                                else if(columns[4+chipIndex * 2] != "")
                                {
                                    throw new FileReaderException("Hex number representation awaited but not found.");
                                }
                            }

                            try
                            {
                                // The OTP address is the key. A failed Add is reported as a
                                // non-unique address, together with the original exception text.
                                mapping.MemoryEntries.Add(otpAddr, new MemoryEntry(columns[0], otpAddr, otpLength, page, maxOffset));
                            }
                            catch (Exception e)
                            {
                                throw new FileReaderException(String.Format("Adding memory entry to dictionary failed. OTP address not unique. {0}", e));
                            }
                        }
                        else
                        {
                            throw new FileReaderException("Invalid column count for MemoryMap entry. Parsing file failed!");
                        }

                        break;
                }
                line++;
            }

            return mapping;

        }

    }
}
