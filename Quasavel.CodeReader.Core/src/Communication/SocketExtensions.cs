using System;
using System.Net.Sockets;
namespace Quasavel.CodeReader.Core.Communication
{
  /// <summary>
  /// A socket that polls readable with zero bytes available has been closed by the peer, so it is
  /// reported as not connected.
  /// </summary>
  internal static class SocketExtensions
  {
    /// <summary>
    /// Check connection status of a socket instance.
    /// </summary>
    /// <param name="socket"></param>
    /// <returns></returns>
    public static Boolean IsConnected(this Socket socket)
    {
      try
      {
        return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
      }
      catch (SocketException)
      {
        return false;
      }
    }

    /// <summary>
    /// Check connection status of a tcp client instance.
    /// </summary>
    /// <param name="tcpClient"></param>
    /// <returns></returns>
    public static Boolean IsConnected(this TcpClient tcpClient)
    {
      try
      {
        // Connected reflects only the last I/O operation, so the poll is still needed.
        if (!tcpClient.Connected)
        {
          return false;
        }
        return !(tcpClient.Client.Poll(1, SelectMode.SelectRead) && tcpClient.Client.Available == 0);
      }
      catch (SocketException)
      {
        return false;
      }
    }
  }
}
