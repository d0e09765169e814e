using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace galverex.Geometry
{
    [Serializable]
    [TypeConverter(typeof(Point3iObjectConverter))]
    public struct Point3i : I3D<int>
    {
        public Point3i(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
    }

    /// <summary>
    /// Text form is "(x,y,z)" with integers.
    /// </summary>
    public class Point3iTypeConverter : TypeConverters.TypeConverter
    {
        /// <summary>
        /// Integers only. "1.5" or "1e3" does not match, and the whole text is rejected.
        /// </summary>
        private static readonly Regex _regex = new Regex(@"\(\s*(?<x>[-+]?[0-9]+)\s*,\s*(?<y>[-+]?[0-9]+)\s*,\s*(?<z>[-+]?[0-9]+)\s*\)");

        public Point3iTypeConverter() : base(typeof(Point3i), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // A search, not a full match, so text around the parentheses is ignored.
            var m = _regex.Match(value);
            // A number beyond int range makes int.Parse throw OverflowException, not
            // ArgumentException.
            if (m.Success)
                return new Point3i(int.Parse(m.Groups["x"].Value, CultureInfo.InvariantCulture),
                    int.Parse(m.Groups["y"].Value, CultureInfo.InvariantCulture),
                    int.Parse(m.Groups["z"].Value, CultureInfo.InvariantCulture));
            throw new ArgumentException(value + " is not a valid Point3i definition (x,y,z)");
        }

        public override string ConvertToString(object obj)
        {
            // Invariant culture keeps the output the same on every machine.
            if (obj is Point3i p)
                return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", p.X, p.Y, p.Z);
            throw new ArgumentException("Point3i expected");
        }
    }
}
