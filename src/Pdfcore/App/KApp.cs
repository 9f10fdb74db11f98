using System;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Log;
using Pdfcore.Src.Query;

namespace Pdfcore.App
{
    /// <summary>
    /// Runs one task from the command line: Pdfcore &lt;command&gt; &lt;task id&gt; &lt;request JSON&gt;.
    /// </summary>
    class KApp : IApp
    {
        /// <summary>
        /// Returns 0 when the task's final result is 1, 1 when it is not, and 2 when the command
        /// line cannot be read.
        /// </summary>
        public int Run(string[] args)
        {
            int nTaskId = 0;
            JObject json = null;
            try
            {
                if (args.Length < 3 || !int.TryParse(args[1], out nTaskId))
                {
                    throw new ArgumentException("expected a command, a numeric task id and a request.");
                }
                json = JObject.Parse(args[2]);
            }
            catch (Exception ex)
            {
                KLog.WriteLog("bad command line: " + ex.Message);
                Console.Error.WriteLine("usage: Pdfcore <command> <task id> <request JSON>");
                return 2;
            }

            KCommandType cmd = Enum.IsDefined(typeof(KCommandType), args[0])
                ? (KCommandType)Enum.Parse(typeof(KCommandType), args[0]) : KCommandType.unknown;
            KDispatcher dispatcher = new KDispatcher();
            KQueryMain main = new KQueryMain(this, dispatcher);
            main.Process(nTaskId, cmd, json);
            return dispatcher.m_nLastResult == 1 ? 0 : 1;
        }
    }
}
