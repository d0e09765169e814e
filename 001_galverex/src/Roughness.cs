using System;

namespace galverex
{
    #region SubNamespace...
    namespace Matrices
    {
        /// <summary>
        /// Side of the existing matrix at which new rows or columns are added.
        /// </summary>
        public enum AppendPosition
        {
            Left,
            Right,
            Top,
            Bottom
        }
    }
    #endregion

    namespace Serialization.ParameterNodes
    {
        /// <summary>
        /// Interface for enabling (new) serialization method.
        /// </summary>
        public interface IParameterNodeSerializable : IParameterNode
        {
            void SetConfig(ParameterNode node);
            ParameterNode GetConfig();
        }

        /// <summary>
        /// As IParameterNodeSerializable but with enhanced config methods (by special optional parameters). Only used internally.
        /// </summary>
        public interface IParameterNodeSerializableEx : IParameterNode, IParameterNodeSerializable
        {
            /// <summary>
            /// Called after GetConfig has produced the node, letting an implementer add to it.
            /// </summary>
            void PostGetConfig(ParameterNode node);
        }

        /// <summary>
        /// Flag values are distinct powers of two so several warnings can be combined with bitwise
        /// OR; None must stay zero.
        /// </summary>
        [Flags]
        public enum Warnings
        {
            None = 0,
            GetConfigSetConfigHierarchy = 0x1,
            EmptyConstructor = 0x2,
            AbstractClass = 0x4,
            SuppressMissingSerializableTypeAttribute = 0x8,
            SuppressMissingSerializablePropertyAttribute = 0x10,
        }
    }
}
