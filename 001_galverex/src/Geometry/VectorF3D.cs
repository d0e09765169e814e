/*
 * Holds a mutable three-component float vector with component-wise arithmetic, dot and cross
 * products, length and normalisation, and conversions to and from matrix vectors, 2D vectors and
 * points. ToString writes the components in the invariant culture separated by "; ", and Parse
 * reads that form back. The conversions to and from the 2D vector drop Z or set it to zero.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace galverex.Geometry
{
	[Serializable]
	[TypeConverter( typeof( VectorF3DObjectConverter ) )]
	public struct VectorF3D : I3D< float >, I2D< float >
	{
		#region Constructors

		public VectorF3D( float x, float y, float z )
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		#endregion

		#region Properties

		public float X
		{
			get;
			set;
		}

		public float Y
		{
			get;
			set;
		}

		public float Z
		{
			get;
			set;
		}

		#endregion

		#region Static

		/// <summary>
		/// The default value, with all three components zero.
		/// </summary>
		public static readonly VectorF3D Empty = new VectorF3D();

		/// <summary>
		/// The argument is a struct copy, so the caller's vector is left unchanged and the
		/// normalised copy is returned.
		/// </summary>
		public static VectorF3D Normalize( VectorF3D v )
		{
			v.Normalize();

			return v;
		}

		public static VectorF3D Parse( string str )
		{
			// Input must have exactly three ';'-separated parts, for example "1.5; -2; 0".
			string[] parts = str.Split( new char[] { ';' } );

			if ( parts.Length != 3 )
				throw new ArgumentException( "Invalid format: " + str );

			string xs = parts[ 0 ].Trim().Replace( ".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator );
			string ys = parts[ 1 ].Trim().Replace( ".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator );
			string zs = parts[ 2 ].Trim().Replace( ".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator );

			return new VectorF3D { X = ( float )Convert.ToDouble( xs ),
				Y = ( float )Convert.ToDouble( ys ),
				Z = ( float )Convert.ToDouble( zs ) };
		}

		/// <summary>
		/// Standard right-handed cross product, for example (1,0,0) x (0,1,0) gives (0,0,1).
		/// </summary>
		public VectorF3D Cross( VectorF3D b )
		{
			return new VectorF3D( Y * b.Z - Z * b.Y,
				Z * b.X - X * b.Z,
				X * b.Y - Y * b.X );
		}

		public static implicit operator galverex.Matrices.VectorF( VectorF3D v )
		{
			return new galverex.Matrices.VectorF( new[] { v.X, v.Y, v.Z } );
		}

		public static implicit operator Point3F( VectorF3D v )
		{
			return new Point3F( v.X, v.Y, v.Z );
		}

		/// <summary>
		/// Reads indices 0 to 2 of the source vector and ignores any further elements.
		/// </summary>
		public static explicit operator VectorF3D( galverex.Matrices.VectorF v )
		{
			return new VectorF3D( v[ 0 ], v[ 1 ], v[ 2 ] );
		}

		public static explicit operator VectorF2D( VectorF3D v )
		{
			return new VectorF2D( v.X, v.Y );
		}

		public static explicit operator VectorF3D( VectorF2D v )
		{
			return new VectorF3D( v.X, v.Y, 0 );
		}

		public static VectorF3D operator +( VectorF3D v1, VectorF3D v2 )
		{
			return new VectorF3D( v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z );
		}

		public static VectorF3D operator +( VectorF3D v1, float f )
		{
			return new VectorF3D( v1.X + f, v1.Y + f, v1.Z + f );
		}

		/// <summary>
		/// The right operand can be any I3D&lt;float&gt;, not only another VectorF3D.
		/// </summary>
		public static VectorF3D operator -( VectorF3D v1, I3D< float > v2 )
		{
			return new VectorF3D( v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z );
		}

		public static VectorF3D operator -( VectorF3D v1, float f )
		{
			return new VectorF3D( v1.X - f, v1.Y - f, v1.Z - f );
		}

		public static VectorF3D operator -( VectorF3D v1 )
		{
			return new VectorF3D( -v1.X, -v1.Y, -v1.Z );
		}

		/// <summary>
		/// Vector times vector gives the dot product, for example (1,2,3) * (4,5,6) = 4 + 10 + 18 =
		/// 32.
		/// </summary>
		public static float operator *( VectorF3D v1, VectorF3D v2 )
		{
			return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
		}

		public static VectorF3D operator *( VectorF3D v1, float f )
		{
			return new VectorF3D( v1.X * f, v1.Y * f, v1.Z * f );
		}

		public static VectorF3D operator *( float f, VectorF3D v1 )
		{
			return new VectorF3D( v1.X * f, v1.Y * f, v1.Z * f );
		}

		public static VectorF3D operator /( VectorF3D v1, float f )
		{
			return new VectorF3D( v1.X / f, v1.Y / f, v1.Z / f );
		}

		#endregion

		#region Operators

		/// <summary>
		/// Components are compared exactly, with no tolerance, so a vector holding NaN is never
		/// equal to itself.
		/// </summary>
		public static bool operator ==( VectorF3D v1, VectorF3D v2 )
		{
			return v1.X == v2.X && v1.Y == v2.Y && v1.Z == v2.Z;
		}

		public static bool operator !=( VectorF3D v1, VectorF3D v2 )
		{
			return v1.X != v2.X || v1.Y != v2.Y || v1.Z != v2.Z;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() - Y.GetHashCode() ^ Z.GetHashCode();
		}

		public override bool Equals( object obj )
		{
			if ( obj is VectorF3D ) {
				VectorF3D v = ( VectorF3D )obj;

				return v == this;
			}

			return false;
		}

		#endregion

		#region Methods

		public float Abs()
		{
			return ( float )Math.Sqrt( X * X + Y * Y + Z * Z );
		}

		/// <summary>
		/// Divides each component by the length and returns the length from before the division. A
		/// zero vector gives 0/0, so its components become NaN and it returns 0.
		/// </summary>
		public float Normalize()
		{
			float d = this.Abs();

			X /= d;
			Y /= d;
			Z /= d;

			return d;
		}

		#endregion

		#region ToString

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0}; {1}; {2}", X, Y, Z );
		}

		/// <summary>
		/// Applies the numeric format string to each component separately, keeping the same "; "
		/// separator that Parse expects.
		/// </summary>
		public string ToString( string format )
		{
			return string.Format( CultureInfo.InvariantCulture, "{0}; {1}; {2}",
				X.ToString( format, CultureInfo.InvariantCulture ),
				Y.ToString( format, CultureInfo.InvariantCulture ),
				Z.ToString( format, CultureInfo.InvariantCulture ) );
		}

		#endregion
	}
}
