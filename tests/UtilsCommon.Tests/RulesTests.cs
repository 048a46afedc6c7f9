/*
 * Checks the header and body value types with no network. WebRequestToolHeader matches names
 * without regard to case, and WebRequestToolBody reports its length in UTF-8 bytes.
 */
using Xunit;

namespace UtilsCommon.Tests {
    public class RulesTests {

        [Fact]
        public void HeaderKeepsPairsByCaseInsensitiveName() {
            var header = new WebRequestToolHeader();
            Assert.Equal("[]", header.ToString());

            // A null value is stored as "", and get("A") gives "2" from the later add under the
            // name "a".
            header.add("A", "1").add("a", "2").add("B", "3").add("N", null);
            Assert.Equal("2", header.get("A"));
            Assert.Equal("", header.get("n"));
            Assert.Null(header.get("missing"));

            header.set("A", "4");
            // After set, A comes last; all() gives names and values in one flat sequence.
            Assert.Equal(new object[] { "B", "3", "N", "", "A", "4" }, header.all().ToArray());

            header.removeAll("b").removeAll("n").removeAll("a");
            Assert.Equal("[]", header.ToString());
        }

        [Fact]
        public void BodyLengthIsItsUtf8Bytes() {
            var body = WebRequestToolBody.createTextBody("é");
            // The one character é is encoded as two bytes, so the length is 2, not 1.
            Assert.Equal(new byte[] { 0xC3, 0xA9 }, body.bytes());
            Assert.Equal(2, body.contentLength());
            Assert.Equal(0, new WebRequestToolBody().contentLength());
        }
    }
}
