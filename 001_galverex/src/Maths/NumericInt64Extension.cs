/*
 * Root, binary-string and bit helpers for Int64 and UInt64. Bit access splits the value into two
 * 32-bit halves and applies the Int32 methods to the half that holds the bit. The UInt64 forms
 * reinterpret the value as Int64 and cast back.
 */
namespace galverex.Maths
{
  using System;
  using System.ComponentModel;
  using galverex.Maths.Integer;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public static class NumericInt64Extension
  {
    public static double Sqrt(this Int64 val)
    {
      return Math.Sqrt(val);
    }

    public static double Sqrt(this UInt64 val)
    {
      return Math.Sqrt(val);
    }

    public static string ToBinaryString(this Int64 val, bool padding = true, bool groups = true)
    {
      return Convert.ToString(val, 2).ToBinaryHelper(8, padding, groups);
    }

    public static string ToBinaryString(this UInt64 val, bool padding = true, bool groups = true)
    {
      // No base-taking overload takes UInt64, so the value is reinterpreted as Int64; values above
      // Int64.MaxValue print as their 64-bit pattern.
      return Convert.ToString((Int64) val, 2).ToBinaryHelper(8, padding, groups);
    }

    public static int GetBit(this Int64 val, int bit)
    {
      if (bit < 32)
        return ((Int32)val).GetBit(bit);
      else
        return ((Int32)(val >> 32)).GetBit(bit - 32);
    }

    public static Int64 SetBit(this Int64 val, int bit, bool bitValue = true)
    {
      if (bit < 32)
      {
        var l = (((Int32)val).SetBit(bit, bitValue));
        // Both halves pass through UInt32 so neither sign-extends. The low term is below 2^32 and
        // the shifted high term has zero low bits, so + acts as OR. Example: 0x100000000 with bit
        // 0 gives 0x100000001.
        return ((long)(UInt32)(val >> 32) << 32) + (UInt32)l;
      }
      else
      {
        var l = (UInt32)val;
        return ((long)((Int32)(val >> 32)).SetBit(bit - 32, bitValue) << 32) + l;
      }
    }

    public static Int64 ClearBit(this Int64 val, int bit)
    {
      return val.SetBit(bit, false);
    }

    public static int GetBit(this UInt64 val, int bit)
    {
      return ((Int64)val).GetBit(bit);
    }

    public static UInt64 SetBit(this UInt64 val, int bit, bool bitValue = true)
    {
      return (UInt64)((Int64)val).SetBit(bit, bitValue);
    }

    public static UInt64 ClearBit(this UInt64 val, int bit)
    {
      return (UInt64)((Int64)val).ClearBit(bit);
    }
  }


}
