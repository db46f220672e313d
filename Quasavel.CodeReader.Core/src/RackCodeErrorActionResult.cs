/*
 * Pairs a Canceled flag with a RackCode string; the default value is not canceled, with a null
 * code.
 */
namespace Quasavel.CodeReader.Core
{
    public struct RackCodeErrorActionResult
    {
        public bool Canceled { get; set; }
        public string RackCode { get; set; }
    }
}
