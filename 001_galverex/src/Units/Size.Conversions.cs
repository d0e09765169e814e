/*
 * Parses and prints sizes such as "Width=10mm Height=5 mm" for Size<T>, whose width and height are
 * units of type T. It also converts a Size<T> to plain 2D size and vector types using the SI
 * values of both dimensions.
 */
using System;
using System.ComponentModel.Design;
using System.Globalization;
using galverex.Geometry;
using galverex.TypeConverters;

namespace galverex.Units
{
  public class SizeTypeConverter<T> : TypeConverter
  where T : IUnit, new()
  {
    public SizeTypeConverter()
      : base(typeof(Size<T>), NamingConvention.PrettyName)
    {
    }

    private static Boolean _isDimension(String str)
    {
      if (str == "width" || str == "height")
        return true;

      return false;
    }


    /// <summary>
    /// A value is either one token or a number and unit separated by a space. The next token is
    /// joined on unless it is a dimension keyword or there is no next token. offset tells the
    /// caller how many tokens were used.
    /// </summary>
    private static TUnit CreateUnit<TUnit>(String[] items, Int32 index, out Int32 offset)
    where TUnit : IUnit, new()
    {
      var s = String.Empty;
      if (index >= items.Length - 1 || _isDimension(items[index + 1]))
      {
        s = items[index];
        offset = 1;
      }
      else
      {
        s = items[index] + items[index + 1];
        offset = 2;
      }

      var u = new TUnit();
      u.FromString(s);

      return u;
    }

    public override Object ConvertFromString(String value)
    {
      // Splitting on spaces and '=' turns "Width=10 mm Height=5mm" into the tokens width, 10, mm,
      // height, 5mm.
      var items = value.Split(new[]{' ', '='}, StringSplitOptions.RemoveEmptyEntries);
      for (Int32 c = 0; c < items.Length; c++)
        items[c] = items[c].Trim().ToLower();

      var result = new Size<T>();

      var offset = 0;
      // Tracing that input: at index 0, "width" joins "10" and "mm" (offset 2), so c becomes 3;
      // then "height" takes "5mm" (offset 1), c becomes 5, and the loop ends. Unknown tokens
      // advance by one, and a keyword at the very end with no value is ignored.
      for (Int32 c = 0; c < items.Length - 1; c += offset, c++)
      {
        offset = 0;

        switch (items[c])
        {
          case "width":
            result.Width = CreateUnit<T>(items, c + 1, out offset);
            break;

          case "height":
            result.Height = CreateUnit<T>(items, c + 1, out offset);
            break;
        }
      }

      return result;
    }

    public override String ConvertToString(Object obj)
    {
      if (obj is Size<T>)
      {
        var pt = (obj as Size<T>);
        var value = String.Empty;

        // NaN dimensions are left out, so a size whose two dimensions are both NaN prints as an
        // empty string.
        if (!pt.Width.IsNan)
          value += String.Format(CultureInfo.InvariantCulture, " Width={0}", pt.Width);

        if (!pt.Height.IsNan)
          value += String.Format(CultureInfo.InvariantCulture, " Height={0}", pt.Height);

        return value.Trim();
      }

      throw new ArgumentException("Size expected.");
    }
  }

  public partial class Size<T>
  where T : IUnit
  {

    public static implicit operator Size2D(Size<T> p)
    {
      // Each dimension contributes its ValueSI, so the result is in SI units whatever unit T uses.
      return new Size2D(p.Width.ValueSI, p.Height.ValueSI);
    }

    public static implicit operator VectorD2D(Size<T> p)
    {
      return new VectorD2D(p.Width.ValueSI, p.Height.ValueSI);
    }
  }
}
