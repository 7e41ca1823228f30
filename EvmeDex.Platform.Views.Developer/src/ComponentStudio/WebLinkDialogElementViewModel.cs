/*
 * Editor view model for a web link dialog element: it exposes the link URL as LinkTarget and
 * splits the element's window-open feature string into separate editable window options.
 * InitializeAsync, and each component change to WindowOpenFeatures, parses the string into
 * _windowOpenSpecs, then notifies and revalidates every option. Setting an option updates the
 * dictionary and rebuilds the whole feature string on the component. A ValidationHelper checks
 * sizes, positions and yes/no flags, and its messages are joined into InvalidWindowOptionsError
 * for display.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common.LocalResources;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using MvvmValidation;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class WebLinkDialogElementViewModel : BaseLinkDialogElementViewModel
	{
		/// <summary>
		/// Parsing lowercases option names, so lookups with these lowercase keys match names
		/// written in any case.
		/// </summary>
		private const string key_top = "top";
		private const string key_left = "left";
		private const string key_height = "height";
		private const string key_width = "width";
		private const string key_menubar = "menubar";
		private const string key_resizable = "resizable";
		private const string key_scrollbars = "scrollbars";
		private const string key_status = "status";
		private const string key_titlebarh = "titlebar";
		private const string key_toolbar = "toolbar";

		/// <summary>
		/// Maps option name to value, filled by DeserializeWindowOpenFeatures. It stays null until
		/// then, so the option properties cannot be read before InitializeAsync.
		/// </summary>
		private Dictionary<string, string> _windowOpenSpecs;
		private string _invalidWindowOptionsError;

		public WebLinkDialogElementViewModel(Component component,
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
			if (!(component is WebLinkDialogElement))
			{
				throw new ArgumentOutOfRangeException(nameof(component));
			}

			// Each rule is tied to one property, so Validate(() => X) reruns only that property's
			// rule. Height and width must be at least 100, top and left at least 0, and the four
			// bar options must be yes/no flags.
			WindowOpenOptionsValidator = new ValidationHelper();
			WindowOpenOptionsValidator.ResultChanged += WindowOpenOptionsValidator_ResultChanged;
			WindowOpenOptionsValidator.AddRule(() => WindowHeight, () => ValidateNumber(WindowHeight, 100, s_resourceAccessor.GetLocalizedString("WindowOption_Height")));
			WindowOpenOptionsValidator.AddRule(() => WindowWidth, () => ValidateNumber(WindowWidth, 100, s_resourceAccessor.GetLocalizedString("WindowOption_Width")));
			WindowOpenOptionsValidator.AddRule(() => WindowTop, () => ValidateNumber(WindowTop, 0, s_resourceAccessor.GetLocalizedString("WindowOption_Top")));
			WindowOpenOptionsValidator.AddRule(() => WindowLeft, () => ValidateNumber(WindowLeft, 0, s_resourceAccessor.GetLocalizedString("WindowOption_Left")));
			WindowOpenOptionsValidator.AddRule(() => WindowMenuBar, () => ValidateBoolean(WindowMenuBar, s_resourceAccessor.GetLocalizedString("WindowOption_MenuBar")));
			WindowOpenOptionsValidator.AddRule(() => WindowToolBar, () => ValidateBoolean(WindowToolBar, s_resourceAccessor.GetLocalizedString("WindowOption_ToolBar")));
			WindowOpenOptionsValidator.AddRule(() => WindowStatusBar, () => ValidateBoolean(WindowStatusBar, s_resourceAccessor.GetLocalizedString("WindowOption_StatusBar")));
			WindowOpenOptionsValidator.AddRule(() => WindowScrollBars, () => ValidateBoolean(WindowScrollBars, s_resourceAccessor.GetLocalizedString("WindowOption_ScrollBars")));
		}

		public override async Task InitializeAsync(Component component)
		{
			// Parsing reads the component's feature string, so it follows base initialization.
			await base.InitializeAsync(component);
			DeserializeWindowOpenFeatures();
		}

		protected override string GetVMPropertyFromComponentProperty(string propertyName)
		{
			// Url changes on the component are reported under LinkTarget.
			if (propertyName == nameof(WebLink.Url))
			{
				return nameof(LinkTarget);
			}
			else
			{
				return base.GetVMPropertyFromComponentProperty(propertyName);
			}
		}

		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			if (propertyName == nameof(WebLinkDialogElementViewModel.WindowOpenFeatures))
			{
				// Focusing the feature string opens the Window Options tab, overriding the tag the
				// caller passed.
				tag = ExpanderTag.WindowOptionsTab;
			}

			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		/// <summary>
		/// A blank value means the option is absent and is valid. Otherwise the value must parse as
		/// an int no smaller than minimum. With minimum 100, "80" fails as too small, "abc" fails
		/// as not a number, and "" passes.
		/// </summary>
		private static RuleResult ValidateNumber(string optionValue, int minimum, string optionName)
		{
			if (!string.IsNullOrWhiteSpace(optionValue))
			{
				if (int.TryParse(optionValue, out int number))
				{
					if (number < minimum)
					{
						return RuleResult.Invalid(string.Format(s_resourceAccessor.GetLocalizedString("WindowOption_NumberTooSmall"), optionName, minimum));
					}
				}
				else
				{
					return RuleResult.Invalid(string.Format(s_resourceAccessor.GetLocalizedString("WindowOption_NumberExpected"), optionName));
				}
			}

			return RuleResult.Valid();
		}

		private static RuleResult ValidateBoolean(string optionValue, string optionName)
		{
			// The value is valid if blank or, ignoring case and surrounding spaces, exactly yes,
			// no, 1 or 0; "Yes " passes and "true" fails.
			return string.IsNullOrWhiteSpace(optionValue) || Regex.IsMatch(optionValue.Trim(), @"^(yes|no|1|0)$", RegexOptions.IgnoreCase) ?
				RuleResult.Valid() :
				RuleResult.Invalid(string.Format(s_resourceAccessor.GetLocalizedString("WindowOption_Boolean"), optionName));
		}

		private void WindowOpenOptionsValidator_ResultChanged(object sender, ValidationResultChangedEventArgs e)
		{
			// Messages are joined one per line. A valid result gives empty text, which turns
			// HasInvalidWindowOptions false.
			InvalidWindowOptionsError = WindowOpenOptionsValidator.GetResult().IsValid ? string.Empty :
				string.Join("\r\n", WindowOpenOptionsValidator.GetResult().ErrorList);
		}

		/// <summary>
		/// Parses comma-separated name=value pairs. Pieces without "=" are dropped, names and
		/// values are trimmed and lowercased, and a repeated name keeps its last value. For
		/// example, " Width=800, height = 600,width=900,bogus" gives width=900 and height=600, and
		/// an empty string gives an empty dictionary.
		/// </summary>
		private void DeserializeWindowOpenFeatures()
		{
			// Format:  name=value,name=value,name=value
			_windowOpenSpecs =
				WebLink.WindowOpenFeatures.Trim()
					.Split(',')
					.Where(s => !string.IsNullOrWhiteSpace(s) && s.Contains("="))
					.Select(s => s.Trim().Split('='))
					.GroupBy(a => a[0].Trim().ToLowerInvariant())
					.ToDictionary(g => g.Key, g => g.Last()[1].Trim().ToLowerInvariant());

			// Each option is notified and then revalidated, so both the bound fields and the error
			// text reflect the newly parsed string.
			RaisePropertyChanged(nameof(WindowWidth));
			WindowOpenOptionsValidator.Validate(() => WindowWidth);

			RaisePropertyChanged(nameof(WindowHeight));
			WindowOpenOptionsValidator.Validate(() => WindowHeight);

			RaisePropertyChanged(nameof(WindowTop));
			WindowOpenOptionsValidator.Validate(() => WindowTop);

			RaisePropertyChanged(nameof(WindowLeft));
			WindowOpenOptionsValidator.Validate(() => WindowLeft);

			RaisePropertyChanged(nameof(WindowMenuBar));
			WindowOpenOptionsValidator.Validate(() => WindowMenuBar);

			RaisePropertyChanged(nameof(WindowToolBar));
			WindowOpenOptionsValidator.Validate(() => WindowToolBar);

			RaisePropertyChanged(nameof(WindowStatusBar));
			WindowOpenOptionsValidator.Validate(() => WindowStatusBar);

			RaisePropertyChanged(nameof(WindowScrollBars));
			WindowOpenOptionsValidator.Validate(() => WindowScrollBars);
		}

		protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(WebLinkDialogElement.WindowOpenFeatures):
					// The feature string changed on the component, so it is reparsed for the
					// individual option properties to follow it.
					DeserializeWindowOpenFeatures();
					RaisePropertyChanged(nameof(WindowOpenFeatures));
					break;

				case nameof(WebLinkDialogElement.Url):
					RaisePropertyChanged(nameof(LinkTarget));
					break;
			}

			base.component_PropertyChanged(sender, e);
		}

		private string GetWindowOption(string key)
		{
			// A missing option reads as empty, which both validators accept.
			if (!_windowOpenSpecs.TryGetValue(key, out string value))
			{
				return string.Empty;
			}
			else
			{
				return value;
			}
		}

		private void SetWindowOption(string key, string value)
		{
			// The new value is trimmed but not lowercased. Blank values stay in the dictionary but
			// are left out of the rebuilt string, so clearing an option removes it:
			// width=800,height=600 with height set to "" becomes width=800.
			_windowOpenSpecs[key] = value?.Trim() ?? string.Empty;
			WindowOpenFeatures =
				string.Join(",",
					_windowOpenSpecs
						.Where(x => !string.IsNullOrWhiteSpace(x.Value))
						.Select(option => option.Key + "=" + option.Value).ToArray());
		}

		public override string SuggestedName =>
			SanitizeName($"{ViewsResources.WebLinkDialogElement}_{LinkTarget}");


		public string InvalidWindowOptionsError
		{
			get { return _invalidWindowOptionsError; }
			set
			{
				// The setter also raises HasInvalidWindowOptions, because that property is derived
				// from this text.
				if (_invalidWindowOptionsError != value)
				{
					_invalidWindowOptionsError = value;
					RaisePropertyChanged(nameof(InvalidWindowOptionsError));
					RaisePropertyChanged(nameof(HasInvalidWindowOptions));
				}
			}
		}

		public bool HasInvalidWindowOptions => !string.IsNullOrWhiteSpace(InvalidWindowOptionsError);

		private ValidationHelper WindowOpenOptionsValidator { get; set; }

		private WebLinkDialogElement WebLink => (WebLinkDialogElement)Component;

		public string WindowOpenFeatures
		{
			get
			{
				return WebLink.WindowOpenFeatures;
			}
			set
			{
				// Null is stored as empty. The component is written only when the text differs,
				// and the option properties pick up the new text through
				// component_PropertyChanged.
				var nv = value ?? string.Empty;
				if (WebLink.WindowOpenFeatures != nv)
				{
					WebLink.WindowOpenFeatures = nv;
					RaisePropertyChanged(nameof(WindowOpenFeatures));
				}
			}
		}
		public string WindowHeight
		{
			get
			{
				return GetWindowOption(key_height);
			}
			set
			{
				// The value is compared with the parsed value, so setting the same text does
				// nothing. Setting " 800" where "800" is stored still passes this check, but after
				// trimming it rebuilds the same string.
				if (WindowHeight != value)
				{
					SetWindowOption(key_height, value);
					RaisePropertyChanged(nameof(WindowHeight));
				}
			}
		}
		public string WindowWidth
		{
			get
			{
				return GetWindowOption(key_width);
			}
			set
			{
				if (WindowWidth != value)
				{
					SetWindowOption(key_width, value);
					RaisePropertyChanged(nameof(WindowWidth));
				}
			}
		}
		public string WindowTop
		{
			get
			{
				return GetWindowOption(key_top);
			}
			set
			{
				if (WindowTop != value)
				{
					SetWindowOption(key_top, value);
					RaisePropertyChanged(nameof(WindowTop));
				}
			}
		}
		public string WindowLeft
		{
			get
			{
				return GetWindowOption(key_left);
			}
			set
			{
				if (WindowLeft != value)
				{
					SetWindowOption(key_left, value);
					RaisePropertyChanged(nameof(WindowLeft));
				}
			}
		}
		/// <summary>
		/// Flag text is stored as typed, apart from trimming; ValidateBoolean decides whether it is
		/// acceptable.
		/// </summary>
		public string WindowMenuBar
		{
			get
			{
				return GetWindowOption(key_menubar);
			}
			set
			{
				if (WindowMenuBar != value)
				{
					SetWindowOption(key_menubar, value);
					RaisePropertyChanged(nameof(WindowMenuBar));
				}
			}
		}
		public string WindowToolBar
		{
			get
			{
				return GetWindowOption(key_toolbar);
			}
			set
			{
				if (WindowToolBar != value)
				{
					SetWindowOption(key_toolbar, value);
					RaisePropertyChanged(nameof(WindowToolBar));
				}
			}
		}
		public string WindowStatusBar
		{
			get
			{
				return GetWindowOption(key_status);
			}
			set
			{
				if (WindowStatusBar != value)
				{
					SetWindowOption(key_status, value);
					RaisePropertyChanged(nameof(WindowStatusBar));
				}
			}
		}
		public string WindowScrollBars
		{
			get
			{
				return GetWindowOption(key_scrollbars);
			}
			set
			{
				if (WindowScrollBars != value)
				{
					SetWindowOption(key_scrollbars, value);
					RaisePropertyChanged(nameof(WindowScrollBars));
				}
			}
		}

		public override string LinkTarget
		{
			get => WebLink.Url;
			set
			{
				// Null is stored as empty, and an unchanged URL skips the undo group, the rename
				// and the notification.
				var newValue = value ?? string.Empty;
				if (WebLink.Url != newValue)
				{
					// The URL change and the optional rename share one undo group, so a single
					// undo reverts both; the notification follows once the group is closed.
					using (Context.Repository.UndoGroup())
					{
						WebLink.Url = newValue;
						if (CanRenameInPlace && _useSuggestedName)
						{
							Name = SuggestedName;
						}
					}

					RaisePropertyChanged(nameof(LinkTarget));
				}
			}
		}
	}
}
