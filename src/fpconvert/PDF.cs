/*
 * Declares the bindings into the native fpconvert.dll and the constants its callers pass to it.
 * MarioFun runs the operation chosen by a CODE_ value on a UTF-16 JSON string and returns a reply
 * through outstr. Callers copy that reply with Marshal.PtrToStringUni and then free it with
 * MarioRelease, as KQueryFileInfo does. Every call uses the Cdecl convention.
 */
using System;
using System.Runtime.InteropServices;

namespace fpconvert
{
    public class PDF
    {
        /// <summary>
        /// KQueryFileInfo compares these values with the get_file_info setting read from the ini
        /// file; only NATIVE_WORK turns on its native path.
        /// </summary>
        public static string ORIGINAL_WORK = "1";   // 原版本工作方式
        public static string NATIVE_WORK = "2";     // 本地新方式

        public static int SUBCODE_UPDATE_PROGRESS = 1;  // 通知主进程 转换进度

        public static int CODE_PDF_EXTRACT_IMAGES = 1;   // 提取PDF图片
        public static int CODE_PDF_TO_IMAGE = 2;     // PDF转JPG图片
        public static int CODE_IMAGE_TO_PDF = 3;     // 图片转成PDF
        public static int CODE_PDF_CANTO_CAD = 4;     // 判断是否能转成CAD
        public static int CODE_COMPRESS_PDF = 5;     // 压缩PDF                
        public static int CODE_GET_MAX_SCALE = 6;     // 最大缩放Scale
        public static int CODE_GET_FILE_INFO = 7;    // 获取文件信息
        public static int CODE_SPLIT_PDF = 8;     // 拆分PDF                
        public static int CODE_MERGE_PDF = 9;     // 合并PDF  
        public static int CODE_PDF_TO_IMG_PDF = 10;     // PDF转为图片型PDF  
        public static int CODE_PDF_TO_CURVE = 11;     // PDF转曲
        public static int CODE_RESIZE_IMAGE = 12;     // 图片压缩（固定宽度、高度、比例）图片源文件为地址
        public static int CODE_COMPRESS_IMAGE = 13;     // 压缩图片大小（多页拼接，亮度）
        public static int CODE_REFORMAT_IMAGE = 14;     // 图片格式转换
        public static int CODE_OFD_TO_PDF = 15;     // ofd转pdf
        public static int CODE_PDF_WATERMARK_REMOVE = 18;     // PDF去除矢量盲水印

        /// <summary>
        /// Defines the signature the native side can use to call back, carrying a subcode such as
        /// SUBCODE_UPDATE_PROGRESS. A delegate passed to MarioFun must stay referenced while native
        /// code can still call it; the callers here pass null.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int MarioCallback(int code, int subcode, int taskid, [MarshalAs(UnmanagedType.LPWStr)] string wstr, ref IntPtr outstr);

        [DllImport("fpconvert.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "MarioFun")]
        public static extern int MarioFun(MarioCallback callback, int code, int taskid, [MarshalAs(UnmanagedType.LPWStr)] string instr, ref IntPtr outstr);

        [DllImport("fpconvert.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "MarioRelease")]
        public static extern int MarioRelease(ref IntPtr pstr);

        [DllImport("fpconvert.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "MarioAlloc")]
        public static extern int MarioAlloc(ref IntPtr newstr, [MarshalAs(UnmanagedType.LPWStr)] string instr);
    }
}
