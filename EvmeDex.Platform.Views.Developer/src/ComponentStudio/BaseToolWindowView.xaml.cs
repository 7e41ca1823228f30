/*
 * Picks the inner view of a tool window from the type of its DataContext. Each time the
 * DataContext changes, the named container gets a new find-results, component-errors or components
 * view. A null DataContext, or any other type, leaves the current content in place.
 */
using EvmeDex.Platform.Views.Developer.Common;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for BaseToolWindowView.xaml
	/// </summary>
	public partial class BaseToolWindowView : UserControl
	{
		public BaseToolWindowView()
		{
			// Hooked before InitializeComponent, so a DataContext set while the XAML loads also
			// picks the inner view.
			DataContextChanged += BaseToolWindowView_DataContextChanged;
			InitializeComponent();
		}

		private void BaseToolWindowView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if(DataContext != null)
			{
				if (DataContext is FindResultsViewModel)
				{
					container.Content = new FindResultsView();
				}
				else if (DataContext is ComponentErrorsViewModel)
				{
					container.Content = new ComponentErrorsView();
				}
				else if (DataContext is ComponentsViewModel)
				{
					container.Content = new ComponentsView();
				}
			}
		}
	}
}
