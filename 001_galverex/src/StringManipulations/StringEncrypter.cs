using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace galverex.StringManipulations
{
    /// <summary>
    /// Password-based symmetric encryption. Each public method derives the key and IV from the
    /// password and the same fixed salt, so a value can only be decrypted with the password and the
    /// matching method pair.
    /// </summary>
    public class StringEncrypter
    {
        /// <summary>
        /// Output is padded to the next multiple of 16 bytes and always gains some padding, e.g. 20
        /// bytes give 32 and 32 give 48.
        /// </summary>
        private static byte[] EncryptData(byte[] clearText, byte[] key, byte[] iV)
        {
            // Create a MemoryStream to accept the encrypted bytes 
            MemoryStream ms = new MemoryStream();

            // Create a symmetric algorithm. 
            // We are going to use Rijndael because it is strong and
            // available on all platforms. 
            Rijndael alg = Rijndael.Create();

            // Now set the key and the IV. 
            // We need the IV (Initialization Vector) because
            // the algorithm is operating in its default 
            // mode called CBC (Cipher Block Chaining). 
            // The IV is XORed with the first block 
            // of the data before it is encrypted, and then each
            // encrypted block is XORed with the 
            // following block of plaintext. 
            // This is done to make encryption more secure. 

            // There is also a mode called ECB which does not need an IV,
            // but it is much less secure. 
            alg.Key = key;
            // Rijndael.Create uses a 128-bit block, so the IV must be 16 bytes; a 32-byte key
            // selects 256-bit keys.
            alg.IV = iV;

            // Create a CryptoStream through which we are going to be
            // pumping our data. 
            // CryptoStreamMode.Write means that we are going to be
            // writing data to the stream and the output will be written
            // in the MemoryStream we have provided. 
            CryptoStream cs = new CryptoStream(ms,
                alg.CreateEncryptor(), CryptoStreamMode.Write);

            // Write the data and make it do the encryption 
            cs.Write(clearText, 0, clearText.Length);

            // Close the crypto stream (or do FlushFinalBlock). 
            // This will tell it that we have done our encryption and
            // there is no more data coming in, 
            // and it is now a good time to apply the padding and
            // finalize the encryption process. 
            cs.Close();

            // Now get the encrypted data from the MemoryStream.
            // Some people make a mistake of using GetBuffer() here,
            // which is not the right way. 
            byte[] encryptedData = ms.ToArray();

            return encryptedData;
        }

        /// <summary>
        /// Close checks and strips the padding; with a wrong key or IV this usually throws a
        /// CryptographicException.
        /// </summary>
        private static byte[] DecryptString(byte[] cipherData,
            byte[] key, byte[] iV)
        {
            // Create a MemoryStream that is going to accept the
            // decrypted bytes 
            MemoryStream ms = new MemoryStream();

            // Create a symmetric algorithm. 
            // We are going to use Rijndael because it is strong and
            // available on all platforms. 
            Rijndael alg = Rijndael.Create();

            // Now set the key and the IV. 
            // We need the IV (Initialization Vector) because the algorithm
            // is operating in its default 
            // mode called CBC (Cipher Block Chaining). The IV is XORed with
            // the first block 
            // of the data after it is decrypted, and then each decrypted
            // block is XORed with the previous 
            // cipher block. This is done to make encryption more secure. 
            // There is also a mode called ECB which does not need an IV,
            // but it is much less secure. 
            alg.Key = key;
            alg.IV = iV;

            // Create a CryptoStream through which we are going to be
            // pumping our data. 
            // CryptoStreamMode.Write means that we are going to be
            // writing data to the stream 
            // and the output will be written in the MemoryStream
            // we have provided. 
            CryptoStream cs = new CryptoStream(ms,
                alg.CreateDecryptor(), CryptoStreamMode.Write);

            // Write the data and make it do the decryption 
            cs.Write(cipherData, 0, cipherData.Length);

            // Close the crypto stream (or do FlushFinalBlock). 
            // This will tell it that we have done our decryption
            // and there is no more data coming in, 
            // and it is now a good time to remove the padding
            // and finalize the decryption process.
            cs.Close();

            // Now get the decrypted data from the MemoryStream. 
            // Some people make a mistake of using GetBuffer() here,
            // which is not the right way. 
            byte[] decryptedData = ms.ToArray();

            return decryptedData;
        }

        /// <summary>
        /// enc must match the one later passed to DecryptString, or the text decodes wrongly.
        /// </summary>
        public static string EncryptString(string clearText, string password, Encoding enc)
        {
            // First we need to turn the input string into a byte array.
            byte[] clearBytes = enc.GetBytes(clearText);

            // Then, we need to turn the password into Key and IV
            // We are using salt to make it harder to guess our key
            // using a dictionary attack.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password,
                new byte[] {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07,
                            0x08, 0x09, 0x0a, 0x0b, 0x0c});

            // Now get the key/IV and do the encryption using the
            // function that accepts byte arrays.
            // Using PasswordDeriveBytes object we are first getting
            // 32 bytes for the Key.
            byte[] encryptedData = EncryptData(clearBytes, pdb.GetBytes(32),
                pdb.GetBytes(16));
            //here we need the data converted to base 64 not just an string
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Byte version with no Base64 step; StringCompressor encrypts its packed buffer with it.
        /// </summary>
        public static byte[] EncryptData(byte[] data, string password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, new byte[] {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07,
                                                                                    0x08, 0x09, 0x0a, 0x0b, 0x0c});

            // The key is read before the IV from the same generator; the decrypt side must read
            // them in the same order to get the same bytes.
            return EncryptData(data, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        /// <summary>
        /// Reverses EncryptData(byte[], string); it needs the same password.
        /// </summary>
        public static byte[] DecryptData(byte[] data, string password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, new byte[] {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07,
                                                                                    0x08, 0x09, 0x0a, 0x0b, 0x0c});

            return DecryptString(data, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        /// <summary>
        /// cipherText must be the Base64 output of EncryptString with the same password.
        /// </summary>
        public static string DecryptString(string cipherText, string password, Encoding enc)
        {
            // First we need to turn the input string into a byte array.
            // We presume that Base64 encoding was used
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            // Then, we need to turn the password into Key and IV
            // We are using salt to make it harder to guess our key
            // using a dictionary attack.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07,
                                                                                     0x08, 0x09, 0x0a, 0x0b, 0x0c});

            // Now get the key/IV and do the decryption using
            // the function that accepts byte arrays.
            // Using PasswordDeriveBytes object we are first
            // getting 32 bytes for the Key
            // (the default Rijndael key length is 256bit = 32bytes)
            // and then 16 bytes for the IV.
            // IV should always be the block size, which is by default
            // 16 bytes (128 bit) for Rijndael.
            // If you are using DES/TripleDES/RC2 the block size is
            // 8 bytes and so should be the IV size.
            // You can also read KeySize/BlockSize properties off
            // the algorithm to find out the sizes.
            byte[] decryptedData = DecryptString(cipherBytes,
                pdb.GetBytes(32), pdb.GetBytes(16));

            // Now we need to turn the resulting byte array into a string.
            return enc.GetString(decryptedData);
        }
    }
}
