/*
 * Answers file-information queries: for each file in the request it reports page count,
 * encryption, password validity, CAD convertibility, maximum scale and, on request, whether a PDF
 * looks image-based or garbled. ProcessImpl chooses per file between a native path and a managed
 * path. The native path hands the request JSON to fpconvert.dll and copies its JSON reply into the
 * output. The managed path opens the file with the Aspose library for its format. The dispatcher
 * receives one or two results per file. Helpers share state through m_strErrorInfo, m_nImagePdf
 * and m_nUnReadablePdf, so ProcessImpl resets them before each file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json.Linq;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Aspose.Words;
using Aspose.Slides;
using Aspose.Cells;
using Pdfcore.Src.Defines;
using Pdfcore.Src.App;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Query;

namespace Pdfcore.Src.Query.FileInfo
{
    /// <summary>
    /// KQueryFactory creates a new instance for each request. KScanImagePdf builds one with a null
    /// dispatcher and calls only GetDeepInfo, which never touches the dispatcher.
    /// </summary>
    class KQueryFileInfo : KQueryWorkBase
    {
        /// <summary>
        /// Holds the last error text from any helper; a later failure overwrites an earlier one,
        /// and the text is sent with every result for the current file.
        /// </summary>
        public string m_strErrorInfo = "";
        /// <summary>
        /// -1 means not checked; GetDeepInfo sets these to 0 or 1 for the file at hand.
        /// </summary>
        public int m_nImagePdf = -1;
        /// <summary>
        /// GetDeepInfo sets this to 1 when at least 30% of the sampled pages hold mostly unexpected
        /// characters, else to 0.
        /// </summary>
        public int m_nUnReadablePdf = -1;

        /// <summary>
        /// Serves as the default mode. The constructor replaces it with the get_file_info value
        /// from the ini file, and only NATIVE_WORK lets PDFs take the native path.
        /// </summary>
        public string workType = fpconvert.PDF.NATIVE_WORK;
        /// <summary>
        /// Lists the comma-separated tryNo values allowed on the native path; the constructor reads
        /// it from the ini file and uses an empty default.
        /// </summary>
        public string tryNos = "";

        public KQueryFileInfo(IDispatcher dispatcher)
            : base(dispatcher)
        {
            // The ini file is looked up as cfgdata\pdfcore.ini beside the running executable, not
            // in the current directory.
            string _strProcessLocation = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            string _strExeFolder = System.IO.Path.GetDirectoryName(_strProcessLocation);
            string _strIniFile = System.IO.Path.Combine(_strExeFolder, "cfgdata\\pdfcore.ini");
            DriverSubmit.IniFile ini = new DriverSubmit.IniFile(_strIniFile);
            workType = ini.IniReadValue("pdfcore", "get_file_info", fpconvert.PDF.NATIVE_WORK);
            tryNos = ini.IniReadValue("pdfcore", "tryNos", "");
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            int nErrorCount = 0;
            // When Parse returns null, the request ends with an error text before any file is
            // touched, so no per-file result is sent.
            KInput input = KInput.Parse(json);
            if(input == null)
            {
               strError = "param is incorrect.";
               return false;
            }
            foreach(KFilePointer kfile in input.files)
            {
                // Each file starts with no error and unchecked flags.
                m_strErrorInfo = "";
                m_nImagePdf = -1;
                m_nUnReadablePdf = -1;
                // Extension checks ignore case. OFD files always take the native path, whatever
                // workType and tryNo say.
                bool isOfd = Path.GetExtension(kfile.path).ToLower() == ".ofd";
                bool isPdf = Path.GetExtension(kfile.path).ToLower() == ".pdf";
                bool bOK = false;
                // PDFs go native only when native mode is on and the request has a tryNo that is
                // allowed; an empty tryNos allows any tryNo. Example: tryNos "2,3" with tryNo "3"
                // goes native.
                if (isOfd|| (workType == fpconvert.PDF.NATIVE_WORK && isPdf && !string.IsNullOrEmpty(input.tryNo) && (string.IsNullOrEmpty(this.tryNos) || tryNos.Split(',', StringSplitOptions.TrimEntries).Contains(input.tryNo)))) //native
                {
                    // The native path handles the whole file by itself and sends its own result.
                    bOK = ProcessSingleFileByNative(nTaskId, input, kfile, json);
                }
                else
                {
                    // This branch takes PDFs without a tryNo or with a tryNo outside the allowed
                    // list, PDFs when native mode is off, and every other format.
                    bOK = ProcessSingleFile(nTaskId, input, kfile, json);
                }
                if (!bOK)
                {
                    nErrorCount++;
                }
            }

            // Every file is attempted, and one failure makes the request fail; the base class
            // reports that as result 0 after the per-file results.
            return nErrorCount == 0;
        }

        /// <summary>
        /// Passes the full request JSON, not just this file, to fpconvert.dll and maps the JSON
        /// reply onto the output. Success is the reply's ret value, so a null reply or an exception
        /// gives false, yet a result is still sent.
        /// </summary>
        private bool ProcessSingleFileByNative(int nTaskId, KInput input, KFilePointer file, JObject json)
        {
            bool bOK = false;
            KOutputFileInfo output = new KOutputFileInfo();
            try
            {
                string strInput = json.ToString();
                System.IntPtr p = System.IntPtr.Zero;
                // Success is judged from the reply string, not from the returned code.
                int retCode = fpconvert.PDF.MarioFun(null, fpconvert.PDF.CODE_GET_FILE_INFO, nTaskId, strInput, ref p);

                if (p != System.IntPtr.Zero)
                {
                    // The reply is a UTF-16 string in native memory; it is copied into a managed
                    // string first because MarioRelease frees that buffer.
                    string json_res = System.Runtime.InteropServices.Marshal.PtrToStringUni(p);
                    JObject json_out = JObject.Parse(json_res);

                    fpconvert.PDF.MarioRelease(ref p);
                    output.path = json_out.Value<string>("path");
                    output.page_count = json_out.Value<int>("page_count");
                    output.is_encrypted = json_out.Value<int>("is_encrypted");
                    output.is_pwd_correct = json_out.Value<int>("is_pwd_correct");
                    output.is_image_pdf = json_out.Value<int>("is_image_pdf");
                    output.img_pdf_type = json_out.Value<int>("img_pdf_type");
                    output.pdf_canto_cad = json_out.Value<int>("pdf_canto_cad");
                    output.max_scale = json_out.Value<int>("max_scale");
                    output.max_width = json_out.Value<int>("max_width");
                    output.max_height = json_out.Value<int>("max_height");
                    bOK = json_out.Value<bool>("ret");
                }
            }
            catch(Exception ex)
            {
                m_strErrorInfo = ex.Message;

                KLog.WriteLog("ProcessSingleFileByNative Fail, error:"+ex.Message);
                KLog.WriteLog("ProcessSingleFileByNative Fail, StackTrace:"+ex.StackTrace);
            }
            // This result is sent even when the call failed, so the caller gets one output for
            // this file with whatever fields were filled.
            m_dispatcher.SendResult(nTaskId, output, m_strErrorInfo);
            return bOK;
        }



        /// <summary>
        /// Checks encryption, password and page count with Aspose, then asks fpconvert.dll for CAD
        /// convertibility and maximum scale; -1 in a field means it could not be determined. Each
        /// helper catches its own errors, so bOK is false only when something outside the helpers
        /// throws.
        /// </summary>
        protected bool ProcessSingleFile(int nTaskId, KInput input, KFilePointer file,JObject json)
        {
            bool bOK = false;
            int nPage = -1;
            int nIsEnc = -1;
            int nPwdOk = -1;
            int nCanToCad = -1;
            int nMaxScale = -1;
            KOutputFileInfo output = new KOutputFileInfo();

            // When IsFileWritable is false and CopyToTempFolder returns a non-empty path, that
            // copy replaces file.path. All later steps and the reported path then use the copy.
            if (!KUtils.IsFileWritable(file.path))
            {
                string tmpfile = KUtils.CopyToTempFolder(file.path);
                if (tmpfile.Length > 0) file.path = tmpfile;
            }

            try
            {
                nIsEnc = IsFileEncrypted(file.path);
                KLog.WriteLog("encrypt:"+nIsEnc+" file:"+file.path);

                // This check runs even for unencrypted files; IsPwdCorrect reports -1 for those
                // and for every non-PDF file.
                nPwdOk = IsPwdCorrect(file.path, input.password);
                KLog.WriteLog("is password correct:"+nPwdOk+" file:"+file.path);

                nPage = ReadFilePage(file.path, input.password);
                KLog.WriteLog("page count:"+nPage+" file:"+file.path);

                System.IntPtr p = System.IntPtr.Zero;
                // Both native calls receive the request JSON rather than file.path, each with its
                // own operation code.
                string strInput = json.ToString();
                int retCode = fpconvert.PDF.MarioFun(null, fpconvert.PDF.CODE_PDF_CANTO_CAD, nTaskId, strInput, ref p);

                if (p != System.IntPtr.Zero)
                {
                    string json_res = System.Runtime.InteropServices.Marshal.PtrToStringUni(p);
                    JObject json_out = JObject.Parse(json_res);

                    fpconvert.PDF.MarioRelease(ref p);
                    // A true ret maps to 1 and a false ret to 0; without a reply the field stays
                    // -1.
                    nCanToCad = json_out.Value<bool>("ret") ? 1 : 0;
                    KLog.WriteLog("can to cad:" + nCanToCad + " file:" + file.path);
                }

                // The pointer is reset so that a null reply from the second call is not confused
                // with the first pointer, which has already been released.
                p = System.IntPtr.Zero;
                retCode = fpconvert.PDF.MarioFun(null, fpconvert.PDF.CODE_GET_MAX_SCALE, nTaskId, strInput, ref p);
                if (p != System.IntPtr.Zero)
                {
                    string json_res = System.Runtime.InteropServices.Marshal.PtrToStringUni(p);
                    JObject json_out = JObject.Parse(json_res);

                    fpconvert.PDF.MarioRelease(ref p);
                    nMaxScale = json_out.Value<int>("max_scale");
                    KLog.WriteLog("max scale:" + nMaxScale + " file:" + file.path);
                }

                output.path = file.path;
                output.page_count = nPage;
                output.is_encrypted = nIsEnc;
                output.is_pwd_correct = nPwdOk;
                output.pdf_canto_cad = nCanToCad;
                output.max_scale = nMaxScale;
                // A first result goes out before the optional deep check and carries
                // is_pwd_correct plus any helper error text gathered so far.
                m_dispatcher.SendResult(nTaskId, output, m_strErrorInfo);

                // The deep check runs only when check_img_pdf is positive; otherwise both image
                // flags stay -1.
                if (input.check_img_pdf > 0)
                {
                    //判断图片型PDF、文字乱码PDF,判断方式计算相似度
                    GetDeepInfo(file.path, input.password);
                    KLog.WriteLog("image pdf:"+m_nImagePdf+" file:"+file.path);
                    KLog.WriteLog("unreadable pdf:"+m_nUnReadablePdf+" file:"+file.path);
                }
                   
                bOK = true;
            }
            catch (Exception ex)
            {
                m_strErrorInfo = ex.Message;

                KLog.WriteLog("GetFileInfo Fail, page:"+nPage+" encrypt:"+nIsEnc+" image pdf:"
                    +m_nImagePdf+" file:"+file.path);
                KLog.WriteLog("GetFileInfo Fail, error:"+ex.Message);
                KLog.WriteLog("GetFileInfo Fail, StackTrace:"+ex.StackTrace);
                bOK = false;
            }

            // The same output object is reused, so is_pwd_correct keeps its earlier value and the
            // image flags are added. After an exception, this is the only result sent for the
            // file.
            output.path = file.path;
            output.page_count = nPage;
            output.is_encrypted = nIsEnc;
            output.is_image_pdf = m_nImagePdf;
            output.is_unreadable_pdf = m_nUnReadablePdf;
            output.pdf_canto_cad = nCanToCad;
            output.max_scale = nMaxScale;
            m_dispatcher.SendResult(nTaskId, output, m_strErrorInfo);
            return bOK;
        }

        /*
         * type 
         * -1 format undefine
         * 0 not encrypted
         * 1 encrypted
         */
        protected int IsFileEncrypted(string strFile)
        {
            int type = -1;
            try
            {
                // Detection uses the Aspose library that matches the extension. Any other
                // extension leaves -1, and so does an exception, which also overwrites
                // m_strErrorInfo.
                string strExt = Path.GetExtension(strFile).ToLower();
                if (strExt == ".pdf")
                {
                    using PdfFileInfo pdfinfo = new PdfFileInfo(strFile);
                    if (pdfinfo.IsEncrypted) type = 1;
                    else type = 0;
                }
                else if (strExt == ".doc" || strExt == ".docx")
                {
                    Aspose.Words.FileFormatInfo format = Aspose.Words.FileFormatUtil.DetectFileFormat(strFile);
                    if (format.IsEncrypted) type = 1;
                    else type = 0;
                }
                else if (strExt == ".ppt" || strExt == ".pptx")
                {
                    IPresentationInfo info = PresentationFactory.Instance.GetPresentationInfo(strFile);

                    if (info.IsEncrypted) type = 1;
                    else type = 0;
                }
                else if (strExt == ".xls" || strExt == ".xlsx")
                {
                    Aspose.Cells.FileFormatInfo fileInfo = Aspose.Cells.FileFormatUtil.DetectFileFormat(strFile);
                    if (fileInfo.IsEncrypted) type = 1;
                    else type = 0;
                }
            }
            catch (Exception ex)
            {
                type = -1;
                KLog.WriteLog("ReadFilePage fail, path:"+strFile);
                KLog.WriteLog("ReadFilePage fail, exception:"+ex.Message);
                m_strErrorInfo = ex.Message;
            }
            return type;
        }

        /*
         * type
         * -1 not encrypted
         * 0 password error
         * 1 password ok
         */
        protected int IsPwdCorrect(string strFile, string strPassword)
        {
            int type = -1;
            try
            {
                string strExt = Path.GetExtension(strFile).ToLower();
                // Only PDFs are tested; every other format keeps -1, the same value used for an
                // unencrypted file.
                if (strExt == ".pdf")
                {
                    using Aspose.Pdf.Document pdfdoc = new Aspose.Pdf.Document(strFile, strPassword);
                    // The document is opened with the given password first. Any exception from
                    // opening or from Decrypt is reported as 0 by the catch.
                    if (!pdfdoc.IsEncrypted)
                    {
                        type = -1;
                    }
                    else if (pdfdoc.IsEncrypted && (strPassword == "" || strPassword == null))
                    {
                        // An encrypted PDF with an empty or null password counts as a wrong
                        // password, and no decrypt is attempted.
                        type = 0;
                    }
                    else
                    {
                        // A successful Decrypt is taken to mean the password is right.
                        pdfdoc.Decrypt();
                        type = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                type = 0;
                KLog.WriteLog("ReadFilePage fail, path:" + strFile);
                KLog.WriteLog("ReadFilePage fail, exception:" + ex.Message);
                m_strErrorInfo = ex.Message;
            }
            return type;
        }

        /// <summary>
        /// Picks a counter by extension: each image format counts as 1 page and unknown extensions
        /// give -1. A missing file throws inside the helper and becomes -1 here. A failed PDF load
        /// also gives -1, but a failed Word, PowerPoint or Excel load gives 0 because those helpers
        /// catch their own errors.
        /// </summary>
        protected int ReadFilePage(string strFile, string strPassword)
        {
            int nCount = -1;
            try
            {
                string strExt = Path.GetExtension(strFile).ToLower();
                switch (strExt)
                {
                    case ".pdf":
                        {
                            nCount = ReadPdfPage(strFile, strPassword);
                            break;
                        }

                    case ".doc":
                    case ".docx":
                        {
                            nCount = ReadWordPage(strFile);
                            break;
                        }

                    case ".ppt":
                    case ".pptx":
                        {
                            nCount = ReadPptPage(strFile);
                            break;
                        }

                    case ".xls":
                    case ".xlsx":
                        {
                            nCount = ReadExcelPage(strFile);
                            break;
                        }

                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".bmp":
                    case ".tif":
                    case ".tiff":
                    case ".gif":
                        {
                            nCount = 1;
                            break;
                        }
                }
            }
            catch(Exception ex)
            {
                nCount = -1;
                KLog.WriteLog("ReadFilePage fail, path:"+strFile);
                KLog.WriteLog("ReadFilePage fail, exception:"+ex.Message);
                m_strErrorInfo = ex.Message;
            }
            return nCount;
        }

        protected int ReadPdfPage(string strFile, string strPassword)
        {
            if(!File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }
            using Aspose.Pdf.Document doc = new Aspose.Pdf.Document(strFile, strPassword);
            // Load errors here are not caught, so they reach ReadFilePage, which reports -1.
            return doc.Pages.Count;
        }

        protected int ReadWordPage(string strFile)
        {
            if(!File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }
            int nPage = 0;
            try
            {
                Aspose.Words.Document doc = new Aspose.Words.Document(strFile);
                // A load failure is logged and leaves 0 instead of propagating.
                nPage = doc.PageCount;
            }
            catch(Exception ex)
            {
                KLog.WriteLog("ReadFilePage word fail, exception:"+ex.Message);
            }
            return nPage;
        }

        protected int ReadPptPage(string strFile)
        {
            if(!File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }
            int nPage = 0;
            try
            {
                using Aspose.Slides.Presentation doc = new Aspose.Slides.Presentation(strFile);
                // For a presentation, the page count is its slide count.
                nPage = doc.Slides.Count;
            }
            catch(Exception ex)
            {
                KLog.WriteLog("ReadFilePage ppt fail, exception:"+ex.Message);
            }
            return nPage;
        }

        protected int ReadExcelPage(string strFile)
        {
            if(!File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }

            int nPage = 0;
            try
            {
                Aspose.Cells.Workbook doc = new Aspose.Cells.Workbook(strFile);
                // For a workbook, the page count is its number of worksheets, not its printed
                // pages.
                nPage = doc.Worksheets.Count;
            }
            catch(Exception ex)
            {
                KLog.WriteLog("ReadFilePage excel fail, exception:"+ex.Message);
            }
            return nPage;
        }

        /// <summary>
        /// Samples up to 15 pages of a PDF and sets m_nImagePdf and m_nUnReadablePdf from the share
        /// of pages that look image-based or garbled. Returns true when the analysis finished, and
        /// false for non-PDF files or on an exception; in both false cases the two flags are left
        /// unchanged.
        /// </summary>
        public bool GetDeepInfo(string strFile, string strPassword)
        {
            bool bOK = false;
            try
            {
                string strExt = Path.GetExtension(strFile).ToLower();
                if(strExt != ".pdf")
                {
                    return bOK;
                }
                if(!File.Exists(strFile))
                {
                    throw new Exception("file not exist.");
                }

                using Aspose.Pdf.Document doc = new Aspose.Pdf.Document(strFile, strPassword);
                int nImageCount = 0;
                int nUnknown = 0;
                int nValidPage = 0;
                int nMaxPage = 15;
                // This dictionary is shared across pages so that repeated or near-repeated page
                // text can be counted through CalcSimilar.
                Dictionary<string, int> dic = new Dictionary<string, int>();
                foreach(Aspose.Pdf.Page page in doc.Pages)
                {
                    string strPageText = "";
                    try
                    {
                        strPageText = GetPageText(page);
                    }
                    catch (Exception)
                    {
                        // A page whose text cannot be extracted is skipped and counts neither
                        // toward the 15-page sample nor toward the ratios.
                        continue;
                    }                   

                    bool bIsImagePage = IsImagePage(strPageText, dic);
                    if(bIsImagePage)
                    {
                        nImageCount++;
                    }

                    bool bIsUnknown = IsUnknownText(strPageText);
                    if(bIsUnknown)
                    {
                        nUnknown++;
                    }

                    nValidPage++;
                    // Sampling stops after 15 pages with extracted text, whatever the document's
                    // length.
                    if(nValidPage >= nMaxPage)
                    {
                        break;
                    }
                }
                // The PDF counts as image-based when at least half the sampled pages are
                // image-like: 10 pages with 5 image pages gives 5 >= 5, so 1. With no sampled
                // pages both sides are 0, so both flags become 1.
                if(nImageCount*1.0 >= nValidPage*0.5)
                {
                    m_nImagePdf = 1;
                }
                else
                {
                    m_nImagePdf = 0;
                }

                // The PDF counts as garbled when at least 30% of pages have unknown text: 10 pages
                // with 3 such pages gives 3 >= 3, so 1; with 2 such pages the flag is 0.
                if(nUnknown*1.0 >= nValidPage*0.3)
                {
                    m_nUnReadablePdf = 1;
                }
                else
                {
                    m_nUnReadablePdf = 0;
                }
                bOK = true;
            }
            catch(Exception ex)
            {
                bOK = false;
                KLog.WriteLog("IsImagePdf fail, path:"+strFile);
                KLog.WriteLog("IsImagePdf fail, exception:"+ex.Message);
                m_strErrorInfo = ex.Message;
            }

            return bOK;
        }

        /// <summary>
        /// Counts characters outside printable ASCII, Latin-1 from 0xA0 to 0xFF, CJK unified
        /// ideographs, general punctuation, and CJK symbols and punctuation. The text is unknown
        /// when more than 40% of its characters are such: 10 characters with 5 outside gives 0.5,
        /// true; with 4 it gives 0.4, false. Empty text divides 0 by 0, which gives NaN, so the
        /// result is false.
        /// </summary>
        protected bool IsUnknownText(string strText)
        {
            int nUnknown = 0;

            char[] chs = strText.ToCharArray();
            for(int i=0; i<strText.Length; ++i)
            {
                char ch = chs[i];
                if(ch >= 0x20 && ch <= 0x7E)
                {
                    continue;
                }
                if(ch >= 0x00A0 && ch <= 0x00FF)
                {
                    continue;
                }
                if (ch >= 0x4E00 && ch <= 0x9FCB)
                {
                    continue;
                }
                if(ch >= 0x2000 && ch <= 0x206F)
                {
                    continue;
                }
                if(ch >= 0x3000 && ch <= 0x303F)
                {
                    continue;
                }
                nUnknown++;
            }

            double d = (double)nUnknown / strText.Length;
            return d > 0.4;
        }

        /// <summary>
        /// Strips nulls, carriage returns, line feeds and plain spaces, so length checks and
        /// duplicate checks ignore line layout; tabs and other space characters remain.
        /// </summary>
        protected string GetPageText(Aspose.Pdf.Page page)
        {
            Aspose.Pdf.Text.TextAbsorber ta = new Aspose.Pdf.Text.TextAbsorber();
            page.Accept(ta);
            string strText = ta.Text;
            strText = strText.Replace("\0", "");
            strText = strText.Replace("\r", "");
            strText = strText.Replace("\n", "");
            strText = strText.Replace(" ", "");
            return strText;
        }

        /// <summary>
        /// A page with 10 or fewer characters left counts as an image page outright. Longer text
        /// counts only when CalcSimilar has seen it, or something close to it, at least twice
        /// before.
        /// </summary>
        protected bool IsImagePage(string strPageText, Dictionary<string, int> dic)
        {
            if(strPageText.Length > 10)
            {
                bool bSimilar = CalcSimilar(strPageText, dic);
                if(bSimilar) return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tracks in dic how often each page text or a near copy has appeared. An exact match bumps
        /// its count, and the third sighting returns true. Otherwise the text minus its last two
        /// characters (str1) or minus its first two (str2) is looked for inside a stored key that
        /// is longer than the fragment but under twice its length; the first such key is bumped and
        /// its count alone decides. With no match, the text is added with count 1.
        /// </summary>
        protected bool CalcSimilar(string strText, Dictionary<string, int> dic)
        {
            bool bSimilar = false;
            if(dic.ContainsKey(strText))
            {
                dic[strText] += 1;
                if(dic[strText] > 2)
                {
                    bSimilar = true;
                    KLog.WriteLog("重复文本, src:"+strText);
                }
            }
            else
            {
                // Callers pass text longer than 10 characters, so both substrings have at least 9
                // characters. Example: for ABCDEFGHIJKL, str1 is ABCDEFGHIJ; a stored key
                // ABCDEFGHIJXY has length 12, which lies between 10 and 20, and contains str1, so
                // that key is bumped.
                string str1 = strText.Substring(0, strText.Length-2);
                string str2 = strText.Substring(2, strText.Length-2);
                foreach(string key in dic.Keys)
                {
                    if(key.Length > str1.Length && key.Length < str1.Length*2 && key.Contains(str1))
                    {
                        dic[key] += 1;
                        if(dic[key]>2)
                        {
                            bSimilar = true;
                            KLog.WriteLog("相似文本, src:"+key+"    text:"+strText);
                        }
                        // The method returns at the first matching key, so the new text is never
                        // stored under its own key and later keys are not checked.
                        return bSimilar;
                    }

                    if(key.Length > str2.Length && key.Length < str2.Length*2 && key.Contains(str2))
                    {
                        dic[key] += 1;
                        if(dic[key]>2)
                        {
                            bSimilar = true;
                            KLog.WriteLog("相似文本, src:"+key+"    text:"+strText);
                        }
                        return bSimilar;
                    }
                }
                dic.Add(strText, 1);
            }

            return bSimilar;
        }

      }
}
