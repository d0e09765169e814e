using System.Text;

namespace galverex.StringManipulations
{
    public static class StringAndCharConvertions
    {
        public enum ASCII_CharType
        {
            OTHER = 0,
            NUMBER = 1,
            MAJUSCULE = 2,
            MINUSCULE = 3
        };

        /// <summary>
        /// Only ASCII ranges count; accented letters and non-ASCII digits return OTHER.
        /// </summary>
        public static ASCII_CharType GetASCIICharacterType(char c)
        {
            if (c >= '0' && c <= '9') return ASCII_CharType.NUMBER;
            if (c >= 'A' && c <= 'Z') return ASCII_CharType.MAJUSCULE;
            if (c >= 'a' && c <= 'z') return ASCII_CharType.MINUSCULE;
            return ASCII_CharType.OTHER;
        }

        public static string ConvertCharArrayToString(char[] charArray, bool isStopByNullChar = true)
        {
            StringBuilder sb = new StringBuilder(charArray.Length);

            // Stops at the first NUL, as in a C buffer; otherwise every NUL is dropped and
            // everything after it is kept.
            if (isStopByNullChar)
            {
                for (int i = 0; i < charArray.Length; i++)
                {
                    if (charArray[i] == '\0') break;
                    sb.Append(charArray[i]);
                }
            }
            else
            {
                for (int i = 0; i < charArray.Length; i++)
                {
                    if (charArray[i] != '\0') sb.Append(charArray[i]);
                }
            }

            return sb.ToString();
        }
    }
}
