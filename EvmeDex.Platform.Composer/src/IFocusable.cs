namespace EvmeDex.Platform.Composer
{
	/// <summary>
	/// An editor that can take the keyboard focus when its window asks it to.
	/// </summary>
	public interface IFocusable
	{
		void SetFocus();
	}
}
