using galverex.TypeConverters;
using IntMatrix = galverex.Storage2D.Short.Matrix;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2ShortConverter : Converter<Matrix<double>, IntMatrix>
    {
        public override IntMatrix Convert(Matrix<double> src)
        {
            short[] arr = new short[src.Size];
            int cnt = 0;
            foreach (double d in src)
            {
                // Truncates to short. Out-of-range results follow the unchecked cast rules.
                arr[cnt++] = (short)d;
            }

            return new IntMatrix(src.Rows, src.Cols, arr);
        }
    }
}
