/*
 * Two converters from a float matrix to an int matrix, one producing the Integer.Matrix type and
 * one the generic Matrix<int>. Both copy every element through a cast into a new array of the same
 * dimensions.
 */
namespace galverex.Storage2D.Converter
{
    using Storage2D;
    using TypeConverters;

    /// <inheritdoc />
    [DefaultConverter]
    public class FloatG2IntConverter : Converter<Matrix<float>, Storage2D.Integer.Matrix>
    {
        /// <inheritdoc />
        public override Storage2D.Integer.Matrix Convert(Matrix<float> src) {
            var data = new int[src.Size];
            var i    = 0;

            foreach (var f in src) {
                // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2. The array
                // is filled in the order src enumerates its elements.
                data[i++] = (int) f;
            }

            return new Storage2D.Integer.Matrix(src.Rows, src.Cols, data);
        }
    }

    /// <inheritdoc />
    [DefaultConverter]
    public class FloatG2IntGConverter : Converter<Matrix<float>, Matrix<int>>
    {
        /// <inheritdoc />
        public override Matrix<int> Convert(Matrix<float> src) {
            var data = new int[src.Size];
            var i = 0;

            foreach (var f in src) {
                data[i++] = (int) f;
            }

            return new Matrix<int>(src.Rows, src.Cols, data);
        }
    }
}
