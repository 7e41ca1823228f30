using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace EvmeDex.Platform.Ipc
{
	/// <summary>
	/// How a message travels over a pipe: a 4-byte length, then the message as UTF-8 json. The
	/// sender goes as its "Type$Id" string; the payload carries its .NET type so the receiver gets
	/// the object the sender posted (string[], Tuple, payload classes).
	/// </summary>
	internal static class IpcWire
	{
		private sealed class Envelope
		{
			public IpcMessageType Type { get; set; }
			public string Sender { get; set; }
			public object Payload { get; set; }
		}

		private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

		public static async Task WriteAsync(Stream stream, IpcMessageType type, IpcProcess sender, object payload, CancellationToken cancellationToken)
		{
			var json = JsonConvert.SerializeObject(new Envelope { Type = type, Sender = sender?.ToString(), Payload = payload }, s_settings);
			var body = Encoding.UTF8.GetBytes(json);
			var frame = new byte[4 + body.Length];
			BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
			body.CopyTo(frame, 4);
			await stream.WriteAsync(frame, 0, frame.Length, cancellationToken).ConfigureAwait(false);
			await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>Reads the next message; null when the other end has closed the pipe.</summary>
		public static async Task<IpcMessage> ReadAsync(Stream stream, CancellationToken cancellationToken)
		{
			var header = await ReadExactlyAsync(stream, 4, cancellationToken).ConfigureAwait(false);
			if (header == null) return null;
			var body = await ReadExactlyAsync(stream, BitConverter.ToInt32(header, 0), cancellationToken).ConfigureAwait(false);
			if (body == null) return null;
			var envelope = JsonConvert.DeserializeObject<Envelope>(Encoding.UTF8.GetString(body), s_settings);
			return new IpcMessage
			{
				Type = envelope.Type,
				Sender = envelope.Sender == null ? null : IpcProcess.FromString(envelope.Sender),
				Payload = envelope.Payload
			};
		}

		private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count, CancellationToken cancellationToken)
		{
			var buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = await stream.ReadAsync(buffer, read, count - read, cancellationToken).ConfigureAwait(false);
				if (n == 0) return null;
				read += n;
			}
			return buffer;
		}
	}
}
