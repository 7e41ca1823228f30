/*
 * Models a variable whose answer is a list of several selected options, built on
 * SelectionVariable. Every constructor starts with the multiple-selection-list style and no
 * none-of-the-above choice, and passes the requested answer type through GetEffectiveAnswerType.
 * The AnswerType setter applies the same coercion, so the stored type stays one of the four list
 * types. Option-source types from the base class are mapped to their list forms. Style conversions
 * and a lazily created list of unrecognized option attributes support XML serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	public class MultiSelectVariable : SelectionVariable {
		public const ValType DefaultAnswerType = ValType.TextList;
		public const MultiSelectStyle DefaultStyle = MultiSelectStyle.MultipleSelList;

		private MultiSelectStyle _style;
		private bool _noneOfTheAboveAllowed;
		private ValType _answerType;

		#region Constructors

		public MultiSelectVariable(ValType answerType = DefaultAnswerType) {
			_style = MultiSelectStyle.MultipleSelList;
			_noneOfTheAboveAllowed = false;
			_answerType = GetEffectiveAnswerType(answerType);
		}
		public MultiSelectVariable(string name, ValType answerType = DefaultAnswerType) : base(name) {
			_style = MultiSelectStyle.MultipleSelList;
			_noneOfTheAboveAllowed = false;
			_answerType = GetEffectiveAnswerType(answerType);
		}
		public MultiSelectVariable(string name, string optionSource, ValType answerType = DefaultAnswerType) : base(name, optionSource) {
			_style = MultiSelectStyle.MultipleSelList;
			_noneOfTheAboveAllowed = false;
			_answerType = GetEffectiveAnswerType(answerType);
		}

		/// <summary>
		/// Copies style, none-of-the-above flag and answer type directly, without coercion, because
		/// every path that sets the source's answer type has already coerced it. The
		/// unknown-attribute list is assigned by reference, so both objects refer to the same list
		/// instance.
		/// </summary>
		public MultiSelectVariable(MultiSelectVariable other, bool readOnly = false) : base(other, readOnly) {
			_style = other._style;
			_noneOfTheAboveAllowed = other._noneOfTheAboveAllowed;
			_answerType = other._answerType;
			UnknownOptionsXmlAttributes = other.UnknownOptionsXmlAttributes;
		}

		#endregion

		public override Component DeepCopy(bool readOnly = false) { return new MultiSelectVariable(this, readOnly); }

		#region Basic properties

		public override CompType CompType { get { return CompType.multiSelectVarType; } }
		public override DialogItemType Type { get { return DialogItemType.MultiSelectVariable; } }

		/// <summary>
		/// The answer type of this variable (String, Number, Date, True/False, or Multiple Choice).
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public override ValType ValType { get { return _answerType; } }

		/// <summary>
		/// Keeps TextList, NumberList, DateList and TrueFalseList as given and turns any other
		/// type, including scalar ones such as ValType.Number, into TextList.
		/// </summary>
		private static ValType GetEffectiveAnswerType(ValType answerType) {
			if (answerType != ValType.TextList && answerType != ValType.NumberList &&
				answerType != ValType.DateList && answerType != ValType.TrueFalseList &&
				answerType != ValType.TextList) {
				answerType = ValType.TextList;
			}
			return answerType;
		}

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("SE_AnswerType_DisplayName")]
		[LocalizedDescription("SE_AnswerType_Description")]
		public override ValType AnswerType {
			get { return _answerType; }
			// Coerces before storing, so assigning ValType.Date stores ValType.TextList rather
			// than DateList.
			set {
				ValType effectiveValue = GetEffectiveAnswerType(value);
				SetValue(ref _answerType, effectiveValue, nameof(AnswerType), nameof(AnswerType), nameof(ValType));
			}
		}

		/// <returns>Type of the list of options produced by <paramref name="optionSource"/>.</returns>
		public override ValType GetAnswerTypeFromOptionSource(
			Func<string, CompMask, Component> findComponent, string optionSource)
		{
			// Converts the base class's single-value type to its list form, for example Number to
			// NumberList. Multiple-choice options become TextList, and any other result yields
			// Undefined.
			switch (base.GetAnswerTypeFromOptionSource(findComponent, optionSource)) {
				case ValType.Text: return ValType.TextList;
				case ValType.Number: return ValType.NumberList;
				case ValType.Date: return ValType.DateList;
				case ValType.TrueFalse: return ValType.TrueFalseList;
				case ValType.MultipleChoice: return ValType.TextList;
				default: return ValType.Undefined;
			}
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("MS_Style_DisplayName")]
		[LocalizedDescription("MS_Style_Description")]
		public MultiSelectStyle Style {
			get { return _style; }
			set { SetValue(ref _style, value, nameof(Style)); }
		}

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("MS_NoneOfTheAboveAllowed_DisplayName")]
		[LocalizedDescription("MS_NoneOfTheAboveAllowed_Description")]
		public bool NoneOfTheAboveAllowed {
			get { return _noneOfTheAboveAllowed; }
			set { SetValue(ref _noneOfTheAboveAllowed, value, nameof(NoneOfTheAboveAllowed)); }
		}

		#endregion Basic properties

		#region Overridden SelectionVariable Properties and Methods

		[System.ComponentModel.Browsable(false)]
		public override bool MultipleSelect { get { return true; } }

		#endregion Overridden SelectionVariable Properties and Methods

		#region XML Serialization Helpers

		/// <summary>
		/// Unmapped values fall back to Checkboxes here but to MultipleSelList in
		/// ToMultiSelectStyle, so the two conversions use different defaults.
		/// </summary>
		public static MultipleChoiceStyle ToMultipleChoiceStyle(MultiSelectStyle style) {
			switch (style) {
				case MultiSelectStyle.Checkboxes: return MultipleChoiceStyle.Checkboxes;
				case MultiSelectStyle.CheckboxGrid: return MultipleChoiceStyle.CheckboxGrid;
				case MultiSelectStyle.MultipleSelList: return MultipleChoiceStyle.MultipleSelList;
				default: return MultipleChoiceStyle.Checkboxes;
			}
		}
		
		public static MultiSelectStyle ToMultiSelectStyle(MultipleChoiceStyle style) {
			switch (style) {
				case MultipleChoiceStyle.Checkboxes: return MultiSelectStyle.Checkboxes;
				case MultipleChoiceStyle.CheckboxGrid: return MultiSelectStyle.CheckboxGrid;
				case MultipleChoiceStyle.MultipleSelList: return MultiSelectStyle.MultipleSelList;
				default: return MultiSelectStyle.MultipleSelList;
			}
		}
		
		internal List<UnknownXmlAttribute> UnknownOptionsXmlAttributes { get; set; }
		/// <summary>
		/// Creates the list on first use, so UnknownOptionsXmlAttributes stays null until an
		/// attribute is added.
		/// </summary>
		internal void AddUnknownOptionsXmlAttribute(string prefix, string localName, string namespaceUri, string value) {
			if (UnknownOptionsXmlAttributes == null)
				UnknownOptionsXmlAttributes = new List<UnknownXmlAttribute>();
			UnknownOptionsXmlAttributes.Add(new UnknownXmlAttribute(prefix, localName, namespaceUri, value));
		}

		#endregion XML Serialization Helpers
	}
}
