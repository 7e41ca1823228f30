/*
 * Code-behind for a view that remembers the split between its content and side-bar grid columns
 * under one shared settings key. It restores saved widths during construction and saves them
 * whenever the side bar resizes.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prism.Events;

using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Answers;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
	/// <summary>
	/// Interaction logic for SelectedComponentsView.xaml
	///
	/// </summary>
	public partial class SelectedComponentsView : UserControl {
		public SelectedComponentsView() {
			InitializeComponent();

			RestoreColumnWidths();
		}

		private void RestoreColumnWidths() {
			// The saved widths are applied only when a saved pair is found; otherwise the widths
			// set in the markup stay.
			if (GridSizingUtilities.GetColumnStarWidths("Component Property Grid Width", out GridLength contentWidth, out GridLength sideWidth)) {
				contentColumn.Width = contentWidth;
				sideBarColumn.Width = sideWidth;
			}
		}

		private void SideBar_SizeChanged(object sender, SizeChangedEventArgs e) {
			GridSizingUtilities.SaveColumnStarWidths("Component Property Grid Width", contentColumn.Width, sideBarColumn.Width);
		}
	}
}
