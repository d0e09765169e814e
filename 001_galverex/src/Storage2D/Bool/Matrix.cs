using System.Collections.Generic;

namespace galverex.Storage2D.Bool
{
    #region --- Matrix ---
    /// <summary>
    /// Represents a Matrix of booleans, e.g. the element-wise result of a comparison
    /// </summary>
    public class Matrix : Storage2D.Matrix<bool>
    {
        #region --- [Initialization] ---
        /// <summary>
        /// Creates a Matrix of given Size, and fills it with given Values (column-major order)
        /// </summary>
        /// <param name="rows"> Amount of Rows </param>
        /// <param name="cols"> Amount of Cols </param>
        /// <param name="v"> Values to fill Matrix with </param>
        public Matrix(int rows, int cols, IEnumerable<bool> v) : base(rows, cols, v) { }

        /// <summary>
        /// Creates a Copy of given Matrix
        /// </summary>
        /// <param name="m"> Matrix to be Copied </param>
        public Matrix(Matrix m) : base(m) { }

        /// <summary>
        /// Creates a Matrix of given Size from an Array of Values (column-major order)
        /// </summary>
        /// <param name="rows"> Amount of Rows </param>
        /// <param name="cols"> Amount of Cols </param>
        /// <param name="data"> Values of the Matrix </param>
        public Matrix(int rows, int cols, bool[] data) : base(rows, cols, data) { }
        #endregion --- [Initialization] ---

        #region --- [Abstract] ---
        #region --- Clone ---
        /// <summary>
        /// Creates a deep-copy of this Matrix.
        /// </summary>
        /// <returns>
        /// A deep-copy of this Matrix
        /// </returns>
        public override object Clone() => new Matrix(this);
        #endregion --- Clone ---
        #endregion --- [Abstract] ---
    }
    #endregion --- Matrix ---
}
