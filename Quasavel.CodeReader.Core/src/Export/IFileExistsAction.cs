namespace Quasavel.CodeReader.Core.Export
{
    /// <summary>
    /// Service the user interface registers to ask what to do with an export file that exists.
    /// </summary>
    public interface IFileExistsAction
    {
        FileExistsUserAction UserIntervention(string filePath);
    }
}
