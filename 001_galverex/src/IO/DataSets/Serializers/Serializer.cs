using System;

namespace galverex.IO.DataSets.Serializers
{
    /// <summary>
    /// Writes values of the types it can handle to a stream and reads them back; a data set stores
    /// each item in a file named with the serializer's extension.
    /// </summary>
    public abstract class Serializer
    {
        /// <summary>
        /// File extension without the dot.
        /// </summary>
        public abstract string Extension { get; }

        public abstract bool CanSerialize(Type type);

        public abstract void Serialize(System.IO.Stream stream, object value);

        public abstract T DeSerialize<T>(System.IO.Stream stream);
    }
}
