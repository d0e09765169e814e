using System;
using System.Globalization;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    /// <summary>
    /// Homogeneous 3D vector. W = 1 marks a point, which translations move; W = 0 marks a
    /// direction, which they leave alone.
    /// </summary>
    [Serializable]
    public partial struct VectorD3D
    {
        /// <summary>
        /// Builds a point (W = 1).
        /// </summary>
        public VectorD3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
            W = 1;
        }

        public VectorD3D(Point2D p, double z)
            : this(p.X, p.Y, z)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get; set; }
    }

    /// <summary>
    /// Uses the VectorF3D text form "x; y; z"; W is not written and reads back as 1.
    /// </summary>
    public class VectorD3DTypeConverter : TypeConverter
    {
        public VectorD3DTypeConverter() : base(typeof(VectorD3D), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            var parts = value.Split(';');
            if (parts.Length != 3)
                throw new ArgumentException("Invalid format: " + value);

            return new VectorD3D(double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture));
        }

        public override string ConvertToString(object obj)
        {
            if (obj is VectorD3D v)
                return string.Format(CultureInfo.InvariantCulture, "{0}; {1}; {2}", v.X, v.Y, v.Z);
            throw new ArgumentException("VectorD3D expected");
        }
    }

    /// <summary>
    /// The elements are separated by '|', since ';' already separates the components.
    /// </summary>
    public class VectorD3DArrayTypeConverter : ArrayTypeConverter
    {
        public VectorD3DArrayTypeConverter() : base(new VectorD3DTypeConverter(), "|", TypeConverter.NamingConvention.Name) { }
    }
}
