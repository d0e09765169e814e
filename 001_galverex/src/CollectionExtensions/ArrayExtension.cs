using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using SysArray = System.Array;
namespace galverex.CollectionExtensions
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ArrayExtension
    {
        /// <summary>
        /// Suffle the contents of this array based on the specified index order.
        /// </summary>
        /// <typeparam name="T">Type of the element of the array.</typeparam>
        /// <param name="src">Source array</param>
        /// <param name="idx">An array index order that is use to create a new array</param>
        /// <returns>An array</returns>
        public static IEnumerable<T> Shuffle<T>(this T[] src, IEnumerable<int> idx)
        {
            // Lazy: nothing is read until enumeration, and a later change to src shows up in the
            // result. Indices may repeat or be left out. Each one must lie in 0..src.Length-1, or
            // enumeration throws at that element.
            foreach (var i in idx) yield return (src[i]);
        }

        /// <summary>
        /// Convert a 2D array into 1D array.
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="src">Source array</param>
        /// <returns>Return an interable one-dimensional array that is generated base on the specified two-dimentional array</returns>
        public static IEnumerable<T> To1D<T>(this T[,] src)
        {
            // Yields rows in order, each row from column 0 upward. A [2,3] array gives [0,0],
            // [0,1], [0,2], [1,0], [1,1], [1,2].
            var lenX = src.GetLength(0);
            var lenY = src.GetLength(1);
            for (var i = 0; i < lenX; i++)
            {
                for (var j = 0; j < lenY; j++)
                {
                    yield return (src[i, j]);
                }
            }
        }

        /// <summary>
        /// Convert a 2D array into a jagged array.
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="src">Source array</param>
        /// <param name="dst">a target/receiving array.</param>
        public static void FillJaggedArray<T>(this T[,] src, T[][] dst) where T : struct
        {
            var nRows = src.GetLength(0);
            var nCols = src.GetLength(1);
            // Buffer.BlockCopy takes byte offsets and counts, so the element size converts the row
            // and column positions into bytes. It is the managed element size (char 2, bool 1),
            // not Marshal.SizeOf's unmanaged one.
            var bsz = Buffer.ByteLength(new T[1]);

            // The row count is checked before anything is copied. Columns are checked row by row,
            // so rows ahead of a mismatched one have already been copied when the exception is
            // thrown.
            if (nRows != dst.Length)
                throw new ArgumentException(nameof(dst) + " must have the same number of rows than " + nameof(src),
                                            nameof(dst));

            for (var iRow = 0; iRow < nRows; iRow++)
            {
                if (nCols != dst[iRow].Length)
                    throw new ArgumentException(nameof(dst) + " must have the same number of columns than " + nameof(src),
                                                nameof(dst));

                // Rows of a rectangular array lie one after another in memory. For int (4 bytes)
                // and 4 columns, row 2 starts at byte 2*4*4 = 32 and takes 16 bytes.
                Buffer.BlockCopy(src, iRow * nCols * bsz, dst[iRow], 0, nCols * bsz);
            }
        }

        /// <summary>
        /// Convert a 2D array into a jagged array.
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="src">Source array</param>
        /// <returns>The converted jagged array.</returns>
        public static T[][] ConvertToJaggedArray<T>(this T[,] src) where T : struct
        {
#pragma warning disable CA2014
            var nRows = src.GetLength(0);
            var nCols = src.GetLength(1);
            // The element size inside a managed array (char 2, bool 1); Marshal.SizeOf would give
            // the unmanaged size, wrong for char and bool.
            var bsz = Buffer.ByteLength(new T[1]);

            // A source with zero rows gives an empty outer array. Zero columns give rows of length
            // zero, and nothing is copied.
            var dst = new T[nRows][];
            for (var iRow = 0; iRow < nRows; iRow++)
            {
                dst[iRow] = new T[nCols];
                Buffer.BlockCopy(src, iRow * nCols * bsz, dst[iRow], 0, nCols * bsz);
            }

            return dst;
#pragma warning restore CA2014
        }

        /// <summary>
        /// Cast this array into another primitive type
        /// </summary>
        /// <typeparam name="T">Type of array element</typeparam>
        /// <param name="v">source array to be cast</param>
        /// <param name="elemType">type to be cast to</param>
        /// <returns>A cast array</returns>
        public static SysArray Cast<T>(this T[] v, Type elemType)
        {
            // Each element goes through Convert.ChangeType, so it must implement IConvertible. A
            // value outside the target range throws OverflowException, for example 300 to byte.
            // Converting double to an integer type rounds to even, so 2.5 becomes 2.
            var newArr = SysArray.CreateInstance(elemType, v.Length);
            for (var i = 0; i < v.Length; i++)
            {
                newArr.SetValue(Convert.ChangeType(v[i], elemType), i);
            }
            return newArr;
        }

        /// <summary>
        /// Cast this array into another primitive type
        /// </summary>
        /// <param name="v">source array to be cast</param>
        /// <param name="elemType">type to be cast to</param>
        public static SysArray Cast(this SysArray v, Type elemType)
        {
            // Same conversion as the generic overload, but the elements are boxed through
            // GetValue. Only one-dimensional arrays can be indexed this way.
            var newArr = SysArray.CreateInstance(elemType, v.Length);
            for (var i = 0; i < v.Length; i++)
            {
                newArr.SetValue(Convert.ChangeType(v.GetValue(i), elemType), i);
            }
            return newArr;
        }

        /// <summary>
        /// Assigns a constant value to elements of this array
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="v">array to be assigned</param>
        /// <param name="value">value to be assigned</param>
        /// <param name="from">starting index (inclusive)</param>
        /// <param name="toExclusive">ending index (exclusive)</param>
        /// <param name="parallel">parallel execution flag</param>
        public static void Fill<T>(this T[] v, T value, int from = 0, int toExclusive = -1, bool parallel = false)
        {
            // A negative toExclusive means "to the end". With Length 10, from 3 and the default
            // -1, indices 3..9 are filled. from is not checked, and from >= toExclusive fills
            // nothing.
            var to = toExclusive < 0 ? v.Length : toExclusive; toExclusive = to;
            if (parallel)
            {
                // Parallel.For fills the indices in no set order.
                Parallel.For(from, toExclusive, i => { v[i] = value; });
            }
            else
                for (var i = from; i < toExclusive; ++i)
                {
                    v[i] = value;
                }
        }

        /// <summary>
        /// Assigns a value generated by a user-defined function to elements of this array
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="v">array to be assigned</param>
        /// <param name="func">function to generate a value</param>
        /// <param name="from">starting index (inclusive)</param>
        /// <param name="toExclusive">ending index (exclusive)</param>
        /// <param name="parallel">parallel execution flag</param>
        public static void Fill<T>(this T[] v, Func<T> func, int from = 0, int toExclusive = -1, bool parallel = false)
        {
            // Same range rule as the constant Fill: a negative end means v.Length.
            var to = toExclusive < 0 ? v.Length : toExclusive; toExclusive = to;
            if (parallel)
            {
                // In parallel mode func is called from several threads at once and in no set
                // order, so it must tolerate concurrent calls.
                Parallel.For(from, to, i => { v[i] = func(); });
            }
            else
                for (var i = from; i < toExclusive; ++i)
                {
                    v[i] = func();
                }
        }

        /// <summary>
        /// Assigns a value generated by a user-defined function to elements of this array
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="v">array to be assigned</param>
        /// <param name="func">function to generate a value</param>
        /// <param name="from">starting index (inclusive)</param>
        /// <param name="toExclusive">ending index (exclusive)</param>
        /// <param name="parallel">parallel execution flag</param>
        public static void Fill<T>(this T[] v, Func<int, T> func, int from = 0, int toExclusive = -1, bool parallel = false)
        {
            // Same range rule: a negative end means v.Length.
            var to = toExclusive < 0 ? v.Length : toExclusive; toExclusive = to;
            if (parallel)
            {
                // func gets the index being filled, so the result does not depend on the order of
                // the calls.
                Parallel.For(from, to, i => { v[i] = func(i); });
            }
            else
                for (var i = from; i < toExclusive; ++i)
                {
                    v[i] = func(i);
                }
        }

        /// <summary>
        /// Assigns a value generated by a user-defined function to elements of this array
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="v">array to be assigned</param>
        /// <param name="func">function to generate a value</param>
        /// <param name="from">starting index (inclusive)</param>
        /// <param name="toExclusive">ending index (exclusive)</param>
        /// <param name="parallel">parallel execution flag</param>
        public static void Fill<T>(this T[] v, Func<int, T, T> func, int from = 0, int toExclusive = -1, bool parallel = false)
        {
            // Same range rule: a negative end means v.Length.
            var to = toExclusive < 0 ? v.Length : toExclusive; toExclusive = to;
            if (parallel)
            {
                // Each call reads and writes only its own slot, so parallel calls do not share an
                // element.
                Parallel.For(from, toExclusive, i => { v[i] = func(i, v[i]); });
            }
            else
                for (var i = from; i < toExclusive; ++i)
                {
                    v[i] = func(i, v[i]);
                }
        }

        /// <summary>
        /// Exchange the position of two array elements.
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="v">Array to be processed.</param>
        /// <param name="index1">Index of the first element to be exchange.</param>
        /// <param name="index2">Index of the second element to be exchange.</param>
        public static void Exchange<T>(this SysArray v, int index1, int index2)
        {
            // Uses GetValue/SetValue, so value-type elements are boxed. Equal indices leave the
            // array unchanged.
            var temp = v.GetValue(index1);
            v.SetValue(v.GetValue(index2), index1);
            v.SetValue(temp, index2);
        }

        /// <summary>
        /// Compare if two arrays are identical.
        /// </summary>
        /// <param name="array">This array to compare.</param>
        /// <param name="array2">The other array to compare.</param>
        /// <returns>True if both arrays are identical.</returns>
        public static bool EqualsContain(this SysArray array, SysArray array2)
        {
            if (array2 == null)
                return false;
            // The exact runtime types must match, so an int[] and a long[] holding the same
            // numbers compare as different.
            if (array.GetType() != array2.GetType())
                return false;
            if (array.Length != array2.Length)
                return false;

            for (var i = 0; i < array.Length; i++)
            {
                // Elements are compared with Equals, and two nulls are equal. Nested arrays or other
                // reference elements without their own Equals are therefore compared by reference.
                if (!Equals(array.GetValue(i), array2.GetValue(i)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Convert array to HEX string.
        /// </summary>
        /// <param name="array">Array to be coverted.</param>
        /// <param name="groupBytes">Number of bytes in a group. 0 for continuous bytes.</param>
        /// <returns>Converted HEX string.</returns>
        public static string ToHexString(this byte[] array, int groupBytes = 0)
        {
            // The capacity covers two hex digits per byte. Group spaces may make the builder grow.
            var sb = new StringBuilder(array.Length * 2);
            var cnt = 0;
            foreach (var b in array)
            {
                // Two uppercase hex digits per byte, with a leading zero: 10 becomes "0A".
                sb.AppendFormat("{0:X2}", b);
                if (groupBytes > 0)
                    if (++cnt % groupBytes == 0)
                        sb.Append(' ');
            }

            // An empty char array makes TrimEnd remove trailing whitespace, which drops the space
            // written after a full last group. {1,2,3,4} with groupBytes 2 gives "0102 0304", and
            // {1,2,3} gives "0102 03".
            return sb.ToString().TrimEnd(SysArray.Empty<char>());
        }

        /// <summary>
        /// Compute SHA1 checksum from of a byte-array.
        /// </summary>
        /// <param name="array">Covert input array to SHAC1 checksum.</param>
        /// <returns>Checksum of a byte-array with HEX string format.</returns>
        public static string SHA1(this byte[] array)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                // The 20-byte hash becomes 40 uppercase hex digits with no spaces.
                return sha1.ComputeHash(array).ToHexString();
            }
        }

        /// <summary>
        /// Find minimum value which also has the smallest index.
        /// </summary>
        /// <typeparam name="T">Type of the element that must implement IComparable.</typeparam>
        /// <param name="array">Array for conducting the search.</param>
        /// <returns>Index of the minimum value.</returns>
        public static int IndexOfMin<T>(this T[] array) where T : IComparable
        {
            // Returns -1 for an empty array; the minimum itself is discarded.
            return IndexOfMin(array, out var _);
        }

        /// <summary>
        /// Find minimum value which also has the smallest index.
        /// </summary>
        /// <typeparam name="T">Type of the element of the array.</typeparam>
        /// <typeparam name="TProperty">Type of the element's property that is used for ordering and must implement IComparable.</typeparam>
        /// <param name="array">Array for conducting the search.</param>
        /// <param name="selector">Function to extract the property for ordering.</param>
        /// <returns>Index of the minimum value.</returns>
        public static int IndexOfMin<T, TProperty>(this T[] array, Func<T, TProperty> selector)
            where TProperty : IComparable
        {
            return IndexOfMin(array, selector, out var _);
        }

        /// <summary>
        /// Find minimum value which also has the smallest index.
        /// </summary>
        /// <typeparam name="T">Type of the element that must implement IComparable.</typeparam>
        /// <param name="array">Array for conducting the search.</param>
        /// <param name="min">Minimum value.</param>
        /// <returns>Index of the minimum value or -1 if the input array is empty.</returns>
        public static int IndexOfMin<T>(this T[] array, out T min) where T : IComparable
        {
            if (array.Length == 0) { min = default; return -1; }

            // The first element is the starting candidate, so the loop begins at 1.
            var curmin = array[0];
            var curidx = 0;
            for (var i = 1; i < array.Length; ++i)
            {
                var val = array[i];
                // The strict comparison keeps the earlier index on ties. In {3,1,1}, index 1 is
                // returned.
                if (val.CompareTo(curmin) < 0)
                {
                    curmin = val;
                    curidx = i;
                }
            }

            min = curmin;
            return curidx;
        }

        /// <summary>
        /// Find minimum value which also has the smallest index.
        /// </summary>
        /// <typeparam name="T">Type of the element of the array.</typeparam>
        /// <typeparam name="TPropery">Type of the element's property that is used ordering and must implement IComparable.</typeparam>
        /// <param name="array">Array for conducting the search.</param>
        /// <param name="selector">Function to extract the property for ordering.</param>
        /// <param name="min">Minimum value.</param>
        /// <returns>Index of the minimum value or -1 if the input array is empty.</returns>
        public static int IndexOfMin<T, TPropery>(this T[] array, Func<T, TPropery> selector, out TPropery min)
            where TPropery : IComparable
        {
            if (array.Length == 0) { min = default; return -1; }

            // selector is called exactly once per element, starting with element 0.
            var curmin = selector(array[0]);
            var curidx = 0;
            for (var i = 1; i < array.Length; ++i)
            {
                var val = selector(array[i]);
                if (val.CompareTo(curmin) < 0)
                {
                    curmin = val;
                    curidx = i;
                }
            }

            min = curmin;
            return curidx;
        }

        /// <summary>
        /// Find maximum value which also has the smallest index.
        /// </summary>
        /// <typeparam name="T">Type of the element that must implement IComparable.</typeparam>
        /// <param name="array">Array for conducting the search.</param>
        /// <returns>Index of the maximum value.</returns>
        public static int IndexOfMax<T>(this T[] array) where T : IComparable
        {
            // Returns -1 for an empty array; the maximum itself is discarded.
            return IndexOfMax(array, out var _);
        }

        /// <summary>
        /// Find maximum value which also has the smallest index.
        /// </summary>
        /// <typeparam name="T">Type of the element that must implement IComparable.</typeparam>
        /// <param name="array">Array for conducting the search.</param>
        /// <param name="max">Maximum value.</param>
        /// <returns>Index of the maximum value or -1 if the input array is empty.</returns>
        public static int IndexOfMax<T>(this T[] array, out T max) where T : IComparable
        {
            if (array.Length == 0) { max = default; return -1; }

            var curmax = array[0];
            var curidx = 0;
            for (var i = 1; i < array.Length; ++i)
            {
                var val = array[i];
                // The strict comparison keeps the earliest index of equal maxima. In {5,2,5},
                // index 0 is returned.
                if (val.CompareTo(curmax) > 0)
                {
                    curmax = val;
                    curidx = i;
                }
            }

            max = curmax;
            return curidx;
        }

        /// <summary>
        /// Find maximum value which also has the smallest index.
        /// </summary>
        /// <typeparam name="T">Type of the element of the array.</typeparam>
        /// <typeparam name="TProperty">Type of the element's property that is used ordering and must implement IComparable.</typeparam>
        /// <param name="array">Array for conducting the search.</param>
        /// <param name="selector">Function to extract the property for ordering.</param>
        /// <param name="max">Maximum value.</param>
        /// <returns>Index of the maximum value or -1 if the input array is empty.</returns>
        public static int IndexOfMax<T, TProperty>(this T[] array, Func<T, TProperty> selector, out TProperty max)
            where TProperty : IComparable
        {
            if (array.Length == 0) { max = default; return -1; }

            var curmax = selector(array[0]);
            var curidx = 0;
            for (var i = 1; i < array.Length; ++i)
            {
                var val = selector(array[i]);
                // The strict comparison keeps the first element whose projected value is largest.
                if (val.CompareTo(curmax) > 0)
                {
                    curmax = val;
                    curidx = i;
                }
            }

            max = curmax;
            return curidx;
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf(this byte[] array, byte[] value, int startIndex = 0)
        {
            return SupportMethods.IndexOf(array, value, startIndex);
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf(this sbyte[] array, sbyte[] value, int startIndex = 0)
        {
            return SupportMethods.IndexOf(array, value, startIndex);
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf(this int[] array, int[] value, int startIndex = 0)
        {
            return SupportMethods.IndexOf(array, value, startIndex);
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf(this uint[] array, uint[] value, int startIndex = 0)
        {
            return SupportMethods.IndexOf(array, value, startIndex);
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf(this short[] array, short[] value, int startIndex = 0)
        {
            return SupportMethods.IndexOf(array, value, startIndex);
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf(this ushort[] array, ushort[] value, int startIndex = 0)
        {
            return SupportMethods.IndexOf(array, value, startIndex);
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf(this long[] array, long[] value, int startIndex = 0)
        {
            return SupportMethods.IndexOf(array, value, startIndex);
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf(this ulong[] array, ulong[] value, int startIndex = 0)
        {
            return SupportMethods.IndexOf(array, value, startIndex);
        }

        /// <summary>
        /// Find the first index of this array that begin with and match the specified array
        /// </summary>
        /// <param name="array">array to be searched</param>
        /// <param name="value">array to be found in this</param>
        /// <param name="startIndex">starting index in array where this value begin</param>
        /// <returns>(-1) if not found or the specified array did not match</returns>
        public static int IndexOf<T>(this T[] array, T[] value, int startIndex = 0) where T : IEquatable<T>
        {
            // The last start that still fits the whole value is array.Length - value.Length. With
            // lengths 5 and 2, starts run up to 3. A value longer than the array gives -1. An
            // empty value matches at startIndex. startIndex must not be negative.
            for (var i = startIndex; i < array.Length - value.Length + 1; ++i)
            {
                var match = true;
                // Stops at the first mismatch, so each start costs at most value.Length
                // comparisons.
                for (var j = 0; j < value.Length && match; ++j)
                    match = array[i + j].Equals(value[j]);
                if (match)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Transform this 3-dimentional array using a user-defined function
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="array">3-dimensional array to be transformed</param>
        /// <param name="tform">a user-defined function delegate</param>
        public static void Transform<T>(this T[,,] array, Func<int, int, int, T, T> tform)
        {
            // The first index varies fastest, so tform is called in a different order from the
            // array's memory layout. This matters if tform has side effects.
            for (var k = 0; k < array.GetLength(2); ++k)
            {
                for (var j = 0; j < array.GetLength(1); ++j)
                {
                    for (var i = 0; i < array.GetLength(0); ++i)
                    {
                        array[i, j, k] = tform(i, j, k, array[i, j, k]);
                    }
                }
            }
        }

        /// <summary>
        /// Perform a user-defined action on the specified 2-dimensional array for each element
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="array">Source array</param>
        /// <param name="action">A user-defined action delegate</param>
        public static void ForEach<T>(this T[,] array, Action<int, int, T> action)
        {
            // The arguments are (row, column), with rows in the outer loop.
            for (var j = 0; j < array.GetLength(0); ++j)
            {
                for (var i = 0; i < array.GetLength(1); ++i)
                {
                    action(j, i, array[j, i]);
                }
            }
        }

        /// <summary>
        /// Perform a user-defined action on the specified 2-dimensional array for each element
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="array">Source array</param>
        /// <param name="action">A user-defined action delegate</param>
        public static void ForEach<T>(this T[,] array, Action<int, int> action)
        {
            for (var j = 0; j < array.GetLength(0); ++j)
            {
                for (var i = 0; i < array.GetLength(1); ++i)
                {
                    action(j, i);
                }
            }
        }

        /// <summary>
        /// Transform this 2-dimentional array using a user-defined function
        /// </summary>
        /// <typeparam name="T">Type of array element.</typeparam>
        /// <param name="array">2-dimensional array to be transformed</param>
        /// <param name="tform">a user-defined function delegate</param>
        public static void Transform<T>(this T[,] array, Func<int, int, T, T> tform)
        {
            // Columns are in the outer loop, so tform sees all of column 0 down the rows before
            // column 1. It still receives (row, column).
            for (var i = 0; i < array.GetLength(1); ++i)
            {
                for (var j = 0; j < array.GetLength(0); ++j)
                {
                    array[j, i] = tform(j, i, array[j, i]);
                }
            }
        }
    }
}
