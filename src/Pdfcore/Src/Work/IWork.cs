/*
 * A worker given the task id, the parsed command and its JSON request.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Defines;

namespace Pdfcore.Src.Work
{
    interface IWork
    {
        void Process(int nTaskId, KCommandType cmd, JObject json);
    }
}
