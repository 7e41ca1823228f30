/*
 * A shared base for view models that edit a link dialog element. The constructor and
 * InitializeAsync reject any other component type, and InitializeAsync rebuilds the Prompt editor
 * on the element's "Caption" property. Component property changes are passed on as notifications
 * for the view-model properties that depend on them. The Text and Image flags of LinkDisplayStyle
 * are only changed through ShowText and ShowImage. Those setters go through ToggleImageAndText,
 * which keeps at least one flag set and, for the Hyperlink display type, at most one.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using MvvmValidation;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public abstract class BaseLinkDialogElementViewModel : BaseImageDialogElementViewModel
	{
		public abstract String LinkTarget { get; set; }

		public BaseLinkDialogElementViewModel(
			Component component,
			IDialogService dialogService,
			IMergeTextService mergeTextService,
			IAdvancedMergeFieldService advancedMergeFieldService,
			IComponentManagementService componentManagementService,
			IEventAggregator eventAggregator,
			IComponentRepositoryContext context,
			IComponentTranslationService componentTranslationService,
			ITestBrowserService testBrowserService,
			ISchedulerProvider schedulerProvider,
			Boolean isModal
		) : base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
		{
			// The base constructor has already run by this point, so this check stops only the
			// derived construction and not the base setup.
			if (!(component is EvmeDex.Platform.Components.DialogElements.LinkDialogElement))
			{
				throw new ArgumentOutOfRangeException("component");
			}
		}

		public async override Task InitializeAsync(Component component)
		{
			await base.InitializeAsync(component);

			// The component passed here can differ from the one given to the constructor, so its
			// type is checked again after base initialization.
			if (!(component is EvmeDex.Platform.Components.DialogElements.LinkDialogElement))
			{
				throw new ArgumentOutOfRangeException("component");
			}

			// A repeated call replaces Prompt, so the previous instance is disposed before the new
			// one is created.
			if (Prompt != null)
			{
				Prompt.Dispose();
			}

			Prompt = new TemplatableTextPropertyViewModel(_schedulerProvider, _dialogService, PropertyTemplateModel, Component, "Caption", _eventAggregator, null);
		}

		protected override MvvmValidation.RuleResult ValidateImageFilePath()
		{
			// A text-only link needs no image, so any image path counts as valid while ShowImage
			// is false.
			if (!ShowImage)
			{
				return RuleResult.Valid();
			}

			return base.ValidateImageFilePath();
		}

		public override FocusedProperty SetFocusedProperty(String propertyName, Object focusData, ExpanderTag tag)
		{
			// Focus requests for these display properties always open the display tab, whatever
			// tag the caller passed.
			if (propertyName == "Caption" || propertyName == "LinkDisplayStyle" || propertyName == "LinkDisplayType" || propertyName == "ButtonWidth" || propertyName == "ButtonHeight")
			{
				tag = ExpanderTag.DisplayTab;
			}

			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Caption":
					RaisePropertyChanged("Prompt");
					break;

				// ShowText and ShowImage both read this flags value, so both are notified.
				case "LinkDisplayStyle":
					RaisePropertyChanged("ShowText");
					RaisePropertyChanged("ShowImage");
					break;

				case "LinkDisplayType":
					RaisePropertyChanged("LinkDisplayType");
					break;

				case "ButtonWidth":
					RaisePropertyChanged("ButtonWidth");
					break;

				case "ButtonHeight":
					RaisePropertyChanged("ButtonHeight");
					break;

				default:
					break;
			}

			// The base handler still runs for every property, including those handled above.
			base.component_PropertyChanged(sender, e);
		}


		/// <summary>
		/// Null when Component is not a link element, so the property getters fall back to defaults
		/// and the setters do nothing.
		/// </summary>
		LinkDialogElement LinkElement
		{
			get { return Component as LinkDialogElement; }
		}

		public override String ImageFilePath
		{
			get
			{
				return LinkElement?.ImageFile;
			}
			set
			{
				// Null is stored as an empty string, so assigning null when ImageFile is already
				// empty changes nothing.
				String newValue = value ?? String.Empty;

				if (LinkElement != null && LinkElement.ImageFile != newValue)
				{
					LinkElement.ImageFile = newValue;
					ImageFileValidator.Validate(() => ImageFilePath);

					RaisePropertyChanged("ImageFilePath");
				}
			}
		}

		public Boolean ShowText
		{
			get
			{
				// A single flag test: with Text|Image set, both ShowText and ShowImage return
				// true.
				return (LinkDisplayStyle & LinkDisplayStyle.Text) == LinkDisplayStyle.Text;
			}
			set
			{
				ToggleImageAndText(LinkDisplayStyle.Text, value);
			}
		}

		public Boolean ShowImage
		{
			get
			{
				return (LinkDisplayStyle & LinkDisplayStyle.Image) == LinkDisplayStyle.Image;
			}
			set
			{
				ToggleImageAndText(LinkDisplayStyle.Image, value);
			}
		}

		public LinkDisplayType LinkDisplayType
		{
			get
			{
				return LinkElement?.LinkDisplayType ?? LinkDisplayType.Hyperlink;
			}
			set
			{
				if (LinkElement != null && LinkElement.LinkDisplayType != value)
				{
					// The type change and any image flag it clears form one undo step.
					using (this.Context.Repository.UndoGroup())
					{
						LinkElement.LinkDisplayType = value;

						// If both flags are set, switching type clears Image and keeps Text,
						// through the same rules as the checkbox.
						if (this.ShowText && this.ShowImage)
						{
							this.ShowImage = false;
						}
					}

					RaisePropertyChanged("LinkDisplayType");
				}
			}
		}

		public LinkDisplayStyle LinkDisplayStyle
		{
			get
			{
				return LinkElement?.LinkDisplayStyle ?? LinkDisplayStyle.Text;
			}
			// Only ToggleImageAndText writes this, so the text/image rules always apply.
			private set
			{
				if (LinkElement != null && LinkElement.LinkDisplayStyle != value)
				{
					LinkElement.LinkDisplayStyle = value;
					RaisePropertyChanged("LinkDisplayStyle");
				}
			}
		}

		public Int32 ButtonWidth
		{
			get
			{
				return LinkElement?.ButtonWidth ?? 0;
			}
			set
			{
				if (LinkElement != null && LinkElement.ButtonWidth != value)
				{
					LinkElement.ButtonWidth = value;
					RaisePropertyChanged("ButtonWidth");
				}
			}
		}

		public Int32 ButtonHeight
		{
			get
			{
				return LinkElement?.ButtonHeight ?? 0;
			}
			set
			{
				if (LinkElement != null && LinkElement.ButtonHeight != value)
				{
					LinkElement.ButtonHeight = value;
					RaisePropertyChanged("ButtonHeight");
				}
			}
		}

		protected override String GetVMPropertyFromComponentProperty(String propertyName)
		{
			switch (propertyName)
			{
				case "Caption":
					return "Prompt";  // some properties of a component may be represented by other ViewModel properties
				default:
					return base.GetVMPropertyFromComponentProperty(propertyName);
			}
		}

		/// <summary>
		/// Works out the wanted flags from the current ones, applies the rules, and writes only the
		/// flags that change. For example, with type Hyperlink and Text only, enabling Image gives
		/// showImage true and showText false, so the style becomes Image alone.
		/// </summary>
		private void ToggleImageAndText(LinkDisplayStyle style, Boolean enabled)
		{
			Boolean showText = this.ShowText;
			Boolean showImage = this.ShowImage;

			switch (style)
			{
				case LinkDisplayStyle.Text:
					showText = enabled;

					

					// Clearing the last visible part turns Text back on. Unchecking Text while
					// Image is off therefore leaves Text set.
					if (!showText && !showImage)
					{
						showText = true;

					}
					else if (showText && LinkElement.LinkDisplayType == LinkDisplayType.Hyperlink)
					{
						//This will clear the Image checkbox if the text is checked and display type is Inline
						showImage = false;
					}

					break;

				case LinkDisplayStyle.Image:
					showImage = enabled;

					

					// Unchecking Image while Text is off also falls back to Text.
					if (!showImage && !showText)
					{
						showText = true;

					}
					else if (showImage && LinkElement.LinkDisplayType == LinkDisplayType.Hyperlink)
					{
						//This will clear the Text checkbox if the image is selected and display type is Inline
						showText = false;
					}

					break;
			}
			// Both flag writes go into one undo group, so undo restores the earlier combination in
			// a single step.
			using (this.Context.Repository.UndoGroup())
			{

				if (this.ShowText != showText)
				{
					if (showText)
					{
						this.LinkDisplayStyle |= LinkDisplayStyle.Text;
					}
					else
					{
						this.LinkDisplayStyle &= ~LinkDisplayStyle.Text;
					}

					RaisePropertyChanged("ShowText");

				}

				if (this.ShowImage != showImage)
				{
					if (showImage)
					{
						this.LinkDisplayStyle |= LinkDisplayStyle.Image;
					}
					else
					{
						this.LinkDisplayStyle &= ~LinkDisplayStyle.Image;
					}
					// ValidateImageFilePath depends on ShowImage, so the path is checked again
					// whenever the Image flag changes.
					ImageFileValidator.Validate(() => ImageFilePath);
					RaisePropertyChanged("ShowImage");
				}
			}
		}
	}
}
