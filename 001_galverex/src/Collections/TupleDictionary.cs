using System.Collections.Generic;

namespace galverex.Collections
{
    /// <summary>
    /// Dictionary whose values are Tuple&lt;T1, T2&gt;.
    /// </summary>
    public class TupleDictionary<TKey, T1, T2> : Dictionary<TKey, Tuple<T1, T2>>
    {
    }

    /// <summary>
    /// Dictionary whose values are Tuple&lt;T1, T2, T3&gt;.
    /// </summary>
    public class TupleDictionary<TKey, T1, T2, T3> : Dictionary<TKey, Tuple<T1, T2, T3>>
    {
    }

    /// <summary>
    /// Dictionary whose values are Tuple&lt;T1, T2, T3, T4&gt;.
    /// </summary>
    public class TupleDictionary<TKey, T1, T2, T3, T4> : Dictionary<TKey, Tuple<T1, T2, T3, T4>>
    {
    }
}
