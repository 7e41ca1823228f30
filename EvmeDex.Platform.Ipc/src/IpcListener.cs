/*
 * Receives IPC messages through a PipeReader and dispatches each one to handlers registered under
 * string keys. A key pairs a message type with a specific sender, a sender type, or "Any", and
 * each message is looked up under all three. Handler delegates are wrapped in reference-counted
 * HandlerInvoker objects that run them as tasks on the scheduler captured at registration. Stop
 * and HandleMessage read the cancellation source that Start creates, so Start must come first.
 * WaitForMessageAsync builds on Register and Unregister to await one matching message.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Logging;
using Newtonsoft.Json;
using Logger = EvmeDex.Platform.Logging.Logger;

namespace EvmeDex.Platform.Ipc
{
	public static class IpcListener
	{
		/// <summary>
		/// Maps each key to a multicast delegate of invokers; values are swapped with
		/// compare-and-set, never edited in place.
		/// </summary>
		private static readonly ConcurrentDictionary<string, IpcHandlerInvoker> s_handlers =
			new ConcurrentDictionary<string, IpcHandlerInvoker>();

		/// <summary>
		/// One shared invoker per handler delegate, whatever keys it is registered under, so
		/// Unregister can rebuild a delegate equal to the one Register combined.
		/// </summary>
		private static readonly ConcurrentDictionary<IpcMessageHandler, HandlerInvoker> s_invokers =
			new ConcurrentDictionary<IpcMessageHandler, HandlerInvoker>();

		private static CancellationTokenSource s_cancellationTokenSource;
		private static PipeReader s_pipeReader;

		public static void Start()
		{
			try
			{
				s_cancellationTokenSource = new CancellationTokenSource();
				// HandleMessage is handed to the reader as its per-message callback.
				s_pipeReader = new PipeReader(HandleMessage, 2, 254);

				CancellationToken cancellationToken = s_cancellationTokenSource.Token;
				// Listening and launcher notification run on a pool task, so Start returns at
				// once; failures inside are only logged.
				Task.Factory.StartNew(
					async () =>
					{
						try
						{
							s_pipeReader.StartListening(cancellationToken);
							// Runs only after StartListening returns.
							await NotifyLauncher();
						}
						catch (OperationCanceledException) { }
						catch (Exception e)
						{
							Logger.Log.Exception(e);
						}
					},
					cancellationToken,
					TaskCreationOptions.None,
					TaskScheduler.Default);
			}
			catch (OperationCanceledException) { }
			catch (Exception e)
			{
				Logger.Log.Exception(e);
				// Setup failures outside the task reach the caller.
				throw;
			}
		}

		public static void Stop()
		{
			s_cancellationTokenSource.Cancel();
		}

		public static bool IsRunning
		{
			get
			{
				// False before Start and after Stop.
				return s_cancellationTokenSource != null
					&& !s_cancellationTokenSource.IsCancellationRequested
					&& s_pipeReader != null;
			}
		}

		#region Public Register and Unregister

		public static void Register(IpcMessageType messageType, IpcMessageHandler handler)
		{
			Register(GetKey(messageType), handler);
		}

		public static void Register(IpcMessageType messageType, IpcProcess sender, IpcMessageHandler handler)
		{
			Register(GetKey(messageType, sender), handler);
		}

		public static void Register(IpcMessageType messageType, string senderType, IpcMessageHandler handler)
		{
			Register(GetKey(messageType, senderType), handler);
		}

		public static void Unregister(IpcMessageType messageType, IpcMessageHandler handler)
		{
			Unregister(GetKey(messageType), handler);
		}

		public static void Unregister(IpcMessageType messageType, IpcProcess sender, IpcMessageHandler handler)
		{

			Unregister(GetKey(messageType, sender), handler);
		}

		public static void Unregister(IpcMessageType messageType, string senderType, IpcMessageHandler handler)
		{
			Unregister(GetKey(messageType, senderType), handler);
		}

		public static Task<IpcMessage> WaitForMessageAsync(IpcMessageType messageType)
		{
			return WaitForMessageAsync(GetKey(messageType));
		}

		public static Task<IpcMessage> WaitForMessageAsync(IpcMessageType messageType, IpcProcess sender)
		{
			return WaitForMessageAsync(GetKey(messageType, sender));
		}

		public static Task<IpcMessage> WaitForMessageAsync(IpcMessageType messageType, string senderType)
		{
			return WaitForMessageAsync(GetKey(messageType, senderType));
		}

		#endregion Public Register and Unregister

		#region Internal Register and Unregister

		private static void Register(string key, IpcMessageHandler handler)
		{
			var handlerInvoker = new HandlerInvoker(handler);
			// The first registration of a handler stores the new invoker with a count of 1; each
			// later one reuses the stored invoker and adds 1, discarding the new one.
			handlerInvoker = s_invokers.AddOrUpdate(handler, handlerInvoker, (h, i) =>
			{
				i._references += 1;
				return i;
			});

			// Built from the shared invoker, so it compares equal to every earlier delegate for
			// this handler.
			var invokeHandler = new IpcHandlerInvoker(handlerInvoker.InvokeHandler);
			// TryUpdate succeeds only if the key still holds currentInvoker, TryAdd only if the
			// key is still missing; a concurrent change just causes another pass.
			while (true)
			{
				IpcHandlerInvoker currentInvoker;
				if (s_handlers.TryGetValue(key, out currentInvoker))
				{
					// Combine appends, so handlers under one key run in registration order;
					// registering the same handler twice under a key adds it twice.
					if (s_handlers.TryUpdate(key, (IpcHandlerInvoker)Delegate.Combine(currentInvoker, invokeHandler), currentInvoker))
					{
						return;
					}
				}
				else
				{
					if (s_handlers.TryAdd(key, invokeHandler))
					{
						return;
					}
				}
			}
		}

		private static void Unregister(string key, IpcMessageHandler handler)
		{
			HandlerInvoker handlerInvoker;
			// A handler that was never registered leaves both maps untouched.
			if (!s_invokers.TryGetValue(handler, out handlerInvoker))
			{
				return;
			}

			var invokeHandler = new IpcHandlerInvoker(handlerInvoker.InvokeHandler);
			while (true)
			{
				IpcHandlerInvoker currentInvoker;
				if (s_handlers.TryGetValue(key, out currentInvoker))
				{
					// Remove drops the last matching occurrence; removing the only one yields
					// null, which InvokeHandlers skips.
					if (s_handlers.TryUpdate(key, (IpcHandlerInvoker)Delegate.Remove(currentInvoker, invokeHandler), currentInvoker))
					{
						break;
					}
				}
				else
				{
					break;
				}
			}

			// Example: a handler registered under two keys has a count of 2; one Unregister leaves
			// 1 and keeps the entry, the second reaches 0 and removes it.
			handlerInvoker._references -= 1;
			if (handlerInvoker._references <= 0)
			{
				HandlerInvoker removedInvoker;
				s_invokers.TryRemove(handler, out removedInvoker);
			}
			else
			{
				s_invokers.TryUpdate(handler, handlerInvoker, handlerInvoker);
			}
		}

		#endregion Internal Register and Unregister

		/// <summary>
		/// Blocks the reader's calling thread until the awaited handler tasks finish; a faulted
		/// task surfaces as an AggregateException from Task.WaitAll.
		/// </summary>
		private static void HandleMessage(IpcMessage message)
		{
			// The message is still dispatched after cancellation; it is only logged.
			if (s_cancellationTokenSource.Token.IsCancellationRequested)
			{
				Logger.Log.Error(SubSystem.IPC, "IpcMessage recieved after cancellation requested.");
			}

			/*
				This creates 3 tasks to invoke all of the handlers for a message, attempting to do so in the correct order:
					Handlers that were registered for the message type, sender process, and a specific sender pid.
					Handlers that were registered for the message type and sender process.
					Handlers that were registered for the message type.

				This is admittedly overly complicated and error-prone, as a single exception won't signal any other tasks waiting on it.
			*/
			Task.WaitAll(
				InvokeHandlers(GetKey(message), message),
				InvokeHandlers(GetKey(message.Type, message.Sender.Type), message),
				InvokeHandlers(GetKey(message.Type), message));
		}

		/// <summary>
		/// Invoking a multicast delegate starts every handler task in order but returns only the
		/// last one's task, so only that task is awaited here.
		/// </summary>
		private static async Task InvokeHandlers(string key, IpcMessage message)
		{
			IpcHandlerInvoker invoker;
			if (s_handlers.TryGetValue(key, out invoker) &&
				invoker != null)
			{
				await invoker.Invoke(message);
			}
		}
		
		private static async Task NotifyLauncher()
		{
			var commandLineArgs = Environment.GetCommandLineArgs();
			// The first argument matching case-insensitively wins; for example,
			// "/EvmeDexLauncher=Host" yields the launcher name "Host".
			string evmeDexLauncherSwitch = commandLineArgs.FirstOrDefault(a => a.StartsWith("/evmedexlauncher=", StringComparison.OrdinalIgnoreCase));

			if (evmeDexLauncherSwitch != null)
			{
				string launcherName = evmeDexLauncherSwitch.Substring("/evmedexlauncher=".Length);

				Logger.Log.Verbose(SubSystem.IPC, "Sending Listening message to {LauncherName}.", launcherName);
				// Posts a Listening message with no payload; Stop cancels the post.
				await IpcProcess.PostAsync(launcherName, IpcMessageType.Listening, null, s_cancellationTokenSource.Token).ConfigureAwait(false);
				Logger.Log.Verbose(SubSystem.IPC, "Return from sending Listening message to {LauncherName}.", launcherName);
			}
			else
			{
				Logger.Log.Debug(SubSystem.IPC, "Process to send Listening message to is not specified on the command line.");
			}
		}

		#region Key Generators

		/// <summary>
		/// message.Sender must be non-null, since both sender keys are built from it.
		/// </summary>
		private static string GetKey(IpcMessage message)
		{
			return GetKey(message.Type, message.Sender);
		}

		private static string GetKey(IpcMessageType messageType, IpcProcess sender)
		{
			if (sender == null) { throw new ArgumentNullException(nameof(sender)); }
			return $"{messageType}|{sender}";
		}

		private static string GetKey(IpcMessageType messageType, string processType)
		{
			if (String.IsNullOrEmpty(processType)) { throw new ArgumentNullException(nameof(processType)); }
			// Example: type Listening and sender type "Filler" give "Listening|Filler$0"; a null
			// or empty type throws.
			return $"{messageType}|{processType}$0";
		}

		private static string GetKey(IpcMessageType messageType)
		{
			// Example: Listening gives "Listening|Any$0".
			return $"{messageType}|Any$0";
		}

		private static async Task<IpcMessage> WaitForMessageAsync(string key)
		{
			if (String.IsNullOrEmpty(key)) { throw new ArgumentNullException(nameof(key)); }
			var taskCompletionSource = new TaskCompletionSource<IpcMessage>();
			// The first message dispatched under this key completes the task.
			IpcMessageHandler handler = (IpcMessage m) => {
				taskCompletionSource.SetResult(m);
			};
			Register(key, handler);
			// ConfigureAwait(false) lets Unregister run on the thread that completed the task.
			await taskCompletionSource.Task.ConfigureAwait(false);
			Unregister(key, handler);
			// The task has already completed, so Result does not block.
			return taskCompletionSource.Task.Result;
		}

		#endregion Key Generators

		/// <summary>
		/// Pairs a handler with the scheduler that was current when it was first registered.
		/// </summary>
		private sealed class HandlerInvoker
		{
			private readonly TaskScheduler _scheduler;
			private readonly IpcMessageHandler _handler;
			/// <summary>
			/// Number of live registrations of this handler across all keys.
			/// </summary>
			public int _references = 1;

			public HandlerInvoker(IpcMessageHandler handler)
			{
				if (SynchronizationContext.Current != null)
				{
					//	This will usually be running on the UI thread in our applications, but there are exceptions.
					//	For example, ipc messages are queued while performing a merge;	the merge operation
					//	puts up its own modal dialog with its own message loop and task scheduler
					_scheduler = TaskScheduler.FromCurrentSynchronizationContext();
				}
				else
				{
					// Outside any task, this is TaskScheduler.Default, the thread pool.
					_scheduler = TaskScheduler.Current;
				}
				_handler = handler;
			}

			public Task InvokeHandler(IpcMessage message)
			{
				// The task cannot be cancelled; an exception from the handler faults it.
				return Task.Factory.StartNew(
					() => { _handler(message); },
					CancellationToken.None,
					TaskCreationOptions.None,
					_scheduler);
			}
		}
	}
}
