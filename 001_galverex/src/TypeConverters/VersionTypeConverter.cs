using System;
using galverex.Serialization.ParameterNodes;
using System.Xml;

namespace galverex.TypeConverters
{
    /// <summary>
    /// A type converter to convert Version objects to string and back.
    /// </summary>
    public sealed class VersionTypeConverter : TypeConverter<System.Version>
    {
        public VersionTypeConverter() : base(NamingConvention.FullName) 
        {

        }

        public override Version Convert(string value)
        {
            try
            {
                return Version.Parse(value);
            }
            catch
            {
                // If the text is not a version string, the binary-string form is tried; when that
                // fails too, the bare throw rethrows the Version.Parse exception.
                try
                {
                    return (Version)ParameterNode.CreateObjectFromBinaryString(value);
                }
                catch
                {
                }

                throw;
            }
        }

        public override string Convert(Version obj)
        {
            if (obj != null)
                return obj.ToString();

            return null;
        }

        protected override XmlNode Convert(XmlDocument doc, XmlNode node, Version obj)
        {
            node.InnerText = Convert(obj);
            return node;
        }

        protected override Version Convert(XmlNode node)
        {
            return Convert(node.InnerText);
        }
    }
}
