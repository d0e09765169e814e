using galverex.Maths;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galverex.Storage2D.Float
{
    /// <summary>
    /// Column-wise statistics treat each matrix column as one sample set; the enumerable overloads
    /// treat the whole sequence as one sample set.
    /// </summary>
    public static class Stat
    {
        /// <summary> sum of matrix columns'es values </summary>
        /// <returns>Vector of colimn sums</returns>
        public static Vector Sum(IStorage2D<float> m)
        {
            int cols = m.Cols;
            float[] retval = new float[cols];

            for (int col = 0; col < cols; ++col)
            {
                // An empty matrix (zero rows) gives a column sum of 0, as LINQ Sum returns 0 on an
                // empty sequence.
                retval[col] = m.Column(col).Sum();
            }
            // The result is built with transpose set, unlike the plain Vector constructor used by
            // the located Max.
            return new Vector(retval, true);
        }

        /// <returns>sum of vector's values</returns>
        public static float Sum(Vector<float> v)
        {
            return ((IEnumerable<float>)v).Sum();
        }

        /// <returns>sum of vector's values</returns>
        public static float Sum(IEnumerable<float> v)
        {
            return v.Sum();
        }

        /// <summary> mean of matrix columns'es values </summary>
        /// <returns>Vector of colimn means</returns>
        public static Vector Mean(IStorage2D<float> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            float[] retval = new float[cols];

            for (int col = 0; col < cols; ++col)
            {
                // Division by rows happens in float, so zero rows gives NaN for every column
                // rather than an exception.
                retval[col] = m.Column(col).Sum() / rows;
            }
            return new Vector(retval, true);
        }

        /// <returns>mean of vector's values</returns>
        public static float Mean(Vector<float> v)
        {
            // An empty vector gives 0 / 0, which is NaN in float arithmetic.
            return ((IEnumerable<float>)v).Sum() / v.Size;
        }

        /// <returns>mean of vector's values</returns>
        public static float Mean(IEnumerable<float> v)
        {
            float sum = 0;
            int count = 0;
            foreach (float d in v)
            {
                sum += d;
                count++;
            }
            // With no samples count stays 0 and the result is NaN; the sum is accumulated in
            // float, so long inputs lose precision.
            return sum / count;
        }

        /// <summary> median of matrix columns'es values </summary>
        /// <returns>Vector of colimn medians</returns>
        public static Vector Median(IStorage2D<float> matrix)
        {
            Vector retval = new Vector(matrix.Cols);
            // The parity of Rows decides the branch once for all columns, since every column has
            // the same length.
            if (matrix.Rows % 2 == 0) // median is mean of middle two samples
            {
                for (int col = 0; col < matrix.Cols; col++)
                {
                    // Each column is copied and sorted, costing O(rows log rows) per column; the
                    // matrix itself is not reordered.
                    float[] samples = matrix.Column(col).OrderBy(f => f).ToArray();
                    int indx = samples.Length / 2;
                    // Example: sorted samples 1,2,3,4 give indx 2 and median (3 + 2) / 2 = 2.5.
                    // Zero rows makes indx 0 and indx - 1 out of range.
                    retval[col] = (samples[indx] + samples[indx - 1]) / 2;
                }
            }
            else // median is the value in the middle
            {
                for (int col = 0; col < matrix.Cols; col++)
                {
                    float[] samples = matrix.Column(col).OrderBy(f => f).ToArray();
                    // Example: sorted samples 1,5,9 give index 1 and median 5.
                    retval[col] = samples[samples.Length / 2];
                }
            }
            return retval;
        }

        /// <returns>median of vector's values</returns>
        public static float Median(Vector<float> v)
        {
            return Median(v.AsEnumerable());
        }

        /// <returns>median of vector's values</returns>
        public static float Median(IEnumerable<float> v)
        {
            // An empty input takes the even branch and indexes samples[-1], which throws.
            float[] samples = v.OrderBy(f => f).ToArray();
            if (samples.Length % 2 == 0) // median is mean of middle two samples
            {
                int indx = samples.Length / 2;
                return (samples[indx] + samples[indx - 1]) / 2;
            }
            // median is the value in the middle
            return samples[samples.Length / 2];
        }

        /// <summary> variance of matrix columns'es values </summary>
        /// <returns>Vector of colimn variances</returns>
        public static Vector Var(IStorage2D<float> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            float[] retval = new float[cols];

            for (int col = 0; col < cols; ++col)
            {
                float sum = 0;
                float sumSq = 0;
                for (int row = 0; row < rows; ++row)
                {
                    float tmp = m[row, col];
                    sum += tmp;
                    sumSq += tmp * tmp;
                }
                // Sample variance with divisor rows - 1, from the one-pass form (sum of squares -
                // sum squared / n) / (n - 1). Example: 1,2,3 gives (14 - 36 / 3) / 2 = 1. A single
                // row divides by zero and gives NaN or infinity; large, close values can cancel
                // and even turn slightly negative in float.
                retval[col] = (sumSq - sum * sum / rows) / (rows - 1);
            }
            return new Vector(retval, true);
        }

        /// <returns>variance of vector's values</returns>
        public static float Var(Vector<float> v)
        {
            return Var(v.AsEnumerable());
        }

        /// <returns>variance of vector's values</returns>
        public static float Var(IEnumerable<float> v)
        {
            int count = 0;
            float sum = 0;
            float sumSq = 0;
            foreach (float tmp in v)
            {
                sum += tmp;
                sumSq += tmp * tmp;
                count++;
            }
            // Same one-pass sample variance as the matrix version; one sample gives 0 / 0 = NaN.
            return (sumSq - sum * sum / count) / (count - 1);
        }

        /// <summary> standard deviation of matrix columns'es values </summary>
        /// <returns>Vector of colimn standard deviations</returns>
        public static Vector Std(IStorage2D<float> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            float[] retval = new float[cols];

            for (int col = 0; col < cols; ++col)
            {
                float sum = 0;
                float sumSq = 0;
                for (int row = 0; row < rows; ++row)
                {
                    float tmp = m[row, col];
                    sum += tmp;
                    sumSq += tmp * tmp;
                }
                // A slightly negative variance from float cancellation is clamped to zero.
                retval[col] = (float)Math.Sqrt(Math.Max(0f, (sumSq - sum * sum / rows) / (rows - 1)));
            }
            return new Vector(retval, true);
        }

        /// <returns>standard deviation of vector's values</returns>
        public static float Std(Vector<float> v)
        {
            return Std(v.AsEnumerable());
        }

        /// <returns>standard deviation of vector's values</returns>
        public static float Std(IEnumerable<float> v)
        {
            return (float)Math.Sqrt(Math.Max(0f, Var(v)));
        }

        /// <summary> maximum of matrix columns'es values </summary>
        /// <returns>Vector of colimn maximums</returns>
        public static Vector Max(IStorage2D<float> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            float[] retval = new float[cols];

            for (int col = 0; col < cols; ++col)
            {
                // LINQ Max on an empty column throws InvalidOperationException.
                retval[col] = m.Column(col).Max();
            }
            return new Vector(retval, true);
        }

        /// <returns>maximum of vector's values</returns>
        public static float Max(Vector<float> v)
        {
            return ((IEnumerable<float>)v).Max();
        }

        /// <returns>maximum of vector's values</returns>
        public static float Max(IEnumerable<float> v)
        {
            return v.Max();
        }

        /// <summary> minimum of matrix columns'es values </summary>
        /// <returns>Vector of colimn minimums</returns>
        public static Vector Min(IStorage2D<float> m)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            float[] retval = new float[cols];

            for (int col = 0; col < cols; ++col)
            {
                retval[col] = m.Column(col).Min();
            }
            return new Vector(retval, true);
        }

        /// <returns>minimum of vector's values</returns>
        public static float Min(Vector<float> v)
        {
            return ((IEnumerable<float>)v).Min();
        }

        /// <returns>minimum of vector's values</returns>
        public static float Min(IEnumerable<float> v)
        {
            return v.Min();
        }

        /// <summary> maximum values of matrix columns paired with indices </summary>
        public static void Max(IStorage2D<float> m,
                                out Vector maxVal, out Integer.Vector maxLoc)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            float[] retVal = new float[cols];
            int[] retLoc = new int[cols];

            for (int col = 0; col < cols; ++col)
            {
                // Out arguments write straight into the array slots, so no temporary is needed per
                // column.
                Max(m.Column(col), out retVal[col], out retLoc[col]);
            }
            maxVal = new Vector(retVal);
            maxLoc = new Integer.Vector(retLoc);
        }

        /// <summary> maximum value of vector paired with index </summary>
        public static void Max(Vector<float> v,
                                out float maxVal, out int maxLoc)
        {
            Max(v.AsEnumerable(), out maxVal, out maxLoc);
        }

        /// <summary> maximum value of enumerable of floats paired with index </summary>
        public static void Max(IEnumerable<float> v,
                                out float maxVal, out int maxLoc)
        {
            float maxV = float.NegativeInfinity;
            int maxI = -1;
            int i = 0;
            foreach (float f in v)
            {
                // Strict comparison keeps the first index on ties. NaN samples never compare
                // greater and are skipped; an empty or all-NaN input leaves -Infinity and index
                // -1.
                if (f > maxV)
                {
                    maxV = f;
                    maxI = i;
                }
                ++i;
            }
            maxVal = maxV;
            maxLoc = maxI;
        }

        /// <summary> minimum values of matrix columns paired with indices </summary>
        public static void Min(IStorage2D<float> m,
                                out Vector minVal, out Integer.Vector minLoc)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            float[] retVal = new float[cols];
            int[] retLoc = new int[cols];

            for (int col = 0; col < cols; ++col)
            {
                Min(m.Column(col), out retVal[col], out retLoc[col]);
            }
            minVal = new Vector(retVal, false);
            minLoc = new Integer.Vector(retLoc, false);
        }

        /// <summary> minimum value of vector paired with index </summary>
        public static void Min(Vector<float> v,
                                out float minVal, out int minLoc)
        {
            Min(v.AsEnumerable(), out minVal, out minLoc);
        }

        /// <summary> minimum value of enumerable of floats paired with index </summary>
        public static void Min(IEnumerable<float> v,
                                out float minVal, out int minLoc)
        {
            float minV = float.PositiveInfinity;
            int minI = -1;
            int i = 0;
            foreach (float f in v)
            {
                // Strict comparison keeps the first index on ties; an empty or all-NaN input
                // leaves +Infinity and index -1.
                if (f < minV)
                {
                    minV = f;
                    minI = i;
                }
                ++i;
            }
            minVal = minV;
            minLoc = minI;
        }

        /// <summary> maximum and minimum values of matrix columns paired with indices </summary>
        public static void MaxMin(IStorage2D<float> m, out Vector maxVal, out Integer.Vector maxLoc,
                                                        out Vector minVal, out Integer.Vector minLoc)
        {
            int rows = m.Rows;
            int cols = m.Cols;
            float[] retMaxVal = new float[cols];
            int[] retMaxLoc = new int[cols];
            float[] retMinVal = new float[cols];
            int[] retMinLoc = new int[cols];

            for (int col = 0; col < cols; ++col)
            {
                MaxMin(m.Column(col), out retMaxVal[col], out retMaxLoc[col],
                                            out retMinVal[col], out retMinLoc[col]);
            }
            maxVal = new Vector(retMaxVal, false);
            maxLoc = new Integer.Vector(retMaxLoc, false);
            minVal = new Vector(retMinVal, false);
            minLoc = new Integer.Vector(retMinLoc, false);
        }

        /// <summary> maximum and minimum values of vector paired with indices </summary>
        public static void MaxMin(Vector<float> v, out float maxVal, out int maxLoc,
                                                        out float minVal, out int minLoc)
        {
            MaxMin(v.AsEnumerable(), out maxVal, out maxLoc, out minVal, out minLoc);
        }

        /// <summary> maximum and minimum values of enumerable of floats paired with indices </summary>
        public static void MaxMin(IEnumerable<float> v, out float maxVal, out int maxLoc,
                                                        out float minVal, out int minLoc)
        {
            float minV = float.PositiveInfinity;
            float maxV = float.NegativeInfinity;
            int minI = -1;
            int maxI = -1;
            int i = 0;
            foreach (float f in v)
            {
                // Both tests run on every sample, not else-if, because the first sample must set
                // both the minimum and the maximum.
                if (f < minV)
                {
                    minV = f;
                    minI = i;
                }
                if (f > maxV)
                {
                    maxV = f;
                    maxI = i;
                }
                ++i;
            }
            maxVal = maxV;
            maxLoc = maxI;
            minVal = minV;
            minLoc = minI;
        }

        /// <summary> histogram of the vector's samples </summary>
        private static void Histogram(IEnumerable<float> v, int binCnt, float min, float max,
                                                Storage2D<float> hist, out Vector binCenters)
        {
            // Bin index is binCnt * (f - min) / range, so a sample equal to max lands at index
            // binCnt, the extra slot. Example: min 0, max 10, 5 bins, f = 10 gives index 5, which
            // is folded into bin 4. If min equals max the range is 0 and every sample goes into
            // bin 0.
            float range = max - min;
            float binWidth = range / binCnt;
            float[] allBins = new float[binCnt + 1];
            int total = 0;

            foreach (float f in v) // for each sample in the vector
            {
                // Samples outside [min, max] give an index outside 0..binCnt and throw, so min and
                // max must bound every sample.
                int binIndx = range == 0 ? 0 : (int)((binCnt * (f - min)) / range);
                allBins[binIndx] += 1;
                ++total;
            }
            // last bin also takes the samples equal to max
            allBins[binCnt - 1] += allBins[binCnt];

            // normalize the result - area of histogram = 1
            allBins[binCnt] = 0;
            for (int i = 0; i < binCnt; ++i)
            {
                // Bins are divided by the sample count, so they sum to 1 (a probability per bin,
                // not a density); zero samples gives NaN.
                allBins[i] /= total;
            }

            float[] centers = new float[binCnt];
            for (int i = 0; i < binCnt; ++i)
            {
                // Example: min 0, binWidth 2 gives centres 1, 3, 5, ...
                centers[i] = (i + 0.5f) * binWidth + min;
            }
            binCenters = new Vector(centers);

            for (int i = 0; i < binCnt; ++i)
            {
                // Writes through hist, so the caller's storage or column adaptor receives the
                // counts.
                hist[i] = allBins[i];
            }
        }

        /// <summary> histogram of the enumerable of samples </summary>
        /// <returns>histogram, normalized to 1</returns>
        public static Histogram Hist(IEnumerable<float> v, int binCnt)
        {
            // v is enumerated several times here and in Histogram, so it must yield the same
            // samples on each pass.
            MaxMin(v, out float max, out _, out float min, out _);
            Matrix pdf = new Matrix(binCnt, 1);
            Histogram(v, binCnt, min, max, pdf, out Vector binCenters);

            return new Histogram(binCenters, pdf);
        }

        /// <summary> histogram of the vector's samples </summary>
        /// <returns>histogram, normalized to 1</returns>
        public static Histogram Hist(Vector<float> v, int binCnt)
        {
            return Hist(v.AsEnumerable(), binCnt);
        }

        /// <summary> histogram of the matrix columns samples </summary>
        /// <returns>histogram, normalized to 1</returns>
        public static Histogram Hist(IStorage2D<float> m, int binCnt)
        {
            // Min and max come from the whole matrix, so every column shares the same bins and
            // centres, which lets one centres vector serve all columns.
            MaxMin(m.AsEnumerable(), out float max, out _, out float min, out _);
            Matrix pdf = new Matrix(binCnt, m.Cols);
            Vector binCenters = new Vector(binCnt);
            for (int col = 0; col < m.Cols; ++col)
            {
                Histogram(m.Column(col), binCnt, min, max, pdf.ColumnAdaptor(col), out binCenters);
            }
            return new Histogram(binCenters, pdf);
        }

        /// <summary> compute quantil of the enumerable of samples </summary>
        public static float Quantil(IEnumerable<float> v, float q)
        {
            if (q < 0 || q > 1)
            {
                throw new ArgumentOutOfRangeException("Q", q, "[0,1]");
            }
            // Bin count is four per sample, capped at 256, so the result is a bin centre, not an
            // exact order statistic.
            Histogram hist = Hist(v, Math.Min(256, 4 * v.Count()));

            // find the bin that is above question q
            Matrix cdf = hist.CDF;
            int indx = 0;
            foreach (float f in cdf)
            {
                // Returns the first bin whose cumulative probability reaches q; q = 0 returns the
                // first centre.
                if (f >= q)
                {
                    return hist.BinCenters[indx];
                }
                ++indx;
            }
            // Reached only if rounding keeps the last cumulative value below q.
            return hist.BinCenters[hist.Size - 1];
        }

        /// <summary> compute quantil of the vector samples </summary>
        public static float Quantil(Vector<float> v, float q)
        {
            return Quantil(v.AsEnumerable(), q);
        }

        /// <summary> compute quantils of the histogram </summary>
        public static Vector Quantil(Histogram hist, float q)
        {
            if (q < 0 || q > 1)
            {
                throw new ArgumentOutOfRangeException("Q", q, "[0,1]");
            }
            Matrix cdf = hist.CDF;
            float[] binCenters = new float[cdf.Cols];
            for (int col = 0; col < cdf.Cols; ++col)
            {
                int indx = 0;
                // Preset to the last centre in case rounding keeps the column's cumulative value
                // below q.
                binCenters[col] = hist.BinCenters[hist.Size - 1];
                foreach (float f in cdf.Column(col))
                {
                    if (f >= q)
                    {
                        binCenters[col] = hist.BinCenters[indx];
                        break;
                    }
                    ++indx;
                }
            }
            return new Vector(binCenters, true);
        }

        /// <summary> compute quantils of the matrix columns samples </summary>
        public static Vector Quantil(IStorage2D<float> m, float q)
        {
            if (q < 0 || q > 1)
            {
                throw new ArgumentOutOfRangeException("Q", q, "[0,1]");
            }
            // Validates q before building the histogram so a bad q fails without the histogram
            // cost.
            Histogram hist = Hist(m, Math.Min(256, 4 * m.Rows));

            return Quantil(hist, q);
        }

        private static readonly int _cpuCount = Environment.ProcessorCount;
    }
}
