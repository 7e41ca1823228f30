using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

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

		private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new PayloadBinder() };

		/// <summary>
		/// A message names the types of its payload; only the product's own types and plain values
		/// (strings, numbers, handles, arrays, tuples, lists and dictionaries of these) are created from it.
		/// </summary>
		private sealed class PayloadBinder : DefaultSerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				var type = base.BindToType(assemblyName, typeName);
				if (!IsAllowed(type))
					throw new JsonSerializationException($"The type '{type}' may not travel in an IPC message.");
				return type;
			}

			private static bool IsAllowed(Type type)
			{
				if (type.IsArray)
					return IsAllowed(type.GetElementType());
				if (type.Assembly.GetName().Name.StartsWith("EvmeDex", StringComparison.Ordinal))
					return !type.IsGenericType || type.GetGenericArguments().All(IsAllowed);
				if (type.Assembly != typeof(object).Assembly)
					return false;
				if (type.IsGenericType)
					return s_genericTypes.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
				return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
					|| type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
			}

			private static readonly Type[] s_genericTypes =
			{
				typeof(Tuple<>), typeof(Tuple<,>), typeof(Tuple<,,>), typeof(Tuple<,,,>), typeof(Tuple<,,,,>), typeof(Tuple<,,,,,>), typeof(Tuple<,,,,,,>),
				typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(Nullable<>)
			};
		}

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
