using System;

namespace galverex.Serialization.ParameterNodes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class ParameterNodePropertyAttribute : Attribute
    {        
        public ParameterNodePropertyAttribute()
        {

        }

        public ParameterNodePropertyAttribute(string serializableName)
        {
            // Whitespace-only or null names become null; other names are stored trimmed, so "
            // Speed " is stored as "Speed".
            SerializableName = string.IsNullOrWhiteSpace(serializableName?.Trim()) ? null : serializableName.Trim();
        }

        /// <summary>
        /// Lets any value, such as an enum member, serve as the name through its ToString text.
        /// </summary>
        public ParameterNodePropertyAttribute(object serializableName)
            : this(serializableName?.ToString())
        {
        }

        public string SerializableName { get; }

        /// <summary>
        ///     Sets the type of the object during serialization if an object is null.
        ///     (default is null)
        /// </summary>
        public object DefaultForWritingNull { get; set; }

        /// <summary>
        ///     Sets whether the serializable property will be written as a ParameterNode attribute when saved.
        ///     (default is false)
        /// </summary>
        public bool SerializeAsAttribute { get; set; }

        /// <summary>
        ///     Reports whether the DefaultForReadingNonExistent has been set.
        /// </summary>
        public bool IsDefaultForReadingNonExistent { get; private set; }

        /// <summary>
        ///     Sets the default value used when a property is being read and does not exist in the parameter node.
        /// </summary>
        public object DefaultForReadingNonExistent
        {
            get => _defaultForReadingNonExistent;
            // Setting a default, even to null, marks it as set; it cannot be combined with
            // IgnoreReadingNonExistant.
            set
            {
                if (_ignoreReadingNonExistent) 
                    throw new NotSupportedException("IgnoreReadingNonExistant in combination with DefaultForReadingNonExistent");

                _defaultForReadingNonExistent = value;
                IsDefaultForReadingNonExistent = true;
            }
        }

        public bool IgnoreReadingNonExistant
        {
            get => _ignoreReadingNonExistent;
            set
            {
                // The two options exclude each other in either assignment order, so whichever is
                // set second throws.
                if (value && IsDefaultForReadingNonExistent)
                    throw new NotSupportedException("IgnoreReadingNonExistant in combination with DefaultForReadingNonExistent");
                _ignoreReadingNonExistent = value;
            }
        }

        private object _defaultForReadingNonExistent;
        private bool _ignoreReadingNonExistent;
    }
}
