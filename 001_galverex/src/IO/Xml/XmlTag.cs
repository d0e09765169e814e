using galverex.Serialization.ParameterNodes;
using System.Xml;

namespace galverex.IO.Xml
{
    /// <summary>
    /// A <see cref="XmlElement"/> that represents the <see cref="XmlNodeType.Element"/> node type.
    /// </summary>
    public class XmlTag : XmlElement
    {
        private string _name;

        internal XmlTag(XmlWriter w, string name) : base(w)
        {
            _name = name;

            XmlWriter.WriteStartElement(name);
        }
        internal XmlTag(XmlReader r, string name) : base(r)
        {
            _name = name;

            // Advances to the next start tag with this name, skipping anything else, including
            // other elements; the end of the input throws.
            while (XmlReader.NodeType != XmlNodeType.Element ||
                   XmlReader.Name != name)
                if (!XmlReader.Read())
                    throw new XmlException($"No tag <{name}> before the end of the input.");
        }

        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Finalizes the <see cref="XmlTag"/> instance.
        /// </summary>
        public override void Dispose()
        {
            if (XmlWriter != null)
            {
                XmlWriter.WriteEndElement();
            }
            else
            {
                // An empty tag like <a/> has no end tag, so the reader stays where it is.
                if (!XmlReader.IsEmptyElement)
                {
                    // Stops at the first end tag of any element, or at the end of the input; in
                    // nested content this may be a child's end tag rather than this element's.
                    while (XmlReader.NodeType != XmlNodeType.EndElement && XmlReader.Read())
                    {
                    }
                }
            }
        }
    }
}
