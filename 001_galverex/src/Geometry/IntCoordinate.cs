/*
 * Integer counterpart of the six-component pose X, Y, Z, RotX, RotY, RotZ, with copying, addition,
 * subtraction, negation and conversion to an int array in that order. Unlike Coordinate it has no
 * NaN marker, so a default instance is all zeros. Text conversion goes through
 * IntCoordinateTypeConverter, and arrays of instances are separated by ";".
 */
using galverex.TypeConverters;
using System.Globalization;


namespace galverex.Geometry
{
    public class IntCoordinate
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int RotX { get; set; }
        public int RotY { get; set; }
        public int RotZ { get; set; }

        /// <summary>
        /// Leaves every component at 0.
        /// </summary>
        public IntCoordinate() { }

        public IntCoordinate(int x, int y, int z, int rotX, int rotY, int rotZ)
        {
            X = x;
            Y = y;
            Z = z;
            RotX = rotX;
            RotY = rotY;
            RotZ = rotZ;
        }

        public IntCoordinate(IntCoordinate coord) : this(coord.X, coord.Y, coord.Z, coord.RotX, coord.RotY, coord.RotZ) { }

        /// <summary>
        /// Needs at least six elements; a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public IntCoordinate(int[] values) : this(values[0], values[1], values[2], values[3], values[4], values[5]) { }

        /// <summary>
        /// Overwrites this instance in place and keeps its reference.
        /// </summary>
        public void Set(IntCoordinate newC)
        {
            X = newC.X;
            Y = newC.Y;
            Z = newC.Z;
            RotX = newC.RotX;
            RotY = newC.RotY;
            RotZ = newC.RotZ;
        }

        public static IntCoordinate operator +(IntCoordinate rightHand, IntCoordinate leftHand)
        {
            return new IntCoordinate(rightHand.X + leftHand.X, rightHand.Y + leftHand.Y, rightHand.Z + leftHand.Z, rightHand.RotX + leftHand.RotX, rightHand.RotY + leftHand.RotY, rightHand.RotZ + leftHand.RotZ);
        }

        public static IntCoordinate operator -(IntCoordinate rightHand, IntCoordinate leftHand)
        {
            // Whatever the parameter names say, a - b subtracts the second operand from the first;
            // (5, ...) - (2, ...) gives (3, ...).
            return new IntCoordinate(rightHand.X - leftHand.X, rightHand.Y - leftHand.Y, rightHand.Z - leftHand.Z, rightHand.RotX - leftHand.RotX, rightHand.RotY - leftHand.RotY, rightHand.RotZ - leftHand.RotZ);
        }

        public static IntCoordinate operator -(IntCoordinate c)
        {
            return new IntCoordinate(-c.X, -c.Y, -c.Z, -c.RotX, -c.RotY, -c.RotZ);
        }

        public static implicit operator int[] (IntCoordinate c)
        {
            // Uses the order the int[] constructor reads, so the array form rebuilds the same
            // values.
            return new int[] { c.X, c.Y, c.Z, c.RotX, c.RotY, c.RotZ };
        }

        public string GetCommaSeparatedString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, {4}, {5}", X, Y, Z, RotX, RotY, RotZ);
        }


        public override string ToString()
        {
            var conv = new IntCoordinateTypeConverter();
            return conv.ConvertToString(this);
        }
    }


    public class IntCoordinateArrayTypeConverter : ArrayTypeConverter
    {
        public IntCoordinateArrayTypeConverter() : base(new IntCoordinateTypeConverter(), ";", TypeConverter.NamingConvention.Name) { }
    }
}
