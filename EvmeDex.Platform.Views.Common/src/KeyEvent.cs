using System.Windows.Input;
using EvmeDex.Platform.Views.Common.Interfaces;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// A WPF key event seen through <see cref="IKeyEvent"/>, so view models can handle keys without the routed event.
	/// </summary>
	public class KeyEvent : IKeyEvent
	{
		private readonly KeyEventArgs _args;

		public KeyEvent(KeyEventArgs args)
		{
			_args = args;
		}

		public Key Key => _args.Key;

		public ModifierKeys Modifiers => _args.KeyboardDevice.Modifiers;

		public bool Handled
		{
			get { return _args.Handled; }
			set { _args.Handled = value; }
		}
	}
}
