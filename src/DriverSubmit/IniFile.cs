using System;
using System.IO;

namespace DriverSubmit
{
    /// <summary>
    /// Reads values from a Windows-style ini file: [section] headers and key=value lines.
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            // The callers write the path with Windows separators.
            path = INIPath.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Gives strDefault when the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key, string strDefault)
        {
            if (!File.Exists(path))
            {
                return strDefault;
            }
            string strSection = "";
            foreach (string strRaw in File.ReadAllLines(path))
            {
                string strLine = strRaw.Trim();
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    strSection = strLine.Substring(1, strLine.Length - 2).Trim();
                    continue;
                }
                int nPos = strLine.IndexOf('=');
                if (nPos > 0 && string.Equals(strSection, Section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(strLine.Substring(0, nPos).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    return strLine.Substring(nPos + 1).Trim();
                }
            }
            return strDefault;
        }
    }
}
