/*
 * Defines a float-valued stepped range with a type converter for text. It mirrors the double
 * range, adds a parameterless constructor, and hides the derived Size, Center, Min and Max from
 * property grids through Browsable(false). Parse reads "a", "a:b", "a:s:b", an "end" bound and a
 * lone colon, and ToString writes the colon forms back with invariant formatting. Points are
 * produced as From plus index times step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using galverex.TypeConverters;

namespace galverex.Maths.Float
{
    [System.ComponentModel.TypeConverter(typeof(ExpandableTypeConverter<RangeTypeConverter>))]
    public class Range : Maths.Range<float>
    {
        /// <summary>
        /// Gives the single point 0 with step 1.
        /// </summary>
        public Range()
            : base(0f, 0f, 1f)
        {
        }
        public Range(float from, float to)
            : base(from, to, 1f)
        {
        }
        /// <summary>
        /// The public order is from, step, to, against the base's from, to, step.
        /// </summary>
        public Range(float from, float stepSize, float to)
            :
            base(from, to, stepSize)
        {
        }

        /// <summary>
        /// The format matches the integer Range. Numbers are parsed with float.Parse using
        /// the invariant culture, matching the invariant text that ToString writes.
        /// </summary>
        public static Range Parse(string str)
        {
            str = str.Trim();
            // int.MaxValue cannot be held exactly by float and rounds up to 2147483648 here.
            if (str == ":")
                return new Range(int.MinValue, int.MaxValue) { _type = RangeType.All };

            var splittedStr = str.Split(':');
            // Parts are trimmed and lower-cased so "END" is accepted.
            for (int i = 0; i < splittedStr.Length; i++)
                splittedStr[i] = splittedStr[i].Trim().ToLower();

            if (splittedStr.Length == 1)
            {
                // An empty string reaches here as one empty part, which float.Parse rejects.
                var val = float.Parse(splittedStr[0], CultureInfo.InvariantCulture);
                return new Range(val, val);
            }
            else if (splittedStr.Length == 2)
            {
                var from = float.Parse(splittedStr[0], CultureInfo.InvariantCulture);

                // The open end is stored as float.MaxValue and marked RangeType.OpenEnd.
                if (splittedStr[1] == "end")
                    return new Range(from, float.MaxValue) { _type = RangeType.OpenEnd };

                var to = float.Parse(splittedStr[1], CultureInfo.InvariantCulture);
                return new Range(from, to);

            }
            else if (splittedStr.Length == 3)
            {
                var from = float.Parse(splittedStr[0], CultureInfo.InvariantCulture);
                var sz = float.Parse(splittedStr[1], CultureInfo.InvariantCulture);

                if (splittedStr[2] == "end")
                    return new Range(from, sz, float.MaxValue) { _type = RangeType.OpenEnd };

                var to = float.Parse(splittedStr[2], CultureInfo.InvariantCulture);

                return new Range(from, sz, to);
            }
            else
                throw new ArgumentException("invalid format");
        }
        /// <summary>
        /// Signed difference: from 4 to 1 gives -3.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override float Size { get { return _to - _from; } }
        [System.ComponentModel.Browsable(false)]
        public override float Center { get { return (this.To + this.From) / 2; } }

        /// <summary>
        /// the smaller of the from and to values
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public float Min
        {
            get
            {
                if (_from >= _to)
                    return _to;
                return _from;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public float Max
        {
            get
            {
                if (_from <= _to)
                    return _to;
                return _from;
            }
        }
        public override int StepCount
        {
            get
            {
                // Example: 0:0.5:2 gives 1 + 4 = 5 points; a quotient below zero, such as 2:1:0,
                // gives 0.
                return (_to - _from) / _stepsize < 0 ? 0 : 1 + (int)((_to - _from) / _stepsize);
            }

        }
        /// <summary>
        /// This checks the interval between Min and Max, with inclusive ends, empty when the end
        /// lies against the step. The step grid is ignored, unlike the integer Range.
        /// </summary>
        public bool Contains(float value)
        {
            // Example: 0:2:10 contains 3, although 3 is not one of 0, 2, 4, 6, 8, 10.
            return (_to - _from) / _stepsize >= 0 && value >= this.Min && value <= this.Max;
        }
        public override float this[int i]
        {
            get
            {
                // The index is not checked against StepCount, so larger indices lie past To.
                return _from + i * _stepsize;
            }

        }
        public override IEnumerator<float> GetEnumerator()
        {
            // StepCount is re-evaluated on every loop test.
            for (int i = 0; i < StepCount; i++)
                yield return _from + i * _stepsize;
        }
        public override string ToString()
        {
            // Single points with step 1 print as one number, step-1 ranges as two, others as
            // three, each in invariant culture so Parse can read them.
            if (_from == _to && _stepsize == 1f)
                return FormattableString.Invariant($"{_from}");

            if (_stepsize == 1f)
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
            if (obj is Range)
                return obj.ToString();
            // Non-Range objects are rejected with ArgumentException.
            throw new ArgumentException(obj + " is not a valid Range");
        }
    }
}
