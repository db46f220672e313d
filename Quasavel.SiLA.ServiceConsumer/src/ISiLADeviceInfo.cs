/*
 * Declares the device settings that the shown commands copy into their parameters before sending:
 * ids, event receiver URI, error-handling timeout and simulation mode.
 */
using System;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    public interface ISiLADeviceInfo
    {
        #region Public properties

        string LockId { get; set; }
        string DeviceId { get; set; }
        Uri EventReceiverUri { get; }
        string PmsId { get; set; }
        Duration ErrorHandlingTimeout { get; }
        bool SimulationMode { get; set; }

        #endregion
    }
}
