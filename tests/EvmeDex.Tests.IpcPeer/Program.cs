using System;
using System.Linq;
using EvmeDex.Platform.Ipc;

namespace EvmeDex.Tests.IpcPeer
{
	/// <summary>
	/// Started by the IPC tests under a program's name (e.g. as "Author"): it listens like the
	/// programs do and answers every message by posting it back to its sender; the message type
	/// named by /exiton= ends the process instead. It runs until its standard input closes.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			var exitOn = args.Where(a => a.StartsWith("/exiton=")).Select(a => a.Substring("/exiton=".Length)).FirstOrDefault();
			IpcListener.Start();
			foreach (IpcMessageType type in Enum.GetValues(typeof(IpcMessageType)))
			{
				if (type == IpcMessageType.Listening)
					continue;
				IpcListener.Register(type, message =>
				{
					if (message.Type.ToString() == exitOn)
						Environment.Exit(3);
					message.Sender.PostAsync(message.Type, message.Payload).Wait();
				});
			}
			Console.In.ReadLine();
			return 0;
		}
	}
}
