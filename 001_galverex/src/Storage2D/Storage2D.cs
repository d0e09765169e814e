/*
 * Presents a flat array as a 2D matrix view, addressing element (row, col) at offset + row * step
 * size + col * stride, so views can share one backing array and be transposed or flipped by
 * editing only these numbers. The indexers, Set, Transform, Row, Column and the enumerator all
 * read or write through that formula. Linear indexing, bulk setting from sequences and enumeration
 * all run in column-major order. ToString and ToFile print row by row using invariant-culture
 * formatting.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections;
using System.Linq;
using System.Globalization;
using System.IO;
using galverex.Maths.Integer;

namespace galverex.Storage2D {
    public class Storage2D<T> : IEnumerable<T>, IStorage2D<T>, ICloneable {
        protected static int _cpuCount = Environment.ProcessorCount;

        protected int _rows;
        protected int _cols;
        protected int _size;
        protected T[] _data;

        /// <summary>
        /// Distance in the backing array between neighbouring columns; it may be negative after
        /// FlipLR.
        /// </summary>
        protected int _stride;
        protected int _offset;
        /// <summary>
        /// Distance in the backing array between neighbouring rows; it may be negative after
        /// FlipUD.
        /// </summary>
        protected int _stepSize = 1;

        public Storage2D() {
        }

        /// <summary>
        /// Wraps the given array without copying it, so writes through this view are seen by every
        /// holder of the same array.
        /// </summary>
        protected Storage2D(int rows, int cols, int stride, int offset, int stepSize, T[] data) {
            Create(rows, cols, stride, offset, stepSize, data);
        }

        /// <summary>
        /// Copies the layout numbers unchanged and clones the backing array, so the copy reads the
        /// same elements as the source but later writes stay separate; for reference-type T the
        /// elements themselves are shared, since Array.Clone is shallow.
        /// </summary>
        protected Storage2D(Storage2D<T> orig) {
            Create(orig.Rows, orig.Cols, orig.Stride, orig.Offset, orig.StepSize, (T[])orig.RawData.Clone());
        }

        /// <summary>
        /// Stores the view description with no checks; the caller must make sure that every index
        /// the formula can reach lies inside data. Size is fixed here as rows * cols.
        /// </summary>
        internal void Create(int rows, int cols, int stride, int offset, int stepSize, T[] data) {
            _rows = rows;
            _cols = cols;
            _stride = stride;
            _offset = offset;
            _data = data;
            _size = rows * cols;
            _stepSize = stepSize;
        }

        /// <summary>
        /// Number of rows.
        /// </summary>
        public int Rows {
            get { return _rows; }
        }

        /// <summary>
        /// Number of columns.
        /// </summary>
        public int Cols {
            get { return _cols; }
        }

        /// <summary>
        /// Total number of elements.
        /// </summary>
        public int Size {
            get { return _size; }
        }

        /// <summary>
        /// Storage 1st dimension stride.
        /// </summary>
        internal int Stride {
            get { return _stride; }
            set { _stride = value; }
        }

        /// <summary>
        /// Storage 2nd dimension step size.
        /// </summary>
        internal int StepSize {
            get { return _stepSize; }
            set { _stepSize = value; }
        }

        internal int Offset {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// Raw (hidden) data storage.
        /// </summary>
        internal T[] RawData {
            get { return _data; }
        }

        private static void Swap<TArg>(ref TArg arg1, ref TArg arg2) {
            TArg tmp = arg1;
            arg1 = arg2;
            arg2 = tmp;
        }

        /// <summary>
        /// Transposes wrapper (without changing data).
        /// </summary>
        public void Transpose() {
            // Swapping the counts together with the two steps makes the old element (r, c)
            // readable as (c, r); offset and size need no change.
            Swap(ref _rows, ref _cols);
            Swap(ref _stride, ref _stepSize);
        }

        /// <summary>
        /// Reads columns in reversed order (without changing data).
        /// </summary>
        public void FlipLR() {
            // Moves the start to the last column and walks columns backwards; e.g. cols = 3,
            // stride = 2, offset = 0 gives offset 4 and stride -2, so column 0 reads raw index 4
            // and column 2 reads raw index 0.
            _offset += (_cols - 1) * _stride;
            _stride = -_stride;
        }

        /// <summary>
        /// Reads rows in reversed order (without changing data).
        /// </summary>
        public void FlipUD() {
            // Same idea as FlipLR applied to rows: the start moves to the last row and the row
            // step is negated.
            _offset += (_rows - 1) * _stepSize;
            _stepSize = -_stepSize;
        }

        /// <summary>
        /// Random element read/write accessor.
        /// </summary>
        /// <param name="row">Required row.</param>
        /// <param name="col">Required column.</param>
        /// <returns>Required element</returns>
        public T this[int row, int col] {
            get { return _data[(_offset + (row * _stepSize)) + (_stride * col)]; }
            set { _data[(_offset + (row * _stepSize)) + (_stride * col)] = value; }
        }

        /// <summary>
        /// Maps 2D index to raw 1D data.
        /// </summary>
        /// <param name="row">Required row.</param>
        /// <param name="col">Required column.</param>
        /// <returns>Required raw data index.</returns>
        protected int RawIndex(int row, int col) {
            return (_offset + row * _stepSize) + _stride * col;
        }

        /// <summary>
        /// Turns All and OpenEnd ranges into explicit bounds against the current size; other range
        /// types are left as given. The ref arguments are the indexer's own parameters, so only the
        /// call's local values change.
        /// </summary>
        protected void FillRange(ref Range rows, ref Range cols) {
            if (rows.Type == Range.RangeType.All) {
                rows.From = 0;
                rows.To = _rows - 1;
            } else if (rows.Type == Range.RangeType.OpenEnd) {
                rows.To = _rows - 1;
            }
            if (cols.Type == Range.RangeType.All) {
                cols.From = 0;
                cols.To = _cols - 1;
            } else if (cols.Type == Range.RangeType.OpenEnd) {
                cols.To = _cols - 1;
            }
        }

        public IEnumerable<T> this[Range rows, Range cols] {
            get {
                FillRange(ref rows, ref cols);
                // Columns form the outer loop, so values come out in column-major order, matching
                // the linear indexer.
                foreach (var col in cols) {
                    foreach (var row in rows) {
                        yield return this[row, col];
                    }
                }
            }
            set {
                FillRange(ref rows, ref cols);
                // Takes values from the sequence one per target cell in column-major order; the
                // sequence should hold at least as many items as the ranges cover.
                IEnumerator<T> enumerator = value.GetEnumerator();
                foreach (var col in cols) {
                    foreach (var row in rows) {
                        enumerator.MoveNext();
                        this[row, col] = enumerator.Current;
                    }
                }
            }
        }

        /// <summary>
        /// Returns n-th element in column-major order.
        /// </summary>
        /// <param name="index">Required index to be retrived.</param>
        /// <returns>T</returns>
        public T this[int index] {
            get {
                // Column-major split of the linear index; e.g. with 3 rows, index 7 is row 1,
                // column 2.
                int row = index % _rows;
                int col = index / _rows;
                return _data[(_offset + (row * _stepSize)) + (_stride * col)];
            }
            set {
                int row = index % _rows;
                int col = index / _rows;
                _data[(_offset + (row * _stepSize)) + (_stride * col)] = value;
            }
        }

        public void Set(Func<int, int, T> fun) {
            // Walks raw indices directly instead of recomputing the formula: the index starts one
            // row step early because it is advanced before each write.
            int index = _offset - _stepSize;
            // Jump applied after a column ends; e.g. rows = 2, step size 1, stride 3 gives step 1,
            // so the index runs 0, 1, then 1 + 1 = 2, and the next advance reaches 3, the start of
            // column 1.
            int step = _stride - _rows * _stepSize;
            for (int col = 0; col < _cols; col++) {
                for (int row = 0; row < _rows; row++) {
                    index += _stepSize;
                    _data[index] = fun(row, col);
                }
                index += step;
            }
        }

        /// <summary>
        /// Same raw-index walk as above, replacing each element with fun applied to its current
        /// value.
        /// </summary>
        public void Set(Func<T, T> fun) {
            int index = _offset - _stepSize;
            int step = _stride - _rows * _stepSize;
            for (int col = 0; col < _cols; col++) {
                for (int row = 0; row < _rows; row++) {
                    index += _stepSize;
                    _data[index] = fun(_data[index]);
                }
                index += step;
            }
        }

        /// <summary>
        /// Sets an entire wrapper from an IEnumerable of values. Sets values in column-major order!
        /// </summary>
        /// <param name="vals"></param>
        public void Set(IEnumerable<T> vals) {
            // Fills the whole view in column-major order; the enumerator is disposed at the end by
            // the using block.
            using (IEnumerator<T> enumerator = vals.GetEnumerator()) {
                for (int col = 0; col < _cols; col++) {
                    for (int row = 0; row < _rows; row++) {
                        enumerator.MoveNext();
                        this[row, col] = enumerator.Current;
                    }
                }
            }
        }

        /// <summary>
        /// Same raw-index walk as Set, giving the transformer the position and the current value
        /// together.
        /// </summary>
        public void Transform(Func<int, int, T, T> transformer) {
            int index = _offset - _stepSize;
            int step = _stride - _rows * _stepSize;
            for (int col = 0; col < _cols; col++) {
                for (int row = 0; row < _rows; row++) {
                    index += _stepSize;
                    _data[index] = transformer(row, col, _data[index]);
                }
                index += step;
            }
        }

        /// <summary>
        /// Enumerates rows of each column.
        /// </summary>
        /// <returns>Values of a row, repetitively.</returns>
        public IEnumerable<T> Row(int row) {
            // Starts at the row's first element and advances by the column stride, so it honours
            // transposes and flips.
            int step = _stride;
            int index = _offset + row * _stepSize;
            for (int col = 0; col < _cols; col++) {
                yield return _data[index];
                index += step;
            }
        }

        /// <summary>
        /// Starts at the column's first element and advances by the row step size.
        /// </summary>
        public IEnumerable<T> Column(int col) {
            int step = _stepSize;
            int index = _offset + col * _stride;
            for (int row = 0; row < _rows; row++) {
                yield return _data[index];
                index += step;
            }
        }

        public Storage2DAdaptor<T> RowAdaptor(int row) {
            return Storage2DAdaptor<T>.RowAdaptor(this, row);
        }

        public Storage2DAdaptor<T> ColumnAdaptor(int col) {
            return Storage2DAdaptor<T>.ColumnAdaptor(this, col);
        }

        /// <summary>
        /// Column-major enumeration using the same pre-advance and column-jump walk as Set.
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            int index = _offset - _stepSize;
            int step = _stride - (_rows * _stepSize);
            for (int col = 0; col < _cols; col++) {
                for (int row = 0; row < _rows; row++) {
                    index += _stepSize;
                    yield return _data[index];
                }
                index += step;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns textual representation of the Storage2D, similar to MATLAB.
        /// </summary>
        public override string ToString() {
            // Builds a MATLAB-style string such as [1 2; 3 4], with spaces between values in a row
            // and "; " between rows.
            StringBuilder builder = new StringBuilder();
            builder.Append("[");
            for (int row = 0; row < _rows; row++) {
                foreach (T val in Row(row)) {
                    builder.Append(string.Format(CultureInfo.InvariantCulture, "{0} ", val));
                }
                builder.Remove(builder.Length - 1, 1);
                builder.Append("; ");
            }
            // The final "; " is replaced by the closing bracket; e.g. "[1 2; 3 4; " becomes "[1 2;
            // 3 4]".
            builder.Replace("; ", "]", builder.Length - 2, 2);
            return builder.ToString();
        }

        /// <summary>
        /// Exports wrapper matrix into text file.
        /// </summary>
        /// <param name="filename"></param>
        public void ToFile(string filename) {
            // Writes one line per row with values separated by single spaces; File.WriteAllText
            // replaces any existing file.
            StringBuilder builder = new StringBuilder();
            for (int row = 0; row < _rows; row++) {
                foreach (T val in Row(row)) {
                    builder.Append(string.Format(CultureInfo.InvariantCulture, "{0} ", val));
                }
                builder.Remove(builder.Length - 1, 1);
                builder.AppendLine();
            }
            File.WriteAllText(filename, builder.ToString());
        }

        /// <summary>
        /// Virtual so derived views can return their own type; the copy keeps this view's layout
        /// and gets its own copy of the backing array.
        /// </summary>
        public virtual object Clone() {
            return new Storage2D<T>(this);
        }
    }
}
