/*
 * Converts RangeMinMax values, which hold a Max and a Min bound, to and from text, and rebuilds
 * them from separate property values. The ObjectConverter classes create a range from a dictionary
 * keyed Max and Min. The TypeConverter classes write "Max=a Min=b" and read it back. The double,
 * float and int versions pick out each bound with regular expressions built once per type. The
 * IUnit version splits the text into tokens and lets each unit parse its own value.
 */
using galverex.Serialization.ParameterNodes;
using galverex.TypeConverters;
using galverex.Units;
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using TypeConverter = galverex.TypeConverters.TypeConverter;

namespace galverex.Geometry
{
    /// <summary>
    /// Rebuilds a double range from its Max and Min property values; each is unboxed as double, so
    /// a value boxed as another type throws.
    /// </summary>
    public class RangeMinMaxObjectConverterDouble : ExpandableTypeConverter<RangeMinMaxTypeConverterDouble>
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return new RangeMinMax<double>()
            {
                Max = (double)propertyValues["Max"],
                Min = (double)propertyValues["Min"]
            };
        }
    }

    /// <summary>
    /// Same as the double version, but unboxes the values as float.
    /// </summary>
    public class RangeMinMaxObjectConverterFloat : ExpandableTypeConverter<RangeMinMaxTypeConverterFloat>
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return new RangeMinMax<float>()
            {
                Max = (float)propertyValues["Max"],
                Min = (float)propertyValues["Min"]
            };
        }
    }

    /// <summary>
    /// Same as the double version, but unboxes the values as int.
    /// </summary>
    public class RangeMinMaxObjectConverterInt : ExpandableTypeConverter<RangeMinMaxTypeConverterInt>
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return new RangeMinMax<int>()
            {
                Max = (int)propertyValues["Max"],
                Min = (int)propertyValues["Min"]
            };
        }
    }

    /// <summary>
    /// Same pattern for unit ranges, where the values are cast to the unit type T.
    /// </summary>
    public class RangeMinMaxObjectConverter<T> : ExpandableTypeConverter<RangeMinMaxTypeConverter<T>> where T:IUnit,new()
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return new RangeMinMax<T>()
            {
                Max = (T)propertyValues["Max"],
                Min = (T)propertyValues["Min"]
            };
        }
    }

    public class RangeMinMaxTypeConverterDouble : TypeConverter
    {
        /// <summary>
        /// Matches an optionally signed decimal number with an optional fraction and exponent, such
        /// as -1.5e3 or .5.
        /// </summary>
        const string _floatRegExp = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";

        /// <summary>
        /// Index 0 finds max and index 1 finds min, matching the vals order passed to the (max,
        /// min) constructor. The \b prevents a match inside a longer word such as xmax.
        /// </summary>
        static readonly string[] _minMaxStr =
        {
            @"\bmax",
            @"\bmin"
        };

        static Regex[] _regExp;

        static RangeMinMaxTypeConverterDouble()
        {
            _regExp = new Regex[_minMaxStr.Length];

            for (int i = 0; i < _minMaxStr.Length; i++)
            {
                // For max this builds \bmax\s*=\s*(?<val>number), which allows spaces around the
                // equals sign and captures the number in the group val. The compiled expressions
                // are built once in the static constructor and shared by all instances.
                var expression = @"#a\s*=\s*(?<val>#f)";
                expression = expression.Replace("#a", _minMaxStr[i]);
                expression = expression.Replace("#f", _floatRegExp);

                _regExp[i] = new Regex(expression, RegexOptions.Compiled);
            }
        }

        public RangeMinMaxTypeConverterDouble() : base(typeof(RangeMinMax<double>), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            // Lowercasing lets Max, MAX or max match the lowercase patterns.
            value = value.ToLower();

            // A bound whose key is absent stays 0. Example: "Max=2.5 Min=-1" yields Max 2.5 and
            // Min -1, while "Max=3" yields Max 3 and Min 0.
            double[] vals = new double[2];

            var count = vals.Length;
            for (int i = 0; i < count; i++)
            {
                var match = _regExp[i].Match(value);
                if (match.Success)
                {
                    // InvariantCulture makes the dot the decimal separator whatever the current
                    // culture, which matches ConvertToString.
                    vals[i] = double.Parse(match.Groups["val"].Value,
                        System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return new RangeMinMax<double>(vals[0], vals[1]);
        }

        public override string ConvertToString(object obj)
        {
            if (obj is RangeMinMax<double> rangeMinMax)
            {
                var str = string.Empty;

                // NaN bounds are left out, so a range with only Max set prints as just Max=value,
                // and one with both bounds NaN becomes an empty string.
                if (!double.IsNaN(rangeMinMax.Max))
                    str += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Max={0}", rangeMinMax.Max);

                if (!double.IsNaN(rangeMinMax.Min))
                    str += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Min={0}", rangeMinMax.Min);

                // Trim removes the leading space of the first part, giving for example "Max=2.5
                // Min=-1".
                return str.Trim();
            }

            // Any other type, null included, is rejected.
            throw new ArgumentException("RangeMinMax<double> expected.");
        }
    }

    /// <summary>
    /// Same scheme as the double converter, but parses and writes float.
    /// </summary>
    public class RangeMinMaxTypeConverterFloat : TypeConverter
    {
        const string _floatRegExp = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";

        static readonly string[] _minMaxStr =
        {
            @"\bmax",
            @"\bmin"
        };

        static Regex[] _regExp;

        static RangeMinMaxTypeConverterFloat()
        {
            _regExp = new Regex[_minMaxStr.Length];

            for (int i = 0; i < _minMaxStr.Length; i++)
            {
                var expression = @"#a\s*=\s*(?<val>#f)";
                expression = expression.Replace("#a", _minMaxStr[i]);
                expression = expression.Replace("#f", _floatRegExp);

                _regExp[i] = new Regex(expression, RegexOptions.Compiled);
            }
        }

        public RangeMinMaxTypeConverterFloat() : base(typeof(RangeMinMax<float>), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            value = value.ToLower();

            float[] vals = new float[2];

            var count = vals.Length;
            for (int i = 0; i < count; i++)
            {
                var match = _regExp[i].Match(value);
                if (match.Success)
                {
                    vals[i] = float.Parse(match.Groups["val"].Value,
                        System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return new RangeMinMax<float>(vals[0], vals[1]);
        }

        public override string ConvertToString(object obj)
        {
            if (obj is RangeMinMax<float> rangeMinMax)
            {
                var str = string.Empty;

                if (!float.IsNaN(rangeMinMax.Max))
                    str += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Max={0}", rangeMinMax.Max);

                if (!float.IsNaN(rangeMinMax.Min))
                    str += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Min={0}", rangeMinMax.Min);

                return str.Trim();
            }

            throw new ArgumentException("RangeMinMax<float> expected.");
        }
    }

    public class RangeMinMaxTypeConverterInt : TypeConverter
    {
        static string _floatRegExp = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";

        static readonly string[] _minMaxStr =
        {
            @"\bmax",
            @"\bmin"
        };

        static Regex[] _regExp;

        static RangeMinMaxTypeConverterInt()
        {
            _regExp = new Regex[_minMaxStr.Length];

            for (int i = 0; i < _minMaxStr.Length; i++)
            {
                var expression = @"#a\s*=\s*(?<val>#f)";
                expression = expression.Replace("#a", _minMaxStr[i]);
                expression = expression.Replace("#f", _floatRegExp);

                _regExp[i] = new Regex(expression, RegexOptions.Compiled);
            }
        }

        public RangeMinMaxTypeConverterInt() : base(typeof(RangeMinMax<int>), NamingConvention.Name)
        {
        }

        public override object ConvertFromString(string value)
        {
            value = value.ToLower();

            int[] vals = new int[2];

            var count = vals.Length;
            for (int i = 0; i < count; i++)
            {
                var match = _regExp[i].Match(value);
                if (match.Success)
                {
                    // The shared number pattern also accepts fractions and exponents, but
                    // int.Parse rejects them with FormatException, so "Max=2.5" throws. Values
                    // outside the int range throw OverflowException.
                    vals[i] = int.Parse(match.Groups["val"].Value,
                        System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return new RangeMinMax<int>(vals[0], vals[1]);
        }

        public override string ConvertToString(object obj)
        {
            if (obj is RangeMinMax<int> rangeMinMax)
            {
                var str = string.Empty;

                // int has no NaN, so both bounds are always written.
                str += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Max={0}", rangeMinMax.Max);

                str += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Min={0}", rangeMinMax.Min);

                return str.Trim();
            }

            throw new ArgumentException("RangeMinMax<int> expected.");
        }
    }

    /// <summary>
    /// String converter for ranges of unit values. Parsing splits the text into tokens and hands
    /// each bound's text to the unit's FromString.
    /// </summary>
    public class RangeMinMaxTypeConverter<T> : TypeConverter where T:IUnit,new()
    {
        const string _floatRegExp = @"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?";

        static readonly string[] _minMaxStr =
        {
            @"\bmax",
            @"\bmin"
        };

        static Regex[] _regExp;

        static RangeMinMaxTypeConverter()
        {
            _regExp = new Regex[_minMaxStr.Length];

            for (int i = 0; i < _minMaxStr.Length; i++)
            {
                var expression = @"#a\s*=\s*(?<val>#f)";
                expression = expression.Replace("#a", _minMaxStr[i]);
                expression = expression.Replace("#f", _floatRegExp);

                _regExp[i] = new Regex(expression, RegexOptions.Compiled);
            }
        }

        public RangeMinMaxTypeConverter() : base(typeof(RangeMinMax<T>), NamingConvention.PrettyName)
        {
            
        }

        /// <summary>
        /// Recognises the key tokens, which the caller has already lowercased, so that a value's
        /// next token can be told apart from the next key.
        /// </summary>
        static bool _isRange(string str)
        {
            if (str == "min" || str == "max")
                return true;

            return false;
        }

        /// <summary>
        /// Builds a unit from the token at index, joining it with the next token unless that one is
        /// a key, so a number and unit written apart form one string. The offset parameter reports
        /// how many tokens were used. Example: tokens max,5,mm give 5mm with offset 2, while
        /// max,5,min,1 give 5 with offset 1.
        /// </summary>
        static TUnit CreateUnit<TUnit>(string[] items,int index,out int offset) where TUnit: IUnit, new() 
        {
            string str = string.Empty;

            if (index < items.Length - 1 && !_isRange(items[index + 1]))
            {
                str = items[index] + items[index + 1];
                offset = 2;

            }
            else
            {
                str = items[index];
                offset = 1;
            }
            
            var unit = new TUnit();
            unit.FromString(str);

            return unit;
        }

        public override object ConvertFromString(string value)
        {
            // Splitting on spaces and '=' turns "Max=5 mm Min=1 mm" into max,5,mm,min,1,mm, and
            // the loop below lowercases each token before the unit sees it.
            var toks = value.Split(new char[] { ' ', '=' },
              StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < toks.Length; i++)
                toks[i] = toks[i].Trim().ToLower();

            var rangeMinMax = new RangeMinMax<T>();

            int offset;
            // Stops before the last token because a key needs a value after it. After a key, i
            // moves past the key and the offset tokens of its value: in max,5,mm,min,1,mm, i goes
            // 0, then 3, then 6. An unrecognised token has offset 0 and is skipped alone. A bound
            // without a key keeps default(T).
            for (int i = 0; i < toks.Length-1; i+=offset, i++)
            {
                offset = 0;
                switch (toks[i])
                {
                    case "min":
                        rangeMinMax.Min = CreateUnit<T>(toks, i + 1, out offset);
                        break;
                    case "max":
                        rangeMinMax.Max = CreateUnit<T>(toks, i + 1, out offset);
                        break;
                }
            }

            return rangeMinMax;
        }

        public override string ConvertToString(object obj)
        {
            if (obj is RangeMinMax<T> rangeMinMax)
            {
                var str = string.Empty;

                // Bounds whose unit reports IsNan are omitted, as in the numeric converters. Each
                // unit is formatted through string.Format with the invariant culture.
                if (!rangeMinMax.Max.IsNan)
                    str += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Max={0}", rangeMinMax.Max);

                if (!rangeMinMax.Min.IsNan)
                    str += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Min={0}", rangeMinMax.Min);

                return str.Trim();
            }

            throw new ArgumentException("RangeMinMax<T> expected.");
        }
    }

    /// <summary>
    /// The constructor takes Max before Min, and every converter here follows that order.
    /// </summary>
    [ParameterNodeAttribute(true, true, ParameterNode.Version._210)]
    public struct RangeMinMax<T>
    {
        [ParameterNodeProperty]
        public T Max { get; set; }

        [ParameterNodeProperty]
        public T Min { get; set; }

        public RangeMinMax(T max, T min)
        {
            Max = max; Min = min;
        }

        /// <summary>
        /// Copies both bounds from another range through the (max, min) constructor.
        /// </summary>
        public RangeMinMax(RangeMinMax<T> range) : this(range.Max, range.Min)
        {
        }

        /// <summary>
        /// Equal only to another RangeMinMax&lt;T&gt; whose Max and Min are equal under T's Equals.
        /// For double, this treats two NaN bounds as equal, unlike ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is RangeMinMax<T> rng)
            {
                if (Max.Equals(rng.Max) && Min.Equals(rng.Min))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Multiplication binds before XOR, so this is Min's hash XOR (Max's hash times 367).
        /// Weighting Max makes swapped bounds usually hash apart: hashes Min 1 and Max 2 give 1 XOR
        /// 734 = 735, while Min 2 and Max 1 give 2 XOR 367 = 365. A null reference bound
        /// contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (Min?.GetHashCode() ?? 0) ^ (Max?.GetHashCode() ?? 0) * 367;
        }
    }
}
