/*
 * Truncates each value of a generic double matrix to short and builds the specialised short matrix
 * with the source's Rows and Cols, using an array of src.Size entries filled in enumeration order.
 */
using galverex.TypeConverters;
using ShortMatrix = galverex.Storage2D.Short.Matrix;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2ShortConverter : Converter<Matrix<double>, ShortMatrix>
    {
        public override ShortMatrix Convert(Matrix<double> src)
        {
            short[] arr = new short[src.Size];
            int cnt = 0;
            foreach (double d in src)
            {
                // Truncates to short. Out-of-range results follow the unchecked cast rules.
                arr[cnt++] = (short)d;
            }

            return new ShortMatrix(src.Rows, src.Cols, arr);
        }
    }
}
