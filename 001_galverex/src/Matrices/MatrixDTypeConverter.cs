/*
 * Converts MatrixD values to and from text: parsing hands the string to the MatrixD constructor,
 * and formatting calls its ToString with a null format.
 */
using System;
using galverex.TypeConverters;

namespace galverex.Matrices
{
    public class MatrixDTypeConverter : TypeConverter
    {
        public MatrixDTypeConverter()
            : base(typeof(MatrixD), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            return new MatrixD(value);
        }

        public override string ConvertToString(object obj)
        {
            MatrixD matrix = obj as MatrixD;
            if (matrix != null)
            {
                return matrix.ToString((string)null);
            }

            // Any argument that is not a MatrixD, null included, fails the cast and reaches this
            // throw.
            throw new ArgumentException("MatrixLib.DMatrix expected");
        }
    }
}
