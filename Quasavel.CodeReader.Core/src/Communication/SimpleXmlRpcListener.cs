using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NLog;

namespace Quasavel.CodeReader.Core.Communication
{
  /// <summary>
  /// Accepts TCP connections and serves each client on the thread of its accept callback.
  /// StartInstance keeps one shared instance.
  /// </summary>
  internal class SimpleXmlRpcListener
  {
    /// <summary>
    /// The port that is used to listen for TCP/IP connections.
    /// </summary>
    /// <remarks>
    /// To connect to this device listener, make a connection to a
    /// TCP/IP address hosted by this computer using this port.
    /// </remarks>
    private int _port;

    /// <summary>
    /// The listener.
    /// </summary>
    private TcpListener _listener;

    /// <summary>
    /// The text encoding for XML-RPC messages.
    /// </summary>
    private readonly Encoding _encoding;

    /// <summary>
    /// The static listener instance.
    /// </summary>
    private static SimpleXmlRpcListener _staticInstance;

    /// <summary>
    /// Primary constructor for class.
    /// </summary>
    public SimpleXmlRpcListener()
    {
      _port = SimpleXmlRpc.GetSimpleXmlRpcPortFromSettings();
      _encoding = SimpleXmlRpc.GetSimpleXmlRpcEncodingFromConfiguration();
    }

    /// <summary>
    /// Alternative constructor for class.
    /// </summary>
    /// <param name="port"></param>
    public SimpleXmlRpcListener(int port)
    {
      _port = port;
      _encoding = SimpleXmlRpc.GetSimpleXmlRpcEncodingFromConfiguration();
    }

    /// <summary>
    /// Starts the TCP/IP listener.
    /// </summary>
    public void Start()
    {
      StartServer();
    }

    /// <summary>
    /// Stops all activity associated with this listener.
    /// </summary>
    public void Stop()
    {
      // Only the listening socket is closed here. Clients already accepted keep running until
      // their connection loop ends. The pending accept callback then ends without serving a
      // client.
      if (_listener != null)
      {
        if (_listener.Server != null)
        {
          _listener.Server.Close();
        }
        _listener = null;
      }
    }

    /// <summary>
    /// Determines if the class is listening for new TCP/IP connections.
    /// </summary>
    /// <returns></returns>
    public bool IsStarted()
    {
      // The field is null after Stop or before Start. IsBound is false once the socket has been
      // closed.
      return (_listener != null) && (_listener.Server != null) && _listener.Server.IsBound;
    }

    /// <summary>
    /// Helper to start listening for new TCP/IP connections.
    /// </summary>
    private void StartServer()
    {
      // Keeps Start idempotent. A second bind to the same port would otherwise fail.
      if (IsStarted())
      {
        return; // if already started, nothing to do
      }

      // create a new listener on this port
      TcpListener listener = new TcpListener(IPAddress.Any, _port);
      // Keeps the listening socket handle from being inherited by child processes.
      SocketUtils.ClearInheritanceFlag(listener.Server);
      _listener = listener;

      // Binds and listens. A port already in use throws here, and StartInstance records that
      // error.
      _listener.Start();
      Log.Info("Listener started on local endpoint {0}.", _listener.LocalEndpoint);

      // setup asynchronous callback to accept new client connection
      _listener.BeginAcceptTcpClient(AcceptTcpIpClientCallback, _listener);
    }

    /// <summary>
    /// Asynchronous callback to accept a new TCP/IP client connection.
    /// </summary>
    /// <param name="ar"></param>
    private void AcceptTcpIpClientCallback(IAsyncResult ar)
    {
      Log.Debug("> AcceptTcpIpClientCallback");
      // The listener comes from AsyncState rather than the field, so this callback still works
      // after Stop sets the field to null.
      TcpListener listener = (TcpListener)ar.AsyncState;
      TcpClient client = null;
      try
      {
        if ((listener.Server != null) && listener.Server.IsBound) // bail if the socket is closed
        {
          // The next accept is queued before this client is served, because ExecuteLoop blocks
          // this thread until the client leaves. Without it only one client could be connected at
          // a time.
          try
          {
            // immediately setup to accept new listener
            listener.BeginAcceptTcpClient(AcceptTcpIpClientCallback, listener);
          }
          catch (Exception e) // broad exception handling in lieu of documentation
          {
            Log.Debug("Catch {0}", e.ToString());
          }

          SimpleXmlRpcConnection connection = null;
          string remote = null;
          try
          {
            // get client for existing connection
            client = listener.EndAcceptTcpClient(ar);
            SocketUtils.ClearInheritanceFlag(client.Client);
            // The peer is captured as a string before the loop runs, so the closing log line can
            // still name it after the socket is gone.
            remote = client.Client.RemoteEndPoint.ToString();
            Log.Info("New Connection Accepted on {0} from {1}", client.Client.LocalEndPoint, client.Client.RemoteEndPoint);

            // handle and process commands from the connection
            NetworkStream stream = client.GetStream();
            // Reader and writer share one network stream and the configured encoding. Closing the
            // client closes that stream.
            StreamWriter writer = new StreamWriter(stream, _encoding);
            StreamReader reader = new StreamReader(stream, _encoding);
            connection = new SimpleXmlRpcConnection(reader, writer, client.Client.RemoteEndPoint);
            connection.ExecuteLoop();
          }
          finally
          {
            // The client is null when EndAcceptTcpClient threw, so only an accepted client is
            // closed.
            if (client != null)
            {
              client.Close();
            }
            Log.Info("Connection Closed: {0}", remote);
          }
        }
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        // IO, socket and disposal errors are expected when a peer drops or the listener stops, so
        // they are logged at debug level. Nothing is rethrown from the callback thread.
        if (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
        {
          Log.Debug("Catch {0}", ex.ToString());
        }
        else
        {
          Log.Error("Catch {0}", ex.ToString());
        }
      }
      Log.Debug("< AcceptTcpIpClientCallback");
    }

    /// <summary>
    /// This static property captures any exception thrown by the
    /// listener's constructor.
    /// </summary>
    public static Exception StaticInstanceStartError { get; private set; }

    /// <summary>
    /// This property returns true if the listener is accepting
    /// connections.
    /// </summary>
    public static bool IsStaticInstanceStarted
    {
      get { return (_staticInstance != null) && _staticInstance.IsStarted(); }
    }

    /// <summary>
    /// This static method should be called by the host application
    /// during startup to listen for client device connections.
    /// The listener will automatically stop when the host application
    /// terminates.
    /// </summary>
    public static void StartInstance()
    {
      try
      {
        // Only the first call creates an instance. The field is assigned before Start runs, so
        // later calls do nothing even when that Start failed.
        if (_staticInstance == null)
        {
          StaticInstanceStartError = null;
          _staticInstance = new SimpleXmlRpcListener();
          _staticInstance.Start();
        }
      }
      catch (Exception ex)
      {
        // The error is stored instead of thrown so host startup continues. Callers check
        // StaticInstanceStartError or IsStaticInstanceStarted.
        StaticInstanceStartError = ex;
        Log.Error("Failed to start SimpleXmlRpcListener. Catch {0}", ex.ToString());
      }
    }

    /// <summary>
    /// The class logger.
    /// </summary>
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
  }
}
