/*
 * Orders I2D<T> points by a single coordinate chosen at construction, for use with sorting methods
 * that take an IComparer.
 */
using System;
using System.Collections.Generic;

namespace galverex.Geometry
{
    public class Comparer2D<T> : IComparer<I2D<T>> where T : IComparable
    {
        private CompareMode _mode;

        public Comparer2D(CompareMode mode)
        {
            this._mode = mode;
        }
        public int Compare(I2D<T> a, I2D<T> b)
        {
            switch (_mode)
            {
                case CompareMode.X:
                    // Compares only this coordinate, so points with equal X compare as 0 whatever
                    // their Y.
                    return a.X.CompareTo(b.X);
                case CompareMode.Y:
                // Any mode other than X, including a value cast from an undefined number, compares
                // by Y.
                default:
                    return a.Y.CompareTo(b.Y);
            }
        }

        public enum CompareMode
        {
            X,
            Y
        }
    }
}
