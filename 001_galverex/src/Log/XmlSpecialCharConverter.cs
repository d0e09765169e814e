/*
 * Escapes text for XML and partly reverses the escaping. The static constructor fills a 256-slot
 * table mapping character codes to replacements. From it, it derives a flag table, a reverse map
 * from replacement to character, and a compiled regex sized to the entity lengths. Purge walks a
 * string and swaps table characters, and every character above 255, for references. Restore swaps
 * regex matches found in the reverse map back to their characters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace galverex.Log
{
    static class XmlSpecialCharConverter
    {
        private static readonly string[] _replacements;
        private static readonly bool[] _isReplacementChar;
        private static readonly Dictionary<string, string> _reverseReplacement;
        private static Regex _regex;

        static XmlSpecialCharConverter()
        {
            _replacements = new string[256];
            _isReplacementChar = new bool[256];
            _reverseReplacement = new Dictionary<string, string>();


            _replacements[('"')] = "&quot;";
            _replacements[('&')] = "&amp;";
            _replacements[('\'')] = "&apos;";
            _replacements[('<')] = "&lt;";
            _replacements[('>')] = "&gt;";
            _replacements[34] = "&quot;";
            _replacements[196] = "&#196;"; // Ä
            _replacements[214] = "&#214;"; // Ö
            _replacements[220] = "&#220;"; // Ü
            _replacements[228] = "&#228;"; // ä
            _replacements[246] = "&#246;"; // ö
            _replacements[252] = "&#252;"; // ü
            _replacements[223] = "&#223;"; // ß

            // The null character becomes a plain space, which Restore never turns back, since the
            // regex only matches text starting with '&'.
            _replacements[0] = " ";

            _initLookUpTables();

        }
        private static void _initLookUpTables()
        {
            int biggestStyle = 1;
            int smallestStyle = Int32.MaxValue;
            for (int i = 0; i < _replacements.Length; i++)
            {
                _isReplacementChar[i] = (_replacements[i] != null);
                if (_isReplacementChar[i])
                {
                    // Add throws on a duplicate; "&quot;" is assigned twice, but to the same slot,
                    // so it appears only once here.
                    _reverseReplacement.Add(_replacements[i], ((char)i).ToString());
                    if (_replacements[i][0] != '&')
                    {
                        continue;
                    }

                    if (_replacements[i].Length > biggestStyle)
                    {
                        biggestStyle = _replacements[i].Length;
                    }

                    if (_replacements[i].Length < smallestStyle)
                    {
                        smallestStyle = _replacements[i].Length;
                    }
                }
            }

            // Lengths lose 2 for '&' and ';'. Non-'&' entries are skipped, and the '#' is counted
            // inside \w's range, e.g. "&lt;" gives 2 and "&#196;" gives 5.
            biggestStyle -= 2;
            smallestStyle -= 2;

            // For the entries above, this gives "&#?\w{2,4};"; both "&lt;" and "&#196;" match,
            // with '#' consumed by "#?".
            _regex = new Regex("&#?\\w{" + smallestStyle + "," + biggestStyle + "};", RegexOptions.Compiled);
        }
        
        public static string Purge(string org)
        {
            int len = org.Length;
            // Only an initial capacity; the builder grows as needed.
            var sb = new StringBuilder((int)((double)len * 1.4));
            int start = 0;
            int ch;
            for (int i = 0; i < len; i++)
            {
                ch = (int)org[i];

                // Characters below 256 stay unchanged unless the table has a replacement. Copying
                // is deferred through start, so runs of plain text are appended in one piece.
                if (ch >= 0 && ch < _isReplacementChar.Length)
                {
                    if (_isReplacementChar[ch] == true)
                    {
                        sb.Append(org.Substring(start, i - start));
                        sb.Append(_replacements[ch]);
                        start = i + 1;
                    }
                }
                else
                {
                    // Every character at or above 256 becomes a hex reference. A valid surrogate
                    // pair is first joined into one code point, so U+1F600 becomes "&#x1F600;"; a
                    // lone surrogate is written by its own code.
                    sb.Append(org.Substring(start, i - start));
                    if (char.IsHighSurrogate(org[i]) && i + 1 < len && char.IsLowSurrogate(org[i + 1]))
                    {
                        ch = char.ConvertToUtf32(org[i], org[i + 1]);
                        i++;
                    }
                    sb.Append($"&#x{ch:X};");
                    start = i+1;
                }                 
            }

            // Appends the plain tail after the last replaced character.
            return sb.Append(org.Substring(start)).ToString();
        }

        public static string Restore(string xmlText)
        {
            return _regex.Replace(xmlText, m =>
            {
                string s;
                // Matches missing from the reverse map, such as hex references written by Purge,
                // are returned unchanged.
                return _reverseReplacement.TryGetValue(m.Value, out s) ? s : m.Value;
            });
        }

    }
}
