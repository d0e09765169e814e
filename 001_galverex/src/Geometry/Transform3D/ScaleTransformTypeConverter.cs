/*
 * Writes a ScaleTransform as just its scale vector and reads text back by parsing a vector and
 * wrapping it in a new ScaleTransform. The text format comes from VectorD3DTypeConverter; other
 * objects throw ArgumentException.
 */
using System;

namespace galverex.Geometry.Transform3D
{
    public class ScaleTransformTypeConverter : TypeConverters.TypeConverter
    {
        private readonly VectorD3DTypeConverter _helper = new VectorD3DTypeConverter();

        public ScaleTransformTypeConverter()
            : base(typeof(ScaleTransform), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return new ScaleTransform((VectorD3D)_helper.ConvertFromString(value));
        }

        public override string ConvertToString(object obj)
        {
            if (obj is ScaleTransform)
                return _helper.ConvertToString(((ScaleTransform)obj).Scaling);
            throw new ArgumentException("ScaleTransform expected");
        }
    }
}
