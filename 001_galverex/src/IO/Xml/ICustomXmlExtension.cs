using System.Text;
using System.Xml;

namespace galverex.IO.Xml
{
    /// <summary>
    /// Extension methods for objects that are able to serialize to xml.
    /// </summary>
    public static class ICustomXmlExtension
    {
        /// <summary>
        /// Serialize an object to a xml string.
        /// </summary>
        /// <param name="obj">The object (extension).</param>
        public static string ToXmlString(this ICustomXml obj)
        {
            StringBuilder xmlBuilder = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = true
            };

            // The writer and the document are both disposed. The document's Dispose writes the end
            // of the document and flushes the writer.
            using (XmlWriter w = XmlWriter.Create(xmlBuilder, settings))
            using (XmlDocument doc = new XmlDocument(w))
            {
                obj.SerializeCustomXML(doc);
                w.Flush();

                // Reading the builder inside the using block relies on the explicit Flush above;
                // the document's closing output is written only at dispose and is not part of this
                // string.
                return xmlBuilder.ToString();
            }
        }
    }
}
