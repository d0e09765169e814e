/*
 * Appends the items of a sequence or an array slice to a StringBuilder, optionally putting a
 * delimiter between items and none after the last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace galverex.Log
{
    static class StringBuilderExtension
    {
        public static void AppendRange<T>(this StringBuilder sb, IEnumerable<T> obj)
        {
            foreach (var item in obj)
            {
                sb.Append(item);
            }

        }
        public static void AppendRange<T>(this StringBuilder sb, IEnumerable<T> obj, string delimiter)
        {
            int count = 0;
            foreach (var item in obj)
            {
                sb.Append(item);
                sb.Append(delimiter);
                count++;
            }

            if (count > 0)
            {
                // Drops the delimiter left after the last item; for example, ["a","b"] with ","
                // gives "a,b".
                sb.Remove(sb.Length - delimiter.Length, delimiter.Length);
            }

        }

        public static void AppendRange<T>(this StringBuilder sb, T[] obj, int first, int count)
        {
            // Reads obj[first] through obj[first+count-1] and converts each with ToString, so a
            // null item throws here, while the other overloads append nothing for null.
            for (int i = 0; i < count; i++)
            {
                sb.Append(obj[i + first].ToString());
            }
        }

        public static void AppendRange<T>(this StringBuilder sb, T[] obj, int first, int count, string delimiter)
        {
            // Example: first 1 and count 3 over [a,b,c,d] with "-" write "b-c-d"; a count of 0 or
            // less writes nothing.
            for (int i = 0; i < count - 1; i++)
            {
                sb.Append(obj[i + first]);
                sb.Append(delimiter);
            }

            if (count > 0)
            {
                sb.Append(obj[first + count - 1]);
            }
        }
    }
}
