using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;
using System.Text;

namespace Quasavel.CodeReader.Core.Communication
{
  /// <summary>
  /// A null value means "use the default" in SimpleDiscoveryService. Enabled defaults to true, the
  /// port to UdpBroadcast_DefaultPort, Encoding to ASCII, and SerialNumber to "0".
  /// </summary>
  public class SimpleDiscoveryServiceSettings
  {
    /// <summary>
    /// Set to false to disable this service.
    /// This property is seeded from the optional AppSetting "SimpleDiscoveryService.Enabled".
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Optional port that is used to broadcast IP packets to the network.
    /// This property is seeded from the optional AppSetting "SimpleDiscoveryService.Port".
    /// </summary>
    public int? IpPort { get; set; }

    /// <summary>
    /// A unique identifier for this instrument.
    /// This property is seeded from the optional AppSetting "SimpleDiscoveryService.SystemId".
    /// </summary>
    public string SystemId { get; set; }

    /// <summary>
    /// A name for this instrument.
    /// This property is seeded from the optional AppSetting "SimpleDiscoveryService.ModuleName".
    /// </summary>
    public string ModuleName { get; set; }

    /// <summary>
    /// The description of this instrument.
    /// This property is seeded from the optional AppSetting "SimpleDiscoveryService.ModuleDescription".
    /// </summary>
    public string ModuleDescription { get; set; }

    /// <summary>
    /// The primary serial number for this instrument.
    /// This property is seeded from the optional AppSetting "SimpleDiscoveryService.SerialNumber".
    /// </summary>
    /// <remarks>
    /// Note that the user can also directly assign a serial number
    /// in the SimpleDiscoveryService constructor.
    /// </remarks>
    public string SerialNumber { get; set; }

    /// <summary>
    /// The encoding for the discovery service messages.
    /// This property is seeded from the optional AppSetting "SimpleDiscoveryService.Encoding".
    /// </summary>
    public string Encoding { get; set; }

    /// <summary>
    /// Initializes this object's property values from config files.
    /// </summary>
    public void InitFromConfig()
    {
      // A missing or unparsable value becomes null, not false. A misspelled value such as "ture"
      // therefore leaves the service enabled.
      string enabled = ConfigurationManager.AppSettings["SimpleDiscoveryService.Enabled"];
      bool enabledValue;
      if ((enabled != null) && bool.TryParse(enabled, out enabledValue))
      {
        Enabled = enabledValue;
      }
      else
      {
        Enabled = null;
      }

      // An unparsable port likewise falls back to the default. The range is not checked here, so a
      // port outside 0..65535 fails when the UdpClient is created.
      string port = ConfigurationManager.AppSettings["SimpleDiscoveryService.Port"];
      int portValue;
      if ((port != null) && int.TryParse(port, out portValue))
      {
        IpPort = portValue;
      }
      else
      {
        IpPort = null;
      }

      // String settings are taken as they are. A missing key gives null.
      SystemId = ConfigurationManager.AppSettings["SimpleDiscoveryService.SystemId"];
      ModuleName = ConfigurationManager.AppSettings["SimpleDiscoveryService.ModuleName"];
      ModuleDescription = ConfigurationManager.AppSettings["SimpleDiscoveryService.ModuleDescription"];
      SerialNumber = ConfigurationManager.AppSettings["SimpleDiscoveryService.SerialNumber"];
      Encoding = ConfigurationManager.AppSettings["SimpleDiscoveryService.Encoding"];
    }
  }

  /// <summary>
  /// Listens on a UDP port for discovery requests and replies to the sender with this host's
  /// address, port, MAC address and identity.
  /// </summary>
  public class SimpleDiscoveryService
  {

    /// <summary>
    /// Returns the settings that were used to create this object.
    /// </summary>
    protected SimpleDiscoveryServiceSettings Settings { get; private set; }

    #region UdpBroadcast constants
    /// <summary>
    /// The default port that is used to broadcast UDP packets to the network.
    /// </summary>
    /// <remarks>
    /// The protocol of the IP port is UDP.
    /// </remarks>
    private const Int32 UdpBroadcast_DefaultPort = 34569;

    /// <summary>
    /// The command name for a UDP broadcast request and response.
    /// </summary>
    private const String UdpBroadcast_CommandName = "QUASAVEL_BROADCAST";

    /// <summary>
    /// UDP broadcast parameter name to contain a header ID.
    /// </summary>
    private const String UdpBroadcast_HeaderIdParam = "bdc_headerid";

    /// <summary>
    /// UDP broadcast constant value for header ID.
    /// </summary>
    private const UInt64 UdpBroadcast_HeaderIdValue = 0x87654321;

    /// <summary>
    /// UDP broadcast parameter name to contain a monotonic counter.
    /// </summary>
    /// <remarks>
    /// Allows the hxProbe to know when a module is alive.
    /// </remarks>
    private const String UdpBroadcast_CounterParam = "bdc_counter";

    /// <summary>
    /// UDP broadcast parameter name to contain an IP state value.
    /// </summary>
    /// <remarks>
    /// Allows the hxProbe to warn the user if the module has inconsistent information.
    /// </remarks>
    private const String UdpBroadcast_IpStateParam = "bdc_ipstate";

    /// <summary>
    /// UDP broadcast parameter name to contain an IP address.
    /// </summary>
    private const String UdpBroadcast_IpAddressParam = "bdc_ipaddress";

    /// <summary>
    /// UDP broadcast parameter name to contain an IP port.
    /// </summary>
    private const String UdpBroadcast_IpPortParam = "bdc_ipport";

    /// <summary>
    /// UDP broadcast parameter name to contain a MAC address.
    /// </summary>
    private const String UdpBroadcast_MacAddressParam = "bdc_macaddress";

    /// <summary>
    /// UDP broadcast parameter name to contain an unique instrument identifier.
    /// </summary>
    private const String UdpBroadcast_SystemIdParam = "bdc_systemid";

    /// <summary>
    /// UDP broadcast parameter name to contain an instrument/module name identifier.
    /// </summary>
    private const String UdpBroadcast_ModuleNameParam = "bdc_modulename";

    /// <summary>
    /// UDP broadcast parameter name to contain an instrument/module description.
    /// </summary>
    private const String UdpBroadcast_ModuleDescriptionParam = "bdc_moduledesc";

    /// <summary>
    /// UDP broadcast parameter name to contain an instrument/module serial number.
    /// </summary>
    private const String UdpBroadcast_ModuleNumberParam = "bdc_modulenumber";

    /// <summary>
    /// UDP broadcast parameter name to contain an instrument/module mode state.
    /// </summary>
    private const String UdpBroadcast_ModuleModeParam = "bdc_modulemode";

    /// <summary>
    /// UDP broadcast parameter name to contain the port that can be used to
    /// identify an instrument (for hxProbe).
    /// </summary>
    private const String UdpBroadcast_HamSmartPortParam = "bdc_hamsmartport";

    /// <summary>
    /// UDP broadcast constant value for IP state undefined (indeterminate)
    /// </summary>
    private const Int32 UdpBroadcast_IpStateUndefined = 0;

    /// <summary>
    /// UDP broadcast constant value for IP state invalid (for example, DHCP lease not assigned)
    /// </summary>
    private const Int32 UdpBroadcast_IpStateInvalidAddress = 1;

    /// <summary>
    /// UDP broadcast constant value for IP state valid.
    /// </summary>
    private const Int32 UdpBroadcast_IpStateValidAddress = 2;

    /// <summary>
    /// UDP broadcast constant value for module mode unknown.
    /// </summary>
    private const Int32 UdpBroadcast_ModuleModeUnknown = 0;

    /// <summary>
    /// UDP broadcast constant value for module mode boot (firmware update)
    /// </summary>
    private const Int32 UdpBroadcast_ModuleModeBoot = 1;

    /// <summary>
    /// UDP broadcast constant value for module mode executing an analytical session.
    /// </summary>
    private const Int32 UdpBroadcast_ModuleModeRun = 2;
    #endregion

    /// <summary>
    /// The port that is used to broadcast IP packets to the network.
    /// </summary>
    private Int32 _ipPort;

    /// <summary>
    /// A counter the is incremented with each broadcast message.
    /// </summary>
    private Int32 _broadcastCounter;

    /// <summary>
    /// The UDP client communication object.
    /// </summary>
    private UdpClient _udpClient;

    /// <summary>
    /// The text encoding for XML-RPC messages.
    /// </summary>
    private readonly Encoding _encoding;

    /// <summary>
    /// The serial number of the instrument.
    /// </summary>
    private readonly String _instrumentSerialNumber;

    /// <summary>
    /// The static service instance.
    /// </summary>
    private static SimpleDiscoveryService _staticInstance;

    /// <summary>
    /// Null settings are read from the application config. Unless disabled, the service starts
    /// here, so a bind or encoding failure throws from the constructor.
    /// </summary>
    public SimpleDiscoveryService(
      String instrumentSerialNumber,
      SimpleDiscoveryServiceSettings settings)
    {
      _broadcastCounter = 0;
      if (settings == null)
      {
        settings = new SimpleDiscoveryServiceSettings();
        settings.InitFromConfig();
      }
      Settings = settings;

      // If an explicit serial number is provided, it overrides whatever
      // was in the configuration file.
      _instrumentSerialNumber = instrumentSerialNumber;
      // Serial number precedence is the argument, then the config value, then "0".
      if (_instrumentSerialNumber == null)
      {
        _instrumentSerialNumber = settings.SerialNumber;
      }
      if (_instrumentSerialNumber == null)
      {
        _instrumentSerialNumber = "0"; // default
      }

      // Specify the encoding of simple discovery messages.
      if (settings.Encoding != null)
      {
        // Encoding.GetEncoding throws for an unknown name.
        _encoding = Encoding.GetEncoding(settings.Encoding);
      }
      else
      {
        _encoding = Encoding.ASCII; // default
      }

      // The same port receives requests and is reported as bdc_ipport in replies.
      _ipPort = settings.IpPort ?? UdpBroadcast_DefaultPort;
      bool enabled = settings.Enabled ?? true;
      if (enabled)
      {
        Start();
      }
    }

    /// <summary>
    /// Setting the field to null lets Start create a fresh client later.
    /// </summary>
    public void Stop()
    {
      Log.Debug("> Stop()");
      if (_udpClient != null)
      {
        _udpClient.Close();
      }
      _udpClient = null;
      Log.Debug("< Stop()");
    }

    public void Start()
    {
      Log.Debug("> Start()");
      // Does nothing while a client with a socket exists, so repeated calls do not bind twice.
      if ((_udpClient == null) || (_udpClient.Client == null))
      {
        // create a new UDP listening client on the port used for broadcasting messages
        _udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, _ipPort));
        SocketUtils.ClearInheritanceFlag(_udpClient.Client);

        bool started = false;
        // Only SocketException is retried, with no limit. Any other exception propagates to the
        // caller.
        do
        {
          try
          {
            // Wait for new messages.
            _udpClient.BeginReceive(ReceiveCallback, _udpClient);
            Log.Debug($"UdpClient.BeginReceive");
            started = true;
          }
          catch (SocketException)
          {
            // Ignored -- can get itself into a state where UdpClient.BeginReceive
            // throws "A blocking operation is currently executing" exception.
          }
        } while (!started);
      }
      Log.Debug("< Start()");
    }

    /// <summary>
    /// Determines if the object is running.
    /// </summary>
    /// <returns>True, if the object is Start()'d.</returns>
    public bool IsRunning()
    {
      return (_udpClient != null)
        && (_udpClient.Client != null)
        && _udpClient.Client.IsBound;
    }

    /// <summary>
    /// Callback that receives and processes UDP packets from the network.
    /// </summary>
    /// <remarks>
    /// The purpose of this method is to process and discard "Quasavel broadcast"
    /// ethernet UDP packets that are sent for various purposes.  Some
    /// HSL commands use them to discover Quasavel instruments on the network.
    /// The command FirmwareVersionGetStringUsingDataFileInBootMode also uses
    /// this mechanism (the hxProbe program requires this feature to detect
    /// that a user has clicked the "+" button).
    /// </remarks>
    /// <param name="asyncResult"></param>
    private void ReceiveCallback(IAsyncResult asyncResult)
    {
      try
      {
        // The client comes from AsyncState, so this callback works on the client it was queued for
        // even after Stop replaced the field.
        UdpClient udp = (UdpClient)asyncResult.AsyncState;
        if ((udp.Client != null) && udp.Client.IsBound)
        {
          // Counts failed re-arm attempts, reported once after the loop.
          int tryCount = 0;

          try
          {
            // Get the incoming data from the command sender.
            IPEndPoint remoteEndPoint = null;
            byte[] receiveBytes;
            try
            {
              receiveBytes = udp.EndReceive(asyncResult, ref remoteEndPoint);
            }
            catch (Exception ex) // broad exception handling in lieu of documentation
            {
              if (ex is SocketException)
              {
                // The return still runs the finally block below, which tries to re-arm.
                return; // bail; Client or Socket is probably disposed; usually happens shutdown.
              }

              // This doesn't normally happen, but the external driver 
              // QUASAVEL.HSDriverXMLRPC2013.3.1.0 generates it.
              Log.Warn("UdpClient.EndReceive failed: Catch {0}", ex.ToString(), Thread.CurrentThread.Name);
              // Other exceptions are rethrown after re-arming, and the outer catch logs them at
              // error level.
              throw;
            }

            // Rebuild incoming message
            string message = _encoding.GetString(receiveBytes);
            // The whole datagram is decoded with the configured encoding. Other messages get no
            // reply but still re-arm the receive. This StartsWith overload compares with the
            // current culture.
            if (message.StartsWith(UdpBroadcast_CommandName))
            {
              // Replies to the instrument locator "UDP" message on port +1 (34569).
              CultureInfo culture = CultureInfo.InvariantCulture;
              // Only requests whose header id parses as an integer equal to
              // UdpBroadcast_HeaderIdValue get a reply. NumberStyles.Number also allows
              // surrounding whitespace and group separators.
              string headerIdString = HamSmartStringUtils.FindParameterValue(message, UdpBroadcast_HeaderIdParam);
              if ((headerIdString != null)
                && UInt64.TryParse(headerIdString, NumberStyles.Number, culture, out var headerId)
                && (headerId == UdpBroadcast_HeaderIdValue))
              {
                // query the endpoint with OS to find the virtual net
                // that routes to it.  This is critical for machines with more than one IP address.
                IPEndPoint localEndpoint = SocketUtils.IoctlRoutingInterfaceQuery(udp.Client, remoteEndPoint);

                // get adapter address based on local ip address
                IPAddress address = localEndpoint.Address;
                // The result is lowercase hex digits with no separators, for example 00155d012a0b.
                // It is empty when no interface owns the address.
                string macAddress = SocketUtils.GetMacAddress(address).Replace(":", "").ToLowerInvariant();

                // increment counter as broadcast marker for client
                _broadcastCounter++;

                // send broadcast message with local ip to client for further communication
                StringBuilder broadcast = new StringBuilder();
                // The reply is space-separated name/value pairs after the command name. Text
                // values are quoted and numbers are bare, written with the invariant culture. The
                // counter increments only for accepted requests, so the first reply carries 1; in
                // unchecked arithmetic it wraps to negative after int.MaxValue.
                broadcast.Append(UdpBroadcast_CommandName).Append(' ');
                // The header id is written in decimal, the same form the request must use.
                broadcast.Append(UdpBroadcast_HeaderIdParam).Append(' ').Append(UdpBroadcast_HeaderIdValue.ToString(culture)).Append(' ');
                broadcast.Append(UdpBroadcast_CounterParam).Append(' ').Append(_broadcastCounter.ToString(culture)).Append(' ');
                // The IP state is always reported as a valid address, and the module mode (below)
                // always as run.
                broadcast.Append(UdpBroadcast_IpStateParam).Append(' ').Append(UdpBroadcast_IpStateValidAddress.ToString(culture)).Append(' ');

                broadcast.Append(UdpBroadcast_IpAddressParam).Append(' ');
                broadcast.Append('\"').Append(address.ToString()).Append('\"').Append(' ');

                broadcast.Append(UdpBroadcast_IpPortParam).Append(' ').Append(_ipPort.ToString(culture)).Append(' ');

                broadcast.Append(UdpBroadcast_MacAddressParam).Append(' ');
                broadcast.Append('\"').Append(macAddress).Append('\"').Append(' ');

                broadcast.Append(UdpBroadcast_SystemIdParam).Append(' ');
                // A configured SystemId wins. Otherwise ModuleName, a space and the serial with
                // quotes removed are used, because the value is sent in quotes. For example,
                // "Reader" and "12345" give "Reader 12345"; a null ModuleName gives " 12345".
                string systemId = this.Settings.SystemId ?? this.Settings.ModuleName + " " + _instrumentSerialNumber.Replace("\"", "");
                broadcast.Append('\"').Append(systemId).Append('\"').Append(' ');

                broadcast.Append(UdpBroadcast_ModuleNameParam).Append(' ');
                // A null name or description is appended as nothing, giving "".
                broadcast.Append('\"').Append(this.Settings.ModuleName).Append('\"').Append(' ');

                broadcast.Append(UdpBroadcast_ModuleDescriptionParam).Append(' ');
                broadcast.Append('\"').Append(this.Settings.ModuleDescription).Append('\"').Append(' ');

                broadcast.Append(UdpBroadcast_ModuleNumberParam).Append(' ');
                // The serial number is sent without quotes, unlike the system id.
                broadcast.Append(_instrumentSerialNumber).Append(' ');

                broadcast.Append(UdpBroadcast_ModuleModeParam).Append(' ');
                broadcast.Append(UdpBroadcast_ModuleModeRun.ToString(culture)).Append(' ');

                broadcast.Append(UdpBroadcast_HamSmartPortParam).Append(' ');
                // The bdc_hamsmartport value is always 0.
                broadcast.Append(0.ToString(culture)).Append(' ');

                broadcast.Append("\r\n"); // CR+LF required by hamSmart discovery command

                // Rebuild into another outgoing message that will be returned to the caller.
                string reply = broadcast.ToString();
                byte[] replyBytes = _encoding.GetBytes(reply);
                // The reply is sent only to the requester's endpoint, not broadcast.
                udp.Send(replyBytes, replyBytes.Length, remoteEndPoint);
              }
            }
          }
          finally
          {
            // Re-arming runs after every datagram, including ignored ones, rejected headers and
            // exceptions. Without it the service would stop receiving after one packet. The loop
            // retries with no limit until BeginReceive is queued or Client is null.
            bool started = false;
            do
            {
              try
              {
                // A null Client means the UdpClient was closed. The loop then ends without
                // re-arming.
                if (udp.Client != null)
                {
                  udp.BeginReceive(ReceiveCallback, udp);
                }
                started = true;
              }
              catch (Exception ex) // broad exception handling in lieu of documentation
              {
                Log.Debug("UdpClient.BeginReceive failed: Catch {0}", ex.ToString());
                tryCount++;
              }
            } while (!started);

            if (tryCount > 0)
            {
              Log.Info("UdpClient.BeginReceive failed {0} times", tryCount);
            }
          }
        }
      }
      catch (ObjectDisposedException ex)
      {
        // These catches also cover a SocketException from the routing query or from Send, which
        // drops that reply at debug level.
        Log.Debug("Catch {0}", ex.ToString());
        // we don't throw this exception, because it can happen during normal
        // application shutdown.
      }
      catch (SocketException ex)
      {
        Log.Debug("Catch {0}", ex.ToString());
        // we don't throw this exception, because it can happen during normal
        // application shutdown.
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        // Not rethrown: this runs on a thread-pool I/O callback, where an exception would end the
        // host process.
        Log.Error("Failed to process SocketCommunication command: Catch {0}: {1}",
          ex.GetType().Name, ex.ToString());
      }
    }

    #region optional code for debug use
    /// <summary>
    /// The DataToRead ioctl fills the 4-byte buffer with the pending count, shown next to Available
    /// for comparison.
    /// </summary>
    private static void DisplayPendingByteCount(Socket s)
    {
      var bytesRead = BitConverter.GetBytes(0);
      s.IOControl(IOControlCode.DataToRead, null, bytesRead);
      var count = BitConverter.ToUInt32(bytesRead, 0);
      Trace.Write(string.Format("server has {0} bytes pending. ", count));
      Trace.WriteLine(string.Format("Available property says {0}.", s.Available));
    }
    #endregion

    /// <summary>
    /// This static property captures any exception thrown by the
    /// simple discovery service constructor.
    /// </summary>
    public static Exception StaticInstanceStartError { get; private set; }

    /// <summary>
    /// This property returns true if an static instance of the simple discovery service
    /// is running.
    /// </summary>
    public static bool IsStaticInstanceRunning
    {
      get { return (_staticInstance != null) && _staticInstance.IsRunning(); }
    }

    /// <summary>
    /// This static method should be called by the host application
    /// during startup to listen for client device connections.
    /// The service will automatically stop when the host application
    /// terminates.
    /// </summary>
    public static void StartStaticInstance(
      String serialNumber,
      SimpleDiscoveryServiceSettings settings)
    {
      try
      {
        // The first successful call wins, and later serial numbers and settings are ignored. A
        // constructor failure leaves the field null, so the next call retries.
        if (_staticInstance == null)
        {
          StaticInstanceStartError = null;
          _staticInstance = new SimpleDiscoveryService(serialNumber, settings);
        }
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        // The error is stored instead of thrown so the host keeps running.
        StaticInstanceStartError = ex;
        Log.Error("Failed to start SimpleDiscoveryService. Catch {0}", ex.ToString());
      }
    }

    /// <summary>
    /// This static method can be called by the host to terminate
    /// this service early.
    /// </summary>
    public static void StopStaticInstance()
    {
      try
      {
        // Clears any earlier start error so a later StartStaticInstance begins from a clean state.
        StaticInstanceStartError = null;
        if (_staticInstance != null)
        {
          _staticInstance.Stop();
        }
        // Skipped when Stop throws, so the instance stays registered in that case.
        _staticInstance = null;
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        StaticInstanceStartError = ex;
        Log.Debug("Failed to stop SimpleDiscoveryService. Catch {0}", ex.ToString());
      }
    }

    /// <summary>
    /// The class logger.
    /// </summary>
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
  }
}
