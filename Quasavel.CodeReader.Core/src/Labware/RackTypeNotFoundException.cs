/*
 * Internal exception thrown by RackTypeCatalog lookups when no rack type matches and throwIfNull
 * is set.
 */
using System;

namespace Quasavel.CodeReader.Core.Labware
{
    internal class RackTypeNotFoundException : Exception
    {
        public RackTypeNotFoundException()
        {
        }

        public RackTypeNotFoundException(string message)
            : base(message)
        {
        }
    }
}
