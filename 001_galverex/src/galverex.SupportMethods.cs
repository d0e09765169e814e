/*
 * Wraps a native support library through P/Invoke: a version query, subsequence searches over
 * primitive arrays from 8 to 64 bits wide, and error-correcting encode and decode of strings over
 * a caller-chosen alphabet. The managed methods pass each array with its length and forward the
 * start position. The ECC wrappers validate alphabet and text before calling the library unless
 * told not to. The native library is loaded on the first call to any import.
 */
using galverex.Extensions;
using galverex.Log;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace galverex
{
    public static class SupportMethods
    {
        /// <summary>
        /// Every import uses the cdecl calling convention and the same library file named by
        /// DLL_PATH.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        static extern int version();

        /// <summary>
        /// Signed and unsigned overloads share one entry point per element width. Primitive arrays
        /// are blittable, so the marshaler pins each one and passes a pointer to its first element.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int index_of_64(Int64[] array, int array_length, Int64[] value, int value_length, int start);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int index_of_64(UInt64[] array, int array_length, UInt64[] value, int value_length, int start);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int index_of_32(Int32[] array, int array_length, Int32[] value, int value_length, int start);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int index_of_32(UInt32[] array, int array_length, UInt32[] value, int value_length, int start);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int index_of_16(Int16[] array, int array_length, Int16[] value, int value_length, int start);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int index_of_16(UInt16[] array, int array_length, UInt16[] value, int value_length, int start);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int index_of_8(byte[] array, int array_length, byte[] value, int value_length, int start);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int index_of_8(sbyte[] array, int array_length, sbyte[] value, int value_length, int start);

        /// <summary>
        /// The out parameter is marshalled as an ANSI C string, which the marshaler copies into a
        /// managed string on return.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ecc_encode(string alphabet, int alphabet_size, string strIn, int strInLength, [MarshalAs(UnmanagedType.LPStr)] out string encodedStr);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ecc_decode(string alphabet, int alphabet_size, string strIn, int strInLength, [MarshalAs(UnmanagedType.LPStr)] out string decodedStr);

        private const string DLL_PATH = "galverex.SupportMethods64.dll";
        private static readonly Logger _logger = new Logger(nameof(SupportMethods));

        public static string Version()
        {
            int version = SupportMethods.version();
            int[] fields = new int[4];

            for (int i = 3; i >= 0; i--)
            {
                int pow = (int)Math.Pow(10, i);
                fields[3 - i] = version / pow;
                version -= (fields[3 - i] * pow);
            }

            return string.Format("{0}.{1}.{2}.{3}", fields[0], fields[1], fields[2], fields[3]);
        }

        /// <summary>
        /// A null array or value throws NullReferenceException at Length before the native call.
        /// The native result is returned unchanged.
        /// </summary>
        public static int IndexOf(byte[] array, byte[] value, int start)
        {
            return index_of_8(array, array.Length, value, value.Length, start);
        }

        public static int IndexOf(sbyte[] array, sbyte[] value, int start)
        {
            return index_of_8(array, array.Length, value, value.Length, start);
        }

        public static int IndexOf(Int16[] array, Int16[] value, int start)
        {
            return index_of_16(array, array.Length, value, value.Length, start);
        }

        public static int IndexOf(UInt16[] array, UInt16[] value, int start)
        {
            return index_of_16(array, array.Length, value, value.Length, start);
        }

        public static int IndexOf(Int32[] array, Int32[] value, int start)
        {
            return index_of_32(array, array.Length, value, value.Length, start);
        }

        public static int IndexOf(UInt32[] array, UInt32[] value, int start)
        {
            return index_of_32(array, array.Length, value, value.Length, start);
        }

        public static int IndexOf(Int64[] array, Int64[] value, int start)
        {
            return index_of_64(array, array.Length, value, value.Length, start);
        }

        public static int IndexOf(UInt64[] array, UInt64[] value, int start)
        {
            return index_of_64(array, array.Length, value, value.Length, start);
        }

        /// <summary>
        /// With checking on, the alphabet must have 11, 13, 16 or 17 characters and no '?'. The
        /// text may be at most one character longer than the alphabet and may use only alphabet
        /// characters.
        /// </summary>
        public static string EncodeECC(string alphabet, string text, bool argChecking = true)
        {
            if (argChecking)
            {
                switch (alphabet.Length)
                {
                    case 11:
                    case 13:
                    case 16:
                    case 17:
                        break;
                    default:
                        throw new ArgumentException("Unsupported alphabet size. Supported Sizes:11,13,16,17");
                }
                // Example: a 16-character alphabet allows text of up to 17 characters.
                if (text.Length > alphabet.Length + 1) throw new ArgumentException("text is too long. Use max alphabet.Lenght+1 characters");
                if (alphabet.Contains('?')) throw new ArgumentException("Alphabet must not contain questrion mark (?) character");
                foreach (var c in text)
                {
                    if (alphabet.Contains(c) == false) throw new ArgumentException("invalid input text. alphabet must contain all characters used by input text: " + c);
                }
            }

            string encodedStr;
            // The native status code is not inspected, so the result is whatever the library wrote
            // to the out string.
            SupportMethods.ecc_encode(alphabet, alphabet.Length, text, text.Length, out encodedStr);
            return encodedStr;
        }

        /// <summary>
        /// Applies the same argument checks as EncodeECC before handing the text to the native
        /// decoder.
        /// </summary>
        public static string DecodeECC(string alphabet, string text, bool argChecking = true)
        {
            if (argChecking)
            {
                switch (alphabet.Length)
                {
                    case 11:
                    case 13:
                    case 16:
                    case 17:
                        break;
                    default:
                        throw new ArgumentException("Unsupported alphabet size. Supported Sizes:11,13,16,17");
                }
                if (text.Length > alphabet.Length + 1) throw new ArgumentException("text is too long. Use max alphabet.Lenght+1 characters");
                if (alphabet.Contains('?')) throw new ArgumentException("Alphabet must not contain questrion mark (?) character");
                foreach (var c in text)
                {
                    if (alphabet.Contains(c) == false) throw new ArgumentException("invalid input text. alphabet must contain all characters used by input text");
                }
            }

            string decodedStr;
            // A non-zero native status makes this return null, so callers must handle null. On
            // success the last two characters are dropped.
            if (ecc_decode(alphabet, alphabet.Length, text, text.Length, out decodedStr) == 0)
                return decodedStr.Substring(0, decodedStr.Length - 2);// remove zero padding;
            else
                return null;
        }
    }
}
