/*
 * Base class for variables whose answer is picked from a set of options named by OptionSource.
 * Each instance owns a built-in FixedTable named BuiltInName as its only child component, and
 * OptionSource defaults to that name. Options are therefore resolved first against this table and
 * then through a findComponent lookup that the caller supplies. Answer-type resolution gives up on
 * sources that loop back to the same variable through dialogs. HasOptionSourceCircle finds such
 * loops by a depth-first walk from a dialog's fields to other selection variables.
 * CreateBuiltInFixedTable, BuiltInIsEmpty and ClearBuiltIn all use the same default field
 * definition.
 */
namespace EvmeDex.Platform.Components
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.ComponentModel;
  using EvmeDex.Platform.Answers;
  using System.Diagnostics.CodeAnalysis;

  public abstract class SelectionVariable : Variable
  {
    public const string BuiltInName = "BUILTIN";
    public const string BuiltInOptionName = "Key";

    [LocalizedCategory("General_Category")]
    [LocalizedDisplayName("SE_AnswerType_DisplayName")]
    [LocalizedDescription("SE_AnswerType_Description")]
    public abstract ValType AnswerType { get; set; }

    private string _optionSource;
    private string _displayColumn;

    /// <summary>
    /// Created by every constructor and owned by this variable, except in a read-only snapshot;
    /// ChildComponents exposes it.
    /// </summary>
    private FixedTable _builtIn;

    #region constructors

    public SelectionVariable()
    {
      _optionSource = BuiltInName;
      _displayColumn = string.Empty;
      _builtIn = CreateBuiltInFixedTable();
      _builtIn.Owner = this;
    }

    public SelectionVariable(string name) : base(name)
    {
      _optionSource = BuiltInName;
      _displayColumn = string.Empty;
      _builtIn = CreateBuiltInFixedTable();
      _builtIn.Owner = this;
    }

    public SelectionVariable(string name, string optionSource) : base(name)
    {
      _optionSource = optionSource;
      _displayColumn = string.Empty;
      _builtIn = CreateBuiltInFixedTable();
      _builtIn.Owner = this;
    }

    public SelectionVariable(SelectionVariable other, bool readOnly = false) : base(other, readOnly)
    {
      _optionSource = other._optionSource;
      _displayColumn = other._displayColumn;
      // A read-only copy snapshots the table; a writable copy deep-copies it and takes ownership.
      _builtIn = (FixedTable)(readOnly ? other._builtIn.Snapshot() : other._builtIn.DeepCopy());
      if (!readOnly)
        _builtIn.Owner = this;
    }
    #endregion

    #region helper methods

    //ugh - another method to find the AnswerType based upon OptionSource!
    public ValType GetAnswerTypeFromOptionSource(Func<string, CompMask, Component> findComponent)
    {
      return (GetAnswerTypeFromOptionSource(findComponent, OptionSource));
    }

    public virtual ValType GetAnswerTypeFromOptionSource(Func<string, CompMask, Component> findComponent, string optionSource)
    {
      if (findComponent == null)
        throw new ArgumentNullException("findComponent");

      // An empty source or a circular chain returns None before any lookup is made.
      if (string.IsNullOrEmpty(optionSource) || HasOptionSourceCircle(findComponent, optionSource, out IEnumerable<string> names))
        return (ValType.None);

      //resolve /OptionSource
      IOptionSourceComponent opts = FindChildComponent(optionSource, CompMask.M_FIXEDTABLE) as IOptionSourceComponent;

      // The variable's own built-in table is tried first, so a global component with the same name
      // is reached only when the name or the mask does not match that table.
      if (opts == null)
        opts = findComponent(optionSource, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;

      if (opts == null)
        return (ValType.None);

      // Record components are checked before dialogs, so a source that is both reports its record
      // key type. Any other kind of source gives None.
      if (opts is IRecordComponent rc)
        return (rc.KeysValType);

      if (opts is Dialog dlg)
        return (dlg.KeysValType(findComponent));

      return (ValType.None);
    }
    #endregion

    #region properties

    [LocalizedCategory("General_Category")]
    [LocalizedDisplayName("SE_OptionSource_DisplayName")]
    [LocalizedDescription("SE_OptionSource_Description")]
    public string OptionSource
    {
      get { return (_optionSource); }
      set { this.SetValue(ref _optionSource, value, "OptionSource"); }
    }

    [LocalizedCategory("Display_Category")]
    [LocalizedDisplayName("SE_DisplayColumn_DisplayName")]
    [LocalizedDescription("SE_DisplayColumn_Description")]
    public string DisplayColumn
    {
      get { return (_displayColumn); }
      set { this.SetValue(ref _displayColumn, value, "DisplayColumn"); }
    }

    [Browsable(false)]
    public FixedTable BuiltIn
    {
      get { return (_builtIn); }
    }

    [Browsable(false)]
    public bool BuiltInIsEmpty => _builtIn.ActualRowCount == 0 && _builtIn.FieldsCount == 1 && _builtIn.Name == BuiltInName
      && _builtIn.Fields[0] == new RecordFieldDef(BuiltInOptionName, ValType.Text, true, false)
      && string.IsNullOrEmpty(_builtIn.Annotation);

    public void ClearBuiltIn()
    {
      using (UndoGroup())
      {
        // Rows are removed, then the first field is reset to the default definition and fields are
        // removed from the end until one remains. A table with no fields gets the default field
        // added.
        BuiltIn.Rows.Clear();
        if (BuiltIn.FieldsCount > 0)
        {
          BuiltIn.Fields[0] = new RecordFieldDef(BuiltInOptionName, ValType.Text, true, false);
          while (BuiltIn.FieldsCount > 1)
            BuiltIn.Fields.RemoveAt(BuiltIn.FieldsCount - 1);
        }
        else
          BuiltIn.Fields.Add(new RecordFieldDef(BuiltInOptionName, ValType.Text, true, false));
      }
    }

    [SuppressMessage("Critical Bug", "S1244:Floating point numbers should not be tested for equality", Justification = "<Pending>")]
    private static FixedTable CreateBuiltInFixedTable()
    {
      var builtIn = new FixedTable(BuiltInName);
      builtIn.AddField(new RecordFieldDef(BuiltInOptionName, ValType.Text, true, false));
      return (builtIn);
    }
    #endregion

    #region IComponent Members

    [Browsable(false)]
    [SuppressMessage("*", "*")]
    public override IEnumerable<Component> ChildComponents
    {
      // The built-in table is the only child yielded.
      get { yield return _builtIn; }
    }

    public override Component FindChildComponent(string name, CompMask compMask)
    {
      if (name == null)
        throw new ArgumentNullException("name");

      // An empty name matches nothing. Only the built-in table can be found, and only when both
      // its name and the mask match.
      if (name == string.Empty)
        return (null);

      if (name != _builtIn.Name || !Component.Match(_builtIn, compMask))
        return (null);

      return (_builtIn);
    }
    #endregion

    #region static methods
    /// <summary>
    /// These overloads differ only in whether the lookup comes from a component collection and
    /// whether OptionSource or a given name is tested. All of them end in the private static walk.
    /// </summary>
    public bool HasOptionSourceCircle(IComponentCollection context, out IEnumerable<string> names)
    {
      return (HasOptionSourceCircle(context, OptionSource, out names));
    }

    public bool HasOptionSourceCircle(IComponentCollection context, string optionSource, out IEnumerable<string> names)
    {
      if (context == null) throw new ArgumentNullException("context");

      return (HasOptionSourceCircle(context.FindComponent, optionSource, out names));
    }

    public bool HasOptionSourceCircle(Func<string, CompMask, Component> findComponent, out IEnumerable<string> names)
    {
      return (HasOptionSourceCircle(findComponent, OptionSource, out names));
    }

    public bool HasOptionSourceCircle(Func<string, CompMask, Component> findComponent, string optionSource, out IEnumerable<string> names)
    {
      if (findComponent == null)
        throw new ArgumentNullException("findComponent");			

      var list = new List<Component>();
      if (HasOptionSourceCircle(this, findComponent, optionSource, list))
      {
        // names is a lazy projection over the path list and is null when there is no circle. For
        // example, the loop A to dialog D to B to dialog E to A gives A, D, B, E, A, with the
        // repeated variable last.
        names = list.Select(c => c.Name);
        return (true);
      }
      else
      {
        names = null; return (false);
      }
    }

    private static bool HasOptionSourceCircle(SelectionVariable selVar, Func<string, CompMask, Component> findComponent, List<Component> list)
    {
      return (HasOptionSourceCircle(selVar, findComponent, selVar.OptionSource, list));
    }

    private static bool HasOptionSourceCircle(SelectionVariable selVar, Func<string, CompMask, Component> findComponent, string optionSource, List<Component> list)
    {
      // add a recursion check
      if (list.Contains(selVar))
      {
        // Reaching a variable already on the path closes the circle. It is added again so the
        // reported names end where the loop began.
        list.Add(selVar);
        return (true);
      }

      //resolve /OptionSource
      if (string.IsNullOrEmpty(optionSource))
        return (false);

      IOptionSourceComponent opts = selVar.FindChildComponent(optionSource, CompMask.M_FIXEDTABLE) as IOptionSourceComponent;

      if (opts == null)
        opts = findComponent(optionSource, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;

      if (opts == null)
        return (false);

      // Only dialog sources are followed; tables and other sources end this branch with no circle.
      if (!(opts is Dialog dlg))
        return (false);

      // The variable and its dialog are pushed onto the path. Only variables are checked for
      // repeats, so a dialog reached from two different variables is not a circle by itself.
      list.Add(selVar);
      list.Add(dlg);

      // infinite recursors can come through here
      for (int i = 0; i < opts.FieldsCount; i++)
      {
        string name = opts.GetLocalName(i);
        // Each dialog field name is looked up as a dialog item. Only names that resolve to
        // selection variables are followed, each through its own OptionSource.
        SelectionVariable sv = !string.IsNullOrEmpty(name) ? findComponent(name, CompMask.M_ALL_DLGITEMS) as SelectionVariable : null;

        if (sv != null)
          if (HasOptionSourceCircle(sv, findComponent, list))
            return (true);
      }

      // didn't find a circle, remove the elements we added
      list.RemoveAt(list.Count - 1);
      // This removal and the one before it pop the variable and dialog pushed earlier, restoring
      // the path for the caller's next field. On success the path is left in place to produce
      // names.
      list.RemoveAt(list.Count - 1);
      return (false);
    }

    #endregion

    [Browsable(false)]
    public abstract bool MultipleSelect { get; }
  }
}
