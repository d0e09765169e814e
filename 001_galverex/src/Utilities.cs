/*
 * Collects unrelated static helpers: finding another running copy of the current executable,
 * mapping text to enum members, joining and slicing arrays, and formatting timestamps as compact
 * digit strings. It also waits in small steps while watching an abort flag and converts HSV to an
 * opaque Color. The helpers share no state except a logger, which only the enum lookup writes to
 * before it throws.
 */
using galverex.Log;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;
using System.Drawing;

namespace galverex
{
    public static class Utilities
    {
        private static readonly Logger _logger = new Logger(nameof(Utilities));

        /// <summary>
        /// Returns the first process with the same name and the same main module path but a
        /// different Id, or null when none is found.
        /// </summary>
        public static Process PriorProcess()
        {
            var currentProcess = Process.GetCurrentProcess();
            foreach (var process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                try
                {
                    if (process.Id != currentProcess.Id && process.MainModule.FileName == currentProcess.MainModule.FileName)
                    {
                        return process;
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // This process cannot be inspected, so it is skipped.
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the enum's names linearly. This relies on Enum.GetNames and Enum.GetValues listing
        /// members in the same order, so index i in one matches index i in the other.
        /// </summary>
        public static T ConvertStringToEnumElement<T>(string text, bool isCaseInvariant = false)
        {
            int i;
            string[] enumNames = Enum.GetNames(typeof(T));
            Array enumValues = Enum.GetValues(typeof(T));
            for (i = 0; i < enumNames.Length; ++i)
            {
                if (isCaseInvariant)
                {
                    // Lower-cases both sides with the invariant culture. In this mode a null text
                    // throws NullReferenceException, while in the exact mode null simply matches
                    // nothing.
                    if (enumNames[i].ToLowerInvariant() == text.ToLowerInvariant()) return (T)enumValues.GetValue(i);
                }
                else
                {
                    if (enumNames[i] == text) return (T)enumValues.GetValue(i);
                }
            }


            // With no match the message is logged as a programmer error and then thrown as
            // ArgumentException.
            string ErrMsg = "No enum element correspond to \"" + text + "\" in enum \"" + typeof(T).Name + "\"";

            _logger.Error(ErrMsg, LogItemCategory.PROGRAMMER);
            throw new ArgumentException(ErrMsg);
        }

        /// <summary>
        /// Joins elements with ", ", so {1, 2, 3} becomes "1, 2, 3". An empty array yields an empty
        /// string, and a null element throws at ToString.
        /// </summary>
        public static string ToCommaSeparatedString<T>(T[] a)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < a.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(a[i].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Return a truncated subarray of the input array defined by the first and the last _included_ indices
        /// </summary>
        /// <param name="array"></param>
        /// <param name="firstIncludedIndex"></param>
        /// <param name="lastIncludedIndex"></param>
        /// <returns>The trucated subarray</returns>
        public static T[] TruncateArray<T>(T[] array, int firstIncludedIndex, int lastIncludedIndex)
        {
            // Guard
            if (firstIncludedIndex < 0 || firstIncludedIndex > lastIncludedIndex || lastIncludedIndex >= array.Length || lastIncludedIndex < firstIncludedIndex) return null;

            // Truncate array
            T[] truncatedArray = new T[1 + (lastIncludedIndex - firstIncludedIndex)];
            // Copies array[firstIncludedIndex..lastIncludedIndex] with both ends included.
            // Example: with length 5 and indices 1 and 3, the result holds elements 1, 2 and 3.
            for (int i = 0; i < truncatedArray.Length; i++)
            {
                truncatedArray[i] = array[i + firstIncludedIndex];
            }
            return truncatedArray;
        }

        #region DateTime
        /// <summary>
        /// The patterns give two-digit year, month and day and 24-hour hours, minutes and seconds;
        /// the combined form puts an underscore between date and time. The strings therefore sort
        /// in time order within one century.
        /// </summary>
        public static string GetDateNowString()
        {
            return GetDateString(DateTime.Now);
        }

        public static string GetDateString(DateTime dateTime)
        {
            return string.Format("{0:yyMMdd}", dateTime);
        }

        public static string GetTimeNowString()
        {
            return GetTimeString(DateTime.Now);
        }

        public static string GetTimeString(DateTime dateTime)
        {
            return string.Format("{0:HHmmss}", dateTime);
        }

        public static string GetDateTimeNowString()
        {
            return GetDateTimeString(DateTime.Now);
        }

        public static string GetDateTimeString(DateTime dateTime)
        {
            return string.Format("{0:yyMMdd_HHmmss}", dateTime);
        }
        #endregion DateTime

        /// <summary>
        /// Sleeps about 1 ms per pass and rechecks the flag through the reference, so a change to
        /// the caller's variable ends the wait early with true. A non-positive duration skips the
        /// loop and returns the flag's current value, and Sleep granularity can stretch the total
        /// wait.
        /// </summary>
        public static bool AbortableWait(double milliseconds, ref bool isAbort)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalMilliseconds < milliseconds)
            {
                System.Threading.Thread.Sleep(1);
                if (isAbort) return true;
            }

            return isAbort;
        }

        /// <summary>
        /// The struct constraint means no element is null, so ToString is safe to call on each.
        /// </summary>
        public static string[] ConvertToStringArray<T>(T[] array)
            where T : struct
        {
            string[] r = new string[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                r[i] = array[i].ToString();
            }
            return r;
        }

        /// <summary>
        /// Create Color object from hue, saturation and brightness value
        /// </summary>
        /// <param name="hue">double value between 0 to 360</param>
        /// <param name="saturation">double value between 0 to 1</param>
        /// <param name="value">double value between 0 to 1</param>
        /// <returns>Created color</returns>
        public static System.Drawing.Color ColorFromHSV(double hue, double saturation, double value)
        {
            // hi is the 60-degree sector (0 to 5) and f the position inside it. Example: hue 90,
            // saturation 1, value 1 gives hi 1 and f 0.5, so v = 255, p = 0, q = 128 and t = 128
            // (127.5 rounds to even), producing (128, 255, 0).
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            // Each sector puts the full channel v in a different slot and ramps a second channel
            // with t (rising) or q (falling). Inputs outside the documented ranges can yield
            // components outside 0 to 255, which Color.FromArgb rejects with an exception.
            if (hi == 0)
                return System.Drawing.Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return System.Drawing.Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return System.Drawing.Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return System.Drawing.Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return System.Drawing.Color.FromArgb(255, t, p, v);
            else
                return System.Drawing.Color.FromArgb(255, v, p, q);
        }
    }
}
