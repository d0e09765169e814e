/*
 * Serializes a Link as its bare target text. Reading wraps the text unchanged, and writing
 * anything but a Link throws.
 */
using System;
using galverex.TypeConverters;

namespace galverex.Translator
{
    public class LinkTypeConverter : TypeConverters.TypeConverter
    {
        public LinkTypeConverter() : base(typeof(Link), NamingConvention.UserDefined)
        {
        }

        /// <summary>
        /// Required, because the UserDefined naming convention makes the base TypeName throw.
        /// </summary>
        public override string TypeName => "Link";

        public override object ConvertFromString(string value)
        {
            return new Link() { Target = value };
        }

        public override string ConvertToString(object obj)
        {
            if (obj is Link link)
            {
                return link.Target;
            }
            throw new ArgumentException("Link expected");
        }
    }
}
