/*
 * Converts a float matrix to a string matrix with the same dimensions, one string per element.
 */
namespace galverex.Storage2D.Converter
{
    using System.Globalization;
    using TypeConverters;

    /// <inheritdoc />
    [DefaultConverter]
    public class FloatG2StringGConverter : Converter<Matrix<float>, Matrix<string>>
    {
        /// <inheritdoc />
        public override Matrix<string> Convert(Matrix<float> src) {
            var data = new string[src.Size];
            var i = 0;

            foreach (var f in src) {
                // The invariant culture keeps the decimal separator as '.' whatever the current
                // culture, so 1.5 always becomes "1.5".
                data[i++] = f.ToString(CultureInfo.InvariantCulture);
            }

            return new Matrix<string>(src.Rows, src.Cols, data);
        }
    }
}
