using System;
using System.ComponentModel;

namespace galverex.Maths;

/// <summary>
/// Defines common byte values extension methods and properties.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class NumericByteExtension
{
	/// <summary>
	/// Gets the square root of the value.
	/// </summary>
	/// <returns>The square root of the value.</returns>
	public static double Sqrt(this byte val)
	{
		// The byte is widened to double before the root is taken.
		return (Math.Sqrt(val));
	}

	/// <summary>
	/// Converts the value of the integer and returns this value as the equivalent binary string.
	/// </summary>
	/// <param Name="val">The value to convert to a binary string.</param>
	/// <param Name="padding">if set to <c>true</c> the returned string will be padded of 0 to have a size from 8x until the size of the variable in bits.</param>
	/// <param Name="groups">if set to <c>true</c> the returned string will be grouped in to 4 bits groups delimited by space.</param>
	/// <returns>A string with the binary value of teh variable in 4 bits groups.</returns>
	public static string ToBinaryString(this byte val, bool padding = true, bool groups = true)
	{
		// Size 1 pads to 8 digits: 5 gives "00000101", grouped as "0000 0101".
		return NumericExtension.ToBinaryHelper(Convert.ToString(val, 2), 1, padding, groups);
	}

	/// <summary>
	/// Gets the bit at the specified position.
	/// </summary>
	/// <param Name="bit">The bit position from the right. </param>
	/// <returns>The bit value ( 0 or 1 ) at the specified position. </returns>
	public static int GetBit(this byte val, int bit)
	{
		// Positions above 7 always return 0 for a byte. The shift count is taken modulo 32, so 32
		// acts like 0.
		return ((1 << bit) & val) >> bit;
	}

	/// <summary>
	/// Sets the <c>TValue</c> bit of val at the specified position.
	/// </summary>
	/// <param Name="bit">The bit position from the right. </param>
	/// <param Name="bitValue">The bit value.</param>
	/// <returns>A new integer value containing the val value with its bit at the specified position changed to the specified value.</returns>
	public static byte SetBit(this byte val, int bit, bool bitValue = true)
	{
		// The cast to byte drops bits above 7, so a position of 8 or more returns val unchanged.
		return bitValue ? (byte)(val | (1 << bit)) : (byte)(val & ~(1 << bit));
	}

	/// <summary>
	/// Clears the byte bit at the specified position.
	/// </summary>
	/// <param Name="bit">The bit position from the right. </param>
	/// <returns>A new integer value containing the val value with its bit at the specified position cleaned. </returns>
	public static byte ClearBit(this byte val, int bit)
	{
		return (byte)(val & ~(1 << bit));
	}
}
