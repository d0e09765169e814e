/*
 * Converts Bool2D to and from text by routing through BoolCoordinateTypeConverter. Parsing reads a
 * full six-axis coordinate and keeps only X and Y. Formatting widens the pair into a coordinate
 * whose other four axes are false.
 */
using System;
using galverex.TypeConverters;

namespace galverex.Geometry
{
    public class Bool2DTypeConverter : TypeConverter
    {
        private readonly BoolCoordinateTypeConverter btc = new BoolCoordinateTypeConverter();

        public Bool2DTypeConverter()
            : base(typeof(Bool2D), NamingConvention.Name)
        { }

        public override object ConvertFromString(string value)
        {
            // Axes absent from the text come back false, so "X=true" gives Bool2D(true, false);
            // any Z or rotation entries are parsed and then dropped.
            BoolCoordinate bc = (BoolCoordinate)btc.ConvertFromString(value);
            return new Bool2D(bc.X, bc.Y);
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Bool2D)
            {
                Bool2D p = (Bool2D)obj;
                // The shared formatter writes only true axes, so the forced false values add
                // nothing: (true, false) prints as "X=True".
                BoolCoordinate bc = new BoolCoordinate { X = p.X, Y = p.Y, Z = false, RotX = false, RotY = false, RotZ = false };
                return btc.ConvertToString(bc);
            }

            throw new ArgumentException("Bool2D expected.");
        }
    }    
}
