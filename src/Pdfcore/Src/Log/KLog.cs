using System;
using System.IO;

namespace Pdfcore.Src.Log
{
    /// <summary>
    /// Appends timestamped lines to Pdfcore.log beside the executable; stdout carries only the
    /// results, so nothing is written there.
    /// </summary>
    static class KLog
    {
        private static readonly object s_lock = new object();

        public static void WriteLog(string strLog)
        {
            try
            {
                lock (s_lock)
                {
                    File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "Pdfcore.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + strLog + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not fail the task.
            }
        }
    }
}
