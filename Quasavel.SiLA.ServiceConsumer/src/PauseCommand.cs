/*
 * Defines the Pause command as a SiLACommand that adds no parameters of its own.
 */
namespace Quasavel.SiLA.ServiceConsumer
{
    public sealed class PauseCommand : SiLACommand
    {
        public PauseCommand() : base("Pause") {}
    }
}
