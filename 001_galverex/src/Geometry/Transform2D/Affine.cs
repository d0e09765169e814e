/*
 * Exposes the six coefficients of the 2D affine matrix as serializable parameters, so a full
 * matrix can be stored and edited entry by entry. Each override only forwards to the storage in
 * AffineTransform2D. What changes is the metadata: here every coefficient is written as an
 * attribute and edited through FormularTypeConverter, while the base marks them Browsable(false).
 */
using galverex.Serialization.ParameterNodes;
using System.ComponentModel;

namespace galverex.Geometry.Transform2D
{
    [ParameterNodeAttribute(true, true, ParameterNode.Version._210)]
    public sealed class Affine : AffineTransform2D
    {
        /// <summary>
        /// Leaves the inherited defaults, T00 and T11 at 1 and the rest at 0, so a new instance is
        /// the identity.
        /// </summary>
        public Affine() { }

        public Affine(double t00, double t01, double t02, double t10, double t11, double t12)
            : base(t00, t01, t02, t10, t11, t12)
        { }

        /// <summary>
        /// Reads values[0] to values[5] in row order T00, T01, T02, T10, T11, T12; an array with
        /// fewer than six elements throws IndexOutOfRangeException.
        /// </summary>
        public Affine(double[] values)
            : base(values)
        { }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public override double T00
        {
            get => base.T00;
            set => base.T00 = value;
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public override double T01
        {
            get => base.T01;
            set => base.T01 = value;
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public override double T02
        {
            get => base.T02;
            set => base.T02 = value;
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public override double T10
        {
            get => base.T10;
            set => base.T10 = value;
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public override double T11
        {
            get => base.T11;
            set => base.T11 = value;
        }

        [ParameterNodeProperty(SerializeAsAttribute = true)]
        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public override double T12
        {
            get => base.T12;
            set => base.T12 = value;
        }
    }
}
