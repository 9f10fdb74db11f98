/*
 * Tests of the scan_image_pdf command, run in-process through TestFiles.Run. One test builds a
 * folder with an image-only PDF, a text PDF and a plain text file, runs the command twice against
 * the same output path, and checks both lists. The other checks the error lines for a missing
 * folder and for a request with no output_path.
 */
using System.IO;
using Xunit;

namespace Pdfcore.Tests
{
    public class ScanImagePdfTests
    {
        [Fact]
        public void SortsTheFolderIntoAnalysedPdfsAndOtherFiles()
        {
            string strFolder = TestFiles.NewFolder();
            // The null page text makes a page that only paints an image.
            string strImage = TestFiles.Pdf(strFolder, "scan.pdf", null, null);
            string strText = TestFiles.Pdf(strFolder, "text.pdf", "Some readable text here");
            string strNote = Path.Combine(strFolder, "note.txt");
            File.WriteAllText(strNote, "not a pdf");
            string strOutput = Path.Combine(TestFiles.NewFolder(), "out.txt");
            var request = new { dir_path = strFolder, password = "", output_path = strOutput };

            var (nExit, lines) = TestFiles.Run("scan_image_pdf", request);
            // The second run writes to the same output, so the lists are expected to grow: 2 PDFs
            // times 2 runs gives 4 lines, and note.txt appears twice.
            TestFiles.Run("scan_image_pdf", request);

            Assert.Equal(0, nExit);
            Assert.Equal(1, (int)Assert.Single(lines)["result"]);
            string[] pdfs = File.ReadAllLines(strOutput);
            Assert.Equal(4, pdfs.Length);
            Assert.Contains(strImage, pdfs);
            Assert.Contains(strText, pdfs);
            // The list of non-PDF files is the output path with "other" appended directly to it.
            Assert.Equal(new[] { strNote, strNote }, File.ReadAllLines(strOutput + "other"));
        }

        [Fact]
        public void AFolderThatDoesNotExistOrAMissingFieldFails()
        {
            string strOutput = Path.Combine(TestFiles.NewFolder(), "out.txt");

            // The request has no password field, but the expected error is about the folder, not
            // the parameters.
            var (nExit, lines) = TestFiles.Run("scan_image_pdf", new { dir_path = "/no/such/folder", output_path = strOutput });
            Assert.NotEqual(0, nExit);
            Assert.Equal("file not exist.", (string)lines[0]["error"]);

            (nExit, lines) = TestFiles.Run("scan_image_pdf", new { dir_path = "/tmp" });
            Assert.NotEqual(0, nExit);
            Assert.Equal("param is incorrect.", (string)lines[0]["error"]);
        }
    }
}
