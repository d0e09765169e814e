/*
 * Adds element-wise integer arithmetic and comparison operators to the generic Vector<int>. Each
 * public operator delegates to a private helper. Where two vectors are involved, the helper checks
 * that their shapes match. Every helper writes into a fresh flat array in column-major order and
 * wraps that array in a new Integer or Bool vector. Helpers fill serially for one processor or few
 * elements, and otherwise use Parallel.For over the longer dimension. Operands are only read, and
 * each result's transpose flag is recomputed from the operand shape.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using galverex.Storage2D;

namespace galverex.Storage2D.Integer
{
    /// <summary>
    /// Integer column vector over the generic storage base. Every arithmetic and comparison result
    /// is built from a flat int or bool array and keeps the orientation of the operands.
    /// </summary>
    public class Vector : galverex.Storage2D.Vector<int>
    {
        /// <summary>
        /// 列ベクトル型コンストラクタ
        /// </summary>
        /// <param name="size">行数</param>
        /// <param name="transpose">転置しているかどうか</param>
        public Vector( int size, bool transpose = false )
            : base( size, transpose )
        {
        }

        /// <summary>
        /// 初期値付列ベクトル型コンストラクタ
        /// </summary>
        /// <param name="size">行数</param>
        /// <param name="v">初期値</param>
        /// <param name="transpose">転置しているかどうか</param>
        public Vector( int size, int v, bool transpose = false )
            : base( size, v, transpose ) 
        {
        }

        /// <summary>
        /// 可変列ベクトルから生成する型、コンストラクタ
        /// </summary>
        /// <param name="v">可変列ベクトル</param>
        /// <param name="transpose">転置しているかどうか</param>
        public Vector( IEnumerable<int> v, bool transpose = false )
            : base( v, transpose ) {
        }

        /// <summary>
        /// 配列から生成するコンストラクタ
        /// </summary>
        /// <param name="v">入力配列</param>
        /// <param name="transpose">転置しているかどうか。初期値はfalse</param>
        public Vector( int[] v, bool transpose=false )
            : base( v, transpose ) {
        }
        /// <summary>
        /// 列ベクトル型から生成する型、コンストラクタ
        /// </summary>
        /// <param name="v"></param>
        public Vector( Vector v ) : base( (galverex.Storage2D.Vector<int>)v )
        {

        }

        /// <summary>
        /// ICollectionから生成する型、コンストラクタ
        /// </summary>
        /// <param name="v"></param>
        /// <param name="transpose"></param>
        public Vector( ICollection<int> v, bool transpose = false )
            : base( v, transpose ) {
        }
        //-------------- imple implements--------------
        private static Vector Add( Storage2D< int > left, Storage2D<int> right )
        {
            // The shape comes from left and is checked against right before anything is allocated.
            // For example, adding a 3×1 and a 1×3 throws on the Rows check.
            int rows = left.Rows;
            int cols = left.Cols;
            if ( rows != right.Rows ) { throw new ArgumentException( "Matrix Dimensions must agree: Rows" );  }
            if ( cols != right.Cols ) { throw new ArgumentException( "Matrix Dimensions must agree: Cols" ); }
            int size = rows * cols;
            // Results are laid out column-major: element (r, c) lands at index r + c*rows. In a
            // 3×2 shape, element (2, 1) goes to index 2 + 1*3 = 5.
            int[] sum = new int[ size ];
            // Uses the same threshold as the float factories: with 4 processors, 2500 / 4 = 625,
            // so fewer than 625 elements run serially. The || skips the division when there is at
            // most one processor.
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                // Columns are the outer loop, so writes to sum go through the array in order.
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        sum[ r+h ] = left[ r,c ] + right[ r,c ];
                    }
                }
            }
            else
            {
                // Work is split along the longer dimension. A column task writes the contiguous
                // block starting at i*rows. A row task writes the strided indices j, j+rows,
                // j+2*rows and so on. Either way, no index is written by two tasks.
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                sum[ r + h ] = left[ r, i ] + right[ r, i ];
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                sum[ j+c*rows ] = left[ j, c ] + right[ j, c ];
                            }
                        }
                    );
                }
            }
            // A 1×n result with n > 1 is flagged as transposed, while n×1 and 1×1 results are not.
            // For example, 1×4 gives true and 1×1 gives false. In C#'s default unchecked context,
            // sums outside the int range wrap around.
            return new Vector( sum, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// The scalar form checks no shape, so the result simply takes the shape of left.
        /// </summary>
        private static Vector Add( Storage2D<int> left, int v )
        {
            int rows = left.Rows;
            int cols = left.Cols;
            int size = rows * cols;
            int[] sum = new int[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        sum[ r + h ] = left[ r, c ] + v;
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                sum[ r + h ] = left[ r, i ] + v;
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                sum[ j + c * rows ] = left[ j, c ] + v;
                            }
                        }
                    );
                }
            }
            return new Vector( sum, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// Computes left minus right element by element. It uses the same shape checks,
        /// column-major layout and transpose rule as the two-vector Add.
        /// </summary>
        private static Vector Sub( Storage2D<int> left, Storage2D<int> right ) 
        {
            int rows = left.Rows;
            int cols = left.Cols;
            if ( rows != right.Rows ) { throw new ArgumentException( "Matrix Dimensions must agree: Rows" ); }
            if ( cols != right.Cols ) { throw new ArgumentException( "Matrix Dimensions must agree: Cols" ); }
            int size = rows * cols;
            int[] sum = new int[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        sum[ r + h ] = left[ r, c ] - right[ r, c ];
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                sum[ r + h ] = left[ r, i ] - right[ r, i ];
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                sum[ j + c * rows ] = left[ j, c ] - right[ j, c ];
                            }
                        }
                    );
                }
            }
            return new Vector( sum, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// Subtracts v from every element: [5, 2] minus 3 gives [2, -1].
        /// </summary>
        private static Vector Sub( Storage2D<int> left, int v )
        {
            int rows = left.Rows;
            int cols = left.Cols;
            int size = rows * cols;
            int[] diff = new int[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        diff[ r + h ] = left[ r, c ] - v;
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                diff[ r + h ] = left[ r, i ] - v;
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                diff[ j + c * rows ] = left[ j, c ] - v;
                            }
                        }
                    );
                }
            }
            return new Vector( diff, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// Here the scalar is on the left: each element is v - right[r, c], so 10 minus [1, 4]
        /// gives [9, 6]. Subtraction does not commute, so operator -(int, Vector) needs this
        /// overload.
        /// </summary>
        private static Vector Sub( int v, Storage2D<int> right )
        {
            int rows = right.Rows;
            int cols = right.Cols;
            int size = rows * cols;
            int[] diff = new int[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        diff[ r + h ] = v - right[ r, c ];
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                diff[ r + h ] = v - right[ r, i ];
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                diff[ j + c * rows ] = v - right[ j, c ];
                            }
                        }
                    );
                }
            }
            return new Vector( diff, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// Scalar multiply, where only left's shape matters. In the default unchecked context,
        /// products outside the int range wrap: 65536 * 65536 gives 0.
        /// </summary>
        private static Vector Mul( Storage2D<int> left, int v )
        {
            int rows = left.Rows;
            int cols = left.Cols;
            int size = rows * cols;
            int[] mul = new int[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        mul[ r + h ] = left[ r, c ] * v;
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                mul[ r + h ] = left[ r, i ] * v;
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                mul[ j + c * rows ] = left[ j, c ] * v;
                            }
                        }
                    );
                }
            }
            return new Vector( mul, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// Writes left &gt; right for each element into a bool array with the same column-major
        /// layout, then wraps it in a Bool.Vector. For example, [3, 1] &gt; [2, 1] gives [true,
        /// false].
        /// </summary>
        private static galverex.Storage2D.Bool.Vector Greater( Storage2D<int> left, Storage2D<int> right )
        {
            int rows = left.Rows;
            int cols = left.Cols;
            if ( rows != right.Rows ) { throw new ArgumentException( "Matrix Dimensions must agree: Rows" ); }
            if ( cols != right.Cols ) { throw new ArgumentException( "Matrix Dimensions must agree: Cols" ); }
            int size = rows * cols;
            bool[] greater = new bool[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        greater[ r + h ] = left[ r, c ] > right[ r, c ];
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int j = 0; j < rows; j++ )
                            {
                                greater[ j + h ] = left[ j, i ] > right[ j, i ];
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        i =>
                        {
                            for ( int j = 0; j < cols; j++ )
                            {
                                // In this branch i is the row and j the column, so the index i +
                                // j*rows matches the layout of the serial branch.
                                greater[ i + j * rows ] = left[ i, j ] > right[ i, j ];
                            }
                        }
                    );
                }
            }
            return new galverex.Storage2D.Bool.Vector( greater, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// Strict less-than, so equal elements give false: [2, 2] &lt; [2, 3] gives [false, true].
        /// </summary>
        private static galverex.Storage2D.Bool.Vector Smaller( Storage2D< int > left, Storage2D< int > right )
        {
            int rows = left.Rows;
            int cols = left.Cols;
            if ( rows != right.Rows ) { throw new ArgumentException( "Matrix Dimensions must agree: Rows" ); }
            if ( cols != right.Cols ) { throw new ArgumentException( "Matrix Dimensions must agree: Cols" ); }
            int size = rows * cols;
            bool[] smaller = new bool[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        smaller[ r + h ] = left[ r, c ] < right[ r, c ];
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                smaller[ r + h ] = left[ r, i ] < right[ r, i ];
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                smaller[ j + c * rows ] = left[ j, c ] < right[ j, c ];
                            }
                        }
                    );
                }
            }
            return new galverex.Storage2D.Bool.Vector( smaller, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// This static two-argument method is what operator == calls. It compares values element by
        /// element and returns a Bool.Vector rather than a single bool.
        /// </summary>
        private static galverex.Storage2D.Bool.Vector Equals( Storage2D< int > left, Storage2D< int > right )
        {
            int rows = left.Rows;
            int cols = left.Cols;
            if ( rows != right.Rows ) { throw new ArgumentException( "Matrix Dimensions must agree: Rows" ); }
            if ( cols != right.Cols ) { throw new ArgumentException( "Matrix Dimensions must agree: Cols" ); }
            int size = rows * cols;
            bool[] equal = new bool[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        equal[ r + h ] = left[ r, c ] == right[ r, c ];
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                equal[ r + h ] = left[ r, i ] == right[ r, i ];
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                equal[ j + c * rows ] = left[ j, c ] == right[ j, c ];
                            }
                        }
                    );
                }
            }
            return new galverex.Storage2D.Bool.Vector( equal, rows == 1 && cols != 1 );
        }
        /// <summary>
        /// Gives the element-wise inverse of Equals: [1, 2] != [1, 3] gives [false, true].
        /// </summary>
        private static galverex.Storage2D.Bool.Vector NotEquals( Storage2D< int > left, Storage2D< int > right )
        {
            int rows = left.Rows;
            int cols = left.Cols;
            if ( rows != right.Rows ) { throw new ArgumentException( "Matrix Dimensions must agree: Rows" ); }
            if ( cols != right.Cols ) { throw new ArgumentException( "Matrix Dimensions must agree: Cols" ); }
            int size = rows * cols;
            bool[] equals = new bool[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        equals[ r + h ] = left[ r, c ] != right[ r, c ];
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                equals[ r + h ] = left[ r, i ] != right[ r, i ];
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                equals[ j + c * rows ] = left[ j, c ] != right[ j, c ];
                            }
                        }
                    );
                }
            }
            return new galverex.Storage2D.Bool.Vector( equals, rows == 1 && cols != 1 );
        }
 
        //-------------- end of imple implements
        public static galverex.Storage2D.Bool.Vector operator >( Vector left, Vector right ) { return Greater( left, right); }
        /// <summary>
        /// Every comparison operator returns an element-wise Bool.Vector. Both operands must agree
        /// in Rows and in Cols, or an ArgumentException is thrown.
        /// </summary>
        public static galverex.Storage2D.Bool.Vector operator <( Vector left, Vector right ) { return Smaller( left, right); }
        /// <summary>
        /// Because == is overloaded to take two Vectors, comparing a vector with null also ends up
        /// in Equals. That throws a NullReferenceException as soon as a Rows read reaches the null
        /// operand.
        /// </summary>
        public static galverex.Storage2D.Bool.Vector operator ==( Vector left, Vector right ) { return Equals( left, right); }
        public static galverex.Storage2D.Bool.Vector operator !=( Vector left, Vector right ) { return NotEquals( left, right); }
        /// <summary>
        /// Both operands must match in Rows and Cols, because the helper compares each separately.
        /// </summary>
        public static Vector operator +( Vector left, Vector right ) { return Add( left, right ); }
        public static Vector operator +( Vector left, int right ) { return Add( left, right ); }
        /// <summary>
        /// Addition commutes, so the scalar-first form just swaps its arguments into
        /// Add(Storage2D&lt;int&gt;, int).
        /// </summary>
        public static Vector operator +( int left, Vector right ) { return Add( right, left ); }
        public static Vector operator -( Vector left, Vector right ) { return Sub( left, right ); }
        public static Vector operator -( Vector left, int right ) { return Sub( left, right ); }
        /// <summary>
        /// The arguments are not swapped here. The call resolves to Sub(int, Storage2D&lt;int&gt;),
        /// so each result element is left minus that element of right.
        /// </summary>
        public static Vector operator -( int left, Vector right ) { return Sub( left, right ); }
        /// <summary>
        /// Negates each element into a new vector, using the same threshold, column-major layout
        /// and transpose rule as the private helpers. In the default unchecked context, negating
        /// int.MinValue gives int.MinValue back.
        /// </summary>
        public static Vector operator -( Vector right ) 
        {
            int rows = right.Rows;
            int cols = right.Cols;
            int size = rows * cols;
            int[] neg = new int[ size ];
            if ( _cpuCount <= 1 || size < 2500 / _cpuCount )
            {
                for ( int c = 0; c < cols; c++ )
                {
                    int h = c * rows;
                    for ( int r = 0; r < rows; r++ )
                    {
                        neg[ r+h ] = -right[ r,c ];
                    }
                }
            }
            else
            {
                if ( cols >= rows )
                {
                    Parallel.For(
                        0, cols,
                        i =>
                        {
                            int h = i * rows;
                            for ( int r = 0; r < rows; r++ )
                            {
                                neg[ r + h ] = -right[ r, i ];
                            }
                        }
                    );
                }
                else
                {
                    Parallel.For(
                        0, rows,
                        j =>
                        {
                            for ( int c = 0; c < cols; c++ )
                            {
                                neg[ j + c * rows ] = -right[ j, c ];
                            }
                        }
                    );
                }
            }
            // A 1×n operand with n > 1 produces a transposed result, and any other shape does not.
            return new Vector( neg, rows == 1 && cols != 1 );
        }
        public static Vector operator *( Vector left, int right ) { return Mul( left, right ); }
        /// <summary>
        /// Multiplication commutes, so the scalar-first form swaps its arguments into
        /// Mul(Storage2D&lt;int&gt;, int).
        /// </summary>
        public static Vector operator *( int left, Vector right ) { return Mul( right, left ); }
        /// <summary>
        /// Goes through the Vector(Vector) constructor, which passes the source on to the base
        /// Vector&lt;int&gt; constructor.
        /// </summary>
        public override object Clone( ) { return new Vector( this ); } // deep copy
    }
}
