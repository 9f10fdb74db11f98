using System;
using System.IO;

namespace Pdfcore.Src.App
{
    static class KUtils
    {
        /// <summary>
        /// False for a read-only file or one that another process holds open.
        /// </summary>
        public static bool IsFileWritable(string strFile)
        {
            try
            {
                if ((File.GetAttributes(strFile) & FileAttributes.ReadOnly) != 0)
                {
                    return false;
                }
                using (new FileStream(strFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the file into a new folder under the temp folder and returns the copy's path,
        /// or "" when the copy fails.
        /// </summary>
        public static string CopyToTempFolder(string strFile)
        {
            try
            {
                string strFolder = Path.Combine(Path.GetTempPath(), "Pdfcore", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(strFolder);
                string strCopy = Path.Combine(strFolder, Path.GetFileName(strFile));
                File.Copy(strFile, strCopy);
                return strCopy;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
