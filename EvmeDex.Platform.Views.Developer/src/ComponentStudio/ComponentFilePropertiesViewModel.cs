/*
 * Dialog view model for a component file's limits. Stack depth and repeat count read and write the
 * request context. Without a context, they read 0 and drop writes.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class ComponentFilePropertiesViewModel : DialogViewModelBase<ComponentFilePropertiesInteractionRequest>
	{
		public int MaximumStackDepth
		{
			get => Context?.MaximumStackDepth ?? 0;
			set { if(Context != null) Context.MaximumStackDepth = value; }
		}
		public int MaximumRepeatCount
		{
			get => Context?.MaximumRepeatCount ?? 0;
			set { if (Context != null) Context.MaximumRepeatCount = value; }
		}

		public bool IsEnabled => Context?.IsEnabled ?? false;

		/// <summary>
		/// The base call sets Context, so notices for all three properties follow it and bindings
		/// re-read the new context's values.
		/// </summary>
		public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);
			RaisePropertyChanged(nameof(MaximumRepeatCount));
			RaisePropertyChanged(nameof(MaximumStackDepth));
			RaisePropertyChanged(nameof(IsEnabled));
		}
	}

	public class ComponentFilePropertiesInteractionRequest : EvmeDex.Platform.Views.Common.RequestContextBase
	{
		public ComponentFilePropertiesInteractionRequest(string title)
		{
			Title = title;
		}
		public override string Title { get; }
		public int MaximumStackDepth { get; set; }
		public int MaximumRepeatCount { get; set; }
		public bool IsEnabled { get; set; }
	}
}
