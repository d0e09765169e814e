/*
 * Base for symmetric-cipher protectors built around an algorithm factory. The key and IV are
 * either passed in or derived from a password with Rfc2898DeriveBytes. Protect and Unprotect share
 * PerformCryptography, which creates a fresh algorithm per call, applies Mode, Key, IV and
 * Padding, and streams the data through an encryptor or decryptor.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace galverex.DataProtection
{
	using Extensions;
	using StringExtensions;

	public abstract class SymmetricCryptographyDataProtector : IDataProtector
	{
		/// <summary>
		/// Called once per Protect or Unprotect call, and the created instance is disposed after
		/// that call.
		/// </summary>
		private readonly Func<SymmetricAlgorithm> _cryptographicObjectProvider;

		#region Properties
		public PaddingMode Padding { get; set; } = PaddingMode.PKCS7;
		public CipherMode Mode { get; set; } = CipherMode.CBC;
		#endregion

		protected SymmetricCryptographyDataProtector(Func<SymmetricAlgorithm> cryptographicObjectProvider,
			byte[] key = null, byte[] iv = null)
		{
			_cryptographicObjectProvider = cryptographicObjectProvider ?? throw new ArgumentNullException(nameof(cryptographicObjectProvider));

			// Not validated here, so null is accepted; operations then throw until Key and IV are
			// set.
			Key = key;
			IV = iv;
		}

		protected SymmetricCryptographyDataProtector(Func<SymmetricAlgorithm> cryptographicObjectProvider,
			SecureString password, byte[] salt, int keyLenght, int ivLength) : this(cryptographicObjectProvider,
			password?.ToUnprotectedString(), salt, keyLenght, ivLength)
		{

		}

		protected SymmetricCryptographyDataProtector(Func<SymmetricAlgorithm> cryptographicObjectProvider,
			string password, byte[] salt, int keyLength, int ivLength)
		{
			_cryptographicObjectProvider = cryptographicObjectProvider ?? throw new ArgumentNullException(
				                               nameof(cryptographicObjectProvider));

			if(keyLength < 1) throw new ArgumentException("positive number required", nameof(keyLength));
			if(ivLength < 1) throw new ArgumentException("positive number required", nameof(ivLength));

			// Key and IV come from one derived byte stream in this order. The IV is therefore the
			// bytes that follow the key, and swapping the two calls would change both values.
			using (var tempKey = new Rfc2898DeriveBytes(password.ThrowIfNull(nameof(password)), salt ?? new byte[8]))
			{
				Key = tempKey.GetBytes(keyLength);
				IV = tempKey.GetBytes(ivLength);
			}
		}

		public byte[] Key { get; set; }

		public byte[] IV { get; set; }

		public byte[] Protect(byte[] plaintext, byte[] iv = null)
		{
			return PerformCryptography(plaintext, iv, x => x.CreateEncryptor());
		}

		public byte[] Unprotect(byte[] ciphertext, byte[] iv = null)
		{
			return PerformCryptography(ciphertext, iv, x => x.CreateDecryptor());
		}

		private byte[] PerformCryptography(byte[] data, byte[] iv, Func<SymmetricAlgorithm, ICryptoTransform> cryptoTransformProvider)
		{
			data.ThrowIfNull(nameof(data));

			using (var aes = _cryptographicObjectProvider())
			{
				aes.Mode = Mode;
				aes.Key = Key ?? throw new IOException("Encryption key not set.");
				// A per-call IV takes precedence over the stored IV.
				aes.IV = iv ?? IV ?? throw new IOException("Initialization vector (IV) not set.");
				aes.Padding = Padding;

				using (var transform = cryptoTransformProvider(aes))
				{
					using (var ms = new MemoryStream())
					{
						using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
						{
							cs.Write(data, 0, data.Length);
							// Writes the final padded block; without this, ToArray would miss the
							// last block. With PKCS7 in CBC mode, 16 bytes of plaintext encrypt to
							// 32 bytes, because aligned input gets a full block of padding.
							cs.FlushFinalBlock();

							return ms.ToArray();
						}
					}
				}
			}
		}
	}
}
