using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using galverex.CollectionExtensions;
using galverex.Extensions;

namespace galverex.StringExtensions
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class StringExtension
    {
        /// <summary>
        /// Puts a space at each change from a lowercase letter or digit to an uppercase letter,
        /// e.g. "parseXmlV2Node" becomes "parse Xml V2 Node". Null and whitespace input is returned
        /// as it is.
        /// </summary>
        public static string SplitCamelCase(this string s, TimeSpan? timeout = default(TimeSpan?)) {
            if(!string.IsNullOrWhiteSpace(s))
                return Regex.Replace(s, "([a-z0-9])([A-Z])", "$1 $2", RegexOptions.None, timeout ?? Regex.InfiniteMatchTimeout);
            else 
                return s;
        }

        /// <summary>
        /// project gets each run of non-whitespace with its index in s; the whitespace between runs
        /// is kept.
        /// </summary>
        public static string ProjectWords(this string s, Func<string, int, string> project, TimeSpan? timeout = default(TimeSpan?)) {
            if(!string.IsNullOrWhiteSpace(s))
                return Regex.Replace(s, @"([\S]+)", m => project(m.Value, m.Index), RegexOptions.None, timeout ?? Regex.InfiniteMatchTimeout);
            else
                return s;
        }

        /// <summary>
        /// With handlePath, the file name and each directory part below the root are cleaned and
        /// the root is kept as is. Without it, the whole string is treated as one file name, so
        /// separators are replaced as well.
        /// </summary>
        public static string ToValidFileName(this string s, char replaceChar = '_', bool handlePath = true)
        {
            if(handlePath){
                var filename = Path.GetFileName(s);
                var invalidFileChars = Path.GetInvalidFileNameChars();
                filename = String.Join(string.Empty, filename.ToCharArray().Select(o => o.IsInSet(invalidFileChars) ? replaceChar : o));

                var dir = Path.GetDirectoryName(s);
                if(!string.IsNullOrWhiteSpace(dir)){
                    var invalidPathChars = Path.GetInvalidPathChars();
                    // Cutting off the root length leaves the relative directory, e.g. "C:\a\b"
                    // gives "a\b", which is then split on DirectorySeparatorChar.
                    var parts = dir.Substring(Path.GetPathRoot(s).Length).Split(Path.DirectorySeparatorChar);
                    for(int i=0;i<parts.Length;++i)
                        parts[i] = String.Join(string.Empty, parts[i].ToCharArray().Select(o => o.IsInSet(invalidPathChars) ? replaceChar : o));

                    return Path.Combine(Path.GetPathRoot(s), Path.Combine(parts), filename);
                }

                return filename;
            }
            else {
                var invalidFileChars = Path.GetInvalidFileNameChars();
                return String.Join(string.Empty, s.ToCharArray().Select(o => o.IsInSet(invalidFileChars) ? replaceChar : o));
            }
        }

        public static bool EqualsIgnoreCase(this string str, string str2) {
            // string.Compare with ignoreCase compares using the current culture.
            return string.Compare(str, str2, true) == 0;
        }

        public static int CompareIgnoreCase(this string str, string str2) {
            return string.Compare(str, str2, true);
        }

        /// <summary>
        /// Matching runs on uppercased copies, but the text is copied from original, so the parts
        /// not replaced keep their case.
        /// </summary>
        public static string ReplaceIgnoreCase(this string original, string pattern, string replacement)
        {
            int count, position0, position1;
            count = position0 = position1 = 0;
            string upperString = original.ToUpper();
            string upperPattern = pattern.ToUpper();
            // Worst case, every pattern.Length characters of original form one match, e.g. 10
            // chars, a 2-char pattern and a 17-char replacement give 5 * 15 = 75 extra. A shorter
            // replacement makes inc negative, and Max keeps the size at original.Length. pattern
            // must not be empty.
            int inc = (original.Length / pattern.Length) * (replacement.Length - pattern.Length);
            char[] chars = new char[original.Length + Math.Max(0, inc)];
            while ((position0 = upperString.IndexOf(upperPattern, position1)) != -1)
            {
                for (int i = position1; i < position0; ++i)
                    chars[count++] = original[i];
                for (int i = 0; i < replacement.Length; ++i)
                    chars[count++] = replacement[i];
                position1 = position0 + pattern.Length;
            }
            // No match was found, so the original instance is returned.
            if (position1 == 0)
                return original;
            for (int i = position1; i < original.Length; ++i)
                chars[count++] = original[i];
            return new string(chars, 0, count);
        }

        public static string ReplaceFirst(this string original, string pattern, string replacement)
        {
            // This IndexOf overload compares using the current culture.
            int pos = original.IndexOf(pattern);
            if (pos == -1)
                return original;

            return original.Remove(pos, pattern.Length).Insert(pos, replacement);
        }

        /// <summary>
        /// The search resumes one past each hit, so overlapping matches count: "aaa".FindAll("aa")
        /// yields 0 and 1.
        /// </summary>
        public static IEnumerable<int> FindAll(this string text, string str)
        {
            int index = 0, previndex = 0;
            while ((index = text.IndexOf(str, previndex)) >= 0)
            {
                yield return index;
                previndex = index + 1;
            }
        }

        public static string ToUnprotectedString(this SecureString source) {

            if(source == null)
                throw new ArgumentNullException("source");

            IntPtr ptr = IntPtr.Zero;

            try {
                ptr = Marshal.SecureStringToGlobalAllocUnicode( source );
                return Marshal.PtrToStringUni( ptr );
            }
            finally {
                // The plain-text copy in unmanaged memory is zeroed before it is freed, even when
                // the conversion throws.
                Marshal.ZeroFreeGlobalAllocUnicode( ptr );
            }
        }

        public static SecureString ToProtectedString(this string source) {
            
            if(source == null)
                throw new ArgumentNullException("source");

            SecureString result = new SecureString();

            source.ForEach( result.AppendChar );

            // Made read-only so callers cannot append to or change the result.
            result.MakeReadOnly();
            return result;
        }
    }
}
