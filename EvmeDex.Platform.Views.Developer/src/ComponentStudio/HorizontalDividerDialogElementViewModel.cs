/*
 * Adapts a horizontal divider component for editing. The constructor rejects any other component
 * type and builds a command that sets justification. InitializeAsync builds a caption prompt whose
 * callback writes the caption. FontSize and Justification read and write the component directly.
 * Changes made on the component itself come back through component_PropertyChanged and are
 * re-raised under the view model's property names. Focus requests for caption, justification or
 * font size are sent to the display tab.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common.LocalResources;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// View model for a horizontal divider, with caption, justification and a font size shown in
	/// points.
	/// </summary>
	public class HorizontalDividerDialogElementViewModel : BaseComponentViewModel
	{
		public HorizontalDividerDialogElementViewModel(Component component,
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
			// The HorizontalDivider cast below assumes this type, so a wrong component is refused
			// at construction rather than at first access.
			if (!(component is HorizontalDividerDialogElement))
			{
				throw new ArgumentOutOfRangeException(nameof(component));
			}

			// A null argument from the view falls back to left justification.
			JustificationCommand = new DelegateCommand<Justification?>(j =>
			{
				Justification = j.HasValue ? j.Value : Justification.Left;
			});
		}

		public override async Task InitializeAsync(Component component)
		{
			// Awaited before the prompt is built, since the prompt is given Component and
			// PropertyTemplateModel as they stand after base initialisation.
			await base.InitializeAsync(component);

			// Dispose any earlier prompt before replacing it, as InitializeAsync may run again for
			// a new component.
			Prompt?.Dispose();
			Prompt = new TemplatableTextPropertyViewModel(_schedulerProvider, _dialogService, PropertyTemplateModel, Component,
											   nameof(HorizontalDivider.Caption), _eventAggregator, (caption) =>
											   {
												   // A null caption is stored as empty. A caption equal
												   // to the stored one opens no undo group and changes
												   // nothing.
												   var nv = caption ?? string.Empty;
												   if (HorizontalDivider.Caption != nv)
												   {
													   // Caption change and rename undo together as one
													   // step.
													   using (Context.Repository.UndoGroup())
													   {
														   HorizontalDivider.Caption = nv;
														   // With caption "Totals", SuggestedName gives the
														   // sanitised form of the divider resource text, an
														   // underscore and "Totals".
														   if (CanRenameInPlace && _useSuggestedName)
														   {
															   Name = SuggestedName;
														   }
													   }
												   }
											   });
		}

		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			// Caption is matched by the component's property name, justification and font size by
			// this class's. Any other property keeps the tag it was given.
			if (propertyName == nameof(HorizontalDividerDialogElement.Caption) ||
				propertyName == nameof(Justification) ||
				propertyName == nameof(FontSize))
			{
				tag = ExpanderTag.DisplayTab;
			}

			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(HorizontalDividerDialogElement.Justification):
					RaisePropertyChanged(nameof(Justification));
					break;

				case nameof(HorizontalDividerDialogElement.FontSize):
					RaisePropertyChanged(nameof(FontSize));
					break;
			}

			// Runs for every property after the switch, so the base class still sees changes such
			// as the caption that the switch does not handle.
			base.component_PropertyChanged(sender, e);
		}

		protected override string GetVMPropertyFromComponentProperty(string propertyName)
		{
			switch (propertyName)
			{
				// Caption maps to Prompt because the caption is edited through the prompt rather
				// than through a property of its own.
				case nameof(HorizontalDividerDialogElement.Caption): return nameof(Prompt);
				case nameof(HorizontalDividerDialogElement.Justification): return nameof(Justification);
				default: return base.GetVMPropertyFromComponentProperty(propertyName);
			}
		}

		private HorizontalDividerDialogElement HorizontalDivider => (HorizontalDividerDialogElement)Component;

		public DelegateCommand<Justification?> JustificationCommand { get; private set; }

		/// <summary>
		/// Read by the caption callback after the new caption is written, so the rename uses the
		/// new text.
		/// </summary>
		public override string SuggestedName => SanitizeName($"{ViewsResources.HorizontalDividerDialogElement}_{HorizontalDivider.Caption}");

		/// <summary>
		/// Stored as hundredths; 10.5 is kept as 1050. Extra decimals are cut, not rounded, so
		/// 10.559 becomes 1055.
		/// </summary>
		public new decimal FontSize
		{
			// A stored 1050 reads as 10.5; decimal division keeps the fraction exact.
			get { return ((decimal)HorizontalDivider.FontSize) / 100m; }
			set
			{
				// A value whose hundredths exceed int range makes this cast throw
				// OverflowException. Negative input truncates toward zero too, so -1.239 becomes
				// -123.
				var nv = (int)(value * 100m);
				// Compared in stored units, so setting 10.501 after 10.5 is no change and raises
				// nothing.
				if (HorizontalDivider.FontSize != nv)
				{
					// This write opens no undo group and does not rename.
					HorizontalDivider.FontSize = nv;
					RaisePropertyChanged((nameof(FontSize)));
				}
			}
		}

		public Justification Justification
		{
			get { return HorizontalDivider.Justification; }
			set
			{
				if (HorizontalDivider.Justification != value)
				{
					HorizontalDivider.Justification = value;
					RaisePropertyChanged(nameof(Justification));
				}
			}
		}
	}
}
