using System;
using System.Collections;
using System.Collections.Generic;
namespace galverex.Storage2D.Float
{
    public static class MathFun
    {
        #region Sin, Cos, ...
        /// <summary>
        /// Computes the sinus of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the sinus shall be computed.</param>
        /// <returns>Sinus of the input.</returns>
        public static TRes Sin<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>,new()
        {
            TRes res = new TRes(); 
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // The angle is widened to double for Math.Sin and the result cast back to float. The
            // result gets a fresh array of val.Size elements, so it never shares storage with val.
            res.Set((row, col) => (float)Math.Sin(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the sinus of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the sinus shall be computed.</param>
        /// <returns>Sinus of the input.</returns>
        public static T Sin<T>(T val) where T : Storage2D<float>,new()
        {
            // This forwards with the output type equal to the input type.
            return Sin<T,T>(val);
        }

        /// <summary>
        /// Computes the cosines of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the cosine shall be computed.</param>
        /// <returns>Cosine of the input.</returns>
        public static TRes Cos<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            res.Set((row, col) => (float)Math.Cos(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the cosines of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the cosine shall be computed.</param>
        /// <returns>Cosine of the input.</returns>
        public static T Cos<T>(T val) where T : Storage2D<float>, new()
        {
            return Cos<T,T>(val);
        }

        /// <summary>
        /// Computes the tangents of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the tangent shall be computed.</param>
        /// <returns>Tangent of the input.</returns>
        public static TRes Tan<T, TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // Near odd multiples of π/2 the result becomes very large in magnitude, since float
            // cannot hit π/2 exactly.
            res.Set((row, col) => (float)Math.Tan(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the tangents of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the tangent shall be computed.</param>
        /// <returns>Tangent of the input.</returns>
        public static T Tan<T>(T val) where T : Storage2D<float>, new()
        {
            return Tan<T,T>(val);
        }

        /// <summary>
        /// Computes the arcsines of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the arcsine shall be computed.</param>
        /// <returns>Arcsine of the input.</returns>
        public static TRes Asin<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>,new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // Elements outside [-1, 1] become NaN.
            res.Set((row, col) => (float)Math.Asin(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the arcsines of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the arcsine shall be computed.</param>
        /// <returns>Arcsine of the input.</returns>
        public static T Asin<T>(T val) where T : Storage2D<float>, new()
        {
            return Asin<T,T>(val);
        }

        /// <summary>
        /// Computes the arccosines of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the arccosine shall be computed.</param>
        /// <returns>Arccosine of the input.</returns>
        public static TRes Acos<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // Elements outside [-1, 1] become NaN.
            res.Set((row, col) => (float)Math.Acos(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the arccosines of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the arccosine shall be computed.</param>
        /// <returns>Arccosine of the input.</returns>
        public static T Acos<T>(T val) where T : Storage2D<float>, new()
        {
            return Acos<T,T>(val);
        }

        /// <summary>
        /// Computes the arctangents of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the arctangent shall be computed.</param>
        /// <returns>Arctangent of the input.</returns>
        public static TRes Atan<T, TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            res.Set((row, col) => (float)Math.Atan(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the arctangents of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the arctangent shall be computed.</param>
        /// <returns>Arctangent of the input.</returns>
        public static T Atan<T>(T val) where T : Storage2D<float>, new()
        {
            return Atan<T,T>(val);
        }

        /// <summary>
        /// Computes the hyperbolic sine of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the hyperbolic sine shall be computed.</param>
        /// <returns>Hyperbolic sine of the input.</returns>
        public static TRes Sinh<T, TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // As with Exp, large magnitudes exceed float's range after the cast and give
            // ±infinity.
            res.Set((row, col) => (float)Math.Sinh(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the arctangent 2 of the values of two real-valued vectors or matrices.
        /// </summary>
        /// <typeparam name="T">Type of the input.</typeparam>
        /// <param name="y">Input 1.</param>
        /// <param name="x">Input 2.</param>
        /// <returns>Arctangent 2 of (y/x).</returns>
        public static T Atan2<T>(T y, T x) where T : Storage2D<float>, new()
        {
            // Both inputs and the output share one type here; the shape checks are done in the
            // three-type overload.
            return Atan2<T,T,T>(y,x);
        }

        /// <summary>
        /// Computes the arctangent 2 of the values of two real-valued vectors or matrices.
        /// </summary>
        /// <typeparam name="T1">Type of the first input.</typeparam>
        /// <typeparam name="T2">Type of the second input.</typeparam>
        /// <typeparam name="TRes">Type of the output.</typeparam>
        /// <param name="y">Input 1.</param>
        /// <param name="x">Input 2.</param>
        /// <returns>Arctangent 2 of (y/x).</returns>
        public static TRes Atan2<T1,T2,TRes>(T1 y, T2 x) where T1 : Storage2D<float> where T2 : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            if (y.Rows != x.Rows)
            {
                // Rows are checked before columns, so a pair that differs in both reports the row
                // mismatch.
                throw new ArgumentException("dimensions must agree (rows)");
            }
            if (y.Cols != x.Cols)
            {
                throw new ArgumentException("dimensions must agree (columns");
            }

            TRes res = new TRes();
            res.Create(y.Rows, y.Cols, y.Rows, 0, 1, new float[y.Size]);
            // y comes first, as in Math.Atan2, and the signs of both inputs pick the quadrant: y =
            // 1, x = -1 gives about 2.356 (3π/4), not the -0.785 that Atan(y/x) would give.
            res.Set((row, col) => (float)Math.Atan2(y[row, col], x[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the hyperbolic sine of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the hyperbolic sine shall be computed.</param>
        /// <returns>Hyperbolic sine of the input.</returns>
        public static T Sinh<T>(T val) where T : Storage2D<float>, new()
        {
            return Sinh<T,T>(val);
        }

        /// <summary>
        /// Computes the hyperbolic cosine of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the hyperbolic cosine shall be computed.</param>
        /// <returns>Hyperbolic cosine of the input.</returns>
        public static TRes Cosh<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // Cosh overflows to positive infinity after the float cast for |x| above about 89.4.
            res.Set((row, col) => (float)Math.Cosh(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the hyperbolic cosine of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the hyperbolic cosine shall be computed.</param>
        /// <returns>Hyperbolic cosine of the input.</returns>
        public static T Cosh<T>(T val) where T : Storage2D<float>, new()
        {
            return Cosh<T,T>(val);
        }

        /// <summary>
        /// Computes the hyperbolic tangent of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the hyperbolic tangent shall be computed.</param>
        /// <returns>Hyperbolic tangent of the input.</returns>
        public static TRes Tanh<T, TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            res.Set((row, col) => (float)Math.Tanh(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the hyperbolic tangent of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the hyperbolic tangent shall be computed.</param>
        /// <returns>Hyperbolic tangent of the input.</returns>
        public static T Tanh<T>(T val) where T : Storage2D<float>, new()
        {
            return Tanh<T,T>(val);
        }
        #endregion

        #region Ceiling, Floor, Round
        /// <summary>
        /// Computes the ceiling of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the ceiling shall be computed.</param>
        /// <returns>Ceiling of the input.</returns>
        public static TRes Ceiling<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            res.Set((row, col) => (float)Math.Ceiling(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the ceiling of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the ceiling shall be computed.</param>
        /// <returns>Ceiling of the input.</returns>
        public static T Ceiling<T>(T val) where T : Storage2D<float>, new()
        {
            return Ceiling<T,T>(val);
        }

        /// <summary>
        /// Computes the floor of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the floor shall be computed.</param>
        /// <returns>Floor of the input.</returns>
        public static TRes Floor<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            res.Set((row, col) => (float)Math.Floor(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the floor of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the floor shall be computed.</param>
        /// <returns>Floor of the input.</returns>
        public static T Floor<T>(T val) where T : Storage2D<float>, new()
        {
            return Floor<T,T>(val);
        }

        /// <summary>
        /// Computes the rounding of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the rounding shall be computed.</param>
        /// <returns>Rounding of the input.</returns>
        public static TRes Round<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // Math.Round without a mode rounds halves to the nearest even value, so 2.5 becomes 2
            // and 3.5 becomes 4.
            res.Set((row, col) => (float)Math.Round(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the rounded values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the rounding shall be computed.</param>
        /// <returns>Rounded values of the input.</returns>
        public static T Round<T>(T val) where T : Storage2D<float>, new()
        {
            return Round<T,T>(val);
        }
        #endregion

        #region Sqrt, Log, Exp, Mul, ...
        /// <summary>
        /// Computes the square root of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the square root shall be computed.</param>
        /// <returns>Square root of the input.</returns>
        public static TRes Sqrt<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // Negative elements become NaN rather than raising an error.
            res.Set((row, col) => (float)Math.Sqrt(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the square root of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the square root shall be computed.</param>
        /// <returns>Square root of the input.</returns>
        public static T Sqrt<T>(T val) where T : Storage2D<float>, new()
        {
            return Sqrt<T,T>(val);
        }

        /// <summary>
        /// Computes the natural logarithms of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the natural logarithm shall be computed.</param>
        /// <returns>Natural logarithm of the input.</returns>
        public static TRes Log<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // Zero gives negative infinity and negative values give NaN; no exception is raised.
            res.Set((row, col) => (float)Math.Log(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the natural logarithm of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the natural logarithm shall be computed.</param>
        /// <returns>Natural logarithm of the input.</returns>
        public static T Log<T>(T val) where T : Storage2D<float>, new()
        {
            return Log<T,T>(val);
        }

        /// <summary>
        /// Computes the logarithm (base 10)  of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the logarithm (base 10) shall be computed.</param>
        /// <returns>Logarithm (base 10) of the input.</returns>
        public static TRes Log10<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            res.Set((row, col) => (float)Math.Log10(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the logarithm (base 10) of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the logarithm (base 10) shall be computed.</param>
        /// <returns>Logarithm (base 10) of the input.</returns>
        public static T Log10<T>(T val) where T : Storage2D<float>, new()
        {
            return Log10<T,T>(val);
        }

        /// <summary>
        /// Computes the logarithm of the values of a real-valued vector or matrix with a given basis.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the logarithm shall be computed.</param>
        /// <param name="basis">Basis of the logarithm.</param>
        /// <returns>Logarithm of the input.</returns>
        public static TRes Log<T,TRes>(T val, float basis) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // Math.Log(a, b) returns NaN for a basis of 1 or a negative basis, and the result
            // follows Math.Log's rules for zero and negative values.
            res.Set((row, col) => (float)Math.Log(val[row, col], basis));
            return res;
        }

        /// <summary>
        /// Computes the logarithm of the values of a real-valued vector or matrix with a given basis.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the logarithm shall be computed.</param>
        /// <param name="basis">Basis of the logarithm.</param>
        /// <returns>Logarithm of the input.</returns>
        public static T Log<T>(T val, float basis) where T : Storage2D<float>, new()
        {
            return Log<T,T>(val,basis);
        }

        /// <summary>
        /// Performs element-wise multiplication of two real-valued vector or matrix objects.
        /// </summary>
        /// <typeparam name="T1">Type of the first vector or matrix.</typeparam>
        /// <typeparam name="T2">Type of the second vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the resulting vector or matrix.</typeparam>
        /// <param name="v1">First vector or matrix.</param>
        /// <param name="v2">Second vector or matrix.</param>
        /// <returns>Element-wise multiplication of both vectors or matrices.</returns>
        public static TRes Mul<T1,T2,TRes>(T1 v1, T2 v2) where T1 : Storage2D<float> where T2: Storage2D<float> where TRes : Storage2D<float>, new()
        {
            // Element-wise multiplication needs identical shapes. Rows are reported before
            // columns.
            if(v1.Rows != v2.Rows)
            {
                throw new ArgumentException("dimensions must agree (rows)");
            }
            if(v1.Cols != v2.Cols)
            {
                throw new ArgumentException("dimensions must agree (columns");
            }

            TRes res = new TRes();
            res.Create(v1.Rows, v1.Cols, v1.Rows, 0, 1, new float[v1.Size]);
            // The product is computed in float, so an element can overflow to infinity without any
            // error.
            res.Set((row, col) => v1[row, col] * v2[row, col]);
            return res;
        }

        /// <summary>
        /// Performs element-wise multiplication of two real-valued vector or matrix objects.
        /// </summary>
        /// <typeparam name="T">Type of the vectors or matrices.</typeparam>
        /// <param name="v1">First vector or matrix.</param>
        /// <param name="v2">Second vector or matrix.</param>
        /// <returns>Element-wise multiplication of both vectors or matrices.</returns>
        public static T Mul<T>(T v1, T v2) where T : Storage2D<float>, new()
        {
            return Mul<T,T,T>(v1,v2);
        }

        /// <summary>
        /// Computes the exponential function of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the exponential function shall be computed.</param>
        /// <returns>Exponential function of the input.</returns>
        public static TRes Exp<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            // The double result is narrowed to float, so inputs above about 88.7 give positive
            // infinity, for example exp(89) ≈ 4.5e38 exceeds float's maximum of about 3.4e38.
            res.Set((row, col) => (float)Math.Exp(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the exponential function of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the exponential function shall be computed.</param>
        /// <returns>Exponential function of the input.</returns>
        public static T Exp<T>(T val) where T : Storage2D<float>, new()
        {
            return Exp<T,T>(val);
        }

        /// <summary>
        /// Computes the sign of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the sign shall be computed.</param>
        /// <returns>Sign of the input.</returns>
        public static TRes Sign<T, TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<int>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new int[val.Size]);
            // Math.Sign returns -1, 0 or 1 as int, so the result has to be an int storage. There
            // is no single-type overload. A NaN element makes Math.Sign(float) throw
            // ArithmeticException.
            res.Set((row, col) => Math.Sign(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the absolute value of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input vector or matrix.</typeparam>
        /// <typeparam name="TRes">Type of the output vector or matrix.</typeparam>
        /// <param name="val">Input for which the absolute value shall be computed.</param>
        /// <returns>Absolute value of the input.</returns>
        public static TRes Abs<T,TRes>(T val) where T : Storage2D<float> where TRes : Storage2D<float>, new()
        {
            TRes res = new TRes();
            res.Create(val.Rows, val.Cols, val.Rows, 0, 1, new float[val.Size]);
            res.Set((row, col) => Math.Abs(val[row, col]));
            return res;
        }

        /// <summary>
        /// Computes the absolute value of the values of a real-valued vector or matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input and output vector or matrix.</typeparam>
        /// <param name="val">Input for which the absolute value shall be computed.</param>
        /// <returns>Absolute value of the input.</returns>
        public static T Abs<T>(T val) where T : Storage2D<float>, new()
        {
            return Abs<T,T>(val);
        }

        /// <summary>
        /// Computes the transpose of a matrix.
        /// </summary>
        /// <typeparam name="T">Type of the input.</typeparam>
        /// <param name="val">Input for which the transpose shall be computed.</param>
        /// <returns>Transpose of the input.</returns>
        public static T Transpose<T>(T val) where T : Storage2D<float>
        {
            // The clone is transposed, not val, so the caller's object is left unchanged.
            T res = (T)val.Clone();
            res.Transpose();
            return res;
        }

        /// <summary>
        /// Computes the inverse of a matrix.
        /// </summary>
        /// <param name="val">Input for which the inverse shall be computed.</param>
        /// <returns>Inverse of a matrix.</returns>
        public static Matrix Invert(Matrix val)
        {
            // The inverse is computed on a copy, so val keeps its values.
            Matrix res = new Matrix(val);
            res.Invert();
            return res;
        }

        /// <summary>
        /// Computes multivariable linear regression.
        /// </summary>
        /// <param name="m">Design-matrix.</param>
        /// <param name="y">Column-vector.</param>
        /// <returns>Row-vector or parameters.</returns>
        public static Vector LinReg(Matrix m, Vector y)
        {
            // The transpose is taken on a copy so that the caller's design matrix keeps its shape
            // for the product mt * m below.
            Matrix mt = new Matrix(m);
            mt.Transpose();

            Matrix inv = mt * m;
            inv.Invert();

            // This solves the normal equations (mᵀm)⁻¹ mᵀ y. The product is evaluated left to
            // right, so inv * mt is formed before y is applied. Inverting mᵀm requires the columns
            // of m to be linearly independent.
            return (Vector)(inv * mt * y);
        }

        /// <summary>
        /// Computes the cumulative sum of the values in a vector.
        /// </summary>
        /// <param name="v">Vector for which the cumulative sum shall be computed.</param>
        /// <returns>Cumulative sum of the values in the vector.</returns>
        public static Vector CumSum(IEnumerable<float> v)
        {
            List<float> resValues = new List<float>();
            // The input is enumerated once, so a sequence that can only be read once is fine here.
            IEnumerator<float> e = v.GetEnumerator();
            float sum = 0;
            while (e.MoveNext())
            {
                // The running sum is kept in float, so rounding error builds up over long
                // sequences. An empty sequence yields an empty vector.
                sum += e.Current;
                resValues.Add(sum);
            }
            return new Vector(resValues.ToArray(), false);
        }

        /// <summary>
        /// Computes the cumulative sum of the values in a vector.
        /// </summary>
        /// <param name="v">Vector for which the cumulative sum shall be computed.</param>
        /// <returns>Cumulative sum of the values in the vector.</returns>
        public static Vector CumSum(galverex.Storage2D.Vector<float> v)
        {
            int n = v.Size;
            float[] resValues = new float[n];
            // The first element seeds the sum, so the vector must hold at least one element.
            resValues[0] = v[0];
            for (int i = 1; i < n; ++i)
            {
                // Each entry adds one value to the previous partial sum, so [1, 2, 3] gives [1, 3,
                // 6].
                resValues[i] = resValues[i - 1] + v[i];
            }
            return new Vector(resValues, false);
        }

        /// <summary>
        /// Computes the column-wise cumulative sum of the values in the columns of a matrix.
        /// </summary>
        /// <param name="m">Matrix for which the cumulative sum of the columns shall be computed.</param>
        /// <returns>Column-wise cumulative sum of the values of the matrix.</returns>
        public static Matrix CumSum(IStorage2D<float> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;

            Matrix resMat = new Matrix(rows, cols);

            // Initial sum
            for (int col = 0; col < cols; ++col)
            {
                // The first row is copied unchanged and seeds every column's sum, so m must have
                // at least one row.
                resMat[0, col] = m[0, col];
            }

            // Remaining rows
            for (int row = 1; row < rows; ++row)
            {
                for (int col = 0; col < cols; ++col)
                {
                    // Each column is summed down its rows independently, so a column [1, 2, 3]
                    // becomes [1, 3, 6].
                    resMat[row, col] = resMat[row - 1, col] + m[row, col];
                }
            }

            return resMat;
        }
        #endregion
    }
}
