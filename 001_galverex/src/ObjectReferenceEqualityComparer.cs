using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace galverex
{
    /// <summary>
    /// Provides an equality comparer for a reference type that uses reference equality to check if an objects are equal.
    /// </summary>
    /// <typeparam name="T">The type of reference type that will be compared.</typeparam>
    public sealed class ObjectReferenceEqualityComparer<T> : EqualityComparer<T>
        where T : class
    {
        /// <inheritdoc />
        public static IEqualityComparer<T> Default { get; } = new ObjectReferenceEqualityComparer<T>();

        /// <inheritdoc />
        public override bool Equals(T x, T y)
        {
            // Two nulls count as equal; overridden Equals on T is never consulted.
            return ReferenceEquals(x, y);
        }

        /// <inheritdoc />
        public override int GetHashCode(T obj)
        {
            // Uses the identity hash, so it agrees with ReferenceEquals even when T overrides
            // GetHashCode.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
