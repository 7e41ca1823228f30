/*
 * Runs the listening end of this process's pipe. StartListening starts a fixed number of
 * background loops. Each loop creates a server instance under this process's pipe name, waits for
 * one client, passes the connected pipe to its own reader task, then makes a new instance. A
 * reader takes messages with IpcWire.ReadAsync until it gets null and hands each one to the
 * callback. A callback failure is logged and reading goes on, while a read failure ends that
 * connection. Cancelling the token disposes any instance still waiting and stops the loops.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Ipc
{
	/// <summary>
	/// The server end of this process's pipe, named by IpcProcess.ThisIpcProcess ("Type$Id"). Keeps
	/// a number of pipe instances waiting for clients (up to a maximum) and hands every message read
	/// to the callback, in the order each client sent them.
	/// </summary>
	internal sealed class PipeReader
	{
		private readonly Action<IpcMessage> _messageHandler;
		private readonly int _waitingInstances;
		private readonly int _maxInstances;
		private readonly string _pipeName;

		public PipeReader(Action<IpcMessage> messageHandler, int waitingInstances, int maxInstances)
		{
			_messageHandler = messageHandler ?? throw new ArgumentNullException(nameof(messageHandler));
			_waitingInstances = waitingInstances;
			_maxInstances = maxInstances;
			// Building a PipeReader needs IpcProcess.ThisIpcProcess to be set, because its text is
			// the pipe name that clients connect to.
			_pipeName = IpcProcess.ThisIpcProcess?.ToString() ?? throw new InvalidOperationException("This process is not a known IPC process type.");
		}

		public void StartListening(CancellationToken cancellationToken)
		{
			// Each loop keeps one instance waiting, so this many clients can connect at the same
			// moment.
			for (int i = 0; i < _waitingInstances; i++)
			{
				Task.Run(() => AcceptConnectionsAsync(cancellationToken));
			}
		}

		private async Task AcceptConnectionsAsync(CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				// maxInstances limits the instances of this name across all loops, counting pipes
				// that readers still hold.
				var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.In, _maxInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
				try
				{
					// Cancelling disposes the instance so the wait ends; the registration is
					// dropped once a client connects.
					using (cancellationToken.Register(() => pipe.Dispose()))
					{
						await pipe.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
					}
				}
				catch (Exception e)
				{
					pipe.Dispose();
					// Failures caused by cancelling are not logged, and the while condition then
					// ends the loop.
					if (!cancellationToken.IsCancellationRequested)
					{
						Logger.Log.Error(SubSystem.IPC, e, "Waiting for an IPC connection failed.");
					}
					continue;
				}
				// The reader owns the pipe and disposes it, so this loop goes straight back to
				// offering a new instance.
				_ = Task.Run(() => ReadMessagesAsync(pipe, cancellationToken));
			}
		}

		private async Task ReadMessagesAsync(NamedPipeServerStream pipe, CancellationToken cancellationToken)
		{
			using (pipe)
			{
				try
				{
					IpcMessage message;
					// Null from ReadAsync ends this client's messages, which are handled one at a
					// time in the order they were sent.
					while ((message = await IpcWire.ReadAsync(pipe, cancellationToken).ConfigureAwait(false)) != null)
					{
						try
						{
							_messageHandler(message);
						}
						catch (Exception e)
						{
							Logger.Log.Error(SubSystem.IPC, e, "Handling the IPC message '{MessageType}' failed.", message.Type);
						}
					}
				}
				catch (Exception e)
				{
					Logger.Log.Error(SubSystem.IPC, e, "Reading an IPC message failed.");
				}
			}
		}
	}
}
