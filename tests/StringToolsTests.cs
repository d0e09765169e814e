using System.Text;
using galverex.StringManipulations;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    public class StringToolsTests
    {
        [Fact]
        public void CompressAndEncryptRoundTrip()
        {
            var text = string.Join(",", new string('a', 200), "ÄÖÜ");
            var packed = StringCompressor.Compress(text, Encoding.UTF8, "secret");
            Assert.NotEqual(text, packed);
            Assert.Equal(text, StringCompressor.Decompress(packed, Encoding.UTF8, "secret"));
        }
    }
}
