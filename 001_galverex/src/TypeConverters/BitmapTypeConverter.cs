/*
 * Serializes a Bitmap as Base64 text of its encoded image and reads it back, restoring any Base64
 * padding the text lost.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace galverex.TypeConverters
{
  public class BitmapTypeConverter
  : TypeConverter
  {
    public BitmapTypeConverter()
    : base(typeof(Bitmap), NamingConvention.Name)
    {
    }

    public override Object ConvertFromString(String value)
    {
      // Pads the length to a multiple of four: a length of 10 gets two '=' signs and a length of 8
      // gets none. A remainder of 1 gets three, which FromBase64String rejects.
      var mod4 = (4 - value.Length % 4) % 4;
      var equals = new String('=', mod4);

      // The stream is not disposed because a Bitmap read from a stream needs that stream to stay
      // open for the image's lifetime.
      return new Bitmap(new MemoryStream(Convert.FromBase64String(value + equals)));
    }

    public override String ConvertToString(Object obj)
    {
      if (obj is Bitmap bitmap)
      {
        // Only the exact Tag strings "jpg" and "jpeg" select JPEG. Any other Tag, including none,
        // saves as PNG.
        var format = ((bitmap.Tag as String) ?? "png") switch
        {
          "jpg" => ImageFormat.Jpeg,
          "jpeg" => ImageFormat.Jpeg,
          _ => ImageFormat.Png,
        };

        using (var m = new MemoryStream())
        {
          bitmap.Save(m, format);
          return Convert.ToBase64String(m.ToArray());
        }
      }

      throw new ArgumentException("Bitmap expected");
    }
  }
}
