/*
 * Float vector type that adds element-wise arithmetic and comparison operators on top of the
 * generic Vector<float> base. Each operator forwards to a private helper. The helper reads
 * operands through the [row, col] indexer and writes results into a new flat array in column-major
 * order, with element (k, j) at k + j * rows. It then wraps that array in a new Vector or
 * Bool.Vector, so operands are never modified. Helpers use a serial loop for small inputs and
 * Parallel.For over the larger dimension otherwise. A result is marked transposed exactly when the
 * input has one row and more than one column.
 */
using System;
using System.Collections;
using System.Threading.Tasks;

namespace galverex.Storage2D.Float
{
    public class Vector : galverex.Storage2D.Vector<float>
    {
        public Vector() : base() { }
        /// <summary>
        /// The transpose flag defaults to false; the helpers below set it to true only for a 1 x n
        /// result with n &gt; 1, so true marks a row orientation.
        /// </summary>
        public Vector(int size, bool transpose = false) : base(size, transpose) { }
        public Vector(int size, float v, bool transpose = false) : base(size, v, transpose) { }
        public Vector(System.Collections.Generic.IEnumerable<float> v, bool transpose = false) : base(v, transpose) { }
        public Vector(float[] v, bool transpose = false) : base(v, transpose) { }
        public Vector(System.Collections.Generic.ICollection<float> v, bool transpose = false) : base(v, transpose) { }
        /// <summary>
        /// Copy constructor, also used by Clone.
        /// </summary>
        public Vector(Vector v) : base(v) { }

        /// <summary>
        /// Element-wise sum of two equally shaped operands; a rows or cols mismatch throws
        /// ArgumentException before any work is done.
        /// </summary>
        private static Vector Add(Storage2D<float> left, Storage2D<float> right)
        {
            int rows = left.Rows;
            int cols = left.Cols;
            // Only Rows and Cols are compared, so a 1 x 3 and a 3 x 1 operand are rejected even
            // though both hold three elements.
            if (rows != right.Rows)
            {
                throw new System.ArgumentException("Matrix Dimensions must agree: Rows");
            }
            if (cols != right.Cols)
            {
                throw new System.ArgumentException("Matrix Dimensions must agree: Cols");
            }

            // Flat result buffer of rows * cols elements, filled column-major: for a 3 x 2
            // operand, element (1, 1) goes to index 1 + 1 * 3 = 4.
            int size = rows * cols;
            float[] sum = new float[size];


            // Serial when there is one processor or fewer than 2500 / processor-count elements;
            // with 8 processors the cutoff is 312 after integer division.
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        sum[k + offset] = left[k, j] + right[k, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                // Wide or square: one task per column writes the contiguous slice from i * rows to
                // i * rows + rows - 1, so slices never overlap.
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        sum[k + offset] = left[k, i] + right[k, i];
                    }
                });
            }
            else
            {
                // Tall: one task per row writes indices j, j + rows, j + 2 * rows and so on;
                // distinct j give disjoint index sets, so tasks still never write the same slot.
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        sum[j + k * rows] = left[j, k] + right[j, k];
                    }
                });
            }
            // The result keeps the orientation of the operands.
            return new Vector(sum, rows == 1 && cols != 1);
        }

        /// <summary>
        /// Adds a scalar to every element; with no second shape there is nothing to check.
        /// </summary>
        private static Vector Add(Storage2D<float> left, float v)
        {
            int rows = left.Rows;
            int cols = left.Cols;
            int size = rows * cols;

            float[] sum = new float[size];

            // Same serial or parallel choice as the two-operand Add; v is captured by the lambdas
            // and only read by every task.
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        sum[k + offset] = left[k, j] + v;
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        sum[k + offset] = left[k, i] + v;
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        sum[j + k * rows] = left[j, k] + v;
                    }
                });
            }
            // Example: a 1 x 4 input gives transpose true, while 4 x 1 and 1 x 1 inputs give
            // false.
            return new Vector(sum, rows == 1 && cols != 1);
        }

        /// <summary>
        /// Element-wise left - right, with the same shape checks and dispatch as the two-operand
        /// Add; the buffer named sum holds differences here.
        /// </summary>
        private static Vector Sub(Storage2D<float> left, Storage2D<float> right)
        {
            int rows = left.Rows;
            int cols = left.Cols;
            if (rows != right.Rows)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            }
            if (cols != right.Cols)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            }

            int size = rows * cols;
            float[] sum = new float[size];

            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        sum[k + offset] = left[k, j] - right[k, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        sum[k + offset] = left[k, i] - right[k, i];
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        sum[j + k * rows] = left[j, k] - right[j, k];
                    }
                });
            }
            return new Vector(sum, rows == 1 && cols != 1);
        }

        /// <summary>
        /// Subtracts the scalar from each element, computing left - v.
        /// </summary>
        private static Vector Sub(Storage2D<float> left, float v)
        {
            int rows = left.Rows;
            int cols = left.Cols;

            int size = rows * cols;
            float[] diff = new float[size];

            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        diff[k + offset] = left[k, j] - v;
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        diff[k + offset] = left[k, i] - v;
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        diff[j + k * rows] = left[j, k] - v;
                    }
                });
            }
            return new Vector(diff, rows == 1 && cols != 1);
        }

        /// <summary>
        /// Reversed scalar form v - right, kept apart from Sub(left, v) because subtraction does
        /// not commute: v = 10 and element 3 give 7, not -7.
        /// </summary>
        private static Vector Sub(float v, Storage2D<float> right)
        {
            int rows = right.Rows;
            int cols = right.Cols;

            int size = rows * cols;
            float[] diff = new float[size];

            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        diff[k + offset] = v - right[k, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        diff[k + offset] = (v - right[k, i]);
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        diff[j + k * rows] = (v - right[j, k]);
                    }
                });
            }
            return new Vector(diff, rows == 1 && cols != 1);
        }

        /// <summary>
        /// Scales every element by v; both * operators route here because multiplication commutes.
        /// </summary>
        private static Vector Mul(Storage2D<float> left, float v)
        {
            int rows = left.Rows;
            int cols = left.Cols;

            int size = rows * cols;
            float[] mul = new float[size];

            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        mul[k + offset] = left[k, j] * v;
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        mul[k + offset] = left[k, i] * v;
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        mul[j + k * rows] = left[j, k] * v;
                    }
                });
            }
            return new Vector(mul, rows == 1 && cols != 1);
        }

        /// <summary>
        /// Element-wise left &gt; right into a Bool.Vector of the same shape and orientation;
        /// mismatched shapes throw, and any comparison involving NaN yields false.
        /// </summary>
        private static Bool.Vector Greater(Storage2D<float> left, Storage2D<float> right)
        {
            int rows = left.Rows;
            int cols = left.Cols;
            if (rows != right.Rows)
            {
                throw new System.ArgumentException("Matrix Dimensions must agree: Rows");
            }
            if (cols != right.Cols)
            {
                throw new System.ArgumentException("Matrix Dimensions must agree: Cols");
            }

            int size = rows * cols;
            bool[] grt = new bool[size];

            // Same cutoff and branching as Add; the flag for element (k, j) lands at k + j * rows,
            // matching the arithmetic helpers.
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        grt[k + offset] = left[k, j] > right[k, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        grt[k + offset] = left[k, i] > right[k, i];
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        grt[j + k * rows] = left[j, k] > right[j, k];
                    }
                });
            }
            // Orientation follows the same rule, so the boolean mask lines up element for element
            // with the compared vectors.
            return new Bool.Vector(grt, rows == 1 && cols != 1);
        }
        
        /// <summary>
        /// Mirror of Greater using &lt;; equal elements give false in both, so Greater and Smaller
        /// are not complements of each other.
        /// </summary>
        private static Bool.Vector Smaller(Storage2D<float> left, Storage2D<float> right)
        {
            int rows = left.Rows;
            int cols = left.Cols;
            if (rows != right.Rows)
            {
                throw new System.ArgumentException("Matrix Dimensions must agree: Rows");
            }
            if (cols != right.Cols)
            {
                throw new System.ArgumentException("Matrix Dimensions must agree: Cols");
            }

            int size = rows * cols;
            bool[] smaller = new bool[size];

            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        smaller[k + offset] = left[k, j] < right[k, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        smaller[k + offset] = left[k, i] < right[k, i];
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        smaller[j + k * rows] = left[j, k] < right[j, k];
                    }
                });
            }
            return new Bool.Vector(smaller, rows == 1 && cols != 1);
        }
        
        /// <summary>
        /// The operators take Vector operands and pass them as Storage2D&lt;float&gt; to the shared
        /// helpers.
        /// </summary>
        public static Bool.Vector operator >(Vector left, Vector right)
        {
            return Greater(left, right);
        }
        
        /// <summary>
        /// The mask is true where left is strictly below right.
        /// </summary>
        public static Bool.Vector operator <(Vector left, Vector right)
        {
            return Smaller(left, right);
        }

        public static Vector operator +(Vector left, Vector right)
        {
            return Add(left, right);
        }

        public static Vector operator +(Vector left, float right)
        {
            return Add(left, right);
        }

        /// <summary>
        /// Arguments are swapped so the single scalar form of Add serves both operand orders.
        /// </summary>
        public static Vector operator +(float left, Vector right)
        {
            return Add(right, left);
        }

        public static Vector operator -(Vector left, Vector right)
        {
            return Sub(left, right);
        }

        public static Vector operator -(Vector left, float right)
        {
            return Sub(left, right);
        }

        /// <summary>
        /// Uses the reversed-order Sub, so each result element is left minus the vector element.
        /// </summary>
        public static Vector operator -(float left, Vector right)
        {
            return Sub(left, right);
        }

        /// <summary>
        /// Unary minus builds a new negated vector with the same dispatch and orientation rule; the
        /// operand itself is not written.
        /// </summary>
        public static Vector operator -(Vector right)
        {
            int rows = right.Rows;
            int cols = right.Cols;
            int size = rows * cols;
            float[] neg = new float[size];

            // Small inputs stay serial: a 10-element vector with 4 processors is well under the
            // cutoff of 625.
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                for (int j = 0; j < cols; ++j)
                {
                    int offset = j * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        neg[k + offset] = -right[k, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    int offset = i * rows;
                    for (int k = 0; k < rows; ++k)
                    {
                        neg[k + offset] = -right[k, i];
                    }
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (int k = 0; k < cols; ++k)
                    {
                        neg[j + k * rows] = -right[j, k];
                    }
                });
            }
            return new Vector(neg, rows == 1 && cols != 1);
        }

        public static Vector operator *(Vector left, float right)
        {
            return Mul(left, right);
        }

        /// <summary>
        /// Swaps to Mul(right, left), giving the same result as vector * scalar.
        /// </summary>
        public static Vector operator *(float left, Vector right)
        {
            return Mul(right, left);
        }

        /// <summary>
        /// Returns a new Vector built by the copy constructor; the declared return type is object,
        /// so callers cast back to Vector.
        /// </summary>
        public override object Clone()
        {
            return new Vector(this);
        }
    }
}
