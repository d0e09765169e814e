/*
 * Pairs a destination path with the bytes to write there, turning byte arrays, icons, bitmaps and
 * strings into one byte array when the object is built. Each public constructor first chains to
 * the private one that stores the path, then fills Data, passing icons and bitmaps through a
 * MemoryStream. Data cannot change after construction, but DestinationPath can.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using galverex.CollectionExtensions;

namespace galverex.IO.Resources
{
    public class ResourceExtractInfo
    {
        private ResourceExtractInfo(string dstPath)
        {
            DestinationPath = dstPath;
        }

        public ResourceExtractInfo(string dstPath, byte[] data) : this(dstPath)
        {
            Data = data;
        }

        public ResourceExtractInfo(string dstPath, Icon data) : this(dstPath)
        {
            using (var ms = new MemoryStream())
            {
                data.Save(ms);
                Data = ms.ToArray();
            }
        }

        /// <summary>
        /// The image format comes from the lower-cased extension, so "Logo.PNG" gives ".png" and
        /// PNG. ".tiff", an unlisted extension or no extension at all throws ArgumentException
        /// before the bitmap is saved.
        /// </summary>
        public ResourceExtractInfo(string dstPath, Bitmap data) : this(dstPath)
        {
            string extension = Path.GetExtension(dstPath).ToLower();
            ImageFormat format;
            switch (extension)
            {
                case ".png":
                    format = ImageFormat.Png;
                    break;
                case ".jpg":
                case ".jpeg":
                    format = ImageFormat.Jpeg;
                    break;
                case ".bmp":
                    format = ImageFormat.Bmp;
                    break;
                case ".gif":
                    format = ImageFormat.Gif;
                    break;
                case ".ico":
                    format = ImageFormat.Icon;
                    break;
                case ".tif":
                    format = ImageFormat.Tiff;
                    break;
                case ".wmf":
                    format = ImageFormat.Wmf;
                    break;
                default:
                    throw new ArgumentException("Unable to determine the image format from the file extension.");
            }
            using (var ms = new MemoryStream())
            {
                data.Save(ms, format);
                Data = ms.ToArray();
            }
        }

        /// <summary>
        /// Use this overload when the file name does not decide the format; the path is stored but
        /// never inspected here.
        /// </summary>
        public ResourceExtractInfo(string dstPath, Bitmap data, ImageFormat format) : this(dstPath)
        {
            using (var ms = new MemoryStream())
            {
                data.Save(ms, format);
                Data = ms.ToArray();
            }
        }

        public ResourceExtractInfo(string dstPath, string data) : this(dstPath)
        {
            // Encoding.UTF8.GetBytes writes no byte-order mark, so the file holds only the encoded
            // text.
            Data = Encoding.UTF8.GetBytes(data);
        }

        public string DestinationPath { get; set; }
        public byte[] Data { get; }
    }
}
