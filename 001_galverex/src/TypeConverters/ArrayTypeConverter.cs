/*
 * Converts one-dimensional arrays to and from a single string by splitting on a separator and
 * handing each element to an element converter. The array type it handles is derived from the
 * element converter's linked type when the converter is constructed. Both directions use the same
 * separator, so a round trip holds only while no element's text contains the separator or is
 * empty. The generic subclass fixes the separator to ";" and creates the element converter itself.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;

namespace galverex.TypeConverters
{
  public class ArrayTypeConverter
  : TypeConverter
  {
    private readonly String _separator;
    private readonly TypeConverter _elementTypeConverter;


    public ArrayTypeConverter(TypeConverter elementTypeConverter, String separator)
    : base(getArrayType(elementTypeConverter), NamingConvention.FullName)
    {
      _separator = separator;
      _elementTypeConverter = elementTypeConverter;
    }

    public ArrayTypeConverter(TypeConverter elementTypeConverter, String separator, NamingConvention namingConvention)
    : base(getArrayType(elementTypeConverter), namingConvention)
    {
      _separator = separator;
      _elementTypeConverter = elementTypeConverter;
    }

    /// <summary>
    /// Element types that are already arrays are rejected, so jagged arrays cannot be built this
    /// way. MakeArrayType yields a zero-based one-dimensional array type, so Int32 becomes Int32[].
    /// </summary>
    private static Type getArrayType(TypeConverter nonArrayType)
    {
      if (nonArrayType.LinkedType.IsArray)
        throw new ArgumentException("Element type must not be an array type");

      return nonArrayType.LinkedType.MakeArrayType();
    }

    public override Object ConvertFromString(String value)
    {
      // RemoveEmptyEntries drops blanks, so "1;;2" gives two elements and an empty string gives a
      // zero-length array. Items are not trimmed, so "1; 2" passes " 2" to the element converter.
      var items = value.Split(new[] {_separator}, StringSplitOptions.RemoveEmptyEntries);
      var count = items.Length;

      var array = Array.CreateInstance(LinkedType.GetElementType(), count);

      for (var i = 0; i < count; i++)
      {
        array.SetValue(_elementTypeConverter.ConvertFromString(items[i]), i);
      }

      return array;
    }

    public override String ConvertToString(Object obj)
    {
      // The type must match exactly, so a string[] given to an object[] converter is rejected even
      // though the array is covariant.
      if (obj.GetType().Equals(LinkedType))
      {
        var builder = new StringBuilder();
        var array = (Array)obj;
        var count = array.Length;

        if (count == 0)
          return String.Empty;

        // All elements but the last are written followed by the separator, then the last is
        // written alone. For example, {1,2,3} with ";" becomes "1;2;3" with no trailing separator.
        for (var i = 0; i < count - 1; i++)
        {
          builder.Append(_elementTypeConverter.ConvertToString(array.GetValue(i)));
          builder.Append(_separator);
        }

        builder.Append(_elementTypeConverter.ConvertToString(array.GetValue(count - 1)));

        return builder.ToString();
      }

      throw new ArgumentException(LinkedType + " expected");
    }
  }

  public class ArrayTypeConverter<T>
  : ArrayTypeConverter
  where T : TypeConverter, new()
  {
    public ArrayTypeConverter()
    : base(new T(), ";")
    {
    }

    public ArrayTypeConverter(NamingConvention namingConvention)
    : base(new T(), ";", namingConvention)
    {
    }
  }
}
