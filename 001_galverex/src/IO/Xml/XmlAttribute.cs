using System.Xml;

namespace galverex.IO.Xml
{
    /// <summary>
    /// A <see cref="XmlElement"/> that represents the <see cref="XmlNodeType.Attribute"/> node type.
    /// </summary>
    public class XmlAttribute : XmlElement
    {
        /// <summary>
        /// The writer must be positioned inside an open start tag, or writing the attribute fails.
        /// </summary>
        internal XmlAttribute(XmlWriter w, string name, string value) : base(w)
        {
            Name = name;
            Value = value;

            XmlWriter.WriteStartAttribute(name);
            XmlWriter.WriteValue(value);
            XmlWriter.WriteEndAttribute();
        }
        internal XmlAttribute(XmlReader w, string name) : base(w)
        {
            Name = name;
            // Returns null when the attribute is missing; the typed overloads then fail to parse
            // it.
            Value = XmlReader.GetAttribute(name);
        }
        internal XmlAttribute(XmlReader w, string name, out string value) : base(w)
        {
            Name = name;
            Value = XmlReader.GetAttribute(name);
            value = Value;
        }

        /// <summary>
        /// Gets the overall name of the attribute.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public override void Dispose() { }
    }
}
