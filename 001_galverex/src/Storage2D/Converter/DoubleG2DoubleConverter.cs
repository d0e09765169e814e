/*
 * Turns a generic double matrix into the specialised double matrix by passing the source itself,
 * with its Rows and Cols, to the constructor.
 */
using galverex.TypeConverters;
using DoubleMatrix = galverex.Storage2D.Double.Matrix;
using DoubleGMatrix = galverex.Storage2D.Matrix<double>;

namespace galverex.Storage2D.Converter
{
    [DefaultConverter]
    public class DoubleG2DoubleConverter : Converter<DoubleGMatrix, DoubleMatrix>
    {
        public override DoubleMatrix Convert(DoubleGMatrix src)
        {
            return new DoubleMatrix(src.Rows, src.Cols, src);
        }
    }
}
