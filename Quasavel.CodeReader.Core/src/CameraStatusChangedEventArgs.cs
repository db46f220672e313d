/*
 * Event data for a camera status change, holding the new status; ReaderModel copies it into its
 * own CameraStatus property.
 */
using System;

namespace Quasavel.CodeReader.Core
{
    #region Camera
    public class CameraStatusChangedEventArgs : EventArgs
    {
        public CameraStatusChangedEventArgs(CameraStatus cameraStatus)
        {
            this.CameraStatus = cameraStatus;
        }

        public CameraStatus CameraStatus { get; set; }
    }
    #endregion
}
