/*
 * Defines a double-valued stepped range from From to To with a step size, built on the generic
 * Maths.Range base, plus a type converter that reads and writes it as text. Parse accepts "a",
 * "a:b", "a:s:b", an "end" upper bound and a lone colon, and ToString writes the same colon forms.
 * The range can be enumerated point by point, indexed, measured and tested for containment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using galverex.TypeConverters;

namespace galverex.Maths.Double
{
    [System.ComponentModel.TypeConverter(typeof(ExpandableTypeConverter<RangeTypeConverter>))]
    public class Range : Maths.Range<double>
    {
        public Range(double from, double to)
            : base(from, to, 1)
        {
        }
        /// <summary>
        /// The public order is from, step, to, while the base takes from, to, step.
        /// </summary>
        public Range(double from, double stepSize, double to)
            :
            base(from, to, stepSize)
        {
        }

        /// <summary>
        /// The format matches the integer Range. double.Parse uses the invariant culture, matching
        /// the invariant text ToString writes.
        /// </summary>
        public static Range Parse(string str)
        {
            str = str.Trim();
            // A lone colon gives the whole int span, converted to double, marked as RangeType.All.
            if (str == ":")
                return new Range(int.MinValue, int.MaxValue) { _type = RangeType.All };

            // An empty string splits into one empty part, which double.Parse rejects; four or more
            // parts reach the final ArgumentException.
            var splittedStr = str.Split(':');
            // Lower-casing makes "END" and "End" match as well.
            for (int i = 0; i < splittedStr.Length; i++)
                splittedStr[i] = splittedStr[i].Trim().ToLower();

            if (splittedStr.Length == 1)
            {
                var val = double.Parse(splittedStr[0], CultureInfo.InvariantCulture);
                return new Range(val, val);
            }
            else if (splittedStr.Length == 2)
            {
                var from = double.Parse(splittedStr[0], CultureInfo.InvariantCulture);

                // An "end" bound becomes double.MaxValue with RangeType.OpenEnd.
                if (splittedStr[1] == "end")
                    return new Range(from, double.MaxValue) { _type = RangeType.OpenEnd };

                var to = double.Parse(splittedStr[1], CultureInfo.InvariantCulture);
                return new Range(from, to);

            }
            else if (splittedStr.Length == 3)
            {
                var from = double.Parse(splittedStr[0], CultureInfo.InvariantCulture);
                var sz = double.Parse(splittedStr[1], CultureInfo.InvariantCulture);

                if (splittedStr[2] == "end")
                    return new Range(from, sz, double.MaxValue) { _type = RangeType.OpenEnd };

                var to = double.Parse(splittedStr[2], CultureInfo.InvariantCulture);

                return new Range(from, sz, to);
            }
            else
                throw new ArgumentException("invalid format");
        }
        /// <summary>
        /// Size is signed: from 5 to 2 gives -3.
        /// </summary>
        public override double Size { get { return _to - _from; } }
        public override double Center { get { return (this.To + this.From) / 2; } }

        /// <summary>
        /// the smaller of the from and to values
        /// </summary>
        public double Min
        {
            get
            {
                if (_from >= _to)
                    return _to;
                return _from;
            }
        }
        public double Max
        {
            get
            {
                if (_from <= _to)
                    return _to;
                return _from;
            }
        }

        /// <summary>
        /// This is an inclusive interval test, empty when the end lies against the step. Values
        /// between grid points still count as contained.
        /// </summary>
        public bool Contains(double value)
        {
            // The quotient's sign tells whether stepping reaches To. For 10:1:0 it is -10, so
            // nothing is contained, though 5 lies between Min and Max.
            return (_to - _from) / _stepsize >= 0 && value >= this.Min && value <= this.Max;
        }
       
        public override double this[int i]
        {
            get
            {
                // No bounds check: an index past StepCount extrapolates beyond To.
                return _from + i * _stepsize;
            }

        }
        public override int StepCount
        {
            get
            {
                // Truncation drops a partial final step: 0:0.3:1 gives 1 + 3 = 4 points. Rounding
                // also counts: 0:0.1:0.3 divides to 2.9999999999999996, giving 3 points and never
                // 0.3.
                return (_to - _from) / _stepsize < 0 ? 0 : 1 + (int)((_to - _from) / _stepsize);
            }

        }
        public override IEnumerator<double> GetEnumerator()
        {
            for (int i = 0; i < StepCount; i++)
                yield return _from + i * _stepsize;
        }


        public override string ToString()
        {
            // The RangeType is not written, so open-end and all ranges come out as their numeric
            // bounds and parse back without that type.
            if (_from == _to && _stepsize == 1)
                return FormattableString.Invariant($"{_from}");

            if (_stepsize == 1)
                return FormattableString.Invariant($"{_from}:{_to}");

            return FormattableString.Invariant($"{_from}:{_stepsize}:{_to}");
        }
    }

    public class RangeTypeConverter : TypeConverter
    {
        public RangeTypeConverter()
            : base(typeof(Range), NamingConvention.FullName)
        {
        }

        public override object ConvertFromString(string value)
        {
            return Range.Parse(value);
        }

        public override string ConvertToString(object obj)
        {
            // Anything other than a Range is rejected.
            if (obj is Range)
                return obj.ToString();
            throw new ArgumentException(obj + " is not a valid Range");
        }
    }
}
