using System;
using galverex.Extensions;

namespace galverex
{
	/// <summary>
	/// Provides a set of static methods used to manipulate <see cref="string"/>.
	/// </summary>
	public static class StringSupport
	{
		private const int CharSize = sizeof(char);

		/// <summary>
		/// Converts the specified <paramref name="str"/> to an array of <see langword="byte"/>.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>Returns <see langword="byte"/> array that represents contents of <paramref name="str"/>.</returns>
		public static unsafe byte[] GetBytes(string str)
		{
			str.ThrowIfNull(nameof(str));

			// The empty case returns before pinning, so no zero-length span is built.
			if (str.Length == 0) return new byte[0];

			fixed (char* x = str)
				return new Span<byte>(x, str.Length * CharSize).ToArray();
		}

		/// <summary>
		/// Converts the specified <paramref name="bytes"/> to <see langword="string"/>.
		/// </summary>
		/// <param name="bytes">The bytes to convert.</param>
		/// <returns>Returns matching <see langword="string"/> from <see langword="byte"/> array specified by <paramref name="bytes"/>.</returns>
		public static unsafe string GetString(byte[] bytes)
		{
			bytes.ThrowIfNull(nameof(bytes));

			// Only even lengths map back to whole chars; a 3-byte array is rejected.
			if (bytes.Length % CharSize != 0)
				throw new ArgumentException("Invalid bytes length");

			if (bytes.Length == 0) return string.Empty;

			fixed (byte* x = bytes)
				return new string(new Span<char>(x, bytes.Length / CharSize).ToArray());
		}
	}
}
