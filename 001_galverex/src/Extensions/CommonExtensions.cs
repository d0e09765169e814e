using System;
using System.Linq;
using galverex.TypeConverters;

namespace galverex.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException when the value is null, else returns it so calls can chain.
        /// </summary>
        public static T ThrowIfNull<T>(this T value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
            return value;
        }

        /// <summary>
        /// Runs the function; an exception of type TEx gives valueOnException instead.
        /// </summary>
        public static TResult Catch<TEx, TResult>(this Func<TResult> func, TResult valueOnException) where TEx : Exception
        {
            try
            {
                return func();
            }
            catch (TEx)
            {
                return valueOnException;
            }
        }

        /// <summary>
        /// The [Description] text of the enum value, or its name if it has none.
        /// </summary>
        public static string ToDescriptionString(this Enum value)
        {
            var converter = (System.ComponentModel.TypeConverter)Activator.CreateInstance(typeof(EnumDescriptionTypeConverter<>).MakeGenericType(value.GetType()));
            return converter.ConvertToString(value);
        }

        /// <summary>
        /// 22-character URL-safe Base64 form of the Guid.
        /// </summary>
        public static string ToShortString(this Guid guid)
        {
            return Convert.ToBase64String(guid.ToByteArray()).Substring(0, 22).Replace('/', '_').Replace('+', '-');
        }

        public static bool IsInSet<T>(this T value, params T[] set)
        {
            return set.Contains(value);
        }
    }
}
