using System.Collections;
using System.Collections.Generic;

namespace galverex.Collections
{
    /// <summary>
    /// Tuple of 1 value; enumerating it yields the values in order, so they can serve as delegate arguments.
    /// </summary>
    public class Tuple<T1> : IEnumerable<object>
    {
        public Tuple()
        {
        }

        public Tuple(T1 value1)
        {
            Value1 = value1;
        }

        public T1 Value1 { get; set; }

        public IEnumerator<object> GetEnumerator()
        {
            yield return Value1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Tuple of 2 values; enumerating it yields the values in order, so they can serve as delegate arguments.
    /// </summary>
    public class Tuple<T1, T2> : IEnumerable<object>
    {
        public Tuple()
        {
        }

        public Tuple(T1 value1, T2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }

        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }

        public IEnumerator<object> GetEnumerator()
        {
            yield return Value1;
            yield return Value2;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Tuple of 3 values; enumerating it yields the values in order, so they can serve as delegate arguments.
    /// </summary>
    public class Tuple<T1, T2, T3> : IEnumerable<object>
    {
        public Tuple()
        {
        }

        public Tuple(T1 value1, T2 value2, T3 value3)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
        }

        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }
        public T3 Value3 { get; set; }

        public IEnumerator<object> GetEnumerator()
        {
            yield return Value1;
            yield return Value2;
            yield return Value3;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Tuple of 4 values; enumerating it yields the values in order, so they can serve as delegate arguments.
    /// </summary>
    public class Tuple<T1, T2, T3, T4> : IEnumerable<object>
    {
        public Tuple()
        {
        }

        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
        }

        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }
        public T3 Value3 { get; set; }
        public T4 Value4 { get; set; }

        public IEnumerator<object> GetEnumerator()
        {
            yield return Value1;
            yield return Value2;
            yield return Value3;
            yield return Value4;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Tuple of 5 values; enumerating it yields the values in order, so they can serve as delegate arguments.
    /// </summary>
    public class Tuple<T1, T2, T3, T4, T5> : IEnumerable<object>
    {
        public Tuple()
        {
        }

        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
            Value5 = value5;
        }

        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }
        public T3 Value3 { get; set; }
        public T4 Value4 { get; set; }
        public T5 Value5 { get; set; }

        public IEnumerator<object> GetEnumerator()
        {
            yield return Value1;
            yield return Value2;
            yield return Value3;
            yield return Value4;
            yield return Value5;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Tuple of 6 values; enumerating it yields the values in order, so they can serve as delegate arguments.
    /// </summary>
    public class Tuple<T1, T2, T3, T4, T5, T6> : IEnumerable<object>
    {
        public Tuple()
        {
        }

        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
            Value5 = value5;
            Value6 = value6;
        }

        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }
        public T3 Value3 { get; set; }
        public T4 Value4 { get; set; }
        public T5 Value5 { get; set; }
        public T6 Value6 { get; set; }

        public IEnumerator<object> GetEnumerator()
        {
            yield return Value1;
            yield return Value2;
            yield return Value3;
            yield return Value4;
            yield return Value5;
            yield return Value6;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
