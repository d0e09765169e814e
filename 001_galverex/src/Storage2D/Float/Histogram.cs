/*
 * Holds a histogram as bin centres plus a per-bin PDF matrix. The cumulative CDF is derived from
 * the PDF only when first asked for. The static Compute overloads build a Histogram from a 2D
 * storage, a sequence or a vector by handing the input straight to Stat.Hist.
 */
using System.Collections;
using System.Collections.Generic;

using galverex.Storage2D;

namespace galverex.Storage2D.Float
{
    /// <summary>
    /// ヒストグラム（ビン情報）。
    /// </summary>
    public class Histogram
    {
        private Vector _binCenters;
        private Matrix _pdf;
        private Matrix _cdf;
        /// <summary>
        /// Both arguments are stored as the references given, and the CDF cache starts out null.
        /// </summary>
        public Histogram( Vector binCenters, Matrix pdf )
        {
            _binCenters = binCenters;
            _pdf = pdf;
        }

        /// <summary>
        /// ヒストグラムのPDF。m行（ビン数）
        /// </summary>
        public Matrix PDF { get{ return _pdf; } }

        /// <summary>
        /// ヒストグラムのCDF。ビンの確率密度値を累積加算した値。m行（ビン数）
        /// </summary>
        public Matrix CDF 
        {
            get
            {
                // Lazy cache: MathFun.CumSum runs on the first read only, and later reads return
                // that same object. _pdf is never reassigned, so the cache is never rebuilt, even
                // if elements of the PDF matrix are changed after the first read.
                if ( _cdf != null ) { return _cdf; }
                _cdf = MathFun.CumSum( _pdf );
                return _cdf;
            }
        }

        /// <summary>
        /// ビンの中央値。m行（ビン数）
        /// </summary>
        public Vector BinCenters { get { return _binCenters; } }

        /// <summary>
        /// ヒストグラム内で保持しているビン数
        /// </summary>
        public int Size { get { return _binCenters.Size; } }

        /// <summary>
        /// ヒストグラムを計算する
        /// </summary>
        /// <param name="m">2次元要素列</param>
        /// <param name="binCnt">ビン数</param>
        /// <returns>ヒストグラム。HostgramのPDFとビンの中央値。</returns>
        public static Histogram Compute( IStorage2D< float > m, int binCnt )
        {
            return Stat.Hist( m, binCnt );
        }
        /// <summary>
        /// ヒストグラムを計算する
        /// </summary>
        /// <param name="v">可変列ベクトル</param>
        /// <param name="binCnt">ビン数</param>
        /// <returns></returns>
        public static Histogram Compute( IEnumerable< float > v, int binCnt )
        {
            return Stat.Hist( v, binCnt );
        }

        /// <summary>
        /// ヒストグラムを計算する
        /// </summary>
        /// <param name="v">ベクトル</param>
        /// <param name="binCnt">ビン数</param>
        /// <returns></returns>
        public static Histogram Compute( galverex.Storage2D.Vector< float > v, int binCnt )
        {
            return Stat.Hist( v, binCnt );
        }
    }
}
