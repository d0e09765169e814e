/*
 * Specializes the generic storage matrix for float values and gives it element-wise arithmetic,
 * comparisons, the matrix product, integer powers, inversion and string parsing. Each element-wise
 * operator calls a private static helper. The helper checks shapes, fills a fresh flat array in
 * column-major order (element r,c at r + c*rows) and wraps it in a new Matrix, so the operators
 * leave their operands unchanged. Each helper runs a plain loop for small inputs and a
 * Parallel.For over the longer dimension otherwise, with the cutoff set by the shared _cpuCount.
 * Invert copies the matrix, LU-factors the copy with row pivoting and solves one unit column at a
 * time, writing the inverse over the original. A type converter parses text into a Matrix, and
 * SpatialFun finds strict local maxima.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Globalization;
using System.Threading.Tasks;

using galverex.TypeConverters;
using galverex.Collections;


namespace galverex.Storage2D.Float
{
    /// <summary>
    /// Float specialization of the generic storage matrix. The constructors pass their arguments
    /// straight to the base, and the static members below build new instances of this type.
    /// </summary>
    public class Matrix : Storage2D.Matrix<float>
    {
        ///<summary>       
        /// Constructs an empty Matrix(Rows = 0, Cols = 0).
        ///</summary>  
        /// <returns>
        ///Returns the constructed Matrix.
        ///</returns>
        public Matrix() : base() { }

        /// <summary>
        /// Constructs a Matrix with the given number of rows and colums.
        /// </summary>
        /// <param name="rows">The number of Rows.</param>
        /// <param name="cols">The number of Colums.</param>
        /// <returns>
        /// Return a Matrix with the passed Dimensions. All values are set to 0f
        /// </returns>

        public Matrix(int rows, int cols) : base(rows, cols) { }


        /// <summary>
        /// Builds a rows-by-cols matrix with every element set to v.
        /// </summary>
        public Matrix(int rows, int cols, float v) : base(rows, cols, v) { }

        /// <summary>
        /// Passes the element sequence to the base constructor unchanged.
        /// </summary>
        public Matrix(int rows, int cols, IEnumerable<float> v) : base(rows, cols, v) { }

        /// <summary>
        /// The arithmetic helpers below pass their column-major result arrays to this overload.
        /// </summary>
        public Matrix(int rows, int cols, float[] v) : base(rows, cols, v) { }

        /// <summary>
        /// Copy constructor. Invert uses it for the scratch copy that LU factoring overwrites, and
        /// Clone returns it.
        /// </summary>
        public Matrix(Matrix m)  : base(m) { }
      

        /// <summary>
        /// Element-wise sum of two matrices of the same shape. Either operand may be any
        /// Storage2D&lt;float&gt;; only the result is a Matrix.
        /// </summary>
        private static Matrix Add(Storage2D<float> left, Storage2D<float> right)
        {

            int rows = left.Rows,
                cols = left.Cols;

            // Shapes are checked before anything is allocated, so a mismatch throws without
            // building a result.
            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");

            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size = rows * cols;
            var sum = new float[size];

            // Small jobs stay on the calling thread. With _cpuCount at 4 the cutoff is 2500/4 =
            // 625 elements, so a 20x30 input (600) loops serially and a 25x25 input (625) runs in
            // parallel.
            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                // Putting the column loop outermost walks the result array in order, because
                // element (i, colIdx) lives at i + colIdx*rows.
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        sum[i + ci] = left[i, colIdx] + right[i, colIdx];
                }

            }
            else
            {
                // The parallel loop runs over whichever dimension is longer, which gives more
                // iterations to spread. Each iteration owns a whole column, so writes never
                // overlap and no locking is needed.
                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            sum[r + ci] = left[r, i] + right[r, i];
                    });
                }
                else
                {
                    // Here each iteration owns one row. Its writes stride through the array by
                    // rows, but they never touch another row's slots.
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            sum[j + i * rows] = left[j, i] + right[j, i];
                    });
                }
            }

            return new Matrix(rows, cols, sum);
        }


        /// <summary>
        /// Adds the scalar v to every element. There is no shape check, since only one matrix is
        /// involved.
        /// </summary>
        private static Matrix Add(Storage2D<float> left, float v)
        {

            int rows = left.Rows,
                cols = left.Cols;

            var size = rows * cols;
            var sum = new float[size];

            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        sum[i + ci] = left[i, colIdx] + v;
                }
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            sum[r + ci] = left[r, i] + v;
                    });
                }
                else
                {
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            sum[j + i * rows] = left[j, i] + v;
                    });
                }
            }

            return new Matrix(rows, cols, sum);
        }


        /// <summary>
        /// Element-wise left minus right, with the same shape checks and parallel split as Add.
        /// </summary>
        private static Matrix Sub(Storage2D<float> left, Storage2D<float> right)
        {

            int rows = left.Rows,
                cols = left.Cols;

            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");

            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size = rows * cols;
            var sum = new float[size];

            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        sum[i + ci] = left[i, colIdx] - right[i, colIdx];
                }
                      
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            sum[r + ci] = left[r, i] - right[r, i];
                    });
                }
                else
                {
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            sum[j + i * rows] = left[j, i] - right[j, i];
                    });
                }
            }

            return new Matrix(rows, cols, sum);
        }


        /// <summary>
        /// Subtracts v from every element of left.
        /// </summary>
        private static Matrix Sub(Storage2D<float> left, float v)
        {

            int rows = left.Rows,
                    cols = left.Cols;

            var size = rows * cols;
            var diff = new float[size];

            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        diff[i + ci] = left[i, colIdx] - v;
                }
                       
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            diff[r + ci] = left[r, i] - v;
                    });
                }
                else
                {
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            diff[j + i * rows] = left[j, i] - v;
                    });
                }
            }

            return new Matrix(rows, cols, diff);
        }

        /// <summary>
        /// Keeps the operand order as v minus element, which the float-on-the-left minus operator
        /// needs because subtraction does not commute. For example, 10 - [1 2] gives [9 8].
        /// </summary>
        private static Matrix Sub(float v, Storage2D<float> right)
        {

            int rows = right.Rows,
                    cols = right.Cols;

            var size = rows * cols;
            var diff = new float[size];

            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        diff[i + ci] = v - right[i, colIdx];
                }
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            diff[r + ci] = v - right[r, i];
                    });
                }
                else
                {
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            diff[j + i * rows] = v - right[j, i];
                    });
                }
            }
            
            return new Matrix(rows, cols, diff);
        }

        /// <summary>
        /// Matrix product. An lrows-by-lcols matrix times an rrows-by-rcols matrix gives an
        /// lrows-by-rcols result; for example, 2x3 times 3x4 gives 2x4, with 8 entries that are
        /// each a dot product of 3 terms.
        /// </summary>
        private static Matrix Mul(Storage2D<float> left, Storage2D<float> right)
        {

            int
              lrows = left.Rows,  lcols = left.Cols,
              rrows = right.Rows, rcols = right.Cols;

            // Only the inner dimensions must match; the outer ones are free.
            if (lcols != rrows)
                throw new ArgumentException("Inner matrix dimensions must agree");



            var size = lrows * rcols;
            var mul = new float[size];

            // The cutoff counts output entries, not the lcols multiplications behind each entry.
            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int k = 0; k < rcols; k++)
                {
                    var ck = k * lrows;
                    for (int j = 0; j < lrows; j++)
                    {
                        // The sum accumulates in float, so long dot products carry
                        // single-precision rounding.
                        float sum = 0f;
                        for (int i = 0; i < lcols; i++)
                            sum += left[j, i] * right[i, k];
                       mul[ck + j] = sum;
                    }

                }
            }
            else {
                // Runs in parallel over result columns or result rows, whichever are more
                // numerous. Each iteration writes only its own column or row of mul.
                if (rcols >= lrows)
                {                   
                    Parallel.For(0, rcols,  k =>
                    {
                        var ck = k * lrows;
                        for (int j = 0; j < lrows; j++)
                        {
                            float sum = 0f;
                            for (int i = 0; i < lcols; i++)
                                sum += left[j, i] * right[i, k];
                            mul[ck + j] = sum;
                        }} );
                }
                else
                {
                    Parallel.For(0, lrows, j =>
                    {
                        // ck steps through the column offsets 0, lrows, 2*lrows and so on, so
                        // entry (j, k) lands at j + k*lrows without a multiply.
                        int ck = 0;
                        for (int k = 0; k < rcols; k++)
                        {
                            var sum = 0f;
                            for (int i = 0; i < lcols; i++)
                                sum += left[j, i] * right[i, k];
                            mul[ck + j] = sum;
                            ck += lrows;
                        }
                    } );
                }
            }
                
             
            return new Matrix(lrows, rcols, mul);
        }

        /// <summary>
        /// Scales every element by v. The scalar forms of operator *, with the float on either
        /// side, both end here.
        /// </summary>
        private static Matrix Mul(Storage2D<float> left, float v)
        {

            int rows = left.Rows,
                cols = left.Cols;

            var size = rows * cols;
            var mul = new float[size];

            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        mul[i + ci] = left[i, colIdx] * v;
                }
            }
            else
            {

                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            mul[r + ci] = left[r, i] * v;
                    });
                }
                else
                {
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            mul[j + i * rows] = left[j, i] * v;
                    });
                }
            }
            
            return new Matrix(rows, cols, mul);
        }


        /// <summary>
        /// Element-wise left &gt; right, giving a Bool.Matrix of the same shape. The two shapes
        /// must match exactly.
        /// </summary>
        private static Bool.Matrix Greater(Storage2D<float> left, Storage2D<float> right)
        {

            int rows = left.Rows,
                cols = left.Cols;

            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");

            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size = rows * cols;
            var result = new bool[size];

            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        result[i + ci] = left[i, colIdx] > right[i, colIdx];
                }
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            result[r + ci] = left[r, i] > right[r, i];
                    });
                }
                else
                {
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            result[j + i * rows] = left[j, i] > right[j, i];
                    });
                }
            }

            // The cast makes overload resolution pick the Bool.Matrix constructor that takes
            // IEnumerable<bool>.
            return new Bool.Matrix(rows, cols, (IEnumerable<bool>)result);
        }


        /// <summary>
        /// Element-wise left &lt; right; it mirrors Greater except for the comparison. A NaN
        /// compares false both ways, so such cells are false in both results.
        /// </summary>
        private static Bool.Matrix Smaller(Storage2D<float> left, Storage2D<float> right)
        {

            int rows = left.Rows,
                cols = left.Cols;

            if (rows != right.Rows)
                throw new ArgumentException("Matrix Dimensions must agree: Rows");

            if (cols != right.Cols)
                throw new ArgumentException("Matrix Dimensions must agree: Cols");

            var size = rows * cols;
            var result = new bool[size];

            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        result[i + ci] = left[i, colIdx] < right[i, colIdx];
                }
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            result[r + ci] = left[r, i] < right[r, i];
                    });
                }
                else
                {
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            result[j + i * rows] = left[j, i] < right[j, i];
                    });
                }
            }

            return new Bool.Matrix(rows, cols, (IEnumerable<bool>)result);
        }


        /// <summary>
        /// Each comparison operator has three overloads: Matrix with any Storage2D&lt;float&gt; on
        /// either side, plus Matrix with Matrix. The last one is needed because a call with two
        /// Matrix operands would otherwise be ambiguous between the two mixed forms.
        /// </summary>
        public static Bool.Matrix operator > (Matrix left, Storage2D<float> right)
        {
            return Greater(left, right);
        }

        public static Bool.Matrix operator > (Storage2D<float> left, Matrix right)
        {
            return Greater(left, right);
        }

        public static Bool.Matrix operator > (Matrix left, Matrix right)
        {
            return Greater(left, right);
        }

        public static Bool.Matrix operator < (Matrix left, Storage2D<float> right)
        {
            return Smaller(left, right);
        }

        public static Bool.Matrix operator < (Storage2D<float> left, Matrix right)
        {
            return Smaller(left, right);
        }

        public static Bool.Matrix operator < (Matrix left, Matrix right)
        {
            return Smaller(left, right);
        }


        /// <summary>
        /// Matrix-with-matrix addition. The float overloads further down reuse the scalar helper.
        /// </summary>
        public static Matrix operator + (Matrix left, Matrix right)
        {
            return Add(left, right);
        }


        public static Matrix operator + (Matrix left, Storage2D<float> right)
        {
            return Add(left, right);
        }

        public static Matrix operator + (Storage2D<float> left, Matrix right)
        {
            return Add(left, right);
        }

        public static Matrix operator + (Matrix left, float right)
        {
            return Add(left, right);
        }

        /// <summary>
        /// Swaps the arguments, since adding a scalar commutes.
        /// </summary>
        public static Matrix operator + (float left, Matrix right)
        {
            return Add(right, left);
        }



        public static Matrix operator -(Matrix left, Storage2D<float> right)  
        {
            return Sub(left, right);
        }

        public static Matrix operator - (Storage2D<float> left, Matrix right)
        {
            return Sub(left, right);
        }

        public static Matrix operator - (Matrix left, Matrix right)
        {
            return Sub(left, right);
        }


        public static Matrix operator - (Matrix left, float right)
        {
            return Sub(left, right);
        }

        /// <summary>
        /// Goes to the Sub overload that computes left minus element, not element minus left.
        /// </summary>
        public static Matrix operator - (float left, Matrix right)
        {
            return Sub(left, right);
        }

        /// <summary>
        /// Unary negation, built with the same serial and parallel split as the binary helpers
        /// rather than by scaling with -1.
        /// </summary>
        public static Matrix operator -(Matrix right)      
        {

            int rows = right.Rows,
                cols = right.Cols;
          
            var size = rows * cols;
            var neg = new float[size];
            if (_cpuCount <= 1 || size < (2500 / _cpuCount))
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var ci = colIdx * rows;
                    for (int i = 0; i < rows; i++)
                        neg[i + ci] = -right[i, colIdx];
                }
            }
            else
            {
                if (cols >= rows)
                {
                    Parallel.For(0, cols, i =>
                    {
                        var ci = i * rows;
                        for (int r = 0; r < rows; r++)
                            neg[r + ci] = -right[r, i];
                    });
                }
                else
                {
                    Parallel.For(0, rows, j =>
                    {
                        for (int i = 0; i < cols; i++)
                            neg[j + i * rows] = -right[j, i];
                    });
                }
            }

            
            return new Matrix(rows, cols, neg);
        }
       


        /// <summary>
        /// These are true matrix products, not element-wise ones, so the inner dimensions must
        /// agree.
        /// </summary>
        public static Matrix operator *(Storage2D<float> left, Matrix right)
        {
            return Mul(left, right);
        }

        public static Matrix operator * (Matrix left, Storage2D<float> right)
        {
            return Mul(left, right);
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return Mul(left, right);
        }

        public static Matrix operator *(Matrix left, float right)
        {
            return Mul(left, right);
        }

        /// <summary>
        /// Swaps the arguments, since scaling commutes.
        /// </summary>
        public static Matrix operator *(float left, Matrix right)
        {
            return Mul(right, left);
        }


        /// <summary>
        /// Integer matrix power. C# keeps the XOR precedence for ^, which is lower than + and *, so
        /// a + b ^ 2 parses as (a + b) ^ 2 and often needs parentheses.
        /// </summary>
        public static Matrix operator ^ (Matrix left, int pow)
        {
            if (left.Rows != left.Cols)
                throw new ArgumentException("Matrix must be square");

            int rows = left.Rows;
            // Starts from the identity, so pow multiplications leave left^pow. The documented
            // two-argument constructor sets every value to 0f before the diagonal is set to 1.
            var ret = new Matrix(rows, rows);
            for (int i = 0; i < rows; i++)
                ret[i, i] = 1f;

            // A negative power raises left to the absolute power, then inverts once. For example,
            // pow = -2 computes I*A*A and inverts it to give the inverse of A squared; Invert
            // throws if that product is singular.
            if (pow < 0)
            {
                pow = -pow;
                for (int i = 0; i < pow; i++)
                    ret *= left;

                ret.Invert();
                return ret;
            }
            else if (pow == 0)
            {
                
                return ret;
            }

            // One multiplication per unit of pow, so the cost grows linearly with pow. Each *=
            // produces a new Matrix.
            for (int i = 0; i < pow; i++)
                ret *= left;

            return ret;
        }

        /// <summary>
        /// Parses text through the converter below. The cast throws if the converter returns some
        /// other type.
        /// </summary>
        public static Matrix Parse(string str)
        {
            return (Matrix)new MatrixTypeConverter().ConvertFromString(str);
        }


        /// <summary>
        /// Fills aI with the inverse of a. It LU-factors a in place, then solves a x = e_j for each
        /// unit column e_j. Returns false, without writing to aI, when factoring reports a singular
        /// matrix. tmp1Size sets n and receives the pivot rows; tmp2Size is scratch of length n.
        /// </summary>
        private static bool InvertMatrix(Storage2D<float> a, Storage2D<float> aI, int[] tmp1Size, float[] tmp2Size)
        {
            int size = tmp1Size.Length;

            if (LUFactorLinearSystem(a, tmp1Size, tmp2Size) == 0)
                return false;

            // Here the cutoff weighs size*size, the number of entries in the inverse.
            if (_cpuCount <= 1 || size * size < (2500 / _cpuCount))
            {
                for (int j = 0; j < size; j++)
                {
                    // tmp2Size still holds the row scale factors from factoring, or the previous
                    // solution, so it is reset to the unit vector before each solve.
                    for (int i = 0; i < size; i++)
                        tmp2Size[i] = 0f;

                    tmp2Size[j] = 1f;

                    LUSolveLinearSystem(a, tmp1Size, tmp2Size);

                    for (int i = 0; i < size; i++)
                        aI[i, j] = tmp2Size[i];
                }
            }
            else
            {
                // Each column gets its own buffer, because the shared tmp2Size would be
                // overwritten by several columns at once. The solves only read a and the pivot
                // array.
                Parallel.For(0, size, j =>
                {
                    float[] tmpS = new float[size];
                    tmpS[j] = 1f;
                    LUSolveLinearSystem(a, tmp1Size, tmpS);
                    for (int i = 0; i < size; i++)
                        aI[i, j] = tmpS[i];
                });
            }

            return true;
        }



        /// <summary>
        /// LU-decomposes the n-by-n matrix a in place, column by column, with scaled partial
        /// pivoting. Afterward the strict lower triangle holds L (with an implied unit diagonal),
        /// and the diagonal and upper triangle hold U of the row-permuted matrix. index[j] records
        /// which row was swapped into row j. Returns 0 if the matrix is singular and 1 otherwise.
        /// </summary>
        private static int LUFactorLinearSystem(Storage2D<float> a, int[] index, float[] tmpSize)
        {
            int i, j, k, imax = 0;
            float maxA, sum, tmp, d;
            int n = index.Length;

            // tmpSize[i] becomes 1 divided by the largest |a[i, j]| in row i, so candidate pivots
            // are compared relative to their own row's scale. An all-zero row means the matrix is
            // singular.
            for (i = 0; i < n; i++)
            {
                maxA = 0;
                for (j = 0; j < n; j++)
                    if ((tmp = (float)Math.Abs(a[i, j])) > maxA)
                        maxA = tmp;

                if (maxA == 0)
                    return 0;

                tmpSize[i] = 1f / maxA;
            }

            for (j = 0; j < n; j++)
            {
                // Entries above the diagonal in column j become U entries by subtracting products
                // of L and U entries that are already finished.
                for (i = 0; i < j; i++)
                {
                    sum = a[i, j];
                    for (k = 0; k < i; k++)
                        sum -= a[i, k] * a[k, j];
                    a[i, j] = sum;
                }

                maxA = 0;
                // Entries on and below the diagonal get the same subtraction. The one with the
                // largest scaled size becomes the pivot, and the >= test lets a later row win a
                // tie.
                for (i = j; i < n; i++)
                {
                    sum = a[i, j];
                    for (k = 0; k < j; k++)
                        sum -= a[i, k] * a[k, j];

                    a[i, j] = sum;
                    if ((d = tmpSize[i] * (float)Math.Abs(sum)) >= maxA)
                    {
                        maxA = d; imax = i;
                    }
                }

                // Swaps the pivot row into position j. Only tmpSize[imax] needs the moved scale,
                // because row j's scale is never read again.
                if (j != imax)
                {
                    for (k = 0; k < n; k++)
                    {
                        d = a[imax, k]; a[imax, k] = a[j, k]; a[j, k] = d;
                    }
                    tmpSize[imax] = tmpSize[j];
                }

                index[j] = imax;

                // A pivot with magnitude 1e-6 or less counts as singular, even if the exact matrix
                // is not.
                if (Math.Abs(a[j, j]) <= 1e-6)
                    return 0;

                // Dividing the entries below the diagonal by the pivot turns them into L's
                // multipliers. The last column has no such entries.
                if (j != n - 1)
                {
                    tmp = 1f / a[j, j];
                    for (i = j + 1; i < n; i++)
                        a[i, j] *= tmp;
                }
            }
            return 1;
        }

        /// <summary>
        /// Solves A x = b in place, using the a and index produced by LUFactorLinearSystem. x holds
        /// b on entry and the solution on return.
        /// </summary>
        private static void LUSolveLinearSystem(Storage2D<float> a, int[] index, float[] x)
        {

            int i, ii, ip, j;
            float sum;
            int n = index.Length;

            // ii marks the first nonzero entry of the permuted right-hand side. Until one appears
            // the forward sums are skipped, which saves work for unit vectors such as those
            // InvertMatrix passes in.
            ii = -1;
            for (i = 0; i < n; i++)
            {
                // Applies the recorded row swaps to x during forward substitution, so b needs no
                // separate permutation step.
                ip = index[i];
                sum = x[ip];
                x[ip] = x[i];
                if (ii >= 0)
                {
                    for (j = ii; j <= i - 1; j++)
                        sum -= a[i, j] * x[j];
                }
                else if (sum != 0f)
                    ii = i;
                x[i] = sum;
            }

            // Back substitution through U, dividing by each diagonal pivot.
            for (i = n - 1; i >= 0; i--)
            {
                sum = x[i];
                for (j = i + 1; j < n; j++)
                    sum -= a[i, j] * x[j];
                x[i] = sum / a[i, i];
            }
        }

        /// <summary>
        /// Allowed only for matrices with one row or one column. The Vector is created from the
        /// matrix's Rows, Cols, Stride, Offset, StepSize and RawData.
        /// </summary>
        public static explicit operator Vector(Matrix m)
        {

            if (m.Rows != 1 && m.Cols != 1)
                throw new System.ArgumentException("The given matrix is no vector");

            var v = new Vector();
            v.Create(m.Rows, m.Cols, m.Stride, m.Offset, m.StepSize, m.RawData);
            return v;
        }

        /// <summary>
        /// Replaces this matrix with its inverse and throws for a non-square matrix.
        /// </summary>
        public void Invert()
        {
            if (Rows != Cols)
                throw new Exception("Matrix must be square");

            int size = Rows;

            int[] tmp1Size = new int[size];
            float[] tmp2Size = new float[size];

            // Factoring overwrites its input, so a copy is factored and the inverse is written
            // into this. On a singular matrix InvertMatrix returns before writing anything, so
            // this is left unchanged when the exception is thrown.
            if (!(InvertMatrix(new Matrix(this), this, tmp1Size, tmp2Size)))
                throw new System.SystemException("Matrix is singular to working precision");
        }

        /// <summary>
        /// Returns a new Matrix built by the copy constructor.
        /// </summary>
        public override object Clone()
        {
            return new Matrix(this);
        }

    }


    /// <summary>
    /// Text converter for float matrices. Number tokens are recognized by the pattern passed to the
    /// base.
    /// </summary>
    public class MatrixTypeConverter : Storage2D.MatrixTypeConverter<float, Matrix>
    {

        /// <summary>
        /// The pattern takes an optional sign, optional integer digits, an optional point, required
        /// digits and an optional exponent. So "3", "-.5" and "1.2e-3" match in full, while from
        /// "1." it matches only the 1.
        /// </summary>
        public MatrixTypeConverter() : base(@"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?", TypeConverter.NamingConvention.FullName)
        {

        }

        /// <summary>
        /// An item containing ':' is expanded into a sequence through Maths.Float.Range.Parse. Any
        /// other item is a single float.Parse value and uses the invariant culture.
        /// </summary>
        protected override IEnumerable<float> ParseItem(string item)
        {
            if (item.Contains(':'))
                foreach (var c in Maths.Float.Range.Parse(item))
                    yield return c;
            else
               yield return float.Parse(item, CultureInfo.InvariantCulture);
        }


    }

    /// <summary>
    /// Spatial searches over float storage.
    /// </summary>
    public static class SpatialFun
    {

        /// <summary>
        /// Lazily yields every strict local maximum as (row, col, value). Border cells are never
        /// reported, and a peak that ties any neighbor is skipped, so flat plateaus yield nothing.
        /// </summary>
        public static IEnumerable<galverex.Collections.Tuple<int, int, float>> MaxLocs(Storage2D<float> val)
        {
            int rows = val.Rows;
            int cols = val.Cols;
            int c;
            // A single row is treated as a 1-D sequence through the single-index indexer; for
            // example, [1 3 2] yields (0, 1, 3). A one-by-one input lands here and yields nothing.
            if (rows == 1){
                for (c = 1; c < cols - 1; c++)
                    if (val[c] > val[c - 1] && val[c] > val[c + 1])
                        yield return new galverex.Collections.Tuple<int, int, float>(0, c, val[c]);
            }
            else if (cols == 1)
            {
                // A single column is handled the same way, with the found index reported as the
                // row.
                for (c = 1; c < rows - 1; c++)
                    if (val[c] > val[c - 1] && val[c] > val[c + 1])
                        yield return new galverex.Collections.Tuple<int, int, float>(c, 0, val[c]);
            }
            else {
                // Otherwise each interior cell must exceed all eight of its neighbors. Scanning
                // with columns outermost returns peaks column by column, and inputs with fewer
                // than three rows or columns yield nothing.
                for (c = 1; c < cols - 1; c++)
                {
                    for (int r = 1; r < rows - 1; r++)
                    {
                        if (val[r, c] > val[r - 1, c - 1] &&
                               val[r, c] > val[r - 1, c] &&
                               val[r, c] > val[r - 1, c + 1] &&
                               val[r, c] > val[r, c - 1] &&
                               val[r, c] > val[r, c + 1] &&
                               val[r, c] > val[r + 1, c - 1] &&
                               val[r, c] > val[r + 1, c] &&
                               val[r, c] > val[r + 1, c + 1])
                                    yield return new galverex.Collections.Tuple<int, int, float>(r, c, val[r, c]);
                    }
                }
            }
        
        }
    }
}
