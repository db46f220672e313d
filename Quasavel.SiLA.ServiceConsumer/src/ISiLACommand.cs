/*
 * Extends the command base with raw received data and a settable asynchronous return value.
 */
using System.Collections.Generic;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    public interface ISiLACommand : ISiLACommandBase
    {
        IList<string> ReceivedDataRaw { get;  }
        SiLAReturnValue AsyncReturnValue { get; set; }
    }
}
