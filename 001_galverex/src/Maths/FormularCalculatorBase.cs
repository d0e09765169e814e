/*
 * Provides the base class of every generated calculator and the check that decides which formulas
 * may be compiled into one. Because the generated class derives from this type, formulas reach the
 * lowercase helpers here and the Math members by their plain names. IsFormular splits a formula
 * with one regex into names, hex and decimal literals, operator characters and whitespace. It
 * accepts the formula only when no character falls outside these and every name is a static
 * non-public member of this class, a public static member of Math, Math itself, or one of the
 * caller's names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace galverex.Maths
{
	/// <summary>
	/// All compiled Calculator classes inherits this type
	/// </summary>
	public abstract class FormularCalculatorBase
	{
		protected const double PI = Math.PI;
		protected const double E = Math.E;
		protected const double INF = double.PositiveInfinity;

		/// <summary>
		/// Shared by all calculators, so every rand and randn call draws from one sequence.
		/// </summary>
		private static readonly Random _rand = new Random();

		/// <summary>
		/// Alternatives are tried left to right; any single character no other alternative takes
		/// lands in the other group and fails the check.
		/// </summary>
		private static readonly Regex _formularToken = new Regex(@"(?<name>[A-Za-z_]\w*)|0[xX][0-9a-fA-F]+[uUlL]*|[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?[dDfFmMuUlL]*|[-+*/%^()<>=!&|?:,.~\s]|(?<other>.)");
		/// <summary>
		/// Built once by reflection, so adding a protected static helper here also makes its name
		/// allowed in formulas.
		/// </summary>
		private static readonly HashSet<string> _formularNames = new HashSet<string>(
			typeof(FormularCalculatorBase).GetMembers(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.Concat(typeof(Math).GetMembers(BindingFlags.Static | BindingFlags.Public)).Select(m => m.Name).Append(nameof(Math)));

		/// <summary>
		/// A formula is compiled into a calculator only if it holds nothing but numbers, operators,
		/// the given names and the functions and constants of this class and of Math, so no other
		/// code can be run through it.
		/// </summary>
		internal static bool IsFormular(string formular, IEnumerable<string> names)
		{
			var known = new HashSet<string>(names);
			// An empty formula has no matches and passes. For "Math.Sqrt(x)" with names {x}, Math,
			// Sqrt and x are known names and '.', '(' and ')' are operator tokens, so it passes.
			return _formularToken.Matches(formular).Cast<Match>().All(m => !m.Groups["other"].Success
				&& (!m.Groups["name"].Success || _formularNames.Contains(m.Value) || known.Contains(m.Value)));
		}

		protected FormularCalculatorBase() { }

		public abstract object Calculate();

		protected static double abs( double x )
		{
			return Math.Abs( x );
		}

		protected static double acos( double x )
		{
			return Math.Acos( x );
		}

		protected static double asin( double x )
		{
			return Math.Asin( x );
		}

		protected static double atan( double x )
		{
			return Math.Atan( x );
		}

		protected static double atan2( double y, double x )
		{
			return Math.Atan2( y, x );
		}

		protected static double ceil( double x )
		{
			return Math.Ceiling( x );
		}

		protected static double cosh( double x )
		{
			return Math.Cosh( x );
		}

		protected static double exp( double x )
		{
			return Math.Exp( x );
		}

		protected static double floor( double x )
		{
			return Math.Floor( x );
		}

		protected static double ln( double x )
		{
			return Math.Log( x );
		}

		protected static double log( double x, double b )
		{
			return Math.Log( x, b );
		}

		protected static double log10( double x )
		{
			return Math.Log10( x );
		}

		protected static double si( double x )
		{
			// Returns sin(x)/x, using its limit 1 at zero instead of dividing by zero.
			return x == 0 ? 1 : Math.Sin( x ) / x;
		}

		protected static double rect( double x )
		{
			// A box of width 2: 1 for x in [-1, 1], otherwise 0.
			return Math.Abs( x ) <= 1 ? 1 : 0;
		}

		protected static double max( double x, params double[] v )
		{
			// x makes at least one argument required; max(3) returns 3, and min works the same
			// way.
			var max = x;
			for( int i = 0, n = v.Length; i < n; i++ ) {
				if( v[ i ] > max ) {
					max = v[ i ];
				}
			}
			return max;
		}

		protected static double min( double x, params double[] v )
		{
			var min = x;
			for( int i = 0, n = v.Length; i < n; i++ ) {
				if( v[ i ] < min ) {
					min = v[ i ];
				}
			}
			return min;
		}

		protected static double fac( double x )
		{
			if( x < 0 ) {
				throw new ArgumentException( "fac: Argument must be greater than zero" );
			}
			// Rounds to the nearest integer first, so fac(4.6) is 5! = 120. Zero and one give 1,
			// and from 171 on the product exceeds the double range and becomes infinity.
			var n = (long)Math.Round( x );
			double prod = 1;
			for( var i = 2L; i <= n; i++ ) {
				prod *= i;
			}
			return prod;
		}

		protected static double rand()
		{
			return _rand.NextDouble();
		}

		protected static double rand( double min, double max )
		{
			// Uniform in [min, max) because NextDouble lies in [0, 1).
			return _rand.NextDouble() * ( max - min ) + min;
		}

		protected static double rand( double max )
		{
			return _rand.NextDouble() * max;
		}

		protected static double randn()
		{
			// Which actually is based on Box–Muller transform as below
			double v1;
			double r;
			// This part picks a random point inside the unit circle
			do {
				// Points are drawn in the square [-1, 1) by [-1, 1); those with r >= 1 fall
				// outside the unit circle and are drawn again.
				v1 = 2.0 * _rand.NextDouble() - 1.0;
				var v2 = 2.0 * _rand.NextDouble() - 1.0;
				r = v1 * v1 + v2 * v2;
			} while( r >= 1.0 );
			// This part is the Box–Muller transform
			return v1 * Math.Sqrt( -2 * Math.Log( r ) / r );
		}

		protected static double pow( double x, double y )
		{
			return Math.Pow( x, y );
		}

		protected static double round( double x )
		{
			return Math.Round( x );
		}

		protected static double sign( double x )
		{
			return Math.Sign( x );
		}

		protected static double sinh( double x )
		{
			return Math.Sinh( x );
		}

		protected static double sqrt( double x )
		{
			return Math.Sqrt( x );
		}

		protected static double tanh( double x )
		{
			return Math.Tanh( x );
		}

		protected static double sin( double x )
		{
			return Math.Sin( x );
		}

		protected static double cos( double x )
		{
			return Math.Cos( x );
		}

		protected static double tan( double x )
		{
			return Math.Tan( x );
		}

		protected static double deg2rad( double x )
		{
			// deg2rad(180) gives PI; rad2deg is its inverse.
			return x / 180.0 * PI;
		}

		protected static double rad2deg( double x )
		{
			return x / PI * 180.0;
		}
	} // class FormularCalculatorBase
}
