using System;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// This interface is required for Key support
	/// </summary>
	public interface IOptionsItem
	{
		// For Key Support
		string ItemName { get; set; }

		/// <summary>
		/// The alternative name of the item, used alongside ItemName.
		/// </summary>
		string ItemAltName { get; set; }
		Uri ImagePath { get; set; }

		string GroupName { get; set; }
		bool Advanced { get; set; }
		/// <summary>
		/// Read-only; the implementation derives the character used for type-to-find.
		/// </summary>
		string TypeToCharacter { get; }
		/// <summary>
		/// A placeholder stands for a group heading, not a selectable option.
		/// </summary>
		bool IsGroupPlaceholder { get; set; }
		bool Current { get; set; }
		bool Suggested { get; set; }
		bool Chosen { get; set; }
		IKeyboardActivatedFocusMonitor KeyboardActivatedFocusMonitor { get; set; }
	}
}
