// Stand-in for Aspose.Pdf (a paid library, not served here): only the members that Pdfcore calls,
// handing the PDF work on to PdfPig. No licence or evaluation logic.
using System;
using System.Collections;
using System.Collections.Generic;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        private readonly PdfDocument m_doc;

        /// <summary>
        /// Opens the file with the password (null counts as none); a wrong or missing password for
        /// a file that needs one throws.
        /// </summary>
        public Document(string file, string password)
        {
            m_doc = PdfDocument.Open(file, new ParsingOptions { Password = password ?? "" });
            IsEncrypted = m_doc.IsEncrypted;
            Pages = new PageCollection(m_doc);
        }

        public PageCollection Pages { get; private set; }

        public bool IsEncrypted { get; private set; }

        /// <summary>
        /// The document was decrypted when it was opened; from here on it counts as plain.
        /// </summary>
        public void Decrypt()
        {
            IsEncrypted = false;
        }

        public void Dispose()
        {
            m_doc.Dispose();
        }
    }

    public class PageCollection : IEnumerable<Page>
    {
        private readonly PdfDocument m_doc;

        internal PageCollection(PdfDocument doc)
        {
            m_doc = doc;
        }

        public int Count
        {
            get { return m_doc.NumberOfPages; }
        }

        public IEnumerator<Page> GetEnumerator()
        {
            foreach (UglyToad.PdfPig.Content.Page page in m_doc.GetPages())
            {
                yield return new Page(page);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Page
    {
        private readonly UglyToad.PdfPig.Content.Page m_page;

        internal Page(UglyToad.PdfPig.Content.Page page)
        {
            m_page = page;
        }

        public void Accept(Text.TextAbsorber absorber)
        {
            absorber.Text = m_page.Text;
        }
    }
}

namespace Aspose.Pdf.Text
{
    public class TextAbsorber
    {
        public string Text { get; internal set; } = "";
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfFileInfo : IDisposable
    {
        /// <summary>
        /// Needs no password: a file that will not open without one is encrypted.
        /// </summary>
        public PdfFileInfo(string file)
        {
            try
            {
                using (PdfDocument doc = PdfDocument.Open(file))
                {
                    IsEncrypted = doc.IsEncrypted;
                }
            }
            catch (PdfDocumentEncryptedException)
            {
                IsEncrypted = true;
            }
        }

        public bool IsEncrypted { get; private set; }

        /// <summary>
        /// The file was closed once it was read; nothing is held.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
