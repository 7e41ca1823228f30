using System;
using ActiproSoftware.Windows.Controls.Docking;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Represents a component studio window, most commonly a DockingWindow but could also be a MDIDocumentDockWindow.
	/// </summary>
	public interface IComponentStudioDockingWindow
	{
		#region Properties

		/// <summary>
		/// Determines if the component is considered read only in Component Studio.
		/// </summary>
		bool IsReadOnly { get; }

		/// <summary>
		/// Gets or sets the tab kind (float, dock).
		/// </summary>
		TabLayoutKind TabKind { get; set; }

		/// <summary>
		/// Gets or sets the IsActive property, which tells us whether or not the window is active.
		/// </summary>
		bool IsActive { get; set; }

		/// <summary>
		/// Gets or sets the IsOpen property, which tells us whether or not the window is open.
		/// </summary>
		bool IsOpen { get; set; }

		/// <summary>
		/// Gets or sets the IsSelected property, which tells us whether or not the window is selected.
		/// </summary>
		bool IsSelected { get; set; }

		/// <summary>
		/// Title for the tab.
		/// </summary>
		string TabTitle { get; }

		/// <summary>
		/// URI path for the icon prefixing the tab.
		/// </summary>
		Uri TabImage { get; }
		#endregion Properties
	}
}
