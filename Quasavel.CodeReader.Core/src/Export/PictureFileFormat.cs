/*
 * Image formats for picture export; ExportPicture maps each to a format string.
 */
namespace Quasavel.CodeReader.Core.Export
{
    public enum PictureFileFormat
    {
        Png,
        PngBest,
        PngFastest,
        Bmp,
        Jpeg,
        Jp2,
        Tiff,
    }
}
