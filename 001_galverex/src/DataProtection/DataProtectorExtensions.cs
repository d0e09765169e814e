/*
 * Helpers around IDataProtector for text, for packing an IV together with its ciphertext, and for
 * reading and writing protected files through IFileSystem. The file helpers only forward to the
 * file-system side with the arguments reordered.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace galverex.DataProtection
{
	using galverex.Extensions;
	using IO.FileSystem;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class DataProtectorExtensions
	{
		/// <summary>
		/// Converts the given text bytes and feeds it to the <see cref="IDataProtector.Protect(byte[], byte[])"/>
		/// method.
		/// </summary>
		/// <param name="dataProtector"></param>
		/// <param name="plaintext"></param>
		/// <returns></returns>
		public static byte[] ProtectText(this IDataProtector dataProtector, string plaintext, byte[] iv = null)
		{
			return dataProtector.ThrowIfNull(nameof(dataProtector)).Protect(StringSupport.GetBytes(plaintext), iv);
		}

		public static string UnprotectText(this IDataProtector dataProtector, byte[] ciphertext, byte[] iv = null)
		{
			return StringSupport.GetString(dataProtector.Unprotect(ciphertext, iv));
		}

		public static byte[] PrependInitializationVector(this IDataProtector dataProtector, byte[] ciphertext, byte[] iv)
		{
			ciphertext.ThrowIfNull(nameof(ciphertext));
			iv.ThrowIfNull(nameof(iv));

			// Layout is one length byte, then the IV, then the ciphertext: a 16-byte IV with 32
			// bytes of ciphertext gives 49 bytes starting with 16.
			return new byte[] { (byte)iv.Length }.Concat(iv).Concat(ciphertext).ToArray();
		}

		/// <summary>
		/// Reverses PrependInitializationVector by taking the first byte as the IV length.
		/// </summary>
		public static (byte[] ciphertext, byte[] iv) ExtractInitializationVector(this IDataProtector dataProtector, byte[] ciphertextWithIv)
		{
			ciphertextWithIv.ThrowIfNull(nameof(ciphertextWithIv));

			if(ciphertextWithIv.Length < 4)
			{
				throw new ArgumentException("invalid length", nameof(ciphertextWithIv));
			}

			var iv = new byte[ciphertextWithIv[0]];
			// For 49 input bytes with a first byte of 16, the IV gets 16 bytes and the ciphertext
			// 49 - 1 - 16 = 32. A length byte larger than the remaining bytes makes this size
			// negative, and the allocation throws.
			var ciphertext = new byte[ciphertextWithIv.Length - 1 - iv.Length];

			Array.Copy(ciphertextWithIv, 1, iv, 0, iv.Length);
			Array.Copy(ciphertextWithIv, 1 + iv.Length, ciphertext, 0, ciphertext.Length);

			return (ciphertext, iv);
		}

		public static void WriteProtectedFile(this IDataProtector dataProtector, IFileSystem fileSystem,
			string file, byte[] data)
		{
			// Delegates to the IFileSystem extension, which receives this protector as an
			// argument.
			fileSystem.WriteProtectedFile(dataProtector, file, data);
		}

		public static byte[] ReadProtectedFile(this IDataProtector dataProtector, IFileSystem fileSystem, string file)
		{
			return fileSystem.ReadProtectedFile(dataProtector, file);
		}
	}
}
