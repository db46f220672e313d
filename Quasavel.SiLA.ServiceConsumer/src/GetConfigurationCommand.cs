/*
 * Builds a GetConfiguration command whose parameters carry the requested configuration level and
 * password, both fixed when it is constructed.
 */
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.ServiceConsumer
{

    public sealed class GetConfigurationCommand : SiLACommand
    {
        public GetConfigurationCommand(int configLevel, string password) : base("GetConfiguration")
        {
            Parameters[ParameterName.ConfigLevel] = configLevel;
            Parameters[ParameterName.Password] = password;
        }
    }
}
