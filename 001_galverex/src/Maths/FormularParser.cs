/*
 * Turns a formula string into a compiled calculator and evaluates it. Parse splits off optional
 * variable initialisers, rewrites every '^' into a pow call and suffixes number literals with 'd'.
 * Compile then wraps the formula and any user functions in generated C# source for a class
 * deriving from FormularCalculatorBase, compiles it in memory and creates an instance. Variables
 * live in a dictionary and become public dynamic fields of that class. The _bIsCompiled flag makes
 * Calculate recompile lazily after the formula, the variable set or the functions change, while
 * SetVariable pushes new values into the live instance by reflection.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace galverex.Maths
{
	public class FormularParser
    {

        /// <summary>
        /// Cleared by Parse, by adding a new variable, by removing variables and by AddFunction,
        /// and set only at the end of a successful Compile.
        /// </summary>
        private bool _bIsCompiled = false;

        /// <summary>
        /// Keyed by function name, so adding a second function with the same name throws from
        /// Dictionary.Add.
        /// </summary>
        private readonly Dictionary<string, UserDefinedFunction> _userfunctions = new Dictionary<string, UserDefinedFunction>();

        /// <summary>
        /// Each key is emitted as a field of the generated class, so only names that pass the
        /// AddVariable checks get in.
        /// </summary>
        private readonly Dictionary<string, dynamic> _var = new Dictionary<string, dynamic>();

        private Microsoft.CSharp.CSharpCodeProvider _compiler;
        private static readonly Dictionary<string, string> _options = new Dictionary<string, string> { { "CompilerVersion", "v4.0" } };
        /// <summary>
        /// Holds the rewritten formula (pow calls, 'd' suffixes), not the text that was assigned.
        /// </summary>
        private string _formular = "0";

        /// <summary>
        /// Instance and type of the last successfully compiled class, used for reflection writes to
        /// its fields.
        /// </summary>
        private FormularCalculatorBase _calculator;
        private Type _calculatorType;

        private string _header = string.Empty;
        private string _footer = string.Empty;

        /// <summary>
        /// Matches decimal literals with optional sign, fraction and exponent, plus an optional
        /// trailing 'd', so already suffixed numbers can be recognised.
        /// </summary>
        private static readonly Regex _floatRegEx = new Regex(@"\b([-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)d?");
        // ReSharper disable once InconsistentNaming
        public static readonly string LibPath = Assembly.GetAssembly(typeof(SimpleFormularParser)).Location;
        // ReSharper disable once InconsistentNaming
        private CompilerParameters _compArgs = new CompilerParameters();
        /// <summary>
        /// Built per instance from a GUID, so each parser compiles to its own distinct class name.
        /// </summary>
        private string _className = string.Empty;

        public FormularParser()
        {
            _compiler = new CSharpCodeProvider(_options);
            _header += "using System;\n";
            _header += "namespace galverex.Maths\n{\n";
            var guid = Guid.NewGuid();
            // Dashes are not allowed in C# identifiers, so they become underscores.
            _className = "Calculator_" + guid.ToString().Replace("-", "_");
            _header += "internal class " + _className + " : galverex.Maths.FormularCalculatorBase\n{\n";
            _footer += "}}";
            _compArgs.GenerateExecutable = false;
            _compArgs.GenerateInMemory = true;
            _compArgs.IncludeDebugInformation = false;
            // This assembly is referenced so the generated source can resolve galverex.Maths
            // types; Microsoft.CSharp.dll supplies the runtime binder that the dynamic fields
            // need.
            _compArgs.ReferencedAssemblies.Add(LibPath);
            _compArgs.ReferencedAssemblies.Add("System.Core.dll");
            _compArgs.ReferencedAssemblies.Add("Microsoft.CSharp.dll");
        }

        public FormularParser(string formular) : this()
        {
            Formular = formular;
        }

        public string Formular
        {
            get { return _formular; }
            // The setter goes through Parse, so the getter returns the rewritten formula rather
            // than the assigned string.
            set { Parse(value); }
        }

        /// <summary>
        /// Rewrites the first '^' into pow(base,exponent) and recurses until no '^' remains.
        /// Example "a+b^2*c": the right scan stops at '*' giving exponent "2", the left scan stops
        /// at '+' giving base "b", and the result is "a+pow(b,2)*c".
        /// </summary>
        protected static string ReplacePower(string f)
        {
            var powerIndex = f.IndexOf('^');
            if (powerIndex < 0)
            {
                return f;
            }

            var operators = "+-*/^|&~%,";
            var leftTree = f.Substring(0, powerIndex);
            var rightTree = f.Substring(powerIndex + 1);

            var rightLength = rightTree.Length;
            var leftLength = leftTree.Length;

            var startBase = 0;
            var endBase = 0;
            var baseString = string.Empty;
            var powerString = string.Empty;

            int nk = 0;
            bool reachedEnd = true;
            for (int i = 0; i < rightLength; i++)
            {
                var k = rightTree[i];
                if (k == '(') nk++;
                else if (k == ')') nk--;
                // A '-' directly after '^' belongs to the exponent, as in "2^-1"; a negative depth
                // means a ')' closed an enclosing group, which also ends the exponent.
                if ((operators.Contains(k.ToString()) && nk == 0 && !(i == 0 && k == '-'))
                    || nk < 0)
                {
                    powerString = rightTree.Substring(0, i);
                    endBase = powerIndex + i;
                    reachedEnd = false;
                    break;
                }
            }
            if (reachedEnd)
            {
                powerString = rightTree;
                // The exponent runs to the end, so endBase is the last index and the later
                // Substring(endBase + 1) yields an empty string.
                endBase = powerIndex + rightLength;
            }


            nk = 0;
            reachedEnd = true;
            for (int i = leftLength - 1; i >= 0; i--)
            {
                var k = leftTree[i];
                if (k == ')') nk++;
                else if (k == '(') nk--;

                // Unlike the right scan, any top-level '-' ends the base here.
                if ((operators.Contains(k.ToString()) && nk == 0)
                    || nk < 0)
                {
                    baseString = leftTree.Substring(i + 1);
                    startBase = powerIndex - leftLength + i + 1;
                    reachedEnd = false;
                    break;
                }
            }
            if (reachedEnd)
            {
                baseString = leftTree;
                startBase = 0;
            }



            var pow = @"pow(" + baseString + "," + powerString + ")";

            // Weiterparsen //

            return ReplacePower(f.Substring(0, startBase) + pow + f.Substring(endBase + 1));
        }

        /// <summary>
        /// Suffixing literals with 'd' makes C# treat them as double, so "1/2" becomes "1d/2d" and
        /// evaluates to 0.5 instead of integer 0.
        /// </summary>
        protected static string ConvertNumToDouble(string f)
        {
            return _floatRegEx.Replace(f, m => m.Value.EndsWith("d") ? m.Value : m.Value + "d");
        }

        /// <summary>
        /// Accepts "formula" or "formula;[name=expr,...]"; no parts or more than two parts after
        /// splitting on ';' throws.
        /// </summary>
        protected void Parse(string f)
        {
            var temp = f.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (temp.Length == 2)
            {
                var parts = temp[1].Trim(new[] { '[', ']', '(', ')', '{', '}', ' '}).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var part in parts)
                {
                    var initial = part.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    var name = initial[0].Trim();
                    double initialValue = 0;
                    if (initial.Length > 1)
                    {
                        // Each initialiser is evaluated by a separate parser seeded with the
                        // variables added so far, so later entries can use earlier ones:
                        // "x*y;[x=2,y=x+1]" gives x=2 and y=3.
                        var parser = new FormularParser(initial[1].Trim());
                        foreach (var p in _var)
                        {
                            parser.AddVariable(p.Key, p.Value);
                        }
                        initialValue = (parser.Calculate());
                    }

                    // A name without '=' starts at 0; an existing name only has its value updated.
                    AddVariable(name, initialValue);
                }
                _formular = temp[0];
            }
            else if (temp.Length == 1)
            {
                _formular = f;
            }
            else
            {
                throw new ArgumentException("Invalid Format.");
            }

            _formular = ReplacePower(_formular);
            _formular = ConvertNumToDouble(_formular);

            _bIsCompiled = false;
        }

        /// <summary>
        /// An existing name is routed to SetVariable, so re-adding a variable updates its value
        /// without forcing a recompile.
        /// </summary>
        public void AddVariable(string name, dynamic initialValue)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Variable name is empty");
            if (name == "E" || name == "PI" || name == "INF") throw new ArgumentException(name + " is reserved");
            if (name[0] >= '0' && name[0] <= '9')
                throw new ArgumentException("Variable must not start with digit");
            // The name is emitted verbatim as a field declaration, so it must be a legal C#
            // identifier.
            if (!_compiler.IsValidIdentifier(name)) throw new ArgumentException(name + " is not a valid variable name");
            if (_var.ContainsKey(name))
            {
                SetVariable(name, initialValue);
                return;
            }

            _var.Add(name, initialValue);
            _bIsCompiled = false;
        }

        public void AddVariable(string name)
        {
            AddVariable(name, 0);
        }

        public void RemoveVariable(string name)
        {
            if (!_var.ContainsKey(name)) throw new ArgumentException("Variable " + name + " does not exist");

            _var.Remove(name);
            _bIsCompiled = false;
        }

        public void RemoveAllVariables()
        {
            _var.Clear();
            _bIsCompiled = false;
        }

        public bool ContainsVariable(string name)
        {
            return _var.ContainsKey(name);
        }

        /// <summary>
        /// The function is stored and written into the generated class through
        /// UserDefinedFunction.ToString on the next Compile.
        /// </summary>
        public void AddFunction(string name, Type returnType, Type[] paramTypes, string[] paramNames, bool useUserDefinedVariables, string code)
        {
            if (paramNames.Length != paramTypes.Length)
            {
                throw new ArgumentException("Count of paramTypes must be the same as count of paramNames!");
            }


            var uFunc = new UserDefinedFunction
            {
                Code = code,
                Name = name,
            };

            var n = paramTypes.Length;
            uFunc.Params = new KeyValuePair<string, Type>[paramTypes.Length];
            for (var i = 0; i < n; i++)
            {
                uFunc.Params[i] = new KeyValuePair<string, Type>(paramNames[i], paramTypes[i]);
            }

            uFunc.ReturnType = returnType;
            uFunc.UseDefindedParams = useUserDefinedVariables;

            _userfunctions.Add(name, uFunc);

            _bIsCompiled = false;
        }

        public void SetVariable(string var, dynamic value)
        {
            if (!_var.ContainsKey(var)) throw new ArgumentException("Variable " + var + " does not exist");

            _var[var] = value;
            // After compilation the value is also written into the live instance's field, so
            // changing a value needs no recompile.
            if (_bIsCompiled)
            {
                _calculatorType.GetField(var).SetValue(_calculator, value);
            }
        }

        public double GetVariable(string var)
        {
            if (!_var.ContainsKey(var)) throw new ArgumentException("Variable " + var + " does not exist");
            // The stored dynamic value is converted to double on return.
            return _var[var];
        }

        public dynamic Calculate()
        {
            if (!_bIsCompiled)
            {
                // Compiles lazily, and a false result from Compile is reported as an exception.
                if (!Compile())
                    throw new Exception("Syntax Error in formular.");
            }

            return _calculator.Calculate();
        }

        public IEnumerable<string> Variables
        {
            get { return _var.Keys; }
        }

        /// <summary>
        /// Returns false without compiling when IsFormular rejects the formula for the known
        /// variable and function names, and false on compiler errors; either way the flag stays
        /// false.
        /// </summary>
        public bool Compile()
        {
            if (!FormularCalculatorBase.IsFormular(_formular, _var.Keys.Concat(_userfunctions.Keys)))
                return false;
            var decl = string.Empty;
            _var
                .ToList()
                .ForEach(item => { decl += "public dynamic " + item.Key + ";\n"; });
            var logic = string.Empty;
            logic += "public override dynamic Calculate(){\n";
            logic += "return " + _formular + ";}\n";

            var userFunStr = new StringBuilder();
            foreach (var func in _userfunctions)
            {
                userFunStr.Append(func.Value.ToString());
                userFunStr.Append("\n");
            }

            // Produces: using, namespace, class header, fields, the Calculate override, the user
            // functions, then the closing braces.
            var prog = _header + decl + logic + userFunStr + _footer;

            var res = _compiler.CompileAssemblyFromSource(_compArgs, prog);
            if (res.Errors.HasErrors)
            {
                return false;
            }

            var ass = res.CompiledAssembly;
            // The name must match the namespace and class name written into _header.
            _calculatorType = ass.GetType("galverex.Maths." + _className);
            var constr = _calculatorType.GetConstructor(new Type[] { });
            _calculator = (FormularCalculatorBase)constr.Invoke(null);
            // The fields of a new instance hold no values yet, so the current values are copied
            // in.
            _var.ToList().ForEach(item =>
            {
                _calculatorType.GetField(item.Key).SetValue(_calculator, item.Value);
            });

            _bIsCompiled = true;

            return true;
        }

        /// <summary>
        /// Writes the rewritten formula back in Parse's input format: x=2.5 and y=0 give
        /// "...;[x=2.5,y]", since zero values are written as the bare name, which Parse reads back
        /// as 0.
        /// </summary>
        public override string ToString()
        {
            var formular = _formular;

            if (_var.Count > 0)
            {
                formular += ";[";
                foreach (var var in _var)
                {
                    if (var.Value != 0)
                    {
                        // The culture's decimal separator is swapped for '.' so the value parses
                        // back as a C# literal.
                        var val = var.Value.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
                        formular += var.Key + "=" + val + ",";
                    }
                    else
                    {
                        formular += var.Key + ",";
                    }
                }

                // Drops the trailing comma left by the last entry.
                formular = formular.Substring(0, formular.Length - 1);

                formular += "]";
            }

            return formular;
        }
    }
}
