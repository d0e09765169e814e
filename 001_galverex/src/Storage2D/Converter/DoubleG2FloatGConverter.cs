/*
 * Narrows each value of a generic double matrix to float and wraps the array in a generic float
 * matrix with the source's Rows and Cols.
 */
using galverex.TypeConverters;
using System;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2FloatGConverter : TypeConverters.Converter<Matrix<double>, Matrix<float>>
    {
        public override Matrix<float> Convert(Matrix<double> src)
        {
            float[] arr = new float[src.Size];
            int cnt = 0;
            foreach (double d in src)
            {
                // Rounds to the nearest float; values too large for float become infinity, and NaN
                // stays NaN.
                arr[cnt++] = (float)d;
            }

            return new Matrix<float>(src.Rows, src.Cols, arr);
        }
    }
}
