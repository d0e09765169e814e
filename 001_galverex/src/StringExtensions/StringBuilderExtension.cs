using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Globalization;

namespace galverex.StringExtensions
{
    /// <summary>
    /// Every item is formatted with the invariant culture, so the output does not depend on the
    /// machine's locale.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class StringBuilderExtension
    {
        public static void AppendRange<T>(this StringBuilder sb, IEnumerable<T> obj)
        {
            foreach(var o in obj)
                sb.Append(String.Format(CultureInfo.InvariantCulture, "{0}", o));
        }

        public static void AppendRange<T>(this StringBuilder sb, IEnumerable<T> obj, string delimiter)
        {
            int count = 0;
            foreach(var o in obj){
                sb.Append(String.Format(CultureInfo.InvariantCulture, "{0}", o));
                sb.Append(delimiter);
                ++count;
            }

            // A delimiter follows every item and the last one is cut off again; an empty sequence
            // leaves sb unchanged.
            if(count > 0)
                sb.Remove(sb.Length - delimiter.Length, delimiter.Length);
        }

        /// <summary>
        /// Reads obj[first] through obj[first + count - 1].
        /// </summary>
        public static void AppendRange<T>(this StringBuilder sb, T[] obj, int first, int count)
        {
            for(int i=0;i<count; i++)
                sb.Append(String.Format(CultureInfo.InvariantCulture, "{0}", obj[i + first]));
        }

        /// <summary>
        /// The delimiter goes only between items; a count of zero or less appends nothing.
        /// </summary>
        public static void AppendRange<T>(this StringBuilder sb, T[] obj, int first, int count, string delimiter)
        {
            for(int i=0;i<count - 1; ++i){
                sb.Append(String.Format(CultureInfo.InvariantCulture, "{0}", obj[i + first]));
                sb.Append(delimiter);
            }

            if(count > 0)
                    sb.Append(String.Format(CultureInfo.InvariantCulture, "{0}", obj[first + count - 1]));
        }
    }
}
