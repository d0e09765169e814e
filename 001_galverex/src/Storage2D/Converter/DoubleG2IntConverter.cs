/*
 * Truncates each value of a generic double matrix to int and builds the specialised int matrix
 * with the source's Rows and Cols, filling an array of src.Size entries in enumeration order.
 */
using galverex.TypeConverters;
using IntMatrix = galverex.Storage2D.Integer.Matrix;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2IntConverter : Converter<Matrix<double>, IntMatrix>
    {
        public override IntMatrix Convert(Matrix<double> src)
        {
            int[] arr = new int[src.Size];
            int cnt = 0;
            foreach (double d in src)
            {
                // Truncates the double toward zero.
                arr[cnt++] = (int)d;
            }

            return new IntMatrix(src.Rows, src.Cols, arr);
        }
    }
}
