using Newtonsoft.Json.Linq;

namespace Pdfcore.Src.Protocol.Query
{
    class KScanImagePdfInput
    {
        public string dir_path = "";
        public string password = "";
        public string output_path = "";

        /// <summary>
        /// Null when the request has no dir_path or no output_path.
        /// </summary>
        public static KScanImagePdfInput Parse(JObject json)
        {
            if (json == null || json["dir_path"] == null || json["output_path"] == null)
            {
                return null;
            }
            return json.ToObject<KScanImagePdfInput>();
        }
    }
}
