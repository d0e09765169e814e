using System.Xml;
namespace galverex.IO.Xml
{
    /// <summary>
    /// A <see cref="XmlElement"/> that represents the <see cref="XmlNodeType.Comment"/> node type.
    /// </summary>
    public class XmlComment : XmlElement
    {
        /// <summary>
        /// Written straight away; the object holds no state, so disposing it does nothing.
        /// </summary>
        internal XmlComment(XmlWriter w, string text) : base(w)
        {
            XmlWriter.WriteComment(text);
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public override void Dispose() { }
    }
}
