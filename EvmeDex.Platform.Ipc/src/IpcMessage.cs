/*
 * Carries a message's type, sender and untyped payload; Clone makes a shallow copy.
 */
namespace EvmeDex.Platform.Ipc
{
	public class IpcMessage
	{
		public IpcMessageType Type { get; set; }
		public IpcProcess Sender { get; set; }
		public object Payload { get; set; }

		public IpcMessage Clone()
		{
			return (IpcMessage)MemberwiseClone();
		}
	}
}
