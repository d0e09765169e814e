/*
 * Vector<T> is a Storage2D<T> built from a flat array of its elements, calling Transpose at the
 * end of construction when transpose is true. Orientation is read back through IsRowVector and
 * IsColumnVector, and Convert uses it to give its result the same orientation.
 */
using galverex.Maths;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galverex.Storage2D
{
    public class Vector<T> : Storage2D<T>
    {
        #region CONSTRUCTORS
        public Vector() : base() { }
        /// <summary>
        /// The new array of length size holds default(T) in every slot.
        /// </summary>
        public Vector(int size, bool transpose = false) : base(size, 1, size, 0, 1, new T[size])
        {
            if (transpose)
                Transpose();
        }
        public Vector(int size, T v, bool transpose = false) : base(size, 1, size, 0, 1, new T[size])
        {
            // Small vectors are filled serially; from 2500 / _cpuCount elements on, Parallel.For
            // writes each index from its own iteration.
            if (_cpuCount <= 1 || size < 2500 / _cpuCount)
                for (int i = 0; i < size; i++)
                    _data[i] = v;
            else
                Parallel.For(0, size, i => _data[i] = v);

            if (transpose)
                Transpose();
        }
        public Vector(IEnumerable<T> v, bool transpose = false) :
            base(v.Count(), 1, v.Count(), 0, 1, v.ToArray())
        {
            if (transpose)
                Transpose();
        }
        public Vector(Vector<T> v) : base(v) { }
        public Vector(T[] data, bool transpose = false) : base(data.Length, 1, data.Length, 0, 1, data)
        {
            if (transpose)
                Transpose();
        }
        public Vector(ICollection<T> data, bool transpose = false) :
            base(data.Count, 1, data.Count, 0, 1, data.ToArray())
        {
            if (transpose)
                Transpose();
        }
        /// <summary>
        /// The length is the range's StepCount and the elements are what r.ToArray() returns.
        /// </summary>
        public Vector(Range<T> r, bool transpose = false) :
            base(r.StepCount, 1, r.StepCount, 0, 1, r.ToArray())
        {
            if (transpose)
                Transpose();
        }
        #endregion

        #region METHODS
        /// <summary>
        /// The result keeps the orientation: a row vector converts into a row vector with the
        /// same elements.
        /// </summary>
        public Vector<TResult> Convert<TResult>(Func<T, TResult> conv)
        {
            // Passing IsRowVector as the transpose flag makes the result transposed exactly when
            // the source counts as a row vector.
            Vector<TResult> ret = new Vector<TResult>(Size, IsRowVector);
            for (int k = 0; k < Size; k++)
                ret[k] = conv(this[k]);
            return ret;
        }
        #endregion

        /// <summary>
        /// Both properties are true for a 1x1 vector, since Cols equals Rows.
        /// </summary>
        public bool IsRowVector => Cols >= Rows;
        public bool IsColumnVector => Cols <= Rows;
        /// <summary>
        /// Clone goes through the copy constructor, so the copy is built by the Storage2D&lt;T&gt;
        /// base from this vector.
        /// </summary>
        public override object Clone() => new Vector<T>(this);
    }
}
