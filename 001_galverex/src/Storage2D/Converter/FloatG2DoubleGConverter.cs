/*
 * Widens each float of a generic matrix to double, which loses nothing, and wraps the array in a
 * generic double matrix of the same shape.
 */
using galverex.TypeConverters;
using System;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class FloatG2DoubleGConverter : TypeConverters.Converter<Matrix<float>, Matrix<double>>
    {
        public override Matrix<double> Convert(Matrix<float> src)
        {
            double[] arr = new double[src.Size];
            int cnt = 0;
            foreach (float d in src)
            {
                arr[cnt++] = d;
            }

            return new Matrix<double>(src.Rows, src.Cols, arr);
        }
    }
}
