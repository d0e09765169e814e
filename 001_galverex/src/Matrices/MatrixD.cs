/*
 * Holds a dense matrix of doubles in a two-dimensional array and offers matlab-style construction,
 * indexing and arithmetic on it. Text such as "[1 2;3 4]" or "0:2:end" goes through
 * StringToMatrix, which substitutes named tokens, expands ranges via rangeParser and fills a new
 * matrix; the string indexers reuse that parser to turn index expressions into index vectors. Most
 * instance methods change the matrix in place, often by swapping in a new array, while the
 * operators clone their matrix operand first and then call those methods. Linear indexing,
 * enumeration, Find and Reshape all share one column-major order. Inversion runs an LU
 * factorization with scaled partial pivoting, followed by one solve per unit vector.
 */
using galverex.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace galverex.Matrices
{
    [Serializable]
    public class MatrixD : IDisposable, IEnumerable<double>, IEnumerable
    {
        #region fields

        /// <summary>
        /// Element storage, with dimension 0 for rows and dimension 1 for columns; Rows, Cols and
        /// NumElements are read straight from it. Shape changes assign a fresh array rather than
        /// resizing. A VectorD obtained from ToVector shares this array, so it keeps the old
        /// contents once Transpose, Mul, Reshape or an append replaces it.
        /// </summary>
        protected double[,] _m;

        #endregion fields

        #region parser

        /// <summary>
        /// parst einen string als InvariantCulture double, wird u.a. von StringToMatrix als Parser aufgerufen
        /// </summary>
        protected static double ParseDouble(string str)
        {
            // InvariantCulture fixes '.' as the decimal separator, which leaves ',' free to act as
            // a field separator in StringToMatrix. A token that is not a number throws, and
            // StringToMatrix's field loop turns that into an ArgumentException.
            return double.Parse(str, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Analysiert einen Stringausdruck und liefert ein entsprechendes matrix Objekt.
        /// </summary>
        /// <param name="s">
        /// Der Ausdruck muss im matlab-Stil formatiert sein:
        ///     Reelle Zahlen werden mit Kommas oder Leerzeichen voneinander getrennt und können normal (1.56),
        ///     oder wissenschaftlich (5.22E-6) geschrieben sein.
        ///     Zeilenumbrüche ("\n") und ";" weisen den Parser an, den entsprechenden String
        ///     in den nächsten Zeilenindex zu verlegen. Zwischen zwei Kommas weggelassene Zahlen werden als 0 gelesen.
        /// </param>
        protected static MatrixD StringToMatrix(string s, Dictionary<string, string> expr)
        {
            // A trailing apostrophe asks for the transpose, as in matlab: "[1 2 3]'" is parsed as
            // a 1x3 row and flipped to 3x1 at the end.
            bool transposeFlag = false;
            s = s.Trim();
            if (s.EndsWith("'"))
            {
                transposeFlag = true;
                s = s.Remove(s.Length - 1);
            }

            #region replace expression
            // Each key in expr is replaced by its text before any parsing, so tokens such as end
            // or pi become plain numbers. Keys are applied longest first, so a short key that
            // occurs inside a longer one cannot break it before the longer one is replaced. With
            // end mapped to "2", "0:end" becomes "0:2".
            if (expr != null)
            {
                List<string> keys = new List<string>(expr.Count);
                foreach (string key in expr.Keys)
                {
                    keys.Add(key);
                }
                keys.Sort(new Comparison<string>((s1, s2) => -s1.Length.CompareTo(s2.Length)));
                foreach (string key in keys)
                {
                    s = s.Replace(key, expr[key]);
                }
            }

            #endregion replace expression

            #region create Row-Range

            // Matches start:end or start:step:end, each part an optionally signed decimal without
            // exponent. Every match is expanded by rangeParser and replaced in s by a marker
            // "<k>", where k is its index in rangeMatrices: "[1 0:2 5]" becomes "[1 <0> 5]" with
            // rangeMatrices[0] holding 0,1,2. NextMatch keeps walking the string as it was before
            // the replacements.
            Regex rangeRegex = new Regex(@"(\+|-)?(\d)+((\.(\d)+))?:((\+|-)?(\d)+((\.(\d)+))?:)?(\+|-)?(\d)+((\.(\d)+))?");
            Match match = rangeRegex.Match(s);
            int nRange = 0;
            List<VectorD> rangeMatrices = new List<VectorD>();
            while (match.Success)
            {
                string rangeStr = match.Value; // start:end or start:step:end
                VectorD matrix = rangeParser(rangeStr);
                rangeMatrices.Add(matrix);
                s = s.Replace(rangeStr, "<" + (nRange++) + ">");
                match = match.NextMatch();
            }

            #endregion create Row-Range

            // Square brackets are optional, but after splitting on them exactly one non-empty
            // piece must remain: "" and "[1][2]" both throw, while "1 2" and "[1 2]" are accepted.
            string[] contained = s.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);

            if (contained == null || contained.Length != 1)
                throw new ArgumentException("Unzulässige Zeichenfolge: " + s);

            s = contained[0].Trim();

            // A colon still present here stands alone, because every numeric range was already
            // swapped for a marker; it means all indices. It is parsed recursively as "0:end",
            // which expands only when expr maps end, as the string indexers do, and it is stored
            // under the next free marker. For a 3-row matrix the input ":" turns into "<0>"
            // holding 0,1,2.
            if (s.Contains(":"))
            {
                VectorD fullRange = StringToMatrix(s.Replace(":", "0:end"), expr).ToVector();
                s = s.Replace(":", "<" + nRange + ">");
                rangeMatrices.Add(fullRange);
            }

            #region complete

            // Collapses every run of spaces to one space, repeating until nothing changes, so
            // spaces can serve as separators below without producing empty fields.
            while (true)
            {
                string olds = s;
                s = s.Replace("  ", " ");
                if (s == olds)
                    break;
            }
            // Spaces next to commas and semicolons are dropped so each separator is a single
            // character. Empty fields are then filled with 0, as "1,,3" becomes "1,0,3", and a
            // trailing comma gains a 0. A trailing semicolon would open an empty row and is
            // rejected.
            s = s.Replace(", ", ","); s = s.Replace(" ,", ","); s = s.Replace(" ;", ";"); s = s.Replace("; ", ";");
            s = s.Replace(",,", ",0,"); s = s.Replace(",;", ",0;"); s = s.Replace(";,", ";0,");
            if (s.EndsWith(","))
                s += "0";
            else if (s.EndsWith(";"))
                throw new ArgumentException("Unzulässige Zeichenfolge: " + s);

            #endregion complete

            // Rows split on ';' or newline, and RemoveEmptyEntries drops blank lines, so "1 2\n\n3
            // 4" still yields two rows.
            string[] rows = s.Split(new char[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;

            // The column count comes from the first row only: its field count plus length minus
            // one for each range marker, so "1 <0> 5" with a three-element range gives 5 columns.
            // Every later row is read up to that count, and a row with fewer fields fails with an
            // ArgumentException.
            string[] numbers = rows[0].Split(new char[] { ',', ' ' });
            int cols = numbers.Length;
            for (int i = 0; i < numbers.Length; i++)
            {
                try
                {
                    Regex rangeMarkerRegex = new Regex(@"<(?<index>\d+)>");
                    Match marker = rangeMarkerRegex.Match(numbers[i]);
                    if (marker.Success)
                    {
                        int rangeMmatrixId = int.Parse(marker.Groups["index"].Value);
                        int lengthOfRange = rangeMatrices[rangeMmatrixId].NumElements;
                        VectorD rangeMatrix = rangeMatrices[rangeMmatrixId];
                        cols += rangeMatrices[rangeMmatrixId].NumElements - 1;
                    }
                }
                catch (Exception)
                {
                    throw new ArgumentException("Unzulässige Zeichenfolge: " + s);
                }
            }

            // The new matrix starts as zeros, and the loop below writes every cell up to cols in
            // each row.
            MatrixD newMatrix = new MatrixD(rows.Length, cols);

            for (int r = 0; r < rows.Length; r++)
            {
                string[] numbersrow = rows[r].Split(new char[] { ',', ' ' });
                // i counts the fields of the row, c the columns of the matrix.
                for (int i = 0, c = 0; c < cols; i++, c++)
                {
                    try
                    {
                        Regex rangeMarkerRegex = new Regex(@"<(?<index>\d+)>");
                        Match marker = rangeMarkerRegex.Match(numbersrow[i]);
                        // A marker writes its whole range into consecutive columns starting at c,
                        // then moves c past them; together with the loop's own c++, the next field
                        // lands right after the range. For "1 <0> 5" with range 0,1,2 the columns
                        // become 1,0,1,2,5.
                        if (marker.Success)
                        {
                            int rangeMmatrixId = int.Parse(marker.Groups["index"].Value);
                            int lengthOfRange = rangeMatrices[rangeMmatrixId].NumElements;
                            VectorD rangeMatrix = rangeMatrices[rangeMmatrixId];
                            for (int j = 0; j < lengthOfRange; j++)
                                newMatrix[r, c + j] = rangeMatrix[j];
                            c += lengthOfRange - 1;
                        }
                        else
                            newMatrix[r, c] = ParseDouble(numbersrow[i]);
                    }
                    catch (Exception)
                    {
                        // Any failure, whether a bad number, an unknown marker or a short row, is
                        // reported as the same ArgumentException carrying the normalized string.
                        throw new ArgumentException("Unzulässige Zeichenfolge: " + s);
                    }
                }
            }
            if (transposeFlag)
                newMatrix.Transpose();

            return newMatrix;
        }

        /// <summary>
        /// Only the token pi is substituted here, unlike the string indexers, which also supply
        /// end. The parsed matrix's array becomes this matrix's storage.
        /// </summary>
        protected virtual void Create(string s)
        {
            #region replace expression
            Dictionary<string, string> expr = new Dictionary<string, string>()
            {
                { "pi", "3.1415926535897932384626433832795" }
            };
            #endregion replace expression

            MatrixD newMat = StringToMatrix(s, expr);
            _m = newMat._m;
        }

        #endregion parser

        #region Konstruktoren

        /// <summary>
        /// Lets a literal stand in for a matrix, as in MatrixD m = "[1 2;3 4]". It parses with the
        /// same pi substitution as the string constructor but returns the parsed object directly.
        /// </summary>
        public static implicit operator MatrixD(string str)
        {
            #region replace expression
            Dictionary<string, string> expr = new Dictionary<string, string>()
            {
                { "pi", "3.1415926535897932384626433832795" }
            };
            #endregion replace expression
            return StringToMatrix(str, expr);
        }

        /// <summary>
        /// Creates a 0x0 matrix; AppendMatrix treats such an empty matrix as a blank that the first
        /// appended matrix replaces.
        /// </summary>
        public MatrixD()
        {
            Create(0, 0);
        }

        public MatrixD(int z, int s)
        {
            Create(z, s);
        }

        /// <summary>
        /// Unlike Create(int, int), which accepts zero, this overload requires both entries to be
        /// positive, so {0, 3} is rejected here.
        /// </summary>
        public MatrixD(int[] size)
        {
            if (size.Length != 2 || size[0] <= 0 || size[1] <= 0)
                throw new ArgumentException("param size must have two elements greater than zero");
            Create(size[0], size[1]);
        }

        /// <summary>
        /// At least one vector is required, because the first one sets the orientation and length
        /// that every other vector must match. Column vectors are placed side by side and row
        /// vectors are stacked. Starting from an empty matrix lets the first AppendMatrix copy the
        /// first vector, so three column vectors of length 4 yield a 4x3 matrix.
        /// </summary>
        public MatrixD(params VectorD[] vecs)
        {
            bool isCol = vecs[0].IsColVector;
            int nel = vecs[0].NumElements;
            MatrixD tmp = new MatrixD();
            foreach (VectorD vec in vecs)
            {
                if (vec.IsColVector != isCol)
                    throw new ArgumentException("All vectors must have equal dimensions");
                if (vec.NumElements != nel)
                    throw new ArgumentException("All vectors must have equal dimensions");
                if (isCol)
                    tmp.AppendMatrix(vec, AppendPosition.Right);
                else
                    tmp.AppendMatrix(vec, AppendPosition.Bottom);
            }
            _m = tmp._m;
        }

        /// <summary>
        /// Erstellt die Matrix aus einem String
        /// </summary>
        public MatrixD(string s)
        {
            // Parses s through Create(string), so the same syntax and pi substitution apply: "[1
            // 2;3 4]" gives a 2x2 matrix.
            Create(s);
        }

        /// <summary>
        /// Each point becomes one row holding X and Y, giving an n x 2 matrix; an empty array gives
        /// 0x2.
        /// </summary>
        public MatrixD(I2D<double>[] val)
        {
            int n = val.Length;
            _m = new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                _m[i, 0] = val[i].X;
                _m[i, 1] = val[i].Y;
            }
        }

        /// <summary>
        /// Same layout as the 2D case with a third column for Z, so n points give an n x 3 matrix.
        /// </summary>
        public MatrixD(I3D<double>[] val)
        {
            int n = val.Length;
            _m = new double[n, 3];
            for (int i = 0; i < n; i++)
            {
                _m[i, 0] = val[i].X;
                _m[i, 1] = val[i].Y;
                _m[i, 2] = val[i].Z;
            }
        }

        /// <summary>
        /// Replaces the storage with a zero-filled z x s array and discards any previous contents.
        /// Zero dimensions are allowed, and negative ones throw.
        /// </summary>
        public virtual void Create(int z, int s)
        {
            if (z < 0 || s < 0)
                throw new ArgumentException();
            _m = new double[z, s];
        }

        #endregion Konstruktoren

        #region Indzierer & Properties

        /// <summary>
        /// Indizierer, liefert das Element in Zeile <code>z</code> und Spalte <code>s</code>.
        /// </summary>
        public double this[int z, int s]
        {
            // No checks beyond the array's own, so an index outside the shape throws
            // IndexOutOfRangeException.
            get
            {
                return _m[z, s];
            }
            set
            {
                _m[z, s] = value;
            }
        }

        /// <summary>
        /// Eindimensionaler Indizierer der in Spaltenfolge die Elemente der 
        /// Matrix abfragt.
        /// </summary>
        public double this[int index]
        {
            get
            {
                // Column-major: the column is index / Rows and the row is the remainder. With 3
                // rows, index 4 gives column 1, row 1, and indices 0 to 2 walk down the first
                // column.
                int nCol = index / Rows;
                int nRow = index - nCol * Rows;
                return _m[nRow, nCol];
            }
            set
            {
                // Same column-major mapping as the getter, so a value written at i reads back at
                // the same i through the getter, Find and the enumerator.
                int nCol = index / Rows;
                int nRow = index - nCol * Rows;
                _m[nRow, nCol] = value;
            }
        }

        #region Backslashes 

        /// <summary>
        /// Turns "start:end" or "start:step:end" into a vector. The middle part is the step, so
        /// 0:2:6 gives 0,2,4,6. Spaces are removed first.
        /// </summary>
        private static VectorD rangeParser(string str)
        {
            str = str.Replace(" ", string.Empty);
            string[] contained = str.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            double start = 0;
            double end = 0;
            double dStep = 1;
            // One part yields a single value, two parts use step 1, and three parts take the
            // middle one as the step. A bare ":" leaves start and end at 0 and yields just 0; more
            // than three parts throw.
            switch (contained.Length)
            {
                case 0: if (str != ":")
                        throw new ArgumentException(); break;
                case 1: start = ParseDouble(contained[0]);
                    end = start;
                    break;
                case 2: start = ParseDouble(contained[0]);
                    end = ParseDouble(contained[1]);
                    break;
                case 3: start = ParseDouble(contained[0]);
                    end = ParseDouble(contained[2]);
                    dStep = ParseDouble(contained[1]);
                    break;
                default: throw new ArgumentException();
            }

            // The element count is floor((end - start) / step) + 1. For example, 0:0.5:2 gives
            // floor(4) + 1 = 5. A range whose end lies against its step, such as 5:2, is empty.
            int count = Math.Max(0, (int)Math.Floor((end - start) / dStep) + 1);

            MatrixD range = new MatrixD(1, count);
            int n = 0;
            // The sign of the step picks the loop condition, so 5:-1:3 walks down through 5,4,3,
            // matching count = floor(-2 / -1) + 1 = 3. Accumulated rounding in d += dStep can
            // carry the last value past end, so the loop may stop one element short of count.
            if (dStep > 0)
                for (double d = start; d <= end; d += dStep)
                    range._m[0, n++] = d;
            else
                for (double d = start; d >= end; d += dStep)
                    range._m[0, n++] = d;

            // When that happens, the missing last element is extrapolated from the one before it.
            if (n < count)
                range._m[0, count - 1] = range._m[0, count - 2] + dStep;

            // Returned through ToVector, so a one-element range comes back 1x1 and longer ones as
            // 1 x count rows.
            return range.ToVector();
        }

        /// <summary>
        /// Indizierer, liefert das bzw. die Elemente der Matrix aus den übergebenen
        /// Zahlenbereichsstrings, wie unter matlab
        /// Beispiel<br/>
        /// <code>
        /// MatrixD 2 = new MatrixD("1 2 3;1 2 3;1 2 3");
        /// <br/>
        /// MatrixD 3 = new MatrixD("1 2 3;1 2 3;1 2 3;1 2 3");
        /// <br/>
        /// 2[1:2,"0:2:2"] = 3 <br/>
        /// ergibt {{1, 5, 3}, {1, 2, 3}, {1, 12, 3}}<br/>
        /// da 3[1:2,"0:2:2"] = {{1, 5, 3}, {1, 12, 3}}<br/>
        /// sprich Zeilen 1-2, Spalte 0,2 (Start, Step, und/oder Ende) und an diese Stelle
        /// die 3 wird
        /// </code>
        /// </summary>
        public MatrixD this[string z, string s]
        {
            get
            {
                #region replace expression
                // end is the last valid index: Rows - 1 for the row expression and Cols - 1 for
                // the column expression, so each is parsed with its own mapping. On a 3x3 matrix,
                // this["0:end", "1"] reads rows 0, 1 and 2 of column 1 into a 3x1 matrix, and ":"
                // selects every index.
                Dictionary<string, string> expr = new Dictionary<string, string>()
                {
                    { "end", (Rows - 1).ToString() }
                };
                #endregion replace expression
                VectorD rowVec = StringToMatrix(z, expr).ToVector();

                expr = new Dictionary<string, string>()
                {
                    { "end", (Cols - 1).ToString() }
                };
                VectorD colVec = StringToMatrix(s, expr).ToVector();
                return this[rowVec, colVec];
            }
            set
            {
                #region replace expression
                // Unlike the getter, pi is also substituted here. value must supply one row per
                // selected row and one column per selected column, read in the same order.
                Dictionary<string, string> expr = new Dictionary<string, string>()
                {
                    { "end", (Rows - 1).ToString() },
                    { "pi", "3.1415926535897932384626433832795" }
                };
                #endregion replace expression

                VectorD rowVec = StringToMatrix(z, expr).ToVector();

                expr = new Dictionary<string, string>()
                {
                    { "end", (Cols - 1).ToString() },
                    { "pi", "3.1415926535897932384626433832795" }
                };
                VectorD colVec = StringToMatrix(s, expr).ToVector();

                this[rowVec, colVec] = value;
            }
        }

        /// <summary>
        /// Indizierer, liefert eine Matrix aus den Elementen an den eindimensionalen
        /// Indizes, die in <code>matrix</code> stehen.
        /// </summary>
        public MatrixD this[MatrixD matrix]
        {
            get
            {
                // Each entry of matrix is truncated to int and used as a column-major linear
                // index, and the result has matrix's shape. For the source [1 2;3 4], the index
                // matrix [0 3] gives [1 4].
                int nR = matrix.Rows;
                int nC = matrix.Cols;
                MatrixD m = new MatrixD(nR, nC);
                for (int r = 0; r < nR; r++)
                {
                    for (int c = 0; c < nC; c++)
                    {
                        m[r, c] = this[(int)matrix[r, c]];
                    }
                }
                return m;
            }
            set
            {
                // The loop follows value's shape while reading positions from matrix at the same r
                // and c, so matrix must be at least as large as value in both dimensions.
                int nR = value.Rows;
                int nC = value.Cols;
                for (int r = 0; r < nR; r++)
                {
                    for (int c = 0; c < nC; c++)
                    {
                        this[(int)matrix[r, c]] = value._m[r, c];
                    }
                }
            }
        }

        /// <summary>
        /// Indizierer, liefert eine Matrix, aus den an den Stellen der Indizes
        /// liegenden Elementen.
        /// </summary>
        public MatrixD this[VectorD r, VectorD c]
        {
            get
            {
                // Takes every pairing of a row index from r with a column index from c, in that
                // order, so the result is r.NumElements x c.NumElements. Indices are truncated to
                // int, and a repeated index copies the same element more than once.
                int nR = r.NumElements;
                int nC = c.NumElements;
                MatrixD m = new MatrixD(nR, nC);

                for (int i = 0; i < nR; i++)
                {
                    int ri = (int)r[i];
                    for (int j = 0; j < nC; j++)
                        m._m[i, j] = this[ri, (int)c[j]];
                }
                return m;
            }
            set
            {
                // value is read on the same i, j grid, so it needs at least that many rows and
                // columns. A repeated index is written more than once and keeps the last value.
                int nR = r.NumElements;
                int nC = c.NumElements;

                for (int i = 0; i < nR; i++)
                {
                    int ri = (int)r[i];
                    for (int j = 0; j < nC; j++)
                        this[ri, (int)c[j]] = value._m[i, j];
                }
            }
        }

        public VectorD ToVector()
        {
            // Accepts a 1xn, nx1 or 1x1 matrix. The vector shares this matrix's array rather than
            // copying it, so element writes through either object show in the other until one of
            // them swaps in a new array. It is flagged as a column vector whenever it has more
            // than one row, so a 1x1 counts as a row.
            if (!IsVector && !IsScalar)
                throw new Exception("Matrix is not a Vector.");
            VectorD vec = new VectorD();
            vec._m = _m;
            if (vec.Rows > 1)
                vec._isColumnVector = true;
            else
                vec._isColumnVector = false;
            return vec;
        }

        public T[,] ToArray<T>() where T : struct, IConvertible
        {
            // Converts element by element with Convert.ChangeType, so integer targets round to the
            // nearest value with ties to even rather than truncating: 2.5 becomes 2 and 3.5
            // becomes 4. A value outside the target's range throws OverflowException.
            int nRows = Rows;
            int nCols = Cols;
            T[,] val = new T[nRows, nCols];
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    val[i, j] = (T)Convert.ChangeType(_m[i, j], typeof(T));
            return val;
        }

        public double ToScalar()
        {
            // Only a 1x1 matrix converts; every other shape throws.
            if (!IsScalar)
                throw new Exception("Matrix is not a Scalar.");
            return _m[0, 0];
        }

        #endregion Backslashes 

        #endregion Indzierer & Properties

        #region functions

        [Browsable(false)]
        public int Rows => _m.GetLength(0);

        [Browsable(false)]
        public int Cols => _m.GetLength(1);

        /// <summary>
        /// Liefert als VectorD die Spalte <code>col</code>.
        /// </summary>
        public VectorD Column(int col)
        {
            // Fills a VectorD of length Rows from column col; a col outside 0 to Cols-1 throws
            // from the array access.
            int nRows = Rows;
            VectorD v = new VectorD(nRows);
            for (int i = 0; i < nRows; i++)
                v[i] = _m[i, col];
            return v;
        }

        /// <summary>
        /// Liefert als VectorD die Zeile <code>row</code>.
        /// </summary>
        public VectorD Row(int row)
        {
            // Filled like Column and then transposed, so its orientation differs from the vector
            // Column returns.
            int nCols = Cols;
            VectorD v = new VectorD(nCols);
            for (int i = 0; i < nCols; i++)
                v[i] = _m[row, i];
            v.Transpose();
            return v;
        }

        /// <summary>
        /// Gibt die Größe der Martix als 2-elementigen Integer-Vektor an.
        /// <code>size[0]</code> beschreibt die Anzahl der Zeilen und <code>size[1]</code>
        /// die Anzahl der Spalten.
        /// </summary>
        [Browsable(false)]
        public int[] Size => new[] { Rows, Cols };

        /// <summary>
        /// <code>true</code>, wenn die Matrix ein Vektor ist.
        /// </summary>
        [Browsable(false)]
        public bool IsVector
        {
            get
            {
                // Exclusive or: exactly one dimension must be 1. A 1x1 matrix is therefore a
                // scalar but not a vector, which is why ToVector checks IsScalar separately.
                return Rows == 1 ^ Cols == 1;
            }
        }

        /// <summary>
        /// die gesamte Anzahl der Elemente
        /// </summary>
        [Browsable(false)]
        public int NumElements => _m.Length;

        /// <summary>
        /// <code>true</code>, wenn die Matrix ein Skalar ist.
        /// </summary>
        [Browsable(false)]
        public bool IsScalar
        {
            get
            {
                return Rows == 1 && Cols == 1;
            }
        }

        /// <summary>
        /// <code>true</code>, wenn die Matrix eine quadratische Matrix ist.
        /// </summary>
        [Browsable(false)]
        public bool IsSquare
        {
            get
            {
                return Rows == Cols;
            }
        }

        /// <summary>
        /// Zugriff auf den Skalarwert der 1x1-Matrix.
        /// </summary>
        [Browsable(false)]
        public double Scalar
        {
            get
            {
                // Element (0,0) is read or written only when the matrix is 1x1; any other shape
                // throws.
                if (!IsScalar)
                {
                    throw new InvalidOperationException("Matrix not scalar");
                }
                return _m[0, 0];
            }
            set
            {
                if (!IsScalar)
                {
                    throw new Exception("Matrix not scalar");
                }
                _m[0, 0] = value;
            }
        }


        /// <summary>
        /// Lädt eine <c>MatrixD</c> aus einer Datei.
        /// Werte werden als als InvariantCulture geladen.
        /// </summary>
        /// <param name="filename">Dateiname</param>
        public static MatrixD LoadCSV(string filename)
        {

            // Fields are separated by spaces despite the CSV name, and runs of spaces and trailing
            // spaces are ignored. The first line fixes the column count; any line with a different
            // count, including a blank line, throws InvalidDataException. The array is assigned
            // after the parameterless constructor has built an empty matrix.
            string[] lines = File.ReadAllLines(filename);
            int mRows = lines.Length;
            int mCols = lines[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;

            double[,] matrix = new double[mRows, mCols];

            for (int i = 0; i < mRows; i++)
            {
                string[] spl = lines[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (spl.Length != mCols)
                    throw new InvalidDataException();

                for (int j = 0; j < mCols; j++)
                {
                    matrix[i, j] = double.Parse(spl[j], CultureInfo.InvariantCulture);
                }
            }

            return new MatrixD()
            {
                _m = matrix
            };
        }

        /// <summary>
        /// Speichert die aktuelle <c>MatrixD</c> als Textfile.
        /// Werte werden als InvariantCulture gespeichert.
        /// </summary>
        /// <param name="filename">Dateiname</param>
        public void SaveCSV(string filename)
        {
            // Each value is followed by a space, so every line ends in one. LoadCSV splits with
            // RemoveEmptyEntries and therefore reads such a file back with the same shape. A
            // matrix with zero rows writes an empty file.
            string[] lines = new string[Rows];

            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    lines[i] += _m[i, j].ToString(CultureInfo.InvariantCulture) + " ";
                }
            }

            File.WriteAllLines(filename, lines);
        }

        /// <summary>
        /// Sortiert die Matrix-Spalten in aufsteigender Folge.
        /// </summary>
        public virtual void Sort()
        {
            // Each column is sorted ascending on its own, so values that shared a row end up in
            // different rows; SortRows keeps rows intact instead. The buffer is cleared and reused
            // for each column.
            int rows = Rows;
            int cols = Cols;
            List<double> tmp = new List<double>(rows);
            for (int i = 0; i < cols; i++)
            {
                for (int j = 0; j < rows; j++)
                    tmp.Add(_m[j, i]);
                tmp.Sort();
                for (int j = 0; j < rows; j++)
                    _m[j, i] = tmp[j];
                tmp.Clear();
            }
        }

        public bool Inv()
        {
            // On success this matrix is replaced by its inverse and true is returned. When
            // factorization finds a zero row or a vanishing pivot, false is returned and the
            // matrix is unchanged. The factorization overwrites its input, so it runs on a clone,
            // while the inverse columns are written straight into _m. A non-square matrix throws.
            if (Rows != Cols)
                throw new Exception("Matrix must be square");
            int n = Rows;
            int[] tmp1 = new int[n];
            double[] tmp2 = new double[n];
            MatrixD inv = this.Clone();
            return InvertMatrix(inv._m, _m, tmp1, tmp2);
        }

        /// <summary>
        /// Sortiert die Zeilen entsprechend der angegeben Spalte.
        /// </summary>
        public void SortRows(int col)
        {
            // Copies every row out as a vector, sorts the rows by their value in column col and
            // writes them back in that order. List.Sort is not stable, so rows with equal keys may
            // come back in a different relative order.
            Comparison<VectorD> vec_comp = new Comparison<VectorD>((v1, v2) => v1[col].CompareTo(v2[col]));
            List<VectorD> vecs = new List<VectorD>(Rows);

            int rows = Rows;
            int cols = Cols;

            for (int i = 0; i < rows; i++)
                vecs.Add(Row(i));

            vecs.Sort(vec_comp);

            for (int i = 0; i < rows; i++)
            {
                VectorD tvec = vecs[i];
                for (int j = 0; j < cols; j++)
                    _m[i, j] = tvec[j];
            }
        }

        /// <summary>
        /// Transponiert die Matrix.
        /// </summary>
        public void Transpose()
        {
            // Builds a Cols x Rows array with dat[y, x] = _m[x, y] and swaps it in; a 0x3 matrix
            // becomes 3x0.
            int nRows = Rows;
            int nCols = Cols;
            double[,] dat = new double[nCols, nRows];

            for (int x = 0; x < nRows; x++)
                for (int y = 0; y < nCols; y++)
                    dat[y, x] = _m[x, y];

            _m = dat;
        }

        /// <summary>
        /// Swaps row r with row Rows-1-r across the upper half, which reverses the row order top to
        /// bottom. With an odd count the middle row stays, so rows a,b,c become c,b,a.
        /// </summary>
        public void HFlip()
        {
            int n = Rows / 2;
            int endIndex = Cols;
            for (int r = 0; r < n; r++)
            {
                for (int i = 0; i < endIndex; i++)
                {
                    double t = _m[r, i];
                    _m[r, i] = _m[Rows - 1 - r, i];
                    _m[Rows - 1 - r, i] = t;
                }
            }
        }

        /// <summary>
        /// Reverses the column order within each row by swapping column i with column Cols-1-i
        /// across the left half; the loop variable c runs over rows.
        /// </summary>
        public void VFlip()
        {
            int n = Cols / 2;
            int rows = Rows;

            for (int c = 0; c < rows; c++)
            {
                for (int i = 0; i < n; i++)
                {
                    double t = _m[c, i];
                    _m[c, i] = _m[c, Cols - 1 - i];
                    _m[c, Cols - 1 - i] = t;
                }
            }
        }


        /// <summary>
        /// Ändert die Rows und Cols der Matrix. Die Anzahl der Elemente darf sich
        /// dabei nicht verändern.
        /// </summary>
        public void Reshape(int z, int s)
        {
            // Copies through the column-major linear indexer, so each element keeps its linear
            // position. [1 2 3;4 5 6] reads as 1,4,2,5,3,6, and reshaped to 3x2 it becomes [1 5;4
            // 3;2 6]. A size with a different element count throws.
            int numElements = Rows * Cols;
            if (z * s != numElements)
                throw new ArgumentException("The number of elements must not change");
            MatrixD nm = new MatrixD(z, s);
            for (int i = 0; i < numElements; i++)
                nm[i] = this[i];
            _m = nm._m;
        }

        /// <summary>
        /// Erweitert die Matrix in positiver Spaltenrichtung um <code>nCols</code>
        /// Spalten.
        /// </summary>
        public void AppendCols(int nCols)
        {
            // Copies the old values into a wider array, so the nCols new columns on the right are
            // zero.
            int rows = Rows;
            int cols = Cols;
            double[,] mat = new double[rows, cols + nCols];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                    mat[i, j] = _m[i, j];
            }
            _m = mat;
        }

        /// <summary>
        /// Appends the given matrix at the given side. An empty matrix is replaced
        /// by a copy of the given matrix.
        /// </summary>
        public void AppendMatrix(MatrixD matrix, AppendPosition pos)
        {
            // Sonderfall : leere Matrix => *this = matrix
            int colsOld = this.Cols;
            int rowsOld = this.Rows;

            if (colsOld == 0 || rowsOld == 0)
            {
                MatrixD m = matrix.Clone();
                _m = m._m;
                return;
            }

            // Eigentliche Funktion
            switch (pos)
            {
                // Left and Top clone the argument, append this matrix to the clone's right or
                // bottom and then adopt the clone's array, so the argument itself is never
                // modified.
                case AppendPosition.Left:
                    if (rowsOld != matrix.Rows)
                        throw new ArgumentException();
                    else
                    {
                        MatrixD m = matrix.Clone();
                        m.AppendMatrix(this, AppendPosition.Right);
                        _m = m._m;
                    }
                    break;

                // Right needs equal row counts. AppendCols widens the matrix, and each new column
                // c is filled from matrix's column c - colsOld.
                case AppendPosition.Right:
                    if (rowsOld != matrix.Rows)
                        throw new ArgumentException();
                    else
                    {
                        AppendCols(matrix.Cols);
                        int cols = Cols;
                        int rows = Rows;
                        for (int c = colsOld; c < cols; c++)
                            for (int r = 0; r < rows; r++)
                                _m[r, c] = matrix[r, c - colsOld];
                    }
                    break;

                case AppendPosition.Top:
                    if (colsOld != matrix.Cols)
                        throw new ArgumentException();
                    else
                    {
                        MatrixD m = matrix.Clone();
                        m.AppendMatrix(this, AppendPosition.Bottom);
                        _m = m._m;
                    }
                    break;

                // Bottom needs equal column counts. AppendRows adds zero rows, and each new row r
                // is filled from matrix's row r - rowsOld.
                case AppendPosition.Bottom:
                    if (colsOld != matrix.Cols)
                        throw new ArgumentException();
                    else
                    {
                        AppendRows(matrix.Rows);
                        int rows = Rows;
                        int cols = matrix.Cols;
                        for (int r = rowsOld; r < rows; r++)
                            for (int c = 0; c < cols; c++)
                                _m[r, c] = matrix[r - rowsOld, c];
                    }
                    break;
            }
        }

        /// <summary>
        /// Erweitert die Matrix in positiver Zeilenrichtung um <code>nRows</code>
        /// Zeilen.
        /// </summary>
        public void AppendRows(int nRows)
        {
            // Counterpart of AppendCols: the nRows new rows at the bottom start as zeros.
            int rows = Rows;
            int cols = Cols;
            double[,] mat = new double[rows + nRows, cols];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                    mat[i, j] = _m[i, j];
            }
            _m = mat;
        }

        public MatrixD ExtractPartialMatrix(int z1, int s1, int z2, int s2)
        {
            // z2 and s2 are exclusive bounds, so (1, 0, 3, 2) copies rows 1 and 2 and columns 0
            // and 1 into a 2x2 matrix. Equal bounds give an empty result, and a reversed pair
            // throws from the MatrixD constructor.
            MatrixD mat = new MatrixD(z2 - z1, s2 - s1);
            int cols = mat.Cols;
            int rows = mat.Rows;
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    mat[r, c] = _m[z1 + r, s1 + c];

            return mat;
        }

        public MatrixD ExtractPartialMatrix(int z, int s, Size size)
        {
            // Size.Width counts columns and Size.Height rows, so the block starts at row z, column
            // s and ends before z + Height and s + Width.
            return ExtractPartialMatrix(z, s, z + size.Height, s + size.Width);
        }

        /// <summary>
        /// Sucht alle Werte für die match true liefert und gibt eine Liste
        /// mit allen Indizes zurück.
        /// </summary>
        public VectorD Find(Predicate<double> match)
        {
            // Walks the elements in the column-major order of this[int] and collects the linear
            // index of each match as a double. In [1 5;7 2] the predicate x > 4 gives 1 and 2.
            List<double> indizes = new List<double>();
            int n = NumElements;
            for (int i = 0; i < n; i++)
            {
                if (match(this[i]))
                    indizes.Add(i);
            }
            return new VectorD(indizes);
        }

        /// <summary>
        /// Addiert die Matrix <code>matrix</code>.
        /// </summary>
        public void Add(MatrixD matrix)
        {
            // Changes this matrix in place, element by element; both shapes must match exactly,
            // and the argument is only read.
            int rows = Rows;
            int cols = Cols;
            if (cols != matrix.Cols || rows != matrix.Rows)
                throw new ArgumentException("Matrix dimensions must agree");

            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    _m[i, j] = _m[i, j] + matrix._m[i, j];
        }

        /// <summary>
        /// Subtrahiert die Matrix <code>matrix</code>.
        /// </summary>
        public void Sub(MatrixD matrix)
        {
            int rows = Rows, cols = Cols;
            if (Cols != matrix.Cols || Rows != matrix.Rows)
                throw new ArgumentException("Matrix dimensions must agree");

            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    _m[i, j] = _m[i, j] - matrix[i, j];
        }

        /// <summary>
        /// Multipliziert die Matrix <code>matrix</code>.
        /// </summary>
        public void Mul(MatrixD matrix)
        {
            // Computes the standard matrix product into a fresh Rows x matrix.Cols array, which
            // then replaces this matrix's storage. Only the inner dimensions must agree, so 2x3
            // times 3x4 gives 2x4.
            int rows = Rows;
            int cols = Cols;
            int rows2 = matrix.Rows;
            int cols2 = matrix.Cols;
            if (Cols != matrix.Rows)
                throw new ArgumentException("Inner matrix dimensions must agree");

            double[,] retMat = new double[rows, cols2];

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols2; c++)
                {
                    double sum = 0;
                    for (int i = 0; i < cols; i++)
                        sum += _m[r, i] * matrix[i, c];
                    retMat[r, c] = sum;
                }
            }
            _m = retMat;
        }

        /// <summary>
        /// Elementweises Multiplizieren
        /// </summary>
        public void MulEW(MatrixD matrix)
        {
            // Element-wise counterpart of Mul; the shapes must be equal.
            int rows = Rows;
            int cols = Cols;
            int rows2 = matrix.Rows;
            int cols2 = matrix.Cols;
            if (rows != rows2 || cols != cols2)// Vergleich der Größen
            {
                throw new ArgumentException("Matrix dimensions must agree");
            }

            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols2; j++)
                    _m[i, j] = _m[i, j] * matrix[i, j];
        }

        /// <summary>
        /// Elementweises Dividieren
        /// </summary>
        public void DivEW(MatrixD matrix)
        {
            // Element-wise quotient for equal shapes. A zero divisor follows IEEE rules and gives
            // an infinity or NaN rather than throwing.
            int rows = Rows;
            int cols = Cols;
            int rows2 = matrix.Rows;
            int cols2 = matrix.Cols;
            if (rows != rows2 || cols != cols2)// Vergleich der Größen
            {
                throw new ArgumentException("Matrix dimensions must agree");
            }

            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols2; j++)
                    _m[i, j] = _m[i, j] / matrix[i, j];
        }

        /// <summary>
        /// Addiert den Skalar <code>v</code>.
        /// </summary>
        public void Add(double v)
        {
            int rows = Rows, cols = Cols;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    _m[i, j] = _m[i, j] + v;
        }

        /// <summary>
        /// Subtrahiert den Skalar <code>v</code>.
        /// </summary>
        public void Sub(double v)
        {
            int rows = Rows;
            int cols = Cols;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    _m[i, j] = _m[i, j] - v;
        }

        /// <summary>
        /// Multipliziert den Skalar <code>v</code>.
        /// </summary>
        public void Mul(double v)
        {
            int rows = Rows;
            int cols = Cols;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    _m[i, j] = _m[i, j] * v;
        }

        /// <summary>
        /// Dividiert den Skalar <code>v</code>.
        /// </summary>
        public void Div(double v)
        {
            int rows = Rows;
            int cols = Cols;
            // Divides by multiplying with a reciprocal computed once. For v = 0 the reciprocal is
            // infinite, so nonzero elements become infinities and zeros become NaN.
            v = 1 / v;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    _m[i, j] = _m[i, j] * v;
        }

        /// <summary>
        /// Addiert eine Matrix <code>m2</code> zu der Matrix <code>m1</code>.
        /// </summary>
        public static MatrixD operator +(MatrixD m1, MatrixD m2)
        {
            // Each binary operator clones its matrix operand and applies the in-place method to
            // the clone, so neither operand is modified.
            MatrixD m = m1.Clone();
            m.Add(m2);
            return m;
        }

        /// <summary>
        /// Addiert einen Skalar <code>v</code> zu der Matrix <code>matrix</code>.
        /// </summary>
        public static MatrixD operator +(MatrixD matrix, double v)
        {
            MatrixD m = matrix.Clone();
            m.Add(v);
            return m;
        }

        /// <summary>
        /// Addiert einen Skalar <code>v</code> zu der Matrix <code>matrix</code>.
        /// </summary>
        public static MatrixD operator +(double v, MatrixD matrix)
        {
            MatrixD m = matrix.Clone();
            m.Add(v);
            return m;
        }

        /// <summary>
        /// Subtrahiert eine Matrix <code>m2</code> von der Matrix <code>m1</code>.
        /// </summary>
        public static MatrixD operator -(MatrixD m1, MatrixD m2)
        {
            MatrixD m = m1.Clone();
            m.Sub(m2);
            return m;
        }

        /// <summary>
        /// Subtrahiert einen Skalar <code>v</code> von der Matrix <code>m1</code>.
        /// </summary>
        public static MatrixD operator -(MatrixD m1, double v)
        {
            MatrixD m = m1.Clone();
            m.Sub(v);
            return m;
        }

        /// <summary>
        /// Subtrahiert eine Matrix von einem Skalar: v - matrix
        /// </summary>
        public static MatrixD operator -(double v, MatrixD matrix)
        {
            // Computes v minus each element directly, because Sub(double) would subtract in the
            // reverse order.
            MatrixD m = matrix.Clone();
            int rows = m.Rows;
            int cols = m.Cols;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    m[i, j] = v - m[i, j];
            return m;
        }

        public static MatrixD operator -(MatrixD matrix)
        {
            // Negates a clone element by element and leaves the operand unchanged.
            MatrixD m = matrix.Clone();
            int rows = m.Rows;
            int cols = m.Cols;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    m[i, j] = -m[i, j];
            return m;
        }

        /// <summary>
        /// Multipliziert eine Matrix <code>m2</code> mit der Matrix <code>m1</code>.
        /// </summary>
        public static MatrixD operator *(MatrixD m1, MatrixD m2)
        {
            // Matrix product, not element-wise; MulEW covers the element-wise case.
            MatrixD m = m1.Clone();
            m.Mul(m2);
            return m;
        }

        /// <summary>
        /// Multipliziert eine Matrix <code>matrix</code> mit dem Skalar <code>v</code>.
        /// </summary>
        public static MatrixD operator *(MatrixD matrix, double v)
        {
            MatrixD m = matrix.Clone();
            m.Mul(v);
            return m;
        }

        /// <summary>
        /// Multipliziert eine Matrix <code>matrix</code> mit dem Skalar <code>v</code>.
        /// </summary>
        public static MatrixD operator *(double v, MatrixD matrix)
        {
            MatrixD m = matrix.Clone();
            m.Mul(v);
            return m;
        }

        /// <summary>
        /// Dividiert die Matrix <code>matrix</code> durch den Skalar <code>v</code>.
        /// </summary>
        public static MatrixD operator /(MatrixD matrix, double v)
        {
            // Goes through Div, so dividing by zero yields infinities or NaN rather than an
            // exception.
            MatrixD m = matrix.Clone();
            m.Div(v);
            return m;
        }

        /// <summary>
        /// Matrix m1 > Matrix m2, Rückgabe 1 die Matritzen müssen gleich groß sein
        /// </summary>
        public static MatrixD operator >(MatrixD m1, MatrixD m2)
        {
            // Returns a 0/1 mask of the same shape. The result starts as zeros, and only positions
            // where the comparison holds are set to 1. Every comparison involving NaN is false, so
            // those positions stay 0.
            int rows1 = m1.Rows;
            int cols1 = m1.Cols;
            int rows2 = m2.Rows;
            int cols2 = m2.Cols;
            if (rows2 != rows1 || cols2 != cols1)	//Vergleich der Größen
            {
                throw new ArgumentException("Matrixgrößen stimmen nicht überein");
            }
            MatrixD m = new MatrixD(rows1, cols1);
            for (int i = 0; i < rows1; i++)
            {
                for (int j = 0; j < cols1; j++)
                {
                    if (m1._m[i, j] > m2._m[i, j])
                    {
                        m._m[i, j] = 1;
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Matrix m1 < Matrix m2, Rückgabe 1 die Matritzen müssen gleich groß sein
        /// </summary>
        public static MatrixD operator <(MatrixD m1, MatrixD m2)
        {
            // Same mask scheme as >, with 1 wherever m1's element is strictly smaller.
            int rows1 = m1.Rows;
            int cols1 = m1.Cols;
            int rows2 = m2.Rows;
            int cols2 = m2.Cols;
            if (rows2 != rows1 || cols2 != cols1)	//Vergleich der Größen
            {
                throw new ArgumentException("Matrixgrößen stimmen nicht überein");
            }
            MatrixD m = new MatrixD(rows1, cols1);
            for (int i = 0; i < rows1; i++)
            {
                for (int j = 0; j < cols1; j++)
                {
                    if (m1._m[i, j] < m2._m[i, j])
                    {
                        m._m[i, j] = 1;
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Matrix m1 >= Matrix m2, Rückgabe 1 die Matritzen müssen gleich groß sein
        /// </summary>
        public static MatrixD operator >=(MatrixD m1, MatrixD m2)
        {
            // Same mask scheme, with 1 where m1's element is greater than or equal to m2's.
            int rows1 = m1.Rows;
            int cols1 = m1.Cols;
            int rows2 = m2.Rows;
            int cols2 = m2.Cols;
            if (rows2 != rows1 || cols2 != cols1)	//Vergleich der Größen
            {
                throw new ArgumentException("Matrixgrößen stimmen nicht überein");
            }
            MatrixD m = new MatrixD(rows1, cols1);
            for (int i = 0; i < rows1; i++)
            {
                for (int j = 0; j < cols1; j++)
                {
                    if (m1._m[i, j] >= m2._m[i, j])
                    {
                        m._m[i, j] = 1;
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Matrix m1 <= Matrix m2, Rückgabe 1 die Matritzen müssen gleich groß sein
        /// </summary>
        public static MatrixD operator <=(MatrixD m1, MatrixD m2)
        {
            // Same mask scheme, with 1 where m1's element is less than or equal to m2's.
            int rows1 = m1.Rows;
            int cols1 = m1.Cols;
            int rows2 = m2.Rows;
            int cols2 = m2.Cols;
            if (rows2 != rows1 || cols2 != cols1)	//Vergleich der Größen
            {
                throw new ArgumentException("Matrixgrößen stimmen nicht überein");
            }
            MatrixD m = new MatrixD(rows1, cols1);
            for (int i = 0; i < rows1; i++)
            {
                for (int j = 0; j < cols1; j++)
                {
                    if (m1._m[i, j] <= m2._m[i, j])
                    {
                        m._m[i, j] = 1;
                    }
                }
            }
            return m;
        }

        public static bool operator ==(MatrixD m1, MatrixD m2)
        {
            // The reference check first covers two nulls and the same instance. Otherwise Equals
            // decides, comparing the shape and every element exactly.
            if (ReferenceEquals(m1, m2))
                return true;

            if (ReferenceEquals(m1, null))
                return false;

            return m1.Equals(m2);
        }

        public static bool operator !=(MatrixD m1, MatrixD m2)
        {
            // Mirrors ==, so exactly one of the two operators returns true for any pair.
            if (ReferenceEquals(m1, m2))
                return false;

            if (ReferenceEquals(m1, null))
                return true;

            return !m1.Equals(m2);
        }

        #endregion functions

        /// <summary>
        /// Erstellt eine geklonte (tiefe Kopie) der Matrix
        /// </summary>
        public MatrixD Clone()
        {
            // Array.Clone copies every double, so the clone's storage is independent of this
            // matrix.
            return new MatrixD()
            {
                _m = (double[,])_m.Clone()
            };
        }

        public string ToString(string format)
        {
            // Writes "[", then each element prefixed by a space, and ends each row with ';',
            // dropping the final ';'. [1 2;3 4] prints as "[ 1 2; 3 4]", which StringToMatrix
            // reads back as the same matrix. A 0x0 matrix prints as "[]".
            StringBuilder sb = new StringBuilder("[");

            int rows = Rows;
            int cols = Cols;

            CultureInfo ci = CultureInfo.InvariantCulture;

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                    sb.Append(" " + _m[r, c].ToString(format, ci));
                sb.Append(';');
            }

            string s = sb.ToString();

            if (s.EndsWith(";"))
                s = s.Remove(s.Length - 1);

            s += "]";
            return s;
        }

        public override string ToString()
        {
            // A null format gives each double's default formatting under InvariantCulture.
            return ToString(null);
        }

        /// <returns> min as first, max as second</returns>
        public VectorD GetMinMaxValue()
        {
            // An empty matrix throws. Both bounds start at the first element, so the else-if
            // cannot miss a value, since no element can be below min and above max at once. NaN
            // elements never win either comparison.
            int rows = Rows;
            int cols = Cols;
            if (rows == 0 || cols == 0)
            {
                throw new Exception("Matrix not Initialized");
            }
            double min = _m[0, 0];
            double max = _m[0, 0];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    if (_m[r, c] < min)
                        min = _m[r, c];
                    else if (_m[r, c] > max)
                        max = _m[r, c];
                }
            return new VectorD(min, max);
        }


        #region Object overrides

        public override int GetHashCode()
        {
            // XORs the element hashes, so matrices that Equals accepts hash alike. Order and shape
            // do not enter, so a matrix and its transpose get the same hash.
            int hashCode = 0;
            int rows = Rows;
            int cols = Cols;
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    hashCode ^= _m[r, c].GetHashCode();
            return hashCode;
        }

        public override bool Equals(object obj)
        {

            // Accepts only another MatrixD of the same shape whose elements are all equal under
            // ==. A NaN element therefore makes two distinct instances unequal, although an
            // instance still equals itself through the reference check.
            if (obj == null)
                return false;

            if (ReferenceEquals(obj, this))
                return true;

            if (!(obj is MatrixD))
                return false;

            MatrixD val = (MatrixD)obj;

            int rows = Rows;
            int cols = Cols;

            int valrows = val.Rows;
            int valcols = val.Cols;

            if (valrows != rows || valcols != cols)
                return false;

            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    if (val[r, c] != _m[r, c])
                        return false;

            return true;
        }

        #endregion

        #region Enumeration

        public IEnumerator<double> GetEnumerator()
        {
            // Yields lazily in column-major order through this[i]; the element count is read once,
            // when enumeration begins.
            int rowscols = Rows * Cols;
            for (int i = 0; i < rowscols; i++)
                yield return this[i];
        }

        public IEnumerable<VectorD> ColumnVectors()
        {
            // Yields Column(c) for each column as enumeration proceeds; RowVectors does the same
            // with Row.
            int cols = Cols;
            for (int c = 0; c < cols; c++)
                yield return Column(c);
        }

        public IEnumerable<VectorD> RowVectors()
        {
            int rows = Rows;
            for (int r = 0; r < rows; r++)
                yield return Row(r);
        }

        #endregion

        #region dispose and finalizing

        /// <summary>
        /// Inverts the specified matrix using the LU decomposition.
        /// </summary>
        private bool InvertMatrix(double[,] a, double[,] aI, int[] tmp1Size, double[] tmp2Size)
        {
            int i, u;
            // Factors a in place, then solves A x = e_u for each unit vector e_u; the solution is
            // column u of the inverse and goes into aI. tmp1Size receives the pivot rows. tmp2Size
            // first holds the row scale factors, then serves as the right-hand side that each
            // solve overwrites. The size n is taken from tmp1Size's length.
            int n = tmp1Size.Length;

            if (LUFactorLinearSystem(a, tmp1Size, tmp2Size) == 0)
                return false;

            for (u = 0; u < n; u++)
            {
                for (i = 0; i < n; i++)
                    tmp2Size[i] = 0.0;

                tmp2Size[u] = 1.0;

                LUSolveLinearSystem(a, tmp1Size, tmp2Size);

                for (i = 0; i < n; i++)
                    aI[i, u] = tmp2Size[i];
            }
            return true;
        }

        /// <summary>
        /// Factors the specified matrix into LU form.
        /// </summary>
        private int LUFactorLinearSystem(double[,] a, int[] index, double[] tmpSize)
        {
            // Crout-style factorization with scaled partial pivoting, done in place. Afterwards a
            // holds U on and above the diagonal and the multipliers of a unit-diagonal L below it,
            // with rows in pivot order. Returns 1 on success and 0 when a row is all zeros or a
            // pivot is too small to divide by.
            int i, j, k;
            int imax = 0;
            double d, sum, big, temp;

            int n = index.Length;

            // First pass stores 1 / the largest absolute value of each row, so pivots are judged
            // relative to their row's scale. An all-zero row makes the matrix singular at once.
            for (i = 0; i < n; i++)
            {
                big = 0.0;
                for (j = 0; j < n; j++)
                    if ((temp = Math.Abs(a[i, j])) > big)
                        big = temp;

                if (big == 0.0)
                    return (0);

                tmpSize[i] = 1.0 / big;
            }


            for (j = 0; j < n; j++)
            {
                // Entries above the diagonal in column j: subtracting the products of earlier L
                // and U entries gives U[i][j].
                for (i = 0; i < j; i++)
                {
                    sum = a[i, j];
                    for (k = 0; k < i; k++)
                        sum -= a[i, k] * a[k, j];
                    a[i, j] = sum;
                }


                big = 0.0;
                // The same reduction on and below the diagonal gives the candidate pivots. The row
                // whose value is largest after scaling wins, and >= lets a later row win a tie.
                for (i = j; i < n; i++)
                {
                    sum = a[i, j];
                    for (k = 0; k < j; k++)
                        sum -= a[i, k] * a[k, j];

                    a[i, j] = sum;

                    if ((d = tmpSize[i] * Math.Abs(sum)) >= big)
                    {
                        big = d;
                        imax = i;
                    }
                }

                // The chosen row is swapped into position j. Row j's old scale factor moves to
                // imax, where row j's contents now sit.
                if (j != imax)
                {
                    for (k = 0; k < n; k++)
                    {
                        d = a[imax, k];
                        a[imax, k] = a[j, k];
                        a[j, k] = d;
                    }
                    tmpSize[imax] = tmpSize[j];
                }

                // index[j] records which row was swapped with row j, and LUSolveLinearSystem
                // replays those swaps on the right-hand side.
                index[j] = imax;

                // A pivot with magnitude at or below 5e-323 counts as zero and ends the
                // factorization with 0, so the divisions that follow never divide by it.
                if (Math.Abs(a[j, j]) <= 5e-323)
                    return (0);

                // Entries below the pivot are divided by it to become the L multipliers; the last
                // column has none.
                if (j != n - 1)
                {
                    d = 1.0 / (a[j, j]);
                    for (i = j + 1; i < n; i++)
                        a[i, j] *= d;
                }
            }
            return (1);
        }

        /// <summary>
        /// Solves a system of linear equations using LU decomposition.
        /// </summary>
        private void LUSolveLinearSystem(double[,] a, int[] index, double[] x)
        {
            // Solves in place with the factors from LUFactorLinearSystem: x holds the right-hand
            // side on entry and the solution on return.
            int i, ip, j;
            int ii = -1;
            double sum;

            int n = index.Length;

            // Forward substitution: each step first applies the recorded row swap to x, then
            // subtracts the L terms. ii marks the first nonzero entry of the permuted right-hand
            // side, so the leading zeros of a unit vector skip the inner loop.
            for (i = 0; i < n; i++)
            {
                ip = index[i];
                sum = x[ip];
                x[ip] = x[i];
                if (ii >= 0)
                {
                    for (j = ii; j <= i - 1; j++)
                        sum -= a[i, j] * x[j];
                }
                else if (sum != 0.0)
                    ii = i;
                x[i] = sum;
            }

            // Back substitution with U, from the last row up, dividing by each diagonal pivot.
            for (i = n - 1; i >= 0; i--)
            {
                sum = x[i];
                for (j = i + 1; j < n; j++)
                    sum -= a[i, j] * x[j];
                x[i] = sum / a[i, i];
            }
        }

        /// <summary>
        /// The finalizer only drops the array reference.
        /// </summary>
        ~MatrixD()
        {
            _m = null;
        }

        /// <summary>
        /// Drops the array and suppresses finalization. Afterwards Rows, Cols and every element
        /// access throw NullReferenceException, so a disposed matrix must not be used.
        /// </summary>
        public void Dispose()
        {
            _m = null;
            GC.SuppressFinalize(this);
        }

        #endregion dispose and finalizing

        #region IEnumerable Members

        /// <summary>
        /// Non-generic enumeration forwards to the generic column-major enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members
    }
}
