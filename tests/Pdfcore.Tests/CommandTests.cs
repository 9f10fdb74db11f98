/*
 * Checks KApp's failure paths: an unknown command still writes one failed line, while an
 * unreadable command line writes none and exits with 2.
 */
using Xunit;

namespace Pdfcore.Tests
{
    public class CommandTests
    {
        [Fact]
        public void ACommandWithoutAWorkerGetsTheFallbackReply()
        {
            // pdf_to_word is not a KCommandType name, so Run passes unknown on, and the single
            // failed reply makes the exit code nonzero.
            var (nExit, lines) = TestFiles.Run("pdf_to_word", new { files = new object[0] });

            Assert.NotEqual(0, nExit);
            Assert.Equal(0, (int)Assert.Single(lines)["result"]);
            Assert.Equal("no impliment.", (string)lines[0]["error"]);
        }

        [Fact]
        public void ACommandLineThatCannotBeReadExitsWithoutAResult()
        {
            // Each call fails a different check in Run: a task id that is not an int, a request
            // that is not JSON, and fewer than three arguments.
            Assert.Equal(2, new App.KApp().Run(new[] { "get_page_count", "seven", "{}" }));
            Assert.Equal(2, new App.KApp().Run(new[] { "get_page_count", "7", "not json" }));
            Assert.Equal(2, new App.KApp().Run(new[] { "get_page_count" }));
        }
    }
}
