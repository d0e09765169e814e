using System.Collections.Generic;

namespace galverex.Collections
{
    /// <summary>
    /// List of Tuple&lt;T1, T2&gt; with an Add taking the values.
    /// </summary>
    public class TupleList<T1, T2> : List<Tuple<T1, T2>>
    {
        public void Add(T1 value1, T2 value2)
        {
            Add(new Tuple<T1, T2>(value1, value2));
        }
    }

    /// <summary>
    /// List of Tuple&lt;T1, T2, T3&gt; with an Add taking the values.
    /// </summary>
    public class TupleList<T1, T2, T3> : List<Tuple<T1, T2, T3>>
    {
        public void Add(T1 value1, T2 value2, T3 value3)
        {
            Add(new Tuple<T1, T2, T3>(value1, value2, value3));
        }
    }

    /// <summary>
    /// List of Tuple&lt;T1, T2, T3, T4&gt; with an Add taking the values.
    /// </summary>
    public class TupleList<T1, T2, T3, T4> : List<Tuple<T1, T2, T3, T4>>
    {
        public void Add(T1 value1, T2 value2, T3 value3, T4 value4)
        {
            Add(new Tuple<T1, T2, T3, T4>(value1, value2, value3, value4));
        }
    }

    /// <summary>
    /// List of Tuple&lt;T1, T2, T3, T4, T5&gt; with an Add taking the values.
    /// </summary>
    public class TupleList<T1, T2, T3, T4, T5> : List<Tuple<T1, T2, T3, T4, T5>>
    {
        public void Add(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
        {
            Add(new Tuple<T1, T2, T3, T4, T5>(value1, value2, value3, value4, value5));
        }
    }

    /// <summary>
    /// List of Tuple&lt;T1, T2, T3, T4, T5, T6&gt; with an Add taking the values.
    /// </summary>
    public class TupleList<T1, T2, T3, T4, T5, T6> : List<Tuple<T1, T2, T3, T4, T5, T6>>
    {
        public void Add(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
        {
            Add(new Tuple<T1, T2, T3, T4, T5, T6>(value1, value2, value3, value4, value5, value6));
        }
    }
}
