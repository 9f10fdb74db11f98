using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Protocol;

namespace Pdfcore.App
{
    /// <summary>
    /// Writes each result as one JSON line on stdout: task_id, error and the output's fields.
    /// </summary>
    class KDispatcher : IDispatcher
    {
        /// <summary>
        /// The result of the last line sent, which for a finished task is its final result.
        /// </summary>
        public int m_nLastResult = 0;

        public void SendResult(int nTaskId, KOutput output, string strError)
        {
            JObject json = new JObject();
            json["task_id"] = nTaskId;
            json["error"] = strError ?? "";
            json.Merge(JObject.FromObject(output));
            m_nLastResult = output.result;
            Console.Out.WriteLine(json.ToString(Formatting.None));
            Console.Out.Flush();
        }
    }
}
