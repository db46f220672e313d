namespace Quasavel.CodeReader.Core.Communication
{
    using System;

    /// <summary>
    /// A device (e.g. an I.D. Capper) that a remote host attached by its address.
    /// </summary>
    public interface IAttachedDevice
    {
        int Port { get; }
        string IpAddress { get; }
        string Description { get; }
        bool IsAttached { get; set; }

        void Attach(string ipAddress, int port, string description);
        void Detach();

        event EventHandler DeviceChanged;
    }
}
