/*
 * Format keeps a text string whose changes go through SetValue, and MultipleChoiceFormat adds an
 * ordered list of choice strings that are read and written by index. The choice list is created
 * only when Choices is first read, so counting, clearing and enumerating check the field directly
 * to avoid creating one. A read-only copy shares the source list's snapshot, while an editable
 * copy builds its own list owned by the new format.
 */
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Components
{
  using Language;
  using Utility;

  public abstract class Format : Component
  {
    #region Fields
    private string _text;
    #endregion

    #region Construction
    public Format() : base()
    {
      // Text defaults to an empty string unless the name-and-text constructor supplies one.
      _text = string.Empty;
    }

    public Format(string name) : base(name)
    {
      _text = string.Empty;
    }

    public Format(string name, string text) : base(name)
    {
      _text = text;
    }

    public Format(Format other, bool readOnly = false) : base(other, readOnly)
    {
      _text = other._text;
    }
    #endregion

    #region Properties
    [Browsable(false)]
    public string Text
    {
      get { return _text; }
      set { SetValue(ref _text, value); }
    }
    #endregion
  }

  public class MultipleChoiceFormat : Format, IEnumerable<string>
  {
    #region Fields
    private UndoableCollection<string> _choices;
    #endregion

    #region Construction
    public MultipleChoiceFormat() : base()
    { }

    public MultipleChoiceFormat(string name) : base(name)
    { }

    public MultipleChoiceFormat(string name, string text, IEnumerable<string> choices = null)
      : base(name, text)
    {
      if (choices != null)
        _choices = new UndoableCollection<string>(choices) { Owner = this };
    }

    public MultipleChoiceFormat(MultipleChoiceFormat fmt, bool readOnly = false) : base(fmt, readOnly)
    {
      // A read-only copy shares the source's snapshot; an editable copy gets a new list owned by
      // this format.
      _choices = fmt._choices == null ? null :
        readOnly ? fmt._choices.Snapshot() :
          new UndoableCollection<string>(fmt._choices, readOnly) { Owner = this };
    }

    public override Component DeepCopy(bool readOnly = false)
    {
      return new MultipleChoiceFormat(this, readOnly);
    }
    #endregion

    #region Properties
    [Browsable(false)]
    public int ChoicesCount
    {
      get { return _choices == null ? 0 : _choices.Count; }
    }
    public int GetChoicesCount()
    {
      return ChoicesCount;
    }

    public int GetNumChoices()
    {
      return ChoicesCount;
    }

    [LocalizedDisplayName("MCFormat_Choices_DisplayName")]
    [LocalizedDescription("MCFormat_Choices_Description")]
    [LocalizedCategory("Behavior_Category")]
    public UndoableCollection<string> Choices
    {
      get
      {
        if (_choices == null)
        {
          // A read-only format gets the shared empty collection, which is left without an owner.
          _choices = _isReadOnly ? UndoableCollection<string>.Empty : new UndoableCollection<string>();

          if (!_isReadOnly)
            _choices.Owner = this;
        }

        return _choices;
      }
      // Items are assigned into the existing list instead of replacing the reference, so the list
      // keeps this format as its owner.
      set { Choices.AssignItems(value); }
    }

    [Browsable(false)]
    public override string Title
    {
      get { return base.Title; }
      set { base.Title = value; }
    }
    #endregion

    #region Methods
    public string GetChoice(int i)
    {
      // An index at or past the count gives an empty string instead of failing.
      return (i >= ChoicesCount) ? string.Empty : Choices[i];
    }

    public void SetChoice(int i, string choice)
    {
      if (i < ChoicesCount)
        Choices[i] = choice;
      else if (i == ChoicesCount)
        AddChoice(choice);
      else
      {
        // An index past the end pads the gap: with two choices, SetChoice(4, "x") adds empty
        // strings at 2 and 3, then "x" at 4, all in one undo group.
        using (UndoGroup())
        {
          while (i > ChoicesCount)
            AddChoice(string.Empty);

          AddChoice(choice);
        }
      }
    }

    public void SetChoices(IEnumerable<string> choices)
    {
      Choices = choices != null ? new UndoableCollection<string>(choices) : null;
    }

    public void ClearChoices()
    {
      // A positive count means the list exists, so this neither creates a list nor touches a null
      // field.
      if (ChoicesCount > 0)
        _choices.Clear();
    }

    public void AddChoice(string choice)
    {
      Choices.Add(choice);
    }
    #endregion

    #region Component Overrides
    public override CompType CompType
    {
      get { return CompType.multChoiceFormatType; }
    }
    #endregion

    #region IEnumerable<string> Implementation
    public IEnumerator<string> GetEnumerator()
    {
      // The field is read directly, so a format with no list yields an empty sequence without
      // creating one.
      return _choices != null ? _choices.GetEnumerator() : Enumerable.Empty<string>().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _choices != null ? _choices.GetEnumerator() : Enumerable.Empty<string>().GetEnumerator();
    }
    #endregion
  }
}
