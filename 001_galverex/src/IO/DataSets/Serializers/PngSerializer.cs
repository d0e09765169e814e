using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace galverex.IO.DataSets.Serializers
{
    /// <summary>
    /// Stores images as PNG.
    /// </summary>
    public class PngSerializer : Serializer
    {
        public override string Extension => "png";

        public override bool CanSerialize(Type type)
        {
            return typeof(Image).IsAssignableFrom(type);
        }

        public override void Serialize(System.IO.Stream stream, object value)
        {
            ((Image)value).Save(stream, ImageFormat.Png);
        }

        /// <summary>
        /// The image is copied, so it does not depend on the stream after it is closed.
        /// </summary>
        public override T DeSerialize<T>(System.IO.Stream stream)
        {
            using (var image = Image.FromStream(stream))
                return (T)(object)new Bitmap(image);
        }
    }
}
