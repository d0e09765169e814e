/*
 * Root, binary-string and bit helpers for Int16 and UInt16, written as extension methods. SetBit
 * and ClearBit widen the value to UInt32, call the 32-bit helpers and truncate back to 16 bits.
 * SetBits and ClearBits build their mask locally for Int16, and the UInt16 forms reinterpret the
 * value as Int16 and reuse them. Binary strings come from Convert.ToString in base 2 and go to
 * ToBinaryHelper with a width argument of 2, against 4 and 8 in the 32- and 64-bit helpers.
 */
namespace galverex.Maths
{
  using System;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Linq;
  using galverex.Maths.Integer;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public static class NumericInt16Extension
  {
    public static double Sqrt(this Int16 val)
    {
      return Math.Sqrt(val);
    }

    public static double Sqrt(this UInt16 val)
    {
      return Math.Sqrt(val);
    }

    public static string ToBinaryString(this Int16 val, bool padding = true, bool groups = true)
    {
      return Convert.ToString(val, 2).ToBinaryHelper(2, padding, groups);
    }

    public static string ToBinaryString(this UInt16 val, bool padding = true, bool groups = true)
    {
      // UInt16 widens implicitly to int here, so the int overload of Convert.ToString is used; the
      // value is never negative, so no leading ones appear.
      return Convert.ToString(val, 2).ToBinaryHelper(2, padding, groups);
    }

    public static int GetBit(this Int16 val, int bit)
    {
      return  (val & (1 << bit)) >> bit;
    }

    public static Int16 SetBit(this Int16 val, int bit, bool bitValue = true)
    {
      // Example: 5 with bit 1 widens to 5u, becomes 7 in the 32-bit helper and casts back to 7. A
      // negative Int16 sign-extends on widening, and the cast back keeps only the low 16 bits.
      return (Int16)(((UInt32)val).SetBit(bit, bitValue));
    }

    public static Int16 SetBits(this Int16 val, IEnumerable<int> bits)
    {
      foreach(var b in bits)
        val |= (Int16)(1 << b);
      return val;
    }

    public static Int16 SetBits(this Int16 val, params int[] bits)
    {
      return val.SetBits(bits.AsEnumerable());
    }

    public static Int16 ClearBit(this Int16 val, int bit)
    {     
      return  (Int16)(((UInt32)val).ClearBit(bit));
    }

    public static Int16 ClearBits(this Int16 val, IEnumerable<int> bits)
    {
      int mask = 0;
      foreach (var b in bits)
        mask |= (Int16)(1 << b);
      return (Int16)(val & ~mask);
    }

    public static Int16 ClearBits(this Int16 val, params int[] bits)
    {
      return val.ClearBits(bits.AsEnumerable());
    }

    public static int GetBit(this UInt16 val, int bit)
    {
      return (val & (1 << bit)) >> bit;
    }

    public static UInt16 SetBit(this UInt16 val, int bit, bool bitValue = true)
    {
      return (UInt16)(((UInt32)val).SetBit(bit, bitValue));
    }

    public static UInt16 SetBits(this UInt16 val, IEnumerable<int> bits)
    {
      // The cast reinterprets the bit pattern, so 0x8000 becomes -32768; the Int16 mask logic sees
      // the same bits and the cast back restores the unsigned form.
      return (UInt16)((Int16)val).SetBits(bits);
    }

    public static UInt16 SetBits(this UInt16 val, params int[] bits)
    {
      return (UInt16)((Int16)val).SetBits(bits.AsEnumerable());
    }

    public static UInt16 ClearBit(this UInt16 val, int bit)
    {
      return (UInt16)(((UInt32)val).ClearBit(bit));
    }

    public static UInt16 ClearBits(this UInt16 val, IEnumerable<int> bits)
    {
      return (UInt16)((Int16)val).ClearBits(bits);
    }

    public static UInt16 ClearBits(this UInt16 val, params int[] bits)
    {
      return (UInt16)((Int16)val).ClearBits(bits);
    }
  }
}
