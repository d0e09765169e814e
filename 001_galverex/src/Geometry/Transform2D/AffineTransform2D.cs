/*
 * Holds a 2D affine transform as the top two rows of a 3x3 homogeneous matrix whose last row is
 * fixed at 0, 0, 1, and applies it to points, composes it and inverts it. The six coefficients are
 * virtual properties so subclasses can present them differently: Scale maps SX and SY onto T00 and
 * T11, Translation maps X and Y onto T02 and T12, and Rotation writes all six from an angle and a
 * center. Every point mapping uses x' = T00*x + T01*y + T02 and y' = T10*x + T11*y + T12.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using PointF = System.Drawing.PointF;

namespace galverex.Geometry.Transform2D
{
    public class AffineTransform2D
    {
        /// <summary>
        /// T00 and T11 default to 1 while T01, T02, T10 and T12 default to 0, so the parameterless
        /// constructor gives the identity.
        /// </summary>
        [Browsable(false)]
        public virtual double T00 { get; set; } = 1;

        [Browsable(false)]
        public virtual double T11 { get; set; } = 1;

        public AffineTransform2D()
        { }

        /// <summary>
        /// Ordering is:
        /// |  T00 - T01 - T02 |
        /// |  T10 - T11 - T12 |
        /// |  0   - 0   - 1   |
        /// </summary>
        /// <param name="t00">Affine transform parameter T00</param>
        /// <param name="t01">Affine transform parameter T01</param>
        /// <param name="t02">Affine transform parameter T02</param>
        /// <param name="t10">Affine transform parameter T10</param>
        /// <param name="t11">Affine transform parameter T11</param>
        /// <param name="t12">Affine transform parameter T12</param>
        public AffineTransform2D(double t00, double t01, double t02, double t10, double t11, double t12)
        {
            T00 = t00;
            T01 = t01;
            T02 = t02;

            T10 = t10;
            T11 = t11;
            T12 = t12;
        }

        /// <summary>
        /// Ordering is:
        /// |  T00 - T01 - T02 |
        /// |  T10 - T11 - T12 |
        /// |  0   - 0   - 1   |
        /// </summary>
        /// <param name="values">An array with six elements.</param>
        /// <seealso cref="AffineTransform2D(double, double, double, double, double, double)"/>
        public AffineTransform2D(double[] values)
        {
            // Only the first six elements are read; a shorter array throws
            // IndexOutOfRangeException.
            T00 = values[0];
            T01 = values[1];
            T02 = values[2];

            T10 = values[3];
            T11 = values[4];
            T12 = values[5];
        }

        [Browsable(false)]
        public virtual double T01 { get; set; }

        [Browsable(false)]
        public virtual double T02 { get; set; }

        [Browsable(false)]
        public virtual double T10 { get; set; }

        [Browsable(false)]
        public virtual double T12 { get; set; }

        /// <summary>
        /// Composes as a 3x3 product with the implicit last row, so applying the result applies m2
        /// first and then m1. Example: m1 with T02=5 times m2 with T00=T11=2 gives T00=2, T02=5,
        /// and (1,0) maps to (7,0). The result is a plain AffineTransform2D whatever the operand
        /// types.
        /// </summary>
        public static AffineTransform2D operator *(AffineTransform2D m1, AffineTransform2D m2)
        {
            return new AffineTransform2D(
                m1.T00 * m2.T00 + m1.T01 * m2.T10,
                m1.T00 * m2.T01 + m1.T01 * m2.T11,
                m1.T00 * m2.T02 + m1.T01 * m2.T12 + m1.T02,
                m1.T10 * m2.T00 + m1.T11 * m2.T10,
                m1.T10 * m2.T01 + m1.T11 * m2.T11,
                m1.T10 * m2.T02 + m1.T11 * m2.T12 + m1.T12);
        }

        public static PointF operator *(AffineTransform2D t, PointF pt)
        {
            var x = t.T00 * pt.X + t.T01 * pt.Y + t.T02;
            var y = t.T10 * pt.X + t.T11 * pt.Y + t.T12;

            return new PointF((float)x, (float)y);
        }

        public static I2D<double> operator *(AffineTransform2D t, Point2D pt)
        {
            var x = t.T00 * pt.X + t.T01 * pt.Y + t.T02;
            var y = t.T10 * pt.X + t.T11 * pt.Y + t.T12;

            // The result is declared as I2D<double> but built as a Point2D; the input point is not
            // modified.
            return new Point2D(x, y);
        }

        /// <summary>
        /// Inverts in closed form: the 2x2 linear block through its determinant, and the new
        /// translation as minus that inverse applied to (T02, T12). Example: T00=T11=1, T02=5 gives
        /// det 1 and T02'=(0*0-5*1)/1=-5. A zero determinant throws nothing but yields infinite or
        /// NaN entries through floating-point division.
        /// </summary>
        public Affine Inv()
        {
            var det = this.T00 * this.T11 - this.T01 * this.T10;

            return new Affine(
                this.T11 / det,
                -(this.T01 / det),
                (this.T01 * this.T12 - this.T02 * this.T11) / det,
                -(this.T10 / det),
                this.T00 / det,
                (this.T02 * this.T10 - this.T00 * this.T12) / det);
        }

        /// <summary>
        /// Overwrites the array in place. Both coordinates are computed before either is written,
        /// so y still uses the original X.
        /// </summary>
        public void TransformPoints(System.Drawing.Point[] pts)
        {
            for (int i = 0, n = pts.Length; i < n; ++i)
            {
                var x = T00 * pts[i].X + T01 * pts[i].Y + T02;
                var y = T10 * pts[i].X + T11 * pts[i].Y + T12;

                // Math.Round rounds midpoints to even by default, so 2.5 becomes 2 and 3.5 becomes
                // 4 before the cast to int.
                pts[i].X = (int)Math.Round(x);
                pts[i].Y = (int)Math.Round(y);
            }
        }

        public void TransformPoints(PointF[] pts)
        {
            for (int i = 0, n = pts.Length; i < n; ++i)
            {
                var x = T00 * pts[i].X + T01 * pts[i].Y + T02;
                var y = T10 * pts[i].X + T11 * pts[i].Y + T12;

                pts[i].X = (float)x;
                pts[i].Y = (float)y;
            }
        }

        public void TransformPoints(I2D<float>[] pts)
        {
            for (int i = 0, n = pts.Length; i < n; ++i)
            {
                var x = T00 * pts[i].X + T01 * pts[i].Y + T02;
                var y = T10 * pts[i].X + T11 * pts[i].Y + T12;

                pts[i].X = (float)x;
                pts[i].Y = (float)y;
            }
        }

        public void TransformPoints(I2D<double>[] pts)
        {
            for (int i = 0, n = pts.Length; i < n; ++i)
            {
                var x = T00 * pts[i].X + T01 * pts[i].Y + T02;
                var y = T10 * pts[i].X + T11 * pts[i].Y + T12;

                pts[i].X = x;
                pts[i].Y = y;
            }
        }

        public void TransformPoints(Point2D[] pts)
        {
            for (int i = 0, n = pts.Length; i < n; ++i)
            {
                var x = T00 * pts[i].X + T01 * pts[i].Y + T02;
                var y = T10 * pts[i].X + T11 * pts[i].Y + T12;

                pts[i].X = x;
                pts[i].Y = y;
            }
        }

        /// <summary>
        /// Delegates to AffineTransform2DTypeConverter, so the text has the same KEY=value layout
        /// that converter parses.
        /// </summary>
        public override string ToString()
        {
            return new AffineTransform2DTypeConverter().ConvertToString(this);
        }

        /// <summary>
        /// Applies format to each value in invariant culture; format "F2" on the identity gives
        /// "T00=1.00 T01=0.00 T02=0.00 T10=0.00 T11=1.00 T12=0.00". NaN coefficients are skipped,
        /// and Trim drops the leading space of the first pair.
        /// </summary>
        public string ToString(string format)
        {
            var sb = string.Empty;
            if (!(double.IsNaN(T00)))
                sb += string.Format(CultureInfo.InvariantCulture, " T00={0:" + format + "}", T00);
            if (!(double.IsNaN(T01)))
                sb += string.Format(CultureInfo.InvariantCulture, " T01={0:" + format + "}", T01);
            if (!(double.IsNaN(T02)))
                sb += string.Format(CultureInfo.InvariantCulture, " T02={0:" + format + "}", T02);
            if (!(double.IsNaN(T10)))
                sb += string.Format(CultureInfo.InvariantCulture, " T10={0:" + format + "}", T10);
            if (!(double.IsNaN(T11)))
                sb += string.Format(CultureInfo.InvariantCulture, " T11={0:" + format + "}", T11);
            if (!(double.IsNaN(T12)))
                sb += string.Format(CultureInfo.InvariantCulture, " T12={0:" + format + "}", T12);
            return sb.Trim();
        }
    }
}
