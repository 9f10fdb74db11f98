using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Pdfcore.Src.Protocol.Query
{
    class KFilePointer
    {
        public string path = "";
    }

    /// <summary>
    /// The request of get_page_count, get_file_info and get_files_info; the JSON keys are the
    /// field names.
    /// </summary>
    class KInput
    {
        public List<KFilePointer> files = new List<KFilePointer>();
        public string password = "";
        public string tryNo = "";
        public int check_img_pdf = 0;

        /// <summary>
        /// Null when the request has no files.
        /// </summary>
        public static KInput Parse(JObject json)
        {
            if (json == null || json["files"] == null)
            {
                return null;
            }
            return json.ToObject<KInput>();
        }
    }
}
