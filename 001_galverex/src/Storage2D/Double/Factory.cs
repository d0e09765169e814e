/*
 * Builds dense double matrices: constant-filled, identity, diagonal and randomly filled ones. The
 * random fillers share one pattern. Each allocates the matrix, then writes every element from
 * Maths.Rand. When there is one processor or the element count is below 2500 divided by the
 * processor count, a serial row-by-row loop does the writing. Otherwise Parallel.For runs over
 * whichever dimension is larger. Each parallel task owns one whole column or row, so no two tasks
 * write the same element. The processor count is read once in the static constructor and shared by
 * all the fillers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using galverex.Maths;

namespace galverex.Storage2D.Double
{
    public static class Factory
    {
        /// <summary>
        /// Processor count that every random filler uses to choose between the serial loop and
        /// Parallel.For.
        /// </summary>
        private static int _cpuCount;

        static Factory()
        {
            _cpuCount = 1;
            // Environment.ProcessorCount replaces the initial 1; a count of 1 keeps every filler
            // on the serial path.
            _cpuCount = Environment.ProcessorCount;
        }

        public static Matrix Zero(int rows, int cols)
        {
            return new Matrix(rows, cols);
        }

        public static Matrix Ones(int rows, int cols)
        {
            // The third constructor argument is the fill value, so each element starts at 1.
            return new Matrix(rows, cols, 1);
        }

        public static Matrix Eye(int size)
        {
            Matrix res = new Matrix(size, size);
            // Only the diagonal is written; the other elements are left as the two-argument
            // constructor sets them, as in Zero.
            for(int i = 0; i < size; i++)
            {
                res[i, i] = 1;
            }
            return res;
        }

        public static Matrix Diag(IEnumerable<double> diagVals)
        {
            // Count() walks the sequence once to size the square matrix, and the foreach walks it
            // again to fill the diagonal, so the sequence is enumerated twice.
            int diagSize = diagVals.Count();
            int i = 0;
            Matrix res = new Matrix(diagSize, diagSize);
            foreach(double diag in diagVals)
            {
                res[i, i] = diag;
                ++i;
            }
            return res;
        }

        /// <summary>
        /// The array length is known up front, so the values are read by index in a single pass.
        /// </summary>
        public static Matrix Diag(double[] diagVals)
        {
            int diagSize = diagVals.Length;
            Matrix res = new Matrix(diagSize, diagSize);
            for (int i = 0; i < diagSize; i++)
            {
                res[i, i] = diagVals[i];
            }
            return res;
        }

        public static Matrix Rand(int rows, int cols)
        {
            Matrix m = new Matrix(rows, cols);

            // The threshold uses integer division: with 4 processors it is 2500 / 4 = 625, so a
            // 20x30 matrix (600 elements) is filled serially and a 25x25 one (625) in parallel.
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        m[i, j] = Maths.Rand.NextDouble();
                    }
                }
            }
            else if (cols >= rows)
            {
                // Wide or square: one task per column, each writing all rows of its own column, so
                // tasks never share an element.
                Parallel.For(0, cols, i =>
                {
                    for (int j = 0; j < rows; ++j)
                    {
                        m[j,i] = Maths.Rand.NextDouble();
                    }
                });
            }
            else
            {
                // Tall: one task per row instead, so the parallel loop still runs over the larger
                // dimension.
                Parallel.For(0, rows, i =>
                {

                    for (int j = 0; j < cols; ++j)
                    {
                        m[i,j] = Maths.Rand.NextDouble();
                    }
                });
            }
            return m;
        }

        /// <summary>
        /// Same dispatch as Rand(rows, cols); the float bounds are passed unchanged to
        /// Maths.Rand.NextDouble(min, max) for every element.
        /// </summary>
        public static Matrix Rand(int rows, int cols, float min, float max)
        {
            Matrix m = new Matrix(rows, cols);

            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        m[i,j] = Maths.Rand.NextDouble(min, max);
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    for (int j = 0; j < rows; ++j)
                    {
                        m[j,i] = Maths.Rand.NextDouble(min, max);
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        m[i,j] = Maths.Rand.NextDouble(min, max);
                    }
                });
            }
            return m;
        }

        /// <summary>
        /// Same dispatch; each element is a separate draw from Maths.Rand.NextRandN.
        /// </summary>
        public static Matrix RandN(int rows, int cols)
        {
            Matrix m = new Matrix(rows, cols);

            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        m[i,j] = Maths.Rand.NextRandN();
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    for (int j = 0; j < rows; ++j)
                    {
                        m[j,i] = Maths.Rand.NextRandN();
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        m[i,j] = Maths.Rand.NextRandN();
                    }
                });
            }
            return m;
        }

        /// <summary>
        /// Same dispatch; each element is the tangent of a uniform draw shifted into an angle.
        /// </summary>
        public static Matrix RandC(int rows, int cols)
        {
            Matrix m = new Matrix(rows, cols);

            // pi and pi/2 are computed once outside the loops and captured by the parallel
            // lambdas.
            float pi = (float)Math.PI;
            float pi2 = pi / 2f;

            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        // The uniform draw maps to an angle in [-pi/2, pi/2), so Tan gives a
                        // Cauchy-distributed value.
                        m[i, j] = Math.Tan(Maths.Rand.NextDouble() * pi - pi2);
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    for (int j = 0; j < rows; ++j)
                    {
                        m[j, i] = Math.Tan(Maths.Rand.NextDouble() * pi - pi2);
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        m[i, j] = Math.Tan(Maths.Rand.NextDouble() * pi - pi2);
                    }
                });
            }
            return m;
        }
    }
}
