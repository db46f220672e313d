/*
 * Options for reading tube codes; it adds nothing to the CodeSettings it inherits.
 */
namespace Quasavel.CodeReader.Core
{
    public class TubeCodeSettings : CodeSettings
    {
    }
}
