/*
 * Renames references to components, local variables, record fields and file paths across a parse
 * item, and writes the changed text back into template fields, scripts, component properties and
 * template settings. FindReplaceRefs resets the per-run state and starts the base parse, and the
 * base parser then calls back into the overrides here, which look names up in _findReplaceNameList
 * and paths in _findReplaceTmplList. Component-library renames are collected in one pass and
 * applied in a second. Renames on selection-variable and dialog-item ref sites are held until
 * EndParse, which also patches the name-bearing template properties and file lists. When
 * converting multiple choice variables, MCRefUpdater records each field's tokens and rewrites them
 * once the field is scanned; defining TRACE keeps its Trace.WriteLine calls compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;

#pragma warning disable CS1591

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// Each run is driven by one of the public FindReplace methods, which all end in
	/// FindReplaceRefs. NameRefCount and TmplRefCount report how many matches were found, and
	/// matches are counted even in read-only mode, where no text is written.
	/// </summary>
	public class FindReplaceScanParser : ScanParser
	{
		/// <summary>
		/// Prefixed to the replacement name of a multi-select multiple choice variable by
		/// FindReplaceMultChoice, for example "Pets" maps to "LIST Pets". ScanComponentRef applies
		/// such a replacement to a merge reference only when the token starts at position 0.
		/// </summary>
		const string ListPrefix = "LIST ";

		/// <summary>
		/// Maps an original name to its replacement. TryGetValue hits on it decide every rename,
		/// and a hit is counted even when the replacement equals the original.
		/// </summary>
		FindReplaceNameList _findReplaceNameList;
		/// <summary>
		/// When true, OnParseCompLibItem returns after scanning, so references are rewritten but
		/// the components and locals themselves keep their names.
		/// </summary>
		bool _updateRefsOnly;
		/// <summary>
		/// Null unless a non-empty list was passed. A null list turns off all file-path
		/// replacement, including the template and preference file lists in EndParse.
		/// </summary>
		FindReplaceTmplList _findReplaceTmplList;
		/// <summary>
		/// Set by TemplateField when a field was rewritten. OnEndParseTemplate uses it to decide
		/// whether to save.
		/// </summary>
		bool _tmplModified;
		/// <summary>
		/// Gates replacement of the text literal after an assemble token; the path after an insert
		/// token is replaced regardless.
		/// </summary>
		bool _bLookInAssembles;
		/// <summary>
		/// When true, a modified template is saved through _formProc at the end of its parse.
		/// </summary>
		readonly bool _autoSave;
		/// <summary>
		/// When set, only local names, parameters or columns belonging to this component are
		/// renamed, and global component references are left untouched. When null, only global
		/// component references are renamed.
		/// </summary>
		Platform.Components.Component _parentComp;
		/// <summary>
		/// Enables the multiple choice conversion path in ScanComponentRef and FindReplaceField.
		/// </summary>
		bool _convertMultipleChoice;
		/// <summary>
		/// With _convertMultipleChoice, targets a text variable. In that case MCRefUpdater refuses
		/// fields that carry a format and does not add column references.
		/// </summary>
		bool _createTextVar;
		/// <summary>
		/// When true, matches are only counted, and no scanner token, component or property is
		/// changed.
		/// </summary>
		bool _isReadOnly;
		/// <summary>
		/// Token recorder for the field being scanned. FindReplaceField creates it when it starts a
		/// field, or ScanComponentRef creates it on the first match, and FindReplaceField clears it
		/// after OnEnd.
		/// </summary>
		MCRefUpdater _mcRefUpdater;
		/// <summary>
		/// Incremented on every name match, including matches that leave the text unchanged.
		/// </summary>
		int _nameRefCount;
		/// <summary>
		/// Incremented by FindReplaceFilename on every path match.
		/// </summary>
		int _tmplRefCount;
		/// <summary>
		/// True when a plain-text template field had no trailing '|' to strip, so TemplateField
		/// must not append one on write-back.
		/// </summary>
		bool _deleteEndOfPara;

		/// <summary>
		/// Ref sites whose rename is deferred to EndParse, each paired with the name to set there.
		/// </summary>
		readonly List<Tuple<CompRefSite, string>> _delayedRefSites = new();

		// Added to collect MC formats that need to be converted when
		// converting MC to TextVar.  We can't do it while we are scanning
		// the tokens, because then all the token scanner position offsets
		// would get out of sync with the new shifted tokens.  So we just
		// collect the formats here and add them to the parser results to 
		// be processed at a higher level.
		List<string> _mcFormats = new();

		/// <summary>
		/// With autoSave true, OnEndParseTemplate saves the template whenever a field in it was
		/// rewritten.
		/// </summary>
		public FindReplaceScanParser(bool autoSave = false)
		{
			_autoSave = autoSave;
		}

		/// <summary>
		/// The same format can be recorded once per field that uses it, so duplicates are dropped
		/// here.
		/// </summary>
		public IEnumerable<string> MCFormats =>
			_mcFormats.Distinct();

		/// <summary>
		/// Both counters are reset to zero at the start of each FindReplaceRefs call.
		/// </summary>
		public int NameRefCount => _nameRefCount;
		public int TmplRefCount => _tmplRefCount;

		/// <summary>
		/// Renames names only: no template list is passed, so file paths are never looked up.
		/// </summary>
		public bool FindReplaceNames(
			CParseItem parseItem, FindReplaceNameList findReplaceNameList,
			bool updateRefsOnly = false, string parentCompName = null,
			bool convertMultipleChoice = false, bool createTextVar = false,
			bool readOnly = false)
		{
			return FindReplaceRefs(parseItem, findReplaceNameList, updateRefsOnly,
				null, false, parentCompName,
				convertMultipleChoice, createTextVar, readOnly);
		}

		/// <summary>
		/// An empty name list means no name ever matches, so only file paths found in fields,
		/// scripts, image elements and template settings are replaced.
		/// </summary>
		public bool FindReplaceFilePaths(CParseItem parseItem, 
			FindReplaceTmplList findReplaceTmplList, bool bLookInAssembles = true)
		{
			return FindReplaceRefs(parseItem, new FindReplaceNameList(), false, 
				findReplaceTmplList, bLookInAssembles, null, false, false, false);
		}

		/// <summary>
		/// Maps the variable's name to itself, or to ListPrefix plus the name when it is
		/// multi-select. Because updateRefsOnly is true, the variable itself is not renamed, and
		/// only its references are rewritten.
		/// </summary>
		public bool FindReplaceMultChoice(CParseItem parseItem, string mcName, 
			bool createTextVar = false, bool readOnly = false)
		{
			FindReplaceNameList findReplaceNameList = new();
			bool updateRefsOnly = true;
			string parentCompName = null;
			// Despite its name, this value is passed as convertMultipleChoice, so the conversion
			// path is always on here.
			bool unused = true;
			MultipleChoiceVariable mcVar = parseItem.GetComponent(mcName, CompType.multChoiceVarType)
				as MultipleChoiceVariable;
			findReplaceNameList.Add(mcName, (mcVar != null && mcVar.MultipleSelect)
				? ListPrefix + mcName
				: mcName);
			return FindReplaceRefs(parseItem, findReplaceNameList, updateRefsOnly, null,
				false, parentCompName, unused, createTextVar, readOnly);
		}

		/// <summary>
		/// Every field that a callback reads is reset here, so the same instance can be reused for
		/// another run. Returns false straight away when the parent component cannot be resolved to
		/// a script or record component. Otherwise it parses the item and returns true only if no
		/// error was set.
		/// </summary>
		public bool FindReplaceRefs(
			CParseItem parseItem, FindReplaceNameList findReplaceNameList, 
			bool updateRefsOnly = false, FindReplaceTmplList findReplaceTmplList = null, 
			bool bLookInAssembles = false, string parentCompName = null,
			bool convertMultipleChoice = false, bool createTextVar = false,
			bool readOnly = false)
		{
			if (parseItem == null)
			{
				throw new ArgumentNullException(nameof(parseItem));
			}

			// A null name list becomes an empty list, so TryGetValue calls elsewhere need no null
			// checks.
			_findReplaceNameList = findReplaceNameList ?? new FindReplaceNameList();
			_updateRefsOnly = updateRefsOnly;
			// Normalising an empty list to null lets every path check test only for null.
			_findReplaceTmplList = findReplaceTmplList != null && findReplaceTmplList.Count > 0
				? findReplaceTmplList
				: null;
			_convertMultipleChoice = convertMultipleChoice;
			_createTextVar = createTextVar;
			_isReadOnly = readOnly;
			_tmplModified = false;
			_bLookInAssembles = bLookInAssembles;
			_nameRefCount = 0;
			_tmplRefCount = 0;
			// Sites left from an earlier run must not be renamed with this run's parse.
			_delayedRefSites.Clear();

			if (!string.IsNullOrEmpty(parentCompName))
			{
				// The first qualifier names the top-level component. For a selection variable, a
				// second qualifier picks one of its option sources, and without one its built-in
				// source is used.
				string[] compNameQualifiers = Platform.Components.Component.SplitFullName(parentCompName);
				Platform.Components.Component comp = parseItem.ComponentContext.FindComponent(compNameQualifiers[0], CompMask.M_ALL_COMPONENTS);
				SelectionVariable selVar = comp as SelectionVariable;
				if (selVar != null)
				{
					comp = (compNameQualifiers.Length > 1)
						? comp.FindChildComponent(compNameQualifiers[1], CompMask.M_ALL_OPTION_SOURCES)
						: selVar.BuiltIn;
				}
				// A component that was not found is null and fails both type tests, so it lands in
				// the error branch.
				if (comp is IScriptComponent || comp is IRecordComponent)
				{
					_parentComp = comp;
				}
				else
				{
					// requested parent comp name was not found
					SetError("Unsupported parent component type", NO_SCANNER_POS);
					return false;
				}
			}
			else
			{
				_parentComp = null;
			}

			ParseItem(parseItem);
			return !ErrorSet();
		}

		/// <summary>
		/// Applies only to the locals of the script component chosen as parent. The replacement is
		/// escaped when the token sits inside a format string, so it reads back the same way.
		/// </summary>
		protected override void ScanLocalRef(IScriptComponent scriptComp, bool isParam, int index, IScanner scanner, bool isEscaped = false)
		{
			string origName = scriptComp.GetLocalName(isParam, index);

			if (_parentComp == scriptComp && _findReplaceNameList.TryGetValue(origName, out string replacedName))
			{
				_nameRefCount++;
				if (origName != replacedName && !_isReadOnly)
				{
					scanner.SetTokenText(isEscaped
						? FormatUtil.EscapeFormatString(replacedName)
						: replacedName);
				}
			}
		}

		/// <summary>
		/// Scanner-based column reference: the column's declared name is looked up by index, and
		/// the token under the scanner is overwritten.
		/// </summary>
		protected override void ScanColumnRef(IRecordComponent recordComp, Platform.Components.Component[] recordCompLocation,
											  int index, IScanner scanner, bool isEscaped = false)
		{
			string origName = recordComp.GetLocalName(index);

			if (_parentComp == recordComp && _findReplaceNameList.TryGetValue(origName, out string replacedName))
			{
				_nameRefCount++;
				if (origName != replacedName && !_isReadOnly)
				{
					scanner.SetTokenText(isEscaped
						? FormatUtil.EscapeFormatString(replacedName)
						: replacedName);
				}
			}
		}

		/// <summary>
		/// Ref-site variant: the name comes from the site and is written back through it, rather
		/// than through the scanner.
		/// </summary>
		protected override void ScanColumnRef(IRecordComponent recordComp, 
			Platform.Components.Component[] recordCompLocation, CompRefSite refSite)
		{
			string origName = refSite.GetCompName();

			if (_parentComp == recordComp && _findReplaceNameList.TryGetValue(origName, out string replacedName))
			{
				_nameRefCount++;
				if (origName != replacedName && !_isReadOnly)
				{
					refSite.SetCompName(replacedName);
				}
			}
		}

		/// <summary>
		/// Renames only in a global rename, that is with no parent component. The component is
		/// always resolved by its original name, because the library is renamed only after
		/// scanning.
		/// </summary>
		protected override Platform.Components.Component ScanComponentRef(CompRefSite refSite, CompMask compMask, bool mergeRef = false, CompType undefCompType = CompType.lastType)
		{
			string origName = refSite.GetCompName();

			if (_parentComp == null && _findReplaceNameList.TryGetValue(origName, out string replacedName))
			{
				// Without conversion, every match is applied. With conversion, only merge
				// references qualify, and a LIST-prefixed replacement only when the token starts
				// at offset 0.
				if (!_convertMultipleChoice || mergeRef && (!replacedName.StartsWith(ListPrefix) || GetTokenStart() == 0))
				{
					if (_convertMultipleChoice && _mcRefUpdater == null)
					{
						// The recorded range is the last origName.Length characters of the span
						// the replacement will occupy. For example, "Pets" replaced by "LIST Pets"
						// at token start 0 gives the range 5..9, where "Pets" will sit after the
						// prefix.
						_mcRefUpdater = new MCRefUpdater(_parseItem.ComponentContext, _scanner, _mcFormats, origName, _createTextVar);
						_mcRefUpdater.OnNext(Token.identTkn, origName,
							ScriptRange.Create(GetTokenStart() + replacedName.Length - origName.Length, GetTokenStart() + replacedName.Length));
					}

					_nameRefCount++;
					if (origName != replacedName && !_isReadOnly)
					{
						// We can't change the name of SelectionVarCompRefSites and DialogItemCompRefSites 
						// because things get out of sync and we can't find the component later.
						// However, we can re-set the name after all the components have been renamed.
						if (refSite is SelectionVarCompRefSite || refSite is DialogItemCompRefSite)
						{
							// EndParse applies these names after all components have been renamed.
							_delayedRefSites.Add(Tuple.Create(refSite, replacedName));
						}
						else
						{
							refSite.SetCompName(replacedName);
						}
					}
				}
			}

			// Returning the resolved component lets the base parser go on validating the reference
			// as usual.
			return ScanComponent(origName, compMask, undefCompType);
		}

		/// <summary>
		/// After the base scan, an image dialog element's file path is passed through the path
		/// replacement list.
		/// </summary>
		protected override void ScanVariable(Platform.Components.Component var)
		{
			base.ScanVariable(var);

			if (var.CompType == CompType.staticTextType && ((IDialogItem)var).Type == DialogItemType.ImageDialogElement)
			{
				string imageFile = ((Platform.Components.DialogElements.ImageDialogElement)var).ImageFile;
				// FindReplaceFilename counts the match before the component's read-only flag is
				// checked, so read-only images still add to TmplRefCount.
				if (FindReplaceFilename(imageFile, out string replacedImageFile) && !var.IsReadOnly)
				{
					if (imageFile != replacedImageFile && !_isReadOnly)
					{
						((Platform.Components.DialogElements.ImageDialogElement)var).ImageFile = replacedImageFile;
					}
				}
			}
		}

		/// <summary>
		/// Component properties are scanned only for component-library parses; templates and script
		/// items skip them.
		/// </summary>
		protected override void ScanComponentProps(Platform.Components.Component comp)
		{
			if (ParsingTemplate() || _baseParseItem.ParseItemType == ParseItemType.ScriptItem)
			{
				// Do not scan component props when parsing templates or script items.
			}
			else
			{
				base.ScanComponentProps(comp);
			}
		}

		/// <summary>
		/// Records the bare name with the expected type, so that unresolved references can still be
		/// listed.
		/// </summary>
		protected override void LogUndefinedComp(string compName, CompMask compMask, CompType undefCompType)
		{
			// For performance, don't call GetQualifiedName on the component.
			// It's not needed in this implementation.
			_compList.Add(new ParserCompListEntry(compName, undefCompType));
		}

		/// <summary>
		/// Read-write mode is needed so that TemplateField can push rewritten field text back
		/// through _formProc.
		/// </summary>
		protected override FormProcMode GetFormProcMode()
		{
			return FormProcMode.TEMPLATE_READ_WRITE;
		}

		/// <summary>
		/// Delayed renames and template properties are applied before the save, so the saved
		/// template includes them. A save failure becomes a parse error carrying the form
		/// processor's message.
		/// </summary>
		protected override void OnEndParseTemplate()
		{
			base.OnEndParseTemplate();
			EndParse();

			if (ContParsing() && _tmplModified && _autoSave && !_formProc.Save())
			{
				SetError(_formProc.GetErrorText(), NO_SCANNER_POS);
			}
		}

		/// <summary>
		/// Component libraries have no template to save, so only EndParse runs.
		/// </summary>
		protected override void OnEndParseCompLib()
		{
			base.OnEndParseCompLib();
			EndParse();
		}

		/// <summary>
		/// First scans every component by name so that references are counted. Then, unless only
		/// references are wanted or the run is read-only, it renames the matched components, or the
		/// parent's parameters, locals or fields.
		/// </summary>
		protected override void OnParseCompLibItem(ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			ComponentCollection compLib = _parseItem.GetEffectiveCompLib();
			List<Platform.Components.Component> list = new(compLib.Count);
			string name, replacedName;

			// We loop twice: once to find all the component references, then a second to perform the component name edits.
			// The components must be updated apart so that loop iteration doesn't break when comps get added or removed.

			foreach (var comp in compLib)
			{
				// Renaming swaps components in and out of compLib, so the second loop iterates
				// this copy.
				list.Add(comp); // copy list for iteration
				ScanComponent(comp.Name, Platform.Components.Component.CompTypeToMask(comp.CompType), CompType.lastType);
			}

			// References were already handled by scanning, and the components themselves must stay
			// unchanged.
			if (_updateRefsOnly || _isReadOnly)
			{
				return;
			}

			if (_parentComp == null) // global rename
			{
				// Rename components
				foreach (var comp in list)
				{
					// Skips empty replacements and no-op renames, and never touches a read-only
					// library or component.
					if (_findReplaceNameList.TryGetValue(comp.Name, out replacedName)
						&& comp.Name != replacedName
						&& !string.IsNullOrEmpty(replacedName)
						&& !compLib.IsReadOnly
						&& !comp.IsReadOnly)
					{
						// Create a copy of comp then set its name to the new name and swap it in for comp
						var clone = comp.DeepCopy(false);
						// A renamed copy is swapped in for the component, rather than its Name
						// being set in place.
						clone.Name = replacedName;
						if (clone.CompType == Platform.Components.CompType.staticTextType)
						{
							var dialogElement = (Platform.Components.DialogElements.DialogElement)clone;
							// Turning off automatic naming keeps the new name from being
							// regenerated on the copied dialog element.
							dialogElement.GenerateNameAutomatically = false;
						}
						// Groups the removal and the re-add into one undo step, so undoing
						// restores the original component whole.
						using (compLib.UndoGroup())
						{
							compLib.RemoveComponent(comp);
							compLib.AddComponent(clone);
						}
					}
				}
			}
			else // local rename - could only rename form item's input params and local vars or table columns
			{
				var scriptComp = _parentComp as IScriptComponent;
				if (scriptComp != null)
				{
					using (compLib.UndoGroup())
					{
						// Parameter declarations that match count as references too, alongside the
						// uses counted while scanning.
						for (int i = 0; i < scriptComp.GetParamsCount(); i++)
						{
							name = scriptComp.GetLocalName(true, i);
							if (_findReplaceNameList.TryGetValue(name, out replacedName)
							    && !string.IsNullOrEmpty(replacedName))
							{
								_nameRefCount++;
								if (name != replacedName && !compLib.IsReadOnly && !scriptComp.IsReadOnly && !_isReadOnly)
								{
									scriptComp.GetParam(i).Name = replacedName;
								}
							}
						}

						// Local variables are indexed separately from parameters, and
						// GetLocalName(false, i) reads them.
						for (int i = 0; i < scriptComp.GetLocalVarsCount(); i++)
						{
							name = scriptComp.GetLocalName(false, i);
							if (_findReplaceNameList.TryGetValue(name, out replacedName)
							    && !string.IsNullOrEmpty(replacedName))
							{
								_nameRefCount++;
								if (name != replacedName && !compLib.IsReadOnly && !scriptComp.IsReadOnly && !_isReadOnly)
								{
									scriptComp.GetLocalVar(i).Name = replacedName;
								}
							}
						}
					}
				}
				// ReSharper disable once ConvertIfStatementToNullCheck
				else if (_parentComp is IRecordComponent recordComp)
				{
					using (compLib.UndoGroup())
					{
						// Record or table fields are renamed in place, by index, within a single
						// undo group.
						for (int i = 0; i < recordComp.FieldsCount; i++)
						{
							name = recordComp.GetLocalName(i);
							if (_findReplaceNameList.TryGetValue(name, out replacedName)
							    && !string.IsNullOrEmpty(replacedName))
							{
								_nameRefCount++;
								if (name != replacedName && !compLib.IsReadOnly && !recordComp.IsReadOnly && !_isReadOnly)
								{
									recordComp.Fields[i].Name = replacedName;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A script item is scanned from its own text scanner. The first token is read here so that
		/// FindReplaceScript starts on it.
		/// </summary>
		protected override void OnParseScriptItem(string script, CompType compType)
		{
			_scanner = ScannerFactory.CreateTextScanner(script);
			GetNextToken(true);

			// The whole rewritten source replaces the script only when a token actually changed.
			if (FindReplaceScript() && !_scriptComp.IsReadOnly && !_isReadOnly)
			{
				_scriptComp.Script = _scanner.GetSourceText();
			}
		}

		/// <summary>
		/// The base call returns the text with its literals processed. Title, prompt, resource and
		/// the other text overrides below all write back only when the text changed and the
		/// component is writable.
		/// </summary>
		protected override string ParseTitleText(Platform.Components.Component pCmp, string text, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParseTitleText(pCmp, text, dotCmdParsed, parsePurpose);
			if (ContParsing())
			{
				string oldText = pCmp.Title;
				if (newText != oldText && !pCmp.IsReadOnly)
				{
					pCmp.Title = newText;
				}
			}
			return newText;
		}

		protected override string ParsePromptText(Platform.Components.Component pCmp, string text, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParsePromptText(pCmp, text, dotCmdParsed, parsePurpose);
			if (ContParsing())
			{
				string oldText;
				// The component type order decides the owner of the prompt: types below
				// textVarType are Variables, variableListType is a Dialog, and any other type is
				// read as a DataBase. The write branch below repeats the same split.
				if (pCmp.CompType < CompType.textVarType)
				{
					oldText = ((Variable)pCmp).Prompt;
				}
				else if (pCmp.CompType == CompType.variableListType)
				{
					oldText = ((Dialog)pCmp).ChildPrompt;
				}
				else
				{
					oldText = ((DataBase)pCmp).Prompt;
				}

				if (newText != oldText && !pCmp.IsReadOnly)
				{
					if (pCmp.CompType < CompType.textVarType)
					{
						((Variable)pCmp).Prompt = newText;
					}
					else if (pCmp.CompType == CompType.variableListType)
					{
						((Dialog)pCmp).ChildPrompt = newText;
					}
					else
					{
						((DataBase)pCmp).Prompt = newText;
					}
				}
			}
			return newText;
		}

		protected override string ParseResourceText(Platform.Components.Component pCmp, string text, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParseResourceText(pCmp, text, dotCmdParsed, parsePurpose);
			if (ContParsing())
			{
				Resource resource = null;
				// Resource text is updated only for text-type resources, and only when neither the
				// component nor the resource is read-only.
				if (pCmp.CompType < CompType.textVarType || pCmp.CompType == CompType.variableListType)
				{
					resource = ((Variable)pCmp).HasResource() ? ((Variable)pCmp).Resource : null;
				}
				else
				{
					resource = ((DataBase)pCmp).HasResource() ? ((DataBase)pCmp).Resource : null;
				}

				if (resource != null && resource.ResourceType == ResourceType.Text
				    && newText != resource.Text
				    && !pCmp.IsReadOnly && !resource.IsReadOnly)
				{
					resource.Text = newText;
				}
			}
			return newText;
		}

		protected override string ParseMCOptionPromptText(MultipleChoiceVariable mcVar, int index, string text, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParseMCOptionPromptText(mcVar, index, text, dotCmdParsed, parsePurpose);
			// Each option prompt is compared and written back by its index.
			if (ContParsing() && newText != mcVar.Options[index].Prompt && !mcVar.IsReadOnly)
			{
				mcVar.Options[index].Prompt = newText;
			}
			return newText;
		}

		protected override string ParseMCOptionResourceText(MultipleChoiceVariable mcVar, int index, string text, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParseMCOptionResourceText(mcVar, index, text, dotCmdParsed, parsePurpose);
			if (ContParsing())
			{
				Option option = mcVar.Options[index];
				Resource resource = option.HasResource() ? option.Resource : null;

				if (resource != null && resource.ResourceType == ResourceType.Text
				    && newText != resource.Text
				    && !mcVar.IsReadOnly && !resource.IsReadOnly)
				{
					resource.Text = newText;
				}
			}
			return newText;
		}

		protected override string ParseMCFormatChoiceText(MultipleChoiceFormat mcFormat, int index, string text, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParseMCFormatChoiceText(mcFormat, index, text, dotCmdParsed, parsePurpose);
			// Choice text is replaced in the format's choice list at the same index.
			if (ContParsing() && newText != mcFormat.Choices[index] && !mcFormat.IsReadOnly)
			{
				mcFormat.Choices[index] = newText;
			}
			return newText;
		}

		protected override string ParseDBCommandText(Platform.Components.DataBase database, string text, IntRef unansMergeCount = null, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParseDBCommandText(database, text, unansMergeCount, dotCmdParsed, parsePurpose);
			if (ContParsing() && newText != database.CommandText && !database.IsReadOnly)
			{
				// The command type is kept: user-written commands stay custom, and all others are
				// stored as table commands.
				database.SetCommandText(newText, database.IsUserCommand ? Platform.Components.DataBase.CommandType.CTYPE_CUSTOM : Platform.Components.DataBase.CommandType.CTYPE_TABLE);
			}
			return newText;
		}

		protected override string ParseRepeatTitleText(Platform.Components.Dialog dialog, string text, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParseRepeatTitleText(dialog, text, dotCmdParsed, parsePurpose);
			if (ContParsing() && newText != dialog.RepeatTitle && !dialog.IsReadOnly)
			{
				dialog.RepeatTitle = newText;
			}
			return newText;
		}

		protected override string ParseAddIterationButtonText(Platform.Components.Dialog dialog, string text, BoolRef dotCmdParsed = null, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string newText = base.ParseAddIterationButtonText(dialog, text, dotCmdParsed, parsePurpose);
			if (ContParsing() && newText != dialog.AddIterationButtonText && !dialog.IsReadOnly)
			{
				dialog.AddIterationButtonText = newText;
			}
			return newText;
		}

		/// <summary>
		/// In plain-text form templates, a trailing '|' is stripped before scanning so that it is
		/// not read as part of the field. For example, "Name|" is scanned as "Name".
		/// </summary>
		protected override void SetScanSourceText(string sourceText)
		{
			_deleteEndOfPara = false;
			if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
			{
				if (sourceText.Length > 0 && sourceText[sourceText.Length - 1] == '|')
				{
					sourceText = sourceText.Substring(0, sourceText.Length - 1);
				}
				else
				{
					_deleteEndOfPara = true;
				}
			}
			_scanner.SetSourceText(sourceText);
		}

		/// <summary>
		/// Writes the rewritten field back. In plain-text templates the stripped bar is restored
		/// after a space, so "Name|" renamed to "NewName" is written as "NewName |". If the field
		/// never had a bar, nothing is added.
		/// </summary>
		protected override void TemplateField(string fieldText)
		{
			if (FindReplaceField() && !_isReadOnly)
			{
				fieldText = _scanner.GetSourceText();
				if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT && !_deleteEndOfPara)
				{
					if (fieldText.Length > 0 && fieldText[fieldText.Length - 1] != ' ')
					{
						fieldText += " ";
					}
					fieldText += "|";
				}
				_formProc.SetFieldText(fieldText);
				_tmplModified = true;
			}
		}

		/// <summary>
		/// Text fields are written back as scanned, with no end-of-paragraph handling.
		/// </summary>
		protected override void TextField()
		{
			if (FindReplaceField() && !_isReadOnly)
			{
				_formProc.SetFieldText(_scanner.GetSourceText());
			}
		}

		/// <summary>
		/// Computed variable scripts are rewritten through the same token loop that script items
		/// use.
		/// </summary>
		protected override void CompVarScript(ComputedVariable compVar)
		{
			if (FindReplaceScript() && !compVar.IsReadOnly && !_isReadOnly)
			{
				compVar.Script = _scanner.GetSourceText();
			}
		}

		protected override void DialogScript(Platform.Components.Dialog dialog)
		{
			if (FindReplaceScript() && !dialog.IsReadOnly && !_isReadOnly)
			{
				dialog.Script = _scanner.GetSourceText();
			}
		}

		/// <summary>
		/// Walks one merge field token by token. Tokens after the first colon are read as format
		/// tokens, and each further colon raises the nesting level. Identifiers are routed to
		/// local, column or component reference handling. Returns true only when the scanner text
		/// changed and no error was set.
		/// </summary>
		bool FindReplaceField()
		{
			Token prevToken = _token;
			int formatTokenNestingLevel = 1;
			bool processingFormatTokens = false;
			NameDetector detector = new(_parseItem.ComponentContext, _scanner, _scriptComp, _optSrcComp, _optSrcCompLocation);
			NameKind nameKind = default;
			bool detectedNameType = false;
			bool undefined;
			string name;
			IRecordComponent recordComp = null;
			Platform.Components.Component[] recordCompLocation = null;
			int index = 0;
			// Each field starts without a recorder, so tokens from an earlier field are never
			// replayed.
			_mcRefUpdater = null;

			// ReSharper disable once AssignNullToNotNullAttribute
			if (_convertMultipleChoice && !_createTextVar && prevToken == Token.identTkn)
			{
				_mcRefUpdater = new MCRefUpdater(
					_parseItem.ComponentContext,
					_scanner,
					_mcFormats,
					_findReplaceNameList.Keys.FirstOrDefault(),
					_createTextVar);
			}

			while (ContParsing() && _token != Token.endOfSrcTkn)
			{
				if (!processingFormatTokens)
				{
					// Name kinds are detected only outside format tokens, and the last detection
					// is reused while inside a format.
					detectedNameType = detector.TryDetectName(_token, out nameKind, out undefined, out name, out recordComp, out recordCompLocation, out index);
				}

				// Every token is recorded with its current range, so MCRefUpdater can find it
				// again after the loop.
				_mcRefUpdater?.OnNext(_token, _token == Token.identTkn && processingFormatTokens ? GetFormatTokenText() : GetTokenText(), GetTokenRange());

				if (_token == Token.identTkn)
				{
					string mergeField = processingFormatTokens ? GetFormatTokenText() : GetTokenText();
					// True only inside a format when UseFormatComponents() is false. The same flag
					// chooses escaped replacement text for local and column references.
					bool useFormatComponents = processingFormatTokens && !UseFormatComponents();

					// is it an undefined script or record comp reference? (we don't verify it for real until the scanner has seen all the comps)
					if (prevToken == Token.qualifiedFieldStartTkn && processingFormatTokens && (formatTokenNestingLevel == 2 || formatTokenNestingLevel == 3))
					{
						string tmp = mergeField;
						string qual = string.Empty;
						if (tmp.Length > 0) qual = tmp.Substring(0, 1);
						tmp = tmp.Substring(1, tmp.Length - 1);
						if ((_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(tmp, out var _, out var _))
						    || (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(tmp, out var _)))
						{
							// skip script and record comps (otherwise LogUndefinedComp will be called)
						}
						else
						{
							ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, tmp, qual, null, useFormatComponents), CompMask.M_ALL_COMPONENTS);
						}
					}
					else if (!processingFormatTokens && _scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(mergeField, out bool isParam, out int locIndex))
					{
						if (detectedNameType)
						{
							if (nameKind == (isParam ? NameKind.Parameter : NameKind.LocalVariable))
							{
								ScanLocalRef(_scriptComp, isParam, locIndex, _scanner, useFormatComponents);
							}
						}
					}
					else if (!processingFormatTokens && _optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(mergeField, out locIndex))
					{
						if (_optSrcComp is IRecordComponent recordComp2)
						{
							if (detectedNameType)
							{
								if (nameKind == (recordComp2.CompType == CompType.tableVarType ? NameKind.TableColumn : NameKind.RecordField))
								{
									ScanColumnRef(recordComp2, _optSrcCompLocation, locIndex, _scanner, useFormatComponents);
								}
							}
						}
						else if (_optSrcComp is Platform.Components.Dialog)
						{
							ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, mergeField, null, null, useFormatComponents), CompMask.M_ALL_COMPONENTS);
						}
					}
					else if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(mergeField, out var _, out var _)
					         || _optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(mergeField, out var _))
					{
						// skip script and record comps (otherwise LogUndefinedComp will be called)
					}
					else if (processingFormatTokens)
					{
						// Tokens in the format are component references, but we don't care about the global list variable used
						// when a MC list variable is the qualifier
						ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, mergeField, null, null, useFormatComponents), CompMask.M_ALL_COMPONENTS);
					}
					else
					{
						// The detector decides: a component name goes through the merge-ref path,
						// and a column of a detected record is renamed by index.
						if (detectedNameType && nameKind == NameKind.Component)
						{
							ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, mergeField, null, null, useFormatComponents), CompMask.M_ALL_COMPONENTS, true, CompType.lastType);
						}
						else if (detectedNameType && recordComp != null && (nameKind == NameKind.TableColumn || nameKind == NameKind.RecordField))
						{
							ScanColumnRef(recordComp, recordCompLocation, index, _scanner, useFormatComponents);
						}
					}
				}
				else if (_token == Token.textTkn)
				{
					// Literal text may contain nested references. When processing changes it, the
					// result is re-encoded as a literal into the token.
					string s = GetTokenText();
					string sRes = ParseLiteralText(s);
					if (ContParsing() && sRes != s)
					{
						_scanner.SetTokenText(Util.StrToHDScriptLiteral(sRes));
					}
				}
				else if (_token == Token.assembleTkn)
				{
					// The token after assemble is read without the normal flag, so the path
					// literal is taken as one text token.
					GetNextToken(false);
					if (_token == Token.textTkn && _bLookInAssembles)
					{
						FindReplaceFilename();
					}
				}
				else if (_token == Token.insertTkn)
				{
					GetNextToken(false);
					if (_token == Token.textTkn)
					{
						FindReplaceFilename();
					}
				}
				else if (_token == Token.colonTkn)
				{
					// The first colon switches into format mode, and later colons only deepen the
					// nesting level.
					if (!processingFormatTokens)
					{
						// start nested level of processing the format
						processingFormatTokens = true;
					}
					else
					{
						// increase nesting level
						formatTokenNestingLevel += 1;
					}
				}

				// Format mode needs the format tokenizer until the end of the field.
				if (processingFormatTokens)
				{
					GetNextFormatToken();
				}
				else
				{
					GetNextToken(true);
				}
			}
			if (_mcRefUpdater != null)
			{
				// The recorder rewrites the field here, after scanning is done. A refusal, such as
				// a format on a text variable, becomes a parse error.
				if (!_mcRefUpdater.OnEnd(out string errMsg))
				{
					SetError(errMsg, NO_SCANNER_POS);
				}
				// Cleared so that ScanComponentRef creates a fresh recorder for the next field.
				_mcRefUpdater = null;
			}

			return ContParsing() && _scanner.SourceTextModified();
		}

		/// <summary>
		/// The script counterpart of FindReplaceField, with no format mode. Identifiers, literals,
		/// file paths and the names after block keywords are handled, and every iteration ends by
		/// advancing one token.
		/// </summary>
		bool FindReplaceScript()
		{
			NameDetector detector = new(_parseItem.ComponentContext, _scanner, _scriptComp, _optSrcComp, _optSrcCompLocation);
			bool detectedNameType;
			Platform.Components.Component[] location = null;

			while (ContParsing() && _token != Token.endOfSrcTkn)
			{
				detectedNameType = detector.TryDetectName(_token, out var nameKind, out var _, out var _,
					out var recordComp, out location, out var index);

				switch (_token)
				{
					case Token.identTkn:
						// A local name is renamed only when the detected kind matches the
						// parameter or local it resolves to.
						if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out bool isParam, out int locIndex))
						{
							if (detectedNameType)
							{
								if (nameKind == (isParam ? NameKind.Parameter : NameKind.LocalVariable))
								{
									ScanLocalRef(_scriptComp, isParam, locIndex, _scanner);
								}
							}
						}
						else if (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out locIndex))
						{
							// Option-source locals are columns for records and components for
							// dialogs, mirroring FindReplaceField.
							if (_optSrcComp is IRecordComponent recordComp2)
							{
								if (detectedNameType)
								{
									if (nameKind == (recordComp2.CompType == CompType.tableVarType ? NameKind.TableColumn : NameKind.RecordField))
									{
										ScanColumnRef(recordComp2, _optSrcCompLocation, locIndex, _scanner);
									}
								}
							}
							else if (_optSrcComp is Platform.Components.Dialog)
							{
								if (detectedNameType && nameKind == NameKind.Component)
								{
									ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, null, null, null, false), CompMask.M_ALL_COMPONENTS);
								}
							}
						}
						else if (detectedNameType && nameKind == NameKind.Component)
						{
							ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, null, null, null, false), CompMask.M_ALL_COMPONENTS);
						}
						else if (detectedNameType && recordComp != null)
						{
							if (nameKind == NameKind.TableColumn || nameKind == NameKind.RecordField)
							{
								ScanColumnRef(recordComp, location, index, _scanner);
							}
						}
						break;
					case Token.textTkn:
					{
						string s = GetTokenText();
						string sRes = ParseLiteralText(s);
						if (ContParsing() && sRes != s)
						{
							_scanner.SetTokenText(Util.StrToHDScriptLiteral(sRes));
						}
					}
					break;
					case Token.assembleTkn:
						GetNextToken(false);
						// As in fields, a path after assemble is replaced only when assembles are
						// searched.
						if (_token == Token.textTkn && _bLookInAssembles)
						{
							FindReplaceFilename();
						}
						break;
					case Token.insertTkn:
						GetNextToken(false);
						if (_token == Token.textTkn)
						{
							FindReplaceFilename();
						}
						break;
					case Token.askTkn:
					case Token.answeredTkn:
					case Token.grayTkn:
					case Token.ungrayTkn:
					case Token.hideTkn:
					case Token.requireTkn:
					case Token.concealTkn:
					case Token.exposeTkn:
					case Token.showTkn:
						// Block keywords are followed by a component name, which is scanned unless
						// it is a text literal or a local name.
						GetNextToken();
                        switch (_token)
                        {
                            case Token.textTkn:
                                break;
                            default:
                                // Local names are skipped here so they are not logged as undefined
                                // components.
                                if ((_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out bool _, out int _))
									|| (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out int _)))
								{
									// skip script and record comps (otherwise LogUndefinedComp will be called)
                                }
                                else
                                {
                                    ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, GetTokenText(), null, null, false), CompMask.M_ALL_COMPONENTS);
                                }
                                break;
                        }
                        break;
                    // These tokens don't have a component following them (e.g. don't treat these as a block keyword / component name pair)
                    case Token.endRepeatTkn:
                    case Token.endWhileTkn:
                    case Token.endSpanTkn:
                    case Token.endInsertTkn:
                    case Token.elseTkn:
                    case Token.endIfTkn:
                    case Token.endTkn:
                    case Token.nextTkn:
                        // These keywords take no name, so the next token is not consumed as one.
                        break;
                }
                // All other tokens fall through and are treated generically
                GetNextToken();
			}

			return ContParsing() && _scanner.SourceTextModified();
		}

		/// <summary>
		/// Rewritten cell text replaces the stored cell unless the table is read-only.
		/// </summary>
		protected override string ScanFixedTableDataCell(Platform.Components.FixedTable fixedTable, Platform.Components.Component[] location, int row, int col, string prefixMsg, out Value keyValue)
		{
			string origVal = fixedTable.GetCell(row, col);
			string scannedVal = base.ScanFixedTableDataCell(fixedTable, location, row, col, prefixMsg, out keyValue);
			if (scannedVal != origVal && !fixedTable.IsReadOnly)
			{
				fixedTable.SetCell(row, col, scannedVal);
			}
			return scannedVal;
		}

		/// <summary>
		/// A changed display column is stored back on the selection variable.
		/// </summary>
		protected override string ScanSelectionVariableDisplayColumn(SelectionVariable selVar)
		{
			string oldVal = selVar.DisplayColumn;
			string newVal = base.ScanSelectionVariableDisplayColumn(selVar);
			if (newVal != oldVal && !selVar.IsReadOnly)
			{
				selVar.DisplayColumn = newVal;
			}
			return newVal;
		}

		/// <summary>
		/// Returns the processed text as the operand's value and advances past the literal, after
		/// writing the re-encoded literal into the source.
		/// </summary>
		protected override Value TextLitOperand()
		{
			string s = GetTokenText();
			string sRes = ParseLiteralText(s);
			if (ContParsing() && sRes != s)
			{
				_scanner.SetTokenText(Util.StrToHDScriptLiteral(sRes));
			}
			Value val = new TextValue(sRes);
			GetNextToken();
			return val;
		}

		/// <summary>
		/// Resolves the path against the directory of the primary component file, or of the
		/// pointed-to one when there is none, and looks it up without switches. On a hit, the
		/// result is the original command line with its file name set from the replacement. With no
		/// list it returns the original path; with no match it returns null. Both cases return
		/// false.
		/// </summary>
		bool FindReplaceFilename(string origFilePath, out string replacedFilePath)
		{
			if (_findReplaceTmplList == null)
			{
				replacedFilePath = origFilePath;
				return false;
			}

			HDCmdLine origCmdLine = new(origFilePath);
			HDFileName ourFilename = new(!string.IsNullOrEmpty(_parseItem.PrimaryCmpFilePath) ? _parseItem.PrimaryCmpFilePath : _parseItem.PointedToCmpFilePath);
			HDCmdLine cmdLine = new(Util.MakeFullPath(origCmdLine.GetPathAndFileName(), ourFilename.GetPath()));
			cmdLine.SetSwitches(origCmdLine.GetSwitches());

			if (Util.GetFileType(cmdLine) == FileType.CPZip)
			{
				Util.NotImplemented();
			}
			else
			{
				cmdLine.ClearSwitches();
			}

			string rplFilePath;
			// Lookup keys are full command lines with switches cleared, so switches in the source
			// do not prevent a match.
			if (_findReplaceTmplList.TryGetValue(cmdLine.GetCmdLine(), out rplFilePath))
			{
				// Counted on each hit, even when the write-back is later skipped.
				_tmplRefCount++;
				HDCmdLine rplCmdLine = new(rplFilePath);
				origCmdLine.SetFileName(rplCmdLine.GetFileName());

				if (Util.GetFileType(rplCmdLine) == FileType.CPZip)
				{
					Util.NotImplemented();
				}

				replacedFilePath = origCmdLine.GetCmdLine();
				return true;
			}

			replacedFilePath = null;
			return false;
		}

		/// <summary>
		/// Replaces the path in the current text token, re-encoded as a literal.
		/// </summary>
		void FindReplaceFilename()
		{
			string filePath = GetTokenText();

			if (FindReplaceFilename(filePath, out string replacedFilePath))
			{
				if (filePath != replacedFilePath && !_isReadOnly)
				{
					_scanner.SetTokenText(Util.StrToHDScriptLiteral(replacedFilePath));
				}
			}
		}

		/// <summary>
		/// Checks each additional template for a template file type and for existence. An entry
		/// that fails sets an error and is skipped, and matched entries are replaced in the array.
		/// </summary>
		void ProcessAdditionalTemplateFiles()
		{
			string[] arrAdditTemplates = _baseParseItem.TemplateContext.TemplateProperties.AdditionalTemplates;
			bool bModified = false;

			// The loop stops as soon as parsing should not continue.
			for (int i = 0; ContParsing() && i < arrAdditTemplates.Length; i++)
			{
				HDFileName ourFilename = new(_baseParseItem.ItemFilePath);
				HDCmdLine cmdLine = new(Util.MakeFullPath(arrAdditTemplates[i], ourFilename.GetPath()));

				// we only allow TemplateTypes as additional templates
				FileType fileType = Util.GetFileType(cmdLine);
				if (fileType != FileType.HtmlTemplate && fileType != FileType.MSWordTemplate && fileType != FileType.WP6Template && fileType != FileType.HtmlTemplate
				    && fileType != FileType.RichTextTemplate && fileType != FileType.PlainTextTemplate && fileType != FileType.MSWordTemplateX && fileType != FileType.PlainTextTemplate
				    && fileType != FileType.AutomatorTemplate)
				{
					SetError(Resources.ADDITIONAL_TPL_INVALID_TYPE, NO_SCANNER_POS, cmdLine.GetFileName());
					continue;
				}
				else if (!cmdLine.CanAccess(HDFileName.ACCESS_EXISTS))
				{
					SetError(Resources.ADDITIONAL_TPL_CANNOT_ACCESS, NO_SCANNER_POS, cmdLine.GetFileName());
					continue;
				}

				if (FindReplaceFilename(arrAdditTemplates[i], out string replacedFilePath))
				{
					if (arrAdditTemplates[i] != replacedFilePath && !_isReadOnly)
					{
						arrAdditTemplates[i] = replacedFilePath;
						bModified = true;
					}
				}
			}
			// The property is reassigned only after a change, so its setter sees the edited array.
			if (bModified)
			{
				_baseParseItem.TemplateContext.TemplateProperties.AdditionalTemplates = arrAdditTemplates;
			}
		}

		/// <summary>
		/// Like ProcessAdditionalTemplateFiles, but any file type is accepted, and only existence
		/// is checked.
		/// </summary>
		void ProcessAdditionalFiles()
		{
			string[] arrOtherAdditFiles = _baseParseItem.TemplateContext.TemplateProperties.OtherAdditionalFiles;
			bool bModified = false;

			for (int i = 0; ContParsing() && i < arrOtherAdditFiles.Length; i++)
			{
				HDFileName ourFilename = new(_baseParseItem.ItemFilePath);
				HDCmdLine cmdLine = new(Util.MakeFullPath(arrOtherAdditFiles[i], ourFilename.GetPath()));

				// in this case, we don't check for valid additional file types... we really can have anything
				if (!cmdLine.CanAccess(HDFileName.ACCESS_EXISTS))
				{
					SetError(Resources.ADDITIONAL_FILE_CANNOT_ACCESS, NO_SCANNER_POS, cmdLine.GetFileName());
					continue;
				}

				if (FindReplaceFilename(arrOtherAdditFiles[i], out string replacedFilePath))
				{
					if (arrOtherAdditFiles[i] != replacedFilePath && !_isReadOnly)
					{
						arrOtherAdditFiles[i] = replacedFilePath;
						bModified = true;
					}
				}
			}
			if (bModified)
			{
				_baseParseItem.TemplateContext.TemplateProperties.OtherAdditionalFiles = arrOtherAdditFiles;
			}
		}

		/// <summary>
		/// The pointed-to component file is stored without directory or extension. Only the base
		/// name of the replacement is written, for example "dir\New.cmp" is stored as "New".
		/// </summary>
		void ProcessPointedToCmp()
		{
			if (Util.IsValidPointedToCmp(_baseParseItem.TemplateContext.TemplateProperties.PointedToCmp, out string cmp, out _))
			{
				string origCmp = cmp;

				if (FindReplaceFilename(origCmp, out string replacedCmp))
				{
					if (origCmp != replacedCmp && !_isReadOnly)
					{
						_baseParseItem.TemplateContext.TemplateProperties.PointedToCmp =
							Path.GetFileNameWithoutExtension(replacedCmp);
					}
				}
			}
		}

		/// <summary>
		/// Shared component files must be component files and must exist. The list is written back
		/// only when the component context is writable.
		/// </summary>
		void ProcessSharedCmps()
		{
			string[] arrSharedCmps = _baseParseItem.ComponentContext.Preferences.SharedCmp;
			bool modified = false;

			for (int i = 0; ContParsing() && i < arrSharedCmps.Length; i++)
			{
				HDFileName ourFilename = new(_baseParseItem.ItemFilePath);
				HDCmdLine cmdLine = new(Util.MakeFullPath(arrSharedCmps[i], ourFilename.GetPath()));

				FileType fileType = Util.GetFileType(cmdLine);
				if (fileType != FileType.ComponentFile)
				{
					SetError(Resources.SHARED_COMPONENT_FILE_IN_PREFERENCES_IS_INVALID, 
						NO_SCANNER_POS, cmdLine.GetFileName());
					continue;
				}
				if (!cmdLine.CanAccess(HDFileName.ACCESS_EXISTS))
				{
					SetError(Resources.SHARED_COMPONENT_FILE_IN_PREFERENCES_IS_NOTFOUND, 
						NO_SCANNER_POS, cmdLine.GetFileName());
					continue;
				}

				if (FindReplaceFilename(arrSharedCmps[i], out string replacedFilePath))
				{
					if (arrSharedCmps[i] != replacedFilePath && !_isReadOnly)
					{
						arrSharedCmps[i] = replacedFilePath;
						modified = true;
					}
				}
			}
			if (modified && !_baseParseItem.ComponentContext.IsReadOnly)
			{
				_baseParseItem.ComponentContext.Preferences.SharedCmp = arrSharedCmps;
			}
		}

		/// <summary>
		/// Finishes a parse. It applies the delayed ref-site renames, renames component names
		/// stored in template properties, and replaces paths in the template and preference file
		/// lists. Then it drops the lists of components and template references.
		/// </summary>
		void EndParse()
		{
			// Applied only now, once the components have their new names, so the sites can still
			// be matched.
			foreach (var (refSite, replacedName) in _delayedRefSites)
			{
				refSite.SetCompName(replacedName);
			}
			_delayedRefSites.Clear();

			if ((ParsingTemplate() || _baseParseItem.ParseItemType == ParseItemType.InterviewItem) 
				&& _parseItem.TemplateContext != null 
				&& !_parseItem.TemplateContext.TemplateProperties.IsReadOnly)
			{
				// The name is read through CustomInterviewOrINTERVIEW, but only CustomInterview is
				// written.
				if (_parseItem.TemplateProperties.UseInterviewComputation)
				{
					string origName = _parseItem.TemplateProperties.CustomInterviewOrINTERVIEW;
					if (!string.IsNullOrEmpty(origName) && _parentComp == null 
													 && _findReplaceNameList.TryGetValue(origName, out string replacedName))
					{
						_nameRefCount++;
						if (origName != replacedName && !_isReadOnly)
						{
							_parseItem.TemplateContext.TemplateProperties.CustomInterview = replacedName;
						}
					}
				}

				// The document title computation is renamed for every template type except WP6
				// templates.
				if (_parseItem.TemplateProperties.UseDocumentTitleComputation && Util.GetFileType(_parseItem.TemplateContext.FilePath) != FileType.WP6Template)
				{
					string origName = _parseItem.TemplateProperties.DocumentTitleComputation;
					if (!string.IsNullOrEmpty(origName) && _parentComp == null 
													 && _findReplaceNameList.TryGetValue(origName, out string replacedName))
					{
						_nameRefCount++;
						if (origName != replacedName && !_isReadOnly)
						{
							_parseItem.TemplateContext.TemplateProperties.DocumentTitleComputation = replacedName;
						}
					}
				}

				// The PDF condition is renamed only for MSWordTemplateX templates set to convert
				// on a condition.
				if (_parseItem.TemplateProperties.OutputAsPDFDecision == ConvertToPDFDecision.Condition 
				    && Util.GetFileType(_parseItem.TemplateContext.FilePath) == FileType.MSWordTemplateX)
				{
					string origName = _parseItem.TemplateProperties.OutputAsPDFCondition;
					if (!string.IsNullOrEmpty(origName) && _parentComp == null
					                                    && _findReplaceNameList.TryGetValue(origName, out string replacedName))
					{
						_nameRefCount++;
						if (origName != replacedName && !_isReadOnly)
						{
							_parseItem.TemplateContext.TemplateProperties.OutputAsPDFCondition = replacedName;
						}
					}
				}

				// Auxiliary-only templates store a repeat context name, which is renamed like a
				// global component.
				if (_parseItem.TemplateProperties.AuxiliaryTemplateOnly)
				{
					string origName = _parseItem.TemplateProperties.RepeatContext;
					if (!string.IsNullOrEmpty(origName) && _parentComp == null 
													 && _findReplaceNameList.TryGetValue(origName, out string replacedName))
					{
						_nameRefCount++;
						if (origName != replacedName && !_isReadOnly)
						{
							_parseItem.TemplateContext.TemplateProperties.RepeatContext = replacedName;
						}
					}
				}

				if (_findReplaceTmplList != null)
				{
					ProcessAdditionalTemplateFiles();
					ProcessAdditionalFiles();
					ProcessPointedToCmp();
				}
			}

			// Shared component preferences are processed whenever a path list was given, whether
			// or not a template was parsed.
			if (_findReplaceTmplList != null)
			{
				ProcessSharedCmps();
			}

			if (_compList != null)
			{
				_compList.Clear();
				_compList = null;
			}

			if (_tmplRefList != null)
			{
				_tmplRefList.Clear();
				_tmplRefList = null;
			}
		}

		/// <summary>
		/// Records the tokens of one field during scanning, then rewrites references to the target
		/// multiple choice variable. A bare reference or a number-pad format is turned into a
		/// column of the default merge list. Other formats become the column name, and comparison
		/// literals against a multi-select variable are wrapped in brackets.
		/// </summary>
		class MCRefUpdater
		{
			IComponentCollection _collection;
			IScanner _scanner;
			List<string> _mcFormats;
			string _mcName;
			bool _createTextVar;
			/// <summary>
			/// The field text captured at construction, used only in the refusal message.
			/// </summary>
			string _fieldText;

			readonly List<TokenData> _list = new();

			public MCRefUpdater(IComponentCollection collection, IScanner scanner, List<string> mcFormats,
								string mcName, bool createTextVar)
			{
				_collection = collection;
				_scanner = scanner;
				_mcFormats = mcFormats;
				_mcName = mcName;
				_createTextVar = createTextVar;
				_fieldText = _scanner.GetSourceText();
			}

			/// <summary>
			/// The range is stored as recorded, and ReplaceTokenAt trusts it later.
			/// </summary>
			public void OnNext(Token token, string tokenText, ScriptRange tokenRange)
			{
				_list.Add(new TokenData(token, tokenText, tokenRange));
			}

			/// <summary>
			/// Matches the recorded tokens against fixed shapes and rewrites them in place. Returns
			/// false with a message only when a text-variable conversion meets a format that cannot
			/// be carried over. When a shape has several edits, tokens are replaced from right to
			/// left, so earlier ranges still point at unshifted text.
			/// </summary>
			public bool OnEnd(out string errMsg)
			{
				StringBuilder sb = new();
				foreach (var data in _list)
				{
					sb.AppendLine($"\t{data.Token},\"{data.Text}\",{data.Range.StartPos},{data.Range.Length}");
				}
				string str = sb.ToString();
				Trace.WriteLine("MCRefUpdater.End token data:\n" + str);

				errMsg = string.Empty;

				// A field with no tokens needs no change.
				if (_list.Count == 0)
				{
					return true;
				}
				else if (_list[0].Token == Token.identTkn)
				{
					var mcVar = _collection.FindComponent(_list[0].Text, CompMask.M_ALL_VARIABLES) as MultipleChoiceVariable;
					if (mcVar != null && _list[0].Text == _mcName)
					{
						// A bare reference, alone or followed only by a switch, becomes a column
						// reference when a default merge list exists.
						if (_list.Count == 1 || (_list.Count > 1 && _list[1].Token == Token.generalSwitchTkn))
						{
							if (!string.IsNullOrEmpty(mcVar.DefaultMergeList) && !_createTextVar)
							{
								// Reference the default merge list as a column
								string column = NameChecker.FindValidColumnName(mcVar.DefaultMergeList);
								ReplaceTokenAt(_list[0].Token, _list[0].Range, $"{_list[0].Text}.{column}", false);
							}
						}
						else if (_list.Count > 2 && _list[1].Token == Token.colonTkn 
						                         && _list[2].Token == Token.colonTkn)
						{
							if (string.IsNullOrEmpty(mcVar.DefaultMergeList) || _createTextVar)
							{
								// No format needed or legal, remove the empty field
								ReplaceTokenAt(_list[1].Token, _list[1].Range, "", false);
							}
							else
							{
								// Reference the default merge list as a column
								string column = NameChecker.FindValidColumnName(mcVar.DefaultMergeList);
								ReplaceTokenAt(_list[1].Token, _list[1].Range, $".{column}", true);
							}
						}
						else if (_list.Count >= 3 && _list[1].Token == Token.colonTkn
						                          && _list[2].Token == Token.identTkn && !string.IsNullOrEmpty(_list[2].Text))
						{
							// A number-pad format is kept, and the same bare, empty and
							// following-format cases are then checked from position 3 onward.
							if (Components.FormatUtil.GetPadInfo(_list[2].Text, out char _, out int _, out _, out _, out _))
							{
								if (_list.Count == 3 || (_list.Count > 3 && _list[3].Token == Token.generalSwitchTkn))
								{
									if (!string.IsNullOrEmpty(mcVar.DefaultMergeList) && !_createTextVar)
									{
										// Reference the default merge list as a column
										string column = NameChecker.FindValidColumnName(mcVar.DefaultMergeList);
										ReplaceTokenAt(_list[0].Token, _list[0].Range, $"{_list[0].Text}.{column}", false);
									}
								}
								else if (_list.Count > 4 && _list[3].Token == Token.colonTkn 
								                         && _list[4].Token == Token.colonTkn)
								{
									if (string.IsNullOrEmpty(mcVar.DefaultMergeList) || _createTextVar)
									{
										// No format needed or legal, remove the empty field
										ReplaceTokenAt(_list[3].Token, _list[3].Range, "", false);
									}
									else
									{
										// Remove the empty field and reference the default merge list as a column
										string column = NameChecker.FindValidColumnName(mcVar.DefaultMergeList);
										ReplaceTokenAt(_list[3].Token, _list[3].Range, "", false);
										ReplaceTokenAt(_list[0].Token, _list[0].Range, $"{_list[0].Text}.{column}", false);
									}
								}
								else if (_list.Count >= 5 && _list[3].Token == Token.colonTkn
								                          && _list[4].Token == Token.identTkn && !string.IsNullOrEmpty(_list[4].Text))
								{
									// A second format after the pad is recorded in _mcFormats for
									// later conversion, then removed and referenced as a column.
									string tmp = _list[4].Text;
									_mcFormats.Add(tmp);

									if (_createTextVar)
									{
										errMsg = string.Format(Resources.CANNOT_CONVERT_MC_TO_TEXT_VARIABLE, _fieldText, tmp);
										return false;
									}
									else
									{
										// Remove the format and reference it as a column instead
										string column = NameChecker.FindValidColumnName(tmp);
										// Removes tokens 4 and 3 before editing token 0, so the
										// recorded ranges stay valid.
										ReplaceTokenAt(_list[4].Token, _list[4].Range, "", true);
										ReplaceTokenAt(_list[3].Token, _list[3].Range, "", false);
										ReplaceTokenAt(_list[0].Token, _list[0].Range, $"{_list[0].Text}.{column}", false);
									}
								}
							}
							else
							{
								// The format is not a NumberPad, so it may be an evaluation format or blank
								string tmp = _list[2].Text;
								// Recorded so the caller can convert this format.
								_mcFormats.Add(tmp);

								if (_createTextVar)
								{
									errMsg = string.Format(Resources.CANNOT_CONVERT_MC_TO_TEXT_VARIABLE, _fieldText, tmp);
									return false;
								}
								else
								{
									// Turn the format into a column reference
									string column = NameChecker.FindValidColumnName(tmp);
									// Replaces the format before the colon. For example,
									// "Pets:Short" becomes "Pets.Short", when FindValidColumnName
									// returns "Short" unchanged.
									ReplaceTokenAt(_list[2].Token, _list[2].Range, column, true);
									ReplaceTokenAt(_list[1].Token, _list[1].Range, ".", false);
								}
							}
						}
					}
				}
				else if (_list.Count >= 4 && _list[0].Token == Token.identTkn && _list[1].Token == Token.identTkn && _list[1].Text == _mcName
				         && (_list[2].Token == Token.equalTkn || _list[2].Token == Token.containsTkn))
				{
					if (_list[3].Token == Token.textTkn)
					{
						var mcVar = _collection.FindComponent(_list[1].Text, CompMask.M_ALL_VARIABLES) as MultipleChoiceVariable;
						if (mcVar != null && mcVar.MultipleSelect && !_createTextVar)
						{
							// wrap the compared text in brackets
							ReplaceTextTokenAt(_list[3].Range, "[", "]");
						}
					}
				}
				else if (_list.Count >= 4 && _list[0].Token == Token.identTkn && _list[1].Token == Token.textTkn
				         && (_list[2].Token == Token.equalTkn || _list[2].Token == Token.containsTkn))
				{
					if (_list[3].Token == Token.identTkn && _list[3].Text == _mcName)
					{
						var mcVar = _collection.FindComponent(_list[3].Text, CompMask.M_ALL_VARIABLES) as MultipleChoiceVariable;
						if (mcVar != null && mcVar.MultipleSelect && !_createTextVar)
						{
							// wrap the compared text in brackets
							ReplaceTextTokenAt(_list[1].Range, "[", "]");
						}
					}
				}
				return true;
			}

			/// <summary>
			/// Moves the scanner back to the recorded start and re-reads the token. If its kind no
			/// longer matches, the edit is skipped silently, and the text stays as it was.
			/// </summary>
			void ReplaceTokenAt(Token token, ScriptRange range, string s, bool isFormatToken = false)
			{
				string oldText = _scanner.GetSourceText();
				_scanner.SetScanPosition(range.StartPos);
				Token t = isFormatToken ? GetNextFormatToken() : _scanner.GetToken(true);
				if (t != token)
				{
					return;
				}
				_scanner.SetTokenText(s);
				string newText = _scanner.GetSourceText();
				Trace.WriteLine("MCRefUpdater.ReplaceTokenAt: oldText=\"" + oldText + "\", newText=\"" + newText + "\"");
			}

			/// <summary>
			/// Re-encodes the literal's text and places it between the prefix and postfix, so a
			/// compared value becomes a bracketed list entry.
			/// </summary>
			void ReplaceTextTokenAt(ScriptRange range, string prefix, string postfix, bool isFormatToken = false)
			{
				string oldText = _scanner.GetSourceText();
				_scanner.SetScanPosition(range.StartPos);
				Token t = isFormatToken ? GetNextFormatToken() : _scanner.GetToken(true);
				if (t != Token.textTkn)
				{
					return;
				}
				var text = _scanner.GetTokenText();
				_scanner.SetTokenText(prefix + Util.StrToHDScriptLiteral(text) + postfix);
				string newText = _scanner.GetSourceText();
				Trace.WriteLine("MCRefUpdater.ReplaceTextTokenAt: oldText=\"" + oldText + "\", newText=\"" + newText + "\"");
			}

			/// <summary>
			/// Reads a token with the format overload, passing ":" and the colon token. This
			/// matches how format tokens are read while the field is scanned.
			/// </summary>
			Token GetNextFormatToken()
			{
				Token[] _extraTokens = { Token.colonTkn };
				return _scanner.GetToken(":", _extraTokens);
			}

			/// <summary>
			/// An immutable snapshot of a token's kind, text and range, taken at the time it was
			/// recorded.
			/// </summary>
			private class TokenData
			{
				public TokenData(Token token, string text, ScriptRange range)
				{
					Token = token;
					Text = text;
					Range = range;
				}

				public Token Token { get; }
				public string Text { get; }
				public ScriptRange Range { get; }
			}
		}
	}
}
