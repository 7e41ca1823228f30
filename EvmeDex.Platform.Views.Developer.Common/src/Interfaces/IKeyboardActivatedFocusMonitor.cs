using System;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// The IKeyboardActivatedFocusMonitor interface is an interface for tracking
	/// whether keyboard-activated focus is listed on a ListBox control within the
	/// GalleryView control.
	/// </summary>
	/// <remarks>GalleryView uses a ListBox to handle the display and selection of its
	/// collection items. ListBox can receive mouse-activated drag-and-drop focus
	/// which can be indicated by highlighting the border of a grid cell, for example.
	/// However, keyboard-activated focus should highlight only the control's
	/// collection item, not the ListBox grid cell. If the GalleryView control had both
	/// types of focus, then ListBox would apply its highlighting whenever the first
	/// keyboard press is made. Then the control would confuse the user by highlighting
	/// the collection item and the ListBox grid cell and the behavior wrong anyway.
	/// Therefore, to achieve the correct behavior, the ListItemControl object of each
	/// collection item provides contextual monitoring, which this interface represents,
	/// to enable this behavior.</remarks>
	public interface IKeyboardActivatedFocusMonitor
	{
		/// <summary>
		/// True only while focus came from the keyboard, so the item, not the list cell, is
		/// highlighted.
		/// </summary>
		bool HasKeyboardActivatedFocus { get; }
		/// <summary>
		/// Lets the item update its highlight when the focus source changes.
		/// </summary>
		event EventHandler<HasKeyboardActivatedFocusChangedEventArgs> HasKeyboardActivatedFocusChanged;
	}
}
