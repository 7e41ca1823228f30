/*
 * Builds a manifest of the answerable variables across a package's templates. Create copies the
 * main template's metadata, then loads each template, main template first, through the
 * template-context delegate. For each template it records each answerable component not seen
 * before as a VariableInfo, then records that template's dialogs. Once every template is read, it
 * links child dialogs to their parents, counts the repeated dialogs on each dialog's parent chain,
 * and gives each variable the largest depth among the repeated dialogs that list it. Each of these
 * later steps reads the result of the step before it, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser.Manifest
{
  public class VariableManifest
  {
    /// <summary>
    /// Only components of these types become VariableInfo entries; all other components, dialogs
    /// included, are skipped when variables are collected.
    /// </summary>
    private static readonly ISet<CompType> s_answerableComponents = new HashSet<CompType>
    {
      CompType.textVarType,
      CompType.numberVarType,
      CompType.dateVarType,
      CompType.trueFalseVarType,
      CompType.multChoiceVarType,
      CompType.tableVarType,
      CompType.singleSelectVarType,
      CompType.multiSelectVarType,
      CompType.imageVarType,
      CompType.fixedTableType
    };

    private readonly string _workspaceFolderPath;

    // Using a delegate allows us to be flexible about how we get the template context. Here,
    // we default to creating a TemplateContext directly, but a caller may inject its own delegate.
    private readonly Func<string, ITemplateContext> _getTemplateContext;

    public int ManifestVersion { get; } = 3;
    public string ProductName { get; } = "Author";
    /// <summary>
    /// Taken from the executing assembly's version, so it follows the build rather than the
    /// template data.
    /// </summary>
    public string ProductVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

    public string Title { get; private set; }
    public string FileName { get; private set; }
    public string TemplateId { get; private set; }
    public string Description { get; private set; }
    public string TemplateType { get; private set; }
    public List<VariableInfo> Variables { get; } = new List<VariableInfo>();

    /// <summary>
    /// Name index over Variables, using the default case-sensitive comparer; it removes duplicates
    /// across templates and lets dialog items be classed as variables.
    /// </summary>
    private readonly Dictionary<string, VariableInfo> _variablesDict = new Dictionary<string, VariableInfo>();
    private readonly IDictionary<string, DialogInfo> _dialogs = new Dictionary<string, DialogInfo>();
    /// <summary>
    /// A dialog name counts as repeated if any template's dialog of that name has IsRepeated set.
    /// </summary>
    private readonly ISet<string> _repeatedDialogs = new HashSet<string>();
    /// <summary>
    /// The two case-insensitive caches are handed to every default TemplateContext this instance
    /// creates, so all templates it loads share them.
    /// </summary>
    private readonly Dictionary<string, ComponentCollection> _cmpCache = new Dictionary<string, ComponentCollection>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, IComponentContext> _ctxCache = new Dictionary<string, IComponentContext>(StringComparer.OrdinalIgnoreCase);

    public VariableManifest(string workspaceFolderPath, Func<string, ITemplateContext> getTemplateContext = null)
    {
      _workspaceFolderPath = workspaceFolderPath;
      _getTemplateContext = getTemplateContext ??
                            (fp => TemplateContext.CreateReadOnly(fp, _cmpCache, _ctxCache));
    }

    public void Create(PackageManifest packageManifest)
    {
      Title = packageManifest.MainTemplate.Title;
      FileName = packageManifest.MainTemplate.FileName;
      TemplateId = packageManifest.MainTemplate.TemplateId;
      // The text after the last dot: for "Lease.docx" the type is "docx", and a name with no dot
      // gives the whole name.
      TemplateType = packageManifest.MainTemplate.FileName.Split('.').Last();
      Description = packageManifest.MainTemplate.Description;

      // The main template is read first, so its definition wins when another template reuses a
      // variable or dialog name.
      PopulateTemplateVariables(packageManifest.MainTemplate);
      foreach (TemplateInfo templateInfo in packageManifest.OtherTemplates)
        PopulateTemplateVariables(templateInfo);

      PopulateParentDialogs();
      CalculateDialogRepeatDepths();
      CalculateVariableRepeatDepths();
    }

    private void PopulateTemplateVariables(TemplateInfo template)
    {
      ITemplateContext templateContext = _getTemplateContext(System.IO.Path.Combine(_workspaceFolderPath, template.FileName));

      foreach (var variable in templateContext.ComponentContext.Where(c => s_answerableComponents.Contains(c.CompType)))
      {
        // A name already seen in this or an earlier template is skipped, so the first definition
        // is kept.
        if (!_variablesDict.ContainsKey(variable.Name))
        {
          VariableInfo variableInfo = new VariableInfo
          {
            Name = variable.Name,
            Type = DetermineVariableType(variable),
            MaxRepeatDepth = 0
          };

          switch (variable.CompType)
          {
            case CompType.tableVarType:
            case CompType.fixedTableType:
              var columns = new List<object>();
              var rows = new List<List<string>>();
              // Only key fields become columns, each an anonymous object holding the field name
              // and its type as a string.
              foreach (RecordFieldDef recordVariableField in ((IRecordComponent)variable).Fields.Where(f => f.IsKey))
              {
                columns.Add(new
                {
                  Name = recordVariableField.Name,
                  DataType = recordVariableField.Type.ToString()
                });
              }
              if (variable is FixedTable fixedTableVariable)
              {
                foreach (FixedTableRow fixedTableRow in fixedTableVariable.Rows)
                {
                  // Keeps the cells at positions in KeyIndices: cells [A, B, C] with KeyIndices
                  // {0, 2} give [A, C]. A tableVarType variable leaves rows empty.
                  List<string> slice = fixedTableRow.Cells.Where((x, i) => fixedTableVariable.KeyIndices.Contains(i)).ToList();
                  rows.Add(slice);
                }
              }
              variableInfo.TableOptions = new { columns, rows };
              break;
            case CompType.singleSelectVarType:
            case CompType.multiSelectVarType:
              var selectionVariable = (SelectionVariable)variable;
              // Each option is the first cell of a built-in row.
              variableInfo.SelectOptions = selectionVariable.BuiltIn
                .Rows.Select(r => r.Cells[0]).ToList();
              variableInfo.OptionSource = selectionVariable.OptionSource;
              break;
            case CompType.multChoiceVarType:
              var multipleChoiceVariable = (MultipleChoiceVariable)variable;
              variableInfo.SelectOptions = multipleChoiceVariable.Options.Select(o => o.Name).ToList();
              break;
          }

          Variables.Add(variableInfo);
          _variablesDict.Add(variableInfo.Name, variableInfo);
        }
      }

      // Dialogs are read after this template's variables so that their items can be matched
      // against every variable known so far.
      PopulateTemplateDialogs(templateContext, template.TemplateId);
    }

    /// <summary>
    /// Maps a component type to the manifest's type label. Selection types report their AnswerType,
    /// and any type not listed falls back to its enum name.
    /// </summary>
    private string DetermineVariableType(Component c)
    {
      switch (c.CompType)
      {
        case CompType.textVarType:
          return "Text";

        case CompType.numberVarType:
          return "Number";

        case CompType.trueFalseVarType:
          return "TrueFalse";

        case CompType.dateVarType:
          return "Date";

        case CompType.fixedTableType:
          return "FixedTable";

        case CompType.multChoiceVarType:
          return "MultipleChoice";

        case CompType.imageVarType:
          return "Image";

        case CompType.singleSelectVarType:
        case CompType.multiSelectVarType:
          return ((SelectionVariable)c).AnswerType.ToString();

        case CompType.tableVarType:
          return "RecordList";

        default:
          return c.CompType.ToString();
      }
    }

    private void PopulateTemplateDialogs(ITemplateContext templateContext, string templateId)
    {
      // ToDictionary throws if two dialogs in the same template share a name.
      Dictionary<string, Component> dialogs =
        templateContext.ComponentContext.Where(c => c.CompType == CompType.variableListType).
          ToDictionary(d => d.Name, d => d);

      foreach (var dialogPair in dialogs)
      {
        var dialog = dialogPair.Value;

        // The repeated flag is recorded even when the dialog is already known from an earlier
        // template.
        if (((Dialog)dialog).IsRepeated)
          _repeatedDialogs.Add(dialog.Name);

        // Templates receives this template's id only when the dialog is first seen.
        if (!_dialogs.ContainsKey(dialog.Name))
        {
          var dialogInfo = new DialogInfo { Name = dialog.Name };
          dialogInfo.Templates.Add(templateId);
          _dialogs.Add(dialog.Name, dialogInfo);

          foreach (DialogItemInfo item in ((Dialog)dialog).Items)
          {
            // An item is a variable if its name is a known variable, otherwise a child dialog if
            // it names a dialog in this same template; any other item is ignored.
            if (_variablesDict.ContainsKey(item.Name))
              dialogInfo.Variables.Add(item.Name);
            else if (dialogs.ContainsKey(item.Name))
              dialogInfo.ChildDialogs.Add(item.Name);
          }
        }
      }
    }

    /// <summary>
    /// Every child name came from a template's own dialogs, and each of those was added to
    /// _dialogs, so the lookup succeeds. A child listed under several dialogs keeps the parent
    /// visited last.
    /// </summary>
    private void PopulateParentDialogs()
    {
      foreach (KeyValuePair<string, DialogInfo> dialogKvp in _dialogs)
      {
        foreach (string childDialogName in dialogKvp.Value.ChildDialogs)
          _dialogs[childDialogName].ParentDialog = dialogKvp.Key;
      }
    }

    /// <summary>
    /// A dialog's depth is the number of repeated dialogs on its parent chain, itself included.
    /// </summary>
    private void CalculateDialogRepeatDepths()
    {
      // Example: repeated A is the parent of non-repeated B, which is the parent of repeated C. C
      // gets 2, B gets 1 and A gets 1.
      foreach (KeyValuePair<string, DialogInfo> dialogKvp in _dialogs)
      {
        int depth = 0;
        var visited = new HashSet<string>();
        string name = dialogKvp.Key;
        // The visited set ends the walk if parent links form a loop, and a missing parent ends it
        // at the chain's top.
        while (name != null && visited.Add(name) && _dialogs.TryGetValue(name, out DialogInfo info))
        {
          if (_repeatedDialogs.Contains(name))
            depth++;
          name = info.ParentDialog;
        }
        dialogKvp.Value.MaxRepeatDepth = depth;
      }
    }

    private void CalculateVariableRepeatDepths()
    {
      // Only repeated dialogs pass on their depth, so a variable listed only in non-repeated
      // dialogs keeps 0. Every repeated name was also added to _dialogs.
      foreach (DialogInfo di in _repeatedDialogs.Select(d => _dialogs[d]))
        foreach (string variableName in di.Variables)
        {
          VariableInfo vi = _variablesDict[variableName];
          // A variable in several repeated dialogs keeps the largest depth among them.
          vi.MaxRepeatDepth = Math.Max(vi.MaxRepeatDepth, di.MaxRepeatDepth);
        }
    }
  }
}
