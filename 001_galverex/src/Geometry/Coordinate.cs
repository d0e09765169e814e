/*
 * Holds a six-component pose of doubles, three positions and three rotations, where NaN marks a
 * component with no data. It gives the pose component-wise arithmetic, comparisons, NaN tests,
 * tolerance checks and text conversion. Text goes through CoordinateTypeConverter: writing emits
 * only the non-NaN components as "Name=value" pairs in invariant culture, and parsing reads them
 * back with one regular expression per axis, leaving absent axes NaN. The array order X, Y, Z,
 * RotX, RotY, RotZ is shared by the double[] constructor, the implicit double[] conversion and the
 * converter's parse buffer. GeoLocation is a separate serializable latitude, longitude and
 * altitude record with NaN defaults.
 */
using galverex.Maths;
using galverex.Serialization.ParameterNodes;
using galverex.TypeConverters;
using System;
using System.ComponentModel;
using System.Globalization;

namespace galverex.Geometry
{
    /// <summary>
    /// Represents a 3D object position and orientation. Members can be NaN to mention that no data is available.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(CoordinateObjectConverter))]
    public class Coordinate : I3D<double>, I2D<double>
    {
        [TypeConverter(typeof(galverex.TypeConverters.FormularTypeConverter))]
        public double X { get; set; } = double.NaN;
        [TypeConverter(typeof(galverex.TypeConverters.FormularTypeConverter))]
        public double Y { get; set; } = double.NaN;
        [TypeConverter(typeof(galverex.TypeConverters.FormularTypeConverter))]
        public double Z { get; set; } = double.NaN;
        [TypeConverter(typeof(galverex.TypeConverters.FormularTypeConverter))]
        public double RotX { get; set; } = double.NaN;
        [TypeConverter(typeof(galverex.TypeConverters.FormularTypeConverter))]
        public double RotY { get; set; } = double.NaN;
        [TypeConverter(typeof(galverex.TypeConverters.FormularTypeConverter))]
        public double RotZ { get; set; } = double.NaN;

        /// <summary>
        /// Every component starts as NaN, so IsAllNaN() is true for a default instance.
        /// </summary>
        public Coordinate() : this(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN) { }

        public override bool Equals(object obj)
        {
            // A null argument or an object of any other type falls through to false.
            if (obj is Coordinate)
            {
                Coordinate ret = obj as Coordinate;
                // Unlike ==, which is false for NaN, two NaN components count as equal here, and a
                // NaN on only one side makes the coordinates unequal; for example (1, NaN, ...)
                // equals (1, NaN, ...) but not (1, 0, ...).
                if (double.IsNaN(X)) { if (double.IsNaN(ret.X)) { } else return false; } else { if (X == ret.X) { } else return false; }
                if (double.IsNaN(Y)) { if (double.IsNaN(ret.Y)) { } else return false; } else { if (Y == ret.Y) { } else return false; }
                if (double.IsNaN(Z)) { if (double.IsNaN(ret.Z)) { } else return false; } else { if (Z == ret.Z) { } else return false; }
                if (double.IsNaN(RotX)) { if (double.IsNaN(ret.RotX)) { } else return false; } else { if (RotX == ret.RotX) { } else return false; }
                if (double.IsNaN(RotY)) { if (double.IsNaN(ret.RotY)) { } else return false; } else { if (RotY == ret.RotY) { } else return false; }
                if (double.IsNaN(RotZ)) { if (double.IsNaN(ret.RotZ)) { } else return false; } else { if (RotZ == ret.RotZ) { } else return false; }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return (X, Y, Z, RotX, RotY, RotZ).GetHashCode();
        }

        /// <summary>
        /// The other constructors chain here and fill any component they do not take with NaN.
        /// </summary>
        public Coordinate(double x, double y, double z, double rotX, double rotY, double rotZ)
        {
            X = x;
            Y = y;
            Z = z;
            RotX = rotX;
            RotY = rotY;
            RotZ = rotZ;
        }



        /// <summary>
        /// Five values leave only RotZ as NaN.
        /// </summary>
        public Coordinate(double x, double y, double z, double rotX, double rotY) : this(x, y, z, rotX, rotY, double.NaN) { }
        /// <summary>
        /// Four values set X, Y, Z and RotZ, not RotX, so RotX and RotY stay NaN.
        /// </summary>
        public Coordinate(double x, double y, double z, double rotZ) : this(x, y, z, double.NaN, double.NaN, rotZ) { }
        public Coordinate(double x, double y, double z) : this(x, y, z, double.NaN, double.NaN, double.NaN) { }
        public Coordinate(double x, double y) : this(x, y, double.NaN, double.NaN, double.NaN, double.NaN) { }

        public Coordinate(I3D<double> pos) : this(pos.X, pos.Y, pos.Z, double.NaN, double.NaN, double.NaN) { }
        /// <summary>
        /// The second vector's X, Y and Z become RotX, RotY and RotZ.
        /// </summary>
        public Coordinate(I3D<double> trans, I3D<double> rot) : this(trans.X, trans.Y, trans.Z, rot.X, rot.Y, rot.Z) { }
        public Coordinate(I2D<double> pos) : this(pos.X, pos.Y, double.NaN, double.NaN, double.NaN, double.NaN) { }

        /// <summary>
        /// Float components widen to double without loss.
        /// </summary>
        public Coordinate(I3D<float> pos) : this(pos.X, pos.Y, pos.Z, double.NaN, double.NaN, double.NaN) { }
        public Coordinate(I2D<float> pos) : this(pos.X, pos.Y, double.NaN, double.NaN, double.NaN, double.NaN) { }

        /// <summary>
        /// Copies the six values, so a later change to either instance does not affect the other.
        /// </summary>
        public Coordinate(Coordinate coord) : this(coord.X, coord.Y, coord.Z, coord.RotX, coord.RotY, coord.RotZ) { }

        /// <summary>
        /// Reads the array in the implicit-conversion order and needs at least six elements. A
        /// shorter array throws IndexOutOfRangeException, and extra elements are ignored.
        /// </summary>
        public Coordinate(double[] values) : this(values[0], values[1], values[2], values[3], values[4], values[5]) { }



        /// <summary>
        /// Returns whether all components of a coordinate are NaN at the same time.
        /// </summary>
        /// <param name="c">The coordinate to be tested</param>
        /// <returns>True - if all components of c are NaN.</returns>
        public static bool IsAllNaN(Coordinate c)
        {
            // Delegates to the instance method, so a null argument throws NullReferenceException.
            return c.IsAllNaN();
        }
        /// <summary>
        /// Created once and returned on every read. Because Coordinate is mutable, setting a
        /// component of this instance or calling Set on it changes what every later use of Zero
        /// sees.
        /// </summary>
        public static Coordinate Zero { get; } = new Coordinate(0, 0, 0, 0, 0, 0);

        /// <summary>
        /// Returns a new coordinate containing the absolute values of the specified coordinate's values.
        /// </summary>
        /// <param name="val">The value whose fields are interpreted as absolute values.</param>
        /// <returns>The new coordinate consisting of absolute values.</returns>
        public static Coordinate Abs(Coordinate val)
        {
            // NaN components stay NaN, so the no-data marks carry over.
            return new Coordinate(
                Math.Abs(val.X),
                Math.Abs(val.Y),
                Math.Abs(val.Z),
                Math.Abs(val.RotX),
                Math.Abs(val.RotY),
                Math.Abs(val.RotZ)
                );
        }

        /// <summary>
        /// Adds component by component, and a NaN on either side makes that result component NaN;
        /// for example (1, NaN) + (2, 3) gives (3, NaN).
        /// </summary>
        public static Coordinate operator +(Coordinate leftHand, Coordinate rightHand)
        {
            return new Coordinate(rightHand.X + leftHand.X, rightHand.Y + leftHand.Y, rightHand.Z + leftHand.Z, rightHand.RotX + leftHand.RotX, rightHand.RotY + leftHand.RotY, rightHand.RotZ + leftHand.RotZ);
        }

        public static Coordinate operator *(Coordinate c, double val)
        {
            // Scales all six components, rotations included.
            return new Coordinate(c.X * val, c.Y * val, c.Z * val, c.RotX * val, c.RotY * val, c.RotZ * val);
        }

        public static Coordinate operator *(Coordinate c, Coordinate val)
        {
            // Multiplies component by component rather than as a vector or rotation product; for
            // example (2, 3, ...) * (1, 0, ...) gives (2, 0, ...).
            return new Coordinate(c.X * val.X, c.Y * val.Y, c.Z * val.Z, c.RotX * val.RotX, c.RotY * val.RotY, c.RotZ * val.RotZ);
        }

        public static Coordinate operator /(Coordinate c, double val)
        {
            // Division by zero raises no exception: it gives plus or minus infinity, or NaN when
            // the numerator is zero or NaN.
            return new Coordinate(c.X / val, c.Y / val, c.Z / val, c.RotX / val, c.RotY / val, c.RotZ / val);
        }

        public static Coordinate operator /(Coordinate c, Coordinate val)
        {
            return new Coordinate(c.X / val.X, c.Y / val.Y, c.Z / val.Z, c.RotX / val.RotX, c.RotY / val.RotY, c.RotZ / val.RotZ);
        }

        public static Coordinate operator -(Coordinate leftHand, Coordinate rightHand)
        {
            // Subtracts the right operand from the left per component; for example (5, 2) - (1, 3)
            // gives (4, -1).
            return new Coordinate(leftHand.X - rightHand.X, leftHand.Y - rightHand.Y, leftHand.Z - rightHand.Z, leftHand.RotX - rightHand.RotX, leftHand.RotY - rightHand.RotY, leftHand.RotZ - rightHand.RotZ);
        }
        public static BoolCoordinate operator >(Coordinate leftHand, Coordinate rightHand)
        {
            // Each flag comes from its own comparison. Any comparison with NaN yields false, so an
            // axis unknown on either side reads false in both > and <.
            return new BoolCoordinate(false)
            {
                X = leftHand.X > rightHand.X,
                Y = leftHand.Y > rightHand.Y,
                Z = leftHand.Z > rightHand.Z,
                RotX = leftHand.RotX > rightHand.RotX,
                RotY = leftHand.RotY > rightHand.RotY,
                RotZ = leftHand.RotZ > rightHand.RotZ
            };
        }
        public static BoolCoordinate operator <(Coordinate leftHand, Coordinate rightHand)
        {
            return new BoolCoordinate(false)
            {
                X = leftHand.X < rightHand.X,
                Y = leftHand.Y < rightHand.Y,
                Z = leftHand.Z < rightHand.Z,
                RotX = leftHand.RotX < rightHand.RotX,
                RotY = leftHand.RotY < rightHand.RotY,
                RotZ = leftHand.RotZ < rightHand.RotZ
            };
        }

        public static Coordinate operator -(Coordinate c)
        {
            return new Coordinate(-c.X, -c.Y, -c.Z, -c.RotX, -c.RotY, -c.RotZ);
        }

        /// <summary>
        /// Writes the values in the order the double[] constructor reads them, so new
        /// Coordinate((double[])c) rebuilds a coordinate equal to c.
        /// </summary>
        public static implicit operator double[] (Coordinate c)
        {
            return new double[] { c.X, c.Y, c.Z, c.RotX, c.RotY, c.RotZ };
        }

        /// <summary>
        /// Copies into this instance in place and keeps its reference. All six values are
        /// overwritten, including with any NaN from newC.
        /// </summary>
        public void Set(Coordinate newC)
        {
            X = newC.X;
            Y = newC.Y;
            Z = newC.Z;
            RotX = newC.RotX;
            RotY = newC.RotY;
            RotZ = newC.RotZ;
        }

        public bool IsAllNaN()
        {
            // Returns true only when all six components are NaN; a single known value makes it
            // false.
            return double.IsNaN(X) && double.IsNaN(Y) && double.IsNaN(Z) && double.IsNaN(RotX) && double.IsNaN(RotY) && double.IsNaN(RotZ);
        }

        /// <summary>
        /// Returns a coordinate with each component being set to True or False depending on whether a component is NaN or not.
        /// </summary>
        public BoolCoordinate IsNaN()
        {
            return new BoolCoordinate()
            {
                X = double.IsNaN(X),
                Y = double.IsNaN(Y),
                Z = double.IsNaN(Z),
                RotX = double.IsNaN(RotX),
                RotY = double.IsNaN(RotY),
                RotZ = double.IsNaN(RotZ),
            };
        }

        /// <summary>
        /// Returns a coordinate with each component being set to True or False depending on whether a component is Number or not (IsNaN is checked differently).
        /// </summary>
        public BoolCoordinate IsNumber()
        {
            return new BoolCoordinate()
            {
                X = X.IsNumber(),
                Y = Y.IsNumber(),
                Z = Z.IsNumber(),
                RotX = RotX.IsNumber(),
                RotY = RotY.IsNumber(),
                RotZ = RotZ.IsNumber(),
            };
        }

        /// <summary>
        /// Returns X, Y and Z as a new point and drops the rotations.
        /// </summary>
        public Point3D GetTranslation()
        {
            return new Point3D(X, Y, Z);
        }
        /// <summary>
        /// Packs RotX, RotY and RotZ into the point's X, Y and Z.
        /// </summary>
        public Point3D GetRotation()
        {
            return new Point3D(RotX, RotY, RotZ);
        }
        public string GetCommaSeparatedString()
        {
            // Writes all six values in invariant culture and prints NaN components as "NaN",
            // whereas ToString leaves them out.
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, {4}, {5}", X, Y, Z, RotX, RotY, RotZ);
        }



        public override string ToString()
        {
            // Uses the converter's text, so CoordinateTypeConverter.ConvertFromString can parse
            // the result. An all-NaN coordinate gives an empty string.
            var conv = new CoordinateTypeConverter();
            return conv.ConvertToString(this);
        }

        public string ToString(string format)
        {
            string s = string.Empty;
            // The format string is spliced into the composite format item, so ToString("F2") on
            // (1.5, 2) gives "X=1.50 Y=2.00". NaN components are left out, and Trim removes the
            // leading space.
            if (!double.IsNaN(X)) s += string.Format(CultureInfo.InvariantCulture, " X={0:" + format + "}", X);
            if (!double.IsNaN(Y)) s += string.Format(CultureInfo.InvariantCulture, " Y={0:" + format + "}", Y);
            if (!double.IsNaN(Z)) s += string.Format(CultureInfo.InvariantCulture, " Z={0:" + format + "}", Z);
            if (!double.IsNaN(RotX)) s += string.Format(CultureInfo.InvariantCulture, " RotX={0:" + format + "}", RotX);
            if (!double.IsNaN(RotY)) s += string.Format(CultureInfo.InvariantCulture, " RotY={0:" + format + "}", RotY);
            if (!double.IsNaN(RotZ)) s += string.Format(CultureInfo.InvariantCulture, " RotZ={0:" + format + "}", RotZ);
            return s.Trim();
        }
        /// <summary>
        /// Compares the Euclidean distance of the translation, and separately of the rotation,
        /// against inclusive limits.
        /// </summary>
        public bool IsInBounds(Coordinate cRef, double lateralDist, double rotationalDist)
        {
            double distX = X - cRef.X;
            double distY = Y - cRef.Y;
            double distZ = Z - cRef.Z;

            // Angles are subtracted as plain numbers, so 359 against 1 gives a difference of 358.
            double angRotX = RotX - cRef.RotX;
            double angRotY = RotY - cRef.RotY;
            double angRotZ = RotZ - cRef.RotZ;

            // A NaN difference comes from a missing value on either side and counts as zero, so
            // that axis cannot fail the check.
            if (double.IsNaN(distX)) distX = 0;
            if (double.IsNaN(distY)) distY = 0;
            if (double.IsNaN(distZ)) distZ = 0;

            if (double.IsNaN(angRotX)) angRotX = 0;
            if (double.IsNaN(angRotY)) angRotY = 0;
            if (double.IsNaN(angRotZ)) angRotZ = 0;

            // For this = (3, 4, NaN) and cRef = (0, 0, 7), the differences are 3, 4 and 0, so lat
            // is 5. A lateralDist of 5 still passes because the test uses <=.
            double lat = System.Math.Sqrt(distX * distX + distY * distY + distZ * distZ);
            double rot = System.Math.Sqrt(angRotX * angRotX + angRotY * angRotY + angRotZ * angRotZ);

            return lat <= lateralDist && rot <= rotationalDist;
        }


        /// <summary>
        /// Tests each axis on its own: every absolute difference must be strictly below the
        /// absolute tolerance for that axis.
        /// </summary>
        public bool IsInBounds(Coordinate cRef, Coordinate tolerance, bool ignoreNaNs)
        {
            double distX = Math.Abs(X - cRef.X);
            double distY = Math.Abs(Y - cRef.Y);
            double distZ = Math.Abs(Z - cRef.Z);

            double angRotX = Math.Abs(RotX - cRef.RotX);
            double angRotY = Math.Abs(RotY - cRef.RotY);
            double angRotZ = Math.Abs(RotZ - cRef.RotZ);

            double tolDistX = Math.Abs(tolerance.X);
            double tolDistY = Math.Abs(tolerance.Y);
            double tolDistZ = Math.Abs(tolerance.Z);

            double tolAngRotX = Math.Abs(tolerance.RotX);
            double tolAngRotY = Math.Abs(tolerance.RotY);
            double tolAngRotZ = Math.Abs(tolerance.RotZ);

            // A NaN difference becomes zero when the axis has no tolerance or ignoreNaNs is set.
            // Otherwise it stays NaN, the final < is false, and the whole call returns false.
            if (double.IsNaN(distX) && (double.IsNaN(tolDistX) || ignoreNaNs)) distX = 0;
            if (double.IsNaN(distY) && (double.IsNaN(tolDistY) || ignoreNaNs)) distY = 0;
            if (double.IsNaN(distZ) && (double.IsNaN(tolDistZ) || ignoreNaNs)) distZ = 0;

            if (double.IsNaN(angRotX) && (double.IsNaN(tolAngRotX) || ignoreNaNs)) angRotX = 0;
            if (double.IsNaN(angRotY) && (double.IsNaN(tolAngRotY) || ignoreNaNs)) angRotY = 0;
            if (double.IsNaN(angRotZ) && (double.IsNaN(tolAngRotZ) || ignoreNaNs)) angRotZ = 0;

            // A NaN tolerance means there is no limit on that axis.
            if (double.IsNaN(tolDistX)) tolDistX = double.PositiveInfinity;
            if (double.IsNaN(tolDistY)) tolDistY = double.PositiveInfinity;
            if (double.IsNaN(tolDistZ)) tolDistZ = double.PositiveInfinity;

            if (double.IsNaN(tolAngRotX)) tolAngRotX = double.PositiveInfinity;
            if (double.IsNaN(tolAngRotY)) tolAngRotY = double.PositiveInfinity;
            if (double.IsNaN(tolAngRotZ)) tolAngRotZ = double.PositiveInfinity;

            // Because the test is strict, a zero tolerance rejects even an exact match. For
            // example, X = 1, cRef X = 3 and tolerance X = 2 gives 2 < 2, which is false.
            return distX < tolDistX && distY < tolDistY && distZ < tolDistZ && angRotX < tolAngRotX && angRotY < tolAngRotY && angRotZ < tolAngRotZ;
        }
    }

    public class CoordinateArrayTypeConverter : ArrayTypeConverter
    {
        /// <summary>
        /// Passes CoordinateTypeConverter as the element converter and ";" as the separator to the
        /// base array converter.
        /// </summary>
        public CoordinateArrayTypeConverter() : base(new CoordinateTypeConverter(), ";", galverex.TypeConverters.TypeConverter.NamingConvention.Name) { }
    }

    public class CoordinateObjectConverter : ExpandableTypeConverter<CoordinateTypeConverter>
    {
        /// <summary>
        /// Lets a designer build a new Coordinate from edited sub-properties through CreateInstance
        /// instead of setting them on the existing instance.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) { return true; }
        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            // Each of the six keys must be present and hold a boxed double; a missing key or a
            // value of another type makes these casts throw.
            double x = (double)propertyValues["X"];
            double y = (double)propertyValues["Y"];
            double z = (double)propertyValues["Z"];
            double rotX = (double)propertyValues["RotX"];
            double rotY = (double)propertyValues["RotY"];
            double rotZ = (double)propertyValues["RotZ"];
            return new Coordinate(x, y, z, rotX, rotY, rotZ);
        }
    }

    public class CoordinateTypeConverter : galverex.TypeConverters.TypeConverter
    {
        /// <summary>
        /// Accepts an optional sign, digits with an optional decimal point, and an optional
        /// exponent. "NaN" and "Infinity" do not match, so such text leaves the axis NaN.
        /// </summary>
        private const string _floatRegExp = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";
        /// <summary>
        /// Axis names are lower case and start with a word boundary, so "x" does not match inside
        /// "rotx" and "y" does not match inside "roty". The order is the coordinate array order.
        /// </summary>
        private static readonly string[] _axesStr = new[] { @"\bx", @"\by", @"\bz", @"\brotx", @"\broty", @"\brotz" };
        private static readonly System.Text.RegularExpressions.Regex[] _regExp;

        static CoordinateTypeConverter()
        {
            _regExp = new System.Text.RegularExpressions.Regex[6];
            for (int i = 0; i < _axesStr.Length; i++)
            {
                // Builds one pattern per axis, such as rotz followed by optional spaces, "=",
                // optional spaces and a number captured as "val". The patterns are compiled once
                // and shared by all converter instances.
                _regExp[i] = new System.Text.RegularExpressions.Regex(@"#a\s*=\s*(?<val>#f)".Replace("#a", _axesStr[i]).Replace("#f", _floatRegExp), System.Text.RegularExpressions.RegexOptions.Compiled);
            }
        }
        public CoordinateTypeConverter() : base(typeof(Coordinate), NamingConvention.Name) { }
        public override object ConvertFromString(string value)
        {
            // Lower-casing lets "X=1" and "x=1" both match. A null value throws here.
            value = value.ToLower();

            // Any axis absent from the text stays NaN.
            double[] values = new double[] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };
            int len = _axesStr.Length;
            for (int i = 0; i < len; i++)
            {
                // Only the first match for each axis counts, and the order in the text does not
                // matter. "RotZ=-90 X=1.5e1" gives X = 15, RotZ = -90 and NaN elsewhere.
                var mR = _regExp[i].Match(value);
                if (mR.Success)
                    values[i] = double.Parse(mR.Groups["val"].Value, CultureInfo.InvariantCulture);
            }
            return new Coordinate(values);
        }
        public override string ConvertToString(object obj)
        {
            if (obj is Coordinate)
            {
                Coordinate c = obj as Coordinate;
                string s = string.Empty;
                // Writes "Name=value" pairs in invariant culture and skips NaN components, the
                // form ConvertFromString reads. For example (1.5, NaN, 2, NaN, NaN, NaN) gives
                // "X=1.5 Z=2".
                if (!double.IsNaN(c.X)) s += string.Format(CultureInfo.InvariantCulture, " X={0}", c.X);
                if (!double.IsNaN(c.Y)) s += string.Format(CultureInfo.InvariantCulture, " Y={0}", c.Y);
                if (!double.IsNaN(c.Z)) s += string.Format(CultureInfo.InvariantCulture, " Z={0}", c.Z);
                if (!double.IsNaN(c.RotX)) s += string.Format(CultureInfo.InvariantCulture, " RotX={0}", c.RotX);
                if (!double.IsNaN(c.RotY)) s += string.Format(CultureInfo.InvariantCulture, " RotY={0}", c.RotY);
                if (!double.IsNaN(c.RotZ)) s += string.Format(CultureInfo.InvariantCulture, " RotZ={0}", c.RotZ);
                return s.Trim();
            }
            // A null argument or any object that is not a Coordinate ends here.
            throw new ArgumentException("Coordinate expected.");
        }
    }

    /// <summary>
    /// Describes GeoLocation information.
    /// </summary>
    [ParameterNode(true, true, ParameterNode.Version._210)]
    public sealed class GeoLocation
    {
        /// <summary>
        /// The timestamp defaults to local time at construction, and keeps it when the node lacks it.
        /// </summary>
        [ParameterNodeProperty(IgnoreReadingNonExistant = true, SerializeAsAttribute = true)]
        public DateTime Timestamp { get; set; } = DateTime.Now;

        /// <summary>
        /// Starts as NaN, the same value the attribute gives as DefaultForReadingNonExistent.
        /// </summary>
        [ParameterNodeProperty(DefaultForReadingNonExistent = double.NaN, SerializeAsAttribute = true)]
        public double Latitude { get; set; } = double.NaN;

        [ParameterNodeProperty(DefaultForReadingNonExistent = double.NaN, SerializeAsAttribute = true)]
        public double Longitude { get; set; } = double.NaN;

        [ParameterNodeProperty(DefaultForReadingNonExistent = double.NaN, SerializeAsAttribute = true)]
        public double Altitude { get; set; } = double.NaN;

        public override string ToString()
        {
            // Formats with the current culture, unlike the invariant text used for Coordinate, so
            // the decimal separator and the timestamp layout follow the machine's settings.
            return string.Format("Lat:{0} Lon:{1} Alt:{2} @ {3}", Latitude, Longitude, Altitude, Timestamp);
        }
    }
}
