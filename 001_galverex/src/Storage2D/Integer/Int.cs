using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galverex.Storage2D.Integer
{
    /// <summary>
    /// Matrices of 32-bit, signed integers
    /// </summary>
    public class Matrix : Storage2D.Matrix<int>
    {
        /// <summary>
        /// Constructs a new matrix with a number of rows and columns. All values will be zero.
        /// </summary>
        /// <param name="rows">Number of rows</param>
        /// <param name="cols">Number of columns</param>
        public Matrix(int rows, int cols)
            : base(rows, cols)
        {

        }
        /// <summary>
        /// Constructs a new matrix with a number of rows and columns. All values are set to the value specified.
        /// </summary>
        /// <param name="rows">Number of rows</param>
        /// <param name="cols">Number of columns</param>
        /// <param name="v">Value to fill the matrix with</param>
        public Matrix(int rows, int cols, int v)
            : base(rows, cols, v)
        {

        }
        /// <summary>
        /// Constructs a new matrix and fills it with the data specified by using the IEnumerable object.
        /// </summary>
        /// <param name="rows">Number of rows</param>
        /// <param name="cols">Number of columns</param>
        /// <param name="v">Object that implements the IEnumerable interface</param>
        public Matrix(int rows, int cols, IEnumerable<int> v)
            : base(rows, cols, v)
        {
            
        }
        /// <summary>
        /// Constructs a new matrix from another matrix.
        /// </summary>
        /// <param name="m">Source Matrix object</param>
        public Matrix(Matrix m) 
            : base(m)
        {
            
        }
        /// <summary>
        /// Constructs a new matrix
        /// </summary>
        /// <param name="rows">Number of rows</param>
        /// <param name="cols">Number of columns</param>
        /// <param name="data">1D array in column-major order</param>
        public Matrix(int rows, int cols, int[] data)
            : base(rows, cols, data)
        {
        }

        #region Operators
        #region Add
        /// <summary>
        /// Adds another matrix to this one. Dimensions must agree.
        /// </summary>
        /// <param name="left">The left-hand-side matrix</param>
        /// <param name="right">The right-hand-side matrix</param>
        /// <returns>The resulting matrix</returns>
        private static Matrix Add(Storage2D<int> left, Storage2D<int> right)
        {
            int rows = left.Rows,
                cols = left.Cols;
            // Both dimensions must match. Rows are checked before columns, so a matrix that
            // differs in both reports the row mismatch.
            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            // The result is stored in column-major order, so element (r, c) sits at r + c * rows.
            // With 3 rows, element (2, 1) is at index 5. An empty matrix gives e = 0, the loops do
            // nothing, and an empty matrix is returned.
            int e = rows * cols;
            int[] sum = new int[e];
            // Small inputs run on one thread because starting parallel work costs more than it
            // saves. The limit shrinks as cores grow: with 4 cores, matrices under 625 elements
            // stay sequential. When _cpuCount is 1 or less, the first test short-circuits, so 2500
            // is never divided by zero.
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                // Sums wrap around on overflow instead of throwing, even when the project is built
                // with overflow checks on. For example, int.MaxValue + 1 gives int.MinValue.
                unchecked
                {
                    for (int c = 0; c < cols; c++)
                    {
                        int t = c * rows;
                        for (int i = 0; i < rows; i++)
                            sum[i + t] = left[i, c] + right[i, c];
                    }
                }
            }
            else
            {
                // The longer dimension is split across threads so each thread gets more work.
                // Every iteration writes only its own column or row of the result array, so no two
                // threads touch the same slot and no locking is needed.
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        // This column's block starts at i * rows, so one iteration fills a
                        // contiguous run of the array.
                        int t = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                            {
                                sum[r + t] = left[r, i] + right[r, i];
                            }
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        // One row's elements lie rows apart in the array, so this iteration writes
                        // a strided set of slots that no other row writes.
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                sum[j + c * rows] = left[j, c] + right[j, c];
                        }
                    });
            }
            // The array is already in column-major order, which is the layout this constructor
            // takes.
            return new Matrix(rows, cols, sum);
        }
        /// <summary>
        /// Adds a value to each element of this matrix.
        /// </summary>
        /// <param name="left">The left-hand-side matrix</param>
        /// <param name="v">The value to add</param>
        /// <returns>The resulting matrix</returns>
        private static Matrix Add(Storage2D<int> left, int v)
        {
            int rows = left.Rows, cols = left.Cols, e = rows * cols;
            int[] sum = new int[e];
            // This uses the same size limit as the matrix-plus-matrix case: below 2500 / _cpuCount
            // elements, or on a single core, the work stays on one thread.
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                unchecked
                {
                    for (int c = 0; c < cols; c++)
                    {
                        int t = c * rows;
                        for (int i = 0; i < rows; i++)
                            sum[i + t] = left[i, c] + v;
                    }
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int t = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                sum[r + t] = left[r, i] + v;
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                sum[j + c * rows] = left[j, c] + v;
                        }
                    });
            }
            return new Matrix(rows, cols, sum);
        }
        #endregion
        #region Sub
        /// <summary>
        /// Subtracts a matrix from this one. Dimensions must agree.
        /// </summary>
        /// <param name="left">The left-hand-side matrix</param>
        /// <param name="right">The right-hand-side matrix</param>
        /// <returns>The resulting matrix</returns>
        private static Matrix Sub(Storage2D<int> left, Storage2D<int> right)
        {
            int rows = left.Rows,
                cols = left.Cols;
            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            int e = rows * cols;
            int[] sum = new int[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int t = c * rows;
                    // Differences wrap around on overflow. For example, int.MinValue - 1 gives
                    // int.MaxValue.
                    unchecked
                    {
                        for (int i = 0; i < rows; i++)
                            sum[i + t] = left[i, c] - right[i, c];
                    }
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int t = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                sum[r + t] = left[r, i] - right[r, i];
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                sum[j + c * rows] = left[j, c] - right[j, c];
                        }
                    });
            }
            return new Matrix(rows, cols, sum);
        }
        /// <summary>
        /// Subtracts a value from this matrix.
        /// </summary>
        /// <param name="left">The left-hand-side matrix</param>
        /// <param name="v">The value to subtract</param>
        /// <returns>The resulting matrix</returns>
        private static Matrix Sub(Storage2D<int> left, int v)
        {
            int rows = left.Rows, cols = left.Cols, e = rows * cols;
            int[] diff = new int[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int offset = c * rows;
                    unchecked
                    {
                        for (int r = 0; r < rows; r++)
                            diff[r + offset] = left[r, c] - v;
                    }
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int offset = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                diff[r + offset] = left[r, i] - v;
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                diff[j + c * rows] = left[j, c] - v;
                        }
                    });
            }
            return new Matrix(rows, cols, diff);
        }
        /// <summary>
        /// Subtracts a matrix from a value.
        /// </summary>
        /// <param name="v">The value to subtract from</param>
        /// <param name="right">The right-hand-side matrix</param>
        /// <returns>The resulting matrix</returns>
        private static Matrix Sub(int v, Storage2D<int> right)
        {
            int rows = right.Rows, cols = right.Cols, e = rows * cols;
            int[] diff = new int[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int offset = c * rows;
                    unchecked
                    {
                        for (int r = 0; r < rows; r++)
                            diff[r + offset] = v - right[r, c];
                    }
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int offset = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                diff[r + offset] = v - right[r, i];
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                diff[j + c * rows] = v - right[j, c];
                        }
                    });
            }
            return new Matrix(rows, cols, diff);
        }
        #endregion
        #region Mul
        /// <summary>
        /// Multiplies this matrix with another matrix.
        /// </summary>
        /// <param name="left">The left-hand-side matrix (A)</param>
        /// <param name="right">The right-hand-side matrix (B)</param>
        /// <returns>A x B</returns>
        /// <exception cref="ArgumentException">The number of columns on matrix A does not match number of rows on matrix B</exception>
        private static Matrix Mul(Storage2D<int> left, Storage2D<int> right)
        {
            int lrows = left.Rows, lcols = left.Cols, rrows = right.Rows, rcols = right.Cols;
            if (lcols != rrows)
                throw new ArgumentException("Inner matrix dimensions must agree");
            int e = lrows * rcols;
            int[] mul = new int[e];
            // The size test counts output elements only. Each output element also costs lcols
            // multiplications, so a small output with a long inner dimension still runs on one
            // thread.
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                unchecked
                {
                    for (int c = 0; c < rcols; c++)
                    {
                        int os0 = c * lrows;
                        for (int r = 0; r < lrows; r++)
                        {
                            // The dot product is summed in an int and wraps on overflow. Both the
                            // products and the running sum can wrap without any error.
                            int sum = 0, os1 = r + os0;
                            for (int k = 0; k < lcols; k++)
                            {
                                // This is the dot product of row r of left with column c of right,
                                // over the shared inner dimension lcols.
                                sum += left[r, k] * right[k, c];
                            }

                            mul[os1] = sum;
                        }
                    }
                }
            }
            else
            {
                // Threads split over result columns when there are at least as many columns as
                // rows, and over rows otherwise. Each result cell is written by exactly one
                // iteration.
                if (rcols >= lrows)
                    Parallel.For(0, rcols, delegate (int i)
                    {
                        int offset = i * lrows;
                        unchecked
                        {
                            for (int r = 0; r < lrows; r++)
                            {
                                int sum = 0;
                                for (int k = 0; k < lcols; k++)
                                {
                                    sum += left[r, k] * right[k, i];
                                }

                                mul[r + offset] = sum;
                            }
                        }
                    });
                else
                    Parallel.For(0, lrows, delegate (int j)
                    {
                        // offset_c steps through the columns, adding lrows each time, so it equals
                        // c * lrows without a multiplication. It must be advanced after the write,
                        // so column 0 uses offset 0.
                        int offset_c = 0;
                        unchecked
                        {
                            for (int c = 0; c < rcols; c++)
                            {
                                int sum = 0;
                                for (int k = 0; k < lcols; k++)
                                {
                                    sum += left[j, k] * right[k, c];
                                }

                                mul[j + offset_c] = sum;
                                offset_c += lrows;
                            }
                        }
                    });
            }
            return new Matrix(lrows, rcols, mul);
        }
        /// <summary>
        /// Multiplies each value of this matrix by a value.
        /// </summary>
        /// <param name="left">The left-hand-side matrix (A)</param>
        /// <param name="v">The value to multiply with</param>
        /// <returns>A x v</returns>
        private static Matrix Mul(Storage2D<int> left, int v)
        {
            int rows = left.Rows, cols = left.Cols, e = rows * cols;
            int[] mul = new int[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int offset = c * rows;
                    unchecked
                    {
                        for (int i = 0; i < rows; i++)
                            mul[i + offset] = left[i, c] * v;
                    }
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int offset = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                mul[r + offset] = left[r, i] * v;
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                mul[j + c * rows] = left[j, c] * v;
                        }
                    });
            }
            return new Matrix(rows, cols, mul);
        }
        #endregion
        #region Bitwise and Logical Operators
        #region Greater

        /// <summary>
        /// Test elements of matrix A and check if they are greater than the elements in matrix B.
        /// </summary>
        /// <param name="left">The left-hand-side matrix</param>
        /// <param name="right">The right-hand-side matrix</param>
        /// <returns>The resulting matrix of <see cref="Boolean"/>s.</returns>
        /// <exception cref="ArgumentException">Matrix dimensions do not agree</exception>
        private static Bool.Matrix Greater(Storage2D<int> left, Storage2D<int> right)
        {
            int rows = left.Rows,
                cols = left.Cols;
            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            int e = rows * cols;
            bool[] greater = new bool[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int t = c * rows;
                    for (int i = 0; i < rows; i++)
                        greater[i + t] = left[i, c] > right[i, c];
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int t = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                greater[r + t] = left[r, i] > right[r, i];
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                greater[j + c * rows] = left[j, c] > right[j, c];
                        }
                    });
            }
            return new Bool.Matrix(rows, cols, greater);
        }
        #endregion
        #region Smaller
        /// <summary>
        /// Test elements of matrix A and check if they are smaller than the elements in matrix B.
        /// </summary>
        /// <param name="left">The left-hand-side matrix</param>
        /// <param name="right">The right-hand-side matrix</param>
        /// <returns>The resulting matrix of <see cref="Boolean"/>.</returns>
        /// <exception cref="ArgumentException">Matrix dimensions do not agree</exception>
        private static Bool.Matrix Smaller(Storage2D<int> left, Storage2D<int> right)
        {
            int rows = left.Rows,
                cols = left.Cols;
            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            int e = rows * cols;
            bool[] smaller = new bool[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int t = c * rows;
                    for (int i = 0; i < rows; i++)
                        smaller[i + t] = left[i, c] < right[i, c];
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int t = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                smaller[r + t] = left[r, i] < right[r, i];
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                smaller[j + c * rows] = left[j, c] < right[j, c];
                        }
                    });
            }
            return new Bool.Matrix(rows, cols, smaller);
        }
        #endregion
        #region Equals
        /// <summary>
        /// Test elements of matrix A and check if they are equal to the elements in matrix B.
        /// </summary>
        /// <param name="left">The left-hand-side matrix</param>
        /// <param name="right">The right-hand-side matrix</param>
        /// <returns>The resulting matrix of <see cref="Boolean"/>. True if the elements are equal, otherwise False.</returns>
        /// <exception cref="ArgumentException">Matrix dimensions do not agree</exception>
        private static Bool.Matrix Equals(Storage2D<int> left, Storage2D<int> right)
        {
            int rows = left.Rows,
                cols = left.Cols;
            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            int e = rows * cols;
            bool[] equals = new bool[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int t = c * rows;
                    for (int i = 0; i < rows; i++)
                        equals[i + t] = left[i, c] == right[i, c];
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int t = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                equals[r + t] = left[r, i] == right[r, i];
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                equals[j + c * rows] = left[j, c] == right[j, c];
                        }
                    });
            }
            return new Bool.Matrix(rows, cols, equals);
        }
        #endregion
        #region NotEquals
        /// <summary>
        /// Test elements of matrix A and check if they are not equal to the elements in matrix B.
        /// </summary>
        /// <param name="left">The left-hand-side matrix</param>
        /// <param name="right">The right-hand-side matrix</param>
        /// <returns>The resulting matrix of <see cref="Boolean"/>. True if the elements are not equal, otherwise False.</returns>
        /// <exception cref="ArgumentException">Matrix dimensions do not agree</exception>
        private static Bool.Matrix NotEquals(Storage2D<int> left, Storage2D<int> right)
        {
            int rows = left.Rows,
                cols = left.Cols;
            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            int e = rows * cols;
            bool[] equals = new bool[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int t = c * rows;
                    for (int i = 0; i < rows; i++)
                        equals[i + t] = left[i, c] != right[i, c];
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int t = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                equals[r + t] = left[r, i] != right[r, i];
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                equals[j + c * rows] = left[j, c] != right[j, c];
                        }
                    });
            }
            return new Bool.Matrix(rows, cols, equals);
        }
        #endregion
        #endregion
        #endregion
        #region Operators
        /// <inheritdoc/>
        public static Matrix operator +(Matrix left, Storage2D<int> right) => Add(left, right);
        /// <inheritdoc/>
        public static Matrix operator +(Storage2D<int> left, Matrix right) => Add(left, right);
        /// <inheritdoc/>
        public static Matrix operator +(Matrix left, Matrix right) => Add(left, right);
        /// <inheritdoc/>
        public static Matrix operator +(Matrix left, int right) => Add(left, right);
        /// <inheritdoc/>
        public static Matrix operator +(int left, Matrix right) => Add(right, left);
        /// <inheritdoc/>
        public static Matrix operator -(Matrix left, Storage2D<int> right) => Sub(left, right);
        /// <inheritdoc/>
        public static Matrix operator -(Storage2D<int> left, Matrix right) => Sub(left, right);
        /// <inheritdoc/>
        public static Matrix operator -(Matrix left, Matrix right) => Sub(left, right);
        /// <inheritdoc/>
        public static Matrix operator -(Matrix left, int right) => Sub(left, right);
        /// <inheritdoc/>
        public static Matrix operator -(int left, Matrix right) => Sub(left, right);
        /// <inheritdoc/>
        public static Matrix operator -(Matrix right)
        {
            // Negation wraps: -int.MinValue stays int.MinValue because its positive value does not
            // fit in an int.
            int rows = right.Rows, cols = right.Cols, e = rows * cols;
            int[] neg = new int[e];
            if (_cpuCount <= 1 || e < 2500 / _cpuCount)
            {
                for (int c = 0; c < cols; c++)
                {
                    int offset = c * rows;
                    unchecked
                    {
                        for (int r = 0; r < rows; r++)
                            neg[r + offset] = -right[r, c];
                    }
                }
            }
            else
            {
                if (cols >= rows)
                    Parallel.For(0, cols, delegate (int i)
                    {
                        int offset = i * rows;
                        unchecked
                        {
                            for (int r = 0; r < rows; r++)
                                neg[r + offset] = -right[r, i];
                        }
                    });
                else
                    Parallel.For(0, rows, delegate (int j)
                    {
                        unchecked
                        {
                            for (int c = 0; c < cols; c++)
                                neg[j + c * rows] = -right[j, c];
                        }
                    });
            }
            return new Matrix(rows, cols, neg);
        }
        /// <inheritdoc/>
        public static Matrix operator *(Storage2D<int> left, Matrix right) => Mul(left, right);
        /// <inheritdoc/>
        public static Matrix operator *(Matrix left, Storage2D<int> right) => Mul(left, right);
        /// <inheritdoc/>
        public static Matrix operator *(Matrix left, Matrix right) => Mul(left, right);
        /// <inheritdoc/>
        public static Matrix operator *(Matrix left, int right) => Mul(left, right);
        /// <inheritdoc/>
        public static Matrix operator *(int left, Matrix right) => Mul(right, left);
        #region Bitwise and Logical Operators
        /// <inheritdoc/>
        public static Bool.Matrix operator >(Matrix left, Storage2D<int> right) => Greater(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator >(Storage2D<int> left, Matrix right) => Greater(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator >(Matrix left, Matrix right) => Greater(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator <(Matrix left, Storage2D<int> right) => Smaller(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator <(Storage2D<int> left, Matrix right) => Smaller(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator <(Matrix left, Matrix right) => Smaller(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator ==(Matrix left, Storage2D<int> right) => Equals(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator ==(Storage2D<int> left, Matrix right) => Equals(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator ==(Matrix left, Matrix right) => Equals(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator !=(Matrix left, Storage2D<int> right) => NotEquals(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator !=(Storage2D<int> left, Matrix right) => NotEquals(left, right);
        /// <inheritdoc/>
        public static Bool.Matrix operator !=(Matrix left, Matrix right) => NotEquals(left, right);
        #endregion
        #endregion
        /// <summary>
        /// Parses the string into a Matrix.
        /// </summary>
        /// <param name="str">The string to parse.</param>
        /// <returns>A Matrix object on success</returns>
        /// <exception cref="FormatException">
        /// <para>The rows and columns cannot be inferred automatically</para>
        /// .
        /// <para>Create rows with ';' seperator and cols with '|' seperator. And create explicit matrices with AxB, where A is the number of rows and B is the number of columns.</para>
        /// </exception>
        /// <exception cref="System.OverflowException">String number falls out of range</exception>
        /// <exception cref="System.InvalidCastException">Conversion from string to Int32 failed</exception>
        public static Matrix Parse(string str) => (Matrix)new MatrixTypeConverter().ConvertFromString(str);

        /// <inheritdoc/>
        public override object Clone() => new Matrix(this);
    }
    /// <summary>
    /// TypeConverter for the Storage2D.Integer.Matrix
    /// </summary>
    public class MatrixTypeConverter : galverex.Storage2D.MatrixTypeConverter<int, Storage2D.Integer.Matrix>
    {
        /// <inheritdoc/>
        public MatrixTypeConverter() : base("[+-]?\\d+", galverex.TypeConverters.TypeConverter.NamingConvention.FullName) { }
        /// <summary>
        /// An iterator that returns the items parsed.
        /// </summary>
        /// <param name="item">The string item to parse</param>
        /// <returns>Resulting sequence</returns>
        /// <exception cref="System.OverflowException">String number falls out of range</exception>
        /// <exception cref="InvalidCastException">Conversion from string to Int32 failed</exception>
        protected override IEnumerable<int> ParseItem(string item)
        {
            // An item containing ':' is read as a range and expands to several values. Any other
            // item gives exactly one value.
            if (item.Contains(":"))
                foreach (int r in Maths.Integer.Range.Parse(item)) yield return r;
            else
            {
                // int.Parse throws OverflowException for values outside the Int32 range, and
                // FormatException for text that is not a whole number.
                int t = int.Parse(item);
                yield return t;
            }
        }
    }
}
