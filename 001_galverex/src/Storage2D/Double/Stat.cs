/*
 * Computes descriptive statistics for double data in three shapes: a plain sequence, a
 * Vector<double>, and a 2-D storage in which each column is its own sample. Several Vector<double>
 * overloads forward to the sequence overloads. The storage overloads loop over m.Column(c) and
 * return one value per column, most of them in a Vector with the transpose flag set, which is the
 * flag Vector's arithmetic gives a one-row result. Hist feeds the private Histogram helper with
 * bounds from MaxMin, and Quantil reads bin centers back through the histogram's CDF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vec = galverex.Storage2D.Vector<double>;

namespace galverex.Storage2D.Double
{
    public static class Stat
    {
        #region Vector

        #region Sum

        /// <summary>
        /// Sums each column on its own and returns Cols sums in column order.
        /// </summary>
        public static Vector Sum(IStorage2D<double> m)
        {
            int cols = m.Cols;
            double[] result = new double[cols];
            for (int c = 0; c < cols; c++)
            {
                result[c] = m.Column(c).Sum();
            }

            return new Vector(result, true);
        }

        public static double Sum(Vec v)
        {
            return v.Sum();
        }

        public static double Sum(IEnumerable<double> v)
        {
            return v.Sum();
        }

        #endregion Sum

        #region Mean

        /// <summary>
        /// Rows is read once and divides every column sum; for example, column [2, 4, 9] gives 15 /
        /// 3 = 5.
        /// </summary>
        public static Vector Mean(IStorage2D<double> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            double[] result = new double[cols];
            for (int c = 0; c < cols; c++)
            {
                result[c] = m.Column(c).Sum() / rows;
            }

            return new Vector(result, true);
        }

        public static double Mean(Vec v)
        {
            return v.Sum() / v.Size;
        }

        /// <summary>
        /// Counts while summing, so the sequence is walked only once; an empty sequence gives 0.0 /
        /// 0, which is NaN.
        /// </summary>
        public static double Mean(IEnumerable<double> v)
        {
            double sum = 0;
            int cnt = 0;
            foreach (var value in v)
            {
                sum += value;
                cnt++;
            }

            return sum / cnt;
        }

        #endregion Mean

        #region Median

        /// <summary>
        /// Rows is the same for every column, so the even/odd choice is made once, outside the
        /// column loops. Each column is sorted with OrderBy. With 4 rows sorted as [1, 2, 5, 9],
        /// threshold is 2 and the median is (5 + 2) / 2 = 3.5. With 3 rows sorted as [1, 4, 7], the
        /// median is sorted[1] = 4.
        /// </summary>
        public static Vector Median(IStorage2D<double> matrix)
        {
            var result = new Vector(matrix.Cols);
            if (matrix.Rows % 2 == 0)
            {
                for (int c = 0; c < matrix.Cols; c++)
                {
                    var sorted = matrix.Column(c).OrderBy(f => f).ToArray();
                    int threshold = sorted.Length / 2;
                    result[c] = (sorted[threshold] + sorted[threshold - 1]) / 2;
                }
            }
            else
            {
                for (int c = 0; c < matrix.Cols; c++)
                {
                    var sorted = matrix.Column(c).OrderBy(f => f).ToArray();
                    result[c] = sorted[sorted.Length / 2];
                }
            }

            return result;
        }

        public static double Median(Vec v)
        {
            return Median(v.AsEnumerable());
        }

        /// <summary>
        /// Uses the same rule as the storage overload, but the parity comes from the sorted length.
        /// An empty sequence takes the even branch, and sorted[0] throws IndexOutOfRangeException.
        /// </summary>
        public static double Median(IEnumerable<double> v)
        {
            var sorted = v.OrderBy(f => f).ToArray();
            if (sorted.Length % 2 == 0)
            {
                var threshold = sorted.Length / 2;
                return (sorted[threshold] + sorted[threshold - 1]) / 2;
            }
            else
            {
                return sorted[sorted.Length / 2];
            }
        }

        #endregion Median

        #region Var

        /// <summary>
        /// Computes the sample variance of each column from one pass of sum and sum of squares,
        /// divided by Rows - 1. Column [1, 2, 3] gives sum 6 and sumsq 14, so (14 - 36 / 3) / 2 =
        /// 1. With one row, the numerator and the divisor are both 0, which gives NaN. Unlike the
        /// sequence overload, this one does not clamp a small negative result.
        /// </summary>
        public static Vector Var(IStorage2D<double> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            double[] result = new double[cols];
            for (int c = 0; c < cols; c++)
            {
                double sum = 0.0;
                double sumsq = 0.0;
                for (int r = 0; r < rows; r++)
                {
                    double v = m[r, c];
                    sum += v;
                    sumsq += v * v;
                }

                result[c] = (sumsq - sum * sum / rows) / (rows - 1);
            }

            return new Vector(result, true);
        }

        public static double Var(Vec v)
        {
            return Var(v.AsEnumerable());
        }

        public static double Var(IEnumerable<double> v)
        {
            int cnt = 0;
            double sum = 0.0;
            double sumsq = 0.0;
            foreach (double value in v)
            {
                sum += value;
                sumsq += value * value;
                cnt++;
            }

            // The one-pass formula can dip just below zero through rounding when the values are
            // close together; the clamp keeps Std from taking the square root of a negative. With
            // one value, the quotient is 0 / 0 = NaN, which fails the < test and is returned as it
            // is.
            double result = (sumsq - sum * sum / cnt) / (cnt - 1);
            if (result < 0.0)
            {
                result = 0.0;
            }

            return result;
        }

        #endregion Var

        #region Std

        /// <summary>
        /// Repeats the Var sums inline rather than calling Var, and clamps a small negative result to
        /// zero before the square root.
        /// </summary>
        public static Vector Std(IStorage2D<double> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            double[] result = new double[cols];
            for (int c = 0; c < cols; c++)
            {
                double sum = 0.0;
                double sumsq = 0.0;
                for (int r = 0; r < rows; r++)
                {
                    double v = m[r, c];
                    sum += v;
                    sumsq += v * v;
                }

                result[c] = Math.Sqrt(Math.Max(0.0, (sumsq - sum * sum / rows) / (rows - 1)));
            }

            return new Vector(result, true);
        }

        public static double Std(Vec v)
        {
            return Std(v.AsEnumerable());
        }

        public static double Std(IEnumerable<double> v)
        {
            // Takes the root of the clamped sequence variance, so a single value gives NaN rather
            // than 0.
            return Math.Sqrt(Var(v));
        }

        #endregion Std

        #region Max/Min

        /// <summary>
        /// Takes the maximum of each column. The plain Max and Min storage overloads set the
        /// transpose flag on their result, while the overloads with location outputs below clear
        /// it.
        /// </summary>
        public static Vector Max(IStorage2D<double> m)
        {
            int cols = m.Cols;
            double[] result = new double[cols];
            for (int c = 0; c < cols; c++)
            {
                result[c] = m.Column(c).Max();
            }

            return new Vector(result, true);
        }

        public static double Max(Vec v)
        {
            return v.Max();
        }

        public static double Max(IEnumerable<double> v)
        {
            return v.Max();
        }

        public static Vector Min(IStorage2D<double> m)
        {
            int cols = m.Cols;
            double[] result = new double[cols];
            for (int c = 0; c < cols; c++)
            {
                result[c] = m.Column(c).Min();
            }

            return new Vector(result, true);
        }

        public static double Min(Vec v)
        {
            return v.Min();
        }

        public static double Min(IEnumerable<double> v)
        {
            return v.Min();
        }

        /// <summary>
        /// Each column's Max writes straight into result[c] and location[c] through the out
        /// arguments. The locations are row indices within each column.
        /// </summary>
        public static void Max(IStorage2D<double> m, out Vector maxVal, out Storage2D.Integer.Vector maxLoc)
        {
            int cols = m.Cols;
            double[] result = new double[cols];
            int[] location = new int[cols];
            for (int c = 0; c < cols; c++)
            {
                Max(m.Column(c), out result[c], out location[c]);
            }

            maxVal = new Vector(result, false);
            maxLoc = new Storage2D.Integer.Vector(location, false);
        }

        public static void Max(Vec v, out double maxVal, out int maxLoc)
        {
            Max(v.AsEnumerable(), out maxVal, out maxLoc);
        }

        /// <summary>
        /// Strict &gt; keeps the first index on ties, so [3, 7, 7] gives 7 at index 1. The start
        /// values, negative infinity at index -1, remain when the sequence is empty or no value
        /// beats them. That happens for all-NaN input, since NaN compares false, and for all
        /// negative-infinity input.
        /// </summary>
        public static void Max(IEnumerable<double> v, out double maxVal, out int maxLoc)
        {
            double result = double.NegativeInfinity;
            int location = -1;
            int cnt = 0;
            foreach (double f in v)
            {
                if (f > result)
                {
                    result = f;
                    location = cnt;
                }

                cnt++;
            }

            maxVal = result;
            maxLoc = location;
        }

        public static void Min(IStorage2D<double> m, out Vector minVal, out Storage2D.Integer.Vector minLoc)
        {
            int cols = m.Cols;
            double[] result = new double[cols];
            int[] location = new int[cols];
            for (int c = 0; c < cols; c++)
            {
                Min(m.Column(c), out result[c], out location[c]);
            }

            minVal = new Vector(result, false);
            minLoc = new Storage2D.Integer.Vector(location, false);
        }

        public static void Min(Vec v, out double minVal, out int minLoc)
        {
            Min(v.AsEnumerable(), out minVal, out minLoc);
        }

        /// <summary>
        /// Mirrors the Max scan with strict &lt;, so ties keep the first index and an empty or
        /// all-NaN sequence returns positive infinity at index -1.
        /// </summary>
        public static void Min(IEnumerable<double> v, out double minVal, out int minLoc)
        {
            double result = double.PositiveInfinity;
            int location = -1;
            int cnt = 0;
            foreach (double f in v)
            {
                if (f < result)
                {
                    result = f;
                    location = cnt;
                }

                cnt++;
            }

            minVal = result;
            minLoc = location;
        }

        /// <summary>
        /// result2 and location2 receive the maxima, and result1 and location1 the minima, matching
        /// the parameter order of the sequence MaxMin; swapping them in the call would exchange the
        /// outputs.
        /// </summary>
        public static void MaxMin(IStorage2D<double> m, out Vector maxVal, out Storage2D.Integer.Vector maxLoc,
                                  out Vector minVal, out Storage2D.Integer.Vector minLoc)
        {
            int cols = m.Cols;
            double[] result1 = new double[cols];
            double[] result2 = new double[cols];
            int[] location1 = new int[cols];
            int[] location2 = new int[cols];
            for (int c = 0; c < cols; c++)
            {
                MaxMin(m.Column(c), out result2[c], out location2[c], out result1[c], out location1[c]);
            }

            maxVal = new Vector(result2, false);
            maxLoc = new Storage2D.Integer.Vector(location2, false);
            minVal = new Vector(result1, false);
            minLoc = new Storage2D.Integer.Vector(location1, false);
        }

        public static void MaxMin(Vec v, out double maxVal, out int maxLoc, out double minVal, out int minLoc)
        {
            MaxMin(v.AsEnumerable(), out maxVal, out maxLoc, out minVal, out minLoc);
        }

        /// <summary>
        /// Tracks both extremes in one pass, so a range costs a single walk of the data. A single
        /// value sets both max and min at index 0.
        /// </summary>
        public static void MaxMin(IEnumerable<double> v, out double maxVal, out int maxLoc,
                                  out double minVal, out int minLoc)
        {
            double resultMin = double.PositiveInfinity;
            double resultMax = double.NegativeInfinity;
            int locationMax = -1;
            int locationMin = -1;
            int cnt = 0;
            foreach (double f in v)
            {
                if (f < resultMin)
                {
                    resultMin = f;
                    locationMin = cnt;
                }

                if (f > resultMax)
                {
                    resultMax = f;
                    locationMax = cnt;
                }

                cnt++;
            }

            maxVal = resultMax;
            maxLoc = locationMax;
            minVal = resultMin;
            minLoc = locationMin;
        }

        #endregion Max/Min

        #region Histogram

        /// <summary>
        /// Splits [min, max] into binCnt equal bins and stores each bin's share of the values in
        /// hist[0] to hist[binCnt - 1], returning the bin centers separately. Every value must lie
        /// in [min, max]: a value below min gives a negative index, and one above max gives an
        /// index past the array. The callers take min and max from MaxMin over the same data.
        /// </summary>
        private static void Histogram(IEnumerable<double> v, int binCnt, double min, double max,
                                      Storage2D<double> hist, out Vector binCenters)
        {
            double d = max - min;
            // d of zero, as when all values are equal, puts every value into the first bin.
            double binSize = d / binCnt;
            // The one extra slot catches values equal to max, whose index computes to exactly
            // binCnt.
            double[] count = new double[binCnt + 1];
            int valCnt = 0;
            foreach (double f in v)
            {
                // Scales the offset from min into 0..binCnt. With min 0, max 10 and 5 bins, the
                // value 3 maps to (int)1.5 = 1 and the value 10 maps to 5.
                int c = d == 0 ? 0 : (int)(binCnt * (f - min) / d);
                count[c]++;
                valCnt++;
            }

            // Folds the max slot into the last real bin and clears it, so in the example above the
            // value 10 ends up in bin 4.
            count[binCnt - 1] += count[binCnt];
            count[binCnt] = 0;
            // Each count is divided by the number of values, so the bins hold relative frequencies
            // that add up to 1.
            double inv = valCnt;
            for (int i = 0; i < binCnt; i++)
            {
                count[i] /= inv;
            }

            double[] centers = new double[binCnt];
            for (int i = 0; i < binCnt; i++)
            {
                // Midpoint of bin i; with min 0, max 10 and 5 bins, binSize is 2 and the centers
                // are 1, 3, 5, 7 and 9.
                centers[i] = (i + 0.5f) * binSize + min;
            }

            binCenters = new Vector(centers, false);
            for (int i = 0; i < binCnt; i++)
            {
                hist[i] = count[i];
            }
        }

        /// <summary>
        /// Walks v twice, once in MaxMin for the range and once to count, so v must yield the same
        /// values each time. The histogram storage is binCnt by 1.
        /// </summary>
        public static Histogram Hist(IEnumerable<double> v, int binCnt)
        {
            MaxMin(v, out double max, out int _, out double min, out int _);
            var hist = new Matrix(binCnt, 1);
            Histogram(v, binCnt, min, max, hist, out var binCenters);
            return new Histogram(binCenters, hist);
        }

        public static Histogram Hist(Vec v, int binCnt)
        {
            return Hist(v.AsEnumerable(), binCnt);
        }

        public static Histogram Hist(IStorage2D<double> m, int binCnt)
        {
            // The range is taken over all of m, so every column shares one set of bins and
            // centers, and every column's values lie within the bounds. Each pass of the loop
            // rebuilds the same centers, and the Vector(binCnt) created before the loop is
            // returned only when m has no columns.
            MaxMin(m.AsEnumerable(), out double max, out int _, out double min, out int _);
            var hist = new Matrix(binCnt, m.Cols);

            var binCenter = new Vector(binCnt);
            for (int i = 0; i < m.Cols; i++)
            {
                // The helper writes with a single index, so column i of hist is passed in through
                // ColumnAdaptor(i).
                Histogram(m.Column(i), binCnt, min, max, hist.ColumnAdaptor(i), out binCenter);
            }

            return new Histogram(binCenter, hist);
        }

        #endregion Histogram

        #region Quantile

        /// <summary>
        ///  Calculates the Quantile Distribution with the default Command Histogram Params on v.
        /// </summary>
        /// <param name="v">Data on which quantile has to be calculated</param>
        /// <param name="q">percentage for which you wish to calculate the corresponding quantile</param>
        /// <returns>quantile at percentile "q"</returns>
        public static double Quantil(IEnumerable<double> v, double q)
        {
            if (q < 0 || q > 1)
            {
                throw new ArgumentOutOfRangeException("Q", q, "[0,1]");
            }

            // The bin count is four per value, capped at 256, so 10 values give 40 bins and 100
            // values give 256. The answer is always a bin center, so its precision is one bin
            // width. v is walked by Count() and then twice more inside Hist.
            var hist = Hist(v, Math.Min(256, 4 * v.Count()));
            var cdf = hist.CDF; //Cummulative Distribution Function
            int i = 0;
            // Returns the center of the first bin whose cumulative share reaches q, so q = 0 picks
            // the first bin. If no share reaches q, which rounding can cause for q = 1, the last
            // center is used.
            foreach (double d in cdf)
            {
                if (d >= q)
                {
                    return hist.BinCenters[i];
                }

                i++;
            }

            return hist.BinCenters[hist.Size - 1];
        }

        public static double Quantil(Vec v, double q)
        {
            return Quantil(v.AsEnumerable(), q);
        }

        /// <summary>
        /// Calculates the Quantile Distribution
        /// </summary>
        /// <param name="hist">histogram on which the distribution has to be calculated</param>
        /// <param name="q"> percentage for which you wish to calculate the corresponding quantile</param>
        /// <returns> histogram of quantile values to their corrsponding percentile</returns>
        public static Vector Quantil(Histogram hist, double q)
        {
            if (q < 0 || q > 1)
            {
                throw new ArgumentOutOfRangeException("Q", q, "[0,1]");
            }

            // Runs the same search as the sequence overload down each CDF column. result[c] starts
            // as the last center, so a column that never reaches q keeps it.
            var cdf = hist.CDF;
            var result = new double[cdf.Cols];
            for (int c = 0; c < cdf.Cols; c++)
            {
                int i = 0;
                result[c] = hist.BinCenters[hist.Size - 1];
                foreach (double d in cdf.Column(c))
                {
                    if (d >= q)
                    {
                        result[c] = hist.BinCenters[i];
                        break;
                    }

                    i++;
                }
            }

            return new Vector(result, true);
        }

        public static Vector Quantil(IStorage2D<double> m, double q)
        {
            if (q < 0 || q > 1)
            {
                throw new ArgumentOutOfRangeException("Q", q, "[0,1]");
            }

            // Checking q here makes an invalid q fail before any binning work. The bin count is
            // four per row, capped at 256, and all columns share those bins.
            return Quantil(Hist(m, Math.Min(256, 4 * m.Rows)), q);
        }

        #endregion Quantile

        #endregion Vector
    }
}
