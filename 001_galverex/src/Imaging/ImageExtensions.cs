/*
 * Resize returns null for a null image and the same instance when the size already matches.
 * Otherwise it returns a new scaled Bitmap, which the caller owns and must dispose.
 */
using System.ComponentModel;
using System.Drawing;

namespace galverex.Imaging
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ImageExtensions
    {
        public static Image Resize(this Image image, int width, int height)
        {
            if (image == null)
                return null;
            if (image.Width == width && image.Height == height)
                return image;
            return new Bitmap(image, width, height);
        }
    }
}
