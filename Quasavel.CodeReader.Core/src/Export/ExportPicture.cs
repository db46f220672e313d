/*
 * Saves a camera picture to the export file path by calling EasyCodeApp.Instance.CameraSavePicture
 * with a format string and a size percentage. Export looks the format up in MapPictureFormats and
 * normalizes the size before that call; append mode is not supported and only logs a warning.
 */
using System.Collections.Generic;
using NLog;

namespace Quasavel.CodeReader.Core.Export
{
    public class ExportPicture : ExportToFile
    {

        public PictureFileFormat PictureFileFormat { get; set; }

        public int PictureSizePct { get; set; }

        public ExportPicture()
        {
            PictureSizePct = 100;
        }

        public override void Initialize(ExportContext exportContext)
        {
            base.Initialize(exportContext);
        }

        public override string DisplayName
        {
            get { return string.Format("Export Picture to file {0}", OutputFileName); }
        }

        protected override void Export(string fullFilePath, bool append)
        {
            if (append)
            {
                Log.Warn("Ignore file append mode!");
            }

            string pictureFormat;
            // All seven enum values are mapped, so the "png fastest" fallback is reached only by a
            // value outside the enum.
            if (!MapPictureFormats.TryGetValue(PictureFileFormat, out pictureFormat))
            {
                pictureFormat = "png fastest";
            }
            // A size of 0 is treated as 100; any other value, even a negative one, is passed on
            // unchanged.
            int pictureSize = this.PictureSizePct != 0 ? this.PictureSizePct : 100;
            Log.Debug("> Export File={0} PictureSize={1} PictureFormat={2}",
                      fullFilePath, pictureSize, pictureFormat);
            EasyCodeApp.Instance.CameraSavePicture(fullFilePath, pictureFormat, pictureSize);
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static readonly Dictionary<PictureFileFormat, string> MapPictureFormats =
            new Dictionary<PictureFileFormat, string>
                {
                    {PictureFileFormat.Png, "png"},
                    {PictureFileFormat.PngBest, "png best"},
                    {PictureFileFormat.PngFastest, "png fastest"},
                    {PictureFileFormat.Bmp, "bmp"},
                    {PictureFileFormat.Jpeg, "jpeg"},
                    {PictureFileFormat.Jp2, "jp2"},
                    {PictureFileFormat.Tiff, "tiff"},
                };
    }
}
