using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using galverex.StringManipulations;
using galverex.TypeConverters;
using galverex.TypeExtensions;

namespace galverex.Serialization.ParameterNodes
{
    /// <summary>
    /// An ordered tree of named values that objects are saved to and built from. Values stay live
    /// objects until the node is written as XML.
    /// </summary>
    public class ParameterNode : IEnumerable<ParameterNodeItem>, ICloneable
    {
        /// <summary>
        /// Format version; all names are aliases of the one version written.
        /// </summary>
        public enum Version
        {
            /// <summary>
            /// Read casts any integer Version attribute to this enum, so unknown numbers survive as
            /// unnamed values.
            /// </summary>
            _210 = 210,
            V2 = _210,
            Version2 = _210,
            CURRENT = _210
        }

        private const string RootName = "Parameters";
        private const string ItemFormat = "Item{0}";

        /// <summary>
        /// One lock guards all four registry dictionaries below, and every access to them takes it.
        /// </summary>
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, ITypeConverter> _convertersByType = new Dictionary<Type, ITypeConverter>();
        private static readonly Dictionary<string, ITypeConverter> _convertersByName = new Dictionary<string, ITypeConverter>();
        /// <summary>
        /// Maps a FullName to its type. It is checked before any assembly search.
        /// </summary>
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        /// <summary>
        /// Maps an old namespace prefix to its new prefix. FindType uses these only after the
        /// normal lookups fail.
        /// </summary>
        private static readonly Dictionary<string, string> _redirects = new Dictionary<string, string>();
        private static readonly Log.Logger _logger = new Log.Logger(nameof(ParameterNode));

        private readonly List<ParameterNodeItem> _items = new List<ParameterNodeItem>();
        /// <summary>
        /// _index and _items hold the same items: _index for lookup by key, _items for write order.
        /// Add keeps them in step.
        /// </summary>
        private readonly Dictionary<string, ParameterNodeItem> _index = new Dictionary<string, ParameterNodeItem>();
        private Type _type;
        private string _typeName;

        /// <summary>
        /// Runs once, before the first use of any member of the class.
        /// </summary>
        static ParameterNode()
        {
            new Core.LibraryInitializer().Initialize();
        }

        public ParameterNode() : this((string)null, false)
        {
        }

        public ParameterNode(string name, bool unused)
        {
            Name = name;
        }

        public ParameterNode(Type type, bool unused) : this(type?.Name, false)
        {
            Type = type;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The type the node was made from or is built into; null when unknown.
        /// </summary>
        private Type Type
        {
            get => _type;
            set
            {
                _type = value;
                // WriteNode writes _typeName as the Type attribute. ReadNode sets both fields
                // directly so that an unresolved name is kept.
                _typeName = value == null ? null : TypeToName(value);
            }
        }

        /// <summary>
        /// Extra values written as XML attributes.
        /// </summary>
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public Version NodeVersion { get; set; } = Version._210;

        /// <summary>
        /// Throws KeyNotFoundException for a missing key and returns the stored value without
        /// conversion.
        /// </summary>
        public object this[string key] => _index[key].Value;

        /// <summary>
        /// The value is compared case-insensitively. A missing tag or any other value means the
        /// node is not a collection.
        /// </summary>
        private bool IsCollection => Tags.TryGetValue("Collection", out var c) && string.Equals(c, "true", StringComparison.OrdinalIgnoreCase);

        public bool ContainsKey(string key) => _index.ContainsKey(key);

        public bool TryGetValue(string key, out object value)
        {
            var found = _index.TryGetValue(key, out var item);
            value = found ? item.Value : null;
            return found;
        }

        public void Add(string key, object value)
        {
            var item = new ParameterNodeItem(key, value);
            // Dictionary.Add throws on a duplicate key before _items changes, so the two lists
            // never diverge.
            _index.Add(key, item);
            _items.Add(item);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key; child nodes are built into T, strings and
        /// enums converted.
        /// </summary>
        public T GetValue<T>(string key)
        {
            if (!_index.TryGetValue(key, out var item))
                throw new KeyNotFoundException($"Key \"{key}\" not found in node \"{Name}\".");
            // A stored null becomes default(T) for non-nullable value types and null otherwise.
            return (T)ConvertValue(item.Value, typeof(T));
        }

        public T GetValue<T>(string key, T def)
        {
            // def is returned only for a missing key. A present key whose value fails to convert
            // still throws.
            return ContainsKey(key) ? GetValue<T>(key) : def;
        }

        /// <summary>
        /// Builds an object of T (or of the node's own type, if it derives from T) from this node.
        /// </summary>
        public T GetValue<T>()
        {
            // A node without a Type, asked for as object, is returned itself rather than built.
            return (T)BuildObject(this, typeof(T));
        }

        /// <summary>
        /// Logs the warnings found for the type of obj, except those its [ParameterNode] suppresses.
        /// </summary>
        public void AnalyseParameterNode(IParameterNode obj)
        {
            var t = obj.GetType();
            var attr = GetNodeAttribute(t);
            var suppress = attr?.SuppressWarnings ?? Warnings.None;
            var messages = new List<string>();
            // Each check is skipped when its flag is set in SuppressWarnings.
            if (attr == null && !(obj is IParameterNodeSerializable) && !suppress.HasFlag(Warnings.SuppressMissingSerializableTypeAttribute))
                messages.Add("has neither [ParameterNode] nor GetConfig/SetConfig");
            if (attr != null && attr.AutoPropertySerialization && !GetSerializableMembers(t, attr.AutoBaseClassSerialization).Any() &&
                !(obj is IParameterNodeSerializable) && !suppress.HasFlag(Warnings.SuppressMissingSerializablePropertyAttribute))
                messages.Add("has no [ParameterNodeProperty] member");
            // Value types are not checked, because Activator can always create them without a
            // declared constructor.
            if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                messages.Add($"has no parameterless constructor ({Warnings.EmptyConstructor})");
            foreach (var message in messages)
                _logger.Warning($"Serializing {t.FullName}: type {message}.", Log.LogItemCategory.PROGRAMMER);
        }

        /// <summary>
        /// Deep copy through XML, so live objects held in the node are not shared.
        /// </summary>
        public object Clone()
        {
            // Takes the first node of the read document. Its Type is resolved again from the
            // written name.
            return FromString(ToString())[0];
        }

        /// <summary>
        /// The node as an XML document that FromString reads back.
        /// </summary>
        public override string ToString()
        {
            return ToString(new ParameterNodeCollection(this));
        }

        public IEnumerator<ParameterNodeItem> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #region Registries

        /// <summary>
        /// Type names beginning with oldNamespace are looked up in newNamespace as well.
        /// </summary>
        public static void RegisterNamespaceRedirect(string oldNamespace, string newNamespace)
        {
            // A later call for the same old namespace replaces the earlier target.
            lock (_lock)
                _redirects[oldNamespace] = newNamespace;
        }

        /// <summary>
        /// Registers every type of the assembly that is marked [ParameterNode] or implements
        /// IParameterNode.
        /// </summary>
        public static void RegisterAllSerializableTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, the ones that did load are still registered.
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (var t in types)
            {
                if (IsNodeCapable(t))
                    RegisterSerializableType(t);
            }
        }

        public static void RegisterSerializableType(Type type)
        {
            lock (_lock)
                _types[type.FullName] = type;
        }

        public static bool TryRegisterEnumType<T>()
        {
            if (!typeof(T).IsEnum)
                return false;
            RegisterSerializableType(typeof(T));
            RegisterTypeConverter(new EnumTypeConverter(typeof(T)), false);
            return true;
        }

        public static void RegisterTypeConverter<T>(bool overwrite) where T : ITypeConverter, new()
        {
            RegisterTypeConverter(new T(), overwrite);
        }

        /// <summary>
        /// Without overwrite an existing converter for the same type is kept.
        /// </summary>
        public static void RegisterTypeConverter(ITypeConverter converter, bool overwrite)
        {
            lock (_lock)
            {
                // The check and the write share one lock, so of two concurrent registrations
                // without overwrite the first is kept.
                if (!overwrite && _convertersByType.ContainsKey(converter.LinkedType))
                    return;
                _convertersByType[converter.LinkedType] = converter;
                // The name index is overwritten too. Two converters sharing a TypeName leave the
                // last one registered findable by name.
                _convertersByName[converter.TypeName] = converter;
            }
        }

        /// <summary>
        /// The converter registered for exactly this type, one made on demand for enums, or null.
        /// </summary>
        public static ITypeConverter GetTypeConverter(Type type)
        {
            lock (_lock)
            {
                if (_convertersByType.TryGetValue(type, out var converter))
                    return converter;
            }
            // Enums get a converter on first use. Registering without overwrite keeps one another
            // thread added in the meantime.
            if (!type.IsEnum)
                return null;
            RegisterTypeConverter(new EnumTypeConverter(type), false);
            // The second call finds the just-registered converter under the lock.
            return GetTypeConverter(type);
        }

        private static ITypeConverter GetTypeConverter(string typeName)
        {
            lock (_lock)
            {
                if (_convertersByName.TryGetValue(typeName, out var converter))
                    return converter;
            }
            // An enum with no converter yet is found by its type name and gets one on demand.
            var type = GetType(typeName, false);
            return type != null && type.IsEnum ? GetTypeConverter(type) : null;
        }

        public static string ConvertToString(object obj)
        {
            // null maps to null instead of throwing.
            if (obj == null)
                return null;
            var converter = GetTypeConverter(obj.GetType()) ?? throw new TypeNotSupportedException(obj.GetType(), "No type converter registered for " + obj.GetType().FullName);
            return converter.ConvertToString(obj);
        }

        public static T ConvertFromString<T>(string str)
        {
            var converter = GetTypeConverter(typeof(T)) ?? throw new TypeNotSupportedException(typeof(T), "No type converter registered for " + typeof(T).FullName);
            return (T)converter.ConvertFromString(str);
        }

        /// <summary>
        /// Resolves a type name through the registry, the loaded assemblies, namespace redirects
        /// and generic arguments in brackets.
        /// </summary>
        public static Type GetType(string typeName, bool throwOnError)
        {
            var type = FindType(typeName, 0);
            if (type == null && throwOnError)
                throw new TypeNotSupportedException(typeName, null);
            return type;
        }

        private static Type FindType(string name, int depth)
        {
            // depth caps recursion through redirects, arrays and generic arguments at 8 levels, so
            // a cycle of redirects ends.
            if (string.IsNullOrEmpty(name) || depth > 8)
                return null;
            lock (_lock)
            {
                if (_types.TryGetValue(name, out var registered))
                    return registered;
            }
            // Without an assembly-qualified name, Type.GetType searches only the calling assembly
            // and the core library, so all loaded assemblies are tried next.
            var type = GetTypeQuietly(name);
            if (type != null)
                return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name, false);
                if (type != null)
                    return type;
            }
            KeyValuePair<string, string>[] redirects;
            // Longest prefix first, so a more specific redirect wins. The list is copied under the
            // lock and searched outside it.
            lock (_lock)
                redirects = _redirects.OrderByDescending(r => r.Key.Length).ToArray();
            foreach (var redirect in redirects)
            {
                // The added dot keeps "A.B" from matching "A.BC.X". For example, a redirect from
                // Old to New turns "Old.Foo" into "New.Foo".
                if (name.StartsWith(redirect.Key + ".") && (type = FindType(redirect.Value + name.Substring(redirect.Key.Length), depth + 1)) != null)
                    return type;
            }
            // "X[]" resolves X and makes the array type. "X[][]" drops one level per call.
            if (name.EndsWith("[]"))
                return FindType(name.Substring(0, name.Length - 2), depth + 1)?.MakeArrayType();
            var open = name.IndexOf('[');
            // open <= 0 rejects names that begin with a bracket.
            if (open <= 0 || !name.EndsWith("]"))
                return null;
            var definition = FindType(name.Substring(0, open), depth + 1);
            var args = SplitGenericArguments(name.Substring(open + 1, name.Length - open - 2)).Select(a => FindType(a, depth + 1)).ToArray();
            // Returns null for a non-generic definition, an unresolved argument or a wrong
            // argument count, e.g. "List`1[[A],[B]]".
            if (definition == null || !definition.IsGenericTypeDefinition || args.Any(a => a == null) || definition.GetGenericArguments().Length != args.Length)
                return null;
            return definition.MakeGenericType(args);
        }

        private static Type GetTypeQuietly(string name)
        {
            try
            {
                // Type.GetType can still throw for malformed names despite throwOnError false.
                // Such names count as not found.
                return Type.GetType(name, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Splits "[A],[B[[C]]]" into "A" and "B[[C]]".
        /// </summary>
        private static IEnumerable<string> SplitGenericArguments(string text)
        {
            // depth counts open brackets, and only a comma at depth 0 splits. In "[A],[B[[C]]]"
            // the comma at index 3 is the only split.
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '[')
                    depth++;
                else if (text[i] == ']')
                    depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    yield return Unbracket(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The last argument has no trailing comma. An empty text yields one empty string,
            // which FindType turns into null.
            yield return Unbracket(text.Substring(start));
        }

        private static string Unbracket(string s)
        {
            s = s.Trim();
            // Only one outer pair is removed, so "[B[[C]]]" becomes "B[[C]]".
            return s.StartsWith("[") && s.EndsWith("]") ? s.Substring(1, s.Length - 2) : s;
        }

        /// <summary>
        /// FullName with generic arguments written without assembly names, e.g.
        /// "System.Collections.Generic.List`1[[System.Int32]]".
        /// </summary>
        private static string TypeToName(Type t)
        {
            // This format is what FindType parses back: each generic argument in its own brackets,
            // with no assembly names.
            if (t.IsArray)
                return TypeToName(t.GetElementType()) + "[]";
            if (!t.IsGenericType || t.IsGenericTypeDefinition)
                return t.FullName;
            return t.GetGenericTypeDefinition().FullName + "[" + string.Join(",", t.GetGenericArguments().Select(a => "[" + TypeToName(a) + "]")) + "]";
        }

        /// <summary>
        /// Reads an object written as Base64 BinaryFormatter data.
        /// </summary>
        public static object CreateObjectFromBinaryString(string str)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(str)))
                return new BinaryFormatter().Deserialize(ms);
        }

        private static string CreateBinaryString(object obj)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        #endregion

        #region Object conversion

        public static T Clone<T>(T obj) where T : IParameterNode
        {
            // A round trip through XML: GetConfigAll, an XML copy, then a new object of the
            // runtime type of obj.
            return (T)BuildObject((ParameterNode)GetConfigAll(obj).Clone(), obj.GetType());
        }

        private static ParameterNodeAttribute GetNodeAttribute(Type t)
        {
            // With inherit true, a derived class uses a base class's [ParameterNode] when it has
            // none of its own.
            return (ParameterNodeAttribute)Attribute.GetCustomAttribute(t, typeof(ParameterNodeAttribute), true);
        }

        private static bool IsNodeCapable(Type t)
        {
            return typeof(IParameterNode).IsAssignableFrom(t) || GetNodeAttribute(t) != null;
        }

        /// <summary>
        /// The [ParameterNodeProperty] fields and properties of t (and its base classes), most
        /// derived first, one per serialized name.
        /// </summary>
        private static IEnumerable<KeyValuePair<MemberInfo, ParameterNodePropertyAttribute>> GetSerializableMembers(Type t, bool baseClasses)
        {
            var names = new HashSet<string>();
            // Without baseClasses, the loop stops after t itself.
            for (var current = t; current != null && current != typeof(object); current = baseClasses ? current.BaseType : null)
            {
                foreach (var member in current.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Indexed properties cannot be stored under one name and are skipped.
                    if (!(member is FieldInfo || member is PropertyInfo property && property.GetIndexParameters().Length == 0))
                        continue;
                    var attr = (ParameterNodePropertyAttribute)Attribute.GetCustomAttribute(member, typeof(ParameterNodePropertyAttribute), true);
                    // names.Add fails for a name already taken by a more derived member, so that
                    // name is written only once.
                    if (attr != null && names.Add(attr.SerializableName ?? member.Name))
                        yield return new KeyValuePair<MemberInfo, ParameterNodePropertyAttribute>(member, attr);
                }
            }
        }

        private static DataMember GetDataMember(object obj, MemberInfo member)
        {
            return member is FieldInfo field ? new DataMember(obj, field) : new DataMember(obj, (PropertyInfo)member);
        }

        /// <summary>
        /// Serializes an object through its GetConfig and its [ParameterNodeProperty] members.
        /// </summary>
        public static ParameterNode GetConfigAll(object obj)
        {
            var t = obj.GetType();
            try
            {
                // GetConfig may supply the starting node. Type is set afterwards regardless of
                // what it returned.
                var node = (obj as IParameterNodeSerializable)?.GetConfig() ?? new ParameterNode(t, false);
                node.Type = t;
                var attr = GetNodeAttribute(t);
                if (attr != null)
                {
                    node.NodeVersion = attr.Version;
                    if (attr.AutoPropertySerialization)
                    {
                        foreach (var member in GetSerializableMembers(t, attr.AutoBaseClassSerialization))
                        {
                            var name = member.Value.SerializableName ?? member.Key.Name;
                            // A null member value is replaced by DefaultForWritingNull before
                            // writing.
                            var value = GetDataMember(obj, member.Key).Value ?? member.Value.DefaultForWritingNull;
                            // Attributes hold text, so the value goes through its type converter,
                            // and a value without one throws.
                            if (member.Value.SerializeAsAttribute)
                                node.Tags[name] = ConvertToString(value);
                            else
                                node.Add(name, value);
                        }
                    }
                }
                (obj as IParameterNodeSerializableEx)?.PostGetConfig(node);
                return node;
            }
            catch (Exception ex) when (!(ex is ParameterNodeSerializationException))
            {
                // Other errors are wrapped once with the type. An inner serialization error passes
                // through unchanged and keeps the innermost type.
                throw new ParameterNodeSerializationException(t, $"Serializing {t.FullName} failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Sets the [ParameterNodeProperty] members of obj from the node, then calls SetConfig.
        /// </summary>
        public static void SetConfigAll(object obj, ParameterNode node)
        {
            var t = obj.GetType();
            try
            {
                var attr = GetNodeAttribute(t);
                // Automatic members are set first, so SetConfig runs last and can override them.
                if (attr != null && attr.AutoPropertySerialization)
                {
                    foreach (var member in GetSerializableMembers(t, attr.AutoBaseClassSerialization))
                    {
                        var name = member.Value.SerializableName ?? member.Key.Name;
                        var dataMember = GetDataMember(obj, member.Key);
                        object value = null;
                        bool found;
                        if (member.Value.SerializeAsAttribute)
                        {
                            found = node.Tags.TryGetValue(name, out string tag);
                            value = tag;
                        }
                        else
                            found = node.TryGetValue(name, out value);
                        // A missing key takes the reading default if one is given, is skipped if
                        // ignored, and otherwise throws.
                        if (found)
                            dataMember.Value = ConvertValue(value, dataMember.Type);
                        else if (member.Value.IsDefaultForReadingNonExistent)
                        {
                            // A default that does not fit the member (e.g. NaN for a DateTime) is skipped.
                            if (TryConvertValue(member.Value.DefaultForReadingNonExistent, dataMember.Type, out object def))
                                dataMember.Value = def;
                        }
                        else if (!member.Value.IgnoreReadingNonExistant)
                            throw new ParameterNodeDeserializationException(t, $"Key \"{name}\" of {t.FullName} not found in node \"{node.Name}\".", null);
                    }
                }
                (obj as IParameterNodeSerializable)?.SetConfig(node);
            }
            catch (Exception ex) when (!(ex is ParameterNodeDeserializationException))
            {
                throw new ParameterNodeDeserializationException(t, $"Deserializing {t.FullName} failed: {ex.Message}", ex);
            }
        }

        private static bool TryConvertValue(object value, Type target, out object result)
        {
            try
            {
                result = ConvertValue(value, target);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Turns a stored value (live object, leaf value, string or node) into an instance of target.
        /// </summary>
        private static object ConvertValue(object value, Type target)
        {
            // Nullable<X> is converted as X. A null for Nullable<X> stays null, while a null for a
            // plain value type becomes its default.
            var type = Nullable.GetUnderlyingType(target) ?? target;
            if (value == null)
                return type == target && target.IsValueType ? Activator.CreateInstance(target) : null;
            // Live objects, tuples, lists and arrays are rebuilt from their own nodes, so no instance is shared.
            var live = value.GetType();
            // Strings and other converter-backed leaf values are kept as they are. Arrays are
            // treated as collections even when a converter exists.
            if (!(value is ParameterNode) && (GetTypeConverter(live) == null || live.IsArray))
                value = IsNodeCapable(live) ? GetConfigAll(value) : IsConstructorBuilt(live) ? ToTupleNode(value) : IsCollectionType(live) ? ToCollectionNode((IEnumerable)value) : value;
            // A node is built when it carries a Type, is a collection, or is not what target asks
            // for. A plain node wanted as object stays a node.
            if (value is ParameterNode node && target != typeof(ParameterNode) && (node.Type != null || node.IsCollection || !target.IsInstanceOfType(node)))
                return BuildObject(node, type);
            if (type.IsInstanceOfType(value))
                return value;
            if (value is string str && GetTypeConverter(type) is ITypeConverter converter)
                return converter.ConvertFromString(str);
            // Enum.ToObject takes the underlying integer, e.g. 2 becomes the member whose value is
            // 2.
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            // Uses the invariant culture, so "1.5" converts the same way regardless of the
            // machine's culture.
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            throw new InvalidCastException($"Cannot convert {value.GetType().FullName} to {target.FullName}.");
        }

        private static object CreateInstance(Type type)
        {
            // Goes through ObjectFactoryRegistry so that object creation can be replaced.
            return ObjectFactoryRegistry.Current.CreateInstance(type);
        }

        /// <summary>
        /// Builds an object from a node: a collection, a tuple, or an instance set through
        /// SetConfigAll.
        /// </summary>
        private static object BuildObject(ParameterNode node, Type target)
        {
            // The node's own type is used when it derives from target, so a member of a base type
            // can hold a derived object.
            var type = node.Type != null && target.IsAssignableFrom(node.Type) ? node.Type : target;
            // An untyped node asked for as object is returned as is.
            if (type == typeof(ParameterNode) || node.Type == null && type == typeof(object))
                return node;
            if (node.IsCollection)
                return BuildCollection(node, type);
            if (IsConstructorBuilt(type))
            {
                var constructor = GetTupleConstructor(type);
                // Each parameter is matched to a property or field of the same name ignoring case,
                // e.g. item1 to Item1, key to Key.
                var args = constructor.GetParameters().Select(p => ConvertValue(node[GetTupleMember(type, p).Name], p.ParameterType)).ToArray();
                return constructor.Invoke(args);
            }
            var obj = CreateInstance(type);
            SetConfigAll(obj, node);
            return obj;
        }

        private static Type GetElementType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            // The type itself is included so that a target of IEnumerable<T> is also found.
            // Non-generic collections fall back to object.
            var enumerable = type.GetInterfaces().Concat(new[] {type}).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0] ?? typeof(object);
        }

        private static MethodInfo GetAddMethod(Type type)
        {
            var elementType = GetElementType(type);
            // A public Add taking the element type is preferred. Otherwise ICollection<T>.Add also
            // reaches explicit implementations.
            var add = type.GetMethod("Add", new[] {elementType});
            var collection = typeof(ICollection<>).MakeGenericType(elementType);
            return add ?? (collection.IsAssignableFrom(type) ? collection.GetMethod("Add") : null);
        }

        private static bool IsCollectionType(Type type)
        {
            // string is IEnumerable but is stored as a leaf value.
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && (type.IsArray || GetAddMethod(type) != null);
        }

        private static object BuildCollection(ParameterNode node, Type type)
        {
            // Items are read as Item0, Item1, and so on until the first missing index, so a gap
            // ends the collection.
            var format = node.Tags.TryGetValue("NumberingFormat", out var f) ? f : ItemFormat;
            var elementType = GetElementType(type);
            var items = new List<object>();
            for (int i = 0; node.TryGetValue(string.Format(format, i), out var item); i++)
                items.Add(ConvertValue(item, elementType));
            if (type.IsArray)
            {
                // Arrays have no Add method, so they are filled by index.
                var array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return array;
            }
            var collection = CreateInstance(type);
            var add = GetAddMethod(type) ?? throw new TypeNotSupportedException(type, "Collection without Add method: " + type.FullName);
            foreach (var item in items)
                add.Invoke(collection, new[] {item});
            return collection;
        }

        private static ParameterNode ToCollectionNode(IEnumerable collection)
        {
            var node = new ParameterNode(collection.GetType(), false);
            node.Tags["Collection"] = "true";
            // The numbering format is written so that BuildCollection reads back the same item
            // names.
            node.Tags["NumberingFormat"] = ItemFormat;
            int i = 0;
            foreach (var item in collection)
                node.Add(string.Format(ItemFormat, i++), item);
            return node;
        }

        /// <summary>
        /// Tuples and key/value pairs are written member by member and rebuilt through their
        /// constructor.
        /// </summary>
        private static bool IsConstructorBuilt(Type type)
        {
            if (!type.IsGenericType)
                return false;
            var definition = type.GetGenericTypeDefinition();
            // Matching by name prefix covers every arity of Tuple and ValueTuple.
            return definition == typeof(KeyValuePair<,>) || definition.FullName.StartsWith("System.Tuple`") || definition.FullName.StartsWith("System.ValueTuple`");
        }

        private static ConstructorInfo GetTupleConstructor(Type type)
        {
            // The constructor with the most parameters. For tuples and KeyValuePair it takes every
            // member.
            return type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
        }

        private static MemberInfo GetTupleMember(Type type, ParameterInfo parameter)
        {
            return (MemberInfo)type.GetProperty(parameter.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase) ??
                   type.GetField(parameter.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
        }

        private static ParameterNode ToTupleNode(object tuple)
        {
            var type = tuple.GetType();
            var node = new ParameterNode(type, false);
            foreach (var parameter in GetTupleConstructor(type).GetParameters())
            {
                var member = GetTupleMember(type, parameter);
                node.Add(member.Name, GetDataMember(tuple, member).Value);
            }
            return node;
        }

        #endregion

        #region XML

        private static XmlElement WriteNode(XmlDocument doc, string elementName, ParameterNode node)
        {
            // A null or empty name falls back to "ParameterNode". EncodeName escapes characters
            // not allowed in XML names.
            var element = doc.CreateElement(XmlConvert.EncodeName(string.IsNullOrEmpty(elementName) ? nameof(ParameterNode) : elementName));
            // Name is written only when it differs from the element name, e.g. after encoding or
            // with the fallback name.
            if (node.Name != null && node.Name != elementName)
                element.SetAttribute("Name", node.Name);
            if (node._typeName != null)
                element.SetAttribute("Type", node._typeName);
            foreach (var tag in node.Tags)
                element.SetAttribute(XmlConvert.EncodeName(tag.Key), tag.Value);
            foreach (var item in node)
                element.AppendChild(WriteValue(doc, item.Key, item.Value));
            return element;
        }

        /// <summary>
        /// Order: type converter, node, serializable object, tuple, collection, binary data.
        /// </summary>
        private static XmlNode WriteValue(XmlDocument doc, string key, object value)
        {
            // The converter comes first, so a type with a converter is written as a leaf even if
            // it is also a node or a collection.
            var name = XmlConvert.EncodeName(key);
            if (value == null)
            {
                var nullElement = doc.CreateElement(name);
                // Null is the only attribute, which is exactly what ReadValue checks for.
                nullElement.SetAttribute("Null", "true");
                return nullElement;
            }
            var type = value.GetType();
            var converter = GetTypeConverter(type);
            if (converter != null)
                return converter.ConvertToXml(doc, name, value);
            if (value is ParameterNode node)
                return WriteNode(doc, key, node);
            if (IsNodeCapable(type))
                return WriteNode(doc, key, GetConfigAll(value));
            if (IsConstructorBuilt(type))
                return WriteNode(doc, key, ToTupleNode(value));
            if (IsCollectionType(type))
                return WriteNode(doc, key, ToCollectionNode((IEnumerable)value));
            // Only [Serializable] types can fall back to Base64 binary data. Anything else throws.
            if (!type.IsSerializable)
                throw new TypeNotSupportedException(type);
            var element = doc.CreateElement(name);
            element.SetAttribute("Type", TypeToName(type));
            element.SetAttribute("Format", "Binary");
            element.InnerText = CreateBinaryString(value);
            return element;
        }

        private static ParameterNode ReadNode(XmlElement element)
        {
            // A Name attribute takes precedence over the decoded element name, mirroring
            // WriteNode.
            var node = new ParameterNode(element.HasAttribute("Name") ? element.GetAttribute("Name") : XmlConvert.DecodeName(element.LocalName), false);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.Name == "Type")
                {
                    // An unresolved type name leaves _type null but keeps _typeName, so writing
                    // the node again keeps the name.
                    node._type = GetType(attribute.Value, false);
                    node._typeName = attribute.Value;
                }
                else if (attribute.Name != "Name")
                    node.Tags[XmlConvert.DecodeName(attribute.Name)] = attribute.Value;
            }
            foreach (var child in element.ChildNodes.OfType<XmlElement>())
                node.Add(XmlConvert.DecodeName(child.LocalName), ReadValue(child));
            return node;
        }

        /// <summary>
        /// An element with only a known converter Type and no child elements is a leaf value.
        /// </summary>
        private static object ReadValue(XmlElement element)
        {
            // Requiring Count == 1 keeps a node whose Null tag sits beside other attributes from
            // being read as null.
            if (element.Attributes.Count == 1 && element.GetAttribute("Null") == "true")
                return null;
            if (element.GetAttribute("Format") == "Binary")
                return CreateObjectFromBinaryString(element.InnerText);
            // A Type attribute alongside other attributes or child elements means a node rather
            // than a leaf.
            if (element.Attributes.Count == 1 && element.HasAttribute("Type") && !element.ChildNodes.OfType<XmlElement>().Any() &&
                GetTypeConverter(element.GetAttribute("Type")) is ITypeConverter converter)
                return converter.ConvertFromXml(element);
            return ReadNode(element);
        }

        private static XmlElement CreateRoot(XmlDocument doc, ParameterNodeCollection collection)
        {
            var root = doc.CreateElement(RootName);
            root.SetAttribute("Version", ((int)collection.NodeCollectionVersion).ToString(CultureInfo.InvariantCulture));
            // IsEmpty false forces separate start and end tags even when there are no children.
            root.IsEmpty = false;
            doc.AppendChild(root);
            return root;
        }

        private static byte[] ToBytes(ParameterNodeCollection collection)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            if (!string.IsNullOrEmpty(collection.Stylesheet))
                doc.AppendChild(doc.CreateProcessingInstruction("xml-stylesheet", $"type=\"text/xsl\" href=\"{collection.Stylesheet}\""));
            var root = CreateRoot(doc, collection);
            // The nodes go into a separate document, and its compressed text becomes the outer
            // root's content. The outer root keeps Version and the flags.
            if (collection.Compress || collection.Password != null)
            {
                var inner = new XmlDocument();
                var innerRoot = CreateRoot(inner, collection);
                foreach (var node in collection)
                    innerRoot.AppendChild(WriteNode(inner, node.Name, node));
                root.SetAttribute("Compressed", collection.Compress.ToString());
                root.SetAttribute("Encrypted", (collection.Password != null).ToString());
                root.InnerText = StringCompressor.Compress(inner.OuterXml, Encoding.UTF8, collection.Password);
            }
            else
            {
                foreach (var node in collection)
                    root.AppendChild(WriteNode(doc, node.Name, node));
            }
            using (var ms = new MemoryStream())
            {
                // No byte order mark is written. Entitize keeps line breaks inside values from
                // being normalised when read back.
                var settings = new XmlWriterSettings {Encoding = new UTF8Encoding(false), Indent = true, NewLineHandling = NewLineHandling.Entitize};
                using (var writer = XmlWriter.Create(ms, settings))
                    doc.Save(writer);
                return ms.ToArray();
            }
        }

        private static ParameterNodeCollection Read(XmlDocument doc, string password)
        {
            var root = doc.DocumentElement ?? throw new XmlException("Empty document.");
            // A missing or non-numeric Version is read as 210.
            var version = int.TryParse(root.GetAttribute("Version"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? (Version)v : Version._210;
            var compressed = string.Equals(root.GetAttribute("Compressed"), "true", StringComparison.OrdinalIgnoreCase);
            var encrypted = string.Equals(root.GetAttribute("Encrypted"), "true", StringComparison.OrdinalIgnoreCase);
            if (compressed || encrypted)
            {
                // An encrypted document without a password throws before anything is decompressed.
                if (encrypted && password == null)
                    throw new ArgumentException("The data is password protected; a password is required.", nameof(password));
                // Trim removes the indentation around the text, which PreserveWhitespace would
                // otherwise keep.
                var inner = LoadXml(StringCompressor.Decompress(root.InnerText.Trim(), Encoding.UTF8, encrypted ? password : null));
                // The inner document is read without a password, so an encrypted inner root would
                // throw.
                var result = Read(inner, null);
                // The flags are copied to the result so that writing it back compresses or
                // encrypts the same way.
                result.Compress = compressed;
                result.Password = encrypted ? password : null;
                return result;
            }
            var collection = new ParameterNodeCollection();
            foreach (var element in root.ChildNodes.OfType<XmlElement>())
            {
                var node = ReadNode(element);
                // Every top-level node gets the root's version, while nested nodes keep the
                // default.
                node.NodeVersion = version;
                collection.Add(node);
            }
            return collection;
        }

        private static XmlDocument LoadXml(string xml)
        {
            // PreserveWhitespace keeps leading and trailing spaces in text values.
            var doc = new XmlDocument {PreserveWhitespace = true};
            doc.LoadXml(xml);
            return doc;
        }

        #endregion

        #region Files, streams and strings

        public static void ToFile(ParameterNode node, string filename)
        {
            ToFile(new ParameterNodeCollection(node), filename);
        }

        public static void ToFile(ParameterNodeCollection collection, string filename)
        {
            // FileMode.Create truncates an existing file.
            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                ToStream(collection, stream);
        }

        public static void ToStream(ParameterNode node, Stream stream)
        {
            ToStream(new ParameterNodeCollection(node), stream);
        }

        public static void ToStream(ParameterNode node, Stream stream, bool compress)
        {
            ToStream(new ParameterNodeCollection(node) {Compress = compress}, stream);
        }

        public static void ToStream(ParameterNode node, Stream stream, string password)
        {
            ToStream(new ParameterNodeCollection(node) {Password = password}, stream);
        }

        /// <summary>
        /// Writes UTF-8 XML; the stream is left open.
        /// </summary>
        public static void ToStream(ParameterNodeCollection collection, Stream stream)
        {
            var bytes = ToBytes(collection);
            // The whole document is built in memory first, so a serialization error leaves the
            // stream unwritten.
            stream.Write(bytes, 0, bytes.Length);
        }

        public static string ToString(ParameterNodeCollection collection)
        {
            // The bytes carry no byte order mark, so the string starts with the XML declaration.
            return Encoding.UTF8.GetString(ToBytes(collection));
        }

        public static ParameterNodeCollection FromFile(string filename) => FromFile(filename, null);

        public static ParameterNodeCollection FromFile(string filename, string password)
        {
            // FileShare.Read lets others read the file while it is open, but not write to it.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                return FromStream(stream, password);
        }

        public static ParameterNodeCollection FromStream(Stream stream) => FromStream(stream, null);

        /// <summary>
        /// Reads one document; the stream is left open.
        /// </summary>
        public static ParameterNodeCollection FromStream(Stream stream, string password)
        {
            var doc = new XmlDocument {PreserveWhitespace = true};
            // CloseInput false leaves the caller's stream open.
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings {CloseInput = false}))
                doc.Load(reader);
            return Read(doc, password);
        }

        public static ParameterNodeCollection FromString(string str) => FromString(str, null);

        public static ParameterNodeCollection FromString(string str, string password)
        {
            return Read(LoadXml(str), password);
        }

        #endregion
    }
}
