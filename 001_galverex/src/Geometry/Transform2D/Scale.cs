/*
 * Axis-aligned scaling whose SX and SY read and write T00 and T11 directly, so they always match
 * the matrix. The parameterless form keeps the base identity with both factors 1.
 */
using galverex.Serialization.ParameterNodes;
using System.ComponentModel;

namespace galverex.Geometry.Transform2D
{
    [ParameterNodeAttribute(true, true, ParameterNode.Version._210)]
    public sealed class Scale : AffineTransform2D
    {
        public Scale() { }

        public Scale(double sx, double sy)
        {
            SX = sx;
            SY = sy;
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double SX
        {
            get
            {
                return T00;
            }

            set
            {
                T00 = value;
            }
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double SY
        {
            get
            {
                return T11;
            }

            set
            {
                T11 = value;
            }
        }
    }
}
