/*
 * Defines the UnlockDevice command as a SiLACommand that adds no parameters of its own.
 */
namespace Quasavel.SiLA.ServiceConsumer
{
    public sealed class UnlockDeviceCommand : SiLACommand
    {
        public UnlockDeviceCommand() : base("UnlockDevice") {}
    }
}
