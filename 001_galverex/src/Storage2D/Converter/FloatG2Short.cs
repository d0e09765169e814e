namespace galverex.Storage2D.Converter
{
    using Storage2D;
    using TypeConverters;

    /// <inheritdoc />
    [DefaultConverter]
    public class FloatG2ShortConverter : Converter<Matrix<float>, Storage2D.Short.Matrix>
    {
        /// <inheritdoc />
        public override Storage2D.Short.Matrix Convert(Matrix<float> src) {
            var data = new short[src.Size];
            var i    = 0;

            foreach (var f in src) {
                // The cast truncates toward zero, so 3.9 becomes 3 and -3.9 becomes -3. Elements
                // are written in src's enumeration order.
                data[i++] = (short) f;
            }

            return new Storage2D.Short.Matrix(src.Rows, src.Cols, data);
        }
    }

    /// <inheritdoc />
    [DefaultConverter]
    public class FloatG2ShortGConverter : Converter<Matrix<float>, Matrix<short>>
    {
        /// <inheritdoc />
        public override Matrix<short> Convert(Matrix<float> src) {
            var data = new short[src.Size];
            var i    = 0;

            foreach (var f in src) {
                data[i++] = (short) f;
            }

            return new Matrix<short>(src.Rows, src.Cols, data);
        }
    }
}
