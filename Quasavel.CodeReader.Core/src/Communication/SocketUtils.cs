using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;

namespace Quasavel.CodeReader.Core.Communication
{
  public static class SocketUtils
  {
    /// <summary>
    /// Returns the MAC address of the given interface address.
    /// </summary>
    /// <param name="localAddress"></param>
    /// <returns></returns>
    public static string GetMacAddress(IPAddress localAddress)
    {
      // Returns an empty string when no interface owns the address. The inner break leaves only
      // that interface's loop, so if several interfaces share the address the last one wins.
      var macAddress = String.Empty;

      foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
      {
        IPInterfaceProperties adapterProperties = nic.GetIPProperties();
        foreach (var unicast in adapterProperties.UnicastAddresses)
        {
          if (unicast.Address.Equals(localAddress))
          {
            PhysicalAddress address = nic.GetPhysicalAddress();
            macAddress = address.ToString();
            break;
          }
        }
      }

      return macAddress;
    }

    /// <summary>
    /// Asks the OS which local address routes to remoteEndPoint. SocketAddress exposes only an
    /// indexer, so bytes are copied one at a time both ways. The result uses the remote address
    /// family.
    /// </summary>
    public static IPEndPoint IoctlRoutingInterfaceQuery(Socket socket, IPEndPoint remoteEndPoint)
    {
      SocketAddress remoteSocketAddress = remoteEndPoint.Serialize();
      var size = remoteSocketAddress.Size;
      byte[] remote = new byte[remoteSocketAddress.Size];
      while (--size >= 0)
      {
        remote[size] = remoteSocketAddress[size];
      }

      byte[] local = new byte[255]; // 255 is sufficiently large to serialize a local socket address.
      int bytesReturned;
      try
      {
        bytesReturned = socket.IOControl(IOControlCode.RoutingInterfaceQuery, remote, local);
      }
      catch (SocketException)
      {
        // Mono has no routing query: a UDP socket connected to the remote end point is bound by the OS
        // to the local address that routes to it.
        using (var probe = new Socket(remoteEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
        {
          probe.Connect(remoteEndPoint);
          return (IPEndPoint)probe.LocalEndPoint;
        }
      }

      // Convert local bytes to socket address
      Array.Resize(ref local, bytesReturned);
      SocketAddress localSocketAddress = new SocketAddress(remoteSocketAddress.Family, bytesReturned);
      while (--bytesReturned >= 0)
      {
        localSocketAddress[bytesReturned] = local[bytesReturned];
      }
      IPEndPoint localEndpoint = (IPEndPoint)remoteEndPoint.Create(localSocketAddress);

      return localEndpoint;
    }

    /// <summary>
    /// Clears the inheritance flag on a server socket so it won't be leaked to newly launched processes.
    /// This method should be called by the host immediately after binding AND listening to a new socket.
    /// </summary>
    /// <remarks>
    /// The ability to clear inheritance of a socket handle is only provided on 
    /// Win XP SP2 (and subsequent operating systems).
    ///   http://stackoverflow.com/questions/7974840/stopping-socket-handle-inheritance-in-a-windows-xp-sp2-c-net-application
    /// In the .NET world its only exposed in WCF for purposes of interprocess handle transfer.
    ///   https://github.com/dotnet/wcf/blob/master/src/System.Private.ServiceModel/src/System/ServiceModel/Channels/SocketConnectionInitiator.cs
    /// </remarks>
    /// <param name="socket"></param>
    public static void ClearInheritanceFlag(Socket socket)
    {
      // Handle inheritance is Win32's: elsewhere (Mono on Unix) there is no kernel32 to ask.
      if (Environment.OSVersion.Platform != PlatformID.Win32NT)
      {
        return;
      }
      // A mask of INHERIT with flags None clears only the inherit bit. The return value is not
      // checked.
      NativeMethods.SetHandleInformation(
        socket.Handle,
        NativeMethods.HANDLE_FLAGS.INHERIT,
        NativeMethods.HANDLE_FLAGS.None);
    }

    /// <summary>
    /// A holder class for native methods that are used by this class
    /// to clear the inheritance flag on a socket.
    /// </summary>
    internal static class NativeMethods
    {

      /// <summary>
      /// These values are the Win32 handle flags passed to SetHandleInformation.
      /// </summary>
      [Flags]
      internal enum HANDLE_FLAGS : UInt32
      {
        None = 0,
        INHERIT = 1,
        PROTECT_FROM_CLOSE = 2
      }

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern bool SetHandleInformation(IntPtr hObject, HANDLE_FLAGS dwMask, HANDLE_FLAGS dwFlags);
    }
  }
}
