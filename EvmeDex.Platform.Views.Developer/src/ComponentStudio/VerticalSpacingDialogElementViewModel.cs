/*
 * Adapts a vertical spacing component for editing, exposing its integer spacing in hundredths as a
 * decimal Spacing property. Setting Spacing writes the component and, while the suggested name is
 * in use, renames the element inside one undo group. Changes made on the component come back
 * through component_PropertyChanged and are re-raised as Spacing. Focus on Spacing is sent to the
 * display tab.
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

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// View model for vertical spacing, stored as hundredths and shown as a decimal.
	/// </summary>
	public class VerticalSpacingDialogElementViewModel : BaseComponentViewModel
	{
		/// <summary>
		/// Internal, so only code in this assembly can create it.
		/// </summary>
		internal VerticalSpacingDialogElementViewModel(Component component,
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
			// VerticalSpacer casts Component to this type, so a wrong component is refused here.
			if (!(component is VerticalSpacingDialogElement))
			{
				throw new ArgumentOutOfRangeException(nameof(component));
			}
		}

		protected override string GetVMPropertyFromComponentProperty(string propertyName)
		{
			switch (propertyName)
			{
				// The component and view model properties share a name but differ in units:
				// hundredths against decimal.
				case nameof(VerticalSpacingDialogElement.Spacing):
					return nameof(Spacing);
				default:
					return base.GetVMPropertyFromComponentProperty(propertyName);
			}
		}

		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			if (propertyName == nameof(Spacing))
			{
				tag = ExpanderTag.DisplayTab;
			}

			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(VerticalSpacingDialogElement.Spacing):
					RaisePropertyChanged(nameof(Spacing));
					break;
			}

			// Runs after the switch for every property, so the base class still handles the rest.
			base.component_PropertyChanged(sender, e);
		}


		private VerticalSpacingDialogElement VerticalSpacer => (VerticalSpacingDialogElement)Component;

		/// <summary>
		/// The name uses the stored hundredths, so a spacing of 1.25 gives a suffix of 125.
		/// </summary>
		public override string SuggestedName => SanitizeName($"{ViewsResources.VerticalSpacingDialogElement}_{(int)(Spacing * 100m)}");

		public new decimal Spacing
		{
			// A stored 125 reads as 1.25.
			get { return ((decimal)VerticalSpacer.Spacing) / 100m; }
			// A value whose hundredths exceed int range makes the conversion below throw
			// OverflowException before anything changes.
			set
			{
				// Truncated toward zero: 0.129 is stored as 12, so a value that only differs below
				// a hundredth makes no change.
				var nv = (int)(value * 100m);
				if (VerticalSpacer.Spacing != nv)
				{
					// Spacing change and rename undo as one step.
					using (Context.Repository.UndoGroup())
					{
						VerticalSpacer.Spacing = nv;
						if (CanRenameInPlace && _useSuggestedName)
						{
							// Must follow the write above, since SuggestedName reads Spacing back
							// and its suffix should show the new value.
							Name = SuggestedName;
						}
					}

					// Raised after the undo group closes, once both spacing and name are set.
					RaisePropertyChanged((nameof(Spacing)));
				}
			}
		}
	}
}
