using System.IO;
using Xunit;

namespace UtilsCommon.Tests {
    /// <summary>
    /// LogManager is static and stays initialised once Init is called, so its cases run in order
    /// in one test.
    /// </summary>
    public class LogManagerTests {

        [Fact]
        public void WritesLinesInOrderAndMovesTheFile() {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var first = Path.Combine(folder, "a", "first.log");
            var moved = Path.Combine(folder, "b", "moved.log");

            LogManager.Add("before init");
            LogManager.Init(first);
            LogManager.Add("one");
            LogManager.Add("two");
            LogManager.Add("three");
            LogManager.Dispose();
            Assert.Equal("one\ntwo\nthree\n", File.ReadAllText(first));

            LogManager.MoveLogFile(moved);
            LogManager.Add("four");
            LogManager.Dispose();
            Assert.False(File.Exists(first));
            Assert.Equal("one\ntwo\nthree\nfour\n", File.ReadAllText(moved));

            Directory.Delete(folder, true);
        }
    }
}
