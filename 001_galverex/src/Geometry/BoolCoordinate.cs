/*
 * Mutable reference type holding six flags, three translation (X, Y, Z) and three rotation (RotX,
 * RotY, RotZ), for marking which axes apply. It provides all-true and all-false checks, copying
 * and in-place overwrite, and component-wise logic operators that return new instances. An
 * extension folds the set flags into an AxisName value.
 */
namespace galverex.Geometry
{
    public class BoolCoordinate
    {
        /// <summary>
        /// These are public fields rather than properties, and the Bool2D, Bool3D and text
        /// converters read and write them directly.
        /// </summary>
        public bool X;
        public bool Y;
        public bool Z;
        public bool RotX;
        public bool RotY;
        public bool RotZ;

        /// <summary>
        /// Checks if all axes are true.
        /// </summary>
        public bool IsAllTrue
        {
            get { return X && Y && Z && RotX && RotY && RotZ; }
        }

        /// <summary>
        /// Checks if all axes are false.
        /// </summary>
        public bool IsAllFalse
        {
            get { return !X && !Y && !Z && !RotX && !RotY && !RotZ; }
        }

        /// <summary>
        /// Checks if all translation axes are true.
        /// </summary>
        public bool IsAllTranslationTrue
        {
            get { return X && Y && Z; }
        }

        /// <summary>
        /// Checks if all translation axes are false.
        /// </summary>
        public bool IsAllTranslationFalse
        {
            get { return !X && !Y && !Z; }
        }

        /// <summary>
        /// Checks if all rotation axes are true.
        /// </summary>
        public bool IsAllRotationTrue
        {
            get { return RotX && RotY && RotZ; }
        }

        /// <summary>
        /// Checks if all rotation axes are false.
        /// </summary>
        public bool IsAllRotationFalse
        {
            get { return !RotX && !RotY && !RotZ; }
        }

        /// <summary>
        /// Default constructor — sets all to false.
        /// </summary>
        public BoolCoordinate()
        {
            X = Y = Z = RotX = RotY = RotZ = false;
        }

        /// <summary>
        /// Copy constructor; the fields are plain bools, so the copy is independent of the source.
        /// A null argument throws NullReferenceException.
        /// </summary>
        public BoolCoordinate(BoolCoordinate boolCoord)
        {
            X = boolCoord.X;
            Y = boolCoord.Y;
            Z = boolCoord.Z;
            RotX = boolCoord.RotX;
            RotY = boolCoord.RotY;
            RotZ = boolCoord.RotZ;
        }

        public BoolCoordinate(bool x, bool y, bool z, bool rotX, bool rotY, bool rotZ)
        {
            X = x;
            Y = y;
            Z = z;
            RotX = rotX;
            RotY = rotY;
            RotZ = rotZ;
        }

        /// <summary>
        /// Constructor with bool array of 6 values
        /// </summary>
        /// <param name="values">array of 6 bool-s pointing on the axes</param>
        public BoolCoordinate(bool[] values)
        {
            // Order is X, Y, Z, RotX, RotY, RotZ, which matches BoolCoordinateTypeConverter's axis
            // table. An array shorter than six throws IndexOutOfRangeException, and entries past
            // the sixth are ignored.
            X = values[0];
            Y = values[1];
            Z = values[2];
            RotX = values[3];
            RotY = values[4];
            RotZ = values[5];
        }

        /// <summary>
        /// Set all the values to the same bool value.
        /// </summary>
        public BoolCoordinate(bool valueForAll)
        {
            X = valueForAll;
            Y = valueForAll;
            Z = valueForAll;
            RotX = valueForAll;
            RotY = valueForAll;
            RotZ = valueForAll;
        }

        /// <summary>
        /// Overwrites this instance in place, unlike the operators, so every holder of this
        /// reference sees the change.
        /// </summary>
        public void Set(BoolCoordinate newBoolC)
        {
            X = newBoolC.X;
            Y = newBoolC.Y;
            Z = newBoolC.Z;
            RotX = newBoolC.RotX;
            RotY = newBoolC.RotY;
            RotZ = newBoolC.RotZ;
        }

        /// <summary>
        /// Each operator builds a fresh instance and leaves its operands untouched; a null operand
        /// throws NullReferenceException.
        /// </summary>
        public static BoolCoordinate operator !(BoolCoordinate bc)
        {
            return new BoolCoordinate(false)
            {
                X = !bc.X,
                Y = !bc.Y,
                Z = !bc.Z,
                RotX = !bc.RotX,
                RotY = !bc.RotY,
                RotZ = !bc.RotZ
            };
        }

        public static BoolCoordinate operator &(BoolCoordinate bc1, BoolCoordinate bc2)
        {
            // Keeps only the axes set in both; for example, {X, Y} & {Y, Z} leaves only Y.
            return new BoolCoordinate(false)
            {
                X = bc1.X && bc2.X,
                Y = bc1.Y && bc2.Y,
                Z = bc1.Z && bc2.Z,
                RotX = bc1.RotX && bc2.RotX,
                RotY = bc1.RotY && bc2.RotY,
                RotZ = bc1.RotZ && bc2.RotZ
            };
        }

        public static BoolCoordinate operator |(BoolCoordinate bc1, BoolCoordinate bc2)
        {
            // Keeps the axes set in either operand; for example, {X} | {RotZ} gives {X, RotZ}.
            return new BoolCoordinate(false)
            {
                X = bc1.X || bc2.X,
                Y = bc1.Y || bc2.Y,
                Z = bc1.Z || bc2.Z,
                RotX = bc1.RotX || bc2.RotX,
                RotY = bc1.RotY || bc2.RotY,
                RotZ = bc1.RotZ || bc2.RotZ
            };
        }

        public static BoolCoordinate operator ^(BoolCoordinate bc1, BoolCoordinate bc2)
        {
            // Marks the axes that differ; for example, {X, Y} ^ {Y, Z} gives {X, Z}.
            return new BoolCoordinate(false)
            {
                X = bc1.X ^ bc2.X,
                Y = bc1.Y ^ bc2.Y,
                Z = bc1.Z ^ bc2.Z,
                RotX = bc1.RotX ^ bc2.RotX,
                RotY = bc1.RotY ^ bc2.RotY,
                RotZ = bc1.RotZ ^ bc2.RotZ
            };
        }

        public string GetCommaSeparatedString()
        {
            // Always six values in field order with no names, for example "True, False, False,
            // False, False, True". This differs from BoolCoordinateTypeConverter, which writes
            // only the set axes, by name.
            return X.ToString() + ", " + Y.ToString() + ", " + Z.ToString() + ", " +
                    RotX.ToString() + ", " + RotY.ToString() + ", " + RotZ.ToString();
        }
    }

    public static class BoolCoordinateAxisExtension
    {
        /// <summary>
        /// Gets AxisName enum based BoolCoordinate axes values 
        /// </summary>
        /// <param name="axis">BoolCoordinate</param>
        /// <returns>AxisName enum</returns>
        public static AxisName GetAxisName(this BoolCoordinate axis)
        {
            // Combines one member per set axis with |. For example, X and RotZ set gives
            // AxisName.X | AxisName.ROT_Z, and nothing set leaves NO_AXIS.
            AxisName axisName = AxisName.NO_AXIS;
            if (axis.X)
                axisName |= AxisName.X;
            if (axis.Y)
                axisName |= AxisName.Y;
            if (axis.Z)
                axisName |= AxisName.Z;
            if (axis.RotX)
                axisName |= AxisName.ROT_X;
            if (axis.RotY)
                axisName |= AxisName.ROT_Y;
            if (axis.RotZ)
                axisName |= AxisName.ROT_Z;

            return axisName;
        }
    }
}
