/*
 * Nine command names held as string constants, each value matching its identifier. Because they
 * are const, they are compiled into callers, so a changed value needs those callers rebuilt.
 */
namespace Quasavel.SiLA.Common.Utils
{
    public static class MandatoryCommonCommandName
    {
        public const string Abort = "Abort";
        public const string DoContinue = "DoContinue";
        public const string GetDeviceIdentification = "GetDeviceIdentification";
        public const string GetStatus = "GetStatus";
        public const string Initialize = "Initialize";
        public const string LockDevice = "LockDevice";
        public const string Pause = "Pause";
        public const string Reset = "Reset";
        public const string UnlockDevice = "UnlockDevice";
    }
}
