/*
 * Pairs a SiLA return value with its response data in two private readonly fields that are fixed
 * at construction.
 */
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    internal sealed class ResponseEvent
    {
        private readonly SiLAReturnValue returnValue;
        private readonly string responseData;

        public ResponseEvent(SiLAReturnValue returnValue, string responseData)
        {
            this.returnValue = returnValue;
            this.responseData = responseData;
        }
    }
}
