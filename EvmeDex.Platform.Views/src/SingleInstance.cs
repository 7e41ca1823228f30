using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Views
{
	/// <summary>
	/// Keeps one instance of an application per user: the first instance owns a named mutex and listens on a named
	/// pipe; a later instance finds the mutex taken, sends its command line to the first through the pipe, and exits.
	/// The first instance hands each received command line to the running application's
	/// <see cref="ISingleInstanceApp.SignalExternalCommandLineArgs"/> (called on the listener thread).
	/// </summary>
	public static class SingleInstance<TApp> where TApp : class, ISingleInstanceApp
	{
		private const int ConnectTimeoutMs = 5000;

		private static Mutex s_mutex;
		private static string s_pipeName;
		private static Thread s_listener;
		private static volatile bool s_stopping;

		/// <summary>
		/// True when this process is now the (only) instance of <paramref name="uniqueName"/> for the current user;
		/// false when another instance owns it, after this process's command line has been handed to that instance.
		/// </summary>
		public static bool InitializeAsFirstInstance(string uniqueName)
		{
			string name = uniqueName + "_" + Environment.UserDomainName + "_" + Environment.UserName;
			string pipeName = name.Replace('\\', '_').Replace('/', '_').Replace(':', '_');

			bool createdNew;
			var mutex = new Mutex(true, name, out createdNew);
			if (!createdNew)
			{
				mutex.Dispose();
				SignalFirstInstance(pipeName, Environment.GetCommandLineArgs());
				return false;
			}

			s_mutex = mutex;
			s_pipeName = pipeName;
			s_stopping = false;
			s_listener = new Thread(Listen) { IsBackground = true, Name = "SingleInstance listener" };
			s_listener.Start();
			return true;
		}

		/// <summary>
		/// Gives up ownership: stops listening and releases the mutex, so a later instance becomes the first.
		/// </summary>
		public static void Cleanup()
		{
			if (s_mutex == null)
				return;

			s_stopping = true;
			// Wakes the listener, which waits for a connection.
			SignalFirstInstance(s_pipeName, null);
			s_listener?.Join(ConnectTimeoutMs);
			s_listener = null;

			s_mutex.ReleaseMutex();
			s_mutex.Dispose();
			s_mutex = null;
		}

		private static void SignalFirstInstance(string pipeName, IList<string> args)
		{
			try
			{
				using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
				{
					client.Connect(ConnectTimeoutMs);
					using (var writer = new BinaryWriter(client))
					{
						writer.Write(args?.Count ?? -1);
						if (args != null)
						{
							foreach (string arg in args)
								writer.Write(arg ?? string.Empty);
						}
						writer.Flush();
					}
				}
			}
			catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is UnauthorizedAccessException)
			{
				Logger.Log.Exception(ex);
			}
		}

		private static void Listen()
		{
			while (!s_stopping)
			{
				try
				{
					using (var server = new NamedPipeServerStream(s_pipeName, PipeDirection.In, 1))
					{
						server.WaitForConnection();
						var reader = new BinaryReader(server);
						int count = reader.ReadInt32();
						if (count < 0 || s_stopping)
							continue;
						var args = new List<string>(count);
						for (int i = 0; i < count; i++)
							args.Add(reader.ReadString());
						Deliver(args);
					}
				}
				catch (Exception ex)
				{
					Logger.Log.Exception(ex);
				}
			}
		}

		private static void Deliver(IList<string> args)
		{
			(Application.Current as TApp)?.SignalExternalCommandLineArgs(args);
		}
	}
}
