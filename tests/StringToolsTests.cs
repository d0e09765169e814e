using System.IO;
using System.Text;
using galverex.StringExtensions;
using galverex.StringManipulations;
using galverex.StringManipulations.Separators;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    public class StringToolsTests
    {
        [Fact]
        public void CompressAndEncryptRoundTrip()
        {
            // 200 repeated characters make the text compressible, and the umlauts check that UTF-8
            // is kept through packing.
            var text = string.Join(",", new string('a', 200), "ÄÖÜ");
            var packed = StringCompressor.Compress(text, Encoding.UTF8, "secret");
            Assert.NotEqual(text, packed);
            Assert.Equal(text, StringCompressor.Decompress(packed, Encoding.UTF8, "secret"));
        }

        [Fact]
        public void EncryptDecryptString()
        {
            var cipher = StringEncrypter.EncryptString("Grüße, encoder 42", "pw", Encoding.UTF8);
            Assert.NotEqual("Grüße, encoder 42", cipher);
            Assert.Equal("Grüße, encoder 42", StringEncrypter.DecryptString(cipher, "pw", Encoding.UTF8));
        }

        [Fact]
        public void CsvStringSplitsAndJoins()
        {
            // The empty field between ";;" is kept, so there are 4 parts and "c" is at index 3.
            CsvString<Semicolon> csv = "a;b;;c";
            Assert.Equal(4, csv.Parts.Count);
            Assert.Equal("c", csv[3]);
            Assert.Equal("1.5;2;x", (string)new CsvString<Semicolon>(new object[] { 1.5, 2, "x" }));
        }

        [Fact]
        public void XmlSpecialCharsPurgeAndRestore()
        {
            var text = "W&R <\"Ä'Ö\">";
            var purged = XmlSpecialCharConverter.Purge(text);
            // & is escaped without escaping the & of the other references again, and non-ASCII
            // letters become numeric character references.
            Assert.Equal("W&amp;R &lt;&quot;&#196;&apos;&#214;&quot;&gt;", purged);
            Assert.Equal(text, XmlSpecialCharConverter.Restore(purged));

            var absolute = Path.Combine(Path.GetTempPath(), "logs", "report 7.txt");
            // An absolute path with a space must pass through unchanged.
            Assert.Equal(absolute, absolute.ToValidFileName());
        }
    }
}
