/*
 * Replaces a multiple-choice variable in a component collection with an equivalent variable. The
 * replacement is either a single- or multi-select variable that owns its option table, or a text
 * variable that takes suggestions from a separate fixed table named after it. Convert builds the
 * replacement, then swaps it in under one undo group. BuildTable derives the table's columns from
 * what the options actually carry and fills one row per option. CreateOptionResourceTable then
 * folds the per-option text and URL resources into one text resource on the new variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Import
{
	/// <summary>
	/// Converts MultipleChoiceVariables to Single- or MultiSelectVariables or a combination of a
	/// TextVariable and FixedTable (supporting Suggestions) that emulates a SingleSelectVariable.
	/// </summary>
	public class MultChoiceConverter
	{
		/// <summary>
		/// Bit flags for the optional table columns. GetColTypes combines them, so an option set
		/// with prompts and URL resources yields Prompt | UrlResource, which is 5.
		/// </summary>
		[Flags]
		private enum ColTypes
		{
			Prompt = 1,
			TextResource = 2,
			UrlResource = 4,
			DefMergeText = 8
		}

		/// <summary>
		/// Columns are looked up by these names in CreateOptionResourceTable. The name-finding
		/// loops in BuildTable keep merge-list columns from taking a name already present in the
		/// table.
		/// </summary>
		public const string PromptColName = "Prompt";
		public const string TextResourceColName = "Resource";
		public const string UrlResourceColName = "Resource URL";

		/// <summary>
		/// Converts MultipleChoiceVariables to Single- or MultiSelectVariables or a combination of a
		/// TextVariable and FixedTable (supporting Suggestions) that emulates a SingleSelectVariable.
		/// Also, the multiple-choice variable is removed from the collection.
		/// </summary>
		/// <param name="mcv">The MultipleChoice variable to convert.</param>
		/// <param name="col">The ComponentCollection that includes the MC variable.</param>
		public Component Convert(MultipleChoiceVariable mcv, ComponentCollection col, IEnumerable<string> mcFormats = null, bool createTextVar = false)
		{
			Component c;

			using (col.UndoGroup())
			{
				// The MC variable is removed once its replacement is built, so that the replacement,
				// which reuses its name, can be added. UndoGroup lets the whole swap be undone as one step.
				FixedTable f;
				if (createTextVar)
				{
					c = BuildTextVariable(mcv, col, mcFormats ?? Enumerable.Empty<string>(), out f);
					col.RemoveComponent(mcv);
					// Drops any component already using the generated table name (the variable
					// name plus "_Options"), so that the new table can be added under that name.
					Component t = col.FindComponent(f.Name);
					if (t != null)
						col.RemoveComponent(t);
					// The table goes in before the text variable, which refers to it by name as
					// its suggestion source.
					col.AddComponent(f);
					col.AddComponent(c);
				}
				else
				{
					c = BuildSelectionVariable(mcv, col, mcFormats ?? Enumerable.Empty<string>());
					col.RemoveComponent(mcv);
					col.AddComponent(c);
				}
			}

			return c;
		}

		private SelectionVariable BuildSelectionVariable(MultipleChoiceVariable mcv, ComponentCollection col, IEnumerable<string> mcFormats)
		{
			SelectionVariable s;
			string displayColumn, ansSuggSrcColumn;

			// The style decides single against multi select. Any style outside these seven throws
			// before a table is built.
			switch (mcv.Style)
			{
				case MultipleChoiceStyle.Combobox:
				case MultipleChoiceStyle.RadioButtonGrid:
				case MultipleChoiceStyle.SingleSelList:
				case MultipleChoiceStyle.RadioButtons:
					s = new SingleSelectVariable(mcv.Name, ValType.Text);
					((SingleSelectVariable)s).Style = CalcSingleSelectStyle(mcv.Style);
					break;
				case MultipleChoiceStyle.Checkboxes:
				case MultipleChoiceStyle.MultipleSelList:
				case MultipleChoiceStyle.CheckboxGrid:
					s = new MultiSelectVariable(mcv.Name, ValType.TextList);
					((MultiSelectVariable)s).Style = CalcMultiSelectStyle(mcv.Style);
					((MultiSelectVariable)s).NoneOfTheAboveAllowed = mcv.OtherAllowed;
					break;
				default:
					throw new Exception("Unexpected multiple-choice style.");
			}

			// Fills the variable's own built-in table. The suggestion column is discarded here.
			BuildTable(s.BuiltIn, mcv, col, mcFormats, out displayColumn, out ansSuggSrcColumn);
			s.DisplayColumn = displayColumn;

			// CopyCommonProperties must run before CreateOptionResourceTable. That method reads
			// the resource copied from the MC variable and replaces it with the combined text. In
			// the reverse order the copy would overwrite the option summary.
			CopyCommonProperties(mcv, s);
			CreateOptionResourceTable(s, s.BuiltIn);
			// can't copy ansSuggSrcColumn since this is a merge-list column, which the SelectionVariable doesn't support

			return s;
		}

		private TextVariable BuildTextVariable(MultipleChoiceVariable mcVar, ComponentCollection collection,
			IEnumerable<string> mcFormats, out FixedTable fixedTable)
		{
			if (mcVar.MultipleSelect)
				throw new InvalidOperationException("Cannot convert a multi-select Multiple Choice variable to a Text variable");
			if (!mcVar.OtherAllowed)
				throw new InvalidOperationException("Cannot convert a single-select Multiple Choice variable without 'Other' option to a Text variable");

			string displayColumn, ansSugDsplColumn;

			TextVariable textVariable = new TextVariable(mcVar.Name);

			// This select variable is never returned. It only supplies the standard field layout
			// that the suggestion table starts from.
			SingleSelectVariable s = new SingleSelectVariable(mcVar.Name, ValType.Text);
			fixedTable = new FixedTable(mcVar.Name + "_Options");
			fixedTable.Fields = s.BuiltIn.Fields;

			switch (mcVar.Style)
			{
				case MultipleChoiceStyle.Combobox:
					textVariable.AnswerSuggestionStyle = AnswerSuggestionStyle.Combobox;
					break;
				case MultipleChoiceStyle.RadioButtonGrid:
					textVariable.AnswerSuggestionStyle = AnswerSuggestionStyle.RadioButtonGrid;
					break;
				case MultipleChoiceStyle.SingleSelList:
					// A single-select list has no suggestion-style counterpart, so it falls back
					// to a combobox.
					textVariable.AnswerSuggestionStyle = AnswerSuggestionStyle.Combobox;
					break;
				case MultipleChoiceStyle.RadioButtons:
					textVariable.AnswerSuggestionStyle = AnswerSuggestionStyle.RadioButtons;
					break;
				default:
					throw new InvalidOperationException("Unexpected multiple-choice style.");
			}

			textVariable.AnswerSuggestionSourceName = fixedTable.Name;
			BuildTable(fixedTable, mcVar, collection, mcFormats, out displayColumn, out ansSugDsplColumn);
			// Holds the default merge-list column name, or "" when the variable has none or its
			// format is not found.
			textVariable.AnswerSuggestionSourceColumn = ansSugDsplColumn;

			CopyCommonProperties(mcVar, textVariable);
			CreateOptionResourceTable(textVariable, fixedTable);
			return textVariable;
		}

		private void BuildTable(FixedTable fixedTable, MultipleChoiceVariable mcv, ComponentCollection col, IEnumerable<string> mcFormats,
			out string displayColumn, out string answerSuggestionSourceColumn)
		{
			// Columns are added in flag order: prompt, text resource, URL, then merge lists. Each
			// row's cells are appended in the same order, so the two stay aligned.
			ColTypes cTyps = GetColTypes(mcv);

			if (cTyps.HasFlag(ColTypes.Prompt))
				fixedTable.AddField(PromptColName, ValType.Text);
			if (cTyps.HasFlag(ColTypes.TextResource))
				fixedTable.AddField(TextResourceColName, ValType.Text);
			if (cTyps.HasFlag(ColTypes.UrlResource))
				fixedTable.AddField(UrlResourceColName, ValType.Text);

			// Without any option prompt there is no prompt column, and the display column is left
			// empty.
			displayColumn = cTyps.HasFlag(ColTypes.Prompt) ? PromptColName : "";
			answerSuggestionSourceColumn = "";

			MultipleChoiceFormat mergeText = null;
			if (cTyps.HasFlag(ColTypes.DefMergeText))
			{
				mergeText = col.FindComponent(mcv.DefaultMergeList) as MultipleChoiceFormat;
				if (mergeText != null)
				{
					string mergeListName = NameChecker.FindValidColumnName(mcv.DefaultMergeList);
					// Tries the cleaned-up name first. If it is invalid or already a field, the
					// loop tries "C" plus the raw list name, then "C1", "C2" and so on. For a
					// taken "Fmt" that gives CFmt, then C1Fmt. From k = 5 on, validity is no
					// longer checked, but the name must still be unused.
					for (int k = 0; ; k++)
					{
						string auxInfo;
						if ((k >= 5) || NameChecker.IsValidName(mergeListName, out auxInfo))
						{
							if (!fixedTable.Fields.Any(f => f.Name == mergeListName))
								break;
						}
						mergeListName = string.Format("C{0}{1}", k == 0 ? "" : k.ToString(), mcv.DefaultMergeList);
					}
					fixedTable.AddField(mergeListName, ValType.Text);
					answerSuggestionSourceColumn = mergeListName;
				}
			}

			// Counts options so that each row can pick the merge-list choice at the same position.
			int i = 0;
			foreach (Option choice in mcv.Options)
			{
				// The first cell is always the option name. Later cells follow the column order
				// set above.
				FixedTableRow row = new FixedTableRow(new[] { choice.Name });
				if (cTyps.HasFlag(ColTypes.Prompt))
					row.Cells.Add(!string.IsNullOrEmpty(choice.Prompt) ? choice.Prompt : choice.Name);
				if (cTyps.HasFlag(ColTypes.TextResource))	// add a column to contain text resource
				{
					string resText = "";
					if (choice.HasResource() && (choice.Resource.ResourceType == ResourceType.Text))
						resText = choice.Resource.Text;
					row.Cells.Add(!string.IsNullOrWhiteSpace(resText) ? resText : "");
				}
				if (cTyps.HasFlag(ColTypes.UrlResource))	// add a column to contain url
				{
					string url = "";
					if (choice.HasResource() && (choice.Resource.ResourceType == ResourceType.Url))
						url = choice.Resource.Url;
					row.Cells.Add(!string.IsNullOrWhiteSpace(url) ? url : "");
				}
				if (mergeText != null)
					// If there's a default merge-list, add a cell containing its values as Suggestions
					row.Cells.Add(i < mergeText.ChoicesCount && !string.IsNullOrEmpty(mergeText.Choices[i]) ? mergeText.Choices[i] : choice.Name);

				fixedTable.Rows.Add(row);
				++i;
			}

			// Add columns to fixedTable for any other merge-list formats used with this variable (this mcv).
			foreach (MultipleChoiceFormat p in mcFormats.Where(f => !string.IsNullOrEmpty(f) && f != mcv.DefaultMergeList).Distinct().Select((string s) => col.FindComponent(s) as MultipleChoiceFormat).Where((MultipleChoiceFormat p) => p != null))
			{
				string fieldName = NameChecker.FindValidColumnName(p.Name);
				for (int k = 0; ; k++)
				{
					string auxInfo;
					if ((k >= 5) || NameChecker.IsValidName(fieldName, out auxInfo))
					{
						if (!fixedTable.Fields.Any(f => f.Name == fieldName))
							break;
					}
					fieldName = string.Format("C{0}{1}", k == 0 ? "" : k.ToString(), p.Name);
				}

				// The field count taken before AddField is the new column's index. SetCell writes
				// into rows that the loop above already created.
				int fieldsCount = fixedTable.FieldsCount;
				fixedTable.AddField(fieldName, ValType.Text);
				int choiceIndex = 0;
				foreach (var choice in mcv.Options)
				{
					string s = choiceIndex < p.ChoicesCount && !string.IsNullOrEmpty(p.Choices[choiceIndex]) ? p.Choices[choiceIndex] : choice.Name;
					fixedTable.SetCell(choiceIndex, fieldsCount, s);
					++choiceIndex;
				}

			}
		}

		private void CopyCommonProperties(MultipleChoiceVariable mcvSrc, Variable vDst)
		{
			vDst.Prompt = mcvSrc.Prompt;
			vDst.Resource = mcvSrc.Resource.DeepCopy(false);
			vDst.FieldWidth = mcvSrc.FieldWidth;
			// MC has no concept of -1 fieldsize (based-on-content) for text, so we have to do the logical next best thing
			if ((mcvSrc.FieldWidthValue < 0) && (vDst is TextVariable))
				vDst.FieldWidthValue = mcvSrc.FieldWidthValue + 1;
			else
				vDst.FieldWidthValue = mcvSrc.FieldWidthValue;
			vDst.ColumnWidth = mcvSrc.ColumnWidth;
			vDst.ColumnWidthValue = mcvSrc.ColumnWidthValue;
			vDst.AskAutomatically = mcvSrc.AskAutomatically;
			vDst.SaveAnswer = mcvSrc.SaveAnswer;
			vDst.WarnIfUnanswered = mcvSrc.WarnIfUnanswered;
			vDst.AutoInterviewAction = mcvSrc.AutoInterviewAction;
			vDst.DefFormat = mcvSrc.DefFormat;
			vDst.DefUnansText = mcvSrc.DefUnansText;
			vDst.DefFillChar = mcvSrc.DefFillChar;
			vDst.DefFieldWidth = mcvSrc.DefFieldWidth;
			vDst.DefAlignment = mcvSrc.DefAlignment;
			vDst.Title = mcvSrc.Title;
			vDst.Annotation = mcvSrc.Annotation;			
		}

		/// <summary>
		/// Returns true only when the index lies inside the row and the cell holds more than
		/// whitespace. An out-of-range index, such as a negative one, gives false with a null
		/// value.
		/// </summary>
		private bool TryGetCellValue(FixedTableRow row, int index, out string cellValue)
		{
			if (row == null)
				throw new ArgumentNullException("row");

			if (index >= 0 && index < row.CellsCount)
			{
				cellValue = row.Cells[index];
				return !string.IsNullOrWhiteSpace(cellValue);
			}

			cellValue = null;
			return false;
		}

		/// <summary>
		/// Returns null for a blank input. An absolute URL gives its host name, or "URL" when the
		/// host is empty. A string the Uri constructor rejects, such as a relative path, is
		/// returned unchanged as its own label.
		/// </summary>
		private string GetDomainFromUrl(string url)
		{
			if (string.IsNullOrWhiteSpace(url))
				return null;

			try
			{
				Uri uri = new Uri(url);
				return !string.IsNullOrWhiteSpace(uri.Host) ? uri.Host : "URL";
			}
			catch
			{
				return url;
			}
		}

		/// <summary>
		/// Builds one text resource: the variable's own text or link, then an "Options" heading,
		/// then one entry per option that has a text or URL resource. The entry shows the option's
		/// prompt, or its name, with the text or link on the next line.
		/// </summary>
		private void CreateOptionResourceTable(Variable variable, FixedTable fixedTable)
		{
			if (variable == null)
				throw new ArgumentNullException("variable");
			if (fixedTable == null)
				throw new ArgumentNullException("fixedTable");

			var textColumn = fixedTable.Fields.FirstOrDefault((RecordFieldDef f) => f.Name == TextResourceColName);
			var urlColumn = fixedTable.Fields.FirstOrDefault((RecordFieldDef f) => f.Name == UrlResourceColName);
			// Without a text or URL resource column, no option has a resource, and the variable's
			// resource is left untouched.
			if (textColumn == null && urlColumn == null)
				return;

			int txtColIndex = fixedTable.Fields.IndexOf(textColumn);
			int urlColIndex = fixedTable.Fields.IndexOf(urlColumn);

			var promptColumn = fixedTable.Fields.FirstOrDefault((RecordFieldDef f) => f.Name == PromptColName);
			int promptColIndex = fixedTable.Fields.IndexOf(promptColumn);

			StringBuilder sbText = new StringBuilder();

			Resource mcVarResource = variable.Resource ?? new Resource();
			string text;
			// A URL resource is turned into link markup and the type is switched to Text, because
			// the result is stored as text. Any resource type other than text or URL throws.
			switch (mcVarResource.ResourceType)
			{
				case ResourceType.Text:
					text = mcVarResource.Text;
					break;
				case ResourceType.Url:
					text = mcVarResource.Url;
					if (!string.IsNullOrWhiteSpace(text))
						text = string.Format("«.w \"{0}\"»{1}«.we»", text, this.GetDomainFromUrl(text));
					mcVarResource.ResourceType = ResourceType.Text;
					break;
				default:
					throw new NotImplementedException();
			}

			if (!string.IsNullOrWhiteSpace(text))
				sbText.AppendLine(text);

			sbText.AppendLine("«.b»Options«.be»");

			foreach (FixedTableRow row in fixedTable.Rows)
			{
				// Options that carry neither a text nor a URL resource are left out of the
				// summary.
				if (!TryGetCellValue(row, txtColIndex, out string txt) && !TryGetCellValue(row, urlColIndex, out string url))
					continue;

				string prompt = TryGetCellValue(row, promptColIndex, out string pv) ? pv : row.Cells[0];
				sbText.AppendFormat("«.i»{0}«.ie»\r\n\t", prompt);

				// A text resource takes precedence. The URL is used only when the text cell is
				// empty.
				if (TryGetCellValue(row, txtColIndex, out string rowText))
					sbText.AppendFormat("{0}\r\n", rowText);
				else if (TryGetCellValue(row, urlColIndex, out string rowUrl))
					sbText.AppendFormat("«.w \"{0}\"»{1}«.we»\r\n", rowUrl, this.GetDomainFromUrl(rowUrl));
			}

			mcVarResource.Text = sbText.ToString();
			variable.Resource = mcVarResource;
		}

		/// <summary>
		/// Maps the three multi-select styles one to one. BuildSelectionVariable only calls this
		/// for those styles.
		/// </summary>
		private MultiSelectStyle CalcMultiSelectStyle(MultipleChoiceStyle style)
		{
			switch (style)
			{
				case MultipleChoiceStyle.Checkboxes:
					return MultiSelectStyle.Checkboxes;
				case MultipleChoiceStyle.MultipleSelList:
					return MultiSelectStyle.MultipleSelList;
				case MultipleChoiceStyle.CheckboxGrid:
					return MultiSelectStyle.CheckboxGrid;
				default:
					throw new Exception("Unexpected multiple-select style.");
			}
		}

		/// <summary>
		/// Maps the four single-select styles one to one. Any other style throws.
		/// </summary>
		private SingleSelectStyle CalcSingleSelectStyle(MultipleChoiceStyle style)
		{
			switch (style)
			{
				case MultipleChoiceStyle.Combobox:
					return SingleSelectStyle.Combobox;
				case MultipleChoiceStyle.RadioButtonGrid:
					return SingleSelectStyle.RadioButtonGrid;
				case MultipleChoiceStyle.SingleSelList:
					return SingleSelectStyle.SingleSelList;
				case MultipleChoiceStyle.RadioButtons:
					return SingleSelectStyle.RadioButtons;
				default:
					throw new Exception("Unexpected single-select style.");
			}
		}

		/// <summary>
		/// A flag is set as soon as any one option needs that column. A whitespace-only resource
		/// does not count. The merge-list flag depends only on the variable naming a default list,
		/// not on whether that list exists.
		/// </summary>
		private ColTypes GetColTypes(MultipleChoiceVariable mcv)
		{
			ColTypes cTyps = 0;

			foreach (var choice in mcv.Options)
			{
				if (!string.IsNullOrEmpty(choice.Prompt))
					cTyps |= ColTypes.Prompt;
				if (!choice.HasResource())
					continue;
				switch (choice.Resource.ResourceType)
				{
					case ResourceType.Text:
						if (!string.IsNullOrWhiteSpace(choice.Resource.Text))
							cTyps |= ColTypes.TextResource;
						break;
					case ResourceType.Url:
						if (!string.IsNullOrWhiteSpace(choice.Resource.Url))
							cTyps |= ColTypes.UrlResource;
						break;
				}
			}

			if (!string.IsNullOrEmpty(mcv.DefaultMergeList))
				cTyps |= ColTypes.DefMergeText;

			return cTyps;
		}

	}
}
