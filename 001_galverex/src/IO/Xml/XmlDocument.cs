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
            // The input must contain an XML declaration. The loop has no end-of-stream check, so
            // without one it never finishes.
            while (XmlReader.NodeType != XmlNodeType.XmlDeclaration)
                XmlReader.Read();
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
