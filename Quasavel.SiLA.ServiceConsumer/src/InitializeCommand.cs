using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
  /// <summary>
  /// Implementation of the Initialize command.
  /// </summary>
  public sealed class InitializeCommand : SiLACommand
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InitializeCommand" /> class.
    /// </summary>
    public InitializeCommand()
      : base("Initialize")
    {
    }
  }
}
