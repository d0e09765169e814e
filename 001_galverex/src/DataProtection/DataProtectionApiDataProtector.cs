using System.Security.Cryptography;

namespace galverex.DataProtection
{
	public sealed class DataProtectionApiDataProtector : IDataProtector
	{
		private readonly DataProtectionScope _scope;
		private readonly byte[] _entropy;

		/// <summary>
		/// Scope and entropy must be the same for Protect and Unprotect; entropy may be null.
		/// </summary>
		public DataProtectionApiDataProtector(DataProtectionScope scope, byte[] entropy = null)
		{
			_scope = scope;
			_entropy = entropy;
		}

		/// <summary>
		/// A supplied iv replaces the configured entropy rather than adding to it, so Unprotect
		/// must get the same iv, or none, as Protect.
		/// </summary>
		public byte[] Protect(byte[] plainText, byte[] iv = null)
		{
			//Just redirect to Protected data, passing iv as entropy, or the configured entropy if no iv is given.
			return ProtectedData.Protect(plainText, iv ?? _entropy, _scope);
		}

		public byte[] Unprotect(byte[] ciphertext, byte[] iv = null)
		{
			//Just redirect to Protected data, passing iv as entropy, or the configured entropy if no iv is given.
			return ProtectedData.Unprotect(ciphertext, iv ?? _entropy, _scope);
		}
	}
}
