using System;
using galverex.TypeExtensions;
using System.Xml;

namespace galverex.TypeConverters
{
    /// <summary>
    /// A convenience class to help with XML serialization. Don't forget to call the BaseClass's functions in any derived class.
    /// </summary>
    /// <example><code>
    /// public class VersionTypeConverter : ITypeConverter
    /// {
    ///     public XmlNode ConvertToXml(XmlDocument doc, string name, object obj)
    ///     {
    ///         var node = base.ConvertToXml(doc, name, obj); // Don't forget to call the BaseClass's function.
    ///         var objVersion = obj as Version;
    ///         if (objVersion == null)
    ///             throw new ArgumentException("Version expected");
    ///         node.InnerText = string.Format("{0}.{1}.{2}.{3}",
    ///         objVersion.Major,
    ///         objVersion.Minor,
    ///         objVersion.Build,
    ///         objVersion.Revision);
    ///         return node;
    ///     }
    ///
    ///     public object ConvertFromXml(XmlNode node)
    ///     {
    ///         base.ConvertFromXml(node); // Don't forget to call the BaseClass's function.
    ///         var ver = Version.Parse(node.InnerText);
    ///         return ver;
    ///     }
    /// }
    /// </code></example>
    public abstract class TypeConverter : ITypeConverter
    {
        private readonly NamingConvention _namingConvention;

        /// <summary>
        /// FullName is the default naming when a subclass does not choose one.
        /// </summary>
        protected TypeConverter(Type t, NamingConvention namingConvention= NamingConvention.FullName)
        {
            LinkedType = t;

            _namingConvention = namingConvention;
        }

        /// <summary>
        /// Gets a string that specifies the type of the object. In XML serialization this is written to the 'Type'
        /// attribute of the node. The default implementation returns the name of the linked type according to the naming convention.
        /// </summary>
        public virtual string TypeName
        {
            // This is the name ConvertToXml writes to the Type attribute and one of the two names
            // ConvertFromXml accepts.
            get
            {
                string name;
                switch (_namingConvention)
                {
                    case NamingConvention.Name:
                        name = LinkedType.Name;
                        break;
                    case NamingConvention.FullName:
                        name = LinkedType.FullName;
                        break;
                    case NamingConvention.AssemblyQualifiedName:
                        name = LinkedType.AssemblyQualifiedName;
                        break;
                    case NamingConvention.PrettyName:
                        // Angle brackets become braces, e.g. "List<int>" is written as
                        // "List{int}".
                        name = LinkedType.GetPrettyName().Replace('<', '{').Replace('>', '}');
                        break;
                    case NamingConvention.PrettyFullName:
                        name = LinkedType.GetPrettyFullName().Replace('<', '{').Replace('>', '}');
                        break;
                    case NamingConvention.UserDefined:
                        // UserDefined has no name of its own. A subclass that uses it must
                        // override TypeName, or every XML conversion throws here.
                        throw new Exception("User defined naming convention requires TypeName property to be overridden.");
                    default:
                        throw new NotSupportedException(String.Format("Unsupported naming convention: {0}", _namingConvention));
                }

                return name;
            }
        }

        public Type LinkedType { get; }

        /// <summary>
        /// Serialize an object using the TypeConverter into an XmlNode. The default implementation simply 
        /// creates an element with the given name and adds an 'Type' attribute with the value of the TypeName 
        /// property. 
        /// </summary>
        /// <param name="doc">The containing document.</param>
        /// <param name="name">Name of the element node.</param>
        /// <param name="obj">Object to serialize into XML representation</param>
        /// <returns>The element node containing the XML representation of the object.</returns>
        public virtual XmlNode ConvertToXml(XmlDocument doc, string name, object obj)
        {
            // The type must match exactly, so instances of derived types are rejected. Null passes
            // this check and goes on to ConvertToString.
            if (obj != null && obj.GetType() != LinkedType)
                throw new ArgumentException($"Invalid type '{obj.GetType()}', expected instance of {LinkedType.GetPrettyName()} instead.", nameof(obj));

            var node = doc.CreateElement(name);
            String objStr = ConvertToString(obj);
            // A null or empty string leaves the element without a text node.
            if (!string.IsNullOrEmpty(objStr))
            {
                node.InnerText = objStr;
            }

            var attr = doc.CreateAttribute("Type");
            attr.InnerText = TypeName;
            node.Attributes.Append(attr);

            return node;
        }

        public abstract string ConvertToString(object obj);

        /// <summary>
        /// Deserialize an object from an XmlNode. 
        /// </summary>
        /// <param name="node">The element containing the XML representation of the the object.</param>
        /// <returns>An object which was deserialized from the XmlElement.</returns>
        public virtual object ConvertFromXml(XmlNode node)
        {
            // The node must carry a Type attribute; without one the indexer returns null and this
            // line throws.
            var typeName = node.Attributes["Type"].InnerText;

            // Either this converter's TypeName or the assembly-qualified name is accepted, so
            // nodes written with either form read back.
            if (typeName != TypeName && typeName != LinkedType.AssemblyQualifiedName)
                throw new ArgumentException("Invalid type '" + typeName + "', expected " + LinkedType.GetPrettyName() + " instead.", nameof(node));

            // An element without text gives an empty string here, not null.
            return ConvertFromString(node.InnerText);
        }

        public abstract object ConvertFromString(string value);

        /// <summary>
        /// An enumeration to specify the naming convention used by parameter nodes for Type entries. 
        /// </summary>
        public enum NamingConvention
        {
            /// <summary>
            /// Name
            /// </summary>
            Name = 1,

            /// <summary>
            /// <see cref="System.Type.FullName"/>
            /// </summary>
            FullName = 2,

            /// <summary>
            /// <see cref="System.Type.AssemblyQualifiedName"/>
            /// </summary>
            AssemblyQualifiedName = 3,

            /// <summary>
            /// User defined naming convention.
            /// </summary>
            UserDefined = 4,

            /// <summary>
            /// <see cref="System.Type.GetPrettyName()"/>
            /// </summary>
            PrettyName = 5,

            /// <summary>
            /// <see cref="System.Type.GetPrettyFullName()"/>
            /// </summary>
            PrettyFullName = 6,

            /// <summary>
            /// Alias for <see cref="FullName"/>.
            /// </summary>
            Default = FullName
        }
    }

    /// <summary>
    /// Typed base class. The object-based members are sealed and forward to the typed Convert
    /// overloads; subclasses supply the XmlNode overloads.
    /// </summary>
    public abstract class TypeConverter<T> : TypeConverter
    {
        protected TypeConverter(NamingConvention namingConvention = NamingConvention.FullName) : base(typeof(T),
            namingConvention)
        {
        }

        public sealed override object ConvertFromString(string value)
        {
            return Convert(value);
        }

        public sealed override string ConvertToString(object obj)
        {
            // The cast throws InvalidCastException for an object of another type.
            return Convert((T)obj);
        }

        /// <summary>
        /// Unless overridden, every string reads as default(T).
        /// </summary>
        public virtual T Convert(string value)
        {
            return default;
        }

        /// <summary>
        /// Unless overridden, every object writes as null, which leaves the element without text.
        /// </summary>
        public virtual string Convert(T obj)
        {
            return null;
        }

        public sealed override object ConvertFromXml(XmlNode node)
        {
            // The base call only checks the Type attribute. Its result is discarded and the typed
            // overload reads the node.
            base.ConvertFromXml(node);

            return Convert(node);
        }

        public sealed override XmlNode ConvertToXml(XmlDocument doc, string name, object obj)
        {
            // The base builds the element, its Type attribute and its text first; the typed
            // overload then receives that node to adjust.
            return Convert(doc, base.ConvertToXml(doc, name, obj), (T)obj);
        }

        protected abstract XmlNode Convert(XmlDocument doc, XmlNode node, T obj);

        protected abstract T Convert(XmlNode node);
    }
}
