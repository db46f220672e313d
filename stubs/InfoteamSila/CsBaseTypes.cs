// Stand-in for the base types of the native SiLA host that loads Quasavel.CodeReader.SilaProvider.Stub's CodeReaderSingleton:
// the command response the host reads back after each call, and the return value of a SiLA event.
// Only the members Quasavel.CodeReader.SilaProvider.Stub uses.

namespace Ch.InfoteamSoftware.Sila.CsBaseTypes
{
    /// <summary>
    /// Answer of a plug-in command, read back by the host.
    /// </summary>
    public class CsCmndResponse
    {
        public int ReturnCode;
        public bool Success;
        public char[] Message;
        public int MessageLength;
    }

    /// <summary>
    /// SiLA return value carried by an event and by the host's answer to it.
    /// </summary>
    public class CsSilaReturnValue
    {
        public int deviceClass;
        public int returnCode;
        public string Message;
        public int realDuration;
    }
}
