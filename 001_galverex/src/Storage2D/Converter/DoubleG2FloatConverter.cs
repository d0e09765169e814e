/*
 * Narrows each value of a generic double matrix to float, in the source's enumeration order, and
 * builds a specialised float matrix with the same Rows and Cols.
 */
using galverex.TypeConverters;
using FloatMatrix = galverex.Storage2D.Float.Matrix;
using System;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2FloatConverter : TypeConverters.Converter<Matrix<double>, FloatMatrix>
    {
        public override FloatMatrix Convert(Matrix<double> src)
        {
            float[] arr = new float[src.Size];
            int cnt = 0;
            foreach (double d in src)
            {
                // The cast rounds to the nearest float, and magnitudes beyond float range become
                // infinity.
                arr[cnt++] = (float)d;
            }

            return new FloatMatrix(src.Rows, src.Cols, arr);
        }
    }
}
