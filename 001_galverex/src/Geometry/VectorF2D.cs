using System;
using System.Drawing;
using System.Globalization;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    [Serializable]
    public struct VectorF2D : I2D<float>
    {
        public VectorF2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }

        public static VectorF2D operator +(VectorF2D v1, VectorF2D v2)
        {
            return new VectorF2D(v1.X + v2.X, v1.Y + v2.Y);
        }

        public static VectorF2D operator -(VectorF2D v1, VectorF2D v2)
        {
            return new VectorF2D(v1.X - v2.X, v1.Y - v2.Y);
        }

        /// <summary>
        /// Only the scalar-first form exists: write 2 * v, not v * 2.
        /// </summary>
        public static VectorF2D operator *(float f, VectorF2D v)
        {
            return new VectorF2D(f * v.X, f * v.Y);
        }

        /// <summary>
        /// Needs an explicit cast, e.g. (PointF)v.
        /// </summary>
        public static explicit operator PointF(VectorF2D v)
        {
            return new PointF(v.X, v.Y);
        }
    }

    /// <summary>
    /// A line through P with direction R.
    /// </summary>
    [Serializable]
    public struct LineF2D
    {
        public VectorF2D P { get; set; }
        /// <summary>
        /// The length of R is kept as set; any nonzero R gives the same line through P.
        /// </summary>
        public VectorF2D R { get; set; }
    }

    /// <summary>
    /// Text form "x; y", as VectorF3D writes its components.
    /// </summary>
    public class VectorF2DTypeConverter : TypeConverter
    {
        public VectorF2DTypeConverter() : base(typeof(VectorF2D), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // Exactly one ";" is required, so "1;2;3" and "1,2" throw; each part is trimmed, so "1
            // ; 2" works.
            var parts = value.Split(';');
            if (parts.Length != 2)
                throw new ArgumentException("Invalid format: " + value);

            return new VectorF2D(float.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                float.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }

        public override string ConvertToString(object obj)
        {
            if (obj is VectorF2D v)
                return string.Format(CultureInfo.InvariantCulture, "{0}; {1}", v.X, v.Y);
            throw new ArgumentException("VectorF2D expected");
        }
    }
}
