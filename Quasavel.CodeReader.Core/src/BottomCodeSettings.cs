/*
 * Options for reading bottom codes; it adds nothing to the CodeSettings it inherits.
 */
namespace Quasavel.CodeReader.Core
{
    public class BottomCodeSettings : CodeSettings
    {
    }
}
