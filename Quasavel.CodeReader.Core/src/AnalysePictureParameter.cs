namespace Quasavel.CodeReader.Core
{
	/// <summary>
	/// Contains all information necessary for a picture analysis
	/// </summary>
	public class AnalysePictureParameter
	{
		/// <summary>
		/// Description of the AnalysePictureParameter; Its sole purpose is to make the intend of this object clear to the reader
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Specifies how the picture has been retrieved
		/// </summary>
		/// <remarks>
		/// If PictureSource is File and SimulateWithPicture is true, then the file
		/// specified by PictureFileName is used as if it was a real device image.
		/// Barcodereading will work.
		/// If PictureSource is File and SimulateWithPicture is false, then the file
		/// specified by PictureFileName is used to draw barcode position and tray position information.
		/// If PictureSource is Device, then the unmodified camera image will
		/// be copied to the file given by PictureFileName.
		/// </remarks>
		public PictureSource PictureSource { get; set; }
		/// <summary>
		/// If true, the image is not taken by the camera but by loading a picture from a file.
		/// </summary>
		public bool SimulateWithPicture { get; set; }
		/// <summary>
		/// Path to the file containg an image.
		/// If PictureSource is Device save the device image to this file
		/// If PictureSource is File, SimulateWithPicture is true, Use the image from this file
		/// If PictureSource is File, SimulateWithPicture is false, add barcode postion and barcode information to the image in this file and save in this file.
		/// </summary>
		public string PictureFileName { get; set; }
		/// <summary>
		/// Encapsulates all parameter relevant for the barcode reader.
		/// </summary>
		/// <remarks>
		/// Empty value shall be filled with the default parameters of the barcode reading library.
		/// </remarks>
		public BarcodeReadingParameter BarcodeReadingParameter { get; set; }
		/// <summary>
		/// If not null this shall override the Configuration value 'ShowErrorDialogOnVerificationError'.
		/// It will display a error dialog when not all tube have been read correctly.
		/// </summary>
		public bool? ShowErrorDialog { get; set; }

		/// <summary>
		/// Constructor with default BarcodeReadingParameter
		/// </summary>
		public AnalysePictureParameter()
		{
			// use default BarcodeReadingParameter when nothing given
			BarcodeReadingParameter = new BarcodeReadingParameter();
		}
	}
}
