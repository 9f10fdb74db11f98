using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Defines
{
    /// <summary>
    /// Hands each result of a task to the main process.
    /// </summary>
    interface IDispatcher
    {
        void SendResult(int nTaskId, KOutput output, string strError);
    }
}
