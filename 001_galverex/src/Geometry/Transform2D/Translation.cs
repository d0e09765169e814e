/*
 * Pure shift whose X and Y read and write T02 and T12 directly. The diagonal keeps its base
 * default of 1 and the off-diagonal entries 0, so (px, py) maps to (px + X, py + Y); the
 * parameterless form is the identity.
 */
using galverex.Serialization.ParameterNodes;
using System.ComponentModel;

namespace galverex.Geometry.Transform2D
{
    [ParameterNodeAttribute(true, true, ParameterNode.Version._210)]
    public sealed class Translation : AffineTransform2D
    {
        public Translation() { }

        public Translation(double dx, double dy)
        {
            X = dx;
            Y = dy;
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double X
        {
            get
            {
                return T02;
            }

            set
            {
                T02 = value;
            }
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double Y
        {
            get
            {
                return T12;
            }

            set
            {
                T12 = value;
            }
        }
    }
}
