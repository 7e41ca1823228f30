using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;
using System;
using System.ComponentModel;

namespace EvmeDex.Platform.Components
{
	public abstract class Variable : Component, IDialogItem
	{
		// Private data members...
		private string _prompt;			// prompt for input
		/// <summary>
		/// Set through SetPrompt or IsAutoPrompt, and cleared when Prompt is changed to a different
		/// text.
		/// </summary>
		private bool _isAutoPrompt;     // means "Prompt" was created automatically by EvmeDex.
		private Resource _resource;		// Resource
		private FieldWidth _fieldWidth;	// specifies whether width < prompt, > prompt, or fixed
		private int _fieldWidthValue;	// width in chars if fixed
		private ColumnWidth _columnWidth;
		private int _columnWidthValue;
		private bool _askAutomatically;	// should variable be considered for auto-interview?
		private bool _saveAnswer;		// should answer be saved in answer file?
		private bool _warnIfUnanswered;	// warn if this variable is unanswered?
		private AutoInterviewAction _autoInterviewAction;	// ignore/hide/gray for auto-interview?
		private string _defFormat;		// default format string
		private string _defUnansText;	// default unanswered merge text
		private char _defFillChar;      // default is space
		private int _defFieldWidth;
		private MergeAlignment _defAlignment;

		// Base class constructor...
		protected Variable() { _prompt = string.Empty; _isAutoPrompt = false; _askAutomatically = true; _saveAnswer = true; _warnIfUnanswered = true; _autoInterviewAction = AutoInterviewAction.Default; _defFormat = string.Empty; _defUnansText = string.Empty; _defFillChar = '\0'; }

		// Constructors...
		protected Variable(string name) : base(name) { _prompt = string.Empty; _isAutoPrompt = false; _askAutomatically = true; _saveAnswer = true; _warnIfUnanswered = true; _autoInterviewAction = AutoInterviewAction.Default; _defFormat = string.Empty; _defUnansText = string.Empty; _defFillChar = '\0'; }

		/// <summary>
		/// A read-only copy takes a Snapshot of the source resource and leaves it unowned. An
		/// editable copy builds a new Resource from it and makes this variable its owner. A null
		/// resource stays null and is created lazily later by the getter.
		/// </summary>
		protected Variable(Variable other, bool readOnly = false) : base(other, readOnly)
		{
			_prompt = other._prompt;
			_isAutoPrompt = other._isAutoPrompt;
			if (other._resource != null) {
				_resource = readOnly ? other._resource.Snapshot() : new Resource(other._resource, false);
				if (!readOnly) _resource.Owner = this;
			}
			_fieldWidth = other._fieldWidth;
			_fieldWidthValue = other._fieldWidthValue;
			_columnWidth = other._columnWidth;
			_columnWidthValue = other._columnWidthValue;
			_askAutomatically = other._askAutomatically;
			_saveAnswer = other._saveAnswer;
			_warnIfUnanswered = other._warnIfUnanswered;
			_autoInterviewAction = other._autoInterviewAction;
			_defFormat = other._defFormat;
			_defUnansText = other._defUnansText;
			_defFillChar = other._defFillChar;
			_defFieldWidth = other._defFieldWidth;
			_defAlignment = other._defAlignment;
		}

		/// <summary>
		/// Maps each variable dialog item type to its component type. Dialog maps to the variable
		/// list type, and any other value falls back to static text.
		/// </summary>
		public static CompType GetCompType(DialogItemType type)
		{
			switch (type)
			{
				case DialogItemType.TextVariable: return CompType.textVarType;
				case DialogItemType.NumberVariable: return CompType.numberVarType;
				case DialogItemType.DateVariable: return CompType.dateVarType;
				case DialogItemType.TrueFalseVariable: return CompType.trueFalseVarType;
				case DialogItemType.MultipleChoiceVariable: return CompType.multChoiceVarType;
				case DialogItemType.SingleSelectVariable: return CompType.singleSelectVarType;
				case DialogItemType.MultiSelectVariable: return CompType.multiSelectVarType;
				case DialogItemType.ComputedVariable: return CompType.compVarType;
				case DialogItemType.RecordVariable: return CompType.recordVarType;
				case DialogItemType.TableVariable: return CompType.tableVarType;
				case DialogItemType.ImageVariable: return CompType.imageVarType;
				case DialogItemType.Dialog: return CompType.variableListType;
				default: return CompType.staticTextType;
			}
		} // END GetCompType

		[Browsable(false)]
		public abstract DialogItemType Type { get; }

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("VariablePrompt_DisplayName")]
		[LocalizedDescription("VariablePrompt_Description")]
		public virtual string Prompt
		{
			get { return _prompt; }
			set
			{
				using (UndoGroup())
				{
					string originalPrompt = InternalPrompt;
					InternalPrompt = value;
					// Editing the prompt means it's no longer an auto-generated prompt.
					if (InternalPrompt != originalPrompt)
						IsAutoPrompt = false;
				}
			}
		}

		/// <summary>
		/// Sets text and flag unconditionally in one UndoGroup scope. Code that generates a prompt
		/// passes true here.
		/// </summary>
		public void SetPrompt(string prompt, bool isAutoPrompt = false)
		{
			using (UndoGroup())
			{
				InternalPrompt = prompt;
				IsAutoPrompt = isAutoPrompt;
			}
		}

		/// <summary>
		/// Passes both its own name and Prompt's to SetValue. Unlike Prompt's setter, writing here
		/// leaves IsAutoPrompt untouched.
		/// </summary>
		internal string InternalPrompt
		{
			get { return _prompt; }
			set { SetValue(ref _prompt, value, nameof(InternalPrompt), nameof(Prompt)); }
		}

		[Browsable(false)]
		public bool IsAutoPrompt
		{
			get { return _isAutoPrompt; }
			set { SetValue(ref _isAutoPrompt, value, nameof(IsAutoPrompt)); }
		}

		[Browsable(false)]
		public bool HasResource() { return _resource != null; }

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("VariableResource_DisplayName")]
		[LocalizedDescription("VariableResource_Description")]
		public Components.Resource Resource
		{
			// A read-only variable gets the shared Resource.Empty with no owner. An editable one
			// gets a new Resource owned by this variable, which is then kept for later reads.
			get
			{
				if (_resource == null)
				{
					_resource = _isReadOnly ? Resource.Empty : new Resource();
					if (!_isReadOnly) _resource.Owner = this;
				}
				return _resource;
			}
			// Goes through the getter, so a resource is created first if absent. It then hands
			// value to Assign on that instance instead of replacing the reference.
			set { this.Resource.Assign(value); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("VariableFieldWidth_DisplayName")]
		[LocalizedDescription("VariableFieldWidth_Description")]
		public FieldWidth FieldWidth
		{
			get { return _fieldWidth; }
			set { SetValue(ref _fieldWidth, value, nameof(FieldWidth)); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("VariableFieldWidthValue_DisplayName")]
		[LocalizedDescription("VariableFieldWidthValue_Description")]
		public int FieldWidthValue
		{
			get { return _fieldWidthValue; }
			// Clamped to -2..200, so values below -2 store -2; the other width setters floor at 0
			// instead.
			set { SetValue(ref _fieldWidthValue, Math.Max(-2, Math.Min(value, 200)), "FieldWidthValue"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("VariableColumnWidth_DisplayName")]
		[LocalizedDescription("VariableColumnWidth_Description")]
		public virtual ColumnWidth ColumnWidth
		{
			get { return _columnWidth; }
			set { SetValue(ref _columnWidth, value, "ColumnWidth"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("VariableColumnWidthValue_DisplayName")]
		[LocalizedDescription("VariableColumnWidthValue_Description")]
		public virtual int ColumnWidthValue
		{
			get { return _columnWidthValue; }
			set { SetValue(ref _columnWidthValue, Math.Max(0, Math.Min(value, 200)), nameof(ColumnWidthValue)); }
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableAskAutomatically_DisplayName")]
		[LocalizedDescription("VariableAskAutomatically_Description")]
		public bool AskAutomatically
		{
			get { return _askAutomatically; }
			set { SetValue(ref _askAutomatically, value, nameof(AskAutomatically)); }
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableSaveAnswer_DisplayName")]
		[LocalizedDescription("VariableSaveAnswer_Description")]
		public bool SaveAnswer
		{
			get { return _saveAnswer; }
			set { SetValue(ref _saveAnswer, value, nameof(SaveAnswer)); }
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableWarnIfUnanswered_DisplayName")]
		[LocalizedDescription("VariableWarnIfUnanswered_Description")]
		public virtual bool WarnIfUnanswered
		{
			get { return _warnIfUnanswered; }
			set { SetValue(ref _warnIfUnanswered, value, nameof(WarnIfUnanswered)); }
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableAutoInterviewAction_DisplayName")]
		[LocalizedDescription("VariableAutoInterviewAction_Description")]
		public virtual AutoInterviewAction AutoInterviewAction
		{
			get { return _autoInterviewAction; }
			set { SetValue(ref _autoInterviewAction, value, nameof(AutoInterviewAction)); }
		}

		/// <summary>
		/// An explicit action on the variable wins. With Default, the preference string decides,
		/// ignoring case: "hide" gives Hide, "show" gives Ignore, and anything else, null included,
		/// gives Gray.
		/// </summary>
		public AutoInterviewAction GetAutoIntvwVarType(string defaultPref)
		{
			if (AutoInterviewAction != AutoInterviewAction.Default) return AutoInterviewAction;

			AutoInterviewAction t;
			if (string.Equals(defaultPref, "hide", StringComparison.OrdinalIgnoreCase))
				t = AutoInterviewAction.Hide;
			else if (string.Equals(defaultPref, "show", StringComparison.OrdinalIgnoreCase))
				t = AutoInterviewAction.Ignore;
			else
				t = AutoInterviewAction.Gray;
			return t;
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableDefFormat_DisplayName")]
		[LocalizedDescription("VariableDefFormat_Description")]
		public virtual string DefFormat
		{
			get { return _defFormat; }
			set { SetValue(ref _defFormat, value, nameof(DefFormat)); }
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableDefUnansText_DisplayName")]
		[LocalizedDescription("VariableDefUnansText_Description")]
		public virtual string DefUnansText
		{
			get { return _defUnansText; }
			set { SetValue(ref _defUnansText, value, nameof(DefUnansText)); }
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableDefFillChar_DisplayName")]
		[LocalizedDescription("VariableDefFillChar_Description")]
		public virtual char DefFillChar
		{
			get { return _defFillChar; }
			set { SetValue(ref _defFillChar, value, nameof(DefFillChar)); }
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableDefFieldWidth_DisplayName")]
		[LocalizedDescription("VariableDefFieldWidth_Description")]
		public virtual int DefFieldWidth
		{
			get { return _defFieldWidth; }
			// Clamped to 0..99, so 150 stores 99.
			set { SetValue(ref _defFieldWidth, Math.Max(0, Math.Min(value, 99)), nameof(DefFieldWidth)); }
		}

		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("VariableDefAlignment_DisplayName")]
		[LocalizedDescription("VariableDefAlignment_Description")]
		public virtual MergeAlignment DefAlignment
		{
			get { return _defAlignment; }
			set { SetValue(ref _defAlignment, value, nameof(DefAlignment)); }
		}

		/// <summary>
		/// Does nothing here; subclasses may override it.
		/// </summary>
		internal virtual void InvalidateLocalMap() { }

		/// <summary>
		/// Re-declared abstract, so each concrete variable must state its own value type.
		/// </summary>
		public abstract override ValType ValType { get; }
	}
}
