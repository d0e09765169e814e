using System.Xml;

namespace galverex.IO.Xml
{
    /// <summary>
    /// A <see cref="XmlElement"/> that represents the <see cref="XmlNodeType.XmlDeclaration"/> node type.
    /// </summary>
    public class XmlDocument : XmlElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDocument"/> class for writing.
        /// </summary>
        public XmlDocument(XmlWriter w) : base(w)
        {
            // Writes an XML declaration. When the writer's settings omit the declaration, as
            // ToXmlString does, nothing is emitted.
            XmlWriter.WriteStartDocument();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDocument"/> class for reading.
        /// </summary>
        public XmlDocument(XmlReader r) : base(r)
        {
            // Stops at the XML declaration, or at the first tag when there is none (ToXmlString
            // omits it), or at the end of the input.
            while (XmlReader.NodeType != XmlNodeType.XmlDeclaration && XmlReader.NodeType != XmlNodeType.Element && XmlReader.Read())
            {
            }
        }

        /// <summary>
        /// Command the closing of the document.
        /// </summary>
        public override void Dispose()
        {
            // Only writer-bound documents close anything; for readers this does nothing.
            if (XmlWriter != null)
            {
                XmlWriter.WriteEndDocument();
                XmlWriter.Flush();
            }
        }
    }
}
