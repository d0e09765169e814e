#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using galverex.Geometry;
using galverex.TypeConverters;

#endregion

namespace galverex.Units
{
    /// <summary>
    /// Generic Point class
    /// </summary>
    [Serializable()]
    public class Point<T> where T: IUnit
    {
        /// <summary>
        /// Leaves X, Y and Z at default(T), which for a struct unit means 0 in ValueSI and the
        /// first enum unit.
        /// </summary>
        public Point() { }
        public Point(T x, T y, T z) 
        {
            X = x;
            Y = y;
            Z = z;
        }


        /// <summary>
        /// Z coordinate
        /// </summary>
        public T Z { get; set; }
        /// <summary>
        /// X coordinate
        /// </summary>
        public T X { get; set; }

        /// <summary>
        /// Y coordinate
        /// </summary>
        public T Y { get; set; }

        /// <summary>
        /// True only when all three axes are NaN; see IsNaN for each axis separately.
        /// </summary>
        public bool IsAllNaN()
        {
            if (X.IsNan && Y.IsNan && Z.IsNan)
                return true;
            return false;
        }

        /// <summary>
        /// A flag for each axis, telling which coordinates are unset.
        /// </summary>
        public Bool3D IsNaN()
        {
            return new Bool3D()
            {
                X = X.IsNan,
                Y = Y.IsNan,
                Z = Z.IsNan
            };
        }

        public Bool3D IsNumber()
        {
            // Inverts each axis flag through Bool3D's negation.
            return !IsNaN();
        }

        /// <summary>
        /// Uses the base-unit value of each axis; display units are dropped.
        /// </summary>
        public static implicit operator Point3D(Point<T> p)
        {
            return new Point3D(p.X.ValueSI, p.Y.ValueSI, p.Z.ValueSI);
        }

        public static implicit operator VectorD3D(Point<T> p)
        {
            return new VectorD3D(p.X.ValueSI, p.Y.ValueSI, p.Z.ValueSI);
        }

        /// <summary>
        /// Adds two points and returns the result
        /// </summary>
        /// <param name="leftHand">
        /// Left summand operator
        /// </param>
        /// <param name="rightHand">
        /// Right summand operator
        /// </param>
        /// <returns></returns>
        public static Point<T> operator +(Point<T> leftHand, Point<T> rightHand)
        {
            // Units are structs: each axis is set on a local copy (keeping the left unit), then
            // the point is built from the copies.
            T x = leftHand.X, y = leftHand.Y, z = leftHand.Z;
            x.ValueSI = leftHand.X.ValueSI + rightHand.X.ValueSI;
            y.ValueSI = leftHand.Y.ValueSI + rightHand.Y.ValueSI;
            z.ValueSI = leftHand.Z.ValueSI + rightHand.Z.ValueSI;
            return new Point<T>(x, y, z);
        }

        /// <summary>
        /// Subtracts two points and returns the result
        /// </summary>
        /// <param name="leftHand">
        /// Left summand operator
        /// </param>
        /// <param name="rightHand">
        /// Right summand operator
        /// </param>
        /// <returns>
        /// </returns>
        public static Point<T> operator -(Point<T> leftHand, Point<T> rightHand)
        {
            T x = leftHand.X, y = leftHand.Y, z = leftHand.Z;
            x.ValueSI = leftHand.X.ValueSI - rightHand.X.ValueSI;
            y.ValueSI = leftHand.Y.ValueSI - rightHand.Y.ValueSI;
            z.ValueSI = leftHand.Z.ValueSI - rightHand.Z.ValueSI;
            return new Point<T>(x, y, z);
        }

        /// <summary>
        /// Negates a point
        /// </summary>
        /// <param name="value">
        /// Point to operate on
        /// </param>
        /// <returns></returns>
        public static Point<T> operator -(Point<T> value)
        {
            T x = value.X, y = value.Y, z = value.Z;
            x.ValueSI = -value.X.ValueSI;
            y.ValueSI = -value.Y.ValueSI;
            z.ValueSI = -value.Z.ValueSI;
            return new Point<T>(x, y, z);
        }

        /// <summary>
        /// Multiplies a point with a double factor
        /// </summary>
        /// <param name="pt">
        /// The point
        /// </param>
        /// <param name="factor">
        /// The multiplicative factor
        /// </param>
        /// <returns>
        /// Returns a new instance
        /// </returns>
        public static Point<T> operator *(Point<T> pt, double factor)
        {
            // Scales each axis in base units.
            T x = pt.X, y = pt.Y, z = pt.Z;
            x.ValueSI = pt.X.ValueSI * factor;
            y.ValueSI = pt.Y.ValueSI * factor;
            z.ValueSI = pt.Z.ValueSI * factor;
            return new Point<T>(x, y, z);
        }

        /// <summary>
        /// Multiplies a point with a double factor
        /// </summary>
        /// <param name="factor">
        /// The multiplicative factor
        /// </param>
        /// <param name="pt">
        /// The point
        /// </param>
        /// <returns>
        /// Returns a new instance
        /// </returns>
        public static Point<T> operator *(double factor, Point<T> pt)
        {
            // Multiplication is commutative, so this just calls the point-first operator.
            return pt * factor;
        }

        /// <summary>
        /// Divides a point with a double factor
        /// </summary>
        /// <param name="pt">
        /// The point
        /// </param>
        /// <param name="factor">
        /// The multiplicative factor
        /// </param>
        /// <returns>
        /// Returns a new instance
        /// </returns>
        public static Point<T> operator /(Point<T> pt, double factor)
        {
            // Division by zero follows double rules and gives infinity or NaN rather than
            // throwing.
            T x = pt.X, y = pt.Y, z = pt.Z;
            x.ValueSI = pt.X.ValueSI / factor;
            y.ValueSI = pt.Y.ValueSI / factor;
            z.ValueSI = pt.Z.ValueSI / factor;
            return new Point<T>(x, y, z);
        }
    }

    /// <summary>
    /// Lets a property grid rebuild a point from edited X, Y and Z sub-values.
    /// </summary>
    public class PointObjectConverter<T> :  ExpandableTypeConverter< PointTypeConverter<T>> 
        where T: IUnit, new()
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // The dictionary keys must match the property names exactly, and each value must
            // already be a T.
            return new Point<T>((T)propertyValues["X"], (T)propertyValues["Y"], (T)propertyValues["Z"]);
        }

    }
    /// <summary>
    /// Text form is "X=1 mm Y=2 Z=3"; axes can be missing or in any order.
    /// </summary>
    public class PointTypeConverter<T> :  TypeConverters.TypeConverter where T : IUnit, new()
    {
        public PointTypeConverter() : base(typeof(Point<T>), NamingConvention.PrettyName)
        {
        }

        /// <summary>
        /// Determines whether the specified string names an axis.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>
        ///   <c>true</c> if the string is "x", "y" or "z"; otherwise, <c>false</c>.
        /// </returns>
        private static bool _isAxis(string str)
        {
            // Tokens are lowercased before this check, so "X" is found as well.
            if (str == "x" || str == "y" || str == "z")
                return true;
            return false;
        }

        /// <summary>
        /// Creates the unit.
        /// </summary>
        /// <typeparam name="TUnit">The type of the unit.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="index">The index.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        private static TUnit CreateUnit<TUnit>(string[] items, int index, out int offset) where TUnit : IUnit, new()
        {
            // Takes the number token, plus the next token as its unit when that token exists and
            // is not an axis name. Example: items x,1.5,mm,y,2 at index 1 -> "1.5mm", offset 2.
            string value = string.Empty;
            //case access to last item
            if (index >= items.Length-1 || _isAxis(items[index+1]))
            {
                value = items[index];
                offset = 1;
            }
            else
            {
                value = items[index] + items[index + 1];
                offset = 2;
            }
            TUnit unit = new TUnit();
            // The unit's own parser decides the meaning of a bare number, so its default unit
            // applies.
            unit.FromString(value);
            return unit;
        }
        public override object ConvertFromString(string value)
        {
            // Splitting on spaces and '=' makes "X=1 mm" and "x 1 mm" give the same tokens.
            string[] items = value.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < items.Length; i++)
                items[i] = items[i].Trim().ToLower();

            Point<T> p = new Point<T>();
            // Stops one short of the end, so an axis name in last place, with no value after it,
            // is ignored.
            for (int i = 0; i < items.Length - 1; i++)
            {
                int offset = 0;
                switch (items[i])
                {
                    case "x":
                        p.X = CreateUnit<T>(items, i + 1, out offset);
                        break;
                    case "y":
                        p.Y = CreateUnit<T>(items, i + 1, out offset);
                        break;
                    case "z":
                        p.Z = CreateUnit<T>(items, i + 1, out offset);
                        break;
                    default:
                        // Tokens that are not axis names are skipped.
                        continue;
                }
                //adjust for-loop index if two items are used
                //and increment
                i += offset;
            }
            // Axes not named in the text keep default(T).
            return p;
        }

        public override string ConvertToString(object obj)
        {
            var pt = obj as Point<T>;
            if (pt != null)
            {
                string result = string.Empty;
                // NaN axes are left out, so a point that is all NaN prints as an empty string.
                if (!pt.X.IsNan)
                    result += string.Format(CultureInfo.InvariantCulture, " X={0}", pt.X);
                if (!pt.Y.IsNan)
                    result += string.Format(CultureInfo.InvariantCulture, " Y={0}", pt.Y);
                if (!pt.Z.IsNan)
                    result += string.Format(CultureInfo.InvariantCulture, " Z={0}", pt.Z);
                // Removes the leading space from the first " X=" part.
                return result.Trim();
            }
            else
                throw new ArgumentException("Point expected.");
        }
    }
}
