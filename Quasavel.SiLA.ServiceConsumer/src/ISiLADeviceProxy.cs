/*
 * Declares a disposable device proxy that combines the device info with a service provider proxy,
 * an event receiver and the known commands keyed by name. Connect takes a WSDL base URI. Execute
 * has overloads for synchronous commands and for commands with or without a timeout. ExecuteAsync
 * and WaitForExecutionFinished, also with an optional timeout, complete the set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    public interface ISiLADeviceProxy : ISiLADeviceInfo, IDisposable
    {
    #region Public properties

        ISiLAServiceProviderProxy ServiceProvider { get; }
        IEventReceiver EventReceiver { get; }
        IDictionary<string, MethodInfo> Commands { get; }

        #endregion

        #region Commands
        void Connect(Uri wsdlBaseUri);
        void Disconnect();
        SiLAReturnValue Execute(ISyncSiLACommand command);
        SiLAReturnValue Execute(ISiLACommand command);
        SiLAReturnValue Execute(ISiLACommand command, TimeSpan timeout);
        SiLAReturnValue ExecuteAsync(ISiLACommand command);
        SiLAReturnValue WaitForExecutionFinished(ISiLACommand command);
        SiLAReturnValue WaitForExecutionFinished(ISiLACommand command, TimeSpan timeout);
        #endregion
    }
}
