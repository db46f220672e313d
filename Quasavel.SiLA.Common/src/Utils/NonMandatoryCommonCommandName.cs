/*
 * Two more command names, each string matching its identifier.
 */
namespace Quasavel.SiLA.Common.Utils
{
    public static class NonMandatoryCommonCommandName
    {
        public const string GetConfiguration = "GetConfiguration";
        public const string SetConfiguration = "SetConfiguration";
    }
}
