using System;
using System.Xml;

namespace galverex.IO.Xml
{
    /// <summary>
    /// A <see cref="XmlElement"/> that represents the <see cref="XmlNodeType.ProcessingInstruction"/> node type.
    /// </summary>
    public class XmlStylesheet : XmlElement
    {
        internal XmlStylesheet(XmlWriter w, string path) : base(w)
        {
            Path = path;

            // The path is inserted unescaped; a quote in it ends the href value early.
            w.WriteProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + Path + "\"");
        }

        internal XmlStylesheet(XmlReader r) : base(r)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the path of a xml stylesheet.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public override void Dispose() { }
    }
}
