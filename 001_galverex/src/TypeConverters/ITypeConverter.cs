/*
 * Contract for converting objects of one linked type to and from strings and XML nodes.
 */
using System;
using System.Xml;

namespace galverex.TypeConverters
{
    #region Interfaces
    public interface ITypeConverter
    {
        string TypeName { get; }
        Type LinkedType { get; } // corresponding type

        object ConvertFromString(string value);
        string ConvertToString(object obj);

        /// <summary>
        /// The owning document and a node name are passed in because System.Xml nodes are created
        /// through their XmlDocument.
        /// </summary>
        XmlNode ConvertToXml(XmlDocument doc, string name, object obj);
        object ConvertFromXml(XmlNode node);
    }

    #endregion
}
