/*
 * Adapts an image dialog element for editing. The constructor rejects any other component type and
 * builds a justification command, and ImageFilePath and Justification read and write the component
 * directly. Setting the file path also revalidates it and, while the suggested name is in use,
 * renames the element, all inside one undo group. Component-side changes to justification are
 * re-raised for the view, and focus on justification goes to the display tab.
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

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// View model for an image dialog element with file path and justification.
	/// </summary>
	public class ImageDialogElementViewModel : BaseImageDialogElementViewModel
	{
		public ImageDialogElementViewModel(Component component,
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
			// ImageElement casts Component to this type, so any other type is refused at
			// construction.
			if (!(component is ImageDialogElement))
			{
				throw new ArgumentOutOfRangeException(nameof(component));
			}

			// A null argument from the view falls back to left justification.
			JustificationCommand = new DelegateCommand<Justification?>(j =>
			{
				Justification = j.HasValue ? j.Value : Justification.Left;
			});
		}

		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			// Only justification is redirected; the file path and other properties keep the tag
			// passed in.
			if (propertyName == nameof(Justification))
			{
				tag = ExpanderTag.DisplayTab;
			}

			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(ImageDialogElement.Justification):
					RaisePropertyChanged(nameof(Justification));
					break;
			}

			// Runs for every property, including the image file, which the switch above does not
			// handle.
			base.component_PropertyChanged(sender, e);
		}

		/// <summary>
		/// With a path of "logo.png" this is the sanitised form of the image resource text, an
		/// underscore and "logo.png".
		/// </summary>
		public override string SuggestedName => SanitizeName($"{ViewsResources.ImageDialogElement}_{ImageFilePath}");

		private ImageDialogElement ImageElement => (ImageDialogElement)Component;

		public override string ImageFilePath
		{
			get => ImageElement.ImageFile;
			set
			{
				// Null is stored as empty. An unchanged path returns without validation, rename or
				// notification.
				var nv = value ?? string.Empty;
				if (ImageElement.ImageFile != nv)
				{
					// File change, its validation and the rename undo as one step.
					using (Context.Repository.UndoGroup())
					{
						ImageElement.ImageFile = nv;
						// Validated after the component is updated, since the rule reads the path
						// back through the getter.
						ImageFileValidator.Validate(() => ImageFilePath);
						// The rename runs after the file is written, so SuggestedName reads the
						// new path.
						if (CanRenameInPlace && _useSuggestedName)
						{
							Name = SuggestedName;
						}
					}

					// Raised after the undo group closes, once file, validation and name are all
					// updated.
					RaisePropertyChanged(nameof(ImageFilePath));
				}
			}
		}

		public DelegateCommand<Justification?> JustificationCommand { get; private set; }

		public Justification Justification
		{
			get { return ImageElement.Justification; }
			set
			{
				if (ImageElement.Justification != value)
				{
					ImageElement.Justification = value;
					RaisePropertyChanged(nameof(Justification));
				}
			}
		}
	}
}
