/*
 * Turns a formula string, optionally followed by ";" and a bracketed list of variable
 * initialisations, into C# source for a class derived from FormularCalculatorBase. It compiles
 * that source in memory with CSharpCodeProvider and evaluates the formula through an instance of
 * the compiled class. Parse rewrites "^" into pow(...) calls and adds a "d" suffix to numeric
 * literals. Variables become public double fields and added functions become methods of the
 * generated class. Changing the formula, the set of variables or the functions clears the compiled
 * flag, so the next Calculate recompiles; a type converter builds parsers from strings and writes
 * them back via ToString.
 */
namespace galverex.Maths
{
  using System;
  using System.CodeDom.Compiler;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;
  using Microsoft.CSharp;
  using System.Reflection;
  using galverex.TypeConverters;

  /// <summary>
  /// This Class parses a mathematic formular and generates .NET-Code. This 
  /// code is compiled at runtime and can be executed. It allows to give 
  /// the formula user defined variables. These are processed as a double value.
  /// </summary>
  public class SimpleFormularParser
  {
    #region Class Variables

    /// <summary>
    /// "Calculator_" plus a GUID with dashes turned into underscores, so each parser compiles a
    /// distinct type that Compile later looks up under the galverex.Maths namespace.
    /// </summary>
    private readonly string _className;
    /// <summary>
    /// True only while _calculator matches the current formula, variables and functions; Calculate
    /// recompiles whenever it is false.
    /// </summary>
    private bool _bIsCompiled;
    private FormularCalculatorBase _calculator;
    private Type _calculatorType;
    /// <summary>
    /// Keyed by function name; AddFunction uses Dictionary.Add, so adding the same name twice
    /// throws.
    /// </summary>
    private readonly Dictionary<string, UserDefinedFunction> _userfunctions = new Dictionary<string, UserDefinedFunction>();
    /// <summary>
    /// Each entry becomes a public double field of the generated class, with the dictionary value
    /// as its initializer.
    /// </summary>
    private readonly Dictionary<string, double> _var = new Dictionary<string, double>();
    private readonly CSharpCodeProvider _compiler = new CSharpCodeProvider();
    private readonly CompilerParameters _compArgs = new CompilerParameters();
    /// <summary>
    /// Requires one character that is not a letter, digit or underscore before the number, so
    /// digits inside identifiers such as x2 are skipped and a literal at the very start of the text
    /// is not matched.
    /// </summary>
    private readonly static Regex _floatRegEx = new Regex(@"[^a-zA-Z_0-9]([-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)d?");
    private readonly string _header = string.Empty;
    private readonly string _footer = string.Empty;
    /// <summary>
    /// Processed text (powers rewritten, literals suffixed) that becomes the return expression;
    /// _setFormular keeps the string as the caller gave it.
    /// </summary>
    private string _formular = "0";
    private string _setFormular = string.Empty;
    /// <summary>
    /// Referenced by the generated code so it can derive from FormularCalculatorBase.
    /// </summary>
    public static readonly string LibPath = Assembly.GetAssembly(typeof(SimpleFormularParser)).Location;

    #endregion


    /// <summary>
    /// Initialization.
    /// </summary>
    public SimpleFormularParser()
    {
      // class header
      _header += "using System;\n";
      // The generated source is this header, then the fields, the methods, and finally the footer
      // "}}" that closes the class and the namespace.
      _header += "namespace galverex.Maths\n{\n";
      // create unique classname so formulars can better be debugged
      var guid = Guid.NewGuid().ToString();
      string guidC = "Calculator_" + guid.Replace("-", "_");
      _className = guidC;
      _header += "internal class " + _className + " : galverex.Maths.FormularCalculatorBase\n{\n";

      //class footer
      _footer += "}}";

      // compiler options
      _compArgs.GenerateExecutable = false;
      _compArgs.GenerateInMemory = true;
      _compArgs.IncludeDebugInformation = false;

      // add galverex.Core.dll
      _compArgs.ReferencedAssemblies.Add(LibPath);
      _compArgs.ReferencedAssemblies.Add("System.Core.dll");
      _compArgs.ReferencedAssemblies.Add("Microsoft.CSharp.dll");
    }

    public SimpleFormularParser(string formular) : this()
    {
      Formular = formular;
    }

    #region Public Properties

    public string Formular
    {
      set
      {
        // Parse runs first, so if it throws, the getter still returns the previous text.
        Parse(value);
        _setFormular = value;
      }
      get
      { return _setFormular; }
    }

    #endregion

    #region Public Methods

    protected void Parse(string f)
    {
      // Empty pieces are dropped, so "x+1;" counts as a single part; three or more parts throw.
      var fs = f.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      if (fs.Length == 2)
      {
        // Strips brackets of any kind and spaces from both ends, then splits on commas: "[a=2, b]"
        // gives "a=2" and " b".
        var vars = fs[1].Trim(new char[] { '[', ']', '(', ')', '{', '}', ' ' }).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var v in vars)
        {
          // Each initial value is itself a formula, evaluated by a fresh parser that receives the
          // variables defined so far, so "[a=2,b=a*3]" sets a to 2 and b to 6; a name without "="
          // gets 0.
          var vInitial = v.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
          string vName = vInitial[0].Trim();
          double dval = 0;
          if (vInitial.Length > 1)
          {
            var fEval = new SimpleFormularParser(vInitial[1].Trim());
            foreach (var v2 in _var)
            {
              fEval.AddVariable(v2.Key, v2.Value);
            }
            dval = fEval.Calculate();
          }
          // A repeated name only has its value updated, so the last initialisation wins.
          AddVariable(vName, dval);
        }
        _formular = fs[0];
      }
      else if (fs.Length == 1)
      {
        _formular = f;
      }
      else
      {
        throw new ArgumentException("Invalid Format.");
      }
      // Powers are rewritten before suffixing: "x^2+1" becomes "pow(x,2)+1" and then
      // "pow(x,2d)+1d".
      _formular = ReplacePower(_formular);
      _formular = convertNumToDouble(_formular);
      // Covers formulas with no variable list, where no AddVariable call has cleared the flag.
      _bIsCompiled = false;
    }


    /// <summary>
    /// Adds a user defined double variable to the parser.
    /// </summary>
    /// <param name="name">Name of the variable. Case-sensetive.</param>
    /// <param name="initialValue">Initial value. Value can be set later with SetVariable().</param>
    /// <exception cref="ArgumentException">When variable is already defined.</exception>
    public void AddVariable(string name, double initialValue)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        throw new ArgumentException("Variable name is empty");
      }
      // check 1: is it a reserved name?
      if (name == "E" || name == "PI" || name == "INF")
      {
        throw new ArgumentException(name + " is reserved");
      }
      // check 2: is it's first digit a number?
      var firstChar = name[0];
      // A leading digit is rejected explicitly, ahead of the general identifier check.
      if (firstChar >= '0' && firstChar <= '9')
      {
        throw new ArgumentException("Variable must not start with digit");
      }
      // check 3: is it a valid identifier?
      if (_compiler.IsValidIdentifier(name) == false)
      {
        throw new ArgumentException(name + " is not a valid variable name");
      }
      // An existing name behaves like SetVariable and keeps the compiled calculator; only a new
      // field forces recompilation.
      if (_var.ContainsKey(name))
      {
        SetVariable(name, initialValue);
      }
      else
      {
        _var.Add(name, initialValue);
        _bIsCompiled = false;
      }
    }

    public void AddVariable(string name)
    {
      AddVariable(name, 0);
    }

    public void RemoveVariable(string name)
    {
      if (!_var.ContainsKey(name))
      {
        throw new ArgumentException("Variable " + name + " does not exist");
      }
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
    /// paramNames[i] is paired with paramTypes[i], and code is inserted verbatim as the method
    /// body; when useUserDefinedVariables is false the method is emitted as static and so cannot
    /// read the variable fields.
    /// </summary>
    public void AddFunction(string name, Type returnType, Type[] paramTypes, string[] paramNames, bool useUserDefinedVariables, string code)
    {
      if (paramNames.Length != paramTypes.Length) {
        throw new ArgumentException("Count of paramTypes must be the same as count of paramNames!");
      }
      var uf = new UserDefinedFunction() { Code = code, Name=name };
      int len = paramTypes.Length;
      uf.Params = new KeyValuePair<string, Type>[paramTypes.Length];
      for (int i = 0; i < len; i++) {
        uf.Params[i] = new KeyValuePair<string, Type>(paramNames[i], paramTypes[i]);
      }
      uf.ReturnType = returnType;
      uf.UseDefindedParams = useUserDefinedVariables;
      _userfunctions.Add(name, uf);
      _bIsCompiled = false;
    }

    /// <summary>
    /// Set a new value for a variable.
    /// </summary>
    ///<param name="var">Name of variable.</param>
    ///<param name="value">New Value of variable.</param>
    ///<exception cref="ArgumentException">When variable cannot be found.</exception>
    public void SetVariable(string var, double value)
    {
      // While compiled, the value is also written into the generated field by reflection, so
      // Calculate sees it without recompiling; otherwise the next Compile bakes it in as the field
      // initializer.
      if (!_var.ContainsKey(var))
      {
        throw new ArgumentException("Variable " + var + " does not exist");
      }
      _var[var] = value;
      if (_bIsCompiled)
      {
        _calculatorType.GetField(var).SetValue(_calculator, value);
      }
    }

    /// <summary>
    /// Returns the value of a variable.
    /// </summary>
    ///<param name="var">Name of variable.</param>
    /// <exception cref="ArgumentException">When variable cannot be found.</exception>
    public double GetVariable(string var)
    {
      if (!_var.ContainsKey(var))
      {
        throw new ArgumentException("Variable " + var + " does not exist");
      }
      return _var[var];
    }

    /// <summary>
    /// Calculate the result of the formula.
    /// </summary>
    /// <exception cref="Exception">When any error is detected in the formula string.</exception>
    public double Calculate()
    {
      if (_bIsCompiled == false)
      {
        if (!Compile())
        {
          // The compiler's error list is not passed on; any failure surfaces as this generic
          // exception.
          throw new Exception("Syntax Error in formular.");
        }
      }
      // The generated Calculate returns dynamic, so its result is converted to double here.
      return Convert.ToDouble(_calculator.Calculate());
    }

    public IEnumerable<string> Variables => _var.Keys;

    /// <summary>
    /// Compile the code to calculator (DLL Image). Called when Calculate() is called.
    /// </summary>
    public bool Compile()
    {
      // FormularCalculatorBase.IsFormular receives all variable and function names; a false result
      // ends compilation before any source is generated.
      if (!FormularCalculatorBase.IsFormular(_formular, _var.Keys.Concat(_userfunctions.Keys)))
        return false;
      string vars = string.Empty;
      foreach (var h in _var)
      {
        string ds;
        // Infinity and NaN have no numeric literal, so they are emitted as double constants.
        if (double.IsNegativeInfinity(h.Value))
          ds = "double.NegativeInfinity";
        else if(double.IsPositiveInfinity(h.Value))
          ds = "double.PositiveInfinity";
        else if(double.IsNaN(h.Value))
          ds = "double.NaN";
        else
        {
          // The culture's decimal separator is swapped for ".", so a value shown as "1,5" under a
          // comma culture is emitted as "1.5d".
          ds = (h.Value.ToString() + "d").Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
        }
        vars += "public double " + h.Key + " = " + ds + ";\n";
      }

      var methods = string.Empty;
      // the calc method
      methods += "public override dynamic Calculate(){\n";
      methods += "return " + _formular + ";}\n";

      StringBuilder builder = new StringBuilder();
      foreach (var f in _userfunctions)
      {
        builder.Append(f.Value.ToString());
        builder.Append("\n");
      }

      // For formula "x+1d" with x=2, the class body contains "public double x = 2d;" and "public
      // override dynamic Calculate(){ return x+1d;}", followed by any function methods.
      var formularCode = _header + vars + methods + builder.ToString() + _footer;

      var r = _compiler.CompileAssemblyFromSource(_compArgs, formularCode);
      if (r.Errors.HasErrors)
      {
        return false;
      }
      var asm = r.CompiledAssembly;
      // The single instance created here is kept, so SetVariable and Calculate act on the same
      // object until the next compilation.
      _calculatorType = asm.GetType("galverex.Maths." + _className);
      var ctor = _calculatorType.GetConstructor(new Type[] { });
      _calculator = (FormularCalculatorBase)ctor.Invoke(null);
      _bIsCompiled = true;
      return true;
    }

    /// <summary>
    /// Produces the "formula;[name=value,...]" form that Parse accepts, using the processed formula
    /// text; x=2 and y=0 give "...;[x=2,y]", since names without "=" parse as 0.
    /// </summary>
    public override string ToString()
    {
      string formulatext = _formular;
      if (_var.Count > 0)
      {
        formulatext += ";[";
        foreach (var v in _var)
        {
          if (v.Value != 0)
          {
            string dval = v.Value.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            formulatext += v.Key + "=" + dval + ",";
          }
          else
          {
            formulatext += v.Key + ",";
          }
        }
        // Drops the trailing comma left by the last variable.
        formulatext = formulatext.Substring(0, formulatext.Length - 1);
        formulatext += "]";
      }
      return formulatext;
    }
    #endregion

    #region Static Methods

    /// <summary>
    /// Rewrites the first "^" as pow(base,exponent) and recurses until no "^" remains, so chains
    /// resolve left to right: "a^b^c" becomes "pow(a,b)^c" and then "pow(pow(a,b),c)".
    /// </summary>
    protected static string ReplacePower(string f)
    {
      // check for '^'
      int posPower = f.IndexOf('^');
      if (posPower < 0)
      {
        return f;
      }
      string delimiters = "+-*/^|&~%,";
      // baseText = everything before '^' 
      string baseText = f.Substring(0, posPower);
      // exponentText = everything behind '^'
      string exponentText = f.Substring(posPower + 1);
      int exponentLength = exponentText.Length;
      int baseLength = baseText.Length;
      // startpos
      int startpos = 0;
      // endpos
      int endpos = 0;
      string basePart = string.Empty;
      string exponentPart = string.Empty;
      int braceCount = 0;
      bool reachedEnd = true;
      // Stops at the first delimiter outside parentheses or at a ")" closing an enclosing group; a
      // "-" right after "^" is kept as a sign, so "2^-3+1" becomes "pow(2,-3)+1".
      for (int i = 0; i < exponentLength; i++)
      {
        var c = exponentText[i];
        if (c == '(') braceCount++;
        else if (c == ')') braceCount--;
        if ((delimiters.Contains(c.ToString()) && braceCount == 0 && !(i == 0 && c == '-')) || braceCount < 0)
        {
          exponentPart = exponentText.Substring(0, i);
          // Index in f of the exponent's last character, because exponentText starts at
          // posPower+1; the rebuild therefore resumes at endpos+1.
          endpos = posPower + i;
          reachedEnd = false;
          break;
        }
      }
      if (reachedEnd)
      {
        exponentPart = exponentText;
        endpos = posPower + exponentLength;
      }
      braceCount = 0;
      reachedEnd = true;
      // Mirrors the exponent scan from right to left, with ")" counting as opening; "-x^2" yields
      // base "x" and "-pow(x,2)", and "f(y^2)" yields "f(pow(y,2))".
      for (int j = baseLength - 1; j >= 0; j--)
      {
        var c = baseText[j];
        if (c == ')') braceCount++;
        else if (c == '(') braceCount--;
        if ((delimiters.Contains(c.ToString()) && braceCount == 0) || braceCount < 0)
        {
          basePart = baseText.Substring(j + 1);
          // startpos is position of '^' - basePart.Length
          startpos = posPower - baseLength + j + 1;
          reachedEnd = false;
          break;
        }
      }
      if (reachedEnd)
      {
        basePart = baseText;
        startpos = 0;
      }
      string q = "pow(" + basePart + "," + exponentPart + ")";
      return ReplacePower(f.Substring(0, startpos) + q + f.Substring(endpos + 1));
    }

    /// <summary>
    /// Makes literals double so that, for example, "(1/2)" becomes "(1d/2d)" and evaluates to 0.5
    /// instead of integer division's 0.
    /// </summary>
    protected static string convertNumToDouble(string f)
    {
      var part = _floatRegEx.Replace(f, m => {
        // The match includes the preceding character, which stays unchanged because only "d" is
        // appended at the end.
        return m.Value.EndsWith("d") ? m.Value : m.Value + "d";
      });
      return part;
    }

    #endregion
  }

  /// <summary>
  /// Emitted by ToString as a private method of the generated class, static unless
  /// UseDefindedParams is set; types are written with Type.ToString, for example System.Double.
  /// </summary>
  internal struct UserDefinedFunction
  {
    public string Name;
    public KeyValuePair<string, Type>[] Params;
    public Type ReturnType;
    public bool UseDefindedParams;
    public string Code;

    public override string ToString()
    {
      var builder = new StringBuilder();
      builder.Append("private ");
      if (UseDefindedParams == false)
      {
        builder.Append("static ");
      }
      builder.Append(ReturnType.ToString());
      builder.Append(" ");
      builder.Append(Name);
      builder.Append("(");
      foreach (var p in Params)
      {
        builder.Append(p.Value.ToString());
        builder.Append(" ");
        builder.Append(p.Key);
        builder.Append(",");
      }
      // The trailing comma exists only when at least one parameter was written.
      if (Params.Length > 0)
        builder.Remove(builder.Length - 1, 1);
      builder.Append(")\n{");
      builder.Append(Code);
      builder.Append("}");
      return builder.ToString();
    }
  }

  /// <summary>
  /// ConvertFromString trims and parses, letting Parse exceptions propagate; ConvertToString
  /// accepts only SimpleFormularParser and throws for anything else.
  /// </summary>
  public class SimpleFormularTypeConverter : TypeConverter
  {
    public SimpleFormularTypeConverter()
            : base(typeof(SimpleFormularParser), TypeConverter.NamingConvention.Name)
    {

    }

    public override string TypeName
    {
      get { return "Formular"; }
    }

    public override object ConvertFromString(string value)
    {
      return new SimpleFormularParser(value.Trim());
    }

    public override string ConvertToString(object obj)
    {
      if (obj is SimpleFormularParser)
      {
        return obj.ToString();
      }
      throw new ArgumentException("SimpleFormularParser expected");
    }
  }

}
