using galverex.TypeConverters;
using System;
using System.Globalization;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2StringGConverter : TypeConverters.Converter<Matrix<double>, Matrix<string>>
    {
        public override Matrix<string> Convert(Matrix<double> src)
        {
            string[] arr = new string[src.Size];
            int cnt = 0;
            foreach (double d in src)
            {
                // Formats the full double, using the invariant culture so the decimal point is
                // always '.'.
                arr[cnt++] = d.ToString(CultureInfo.InvariantCulture);
            }

            return new Matrix<string>(src.Rows, src.Cols, arr);
        }
    }
}
