/*
 * Declares the class-level attribute that sets how a type is serialized into parameter nodes:
 * whether base-class members and properties are picked up automatically, which format version is
 * written, and which warnings are suppressed.
 */
using System;

namespace galverex.Serialization.ParameterNodes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public class ParameterNodeAttribute : Attribute
    {
        public bool AutoBaseClassSerialization { get; set; } = true;

        public bool AutoPropertySerialization { get; set; } = true;

        public ParameterNode.Version Version { get; set; } = ParameterNode.Version._210;

        /// <summary>
        /// The default is computed each time an attribute instance is created. When the default
        /// object factory is active, only the missing-type-attribute warning is suppressed;
        /// otherwise the missing-property-attribute warning is suppressed as well.
        /// </summary>
        public Warnings SuppressWarnings { get; set; } =
            ObjectFactoryRegistry.IsDefaultObjectFactoryActive
                ? Warnings.SuppressMissingSerializableTypeAttribute
                : (Warnings.SuppressMissingSerializableTypeAttribute |
                   Warnings.SuppressMissingSerializablePropertyAttribute);

        public ParameterNodeAttribute(bool autoBaseClassSerialization = true, bool autoPropertySerialization = true,
            ParameterNode.Version version = ParameterNode.Version._210)
        {
            AutoBaseClassSerialization = autoBaseClassSerialization;
            AutoPropertySerialization = autoPropertySerialization;
            Version = version;
        }

        /// <summary>
        /// This overload sets only the version, so both automatic-serialization flags keep their
        /// initializer value of true.
        /// </summary>
        public ParameterNodeAttribute(ParameterNode.Version version)
        {
            Version = version;
        }
    }
}
