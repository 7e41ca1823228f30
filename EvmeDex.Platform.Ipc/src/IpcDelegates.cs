using System.Threading.Tasks;

namespace EvmeDex.Platform.Ipc
{
	/// <summary>A handler registered with IpcListener for one message type.</summary>
	public delegate void IpcMessageHandler(IpcMessage message);

	/// <summary>Runs a handler on the scheduler it was registered from (IpcListener.HandlerInvoker).</summary>
	public delegate Task IpcHandlerInvoker(IpcMessage message);
}
