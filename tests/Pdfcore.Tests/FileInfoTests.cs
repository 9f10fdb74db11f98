/*
 * Runs get_file_info and get_files_info end to end through TestFiles.Run, which gives back the
 * exit code and the result lines, and drives KQueryFileInfo directly with a collecting dispatcher.
 * The tests expect two paths. A PDF with an allowed tryNo, which the test names call the native
 * path, answers in one line per file. A file read locally gets two lines, one with its counts and
 * one after the image check. Every run ends with a line that carries the task's result, and that
 * line decides the exit code.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using NPOI.POIFS.FileSystem;
using NPOI.XWPF.UserModel;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Query.FileInfo;
using Xunit;

namespace Pdfcore.Tests
{
    public class FileInfoTests
    {
        /// <summary>
        /// Keeps every output in memory instead of writing to stdout, so a test can count the
        /// results and read them in-process.
        /// </summary>
        private class KListDispatcher : IDispatcher
        {
            public List<KOutput> outputs = new List<KOutput>();

            public void SendResult(int nTaskId, KOutput output, string strError)
            {
                outputs.Add(output);
            }
        }

        [Fact]
        public void APdfWithATryNoGoesToTheNativeLibrary()
        {
            string strPdf = TestFiles.Pdf(TestFiles.NewFolder(), "a.pdf", "first", null);

            // With tryNo set, one PDF yields two lines: the file's answer, then the final result.
            // The local path would give three.
            var (nExit, lines) = TestFiles.Run("get_file_info", new { files = new[] { new { path = strPdf } }, password = "", tryNo = "1" });

            Assert.Equal(0, nExit);
            Assert.Equal(2, lines.Count);
            Assert.Equal(2, (int)lines[0]["page_count"]);
            Assert.Equal(0, (int)lines[0]["is_encrypted"]);
            Assert.Equal(2, (int)lines[0]["img_pdf_type"]);
            Assert.Equal(1, (int)lines[0]["is_image_pdf"]);
            Assert.Equal(792, (int)lines[0]["max_height"]);
            Assert.Equal(18, (int)lines[0]["max_scale"]);
            Assert.Equal(1, (int)lines[1]["result"]);
        }

        [Fact]
        public void AnOfdFileGoesToTheNativeLibrary()
        {
            // A minimal OFD package: OFD.xml points at Doc_0/Document.xml, which lists three Page
            // elements. The expected page_count of 3 comes from that list.
            string strOfd = Path.Combine(TestFiles.NewFolder(), "a.ofd");
            using (var zip = System.IO.Compression.ZipFile.Open(strOfd, System.IO.Compression.ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("OFD.xml").Open()))
                    w.Write("<ofd:OFD xmlns:ofd=\"http://www.ofdspec.org/2016\"><ofd:DocBody><ofd:DocRoot>Doc_0/Document.xml</ofd:DocRoot></ofd:DocBody></ofd:OFD>");
                using (var w = new StreamWriter(zip.CreateEntry("Doc_0/Document.xml").Open()))
                    w.Write("<ofd:Document xmlns:ofd=\"http://www.ofdspec.org/2016\"><ofd:Pages><ofd:Page ID=\"1\"/><ofd:Page ID=\"2\"/><ofd:Page ID=\"3\"/></ofd:Pages></ofd:Document>");
            }

            var (nExit, lines) = TestFiles.Run("get_file_info", new { files = new[] { new { path = strOfd } } });

            Assert.Equal(0, nExit);
            Assert.Equal(3, (int)lines[0]["page_count"]);
            Assert.Equal(-1, (int)lines[0]["is_pwd_correct"]);
        }

        [Fact]
        public void APdfWithoutATryNoIsReadHereAndChecked()
        {
            string strPdf = TestFiles.Pdf(TestFiles.NewFolder(), "a.pdf", null, null, null);
            File.SetAttributes(strPdf, FileAttributes.ReadOnly);

            // check_img_pdf = 1 adds a second line per file. That gives three lines here: the
            // counts, the image verdicts and the final result.
            var (nExit, lines) = TestFiles.Run("get_file_info", new { files = new[] { new { path = strPdf } }, password = "", check_img_pdf = 1 });

            Assert.Equal(0, nExit);
            Assert.Equal(3, lines.Count);
            // A read-only file is read from a copy in the temp folder.
            Assert.NotEqual(strPdf, (string)lines[0]["path"]);
            // Both per-file lines carry the same counts. is_pwd_correct stays -1 because this file
            // is not encrypted.
            foreach (JObject line in lines.GetRange(0, 2))
            {
                Assert.Equal(3, (int)line["page_count"]);
                Assert.Equal(0, (int)line["is_encrypted"]);
                Assert.Equal(-1, (int)line["is_pwd_correct"]);
                Assert.Equal(0, (int)line["pdf_canto_cad"]);
                Assert.Equal(18, (int)line["max_scale"]);
            }
            Assert.Equal(1, (int)lines[1]["is_image_pdf"]);
            Assert.Equal(0, (int)lines[1]["is_unreadable_pdf"]);
            Assert.Equal(1, (int)lines[2]["result"]);
        }

        [Fact]
        public void EachFileGetsItsOwnErrorAndImageFlags()
        {
            string strFolder = TestFiles.NewFolder();
            string strImage = TestFiles.Pdf(strFolder, "a.pdf", null, null);
            string strPng = Path.Combine(strFolder, "b.png");
            File.WriteAllText(strPng, "x");
            // Three kinds of file: an image PDF, a path that does not exist, and a PNG whose
            // content is not a PDF at all.
            var files = new[] { new { path = strImage }, new { path = Path.Combine(strFolder, "none.pdf") }, new { path = strPng } };

            var (nExit, lines) = TestFiles.Run("get_files_info", new { files, password = "", check_img_pdf = 1 });

            // Two lines per file plus the final line give 7. The missing file's lines are 2 and 3,
            // and the PNG's are 4 and 5. The PNG gets no error text, yet its image flag is still
            // -1.
            Assert.Equal(7, lines.Count);
            Assert.Equal(1, (int)lines[1]["is_image_pdf"]);
            Assert.Equal("file not exist.", (string)lines[3]["error"]);
            Assert.Equal(-1, (int)lines[3]["is_image_pdf"]);
            Assert.Equal("", (string)lines[5]["error"]);
            Assert.Equal(-1, (int)lines[5]["is_image_pdf"]);
        }

        [Fact]
        public void TheSettingsAreReadFromTheirSection()
        {
            string strFolder = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(strFolder, "cfgdata"));
            // The same tryNos key sits in two sections, so the expected 2,3 proves that only the
            // [pdfcore] section is matched. The spaces around get_file_info = 1 are trimmed.
            File.WriteAllText(Path.Combine(strFolder, "cfgdata", "pdfcore.ini"), "[other]\ntryNos=9\n[pdfcore]\nget_file_info = 1\ntryNos=2,3\n");
            // The backslash in the path is turned into the platform separator by IniFile, so this
            // works off Windows too.
            DriverSubmit.IniFile ini = new DriverSubmit.IniFile(Path.Combine(strFolder, "cfgdata\\pdfcore.ini"));

            Assert.Equal("1", ini.IniReadValue("pdfcore", "get_file_info", "2"));
            Assert.Equal("2,3", ini.IniReadValue("pdfcore", "tryNos", ""));
            Assert.Equal("x", ini.IniReadValue("pdfcore", "missing", "x"));
            Assert.Equal("2", new DriverSubmit.IniFile(Path.Combine(strFolder, "none.ini")).IniReadValue("pdfcore", "get_file_info", "2"));
        }

        [Theory]
        [InlineData("2", "", "5", 2)]
        [InlineData("2", "2,3", "3", 2)]
        [InlineData("2", "2,3", "4", 3)]
        [InlineData("2", "", "", 3)]
        [InlineData("1", "", "5", 3)]
        public void APdfGoesNativeOnlyWithAnAllowedTryNo(string strWorkType, string strTryNos, string strTryNo, int nResults)
        {
            string strPdf = TestFiles.Pdf(TestFiles.NewFolder(), "a.pdf", "text");
            KListDispatcher dispatcher = new KListDispatcher();
            // workType and tryNos are set by hand, so no ini file is read.
            KQueryFileInfo work = new KQueryFileInfo(dispatcher) { workType = strWorkType, tryNos = strTryNos };

            work.Process(1, JObject.FromObject(new { files = new[] { new { path = strPdf } }, tryNo = strTryNo }));

            Assert.Equal(nResults, dispatcher.outputs.Count);
            // Whichever path runs, the last output is the task's result, and it succeeds.
            Assert.Equal(1, dispatcher.outputs[nResults - 1].result);
        }

        // A PDF with no user password opens without one, and so reaches the "no password" answer.
        [Theory]
        [InlineData(null, "", "", 0, 2, 0)]
        [InlineData(null, "secret", "wrong", 0, -1, 0)]
        [InlineData(null, "secret", "secret", 1, 2, 0)]
        [InlineData("1", "", "", 0, 2, 0)]
        [InlineData("1", "secret", "wrong", 0, -1, 1)]
        [InlineData("1", "secret", "secret", 1, 2, 0)]
        public void TheAnswerForAPasswordOfAnEncryptedPdf(string strTryNo, string strUserPassword, string strPassword, int nPwdCorrect, int nPages, int nExitCode)
        {
            string strPdf = TestFiles.Encrypt(TestFiles.Pdf(TestFiles.NewFolder(), "a.pdf", "text", "more"), strUserPassword);

            var (nExit, lines) = TestFiles.Run("get_file_info", new { files = new[] { new { path = strPdf } }, password = strPassword, tryNo = strTryNo });

            Assert.Equal(1, (int)lines[0]["is_encrypted"]);
            Assert.Equal(nPwdCorrect, (int)lines[0]["is_pwd_correct"]);
            Assert.Equal(nPages, (int)lines[0]["page_count"]);
            Assert.Equal(nExitCode, nExit);
        }

        [Theory]
        [InlineData(0, 0, "First page of plain text", "Second page with other words")]
        [InlineData(1, 0, null, null, "short")]
        [InlineData(1, 0, "CONFIDENTIAL-SCAN-COPY", "CONFIDENTIAL-SCAN-COPY", "CONFIDENTIAL-SCAN-COPY", "CONFIDENTIAL-SCAN-COPY")]
        [InlineData(0, 1, "\u0001\u0002\u0003\u0004\u0005\u0001\u0002\u0003\u0004\u0005abc", "Readable text on page two", "Readable text on page three")]
        public void TheImageAndGarbledTextVerdicts(int nImage, int nUnreadable, params string[] pageTexts)
        {
            string strPdf = TestFiles.Pdf(TestFiles.NewFolder(), "a.pdf", pageTexts);
            // No dispatcher is given, since GetDeepInfo is called directly and its verdicts are
            // read from the fields.
            KQueryFileInfo work = new KQueryFileInfo(null);

            Assert.True(work.GetDeepInfo(strPdf, ""));
            Assert.Equal(nImage, work.m_nImagePdf);
            Assert.Equal(nUnreadable, work.m_nUnReadablePdf);
        }

        [Fact]
        public void OfficeFilesGiveTheirStoredPageCountOrTheirEncryption()
        {
            string strFolder = TestFiles.NewFolder();
            string strDocx = Path.Combine(strFolder, "a.docx"), strEncrypted = Path.Combine(strFolder, "b.docx");
            XWPFDocument doc = new XWPFDocument();
            var props = doc.GetProperties().ExtendedProperties.GetUnderlyingProperties();
            props.Pages = 4;
            // The Pages value is only written to the document's properties when PagesSpecified is
            // set. The stub returns this stored count as page_count.
            props.PagesSpecified = true;
            using (FileStream fs = File.Create(strDocx))
                doc.Write(fs);
            // Saved with a password to open, a .docx is a compound file holding its encrypted
            // package.
            POIFSFileSystem poifs = new POIFSFileSystem();
            // OfficeFile.IsEncrypted looks only for an EncryptedPackage entry in a compound file,
            // so these streams' contents are never read.
            poifs.CreateDocument(new MemoryStream(new byte[64]), "EncryptionInfo");
            poifs.CreateDocument(new MemoryStream(new byte[4096]), "EncryptedPackage");
            using (FileStream fs = File.Create(strEncrypted))
                poifs.WriteFileSystem(fs);

            var (nExit, lines) = TestFiles.Run("get_files_info", new { files = new[] { new { path = strDocx }, new { path = strEncrypted } } });

            // Both files follow the local path, two lines each plus the final one. The encrypted
            // file reports page_count 0 but does not fail the task, so the exit code is still 0.
            Assert.Equal(5, lines.Count);
            Assert.Equal(4, (int)lines[0]["page_count"]);
            Assert.Equal(0, (int)lines[0]["is_encrypted"]);
            Assert.Equal(0, (int)lines[2]["page_count"]);
            Assert.Equal(1, (int)lines[2]["is_encrypted"]);
            Assert.Equal(0, nExit);
        }
    }
}
