using galverex.Maths;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BoolMatrix = galverex.Storage2D.Bool.Matrix;

namespace galverex.Storage2D.Short
{
    #region --- Matrix ---
    /// <summary>
    /// Represents a Matrix of signed 16-bit integers
    /// </summary>
    public class Matrix : Storage2D.Matrix<short>
    {
        #region --- [Initialization] ---
        /// <summary>
        /// Creates an empty Matrix of given Size
        /// </summary>
        /// <param name="rows"> Amount of Rows </param>
        /// <param name="cols"> Amount of Cols </param>
        public Matrix(int rows, int cols) : base(rows, cols) { }

        /// <summary>
        /// Creates a Matrix of given Size, and initializes all Elements with given Value
        /// </summary>
        /// <param name="rows"> Amount of Rows </param>
        /// <param name="cols"> Amount of Cols </param>
        /// <param name="v"> Initial Value </param>
        public Matrix(int rows, int cols, short v) : base(rows, cols, v) { }

        /// <summary>
        /// Creates a Matrix of given Size, and fills it with given Values (column-major order)
        /// </summary>
        /// <param name="rows"> Amount of Rows </param>
        /// <param name="cols"> Amount of Cols </param>
        /// <param name="v"> Values to fill Matrix with </param>
        public Matrix(int rows, int cols, IEnumerable<short> v) : base(rows, cols, v) { }

        /// <summary>
        /// Creates a Copy of given Matrix
        /// </summary>
        /// <param name="m"> Matrix to be Copied </param>
        public Matrix(Matrix m) : base(m) { }

        /// <summary>
        /// Creates a Matrix of given Size from an Array of Values (column-major order)
        /// </summary>
        /// <param name="rows"> Amount of Rows </param>
        /// <param name="cols"> Amount of Cols </param>
        /// <param name="data"> Values of the Matrix </param>
        public Matrix(int rows, int cols, short[] data) : base(rows, cols, data) { }
        #endregion --- [Initialization] ---

        #region --- [Operations] ---
        #region --- + ---
        /// <summary>
        /// Element-wise sum; right must have the same Rows and Cols as left or Add throws
        /// ArgumentException.
        /// </summary>
        public static Matrix operator +(Matrix left, Storage2D<short> right) => Add(left, right);
        public static Matrix operator +(Storage2D<short> left, Matrix right) => Add(left, right);
        public static Matrix operator +(Matrix left, Matrix right) => Add(left, right);
        public static Matrix operator +(Matrix left, short right) => Add(left, right);
        /// <summary>
        /// Addition commutes, so the scalar is moved to the right to reuse Add(matrix, scalar).
        /// </summary>
        public static Matrix operator +(short left, Matrix right) => Add(right, left);
        #endregion --- + ---

        #region --- - ---
        public static Matrix operator -(Matrix left, Storage2D<short> right) => Sub(left, right);
        public static Matrix operator -(Storage2D<short> left, Matrix right) => Sub(left, right);
        public static Matrix operator -(Matrix left, Matrix right) => Sub(left, right);
        public static Matrix operator -(Matrix left, short right) => Sub(left, right);
        /// <summary>
        /// Resolves to Sub(short, Storage2D), so the result is v - right per element, not right -
        /// v.
        /// </summary>
        public static Matrix operator -(short left, Matrix right) => Sub(left, right);
        /// <summary>
        /// Unary negation. Negating -32768 overflows back to -32768 when cast to short, since 32768
        /// does not fit.
        /// </summary>
        public static Matrix operator -(Matrix right)
        {
            int rows = right.Rows, cols = right.Cols, size = rows * cols;
            short[] neg = new short[size];
            // Small matrices stay on one thread. The cutoff shrinks with more cores: with 4 cores
            // any matrix under 625 elements (2500 / 4) runs serially.
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    // Storage is column-major, so element (i, j) lives at i + j * rows; a 3x2
                    // matrix puts (2, 1) at 2 + 1 * 3 = 5.
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        neg[i + offset] = (short)-right[i, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    // Each task owns one column, so tasks write disjoint slices of the shared
                    // array and need no locking.
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        neg[i + offset] = (short)-right[i, j];
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    // Each task owns one row; its writes stride by rows through the array but
                    // never overlap another row's indices.
                    for (int j = 0; j < cols; j++)
                    {
                        neg[i + j * rows] = (short)-right[i, j];
                    }
                });
            }
            return new Matrix(rows, cols, neg);
        }
        #endregion --- - ---

        #region --- * ---
        /// <summary>
        /// Matrix product, not element-wise; left.Cols must equal right.Rows.
        /// </summary>
        public static Matrix operator *(Storage2D<short> left, Matrix right) => Mul(left, right);
        public static Matrix operator *(Matrix left, Storage2D<short> right) => Mul(left, right);
        public static Matrix operator *(Matrix left, Matrix right) => Mul(left, right);
        public static Matrix operator *(Matrix left, short right) => Mul(left, right);
        /// <summary>
        /// Scalar multiplication commutes, so the operands are swapped to reuse Mul(matrix,
        /// scalar).
        /// </summary>
        public static Matrix operator *(short left, Matrix right) => Mul(right, left);
        #endregion --- * ---

        #region --- > ---
        /// <summary>
        /// Comparison operators return an element-wise BoolMatrix rather than a single bool.
        /// </summary>
        public static BoolMatrix operator >(Matrix left, Storage2D<short> right) => Greater(left, right);
        public static BoolMatrix operator >(Storage2D<short> left, Matrix right) => Greater(left, right);
        public static BoolMatrix operator >(Matrix left, Matrix right) => Greater(left, right);
        #endregion --- > ---

        #region --- < ---
        public static BoolMatrix operator <(Matrix left, Storage2D<short> right) => Smaller(left, right);
        public static BoolMatrix operator <(Storage2D<short> left, Matrix right) => Smaller(left, right);
        public static BoolMatrix operator <(Matrix left, Matrix right) => Smaller(left, right);
        #endregion --- < ---

        #region --- = ---
        /// <summary>
        /// == compares element by element and returns a BoolMatrix, so it cannot serve as a
        /// reference or whole-value equality test.
        /// </summary>
        public static BoolMatrix operator ==(Matrix left, Storage2D<short> right) => Equals(left, right);
        public static BoolMatrix operator ==(Storage2D<short> left, Matrix right) => Equals(left, right);
        public static BoolMatrix operator ==(Matrix left, Matrix right) => Equals(left, right);
        #endregion --- = ---

        #region --- != ---
        public static BoolMatrix operator !=(Matrix left, Storage2D<short> right) => NotEquals(left, right);
        public static BoolMatrix operator !=(Storage2D<short> left, Matrix right) => NotEquals(left, right);
        public static BoolMatrix operator !=(Matrix left, Matrix right) => NotEquals(left, right);
        #endregion --- != ---
        #endregion --- [Operations] ---

        #region --- [Methods] ---
        #region --- Parsing ---
        /// <summary>
        /// Parses a Matrix from it's String Representation
        /// </summary>
        /// <param name="str"> Input String (Cleared of all Whitespaces) </param>
        /// <returns>Matrix</returns>
        public static Matrix Parse(string str) => (Matrix)new MatrixTypeConverter().ConvertFromString(str);
        #endregion --- Parsing ---
        #endregion --- [Methods] ---

        #region --- [Private Methods] ---
        #region --- Add ---
        /// <summary>
        /// Adds all Elements of Matrix and Storage2D together
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="right"> Matrix </param>
        /// <returns>Matrix: Sum = left + right</returns>
        /// <exception cref="ArgumentException">Matrix Dimensions must agree</exception>
        private static Matrix Add(Storage2D<short> left, Storage2D<short> right)
        {
            // Setup
            int rows = left.Rows, cols = left.Cols;
            // Dimension Check
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            // Both dimensions are checked before any work so a mismatch throws without allocating
            // the result.
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            int size = rows * cols;
            short[] sum = new short[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        // short + short is computed as int, so the cast wraps on overflow: 32767 +
                        // 1 stores -32768.
                        sum[i + offset] = (short)(left[i, j] + right[i, j]);
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        sum[i + offset] = (short)(left[i, j] + right[i, j]);
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        sum[i + j * rows] = (short)(left[i, j] + right[i, j]);
                    }
                });
            }
            return new Matrix(rows, cols, sum);
        }

        /// <summary>
        /// Adds all Elements of Matrix with a Scalar
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="v"> Value </param>
        /// <returns>Matrix: Sum = left + v</returns>
        private static Matrix Add(Storage2D<short> left, short v)
        {
            int rows = left.Rows, cols = left.Cols, size = rows * cols;
            short[] sum = new short[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        // The sum is computed in int and wraps when cast back, for example 30000 +
                        // 5000 stores -30536.
                        sum[i + offset] = (short)(left[i, j] + v);
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        sum[i + offset] = (short)(left[i, j] + v);
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        sum[i + j * rows] = (short)(left[i, j] + v);
                    }
                });
            }
            return new Matrix(rows, cols, sum);
        }
        #endregion --- Add ---

        #region --- Sub ---
        /// <summary>
        /// Subtracts all Elements of a Matrix from another
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="right"> Matrix </param>
        /// <returns>Matrix: Difference = left - right</returns>
        /// <exception cref="ArgumentException">Matrix Dimensions must agree</exception>
        private static Matrix Sub(Storage2D<short> left, Storage2D<short> right)
        {
            // Setup
            int rows = left.Rows, cols = left.Cols;
            // Dimension Check
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            int size = rows * cols;
            short[] sum = new short[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        // The difference wraps on cast: -32768 - 1 stores 32767.
                        sum[i + offset] = (short)(left[i, j] - right[i, j]);
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        sum[i + offset] = (short)(left[i, j] - right[i, j]);
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        sum[i + j * rows] = (short)(left[i, j] - right[i, j]);
                    }
                });
            }
            return new Matrix(rows, cols, sum);
        }

        /// <summary>
        /// Subtracts a Scalar from a Matrix
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="v"> Value </param>
        /// <returns>Matrix: Difference = left - v</returns>
        private static Matrix Sub(Storage2D<short> left, short v)
        {
            int rows = left.Rows, cols = left.Cols, size = rows * cols;
            short[] diff = new short[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        // The same wrap-around applies when subtracting a scalar.
                        diff[i + offset] = (short)(left[i, j] - v);
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        diff[i + offset] = (short)(left[i, j] - v);
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        diff[i + j * rows] = (short)(left[i, j] - v);
                    }
                });
            }
            return new Matrix(rows, cols, diff);
        }

        /// <summary>
        /// Subtracts all Elements of a Matrix from a Scalar
        /// </summary>
        /// <param name="v"> Value </param>
        /// <param name="right"> Matrix </param>
        /// <returns>Matrix: Difference = v - right</returns>
        private static Matrix Sub(short v, Storage2D<short> right)
        {
            int rows = right.Rows, cols = right.Cols, size = rows * cols;
            short[] diff = new short[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        // The scalar is the minuend; for v = 0 this matches unary negation,
                        // including the wrap at -32768.
                        diff[i + offset] = (short)(v - right[i, j]);
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        diff[i + offset] = (short)(v - right[i, j]);
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        diff[i + j * rows] = (short)(v - right[i, j]);
                    }
                });
            }
            return new Matrix(rows, cols, diff);
        }
        #endregion --- Sub ---

        #region --- Mul ---
        /// <summary>
        /// Multiplies two Matrices together (Non-Commutative)
        /// </summary>
        /// <param name="left"> 1st Matrix </param>
        /// <param name="right"> 2nd Matrix </param>
        /// <returns>Matrix: Product = left * right</returns>
        /// <exception cref="ArgumentException">Inner matrix dimensions must agree.</exception>
        private static Matrix Mul(Storage2D<short> left, Storage2D<short> right)
        {
            // Setup
            int lrows = left.Rows, lcols = left.Cols;
            // Result shape is lrows x rcols; for example 2x3 * 3x4 gives 2x4.
            int rrows = right.Rows, rcols = right.Cols;
            // Dimension Check
            if (lcols != rrows) throw new ArgumentException("Inner matrix dimensions must agree");

            int size = lrows * rcols;
            short[] mul = new short[size];
            // The cutoff uses the result size only, not the inner dimension lcols, so a small
            // result with a long inner product still runs serially.
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < rcols; j++) // Cols (Result)
                {
                    int offset = j * lrows;
                    for (int i = 0; i < lrows; i++) // Rows (Result)
                    {
                        // Products accumulate in int and are cast once at the end, so intermediate
                        // sums may exceed short range. Only the final value wraps, unless the int
                        // sum itself overflows.
                        int sum = 0;
                        for (int k = 0; k < lcols; k++)
                        {
                            sum += left[i, k] * right[k, j];
                        }
                        // The result is column-major with lrows rows, so the offset uses lrows,
                        // not the inner dimension.
                        mul[offset + i] = (short)sum;
                    }
                }
            }
            else if (rcols >= lrows)
            {
                // Parallel
                Parallel.For(0, rcols, j =>
                {
                    int offset = j * lrows;
                    for (int i = 0; i < lrows; i++) // Rows (Result)
                    {
                        int sum = 0;
                        for (int k = 0; k < lcols; k++)
                        {
                            sum += left[i, k] * right[k, j];
                        }
                        mul[offset + i] = (short)sum;
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, lrows, i =>
                {
                    // Walks across columns of row i; offset grows by lrows per column, giving
                    // index i + j * lrows without a multiply.
                    int offset = 0;
                    for (int j = 0; j < rcols; j++) // Cols (Result)
                    {
                        int sum = 0;
                        for (int k = 0; k < lcols; k++)
                        {
                            sum += left[i, k] * right[k, j];
                        }
                        mul[offset + i] = (short)sum;
                        offset += lrows;
                    }
                });
            }
            return new Matrix(lrows, rcols, mul);
        }

        /// <summary>
        /// Multiplies all Elements of a Matrix with a Scalar
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="v"> Value </param>
        /// <returns>Matrix: Product = left * v</returns>
        private static Matrix Mul(Storage2D<short> left, short v)
        {
            int rows = left.Rows, cols = left.Cols, size = rows * cols;
            short[] mul = new short[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        // Products wrap on cast: 200 * 200 = 40000 stores -25536.
                        mul[i + offset] = (short)(left[i, j] * v);
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        mul[i + offset] = (short)(left[i, j] * v);
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        mul[i + j * rows] = (short)(left[i, j] * v);
                    }
                });
            }
            return new Matrix(rows, cols, mul);
        }
        #endregion --- * ---

        #region --- > ---
        /// <summary>
        /// Checks if all Elements of one Matrix are greater than those of another
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="right"> Matrix </param>
        /// <returns>BoolMatrix: Greater = left > right</returns>
        /// <exception cref="ArgumentException">Matrix Dimensions must agree</exception>
        private static BoolMatrix Greater(Storage2D<short> left, Storage2D<short> right)
        {
            // Setup
            int rows = left.Rows, cols = left.Cols;
            // Dimension Check
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            int size = rows * cols;
            bool[] greater = new bool[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        // Produces a per-element BoolMatrix of the same shape; it is not a single
                        // all-elements test.
                        greater[i + offset] = left[i, j] > right[i, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        greater[i + offset] = left[i, j] > right[i, j];
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        greater[i + j * rows] = left[i, j] > right[i, j];
                    }
                });
            }
            return new BoolMatrix(rows, cols, greater);
        }
        #endregion --- > ---

        #region --- < ---
        /// <summary>
        /// Checks if all Elements of one Matrix are smaller than those of another
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="right"> Matrix </param>
        /// <returns>BoolMatrix: Smaller = left &lt; right</returns>
        /// <exception cref="ArgumentException">Matrix Dimensions must agree</exception>
        private static BoolMatrix Smaller(Storage2D<short> left, Storage2D<short> right)
        {
            // Setup
            int rows = left.Rows, cols = left.Cols;
            // Dimension Check
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            int size = rows * cols;
            bool[] smaller = new bool[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        smaller[i + offset] = left[i, j] < right[i, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        smaller[i + offset] = left[i, j] < right[i, j];
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        smaller[i + j * rows] = left[i, j] < right[i, j];
                    }
                });
            }
            return new BoolMatrix(rows, cols, smaller);
        }
        #endregion --- < ---

        #region --- = ---
        /// <summary>
        /// Checks if all Elements of one Matrix are equal to those of another
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="right"> Matrix </param>
        /// <returns>BoolMatrix: Equals = left == right</returns>
        /// <exception cref="ArgumentException">Matrix Dimensions must agree</exception>
        private static BoolMatrix Equals(Storage2D<short> left, Storage2D<short> right)
        {
            // Setup
            int rows = left.Rows, cols = left.Cols;
            // Dimension Check
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            int size = rows * cols;
            bool[] equals = new bool[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        equals[i + offset] = left[i, j] == right[i, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        equals[i + offset] = left[i, j] == right[i, j];
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        equals[i + j * rows] = left[i, j] == right[i, j];
                    }
                });
            }
            return new BoolMatrix(rows, cols, equals);
        }
        #endregion --- = ---

        #region --- != ---
        /// <summary>
        /// Checks if all Elements of one Matrix are not equal to those of another
        /// </summary>
        /// <param name="left"> Matrix </param>
        /// <param name="right"> Matrix </param>
        /// <returns>BoolMatrix: NotEqual = left != right</returns>
        /// <exception cref="ArgumentException">Matrix Dimensions must agree</exception>
        private static BoolMatrix NotEquals(Storage2D<short> left, Storage2D<short> right)
        {
            // Setup
            int rows = left.Rows, cols = left.Cols;
            // Dimension Check
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            int size = rows * cols;
            bool[] equals = new bool[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
            {
                // Single thraded
                for (int j = 0; j < cols; j++)
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        equals[i + offset] = left[i, j] != right[i, j];
                    }
                }
            }
            else if (cols >= rows)
            {
                // Parallel
                Parallel.For(0, cols, j =>
                {
                    int offset = j * rows;
                    for (int i = 0; i < rows; i++)
                    {
                        // Written as !(==) here and as != in the serial branch; for short the two
                        // forms give the same result.
                        equals[i + offset] = !(left[i, j] == right[i, j]);
                    }
                });
            }
            else
            {
                // Parallel
                Parallel.For(0, rows, i =>
                {
                    for (int j = 0; j < cols; j++)
                    {
                        equals[i + j * rows] = !(left[i, j] == right[i, j]);
                    }
                });
            }
            return new BoolMatrix(rows, cols, equals);
        }
        #endregion --- != ---
        #endregion --- [Private Methods] ---

        #region --- [Abstract] ---
        #region --- Clone ---
        /// <summary>
        /// Creates a deep-copy of this Matrix.
        /// </summary>
        /// <returns>
        /// A deep-copy of this Matrix
        /// </returns>
        public override object Clone() => new Matrix(this);
        #endregion --- Clone ---
        #endregion --- [Abstract] ---
    }
    #endregion --- Matrix ---

    #region --- MatrixTypeConverter ---
    /// <summary>
    /// Parses text into short matrices. Items are either single numbers or ranges containing ':'.
    /// </summary>
    public class MatrixTypeConverter : Storage2D.MatrixTypeConverter<short, Matrix>
    {
        /// <summary>
        /// Item pattern allows an optional sign and up to 5 digits, so text like 99999 matches but
        /// fails in short.Parse.
        /// </summary>
        public MatrixTypeConverter() : base(@"[+-]?\d{1,5}", TypeConverters.TypeConverter.NamingConvention.FullName) { }

        protected override IEnumerable<short> ParseItem(string item)
        {
            // Range values are cast to short without a check, so a range endpoint outside
            // -32768..32767 wraps rather than throwing.
            if (item.Contains(':')) foreach (int index in Maths.Integer.Range.Parse(item)) yield return (short)index;
            else { short val = short.Parse(item); yield return val; }
        }
    }
    #endregion --- MatrixTypeConverter ---
}
