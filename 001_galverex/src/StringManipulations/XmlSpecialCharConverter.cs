using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace galverex.StringManipulations
{
    /// <summary>
    /// Replaces characters with codes 0 to 255 by entities from a lookup table, and Restore maps
    /// those entities back using the same table.
    /// </summary>
    public static class XmlSpecialCharConverter
    {
        //! 
        //! 1. Adding a character code :
        //! 
        //!       _replacements[IndexOf'[Character]'] = "[PurgedWord]";
        //!
        //!       can replace only to [PurgedWord]. (not to '&' or '&amp;')
        //!       if you need '&' replacement, you need change code in "Restore"
        //! 

        static string[] _replacements = new string[256];
        /// <summary>
        /// Indexed by character code; Purge leaves characters at 256 and above unchanged.
        /// </summary>
        static bool[] _isReplacementChar = new bool[256];

        static XmlSpecialCharConverter()
        {
            //~ By MSDN
            // The default character set for an XmlTextWriter is ISO-8859-1 or Latin 1. 
            // The default XML version is 1.0.

            // The handling of special attribute value characters during Read/Write:
            //             Name            Character         Read Behavior          Write Behavior
            //     ----------------------  ---------  -------------------------  ---------------------
            //     Single Quote            &apos;     Expands                    Escapes as &apos;
            //     Double Quote            &quot;     Expands                    Escapes as &quot;
            //     Ampersand               &amp;      Expands                    Escapes as &amp;
            //     Left Angle Bracket      &lt;       Expands                    Escapes as &lt;
            //     Right Angle Bracket     &gt;       Expands                    Expands
            //     Carriage Return         &#x0D;     Normalizes to &#x0A;       Escapes as &#x0D;
            //     Line feed               &#x0A;     Expands*                   Writes as is
            //     Tab                     &#x09;     Attribute Value Normalizer CharacterEscapeFormat
            //

            // 왜냐하면.. MSDN 닷넷을 보면 "&", "&amp;" 를 & 로 번역한다..
            _replacements[(byte)'"'] = "&quot;";
            _replacements[(byte)'&'] = "&amp;";
            _replacements[(byte)'\''] = "&apos;";
            _replacements[(byte)'<'] = "&lt;";
            _replacements[(byte)'>'] = "&gt;";

            // IE7 용
            _replacements[(byte)34] = "&quot;";
            // Written as decimal references of their own code.
            _replacements[196] = "&#196;";
            _replacements[214] = "&#214;";
            _replacements[220] = "&#220;";
            _replacements[228] = "&#228;";
            _replacements[246] = "&#246;";
            _replacements[252] = "&#252;";
            _replacements[223] = "&#223;";

            // Must run after all entries are set. The restore table it fills is declared further
            // down, but static field initializers all run before this constructor body, so it
            // already exists.
            InitLookUpTables();
        }

        static void InitLookUpTables()
        {
            int maxLength = 1;
            int minLength = int.MaxValue;
            // fill char table & find max/min length
            for (int i = 0; i < _replacements.Length; i++)
            {
                _isReplacementChar[i] = _replacements[i] != null;
                if (_isReplacementChar[i])
                {
                    // Add throws on a duplicate key, so no two characters may share a replacement,
                    // or the type initializer fails.
                    _reverseReplacement.Add(_replacements[i], ((char)i).ToString());

                    if (_replacements[i].Length > maxLength)
                        maxLength = _replacements[i].Length;

                    if (_replacements[i].Length < minLength)
                        minLength = _replacements[i].Length;
                }
            }
            // Subtracting 2 leaves out '&' and ';': "&quot;" (6) gives 4 and "&lt;" (4) gives 2,
            // so the pattern is &#?\w{2,4};.
            maxLength = maxLength - 2;
            minLength = minLength - 2;

            // initialize Regex instance
            regex = new Regex("&#?\\w{" + minLength.ToString() + "," + maxLength.ToString() + "};",
                RegexOptions.Compiled);
        }

        /// <summary>
        /// this converts " & 'BIG-5 specail'("&)' to its xml form.
        /// ex) W&R       =&gt; W&amp;R.
        /// </summary>
        public static string Purge(string org)
        {
            //! This codeset was implemented by StringBuilder base.
            //! the performance and memory footprint must be better than previous version.
            //! 성능을 위해 거칠게 되었지만, 주의를 기울여 수정해야 합니다.

            int strLength = org.Length;
            // Only a starting capacity; the builder grows if the escaped text is longer.
            StringBuilder sb = new StringBuilder((int)(strLength * 1.4)); // initCapacity for 40% increase error string
            int startMark = 0;

            // convert replace string exceptSpace(;)
            for (int i = 0; i < strLength; i++)
            {
                int c = org[i];
                // Codes above 255 are never looked up and pass through unchanged.
                if (c < _isReplacementChar.Length && _isReplacementChar[c])
                {
                    // Copies the unchanged run since the last replacement, then the entity.
                    sb.Append(org.Substring(startMark, i - startMark));
                    sb.Append(_replacements[c]);
                    startMark = i + 1;
                }
            }

            return sb.Append(org.Substring(startMark)).ToString();
        }

        //! Regex pattern
        static Regex regex;

        //! Restore table
        static Dictionary<string, string> _reverseReplacement = new Dictionary<string, string>();

        public static string Restore(string xmlText)
        {
            // One pass without overlaps, so "&amp;lt;" restores to "&lt;" and Purge followed by
            // Restore gives the input back.
            return regex.Replace(xmlText, delegate (Match m)
            {
                string result;
                if (_reverseReplacement.TryGetValue(m.Value, out result))
                {
                    return result;
                }

                // Entities missing from the table, such as "&nbsp;", are left as they are.
                return m.Value;
            });
        }
    }
}
