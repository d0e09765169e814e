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
                // Casts through float first, so large doubles are rounded before being truncated
                // toward zero.
                float f = (float)d;
                arr[cnt++] = (int)f;
            }

            return new IntMatrix(src.Rows, src.Cols, arr);
        }
    }
}
