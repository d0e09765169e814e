/*
 * Arithmetic, bit and search helpers for Int32, UInt32 and sequences of them. The bit methods
 * shift a single 1 to the requested position and either OR it in or AND its complement out. Most
 * UInt32 versions cast to Int32, reuse those and cast the bit pattern back, and the 16- and 64-bit
 * helpers build on them in turn. The sequence methods reject empty input with ArgumentException,
 * then scan with the first element as the starting candidate.
 */
namespace galverex.Maths
{
  using System;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Linq;
  using galverex.Maths.Integer;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public static class NumericInt32Extension
  {
    public static double Pow(this Int32 val, double power)
    {
      return Math.Pow(val, power);
    }

    public static Int32 Pow(this Int32 val, Int32 power)
    {
      // The double from Math.Pow is truncated toward zero by the cast: 2.Pow(10) gives 1024, while
      // 2.Pow(-1) gives 0.5 and then 0.
      return (Int32)Math.Pow(val, power);
    }

    public static UInt32 Pow(this UInt32 val, UInt32 power)
    {
      return (UInt32)Math.Pow(val, power);
    }

    public static double Sqrt(this Int32 val)
    {
      return Math.Sqrt(val);
    }

    public static double Sqrt(this UInt32 val)
    {
      return Math.Sqrt(val);
    }

    public static string ToBinaryString(this Int32 val, bool padding = true, bool groups = true)
    {
      return Convert.ToString(val, 2).ToBinaryHelper(4, padding, groups);
    }

    public static string ToBinaryString(this UInt32 val, bool padding = true, bool groups = true)
    {
      return Convert.ToString(val, 2).ToBinaryHelper(4, padding, groups);
    }

    public static int GetBit(this Int32 val, int bit)
    {
      // C# masks an int shift count to its low five bits, so bit 33 reads bit 1. The arithmetic
      // shift pulls sign bits in, but & 1 keeps only the requested bit, so -1 gives 1 for every
      // bit.
      return (val >> bit) & 1;
    }

    public static Int32 SetBit(this Int32 val, int bit, bool bitValue = true)
    {
      if (bitValue)
        return (val | (1 << bit));
      else
        return (val & ~(1 << bit));
    }

    public static Int32 SetBits(this Int32 val, IEnumerable<int> bits)
    {
      foreach (var b in bits)
        val |= 1 << b;
      return val;
    }

    public static Int32 SetBits(this Int32 val, params int[] bits)
    {
      return val.SetBits(bits.AsEnumerable());
    }

    public static Int32 ClearBit(this Int32 val, int bit)
    {

      return val & ~(1 << bit);
    }

    public static Int32 ClearBits(this Int32 val, IEnumerable<int> bits)
    {
      int mask = 0;
      foreach (var b in bits)
        mask |= 1 << b;
      return val & ~mask;
    }

    public static Int32 ClearBits(this Int32 val, params int[] bits)
    {
      return val.ClearBits(bits.AsEnumerable());
    }

    public static int GetBit(this UInt32 val, int bit)
    {
      // Reinterpreting as int keeps the same bits, so bit 31 of 0x80000000 still reads 1.
      return ((int)val).GetBit(bit);
    }

    public static UInt32 SetBit(this UInt32 val, int bit, bool bitValue = true)
    {
      return (UInt32)((Int32)val).SetBit(bit, bitValue);
    }

    public static UInt32 SetBits(this UInt32 val, params int[] bits)
    {
      return (UInt32)((Int32)val).SetBits(bits.AsEnumerable());
    }

    public static UInt32 ClearBit(this UInt32 val, int bit)
    {
      return (UInt32)((Int32)val).ClearBit(bit);
    }

    public static UInt32 ClearBits(this UInt32 val, IEnumerable<int> bits)
    {
      int mask = 0;
      foreach (var b in bits)
        mask |= 1 << b;
      // The mask is widened to UInt32 before the complement, so the AND stays uint & uint and
      // returns a UInt32 without a cast.
      return val & ~(UInt32)mask;
    }

    public static UInt32 ClearBits(this UInt32 val, params int[] bits)
    {
      return val.ClearBits(bits.AsEnumerable());
    }

    public static Range MinMax(this IEnumerable<int> items)
    {
      // items is enumerated up to three times: by Any, by First and by the loop.
      if (!items.Any())
        throw new ArgumentException("The enumeration must not be empty");
      var min = items.First();
      var max = min;

      // The first element is compared with itself and changes nothing. The else-if is enough
      // because min never exceeds max, so no value can beat both. Example: {3, 9, 1} gives min 1
      // and max 9.
      foreach (var x in items)
      {
        if (x > max)
          max = x;
        else if (x < min)
          min = x;
      }
      return new Range(min, max);
    }

    public static int MaxIndex(this IEnumerable<int> items)
    {
      if (!items.Any())
        throw new ArgumentException("The enumeration must not be empty");
      int maxidx = 0;
      var max = items.First();
      int i = 0;
      foreach (var x in items)
      {
        // Strict > keeps the earliest position of a repeated maximum, counted from zero: {4, 7, 7}
        // gives 1.
        if (x > max)
        {
          max = x;
          maxidx = i;
        }
        i++;
      }
      return maxidx;
    }

    public static int MinIndex(this IEnumerable<int> items)
    {
      if (!items.Any())
        throw new ArgumentException("The enumeration must not be empty");
      int minidx = 0;
      var min = items.First();
      int i = 0;
      foreach (var x in items)
      {
        // Ties keep the first index here too: {2, 0, 0} gives 1.
        if (x < min)
        {
          min = x;
          minidx = i;
        }
        i++;
      }
      return minidx;
    }

    public static int MaxIndex(this IEnumerable<uint> items)
    {
      if (!items.Any())
        throw new ArgumentException("The enumeration must not be empty");
      int maxidx = 0;
      var max = items.First();
      int i = 0;
      foreach (var x in items)
      {
        if (x > max)
        {
          max = x;
          maxidx = i;
        }
        i++;
      }
      return maxidx;
    }

    public static int MinIndex(this IEnumerable<uint> items)
    {
      if (!items.Any())
        throw new ArgumentException("The enumeration must not be empty");
      int minidx = 0;
      var min = items.First();
      int i = 0;
      foreach (var x in items)
      {
        if (x < min)
        {
          min = x;
          minidx = i;
        }
        i++;
      }
      return minidx;
    }
  }
}
