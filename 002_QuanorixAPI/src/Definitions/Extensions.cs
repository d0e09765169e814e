/*
 * Two extension helpers: one checks whether a string names a serial COM port, the other returns
 * the Description attribute text of an enum value, falling back to the value's name.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Reflection;

namespace Quanorix.API.Definitions
{
    public static class Extensions
    {
        public static bool IsValidComport( this string comPort)
        {
            if (string.IsNullOrWhiteSpace(comPort))
                return false;

            // The text is trimmed and upper-cased first, so " com3 " passes. The pattern is not
            // anchored, so "PORT COM12" passes too, while "MYCOM3" fails because no word boundary
            // comes before COM.
            return Regex.IsMatch(comPort.Trim().ToUpper(), @"\bCOM\d+\b");
        }

        public static string GetDescription<T>(this T enumValue) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
                return null;

            string description = enumValue.ToString();
            var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());

            if (fieldInfo != null)
            {
                object[] attrs = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attrs != null && attrs.Length > 0)
                    description = ((DescriptionAttribute)attrs[0]).Description;
            }

            return description;
        }
    }
}
