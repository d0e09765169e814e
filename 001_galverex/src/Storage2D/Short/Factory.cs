/*
 * Builds short-valued Matrix instances: all zeros, all ones, identity, square diagonal from a
 * sequence or array, or filled with random values. The random fills run serially for small
 * matrices and with Parallel.For for larger ones, using the processor count cached in _cpuCount by
 * the static constructor.
 */
using galverex.Maths;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galverex.Storage2D.Short
{
    public static class Factory
    {
        #region SHORT MATRIX FACTORY
        /// <summary>
        /// Starts at 1 and is replaced by Environment.ProcessorCount before any factory method
        /// runs; both Rand overloads use it to pick serial or parallel filling.
        /// </summary>
        private static int _cpuCount = 1;

        static Factory()
        {
            _cpuCount = Environment.ProcessorCount;
        }
        public static Matrix Zero(int rows, int cols) => new Matrix(rows, cols);
        public static Matrix Ones(int rows, int cols) => new Matrix(rows, cols, 1);
        /// <summary>
        /// Only the diagonal is set to 1; the rest keeps whatever the rows-by-cols constructor
        /// gives the new Matrix, as in Zero.
        /// </summary>
        public static Matrix Eye(int size)
        {
            Matrix ret = new Matrix(size, size);
            for (int i = 0; i < size; i++)
                ret[i, i] = 1;
            return ret;
        }
        /// <summary>
        /// The side length comes from Count() before the loop, and values go onto the diagonal in
        /// enumeration order, so { 3, 5 } gives a 2x2 matrix with 3 at [0,0] and 5 at [1,1].
        /// </summary>
        public static Matrix Diag(IEnumerable<short> diagVals)
        {
            int size = diagVals.Count();
            int count = 0;
            Matrix ret = new Matrix(size, size);
            foreach (short v in diagVals)
            {
                ret[count, count] = v;
                count++;
            }
            return ret;
        }
        public static Matrix Diag(short[] diagVals)
        {
            int size = diagVals.Length;
            Matrix ret = new Matrix(size, size);
            for (int i = 0; i < size; i++)
                ret[i, i] = diagVals[i];
            return ret;
        }
        public static Matrix Rand(int rows, int cols)
        {
            var ret = new Matrix(rows, cols);
            // With 8 processors the threshold is 2500 / 8 = 312 in integer division, so a 10x30
            // matrix of Size 300 is filled serially, while a 20x20 one of Size 400 is filled in
            // parallel.
            if(_cpuCount <= 1 || ret.Size < 2500 / _cpuCount)
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < cols; j++)
                        ret[i, j] = (short)galverex.Maths.Rand.Next(0, 32768);
            else if(cols >= rows)
                Parallel.For(0, cols, i =>
                {
                    // Each parallel iteration owns column i and writes every row of it, so no two
                    // iterations touch the same element; the parallel loop runs over the longer
                    // dimension.
                    for (int j = 0; j < rows; j++)
                        ret[j, i] = (short)galverex.Maths.Rand.Next(0, 32768);
                });
            else
                Parallel.For(0, rows, j =>
                {
                    // Same scheme with rows as the parallel unit, chosen when the matrix has more
                    // rows than columns.
                    for (int i = 0; i < cols; i++)
                        ret[j, i] = (short)galverex.Maths.Rand.Next(0, 32768);
                });
            return ret;
        }
        /// <summary>
        /// Same serial or parallel choice as the other overload; each element is Rand.Next(min,
        /// max) cast to short.
        /// </summary>
        public static Matrix Rand(int rows, int cols, short min, short max)
        {
            var ret = new Matrix(rows, cols);
            if(_cpuCount <= 1 || ret.Size < 2500 / _cpuCount)
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < cols; j++)
                        ret[i, j] = (short)galverex.Maths.Rand.Next(min, max);
            else if(cols >= rows)
                Parallel.For(0, cols, i =>
                {
                    for (int j = 0; j < rows; j++)
                        ret[j, i] = (short)galverex.Maths.Rand.Next(min, max);
                });
            else
                Parallel.For(0, rows, j =>
                {
                    for (int i = 0; i < cols; i++)
                        ret[j, i] = (short)galverex.Maths.Rand.Next(min, max);
                });
            return ret;
        }
        #endregion
    }
}
