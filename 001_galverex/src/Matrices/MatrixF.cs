/*
 * Holds a dense float matrix in a two-dimensional array and builds it from sizes, point lists,
 * vectors, space-separated text files or bracketed strings that may contain ranges such as
 * "1:0.5:3", a trailing transpose mark and named substitutions. Elements are reached by row and
 * column, by a single column-major linear index, by index vectors or by range strings whose "end"
 * is replaced with the last valid index. Mutating methods work in place on the array or swap in a
 * new one. The arithmetic operators clone the left matrix and then call the matching in-place
 * method. Inversion factors a clone into LU form with scaled partial pivoting and then solves once
 * per unit vector.
 */
using galverex.Geometry;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;

namespace galverex.Matrices
{
    /// <summary>
    /// Every member reads and writes the single array _m, so any method that replaces it changes
    /// the shape seen by all later calls on this instance.
    /// </summary>
    [Serializable()]
    public class MatrixF : IDisposable, IEnumerable<float>
    {
        #region Fields
        /// <summary>
        /// The first dimension is rows and the second is columns. Resizing operations assign a new
        /// array, so a vector made earlier by ToVector keeps the old array and stops tracking this
        /// matrix.
        /// </summary>
        protected float[,] _m;
        #endregion
        #region Private Methods

        /// <summary>
        /// The invariant culture means "1.5" is read the same under every locale, while text such
        /// as "1,5" is not read as one and a half.
        /// </summary>
        protected static float ParseFloat(string str)
        {
            return float.Parse(str, CultureInfo.InvariantCulture);
        }

        protected static double ParseDouble(string str)
        {
            return double.Parse(str, CultureInfo.InvariantCulture);
        }
        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Lets a string be assigned straight to a MatrixF; only "pi" is substituted here, so "end"
        /// is not replaced on this path.
        /// </summary>
        public static implicit operator MatrixF(string str)
        {
            Dictionary<string, string> expr = new Dictionary<string, string> { { "pi", "3.1415926535897932384626433832795" } };
            return StringToMatrix(str, expr);
        }

        /// <summary>
        /// The 0x0 result counts as empty for AppendMatrix, which then adopts a clone of whatever
        /// is appended first.
        /// </summary>
        public MatrixF()
        {
            Create(0, 0);
        }

        public MatrixF(int z, int s)
        {
            Create(z, s);
        }

        /// <summary>
        /// Column vectors are placed side by side and row vectors are stacked, so three column
        /// vectors of length 4 give a 4x3 matrix. A mismatch in orientation or length throws
        /// ArgumentException.
        /// </summary>
        public MatrixF(params VectorF[] vecs)
        {
            bool isColumnVector = vecs[0].IsColVector;
            int NumberOfElements = vecs[0].NumElements;

            MatrixF tmp = new MatrixF();
            foreach (VectorF v in vecs)
            {
                if (v.IsColVector != isColumnVector)
                {
                    throw new ArgumentException("All vectors must have equal dimensions");
                }
                if (v.NumElements != NumberOfElements)
                {
                    throw new ArgumentException("All vectors must have equal dimensions");
                }
                if (isColumnVector)
                {
                    // The first append onto the empty tmp only clones v, and each later append
                    // checks that the row or column counts agree.
                    tmp.AppendMatrix(v, AppendPosition.Right);
                }
                else
                {
                    tmp.AppendMatrix(v, AppendPosition.Bottom);
                }
            }
            // The finished array is taken over as is, with no further copy.
            this._m = tmp._m;
        }

        /// <summary>
        /// Unlike Create, this overload rejects zero sizes as well as negative ones, and it needs
        /// exactly two entries: rows, then columns.
        /// </summary>
        public MatrixF(int[] size)
        {
            if (size.Length != 2 || size[0] <= 0 || size[1] <= 0)
            {
                throw new ArgumentException("param size must have two elements greater than zero");
            }
            Create(size[0], size[1]);
        }

        public MatrixF(string s)
        {
            Create(s);
        }

        /// <summary>
        /// Each point becomes one row, so n points give an n x 2 matrix with X in column 0 and Y in
        /// column 1.
        /// </summary>
        public MatrixF(I2D<float>[] val)
        {
            int count = val.Length;
            this._m = new float[count, 2];
            for (int i = 0; i < count; i++)
            {
                _m[i, 0] = val[i].X;
                _m[i, 1] = val[i].Y;
            }
        }
        
        /// <summary>
        /// Same layout as the 2D overload with a third column for Z, giving an n x 3 matrix.
        /// </summary>
        public MatrixF(I3D<float>[] val)
        {
            int count = val.Length;
            this._m = new float[count, 3];
            for (int i = 0; i < count; i++)
            {
                _m[i, 0] = val[i].X;
                _m[i, 1] = val[i].Y;
                _m[i, 2] = val[i].Z;
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Zero is allowed and gives an empty matrix. Any previous contents are discarded, and the
        /// new array starts with all elements 0.
        /// </summary>
        public virtual void Create(int z, int s)
        {
            if (z < 0 || s < 0)
            {
                throw new ArgumentException();
            }
            this._m = new float[z, s];
        }
        #endregion
        #region Creation from String

        /// <summary>
        /// Parses in this order: transpose mark, named substitutions, numeric ranges turned into
        /// placeholders, bracket removal, bare colon, whitespace cleanup, then a two-pass fill. The
        /// first row fixes the column count.
        /// </summary>
        protected static MatrixF StringToMatrix(string s, Dictionary<string, string> expr)
        {
            bool transpose = false;
            s = s.Trim();

            // check for transpose
            if (s.EndsWith("'"))
            {
                transpose = true;
                s = s.Remove(s.Length - 1);
            }

            // Keys are replaced longest first so that a shorter key which is part of a longer one
            // cannot rewrite the longer one before it is matched.
            if (expr != null)
            {
                List<string> keys = new List<string>(expr.Count);
                foreach (string k in expr.Keys)
                {
                    keys.Add(k);
                }
                keys.Sort(delegate (string s1, string s2) { return -s1.Length.CompareTo(s2.Length); });
                foreach (string k in keys)
                {
                    s = s.Replace(k, expr[k]);
                }
            }

            
            // Matches "begin:end" or "begin:step:end" with optional signs and decimals. In "[1:3,
            // 5]", "1:3" becomes the vector [1 2 3], and the text becomes "[<0>, 5]".
            string rangePattern = @"(\+|-)?(\d)+((\.(\d)+))?:((\+|-)?(\d)+((\.(\d)+))?:)?(\+|-)?(\d)+((\.(\d)+))?";
            Regex engine = new Regex(rangePattern);
            Match match = engine.Match(s);
            int i = 0;
            List<VectorF> matches = new List<VectorF>();
            while (match.Success)
            {
                string val = match.Value;
                VectorF ranged = rangeParser(val);
                matches.Add(ranged);

                // Replace changes every identical occurrence of the range text, while NextMatch
                // keeps scanning the original input held by the Match object.
                s = s.Replace(val, "<" + (i++) + ">");

                match = match.NextMatch();
            }
            // Exactly one non-empty piece must remain between the brackets. The brackets
            // themselves are optional, and "[1 2][3]" is rejected because it yields two pieces.
            string[] ms = s.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            if (ms == null || ms.Length != 1)
            {
                throw new ArgumentException("Unzulässige Zeichenfolge: " + s);
            }

            s = ms[0].Trim();

            // Any colon left after the range pass is a bare ":". It is rewritten as "0:end" and
            // parsed recursively with the same substitutions, so under the indexer's "end" it
            // selects every index.
            if (s.Contains(":"))
            {
                VectorF r = StringToMatrix(s.Replace(":", "0:end"), expr).ToVector();
                s = s.Replace(":", "<" + i + ">");
                matches.Add(r);
            }

            // get rid of blanks
            string tmp;
            // Repeats until nothing changes, because one pass over three spaces still leaves two.
            do
            {
                tmp = s;
                s = s.Replace("  ", " ");
            } while (s != tmp);
            s = s.Replace(", ", ",");
            s = s.Replace(" ,", ",");
            s = s.Replace(" ;", ";");
            s = s.Replace("; ", ";");
            // An empty field between separators becomes a zero, so "1,,2" reads as "1,0,2".
            s = s.Replace(",,", ",0,");
            s = s.Replace(",;", ",0;");
            s = s.Replace(";,", ";0,");
            // A trailing comma likewise gets a zero, while a trailing semicolon would produce an
            // empty last row and is rejected.
            if (s.EndsWith(","))
            {
                s = s + "0";
            }
            else if (s.EndsWith(";"))
                throw new ArgumentException("Unzulässige Zeichenfolge: " + s);
            // get rows first:
            string[] rows = s.Split(new string[] { ";", "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            NumberFormatInfo numfor = NumberFormatInfo.CurrentInfo;
            // Counts the columns from the first row, with each placeholder adding its range length
            // minus one. For "<0>,5" with <0> = [1 2 3] that gives 2 + 3 - 1 = 4 columns.
            string[] cols = rows[0].Split(new char[] { ',', ' ' });
            int cc = cols.Length;
            for (int ii = 0; ii < cols.Length; ii++)
            {
                try
                {
                    Regex engine2 = new Regex("<(?<index>\\d+)>");
                    Match c = engine2.Match(cols[ii]);
                    if (c.Success)
                    {
                        int index = int.Parse(c.Groups["index"].Value);
                        int NumOfElements = matches[index].NumElements;
                        VectorF range = matches[index];
                        cc = cc + matches[index].NumElements - 1;
                    }

                }
                catch
                {
                    // A placeholder whose index has no entry in matches ends up here as
                    // ArgumentException.
                    throw new ArgumentException("Unzulässige Zeichenfolge: " + s);
                }
            }

            // now we can create matrix
            MatrixF m = new MatrixF(rows.Length, cc);
            // Later rows are read only until cc columns are filled, and tk and cr advance
            // separately because one placeholder token fills several columns.
            for (int rr = 0; rr < rows.Length; rr++)
            {
                cols = rows[rr].Split(new char[] { ',', ' ' });
                // tk counts the tokens of the row, cr the columns of the matrix.
                for (int tk = 0, cr = 0; cr < cc; tk++, cr++)
                {
                    try
                    {

                        Regex engine2 = new Regex("<(?<index>\\d+)>");
                        Match c = engine2.Match(cols[tk]);
                        if (c.Success)
                        {

                            int index = int.Parse(c.Groups["index"].Value);
                            int NumOfElements = matches[index].NumElements;
                            VectorF range = matches[index];
                            for (int jjj = 0; jjj < NumOfElements; jjj++)
                            {
                                m[rr, cr + jjj] = range[jjj];
                            }
                            // The column index jumps over the cells written from the range.
                            cr = cr + matches[index].NumElements - 1;
                        }
                        else
                           m[rr, cr] = ParseFloat(cols[tk]);
                    }
                    catch
                    {
                        // A token that is not a number, or a row with too few tokens, surfaces as
                        // ArgumentException.
                        throw new ArgumentException("Unzulässige Zeichenfolge: " + s);
                    }
                }
            }
            // check if we must transpose the matrix
            if (transpose)
            {
                // Transposing after the full build means the range expansion above always runs
                // along rows.
                m.Transpose();
            }
            return m;
        }

        /// <summary>
        /// Parses with only "pi" substituted and adopts the parsed array, replacing any previous
        /// contents.
        /// </summary>
        protected virtual void Create(string s)
        {
            Dictionary<string, string> expr = new Dictionary<string, string> { { "pi", "3.1415926535897932384626433832795" } };
            MatrixF m = StringToMatrix(s, expr);
            this._m = m._m;
        }
        #endregion
        #region Subscripting

        /// <summary>
        /// Plain row and column access; an index outside the array throws IndexOutOfRangeException.
        /// </summary>
        public float this[int z, int s]
        {
            get => this._m[z, s];
            set => this._m[z, s] = value;
        }


        /// <summary>
        /// Index runs down the columns. In a 3x2 matrix, index 4 gives column 4 / 3 = 1 and row 4 -
        /// 3 = 1, so element [1,1].
        /// </summary>
        public float this[int index]
        {
            get
            {
                int CurrentColumn = index / Rows;
                int CurrentRow = index - CurrentColumn * Rows;
                return this._m[CurrentRow, CurrentColumn];
            }
            set
            {
                int CurrentColumn = index / Rows;
                int CurrentRow = index - CurrentColumn * Rows;
                this._m[CurrentRow, CurrentColumn] = value;
            }
        }


        /// <summary>
        /// Builds a row vector from "begin:end" or "begin:step:end", with the step defaulting to 1.
        /// For "1:0.5:2", parts are 1, 0.5 and 2, giving 1, 1.5, 2.
        /// </summary>
        private static VectorF rangeParser(string str)
        {
            str = str.Replace(" ", string.Empty);
            string[] parts = str.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            double begin = 0, end = 0, step = 1;
            switch (parts.Length)
            {
                case 0:
                    if (str != ":")
                    {
                        throw new ArgumentException();
                    }
                    break;
                case 1:
                    begin = ParseDouble(parts[0]);
                    end = begin;
                    break;
                case 2:
                    begin = ParseDouble(parts[0]);
                    end = ParseDouble(parts[1]);
                    break;
                case 3:
                    begin = ParseDouble(parts[0]);
                    end = ParseDouble(parts[2]);
                    step = ParseDouble(parts[1]);
                    break;
                default:
                    throw new ArgumentException();
            }
            // The count is floor(|end - begin| / |step|) + 1. For "3:-1:1", |1 - 3| / 1 = 2, so
            // NUM = 3 and the values are 3, 2, 1.
            int NUM = (int)(Math.Floor(Math.Abs(Math.Abs(end - begin) / step))) + 1;
            MatrixF m = new MatrixF(1, NUM);
            int j = 0;
            if (step > 0)
            {
                // End is inclusive. The sign of the step picks which comparison stops the loop.
                for (double i = begin; i <= end; )
                {
                    m._m[0, j++] = (float)i;
                    i = i + step;
                }
            }
            else
            {
                for (double i = begin; i >= end; )
                {
                    m._m[0, j++] = (float)i;
                    i = i + step;
                }
            }
            // add last element
            if (j < NUM)
            {
                // If rounding in the repeated float additions stops the loop one value short, the
                // last slot is filled as the previous value plus one step.
                m._m[0, NUM - 1] = m._m[0, NUM - 2] + (float)step;
            }
            // A 1 x NUM matrix converts to a row vector because it has a single row.
            return m.ToVector();
        }
        /// <summary>
        /// Range-string indexing. z selects rows and s selects columns, and both go through
        /// StringToMatrix with "end" set to the last index of that dimension.
        /// </summary>
        public MatrixF this[string z, string s]
        {
            get
            {
                // With 5 rows, "end" becomes "4", so "2:end" selects rows 2, 3 and 4.
                var tmp1 = new Dictionary<string, string> { { "end", (Rows - 1).ToString() } };
                VectorF row1 = StringToMatrix(z, tmp1).ToVector();

                var tmp2 = new Dictionary<string, string> { { "end", (Cols - 1).ToString() } };
                VectorF col2 = StringToMatrix(s, tmp2).ToVector();

                return this[row1, col2];
            }
            set
            {
                // The setter also substitutes "pi", which the getter does not, then writes value
                // element by element through the index-vector indexer.
                Dictionary<string, string> tmp1 = new Dictionary<string, string> {
                    { "end", (Rows - 1).ToString() },
                    { "pi", "3.1415926535897932384626433832795" } };
                VectorF r = StringToMatrix(z, tmp1).ToVector();

                Dictionary<string, string> tmp2 = new Dictionary<string, string> {
                    { "end", (Cols - 1).ToString() },
                    { "pi", "3.1415926535897932384626433832795" } };
                VectorF c = StringToMatrix(s, tmp2).ToVector();
                this[r, c] = value;
            }
        }

        /// <summary>
        /// Treats m's elements as column-major linear indices. The result has m's shape, and the
        /// float indices are truncated to int.
        /// </summary>
        public MatrixF this[MatrixF m]
        {
            get
            {
                int rows = m.Rows;
                int cols = m.Cols;
                MatrixF tmp = new MatrixF(rows, cols);
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        tmp[r, c] = (this[(int)m[r, c]]);
                    }
                }
                return tmp;
            }
            set
            {
                int rows = value.Rows;
                int cols = value.Cols;
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        // Writes each element of value at the linear position given by the same
                        // cell of m, so value and m are expected to have the same shape.
                        this[(int)m[r, c]] = value._m[r, c];
                    }
                }
            }
        }

        /// <summary>
        /// Selects rows r and columns c, truncating the float indices to int. Indices may repeat or
        /// come in any order, so r = [2 0] and c = [1] give a 2x1 matrix of elements [2,1] and
        /// [0,1].
        /// </summary>
        public MatrixF this[VectorF r, VectorF c]
        {
            get
            {
                int rows = r.NumElements;
                int cols = c.NumElements;
                MatrixF tmp = new MatrixF(rows, cols);
                for (int i = 0; i < rows; i++)
                {
                    int index1 = (int)r[i];
                    for (int j = 0; j < cols; j++)
                    {
                        tmp._m[i, j] = this[index1, (int)c[j]];
                    }
                }
                return tmp;
            }
            set
            {
                int rows = r.NumElements;
                int cols = c.NumElements;
                for (int i = 0; i < rows; i++)
                {
                    int index1 = (int)r[i];
                    for (int j = 0; j < cols; j++)
                    {
                        this[index1, (int)c[j]] = value._m[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// The vector takes the same array object, so later writes through either object are seen
        /// by both until one of them replaces its array.
        /// </summary>
        public VectorF ToVector()
        {
            if (!this.IsVector && !this.IsScalar)
            {
                throw new Exception("Matrix is not a Vector.");
            }
            VectorF res = new VectorF();
            res._m = this._m;
            // A matrix with more than one row becomes a column vector; a single row, including a
            // 1x1 matrix, becomes a row vector.
            if (res.Rows > 1)
                res._isColumnVector = true;
            else
                res._isColumnVector = false;
            return res;
        }

        /// <summary>
        /// Converts each element with Convert.ChangeType, so integer targets round to nearest with
        /// ties to even: 2.5f becomes 2 and 3.5f becomes 4.
        /// </summary>
        public T[,] ToArray<T>() where T : struct, IConvertible
        {
            int rows = this.Rows;
            int cols = this.Cols;
            T[,] res = new T[rows, cols];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    res[r, c] = (T)Convert.ChangeType(this._m[r, c], typeof(T));
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the only element of a 1x1 matrix and throws for any other shape.
        /// </summary>
        public float ToScalar()
        {
            if (!this.IsScalar)
            {
                throw new Exception("Matrix is not a Scalar.");
            }
            return this._m[0, 0];
        }
        #endregion
        #region Properties

        /// <summary>
        /// Rows and Cols read the array's bounds directly, so they throw once Dispose has cleared
        /// the array.
        /// </summary>
        public int Rows => _m.GetLength(0);

        public int Cols => _m.GetLength(1);

        /// <summary>
        /// Copies the column into a new vector, so writing to the result leaves the matrix
        /// unchanged.
        /// </summary>
        public VectorF Column(int col)
        {
            int rows = this.Rows;
            VectorF c = new VectorF(rows);
            for (int r = 0; r < rows; r++)
            {
                c[r] = this._m[r, col];
            }
            return c;
        }

        /// <summary>
        /// Copies the row into a new vector of the column count and then transposes it.
        /// </summary>
        public VectorF Row(int row)
        {
            int cols = this.Cols;
            VectorF r = new VectorF(cols);
            for (int c = 0; c < cols; c++)
            {
                r[c] = this._m[row, c];
            }
            r.Transpose();
            return r;
        }

        public int[] Size => new int[] { this.Rows, this.Cols };

        /// <summary>
        /// Exclusive or: exactly one dimension must be 1, so a 1x1 matrix is a scalar and not a
        /// vector.
        /// </summary>
        public bool IsVector => (this.Rows == 1 ^ this.Cols == 1);

        public int NumElements => _m.Length;

        public bool IsScalar => (this.Rows == 1 && this.Cols == 1);

        public bool IsSquare => (this.Rows == this.Cols);

        /// <summary>
        /// Read and write access to the only element of a 1x1 matrix; any other shape throws
        /// InvalidOperationException.
        /// </summary>
        public float Scalar
        {
            get
            {
                if (!this.IsScalar)
                {
                    throw new InvalidOperationException("Matrix is not scalar");
                }
                return this._m[0, 0];
            }
            set
            {
                if (!this.IsScalar)
                {
                    throw new InvalidOperationException("Matrix is not scalar");
                }
                this._m[0, 0] = value;
            }
        }
        #endregion
        #region csv

        /// <summary>
        /// Loads a matrix from a text file with one row per line and space-separated values.
        /// </summary>
        public static MatrixF LoadCSV(string filename)
        {
            // Despite the name, values are separated by spaces; runs of spaces are skipped because
            // empty entries are removed.
            string[] whole_file = File.ReadAllLines(filename);
            int rows = whole_file.Length;
            // The first line fixes the column count, and every other line must match it or
            // InvalidDataException is thrown.
            int cols = whole_file[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
            float[,] me = new float[rows, cols];
            for (int r = 0; r < rows; r++)
            {
                string[] tmp = whole_file[r].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (tmp.Length != cols)
                    throw new InvalidDataException();
                for (int c = 0; c < cols; c++)
                {
                    me[r, c] = float.Parse(tmp[c], CultureInfo.InvariantCulture);
                }
            }
            return new MatrixF() { _m = me };
        }

        /// <summary>
        /// Writes one line per row, with each value followed by a space. LoadCSV drops the empty
        /// entries, so the file reads back to the same shape.
        /// </summary>
        public void SaveCsv(string filename)
        {
            string[] res = new string[this.Rows];
            for (int r = 0; r < this.Rows; r++)
            {
                for (int c = 0; c < this.Cols; c++)
                {
                    // save values with a point as decimal separator
                    string tmp = (this._m[r, c]).ToString(CultureInfo.InvariantCulture);
                    res[r] += tmp + " ";
                }
            }
            File.WriteAllLines(filename, res);
        }
        #endregion
        #region Misc

        /// <summary>
        /// Sorts each column ascending on its own, so the values of one row generally end up in
        /// different rows.
        /// </summary>
        public virtual void Sort()
        {
            int rows = Rows;
            int cols = Cols;
            List<float> tmp = new List<float>(rows);
            for (int c = 0; c < cols; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    tmp.Add(this._m[r, c]);
                }
                tmp.Sort();
                for (int r = 0; r < rows; r++)
                {
                    this._m[r, c] = tmp[r];
                }
                tmp.Clear();
            }
        }

        /// <summary>
        /// Replaces this matrix with its inverse and returns true. It returns false, leaving this
        /// matrix unchanged, when a row is all zeros or a pivot magnitude is at most 1e-6.
        /// </summary>
        public bool Inv()
        {
            if (this.Rows != this.Cols)
            {
                throw new Exception("Matrix must be square");
            }
            bool retVal;
            int nn = Rows;
            int[] INDX = new int[nn];
            float[] VV = new float[nn];
            // The factorisation overwrites its input, so it runs on a clone while the inverse is
            // written straight into this._m.
            MatrixF tmp = Clone();
            retVal = InvertMatrix(tmp._m, this._m, INDX, VV);
            return retVal;
        }

        /// <summary>
        /// The rows of the Matrix are sorted with resprect to one column.
        /// </summary>
        /// <param name="col">The column(==index) by which rows will be sorted.</param>
        public void SortRows(int col)
        {
            // Compares whole rows by the value in column col. List.Sort is not stable, so rows
            // with equal keys may change their relative order.
            Comparison<VectorF> comp = delegate (VectorF v1, VectorF v2) { return v1[col].CompareTo(v2[col]); };
            List<VectorF> tmp = new List<VectorF>(this.Rows);
            int rows = Rows;
            int cols = Cols;
            for (int r = 0; r < rows; r++)
            {
                // The rows are copied out before any write back, so rewriting _m cannot disturb
                // the rows still being sorted.
                tmp.Add(this.Row(r));
            }
            tmp.Sort(comp);
            for (int r = 0; r < rows; r++)
            {
                VectorF vv = tmp[r];
                for (int c = 0; c < cols; c++)
                {
                    this._m[r, c] = vv[c];
                }
            }
        }

        /// <summary>
        /// the matrix is transposed around the primary diagonal:
        /// a11 a12                     a11 a21
        /// a21 a22   -> Transpose ->   a12 a22
        /// </summary>
        public void Transpose()
        {
            // Builds a new cols x rows array, so the shape changes and vectors sharing the old
            // array no longer follow.
            int rows = Rows;
            int cols = Cols;
            float[,] me = new float[cols, rows];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    me[c, r] = this._m[r, c];
                }
            }
            this._m = me;
        }

        /// <summary>
        /// the matrix is flipped around the center horizontal axis:
        /// a11 a12 a13    a31 a32 a33
        /// a21 a22 a23 -> a21 a22 a23
        /// a31 a32 a33    a11 a12 a13
        /// </summary>
        public void HFlip()
        {
            // Only the first half of the rows is swapped with its mirror; for an odd count the
            // middle row stays in place.
            int rows = this.Rows / 2;
            int cols = Cols;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    float tmp = this._m[r, c];
                    this._m[r, c] = this._m[this.Rows - 1 - r, c];
                    this._m[this.Rows - 1 - r, c] = tmp;
                }
            }
        }

        /// <summary>
        /// the matrix is flipped around the center vertical axis:
        /// a11 a12 a13    a13 a12 a11
        /// a21 a22 a23 -> a23 a22 a21
        /// a31 a32 a33    a33 a32 a31
        /// </summary>
        public void VFlip()
        {
            // Same scheme as HFlip applied to columns: column c is swapped with Cols - 1 - c for
            // the first half.
            int cols = Cols / 2;
            int rows = Rows;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    float tmp = this._m[r, c];
                    this._m[r, c] = this._m[r, this.Cols - 1 - c];
                    this._m[r, this.Cols - 1 - c] = tmp;
                }
            }
        }

        /// <summary>
        /// change rows/cols of the matrix, such a 2x8 Matrix may be reshaped to 4x4
        /// </summary>
        /// <param name="z">new number of rows</param>
        /// <param name="s">new number of cols</param>
        public void Reshape(int z, int s)
        {
            // Keeps the column-major sequence. [1 2 3; 4 5 6] reads as 1,4,2,5,3,6 and, reshaped
            // to 3x2, becomes [1 5; 4 3; 2 6].
            int sze = this.Rows * this.Cols;
            if (z * s != sze)
            {
                throw new ArgumentException("The number of elements must not change");
            }
            MatrixF tmp = new MatrixF(z, s);
            for (int i = 0; i < sze; i++)
            {
                tmp[i] = this[i];
            }
            _m = tmp._m;
        }

        /// <summary>
        /// Widens the matrix by nCols columns filled with zeros and keeps the existing elements in
        /// place.
        /// </summary>
        public void AppendCols(int nCols)
        {
            int rows = this.Rows;
            int cols = this.Cols;
            float[,] buf = new float[rows, cols + nCols];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    buf[r, c] = this._m[r, c];
                }
            }
            this._m = buf;
        }

        /// <summary>
        /// Joins m onto one side of this matrix. Right and Bottom append in place, while Left and
        /// Top clone m, append this matrix to the clone and adopt its array.
        /// </summary>
        public void AppendMatrix(MatrixF m, AppendPosition pos)
        {
            int thisCols = this.Cols;
            int thisRows = this.Rows;
            MatrixF tmp;
            // An empty matrix simply becomes a copy of m whatever the position, which is how the
            // vector constructor builds from a 0x0 start.
            if (thisCols == 0 || thisRows == 0)
            {
                tmp = m.Clone();
                this._m = tmp._m;
                return;
            }
            switch (pos)
            {
                case AppendPosition.Left:
                    if (this.Rows != m.Rows)
                        throw new ArgumentException();
                    tmp = m.Clone();
                    tmp.AppendMatrix(this, AppendPosition.Right);
                    this._m = tmp._m;
                    break;
                case AppendPosition.Right:
                    if (this.Rows != m.Rows)
                        throw new ArgumentException();
                    this.AppendCols(m.Cols);
                    int cols = this.Cols;
                    int rows = this.Rows;
                    // Columns from thisCols onward are the new ones, filled from m column by
                    // column.
                    for (int c = thisCols; c < cols; c++)
                    {
                        for (int r = 0; r < rows; r++)
                        {
                            this._m[r, c] = m[r, c - thisCols];
                        }
                    }
                    break;
                case AppendPosition.Top:
                    if (this.Cols != m.Cols)
                        throw new ArgumentException();
                    tmp = m.Clone();
                    tmp.AppendMatrix(this, AppendPosition.Bottom);
                    this._m = tmp._m;
                    break;
                case AppendPosition.Bottom:
                    if (this.Cols != m.Cols)
                        throw new ArgumentException();
                    // The rows added by AppendRows are filled from m, starting at the old row
                    // count.
                    this.AppendRows(m.Rows);
                    rows = this.Rows;
                    cols = m.Cols;
                    for (int r = thisRows; r < rows; r++)
                    {
                        for (int c = 0; c < cols; c++)
                        {
                            this._m[r, c] = m[r - thisRows, c];
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds nRows rows of zeros below the existing rows.
        /// </summary>
        public void AppendRows(int nRows)
        {
            int rows = this.Rows;
            int cols = this.Cols;
            float[,] buf = new float[rows + nRows, cols];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    buf[r, c] = this._m[r, c];
                }
            }
            this._m = buf;
        }

        /// <summary>
        /// The end bounds are exclusive: (1, 1, 3, 3) copies rows 1 to 2 and columns 1 to 2 into a
        /// 2x2 matrix. In the loops, c walks rows and r walks columns.
        /// </summary>
        public MatrixF ExtractPartialMatrix(int z1, int s1, int z2, int s2)
        {
            var m = new MatrixF(z2 - z1, s2 - s1);
            int cols = m.Cols;
            for (int rows = m.Rows, c = 0; c < rows; c++)
            {
                for (int r = 0; r < cols; r++)
                {
                    m[c, r] = this._m[z1 + c, s1 + r];
                }
            }
            return m;
        }

        /// <summary>
        /// Size.Height gives the number of rows and Size.Width the number of columns from the start
        /// corner.
        /// </summary>
        public MatrixF ExtractPartialMatrix(int z, int s, Size size)
        {
            return (this.ExtractPartialMatrix(z, s, z + size.Height, s + size.Width));
        }

        /// <summary>
        /// This method returns the index of the elements, which fits the bool-operator.
        /// (i.e Find(num=>num>0) returns all index of numbers that are greater than 0.)
        /// </summary>
        /// <param name="match">the predicate function that must fulfill all searched elements</param>
        /// <returns>Array of all indizes that matched the match-predicate</returns>
        public VectorF Find(Predicate<float> match)
        {
            // Indices are column-major linear positions stored as floats. For [0 5; 7 0] with num
            // > 0, the scan order is 0, 7, 5, 0, so the result is [1 2].
            List<float> li = new List<float>();
            var numElements = this.NumElements;
            for (int i = 0; i < numElements; i++)
            {
                if (match(this[i]))
                {
                    li.Add(i);
                }
            }
            return new VectorF(li);
        }
        #endregion
        #region Basic Arithmetic

        /// <summary>
        /// Adds element by element in place; both matrices must have the same shape or
        /// ArgumentException is thrown.
        /// </summary>
        public void Add(MatrixF m)
        {
            int rows = Rows;
            int cols = Cols;
            if ((cols != m.Cols) || (rows != m.Rows))
            {
                throw new ArgumentException("Matrix dimensions must agree");
            }
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    this._m[r, c] = this._m[r, c] + m._m[r, c];
                }
            }
        }

        public void Sub(MatrixF m)
        {
            int rows = Rows;
            int cols = Cols;
            if (Cols != m.Cols || Rows != m.Rows)
            {
                throw new ArgumentException("Matrix dimensions must agree");
            }
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    this._m[r, c] = this._m[r, c] - m[r, c];
                }
            }
        }

        /// <summary>
        /// Standard matrix product. A 2x3 times a 3x4 produces a new 2x4 array that replaces _m, so
        /// this matrix changes shape.
        /// </summary>
        public void Mul(MatrixF m)
        {
            int m1rows = this.Rows;
            int m1cols = this.Cols;
            int m2cols = m.Cols;
            if (Cols != m.Rows)
            {
                throw new ArgumentException("Inner matrix dimensions must agree");
            }
            float[,] res = new float[m1rows, m2cols];
            for (int rr = 0; rr < m1rows; rr++)
            {
                for (int cc = 0; cc < m2cols; cc++)
                {
                    float tmp = 0;
                    for (int i = 0; i < m1cols; i++)
                    {
                        tmp += this._m[rr, i] * m[i, cc];
                    }
                    res[rr, cc] = tmp;
                }
            }
            this._m = res;
        }

        public void MulEW(MatrixF m)
        {
            int rows = Rows;
            int cols = Cols;
            int m2rows = m.Rows;
            int m2Cols = m.Cols;
            if (rows != m2rows || cols != m2Cols)
            {
                throw new ArgumentException("Matrix dimensions must agree");
            }
            for (int r = 0; r < rows; r++)
            {
                for (int cc = 0; cc < m2Cols; cc++)
                {
                    this._m[r, cc] = this._m[r, cc] * m[r, cc];
                }
            }
        }

        /// <summary>
        /// Divides element by element; float division by a zero element yields infinity, or NaN
        /// when the dividend is also zero.
        /// </summary>
        public void DivEW(MatrixF m)
        {
            int rows = Rows;
            int cols = Cols;
            int m2rows = m.Rows;
            int m2Cols = m.Cols;
            if (rows != m2rows || cols != m2Cols)
            {
                throw new ArgumentException("Matrix dimensions must agree");
            }
            for (int r = 0; r < rows; r++)
            {
                for (int cc = 0; cc < m2Cols; cc++)
                {
                    this._m[r, cc] = this._m[r, cc] / m[r, cc];
                }
            }
        }

        public void Add(float v)
        {
            int rows = Rows;
            int cols = Cols;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    this._m[r, c] = this._m[r, c] + v;
                }
            }
        }

        public void Sub(float v)
        {
            int rows = Rows;
            int cols = Cols;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    this._m[r, c] = this._m[r, c] - v;
                }
            }
        }

        public void Mul(float v)
        {
            int rows = Rows;
            int cols = Cols;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    this._m[r, c] = this._m[r, c] * v;
                }
            }
        }

        public void Div(float v)
        {
            int rows = Rows;
            int cols = Cols;
            // Multiplies by the reciprocal instead of dividing each element. With v = 0 the
            // reciprocal is infinity.
            v = 1f / v;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    this._m[r, c] = this._m[r, c] * v;
                }
            }
        }

        /// <summary>
        /// Every operator clones its matrix operand first, so neither operand is modified.
        /// </summary>
        public static MatrixF operator +(MatrixF m1, MatrixF m2)
        {
            MatrixF tmp = m1.Clone();
            tmp.Add(m2);
            return tmp;
        }

        public static MatrixF operator +(MatrixF m, float v)
        {
            MatrixF tmp = m.Clone();
            tmp.Add(v);
            return tmp;
        }

        public static MatrixF operator +(float v, MatrixF m)
        {
            MatrixF tmp = m.Clone();
            tmp.Add(v);
            return tmp;
        }

        public static MatrixF operator -(MatrixF m1, MatrixF m2)
        {
            MatrixF tmp = m1.Clone();
            tmp.Sub(m2);
            return tmp;
        }

        public static MatrixF operator -(MatrixF m1, float v)
        {
            MatrixF tmp = m1.Clone();
            tmp.Sub(v);
            return tmp;
        }

        /// <summary>
        /// v minus each element, which is not the same as m - v, so it needs its own loop.
        /// </summary>
        public static MatrixF operator -(float v, MatrixF m)
        {
            MatrixF tmp = m.Clone();
            int rows = tmp.Rows;
            int cols = tmp.Cols;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    tmp[r, c] = v - tmp[r, c];
                }
            }
            return tmp;
        }

        public static MatrixF operator -(MatrixF m)
        {
            MatrixF tmp = m.Clone();
            int rows = tmp.Rows;
            int cols = tmp.Cols;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    tmp[r, c] = -tmp[r, c];
                }
            }

            return tmp;
        }

        public static MatrixF operator *(MatrixF m1, MatrixF m2)
        {
            MatrixF tmp = m1.Clone();
            tmp.Mul(m2);
            return tmp;
        }

        public static MatrixF operator *(MatrixF m, float v)
        {
            MatrixF tmp = m.Clone();
            tmp.Mul(v);
            return tmp;
        }

        public static MatrixF operator *(float v, MatrixF m)
        {
            MatrixF tmp = m.Clone();
            tmp.Mul(v);
            return tmp;
        }

        public static MatrixF operator /(MatrixF m, float v)
        {
            MatrixF tmp = m.Clone();
            tmp.Div(v);
            return tmp;
        }

        /// <summary>
        /// Comparison operators return a mask of the same shape, with 1 where the comparison holds
        /// and 0 elsewhere; the shapes must match.
        /// </summary>
        public static MatrixF operator >(MatrixF m1, MatrixF m2)
        {
            int rows = m1.Rows;
            int cols = m1.Cols;
            int m2rows = m2.Rows;
            int m2cols = m2.Cols;
            if (m2rows != rows || m2cols != cols)
            {
                throw new ArgumentException("Size doesn't match");
            }
            MatrixF e = new MatrixF(rows, cols);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (m1._m[r, c] > m2._m[r, c])
                    {
                        e._m[r, c] = 1;
                    }
                }
            }
            return e;
        }

        public static MatrixF operator <(MatrixF m1, MatrixF m2)
        {
            int rows = m1.Rows;
            int cols = m1.Cols;
            int m2rows = m2.Rows;
            int m2cols = m2.Cols;
            if (m2rows != rows || m2cols != cols)
            {
                throw new ArgumentException("Matrixgrößen stimmen nicht überein");
            }
            MatrixF e = new MatrixF(rows, cols);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (m1._m[r, c] < m2._m[r, c])
                    {
                        e._m[r, c] = 1;
                    }
                }
            }
            return e;
        }

        public static MatrixF operator >=(MatrixF m1, MatrixF m2)
        {
            int rows = m1.Rows;
            int cols = m1.Cols;
            int m2rows = m2.Rows;
            int m2cols = m2.Cols;
            if (m2rows != rows || m2cols != cols)
            {
                throw new ArgumentException("Matrixgrößen stimmen nicht überein");
            }
            MatrixF e = new MatrixF(rows, cols);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (m1._m[r, c] >= m2._m[r, c])
                    {
                        e._m[r, c] = 1;
                    }
                }
            }
            return e;
        }

        public static MatrixF operator <=(MatrixF m1, MatrixF m2)
        {
            int rows = m1.Rows;
            int cols = m1.Cols;
            int m2rows = m2.Rows;
            int m2cols = m2.Cols;
            if (m2rows != rows || m2cols != cols)
            {
                throw new ArgumentException("Matrixgrößen stimmen nicht überein");
            }
            var res = new MatrixF(rows, cols);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (m1._m[r, c] <= m2._m[r, c])
                    {
                        res._m[r, c] = 1;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Same reference, including two nulls, is equal; a null left side against a non-null right
        /// side is not; otherwise element-wise Equals decides.
        /// </summary>
        public static bool operator ==(MatrixF m1, MatrixF m2)
        {
            // check for null if not ==(null)
            if (object.ReferenceEquals(m1, m2))
            {
                return true;
            }
            if (object.Equals(m1, null))
            {
                return false;
            }
            return m1.Equals(m2);
        }

        public static bool operator !=(MatrixF m1, MatrixF m2)
        {
            // check for null if not ==(null)
            if (object.ReferenceEquals(m1, m2))
            {
                return false;
            }
            if (object.Equals(m1, null))
            {
                return true;
            }
            return !m1.Equals(m2);
        }
        #endregion
        #region Misc

        /// <summary>
        /// Array.Clone copies the float values, so the clone shares nothing with this matrix.
        /// </summary>
        public MatrixF Clone()
        {
            return new MatrixF() { _m = (float[,])this._m.Clone() };
        }
        #endregion
        #region Object Overrides

        /// <summary>
        /// Produces "[ 1 2; 3 4]" for a 2x2 matrix, and the string constructor reads that back into
        /// the same shape. An empty matrix gives "[]".
        /// </summary>
        public string ToString(string format)
        {
            StringBuilder sb = new StringBuilder("[");
            int rows = Rows;
            int cols = Cols;
            var dfInval = CultureInfo.InvariantCulture;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    sb.Append(
                              (" " + _m[r, c].ToString(format, dfInval)));
                }
                sb.Append(';');
            }
            string str = sb.ToString();
            // Drops the separator after the last row so no trailing empty row appears.
            if (str.EndsWith(";"))
            {
                str = str.Remove(str.Length - 1);
            }
            str += ']';
            return str;
        }

        public override string ToString()
        {
            return ToString(null);
        }
        /// <summary>
        /// Returns the min and max value of the matrix as a Vector (containing 2 elements).
        /// </summary>
        public VectorF GetMinMaxValue()
        {
            // Returns [min max] and throws when the matrix has no elements.
            int rows = Rows;
            int cols = Cols;
            if (rows == 0 || cols == 0)
            {
                throw new Exception("Matrix not Initialized");
            }
            float min = this._m[0, 0];
            float max = this._m[0, 0];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (this._m[r, c] < min)
                    {
                        min = this._m[r, c];
                    }
                    else if (this._m[r, c] > max)
                        max = this._m[r, c];
                }
            }
            return new VectorF(new float[] { min, max });
        }

        /// <summary>
        /// XOR of the element hashes, so equal matrices get equal hashes; shape and element order
        /// do not change the result.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            int rows = Rows;
            int cols = Cols;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    hash ^= this._m[r, c].GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>
        /// Equal only when the shapes match and every element compares equal with float !=.
        /// </summary>
        public override bool Equals(object obj)
        {
            // check for null if not == null
            if (obj == null)
                return false;
            // Both operands have static type object here, so this is a reference check and does
            // not call the == operator above.
            if (obj == this)
                return true;
            if (!(obj is MatrixF))
                return false;
            MatrixF m = (MatrixF)obj;
            int rows = this.Rows;
            int cols = Cols;
            int m1rows = m.Rows;
            int m1Cols = m.Cols;
            if (m1rows != rows || m1Cols != cols)
            {
                return false;
            }
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // NaN never compares equal, so a matrix holding NaN differs from its own
                    // clone.
                    if (m[r, c] != _m[r, c])
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
        #region IEnumerable<float>

        /// <summary>
        /// Yields the elements in column-major order through the linear indexer.
        /// </summary>
        public IEnumerator<float> GetEnumerator()
        {
            int rowscols = this.Rows * this.Cols;
            for (int i = 0; i < rowscols; i++)
                yield return this[i];

        }
        #endregion
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion        

        /// <summary>
        /// Each column is copied lazily as the enumeration advances, so changes to the matrix
        /// between steps show up in later columns.
        /// </summary>
        public IEnumerable<VectorF> ColumnVectors()
        {
            int cols = this.Cols;
            for (int c = 0; c < cols; c++)
            {
                yield return this.Column(c);
            }
        }

        public IEnumerable<VectorF> RowVectors()
        {
            int rows = this.Rows;
            for (int r = 0; r < rows; r++)
            {
                yield return this.Row(r);
            }
        }

        /// <summary>
        /// After factoring a, each column j of the inverse is found by solving with the unit vector
        /// e_j and storing the solution in column j of aI. If factoring fails, aI is never written.
        /// </summary>
        private bool InvertMatrix(float[,] a, float[,] aI, int[] tmp1Size, float[] tmp2Size)
        {
            int i, j;
            int N = tmp1Size.Length;
            if (LUFactorLinearSystem(a, tmp1Size, tmp2Size) == 0)
            {
                return (false);
            }
            for (j = 0; j < N; j++)
            {
                for (i = 0; i < N; i++)
                {
                    tmp2Size[i] = 0.0f;
                }
                tmp2Size[j] = 1.0f;
                LUSolveLinearSystem(a, tmp1Size, tmp2Size);
                for (i = 0; i < N; i++)
                {
                    aI[i, j] = tmp2Size[i];
                }
            }
            return (true);
        }

        /// <summary>
        /// Factors a in place so that the strict lower part holds L, whose unit diagonal is
        /// implied, and the rest holds U; index records the row swaps. Returns 0 on failure and 1
        /// on success.
        /// </summary>
        private int LUFactorLinearSystem(float[,] a, int[] index, float[] tmpSize)
        {
            int i, j, k;
            int pivotIndex = 0;
            float maxVal, currentValue, temp;
            int Size = index.Length;
            // Stores 1 divided by each row's largest absolute value, so pivots are compared
            // relative to their row's scale. A row that is all zeros fails at once.
            for (i = 0; i < Size; i++)
            {
                maxVal = 0.0f;
                for (j = 0; j < Size; j++)
                {
                    if ((currentValue = System.Math.Abs(a[i, j])) > maxVal)
                    {
                        maxVal = currentValue;
                    }
                }
                if (maxVal == 0.0)
                {
                    return (0);
                }
                tmpSize[i] = 1.0f / maxVal;
            }
            // Goes column by column: the entries above the diagonal become U, then the entries
            // from the diagonal down are reduced and the one with the largest scaled size is
            // chosen as pivot.
            for (j = 0; j < Size; j++)
            {
                for (i = 0; i < j; i++)
                {
                    temp = a[i, j];
                    for (k = 0; k < i; k++)
                    {
                        temp -= (a[i, k] * a[k, j]);
                    }
                    a[i, j] = temp;
                }
                maxVal = 0.0f;
                for (i = j; i < Size; i++)
                {
                    temp = a[i, j];
                    for (k = 0; k < j; k++)
                    {
                        temp -= (a[i, k] * a[k, j]);
                    }
                    a[i, j] = temp;
                    if ((currentValue = (tmpSize[i] * System.Math.Abs(temp))) >= maxVal)
                    {
                        maxVal = currentValue;
                        pivotIndex = i;
                    }
                }
                // Moves the pivot row into position j and carries its scale along. The row being
                // swapped out keeps its own scale at the pivot slot.
                if (j != pivotIndex)
                {
                    for (k = 0; k < Size; k++)
                    {
                        currentValue = a[pivotIndex, k];
                        a[pivotIndex, k] = a[j, k];
                        a[j, k] = currentValue;
                    }
                    tmpSize[pivotIndex] = tmpSize[j];
                }
                index[j] = pivotIndex;
                // A pivot of at most 1e-6 in magnitude counts as singular, and the factorisation
                // stops.
                if (System.Math.Abs(a[j, j]) <= 1e-06)
                {
                    return (0);
                }
                // Divides the entries below the pivot by it to form column j of L; the last column
                // has nothing below the diagonal.
                if (j != (Size - 1))
                {
                    temp = 1.0f / (a[j, j]);
                    for (i = j + 1; i < Size; i++)
                    {
                        a[i, j] *= temp;
                    }
                }
            }
            return (1);
        }

        /// <summary>
        /// Solves L U x = b in place. x holds b on entry and the solution on return, with the row
        /// swaps from index applied in order.
        /// </summary>
        private void LUSolveLinearSystem(float[,] a, int[] index, float[] x)
        {
            int i, ii, j, pivotIndex;
            float sum;
            int Size = index.Length;
            // ii marks the first nonzero entry of the permuted b, so the forward pass skips the
            // leading zeros that a unit vector has.
            ii = -1;
            for (i = 0; i < Size; i++)
            {
                pivotIndex = index[i];
                sum = x[pivotIndex];
                x[pivotIndex] = x[i];
                if (ii >= 0)
                {
                    for (j = ii; j <= i - 1; j++)
                    {
                        sum -= a[i, j] * x[j];
                    }
                }
                else if (sum != 0.0)
                {
                    ii = i;
                }
                x[i] = sum;
            }
            // Back substitution through U, dividing by each diagonal entry.
            for (i = Size - 1; i >= 0; i--)
            {
                sum = x[i];
                for (j = i + 1; j < Size; j++)
                {
                    sum -= a[i, j] * x[j];
                }
                x[i] = sum / (a[i, i]);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Drops the array; any later member that reads it, starting with Rows and Cols, throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            this._m = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the array reference when the object is finalised; Dispose suppresses this step.
        /// </summary>
        ~MatrixF()
        {
            this._m = null;
        }

        #endregion
    }
}
