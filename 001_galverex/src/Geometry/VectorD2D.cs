using System;
using System.Globalization;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    [Serializable]
    public struct VectorD2D : I2D<double>
    {
        public VectorD2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Text form "x; y", as VectorF3D writes its components.
    /// </summary>
    public class VectorD2DTypeConverter : TypeConverter
    {
        public VectorD2DTypeConverter() : base(typeof(VectorD2D), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // Exactly one ";" is required, so "1;2;3" and "1,2" throw; each part is trimmed, so "1
            // ; 2" works.
            var parts = value.Split(';');
            if (parts.Length != 2)
                throw new ArgumentException("Invalid format: " + value);

            return new VectorD2D(double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }

        public override string ConvertToString(object obj)
        {
            if (obj is VectorD2D v)
                return string.Format(CultureInfo.InvariantCulture, "{0}; {1}", v.X, v.Y);
            throw new ArgumentException("VectorD2D expected");
        }
    }
}
