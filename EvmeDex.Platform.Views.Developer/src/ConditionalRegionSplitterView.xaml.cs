/*
 * Code-behind for the branch view: after the XAML is loaded, it hands RegionContent to the base
 * Initialize. It creates a new ElseIf, Else or EndIf editor view for the matching option and
 * returns null for any other value.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for ConditionalRegionSplitterView.xaml
	/// </summary>
	public abstract class ConditionalRegionSplitterUserControl : FieldEditorBranchView<IfFieldTypes>
	{
		protected ConditionalRegionSplitterUserControl() { }
	}

	public partial class ConditionalRegionSplitterView : ConditionalRegionSplitterUserControl
	{
		public ConditionalRegionSplitterView()
		{
			InitializeComponent();

			// RegionContent is assigned by InitializeComponent, so that call has to come first.
			Initialize(RegionContent);
		}

		protected override FrameworkElement CreateViewFromOptionType( IfFieldTypes option)
		{
			switch( option)
			{
				case IfFieldTypes.ElseIf:
					return new ElseIfFieldEditorView();

				case IfFieldTypes.Else:
					return new ElseFieldEditorView();

				case IfFieldTypes.EndIf:
					return new EndIfFieldEditorView();

				default:
					return null;
			}
		}
	}
}
