using System.Xml.Serialization;

namespace Quasavel.CodeReader.SilaProvider.Stub
{
	/// <summary>
	/// Typ für den Eintrag eines Parameters in den Trigger-Modus der Kamera
	/// </summary>
	internal enum CameraTriggerMode
	{
		/// <summary>
		/// Kamera-Trigger: TriggerButton wartet auf den Tastendruck, Immediate löst ohne
		/// Tastendruck aus.
		/// </summary>
		TriggerButton,
        Immediate,
        /// <summary>
        /// Kamera-Trigger: ein Bild, das erst auf den Tastendruck ausgelöst wird.
        /// </summary>
        DelayedOne
	}
}
