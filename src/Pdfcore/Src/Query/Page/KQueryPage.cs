/*
 * Counts pages for each file in a query. ProcessImpl parses the request and calls
 * ProcessSingleFile per file, which sends one KOutputPage holding the count and a result flag. The
 * request succeeds only if every file did. Only PDFs are actually counted, by opening them with
 * Aspose.Pdf and the request password.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Aspose.Pdf;
using Aspose.Words;
using Aspose.Slides;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Query;

namespace Pdfcore.Src.Query.Page
{
    class KQueryPage : KQueryWorkBase
    {
        public KQueryPage(IDispatcher dispatcher)
            : base(dispatcher)
        {
            
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            int nErrorCount = 0;
            KInput input = KInput.Parse(json);
            if(input == null)
            {
               strError = "param is incorrect.";
                return false;
            }
            // Files are processed in request order, and a failure does not stop later files.
            foreach(KFilePointer kfile in input.files)
            {
                bool bOK = ProcessSingleFile(nTaskId, input, kfile);
                if(!bOK)
                {
                    nErrorCount++;
                }
            }

            return nErrorCount == 0;
        }

        protected bool ProcessSingleFile(int nTaskId, KInput input, KFilePointer file)
        {
            bool bOK = false;
            string strError = "";
            KOutputPage output = new KOutputPage();
            output.path = file.path;
            // The count stays -1 whenever counting throws; success sets result 1.
            output.page_count = -1;
            try
            {
                output.page_count = ReadFilePage(file.path, input.password);
                output.result = 1;
                bOK = true;
            }
            catch(Exception ex)
            {
                output.page_count = -1;
                output.result = 0;
                strError = ex.Message;
            }

            m_dispatcher.SendResult(nTaskId, output, strError);

            return bOK;
        }

        /// <summary>
        /// Any extension other than .pdf, including Word and PowerPoint files, returns 0 and still
        /// counts as success.
        /// </summary>
        protected int ReadFilePage(string strFile, string strPassword)
        {
            int nCount = 0;
            string strExt = Path.GetExtension(strFile).ToLower();
            switch(strExt)
            {
                case ".pdf":
                {
                    nCount = ReadPdfPage(strFile, strPassword);
                    break;
                }
            }

            return nCount;
        }

        protected int ReadPdfPage(string strFile, string strPassword)
        {
            // A missing file throws, so ProcessSingleFile reports page_count -1, result 0 and the
            // message "file not exist."
            if(!File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }
            using Aspose.Pdf.Document doc = new Aspose.Pdf.Document(strFile, strPassword);
            return doc.Pages.Count;
        }

        protected int ReadWordPage(string file)
        {
            return 0;
        }

        protected int ReadPptPage(string file)
        {
            return 0;
        }
    }
}
