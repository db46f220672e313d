namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// Service the user interface registers to let the user type a rack code that failed to read.
    /// </summary>
    public interface IRackCodeErrorAction
    {
        RackCodeErrorActionResult UserInterventionRequestRackCode();
    }
}
