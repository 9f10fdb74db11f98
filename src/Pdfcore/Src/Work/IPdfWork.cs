/*
 * A worker given a task id and its parsed JSON request.
 */
using Newtonsoft.Json.Linq;

namespace Pdfcore.Src.Work
{
    interface IPdfWork
    {
        void Process(int nTaskId, JObject json);
    }
}
