using System;
using System.Xml;

namespace galverex.TypeConverters
{
    #region Interfaces
    public interface ITypeConverter
    {
        string TypeName { get; }
        /// <summary>
        /// The type handled by the string and XML conversions below.
        /// </summary>
        Type LinkedType { get; } // corresponding type

        object ConvertFromString(string value);
        string ConvertToString(object obj);

        /// <summary>
        /// Builds the node using the given document, so it can be inserted into that document.
        /// </summary>
        XmlNode ConvertToXml(XmlDocument doc, string name, object obj);
        object ConvertFromXml(XmlNode node);
    }

    public interface IConverter
    {
        Type SourceType { get; }
        Type DestType { get; }

        /// <summary>
        /// Non-generic entry point, which callers can use when the types are known only through
        /// SourceType and DestType.
        /// </summary>
        object Convert(object src);
    }

    public interface IConverter<TSource, TDest> : IConverter
    {
        TDest Convert(TSource src);
    }
    #endregion
}
