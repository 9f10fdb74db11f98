using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pdfcore.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pdfcore.Tests
{
    /// <summary>
    /// Makes the files the tests read, and runs Pdfcore's start on a request.
    /// </summary>
    static class TestFiles
    {
        public static string NewFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "pdfcore-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        /// <summary>
        /// Writes a PDF with one page per entry: the text shown in Helvetica, or, for null, a page
        /// that only paints an image. Codes 1 to 5 of the font stand for Cyrillic letters.
        /// </summary>
        public static string Pdf(string strFolder, string strName, params string[] pageTexts)
        {
            int nPages = pageTexts.Length, nFont = 3 + 2 * nPages;
            List<string> objs = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, nPages).Select(i => (3 + 2 * i) + " 0 R"))
                    + "] /Count " + nPages + " /MediaBox [0 0 612 792] >>",
            };
            foreach (string strText in pageTexts)
            {
                string strContent = strText == null ? "q 200 0 0 200 50 50 cm /Im0 Do Q" : "BT /F1 12 Tf 72 700 Td (" + strText + ") Tj ET";
                string strResources = strText == null ? "/XObject << /Im0 " + (nFont + 1) + " 0 R >>" : "/Font << /F1 " + nFont + " 0 R >>";
                objs.Add("<< /Type /Page /Parent 2 0 R /Resources << " + strResources + " >> /Contents " + (objs.Count + 2) + " 0 R >>");
                objs.Add("<< /Length " + strContent.Length + " >>\nstream\n" + strContent + "\nendstream");
            }
            objs.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding << /Differences [1 /afii10017 /afii10018 /afii10019 /afii10020 /afii10021] >> >>");
            objs.Add("<< /Type /XObject /Subtype /Image /Width 1 /Height 1 /ColorSpace /DeviceGray /BitsPerComponent 8 /Length 1 >>\nstream\n\u0080\nendstream");

            StringBuilder sb = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(sb.Length);
                sb.Append((i + 1) + " 0 obj\n" + objs[i] + "\nendobj\n");
            }
            int nXref = sb.Length;
            sb.Append("xref\n0 " + (objs.Count + 1) + "\n0000000000 65535 f \n");
            offsets.ForEach(n => sb.Append(n.ToString("D10") + " 00000 n \n"));
            sb.Append("trailer\n<< /Size " + (objs.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + nXref + "\n%%EOF\n");
            string strPath = Path.Combine(strFolder, strName);
            File.WriteAllBytes(strPath, Encoding.Latin1.GetBytes(sb.ToString()));
            return strPath;
        }

        /// <summary>
        /// Encrypts a PDF with the qpdf command-line tool; an empty user password opens it without one.
        /// </summary>
        public static string Encrypt(string strPdf, string strUserPassword)
        {
            string strOut = strPdf.Replace(".pdf", "-enc.pdf");
            Process p = Process.Start("qpdf", new[] { "--encrypt", strUserPassword, "owner-pw", "256", "--", strPdf, strOut });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return strOut;
        }

        /// <summary>
        /// Runs the start as Program.Main does and gives its exit code and the JSON lines it
        /// printed.
        /// </summary>
        public static (int, List<JObject>) Run(string strCommand, object request)
        {
            TextWriter stdout = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                int nExit = new KApp().Run(new[] { strCommand, "7", JsonConvert.SerializeObject(request) });
                List<JObject> lines = sw.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToList();
                Assert.All(lines, line => Assert.Equal(7, (int)line["task_id"]));
                return (nExit, lines);
            }
            finally
            {
                Console.SetOut(stdout);
            }
        }
    }
}
