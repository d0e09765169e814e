/*
 * Provides double-precision matrix arithmetic on top of the generic Matrix<double> storage:
 * element-wise addition, subtraction, negation, scalar multiplication, comparison into boolean
 * matrices, the matrix product, integer powers and in-place inversion. Each helper fills a fresh
 * array in column-major order, with element (r, c) at index r + c * rows, and wraps it in a new
 * matrix, so its operands are left unchanged. The same size test on the inherited _cpuCount picks
 * between a plain loop and Parallel.For over the larger dimension. Inversion copies the matrix,
 * LU-factors the copy with scaled partial pivoting, and solves for one unit column at a time to
 * write the inverse back into the original. Negative powers go through that same inversion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using galverex.Storage2D.Bool;

namespace galverex.Storage2D.Double
{
    public class Matrix : Matrix<double>
    {
        public Matrix() : base() { }
        public Matrix(int rows, int cols) : base(rows, cols) { }
        public Matrix(int rows, int cols, double v) : base(rows, cols, v) { }
        public Matrix(int rows, int cols, IEnumerable<double> v) : base(rows, cols, v) { }
        public Matrix(int rows, int cols, double[] v) : base(rows, cols, v) { }
        /// <summary>
        /// Copy constructor, used by Clone and by Invert to get a scratch copy that the LU
        /// factorisation can overwrite.
        /// </summary>
        public Matrix(Matrix m) : base(m) { }

        // ------------------ operators ------------------------
        private static Matrix _add(Storage2D<double> left, Storage2D<double> right)
        {
            // Element-wise sum of two equally shaped storages. The result takes its shape from
            // left, and the checks below require right to match it exactly.
            var rows = left.Rows;
            var cols = left.Cols;
            // Rows are checked before columns, so a 2x3 plus 3x2 reports the row mismatch.
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var n = rows * cols;
            var sum = new double[n];

            // Small results run on one thread. With 4 CPUs the limit is 2500 / 4 = 625, so a 20x30
            // (600 elements) stays sequential while a 25x25 (625) goes parallel. The division is
            // integer division, so 3 CPUs give 833.
            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    // cR is the start of column c in the column-major result, so the inner loop
                    // writes one contiguous column.
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) sum[r + cR] = left[r, c] + right[r, c];
                }
            }
            else if (cols >= rows)
            {
                // The work is split across the larger dimension so there are more iterations to
                // spread out. Each iteration writes only its own column's slots, so the threads
                // never touch the same array element and need no locking.
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) sum[r + iR] = left[r, i] + right[r, i];
                });
            }
            else
            {
                // When there are more rows than columns, each iteration owns one row and steps
                // through the array with stride rows. For a 1000x3 matrix, row j fills indices j,
                // j + 1000 and j + 2000.
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) sum[j + c * rows] = left[j, c] + right[j, c];
                });
            }
            return new Matrix(rows, cols, sum);
        }
        /// <summary>
        /// Adds the scalar v to every element, using the same layout and threading choice as the
        /// matrix sum. The + overload with the scalar on the left also lands here.
        /// </summary>
        private static Matrix _add(Storage2D<double> left, double v)
        {
            var rows = left.Rows;
            var cols = left.Cols;

            var n = rows * cols;
            var sum = new double[n];

            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) sum[r + cR] = left[r, c] + v;
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) sum[r + iR] = left[r, i] + v;
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) sum[j + c * rows] = left[j, c] + v;
                });
            }
            return new Matrix(rows, cols, sum);
        }

        /// <summary>
        /// Element-wise left minus right, with the same shape rules and threading as _add.
        /// </summary>
        private static Matrix _sub(Storage2D<double> left, Storage2D<double> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var n = rows * cols;
            var sum = new double[n];

            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) sum[r + cR] = left[r, c] - right[r, c];
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) sum[r + iR] = left[r, i] - right[r, i];
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) sum[j + c * rows] = left[j, c] - right[j, c];
                });
            }
            return new Matrix(rows, cols, sum);
        }
        /// <summary>
        /// Subtracts the scalar from every element (matrix - v).
        /// </summary>
        private static Matrix _sub(Storage2D<double> left, double v)
        {
            var rows = left.Rows;
            var cols = left.Cols;

            var n = rows * cols;
            var diff = new double[n];

            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) diff[r + cR] = left[r, c] - v;
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) diff[r + iR] = left[r, i] - v;
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) diff[j + c * rows] = left[j, c] - v;
                });
            }
            return new Matrix(rows, cols, diff);
        }
        /// <summary>
        /// Scalar on the left (v - matrix). Subtraction does not commute, so this needs its own
        /// helper instead of swapping the arguments as the + and * overloads do.
        /// </summary>
        private static Matrix _sub(double v, Storage2D<double> right)
        {
            var rows = right.Rows;
            var cols = right.Cols;

            var n = rows * cols;
            var diff = new double[n];

            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) diff[r + cR] = v - right[r, c];
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) diff[r + iR] = v - right[r, i];
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) diff[j + c * rows] = v - right[j, c];
                });
            }
            return new Matrix(rows, cols, diff);
        }

        /// <summary>
        /// Standard matrix product. Each result cell is the dot product of a row of left and a
        /// column of right, computed directly with no blocking.
        /// </summary>
        private static Matrix _mul(Storage2D<double> left, Storage2D<double> right)
        {
            var lrows = left.Rows;
            var lcols = left.Cols;
            var rrows = right.Rows;
            var rcols = right.Cols;
            // Only the inner dimensions must agree. A 2x3 times a 3x4 is allowed, while a 2x3
            // times a 2x3 throws.
            if (lcols != rrows) throw new ArgumentException("Inner matrix dimensions must agree");

            // The result is lrows x rcols. For the 2x3 by 3x4 example that is 2x4, so n = 8 cells.
            var n = lrows * rcols;
            var mul = new double[n];

            // The threshold counts output cells, not multiply-adds. A 10x1000 times a 1000x10
            // yields 100 cells and so stays sequential despite its 100,000 products.
            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < rcols; c++)
                {
                    var cL = c * lrows;
                    for (var r = 0; r < lrows; r++)
                    {
                        var sum = 0d;
                        // sum starts at zero on every cell, so a zero inner dimension gives an
                        // all-zero result.
                        for (var i = 0; i < lcols; i++) sum += left[r, i] * right[i, c];
                        mul[cL + r] = sum;
                    }
                }
            }
            else if (rcols >= lrows)
            {
                // Column-parallel case. Each task owns one output column, the block starting at cL
                // = c * lrows.
                Parallel.For(0, rcols, c =>
                {
                    var cL = c * lrows;
                    for (var r = 0; r < lrows; r++)
                    {
                        var sum = 0d;
                        for (var i = 0; i < lcols; i++) sum += left[r, i] * right[i, c];
                        mul[cL + r] = sum;
                    }
                });
            }
            else
            {
                // Row-parallel case for tall results. Each task owns one output row.
                Parallel.For(0, lrows, r =>
                {
                    // cL is the column offset within the output. It starts at 0 and grows by lrows
                    // per column, which equals c * lrows without a multiply.
                    var cL = 0;
                    for (var c = 0; c < rcols; c++)
                    {
                        var sum = 0d;
                        for (var i = 0; i < lcols; i++) sum += left[r, i] * right[i, c];
                        mul[cL + r] = sum;
                        cL += lrows;
                    }
                });
            }

            return new Matrix(lrows, rcols, mul);
        }
        /// <summary>
        /// Multiplies every element by the scalar. The operator with the scalar first swaps its
        /// arguments and lands here too.
        /// </summary>
        private static Matrix _mul(Storage2D<double> left, double v)
        {
            var rows = left.Rows;
            var cols = left.Cols;

            var n = rows * cols;
            var mul = new double[n];

            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) mul[r + cR] = left[r, c] * v;
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) mul[r + iR] = left[r, i] * v;
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) mul[j + c * rows] = left[j, c] * v;
                });
            }
            return new Matrix(rows, cols, mul);
        }

        /// <summary>
        /// Element-wise left &gt; right into a boolean matrix of the same shape. Any comparison
        /// with NaN gives false.
        /// </summary>
        private static Storage2D.Bool.Matrix _greater(Storage2D<double> left, Storage2D<double> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var n = rows * cols;
            var greater = new bool[n];

            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) greater[r + cR] = left[r, c] > right[r, c];
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) greater[r + iR] = left[r, i] > right[r, i];
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) greater[j + c * rows] = left[j, c] > right[j, c];
                });
            }
            return new Storage2D.Bool.Matrix(rows, cols, greater);
        }
        /// <summary>
        /// Element-wise left &lt; right into a boolean matrix. It is built like _greater, and NaN
        /// again gives false.
        /// </summary>
        private static Storage2D.Bool.Matrix _smaller(Storage2D<double> left, Storage2D<double> right)
        {
            var rows = left.Rows;
            var cols = left.Cols;
            if (rows != right.Rows) throw new ArgumentException("Matrix Dimensions must agree: Rows");
            if (cols != right.Cols) throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var n = rows * cols;
            var smaller = new bool[n];

            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) smaller[r + cR] = left[r, c] < right[r, c];
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) smaller[r + iR] = left[r, i] < right[r, i];
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) smaller[j + c * rows] = left[j, c] < right[j, c];
                });
            }
            return new Storage2D.Bool.Matrix(rows, cols, smaller);
        }

        /// <summary>
        /// The comparison and arithmetic operators come in mixed overloads, so a Matrix can be
        /// paired with any Storage2D&lt;double&gt; on either side. Each overload forwards to the
        /// shared helpers above.
        /// </summary>
        public static Storage2D.Bool.Matrix operator >(Matrix left, Storage2D<double> right) =>
            _greater(left, right);

        public static Storage2D.Bool.Matrix operator >(Storage2D<double> left, Matrix right) =>
            _greater(left, right);

        public static Storage2D.Bool.Matrix operator >(Matrix left, Matrix right) => _greater(left, right);

        public static Storage2D.Bool.Matrix operator <(Matrix left, Storage2D<double> right) =>
            _smaller(left, right);

        public static Storage2D.Bool.Matrix operator <(Storage2D<double> left, Matrix right) =>
            _smaller(left, right);

        public static Storage2D.Bool.Matrix operator <(Matrix left, Matrix right) => _smaller(left, right);

        public static Matrix operator +(Matrix left, Storage2D<double> right) => _add(left, right);

        public static Matrix operator +(Storage2D<double> left, Matrix right) => _add(left, right);

        public static Matrix operator +(Matrix left, Matrix right) => _add(left, right);

        public static Matrix operator +(Matrix left, double right) => _add(left, right);

        /// <summary>
        /// Addition commutes, so the scalar-first form just reorders the arguments for the
        /// matrix-first helper.
        /// </summary>
        public static Matrix operator +(double left, Matrix right) => _add(right, left);

        public static Matrix operator -(Matrix left, Storage2D<double> right) => _sub(left, right);

        public static Matrix operator -(Storage2D<double> left, Matrix right) => _sub(left, right);

        public static Matrix operator -(Matrix left, Matrix right) => _sub(left, right);

        public static Matrix operator -(Matrix left, double right) => _sub(left, right);

        /// <summary>
        /// Keeps the scalar first so the result is v - element, not element - v.
        /// </summary>
        public static Matrix operator -(double left, Matrix right) => _sub(left, right);

        /// <summary>
        /// Unary minus builds a new negated matrix with the same threading rules. The operand is
        /// not changed.
        /// </summary>
        public static Matrix operator -(Matrix right)
        {
            var rows = right.Rows;
            var cols = right.Cols;

            var n = rows * cols;
            var neg = new double[n];

            if (_cpuCount <= 1 || n < 2500 / _cpuCount)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cR = c * rows;
                    for (var r = 0; r < rows; r++) neg[r + cR] = -right[r, c];
                }
            }
            else if (cols >= rows)
            {
                Parallel.For(0, cols, i =>
                {
                    var iR = i * rows;
                    for (var r = 0; r < rows; r++) neg[r + iR] = -right[r, i];
                });
            }
            else
            {
                Parallel.For(0, rows, j =>
                {
                    for (var c = 0; c < cols; c++) neg[j + c * rows] = -right[j, c];
                });
            }
            return new Matrix(rows, cols, neg);
        }

        public static Matrix operator *(Storage2D<double> left, Matrix right) => _mul(left, right);

        public static Matrix operator *(Matrix left, Storage2D<double> right) => _mul(left, right);

        public static Matrix operator *(Matrix left, Matrix right) => _mul(left, right);

        public static Matrix operator *(Matrix left, double right) => _mul(left, right);

        /// <summary>
        /// Multiplying by a scalar commutes, so the arguments are swapped to reuse the matrix-first
        /// helper.
        /// </summary>
        public static Matrix operator *(double left, Matrix right) => _mul(right, left);

        /// <summary>
        /// Integer power of a square matrix by repeated multiplication, starting from the identity.
        /// A^3 takes three products, I*A*A*A. A negative power raises to the absolute value and
        /// then inverts, so A^-2 = (A*A)^-1.
        /// </summary>
        public static Matrix operator ^(Matrix left, int pow)
        {
            if (left.Rows != left.Cols) throw new ArgumentException("Matrix must be square");
            var n = left.Rows;
            var res = new Matrix(n, n);
            // The new matrix is only given ones on the diagonal, so it forms the identity if the
            // other elements start at zero.
            for (var i = 0; i < n; i++) res[i, i] = 1;
            if (pow < 0)
            {
                pow = -pow;
                // Each *= allocates a new matrix, so the cost grows linearly with pow rather than
                // by squaring.
                for (var i = 0; i < pow; i++) res *= left;
                // Inverting the power in place throws if it is singular, for example when A itself
                // is singular.
                res.Invert();
            }
            else
            {
                // A zero power returns the identity for any square matrix, including a singular
                // one.
                if (pow == 0) return res;
                for (var i = 0; i < pow; i++) res *= left;
            }
            return res;
        }

        /// <summary>
        ///     Parses a string and returns a matrix.
        /// </summary>
        /// <param name="str">containing matrix rows</param>
        /// <returns>A converted matrix</returns>
        public new static Matrix Parse(string str) => (Matrix)new MatrixTypeConverter().ConvertFromString(str);

        /// <summary>
        /// a is factored in place, so the caller must pass a copy. tmp1Size receives the pivot
        /// rows, and its length gives the order n. tmp2Size first holds row scale factors and is
        /// then reused as the right-hand side for each column. It returns false if the
        /// factorisation finds the matrix singular, before anything is written to aI.
        /// </summary>
        private static bool InvertMatrix(Storage2D<double> a, Storage2D<double> aI, int[] tmp1Size, double[] tmp2Size)
        {
            var n = tmp1Size.Length;
            if (LUFactorLinearSystem(a, tmp1Size, tmp2Size) == 0)
                //Is Singular
                return false;
            // The threshold here uses n * n cells, matching the size of the inverse.
            if (_cpuCount <= 1 || n * n < 2500 / _cpuCount)
                for (var i = 0; i < n; i++)
                {
                    //Init X with unit matrix
                    for (var j = 0; j < n; j++) tmp2Size[j] = 0;
                    // Column i of the inverse solves A x = e_i, where e_i has a single 1 at
                    // position i. The sequential path zeroes and reuses one shared buffer, which
                    // is fine because only one solve runs at a time.
                    tmp2Size[i] = 1;
                    LUSolveLinearSystem(a, tmp1Size, tmp2Size);
                    //Write result in Inverted Matrix
                    for (var j = 0; j < n; j++) aI[j, i] = tmp2Size[j];
                }
            else
                Parallel.For(0, n, i =>
                    {
                        // Parallel solves cannot share a buffer, so each iteration allocates its
                        // own. A new array is already all zeros, so only the 1 is set. The
                        // factored a and pivot array are only read during solving, so sharing them
                        // is fine.
                        var tmp = new double[n];
                        tmp[i] = 1;
                        LUSolveLinearSystem(a, tmp1Size, tmp);
                        //Write result in Inverted Matrix
                        for (var j = 0; j < n; j++) aI[j, i] = tmp[j];
                    }
                );
            return true;
        }

        /// <summary>
        /// Crout LU factorisation with scaled partial pivoting. Afterwards a holds U on and above
        /// the diagonal and L below it, with L's unit diagonal not stored. index[j] records which
        /// row was swapped into row j. It returns 0 for a singular matrix and 1 on success.
        /// </summary>
        private static int LUFactorLinearSystem(Storage2D<double> a, int[] index, double[] tmpSize)
        {
            int i, j, k, m = 0;
            double ap;
            var n = index.Length;
            // Each row's scale factor is 1 / (largest absolute entry), so pivots are compared
            // relative to their row's size. A row of all zeros returns 0 (singular) straight away.
            for (i = 0; i < n; i++)
            {
                ap = 0;
                for (j = 0; j < n; j++)
                    if (Math.Abs(a[i, j]) > ap)
                        ap = Math.Abs(a[i, j]);
                if (ap == 0) return 0;
                tmpSize[i] = 1.0 / ap;
            }

            for (j = 0; j < n; j++)
            {
                // Computes the U entries above the diagonal in column j, using the values already
                // finished in earlier columns.
                for (i = 0; i < j; i++)
                {
                    var sum = a[i, j];
                    for (k = 0; k < i; k++) sum -= a[i, k] * a[k, j];
                    a[i, j] = sum;
                }

                ap = 0;
                // Computes the diagonal and below-diagonal entries and chooses as pivot the row
                // with the largest scaled magnitude. With rows [1, 1000] and [2, 1], the scales
                // are 1/1000 and 1/2, so column 0 compares 0.001 with 1 and picks the second row.
                for (i = j; i < n; i++)
                {
                    var sum = a[i, j];
                    for (k = 0; k < j; k++) sum -= a[i, k] * a[k, j];
                    a[i, j] = sum;
                    double dum;
                    // Using >= means ties go to the lower row. Since ap starts at 0, m is always
                    // set to some row at or below j.
                    if ((dum = tmpSize[i] * Math.Abs(sum)) >= ap)
                    {
                        ap = dum;
                        m = i;
                    }
                }

                // Swaps the whole row, including the L part already stored, and carries the scale
                // factor along. The scale of row j does not need saving because row j is never
                // compared again.
                if (j != m)
                {
                    for (k = 0; k < n; k++)
                    {
                        var dum = a[m, k];
                        a[m, k] = a[j, k];
                        a[j, k] = dum;
                    }

                    tmpSize[m] = tmpSize[j];
                }

                // The recorded pivot row lets the solver repeat the same swaps on each right-hand
                // side.
                index[j] = m;
                // A pivot this close to zero is treated as singular rather than risking a huge or
                // infinite quotient.
                if (Math.Abs(a[j, j]) <= 1e-20) return 0;
                // Divides the entries below the pivot by it to form L. The last column has no
                // entries below its diagonal.
                if (j != n - 1)
                {
                    var dum = 1 / a[j, j];
                    for (i = j + 1; i < n; i++) a[i, j] *= dum;
                }
            }

            return 1;
        }

        /// <summary>
        /// Solves the factored system for one right-hand side, overwriting x with the solution. A
        /// forward pass through L, applying the recorded row swaps, is followed by a back pass
        /// through U.
        /// </summary>
        private static void LUSolveLinearSystem(Storage2D<double> a, int[] index, double[] x)
        {
            int k = -1, i, j;
            var n = index.Length;
            for (i = 0; i < n; i++)
            {
                // Each step first swaps entry i with its pivot row, in the same order the
                // factorisation swapped rows.
                j = index[i];
                var sum = x[j];
                x[j] = x[i];
                // k marks the first nonzero entry met. Before it every earlier entry is zero, so
                // the L terms are skipped, which saves work for sparse right-hand sides such as
                // unit columns.
                if (k >= 0)
                    for (var l = k; l <= (i - 1); l++)
                        sum -= a[i, l] * x[l];
                else if (sum != 0) k = i;
                x[i] = sum;
            }

            // Back substitution from the last row upward. It divides by the U diagonal, which the
            // factorisation has already checked against 1e-20.
            for (i = n - 1; i >= 0; i--)
            {
                var sum = x[i];
                for (j = i + 1; j < n; j++) sum -= a[i, j] * x[j];
                x[i] = sum / a[i, i];
            }
        }

        /// <summary>
        /// Replaces this matrix with its inverse. A copy is factored so the original values survive
        /// until the result is written.
        /// </summary>
        public void Invert()
        {
            if (Rows != Cols) throw new Exception("Matrix must be square");
            var n = Rows;
            var matrixIndex = new int[n];
            var tmp2Vec = new double[n];
            // If the matrix is singular the factorisation fails before anything is written, so
            // this matrix is left as it was when the exception is thrown.
            if (!InvertMatrix(new Matrix(this), this, matrixIndex, tmp2Vec))
                throw new SystemException("Matrix is singular to working precision");
        }

        /// <summary>
        /// Clone goes through the copy constructor.
        /// </summary>
        public override object Clone() => new Matrix(this);

        /// <summary>
        /// Converts a single-row or single-column matrix to a Vector, passing the matrix's layout
        /// (Stride, Offset, StepSize) and RawData to Vector.Create.
        /// </summary>
        public static explicit operator Vector(Matrix m)
        {
            // Only shapes with one row or one column are accepted. A 1x1 matrix passes, and a 2x3
            // throws.
            if (m.Rows != 1 && m.Cols != 1)
                throw new System.ArgumentException("The given matrix is no vector");

            var v = new Vector();
            v.Create(m.Rows, m.Cols, m.Stride, m.Offset, m.StepSize, m.RawData);
            return v;
        }
    }
}
