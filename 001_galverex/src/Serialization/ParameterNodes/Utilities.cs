using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace galverex.Serialization.ParameterNodes
{
    /// <summary>
    /// Contains utilities for parameter nodes.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Each nesting level adds one tab to the prefix, and every line ends with CRLF.
        /// </summary>
        public static string ConvertNodeToSimplifiedString(ParameterNode node, string preString)
        {
            var sb = new StringBuilder();

            sb.Append(node.Name);
            sb.Append("\r\n");

            preString += "\t";
            
            foreach (KeyValue<string, object> kv in node)
            {
                sb.Append(preString);

                // Serializable values are expanded through their configuration, so nested objects
                // show as subtrees and not as ToString text.
                if (kv.Value is IParameterNodeSerializable nodeSerializable)
                {
                    sb.Append("Element \"");
                    sb.Append(kv.Key);
                    sb.Append("\" ");
                    sb.Append(ConvertNodeToSimplifiedString(nodeSerializable.GetConfigAll(), preString));
                }
                else if (kv.Value is ParameterNode kvNode)
                {
                    sb.Append("Node \"");
                    sb.Append(kv.Key);
                    sb.Append("\" ");
                    sb.Append(ConvertNodeToSimplifiedString(kvNode, preString));
                }
                else
                {
                    sb.Append("Element \"");
                    sb.Append(kv.Key);
                    sb.Append("\" ");
                    sb.Append(kv.Value);
                    sb.Append("\r\n");
                }
            }

            return (sb.ToString());
        }

        /// <summary>
        ///     Searches a ParameterNodeCollection for a ParameterNode of a given name
        /// </summary>
        /// <param name="collection">Collection of ParameterNodes to search</param>
        /// <param name="name">Name of the ParameterNode to find</param>
        /// <returns>
        ///     The ParameterNode that was found.  If not found, an empty ParameterNode
        ///     is returned whose name is String.Empty.
        /// </returns>
        public static ParameterNode GetNodeInCollection(ParameterNodeCollection collection, string name)
        {
            foreach (ParameterNode node in collection)
            {
                if (node.Name == name)
                    return node;
                // A key match is cast to ParameterNode, so a leaf value stored under that key
                // throws InvalidCastException.
                if (node.TryGetValue(name, out var value))
                    return (ParameterNode) value;
                
                ParameterNode nodeResult = GetNodeInNode(node, name);

                if (nodeResult != null)
                {
                    return nodeResult;
                }
            }

            // Returns a new empty node, not null, when nothing matches.
            return new ParameterNode();
        }


        /// <summary>
        ///     Searches a ParameterNode for a ParameterNode child of a given name
        /// </summary>
        /// <param name="node">ParameterNode to search</param>
        /// <param name="name">Name of the ParameterNode to find</param>
        /// <returns>The desired ParameterNode, or null if not found</returns>
        public static ParameterNode GetNodeInNode(ParameterNode node, string name)
        {
            if (node.Name == name)
                return node;
            
            foreach (KeyValuePair<string, object> keyval in node)
            {
                if (keyval.Value is ParameterNode pn)
                {
                    if (pn.Name == name)
                        return pn;
                    // The same cast applies here: a matching key with a non-node value throws.
                    if (pn.TryGetValue(name, out var value))
                        return (ParameterNode) value;
                    
                    ParameterNode nodeResult = GetNodeInNode(pn, name);
                    if (nodeResult != null)
                    {
                        return nodeResult;
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     Searches a ParameterNode for a value
        /// </summary>
        /// <param name="node">ParameterNode to search</param>
        /// <param name="value">Value to search for</param>
        /// <returns>True if the value exists in the tree, false otherwise</returns>
        public static bool IsNodeContainsValueInTree(ParameterNode node, object value)
        {
            return node.Any(keyval =>
            {
                if (Equals(keyval.Value, value))
                    return true;

                return keyval.Value is ParameterNode pn && IsNodeContainsValueInTree(pn, value);
            });
        }
    }
}
