/*
 * The answer for one file; KDispatcher serializes each field under its own name beside task_id and
 * error, and the tests read -1 where a check does not apply.
 */
namespace Pdfcore.Src.Protocol.Query
{
    class KOutputFileInfo : KOutput
    {
        public string path = "";
        public int page_count = 0;
        public int is_encrypted = 0;
        public int is_pwd_correct = 0;
        public int is_image_pdf = 0;
        public int img_pdf_type = 0;
        public int is_unreadable_pdf = 0;
        public int pdf_canto_cad = 0;
        public int max_scale = 0;
        public int max_width = 0;
        public int max_height = 0;
    }
}
