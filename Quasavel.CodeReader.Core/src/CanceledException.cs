using System;

namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// Thrown inside a run when SetCanceled or AbortAnalyser asked it to stop.
    /// </summary>
    public class CanceledException : Exception
    {
        public CanceledException()
            : base("Canceled.")
        {
        }
    }
}
