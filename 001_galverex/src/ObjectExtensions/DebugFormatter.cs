/*
 * Builds a readable debug string for any object. Values of a fixed set of primitive-like types are
 * formatted with Convert.ToString, and null becomes "null". Other objects are written as "{ Name:
 * value, ... }" from their public readable fields and properties, recursing into member values.
 * The depth argument bounds the recursion, and a failure while reading members ends the listing
 * with a marker instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using galverex.CollectionExtensions;
using galverex.TypeExtensions;

namespace galverex.ObjectExtensions {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class DebugFormatter {
        /// <summary>
        /// Depth counts the nesting levels still allowed. With depth 2, an object's members are
        /// formatted at depth 1 and their members at depth 0, and the members of an object
        /// formatted at depth 0 show only "..". The result is always a string, though it is typed
        /// as object.
        /// </summary>
        public static object GetObjectDebugString(this object obj, int depth = 2) {
            // This is reached only when a caller passes a negative depth directly, because
            // recursion stops at 0.
            if (depth < 0) {
                return "..";
            }

            if (obj is null) {
                return "null";
            }

            // Lookup uses the exact runtime type, so any type missing from the table, including
            // subclasses and enums, goes through the member listing.
            if (_formatters.TryGetValue(obj.GetType(), out var formatter)) {
                return formatter.Invoke(obj);
            }
            else {
                var sb = new StringBuilder();
                sb.Append("{ ");

                var isFirst = true;
                // Any exception while enumerating or reading members is caught. The text built so
                // far is kept and the marker appended, giving output such as "{ A: 1, B: --access
                // failed-- }".
                try {
                    obj.GetDataMembers(includePrivateMembers: false)
                       .Where(x => x.CanRead)
                       .ForEach(x => {
                                    // The lambda captures isFirst, so separators go only between
                                    // members.
                                    if (isFirst) {
                                        isFirst = false;
                                    }
                                    else {
                                        sb.Append(", ");
                                    }

                                    sb.Append(x.Name);
                                    sb.Append(": ");

                                    if (depth == 0) {
                                        sb.Append("..");
                                    }
                                    else {
                                        var o = x.Value;
                                        sb.Append(o.GetObjectDebugString(depth - 1));
                                    }
                                });
                }
                catch {
                    sb.Append("--access failed--");
                }

                sb.Append(" }");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Each listed type maps to Convert.ToString. The explicitly typed Func variable selects
        /// the overload that takes an object from the method group.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, string>>
            _formatters = (new Type[]{
                              typeof(byte),
                              typeof(sbyte),
                              typeof(short),
                              typeof(ushort),
                              typeof(int),
                              typeof(uint),
                              typeof(long),
                              typeof(ulong),
                              typeof(float),
                              typeof(double),
                              typeof(char),
                              typeof(string),
                              typeof(decimal),
                              typeof(bool),
                              typeof(DateTime),
                              typeof(TimeSpan)
                          })
               .ToDictionary(x => x,
                             _ => {
                                 Func<object, string> func = Convert.ToString;
                                 return func;
                             });
    }
}
