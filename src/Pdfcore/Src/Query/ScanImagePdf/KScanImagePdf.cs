/*
 * Scans the files directly inside a given folder and sorts their paths into two text files. For
 * each file, a fresh KQueryFileInfo built without a dispatcher runs GetDeepInfo with the request
 * password. Paths for which it returns true go to output_path, and the rest go to output_path with
 * "other" appended. An error for one file is written to the console and the scan continues; once
 * the folder exists, the request reports success.
 */
using System;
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
using Pdfcore.Src.Query.FileInfo;

namespace Pdfcore.Src.Query.ScanImagePdf
{
    class KScanImagePdf : KQueryWorkBase
    {
        public KScanImagePdf(IDispatcher dispatcher)
            : base(dispatcher)
        {
            
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            KScanImagePdfInput input = KScanImagePdfInput.Parse(json);
            if(input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            if (!Directory.Exists(input.dir_path))
            {
               strError = "file not exist.";
               return false;
            }

            DirectoryInfo di = new DirectoryInfo(input.dir_path);
            System.IO.FileInfo[] files = di.GetFiles();
            foreach(var file in files)
            {
                try
                {
                    KQueryFileInfo queryFileInfo = new KQueryFileInfo(null);
                    // A true result means the PDF analysis completed, whatever the image flags
                    // came out as; non-PDF files and failed analyses return false.
                    bool bFind = queryFileInfo.GetDeepInfo(file.FullName, input.password);
                    if(bFind)
                    {
                        // Each path is appended through a new writer, so the output files grow
                        // across runs instead of being replaced.
                        StreamWriter sw = File.AppendText(input.output_path);
                        sw.WriteLine(file.FullName);
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                    }
                    else
                    {
                        StreamWriter sw = File.AppendText(input.output_path+"other");
                        sw.WriteLine(file.FullName);
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                    }                  
                }
                catch(Exception)
                {
                    Console.WriteLine("write log error");
                }
            }
                    
            return true;
        }

       
    }
}
