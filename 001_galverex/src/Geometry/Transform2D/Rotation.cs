/*
 * Represents a rotation by Angle radians about Center and keeps the six affine coefficients in
 * step with those two values. Every constructor and both property setters go through Update, which
 * stores angle and center and rewrites all six coefficients.
 */
using System;
using galverex.Serialization.ParameterNodes;
using System.ComponentModel;
using PointF = System.Drawing.PointF;

namespace galverex.Geometry.Transform2D
{
    [ParameterNodeAttribute(true, true, ParameterNode.Version._210)]
    public sealed class Rotation : AffineTransform2D
    {
        private double _angle;
        private PointF _center = new PointF(0, 0);

        public Rotation() { }

        public Rotation(double angle)
        {
            this.Update(angle, 0, 0);
        }

        public Rotation(double angle, System.Drawing.Point center)
        {
            this.Update(angle, center.X, center.Y);
        }

        public Rotation(double angle, PointF center)
        {
            this.Update(angle, center.X, center.Y);
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double Angle
        {
            get
            {
                return _angle;
            }

            set
            {
                this.Update(value, _center.X, _center.Y);
            }
        }

        [ParameterNodeProperty(SerializeAsAttribute = true, DefaultForReadingNonExistent = "(0,0)")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public PointF Center
        {
            get
            {
                return _center;
            }

            set
            {
                this.Update(_angle, value.X, value.Y);
            }
        }

        /// <summary>
        /// The coefficients equal shifting Center to the origin, rotating, and shifting back, so
        /// Center stays fixed. Example: angle pi/2 and center (1,0) give s=1, c=0, T02=1, T12=-1,
        /// and (1,0) maps to itself.
        /// </summary>
        private void Update(double angle, double x, double y)
        {
            // Center is kept as float, and later Angle or Center changes rebuild the translation
            // from these stored float values.
            _center = new PointF((float)x, (float)y);
            _angle = angle;

            var s = Math.Sin(_angle);
            var c = Math.Cos(_angle);

            T00 = c;
            T01 = -s;
            T10 = s;
            T11 = c;

            T02 = x + s * y - c * x;
            T12 = y - c * y - s * x;
        }
    }
}
