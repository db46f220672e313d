/*
 * SILA_NAMESPACE points at the V0 value and is the namespace the data contracts here declare, so
 * changing it moves all their XML elements.
 */
namespace Quasavel.SiLA.Common.Utils
{
    /// <summary>
    /// Exposes established SiLA constants.
    /// </summary>
    public static class Constants
    {
        public const string SILA_NAMESPACE_V1_2 = "http://coop.sila";
        public const string SILA_NAMESPACE_V1_3 = "http://sila-standard.org";

        public const string SILA_NAMESPACE_V0 = "http://sila.coop";
        public const string SILA_NAMESPACE = SILA_NAMESPACE_V0;
    }
}
