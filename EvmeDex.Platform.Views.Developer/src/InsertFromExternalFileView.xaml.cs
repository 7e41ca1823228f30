/*
 * Shows an insert-external-content view picked by option type: Template gets an InsertFieldView
 * and Image gets an InsertImageFieldView.
 */
using System.Windows;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for InsertFromExternalFileView.xaml
	/// </summary>
	public partial class InsertFromExternalFileView : InsertFromExternalFileUserControl
	{
		public InsertFromExternalFileView()
		{
			InitializeComponent();
			// InsertFileContent is set up by InitializeComponent, so this call has to come after
			// it.
			Initialize(InsertFileContent);
		}

		protected override FrameworkElement CreateViewFromOptionType(InsertExternalContentOptionType option)
		{
			switch (option)
			{
				case InsertExternalContentOptionType.Template:
					return new InsertFieldView();

				case InsertExternalContentOptionType.Image:
					return new InsertImageFieldView();

				// Any other option gives null, so no view is created for it.
				default:
					return null;
			}
		}
	}
}
