/*
 * Writes a TranslateTransform as just its displacement vector and reads text back by parsing a
 * vector and wrapping it in a new TranslateTransform. The text format comes from
 * VectorD3DTypeConverter; other objects throw ArgumentException.
 */
using System;

namespace galverex.Geometry.Transform3D
{
    public class TranslateTransformTypeConverter : TypeConverters.TypeConverter
    {
        private readonly VectorD3DTypeConverter _helper = new VectorD3DTypeConverter();

        public TranslateTransformTypeConverter()
            : base(typeof(TranslateTransform), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return new TranslateTransform((VectorD3D)_helper.ConvertFromString(value));
        }

        public override string ConvertToString(object obj)
        {
            if (obj is TranslateTransform)
                return _helper.ConvertToString(((TranslateTransform)obj).Displacement);

            throw new ArgumentException("TranslateTransform expected");
        }
    }
}
