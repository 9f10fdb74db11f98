// Stand-in for Aspose.Words, Aspose.Slides and Aspose.Cells (paid libraries, not served here):
// only the members that Pdfcore calls, handing the work on to NPOI. It lays out no pages: Word
// pages and PowerPoint slides come from the counts the document stores in its properties. No
// licence or evaluation logic.
using System;
using System.IO;
using NPOI;
using NPOI.HPSF;
using NPOI.OpenXml4Net.OPC;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;

namespace Aspose
{
    static class OfficeFile
    {
        public static bool IsCompoundFile(string file)
        {
            byte[] head = new byte[8];
            using (FileStream fs = File.OpenRead(file))
            {
                return fs.Read(head, 0, 8) == 8 && BitConverter.ToUInt64(head, 0) == 0xE11AB1A1E011CFD0;
            }
        }

        /// <summary>
        /// True for a file saved with a password to open. An OOXML one is a compound file holding
        /// an EncryptedPackage stream; .doc sets fEncrypted in its FIB, .ppt writes the encrypted
        /// token in its Current User stream, and .xls holds a FILEPASS record in its globals.
        /// </summary>
        public static bool IsEncrypted(string file)
        {
            if (!IsCompoundFile(file))
            {
                return false;
            }
            using (FileStream fs = File.OpenRead(file))
            {
                DirectoryNode root = new POIFSFileSystem(fs).Root;
                if (root.HasEntry("EncryptedPackage"))
                {
                    return true;
                }
                if (root.HasEntry("WordDocument"))
                {
                    return (ReadStream(root, "WordDocument")[0x0B] & 0x01) != 0;
                }
                if (root.HasEntry("Current User"))
                {
                    return BitConverter.ToUInt32(ReadStream(root, "Current User"), 12) == 0xF3D1C4DF;
                }
                if (root.HasEntry("Workbook"))
                {
                    byte[] data = ReadStream(root, "Workbook");
                    for (int pos = 0; pos + 4 <= data.Length; pos += 4 + BitConverter.ToUInt16(data, pos + 2))
                    {
                        int type = BitConverter.ToUInt16(data, pos);
                        if (type == 0x002F) return true;
                        if (type == 0x000A) break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Throws for an encrypted file, which cannot be opened without its password.
        /// </summary>
        public static void CheckNotEncrypted(string file)
        {
            if (IsEncrypted(file))
            {
                throw new InvalidOperationException("The file is encrypted and needs a password.");
            }
        }

        /// <summary>
        /// The page count (or slide count) stored in the document's properties.
        /// </summary>
        public static int StoredCount(string file, bool bSlides)
        {
            CheckNotEncrypted(file);
            if (IsCompoundFile(file))
            {
                using (FileStream fs = File.OpenRead(file))
                {
                    DirectoryNode root = new POIFSFileSystem(fs).Root;
                    if (bSlides)
                    {
                        return ((DocumentSummaryInformation)PropertySetFactory.Create(root, DocumentSummaryInformation.DEFAULT_STREAM_NAME)).SlideCount;
                    }
                    return ((SummaryInformation)PropertySetFactory.Create(root, SummaryInformation.DEFAULT_STREAM_NAME)).PageCount;
                }
            }
            OPCPackage pkg = OPCPackage.Open(file, PackageAccess.READ);
            try
            {
                var props = new POIXMLProperties(pkg).ExtendedProperties.GetUnderlyingProperties();
                return bSlides ? props.Slides : props.Pages;
            }
            finally
            {
                pkg.Revert();
            }
        }

        private static byte[] ReadStream(DirectoryNode root, string name)
        {
            using (DocumentInputStream dis = root.CreateDocumentInputStream(name))
            {
                MemoryStream ms = new MemoryStream();
                dis.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}

namespace Aspose.Words
{
    public class Document
    {
        public Document(string file)
        {
            PageCount = OfficeFile.StoredCount(file, false);
        }

        public int PageCount { get; private set; }
    }

    public class FileFormatInfo
    {
        public bool IsEncrypted { get; internal set; }
    }

    public static class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(string file)
        {
            return new FileFormatInfo { IsEncrypted = OfficeFile.IsEncrypted(file) };
        }
    }
}

namespace Aspose.Slides
{
    public class Presentation : IDisposable
    {
        public Presentation(string file)
        {
            Slides = new SlideCollection { Count = OfficeFile.StoredCount(file, true) };
        }

        public SlideCollection Slides { get; private set; }

        /// <summary>
        /// The file was closed once its slide count was read; nothing is held.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SlideCollection
    {
        public int Count { get; internal set; }
    }

    public interface IPresentationInfo
    {
        bool IsEncrypted { get; }
    }

    public class PresentationFactory
    {
        public static PresentationFactory Instance { get; } = new PresentationFactory();

        public IPresentationInfo GetPresentationInfo(string file)
        {
            return new PresentationInfo { IsEncrypted = OfficeFile.IsEncrypted(file) };
        }

        private class PresentationInfo : IPresentationInfo
        {
            public bool IsEncrypted { get; internal set; }
        }
    }
}

namespace Aspose.Cells
{
    public class Workbook
    {
        public Workbook(string file)
        {
            OfficeFile.CheckNotEncrypted(file);
            using (IWorkbook wb = WorkbookFactory.Create(file))
            {
                Worksheets = new WorksheetCollection { Count = wb.NumberOfSheets };
            }
        }

        public WorksheetCollection Worksheets { get; private set; }
    }

    public class WorksheetCollection
    {
        public int Count { get; internal set; }
    }

    public class FileFormatInfo
    {
        public bool IsEncrypted { get; internal set; }
    }

    public static class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(string file)
        {
            return new FileFormatInfo { IsEncrypted = OfficeFile.IsEncrypted(file) };
        }
    }
}
