/*
 * One file's page count; the tests read -1 for a missing file.
 */
namespace Pdfcore.Src.Protocol.Query
{
    class KOutputPage : KOutput
    {
        public string path = "";
        public int page_count = 0;
    }
}
