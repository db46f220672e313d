namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// What the controller is doing; Idle lets a finished trigger picture start an analysis.
    /// </summary>
    public enum ControllerStatus
    {
        Idle,
        TakePicture,
        AnalysePicture,
        AnalyseCanceling
    }

    /// <summary>
    /// The device the reader runs on. Read by name from TargetDevice.xml and stored by name in
    /// profiles and rack types.
    /// </summary>
    public enum TargetDeviceType
    {
        Undefined,
        IDReader,
        IDCapper
    }

    public enum CameraStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    /// <summary>
    /// Steps of a run, reported through ProcessingStatusEventArgs.
    /// </summary>
    public enum ProcessingTask
    {
        Uninitialized,
        TakePicture,
        IdentifyLabware,
        Orientation,
        DecodeCode,
        ReportResult
    }

    public enum ProcessingStatus
    {
        Init,
        Started,
        Completed,
        CompletedWithOrientationRecovery,
        Warning,
        Failed
    }

    /// <summary>
    /// Where RunProfile takes its picture from. Camera and ImmediateAnalyse are other names of
    /// CameraImmediate; Present and WaitForAnalyse are other names of CameraTriggerButton.
    /// </summary>
    public enum PictureSource
    {
        File,
        CameraImmediate,
        CameraTriggerButton,
        LastCameraPicture,
        Camera = CameraImmediate,
        ImmediateAnalyse = CameraImmediate,
        Present = CameraTriggerButton,
        WaitForAnalyse = CameraTriggerButton
    }

    public enum ErrorUserAction
    {
        Cancel,
        SelectOrientation
    }

    /// <summary>
    /// Chooses the rack code when both side and bottom code are read.
    /// </summary>
    public enum RackCodeSource
    {
        SideCode,
        BottomCode
    }

    public enum BarcodeChecksumMode
    {
        None,
        Optional,
        Required
    }

    public enum BarcodeType
    {
        Code39,
        Code93,
        Code128,
        RssRss14,
        Ean13,
        UpcA,
        UpcE,
        Industrial25Interleaved25,
        PharmaCode,
        Codabar,
        Msi
    }

    /// <summary>
    /// Values other than Hidden go to the reader application's GUI_Show as integers.
    /// </summary>
    public enum WindowShowMode
    {
        Hidden = 0,
        Normal = 1
    }
}

namespace Quasavel.CodeReader.Core.Export
{
    public enum FileExistsAction
    {
        Replace,
        Append,
        NewFileWithUniqueNumber,
        Cancel,
        UserIntervention
    }

    public enum DirectoryNotExistsAction
    {
        Create,
        Cancel
    }

    public enum DelimiterSelection
    {
        ListSeparatorFromCulture,
        Comma,
        Tab,
        UserDefined
    }
}
