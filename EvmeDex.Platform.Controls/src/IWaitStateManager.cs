namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// Providing a method to Wait for the idle state allows us to create traditinoally reactive UI
	/// Elements that we need to wait until after they finish processing before continuing with
	/// a method that uses inputs from that control.
	/// </summary>
	public interface IWaitStateManager
	{
		/// <summary>
		/// Returns once the implementer is idle, so a caller can then read that control's inputs.
		/// </summary>
		void WaitForIdleState();
	}
}
