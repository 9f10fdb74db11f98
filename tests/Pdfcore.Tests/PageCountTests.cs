/*
 * Runs get_page_count through TestFiles.Run. Each file gets one line with its path and page_count,
 * and one last line carries the task's result, which sets the exit code.
 */
using System.IO;
using Xunit;

namespace Pdfcore.Tests
{
    public class PageCountTests
    {
        [Fact]
        public void CountsThePagesOfEachPdf()
        {
            string strFolder = TestFiles.NewFolder();
            string strOne = TestFiles.Pdf(strFolder, "one.pdf", "only page");
            string strThree = TestFiles.Pdf(strFolder, "three.pdf", "a", "b", "c");

            // Two files give three lines: one per file, then the final result.
            var (nExit, lines) = TestFiles.Run("get_page_count", new { files = new[] { new { path = strOne }, new { path = strThree } }, password = "" });

            Assert.Equal(0, nExit);
            Assert.Equal(3, lines.Count);
            Assert.Equal(strOne, (string)lines[0]["path"]);
            Assert.Equal(1, (int)lines[0]["page_count"]);
            Assert.Equal(3, (int)lines[1]["page_count"]);
            Assert.Equal(1, (int)lines[2]["result"]);
        }

        [Fact]
        public void AMissingFileFailsTheTask()
        {
            string strOne = TestFiles.Pdf(TestFiles.NewFolder(), "one.pdf", "only page");
            string strMissing = Path.Combine(TestFiles.NewFolder(), "none.pdf");

            // The first file still succeeds. The missing one gets page_count -1 and an error, and
            // that single failure makes the final result 0 and the exit code nonzero.
            var (nExit, lines) = TestFiles.Run("get_page_count", new { files = new[] { new { path = strOne }, new { path = strMissing } } });

            Assert.NotEqual(0, nExit);
            Assert.Equal(1, (int)lines[0]["result"]);
            Assert.Equal(-1, (int)lines[1]["page_count"]);
            Assert.Equal(0, (int)lines[1]["result"]);
            Assert.Equal("file not exist.", (string)lines[1]["error"]);
            Assert.Equal(0, (int)lines[2]["result"]);
        }

        [Fact]
        public void ARequestWithoutFilesIsRefused()
        {
            // With no files key, KInput.Parse gives null, so the task answers with a single line
            // carrying a parameter error.
            var (nExit, lines) = TestFiles.Run("get_page_count", new { password = "" });

            Assert.NotEqual(0, nExit);
            Assert.Equal("param is incorrect.", (string)Assert.Single(lines)["error"]);
        }
    }
}
