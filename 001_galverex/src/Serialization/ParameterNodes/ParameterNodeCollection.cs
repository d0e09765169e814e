/*
 * Holds an ordered list of parameter nodes that must all share one format version, plus the
 * file-level options used when the list is written out: compression, password and stylesheet.
 * Additions go through a version check that either takes the version from the first node or
 * rejects a node with a different one. Setting the collection version pushes the new version down
 * to every node. It can also fold itself into a single node tagged as a collection, with children
 * under numbered keys, and rebuild itself from such a node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace galverex.Serialization.ParameterNodes
{
    [TypeConverter(typeof(ParameterNodeConverter))]
    public class ParameterNodeCollection : List<ParameterNode>, ICloneable
    {
        private ParameterNode.Version _version = ParameterNode.Version._210;

        /// <summary>
        /// The count is read once before the loop. When the list was empty, each incoming node
        /// overwrites the version instead of being compared, so the last node's version wins.
        /// </summary>
        private void SetAndCheckVersion(IEnumerable<ParameterNode> nodes)
        {
            var count = Count;
            foreach (var node in nodes)
            {
                if (count == 0)
                {
                    _version = node.NodeVersion;
                }
                else
                {
                    if (_version != node.NodeVersion)
                        throw new ArgumentException("Version mismatch");
                }
            }
        }

        /// <summary>
        /// The setter writes the new version into every contained node, so the collection and its
        /// nodes stay in step. Assigning the current value does nothing.
        /// </summary>
        public ParameterNode.Version NodeCollectionVersion
        {
            get => _version;
            set
            {
                if (_version != value)
                {
                    _version = value;
                    foreach (var node in this)
                        node.NodeVersion = value;
                }
            }
        }

        public ParameterNodeCollection()
        {
        }

        public ParameterNodeCollection(params ParameterNode[] node)
        {
            SetAndCheckVersion(node);
            AddRange(node);
        }

        public ParameterNodeCollection(IEnumerable<ParameterNode> nodes)
        {
            SetAndCheckVersion(nodes);
            AddRange(nodes);
        }

        public bool Compress { get; set; }

        public string Password { get; set; }
        public string Stylesheet { get; set; }

        /// <summary>
        /// Reverses ConvertToParameterNode. The Collection tag must be "true" in any letter case,
        /// and NumberingFormat must be present, or ArgumentException is thrown. Children are read
        /// from index 0 upward and reading stops at the first missing key. For example, with format
        /// "Item{0}" and keys Item0, Item1 and Item3, only two nodes are read. An entry that is not
        /// a ParameterNode is added as null.
        /// </summary>
        public static ParameterNodeCollection ConvertFromParameterNode(ParameterNode collectionNode)
        {
            var pnc = new ParameterNodeCollection();
            if (collectionNode.Tags.ContainsKey("Collection") && collectionNode.Tags["Collection"].ToLower() == "true")
            {
                if (collectionNode.Tags.ContainsKey("NumberingFormat"))
                {
                    string numberingFormat = collectionNode.Tags["NumberingFormat"];
                    for (int i = 0; collectionNode.ContainsKey(string.Format(numberingFormat, i)); i++)
                    {
                        pnc.Add(collectionNode[string.Format(numberingFormat, i)] as ParameterNode);
                    }
                }
                else
                {
                    throw new ArgumentException("Missing NumberingFormat tag");
                }
            }
            else
            {
                throw new ArgumentException("Invalid ParameterNode. The given ParameterNode is not a valid Collection Node. (missing Collection tag)");
            }
            return pnc;
        }

        /// <summary>
        /// Hides List.Add so that a single node goes through the version check before it is stored.
        /// </summary>
        public new void Add(ParameterNode node)
        {
            SetAndCheckVersion(new[] {node});
            base.Add(node);
        }

        public new void AddRange(IEnumerable<ParameterNode> nodes)
        {
            SetAndCheckVersion(nodes);
            base.AddRange(nodes);
        }

        /// <summary>
        /// Serializes the object with GetConfigAll and then adds the resulting node. The node's
        /// version is checked here and checked again in Add.
        /// </summary>
        public void Add(IParameterNode obj)
        {
            var node = obj.GetConfigAll();
            SetAndCheckVersion(new[] {node});
            Add(node);
        }

        /// <summary>
        /// Returns a new collection holding every node whose Name matches, in list order, or an
        /// empty collection if none match. The nodes are shared with this collection, not copied.
        /// </summary>
        public ParameterNodeCollection this[string name]
        {
            get
            {
                var result = new ParameterNodeCollection();
                foreach (var node in this)
                {
                    if (node.Name == name)
                        result.Add(node);
                }
                return result;
            }
        }

        /// <summary>
        /// The node is created with the collection's version and tagged with Collection="true" and
        /// the given numbering format. Each child is stored under the format applied to its
        /// position from 0, so format "N{0}" gives keys N0, N1 and so on.
        /// </summary>
        public ParameterNode ConvertToParameterNode(string nodeName, string numberingFormat)
        {
            var collectionNode = new ParameterNode(nodeName, false){NodeVersion = _version};
            collectionNode.Tags.Add("Collection", "true");
            collectionNode.Tags.Add("NumberingFormat", numberingFormat);

            int i = 0;
            foreach (ParameterNode pn in this)
            {
                collectionNode.Add(string.Format(numberingFormat, i++), pn);
            }
            return collectionNode;
        }

        public bool Contains(string name)
        {
            foreach (var node in this)
            {
                if (node.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Makes a deep copy by writing the collection to a memory stream, rewinding it, and
        /// reading it back with this collection's Password. The result is whatever FromStream
        /// returns.
        /// </summary>
        public object Clone()
        {
            using (var ms = new MemoryStream())
            {
                ParameterNode.ToStream(this, ms);
                ms.Seek(0, SeekOrigin.Begin);
                return ParameterNode.FromStream(ms, Password);
            }
        }

        public override string ToString()
        {
            return ParameterNode.ToString(this);
        }
    }
}
