/*
 * Provides float extensions: single-value helpers call System.Math in double precision and cast
 * the result back to float or int. The sequence helpers first check that the sequence is not empty
 * and throw ArgumentException if it is, except Prod. They then read the sequence more than once,
 * with Any, First and a full pass, so the sequence must give the same items on each pass. The
 * index helpers return the earliest position on ties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace galverex.Maths
{
    /// <summary>
    /// Hides these helpers from IntelliSense member lists, but they can still be called as
    /// extension methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class NumericSingleExtension
    {
        public static float Sqrt(this float val)
        {
            // Math.Sqrt of a negative value gives NaN, and the cast keeps NaN.
            return (float)Math.Sqrt(val);
        }

        public static float Pow(this float val, float power)
        {
            return (float)Math.Pow(val, power);
        }

        public static bool IsNumber(this float val)
        {
            // Returns false for NaN and for both positive and negative infinity, and true for
            // every finite value.
            return !float.IsInfinity(val) && !float.IsNaN(val);
        }

        public static bool IsNan(this float val)
        {
            return float.IsNaN(val);
        }

        public static bool IsInfinity(this float val)
        {
            return float.IsInfinity(val);
        }

        public static int FloorToInt(this float val)
        {
            return (int)Math.Floor(val);
        }

        public static int CeilToInt(this float val)
        {
            return (int)Math.Ceiling(val);
        }

        public static int RoundToInt(this float val)
        {
            // Math.Round rounds midpoints to the nearest even number, so 2.5f gives 2 and 3.5f
            // gives 4; Round below does the same.
            return (int)Math.Round(val);
        }

        public static float Floor(this float val)
        {
            return (float)Math.Floor(val);
        }

        public static float Ceil(this float val)
        {
            return (float)Math.Ceiling(val);
        }

        public static float Round(this float val)
        {
            return (float)Math.Round(val);
        }

        public static float Prod(this IEnumerable<float> items)
        {
            // Starts at 1, so an empty sequence gives 1; the product is kept in double, and only
            // the final cast can turn a very large result into infinity.
            double result = 1.0;

            foreach (double value in items)
            {
                result *= value;
            }

            return (float)result;
        }

        public static Float.Range MinMax(this IEnumerable<float> items)
        {
            if (items.Any() == false)
            {
                throw new ArgumentException("The enumeration must not be empty");
            }

            float min = items.First();
            float max = min;

            // Comparisons with NaN are false, so NaN items are skipped unless a NaN comes first,
            // in which case min and max both stay NaN; the else-if works because min never exceeds
            // max.
            foreach (float value in items)
            {
                if (value > max)
                {
                    max = (float)value;
                }
                else if (value < min)
                {
                    min = (float)value;
                }
            }

            return new Float.Range(min, max);
        }

        public static int MaxIndex(this IEnumerable<float> items)
        {
            return MaxIndex(items, out _);
        }

        public static int MaxIndex(this IEnumerable<float> items, out float max)
        {
            if (items.Any() == false)
            {
                throw new ArgumentException("The enumeration must not be empty");
            }

            // The strict comparison keeps the first position on ties: {3, 7, 7} returns 1 with max
            // 7, and index 0 is compared with itself without change.
            int maxIndex = 0;
            max = items.First();
            int i = 0;

            foreach (float value in items)
            {
                if (value > max)
                {
                    max = value;
                    maxIndex = i;
                }

                i++;
            }

            return maxIndex;
        }

        public static int MinIndex(this IEnumerable<float> items)
        {
            return MinIndex(items, out _);
        }

        public static int MinIndex(this IEnumerable<float> items, out float min)
        {
            if (items.Any() == false)
            {
                throw new ArgumentException("The enumeration must not be empty");
            }

            // Same tie rule for the minimum: {5, 2, 2} returns 1 with min 2.
            int minIndex = 0;
            min = items.First();
            int i = 0;

            foreach (float value in items)
            {
                if (value < min)
                {
                    min = value;
                    minIndex = i;
                }

                i++;
            }

            return minIndex;
        }

        /// <summary>
        /// Calculate 2-norm
        /// </summary>
        public static float Norm(this IEnumerable<float> items)
        {
            if (items.Any() == false)
            {
                throw new ArgumentException("The enumeration must not be empty");
            }

            // Squares are summed in a double before the root is taken: {3, 4} gives Sqrt(25) = 5.
            double sum = 0.0;

            foreach (float d in items)
            {
                sum += d * d;
            }

            return (float)Math.Sqrt(sum);
        }
    }
}
