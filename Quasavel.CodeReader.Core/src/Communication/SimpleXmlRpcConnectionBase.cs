using System.IO;
using System.Net;
using NLog;

namespace Quasavel.CodeReader.Core.Communication
{
	public class SimpleXmlRpcConnectionBase
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private readonly StreamWriter _writer;
		private readonly StreamReader _reader;
		private readonly EndPoint _remoteEndPoint; // we need for logging only
		public bool IsConnected { get; set; }

		public SimpleXmlRpcConnectionBase(
			Stream stream,
			EndPoint remoteEndPoint)
		{
			_remoteEndPoint = remoteEndPoint;

			// Reader and writer share one stream and one encoding taken from configuration, so
			// both sides must agree on it.
			var encoding = SimpleXmlRpc.GetSimpleXmlRpcEncodingFromConfiguration();

			_writer = new StreamWriter(stream, encoding);
			_reader = new StreamReader(stream, encoding);

			IsConnected = true;
		}

		/// <summary>
		/// Write a SimpleXMLRPC command or response message
		/// Additionally to the XML representation a CR/LF "end of command"
		/// character pair is written. The written string also is guranteed
		/// to not contain any CR or LF in it's xml representation which makes
		/// it safe to write line feeds to separate commands/respones within
		/// the socket stream.
		/// </summary>
		/// <param name="message"></param>
		public void Write(SimpleXmlRpcMessage message)
		{
			Log.Debug("Write to {0}: '{1}'", _remoteEndPoint, message.ToString());
			// Each message is one line, so WriteLine acts as the message terminator. Flush sends
			// it at once because the peer waits for the line.
			message.WriteTo(_writer);
			_writer.WriteLine();
			_writer.Flush();
		}

		public SimpleXmlRpcCommand ReadCommand()
		{
			// A null result means the remote closed the stream, not that a command was empty.
			var cmdStr = ReadNextLine();
			if (cmdStr == null)
			{
				return null;
			}
			else
			{
				return SimpleXmlRpcCommand.Parse(cmdStr);
			}
		}

		public SimpleXmlRpcResponse ReadResponse(bool convertErrorToException = false)
		{
			var cmdStr = ReadNextLine();
			if (cmdStr == null)
			{
				return null;
			}

			var result = SimpleXmlRpcResponse.Parse(cmdStr);
			// ErrorNumber 0 means success. Any other value becomes a SimpleXmlRpcException only
			// when the caller asks for it.
			if (convertErrorToException)
			{
				if (result.ErrorNumber != 0)
				{
					throw new SimpleXmlRpcException(result.ErrorNumber, result.ErrorMessage);
				}
			}
			return result;
		}

		private string ReadNextLine()
		{
			var result = _reader.ReadLine();
			Log.Debug("ReadLine from {0}: '{1}'", _remoteEndPoint, result);
			if (result == null)
			{
				// -> entire input stream was read completely, 
				//     or "end of stream" indicator was received.
				Log.Debug("ReadLine -> EOS -> Connection closed by remote");
				// no more input, means no more output
				IsConnected = false;
				// Once input has ended, the writer is closed and IsConnected is false, so a later
				// Write fails.
				_writer.Close();
				return null;
			}
			return result;
		}
	}
}
