/*
 * Small numeric helpers: angle normalization into the range from -π to π, extremes and the index
 * of the maximum that skip infinite entries, and a tolerance comparison.
 */
using System;

namespace galverex.Maths
{
    public static class Utilities
    {
        public static double NormAngle(double angle)
        {
            var twoPI = Math.PI * 2;

            // The remainder keeps the sign of angle, so it lies strictly between -2π and 2π, and
            // one shift brings it into [-π, π]. Example: 3π/2 stays 3π/2, which is above π, so the
            // result is -π/2.
            var modAngle = angle % twoPI;

            if (modAngle < -Math.PI)
                modAngle += twoPI;
            else if (modAngle > Math.PI)
                modAngle -= twoPI;
            return modAngle;
        }

        public static double GetMinWithoutInfinity(double[] array)
        {
            var min = double.MaxValue;
            // Positive infinity is never below double.MaxValue and NaN fails every comparison, so
            // both are skipped too; an empty array returns double.MaxValue.
            for (var i = 0; i < array.Length; i++)
                if (array[i] != double.NegativeInfinity)
                    if (array[i] < min)
                        min = array[i];
            return min;
        }

        public static double GetMaxWithoutInfinity(params double[] array)
        {
            var max = double.MinValue;
            // An empty array returns double.MinValue.
            for (var i = 0; i < array.Length; i++)
                if (array[i] != double.PositiveInfinity)
                    if (array[i] > max)
                        max = array[i];
            return max;
        }

        public static int GetIndexOfMaxWithoutInfinity(params double[] array)
        {
            var index = -1;
            var max = double.MinValue;
            // The result is -1 when no element exceeds double.MinValue.
            for (var i = 0; i < array.Length; i++)
                if (array[i] != double.PositiveInfinity)
                    if (array[i] > max)
                    {
                        // Only a strictly larger value moves the index, so the first of equal
                        // maxima is kept.
                        max = array[i];
                        index = i;
                    }
            return index;
        }

        public static bool EqualWithTolerance(double number1, double number2, double tolerance)
        {
            // Both bounds are inclusive: 5 and 7 with tolerance 2 count as equal.
            if (number1 < number2 - tolerance || number1 > number2 + tolerance)
                return false;
            return true;
        }
    }
}
