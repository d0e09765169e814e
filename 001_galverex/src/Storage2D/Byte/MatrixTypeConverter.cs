namespace galverex.Storage2D.Byte
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Maths.Integer;
    using Storage2D;
    using TypeConverters;

    /// <summary>
    /// Custom TypeConverter supporting Matrices
    /// </summary>
    public class MatrixTypeConverter : MatrixTypeConverter<byte, Matrix>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixTypeConverter"/> class.
        /// </summary>
        public MatrixTypeConverter()
            : base($"[+-]?\\d{{1,3}}", TypeConverter.NamingConvention.FullName)
        {
        }

        /// <summary>
        /// converts single entries or ranges
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override IEnumerable<byte> ParseItem(string item)
        {
            // Items with ':' are ranges expanded by Range.Parse; each value is cast to byte
            // unchecked, so 256 becomes 0.
            if (item.Contains(':')) {
                foreach (var value in Range.Parse(item)) {
                    yield return (byte)value;
                }
            } else {
                // byte.Parse throws OverflowException for values above 255 or below 0, even though
                // the pattern accepts a sign and up to three digits.
                var value = byte.Parse(item);
                yield return value;
            }
        }
    }
}
