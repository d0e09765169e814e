/*
 * Builds float Matrix instances with preset contents: the shapes from the Zero and Ones names, an
 * identity, a diagonal from a sequence or an array, and three kinds of random fill drawn from
 * galverex.Maths.Rand. The four random factories share one pattern. Each allocates the matrix
 * first. It fills the matrix serially when there is one processor or the matrix is small.
 * Otherwise it uses Parallel.For over the longer dimension, so each task owns whole columns or
 * whole rows. The processor count is read once into a static field and reused by every call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using galverex.Maths;
using galverex.Storage2D;

namespace galverex.Storage2D.Float
{
    public static class Factory
    {
        /// <summary>
        /// Read once, when the class is first used. The random factories divide 2500 by this value
        /// to get their parallel threshold. The preceding `&lt;= 1` test short-circuits, so that
        /// division only runs when the count is at least 2.
        /// </summary>
        private static readonly int _cpuCount = Environment.ProcessorCount;
        public static Matrix Zero(int rows, int cols)
        {
            return new Matrix(rows, cols);
        }
        public static Matrix Ones(int rows, int cols)
        {
            return new Matrix(rows, cols, 1);
        }
        public static Matrix Eye(int size)
        {
            // Only the diagonal is written below. Every off-diagonal entry keeps whatever the
            // two-argument constructor set, which is the same content Zero returns.
            Matrix ret = new Matrix(size, size);
            for (int i = 0; i < size; i++)
            {
                ret[i, i] = 1;
            }
            return ret;
        }
        public static Matrix Diag(System.Collections.Generic.IEnumerable<float> diagVals)
        {
            // Count() walks the sequence once to size the square matrix, and the foreach walks it
            // a second time to fill the diagonal. The sequence therefore has to yield the same
            // items on both passes. An empty sequence gives a 0×0 matrix.
            int length = diagVals.Count();
            int i = 0;
            Matrix ret = new Matrix(length, length);
            foreach (float diagVal in diagVals)
            {
                ret[i, i] = diagVal;
                i++;
            }
            return ret;
        }
        public static Matrix Diag(float[] diagVals)
        {
            // Length gives the size without a second enumeration. For example, {2, 5} yields a 2×2
            // matrix with 2 and 5 on the diagonal.
            int length = diagVals.Length;
            Matrix ret = new Matrix(length, length);
            for (int i = 0; i < length; i++)
            {
                ret[i, i] = diagVals[i];
            }
            return ret;
        }
        public static Matrix Rand(int rows, int cols)
        {
            Matrix m = new Matrix(rows, cols);
            // Serial path for a single processor or a small matrix. The threshold uses integer
            // division: with 8 processors it is 2500 / 8 = 312, so a 10×30 matrix (300 elements)
            // fills serially while a 20×20 matrix (400 elements) goes parallel.
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        m[i, j] = (float)galverex.Maths.Rand.NextDouble();
                    }
                }
            }
            else
            {
                // Splits along the longer dimension. Each task writes only its own column (here)
                // or its own row (in the else branch), so no two tasks ever write the same
                // element.
                if (cols >= rows)
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            for (int j = 0; j < rows; j++)
                            {
                                m[j, i] = (float)galverex.Maths.Rand.NextDouble();
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        i =>
                        {
                            for (int j = 0; j < cols; j++)
                            {
                                m[i, j] = (float)galverex.Maths.Rand.NextDouble();
                            }
                        }
                    );
                }
            }
            return m;
        }
        /// <summary>
        /// Uses the same serial/parallel split as Rand(rows, cols). Each element comes from
        /// Rand.NextDouble(min, max) with the given bounds and is narrowed from double to float.
        /// </summary>
        public static Matrix Rand(int rows, int cols, float min, float max) 
        {
            Matrix m = new Matrix(rows, cols);
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        m[i, j] = (float)galverex.Maths.Rand.NextDouble(min, max);
                    }
                }
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            for (int j = 0; j < rows; j++)
                            {
                                m[j, i] = (float)galverex.Maths.Rand.NextDouble(min, max);
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        i =>
                        {
                            for (int j = 0; j < cols; j++)
                            {
                                m[i, j] = (float)galverex.Maths.Rand.NextDouble(min, max);
                            }
                        }
                    );
                }
            }
            return m;
        }
        /// <summary>
        /// Same fill pattern as Rand, with each element drawn from Rand.NextRandN and narrowed to
        /// float.
        /// </summary>
        public static Matrix RandN(int rows, int cols) 
        {
            Matrix m = new Matrix(rows, cols);
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        m[i, j] = (float)galverex.Maths.Rand.NextRandN();
                    }
                }
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            for (int j = 0; j < rows; j++)
                            {
                                m[j, i] = (float)galverex.Maths.Rand.NextRandN();
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        i =>
                        {
                            for (int j = 0; j < cols; j++)
                            {
                                m[i, j] = (float)galverex.Maths.Rand.NextRandN();
                            }
                        }
                    );
                }
            }
            return m;
        }
        public static Matrix RandC(int rows, int cols)
        {
            Matrix m = new Matrix(rows, cols);
            // pi and pi2 are computed once and captured by every lambda below, instead of being
            // recomputed per element.
            float pi = (float)System.Math.PI;
            float pi2 = pi / 2;
            if (_cpuCount <= 1 || m.Size < 2500 / _cpuCount)
            {
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        // Each draw u becomes tan(u·π − π/2). For example, u = 0.5 gives tan(0) =
                        // 0, and u = 0.75 gives tan(π/4) = 1. For u uniform on (0, 1) this is the
                        // inverse CDF of the standard Cauchy distribution, so u near either end
                        // gives very large magnitudes.
                        m[i, j] = (float)System.Math.Tan(galverex.Maths.Rand.NextDouble() * pi - pi2);
                    }
                }
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            for (int j = 0; j < rows; j++)
                            {
                                m[j, i] = (float)System.Math.Tan(galverex.Maths.Rand.NextDouble() * pi - pi2);
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        i =>
                        {
                            for (int j = 0; j < cols; j++)
                            {
                                m[i, j] = (float)System.Math.Tan(galverex.Maths.Rand.NextDouble() * pi - pi2);
                            }
                        }
                    );
                }
            }
            return m;
        }



    }
}
