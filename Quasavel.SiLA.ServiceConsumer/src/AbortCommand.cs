/*
 * Defines the Abort command as a SiLACommand that adds no parameters of its own.
 */
namespace Quasavel.SiLA.ServiceConsumer
{
    public sealed class AbortCommand : SiLACommand
    {
        public AbortCommand() : base("Abort") {}
    }
}
