using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.ServiceConsumer
{
  /// <summary>
  /// Implementation of the SetConfiguration command.
  /// </summary>
  public sealed class SetConfigurationCommand : SiLACommand
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SetConfigurationCommand" /> class.
    /// </summary>
    /// <param name="configLevel">Level of configuration.</param>
    /// <param name="password">The password.</param>
    /// <param name="configXml">Configuration XML.</param>
    public SetConfigurationCommand(int configLevel, string password, string configXml)
      : base("SetConfiguration")
    {
      // The indexer adds the key or overwrites it; these keys are not created by the base
      // constructors. The password is kept as given among the ordinary parameters.
      Parameters[ParameterName.ConfigLevel] = configLevel;
      Parameters[ParameterName.Password] = password;
      Parameters[ParameterName.ConfigXml] = configXml;
    }
  }
}
