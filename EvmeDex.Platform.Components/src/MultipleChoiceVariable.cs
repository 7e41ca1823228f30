/*
 * Models a multiple choice variable: its option list, display style, default values, merge list
 * and extra XML attributes kept for the options list. The option list is created lazily by the
 * Options getter; when the variable is mutable the list's Owner is this variable, while read-only
 * instances use a snapshot or the shared empty list and set no owner. Settable properties go
 * through SetValue, and Style also raises a change for MultipleSelect, which is derived from the
 * style. DeepCopy routes through the copy constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
	public class MultipleChoiceVariable : Variable
	{
		#region constructors and overrides

		/// <summary>
		/// Construct a new MultipleChoiceVariable object
		/// </summary>
		public MultipleChoiceVariable()
		{
			_isAutoOptionsPrompt = false;
			_defaultMergeList = string.Empty;
		}

		public MultipleChoiceVariable(string name)
			: base(name)
		{
			_isAutoOptionsPrompt = false;
			_defaultMergeList = string.Empty;
		}

		/// MultipleChoiceVariable copy constructor
		/// <param name="other">MultipleChoiceVariable instance to be copied</param>
		public MultipleChoiceVariable(MultipleChoiceVariable other, bool readOnly = false) : base(other, readOnly)
		{
			if (other._options != null)
			{
				// A read-only copy takes the source list's snapshot, which the source caches and
				// may hand out to several copies; a mutable copy gets its own list, and only that
				// list is given this variable as owner.
				_options = readOnly ? other._options.Snapshot() : new OptionList(other._options, readOnly);
				if (!readOnly)
					_options.Owner = this;
			}

			_isAutoOptionsPrompt = other._isAutoOptionsPrompt;
			_style = other._style;
			_otherAllowed = other._otherAllowed;
			_defaultMergeList = other._defaultMergeList;

			// The array is cloned so the copy and the source do not share one default-value array.
			if (other._defaultValue != null)
				_defaultValue = (string[])other._defaultValue.Clone();

			// copy unknown xml attributes for the options list
			this.UnknownOptionsXmlAttributes = other.UnknownOptionsXmlAttributes;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new MultipleChoiceVariable(this, readOnly);
		}
		#endregion

		#region accessors

		public override CompType CompType => CompType.multChoiceVarType;

		public override DialogItemType Type => DialogItemType.MultipleChoiceVariable;

		[Browsable(false)]
		public override ValType ValType => ValType.MultipleChoice;

		private string[] _defaultValue;
		[Browsable(false)]
		public string[] DefaultValue => this._defaultValue;

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("MC_OptionsCount_DisplayName")]
		[LocalizedDescription("MC_OptionsCount_Description")]
		public int OptionsCount => _options?.Count ?? 0;

		public int GetOptionsCount() => OptionsCount;

		private OptionList _options;
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("MC_Options_DisplayName")]
		[LocalizedDescription("MC_Options_Description")]
		public OptionList Options
		{
			get
			{
				if (_options == null)
				{
					// A read-only variable gets the shared Empty list and no owner; a mutable one
					// gets a new list it owns.
					_options = _isReadOnly ? OptionList.Empty : new OptionList();
					if (!_isReadOnly)
						_options.Owner = this;
				}

				return _options;
			}
			set
			{
				// The getter runs first, so assignment fills the existing owned list with the new
				// items instead of replacing the list reference.
				Options.AssignItems(value);
			}
		}

		public void SetOptionList(IEnumerable<Option> options)
		{
			Options = options != null ? new OptionList(options) : null;
		}

		public void ClearOptions()
		{
			// The count guard means a null _options is never dereferenced and no list is created
			// just to be cleared.
			if (OptionsCount > 0)
				_options.Clear();
		}

		public void AddOption(Option option)
		{
			Options.Add(option);
		}

		public void AddOption(string name, string prompt, Resource resource = null)
		{
			AddOption(new Option(name, prompt, resource));
		}
		#endregion

		#region instance members
		public const string MC_NONEABOVE = "None of the Above";

		private bool _isAutoOptionsPrompt;
		[Browsable(false)]
		public bool IsAutoOptionsPrompt
		{
			get => _isAutoOptionsPrompt;
			set => SetValue(ref _isAutoOptionsPrompt, value);
		}

		private MultipleChoiceStyle _style;
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("MC_Style_DisplayName")]
		[LocalizedDescription("MC_Style_Description")]
		public MultipleChoiceStyle Style
		{
			get => _style;
			set
			{
				// MultipleSelect is derived from the style, so its old value is taken before the
				// change; e.g. Checkboxes to CheckboxGrid keeps it true and raises no extra event,
				// while Checkboxes to any style outside the three checkbox and list styles flips
				// it and raises one.
				var oldValue = MultipleSelect;
				SetValue(ref _style, value);
				if (MultipleSelect != oldValue)
					OnPropertyChanged(nameof(MultipleSelect));
			}
		}

		private bool _otherAllowed;
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("MC_OtherAllowed_DisplayName")]
		[LocalizedDescription("MC_OtherAllowed_Description")]
		public bool OtherAllowed
		{
			get => _otherAllowed;
			set => SetValue(ref _otherAllowed, value);
		}

		private string _defaultMergeList;
		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("DefaultMergeList_DisplayName")]
		[LocalizedDescription("DefaultMergeList_Description")]
		public string DefaultMergeList
		{
			get => _defaultMergeList;
			set { SetValue(ref _defaultMergeList, value); }
		}

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("MC_MultipleSelect_DisplayName")]
		[LocalizedDescription("MC_MultipleSelect_Description")]
		public bool MultipleSelect => _style == MultipleChoiceStyle.Checkboxes
				|| _style == MultipleChoiceStyle.CheckboxGrid
				|| _style == MultipleChoiceStyle.MultipleSelList;

		internal List<UnknownXmlAttribute> UnknownOptionsXmlAttributes { get; set; }

		internal void AddUnknownOptionsXmlAttribute(string prefix, string localName, string namespaceUri, string value)
		{
			// The list is created on the first attribute added, so it stays null when none are
			// recorded.
			if (this.UnknownOptionsXmlAttributes == null)
				this.UnknownOptionsXmlAttributes = new List<UnknownXmlAttribute>();
			var attr = new UnknownXmlAttribute(prefix, localName, namespaceUri, value);
			this.UnknownOptionsXmlAttributes.Add(attr);
		}

		#endregion

		#region methods

		public bool ReconcileOptions(ref MultipleChoiceValue value, OptionList optionList)
		{
			Util.NotImplemented();
			return false;
		}
		#endregion
	}
}
