/*
 * Provides extension methods that reorder, traverse, filter, combine and sample sequences. Most
 * methods are lazy iterators, so their argument checks, set building and reflection lookups run
 * only when the result is first enumerated. Tree methods walk a hierarchy through a
 * caller-supplied child selector and recurse once per level. Key-based set operations and Distinct
 * compare items through the private comparer classes at the end of the class. Shuffling and
 * sampling draw from the shared Maths.Rand source, and logical ordering calls the Windows shlwapi
 * library, so those overloads need that native library at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galverex.CollectionExtensions
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Windows natural string comparison: digit runs compare by numeric value, so "file2" sorts
        /// before "file10", unlike ordinal comparison. It returns a negative, zero or positive
        /// value, which LogicalEqualityComparer passes straight through.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int StrCmpLogicalW(String strA, String strB);

        #region Convert sequence of items to another sequence (non enum) of items
        /// <summary>
        /// Keeps the first item for each distinct key in source order. KeyComparer compares the
        /// selected keys with the default equality for the key type, and hashes them the same way.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
            => items.Distinct(new KeyComparer<T, TKey>(keySelector));
        /// <summary>
        /// Pairs each item with its zero-based position, so a, b, c becomes (0, a), (1, b), (2, c).
        /// The counter lives in the iterator, so each new enumeration starts again at 0.
        /// </summary>
        public static IEnumerable<(int, T)> Enumerate<T>(this IEnumerable<T> items)
        {
            var cnt = 0;
            foreach (var i in items)
                yield return (cnt++, i);
        }
        /// <summary>
        /// Returns an IOrderedEnumerable, so ThenBy can follow. Each comparison is a native call
        /// through LogicalEqualityComparer.
        /// </summary>
        public static IOrderedEnumerable<string> OrderByLogical(this IEnumerable<string> src)
            => src.OrderBy(v => v, new LogicalEqualityComparer());

        public static IOrderedEnumerable<T> OrderByLogical<T>(this IEnumerable<T> src, Func<T, string> selector)
            => src.OrderBy(selector, new LogicalEqualityComparer());

        public static IOrderedEnumerable<string> OrderByLogicalDescending(this IEnumerable<string> src)
            => src.OrderByDescending(v => v, new LogicalEqualityComparer());

        public static IOrderedEnumerable<T> OrderByLogicalDescending<T>(this IEnumerable<T> src, Func<T, string> selector)
            => src.OrderByDescending(selector, new LogicalEqualityComparer());
        public static TResult[] ToArray<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
            => source.Select(selector).ToArray();
        public static TResult[] ToArray<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, bool> condition, Func<TSource, TResult> selector)
            => source.Where(condition).Select(selector).ToArray();
        public static List<TResult> ToList<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
            => source.Select(selector).ToList();
        public static List<TResult> ToList<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, bool> condition, Func<TSource, TResult> selector)
            => source.Where(condition).Select(selector).ToList();
        [System.Diagnostics.DebuggerStepThrough()]
        public static void ForEachRecursive<T>(this T item, Func<T, IEnumerable<T>> childSelector, Action<T> action, bool topDown = true)
            => Enumerable.Repeat(item, 1).ForEachRecursive(childSelector, action, topDown);
        [System.Diagnostics.DebuggerStepThrough()]
        public static void ForEachRecursive<T>(this T item, Func<T, IEnumerable<T>> childSelector, Action<T> preAction, Action<T> postAction)
            => Enumerable.Repeat(item, 1).ForEachRecursive(childSelector, preAction, postAction);
        /// <summary>
        /// Turns the single action into a pre-order or a post-order visit: topDown calls it on a
        /// parent before its children, otherwise after all of them.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public static void ForEachRecursive<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childSelector, Action<T> action, bool topDown = true)
            => items.ForEachRecursive(childSelector, topDown ? action : null, topDown ? null : action);
        [System.Diagnostics.DebuggerStepThrough()]
        public static void ForEachRecursive<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childSelector, Action<T> preAction, Action<T> postAction)
        {
            if (items == null)
                return;
            foreach (var item in items) {
                preAction?.Invoke(item);
                childSelector(item).ForEachRecursive(childSelector, preAction, postAction);
                postAction?.Invoke(item);
            }
        }
        [System.Diagnostics.DebuggerStepThrough()]
        public static Task ForEachRecursiveAsync<T>(this T item, Func<T, IEnumerable<T>> childSelector, Func<T, Task> preAction, Func<T, Task> postAction)
            => Enumerable.Repeat(item, 1).ForEachRecursiveAsync(childSelector, preAction, postAction);
        [System.Diagnostics.DebuggerStepThrough()]
        public static async Task ForEachRecursiveAsync<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childSelector, Func<T, Task> preAction, Func<T, Task> postAction)
        {
            if (items == null)
                return;
            // Each item at this level runs in its own Task.Run, so siblings and their subtrees run
            // concurrently in no fixed order. Within one item, preAction finishes before its
            // children start, and postAction waits until the whole subtree has finished. The
            // returned task ends only when every branch has ended, and it faults if any action
            // faults.
            await Task.WhenAll(items.Select(item => Task.Run(async () => {
                if (preAction != null) await preAction(item).ConfigureAwait(false);
                await childSelector(item).ForEachRecursiveAsync(childSelector, preAction, postAction).ConfigureAwait(false);
                if (postAction != null) await postAction(item).ConfigureAwait(false);
            }))).ConfigureAwait(false);
        }
        /// <summary>
        /// Yields the root's projection first and then, depth-first, the projections of all
        /// descendants. Nothing is selected until the sequence is enumerated.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public static IEnumerable<TRes> SelectRecursive<T, TRes>(this T item, Func<T, IEnumerable<T>> childSelector, Func<T, TRes> selector)
        {
            yield return selector(item);
            foreach (var child in childSelector(item).SelectRecursive(childSelector, selector))
                yield return child;
        }
        /// <summary>
        /// Pre-order projection of a forest. For roots A and B, where A has child C, the output is
        /// A, C, B. A null child list yields nothing for that branch.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public static IEnumerable<TRes> SelectRecursive<T, TRes>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childSelector, Func<T, TRes> selector)
        {
            if (items == null)
                yield break;
            foreach (var item in items) {
                yield return selector(item);
                foreach (var child in childSelector(item).SelectRecursive(childSelector, selector))
                    yield return child;
            }
        }
        public static IEnumerable<T> FlattenHierarchy<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childSelector)
            => SelectRecursive(items, childSelector, v => v);
        /// <summary>
        /// Yields every matching node in pre-order. With abortWhenNoMatch false, the whole tree is
        /// searched. With it true, the walk descends only below matching nodes, so a match under a
        /// non-matching parent is never reached. The non-short-circuit | gives the same result as
        /// || here.
        /// </summary>
        public static IEnumerable<T> WhereRecursive<T>(this T item, Func<T, IEnumerable<T>> childSelector, Func<T, bool> predicate, bool abortWhenNoMatch)
        {
            bool isMatch = predicate(item);
            if (isMatch)
                yield return item;
            if (!abortWhenNoMatch | isMatch)
                foreach (var child in childSelector(item).WhereRecursive(childSelector, predicate, abortWhenNoMatch))
                    yield return child;
        }
        /// <summary>
        /// Forest version of the same filter. For example, with roots A (match) and B (no match),
        /// where B has a matching child D, and abortWhenNoMatch true, only A and A's matching
        /// descendants come out, and D is skipped.
        /// </summary>
        public static IEnumerable<T> WhereRecursive<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childSelector, Func<T, bool> predicate, bool abortWhenNoMatch)
        {
            if (items == null)
                yield break;
            foreach (var item in items) {
                bool isMatch = predicate(item);
                if (isMatch)
                    yield return item;
                if (!abortWhenNoMatch | isMatch)
                    foreach (var child in childSelector(item).WhereRecursive(childSelector, predicate, abortWhenNoMatch))
                        yield return child;
            }
        }
        #endregion

        #region Each item must be unique w.r.t. the value 
        /// <summary>
        /// Groups the whole sequence by key and reports whether any group has more than one item.
        /// An empty sequence counts as unique.
        /// </summary>
        public static bool IsUnique<T, TKey>(this IEnumerable<T> values, Func<T, TKey> selector)
            => !values.GroupBy(selector).Where(v => v.Count() > 1).Any();
        #endregion

        #region Set operations
        /// <summary>
        /// The key-based set operations compare items by CompareTo on the selected keys returning
        /// 0, and they hash items with the key's GetHashCode. The results are only consistent when
        /// the key type's ordering agrees with its Equals.
        /// </summary>
        public static IEnumerable<T> Union<T, TKey>(this IEnumerable<T> a, IEnumerable<T> b, Func<T, TKey> keySelector) where TKey : IComparable
        {
            var comparer = new EqualityComparer<T, TKey>(keySelector);
            return a.Union(b, comparer);
        }
        public static IEnumerable<T> Intersect<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector) where TKey : IComparable
        {
            var comparer = new EqualityComparer<T, TKey>(keySelector);
            return first.Intersect(second, comparer);
        }

        public static IEnumerable<T> SymDiff<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector) where TKey : IComparable
        {
            var comparer = new EqualityComparer<T, TKey>(keySelector);
            return first.SymDiff(second, comparer);
        }

        /// <summary>
        /// Unlike Enumerable set operators, duplicates are kept. An item found in first but not in
        /// second is yielded as many times as it occurs in first, and both inputs are enumerated
        /// twice. Example: first 1,1,2 and second 2,3 give 1,1,3.
        /// </summary>
        public static IEnumerable<T> SymDiff<T>(this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comp)
        {
            var firstSet = new HashSet<T>(first, comp);
            var secondSet = new HashSet<T>(second, comp);
            foreach (var item in first)
                if (!secondSet.Contains(item)) yield return item;
            foreach (var item in second)
                if (!firstSet.Contains(item)) yield return item;
        }
        /// <summary>
        /// Builds the exclusion set from second when enumeration starts, then streams first in its
        /// own order and keeps its duplicates: first 1,1,2 minus 2 gives 1,1.
        /// </summary>
        public static IEnumerable<T> SetDiff<T>(this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comp)
        {
            var aSet = new HashSet<T>(second, comp);
            foreach (var item in first)
                if (!aSet.Contains(item)) yield return item;
        }

        public static IEnumerable<T> SetDiff<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector) where TKey : IComparable
        {
            var comparer = new EqualityComparer<T, TKey>(keySelector);
            return SetDiff(first, second, comparer);
        }
        #endregion

        #region Minimum and Maximum of Collection
        public static T AtMin<T, TKey>(this IEnumerable<T> collection, Func<T, TKey> selector) where TKey : IComparable
            => collection.AtMin(selector, out _);
        /// <summary>
        /// Scans once, comparing each key with CompareTo. A key replaces the current minimum only
        /// when it is strictly smaller, so on a tie the earliest item wins: keys 3, 1, 1 return the
        /// item at position 1. An empty sequence throws ArgumentException, whose message is the
        /// text "collection".
        /// </summary>
        public static T AtMin<T, TKey>(this IEnumerable<T> collection, Func<T, TKey> selector, out TKey minValue) where TKey : IComparable
        {
            var enumerator = collection.GetEnumerator();
            if (enumerator.MoveNext()) {
                minValue = selector(enumerator.Current);
                var minItem = enumerator.Current;
                while (enumerator.MoveNext()) {
                    var val = selector(enumerator.Current);
                    if (val.CompareTo(minValue) < 0) {
                        minValue = val;
                        minItem = enumerator.Current;
                    }
                }
                return minItem;
            }
            else
                throw new ArgumentException(nameof(collection));
        }
        public static T AtMax<T, TKey>(this IEnumerable<T> collection, Func<T, TKey> selector) where TKey : IComparable
            => collection.AtMax(selector, out _);
        /// <summary>
        /// Mirror of AtMin. Only a strictly greater key replaces the current maximum, so the first
        /// of equal maxima is returned, and an empty sequence throws ArgumentException.
        /// </summary>
        public static T AtMax<T, TKey>(this IEnumerable<T> collection, Func<T, TKey> selector, out TKey maxValue) where TKey : IComparable
        {
            var enumerator = collection.GetEnumerator();
            if (enumerator.MoveNext()) {
                maxValue = selector(enumerator.Current);
                var maxItem = enumerator.Current;
                while (enumerator.MoveNext()) {
                    var val = selector(enumerator.Current);
                    if (val.CompareTo(maxValue) > 0) {
                        maxValue = val;
                        maxItem = enumerator.Current;
                    }
                }
                return maxItem;
            }
            else
                throw new ArgumentException(nameof(collection));
        }
        #endregion

        #region Convert type or sequence to another type or sequence
        public static IEnumerable<TRes> Convert<T, TRes>(this IEnumerable<T> srcData, Func<T, TRes> converter)
        {
            foreach (var item in srcData)
                yield return converter(item);
        }
        /// <summary>
        /// The converter receives the zero-based position as its second argument, counted per
        /// enumeration.
        /// </summary>
        public static IEnumerable<TRes> Convert<T, TRes>(this IEnumerable<T> srcData, Func<T, int, TRes> converter)
        {
            var idx = 0;
            foreach (var item in srcData)
                yield return converter(item, idx++);
        }
        /// <summary>
        /// Each item goes through Convert.ChangeType to TRes. A conversion that is not supported,
        /// or a value out of range, throws during enumeration, at that item.
        /// </summary>
        public static IEnumerable<TRes> Convert<T, TRes>(this IEnumerable<T> srcData) where T : IConvertible
        {
            foreach (var item in srcData)
                yield return (TRes)System.Convert.ChangeType(item, typeof(TRes));
        }
        /// <summary>
        /// Reads the named field or property from each item by reflection and converts it to TRes
        /// with ChangeType. Because this is an iterator, the KeyNotFoundException checks run only
        /// on the first MoveNext, not at the call.
        /// </summary>
        [Obsolete]
        public static IEnumerable<TRes> SelectElement<T, TRes>(this IEnumerable<T> srcData, string elementName)
        {
            // Get memberinfos
            var memberInfos = typeof(T).GetMember(elementName);
            if (memberInfos == null || memberInfos.Length == 0)
                throw new KeyNotFoundException(elementName + " is not a member of type " + typeof(T).Name);
            var elemInfo = default(System.Reflection.MemberInfo);
            // GetMember can return several members with one name. The first field or property
            // among them is used, and members of other kinds, such as methods, are ignored.
            foreach (var mi in memberInfos)
                if (mi.MemberType == System.Reflection.MemberTypes.Field
                || mi.MemberType == System.Reflection.MemberTypes.Property) {
                    elemInfo = mi;
                    break;
                }
            if (elemInfo == null)
                throw new KeyNotFoundException(elementName + " is not a filed or property of type " + typeof(T).Name);
            // Now get element

            Type resultType = typeof(TRes);
            switch (elemInfo.MemberType) {
                case System.Reflection.MemberTypes.Field: // Retrieve Field        
                    var fieldInfo = (System.Reflection.FieldInfo)elemInfo;
                    foreach (var item in srcData)
                        yield return (TRes)System.Convert.ChangeType(fieldInfo.GetValue(item), resultType);
                    break;
                case System.Reflection.MemberTypes.Property: // Retrieve Property
                    var propertyInfo = (System.Reflection.PropertyInfo)elemInfo;
                    foreach (var item in srcData)
                        yield return (TRes)System.Convert.ChangeType(propertyInfo.GetValue(item, null), resultType);
                    break;
            }
        }
        #endregion

        #region For Each operations (non-stateful)
        /// <summary>Applies the given action on all items in this collection.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining), System.Diagnostics.DebuggerStepThrough()]
        public static void ForEach<T>(this IEnumerable<T> data, Action<T> action)
        {
            foreach (var item in data)
                action(item);
        }
        /// <summary>Applies the given action on all items in this collection.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining), System.Diagnostics.DebuggerStepThrough()]
        public static void ForEach<T>(this IEnumerable<T> data, Action<T, int> action)
        {
            // The index passed to the action starts at 0 and rises by one for each item.
            var cnt = 0;
            foreach (var item in data)
                action(item, cnt++);
        }
        /// <summary>
        /// Non-generic sequences are boxed to object through Cast, so value types reach the action
        /// boxed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining), System.Diagnostics.DebuggerStepThrough()]
        public static void ForEach(this System.Collections.IEnumerable data, Action<object> action)
            => data.Cast<object>().ForEach(action);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining), System.Diagnostics.DebuggerStepThrough()]
        public static void ForEach(this System.Collections.IEnumerable data, Action<object, int> action)
            => data.Cast<object>().ForEach(action);
        /// <summary>
        /// Each action is started on the thread pool through Task.Run, so all actions run
        /// concurrently and in no set order. The returned task completes when all of them have
        /// finished.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining), System.Diagnostics.DebuggerStepThrough()]
        public static Task ForEachAwaitAsync<T>(this IEnumerable<T> source, Action<T> action)
            => source.ForEachAwaitAsync(x => Task.Run(() => { action(x); }));
        /// <summary>
        /// Select calls the action for every item at once while the task list is built, so all
        /// tasks are started before any is awaited.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining), System.Diagnostics.DebuggerStepThrough()]
        public static Task ForEachAwaitAsync<T>(this IEnumerable<T> data, Func<T, Task> action)
            => Task.WhenAll(data.Select(action));
        #endregion
        /// <summary>
        /// Compares items by the selected key. The single-parameter EqualityComparer&lt;TKey&gt;
        /// here is the framework class, not the two-parameter nested class further down.
        /// </summary>
        private class KeyComparer<T, TKey> : IEqualityComparer<T>
        {
            private readonly Func<T, TKey> _keySelector;
            private readonly EqualityComparer<TKey> _keyComparer = EqualityComparer<TKey>.Default;
            public KeyComparer(Func<T, TKey> keySelector) => _keySelector = keySelector;
            public bool Equals(T x, T y)
                => _keyComparer.Equals(_keySelector(x), _keySelector(y));
            public int GetHashCode(T obj) => _keyComparer.GetHashCode(_keySelector(obj));
        }
        #region Zipping
        /// <summary>
        /// Advances every sequence in other in lockstep with data and passes one row per step:
        /// element 0 from data, then element i+1 from other[i]. The same array z is reused for
        /// every row, so resultSelector must copy it if it keeps it. The number of rows follows
        /// data.
        /// </summary>
        public static IEnumerable<TResult> Zip<T, TResult>(this IEnumerable<T> data, IEnumerable<T>[] other, Func<T[], TResult> resultSelector)
        {
            var n = 1 + other.Length;
            var z = new T[n];
            var enumOther = new IEnumerator<T>[other.Length];
            for (int i = 0; i < other.Length; i++)
                enumOther[i] = other[i].GetEnumerator();
            foreach (var val0 in data) {
                z[0] = val0;
                for (int i = 0; i < other.Length; i++) {
                    enumOther[i].MoveNext();
                    z[i + 1] = enumOther[i].Current;
                }
                yield return resultSelector(z);
            }
        }
        #endregion
        #region Spreading
        /// <summary>
        /// Spreads the elements of a stream
        /// </summary>
        public static IEnumerable<TRes> Spread<T, TRes>(this IEnumerable<T> data, int spreadingFactor, Func<T, int, TRes> spreadFun)
        {
            foreach (var val in data)
                for (int i = 0; i < spreadingFactor; i++)
                    yield return spreadFun(val, i);
        }
        /// <summary>Spreads the elements of the sequence using a mapping function (SelectMany)</summary>
        public static IEnumerable<TRes> Spread<T, TRes>(this IEnumerable<T> data, Func<T, IEnumerable<TRes>> spreadFun)
        {
            foreach (var val in data)
                foreach (var x in spreadFun(val))
                    yield return x;
        }
        #endregion
        #region Fusing
        /// <summary>
        /// Combines <param name="cnt"/> values into one (e.g. 1,2,3,4,5,6|count=3 =&gt;[1,2,3],[4,5,6])
        /// </summary>
        public static IEnumerable<TRes> Fuse<T, TRes>(this IEnumerable<T> data, int cnt, Func<IEnumerable<T>, TRes> fuseFun)
        {
            // A single buffer is filled and passed to fuseFun each time it becomes full, then
            // overwritten by the next group, so fuseFun must consume or copy it before returning.
            // A trailing group with fewer than cnt items is never passed: 1 to 7 with cnt 3 give
            // only [1,2,3] and [4,5,6].
            var buffer = new T[cnt];
            var cur = 0;
            foreach (var value in data) {
                buffer[cur++] = value;
                if (cur == cnt) {
                    cur = 0;
                    yield return fuseFun(buffer);
                }
            }
        }
        #endregion
        #region Subsampling
        /// <summary>
        /// Subsamples among the data skipping <param name="n"/> values (e.g. subsample by 3: 1,2,3,4,5,6,... =&gt; 1,4,...)
        /// </summary>
        public static IEnumerable<T> Subsample<T>(this IEnumerable<T> data, int n)
        {
            // Keeps positions 0, n, 2n and so on, starting with the first item. With n of 0, the
            // modulo throws DivideByZeroException on the first item.
            var cnt = 0;
            foreach (var item in data) {
                if (cnt % n == 0)
                    yield return item;
                cnt++;
            }
        }
        #endregion
        #region Except (overload only)
        /// <summary>Get all values of a sequence that do not match a predicate (inverse of Where)</summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> data, Func<T, bool> predicate)
            => data.Where(x => !predicate(x));
        #endregion
        #region Reordering
        // collection shuffling
        // this method is in-place reordering
        public static IEnumerable<T> ShuffleInplace<T>(this T[] collection)
        {
            // Lazy swap shuffle. Step i picks j from position i onward, yields that element, and
            // swaps it into position i, so the yielded items are the final prefix of the array. If
            // enumeration stops early, only that prefix has been reordered and the rest stays
            // partly mixed.
            for (int i = 0; i < collection.Length; i++) {
                int j = Maths.Rand.Next(i, collection.Length);
                yield return collection[j];
                T tmp = collection[i];
                collection[i] = collection[j];
                collection[j] = tmp;
            }
        }
        // this (generate-) method is NOT in-place reordering
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> collection)
        {
            // Works on a copy, so the source is untouched. After yielding buffer[j], the unused
            // element at i is moved into slot j, keeping all remaining candidates at positions
            // above i.
            var buffer = collection.ToArray();
            for (int i = 0; i < buffer.Length; i++) {
                int j = Maths.Rand.Next(i, buffer.Length);
                yield return buffer[j];
                buffer[j] = buffer[i];
            }
        }
        /// <summary>
        /// Importance Sampling: chooses a random index based on the weight distribution
        /// (inverse propability sampling)
        /// </summary>
        public static IEnumerable<T> ImportanceSampling<T>(this IEnumerable<T> data, Func<T, float> selector)
        {
            // Produces an endless stream, so callers must limit it with Take or similar. Items are
            // sorted by descending weight, and sum adds the absolute weights. When that sum is
            // zero, each draw picks an index uniformly.
            var ordered = data.OrderByDescending(selector).ToArray();
            var sum = ordered.Select(selector).Sum(v => Math.Abs(v));
            while (true) {
                if (sum == 0) {
                    var idx = Maths.Rand.Next(0, ordered.Length);
                    yield return ordered[idx];
                }
                else {
                    // Roulette-wheel draw. It adds absolute weights in sorted order until the
                    // running total reaches s, then returns the item that crossed it. For example,
                    // weights 5, 3, 2 give sum 10; with s = 6.5, the total goes 5 then 8, so the
                    // second item is returned.
                    var s = (float)Maths.Rand.NextDouble() * sum;
                    var j = 1;
                    var c = Math.Abs(selector(ordered[0]));
                    while (c < s) {
                        var val = ordered[j++];
                        c += Math.Abs(selector(val));
                    }
                    yield return ordered[j - 1];
                }
            }
        }
        /// <summary>
        /// Adapts the native logical comparison to IComparer so the OrderBy overloads above can use
        /// it.
        /// </summary>
        private sealed class LogicalEqualityComparer : IComparer<string>
        {
            public int Compare(string x, string y)
                => StrCmpLogicalW(x, y);
        }
        /// <summary>
        /// Treats items as equal when their keys compare as 0, and hashes only the key. Equal items
        /// therefore have equal hashes only if the key type's GetHashCode agrees with its
        /// CompareTo.
        /// </summary>
        private sealed class EqualityComparer<T, TRes> : IEqualityComparer<T> where TRes : IComparable
        {
            private readonly Func<T, TRes> _selector;
            public EqualityComparer(Func<T, TRes> selector) => _selector = selector;
            public bool Equals(T x, T y)
                => _selector(x).CompareTo(_selector(y)) == 0;
            public int GetHashCode(T obj) => _selector(obj).GetHashCode();
        }
        #endregion
    }
}
