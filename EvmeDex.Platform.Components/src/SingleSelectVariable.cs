/*
 * A single-choice selection variable whose answer type, display style and other-allowed flag are
 * set by every constructor. The answer type passes through GetEffectiveAnswerType both at
 * construction and on assignment, so only valid key types are kept and anything else becomes Text.
 * ValType reports the same stored value. Static helpers map between the single-select and
 * multiple-choice style enums. A list of unrecognised option XML attributes travels with the
 * variable and is carried over by the copy constructor.
 */
namespace EvmeDex.Platform.Components
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using EvmeDex.Platform.Answers;
  using EvmeDex.Platform.Utility;

  public class SingleSelectVariable : SelectionVariable
  {
    public const ValType DefaultAnswerType = ValType.Text;
    public const SingleSelectStyle DefaultStyle = SingleSelectStyle.Combobox;

    #region ctors
    public SingleSelectVariable(ValType answerType = DefaultAnswerType)
    {
      _style = DefaultStyle;
      _otherAllowed = false;
      _answerType = GetEffectiveAnswerType(answerType);
    }

    public SingleSelectVariable(string name, ValType answerType = DefaultAnswerType) : base(name)
    {
      _style = DefaultStyle;
      _otherAllowed = false;
      _answerType = GetEffectiveAnswerType(answerType);
    }

    public SingleSelectVariable(string name, string optionSource, ValType answerType = DefaultAnswerType) : base(name, optionSource)
    {
      _style = DefaultStyle;
      _otherAllowed = false;
      _answerType = GetEffectiveAnswerType(answerType);
    }

    public SingleSelectVariable(SingleSelectVariable other, bool readOnly = false) : base(other, readOnly)
    {
      _style = other._style;
      _otherAllowed = other._otherAllowed;
      _answerType = other._answerType;
      // The list reference is assigned, so the copy and the original share one list and an
      // addition made through either shows in both.
      UnknownOptionsXmlAttributes = other.UnknownOptionsXmlAttributes;
    }

    public override Component DeepCopy(bool readOnly = false)
    {
      return new SingleSelectVariable(this, readOnly);
    }
    #endregion

    #region Component Members
    public override CompType CompType
    {
      get { return CompType.singleSelectVarType; }
    }

    public override DialogItemType Type
    {
      get { return DialogItemType.SingleSelectVariable; }
    }

    [Browsable(false)]
    public override ValType ValType { get { return _answerType; } }
    #endregion

    // Only valid key types are allowed; anything else falls back to the default answer type
    private static ValType GetEffectiveAnswerType(ValType answerType)
    {
      if (!Value.IsValidKeyType(answerType))
        answerType = DefaultAnswerType;

      // For example, a type that IsValidKeyType rejects comes back as Text, and a valid key type
      // comes back unchanged.
      return answerType;
    }

    #region properties

    [LocalizedCategory("General_Category")]
    [LocalizedDisplayName("SE_AnswerType_DisplayName")]
    [LocalizedDescription("SE_AnswerType_Description")]
    public override ValType AnswerType
    {
      get { return _answerType; }
      set
      {
        var answerType = GetEffectiveAnswerType(value);
        // ValType also returns _answerType, so the ValType name is passed with AnswerType when the
        // stored value changes. An invalid value is stored as Text.
        this.SetValue(ref _answerType, answerType, "AnswerType", "AnswerType", "ValType");
      }
    }

    [LocalizedCategory("Display_Category")]
    [LocalizedDisplayName("SS_Style_DisplayName")]
    [LocalizedDescription("SS_Style_Description")]
    public SingleSelectStyle Style
    {
      get { return _style; }
      set { this.SetValue(ref _style, value, "Style"); }
    }

    [LocalizedCategory("General_Category")]
    [LocalizedDisplayName("SS_OtherAllowed_DisplayName")]
    [LocalizedDescription("SS_OtherAllowed_Description")]
    [Browsable(false)]
    public bool OtherAllowed
    {
      get { return _otherAllowed; }
      set { this.SetValue(ref _otherAllowed, value, "OtherAllowed"); }
    }
    #endregion

    [Browsable(false)]
    public override bool MultipleSelect
    {
      // Always false for this class.
      get { return false; }
    }

    #region static methods
    /// <summary>
    /// Maps each of the four matching members by name, and any other value falls back to Combobox.
    /// ToSingleSelectStyle does the reverse with the same fallback.
    /// </summary>
    public static MultipleChoiceStyle ToMultipleChoiceStyle(SingleSelectStyle style)
    {
      switch (style)
      {
        case SingleSelectStyle.RadioButtons:
          return (MultipleChoiceStyle.RadioButtons);
        case SingleSelectStyle.RadioButtonGrid:
          return (MultipleChoiceStyle.RadioButtonGrid);
        case SingleSelectStyle.SingleSelList:
          return (MultipleChoiceStyle.SingleSelList);
        case SingleSelectStyle.Combobox:
          return (MultipleChoiceStyle.Combobox);
      }
      return (MultipleChoiceStyle.Combobox);
    }

    public static SingleSelectStyle ToSingleSelectStyle(MultipleChoiceStyle style)
    {
      switch (style)
      {
        case MultipleChoiceStyle.RadioButtons:
          return (SingleSelectStyle.RadioButtons);
        case MultipleChoiceStyle.RadioButtonGrid:
          return (SingleSelectStyle.RadioButtonGrid);
        case MultipleChoiceStyle.SingleSelList:
          return (SingleSelectStyle.SingleSelList);
        case MultipleChoiceStyle.Combobox:
          return (SingleSelectStyle.Combobox);
      }
      return (SingleSelectStyle.Combobox);
    }
    #endregion

    #region internal props
    internal List<UnknownXmlAttribute> UnknownOptionsXmlAttributes
    {
      get; set;
    }
    #endregion

    #region internal methods
    internal void AddUnknownOptionsXmlAttribute(string prefix, string localName, string namespaceUri, string value)
    {
      // The list is created on the first addition, so it stays null for a variable with no unknown
      // attributes unless a copy shared it.
      if (UnknownOptionsXmlAttributes == null) UnknownOptionsXmlAttributes = new List<UnknownXmlAttribute>();
      UnknownOptionsXmlAttributes.Add(new UnknownXmlAttribute(prefix, localName, namespaceUri, value));
    }
    #endregion

    #region privateProperties
    private SingleSelectStyle _style;
    private bool _otherAllowed;
    private ValType _answerType;

    #endregion

  }
}
