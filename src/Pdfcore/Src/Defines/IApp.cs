namespace Pdfcore.Src.Defines
{
    /// <summary>
    /// The application that runs the workers.
    /// </summary>
    interface IApp
    {
    }
}
