/*
 * Holds a histogram as bin centers plus a PDF matrix, with the CDF derived from the PDF by
 * MathFun.CumSum only when first requested.
 */
namespace galverex.Storage2D.Double
{
    public class Histogram
    {
        public Histogram(Vector binCenters, Matrix pdf)
        { 
            _binCenters = binCenters;
            _pdf = pdf;
        }

        public Matrix PDF => _pdf;
        public Matrix CDF
        {
            get
            {
                // The first read computes and stores the cumulative sum; later reads return that
                // same stored matrix without recomputing it.
                if (_cdf != null)
                {
                    return _cdf;
                }
                _cdf = MathFun.CumSum(_pdf);
                return _cdf;
            }
        }
        public Vector BinCenters => _binCenters;
        public int Size => _binCenters.Size;

        /// <summary>
        /// Each Compute overload only forwards its arguments to Stat.Hist.
        /// </summary>
        public static Histogram Compute(IStorage2D<double> m, int binCnt)
        {
            return Stat.Hist(m, binCnt);
        }

        public static Histogram Compute(System.Collections.Generic.IEnumerable<double> v, int binCnt)
        {
            return Stat.Hist(v, binCnt);
        }

        public static Histogram Compute(Vector<double> v, int binCnt)
        {
            return Stat.Hist(v, binCnt);
        }

        private Vector _binCenters;
        private Matrix _pdf;
        private Matrix _cdf;
    }
}
