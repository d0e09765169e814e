/*
 * RelativeLink only marks a target as relative to the translation prefix. Its converter mirrors
 * the Link converter under type name "RelativeLink", which lets the dictionary loader tell the two
 * apart and prefix the target.
 */
using System;

namespace galverex.Translator
{
    public class RelativeLink : Link
    {
    }
    public class RelativeLinkTypeConverter : TypeConverters.TypeConverter
    {
        public RelativeLinkTypeConverter() : base(typeof(RelativeLink), NamingConvention.UserDefined)
        {
        }

        public override string TypeName => "RelativeLink";

        public override object ConvertFromString(string value)
        {
            return new RelativeLink() { Target = value };
        }

        public override string ConvertToString(object obj)
        {
            if (obj is RelativeLink link)
            {
                return link.Target;
            }
            throw new ArgumentException("RelativeLink expected");
        }
    }
}
