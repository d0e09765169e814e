/*
 * Adds extension methods that let any IParameterNode object be cloned, compared and copied, and
 * written to or read from files, streams and strings. Writing first turns the object into a node
 * with GetConfigAll, then analyses it, then stamps it with the requested output version.
 * Compression and password options live on ParameterNodeCollection, so the overloads that take
 * them wrap the single node in a one-item collection. Reading parses the source and applies its
 * first node to the object with SetConfigAll.
 */
using System;
using System.ComponentModel;
using System.IO;
using galverex.IO.FileSystem;

namespace galverex.Serialization.ParameterNodes
{
    /// <summary>
    ///     This class contains various extensions to the IParameterNode interface.
    ///     It allows any IParameterNode to be serialized, deserialized, and converted to a ParameterNode.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ParameterNodeExtension
    {
        public static T Clone<T>(this T obj) where T : IParameterNode
        {
            return ParameterNode.Clone(obj);
        }

        /// <summary>
        ///     Serializes an object and all of its children (IParameterNodeSerializables)
        /// </summary>
        /// <param name="obj">ParameterNode</param>
        public static ParameterNode GetConfigAll(this IParameterNode obj)
        {
            return ParameterNode.GetConfigAll(obj);
        }

        public static void SetConfigAll(this IParameterNode obj, ParameterNode node)
        {
            ParameterNode.SetConfigAll(obj, node);
        }

        /// <summary>
        /// Copies state by serializing obj2 to a node and applying that node to obj1. Afterwards
        /// obj1 and obj2 share no node objects.
        /// </summary>
        public static void InitializeFrom<T>(this T obj1, T obj2) where T : IParameterNode
        {
            obj1.SetConfigAll(obj2.GetConfigAll());
        }

        /// <summary>
        /// Two objects count as equal when their serialized node graphs give the same string. This
        /// depends on ParameterNode.ToString producing a stable, order-dependent output.
        /// </summary>
        public static bool ParameterNodeEquals<T>(this T obj1, T obj2) where T : IParameterNode
        {
            return obj1.GetConfigAll().ToString() == obj2.GetConfigAll().ToString();
        }

        /// <summary>
        /// Writes the bare node directly, without a collection wrapper, so no compression or
        /// password is applied.
        /// </summary>
        public static void ToFile(this IParameterNode obj, string filename, ParameterNode.Version version = ParameterNode.Version._210)
        {
            ParameterNode node = ToParameterNode(obj, version);

            ParameterNode.ToFile(node, filename);
        }

        public static void ToFile(this IParameterNode obj, string filename, bool compress, ParameterNode.Version version = ParameterNode.Version._210)
        {
            ParameterNode node = ToParameterNode(obj, version);

            var coll = new ParameterNodeCollection(node) {Compress = compress};

            ParameterNode.ToFile(coll, filename);
        }

        public static void ToFile(this IParameterNode obj, string filename, string password, ParameterNode.Version version = ParameterNode.Version._210)
        {
            ParameterNode node = ToParameterNode(obj, version);

            var coll = new ParameterNodeCollection(node) {Password = password};

            ParameterNode.ToFile(coll, filename);
        }

        /// <summary>
        ///     Serializes a ParameterNodeSerializable object and saves it to an FileSystem file.
        /// </summary>
        /// <param name="filePath">The FileSystem file to save the object to.</param>
        /// <param name="fileSystem">Filesystem to save the file to</param>
        public static void ToFile(this IParameterNode obj, IFileSystem fileSystem, string filePath)
        {
            // FileMode.Create truncates an existing file. The object is always written at the
            // default version through ToStream.
            using (var fileStream = fileSystem.OpenFile(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                obj.ToStream(fileStream);
        }

        public static void ToStream(this IParameterNode obj, Stream stream, ParameterNode.Version version = ParameterNode.Version._210)
        {
            ParameterNode node = ToParameterNode(obj, version);

            ParameterNode.ToStream(node, stream);
        }

        /// <summary>
        /// The version is set last, after analysis, so the requested output version overrides
        /// whatever GetConfigAll produced.
        /// </summary>
        private static ParameterNode ToParameterNode(IParameterNode obj, ParameterNode.Version version)
        {
            var node = obj.GetConfigAll();

            node.AnalyseParameterNode(obj);

            // Set the output version
            node.NodeVersion = version;

            return node;
        }

        public static void ToStream(this IParameterNode obj, Stream stream, bool compress, ParameterNode.Version version = ParameterNode.Version._210)
        {
            ParameterNode node = ToParameterNode(obj, version);

            ParameterNode.ToStream(node, stream, compress);
        }

        public static void ToStream(this IParameterNode obj, Stream stream, string password, ParameterNode.Version version = ParameterNode.Version._210)
        {
            ParameterNode node = ToParameterNode(obj, version);

            ParameterNode.ToStream(node, stream, password);
        }

        /// <summary>
        /// The node is wrapped in a one-item collection before being turned into text, so the
        /// output has the same collection form that FromString reads.
        /// </summary>
        public static string ToXmlString(this IParameterNode obj, ParameterNode.Version version = ParameterNode.Version._210)
        {
            ParameterNode node = ToParameterNode(obj, version);

            var coll = new ParameterNodeCollection(node);

            return ParameterNode.ToString(coll);
        }

        public static void FromFile(this IParameterNode obj, string filename, string password)
        {
            // Only the first node read from the file is applied; any further nodes are ignored.
            ParameterNode node = ParameterNode.FromFile(filename, password)[0];

            obj.SetConfigAll(node);
        }

        public static void FromFile(this IParameterNode obj, string filename)
        {
            ParameterNode node = ParameterNode.FromFile(filename)[0];

            obj.SetConfigAll(node);
        }

        /// <summary>
        ///     Deserializes a ParameterNodeSerializable object from an FileSystem file.
        /// </summary>
        /// <param name="filePath">The FileSystem file to deserialize the object from.</param>
        /// <param name="fileSystem">Filesystem to read the file from</param>
        public static void FromFile(this IParameterNode obj, IFileSystem fileSystem, string filePath)
        {
            // FileShare.None keeps other handles from opening the file while it is being read.
            using (var stream = fileSystem.OpenFile(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                obj.FromStream(stream);
            }
        }

        public static void FromString(this IParameterNode obj, string str)
        {
            ParameterNode node = ParameterNode.FromString(str)[0];

            obj.SetConfigAll(node);
        }

        public static void FromString(this IParameterNode obj, string str, string password)
        {
            ParameterNode node = ParameterNode.FromString(str, password)[0];

            obj.SetConfigAll(node);
        }

        public static void FromStream(this IParameterNode obj, Stream stream)
        {
            ParameterNode node = ParameterNode.FromStream(stream)[0];

            obj.SetConfigAll(node);
        }

        public static void FromStream(this IParameterNode obj, Stream stream, string password)
        {
            ParameterNode node = ParameterNode.FromStream(stream, password)[0];

            obj.SetConfigAll(node);
        }
    }
}
