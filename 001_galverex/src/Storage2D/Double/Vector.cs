/*
 * Provides a double-valued Vector whose arithmetic and comparison operators allocate a new array
 * and return a new vector; every constructor forwards to Vector<double>. The operators hand their
 * operands to private helpers typed on Storage2D<double>, and these share one scheme. They check
 * shapes where two operands meet, fill a column-major result of Rows * Cols entries, and run
 * sequentially or with Parallel.For, depending on the shared Storage2D<double>._cpuCount. The
 * result's transpose flag is set only when the shape has one row and more than one column. The
 * comparisons build a Bool Vector the same way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BoolVec = galverex.Storage2D.Bool.Vector;

namespace galverex.Storage2D.Double
{
    public class Vector : Vector<double>
    {
        #region Constructors

        public Vector()
            : base()
        {
        }

        public Vector(int size, bool transpose = false)
            : base(size, transpose)
        {
        }

        public Vector(int size, double v, bool transpose = false)
            : base(size, v, transpose)
        {
        }

        public Vector(IEnumerable<double> v, bool transpose = false)
            : base(v, transpose)
        {
        }

        public Vector(double[] v, bool transpose = false)
            : base(v, transpose)
        {
        }

        public Vector(ICollection<double> v, bool transpose = false)
            : base(v, transpose)
        {
        }

        public Vector(Vector v)
            : base(v)
        {
        }

        #endregion Constructors

        #region Arithmetic

        #region Add

        /// <summary>
        /// Both operands must have identical Rows and Cols, so a 1 by 3 vector plus a 3 by 1 vector
        /// throws the Rows error even though both hold three values.
        /// </summary>
        private static Vector Add(Storage2D<double> left, Storage2D<double> right)
        {
            int rowCount = left.Rows;
            int colCount = left.Cols;
            if (rowCount != right.Rows)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            }

            if (colCount != right.Cols)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            }

            // Results are stored column-major: element (i, j) goes to index i + j * rowCount, so
            // in a 3 by 2 shape, element (1, 1) lands at index 4.
            int size = rowCount * colCount;
            double[] sum = new double[size];
            // The <= 1 test short-circuits first, which also keeps 2500 / _cpuCount from dividing
            // by zero. With 4 CPUs the cutoff is 625, so 600 elements run on one thread and 700
            // run in parallel.
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        sum[i + offset] = left[i, j] + right[i, j];
                    }
                }
            }
            else
            {
                // Parallel work runs over the longer dimension. Here the lambda's i is the column
                // and j the row, the reverse of the sequential loop, and each column fills its own
                // contiguous block starting at i * rowCount.
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            sum[j + offset] = left[j, i] + right[j, i];
                        }
                    });
                }
                else
                {
                    // One task per row writes at stride rowCount; no two rows share an index, so
                    // the array is filled without locking.
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            sum[i + (j * rowCount)] = left[i, j] + right[i, j];
                        }
                    });
                }
            }

            // A 1 by 5 result is flagged as transposed, while 5 by 1 and 1 by 1 results are not.
            return new Vector(sum, rowCount == 1 && colCount != 1);
        }

        /// <summary>
        /// Adding a scalar needs no shape check; the result keeps left's shape and uses the same
        /// cutoff and partitioning as the two-operand Add.
        /// </summary>
        private static Vector Add(Storage2D<double> left, double v)
        {
            int rowCount = left.Rows;
            int colCount = left.Cols;
            int size = rowCount * colCount;
            double[] sum = new double[size];
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        sum[i + offset] = left[i, j] + v;
                    }
                }
            }
            else
            {
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            sum[j + offset] = left[j, i] + v;
                        }
                    });
                }
                else
                {
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            sum[i + (j * rowCount)] = left[i, j] + v;
                        }
                    });
                }
            }

            return new Vector(sum, rowCount == 1 && colCount != 1);
        }

        public static Vector operator +(Vector left, Vector right)
        {
            return Add(left, right);
        }

        public static Vector operator +(Vector left, double right)
        {
            return Add(left, right);
        }

        /// <summary>
        /// Addition commutes, so a scalar on the left reuses Add with the operands swapped.
        /// </summary>
        public static Vector operator +(double left, Vector right)
        {
            return Add(right, left);
        }

        #endregion Add

        #region Sub

        /// <summary>
        /// Uses the same shape rule and layout as Add, but the operand order decides the sign of
        /// each entry.
        /// </summary>
        private static Vector Sub(Storage2D<double> left, Storage2D<double> right)
        {
            int rowCount = left.Rows;
            int colCount = left.Cols;
            if (rowCount != right.Rows)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            }

            if (colCount != right.Cols)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            }

            int size = rowCount * colCount;
            double[] sum = new double[size];
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        sum[i + offset] = left[i, j] - right[i, j];
                    }
                }
            }
            else
            {
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            sum[j + offset] = left[j, i] - right[j, i];
                        }
                    });
                }
                else
                {
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            sum[i + (j * rowCount)] = left[i, j] - right[i, j];
                        }
                    });
                }
            }

            return new Vector(sum, rowCount == 1 && colCount != 1);
        }

        private static Vector Sub(Storage2D<double> left, double v)
        {
            int rowCount = left.Rows;
            int colCount = left.Cols;
            int size = rowCount * colCount;
            double[] diff = new double[size];
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        diff[i + offset] = left[i, j] - v;
                    }
                }
            }
            else
            {
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            diff[j + offset] = left[j, i] - v;
                        }
                    });
                }
                else
                {
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            diff[i + (j * rowCount)] = left[i, j] - v;
                        }
                    });
                }
            }

            return new Vector(diff, rowCount == 1 && colCount != 1);
        }

        /// <summary>
        /// Subtraction does not commute, so a scalar on the left gets its own helper that computes
        /// v - right[i, j]; for example, 5 - [1, 2] gives [4, 3].
        /// </summary>
        private static Vector Sub(double v, Storage2D<double> right)
        {
            int rowCount = right.Rows;
            int colCount = right.Cols;
            int size = rowCount * colCount;
            double[] diff = new double[size];
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        diff[i + offset] = v - right[i, j];
                    }
                }
            }
            else
            {
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            diff[j + offset] = v - right[j, i];
                        }
                    });
                }
                else
                {
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            diff[i + (j * rowCount)] = v - right[i, j];
                        }
                    });
                }
            }

            return new Vector(diff, rowCount == 1 && colCount != 1);
        }

        public static Vector operator -(Vector left, Vector right)
        {
            return Sub(left, right);
        }

        public static Vector operator -(Vector left, double right)
        {
            return Sub(left, right);
        }

        public static Vector operator -(double left, Vector right)
        {
            // Overload resolution picks Sub(double, Storage2D<double>) here, which keeps the
            // scalar as the minuend.
            return Sub(left, right);
        }

        /// <summary>
        /// Negates each element into a new array; with a single operand there is no shape to check.
        /// </summary>
        public static Vector operator -(Vector right)
        {
            int rowCount = right.Rows;
            int colCount = right.Cols;
            int size = rowCount * colCount;
            double[] neg = new double[size];
            // Uses the same cutoff as the helpers; with 2 CPUs, the limit is 1250 elements.
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        neg[i + offset] = -right[i, j];
                    }
                }
            }
            else
            {
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            neg[j + offset] = -right[j, i];
                        }
                    });
                }
                else
                {
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            neg[i + (j * rowCount)] = -right[i, j];
                        }
                    });
                }
            }

            return new Vector(neg, rowCount == 1 && colCount != 1);
        }

        #endregion Sub

        #region Mul

        /// <summary>
        /// This class defines only scalar multiplication; each element is scaled into a new array
        /// of the same shape.
        /// </summary>
        private static Vector Mul(Storage2D<double> left, double v)
        {
            int rowCount = left.Rows;
            int colCount = left.Cols;
            int size = rowCount * colCount;
            double[] mul = new double[size];
            // The cutoff uses integer division: with 8 CPUs, 2500 / 8 is 312, so 312 elements
            // already go parallel.
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        mul[i + offset] = left[i, j] * v;
                    }
                }
            }
            else
            {
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            mul[j + offset] = left[j, i] * v;
                        }
                    });
                }
                else
                {
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            mul[i + (j * rowCount)] = left[i, j] * v;
                        }
                    });
                }
            }

            return new Vector(mul, rowCount == 1 && colCount != 1);
        }

        public static Vector operator *(Vector left, double right)
        {
            return Mul(left, right);
        }

        public static Vector operator *(double left, Vector right)
        {
            // A scalar on the left reuses Mul with the arguments swapped.
            return Mul(right, left);
        }

        #endregion Mul

        #endregion Arithmetic

        #region Numeric Pedicates

        /// <summary>
        /// Compares element by element: an entry is true where left exceeds right at the same
        /// position, and a NaN on either side gives false. Shapes must match, as in Add.
        /// </summary>
        private static BoolVec Greater(Storage2D<double> left, Storage2D<double> right)
        {
            int rowCount = left.Rows;
            int colCount = left.Cols;
            if (rowCount != right.Rows)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            }

            if (colCount != right.Cols)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            }

            int size = rowCount * colCount;
            bool[] greater = new bool[size];
            // Reuses the same cutoff and column-major layout, so entry k of the bool array lines
            // up with entry k of a double result of the same shape.
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        greater[i + offset] = left[i, j] > right[i, j];
                    }
                }
            }
            else
            {
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            greater[j + offset] = left[j, i] > right[j, i];
                        }
                    });
                }
                else
                {
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            greater[i + (j * rowCount)] = left[i, j] > right[i, j];
                        }
                    });
                }
            }

            return new BoolVec(greater, rowCount == 1 && colCount != 1);
        }

        /// <summary>
        /// Uses strict &lt;, so equal entries give false in both Greater and Smaller; for example,
        /// [1, 5] &lt; [2, 5] gives [true, false].
        /// </summary>
        private static BoolVec Smaller(Storage2D<double> left, Storage2D<double> right)
        {
            int rowCount = left.Rows;
            int colCount = left.Cols;
            if (rowCount != right.Rows)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Rows");
            }

            if (colCount != right.Cols)
            {
                throw new ArgumentException("Matrix Dimensions must agree: Cols");
            }

            int size = rowCount * colCount;
            bool[] smaller = new bool[size];
            if (Storage2D<double>._cpuCount <= 1 || size < 2500 / Storage2D<double>._cpuCount)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int offset = j * rowCount;
                    for (int i = 0; i < rowCount; i++)
                    {
                        smaller[i + offset] = left[i, j] < right[i, j];
                    }
                }
            }
            else
            {
                if (colCount >= rowCount)
                {
                    Parallel.For(0, colCount, i =>
                    {
                        int offset = i * rowCount;
                        for (int j = 0; j < rowCount; j++)
                        {
                            smaller[j + offset] = left[j, i] < right[j, i];
                        }
                    });
                }
                else
                {
                    Parallel.For(0, rowCount, i =>
                    {
                        for (int j = 0; j < colCount; j++)
                        {
                            smaller[i + (j * rowCount)] = left[i, j] < right[i, j];
                        }
                    });
                }
            }

            return new BoolVec(smaller, rowCount == 1 && colCount != 1);
        }

        public static BoolVec operator >(Vector left, Vector right)
        {
            return Greater(left, right);
        }

        public static BoolVec operator <(Vector left, Vector right)
        {
            return Smaller(left, right);
        }

        #endregion Numeric Pedicates

        #region Abstracts

        /// <summary>
        /// Builds the clone with the copy constructor, so its runtime type is this Vector rather
        /// than Vector&lt;double&gt;.
        /// </summary>
        public override object Clone()
        {
            return new Vector(this);
        }

        #endregion Abstracts
    }
}
