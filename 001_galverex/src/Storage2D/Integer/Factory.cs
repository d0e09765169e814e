using galverex.Maths;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galverex.Storage2D.Integer
{
    #region --- Factory ---
    /// <summary>
    /// Factory to build different types of Matrices (specialized for Integers)
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// Read once at type load; it sets the serial-versus-parallel cutoff used by Rand.
        /// </summary>
        private static int _cpuCount = Environment.ProcessorCount;

        /// <summary>
        /// Creates a Matrix whose Values are all Zero
        /// </summary>
        public static Matrix Zero(int rows, int cols) => new Matrix(rows, cols);

        /// <summary>
        /// Creates a Matrix whose Values are all One
        /// </summary>
        public static Matrix Ones(int rows, int cols) => new Matrix(rows, cols, 1);

        /// <summary>
        /// Creates a Matrix whose diagnol Values are all One (rest are Zero)
        /// </summary>
        public static Matrix Eye(int size)
        {
            Matrix m = new Matrix(size, size);
            // Only the diagonal is written; the other elements keep the zero from the size-only
            // constructor.
            for (int i = 0; i < size; i++) m[i, i] = 1;
            return m;
        }

        /// <summary>
        /// Creates a Square matrix from an IEnumerable of diagonal vales
        /// </summary>
        public static Matrix Diag(IEnumerable<int> diagVals)
        {
            // Count() enumerates the sequence once here and foreach enumerates it again, so a lazy
            // sequence runs twice. It must yield the same items both times, or indexing past count
            // fails.
            int count = diagVals.Count(), index = 0;

            Matrix m = new Matrix(count, count);
            foreach (int val in diagVals)
            {
                m[index, index] = val;
                index++;
            }

            return m;
        }

        /// <summary>
        /// Creates a Square matrix from an array of diagonal vales
        /// </summary>
        public static Matrix Diag(int[] diagVals)
        {
            int n = diagVals.Length;

            Matrix m = new Matrix(n, n);
            // An empty array gives a 0x0 matrix.
            for (int i = 0; i < n; i++) m[i, i] = diagVals[i];

            return m;
        }

        /// <summary>
        /// Creates a matrix filled with values between 0 and Integer.MaxValue
        /// </summary>
        public static Matrix Rand(int rows, int cols)
        {
            Matrix m = new Matrix(rows, cols);
            // Uses the same cutoff as the Short matrix operations: below 2500 / cores elements,
            // values are filled on one thread.
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                // Single threaded
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < cols; c++)
                        m[r, c] = Maths.Rand.Next();
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, c =>
                {
                    // Maths.Rand is called from several threads at once here, so the values depend
                    // on thread scheduling.
                    for (int r = 0; r < rows; r++)
                        m[r, c] = Maths.Rand.Next();
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, r =>
                {
                    for (int c = 0; c < cols; c++)
                        m[r, c] = Maths.Rand.Next();
                });
            }

            return m;
        }

        /// <summary>
        /// Creates a matrix filled with values between min and max
        /// </summary>
        public static Matrix Rand(int rows, int cols, int min, int max)
        {
            Matrix m = new Matrix(rows, cols);
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                // Single threaded
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < cols; c++)
                        m[r, c] = Maths.Rand.Next(min, max);
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, c =>
                {
                    for (int r = 0; r < rows; r++)
                        m[r, c] = Maths.Rand.Next(min, max);
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, r =>
                {
                    for (int c = 0; c < cols; c++)
                        m[r, c] = Maths.Rand.Next(min, max);
                });
            }

            return m;
        }
    }
    #endregion --- Factory ---
}
