namespace InstallSettings
{
    /// <summary>
    /// What Execute does with a file. CopyAndReplace comes first, so ordinary files, which never get
    /// an action, are copied.
    /// </summary>
    public enum InstallAction
    {
        CopyAndReplace,
        DontCopy,
        CopyButKeepBothFiles
    }
}
