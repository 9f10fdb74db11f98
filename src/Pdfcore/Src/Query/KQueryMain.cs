/*
 * Routes query commands to work objects: KQueryMain asks KQueryFactory for a new IPdfWork per
 * request and runs it. Work classes derive from KQueryWorkBase. Its Process wraps the subclass's
 * ProcessImpl, turns any exception into an error text, then sends one final KOutput with result 1
 * or 0 after any per-file results the subclass sent.
 */
using System;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Work;
using Pdfcore.Src.Query.Page;
using Pdfcore.Src.Query.FileInfo;
using Pdfcore.Src.Query.ScanImagePdf;

namespace Pdfcore.Src.Query
{
    abstract class KQueryWorkBase : IPdfWork
    {
        protected IDispatcher m_dispatcher = null;
        /// <summary>
        /// This flag is cleared at the start of each Process. Once it is set, CheckAbort throws,
        /// and Process then reports that as a failure.
        /// </summary>
        protected bool m_bAbort = false;
        protected int m_nTaskId = 0;

        public KQueryWorkBase(IDispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        protected abstract bool ProcessImpl(int nTaskId, JObject json, out string strError);

        public void Process(int nTaskId, JObject json)
        {
            bool bOK = false;
            m_nTaskId = nTaskId;
            m_bAbort = false;
            string strError = "";
            try
            {
                bOK = ProcessImpl(nTaskId, json, out strError);
            }
            catch (Exception ex)
            {
                bOK = false;
                strError = ex.Message;
            }

            KOutput output = new KOutput();
            // This summary result is sent even when ProcessImpl returned false early, for example
            // on bad parameters.
            output.result = bOK ? 1 : 0;
            m_dispatcher.SendResult(nTaskId, output, strError);
        }

        protected void CheckAbort()
        {
            if (m_bAbort)
            {
                throw new Exception("abort task.");
            }
        }
    }

    class KQueryFactory
    {
        public static IPdfWork Create(IDispatcher dispatcher, KCommandType cmd)
        {
            IPdfWork work = null;
            switch (cmd)
            {
                case KCommandType.get_page_count:
                    {
                        work = new KQueryPage(dispatcher);
                        break;
                    }

                // The single-file and multi-file info commands share KQueryFileInfo, which loops
                // over every file in the request.
                case KCommandType.get_files_info:
                case KCommandType.get_file_info:
                {
                    work = new KQueryFileInfo(dispatcher);
                    break;
                }

                case KCommandType.scan_image_pdf:
                {
                    work = new KScanImagePdf(dispatcher);
                    break;
                }

                // Unknown commands still get a work object, which fails with an error text instead
                // of throwing.
                default:
                {
                    work = new NotImpl.KQueryNotImpl(dispatcher);
                    break;
                }
            } 

            return work;
        }
    }

    class KQueryMain : IWork
    {
        protected IApp m_app = null;
        protected IDispatcher m_dispatcher = null;

        public KQueryMain(IApp app, IDispatcher dispatcher)
        {
            m_app = app;
            m_dispatcher = dispatcher;
        }

        public void Process(int nTaskId, KCommandType cmd, JObject json)
        {
            IPdfWork work = KQueryFactory.Create(m_dispatcher, cmd);
            work.Process(nTaskId, json);
        }
    }
}
