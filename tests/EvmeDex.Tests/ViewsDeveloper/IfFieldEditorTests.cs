/*
 * Drives the template field editor's decision trees and view models with no document or window.
 * Decision trees built by hand (FieldSpecification) are written with FieldWriter, parsed with
 * FieldReader, and loaded into a fresh tree with WriteFieldToDecisionTree, so each round trip is
 * checked choice by choice. Sub-editors are built the way the field editor's factories build them.
 * Tests needing components create Letter.cmp through CreateComponentsAsync and wrap the context in
 * EditorComponentContext and FieldEditorComponentContext. The template model, selection monitor
 * and notifier are replaced by the private classes at the end: RealProxy types that return
 * defaults, record calls or fail one step, and EditorHost, which keeps notices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class IfFieldEditorTests : IDisposable
	{
		/// <summary>
		/// A new folder name per instance, created by the constructor and deleted with its contents
		/// by Dispose.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "evmedex-iffield-" + Guid.NewGuid().ToString("N"));

		public IfFieldEditorTests() => Directory.CreateDirectory(_folder);

		public void Dispose() => Directory.Delete(_folder, true);

		/// <summary>
		/// Creates an empty component file and opens it read-write. The file name is fixed, so each
		/// test calls this at most once.
		/// </summary>
		private async Task<IComponentRepositoryContext> CreateComponentsAsync(FileSystemContentRepository content)
		{
			string cmpPath = Path.Combine(_folder, "Letter.cmp");
			await content.CreateComponentRepositoryAsync(cmpPath);
			return await content.GetComponentRepositoryContextAsync(cmpPath, AccessMode.ReadWrite);
		}

		[Fact]
		public async Task IfField_BuiltFromAComparison_IsWrittenAndReadBackIntoTheSameTree()
		{
			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await CreateComponentsAsync(content);
				context.Repository.Add(new TextVariable("Client Name"));
				// The field editor's component context, as FieldEditorViewModel.Create makes it.
				var components = new FieldEditorComponentContext(new EditorComponentContext(context));

				// The writer's tree, the reader and the read-back tree all share one components
				// context, so the variable names resolve the same way in each.
				var editor = new FieldSpecification(components, new FieldEditorRegistry());
				editor.TopFieldType.Choice = TopFieldType.ConditionalRegion;
				var ifSpec = editor.IfFieldSpec;
				ifSpec.IfConditionType.Choice = ExpressionValueFieldType.textVarType;
				ifSpec.VariableName.Choice = "Client Name";
				ifSpec.Operator.Choice = ComparisonOperator.NotEqual;
				// The value contains double quotes, to check how they are escaped when written and
				// unescaped when read.
				ifSpec.CompareToValue.Choice = "Smith \"Jr\"";

				string text = FieldWriter.Write(editor.CreateField("1"));
				// Inner quotes are doubled, so Smith "Jr" is written as "Smith ""Jr""" inside the
				// outer quotes.
				Assert.Equal("IF Client Name != \"Smith \"\"Jr\"\"\"", text);

				// The reader resolves Client Name through the same context; "2" is the id given to
				// the parsed field.
				Assert.True(new FieldReader(components).TryParseField(text, "2", out Field field));
				var readBack = new FieldSpecification(components, new FieldEditorRegistry());
				// A second, untouched tree is filled from the parsed field, so every value
				// asserted below comes from the text rather than from the first tree.
				readBack.WriteFieldToDecisionTree(field);

				Assert.Equal(TopFieldType.ConditionalRegion, readBack.TopFieldType.ResolvedChoice);
				Assert.Equal(IfFieldTypes.If, readBack.IfFieldSpec.IfFieldType.ResolvedChoice);
				Assert.Equal(ExpressionValueFieldType.textVarType, readBack.IfFieldSpec.IfConditionType.ResolvedChoice);
				Assert.Equal("Client Name", readBack.IfFieldSpec.VariableName.ResolvedChoice);
				Assert.Equal(ComparisonOperator.NotEqual, readBack.IfFieldSpec.Operator.ResolvedChoice);
				Assert.Equal("Smith \"Jr\"", readBack.IfFieldSpec.CompareToValue.ResolvedChoice);
			}
		}

		[Fact]
		public async Task IfField_OnASingleSelectColumn_IsReadBackWithItsColumn()
		{
			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await CreateComponentsAsync(content);
				var kids = new TableVariable("Kids");
				kids.Fields.Add(new RecordFieldDef("Id", ValType.Text, true));
				kids.Fields.Add(new RecordFieldDef("Name", ValType.Text));
				context.Repository.Add(kids);
				context.Repository.Add(new SingleSelectVariable("Pick", "Kids"));
				var components = new FieldEditorComponentContext(new EditorComponentContext(context));

				var editor = new FieldSpecification(components, new FieldEditorRegistry());
				editor.TopFieldType.Choice = TopFieldType.ConditionalRegion;
				editor.IfFieldSpec.IfConditionType.Choice = ExpressionValueFieldType.singleSelectVarType;
				editor.IfFieldSpec.VariableName.Choice = "Pick";
				// The column is set through ResolvedChoice. The written field joins the variable
				// and the column with a dot.
				editor.IfFieldSpec.SelVarColumn.ResolvedChoice = "Name";
				editor.IfFieldSpec.CompareToValue.Choice = "Ben";
				string text = FieldWriter.Write(editor.CreateField("1"));
				Assert.Equal("IF Pick.Name = \"Ben\"", text);

				Assert.True(new FieldReader(components).TryParseField(text, "2", out Field field));
				var readBack = new FieldSpecification(components, new FieldEditorRegistry());
				// A fresh tree again, so the column and value below come back from the text alone.
				readBack.WriteFieldToDecisionTree(field);

				Assert.Equal(ExpressionValueFieldType.singleSelectVarType, readBack.IfFieldSpec.IfConditionType.ResolvedChoice);
				Assert.Equal("Name", readBack.IfFieldSpec.SelVarColumn.ResolvedChoice);
				Assert.Equal("Ben", readBack.IfFieldSpec.CompareToValue.ResolvedChoice);
			}
		}

		[Fact]
		public async Task EndIfField_EnteredInTheEditor_LoadsAsAnEndIf()
		{
			using (var content = new FileSystemContentRepository())
			{
				var components = new FieldEditorComponentContext(new EditorComponentContext(await CreateComponentsAsync(content)));
				// END IF on its own parses; no components are needed for it.
				Assert.True(new FieldReader(components).TryParseField("END IF", "1", out Field field));

				var editor = new FieldSpecification(components, new FieldEditorRegistry());
				editor.WriteFieldToDecisionTree(field);

				Assert.Equal(TopFieldType.ModifyConditionalRegion, editor.TopFieldType.ResolvedChoice);
				Assert.Equal(IfFieldTypes.EndIf, editor.IfFieldSpec.IfFieldType.ResolvedChoice);
				// Loaded as ModifyConditionalRegion with EndIf, the tree writes the same text
				// back.
				Assert.Equal("END IF", FieldWriter.Write(editor.CreateField("2")));
			}
		}

		[Fact]
		public async Task TrueFalseMergeField_EnteredInTheEditor_LoadsAsATrueFalseMerge()
		{
			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await CreateComponentsAsync(content);
				context.Repository.Add(new TrueFalseVariable("Flag"));
				var components = new FieldEditorComponentContext(new EditorComponentContext(context));
				// The text after the colon survives the load and is written back unchanged.
				Assert.True(new FieldReader(components).TryParseField("Flag:yes/no", "1", out Field field));

				var editor = new FieldSpecification(components, new FieldEditorRegistry());
				editor.WriteFieldToDecisionTree(field);

				// The merge field's value type is read as true/false from Flag's component type.
				Assert.Equal(ExpressionValueFieldType.trueFalseVarType, editor.MergeValueFieldType.ResolvedChoice);
				Assert.Equal("Flag:yes/no", FieldWriter.Write(editor.CreateField("2")));
			}
		}

		[Fact]
		public async Task TrueFalseAndImageMergeFields_TypeChosen_OfferTheirFormats()
		{
			using (var content = new FileSystemContentRepository())
			{
				var editorContext = new EditorComponentContext(await CreateComponentsAsync(content));
				var editor = new FieldSpecification(new FieldEditorComponentContext(editorContext), new FieldEditorRegistry());
				// The field editor runs on the UI thread, whose dispatcher its name selector schedules on.
				_ = Dispatcher.CurrentDispatcher;
				var events = new EventAggregator();
				var host = new EditorHost();
				var repository = new VariableFieldRepositoryHelper(editorContext, events);
				var spec = editor.VariableFieldSpec;
				// As FieldEditorViewModel.Create builds the merge field's variable editor.
				var variableType = new FieldProperty<CompType>(CompType.expressionType, null, editor, "VariableType");
				// The name selector, the variable editor and the tree share VariableName and
				// variableType, so setting variableType below reaches all of them. EditorHost
				// fills both the selection-monitor and notifier slots.
				var names = new VariableComponentNameSelectorVM(spec.VariableName, variableType, repository, host, events, host, new SchedulerProvider());
				var advanced = new AdvancedMergeFieldPropsVM(new AdvancedMergeFieldService(), spec.VariableName, variableType, editorContext, spec.VariableFormat, spec.MergeSelectionListFormat,
					editor.UnansweredText, editor.FontName, editor.FieldWidth, editor.Alignment, editor.FillCharacter);
				// The null arguments leave out collaborators these assertions do not reach. Only
				// the offered formats and the host's notices are checked.
				var variableEditor = new VariableFieldEditorVM(editor, variableType, spec.VariableFormat, names, null, advanced,
					new AdvancedCommonFieldPropsVM(spec.FieldSpec.Comment, spec.FieldSpec.PreserveEmptyParagraph), null, null, repository, editor, host, events, host);

				// Choosing true/false rebuilds VariableFormats: an empty "no format" entry
				// followed by the TrueFalse user formats.
				variableType.Choice = CompType.trueFalseVarType;

				// No notice means the host was sent no exception while the type was switched.
				Assert.Empty(host.Notices);
				Assert.Equal(new[] { string.Empty }.Concat(FormatInfo.GetUserFormats(FormatKind.TrueFalse)), variableEditor.VariableFormats.Select(f => f.Format));
				Assert.All(variableEditor.VariableFormats, f => Assert.Equal(FormatKind.TrueFalse, f.Kind));

				// An image variable, on the same editor, offers only "no format".
				variableType.Choice = CompType.imageVarType;

				Assert.Empty(host.Notices);
				Assert.Equal(new[] { string.Empty }, variableEditor.VariableFormats.Select(f => f.Format));
			}
		}

		[Fact]
		public async Task VariableField_InsertedWhileItsNameHasAnError_IsNotInserted()
		{
			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await CreateComponentsAsync(content);
				context.Repository.Add(new TextVariable("Client Name"));
				var editorContext = new EditorComponentContext(context);
				var editor = new FieldSpecification(new FieldEditorComponentContext(editorContext), new FieldEditorRegistry());
				// As in the previous test, a dispatcher is made for this thread before the name
				// selector is built.
				_ = Dispatcher.CurrentDispatcher;
				var events = new EventAggregator();
				var host = new EditorHost();
				// The CallLog proxy takes the place of the document's find/replace model and
				// records the name of every method called on it.
				var document = new CallLog(typeof(IFindReplaceModel));
				var repository = new VariableFieldRepositoryHelper(editorContext, events);
				var spec = editor.VariableFieldSpec;
				var variableType = new FieldProperty<CompType>(CompType.expressionType, null, editor, "VariableType");
				var names = new VariableComponentNameSelectorVM(spec.VariableName, variableType, repository, host, events, host, new SchedulerProvider());
				var advanced = new AdvancedMergeFieldPropsVM(new AdvancedMergeFieldService(), spec.VariableName, variableType, editorContext, spec.VariableFormat, spec.MergeSelectionListFormat,
					editor.UnansweredText, editor.FontName, editor.FieldWidth, editor.Alignment, editor.FillCharacter);
				var variableEditor = new VariableFieldEditorVM(editor, variableType, spec.VariableFormat, names, null, advanced,
					new AdvancedCommonFieldPropsVM(spec.FieldSpec.Comment, spec.FieldSpec.PreserveEmptyParagraph), null,
					(IFindReplaceModel)document.GetTransparentProxy(), repository, editor, host, events, host);

				// A number variable named after the text variable: the name selector reports the type clash.
				variableType.Choice = CompType.numberVarType;
				// Client Name already exists as a text variable, so a number variable of that name
				// fails the selector's validation.
				spec.VariableName.Choice = "Client Name";
				names.Validate();
				Assert.False(names.HasNoErrors);

				// What the editor's insert shortcut runs.
				await variableEditor.InsertCommand.Execute();

				// While the name has errors, the insert command must not reach
				// ReplaceSelectionWithField on the document.
				Assert.DoesNotContain(nameof(IFindReplaceModel.ReplaceSelectionWithField), document.Calls);
			}
		}

		[Fact]
		public void ExpressionPopOut_ConfirmedWithNoFormulaYet_WritesBackTheEmptyFormula()
		{
			// ConfirmingDialogs both closes the pop-out with OK and supplies its script edit
			// context.
			var dialogs = new ConfirmingDialogs();
			var requester = new PopOutExpressionEditorRequester(ValType.Text, dialogs);
			bool written = false;

			// The getter gives null as the current formula. The setter only marks success if it is
			// handed that same null back.
			requester.EditExpressionPopup(() => null, text => written = text == null, new EventAggregator(), dialogs);

			Assert.True(written);
		}

		[Fact]
		public async Task ListMarkerEditor_RefreshedAfterAComponentFileChange_OffersTheListFormatsNowSaved()
		{
			using (var content = new FileSystemContentRepository())
			{
				var editorContext = new EditorComponentContext(await CreateComponentsAsync(content));
				var editor = new FieldSpecification(new FieldEditorComponentContext(editorContext), new FieldEditorRegistry());
				var events = new EventAggregator();
				var host = new EditorHost();
				// As FieldEditorViewModel.Create builds it; the template model is not read until a field is written.
				var listMarker = new BeginListMarkerFieldVM(editor.BeginListMarkerFormat, new VariableFieldRepositoryHelper(editorContext, events),
					new FieldEditorTemplateModel(null), new InstructionInserter(null), editor, host, events, host);

				// Another editor saves a list format to My Formats; the reloaded component file is then announced.
				const string format = "a / b / c";
				// The format is added through the editor's own list. The finally block removes it
				// again whatever the assertion does, so it does not outlast the test.
				Assert.True(FormatInfo.AddToMyFormats(listMarker.ListMarkerFormats, format, FormatKind.List));
				try
				{
					// Publishing the refresh event makes the editor rebuild its list, which now
					// includes the saved format.
					events.GetEvent<FieldEditorRefreshEvent>().Publish();
					Assert.Contains(format, listMarker.ListMarkerFormats.Select(f => f.Format));
				}
				finally
				{
					FormatInfo.RemoveFromMyFormats(listMarker.ListMarkerFormats, format, FormatKind.List);
				}

				// Once the editor is disposed, a refresh no longer reaches it: it keeps the list it had.
				listMarker.Dispose();
				// The format was already removed from My Formats in the finally block. It is still
				// listed after this refresh, which shows the disposed editor no longer handled the
				// event.
				events.GetEvent<FieldEditorRefreshEvent>().Publish();
				Assert.Contains(format, listMarker.ListMarkerFormats.Select(f => f.Format));
			}
		}

		[Fact]
		public async Task FieldEditor_APersistThatThrows_DoesNotSkipTheNextPersist()
		{
			using (var content = new FileSystemContentRepository())
			{
				var editorContext = new EditorComponentContext(await CreateComponentsAsync(content));
				var spec = new FieldSpecification(new FieldEditorComponentContext(editorContext), new FieldEditorRegistry());
				_ = Dispatcher.CurrentDispatcher;
				var events = new EventAggregator();
				// NoSelectionModel answers every call with a default, so the view model sees a
				// template with no selection.
				var model = (IFieldEditorTemplateModel)new NoSelectionModel().GetTransparentProxy();
				var viewModel = new FieldEditorViewModel(spec.TopFieldType, model, editorContext, null, null, spec, null, null, events,
					new ResetFieldEditorFocusRequest(), new SchedulerProvider());
				var merge = new FailsOnceEditor(events);
				// FailsOnceEditor is registered and activated as the Merge child, so the view
				// model's PersistField goes to it.
				viewModel.AddChildFieldEditor(TopFieldType.Merge, merge);
				viewModel.ActivateChild(TopFieldType.Merge);
				var field = new TextualVariableField("1");

				// The throttled path and navigation catch this and carry on; the next persist must still write.
				Assert.Throws<IOException>(() => viewModel.PersistField(field));
				// The first call throws and the second writes, leaving Written at 1. If the second
				// call were skipped, Written would stay at 0.
				viewModel.PersistField(field);

				Assert.Equal(1, merge.Written);
			}
		}

		[Fact]
		public async Task ComputationField_WrittenWithoutItsParameterOrWithOneTooMany_IsReadAsWritten()
		{
			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await CreateComponentsAsync(content);
				var twice = new ComputedVariable("Twice", ValType.Number) { Script = "Amount * 2" };
				// Twice takes one number parameter; Due below takes one date parameter.
				twice.AddParameter("Amount", ValType.Number);
				context.Repository.Add(twice);
				var due = new ComputedVariable("Due", ValType.TrueFalse) { Script = "When > TODAY" };
				due.AddParameter("When", ValType.Date);
				context.Repository.Add(due);
				var components = new FieldEditorComponentContext(new EditorComponentContext(context));
				// The parse result is not checked; only the loaded tree's variable name is.
				new FieldReader(components).TryParseField("Twice", "1", out Field field);

				var editor = new FieldSpecification(components, new FieldEditorRegistry());
				editor.WriteFieldToDecisionTree(field);

				Assert.Equal("Twice", editor.VariableFieldSpec.VariableName.ResolvedChoice);
				// Read as the one-parameter computation, a condition's second argument would be dropped when the field is written.
				var parser = new ComparisonParser(components);
				// Twice(1) matches its one parameter and counts as a computation. Twice(1, 2) has
				// one argument too many and falls back to a general expression.
				Assert.Equal(ExpressionValueFieldType.compVarType, parser.ParseExpression("Twice(1)"));
				Assert.Equal(ExpressionValueFieldType.expressionType, parser.ParseExpression("Twice(1, 2)"));
				// A comparison whose value does not parse is no bare computation.
				Assert.Equal(ExpressionValueFieldType.expressionType, parser.ParseExpression("Twice(1) = \"ten\""));
				// A comparison with a number keeps compVarType, while the CONTAINS form below
				// gives expressionType.
				Assert.Equal(ExpressionValueFieldType.compVarType, parser.ParseExpression("Twice(1) > 10"));
				Assert.Equal(ExpressionValueFieldType.expressionType, parser.ParseExpression("Twice(1) CONTAINS 10"));
				// An argument the computation reader has no case for, such as TODAY, would be written back empty.
				Assert.Equal(ExpressionValueFieldType.expressionType, parser.ParseExpression("Due(TODAY)"));
			}
		}

		[Fact]
		public async Task ComputationWithoutParameters_Validated_CountsAsValid()
		{
			// Built with every constructor argument null.
			var parameters = new EvmeDex.Platform.Views.Developer.FieldEditor.PlaceholderComputationParametersVM(null, null, null, null, null);

			// Validation is awaited so AreParametersValid is read only after it has finished.
			await parameters.ValidateParameters();

			// The computation field editor inserts and writes outside a field only while this is true.
			Assert.True(parameters.AreParametersValid);
		}

		[Fact]
		public void ComputationField_WhoseComputationCannotBeRead_KeepsARowForEachStoredParameter()
		{
			// CallLog returns "1" for string members and defaults elsewhere. The Returns entries
			// override two calls by method name only, so the CreateScriptEditContext entry answers
			// a helper method of that name.
			var helper = new CallLog(typeof(IFieldEditorRepositoryHelper));
			// The descriptor found for the name gives no computation.
			helper.Returns[nameof(IFieldEditorRepositoryHelper.GetComponentDescriptorByNameAndType)] = new CallLog(typeof(IComponentDescriptor)).GetTransparentProxy();
			helper.Returns[nameof(IScriptEditContextFactory.CreateScriptEditContext)] = new CallLog(typeof(IScriptEditContext)).GetTransparentProxy();
			var parameters = new EvmeDex.Platform.Views.Developer.FieldEditor.PlaceholderComputationParametersVM(null, (IFieldEditorRepositoryHelper)helper.GetTransparentProxy(), null, null, null);
			var field = new ComputationField("1");
			field.Parameters.Add("Amount");
			// The field already stores one argument, Amount. With no computation to read, the rows
			// must come from these stored parameters.
			parameters.SelectedField = field;

			parameters.UpdateParametersForView("Twice");

			// One row per stored parameter, whose expression is the stored text.
			Assert.Equal(new[] { "Amount" }, parameters.Parameters.Select(p => p.Expression));
		}

		[Fact]
		public async Task EndRepeatField_AnUpdateThatFails_StillClosesItsUndoGroup()
		{
			using (var content = new FileSystemContentRepository())
			{
				var components = new FieldEditorComponentContext(new EditorComponentContext(await CreateComponentsAsync(content)));
				Assert.True(new FieldReader(components).TryParseField("END REPEAT", "1", out Field field));
				var spec = new FieldSpecification(components, new FieldEditorRegistry());
				spec.WriteFieldToDecisionTree(field);
				var repeat = spec.RepeatFieldSpec;
				// This model throws from UpdateFieldText and counts BeginUndoGroup and
				// EndUndoGroup calls.
				var document = new LockedDocumentModel();
				var host = new EditorHost();
				// As EndRepeatFieldVM.Create builds it for the field editor.
				var endRepeat = new EndRepeatFieldVM((IFieldEditorTemplateModel)document.GetTransparentProxy(),
					new AdvancedCommonFieldPropsVM(repeat.FieldSpec.Comment, repeat.FieldSpec.PreserveEmptyParagraph), repeat.FieldSpec, new InstructionInserter(null), host, host, new EventAggregator());

				// Persisting the END REPEAT field runs into the throwing UpdateFieldText inside
				// the model.
				endRepeat.PersistField(field);

				// The exception reaches the host as a notice with its message instead of escaping
				// the call.
				Assert.Equal(new[] { "The document is locked." }, host.Notices);
				// The count is back at 0, so every undo group that was opened was also closed
				// despite the failure.
				Assert.Equal(0, document.OpenUndoGroups);
			}
		}

		[Fact]
		public async Task Condition_OnAMultipleChoiceVariable_OffersTheOperatorsOfItsKindOfSelection()
		{
			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await CreateComponentsAsync(content);
				context.Repository.Add(new MultipleChoiceVariable("Colour"));
				// Both are MultipleChoice variables and differ only in style: Colour keeps the
				// default style and Colours uses checkboxes. The operators offered follow that
				// style.
				context.Repository.Add(new MultipleChoiceVariable("Colours") { Style = MultipleChoiceStyle.Checkboxes });
				var components = new FieldEditorComponentContext(new EditorComponentContext(context));

				Assert.Equal(new[] { ComparisonOperator.Equal, ComparisonOperator.NotEqual },
					ComparisonOperatorInfo.GetOperators(ValType.MultipleChoice, "Colour", components).Select(o => o.Operator).ToArray());
				Assert.Equal(new[] { ComparisonOperator.Contains, ComparisonOperator.NotContains },
					ComparisonOperatorInfo.GetOperators(ValType.MultipleChoice, "Colours", components).Select(o => o.Operator).ToArray());
				// GetMultipleSelectOperators gives the same pair as the checkbox variable.
				Assert.Equal(new[] { ComparisonOperator.Contains, ComparisonOperator.NotContains }, ComparisonOperatorInfo.GetMultipleSelectOperators().Select(o => o.Operator).ToArray());
			}
		}

		[Fact]
		public async Task SavedElseChoice_RestoredOverSelectedFields_IsRefusedWithItsReason()
		{
			using (var content = new FileSystemContentRepository())
			{
				var editorContext = new EditorComponentContext(await CreateComponentsAsync(content));
				var tree = new FieldSpecification(new FieldEditorComponentContext(editorContext), new FieldEditorRegistry());
				tree.TopFieldType.Choice = TopFieldType.ModifyConditionalRegion;
				// The tree asks for ModifyConditionalRegion while the model reports one merge
				// field selected. Restoring that tree over the selection is refused with the
				// reason checked below.
				var model = new NoSelectionModel { SelectedFields = new List<Field> { new TextualVariableField("1") } };
				var suggester = new FieldSuggester((IFieldEditorTemplateModel)model.GetTransparentProxy(), editorContext, new FieldEditorRegistry(), null);

				Assert.False(suggester.IsDecisionTreeRestorationAllowedForSelection(tree, out string reason));
				Assert.Equal("Cannot insert a non-paired field when existing fields are selected.", reason);
			}
		}

		[Fact]
		public async Task EndIfField_LoadedIntoTheConditionalRegionEditor_OffersEndIf()
		{
			using (var content = new FileSystemContentRepository())
			{
				var editorContext = new EditorComponentContext(await CreateComponentsAsync(content));
				var tree = new FieldSpecification(new FieldEditorComponentContext(editorContext), new FieldEditorRegistry());
				var suggester = new FieldSuggester((IFieldEditorTemplateModel)new NoSelectionModel().GetTransparentProxy(), editorContext, new FieldEditorRegistry(), null);

				// As ConditionalRegionSplitterVM.OnLoadedPropertiesFromField does.
				suggester.UpdateConditionalRegionDecisionTree(tree.IfFieldSpec, new EndIfField("1"));

				// After an END IF field is loaded, EndIf is the only if-field type offered.
				Assert.Equal(IfFieldTypes.EndIf, tree.IfFieldSpec.AvailableIfFieldTypes);
			}
		}

		[Fact]
		public async Task LanguageField_WithTheNoneEntryLeftSelected_CannotBeInserted()
		{
			using (var content = new FileSystemContentRepository())
			{
				var tree = new FieldSpecification(new FieldEditorComponentContext(new EditorComponentContext(await CreateComponentsAsync(content))), new FieldEditorRegistry());
				var host = new EditorHost();
				// As FieldEditorViewModel builds it (the class is internal).
				var language = (EvmeDex.Platform.Views.Developer.FieldEditor.FieldEditorLeafVM)Activator.CreateInstance(typeof(FieldEditorNodeVM).Assembly.GetType("EvmeDex.Platform.Views.Developer.LanguageFieldVM"),
					System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, new object[] { tree.Language, tree.ThousandsSeparator, tree.DecimalSeparator,
					new AdvancedCommonFieldPropsVM(tree.Comment, tree.PreserveEmptyParagraph), new NoSelectionModel().GetTransparentProxy(), tree, new InstructionInserter(null), host, host, new EventAggregator() }, null);

				// The language starts as the empty entry, and insert stays unavailable while it is
				// selected.
				Assert.Equal("", tree.Language.ResolvedChoice);
				Assert.False(language.InsertCommand.CanExecute());
			}
		}

		[Fact]
		public async Task MergeVariable_AppliedWithNoField_IsLeftUndefined()
		{
			using (var content = new FileSystemContentRepository())
			{
				var components = new FieldEditorComponentContext(new EditorComponentContext(await CreateComponentsAsync(content)));
				var spec = new FieldSpecification(components, new FieldEditorRegistry()).VariableFieldSpec;

				// With no field to apply, the result is CompType.lastType.
				Assert.Equal(CompType.lastType, spec.ApplyUpperPropertiesToDecisionTree(null, components));
			}
		}

		/// <summary>A template model whose selection starts and ends outside any field: every member returns its default, but for the selected fields when set.</summary>
		private sealed class NoSelectionModel : System.Runtime.Remoting.Proxies.RealProxy
		{
			/// <summary>
			/// Null unless a test sets it; GetSelectedFields returns whatever is stored here.
			/// </summary>
			public List<Field> SelectedFields;
			public NoSelectionModel() : base(typeof(IFieldEditorTemplateModel)) { }

			public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
			{
				var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
				if (call.MethodName == nameof(IFieldEditorTemplateModel.GetSelectedFields))
					return new System.Runtime.Remoting.Messaging.ReturnMessage(SelectedFields, null, 0, call.LogicalCallContext, call);
				// Every other call returns the default of its return type: a new instance for
				// value types, null for reference types and void.
				Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
				object value = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
				return new System.Runtime.Remoting.Messaging.ReturnMessage(value, null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>A template model whose field text cannot be updated, as a locked document would make it; undo groups are counted.</summary>
		private sealed class LockedDocumentModel : System.Runtime.Remoting.Proxies.RealProxy
		{
			public int OpenUndoGroups;
			public LockedDocumentModel() : base(typeof(IFieldEditorTemplateModel)) { }

			public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
			{
				var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
				// A ReturnMessage built from an exception makes the proxied call throw that
				// IOException to its caller.
				if (call.MethodName == nameof(IFieldEditorTemplateModel.UpdateFieldText))
					return new System.Runtime.Remoting.Messaging.ReturnMessage(new IOException("The document is locked."), call);
				// Begin raises the counter and end lowers it, so balanced pairs leave it at 0.
				if (call.MethodName == nameof(IFieldEditorTemplateModel.BeginUndoGroup)) OpenUndoGroups++;
				if (call.MethodName == nameof(IFieldEditorTemplateModel.EndUndoGroup)) OpenUndoGroups--;
				Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
				object value = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
				return new System.Runtime.Remoting.Messaging.ReturnMessage(value, null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>An interface whose members return defaults ("1" for a string); the names of the calls made on it are kept.</summary>
		private sealed class CallLog : System.Runtime.Remoting.Proxies.RealProxy
		{
			public readonly List<string> Calls = new List<string>();
			public readonly Dictionary<string, object> Returns = new Dictionary<string, object>();
			public CallLog(Type type) : base(type) { }

			public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
			{
				var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
				// Every call is logged before its return value is chosen, including calls answered
				// from Returns.
				Calls.Add(call.MethodName);
				Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
				// The return value is chosen in order: a value set in Returns for the method name,
				// otherwise "1" for strings, otherwise a value-type default, otherwise null.
				object value = Returns.TryGetValue(call.MethodName, out object set) ? set : type == typeof(string) ? "1" : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
				return new System.Runtime.Remoting.Messaging.ReturnMessage(value, null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>Each dialog is closed with OK, untouched; its script edit context does nothing.</summary>
		private sealed class ConfirmingDialogs : Prism.Services.Dialogs.IDialogService, IScriptEditContextFactory
		{
			public IScriptEditContext CreateScriptEditContext(ValType resultValueType) => (IScriptEditContext)new CallLog(typeof(IScriptEditContext)).GetTransparentProxy();
			/// <summary>
			/// Only modal dialogs are supported; both Show overloads throw NotSupportedException.
			/// </summary>
			public void Show(string name, Prism.Services.Dialogs.IDialogParameters parameters, Action<Prism.Services.Dialogs.IDialogResult> callback) => throw new NotSupportedException();
			public void Show(string name, Prism.Services.Dialogs.IDialogParameters parameters, Action<Prism.Services.Dialogs.IDialogResult> callback, string windowName) => throw new NotSupportedException();
			/// <summary>
			/// The overload with a window name ignores it and forwards to the three-argument
			/// ShowDialog.
			/// </summary>
			public void ShowDialog(string name, Prism.Services.Dialogs.IDialogParameters parameters, Action<Prism.Services.Dialogs.IDialogResult> callback, string windowName) => ShowDialog(name, parameters, callback);
			public void ShowDialog(string name, Prism.Services.Dialogs.IDialogParameters parameters, Action<Prism.Services.Dialogs.IDialogResult> callback)
			{
				// The Context parameter must be an IRequestContext. It is marked confirmed before
				// the callback reports OK.
				parameters.GetValue<EvmeDex.Platform.Views.Common.Interfaces.IRequestContext>("Context").Confirmed = true;
				callback(new Prism.Services.Dialogs.DialogResult(Prism.Services.Dialogs.ButtonResult.OK));
			}
		}

		/// <summary>An editor whose first write fails, as a locked document would make it.</summary>
		private sealed class FailsOnceEditor : FieldEditorNodeVM
		{
			private bool _failed;
			public int Written;
			public FailsOnceEditor(EventAggregator events) : base(events) { }
			public override void Update() { }
			public override void SubscribeToEvents() { }
			public override void UnSubscribeFromEvents() { }
			public override void PersistField(Field field)
			{
				// The flag is set before the throw, so only the first call fails and each later
				// call adds one to Written.
				if (!_failed) { _failed = true; throw new IOException("The document is locked."); }
				Written++;
			}
		}

		/// <summary>The field editor's own view model stands here as selection monitor and notifier: no selection, notices kept.</summary>
		private sealed class EditorHost : ISelectionMonitor, IUserNotification
		{
			public readonly List<string> Notices = new List<string>();
			public int SelectionStart => 0;
			public int SelectionEnd => 0;
			public bool IsSelectionInField { get; set; }
			/// <summary>
			/// Starts as an empty selection at position 0, outside any field.
			/// </summary>
			public bool IsSelectionEmpty { get; set; } = true;
			public Field SelectedField => null;
			public NavigationType CurrentNavigationType => default(NavigationType);
			/// <summary>
			/// The events keep no handlers, so subscribing has no effect and nothing is ever
			/// raised.
			/// </summary>
			public event EventHandler IsSelectionInFieldChanged { add { } remove { } }
			public event EventHandler IsSelectionEmptyChanged { add { } remove { } }
			public void OnNavigation() { }
			public void UpdateSelectionProperties() { }
			public void ReplaceField(Field oldField, Field newField) { }
			public void EnterUpdatingFieldProperties() { }
			public void ExitUpdatingFieldProperties() { }
			/// <summary>
			/// Exceptions are kept by their message, and requests by their content; the title is
			/// dropped.
			/// </summary>
			public void RaiseNotificationRequestOfException(Exception ex) => Notices.Add(ex.Message);
			public void RaiseNotificationRequest(string title, string content) => Notices.Add(content);
		}
	}
}
