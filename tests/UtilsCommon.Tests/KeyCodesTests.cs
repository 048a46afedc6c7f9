/*
 * Checks that KeyCodes turns key names into one-character strings and back, through both a string
 * and a char overload of the reverse lookup. It also checks that every string property of KeyCodes
 * survives that round trip.
 */
using System.Linq;
using Xunit;

namespace UtilsCommon.Tests {
    public class KeyCodesTests {

        [Fact]
        public void NameAndCharacterMapBothWays() {
            Assert.Equal("\uE004", KeyCodes.keynameToUnicode("ENTER"));
            Assert.Equal("ENTER", KeyCodes.unicodeToKeyname("\uE004"));
            // The char overload gives the same name as the one-character string.
            Assert.Equal("ENTER", KeyCodes.unicodeToKeyname('\uE004'));

            // Name lookup is case-sensitive, so "enter" finds nothing; unknown names and plain
            // characters such as 'a' give null, not an exception.
            Assert.Null(KeyCodes.keynameToUnicode("enter"));
            Assert.Null(KeyCodes.keynameToUnicode("NO_SUCH_KEY"));
            Assert.Null(KeyCodes.unicodeToKeyname('a'));
        }

        [Fact]
        public void EveryKeyPropertyHasItsOwnCode() {
            // The reverse lookup only works while no two names share a code.
            var keys = typeof(KeyCodes).GetProperties().Where(p => p.PropertyType == typeof(string));
            foreach (var key in keys) {
                // GetValue with a null target reads each key as a static property.
                var code = (string)key.GetValue(null);
                Assert.Equal(key.Name, KeyCodes.unicodeToKeyname(code));
            }
        }
    }
}
