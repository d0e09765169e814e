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
            // Skips forward to the next text node. There is no end-of-stream check, so if no text
            // follows, Read keeps returning false and the loop never ends.
            while (XmlReader.NodeType != XmlNodeType.Text)
                XmlReader.Read();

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
