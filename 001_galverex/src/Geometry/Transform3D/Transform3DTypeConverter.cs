/*
 * Reads and writes a Transform3D in the text format of MatrixDTypeConverter. A parsed matrix that
 * is not 4x4 makes the Transform3D constructor throw ArgumentException; passing other objects for
 * writing throws as well.
 */
using System;
using galverex.Matrices;

namespace galverex.Geometry.Transform3D
{
    public class Transform3DTypeConverter : TypeConverters.TypeConverter
    {
        private readonly MatrixDTypeConverter tc = new MatrixDTypeConverter();

        public Transform3DTypeConverter()
            : base(typeof(Transform3D), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return new Transform3D((MatrixD)tc.ConvertFromString(value));
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Transform3D)
                return tc.ConvertToString((MatrixD)obj);

            throw new ArgumentException("Transform3D expected.");
        }
    }
}
