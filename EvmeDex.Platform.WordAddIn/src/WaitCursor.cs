using System;
using System.Windows.Input;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Shows the wait cursor over the add-in's WPF views until disposed, then puts back the cursor that was set before.
	/// </summary>
	internal sealed class WaitCursor : IDisposable
	{
		readonly Cursor _previous;

		public WaitCursor()
		{
			_previous = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;
		}

		public void Dispose()
		{
			Mouse.OverrideCursor = _previous;
		}
	}
}
