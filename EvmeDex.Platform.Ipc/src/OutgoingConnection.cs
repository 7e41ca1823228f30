using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Ipc
{
	/// <summary>
	/// A client connection to another process's pipe, named by its "Type$Id" string (the pipe its
	/// PipeReader listens on). Messages are sent with this process (IpcProcess.ThisIpcProcess) as sender.
	/// </summary>
	internal sealed class OutgoingConnection : IDisposable
	{
		private const int ConnectTimeoutMilliseconds = 5000;

		private readonly NamedPipeClientStream _pipe;

		public OutgoingConnection(string recipient)
		{
			if (string.IsNullOrEmpty(recipient)) throw new ArgumentNullException(nameof(recipient));
			_pipe = new NamedPipeClientStream(".", recipient, PipeDirection.Out, PipeOptions.Asynchronous);
			try
			{
				_pipe.Connect(ConnectTimeoutMilliseconds);
			}
			catch
			{
				_pipe.Dispose();
				throw;
			}
		}

		public Task PostAsync(IpcMessageType type, object payload, CancellationToken cancellationToken)
		{
			return IpcWire.WriteAsync(_pipe, type, IpcProcess.ThisIpcProcess, payload, cancellationToken);
		}

		public void Dispose()
		{
			_pipe.Dispose();
		}

		/// <summary>
		/// Whether a process listens on the named pipe. Windows lists pipes under \\.\pipe\; elsewhere a
		/// pipe is a socket file "CoreFxPipe_{name}" in the temp folder.
		/// </summary>
		public static bool NamedPipeExists(string pipeName)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return Directory.GetFiles(@"\\.\pipe\").Any(p => string.Equals(Path.GetFileName(p), pipeName, StringComparison.OrdinalIgnoreCase));
			}
			return File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName));
		}
	}
}
