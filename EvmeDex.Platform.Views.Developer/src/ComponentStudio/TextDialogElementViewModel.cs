/*
 * Editor view model for a text dialog element: it wraps a TextDialogElement and exposes its text
 * through a templatable Prompt editor and its DisplayTextIn setting. Prompt exists only after
 * InitializeAsync has run. Edits made through Prompt are written back to the component inside one
 * undo group, with an optional rename to the suggested name. Changes raised by the component are
 * passed on under the view-model property names the UI binds to.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common.LocalResources;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class TextDialogElementViewModel : BaseComponentViewModel
	{
		public TextDialogElementViewModel(Component component,
												 IDialogService dialogService,
												 IMergeTextService mergeTextService,
												 IAdvancedMergeFieldService advancedMergeFieldService,
												 IComponentManagementService componentManagementService,
												 IEventAggregator eventAggregator,
												 IComponentRepositoryContext context,
												 IComponentTranslationService componentTranslationService,
												 ITestBrowserService testBrowserService,
												 ISchedulerProvider schedulerProvider,
												 bool isModal) :
			base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
		{
			// TextElement casts Component without a check, so any other component type is rejected
			// here.
			if (!(component is TextDialogElement))
			{
				throw new ArgumentOutOfRangeException(nameof(component));
			}
		}

		public override async Task InitializeAsync(Component component)
		{
			// The component given at initialization is checked again, because it can differ from
			// the one passed to the constructor.
			if (!(component is TextDialogElement))
			{
				throw new ArgumentOutOfRangeException(nameof(component));
			}

			await base.InitializeAsync(component);

			// Re-initialization replaces Prompt, so the previous editor is disposed first.
			Prompt?.Dispose();
			Prompt = new TemplatableTextPropertyViewModel(_schedulerProvider, _dialogService, PropertyTemplateModel, Component,
											   nameof(TextElement.Text), _eventAggregator, (text) =>
											   {
												   // Null text from the editor is stored as empty.
												   // Unchanged text is skipped, so no empty undo step
												   // or rename happens.
												   var nv = text ?? string.Empty;
												   if (TextElement.Text != nv)
												   {
													   // The text change and the optional rename share one
													   // undo group, so a single undo reverts both.
													   using (Context.Repository.UndoGroup())
													   {
														   TextElement.Text = nv;
														   if (CanRenameInPlace && _useSuggestedName)
														   {
															   Name = SuggestedName;
														   }
													   }
												   }
											   });
		}


		protected override string GetVMPropertyFromComponentProperty(string propertyName)
		{
			switch (propertyName)
			{
				// Component Text changes are reported under Prompt, the view-model property that
				// edits the text.
				case nameof(TextElement.Text): return nameof(Prompt);
				default: return base.GetVMPropertyFromComponentProperty(propertyName);
			}
		}

		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			if (propertyName == nameof(TextDialogElement.Text) ||
				propertyName == nameof(DisplayTextIn))
			{
				// Focusing either the text or its display setting opens the Display tab,
				// overriding the tag the caller passed.
				tag = ExpanderTag.DisplayTab;
			}

			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(TextDialogElement.Text):
					RaisePropertyChanged(nameof(Prompt));
					break;

				case nameof(TextDialogElement.DisplayTextIn):
					RaisePropertyChanged(nameof(DisplayTextIn));
					break;
			}

			// The base handler still runs for every property, including the two handled above.
			base.component_PropertyChanged(sender, e);
		}

		private TextDialogElement TextElement => (TextDialogElement)Component;

		/// <summary>
		/// The resource prefix, an underscore and the current text are joined and sanitized; text
		/// "Hello" gives prefix_Hello before sanitizing.
		/// </summary>
		public override string SuggestedName => SanitizeName($"{ViewsResources.TextDialogElement}_{TextElement.Text}");

		public DisplayTextIn DisplayTextIn
		{
			get { return TextElement.DisplayTextIn; }
			set
			{
				// Equal values are skipped, so no change notification is raised.
				if (TextElement.DisplayTextIn != value)
				{
					TextElement.DisplayTextIn = value;
					RaisePropertyChanged(nameof(DisplayTextIn));
				}
			}
		}
	}
}
