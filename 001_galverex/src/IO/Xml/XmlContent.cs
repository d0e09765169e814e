using System.Xml;

namespace galverex.IO.Xml
{
    /// <summary>
    /// A <see cref="XmlElement"/> that represents the <see cref="XmlNodeType.Text"/> node type.
    /// </summary>
    public class XmlContent : XmlElement
    {
        /// <summary>
        /// WriteValue escapes the text for XML.
        /// </summary>
        internal XmlContent(XmlWriter w, string content) : base(w)
        {
            Content = content;
            XmlWriter.WriteValue(content);
        }
        internal XmlContent(XmlReader r) : base(r)
        {
            // Skips forward to the next text node; the end of the input throws.
            while (XmlReader.NodeType != XmlNodeType.Text)
                if (!XmlReader.Read())
                    throw new XmlException("No text before the end of the input.");

            Content = XmlReader.Value;
        }

        /// <summary>
        /// Gets the content of the node.
        /// </summary>
        public string Content { get; }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public override void Dispose() { }
    }
}
