/*
 * Entry point: logs the start and each command-line argument, hands the arguments to KApp.Run,
 * then logs the stop and returns Run's result as the process exit code.
 */
using System;
using Pdfcore.Src.Log;

namespace Pdfcore
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            KLog.WriteLog("_______  application started  _______");
            foreach (string arg in args)
            {
                KLog.WriteLog("args:" + arg);
            }

            App.KApp app = new App.KApp();
            int nResult = app.Run(args);
            KLog.WriteLog("_______  application stoped  _______");
            return nResult;
        }
    }
}
