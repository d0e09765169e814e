/*
 * Truncates each value of a generic double matrix into a new int array of src.Size entries, which
 * becomes a generic int matrix of the same shape; NaN or out-of-range values give an unspecified
 * int.
 */
using galverex.TypeConverters;
using System;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2IntGConverter : TypeConverters.Converter<Matrix<double>, Matrix<int>>
    {
        public override Matrix<int> Convert(Matrix<double> src)
        {
            int[] arr = new int[src.Size];
            int cnt = 0;
            foreach (double d in src)
            {
                // Truncates toward zero. For example, 2.9 becomes 2 and -2.9 becomes -2.
                arr[cnt++] = (int)d;
            }

            return new Matrix<int>(src.Rows, src.Cols, arr);
        }
    }
}
