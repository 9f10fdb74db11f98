namespace Pdfcore.Src.Defines
{
    /// <summary>
    /// The command names as the main process writes them; a name that is not here is unknown.
    /// </summary>
    enum KCommandType
    {
        unknown,
        get_page_count,
        get_file_info,
        get_files_info,
        scan_image_pdf,
    }
}
