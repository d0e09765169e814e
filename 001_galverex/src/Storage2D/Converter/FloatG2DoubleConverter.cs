/*
 * Widens each float of a generic matrix to double and builds the specialised double matrix with
 * the source's Rows and Cols, keeping the source's enumeration order.
 */
using galverex.TypeConverters;
using DoubleMatrix = galverex.Storage2D.Double.Matrix;
using System;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class FloatG2DoubleConverter : TypeConverters.Converter<Matrix<float>, DoubleMatrix>
    {
        public override DoubleMatrix Convert(Matrix<float> src)
        {
            double[] arr = new double[src.Size];
            int cnt = 0;
            foreach (float f in src)
            {
                // Float-to-double conversion is exact, so casting the result back to float returns
                // the original value.
                arr[cnt++] = f;
            }

            return new DoubleMatrix(src.Rows, src.Cols, arr);
        }
    }
}
