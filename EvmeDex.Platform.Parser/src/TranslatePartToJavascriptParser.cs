/*
 * Translates one piece of a template project into JavaScript: a single component, a single
 * template field, or a template's properties. Each public static entry point checks its context,
 * builds a fresh parser plus empty dependency and error collections, and calls the matching
 * private instance method. That method binds the collections and output stream to parser fields
 * and sets the _translatingComponent and _translatingField flags before handing off to the base
 * parser. The overridden hooks read those flags to capture output, collect component references
 * and record errors, and the static method then packages the captured fields into a result object.
 */
#define PART_PARSER


using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;
using NameKind = EvmeDex.Platform.Utility.NameKind;

namespace EvmeDex.Platform.Parser
{
	public class TranslatePartToJavascriptParser : TranslateToJavascriptParser
	{
		public TranslatePartToJavascriptParser()
			: base()
		{
		}
		
		/// <summary>
		/// Takes a Component and translates it to Javascript via parsing.  
		/// </summary>
		/// <param name="component">Component to be translated.</param>
		/// <param name="componentContext">Component context for the specified component.</param>
		/// <param name="usePrettyFormatting"></param>
		/// <returns></returns>
		public static TranslatedComponent TranslateComponent(EvmeDex.Platform.Components.Component component, IComponentContext componentContext, bool usePrettyFormatting)
		{
			if (component == null)
				throw new System.ArgumentNullException("component");
			if (!component.IsReadOnly)
				throw new System.ArgumentException("Parameter 'component' must be read-only");
			if (componentContext == null)
				throw new System.ArgumentNullException("componentContext");
			if (!componentContext.IsReadOnly)
				throw new System.ArgumentException("Parameter 'componentContext' must be read-only");

			// Components that match none of the listed mask bits are not translated at all; the
			// method returns null instead of a TranslatedComponent, so callers must handle a null
			// result.
			if (!Component.Match(component, CompMask.M_VARIABLE_LIST | CompMask.M_ALL_VARIABLES | CompMask.M_TEXT_VAR | CompMask.M_ALL_FORMATS | CompMask.M_DATABASE))
				return null;

			// Translate it to JS
			TranslationOptions options = TranslationOptions.NoTranslationOptions;
			if (usePrettyFormatting)
				options |= TranslationOptions.UsePrettyFormatting;

#pragma warning disable 219
			// The same parse item serves both the name check below and the translation call, so
			// name errors and parse errors share one file path and context.
			var info = new CompParseItem(componentContext.FilePath, componentContext, component.Name, null);
#pragma warning restore 219
			TranslatePartToJavascriptParser parser = new TranslatePartToJavascriptParser();
			// These collections start empty and are filled by the base parser during translation,
			// then handed unchanged to the result. Trigger files and missing files compare paths
			// ignoring case, so "A.doc" and "a.doc" count as one entry.
			HashSet<FileDependency> dependencies = new HashSet<FileDependency>();
			HashSet<EvmeDex.Platform.Components.DataSource> dataSourceDependencies = new HashSet<EvmeDex.Platform.Components.DataSource>();
			Dictionary<string, DateTime?> triggerFiles = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);
			HashSet<string> missingFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			SourceCodeStream sourceCodeStream = new SourceCodeStream();
			IVarCollection varCollection = DummyVarCollection.Create();
			List<ErrorInfo> errors = new List<ErrorInfo>();
			// Setting _component makes the two-argument ProcessComponentReference ignore
			// references made from nested components. Setting _errors lets CheckIfError append
			// each error and continue, rather than stop at the first one.
			parser._component = component;
			parser._errors = errors;

			// Check this first
			errors.AddRange(GetComponentNameErrors(info, component));

			try
			{
				// A false return means the parser stopped with an error still set. Its text and
				// context become one more entry after any errors already collected through
				// CheckIfError.
				if (!parser.TranslateComponent(info, options, sourceCodeStream, varCollection, dependencies, dataSourceDependencies, triggerFiles, missingFiles))
				{
					errors.Add(new ErrorInfo(parser.GetParseErrorText(), parser.GetParseErrorContext()));
				}
			}
			catch (Exception ex)
			{
				// After the argument checks, exceptions are turned into an error entry, so callers
				// receive a result object rather than an exception.
				errors.Add(new ErrorInfo(string.Format("Translating component \"{0}\" failed: {1}", component.Name, ex.Message), parser.GetParseErrorContext()));
			}
			// Success requires an empty error list, whatever the source. For example, one invalid
			// parameter name with a clean parse still gives success == false.
			bool success = (errors.Count == 0);

			var dialog = componentContext.FindLinkedDialog(component);
			DataBase dataIndex = null;
			// On failure the captured output is replaced by neutral values: empty texts, an
			// auto-interview position of -1, indent 0, and the pretty setting the caller
			// requested.
			string emittedDefinition = success ? parser._emittedDefinition : string.Empty;
			int aiPos = success ? parser._aiPos : -1;
			bool aiPretty = success ? parser._aiPretty : usePrettyFormatting;
			int aiIndent = success ? parser._aiIndent : 0;
			string emittedMethods = success ? parser._emittedMethods : string.Empty;

			// Component references are passed even when translation failed, so a partial reference
			// list can still reach the result.
			return new TranslatedComponent(component, componentContext, usePrettyFormatting,
				errors, dialog, dataIndex, parser._componentRefs.Values,
				dependencies, dataSourceDependencies.Select(ds => ds.Snapshot()).ToList(), triggerFiles, missingFiles,
				emittedDefinition, aiPos, aiPretty, aiIndent, emittedMethods);
		}
		
		/// <summary>
		/// Takes a template field and translates it to Javascript via parsing
		/// </summary>
		/// <param name="fieldText">Template fields text to be translated.</param>
		/// <returns>A TranslatedTemplatField.</returns>
		public static TranslatedTemplateField TranslateTemplateField(string fieldText, ITemplateContext templateContext, bool usePrettyFormatting, int fieldNumber, string fieldLocation)
		{
			if (templateContext == null)
				throw new System.ArgumentNullException("templateContext");
			if (!templateContext.IsReadOnly)
				throw new System.ArgumentException("Parameter 'templateContext' must be read-only");
			// A null field text is treated as an empty field rather than rejected.
			if (fieldText == null)
				fieldText = string.Empty;

			// The factory and any form proc created from it are released in the finally block,
			// including when an exception occurs.
			var formProcFactory = CFormProcFactory.CreateFormProcFactory();
			TranslatePartToJavascriptParser parser = new TranslatePartToJavascriptParser();
			HashSet<FileDependency> dependencies = new HashSet<FileDependency>();
			IFormProc formProc = null;
			HashSet<EvmeDex.Platform.Components.DataSource> dataSourceDependencies = new HashSet<EvmeDex.Platform.Components.DataSource>();
			Dictionary<string, DateTime?> triggerFiles = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);
			HashSet<string> missingFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			SourceCodeStream sourceCodeStream = new SourceCodeStream();
			IVarCollection varCollection = DummyVarCollection.Create();
			ErrorInfo error;
			string emittedDefinition = null;

			try
			{
				string filePath = templateContext.FilePath;
				FileType filetype = Util.GetFileType(filePath);
				CParseItem parseItem;

				// Graphic templates build the field with its location. Intake templates throw, and
				// the catch below turns that into the returned error. Every other file type is
				// handled as a text template.
				if (filetype == FileType.AutomatorTemplate || filetype == FileType.AutomatorPdfTemplate)
				{
					const INSERT_FILE_ALLOWED allowed = INSERT_FILE_ALLOWED.TEMPLATE;
					var  tmplField = new TemplateField(fieldText, allowed, fieldLocation);
					var  fields = new TemplateField[] { tmplField };

					formProc = formProcFactory.CreateGraphicTemplateFieldFormProc(filetype, fields);
					IHotFormsSession hotFormsSession = new DummyHotFormsSession();
					parseItem = new GraphicTmplParseItem(filePath, templateContext, formProc, null, hotFormsSession, null);
				}
				else if (filetype == FileType.IntakeTemplate)
				{
					throw new Exception("Intake templates cannot have fields.");
				}
				else 
				{
					// Only MSWordTemplateX allows template inserts in a text field; every other
					// text file type gets NONE.
					INSERT_FILE_ALLOWED allowed = (filetype == FileType.MSWordTemplateX) ? INSERT_FILE_ALLOWED.TEMPLATE : INSERT_FILE_ALLOWED.NONE;
					var tmplField = new TemplateField(fieldText, allowed);
					var fields = new TemplateField[] { tmplField };

					formProc = formProcFactory.CreateTextTemplateFieldFormProc(filetype, fields);
					parseItem = new TextTmplParseItem(filePath, templateContext, formProc, null);
				}

				// Advances the form proc to its only field, so that TranslateTemplateField's later
				// GetFieldText call reads that field.
				formProc.GetNextField();
				string fldText;
				formProc.GetFieldText(out fldText);

				// Field output is written at block indent 2.
				sourceCodeStream.SetBlockIndent(2);

				TranslationOptions options = TranslationOptions.NoTranslationOptions;
				if (usePrettyFormatting)
					options |= TranslationOptions.UsePrettyFormatting;
#pragma warning disable 219
				// The raw field text is stored so that reference contexts recorded during parsing
				// can carry it; see ProcessComponentReference.
				parser._fieldText = fieldText;
				bool success = parser.TranslateTemplateField(parseItem,options,sourceCodeStream,varCollection,dependencies,dataSourceDependencies,triggerFiles,missingFiles,fieldNumber);
#pragma warning restore 219
				error = success ? null : new ErrorInfo(parser.GetParseErrorText(), parser.GetParseErrorContext());
				if (error != null)
				{
					// Text contexts on the error's parser stack receive the field text, so the
					// error can be shown against what was translated.
					foreach (ParseContext pc in error.ParserStack)
					{
						var opc = pc as TextParseContext;
						if (opc != null)
							opc.FieldText = fieldText;
					}
				}
				// The whole stream is taken as the definition, because it held nothing before this
				// field.
				emittedDefinition = success ? sourceCodeStream.ToString() : string.Empty;
			}
			catch (Exception ex)
			{
				// On an exception, emittedDefinition keeps its initial null rather than becoming
				// empty.
				error = new ErrorInfo(string.Format("Translating field \"{0}\" failed: {1}", fieldText, ex.Message), parser.GetParseErrorContext());
			}
			finally
			{
				if (formProc != null)
					formProcFactory.FreeFormProc(formProc);
				CFormProcFactory.FreeFormProcFactory(formProcFactory);
			}

			return new TranslatedTemplateField(fieldText, templateContext, usePrettyFormatting, error,	
				parser._componentRefs.Values, dependencies, 
				dataSourceDependencies.Select(ds => ds.Snapshot()).ToList(), triggerFiles, missingFiles, parser._fieldKind, emittedDefinition, parser._mergeVars);
		}

		/// <summary>
		/// Returns true only when interview computation is enabled and no compVarType component
		/// exists with the computed name. Example: computation on, name "X", no such variable,
		/// gives true with "X" out. In every other case it returns false and the out value is
		/// empty.
		/// </summary>
		private static bool HasMissingCustomInterview(ITemplateContext templateContext, out string computedVariableName)
		{
			if (templateContext.TemplateProperties.UseInterviewComputation)
			{
			   computedVariableName = templateContext.TemplateProperties.CustomInterviewOrINTERVIEW;

				if (templateContext.ComponentContext.FindComponent(computedVariableName, CompType.compVarType) == null)
				{
					return true;
				}
			}

		   computedVariableName = string.Empty;
		   return false;
		}

		/// <summary>
		/// Translates a template's property section. It follows the same create, translate and free
		/// pattern as TranslateTemplateField, but the form proc has no fields, and errors are
		/// collected in a list instead of kept as a single one.
		/// </summary>
		public static TranslatedTemplateProperties TranslateTemplateProperties(ITemplateContext templateContext, bool usePrettyFormatting)
		{
			if (templateContext == null)
				throw new System.ArgumentNullException("templateContext");
			if (!templateContext.IsReadOnly)
				throw new System.ArgumentException("Parameter 'templateContext' must be read-only");

			string path = templateContext.FilePath;
			FileType filetype = Util.GetFileType(path);
			IFormProcFactory formProcFactory = CFormProcFactory.CreateFormProcFactory();
			IFormProc formProc = null;
			CParseItem scannerFactory;
			TranslatePartToJavascriptParser parser = new TranslatePartToJavascriptParser();
			List<ErrorInfo> errors = new List<ErrorInfo>();
			var dependencies = new HashSet<FileDependency>();
			var dataSourceDependencies = new HashSet<EvmeDex.Platform.Components.DataSource>();
			var triggerFiles = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);
			var missingFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			string emittedTemplateProperties = null;
			var sourceCodeStream = new SourceCodeStream();
			IVarCollection varCollection = DummyVarCollection.Create();
			parser._errors = errors;

			try
			{
				if (filetype == FileType.AutomatorTemplate || filetype == FileType.AutomatorPdfTemplate)
				{
					var fields = Enumerable.Empty<TemplateField>();

					formProc = formProcFactory.CreateGraphicTemplateFieldFormProc(filetype, fields);
					IHotFormsSession hotFormsSession = new DummyHotFormsSession();
					scannerFactory = new GraphicTmplParseItem(path, templateContext, formProc, null, hotFormsSession, null);
				}
				else if (filetype == FileType.IntakeTemplate)
				{
					// Intake templates use an InterviewParseItem and create no form proc, so the
					// finally block frees only the factory.
					scannerFactory = new InterviewParseItem(path, templateContext);
				}
				else
				{
					var fields = Enumerable.Empty<TemplateField>();

					formProc = formProcFactory.CreateTextTemplateFieldFormProc(filetype, fields);
					scannerFactory = new TextTmplParseItem(path, templateContext, formProc, null);
				}

				string customInterview;
				string errorText;

				// When the custom interview variable is missing, translation is skipped entirely
				// and a single property error is reported instead.
				if (HasMissingCustomInterview(templateContext, out customInterview))
				{
					// The error token depends on whether the name exists as some other kind of
					// component. If it does, the error is built from varTkn; if the name is
					// unknown, from unknownTkn. The text of what was expected is appended after
					// it.
					Token customInterviewToken = (templateContext.ComponentContext.FindComponent(customInterview, CompMask.M_ALL_COMPONENTS) != null)
						? Token.varTkn : Token.unknownTkn;

					errorText = parser.BuildSyntaxErrorMsg(customInterviewToken, customInterview) + parser.GetCompExpectedText(CompMask.M_VARIABLE_LIST);

					errors.Add(
						CParser.CreateTemplatePropertyError(templateContext, errorText,
						"(CUSTOM_INTERVIEW)", -1));
				}
				else
				{
					// The parse item must initialise before parsing. If it does not, its last
					// error is recorded and nothing is emitted.
					if (scannerFactory.Initialize())
					{
						TranslationOptions options = TranslationOptions.NoTranslationOptions;
						if (usePrettyFormatting)
							options |= TranslationOptions.UsePrettyFormatting;

						bool success = parser.TranslateTemplateProperties(scannerFactory, options, sourceCodeStream, varCollection, dependencies, dataSourceDependencies, triggerFiles, missingFiles);
						if (!success)
						{
							errors.Add(new ErrorInfo(parser.GetParseErrorText(), parser.GetParseErrorContext()));
						}
						// Properties are kept only if parsing succeeded and no error at all was
						// collected, including those appended by CheckIfError during the parse.
						emittedTemplateProperties = success && errors.Count == 0 ? parser._emittedTemplateProperties : string.Empty;
					}
					else
					{
						errors.Add(new ErrorInfo(scannerFactory.GetLastError()));
					}
				}
			}
			catch (Exception ex)
			{
				errors.Add(new ErrorInfo(string.Format("Translating template properties failed: {0}", ex.Message), parser.GetParseErrorContext()));
			}
			finally
			{
				if (formProc != null)
					formProcFactory.FreeFormProc(formProc);
				CFormProcFactory.FreeFormProcFactory(formProcFactory);
			}

			return new TranslatedTemplateProperties(templateContext, usePrettyFormatting, 
				errors, parser._componentRefs.Values, 
				dependencies, dataSourceDependencies.Select(ds => ds.Snapshot()).ToList(),
				triggerFiles, missingFiles, emittedTemplateProperties);
		}

		/// <summary>
		/// Checks the component's own name, then gathers child names with their kind and index:
		/// parameters and locals for script components, and fields for table and record types. Each
		/// child name is validated and checked for duplicates. For selection variables whose option
		/// source is a FixedTable, it recurses into that table, extending location so that errors
		/// point inside the owning component.
		/// </summary>
		private static IEnumerable<ErrorInfo> GetComponentNameErrors(CParseItem parseItem, EvmeDex.Platform.Components.Component component, Component[] location = null)
		{
			var errors = new List<ErrorInfo>();
			var names = new HashSet<string>();
			var names2 = new List<Tuple<string, NameKind, int>>();
			string name;
			NameKind nameKind;
			int iName, count;
			string s;

			if (!EvmeDex.Platform.Components.Component.IsValidName(component.Name, component.CompType, out s))
				errors.Add(CParser.CreateComponentNameError(parseItem, s, component, location, NameKind.Component));

			// Parameters and local variables go into one list, so a local variable that reuses a
			// parameter name is reported as a duplicate.
			if (component.CompType == CompType.compVarType || component.CompType == CompType.variableListType)
			{
				var sc = (IScriptComponent)component;

				nameKind = NameKind.Parameter;
				for (count = sc.GetParamsCount(), iName = 0; iName < count; iName++)
				{
					names2.Add(new Tuple<string, NameKind, int>(sc.GetParam(iName).Name, nameKind, iName));
				}
					
				nameKind = NameKind.LocalVariable;
				for (count = sc.GetLocalVarsCount(), iName = 0; iName < count; iName++)
				{
					names2.Add(new Tuple<string, NameKind, int>(sc.GetLocalVar(iName).Name, nameKind, iName));
				}
			}

			else if (component.CompType == CompType.tableVarType || component.CompType == CompType.recordVarType || component.CompType == CompType.fixedTableType)
			{
				var recordComp = component as IRecordComponent;

				// Only tableVarType fields are reported as RecordField; recordVarType and
				// fixedTableType fields are reported as TableColumn.
				nameKind = (component.CompType == CompType.tableVarType) ? NameKind.RecordField : NameKind.TableColumn;
				for (count = recordComp.FieldsCount, iName = 0; iName < count; iName++)
				{
					names2.Add(new Tuple<string, NameKind, int>(recordComp.Fields[iName].Name, nameKind, iName));
				}
			}
			else if (component.CompType == CompType.multiSelectVarType || component.CompType == CompType.listVarType)
			{
				var variable = (SelectionVariable)component;

				if (!string.IsNullOrEmpty(variable.OptionSource))
				{
					var sourceComp = variable.FindChildComponent(variable.OptionSource, CompMask.M_ALL_OPTION_SOURCES);
					if (sourceComp is FixedTable)
					{
						var loc = EvmeDex.Platform.Components.Component.CombineLocation(component, location, sourceComp);
						errors.AddRange(GetComponentNameErrors(parseItem, sourceComp, loc));
					}
				}
			}

			// The names set uses the default, case-sensitive comparer, and only later occurrences
			// are flagged. Example: parameters "a" and "b" with local "a" produce one duplicate
			// error, of kind LocalVariable at index 0.
			foreach (var tuple in names2)
			{
				name = tuple.Item1;
				nameKind = tuple.Item2;
				iName = tuple.Item3;
				if (!EvmeDex.Platform.Components.Component.IsValidName(name, out s, nameKind))
					errors.Add(CParser.CreateComponentNameError(parseItem, s, component, location, nameKind, iName));

				if (names.Contains(name))
					errors.Add(CParser.CreateComponentNameError(parseItem, string.Format(Properties.Resources.IDS_DUPLICATE_NAME, NameChecker.NameKindToStr(nameKind), name), component, location, nameKind, iName));
				else
					names.Add(name);
			}

			return errors;
		}

		/// <summary>
		/// When an error list is attached, a stopping error is recorded and then cleared so the
		/// parse can carry on and report more errors. With no list attached, as in field and
		/// property translation, this does nothing, and the error stays set for the caller to read.
		/// </summary>
		protected override void CheckIfError()
		{
			if (_errors != null && !ContParsing())
			{
				_errors.Add(new ErrorInfo(GetParseErrorText(), GetParseErrorContext()));
				ClearError();
			}
		}

		protected override bool IsTranslatingPart()
		{
			// "Part" parser always translates into Javascript
			return true;
		}

		protected override bool IsComponentEmitted(EvmeDex.Platform.Components.Component comp)
		{
			// If the parser is emitting this component, true.
			return true;
		}

		/// <summary>
		/// In component mode no auto-interview code is written. Instead it records where such code
		/// belongs, along with the pretty and indent settings in effect there, and these are
		/// returned through the TranslatedComponent.
		/// </summary>
		protected override void EmitAutoInterviewAction(Variable variable)
		{
			if (_translatingComponent) // translating a component?
			{
				int pos = _invStrm.GetPos();
				int newPos = pos;
				// FindBack moves only the copy newPos back to the preceding comma. Restoring pos
				// keeps the stream's write position unchanged, so later output is appended as
				// normal.
				_invStrm.FindBack(ref newPos, ",", false, false); // skip back to the comma associated with the current text
				_invStrm.SetPos(pos);

				_aiPos = newPos;
				_aiPretty = _invStrm.GetPrettyFormatting();
				_aiIndent = _invStrm.GetBlockIndent();
			}
			else
				base.EmitAutoInterviewAction(variable);
		}

		protected override void EmitTemplateProperties()
		{
			// The start position is recorded so that only the text written by the base method is
			// captured, not anything already in the stream.
			int start = _invStrm.GetPos();
			base.EmitTemplateProperties();
			_emittedTemplateProperties = _invStrm.ToString().Substring(start);
		}

		/// <summary>
		/// Returns a deep copy of the first matching context in the stack's enumeration order, or
		/// null if none matches. The copy keeps stored references from changing as the parser's own
		/// contexts move on.
		/// </summary>
		private ParseContext GetParseLocation()
		{
			return _parseContextStack.Where(p => 
				p.ContextType == ParseContextType.GraphicTmpl || 
				p.ContextType == ParseContextType.TextTmpl || 
				p.ContextType == ParseContextType.Clause ||
				p.ContextType == ParseContextType.VariableList ||
				p.ContextType == ParseContextType.ComponentScript ||
				p.ContextType == ParseContextType.ComponentText).Select(p => p.DeepCopy(null)).FirstOrDefault();
		}

		/// <summary>
		/// Keeps one CompRefInfo per target name, and each further reference adds another location
		/// to the same entry. A null target is ignored, and a reference with no matching context
		/// adds no location.
		/// </summary>
		protected override void ProcessComponentReference(EvmeDex.Platform.Components.Component targetComponent)
		{
			if (targetComponent != null)
			{
				CompRefInfo info;
				if (!_componentRefs.TryGetValue(targetComponent.Name, out info))
				{
					info = new CompRefInfo(_component, targetComponent);
					_componentRefs[targetComponent.Name] = info;
				}
				ParseContext pc = GetParseLocation();
				if (pc != null)
				{
					// In field mode the copied text context receives the raw field text, matching
					// what is done for error contexts.
					if (_translatingField && _formProc != null)
					{
						TextParseContext tpc = pc as TextParseContext;
						if (tpc != null)
							tpc.FieldText = _fieldText;
					}
					info.Add(pc);
				}

			}
		}

		/// <summary>
		/// In field and property mode _component is null, so references from every source are
		/// recorded.
		/// </summary>
		protected override void ProcessComponentReference(EvmeDex.Platform.Components.Component sourceComponent, EvmeDex.Platform.Components.Component targetComponent)
		{
			if (sourceComponent == null)
				throw new System.ArgumentNullException("sourceComponent");

			// Component translator only reports references FROM the top-level component being translated.
			if (_component != null && sourceComponent != _component)
				return;

			ProcessComponentReference(targetComponent);
		}

		/// <summary>
		/// Column references are filed under the top-level component that owns the record, found
		/// through recordCompLocation. The column is added with its location when one can be found,
		/// and without one otherwise.
		/// </summary>
		protected override void ProcessColumnReference(IRecordComponent recordComp, Component[] recordCompLocation, string columnName)
		{
			if (recordComp == null)
				throw new ArgumentNullException("recordComp");
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName");

			var topComp = Component.GetTopLevelComponent((Component)recordComp, recordCompLocation);
			CompRefInfo info;
			if (!_componentRefs.TryGetValue(topComp.Name, out info))
			{
				info = new CompRefInfo(_component, topComp);
				_componentRefs[topComp.Name] = info;
			}
			ParseContext pc = GetParseLocation();
			if (pc != null)
			{
				if (_translatingField && _formProc != null)
				{
					TextParseContext tpc = pc as TextParseContext;
					if (tpc != null)
						tpc.FieldText = _fieldText;
				}
				info.AddColumn(columnName, pc);
			}
			else
				info.AddColumn(columnName);
		}

		/// <summary>
		/// Starts an empty reference map for a nested scope and keeps the outer one on the stack.
		/// Each push must be matched by a pop.
		/// </summary>
		protected override void PushComponentReferenceContext()
		{
			_componentRefStack.Push(_componentRefs);
			_componentRefs = new Dictionary<string, CompRefInfo>();
		}

		/// <summary>
		/// Restores the outer map and merges the nested scope's entries into it. New names are
		/// moved across; for names already present, AddFrom combines the two entries.
		/// </summary>
		protected override void PopComponentReferenceContext()
		{
			var cref = _componentRefs;
			_componentRefs = _componentRefStack.Pop();

			foreach (var pair in cref)
			{
				CompRefInfo existingInfo;
				if (!_componentRefs.TryGetValue(pair.Key, out existingInfo))
					_componentRefs[pair.Key] = pair.Value;
				else
					existingInfo.AddFrom(pair.Value);
			}
		}

		protected override void ClearComponentReferenceContext()
		{
			_componentRefs.Clear();
		}

		/// <summary>
		/// In component mode each parsed component item is written to _compStrm at block indent 2
		/// instead of going through the base handling.
		/// </summary>
		protected override void OnParseCompItem(EvmeDex.Platform.Components.Component comp, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (_translatingComponent)
			{
				_compStrm.SetBlockIndent(2);
				EmitComponent(comp);
			}
			else
				base.OnParseCompItem(comp, parsePurpose);
		}

		/// <summary>
		/// Captures the component and method stream texts at the end of the item. The static
		/// TranslateComponent reads these back, but only when the translation succeeded.
		/// </summary>
		protected override void OnEndParseItem()
		{
            this._emittedDefinition = this._compStrm.ToString();
            this._emittedMethods = this._methodStrm.ToString();
		}

		/// <summary>
		/// Rejects recursive translation, binds the caller's stream and collections, sets component
		/// mode, and resets all captured outputs, so a parse that fails early leaves neutral values
		/// behind.
		/// </summary>
		private bool TranslateComponent(CParseItem parseItem, TranslationOptions translationOptions, SourceCodeStream invStrm, IVarCollection varCollection, HashSet<FileDependency> templateDependencies, HashSet<EvmeDex.Platform.Components.DataSource> dataSourceDependencies, Dictionary<string, DateTime?> triggerFiles, HashSet<string> missingFiles)
		{
			if ((translationOptions & TranslationOptions.RecursiveTranslation) != 0)
				throw new System.NotSupportedException("RecursiveTranslation");

			// Setup the translation
			_translationOptions = translationOptions;
			_invStrm = invStrm;
			_varCollection = varCollection;
			_templateDependencies = templateDependencies;
			_dataSourceDependencies = dataSourceDependencies;
			TriggerFiles = triggerFiles;
			MissingFiles = missingFiles;
			_translatingComponent = true;
			_translatingField = false;

			_emittedDefinition = string.Empty;
			_aiPos = -1;
			_aiPretty = false;
			_aiIndent = 0;

			_emittedMethods = string.Empty;

			// Parse the item			
			if (!ParseItem(parseItem, ParsePurposeType.UndefinedPurpose))
				return false;

			return true;
		}

		private FieldKind GetFieldKind()
		{
			// Classifies the field by _token, which must already hold the field's first token.
			switch (_token)
			{
				// THIS SWITCH MUST MATCH THE ONE IN TextTmplParser/GraphicTmplParser:OnBeginProcessField!!!

				// dotcommands go through the "unknown" path
				case Token.askTkn:
					return FieldKind.Ask;

				case Token.assembleTkn:
					return FieldKind.Assemble;

				case Token.decrementTkn:
					return FieldKind.Decrement;

				case Token.ifTkn:
					return FieldKind.If;

				case Token.elseIfTkn:
					return FieldKind.ElseIf;

				case Token.elseTkn:
					return FieldKind.Else;

				case Token.endIfTkn:
					return FieldKind.EndIf;

				case Token.incrementTkn:
					return FieldKind.Increment;

				case Token.insertTkn:
					return FieldKind.Insert;

				case Token.endInsertTkn:
					return FieldKind.EndInsert;

				case Token.playTkn:
					return FieldKind.Play;

				case Token.setTkn:
					return FieldKind.Set;

				case Token.languageTkn:
					return FieldKind.Language;

				case Token.repeatTkn:
					return FieldKind.Repeat;

				case Token.nextTkn:
					return FieldKind.Next;

				case Token.endRepeatTkn:
					return FieldKind.EndRepeat;

				case Token.spellcheckSingleTkn:
				case Token.spellcheckMultiTkn:
					return FieldKind.Spellcheck;

				case Token.paraNum1Tkn:
				case Token.paraNum2Tkn:
				case Token.paraNum3Tkn:
				case Token.paraNum4Tkn:
				case Token.paraNum5Tkn:
				case Token.paraNum6Tkn:
				case Token.paraNum7Tkn:
				case Token.paraNum8Tkn:
				case Token.paraNum9Tkn:
					return FieldKind.ParaNum;

				case Token.debugTkn:
					return FieldKind.Debug;

				default:
					// Text form procs check for dot commands first, then span and clause markers,
					// and treat anything else as Merge. Every other form proc class treats these
					// remaining tokens as Merge.
					if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
					{
						if (IsTokenDotCmd())
							return FieldKind.DotCommand;

						switch (_token)
						{
							case Token.spanTkn:
								return FieldKind.Span;

							case Token.endSpanTkn:
								return FieldKind.EndSpan;

							case Token.beginClausesTkn:
								return FieldKind.BeginClauses;

							case Token.endClausesTkn:
								return FieldKind.EndClauses;
							default:
								return FieldKind.Merge;
						}
					}
					else
						return FieldKind.Merge;
			}
		}

		/// <summary>
		/// In field mode these checks return true without consulting the base; in every other mode
		/// the base result is used.
		/// </summary>
		protected override bool PreParseElseIf()
		{
			return (_translatingField) || base.PreParseElseIf();
		}
		protected override bool PreParseElse()
		{
			return (_translatingField) || base.PreParseElse();
		}
		protected override bool PreParseEndIf()
		{
			return (_translatingField) || base.PreParseEndIf();
		}
		protected override bool PreParseNextRepeat()
		{
			return (_translatingField) || base.PreParseNextRepeat();
		}
		protected override bool PreParseEndSpan()
		{
			return (_translatingField) || base.PreParseEndSpan();
		}
		/// <summary>
		/// In field mode a 2 is pushed onto the if-block stack before the base runs, because a
		/// field translated alone has no preceding IF field in the same pass.
		/// </summary>
		protected override void ElseIfField()
		{
			if (_translatingField)
				_ifBlockStack.Push(2);
			base.ElseIfField();
		}
		protected override void ElseField()
		{
			if (_translatingField)
				_ifBlockStack.Push(2);
			base.ElseField();
		}
		protected override void EndIfField()
		{
			if (_translatingField)
				_ifBlockStack.Push(2);
			base.EndIfField();
		}
		/// <summary>
		/// In field mode an open repeat is set up first, with indent 1, the indent text, and the
		/// repeat and its parse context pushed, so the base method has a repeat to close.
		/// </summary>
		protected override void EndRepeatField()
		{
			if (_translatingField)
			{
				_invStrm.SetBlockIndent(1); // repeatinc needs to be at a higher indent than normal
				_invStrm.Append(_invStrm.Indent());
				PushRepeat();
				PushRepeatParseContext();
			}
			base.EndRepeatField();
		}

		/// <summary>
		/// Sets field mode and initialises the parser, then pushes the template as the current
		/// insert. It reads the field's text and first token, classifies the field, and parses it.
		/// </summary>
		private bool TranslateTemplateField(CParseItem parseItem, TranslationOptions translationOptions, SourceCodeStream invStrm, IVarCollection varCollection, HashSet<FileDependency> templateDependencies, HashSet<EvmeDex.Platform.Components.DataSource> dataSourceDependencies, Dictionary<string, DateTime?> triggerFiles, HashSet<string> missingFiles, int fieldNumber)
		{
			var tpi = (TmplParseItem)parseItem;

			if ((translationOptions & TranslationOptions.RecursiveTranslation) != 0)
				throw new System.NotSupportedException("RecursiveTranslation");

			// Setup the translation
			_translationOptions = translationOptions;
			_invStrm = invStrm;
			_varCollection = varCollection;
			_templateDependencies = templateDependencies;
			_dataSourceDependencies = dataSourceDependencies;
			TriggerFiles = triggerFiles;
			MissingFiles = missingFiles;
			_translatingComponent = false;
			_translatingField = true;

			InitParser();
			_baseParseItem = _parseItem = parseItem;
			_formProc = GetFormProc(tpi);
			PushInsert(tpi, ParsePurposeType.UndefinedPurpose);
			// An empty scanner is created first; SetScanSourceText below supplies the field text.
			_scanner = ScannerFactory.CreateTextScanner("");
			ParseContext pc = GetTopParseContext();
			if (pc != null)
			{
				pc.OnBeginScript();
				if (pc is TextTmplParseContext)
					((TextTmplParseContext)pc).SetFieldNumber(fieldNumber);
			}

			// Form templates copy the field location into the top context, which is then assumed
			// to be a GraphicTmplParseContext.
			if (_parseItem.IsFormTemplateItem())
			{
				string loc;
				((IGraphicFormProc)_formProc).GetFieldLocation(out loc);
				if (pc != null)
					((GraphicTmplParseContext)pc).SetFieldLocation(loc);
			}
			string fld;
			// If the field text cannot be read, the error has no scanner position and no parsing
			// happens.
			if (!_formProc.GetFieldText(out fld))
				SetError(_formProc.GetErrorText(), NO_SCANNER_POS);

			else
			{
				SetScanSourceText(fld);
				GetNextToken(true);
				// The first token is saved because parsing the field moves _token on, while
				// OnEndParseTemplateField needs the token the field started with.
				var currentToken = _token;

				_fieldKind = GetFieldKind();

				OnBeginParseTemplateField();
				try
				{
					TemplateField(fld);
				}
				catch (EVMEDEX_DIVZERO)
				{
					SetError(Properties.Resources.FP_ZERO_DIVIDE, GetTokenRange());
				}
				OnEndParseTemplateField(currentToken);
			}

			pc = GetTopParseContext();
			// The script is closed only when no error stopped parsing.
			if (ContParsing() && pc != null)
				pc.OnEndScript();

			// Clean up
			_scanner = null;

			// Merge variables are copied only for Merge fields that have at least one; otherwise
			// _mergeVars stays null.
			if (_fieldKind == FieldKind.Merge && _mergeVarTable.Count > 0)
				_mergeVars = new List<Variable>(_mergeVarTable);

			this.CleanupParser();

			return !ErrorSet();
		}

		/// <summary>
		/// Both mode flags are cleared here, so the component and field overrides fall through to
		/// the base behaviour.
		/// </summary>
		private bool TranslateTemplateProperties(CParseItem parseItem, TranslationOptions translationOptions, SourceCodeStream invStrm, IVarCollection varCollection, HashSet<FileDependency> templateDependencies, HashSet<EvmeDex.Platform.Components.DataSource> dataSourceDependencies, Dictionary<string, DateTime?> triggerFiles, HashSet<string> missingFiles)
		{
			if ((translationOptions & TranslationOptions.RecursiveTranslation) != 0)
				throw new System.NotSupportedException("RecursiveTranslation");

			// Setup the translation
			_translationOptions = translationOptions;
			_invStrm = invStrm;
			_varCollection = varCollection;
			_templateDependencies = templateDependencies;
			_dataSourceDependencies = dataSourceDependencies;
			TriggerFiles = triggerFiles;
			MissingFiles = missingFiles;
			_translatingComponent = false;
			_translatingField = false;

			// Parse the item			
			if (!ParseItem(parseItem, ParsePurposeType.UndefinedPurpose))
				return false;

			return true;
		}


		// The top-level component being translated
		private EvmeDex.Platform.Components.Component _component;

		// Used when this parser is translating a single component
		private bool _translatingComponent;		// true if translating a single component

		// Used when this parser is translating a single field
		private bool _translatingField;		        // true if translating a single field
		/// <summary>
		/// Stays null unless a Merge field with merge variables was translated.
		/// </summary>
		private List<Variable> _mergeVars;

		// Used for components and fields
		private List<ErrorInfo> _errors;

		/// <summary>
		/// Outer reference maps saved by PushComponentReferenceContext while a nested scope is
		/// active.
		/// </summary>
		private readonly Stack<Dictionary<string, CompRefInfo>> _componentRefStack = new Stack<Dictionary<string, CompRefInfo>>();
		/// <summary>
		/// Keyed by component name using the default, case-sensitive comparer.
		/// </summary>
		private Dictionary<string, CompRefInfo> _componentRefs = new Dictionary<string, CompRefInfo>();
		private string _emittedDefinition = string.Empty;          // containts the emitted component definition

		int _aiPos = -1; // position in the invariant string where auto-interview fits
		bool _aiPretty = false;	// pretty formatting setting in effect at where the auto-interview call should fit
		int _aiIndent = 0; // block indent in effect at where the auto-interview call should fit

		private string _emittedMethods = string.Empty;

		/// <summary>
		/// Set by GetFieldKind during field translation; otherwise it keeps Merge.
		/// </summary>
		private FieldKind _fieldKind = FieldKind.Merge;
		private string _fieldText = string.Empty;

		/// <summary>
		/// Filled by EmitTemplateProperties with only the text written for the properties.
		/// </summary>
		private string _emittedTemplateProperties = string.Empty;
	}
}
