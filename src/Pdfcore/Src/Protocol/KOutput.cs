namespace Pdfcore.Src.Protocol
{
    /// <summary>
    /// A result sent to the main process; result is 1 for success and 0 for failure.
    /// </summary>
    class KOutput
    {
        public int result = 0;
    }
}
