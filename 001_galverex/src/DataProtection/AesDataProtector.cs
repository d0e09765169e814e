/*
 * AES protector that hands Aes.Create to its base as the algorithm factory. It either takes an
 * explicit key and IV or derives them from a password with the sizes below.
 */
using System;
using System.Security;
using System.Security.Cryptography;

namespace galverex.DataProtection
{
	public sealed class AesDataProtector : SymmetricCryptographyDataProtector
	{
		/// <summary>
		/// These are byte counts: 32 bytes is a 256-bit key and 16 bytes is a 128-bit IV.
		/// </summary>
		private const int KeyLength = 256 / 8;
		private const int IvLength = 128 / 8;

		private static bool IsKeyLenghtValid(int? keyLenght)
		{
			switch (keyLenght)
			{
				case 128:
				case 192:
				case 256:
					return true;
			}

			return false;
		}
		
		public AesDataProtector() : base(Aes.Create)
		{

		}

		/// <summary>
		/// The base stores the key first and the check follows; it works in bits, so a 24-byte key
		/// gives 192 and passes, while a null key gives null and throws.
		/// </summary>
		public AesDataProtector(byte[] key, byte[] iv = null)
			: base(Aes.Create, key, iv)
		{
			//Verify that the correct key length has been supplied.
			if (!IsKeyLenghtValid(key?.Length * 8))
			{
				throw new ArgumentException("Invalid key lenght", nameof(key));
			}
		}
		
		public AesDataProtector(string password) : base(
			Aes.Create, password, salt: null, keyLength: KeyLength, ivLength: IvLength)
		{

		}

		public AesDataProtector(SecureString password) : base(
			Aes.Create, password, salt: null, keyLenght: KeyLength, ivLength: IvLength)
		{

		}
	}
}
