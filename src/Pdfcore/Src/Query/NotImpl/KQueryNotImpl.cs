/*
 * Handles unrecognized query commands: ProcessImpl always fails with an error text, so the base
 * class sends result 0.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Query.NotImpl
{
    class KQueryNotImpl : KQueryWorkBase
    {
        public KQueryNotImpl(IDispatcher dispatcher)
            : base(dispatcher)
        {
            
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "no impliment.";
            return false;
        }
    }
}
