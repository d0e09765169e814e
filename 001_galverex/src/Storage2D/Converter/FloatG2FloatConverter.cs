/*
 * Turns a generic float matrix into the specialised float matrix by passing the source itself,
 * with its Rows and Cols, to the constructor.
 */
using galverex.TypeConverters;
using FloatMatrix = galverex.Storage2D.Float.Matrix;
using System;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class FloatG2FloatConverter : TypeConverters.Converter<Matrix<float>, FloatMatrix>
    {
        public override FloatMatrix Convert(Matrix<float> src)
        {
            return new FloatMatrix(src.Rows, src.Cols, src);
        }
    }
}
