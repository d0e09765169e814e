/*
 * Byte matrix that adds element-wise and scalar arithmetic, negation, matrix product and
 * element-wise comparison operators on top of the generic two-dimensional storage. Each private
 * helper checks dimensions where two operands are involved, fills a new flat array, and wraps that
 * array in a new matrix through the constructor that takes a byte array without copying it. The
 * flat array is laid out column by column: element (i, j) sits at i + j * rows. Each helper picks
 * one of three fill strategies: a plain double loop for small inputs, a Parallel.For over columns
 * when there are at least as many columns as rows, or a Parallel.For over rows otherwise. Byte
 * results wrap modulo 256 instead of saturating.
 */
namespace galverex.Storage2D.Byte
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// two-dimensional byte matrix
    /// </summary>
    public class Matrix : Storage2D.Matrix<byte>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> class.
        /// </summary>
        /// <param name="rows">number of rows</param>
        /// <param name="cols">number of columns</param>
        /// <exception cref="ArgumentOutOfRangeException">dimension smaller than 1</exception>
        public Matrix(int rows, int cols)
            : base(rows, cols)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> class.
        /// </summary>
        /// <param name="rows">number of rows</param>
        /// <param name="cols">number of columns</param>
        /// <param name="v">default value</param>
        /// <exception cref="ArgumentOutOfRangeException">dimension smaller than 1</exception>
        public Matrix(int rows, int cols, byte v)
            : base(rows, cols, v)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> class.
        /// </summary>
        /// <param name="rows">number of rows</param>
        /// <param name="cols">number of columns</param>
        /// <param name="v">values to fill the matrix</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the amount of given data exceeds expected amount</exception>
        public Matrix(int rows, int cols, IEnumerable<byte> v)
            : base(rows, cols, v)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix" /> class.
        /// Creates a deep copy of given Matrix
        /// </summary>
        /// <param name="m">Matrix to clone</param>
        public Matrix(Matrix m)
            : base((Storage2D.Matrix<byte>)m)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix" /> class.
        /// Wraps a matrix around an existing byte array.
        ///
        /// Does NOT copy the array, but uses it internally!
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="cols"></param>
        /// <param name="data"></param>
        public Matrix(int rows, int cols, byte[] data)
            : base(rows, cols, data)
        {
        }
        #endregion

        #region ArithmeticOperations
        #region AddOperations
        /// <summary>
        /// Element-wise sum of two equally sized operands. Both are read only through their [row,
        /// col] indexers, so either may be any Storage2D&lt;byte&gt;, not just this class. Neither
        /// operand is changed.
        /// </summary>
        private static Matrix Add(Storage2D<byte> left, Storage2D<byte> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            // Rows are checked before columns, so a 2x3 plus 3x2 call reports the row mismatch
            // even though the columns differ too.
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            // The product is int, so very large dimensions can overflow before the array is
            // allocated.
            var size = rows * cols;
            var sum = new byte[size];
            // Small matrices are filled sequentially because task setup would cost more than the
            // work. The `_cpuCount <= 1` test is evaluated first, so the division is never reached
            // when `_cpuCount` is zero. Example: with a `_cpuCount` of 4 the threshold is 2500 / 4
            // = 625, so a 20x30 matrix (600 elements) is filled sequentially and a 25x25 matrix
            // (625 elements) is filled in parallel.
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                // The outer loop walks columns and ii is the start of column j in the flat array,
                // so writes run through the array in order.
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        // Adding two bytes yields an int. In the default unchecked context the
                        // cast keeps only the low 8 bits, so 200 + 100 = 300 becomes 44.
                        sum[i + ii] = (byte)(left[i, j] + right[i, j]);
                    }
                }
            } else if (cols >= rows) {
                // One task per column. Each task writes only the rows-long slice starting at i *
                // rows, so no two tasks touch the same element and no locking is needed. Here i is
                // the column and j the row, the reverse of the sequential branch.
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        sum[j + ii] = (byte)(left[j, i] + right[j, i]);
                    }
                });
            } else {
                // For tall matrices, one task per row. Row j owns the elements j, j + rows, j + 2
                // * rows and so on, which are disjoint from every other row's elements.
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        // Same column-major position as in the other branches: row j of column i
                        // sits at j + i * rows.
                        sum[j + (i * rows)] = (byte)(left[j, i] + right[j, i]);
                    }
                });
            }

            // The new matrix uses sum directly as its storage. Because the array is local, the
            // result is the only object holding it.
            return new Matrix(rows, cols, sum);
        }

        /// <summary>
        /// Adds the scalar v to every element. There is no dimension check, and the wrap-around
        /// works as in the matrix form, e.g. 250 + 10 gives 4.
        /// </summary>
        private static Matrix Add(Storage2D<byte> left, byte v)
        {
            var rows = left.Rows;
            var cols = left.Cols;

            var size = rows * cols;
            var sum = new byte[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        sum[i + ii] = (byte)(left[i, j] + v);
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        sum[j + ii] = (byte)(left[j, i] + v);
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        sum[j + (i * rows)] = (byte)(left[j, i] + v);
                    }
                });
            }

            return new Matrix(rows, cols, sum);
        }

        /// <summary>
        /// Right matrix addition operator
        /// </summary>
        public static Matrix operator +(Matrix left, Storage2D<byte> right)
        {
            // With a Matrix on the left, the right operand can be any Storage2D<byte>, and the
            // result is always a Byte.Matrix.
            return Add(left, right);
        }

        /// <summary>
        /// Left matrix addition operator
        /// </summary>
        public static Matrix operator +(Storage2D<byte> left, Matrix right)
        {
            // Mirror of the overload above, so a plain Storage2D<byte> may appear on the left.
            return Add(left, right);
        }

        /// <summary>
        /// This overload is needed because with two Matrix operands both mixed overloads apply
        /// equally well, and the call would otherwise be ambiguous.
        /// </summary>
        public static Matrix operator +(Matrix left, Matrix right)
        {
            return Add(left, right);
        }

        /// <summary>
        /// Right matrix addition operator
        /// </summary>
        public static Matrix operator +(Matrix left, byte right)
        {
            // Scalar addition for a matrix on the left.
            return Add(left, right);
        }

        /// <summary>
        /// Left matrix addition operator
        /// </summary>
        public static Matrix operator +(byte left, Matrix right)
        {
            // Addition is commutative, so the operands are swapped to reuse the matrix-plus-scalar
            // helper.
            return Add(right, left);
        }
        #endregion

        #region SubtractionOperators
        /// <summary>
        /// Element-wise difference, left minus right. It has the same dimension checks, thresholds
        /// and layout as Add.
        /// </summary>
        private static Matrix Sub(Storage2D<byte> left, Storage2D<byte> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size = rows * cols;
            var sum = new byte[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        // A negative int difference wraps when cast, e.g. 10 - 20 = -10 becomes
                        // 246.
                        sum[i + ii] = (byte)(left[i, j] - right[i, j]);
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        sum[j + ii] = (byte)(left[j, i] - right[j, i]);
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        sum[j + (i * rows)] = (byte)(left[j, i] - right[j, i]);
                    }
                });
            }

            return new Matrix(rows, cols, sum);
        }

        /// <summary>
        /// Subtracts v from every element, e.g. 3 - 5 gives 254.
        /// </summary>
        private static Matrix Sub(Storage2D<byte> left, byte v)
        {
            var rows = left.Rows;
            var cols = left.Cols;

            var size = rows * cols;
            var diff = new byte[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        diff[i + ii] = (byte)(left[i, j] - v);
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        diff[j + ii] = (byte)(left[j, i] - v);
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        diff[j + (i * rows)] = (byte)(left[j, i] - v);
                    }
                });
            }

            return new Matrix(rows, cols, diff);
        }

        /// <summary>
        /// Reversed scalar subtraction, v minus each element. Subtraction is not commutative, so
        /// this helper exists instead of swapping the operands.
        /// </summary>
        private static Matrix _sub(byte v, Storage2D<byte> right)
        {
            var rows = right.Rows;
            var cols = right.Cols;

            var size = rows * cols;
            var diff = new byte[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        // With v = 0 this gives the same result as negation: 0 - 1 gives 255.
                        diff[i + ii] = (byte)(v - right[i, j]);
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        diff[j + ii] = (byte)(v - right[j, i]);
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        diff[j + (i * rows)] = (byte)(v - right[j, i]);
                    }
                });
            }

            return new Matrix(rows, cols, diff);
        }

        /// <summary>
        /// Right matrix subtraction operator
        /// </summary>
        public static Matrix operator -(Matrix left, Storage2D<byte> right)
        {
            return Sub(left, right);
        }

        /// <summary>
        /// Left matrix subtraction operator
        /// </summary>
        public static Matrix operator -(Storage2D<byte> left, Matrix right)
        {
            return Sub(left, right);
        }

        public static Matrix operator -(Matrix left, Matrix right)
        {
            return Sub(left, right);
        }

        /// <summary>
        /// Right matrix subtraction operator
        /// </summary>
        public static Matrix operator -(Matrix left, byte right)
        {
            return Sub(left, right);
        }

        /// <summary>
        /// Left matrix subtraction operator
        /// </summary>
        public static Matrix operator -(byte left, Matrix right)
        {
            // Routed to the reversed helper so that 10 - m computes 10 - m[i, j] rather than m[i,
            // j] - 10.
            return _sub(left, right);
        }
        #endregion

        #region NegationOperator
        /// <summary>
        /// Negates matrix entries
        /// </summary>
        public static Matrix operator -(Matrix right)
        {
            // Element-wise negation modulo 256. No two-operand check applies.
            var rows = right.Rows;
            var cols = right.Cols;

            var size   = rows * cols;
            var neg    = new byte[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        // Unary minus promotes the byte to int, and the cast wraps the result: -5
                        // becomes 251, and 0 stays 0.
                        neg[i + ii] = (byte)-right[i, j];
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        neg[j + ii] = (byte)-right[j, i];
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        neg[j + (i * rows)] = (byte)-right[j, i];
                    }
                });
            }

            return new Matrix(rows, cols, neg);
        }
        #endregion

        #region MultiplicationOperators
        /// <summary>
        /// Matrix product of an lrows x lcols and an rrows x rcols operand, giving an lrows x rcols
        /// result. For example, 2x3 times 3x4 gives 2x4.
        /// </summary>
        private static Matrix _mul(Storage2D<byte> left, Storage2D<byte> right)
        {
            var lrows = left.Rows;
            var lcols = left.Cols;
            var rrows = right.Rows;
            var rcols = right.Cols;

            // Only the inner dimensions must match. The outer dimensions set the result shape.
            if (lcols != rrows) throw new ArgumentException("Inner matrix dimensions must agree");

            // The parallel threshold is based on the result size alone. The lcols multiplications
            // per entry are not counted, so a small result with a long inner dimension is still
            // computed sequentially.
            var size = lrows * rcols;
            var mul = new byte[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < rcols; j++) {
                    var ii = j * lrows;
                    for (int i = 0; i < lrows; i++) {
                        // Each dot product is accumulated in int and truncated to a byte only
                        // once, at the end. Truncation modulo 256 agrees with wrapped byte
                        // arithmetic, and int overflow wraps modulo 2^32 in the default unchecked
                        // context, so the low 8 bits are correct either way. Example: 20 * 20 + 1
                        // * 1 = 401 is stored as 145.
                        var sum = 0;
                        for (int k = 0; k < lcols; k++) {
                            sum += left[i, k] * right[k, j];
                        }

                        mul[ii + i] = (byte)sum;
                    }
                }
            } else if (rcols >= lrows) {
                // Parallel over result columns (i) when the result is at least as wide as it is
                // tall. Each task owns the column slice starting at i * lrows.
                Parallel.For(0, rcols, i => {
                    var ii = i * lrows;
                    for (int j = 0; j < lrows; j++) {
                        var sum = 0;
                        for (int k = 0; k < lcols; k++) {
                            sum += left[j, k] * right[k, i];
                        }

                        mul[ii + j] = (byte)sum;
                    }
                });
            } else {
                // Parallel over result rows for tall results. Each task computes one full row
                // across all rcols columns.
                Parallel.For(0, lrows, j => {
                    // Instead of multiplying, ii steps by lrows after each column, so mul[ii + j]
                    // lands on j + i * lrows, the same position as in the other branches.
                    var ii = 0;
                    for (int i = 0; i < rcols; i++) {
                        var sum = 0;
                        for (int k = 0; k < lcols; k++) {
                            sum += left[j, k] * right[k, i];
                        }

                        mul[ii + j] = (byte)sum;
                        ii += lrows;
                    }
                });
            }

            // The result takes its row count from left and its column count from right.
            return new Matrix(lrows, rcols, mul);
        }

        /// <summary>
        /// Scalar multiplication with no dimension check. The product wraps like the other
        /// operations.
        /// </summary>
        private static Matrix _mul(Storage2D<byte> left, byte v)
        {
            var rows = left.Rows;
            var cols = left.Cols;

            var size   = rows * cols;
            var mul = new byte[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        // Example: 20 * 20 = 400 is stored as 144.
                        mul[i + ii] = (byte)(left[i, j] * v);
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        mul[j + ii] = (byte)(left[j, i] * v);
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        mul[j + (i * rows)] = (byte)(left[j, i] * v);
                    }
                });
            }

            return new Matrix(rows, cols, mul);
        }

        /// <summary>
        /// Right matrix multiplication operator
        /// </summary>
        public static Matrix operator *(Storage2D<byte> left, Matrix right)
        {
            return _mul(left, right);
        }

        /// <summary>
        /// Left matrix multiplication operator
        /// </summary>
        public static Matrix operator *(Matrix left, Storage2D<byte> right)
        {
            return _mul(left, right);
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return _mul(left, right);
        }

        /// <summary>
        /// Right matrix multiplication operator
        /// </summary>
        public static Matrix operator *(Matrix left, byte right)
        {
            return _mul(left, right);
        }

        /// <summary>
        /// Left matrix multiplication operator
        /// </summary>
        public static Matrix operator *(byte left, Matrix right)
        {
            // Scalar multiplication is commutative, so the operands are swapped to reuse the same
            // helper.
            return _mul(right, left);
        }
        #endregion
        #endregion

        #region LogicalOperations
        /// <summary>
        /// Element-wise greater-than test that returns a Bool.Matrix of the same shape. Bytes are
        /// compared as unsigned values, so 200 &gt; 100 is true.
        /// </summary>
        private static Bool.Matrix _greater(Storage2D<byte> left, Storage2D<byte> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size   = rows * cols;
            var greater = new bool[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        greater[i + ii] = left[i, j] > right[i, j];
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        greater[j + ii] = left[j, i] > right[j, i];
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        greater[j + (i * rows)] = left[j, i] > right[j, i];
                    }
                });
            }

            // Casting to IEnumerable<bool> makes overload resolution bind to the Bool.Matrix
            // constructor that takes a sequence.
            return new Bool.Matrix(rows, cols, (IEnumerable<bool>)greater);
        }

        /// <summary>
        /// Greater-than relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator >(Matrix left, Storage2D<byte> right)
        {
            return _greater(left, right);
        }

        /// <summary>
        /// Greater-than relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator >(Storage2D<byte> left, Matrix right)
        {
            return _greater(left, right);
        }

        /// <summary>
        /// Greater-than relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator >(Matrix left, Matrix right)
        {
            return _greater(left, right);
        }

        /// <summary>
        /// Element-wise less-than test, otherwise identical to _greater.
        /// </summary>
        private static Bool.Matrix _smaller(Storage2D<byte> left, Storage2D<byte> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size    = rows * cols;
            var smaller = new bool[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        smaller[i + ii] = left[i, j] < right[i, j];
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        smaller[j + ii] = left[j, i] < right[j, i];
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        smaller[j + (i * rows)] = left[j, i] < right[j, i];
                    }
                });
            }

            return new Bool.Matrix(rows, cols, (IEnumerable<bool>)smaller);
        }

        /// <summary>
        /// Smaller-than relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Matrices must have same dimensionality.</exception>
        public static Bool.Matrix operator <(Matrix left, Storage2D<byte> right)
        {
            return _smaller(left, right);
        }

        /// <summary>
        /// Smaller-than relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator <(Storage2D<byte> left, Matrix right)
        {
            return _smaller(left, right);
        }

        /// <summary>
        /// Smaller-than relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static Bool.Matrix operator <(Matrix left, Matrix right)
        {
            return _smaller(left, right);
        }

        /// <summary>
        /// Element-wise equality. The result is a Bool.Matrix, not a single bool, so these == and
        /// != operators cannot be used directly in an if condition to compare whole matrices.
        /// </summary>
        private static Bool.Matrix _equals(Storage2D<byte> left, Storage2D<byte> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size  = rows * cols;
            var equals = new bool[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        equals[i + ii] = left[i, j] == right[i, j];
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        equals[j + ii] = left[j, i] == right[j, i];
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        equals[j + (i * rows)] = left[j, i] == right[j, i];
                    }
                });
            }

            return new Bool.Matrix(rows, cols, (IEnumerable<bool>)equals);
        }

        /// <summary>
        /// Equality relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator ==(Matrix left, Storage2D<byte> right)
        {
            return _equals(left, right);
        }

        /// <summary>
        /// Equality relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator ==(Storage2D<byte> left, Matrix right)
        {
            return _equals(left, right);
        }

        /// <summary>
        /// Equality relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator ==(Matrix left, Matrix right)
        {
            // Overload for two Matrix operands, needed for the same ambiguity reason as the
            // addition overload.
            return _equals(left, right);
        }

        /// <summary>
        /// Element-wise inequality. The local is named equals, but it holds true where the elements
        /// differ.
        /// </summary>
        private static Bool.Matrix _notequals(Storage2D<byte> left, Storage2D<byte> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size  = rows * cols;
            var equals = new bool[size];
            if (_cpuCount <= 1 || size < 2500 / _cpuCount) {
                for (int j = 0; j < cols; j++) {
                    var ii = j * rows;
                    for (int i = 0; i < rows; i++) {
                        equals[i + ii] = left[i, j] != right[i, j];
                    }
                }
            } else if (cols >= rows) {
                Parallel.For(0, cols, i => {
                    var ii = i * rows;
                    for (int j = 0; j < rows; j++) {
                        equals[j + ii] = left[j, i] != right[j, i];
                    }
                });
            } else {
                Parallel.For(0, rows, j => {
                    for (int i = 0; i < cols; i++) {
                        equals[j + (i * rows)] = left[j, i] != right[j, i];
                    }
                });
            }

            return new Bool.Matrix(rows, cols, (IEnumerable<bool>)equals);
        }

        /// <summary>
        /// Nonequality relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator !=(Matrix left, Storage2D<byte> right)
        {
            return _notequals(left, right);
        }

        /// <summary>
        /// Nonequality relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator !=(Storage2D<byte> left, Matrix right)
        {
            return _notequals(left, right);
        }

        /// <summary>
        /// Nonequality relational operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Bool.Matrix operator !=(Matrix left, Matrix right)
        {
            return _notequals(left, right);
        }
        #endregion

        #region Parsing
        /// <summary>
        /// Parses a string of ':' seperated byte values in square brackets: "[...]"
        /// </summary>
        /// <param name="str">string to be parsed</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException" />
        /// <exception cref="System.OverflowException" />
        public static Matrix Parse(string str)
        {
            // Parsing is delegated to the byte MatrixTypeConverter, whose result is cast to
            // Matrix. Parsing failures surface from that converter.
            return (Matrix) new MatrixTypeConverter().ConvertFromString(str);
        }
        #endregion

        #region Collections
        /// <summary>
        /// Creates a duplicate of the matrix
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Built with the copy constructor, so the clone is a Byte.Matrix rather than the base
            // generic type.
            return new Matrix(this);
        }
        #endregion
    }
}
