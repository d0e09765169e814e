using System;
using System.Collections.Generic;
using System.Linq;

namespace galverex.Storage2D.Double
{
    public static class MathFun
    {


        /// <summary>
        /// TResult may be a different Storage2D&lt;double&gt; type than the input, so the result
        /// can change kind while keeping the shape. The generic overloads below pass T twice to
        /// keep the input's type.
        /// </summary>
        public static TResult Sin<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            // The new() constraint is what allows the result to be built here. Create then fills
            // it with a fresh array of val.Size elements, so the input is never written to.
            TResult retVal = new TResult();
            retVal.Create(val.Rows,val.Cols,val.Rows,0,1,new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row,col) => Math.Sin(val[row,col]));
            return retVal;
        }


        public static T Sin<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Sin<T,T>(val);
        }

        public static TResult Cos<T,TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Cos(val[row, col]));
            return retVal;
        }


        public static T Cos<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Cos<T,T>(val);
        }

        public static TResult Tan<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Tan(val[row, col]));
            return retVal;
        }


        public static T Tan<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Tan<T, T>(val);
        }

        /// <summary>
        /// Elements outside [-1, 1] produce NaN. The same holds for Acos.
        /// </summary>
        public static TResult Asin<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Asin(val[row, col]));
            return retVal;
        }


        public static T Asin<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Asin<T, T>(val);
        }

        public static TResult Acos<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Acos(val[row, col]));
            return retVal;
        }


        public static T Acos<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Acos<T, T>(val);
        }


        public static TResult Atan<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Atan(val[row, col]));
            return retVal;
        }


        public static T Atan<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Atan<T, T>(val);
        }

        public static TResult Sinh<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Sinh(val[row, col]));
            return retVal;
        }


        public static T Atan2<T>(T y,T x) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Atan2<T,T,T>(y,x);
        }

        /// <summary>
        /// The first argument is y and the second is x, matching Math.Atan2. Swapping them gives
        /// the complementary angle, not an error. For example, y 1 and x 0 give π/2.
        /// </summary>
        public static TResult Atan2<T1,T2,TResult>(T1 y, T2 x) where T1 : Storage2D<double> where T2 : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            // Both shapes are checked before any allocation, so a mismatch throws without creating
            // a result.
            if (y.Rows != x.Rows)
                throw new ArgumentException("dimensions must agree (rows)");
            if (y.Cols != x.Cols)
                throw new ArgumentException("dimensions must agree (columns");
            TResult retVal = new TResult();
            retVal.Create(y.Rows, y.Cols, y.Rows, 0, 1, new double[y.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Atan2(y[row, col], x[row, col]));
            return retVal;
        }

        public static T Sinh<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Sinh<T, T>(val);
        }
        public static TResult Cosh<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Cosh(val[row, col]));
            return retVal;
        }


        public static T Cosh<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Cosh<T, T>(val);
        }

        public static TResult Tanh<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Tanh(val[row, col]));
            return retVal;
        }


        public static T Tanh<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Tanh<T, T>(val);
        }

        public static TResult Ceiling<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Ceiling(val[row, col]));
            return retVal;
        }


        public static T Ceiling<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Ceiling<T, T>(val);
        }

        public static TResult Floor<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Floor(val[row, col]));
            return retVal;
        }


        public static T Floor<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Floor<T, T>(val);
        }

        /// <summary>
        /// Math.Round without a mode rounds halves to the even neighbour, so 2.5 becomes 2 and 3.5
        /// becomes 4.
        /// </summary>
        public static TResult Round<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Round(val[row, col]));
            return retVal;
        }


        public static T Round<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Round<T, T>(val);
        }

        /// <summary>
        /// Negative elements yield NaN rather than an exception, so the result keeps the input's
        /// shape in every case.
        /// </summary>
        public static TResult Sqrt<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Sqrt(val[row, col]));
            return retVal;
        }


        public static T Sqrt<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Sqrt<T, T>(val);
        }

        /// <summary>
        /// Zero gives negative infinity and negative elements give NaN. No exception is raised.
        /// </summary>
        public static TResult Log<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Log(val[row, col]));
            return retVal;
        }


        public static T Log<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Log<T, T>(val);
        }

        public static TResult Log10<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Log10(val[row, col]));
            return retVal;
        }

        public static T Log10<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Log10<T, T>(val);
        }


        /// <summary>
        /// Math.Log with a base returns NaN for a base of 1, a negative base, or a negative
        /// element. For example, val 8 with basis 2 gives 3.
        /// </summary>
        public static TResult Log<T, TResult>(T val, double basis) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Log(val[row, col],basis));
            return retVal;
        }


        public static T Log<T>(T val, double basis) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Log<T, T>(val,basis);
        }


        /// <summary>
        /// This is the element-wise product, not a matrix product. Both operands must have
        /// identical rows and columns, and [2,3]·[4,5] gives [8,15].
        /// </summary>
        public static TResult Mul<T1, T2, TResult>(T1 v1, T2 v2) where T1 : Storage2D<double> where T2 : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            if (v1.Rows != v2.Rows)
                throw new ArgumentException("dimensions must agree (rows)");
            if (v1.Cols != v2.Cols)
                throw new ArgumentException("dimensions must agree (columns");
            TResult retVal = new TResult();
            retVal.Create(v1.Rows, v1.Cols, v1.Rows, 0, 1, new double[v1.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => v1[row, col] * v2[row,col]);
            return retVal;

        }

        public static T Mul<T>(T v1, T v2) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Mul<T,T,T>(v1, v2);
        }


        public static TResult Exp<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Exp(val[row, col]));
            return retVal;
        }


        public static T Exp<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Exp<T, T>(val);
        }

        /// <summary>
        /// This overload has no single-type shortcut because the result holds int rather than
        /// double. The storage passed to Create is an int array to match. Math.Sign throws
        /// ArithmeticException on NaN, so one NaN element aborts the whole call.
        /// </summary>
        public static TResult Sign<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<int>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new int[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Sign(val[row, col]));
            return retVal;
        }


        public static TResult Abs<T, TResult>(T val) where T : Storage2D<double> where TResult : Storage2D<double>, new()
        {
            TResult retVal = new TResult();
            retVal.Create(val.Rows, val.Cols, val.Rows, 0, 1, new double[val.Size]);
            ///attention it has to be assigned to a proper type because no type-check will take place otherwise
            retVal.Set((row, col) => Math.Abs(val[row, col]));
            return retVal;
        }


        public static T Abs<T>(T val) where T : Storage2D<double>, new()
        {
            return galverex.Storage2D.Double.MathFun.Abs<T, T>(val);
        }


        public static T Transpose<T>(T val) where T : Storage2D<double>
        {
            // Clone is used so that the in-place Transpose below leaves val unchanged. The cast
            // assumes Clone returns the same runtime type as val.
            T neu = (T)val.Clone();
            neu.Transpose();
            return neu;
        }

        public static Matrix Invert(Matrix val)
        {
            // The copy constructor keeps the caller's matrix intact because Invert works in place.
            Matrix neu = new Matrix(val);
            neu.Invert();
            return neu;
        }


        /// <summary>
        /// Each row of m is one observation and y must hold one value per row of m. The returned
        /// vector has as many entries as m has columns.
        /// </summary>
        public static Vector LinReg(Matrix m,Vector y)
        {
            ///make a copy because m is passed by reference and we
            ///need it in an unchanged state
            Matrix mtrans = new Matrix(m);
            mtrans.Transpose();
            // For an n×k design matrix m this is k×k. For example, 3 observations of 2 predictors
            // give a 2×2 matrix, so the cost of the inversion depends on the column count, not the
            // row count.
            Matrix mleft = mtrans * m;
            // Inverting in place is allowed because mleft is a fresh product and not shared with
            // the caller. If the columns of m are linearly dependent, mᵀm is singular and what
            // Invert does then decides the outcome.
            mleft.Invert();
            // The explicit Matrix-to-Vector operator turns the product into a Vector. The result is
            // (mᵀm)⁻¹ mᵀ y, the least-squares solution of the normal equations, with one coefficient
            // per column of m.
            return (Vector)(mleft * mtrans * (Storage2D<double>)y);
        }


        /// <summary>
        /// The sum starts at 0 and each output element is the running total so far. For example,
        /// [1,2,3] gives [1,3,6]. An empty sequence gives an empty vector.
        /// </summary>
        public static Vector CumSum(IEnumerable<double> v)
        {
            List<double> lst = new List<double>();
            
            // The enumerator is walked once, so a sequence that can only be read once still works.
            IEnumerator<double> e = v.GetEnumerator();
            double last = 0;
            while(e.MoveNext())
            {
                last = last + e.Current;
                lst.Add(last);
            }

            return new Vector(lst.ToArray<double>(),false);
        }

        /// <summary>
        /// Same result as the sequence overload, but read by index. The first element seeds the
        /// running total.
        /// </summary>
        public static Vector CumSum(galverex.Storage2D.Vector<double> v)
        {
            int size = v.Size;
            double[] vals = new double[size];
            vals[0] = v[0];
            for (int i = 1; i < size; i++)
            {
                vals[i] = vals[i - 1] + v[i];
            }
            return new Vector(vals, false);
        }

        /// <summary>
        /// This sums down each column independently, so rows accumulate and columns stay separate.
        /// For example, [[1,2],[3,4]] gives [[1,2],[4,6]].
        /// </summary>
        public static Matrix CumSum(IStorage2D<double> m)
        {
            int rs = m.Rows;
            int cs = m.Cols;
            
            Matrix retVal = new Matrix(rs,cs);
            
            // Row 0 is copied first because every later row adds onto the row above it in retVal.
            for(int i = 0; i < cs; i++)
            {
                retVal[0, i] = m[0, i];
            }

            // Rows must be processed in ascending order, since row i reads the already accumulated
            // row i-1.
            for (int i = 1; i < rs; i++)
            {
                for(int j = 0; j < cs; j++)
                {
                    retVal[i, j] = retVal[i - 1, j] + m[i, j];
                }
            }
            
            return retVal;
        }



    }
}
