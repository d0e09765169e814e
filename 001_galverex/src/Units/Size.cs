#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using galverex.Geometry;
using galverex.TypeConverters;

#endregion

namespace galverex.Units
{
    /// <summary>
    /// Generic Size class
    /// </summary>
    [Serializable()]
    public partial class Size<T> where T: IUnit
    {
        /// <summary>
        /// Leaves Width and Height at default(T).
        /// </summary>
        public Size() { }
        public Size(T width, T height) 
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Width
        /// </summary>
        public T Width { get; set; }
        /// <summary>
        /// Height
        /// </summary>
        public T Height { get; set; }

        /// <summary>
        /// True only when both sides are NaN.
        /// </summary>
        public bool IsAllNaN()
        {
            if (Width.IsNan && Height.IsNan)
                return true;
            return false;
        }

        /// <summary>
        /// Width maps to the X flag and Height to the Y flag.
        /// </summary>
        public Bool2D IsNaN()
        {
            return new Bool2D()
            {
                X = Width.IsNan,
                Y = Height.IsNan,
            };
        }

        public Bool2D IsNumber()
        {
            // Inverts each flag through Bool2D's negation.
            return !IsNaN();
        }

        /// <summary>
        /// Uses base-unit values; display units are dropped.
        /// </summary>
        public static implicit operator Point2D(Size<T> p)
        {
            return new Point2D(p.Width.ValueSI, p.Height.ValueSI);
        }

        public static implicit operator VectorD3D(Size<T> p)
        {
            // The width and height become the x and y of a flat vector, with z always 0.
            return new VectorD3D(p.Width.ValueSI, p.Height.ValueSI, 0d);
        }

        /// <summary>
        /// Adds two Sizes and returns the result
        /// </summary>
        /// <param name="leftHand">
        /// Left summand operator
        /// </param>
        /// <param name="rightHand">
        /// Right summand operator
        /// </param>
        /// <returns></returns>
        public static Size<T> operator +(Size<T> leftHand, Size<T> rightHand)
        {
            // Units are structs: each side is set on a local copy (keeping the left unit), then
            // the size is built from the copies.
            T w = leftHand.Width, h = leftHand.Height;
            w.ValueSI = leftHand.Width.ValueSI + rightHand.Width.ValueSI;
            h.ValueSI = leftHand.Height.ValueSI + rightHand.Height.ValueSI;
            return new Size<T>(w, h);
        }
        
        /// <summary>
        /// Subtracts two sizes and returns the result
        /// </summary>
        /// <param name="leftHand">
        /// Left summand operator
        /// </param>
        /// <param name="rightHand">
        /// Right summand operator
        /// </param>
        /// <returns>
        /// </returns>
        public static Size<T> operator -(Size<T> leftHand, Size<T> rightHand)
        {
            T w = leftHand.Width, h = leftHand.Height;
            w.ValueSI = leftHand.Width.ValueSI - rightHand.Width.ValueSI;
            h.ValueSI = leftHand.Height.ValueSI - rightHand.Height.ValueSI;
            return new Size<T>(w, h);
        }

        /// <summary>
        /// Negates a size
        /// </summary>
        /// <param name="value">
        /// Size to operate on
        /// </param>
        /// <returns></returns>
        public static Size<T> operator -(Size<T> value)
        {
            T w = value.Width, h = value.Height;
            w.ValueSI = -value.Width.ValueSI;
            h.ValueSI = -value.Height.ValueSI;
            return new Size<T>(w, h);
        }

        /// <summary>
        /// Multiplies a size with a double factor
        /// </summary>
        /// <param name="pt">
        /// The size
        /// </param>
        /// <param name="factor">
        /// The multiplicative factor
        /// </param>
        /// <returns>
        /// Returns a new instance
        /// </returns>
        public static Size<T> operator *(Size<T> pt, double factor)
        {
            // Scales both sides in base units.
            T w = pt.Width, h = pt.Height;
            w.ValueSI = pt.Width.ValueSI * factor;
            h.ValueSI = pt.Height.ValueSI * factor;
            return new Size<T>(w, h);
        }

        /// <summary>
        /// Multiplies a size with a double factor
        /// </summary>
        /// <param name="factor">
        /// The multiplicative factor
        /// </param>
        /// <param name="pt">
        /// The size
        /// </param>
        /// <returns>
        /// Returns a new instance
        /// </returns>
        public static Size<T> operator *(double factor, Size<T> pt)
        {
            // Delegates to the size-first operator.
            return pt * factor;
        }

        /// <summary>
        /// Divides a size with a double factor
        /// </summary>
        /// <param name="pt">
        /// The size
        /// </param>
        /// <param name="factor">
        /// The multiplicative factor
        /// </param>
        /// <returns>
        /// Returns a new instance
        /// </returns>
        public static Size<T> operator /(Size<T> pt, double factor)
        {
            // Division by zero follows double rules rather than throwing.
            T w = pt.Width, h = pt.Height;
            w.ValueSI = pt.Width.ValueSI / factor;
            h.ValueSI = pt.Height.ValueSI / factor;
            return new Size<T>(w, h);
        }
    }

    /// <summary>
    /// Lets a property grid rebuild a size from its edited Width and Height.
    /// </summary>
    public class SizeObjectConverter<T> :  ExpandableTypeConverter<SizeTypeConverter<T>> 
        where T: IUnit, new()
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // The keys must match the property names, and each value must already be a T.
            return new Size<T>((T)propertyValues["Width"], (T)propertyValues["Height"]);
        }

    }
}
