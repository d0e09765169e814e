using System.ComponentModel;
using System.Text;

namespace galverex.Maths;

/// <summary>
/// Defines common helpers for the numeric extension methods.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class NumericExtension
{
	/// <summary>
	/// Converts a integer representation as string to a formatted binary sting with the specified size.
	/// </summary>
	/// <param Name="str">The value to convert in string format.</param>
	/// <param Name="size">The type size (row size in bytes).</param>
	/// <param Name="padding">Adds padding to have the integer values sise size based.</param>
	/// <param Name="groups">Breaks the bits in groups of 4 bits and adds space in to the string.</param>
	/// <returns>A string containing the binary value with 4 bits groups and a space betwen the groups. </returns>
	internal static string ToBinaryHelper(this string str, int size, bool padding, bool groups)
	{
		int nsize;
		// With padding, the width is 8 bits per byte of size. Without it, the length is rounded up
		// to a multiple of 4, so 3 digits become 4. A longer string is never truncated.
		if (padding)
			nsize = 8 * size;
		else
			nsize = str.Length + (4 - str.Length % 4) % 4;
		if (nsize - str.Length > 0)
			str = new string('0', nsize - str.Length) + str;
		if (groups)
		{
			// Reserves 10 characters per byte: 8 digits and two separating spaces.
			var sb = new StringBuilder(10 * size);
			// Groups are taken from the right and inserted at the front, each with a leading
			// space. The first space is dropped on return.
			for (var j = str.Length - 4; j >= 0; j -= 4)
			{
				var spBit = " " + str.Substring(j, 4);
				sb.Insert(0, spBit);
			}
			return sb.ToString(1, sb.Length - 1);
		}
		return str;
	}
}
