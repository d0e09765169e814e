/*
 * Defines an integer stepped range with the same text forms as the double and float ranges, plus a
 * type converter and an implicit conversion from string. Unlike those, StepCount uses integer
 * division. Contains checks that a value lies on the step grid as well as between the bounds, in
 * either step direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using galverex.TypeConverters;

namespace galverex.Maths.Integer
{
    [System.ComponentModel.TypeConverter(typeof(ExpandableTypeConverter<RangeTypeConverter>))]
    public class Range : Maths.Range<int>
    {
        public Range(int from, int to)
            : base(from, to, 1)
        {
        }
        public Range(int from, int stepSize, int to)
            :
            base(from, to, stepSize)
        {
        }

        public static Range Parse(string str)
        {
            str = str.Trim();
            if (str == ":")
                return new Range(int.MinValue, int.MaxValue) { _type = RangeType.All };

            var splittedStr = str.Split(':');
            for (int i = 0; i < splittedStr.Length; i++)
                splittedStr[i] = splittedStr[i].Trim().ToLower();

            if (splittedStr.Length == 1)
            {
                // int.Parse here uses the current culture, unlike the invariant parsing of the
                // double and float ranges.
                var val = int.Parse(splittedStr[0]);
                return new Range(val, val);
            }
            else if (splittedStr.Length == 2)
            {
                var from = int.Parse(splittedStr[0]);

                // An "end" bound becomes int.MaxValue with RangeType.OpenEnd.
                if (splittedStr[1] == "end")
                    return new Range(from, int.MaxValue) { _type = RangeType.OpenEnd };

                var to = int.Parse(splittedStr[1]);
                return new Range(from, to);

            }
            else if (splittedStr.Length == 3)
            {
                var from = int.Parse(splittedStr[0]);
                var sz = int.Parse(splittedStr[1]);

                if (splittedStr[2] == "end")
                    return new Range(from, sz, int.MaxValue) { _type = RangeType.OpenEnd };

                var to = int.Parse(splittedStr[2]);

                return new Range(from, sz, to);
            }
            else
                throw new ArgumentException("invalid format");
        }
        public override int Size { get { return _to - _from; } }
        /// <summary>
        /// Integer division truncates toward zero: 1 to 4 gives Center 2.
        /// </summary>
        public override int Center { get { return (this.To + this.From) / 2; } }

        /// <summary>
        /// the smaller of the from and to values
        /// </summary>
        public int Min
        {
            get
            {
                if (_from >= _to)
                    return _to;
                return _from;
            }
        }
        public int Max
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
                // Opposite signs of span and step give 0 points; otherwise integer division drops
                // a partial step, so 0:3:10 gives 1 + 10 / 3 = 4 points: 0, 3, 6, 9. Equal bounds
                // with a nonzero step give 1 point, and a step of 0 makes the division throw
                // DivideByZeroException.
                return Math.Sign(_to - _from) * Math.Sign(_stepsize) < 0 ? 0 : 1 + (_to - _from) / _stepsize;
            }

        }

        public override int this[int i]
        {
            get
            {
                // Not bounds-checked; indices past StepCount run beyond To.
                return _from + i * _stepsize;
            }

        }
        public override IEnumerator<int> GetEnumerator()
        {
            for (int i = 0; i < StepCount; i++)
                yield return _from + i * _stepsize;
        }


        public override string ToString()
        {
            if (_from == _to && _stepsize == 1)
                return FormattableString.Invariant($"{_from}");

            if (_stepsize == 1)
                return FormattableString.Invariant($"{_from}:{_to}");

            return FormattableString.Invariant($"{_from}:{_stepsize}:{_to}");
        }

        public bool Contains(int val)
        {
            // With step 1 only the bounds matter, so a range whose From exceeds To contains
            // nothing.
            if (_stepsize == 1)
            {
                if (val < _from || val > _to)
                    return false;
            }
            else if (_stepsize > 0)
            {
                // A positive step also requires the value to sit on the grid: 0:3:10 contains 9
                // but not 10.
                if (val < _from || val > _to || (val - _from) % _stepsize != 0)
                    return false;
            }
            else
            {
                // A negative step reverses the bounds and tests the grid with the positive step.
                // For 10:-2:0, 4 passes since (4 - 10) % 2 is 0, while 5 fails with remainder -1.
                if (val > _from || val < _to || (val - _from) % (-_stepsize) != 0)
                    return false;

            }
            return true;
        }

        /// <summary>
        /// Lets a string such as "1:10" be assigned where a Range is expected; bad text throws from
        /// Parse during the conversion.
        /// </summary>
        public static implicit operator Maths.Integer.Range(string str)
        {
            return Range.Parse(str);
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
            throw new ArgumentException(obj + " is not a valid Range");
        }
    }
}
