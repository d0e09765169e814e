/*
 * Reflection helpers that list an object's or type's fields and non-indexer properties, optionally
 * only those carrying a marker attribute, walking from the type up through its base classes. The
 * private GetMembers iterators collect members one class level at a time. The public
 * GetDataMembers overloads wrap them as DataMember (bound to an instance) or DataMemberInfo (type
 * only) and materialize arrays. CopyStateFrom uses these lists to copy member values between two
 * objects; the remaining methods are small value, locking and attribute utilities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using galverex.CollectionExtensions;
using galverex.TypeExtensions;

namespace galverex.ObjectExtensions {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ObjectExtensions {
        /// <summary>
        /// Returns defaultValue when test returns true for value, and otherwise returns value
        /// itself; for example, 0.DefaultIf(x =&gt; x == 0, 5) gives 5.
        /// </summary>
        public static T DefaultIf<T>(this T value, Func<T, bool> test, T defaultValue = default(T))
            => test.Invoke(value) ? defaultValue : value;

        /// <summary>
        /// The default is produced by the provider, which runs only when the test returns true.
        /// </summary>
        public static T DefaultIf<T>(this T value, Func<T, bool> test, Func<T> defaultValueProvider)
            => test.Invoke(value) ? defaultValueProvider.Invoke() : value;

        /// <summary>
        /// Both objects must be non-null. With suppressExcetions set, a failing read or write on
        /// one member is ignored and copying continues with the others. Otherwise the first failure
        /// propagates, and members already copied stay copied.
        /// </summary>
        public static void CopyStateFrom<T>(this T target, T source,
                                            bool includePrivateMembers = false, bool suppressExcetions = false)
            where T : class {
            if (target == null) {
                throw new ArgumentNullException(nameof(target));
            }
            else if (source == null) {
                throw new ArgumentNullException(nameof(source));
            }

            Action<DataMember, DataMember> copyValue =
                suppressExcetions
                    ? ((sourceMember, targetMember) => {
                        try {
                            targetMember.Value = sourceMember.Value;

                        }
                        catch { }
                                  })
                    : ((sourceMember, targetMember) => { targetMember.Value = sourceMember.Value; });

            // Target members are listed once and reused both for the join and for the
            // declaring-class check below.
            var targetMembers = target.GetDataMembers(includePrivateMembers: includePrivateMembers);

            // Members are paired by name. Where the target declares that name in the source
            // member's own class too, as with a name hidden in a derived class, only the member of
            // that class is paired.
            Func<DataMemberInfo, Type> declaringType = x => x.GetMemberInfo().DeclaringType;
            // Values are written in source listing order. Example: D hides B's field X, so both
            // lists hold D.X and B.X and the join yields four pairs. Only D.X→D.X and B.X→B.X
            // survive, because the target has an X declared in each source member's class.
            source.GetDataMembers(includePrivateMembers: includePrivateMembers)
                  .Join(targetMembers,
                        x => x.Name, x => x.Name,
                        (s, t) => new { Source = s, Target = t })
                  .Where(x => x.Target.CanWrite && x.Source.CanRead)
                  .Where(x => declaringType(x.Source) == declaringType(x.Target)
                              || !targetMembers.Any(t => t.Name == x.Source.Name && declaringType(t) == declaringType(x.Source)))
                  .ForEach(x => copyValue(x.Source, x.Target));
        }

        /// <summary>
        /// Marked obsolete as an error, so any call fails to compile; the body only forwards to
        /// ExecuteWithLock.
        /// </summary>
        [Obsolete("Method was renamed to ExecuteWithLock", true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void Lock<T>(this T obj, Action<T> action)
            => obj.ExecuteWithLock(action);

        /// <summary>
        /// Holds the monitor of obj itself while action runs, so this serializes with any other
        /// code that locks the same instance. The lock is released even if action throws.
        /// </summary>
        public static void ExecuteWithLock<T>(this T obj, Action<T> action) {
            lock (obj) {
                action.Invoke(obj);
            }
        }

        [Obsolete("Method was renamed to ExecuteWithLock", true), EditorBrowsable(EditorBrowsableState.Never)]
        public static TResult Lock<T, TResult>(this T obj, Func<T, TResult> func)
            => ExecuteWithLock(obj, func);

        /// <summary>
        /// Takes the same lock and returns the function's result.
        /// </summary>
        public static TResult ExecuteWithLock<T, TResult>(this T obj, Func<T, TResult> fun) {
            lock (obj) {
                return fun.Invoke(obj);
            }
        }

        /// <summary>
        /// A MemberInfo argument, such as a Type or PropertyInfo, is checked itself; any other
        /// object is checked through its runtime type. Inherited attributes are not considered.
        /// </summary>
        public static bool HasAttribute<T>(this object obj) where T : Attribute {
            var type = obj as MemberInfo ?? obj.GetType();
            var attributes = type.GetCustomAttributes(typeof(T), false);
            return attributes?.Length > 0;
        }

        /// <summary>
        /// Unlike the overload above, this one throws on null and can include inherited attributes.
        /// It returns the first matching attribute, or null when there is none.
        /// </summary>
        public static bool HasAttribute<T>(this object obj, out T attribute, bool inherit = false)
            where T : Attribute {
            if (obj == null) {
                throw new ArgumentNullException(nameof(obj));
            }
            var type = obj as MemberInfo ?? obj.GetType();
            var attributes = type.GetCustomAttributes(typeof(T), inherit);
            if (attributes?.Length > 0) {
                attribute = (T)attributes[0];
                return true;
            }
            else {
                attribute = null;
                return false;
            }
        }

        /// <summary>
        /// Yields the fields that carry TAttribute, each with its first such attribute, from the
        /// type and, when recursive is set, from its base classes.
        /// </summary>
        public static IEnumerable<(FieldInfo item, TAttribute attribute)> GetFields<TAttribute>(this Type type,
            bool recursive = true, bool includePrivateFields = true) where TAttribute : Attribute {
            var fieldDescriptors =
                type.GetMembers<FieldInfo, TAttribute>(recursive, includePrivateFields, (t, b) => t.GetFields(b));
            return fieldDescriptors;
        }

        /// <summary>
        /// Indexers are skipped, because their values cannot be read without arguments.
        /// </summary>
        public static IEnumerable<(PropertyInfo item, TAttribute attribute)> GetProperties<TAttribute>(this Type type,
            bool recursive = true, bool includePrivateProperties = true) where TAttribute : Attribute {
            var propertyDescriptors =
                type.GetMembers<PropertyInfo, TAttribute>(recursive,
                                                          includePrivateProperties,
                                                          (t, b) => t.GetProperties(b)
                                                                     .Where(x => !x.GetIndexParameters().Any()));

            return propertyDescriptors;
        }

        /// <summary>
        /// This is a lazy iterator, so no reflection runs until the result is enumerated.
        /// DeclaredOnly makes each level return only the members declared there, so each member is
        /// reported once, derived class first: for D : B it yields D's members, then B's, then
        /// object's. The loop visits base levels with recursive false, so no level is walked twice.
        /// Attributes are looked up without inheritance, and only the first one is returned.
        /// </summary>
        private static IEnumerable<(TMember member, TAttribute attribute)> GetMembers<TMember, TAttribute>(this Type
            type,
                bool recursive, bool includePrivateMembers,
                Func<Type, BindingFlags, IEnumerable<TMember>> provider)
            where TMember : MemberInfo
            where TAttribute : Attribute {
            // Non-public members are included only when includePrivateMembers is set.
            var flags = BindingFlags.DeclaredOnly |
                        BindingFlags.Instance |
                        (includePrivateMembers ? BindingFlags.NonPublic : 0) |
                        BindingFlags.Public;
            foreach (var memberInfo in provider(type, flags)) {
                var attributes = memberInfo.GetCustomAttributes(typeof(TAttribute), false);
                if (attributes?.Length > 0) {
                    yield return (memberInfo, attributes[0] as TAttribute);
                }
            }

            if (recursive) {
                var baseType = type.BaseType;
                while (baseType != null) {
                    var descriptors = GetMembers<TMember, TAttribute>(baseType, false, includePrivateMembers, provider);
                    foreach (var memberInfo in descriptors) {
                        yield return memberInfo;
                    }

                    baseType = baseType.BaseType;
                }
            }
        }

        /// <summary>
        /// Performs the same walk without the attribute filter, yielding every member of the chosen
        /// visibility.
        /// </summary>
        private static IEnumerable<TMember> GetMembers<TMember>(this Type type,
            bool recursive, bool includePrivateMembers,
            Func<Type, BindingFlags, IEnumerable<TMember>> provider)
            where TMember : MemberInfo {
            var flags = BindingFlags.DeclaredOnly |
                        BindingFlags.Instance |
                        BindingFlags.Public;
            if (includePrivateMembers) {
                flags = flags | BindingFlags.NonPublic;
            }

            foreach (var memberInfo in provider(type, flags)) {
                yield return memberInfo;
            }

            if (recursive) {
                var baseType = type.BaseType;
                while (baseType != null) {
                    var descriptors = GetMembers<TMember>(baseType, false, includePrivateMembers, provider);
                    foreach (var memberInfo in descriptors) {
                        yield return memberInfo;
                    }
                    baseType = baseType.BaseType;
                }
            }
        }

        /// <summary>
        /// A Type argument is inspected as it is; any other object is inspected through its runtime
        /// type.
        /// </summary>
        public static IEnumerable<(FieldInfo item, TAttribute attribute)> GetFields<TAttribute>(this object obj,
            bool recursive = true, bool includePrivateFields = true) where TAttribute : Attribute
            => (obj as Type ?? obj.GetType()).GetFields<TAttribute>(recursive, includePrivateFields);

        public static IEnumerable<(PropertyInfo item, TAttribute attribute)> GetProperties<TAttribute>(
            this object obj, bool recursive = true, bool includePrivateProperties = true) where TAttribute : Attribute
            => (obj as Type ?? obj.GetType()).GetProperties<TAttribute>(recursive, includePrivateProperties);

        /// <summary>
        /// In this overload the type parameter comes before includePrivateMembers, unlike in the
        /// generic overload below.
        /// </summary>
        public static IEnumerable<DataMember> GetDataMembers(this object obj,
            bool recursive = true, Type type = null, bool includePrivateMembers = true) {
            if (obj is null) {
                throw new ArgumentNullException(nameof(obj));
            }
            else if (obj is Type) {
                throw new ArgumentException(
                    $"Extension method {nameof(GetDataMembers)} must not be called with a type instance, use overloaded method instead.");
            }

            // A given type lets the caller list obj through a base type, but it must be assignable
            // from obj's runtime type: a D instance may be listed as B, but a B instance may not
            // be listed as D.
            if (type is null) {
                type = obj.GetType();
            }
            else if (!type.IsAssignableFrom(obj.GetType())) {
                throw new ArgumentException(
                    $"Instance of type {obj.GetType()} may not be assigned to {type}");
            }

            var fieldDescriptors = type.GetMembers(recursive, includePrivateMembers, (t, b) => t.GetFields(b))
                                       .Select(f => new DataMember(obj, f));

            var propertyDescriptors = type.GetMembers(recursive, includePrivateMembers,
                                                      (t, b) => t.GetProperties(b)
                                                                 .Where(x => x.GetIndexParameters().Length == 0))
                                          .Select(p => { return new DataMember(obj, p); });

            // Fields come before properties. ToArray builds each DataMember once, so enumerating
            // the result again reuses the same objects.
            return fieldDescriptors.Concat(propertyDescriptors).ToArray();
        }

        public static IEnumerable<(DataMember, TAttribute)> GetDataMembers<TAttribute>(this object obj,
            bool recursive = true, bool includePrivateMembers = true, Type type = null) where TAttribute : Attribute {
            if (obj is null) {
                throw new ArgumentNullException(nameof(obj));
            }
            else if (obj is Type) {
                throw new ArgumentException(
                    $"Extension method {nameof(GetDataMembers)} must not be called with a type instance, use overloaded method instead.");
            }

            if (type is null) {
                type = obj.GetType();
            }
            else if (!type.IsAssignableFrom(obj.GetType())) {
                throw new ArgumentException(
                    $"Instance of type {obj.GetType()} may not be assigned to {type}");
            }

            // This Select is the (item, attribute) overload defined below, so f is the member and
            // a is its attribute.
            var fieldDescriptors = type.GetFields<TAttribute>(recursive, includePrivateMembers)
                                       .Select((f, a) => (new DataMember(obj, f), a));
            var propertyDescriptors = type.GetProperties<TAttribute>(recursive, includePrivateMembers)
                                          .Select((p, a) => (new DataMember(obj, p), a));

            return fieldDescriptors.Concat(propertyDescriptors).ToArray();
        }

        /// <summary>
        /// A type-only version of the listing, where DataMemberInfo objects describe members
        /// without an instance.
        /// </summary>
        public static IEnumerable<DataMemberInfo> GetDataMembers(this Type type,
            bool recursive = true, bool includePrivateMembers = true) {
            var fieldDescriptors = type.GetMembers(
                                           recursive, includePrivateMembers,
                                           (t, b) => t.GetFields(b))
                                       .Select(f => new DataMemberInfo(f));
            var propertyDescriptors = type.GetMembers(
                                                      recursive, includePrivateMembers,
                                                      (t, b) => t.GetProperties(b)
                                                                 .Where(x => x.GetIndexParameters().Length == 0))
                                          .Select(p => { return new DataMemberInfo(p); });

            return fieldDescriptors.Concat(propertyDescriptors).ToArray();
        }

        /// <summary>
        /// Works like the overload above, restricted to members that carry TAttribute, each paired
        /// with its first such attribute.
        /// </summary>
        public static IEnumerable<(DataMemberInfo dmi, TAttribute attr)> GetDataMembers<TAttribute>(this Type type,
            bool recursive = true, bool includePrivateMembers = true) where TAttribute : Attribute {
            var fieldDescriptors = type.GetFields<TAttribute>(recursive, includePrivateMembers)
                                       .Select((f, a) => (new DataMemberInfo(f), a));
            var propertyDescriptors = type.GetProperties<TAttribute>(recursive, includePrivateMembers)
                                          .Select((p, a) => (new DataMemberInfo(p), a));

            return fieldDescriptors.Concat(propertyDescriptors).ToArray();
        }

        /// <summary>
        /// Unpacks each (item, attribute) tuple into two arguments for the selector.
        /// </summary>
        public static IEnumerable<TResult> Select<TItem, TAttribute, TResult>(
            this IEnumerable<(TItem item, TAttribute attribute)> source, Func<TItem, TAttribute, TResult> selector)
            where TAttribute : Attribute
            => source.Select(x => selector(x.item, x.attribute));

        /// <summary>
        /// Filters (item, attribute) tuples with a two-argument predicate and passes matching
        /// tuples through unchanged.
        /// </summary>
        public static IEnumerable<(TItem item, TAttribute attribute)> Where<TItem, TAttribute>(
            this IEnumerable<(TItem item, TAttribute attribute)> source, Func<TItem, TAttribute, bool> predicate)
            where TAttribute : Attribute
            => source.Where(x => predicate(x.item, x.attribute));

        /// <summary>
        /// Wraps a single value, null included, in a one-element array.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T obj) => new[] { obj };
    }
}
