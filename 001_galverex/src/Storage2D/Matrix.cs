using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using galverex.Storage2D;
using galverex.Maths;
using galverex.TypeConverters;


namespace galverex.Storage2D
{
    /// <summary>
    /// Storage is column-major: stride equals the row count, offset is 0 and step is 1, so element
    /// (i, j) sits at RawData[i + j * rows].
    /// </summary>
    public class Matrix<T> : Storage2D<T>
    {
        public Matrix() : base() { }

        public Matrix(int rows, int cols)
            : base(rows, cols, rows, 0, 1, new T[rows * cols])
        {
        }

        public Matrix(int rows, int cols, T v)
            : base(rows, cols, rows, 0, 1, new T[rows * cols])
        {
            var m = RawData;
            var cnt = rows * cols;
            // Each index is written by exactly one iteration, so the parallel fill needs no
            // locking.
            Parallel.For(0, cnt, i => m[i] = v);
        }

        /// <summary>
        /// The items of v are taken in column-major order and should number rows * cols.
        /// </summary>
        public Matrix(int rows, int cols, IEnumerable<T> v)
            : base(rows, cols, rows, 0, 1, v.ToArray())
        { }

        public Matrix(Matrix<T> m)
            : base(m) { }

        public Matrix(int rows, int cols, T[] data)
            : base(rows, cols, rows, 0, 1, data)
        {
        }

        public Matrix<TResult> Convert<TResult>(Func<T, TResult> conv)
        {
            var result = new Matrix<TResult>(_rows, _cols);
            for (int i = 0; i < _rows; i++)
            {
                for (int j = 0; j < _cols; j++)
                {
                    result[i, j] = conv(this[i, j]);
                }
            }
            return result;
        }

        virtual public TDest Convert<TDest>()
        {
            return DefaultConverter<Matrix<T>>.Instance.Convert<TDest>(this);
        }

        public TDest Convert<TDest>(IConverter<Matrix<T>, TDest> converter)
        {
            return converter.Convert(this);
        }

        /// <summary>
        /// Reshape matrix
        /// </summary>
        public void Reshape(int rows, int cols)
        {
            // Only the shape changes, not the buffer, so data keeps its column-major order; e.g. a
            // 2x3 matrix becomes 3x2 with the same six values in the same sequence.
            if (rows * cols != _size)
                throw new ArgumentException("size must not change.");
            _rows = rows;
            _cols = cols;
            _stride = _rows;
        }

        public override object Clone()
        {
            return new Matrix<T>(this);
        }

        public static explicit operator Vector<T>(Matrix<T> m)
        {
            // Accepts 1xN or Nx1; the vector is built over the same RawData as the matrix.
            if (m.Rows != 1 && m.Cols != 1)
                throw new ArgumentException("The given matrix is not a vector");

            var r = new Vector<T>();
            r.Create(m.Rows, m.Cols, m.Stride, m.Offset, m.StepSize, m.RawData);
            return r;
        }
    }
}
