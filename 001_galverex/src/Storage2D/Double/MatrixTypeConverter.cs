using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using galverex.Maths.Double;
using galverex.TypeConverters;

namespace galverex.Storage2D.Double
{
    public class MatrixTypeConverter : MatrixTypeConverter<double, Matrix>
    {
        /// <summary>
        /// The pattern matches one signed decimal with an optional exponent, such as -1.5e3 or .5.
        /// </summary>
        public MatrixTypeConverter() : base(@"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?",
            TypeConverter.NamingConvention.FullName)
        {
        }

        /// <summary>
        /// An item holding a colon expands into every value of the range, so one token can yield
        /// many elements. Any other item must parse as a single double in the invariant culture.
        /// </summary>
        protected override IEnumerable<double> ParseItem(string item)
        {
            // if this string contains a ':' it is a range
            if (item.Contains(':'))
                foreach (var v in Range.Parse(item))
                    yield return v;
            else
                yield return double.Parse(item, CultureInfo.InvariantCulture);
        }
    }
}
