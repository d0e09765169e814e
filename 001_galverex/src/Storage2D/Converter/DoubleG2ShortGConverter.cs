/*
 * Converts a generic double matrix to a generic short matrix of the same shape by truncating each
 * value into a new array of src.Size entries, in enumeration order.
 */
using galverex.TypeConverters;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2ShortGConverter : Converter<Matrix<double>, Matrix<short>>
    {
        public override Matrix<short> Convert(Matrix<double> src)
        {
            short[] arr = new short[src.Size];
            int cnt = 0;
            foreach (double d in src)
            {
                // Truncates to short, exactly as the specialised short converter does.
                arr[cnt++] = (short)d;
            }

            return new Matrix<short>(src.Rows, src.Cols, arr);
        }
    }
}
