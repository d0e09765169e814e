/*
 * Column or row vectors built on MatrixD and MatrixF, plus string type converters for MatrixF,
 * VectorD and VectorF. Each vector keeps its values in the inherited two-dimensional array _m and
 * uses the _isColumnVector flag to decide whether a single index walks rows or columns.
 * Constructors, Create, Transpose and Clone set that flag to match the array's shape. The
 * converters parse text through the string constructors and format it through ToString.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using galverex.Maths;
using galverex.TypeConverters;
using TypeConverter = galverex.TypeConverters.TypeConverter;

namespace galverex.Matrices
{
	public class MatrixFTypeConverter : TypeConverter
	{
		public MatrixFTypeConverter() : base( typeof( MatrixF ), NamingConvention.Name ) { }

		public override object ConvertFromString( string value )
		{
			// Parsing is left to MatrixF's string constructor, so malformed text fails there.
			return new MatrixF( value );
		}

		public override string ConvertToString( object obj )
		{
			// Any MatrixF is formatted, including a VectorF because it derives from MatrixF; null
			// and every other type fall through to the exception.
			if( obj is MatrixF matrix ) {
				return matrix.ToString();
			}
			throw new ArgumentException( "MatrixLib.Matrix expected" );
		}
	}


	[Serializable]
	public class VectorD : MatrixD, IDisposable
	{
		/// <summary>
		/// True maps index i to _m[i,0] and false maps it to _m[0,i]. The indexers trust this flag
		/// rather than the real shape.
		/// </summary>
		internal bool _isColumnVector;

		public VectorD()
		{
			_isColumnVector = true;
		}

		public VectorD( int dim ) : base( dim, 1 )
		{
			_isColumnVector = true;
		}

		/// <summary>
		/// Constructs a vector from a string like this:
		/// {3;5;6} - vertical vector with 3 elemts (3,5,6) or
		/// {3,5,6} - horizontal vector with 3 elemts (3,5,6)
		/// </summary>
		/// <param name="s">string representative for vector</param>
		public VectorD( string s ) : base( s )
		{
			// A 1x1 result passes as a scalar; a shape with several rows and several columns is
			// rejected.
			if( !IsScalar && !IsVector ) {
				throw new Exception( s + " is not a Vector" );
			}
			// Orientation comes from the shape: {3;5;6} has 3 rows, so it is a column vector,
			// while {3,5,6} and any 1x1 scalar have one row and are row vectors.
			_isColumnVector = Rows > 1;
		} // Vector( string ) 

		public static implicit operator VectorD( string str )
		{
			// The dictionary maps the name pi to its digits and is handed to StringToMatrix along
			// with the text; the parsed matrix is then turned into a vector by ToVector.
			var d = new Dictionary<string, string>
			{
	            {"pi", "3.1415926535897932384626433832795"}
	        };
	        return StringToMatrix(str, d).ToVector();
		}

		/// <summary>
		/// Count sizes the dim x 1 array before enumeration fills one row per element. A
		/// List&lt;double&gt; binds here rather than to the IEnumerable overload because
		/// ICollection is the more specific type.
		/// </summary>
		public VectorD( ICollection<double> collection ) : base( collection.Count, 1 )
		{
			var index = 0;
			foreach( var value in collection ) {
				_m[index++, 0] = value;
			}
			_isColumnVector = true;
		}

		/// <summary>
		/// The count is unknown up front, so the sequence is materialised once and _m is allocated
		/// directly instead of through a base constructor.
		/// </summary>
		public VectorD( IEnumerable<double> collection )
		{
			var values = collection.ToArray();
			_m = new double[ values.Length, 1 ];
			for( var i = 0; i < values.Length; i++ ) {
				_m[ i, 0 ] = values[ i ];
			}
			_isColumnVector = true;
		}

		/// <summary>
		/// Each argument becomes one row. new VectorD(5) binds to the int constructor and gives
		/// five zeros, while new VectorD(5.0) gives the single element 5.
		/// </summary>
		public VectorD( params double[] p ) : base( p.Length, 1 )
		{
			var index = 0;
			foreach( var value in p ) {
				_m[index++, 0] = value;
			}
			_isColumnVector = true;
		}

		/// <summary>
		/// Copies the single row or column into a list, sorts it ascending with the default
		/// comparer, then writes the values back in place.
		/// </summary>
		public override void Sort()
		{
			var n = NumElements;
			var list = new List<double>( n );
			if( IsColVector ) {
				for( var i = 0; i < n; i++ ) {
					list.Add( _m[ i, 0 ] );
				}
				list.Sort();
				for( var i = 0; i < n; i++ ) {
					_m[ i, 0 ] = list[ i ];
				}
			} else {
				for( var i = 0; i < n; i++ ) {
					list.Add( _m[ 0, i ] );
				}
				list.Sort();
				for( var i = 0; i < n; i++ ) {
					_m[ 0, i ] = list[ i ];
				}
			}
		}

		/// <summary>
		/// Range indexer like matlab
		/// </summary>
		/// <param name="items">items</param>
		/// <returns></returns>
		public VectorD this[ string items ]	//Matlab pendant: v( 2:end - 1 )
		{
			// The range text applies to the dimension that varies, and the other dimension is
			// fixed to "0" before the call goes to the inherited two-string indexer.
			get {
				if( IsColVector )
					return this[ items, "0" ].ToVector();
				else
					return this[ "0", items ].ToVector();
			}
		}

		public void Create( int dim )
		{
			Create( dim, 1 );
			_isColumnVector = true;
		}

		/// <summary>
		/// Re-parsing through Create repeats the constructor's shape check and re-derives the
		/// orientation, so the flag follows the new shape.
		/// </summary>
		protected override void Create( string s )
		{
			base.Create( s );
			if( !IsScalar && !IsVector ) {
				throw new Exception( s + " is not a vector" );
			}
			_isColumnVector = Rows > 1;
		}

		/// <summary>
		/// Indexer für Vektoren für Schnellzugriff
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public double this[ int index ]
		{
			// The flag and the shape must agree. With a column flag on a 1x3 array, index 1 reads
			// _m[1,0], which lies outside the array.
			get {
				if( _isColumnVector )
					return _m[ index, 0 ];
				else
					return _m[ 0, index ];
			}
			set {
				if( _isColumnVector )
					_m[ index, 0 ] = value;
				else
					_m[ 0, index ] = value;
			}
		}

		/// <summary>
		/// Überprüft, ob es sich um einen Spaltenvektor handelt
		/// </summary>
		/// <returns></returns>
		public bool IsColVector => _isColumnVector;

		/// <summary>
		/// Überprüft, ob es sich um einen Zeilenvektor handelt
		/// </summary>
		/// <returns></returns>
		public bool IsRowVector => !_isColumnVector;


		/// <summary>
		/// Each element goes through Convert.ChangeType, so converting to int rounds to the nearest
		/// even number: 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		public T[] ToArray<T>() where T : struct, IConvertible
		{
			var n = NumElements;
			var array = new T[ n ];
			for( var i = 0; i < n; i++ )
				array[ i ] = (T)Convert.ChangeType( this[ i ], typeof( T ) );
			return array;
		}

		/// <summary>
		/// The element array is copied, so the clone and the source do not share storage.
		/// Orientation is re-derived from Rows, so any 1x1 clone carries the row flag; index 0
		/// still reaches _m[0,0] either way.
		/// </summary>
		public VectorD Clone()
		{
			return new VectorD {
				_m = (double[,])_m.Clone(),
				_isColumnVector = Rows > 1
			};
		}

		/// <summary>
		/// This hides the base method, so a call through a MatrixD reference transposes without
		/// updating the flag. For example, 3x1 becomes 1x3, Rows is 1, and the vector turns into a
		/// row vector.
		/// </summary>
		public new void Transpose()
		{
			base.Transpose();
			_isColumnVector = Rows > 1;
		}

		/// <summary>
		/// Negation works on a clone through the inherited two-index indexer, so the operand is
		/// left unchanged.
		/// </summary>
		public static VectorD operator -( VectorD v )
		{
			var m = v.Clone();
			var rows = m.Rows;
			var cols = m.Cols;
			for( var i = 0; i < rows; i++ ) {
				for( var j = 0; j < cols; j++ ) {
					m[ i, j ] = -m[ i, j ];
				}
			}
			return m;
		}

		~VectorD()
		{
			_m = null;
		}
	} // class VectorD

	public class VectorDTypeConverter : TypeConverter
	{
		public VectorDTypeConverter() : base( typeof( VectorD ), NamingConvention.Name ) { } 

		public override object ConvertFromString( string value )
		{
			return new VectorD( value );
		}

		/// <summary>
		/// Only VectorD instances are formatted; null or any other object throws.
		/// </summary>
		public override string ConvertToString( object obj )
		{
			if( obj is VectorD )
				return obj.ToString();
			else
				throw new ArgumentException( "VectorD expected" );
		}
	} // class VectorDTypeConverter


	/// <summary>
	/// Float counterpart of VectorD, using the same orientation rules on a float array.
	/// </summary>
	[Serializable]
	public class VectorF : MatrixF, IDisposable
	{
		internal bool _isColumnVector;

		public VectorF()
		{
			_isColumnVector = true;
		}

		public VectorF( int dim ) : base( dim, 1 )
		{
			_isColumnVector = true;
		}

		/// <summary>
		/// Constructs a vector from a string like this:
		/// {3;5;6} - vertical vector with 3 elemts (3,5,6) or
		/// {3,5,6} - horizontal vector with 3 elemts (3,5,6)
		/// </summary>
		/// <param name="s">string representative for vector</param>
		public VectorF( string s ) : base( s )
		{
			if( !IsScalar && !IsVector ) {
				throw new Exception( s + " is not a Vector" );
			}
			// As in VectorD, any shape with one row, including 1x1, becomes a row vector.
			_isColumnVector = Rows > 1;
		} // Vector( string ) 

		public static implicit operator VectorF( string str )
		{
			var d = new Dictionary<string, string>
			{
	            {"pi", "3.1415926535897932384626433832795"}
	        };
	        return StringToMatrix(str, d).ToVector();
		}

		public VectorF( ICollection<float> collection ) : base( collection.Count, 1 )
		{
			var index = 0;
			foreach( var value in collection ) {
				_m[index++, 0] = value;
			}
			_isColumnVector = true;
		}

		/// <summary>
		/// The sequence is materialised first because its length is needed to allocate the float
		/// array.
		/// </summary>
		public VectorF( IEnumerable<float> collection )
		{
			var values = collection.ToArray();
			_m = new float[ values.Length, 1 ];
			for( var i = 0; i < values.Length; i++ ) {
				_m[ i, 0 ] = values[ i ];
			}
			_isColumnVector = true;
		}

		public VectorF( params float[] p ) : base( p.Length, 1 )
		{
			var index = 0;
			foreach( var value in p ) {
				_m[index++, 0] = value;
			}
			_isColumnVector = true;
		}

		/// <summary>
		/// Sorts the single row or column ascending and writes the values back in place.
		/// </summary>
		public override void Sort()
		{
			var n = NumElements;
			var list = new List<float>( n );
			if( IsColVector ) {
				for( var i = 0; i < n; i++ ) {
					list.Add( _m[ i, 0 ] );
				}
				list.Sort();
				for( var i = 0; i < n; i++ ) {
					_m[ i, 0 ] = list[ i ];
				}
			} else {
				for( var i = 0; i < n; i++ ) {
					list.Add( _m[ 0, i ] );
				}
				list.Sort();
				for( var i = 0; i < n; i++ ) {
					_m[ 0, i ] = list[ i ];
				}
			}
		}

		/// <summary>
		/// Range indexer like matlab
		/// </summary>
		/// <param name="items">items</param>
		/// <returns></returns>
		public VectorF this[ string items ]	//Matlab pendant: v( 2:end - 1 )
		{
			get {
				if( IsColVector )
					return this[ items, "0" ].ToVector();
				else
					return this[ "0", items ].ToVector();
			}
		}

		public void Create( int dim )
		{
			Create( dim, 1 );
			_isColumnVector = true;
		}

		protected override void Create( string s )
		{
			base.Create( s );
			if( !IsScalar && !IsVector ) {
				throw new Exception( s + " is not a Vector" );
			}
			_isColumnVector = Rows > 1;
		}

		/// <summary>
		/// Indexer für Vektoren für Schnellzugriff
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public float this[ int index ]
		{
			get {
				// The test is inverted compared with the setter, but both map a row vector to
				// _m[0,index] and a column vector to _m[index,0].
				if( !_isColumnVector )
					return _m[ 0, index ];
				else
					return _m[ index, 0 ];
			}
			set {
				if( _isColumnVector )
					_m[ index, 0 ] = value;
				else
					_m[ 0, index ] = value;
			}
		}

		/// <summary>
		/// Überprüft, ob es sich um einen Spaltenvektor handelt
		/// </summary>
		/// <returns></returns>
		[Browsable(false)]
		public bool IsColVector => _isColumnVector;

		/// <summary>
		/// Überprüft, ob es sich um einen Zeilenvektor handelt
		/// </summary>
		/// <returns></returns>
		[Browsable(false)]
		public bool IsRowVector => !_isColumnVector;

		public T[] ToArray<T>() where T : struct, IConvertible
		{
			var n = NumElements;
			var array = new T[ n ];
			for( var i = 0; i < n; i++ )
				array[ i ] = (T)Convert.ChangeType( this[ i ], typeof( T ) );
			return array;
		}

		/// <summary>
		/// The float array is copied, and the orientation is re-derived from the source's row
		/// count.
		/// </summary>
		public VectorF Clone()
		{
			return new VectorF {
				_m = (float[,])_m.Clone(),
				_isColumnVector = Rows > 1
			};
		}

		/// <summary>
		/// Hides MatrixF.Transpose; the flag becomes column only when more than one row remains
		/// after transposing.
		/// </summary>
		public new void Transpose()
		{
			base.Transpose();
			if( Rows > 1 )
				_isColumnVector = true;
			else
				_isColumnVector = false;
		}

		/// <summary>
		/// Works on a clone, so the operand keeps its values.
		/// </summary>
		public static VectorF operator -( VectorF v )
		{
			var m = v.Clone();
			var rows = m.Rows;
			var cols = m.Cols;
			for( var i = 0; i < rows; i++ ) {
				for( var j = 0; j < cols; j++ ) {
					m[ i, j ] = -m[ i, j ];
				}
			}
			return m;
		}

		~VectorF()
		{
			_m = null;
		}

	} // class VectorF

	public class VectorFTypeConverter : TypeConverter
	{
		public VectorFTypeConverter() : base( typeof( VectorF ), NamingConvention.Name ) { } 

		public override object ConvertFromString( string value )
		{
			return new VectorF( value );
		}

		public override string ConvertToString( object obj )
		{
			// Accepts only VectorF instances; any other value, including null, raises
			// ArgumentException.
			if( obj is VectorF )
				return obj.ToString();
			else
				throw new ArgumentException( "MatrixLib.Vector expected" );
		}
	}
}
