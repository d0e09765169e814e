/*
 * Static helpers that take MatrixF/MatrixD and VectorF/VectorD values and return their results as
 * matrices and vectors. They cover column-wise reductions, element-wise math and rounding,
 * convolution, inversion and least squares, statistics, a discrete cosine transform and random
 * matrices. max, min, dist, sum, prod, mean, var and std first test whether the runtime type is
 * exactly the vector type: if so they collapse every element into a one-element vector, otherwise
 * they reduce each column down its rows and call Transpose on the result. Several methods build on
 * others: var calls mean, std calls var, linReg calls Transpose and Inv, the separable conv2 calls
 * conv, dct2 and idct2 call dctTransform, and randc and randcd start from rand and randd. The only
 * state shared across calls is the static _random generator.
 */
using System;

namespace galverex.Matrices
{
    public static class MathFunc
    {
        /// <summary>
        /// Shared generator read by rand, randd and randnd(int, int), and through them by randc and
        /// randcd; randn(int, int) makes its own Random instead.
        /// </summary>
        private static readonly Random _random = new Random();

        //------------------
        // Single precision
        //------------------
        public static VectorF max(MatrixF m)
        {
            // Column-wise maximum. GetType().Equals compares the exact runtime type, so only a
            // plain VectorF takes this whole-vector branch and a type derived from VectorF would
            // take the column path. The branch seeds tmp with m[0] and scans from index 1, so the
            // vector needs at least one element. A NaN is kept only when it sits at index 0,
            // because every comparison with NaN is false.
            if (m.GetType().Equals(typeof(VectorF)))
            {
                VectorF result = new VectorF(1);
                float tmp = m[0];
                var cnt = m.NumElements;
                for (int i = 1; i < cnt; ++i)
                {
                    if (tmp < m[i])
                        tmp = m[i];
                }
                result[0] = tmp;
                return result;
            }
            // For a matrix each column is scanned down its rows on its own: [[1, 5], [3, 2]] gives
            // max(1, 3) = 3 for column 0 and max(5, 2) = 5 for column 1. Row 0 seeds each column,
            // so at least one row is needed.
            int rows = m.Rows;
            int cols = m.Cols;

            VectorF resultm = new VectorF(cols);

            for (int i = 0; i < cols; ++i)
            {
                float tmp = m[0, i];
                for (int j = 1; j < rows; ++j)
                {
                    if (tmp < m[j, i])
                        tmp = m[j, i];
                }
                resultm[i] = tmp;
            }
            // Transpose is called on the filled per-column vector before it is returned; the
            // one-element vector branch above returns without this call.
            resultm.Transpose();
            return resultm;
        }

        public static VectorF min(MatrixF m)
        {
            // Mirror of max with the comparison reversed: same exact-type test, same need for at
            // least one element, and the same NaN rule, where only a NaN in the first position
            // survives.
            if (m.GetType().Equals(typeof(VectorF)))
            {
                VectorF result = new VectorF(1);
                float tmp = m[0];
                var cnt = m.NumElements;
                for (int i = 1; i < cnt; ++i)
                {
                    if (tmp > m[i])
                        tmp = m[i];
                }
                result[0] = tmp;
                return result;
            }
            int rows = m.Rows;
            int cols = m.Cols;

            VectorF resultm = new VectorF(cols);

            // Column minima: [[1, 5], [3, 2]] gives 1 and 2.
            for (int i = 0; i < cols; ++i)
            {
                float tmp = m[0, i];
                for (int j = 1; j < rows; ++j)
                {
                    if (tmp > m[j, i])
                        tmp = m[j, i];
                }
                resultm[i] = tmp;
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Element-wise absolute value written into a new rows-by-cols MatrixF; NaN stays NaN and
        /// -0 becomes 0.
        /// </summary>
        public static MatrixF abs(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;

            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Abs(m[i, j]);
                }
            }
            return result;
        }

        /// <summary>
        /// Euclidean length, either of the whole exact VectorF or of each column. The squares are
        /// summed in float, so [3, 4] gives sqrt(9 + 16) = 5, while entries above about 1.8e19
        /// overflow the float sum to +Infinity before the square root.
        /// </summary>
        public static VectorF dist(MatrixF m)
        {
            if (m.GetType().Equals(typeof(VectorF)))
            {
                VectorF result = new VectorF(1);
                float sumSq = 0;
                var cnt = m.NumElements;
                for (int i = 0; i < cnt; ++i)
                    sumSq += m[i] * m[i];
                result[0] = (float)Math.Sqrt(sumSq);
                return result;
            }

            int rows = m.Rows;
            int cols = m.Cols;

            VectorF resultm = new VectorF(cols);
            for (int i = 0; i < cols; ++i)
            {
                float sumSq = 0;
                for (int j = 0; j < rows; ++j)
                    sumSq += m[j, i] * m[j, i];
                resultm[i] = (float)Math.Sqrt(sumSq);
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Plain running sum in index order. An exact VectorF with no elements gives 0 because the
        /// accumulator starts at zero; column-wise, [[1, 2], [3, 4]] gives 4 and 6.
        /// </summary>
        public static VectorF sum(MatrixF m)
        {
            if (m.GetType().Equals(typeof(VectorF)))
            {
                VectorF result = new VectorF(1);
                var sum = 0.0F;
                var cnt = m.NumElements;
                for (int i = 0; i < cnt; ++i)
                    sum += m[i];
                result[0] = sum;
                return result;
            }

            int rows = m.Rows;
            int cols = m.Cols;

            VectorF resultm = new VectorF(cols);
            for (int i = 0; i < cols; ++i)
            {
                float sum = 0;
                for (int j = 0; j < rows; ++j)
                    sum += m[j, i];
                resultm[i] = sum;
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Products start from the first element instead of from 1, so the vector needs at least
        /// one element and the matrix at least one row; [[2, 3], [4, 5]] gives 8 and 15
        /// column-wise.
        /// </summary>
        public static VectorF prod(MatrixF m)
        {
            if (m.GetType().Equals(typeof(VectorF)))
            {
                VectorF result = new VectorF(1);
                float prod = m[0];
                var cnt = m.NumElements;
                for (int i = 1; i < cnt; ++i)
                    prod *= m[i];
                result[0] = prod;
                return result;
            }
            int rows = m.Rows;
            int cols = m.Cols;

            VectorF resultm = new VectorF(cols);
            for (int i = 0; i < cols; ++i)
            {
                float prod = m[0, i];
                for (int j = 1; j < rows; ++j)
                    prod *= m[j, i];
                resultm[i] = prod;
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Element-wise product; the shapes must match exactly, and a row or column vector is not
        /// stretched to fit a larger matrix.
        /// </summary>
        public static MatrixF MulEW(MatrixF m1, MatrixF m2)
        {
            int rows = m1.Rows;
            int cols = m1.Cols;

            if (rows != m2.Rows || cols != m2.Cols)
                throw new System.ArgumentException("M1 and M2 must have the same dimensions.");

            MatrixF result = new MatrixF(rows, cols);
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                    result[i, j] = m1[i, j] * m2[i, j];
            }
            return result;
        }

        /// <summary>
        /// Element-wise quotient with the same shape rule. Division follows IEEE float rules, so x
        /// / 0 gives ±Infinity and 0 / 0 gives NaN instead of throwing.
        /// </summary>
        public static MatrixF DivEW(MatrixF m1, MatrixF m2)
        {
            int rows = m1.Rows;
            int cols = m1.Cols;

            if (rows != m2.Rows || cols != m2.Cols)
                throw new System.ArgumentException("M1 and M2 must have the same dimensions.");

            MatrixF result = new MatrixF(rows, cols);
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                    result[i, j] = m1[i, j] / m2[i, j];
            }
            return result;
        }

        /// <summary>
        /// Applies the instance Transpose to m.Clone() and returns that clone, instead of calling
        /// Transpose on m.
        /// </summary>
        public static MatrixF Transpose(MatrixF m)
        {
            MatrixF result = m.Clone();
            result.Transpose();
            return result;
        }

        /// <summary>
        /// Copies element by element through the single-index indexer on both sides, so the element
        /// order in the result is the order that indexer uses. The count must stay the same: a 2x3
        /// input may become 3x2 or 1x6, but asking for 4x2 throws.
        /// </summary>
        public static MatrixF Reshape(MatrixF m, int z, int s)
        {
            var n = m.Rows * m.Cols;
            if (z * s != n)
                throw new System.ArgumentException("The number of elements must not change");

            MatrixF result = new MatrixF(z, s);
            for (int i = 0; i < n; ++i)
                result[i] = m[i];
            return result;
        }

        /// <summary>
        /// The square check comes first, then the instance Inv runs on a clone. Its bool result
        /// decides the outcome: true returns the clone, false becomes an ArgumentException, so the
        /// caller never receives the clone after a failed inversion.
        /// </summary>
        public static MatrixF Inv(MatrixF m)
        {
            if (m.Rows != m.Cols)
                throw new System.ArgumentException("MatrixF must be square");

            MatrixF result = m.Clone();
            if (result.Inv() == true)
                return result;
            throw new System.ArgumentException("Matrix is singular to working precision");
        }

        /// <summary>
        /// Running sum down each column: row 0 is copied, then each later row adds the result's own
        /// row above it, so a column 1, 2, 3 becomes 1, 3, 6. Because it reads result[i - 1, j],
        /// the rows have to be filled top to bottom, and at least one row is required for the first
        /// copy.
        /// </summary>
        public static MatrixF cumsum(MatrixF m)
        {
            // Distance = 1, along the first dim.
            int rows = m.Rows;
            int cols = m.Cols;

            MatrixF result = new MatrixF(rows, cols);
            for (int i = 0; i < cols; ++i)
                result[0, i] = m[0, i];
            for (int i = 1; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = result[i - 1, j] + m[i, j];
                }
            }
            return result;
        }

        public static MatrixF gradientX(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;

            MatrixF result = new MatrixF(rows, cols);

            // Boundary conditions
            for (int i = 0; i < rows; ++i)
            {
                // The one-sided edge differences read columns 1 and cols - 2, so at least two
                // columns are needed; with exactly two columns both edges get the same forward
                // difference and the interior loop does not run.
                result[i, 0] = m[i, 1] - m[i, 0];
                result[i, cols - 1] = m[i, cols - 1] - m[i, cols - 2];
            }
            // Inside matrix computed by central difference
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 1; j < cols - 1; ++j)
                {
                    // The bracketed sum collapses to m[i, j + 1] - m[i, j - 1], so this is half
                    // the span across the neighbours. A row 1, 4, 9, 16 gives edges 3 and 7 and
                    // interior values 0.5 * (9 - 1) = 4 and 0.5 * (16 - 4) = 6.
                    result[i, j] = 0.5F * (m[i, j + 1] - m[i, j] + (m[i, j] - m[i, j - 1]));
                }
            }
            return result;
        }

        /// <summary>
        /// Vertical counterpart of gradientX: differences run down each column instead of along
        /// each row, and at least two rows are needed for the edge rows.
        /// </summary>
        public static MatrixF gradientY(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;

            MatrixF result = new MatrixF(rows, cols);

            // Boundary conditions
            for (int i = 0; i < cols; ++i)
            {
                result[0, i] = m[1, i] - m[0, i];
                result[rows - 1, i] = m[rows - 1, i] - m[rows - 2, i];
            }
            // Inside matrix computed by central difference
            for (int i = 1; i < rows - 1; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    // Interior rows use half the difference between the rows below and above, so a
                    // column 1, 4, 9, 16 gives 3, 4, 6, 7 in the same way as the horizontal
                    // example.
                    result[i, j] = 0.5F * (m[i + 1, j] - m[i, j] + (m[i, j] - m[i - 1, j]));
                }
            }
            return result;
        }

        /// <summary>
        /// Least-squares coefficients from the normal equations, inv(mT * m) * mT * y, with one
        /// observation per row of m and one regressor per column. If the columns of m are linearly
        /// dependent, mT * m is singular and Inv throws.
        /// </summary>
        public static VectorD linReg(MatrixD m, VectorD y)
        {
            MatrixD mt = Transpose(m);
            MatrixD mInv = Inv(mt * m);
            // The products evaluate left to right. Example: m = [[1, 0], [1, 1], [1, 2]] and y =
            // [1, 3, 5] give mT * m = [[3, 3], [3, 5]], whose inverse is [[5, -3], [-3, 3]] / 6.
            // With mT * y = [9, 13], the coefficients are 1 and 2, that is y = 1 + 2x.
            return (mInv * mt * y).ToVector();
        }

        /// <summary>
        /// The same normal-equation solve, carried out entirely in single precision.
        /// </summary>
        public static VectorF linReg(MatrixF m, VectorF y)
        {
            MatrixF mt = Transpose(m);
            MatrixF mInv = Inv(mt * m);
            return (mInv * mt * y).ToVector();
        }

        // Returns length m1 + m2 - 1 vector
        public static VectorF conv(VectorF v1, VectorF v2)
        {
            // Full 1-D convolution by direct accumulation: each element of the longer vector
            // scales the whole shorter vector and adds it into result starting at its own index.
            // The += steps rely on the new result starting at zero.
            VectorF result = new VectorF(v1.NumElements + v2.NumElements - 1);
            int cnt1 = v1.NumElements;
            int cnt2 = v2.NumElements;
            VectorF v1l; VectorF v2l;
            int cnt1l; int cnt2l;
            // The shorter vector becomes v1l so that the inner loop runs over the shorter length.
            // Equal lengths take the else branch, which gives the same sums because convolution is
            // symmetric.
            if (cnt1 < cnt2)
            {
                v1l = v1; v2l = v2;
                cnt1l = cnt1; cnt2l = cnt2;
            }
            else
            {
                v1l = v2; v2l = v1;
                cnt1l = cnt2; cnt2l = cnt1;
            }
            // Trace with v1 = [1, 2] and v2 = [1, 1, 1]: i = 0 adds 1, 2 at indices 0 and 1; i = 1
            // adds 1, 2 at indices 1 and 2; i = 2 adds 1, 2 at indices 2 and 3. The result is [1,
            // 3, 3, 2], length 2 + 3 - 1.
            for (int i = 0; i < cnt2l; ++i)
            {
                float tmp2 = v2l[i];
                for (int j = i; j < i + cnt1l; ++j)
                {
                    result[j] += v1l[j - i] * tmp2;
                }
            }
            return result;
        }

        // Full convolution
        public static MatrixF conv2(MatrixF m, MatrixF g)
        {
            // The output grows by the kernel size minus one in each direction, so a 3x3 m with a
            // 2x2 g gives 4x4. Each entry sums g[k, l] * m[i - k, j - l] over only those kernel
            // indices that keep i - k and j - l inside m, which avoids any padding.
            int rowsg = g.Rows;
            int colsg = g.Cols;

            int rows = m.Rows;
            int cols = m.Cols;

            int newRows = rows + rowsg - 1;
            int newCols = cols + colsg - 1;

            MatrixF result = new MatrixF(newRows, newCols);

            int superRow, superCol;
            int minMat;

            for (int i = 0; i < newRows; ++i)
            {
                // k runs from minMat up to superRow - 1. superRow stops k at i and at the last
                // kernel row, and minMat keeps i - k at most rows - 1. For rows = 3, rowsg = 2 and
                // i = 3, minMat is 1 and superRow is 2, so only k = 1 contributes and it reads row
                // 2 of m.
                superRow = Math.Min(i + 1, rowsg);
                minMat = Math.Max(0, i - rows + 1);
                for (int j = 0; j < newCols; ++j)
                {
                    // The same bounds are applied to columns: l from minMatCols to superCol - 1
                    // keeps j - l within 0 to cols - 1.
                    superCol = Math.Min(j + 1, colsg);
                    int minMatCols = Math.Max(0, j - cols + 1);
                    for (int k = minMat; k < superRow; ++k)
                    {
                        for (int l = minMatCols; l < superCol; ++l)
                        {
                            // Every entry is built only with +=, so the sum depends on the new
                            // result starting at zero.
                            result[i, j] += g[k, l] * m[i - k, j - l];
                        }
                    }
                }
            }

            return result;
        }

        // First performs a convolution in rows, then performs convolution on columns
        public static MatrixF conv2(VectorF r, VectorF c, MatrixF a)
        {

            // intermRes and result start from the parameterless constructors and grow only through
            // AppendMatrix, so their shapes come entirely from the appended pieces.
            MatrixF intermRes = new MatrixF();
            int rows = a.Rows;
            int cols = a.Cols;

            // convolve with rows
            for (int i = 0; i < rows; ++i)
            {
                // Each row of a is convolved with r, giving cols + r.NumElements - 1 values.
                // Transpose is called on that vector before it is appended at the bottom of
                // intermRes.
                VectorF tmpR = a.Row(i);
                VectorF tmpRes = conv(r, tmpR);
                tmpRes.Transpose();
                intermRes.AppendMatrix(tmpRes, AppendPosition.Bottom);
            }

            MatrixF result = new MatrixF();

            // convolve with columns
            for (int i = 0; i < intermRes.Cols; ++i)
            {
                // Each column of the row-filtered matrix is then convolved with c, giving that
                // column's length plus c.NumElements - 1 values, and is appended on the right. The
                // columns of result therefore keep the order of the intermRes columns.
                VectorF tmpC = intermRes.Column(i);
                VectorF tmpRes = conv(c, tmpC);
                result.AppendMatrix(tmpRes, AppendPosition.Right);
            }

            return result;
        }

        // Basic math
        // m = m .^.5
        public static MatrixF sqrt(MatrixF m)
        {
            // The square root is computed in double through Math.Sqrt and cast back to float;
            // negative entries give NaN, not an exception.
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Sqrt(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Math.Exp works in double, so entries above about 88.7 produce finite doubles that become
        /// +Infinity when narrowed to float.
        /// </summary>
        public static MatrixF exp(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Exp(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// One exponent is shared by all entries. A negative base with a non-integer power, such as
        /// (-8)^(1/3), gives NaN, and 0 raised to a negative power gives +Infinity.
        /// </summary>
        public static MatrixF pow(MatrixF m, float power)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Pow(m[i, j], power);
                }
            }

            return result;
        }

        /// <summary>
        /// Natural log of each entry: 0 maps to -Infinity and negative entries map to NaN.
        /// </summary>
        public static MatrixF log(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Log(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Math.Log(a, basis) for each entry; a basis of 1 or a negative basis yields NaN for the
        /// entries.
        /// </summary>
        public static MatrixF log(MatrixF m, float basis)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Log(m[i, j], basis);
                }
            }

            return result;
        }

        /// <summary>
        /// Base-10 log through Math.Log10, so 100 maps to 2 and 0 maps to -Infinity.
        /// </summary>
        public static MatrixF log10(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Log10(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Base 2 through the two-argument Math.Log, so 8 maps to 3 up to rounding before the float
        /// cast.
        /// </summary>
        public static MatrixF log2(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Log(m[i, j], 2);
                }
            }

            return result;
        }

        /// <summary>
        /// Lists every (x, y) pair as the columns of a 2-by-(cntX * cntY) matrix, with x in row 0,
        /// y in row 1, and x varying fastest. vx = [1, 2] and vy = [10, 20] give the columns (1,
        /// 10), (2, 10), (1, 20), (2, 20).
        /// </summary>
        public static MatrixF grid(VectorF vx, VectorF vy)
        {
            int cntX = vx.NumElements;
            int cntY = vy.NumElements;

            // An empty input on either side throws instead of returning a matrix with no columns.
            if (cntX <= 0 || cntY <= 0)
                throw new System.ArgumentException("Vectors must not be empty");

            MatrixF result = new MatrixF(2, cntX * cntY);
            // cnt is the running column index; it reaches cntX * cntY exactly when both loops end.
            int cnt = 0;
            for (int i = 0; i < cntY; ++i)
            {
                var y = vy[i];
                for (int j = 0; j < cntX; ++j)
                {
                    result[0, cnt] = vx[j];
                    result[1, cnt] = y;
                    ++cnt;
                }
            }
            return result;
        }

        /// <summary>
        /// The braces are a collection initializer: after new MatrixF(z, s) the compiler calls the
        /// matrix's Add method once with 1F, so the content depends on what that Add does with a
        /// single value.
        /// </summary>
        public static MatrixF ones(int z, int s)
        {
            return new MatrixF(z, s) { 1F };
        }

        /// <summary>
        /// Returns the plain (z, s) constructor result; no entry is written here.
        /// </summary>
        public static MatrixF zeros(int z, int s)
        {
            return new MatrixF(z, s);
        }

        /// <summary>
        /// Only the diagonal is written, so every other entry keeps the state the constructor gives
        /// it, the same state that zeros returns.
        /// </summary>
        public static MatrixF eye(int dim)
        {
            MatrixF result = new MatrixF(dim,dim);

            for (int i = 0; i < dim; ++i)
            {
                result[i, i] = 1;
            }
            return result;
        }

        /// <summary>
        /// Places v on the diagonal of a new cnt-by-cnt matrix and leaves the other entries as
        /// constructed; a 3-element vector gives a 3x3 matrix.
        /// </summary>
        public static MatrixF diag(VectorF v)
        {
            int cnt = v.NumElements;

            MatrixF result = new MatrixF(cnt, cnt);

            for (int i = 0; i < cnt; ++i)
            {
                result[i, i] = v[i];
            }
            return result;
        }

        /// <summary>
        /// Double-precision counterpart that builds a diagonal matrix from a VectorD.
        /// </summary>
        public static MatrixD diag(VectorD v)
        {
            int cnt = v.NumElements;

            MatrixD result = new MatrixD(cnt, cnt);

            for (int i = 0; i < cnt; ++i)
            {
                result[i, i] = v[i];
            }
            return result;
        }

        /// <summary>
        /// The opposite direction: it copies the main diagonal of a square matrix into a vector. A
        /// non-square input throws; the shorter diagonal is never taken.
        /// </summary>
        public static VectorF diag(MatrixF m)
        {
            if (m.Rows != m.Cols)
                throw new System.ArgumentException("Matrix must be square");

            int cnt = m.Rows;

            VectorF result = new VectorF(cnt);
            for (int i = 0; i < cnt; ++i)
            {
                result[i] = m[i, i];
            }
            return result;
        }

        /// <summary>
        /// Double-precision counterpart that extracts the diagonal of a square MatrixD.
        /// </summary>
        public static VectorD diag(MatrixD m)
        {
            if (m.Rows != m.Cols)
                throw new System.ArgumentException("Matrix must be square");

            int cnt = m.Rows;

            VectorD result = new VectorD(cnt);
            for (int i = 0; i < cnt; ++i)
            {
                result[i] = m[i, i];
            }
            return result;
        }

        /// <summary>
        /// Uniform values from the shared generator. NextDouble lies in [0, 1), but the cast to
        /// float can round values just below 1 up to 1.0F.
        /// </summary>
        public static MatrixF rand(int z, int s)
        {
            MatrixF result = new MatrixF(z, s);

            for (int i = 0; i < z; i++)
            {
                for (int j = 0; j < s; j++)
                {
                    result[i, j] = (float)_random.NextDouble();
                }
            }

            return result;
        }

        /// <summary>
        /// Marsaglia polar method: it picks a point uniformly in [-1, 1) x [-1, 1) and rejects it
        /// unless it lies strictly inside the unit circle. It then scales one coordinate by sqrt(-2
        /// ln(sq) / sq) to get a standard normal value with mean 0 and variance 1. The disc covers
        /// pi / 4 of the square, so the loop runs about 1.27 times on average.
        /// </summary>
        static double randn(Random rand)
        {
            double u1, sq;
            do
            {
                u1 = rand.NextDouble();
                double u2 = rand.NextDouble();
                // sq is the squared distance of (2u1 - 1, 2u2 - 1) from the origin.
                sq = (2 * u1 - 1) * (2 * u1 - 1) + (2 * u2 - 1) * (2 * u2 - 1);
            }
            while (sq >= 1);
            // The polar method also yields a second independent normal value from the u2
            // coordinate; only the u1 coordinate is turned into a result here.
            return (2 * u1 - 1) * Math.Sqrt(-2 * Math.Log(sq) / sq);
        }

        /// <summary>
        /// Fills a z-by-s matrix with standard normal draws, taking them from a Random created for
        /// this call rather than from _random.
        /// </summary>
        public static MatrixF randn(int z, int s)
        {
            Random r = new Random();
            MatrixF result = new MatrixF(z, s);

            for (int i = 0; i < z; i++)
            {
                for (int j = 0; j < s; j++)
                {
                    result[i, j] = (float)randn(r);
                }
            }

            return result;
        }

        /// <summary>
        /// Standard Cauchy values by the inverse CDF: a uniform u in [0, 1) maps to tan(pi * u - pi
        /// / 2), an angle in [-pi/2, pi/2). u = 0.5 gives 0, u = 0.75 gives tan(pi / 4) = 1, and u
        /// near 0 gives very large negative values. The matrix returned by rand is overwritten
        /// entry by entry and then returned.
        /// </summary>
        public static MatrixF randc(int z, int s)
        {
            MatrixF rnd = rand(z, s);

            float PI = (float)Math.PI;
            float PI2 = PI / 2.0F;
            for (int i = 0; i < z; i++)
            {
                for (int j = 0; j < s; j++)
                {
                    rnd[i, j] = (float)Math.Tan(rnd[i, j] * PI - PI2);
                }
            }
            return rnd;
        }

        //------------------
        // Double precisioin
        //-----------------
        public static VectorD max(MatrixD m)
        {
            // Double-precision max, with the same exact-type test on VectorD, the same need for at
            // least one element, the same column-wise scan and the same Transpose call on the
            // column result.
            if (m.GetType().Equals(typeof(VectorD)))
            {
                VectorD result = new VectorD(1);
                double tmp = m[0];
                var cnt = m.NumElements;
                for (int i = 1; i < cnt; ++i)
                {
                    if (tmp < m[i])
                        tmp = m[i];
                }
                result[0] = tmp;
                return result;
            }
            int rows = m.Rows;
            int cols = m.Cols;

            VectorD resultm = new VectorD(cols);

            for (int i = 0; i < cols; ++i)
            {
                double tmp = m[0, i];
                for (int j = 1; j < rows; ++j)
                {
                    if (tmp < m[j, i])
                        tmp = m[j, i];
                }
                resultm[i] = tmp;
            }
            resultm.Transpose();
            return resultm;
        }

        public static VectorD min(MatrixD m)
        {
            // Double-precision min; the same rules as the float version apply, with the comparison
            // reversed.
            if (m.GetType().Equals(typeof(VectorD)))
            {
                VectorD result = new VectorD(1);
                double tmp = m[0];
                var cnt = m.NumElements;
                for (int i = 1; i < cnt; ++i)
                {
                    if (tmp > m[i])
                        tmp = m[i];
                }
                result[0] = tmp;
                return result;
            }
            int rows = m.Rows;
            int cols = m.Cols;

            VectorD resultm = new VectorD(cols);

            for (int i = 0; i < cols; ++i)
            {
                double tmp = m[0, i];
                for (int j = 1; j < rows; ++j)
                {
                    if (tmp > m[j, i])
                        tmp = m[j, i];
                }
                resultm[i] = tmp;
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Element-wise absolute value in double precision.
        /// </summary>
        public static MatrixD abs(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;

            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Abs(m[i, j]);
                }
            }
            return result;
        }

        public static VectorD dist(MatrixD m)
        {
            // The squares are summed in double, so entries up to about 1e154 can be squared
            // without overflowing; [3, 4] still gives 5.
            if (m.GetType().Equals(typeof(VectorD)))
            {
                VectorD result = new VectorD(1);
                var sumSq = 0.0;
                var cnt = m.NumElements;
                for (int i = 0; i < cnt; ++i)
                    sumSq += m[i] * m[i];
                result[0] = Math.Sqrt(sumSq);
                return result;
            }

            int rows = m.Rows;
            int cols = m.Cols;

            VectorD resultm = new VectorD(cols);
            for (int i = 0; i < cols; ++i)
            {
                var sumSq = 0.0;
                for (int j = 0; j < rows; ++j)
                    sumSq += m[j, i] * m[j, i];
                resultm[i] = Math.Sqrt(sumSq);
            }
            resultm.Transpose();
            return resultm;
        }

        public static VectorD sum(MatrixD m)
        {
            // Double-precision sum; an exact VectorD with no elements gives 0.
            if (m.GetType().Equals(typeof(VectorD)))
            {
                VectorD result = new VectorD(1);
                var sum = 0.0;
                var cnt = m.NumElements;
                for (int i = 0; i < cnt; ++i)
                    sum += m[i];
                result[0] = sum;
                return result;
            }

            int rows = m.Rows;
            int cols = m.Cols;

            VectorD resultm = new VectorD(cols);
            for (int i = 0; i < cols; ++i)
            {
                var sum = 0.0;
                for (int j = 0; j < rows; ++j)
                    sum += m[j, i];
                resultm[i] = sum;
            }
            resultm.Transpose();
            return resultm;
        }

        public static VectorD prod(MatrixD m)
        {
            // Double-precision product, seeded with the first element, so at least one element or
            // row is needed.
            if (m.GetType().Equals(typeof(VectorD)))
            {
                VectorD result = new VectorD(1);
                var prod = m[0];
                var cnt = m.NumElements;
                for (int i = 1; i < cnt; ++i)
                    prod *= m[i];
                result[0] = prod;
                return result;
            }
            int rows = m.Rows;
            int cols = m.Cols;

            VectorD resultm = new VectorD(cols);
            for (int i = 0; i < cols; ++i)
            {
                var prod = m[0, i];
                for (int j = 1; j < rows; ++j)
                    prod *= m[j, i];
                resultm[i] = prod;
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Element-wise product of two MatrixD values with identical shapes.
        /// </summary>
        public static MatrixD MulEW(MatrixD m1, MatrixD m2)
        {
            int rows = m1.Rows;
            int cols = m1.Cols;

            if (rows != m2.Rows || cols != m2.Cols)
                throw new System.ArgumentException("M1 and M2 must have the same dimensions.");

            MatrixD result = new MatrixD(rows, cols);
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                    result[i, j] = m1[i, j] * m2[i, j];
            }
            return result;
        }

        /// <summary>
        /// Element-wise quotient in double precision; division by zero follows IEEE rules here as
        /// well.
        /// </summary>
        public static MatrixD DivEW(MatrixD m1, MatrixD m2)
        {
            int rows = m1.Rows;
            int cols = m1.Cols;

            if (rows != m2.Rows || cols != m2.Cols)
                throw new System.ArgumentException("M1 and M2 must have the same dimensions.");

            MatrixD result = new MatrixD(rows, cols);
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                    result[i, j] = m1[i, j] / m2[i, j];
            }
            return result;
        }

        /// <summary>
        /// Double-precision form: Transpose is applied to m.Clone() and that clone is returned.
        /// </summary>
        public static MatrixD Transpose(MatrixD m)
        {
            MatrixD result = m.Clone();
            result.Transpose();
            return result;
        }

        /// <summary>
        /// The count check and the linear-index copy order are the same as in the float Reshape.
        /// </summary>
        public static MatrixD Reshape(MatrixD m, int z, int s)
        {
            var n = m.Rows * m.Cols;
            if (z * s != n)
                throw new System.ArgumentException("The number of elements must not change");

            MatrixD result = new MatrixD(z, s);
            for (int i = 0; i < n; ++i)
                result[i] = m[i];
            return result;
        }

        /// <summary>
        /// Square check, then the instance Inv on a clone; a false result is turned into an
        /// ArgumentException.
        /// </summary>
        public static MatrixD Inv(MatrixD m)
        {
            if (m.Rows != m.Cols)
                throw new System.ArgumentException("Matrix must be square");

            MatrixD result = m.Clone();
            if (result.Inv() == true)
                return result;
            throw new System.ArgumentException("Matrix is singular to working precision");
        }

        /// <summary>
        /// Running column sum in double; the rows must be filled top to bottom because each row
        /// reads the result row above it.
        /// </summary>
        public static MatrixD cumsum(MatrixD m)
        {
            // Distance = 1, along the first dim.
            int rows = m.Rows;
            int cols = m.Cols;

            MatrixD result = new MatrixD(rows, cols);
            for (int i = 0; i < cols; ++i)
                result[0, i] = m[0, i];
            for (int i = 1; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = result[i - 1, j] + m[i, j];
                }
            }
            return result;
        }

        /// <summary>
        /// Horizontal gradient in double precision; at least two columns are needed, and a row 1,
        /// 4, 9, 16 again gives 3, 4, 6, 7.
        /// </summary>
        public static MatrixD gradientX(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;

            MatrixD result = new MatrixD(rows, cols);

            // Boundary conditions
            for (int i = 0; i < rows; ++i)
            {
                result[i, 0] = m[i, 1] - m[i, 0];
                result[i, cols - 1] = m[i, cols - 1] - m[i, cols - 2];
            }
            // Inside matrix computed by central difference
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 1; j < cols - 1; ++j)
                {
                    result[i, j] = 0.5 * (m[i, j + 1] - m[i, j] + (m[i, j] - m[i, j - 1]));
                }
            }
            return result;
        }

        /// <summary>
        /// Vertical gradient in double precision; at least two rows are needed.
        /// </summary>
        public static MatrixD gradientY(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;

            MatrixD result = new MatrixD(rows, cols);

            // Boundary conditions
            for (int i = 0; i < cols; ++i)
            {
                result[0, i] = m[1, i] - m[0, i];
                result[rows - 1, i] = m[rows - 1, i] - m[rows - 2, i];
            }
            // Inside matrix computed by central difference
            for (int i = 1; i < rows - 1; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = 0.5 * (m[i + 1, j] - m[i, j] + (m[i, j] - m[i - 1, j])); 
                }
            }
            return result;
        }

        // Returns length m1 + m2 - 1 vector
        public static VectorD conv(VectorD v1, VectorD v2)
        {
            // Full 1-D convolution in double precision; the shorter vector is moved into the inner
            // loop, and the result has length n1 + n2 - 1.
            VectorD result = new VectorD(v1.NumElements + v2.NumElements - 1);
            int cnt1 = v1.NumElements;
            int cnt2 = v2.NumElements;
            VectorD v1l; VectorD v2l;
            int cnt1l; int cnt2l;
            if (cnt1 < cnt2)
            {
                v1l = v1; v2l = v2;
                cnt1l = cnt1; cnt2l = cnt2;
            }
            else
            {
                v1l = v2; v2l = v1;
                cnt1l = cnt2; cnt2l = cnt1;
            }
            for (int i = 0; i < cnt2l; ++i)
            {
                double tmp2 = v2l[i];
                for (int j = i; j < i + cnt1l; ++j)
                {
                    result[j] += v1l[j - i] * tmp2;
                }
            }
            return result;
        }

        // Full convolution
        public static MatrixD conv2(MatrixD m, MatrixD g)
        {
            // Full 2-D convolution in double precision, using the same clipped index bounds as the
            // float version.
            int rowsg = g.Rows;
            int colsg = g.Cols;

            int rows = m.Rows;
            int cols = m.Cols;

            int newRows = rows + rowsg - 1;
            int newCols = cols + colsg - 1;

            MatrixD result = new MatrixD(newRows, newCols);

            
            int superRow, superCol;
            int minMat;

            for (int i = 0; i < newRows; ++i)
            {
                superRow = Math.Min(i + 1, rowsg);
                minMat = Math.Max(0, i - rows + 1);
                for (int j = 0; j < newCols; ++j)
                {
                    superCol = Math.Min(j + 1, colsg);
                    int minMatCols = Math.Max(0, j - cols + 1);
                    for (int k = minMat; k < superRow; ++k)
                    {
                        for (int l = minMatCols; l < superCol; ++l)
                        {
                            result[i, j] += g[k, l] * m[i - k, j - l];
                        }
                    }
                }
            }   

            return result;
        }

        // First performs a convolution in rows, then performs convolution on columns
        public static MatrixD conv2(VectorD r, VectorD c, MatrixD a)
        {
            // Separable form in double precision: the rows of a are convolved with r, then each
            // column of that intermediate result is convolved with c, and both results are built
            // up through AppendMatrix.
            MatrixD intermRes = new MatrixD();
            int rows = a.Rows;
            int cols = a.Cols;

            // convolve with rows
            for(int i = 0; i < rows; ++i)
            {
                VectorD tmpR = a.Row(i);
                VectorD tmpRes = conv(r, tmpR);
                tmpRes.Transpose();
                intermRes.AppendMatrix(tmpRes, AppendPosition.Bottom);
            }

            MatrixD result = new MatrixD();

            // convolve with columns
            for (int i = 0; i < intermRes.Cols; ++i)
            {
                VectorD tmpC = intermRes.Column(i);
                VectorD tmpRes = conv(c, tmpC);
                result.AppendMatrix(tmpRes, AppendPosition.Right);
            }


            return result;
        }

        // Basic math
        // m = m .^.5
        public static MatrixD sqrt(MatrixD m)
        {
            // The square root is taken in double with no narrowing; negative entries give NaN.
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Sqrt(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// With no narrowing cast, overflow to +Infinity starts only above about 709.78.
        /// </summary>
        public static MatrixD exp(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Exp(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Math.Pow for each entry in double, with the same NaN and Infinity cases as the float
        /// version.
        /// </summary>
        public static MatrixD pow(MatrixD m, double power)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Pow(m[i, j], power);
                }
            }

            return result;
        }

        /// <summary>
        /// Natural log in double: 0 maps to -Infinity and negative entries map to NaN.
        /// </summary>
        public static MatrixD log(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Log(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Logarithm of each entry in an arbitrary basis, computed in double.
        /// </summary>
        public static MatrixD log(MatrixD m, double basis)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Log(m[i, j], basis);
                }
            }

            return result;
        }

        /// <summary>
        /// Base-10 log of each entry in double.
        /// </summary>
        public static MatrixD log10(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Log10(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Base-2 log through Math.Log(a, 2), computed in double.
        /// </summary>
        public static MatrixD log2(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Log(m[i, j], 2);
                }
            }

            return result;
        }

        // Generates vector of values  starting from ‘from’ ending at ‘to’
        public static VectorD linspace(double from, double to, int cnt)
        {
            // A count of 1 returns just from, because the step divides by cnt - 1, which would be
            // zero; in that case to is not used.
            if (cnt == 1)
                return new VectorD(new[] { from });
            VectorD result = new VectorD(cnt);
            for (int i = 0; i < cnt; ++i)
            {
                // Each value is computed from i directly rather than by repeated addition, so
                // rounding error does not build up along the vector. from 0, to 1 and cnt 5 give
                // 0, 0.25, 0.5, 0.75, 1.
                result[i] = from + (double)i * (to - from) / (double)(cnt - 1);
            }
            return result;
        }

        // Generates vector of values  starting from ‘from’ ending at ‘to’
        public static VectorF linspace(float from, float to, int cnt)
        {
            // Single-precision linspace with the same cnt == 1 case; the arithmetic is done in
            // float.
            if (cnt == 1)
                return new VectorF(new[] { from });
            VectorF result = new VectorF(cnt);
            for (int i = 0; i < cnt; ++i)
            {
                result[i] = from + (float)i * (to - from) / (float)(cnt - 1);
            }
            return result;
        }
            

        /// <summary>
        /// Double counterpart of ones: a collection initializer calls Add once with 1.0 after the
        /// (z, s) constructor.
        /// </summary>
        public static MatrixD onesd(int z, int s)
        {
            return new MatrixD(z, s) { 1.0 };
        }

        /// <summary>
        /// Returns the plain (z, s) MatrixD constructor result, with no entry written.
        /// </summary>
        public static MatrixD zerosd(int z, int s)
        {
            return new MatrixD(z, s);
        }

        /// <summary>
        /// Writes 1 only on the diagonal of a dim-by-dim MatrixD and leaves the other entries as
        /// constructed.
        /// </summary>
        public static MatrixD eyed(int dim)
        {
            MatrixD result = new MatrixD(dim, dim);

            for (int i = 0; i < dim; ++i)
            {
                result[i, i] = 1;
            }
            return result;
        }

        /// <summary>
        /// Double counterpart of grid: row 0 holds x and row 1 holds y, with x varying fastest, and
        /// empty inputs throw.
        /// </summary>
        public static MatrixD grid(VectorD vx, VectorD vy)
        {
            int cntX = vx.NumElements;
            int cntY = vy.NumElements;

            if (cntX <= 0 || cntY <= 0)
                throw new System.ArgumentException("Vectors must not be empty");

            MatrixD result = new MatrixD(2, cntX * cntY);
            int cnt = 0;
            for (int i = 0; i < cntY; ++i)
            {
                var y = vy[i];
                for (int j = 0; j < cntX; ++j)
                {
                    result[0, cnt] = vx[j];
                    result[1, cnt] = y;
                    ++cnt;
                }
            }
            return result;
        }

        /// <summary>
        /// Double uniform values in [0, 1) from the shared generator. With no cast applied, 1.0 is
        /// never produced.
        /// </summary>
        public static MatrixD randd(int z, int s)
        {
            MatrixD result = new MatrixD(z, s);

            for (int i = 0; i < z; i++)
            {
                for (int j = 0; j < s; j++)
                {
                    result[i, j] = _random.NextDouble();
                }
            }

            return result;
        }

        /// <summary>
        /// Performs the same polar-method draw as randn(Random), returning one standard normal
        /// double.
        /// </summary>
        static double randnd(Random rand)
        {
            double u1, sq;
            do
            {
                u1 = rand.NextDouble();
                double u2 = rand.NextDouble();
                sq = (2 * u1 - 1) * (2 * u1 - 1) + (2 * u2 - 1) * (2 * u2 - 1);
            }
            while (sq >= 1);
            return (2 * u1 - 1) * Math.Sqrt(-2 * Math.Log(sq) / sq);
        }

        /// <summary>
        /// Fills a z-by-s MatrixD with standard normal values from the shared _random, drawing each
        /// value through randn(_random).
        /// </summary>
        public static MatrixD randnd(int z, int s)
        {
            MatrixD result = new MatrixD(z, s);

            for (int i = 0; i < z; i++)
            {
                for (int j = 0; j < s; j++)
                {
                    result[i, j] = randn(_random);
                }
            }

            return result;
        }

        /// <summary>
        /// Double Cauchy draws: the inverse-CDF mapping of randc is applied to randd's matrix entry
        /// by entry. Because randd never returns 1.0, the angles stay in [-pi/2, pi/2).
        /// </summary>
        public static MatrixD randcd(int z, int s)
        {
            MatrixD rnd = randd(z, s);

            double PI = Math.PI;
            double PI2 = PI / 2.0;
            for (int i = 0; i < z; i++)
            {
                for (int j = 0; j < s; j++)
                {
                    rnd[i, j] = Math.Tan(rnd[i, j] * PI - PI2);
                }
            }
            return rnd;
        }

        // Round elements
        public static MatrixD ceil(MatrixD m)
        {
            // Math.Ceiling for each entry: -1.5 becomes -1 and 1.2 becomes 2.
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Ceiling(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Math.Floor for each entry: -1.5 becomes -2 and 1.8 becomes 1.
        /// </summary>
        public static MatrixD floor(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Floor(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Math.Round without a mode rounds halves to even, so 2.5 becomes 2, 3.5 becomes 4 and
        /// -0.5 becomes -0.
        /// </summary>
        public static MatrixD round(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Round(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Math.Sign returns -1, 0 or 1 as an int, which is stored as a double. A NaN entry makes
        /// Math.Sign throw ArithmeticException, and that ends the whole call.
        /// </summary>
        public static MatrixD sign(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Sign(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Arithmetic mean: for an exact VectorD it is the sum over NumElements, and otherwise the
        /// sum over Rows for each column, so [[1, 2], [3, 6]] gives 2 and 4. With no elements or no
        /// rows the division is 0 / 0 and the result is NaN.
        /// </summary>
        public static VectorD mean(MatrixD m)
        {
            if (m.GetType().Equals(typeof(VectorD)))
            {
                VectorD result = new VectorD(1);
                var mean = 0.0;
                var cnt = m.NumElements;
                for (int i = 0; i < cnt; ++i)
                    mean += m[i];
                result[0] = mean / m.NumElements;
                return result;
            }

            int rows = m.Rows;
            int cols = m.Cols;

            VectorD resultm = new VectorD(cols);
            for (int i = 0; i < cols; ++i)
            {
                var sum = 0.0;
                for (int j = 0; j < rows; ++j)
                    sum += m[j, i];
                resultm[i] = sum / m.Rows;
            }
            resultm.Transpose();
            return resultm;
        }

        public static VectorD median(MatrixD matrix)
        {
            int rows = matrix.Rows;
            int cols = matrix.Cols;
            if (matrix.GetType().Equals(typeof(VectorD)))
            {
                // For an exact VectorD, a clone is sorted and its middle element taken, or the two
                // middle elements averaged when the count is even. 3, 1, 4, 2 sorts to 1, 2, 3, 4
                // and gives (3 + 2) / 2 = 2.5.
                VectorD tmp = ((VectorD)matrix).Clone();
                tmp.Sort();
                var cnt = rows * cols;
                if (cnt % 2 == 0)
                {
                    var midpoint = cnt / 2;
                    return new VectorD(new[] { (tmp[midpoint] + tmp[midpoint - 1])/2 });
                }
                return new VectorD(new [] { tmp[cnt / 2] });
            }

            // For a matrix, Sort is called on a clone and the median is read from row rows / 2, or
            // from the mean of rows rows / 2 - 1 and rows / 2 when the row count is even (rows 1
            // and 2 of four). The result is a per-column median only if that Sort orders each
            // column on its own.
            MatrixD tmpM = matrix.Clone();
            tmpM.Sort();
            if (rows % 2 == 0)
            {
                var midpoint = rows / 2;
                MatrixD row1 = tmpM.Row(midpoint);
                MatrixD row2 = tmpM.Row(midpoint - 1);
                return (0.5 * (row1 + row2)).ToVector();
            }

            return tmpM.Row(rows / 2);
        }

        public static VectorD var(MatrixD m)
        {
            // Sample variance with the n - 1 divisor: 1, 2, 3, 4 has mean 2.5 and squared
            // deviations summing to 5, so the variance is 5 / 3 ≈ 1.667. A single element gives 0
            // / 0, which is NaN.
            if (m.GetType().Equals(typeof(VectorD)))
            {
                VectorD result = new VectorD(1);
                VectorD meanV = mean(m);
                var sum = 0.0;
                var cnt = m.NumElements;
                for (int i = 0; i < cnt; ++i)
                {
                    double tmp = m[i] - meanV[0];
                    sum += tmp * tmp;
                }
                result[0] = sum / (m.NumElements - 1);
                return result;
            }

            int rows = m.Rows;
            int cols = m.Cols;

            VectorD resultm = new VectorD(cols);
            // mean(m) on a matrix returns one entry per column, so meanM[i] lines up with column i
            // here.
            VectorD meanM = mean(m);
            for (int i = 0; i < cols; ++i)
            {
                var sum = 0.0;
                for (int j = 0; j < rows; ++j)
                {
                    double tmp = m[j, i] - meanM[i];
                    sum += tmp * tmp;
                }
                // Each column uses the rows - 1 divisor, so a single-row matrix gives NaN in every
                // column.
                resultm[i] = sum / (rows - 1);
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Square root of var entry by entry, so it keeps the n - 1 divisor and gives NaN wherever
        /// var does.
        /// </summary>
        public static VectorD std(MatrixD m)
        {
            if (m.GetType().Equals(typeof(VectorD)))
            {
                VectorD result = new VectorD(1);
                VectorD tmpM = var(m);
                result[0] = Math.Sqrt(tmpM[0]);
                return result;
            }

            int cols = m.Cols;

            VectorD resultm = new VectorD(cols);
            VectorD meanM = var(m);
            for (int i = 0; i < cols; ++i)
            {
                resultm[i] = Math.Sqrt(meanM[i]);
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// 2-D DCT as the product C * m * CT, where C = dctTransformd(n) transforms the columns and
        /// its transpose transforms the rows. Only square inputs are accepted because the one
        /// n-by-n matrix is used on both sides.
        /// </summary>
        public static MatrixD dct2(MatrixD m)
        {
            if (!m.IsSquare)
                throw new System.ArgumentException("Matrix must be square");

            MatrixD dctTmat = dctTransformd(m.Rows);
            return dctTmat * m * Transpose(dctTmat);
        }

        /// <summary>
        /// Inverse of dct2: C has orthonormal rows, so its transpose is its inverse, and CT * (C *
        /// m * CT) * C returns m up to rounding.
        /// </summary>
        public static MatrixD idct2(MatrixD m)
        {
            if (!m.IsSquare)
                throw new System.ArgumentException("Matrix must be square");

            MatrixD dctTmat = dctTransformd(m.Rows);
            return Transpose(dctTmat) * m * dctTmat;
        }

        /// <summary>
        /// Builds the orthonormal DCT-II matrix with frequency j as the row and sample i as the
        /// column: C[j, i] = cos(j (i + 0.5) pi / n) / sqrt(n / 2). For n = 2 the rows are (0.7071,
        /// 0.7071) and (0.7071, -0.7071).
        /// </summary>
        public static MatrixD dctTransformd(int n)
        {
            MatrixD resM = new MatrixD(n, n);
            double n_d = n;
            double sq2Div2 = Math.Sqrt(n_d / 2);
            double nRoot = Math.Sqrt(2.0);
            double MY_PI = Math.PI;

            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    resM[j, i] = Math.Cos((float)j * ((float)i + 0.5F) * MY_PI / n_d) / sq2Div2;
                    // Each row j > 0 has squared cosines summing to n / 2, so dividing by sqrt(n /
                    // 2) gives it unit length. Row 0 sums to n, which needs the extra division by
                    // sqrt(2), making every entry of that row 1 / sqrt(n).
                    if (j == 0)
                        resM[j, i] = resM[j, i] / nRoot;
                }
            }
            return resM;
        }

        // basic mathh
        public static MatrixD sin(MatrixD m)
        {
            // Sine of each entry, with the entries taken as radians.
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Sin(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Cosine of each entry, with the entries taken as radians.
        /// </summary>
        public static MatrixD cos(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Cos(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Near odd multiples of pi / 2 the result is very large but finite, because pi / 2 is not
        /// exactly representable in double.
        /// </summary>
        public static MatrixD tan(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Tan(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Inputs outside [-1, 1] give NaN; valid results lie in [-pi/2, pi/2].
        /// </summary>
        public static MatrixD asin(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Asin(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Inputs outside [-1, 1] give NaN; valid results lie in [0, pi].
        /// </summary>
        public static MatrixD acos(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Acos(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Results lie in [-pi/2, pi/2], with ±Infinity mapping to the endpoints.
        /// </summary>
        public static MatrixD atan(MatrixD m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = Math.Atan(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// y comes first, as in Math.Atan2, and the two shapes must agree. Each result is the angle
        /// of the point (x, y) in [-pi, pi], so y = 1 and x = -1 gives 3pi/4.
        /// </summary>
        public static MatrixD atan2(MatrixD y, MatrixD x)
        {
            int rows = x.Rows;
            int cols = x.Cols;

            int rowsy = y.Rows;
            int colsy = y.Cols;

            if (rowsy != rows || colsy != cols)
                throw new System.ArgumentException("Matrix dimensions must agree");
            MatrixD result = new MatrixD(rowsy, colsy);

            for (int i = 0; i < rowsy; ++i)
            {
                for (int j = 0; j < colsy; ++j)
                {
                    result[i, j] = Math.Atan2(y[i, j], x[i, j]);
                }
            }

            return result;
        }



        // Round elements
        public static MatrixF ceil(MatrixF m)
        {
            // Rounds in double through Math.Ceiling and casts back. A float converts to double
            // exactly and its ceiling fits in a float, so the result matches rounding done in
            // float.
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Ceiling(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Math.Floor in double, cast back to float: -1.5 becomes -2.
        /// </summary>
        public static MatrixF floor(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Floor(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Math.Round rounds halves to even here too, so 2.5F becomes 2 and 3.5F becomes 4.
        /// </summary>
        public static MatrixF round(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Round(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// This call resolves to the Math.Sign(float) overload, which returns -1, 0 or 1 and throws
        /// ArithmeticException on a NaN entry.
        /// </summary>
        public static MatrixF sign(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Sign(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Single-precision mean with the same exact-type split; the sums build up in float, and an
        /// empty input gives 0 / 0 = NaN.
        /// </summary>
        public static VectorF mean(MatrixF m)
        {
            if (m.GetType().Equals(typeof(VectorF)))
            {
                VectorF result = new VectorF(1);
                var mean = 0.0F;
                var cnt = m.NumElements;
                for (int i = 0; i < cnt; ++i)
                    mean += m[i];
                result[0] = mean / m.NumElements;
                return result;
            }

            int rows = m.Rows;
            int cols = m.Cols;

            VectorF resultm = new VectorF(cols);
            for (int i = 0; i < cols; ++i)
            {
                float sum = 0;
                for (int j = 0; j < rows; ++j)
                    sum += m[j, i];
                resultm[i] = sum / m.Rows;
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Single-precision median: the even-count vector case averages the two middle sorted
        /// values, and the matrix case reads the middle row or rows of the sorted clone.
        /// </summary>
        public static VectorF median(MatrixF matrix)
        {
            int rows = matrix.Rows;
            int cols = matrix.Cols;
            if (matrix.GetType().Equals(typeof(VectorF)))
            {
                VectorF tmp = ((VectorF)matrix).Clone();
                tmp.Sort();
                var cnt = rows * cols;
                if (cnt % 2 == 0)
                {
                    var midpoint = cnt / 2;
                    return new VectorF(new[] { (tmp[midpoint] + tmp[midpoint - 1]) / 2 });
                }
                return new VectorF(new[] { tmp[cnt / 2] });
            }

            MatrixF tmpM = matrix.Clone();
            tmpM.Sort();
            if (rows % 2 == 0)
            {
                var midpoint = rows / 2;
                MatrixF row1 = tmpM.Row(midpoint);
                MatrixF row2 = tmpM.Row(midpoint - 1);
                return (0.5F * (row1 + row2)).ToVector();
            }

            return tmpM.Row(rows / 2);
        }

        /// <summary>
        /// Single-precision sample variance with the n - 1 divisor; the deviations are taken from
        /// mean's result and squared in float.
        /// </summary>
        public static VectorF var(MatrixF m)
        {
            if (m.GetType().Equals(typeof(VectorF)))
            {
                VectorF result = new VectorF(1);
                VectorF meanV = mean(m);
                var sum = 0.0F;
                var cnt = m.NumElements;
                for (int i = 0; i < cnt; ++i)
                {
                    float tmp = m[i] - meanV[0];
                    sum += tmp * tmp;
                }
                result[0] = sum / (m.NumElements - 1);
                return result;
            }

            int rows = m.Rows;
            int cols = m.Cols;

            VectorF resultm = new VectorF(cols);
            VectorF meanM = mean(m);
            for (int i = 0; i < cols; ++i)
            {
                float sum = 0;
                for (int j = 0; j < rows; ++j)
                {
                    float tmp = m[j, i] - meanM[i];
                    sum += tmp * tmp;
                }
                resultm[i] = sum / (rows - 1);
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Square root of each single-precision variance, computed in double and cast back to
        /// float.
        /// </summary>
        public static VectorF std(MatrixF m)
        {
            if (m.GetType().Equals(typeof(VectorF)))
            {
                VectorF result = new VectorF(1);
                VectorF tmpM = var(m);
                result[0] = (float)Math.Sqrt(tmpM[0]);
                return result;
            }

            int cols = m.Cols;

            VectorF resultm = new VectorF(cols);
            VectorF meanM = var(m);
            for (int i = 0; i < cols; ++i)
            {
                resultm[i] = (float)Math.Sqrt(meanM[i]);
            }
            resultm.Transpose();
            return resultm;
        }

        /// <summary>
        /// Single-precision 2-D DCT, C * m * CT, for square inputs only.
        /// </summary>
        public static MatrixF dct2(MatrixF m)
        {
            if (!m.IsSquare)
                throw new System.ArgumentException("Matrix must be square");

            MatrixF dctTmat = dctTransform(m.Rows);
            return dctTmat * m * Transpose(dctTmat);
        }

        /// <summary>
        /// Single-precision inverse, CT * m * C, which recovers m up to float rounding.
        /// </summary>
        public static MatrixF idct2(MatrixF m)
        {
            if (!m.IsSquare)
                throw new System.ArgumentException("Matrix must be square");

            MatrixF dctTmat = dctTransform(m.Rows);
            return Transpose(dctTmat) * m * dctTmat;
        }

        /// <summary>
        /// Float version of the orthonormal DCT-II matrix: the same cosine formula, the same sqrt(n
        /// / 2) scaling, and the same extra sqrt(2) division on row 0.
        /// </summary>
        public static MatrixF dctTransform(int n)
        {
            MatrixF resM = new MatrixF(n, n);
            float n_d = n;
            float sq2Div2 = (float)Math.Sqrt(n_d / 2);
            float nRoot = (float)Math.Sqrt(2);
            float MY_PI = (float)Math.PI;

            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    resM[j, i] = (float)Math.Cos((float)j * ((float)i + 0.5F) * MY_PI / n_d) / sq2Div2;
                    if (j == 0)
                        resM[j, i] = resM[j, i] / nRoot;
                }
            }
            return resM;
        }

        // basic mathh
        public static MatrixF sin(MatrixF m)
        {
            // Sine of each entry in radians, computed in double and narrowed to float.
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Sin(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Cosine of each entry in radians, computed in double and narrowed to float.
        /// </summary>
        public static MatrixF cos(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Cos(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Tangent computed in double and then narrowed, so values near odd multiples of pi / 2
        /// that exceed float range become ±Infinity.
        /// </summary>
        public static MatrixF tan(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Tan(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Inputs outside [-1, 1] give NaN.
        /// </summary>
        public static MatrixF asin(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Asin(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Inputs outside [-1, 1] give NaN; valid results lie in [0, pi].
        /// </summary>
        public static MatrixF acos(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Acos(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// Arctangent of each entry, with results in [-pi/2, pi/2].
        /// </summary>
        public static MatrixF atan(MatrixF m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            MatrixF result = new MatrixF(rows, cols);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    result[i, j] = (float)Math.Atan(m[i, j]);
                }
            }

            return result;
        }

        /// <summary>
        /// y first and x second, with matching shapes required; each angle lies in [-pi, pi] before
        /// the cast to float.
        /// </summary>
        public static MatrixF atan2(MatrixF y, MatrixF x)
        {
            int rows = x.Rows;
            int cols = x.Cols;

            int rowsy = y.Rows;
            int colsy = y.Cols;

            if (rowsy != rows || colsy != cols)
                throw new System.ArgumentException("MatrixF dimensions must agree");
            MatrixF result = new MatrixF(rowsy, colsy);

            for (int i = 0; i < rowsy; ++i)
            {
                for (int j = 0; j < colsy; ++j)
                {
                    result[i, j] = (float)Math.Atan2(y[i,j], x[i,j]);
                }
            }

            return result;
        }
    }
}
