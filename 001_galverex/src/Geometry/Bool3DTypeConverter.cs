/*
 * Converts Bool3D to and from text through BoolCoordinateTypeConverter. Parsing reads a six-axis
 * coordinate and keeps X, Y and Z. Formatting fills the three rotation axes with false.
 */
using System;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    public class Bool3DTypeConverter : TypeConverter
    {
        private readonly BoolCoordinateTypeConverter btc = new BoolCoordinateTypeConverter();

        public Bool3DTypeConverter()
            : base(typeof(Bool3D), NamingConvention.Name)
        { }

        public override object ConvertFromString(string value)
        {
            // Missing axes parse as false, so "Z=true" gives (F, F, T); rotation entries in the
            // text are read and discarded.
            BoolCoordinate bc = (BoolCoordinate)btc.ConvertFromString(value);
            return new Bool3D(bc.X, bc.Y, bc.Z);
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Bool3D)
            {
                Bool3D p = (Bool3D)obj;
                // Only true axes are written, so (T, F, T) prints as "X=True Z=True" and all-false
                // prints as an empty string.
                BoolCoordinate bc = new BoolCoordinate { X = p.X, Y = p.Y, Z = p.Z, RotX = false, RotY = false, RotZ = false };
                return btc.ConvertToString(bc);
            }

            throw new ArgumentException("Bool3D expected.");
        }
    }
}
