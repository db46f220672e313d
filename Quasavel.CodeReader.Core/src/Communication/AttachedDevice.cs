/*
 * Holds the address, port and description of one attached device and raises DeviceChanged whenever
 * Attach or Detach replaces them. The shared Default instance is the one the remote command
 * handlers update.
 */
namespace Quasavel.CodeReader.Core.Communication
{
    using System;

    public class AttachedDevice : IAttachedDevice
    {
        /// <summary>
        /// The instance that the AttachIDCapper and DetachIDCapper commands change.
        /// </summary>
        public static readonly AttachedDevice Default = new AttachedDevice();

        public int Port { get; private set; }
        public string IpAddress { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Setting this directly does not raise DeviceChanged; only Attach and Detach do.
        /// </summary>
        public bool IsAttached { get; set; }

        public void Attach(string ipAddress, int port, string description)
        {
            this.IsAttached = true;
            this.Port = port;
            this.IpAddress = ipAddress;
            this.Description = description;
            this.OnDeviceChanged();
        }

        public void Detach()
        {
            this.IsAttached = false;
            // A detached device is marked by port -1 and an empty address and description, not by
            // null.
            this.Port = -1;
            this.IpAddress = String.Empty;
            this.Description = String.Empty;
            this.OnDeviceChanged();
        }

        public event EventHandler DeviceChanged;

        protected virtual void OnDeviceChanged()
        {
            // Handlers run synchronously on the thread that called Attach or Detach.
            this.DeviceChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
