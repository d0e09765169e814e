/*
 * Turns a formula string into a compiled calculator and evaluates it. Setting Expression rewrites
 * each ^ into a pow call and marks the parser as uncompiled, while the indexer stores named
 * variables. Execute compiles on demand: Compile checks the text with
 * FormularCalculatorBase.IsFormular, emits a class deriving from FormularCalculatorBase with one
 * dynamic field per variable and a Calculate method returning the expression, compiles it in
 * memory and copies the variable values into a new instance. Changing an existing variable
 * afterwards writes straight into that live instance, while a new variable or a new expression
 * makes the next Execute recompile.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace galverex.Maths
{
	/// <summary>
	/// Calculates a mathematical formular.  It also supports variables like in a lisp script.
	/// </summary>
	public sealed class ExpressionParser
	{
		private static readonly Regex _floatRegEx = new Regex(@"\b([-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)d?");
		private string _expression = "0";
		private readonly string _header;
		private readonly string _footer;
		/// <summary>
		/// Unique per parser because it comes from a new Guid, with dashes turned into underscores
		/// so it is a valid identifier; Compile looks the generated type up by this name.
		/// </summary>
		private readonly string _className;
		private readonly Dictionary<string, object> _var = new Dictionary<string, object>();
		private readonly CSharpCodeProvider _compiler;

		private static readonly Dictionary<string, string> _options = new Dictionary<string, string>
		{
			{ "CompilerVersion", "v4.0" }
		};
		/// <summary>
		/// Every compilation references this assembly so the generated class can derive from
		/// FormularCalculatorBase.
		/// </summary>
		public static readonly string LibPath = typeof(ExpressionParser).Assembly.Location;
		
		private readonly CompilerParameters _compArgs;
		
		/// <summary>
		/// False until Compile succeeds; Parse and adding a new variable set it back to false,
		/// which makes Execute recompile.
		/// </summary>
		private bool _bIsCompiled;
		private FormularCalculatorBase _calculator;
		private Type _calculatorType;

		public ExpressionParser()
		{
			_compiler = new CSharpCodeProvider( _options );
			var guid = Guid.NewGuid();
			_className = "Calculator_" + guid.ToString().Replace( '-', '_' );

			_header = "using System;\n" +
						"namespace galverex.Maths\n" +
						"{\n" +
						"internal class " + _className + " : galverex.Maths.FormularCalculatorBase\n" +
						"{\n";
			// Closes the generated class and then the namespace opened in _header.
			_footer = "}}";

			_compArgs = new CompilerParameters {
				GenerateExecutable = false,
				GenerateInMemory = true,
				IncludeDebugInformation = false
			};
			_compArgs.ReferencedAssemblies.Add( LibPath );
			_compArgs.ReferencedAssemblies.Add( "System.dll" );
			_compArgs.ReferencedAssemblies.Add( "System.Data.dll" );
			_compArgs.ReferencedAssemblies.Add( "System.Core.dll" );
			_compArgs.ReferencedAssemblies.Add( "Microsoft.CSharp.dll" );
		}

		public ExpressionParser( string expression ) : this()
		{
			Expression = expression;
		}


		/// <summary>
		/// Replaces each ^-operator and its operands with a pow call
		/// </summary>
		/// <param name="f">Expression</param>
		/// <returns></returns>
		private static string ReplacePower( string f )
		{
			// Handles one ^ per call and recurses until none is left. For "2*a^3+1" the right scan
			// stops at '+', giving r = "3" and ro = 4, the index of the operand's last character;
			// the left scan stops at '*', giving l = "a" and lo = 2; "2*" + "pow(a,3)" + "+1"
			// gives "2*pow(a,3)+1".
			var powerIndex = f.IndexOf( '^' );
			if( powerIndex < 0 ) {
				return f;
			}

			const string delims = "+-*/^|&~%,";

			var left = f.Substring( 0, powerIndex );
			var right = f.Substring( powerIndex + 1 );
			var lenRight = right.Length;
			var lenLeft = left.Length;
			var lo = 0;
			var ro = 0;

			var l = string.Empty;
			var r = string.Empty;
			var k = 0;
			var reachedEnd = true;

			for( var i = 0; i < lenRight; i++ ) {
				var c = right[ i ];
				if( c == '(' ) {
					k++;
				} else if( c == ')' ) {
					k--;
				}
				// k counts open parentheses so delimiters inside them are skipped, and k < 0 means
				// the closing parenthesis of an enclosing group ends the operand. Requiring i > 0
				// lets a leading sign belong to the exponent, as in 2^-3. Since ^ is itself a
				// delimiter, a^b^c first becomes pow(a,b)^c and then pow(pow(a,b),c).
				if( delims.Contains( c.ToString() ) && k == 0 && i > 0 || k < 0 ) {
					r = right.Substring( 0, i );
					ro = powerIndex + i;
					reachedEnd = false;
					break;
				}
			}

			// No delimiter was found, so the exponent runs to the end; ro is then the last index
			// and f.Substring(ro + 1) is empty.
			if( reachedEnd ) {
				r = right;
				ro = powerIndex + lenRight;
			}

			k = 0;
			reachedEnd = true;
			// Mirrors the right scan, walking backwards and treating ')' as the opening bracket.
			for( var i = lenLeft - 1; i >= 0; i-- ) {
				var c = left[ i ];
				if( c == ')' ) {
					k++;
				} else if( c == '(' ) {
					k--;
				}
				if( delims.Contains( c.ToString() ) && k == 0 || k < 0 ) {
					l = left.Substring( i + 1 );
					lo = powerIndex - lenLeft + i + 1;
					reachedEnd = false;
					break;
				}
			}

			if( reachedEnd ) {
				l = left;
				lo = 0;
			}

			var s = "pow(" + l + "," + r + ")";

			return ReplacePower( f.Substring( 0, lo ) + s + f.Substring( ro + 1 ) );
		}

		private static string ConvertNumToDouble( string f )
		{
			return f;
		}

		/// <summary>
		/// Formular to be calculated
		/// </summary>
		public string Expression {
			set {
				Parse( value );
			}
			get {
				return _expression;
			}
		}

		private void Parse( string f )
		{
			_expression = ReplacePower( f );
			_expression = ConvertNumToDouble( _expression );
			_bIsCompiled = false;
		}

		public object this[ string name ] {
			get {
				if( !_var.ContainsKey( name ) ) {
					throw new ArgumentException( "Variable " + name + " does not exist" );
				}
				return _var[ name ];
			}
			set {
				if( string.IsNullOrWhiteSpace( name ) ) {
					throw new ArgumentException( "Variable name is empty" );
				}
				// These names would clash with the constants that FormularCalculatorBase gives the
				// generated class.
				if( name == "E" || name == "PI" || name == "INF" ) {
					throw new ArgumentException( name + " is reserved" );
				}
				if( name[ 0 ] >= '0' && name[ 0 ] <= '9' ) {
					throw new ArgumentException( "Variable must not start with digit" );
				}
				if( !_compiler.IsValidIdentifier( name ) ) {
					throw new ArgumentException( name + " is not a valid variable name" );
				}
				if( _var.ContainsKey( name ) ) {
					_var[ name ] = value;

					// An existing name already has a field in the compiled class, so its value is
					// set on the live instance by reflection instead of recompiling.
					if( _bIsCompiled ) {
						dynamic calc = _calculator;
						dynamic type = _calculatorType;
						dynamic field = type.GetField( name );
						field.SetValue( calc, value );
					}
				} else {
					dynamic vars = _var;
					vars.Add( name, value );
					// A new name needs a new field, so the class has to be generated again.
					_bIsCompiled = false;
				}
			}
		}

		/// <summary>
		/// Using a compiled type to increase execution speed
		/// </summary>
		/// <returns></returns>
		public object Execute()
		{
			if( !_bIsCompiled ) {
				if( !Compile() ) {
					throw new Exception( "Syntax Error in formular." );
				}
			}
			return _calculator.Calculate();
		}

		/// <summary>
		/// Returns a string array containing all variable names
		/// </summary>
		public IEnumerable<string> Variables => _var.Keys;

		/// <summary>
		/// Builds code for this expression.
		/// </summary>
		/// <returns></returns>
		public bool Compile()
		{
			// Rejected text is never handed to the compiler; Execute turns this false into an
			// exception.
			if( !FormularCalculatorBase.IsFormular( _expression, _var.Keys ) ) {
				return false;
			}
			var variables = string.Empty;
			foreach( var pair in _var ) {
				// The fields are dynamic so values of any type set through the indexer can take
				// part in the expression.
				variables += "public dynamic " + pair.Key + ";\n";
			}

			// Calculate function
			var calculate = string.Empty;
			calculate += "public override dynamic Calculate()\n{\n";
			calculate += "\treturn " + _expression + ";\n}\n";

			// Complete code
			var code = _header + variables + calculate + _footer;

			var result = _compiler.CompileAssemblyFromSource( _compArgs, code );
			if( result.Errors.HasErrors ) {
				return false;
			} // if
			var assembly = result.CompiledAssembly;    // Loads dll/exe or temp files
			var name = "galverex.Maths." + _className;
			_calculatorType = assembly.GetType( name );
			// The emitted class declares no constructor, so the default parameterless one is found
			// here.
			var constructor = _calculatorType.GetConstructor( new Type[] { } );
			_calculator = (FormularCalculatorBase)constructor.Invoke( null );
			dynamic calc = _calculator;
			dynamic type = _calculatorType;
			// Fields start out null in the new instance, so the current variable values are copied
			// in before it is marked compiled.
			foreach( var pair in _var ) {
				dynamic field = type.GetField( pair.Key );
				field.SetValue( calc, pair.Value );
			}

			_bIsCompiled = true;
			return true;
		}

		public override string ToString()
		{
			var str = _expression;
			// For "x*2" with x = 1.5 and y = 0 the result is "x*2;[x=1.5,y]": zero values are
			// written as the bare name, the culture's decimal separator becomes '.', and the
			// trailing comma is cut off.
			if( _var.Count > 0 ) {
				str += ";[";
				foreach( var pair in _var ) {
					dynamic val = pair.Value;
					if( val != 0 ) {
						dynamic d = val.ToString().Replace( CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "." );
						str += pair.Key + "=" + d + ",";
					} else {
						str += pair.Key + ",";
					}
				} //for var
				str = str.Substring( 0, str.Length - 1 );
				str += "]";
			} // if var
			return str;
		}
	}
}
