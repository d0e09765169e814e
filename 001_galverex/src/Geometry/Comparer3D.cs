/*
 * Orders I3D<T> points by one coordinate, X, Y or Z, chosen at construction, for use with sorting
 * methods that take an IComparer.
 */
using System;
using System.Collections.Generic;

namespace galverex.Geometry
{
    public class Comparer3D<T> : IComparer<I3D<T>> where T : IComparable
    {
        private CompareMode _mode;

        public Comparer3D(CompareMode mode)
        {
            _mode = mode;
        }

        public int Compare(I3D<T> a, I3D<T> b)
        {
            switch (_mode)
            {
                case CompareMode.X:
                    // Only the selected coordinate is compared; ties on it return 0.
                    return a.X.CompareTo(b.X);
                case CompareMode.Y:
                    return a.Y.CompareTo(b.Y);
                case CompareMode.Z:
                // Z is also the fallback for any mode value outside X and Y.
                default:
                    return a.Z.CompareTo(b.Z);
            }
        }

        public enum CompareMode
        {
            X,
            Y,
            Z
        }
    }
}
