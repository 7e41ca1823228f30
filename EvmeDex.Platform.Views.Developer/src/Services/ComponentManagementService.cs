/*
 * Creates, duplicates and renames components in a component repository, and rewrites name
 * references to them in template files and in the component file. NewComponentDialogTitle turns a
 * CompType or DialogItemType into a localized dialog title. RaiseCreateNewComponentRequest uses
 * that title to show a creation dialog, then adds the confirmed component and publishes
 * ComponentCreatedEvent. RaiseDuplicateComponentsRequest shows a rename dialog and passes its
 * RenameDataList to DuplicateComponent, which adds copies inside one undo group. The two
 * FindReplaceRefs methods and ReportRenameFinalError send RenameComponentsProgressReport values
 * through a caller-supplied IProgress, and each FindReplaceRefs method returns false once a step
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.LocalResources;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.Services {
	public sealed class ComponentManagementService : IComponentManagementService {
		#region constructors and destructor

		public ComponentManagementService() {
			// Starts as an empty list so callers can add to it without a null check; the setter is
			// public, so a caller can replace it, null included.
			RenameDataList = new List<RenameData>();
		}

		#endregion

		#region public properties

		public List<RenameData> RenameDataList { get; set; }

		#endregion

		#region public methods

		/// <summary>
		/// Takes a boxed CompType or DialogItemType, picks a localized label for it and inserts
		/// that label into the NewDialogItem format string. For example, CompType.dateFormatType
		/// selects the DateFormat label. Null throws ArgumentException.
		/// </summary>
		public string NewComponentDialogTitle(object compType) {
			if (compType == null) {
				throw new ArgumentException(nameof(compType));
			}
			string finalName;
			if (compType is CompType) {
				var type = (CompType)compType;
				switch (type) {
					case CompType.textVarType:
						finalName = ComponentManagerViewResources.TextVariable;
						break;
					case CompType.numberVarType:
						finalName = ComponentManagerViewResources.NumberVariable;
						break;
					case CompType.dateVarType:
						finalName = ComponentManagerViewResources.DateVariable;
						break;
					case CompType.trueFalseVarType:
						finalName = ComponentManagerViewResources.TrueFalseVariable;
						break;
					case CompType.multChoiceVarType:
						finalName = ComponentManagerViewResources.MultipleChoiceVariable;
						break;
					case CompType.imageVarType:
						finalName = ComponentManagerViewResources.ImageVariable;
						break;
					case CompType.recordVarType:
						finalName = ComponentManagerViewResources.RecordVariable;
						break;
					case CompType.singleSelectVarType:
						finalName = ComponentManagerViewResources.SingleSelectVariable;
						break;
					case CompType.multiSelectVarType:
						finalName = ComponentManagerViewResources.MultiSelectVariable;
						break;
					case CompType.tableVarType:
						finalName = ComponentManagerViewResources.TableVariable;
						break;
					case CompType.variableListType:
						finalName = ComponentManagerViewResources.Dialog;
						break;
					case CompType.compVarType:
						finalName = ComponentManagerViewResources.Computation;
						break;
					case CompType.textFormatType:
						finalName = ComponentManagerViewResources.TextFormat;
						break;
					case CompType.numberFormatType:
						finalName = ComponentManagerViewResources.NumberFormat;
						break;
					case CompType.dateFormatType:
						finalName = ComponentManagerViewResources.DateFormat;
						break;
					case CompType.trueFalseFormatType:
						finalName = ComponentManagerViewResources.TrueFalseFormat;
						break;
					case CompType.multChoiceFormatType:
						// The multiple-choice format type takes the MergeText label, not a
						// multiple-choice label.
						finalName = ComponentManagerViewResources.MergeText;
						break;
					case CompType.groupFormatType:
						finalName = ComponentManagerViewResources.ListFormat;
						break;
					case CompType.textValidationType:
						finalName = ComponentManagerViewResources.TextPattern;
						break;
					default:
						// Any CompType without its own case takes its label from the ItemName in
						// ComponentDisplayInfo.CompTypeDataMap.
						finalName = ComponentDisplayInfo.CompTypeDataMap[type].ItemName;
						break;
				}
			}
			else {
				// Any object that is not a boxed CompType reaches this unboxing cast; a value that
				// cannot be unboxed as DialogItemType throws InvalidCastException here.
				switch ((DialogItemType)compType) {
					case DialogItemType.TextVariable:
						finalName = ComponentManagerViewResources.TextVariable;
						break;
					case DialogItemType.NumberVariable:
						finalName = ComponentManagerViewResources.NumberVariable;
						break;
					case DialogItemType.DateVariable:
						finalName = ComponentManagerViewResources.DateVariable;
						break;
					case DialogItemType.TrueFalseVariable:
						finalName = ComponentManagerViewResources.TrueFalseVariable;
						break;
					case DialogItemType.MultipleChoiceVariable:
						finalName = ComponentManagerViewResources.MultipleChoiceVariable;
						break;
					case DialogItemType.ImageVariable:
						finalName = ComponentManagerViewResources.ImageVariable;
						break;
					case DialogItemType.RecordVariable:
						finalName = ComponentManagerViewResources.RecordVariable;
						break;
					case DialogItemType.SingleSelectVariable:
						finalName = ComponentManagerViewResources.SingleSelectVariable;
						break;
					case DialogItemType.MultiSelectVariable:
						finalName = ComponentManagerViewResources.MultiSelectVariable;
						break;
					case DialogItemType.TableVariable:
						finalName = ComponentManagerViewResources.TableVariable;
						break;
					case DialogItemType.Dialog:
						finalName = ComponentManagerViewResources.Dialog;
						break;
					case DialogItemType.ComputedVariable:
						finalName = ComponentManagerViewResources.Computation;
						break;
					case DialogItemType.TextDialogElement:
						finalName = ComponentManagerViewResources.TextDialogElement;
						break;
					case DialogItemType.VerticalSpacingDialogElement:
						finalName = ComponentManagerViewResources.VertialSpacingDialogElement;
						break;
					case DialogItemType.HorizontalDividerDialogElement:
						finalName = ComponentManagerViewResources.HorizontalDividerDialogElement;
						break;
					case DialogItemType.ScriptLinkDialogElement:
						finalName = ComponentManagerViewResources.ScriptLinkDialogElement;
						break;
					case DialogItemType.InterviewEventDialogElement:
						finalName = ComponentManagerViewResources.InterviewEventDialogElement;
						break;
					case DialogItemType.WebLinkDialogElement:
						finalName = ComponentManagerViewResources.WebLinkDialogElement;
						break;
					case DialogItemType.ImageDialogElement:
						finalName = ComponentManagerViewResources.ImageDialogElement;
						break;
					default:
						// As in the CompType branch, unlisted dialog item types take their label
						// from ComponentDisplayInfo.DialogItemTypeDataMap.
						finalName = ComponentDisplayInfo.DialogItemTypeDataMap[(DialogItemType)compType].ItemName;
						break;
				}
			}
			return string.Format(ComponentManagerViewResources.NewDialogItem, finalName);
		}

		/// <summary>
		/// Validates the input, picks the concrete component class and window icon for the
		/// requested type, and wraps the component in a view model from
		/// BaseComponentViewModel.FactoryMethod. It then shows the CreateNewComponentView dialog
		/// and, on confirmation, names the component, adds it to the repository and publishes
		/// ComponentCreatedEvent.
		/// </summary>
		public async System.Threading.Tasks.Task RaiseCreateNewComponentRequest(
			AddComponentEventArg eventArg,
			IComponentRepositoryContext context,
			IComponentTranslationService componentTranslationService,
			ITestBrowserService testBrowserService,
			IDialogService dialogService,
			IMergeTextService mergeTextService,
			IAdvancedMergeFieldService advancedMergeFieldService,
			IEventAggregator eventAggregator
		) {
			var type = eventArg.Type;
			// Only CompType and DialogItemType values are accepted, and this check runs before the
			// null checks. Anything else throws before any component or dialog is built.
			if (!(type is CompType) && !(type is DialogItemType)) {
				throw new ArgumentOutOfRangeException();
			}
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			if (eventAggregator == null) {
				throw new ArgumentNullException(nameof(eventAggregator));
			}
			var repo = context.Repository;
			var dialogTitle = NewComponentDialogTitle(type);
			// Base pack URI for the per-type icons; each case appends a file name to it. The
			// format and validation types set no icon, so they keep the general windowIcon below.
			var dialogItemIconUriString = "pack://application:,,,/EvmeDex.Platform.Views;component/Images/Components/";
			var windowIcon = "pack://application:,,,/EvmeDex.Platform.Views;component/Images/components.png";
			BaseComponentViewModel vm = null;
			Component newComponent;
			// Sent to the dialog as the request's Type. For DialogItemType input it is converted
			// by Dialog.DialogItemTypeToCompType.
			CompType typeToCreate;
			if (type is CompType) {
				typeToCreate = (CompType)type;
				switch (typeToCreate) {
					case CompType.textFormatType:
						newComponent = new TextFormat();
						break;
					case CompType.numberFormatType:
						newComponent = new NumberFormat();
						break;
					case CompType.dateFormatType:
						newComponent = new DateFormat();
						break;
					case CompType.trueFalseFormatType:
						newComponent = new TrueFalseFormat();
						break;
					case CompType.multChoiceFormatType:
						newComponent = new MultipleChoiceFormat();
						break;
					case CompType.textValidationType:
						newComponent = new TextValidation();
						break;
					case CompType.groupFormatType:
						newComponent = new GroupFormat();
						break;
					case CompType.recordVarType:
						// Record variables can be created only when this setting reads true. Its
						// default is false, so the type is otherwise rejected with
						// ArgumentOutOfRangeException.
						if (Util.GetHDRegBool("Internal", "Use record variables", false)) {
							newComponent = new RecordVariable();
							windowIcon = dialogItemIconUriString + "RecordVar.ico";
						}
						else {
							throw new ArgumentOutOfRangeException();
						}
						break;
					case CompType.singleSelectVarType:
						// Single-select variables start with ValType.NumberList and multi-select
						// variables with ValType.TextList, in both branches.
						newComponent = new SingleSelectVariable(ValType.NumberList);
						windowIcon = dialogItemIconUriString + "SingleSelectVar.ico";
						break;
					case CompType.multiSelectVarType:
						newComponent = new MultiSelectVariable(ValType.TextList);
						windowIcon = dialogItemIconUriString + "MultiSelectVar.ico";
						break;
					case CompType.tableVarType:
						newComponent = new TableVariable();
						windowIcon = dialogItemIconUriString + "TableVar.ico";
						break;
					case CompType.compVarType:
						newComponent = new ComputedVariable();
						windowIcon = dialogItemIconUriString + "ComputationVar.ico";
						break;
					case CompType.variableListType:
						newComponent = new Dialog();
						windowIcon = dialogItemIconUriString + "Dialog.ico";
						break;
					case CompType.fixedTableType:
						newComponent = new FixedTable();
						windowIcon = dialogItemIconUriString + "FixedTable.ico";
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			else {
				// The conversion runs before the switch, so a DialogItemType that the switch later
				// rejects has already been converted.
				typeToCreate = Dialog.DialogItemTypeToCompType((DialogItemType)type);
				switch ((DialogItemType)type) {
					case DialogItemType.TextVariable:
						newComponent = new TextVariable();
						windowIcon = dialogItemIconUriString + "TextVar.ico";
						break;
					case DialogItemType.NumberVariable:
						newComponent = new NumberVariable();
						windowIcon = dialogItemIconUriString + "NumberVar.ico";
						break;
					case DialogItemType.DateVariable:
						newComponent = new DateVariable();
						windowIcon = dialogItemIconUriString + "DateVar.ico";
						break;
					case DialogItemType.TrueFalseVariable:
						newComponent = new TrueFalseVariable();
						windowIcon = dialogItemIconUriString + "TrueFalseVar.ico";
						break;
					case DialogItemType.ImageVariable:
						newComponent = new ImageVariable();
						windowIcon = dialogItemIconUriString + "ImageVar.ico";
						break;
					case DialogItemType.MultipleChoiceVariable:
						// Multiple-choice variables are gated by their own setting in the same way
						// as record variables.
						if (Util.GetHDRegBool("Internal", "Use MC variables", false)) {
							newComponent = new MultipleChoiceVariable();
							windowIcon = dialogItemIconUriString + "MultChoiceVar.ico";
						}
						else {
							throw new ArgumentOutOfRangeException();
						}
						break;
					case DialogItemType.Dialog:
						newComponent = new Dialog();
						windowIcon = dialogItemIconUriString + "Dialog.ico";
						break;
					case DialogItemType.ComputedVariable:
						newComponent = new ComputedVariable();
						windowIcon = dialogItemIconUriString + "ComputationVar.ico";
						break;
					case DialogItemType.TextDialogElement:
						newComponent = new TextDialogElement();
						windowIcon = dialogItemIconUriString + "DialogElementText.ico";
						break;
					case DialogItemType.VerticalSpacingDialogElement:
						newComponent = new VerticalSpacingDialogElement();
						windowIcon = dialogItemIconUriString + "DialogElementSpacing.ico";
						break;
					case DialogItemType.HorizontalDividerDialogElement:
						newComponent = new HorizontalDividerDialogElement();
						windowIcon = dialogItemIconUriString + "DialogElementDivider.ico";
						break;
					case DialogItemType.ScriptLinkDialogElement:
						newComponent = new ScriptLinkDialogElement();
						windowIcon = dialogItemIconUriString + "DialogElementScriptLink.ico";
						break;
					case DialogItemType.InterviewEventDialogElement:
						newComponent = new InterviewEventDialogElement();
						// The interview-event element uses the script-link icon.
						windowIcon = dialogItemIconUriString + "DialogElementScriptLink.ico";
						break;
					case DialogItemType.ImageDialogElement:
						newComponent = new ImageDialogElement();
						windowIcon = dialogItemIconUriString + "DialogElementImage.ico";
						break;
					case DialogItemType.WebLinkDialogElement:
						newComponent = new WebLinkDialogElement();
						windowIcon = dialogItemIconUriString + "DialogElementWebLink.ico";
						break;
					case DialogItemType.RecordVariable:
						if (Util.GetHDRegBool("Internal", "Use record variables", false)) {
							newComponent = new RecordVariable();
							windowIcon = dialogItemIconUriString + "RecordVar.ico";
						}
						else {
							throw new ArgumentOutOfRangeException();
						}
						break;
					case DialogItemType.SingleSelectVariable:
						newComponent = new SingleSelectVariable(ValType.NumberList);
						windowIcon = dialogItemIconUriString + "SingleSelectVar.ico";
						break;
					case DialogItemType.MultiSelectVariable:
						newComponent = new MultiSelectVariable(ValType.TextList);
						windowIcon = dialogItemIconUriString + "MultiSelectVar.ico";
						break;
					case DialogItemType.TableVariable:
						newComponent = new TableVariable();
						windowIcon = dialogItemIconUriString + "TableVar.ico";
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			// setup the view and view model for the frame component
			vm = await BaseComponentViewModel.FactoryMethod(
				newComponent,
				dialogService,
				mergeTextService,
				advancedMergeFieldService,
				this,
				eventAggregator,
				context,
				componentTranslationService,
				testBrowserService,
				new SchedulerProvider(),
				true
			);
			// When the component's CompType equals DialogItemType.ComputedVariable cast to
			// CompType, the name is prefilled from the view model's SuggestedName. Otherwise it
			// keeps what FactoryMethod set.
			if (newComponent.CompType == (CompType)DialogItemType.ComputedVariable) {
				vm.Name = vm.SuggestedName;
			}
			vm.Delay = false;
			// The dialog edits the component through ComponentVM. Name starts empty here, and the
			// component's final name is read from the view model, not from this property.
			var requestContext = new CreateNewComponentInteractionRequest(dialogTitle) {
				WindowIcon = windowIcon,
				Name = string.Empty,
				Type = typeToCreate,
				ComponentVM = vm,
				Repository = repo
			};
			// Returns without changes unless the user confirmed. A blank or whitespace name
			// throws, so nothing is added. Otherwise the trimmed name is stored, the component is
			// added to repo, and the event carries the caller's AutoOpen flag so subscribers can
			// decide whether to open it. The null-conditional on GetEvent skips publishing if no
			// event object comes back.
			dialogService.ShowNotification("CreateNewComponentView", requestContext, dialogResult => {
				if (!requestContext.Confirmed) {
					return;
				}
				var name = requestContext.ComponentVM.Name;
				if (string.IsNullOrWhiteSpace(name)) {
					throw new ArgumentNullException();
				}
				var component = requestContext.ComponentVM?.Component;
				component.Name = name.Trim();
				repo.Add(component);
				eventAggregator.GetEvent<ComponentCreatedEvent>()?.Publish(new ComponentCreatedEventArg() {
					Component = component,
					AutoOpen = eventArg.AutoOpen
				});
			});
			// The callback reads requestContext.ComponentVM, so it has to run before these two
			// lines dispose the view model and clear the reference once ShowNotification returns.
			requestContext.ComponentVM.Dispose();
			requestContext.ComponentVM = null;
		}

		/// <summary>
		/// Sends one error report with a localized header chosen by convertMultipleChoice (convert
		/// or rename), an empty detail, a count of 0 and both flags true. This matches the report
		/// sent from the catch in FindReplaceRefsInTemplates.
		/// </summary>
		public void ReportRenameFinalError(IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter,
			bool convertMultipleChoice = false) {
			if (renameComponentsProgressReporter == null) {
				throw new ArgumentNullException(nameof(renameComponentsProgressReporter));
			}
			var genericErrorMsg = convertMultipleChoice
				? _sResourceAccessor.GetLocalizedString("ConvertComponentsGeneralExecptionHeader")
				: _sResourceAccessor.GetLocalizedString("RenameComponentsGeneralExecptionHeader");
			var specificErrorMsg = string.Empty;
			renameComponentsProgressReporter.Report(
				new RenameComponentsProgressReport(genericErrorMsg, specificErrorMsg, 0, true, true));
		}

		/// <summary>
		/// Awaits FindReplaceRefsAsync for each template in turn. Before each file it reports the
		/// file name, indented by two spaces, with a count of 0; after the file it reports a count
		/// of 1. Either input being empty returns true with no reports. For example, with three
		/// templates where the second has two parser errors, the reports are name a, ok, name b,
		/// then one error report with two lines; the third template is never opened and the result
		/// is false.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> FindReplaceRefsInTemplates(
			IEditTemplateService editTemplateService,
			IEnumerable<string> templateFilesNeedingRefsUpdated,
			FindReplaceNameList findReplaceNameList,
			bool convertMultipleChoice,
			bool createTextVar,
			bool readOnly,
			List<string> mcFormats,
			IntPtr windowHandle,
			IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter)
		{
			if (editTemplateService == null)
			{
				throw new ArgumentNullException(nameof(editTemplateService));
			}
			if (templateFilesNeedingRefsUpdated == null)
			{
				throw new ArgumentNullException(nameof(templateFilesNeedingRefsUpdated));
			}
			if (findReplaceNameList == null)
			{
				throw new ArgumentNullException(nameof(findReplaceNameList));
			}

			// A zero window handle is rejected before any template is touched; the handle is
			// passed on to FindReplaceRefsAsync.
			if (windowHandle == IntPtr.Zero)
			{
				throw new ArgumentException(nameof(windowHandle));
			}

			if (renameComponentsProgressReporter == null)
			{
				throw new ArgumentNullException(nameof(renameComponentsProgressReporter));
			}
			var success = true;
			if (templateFilesNeedingRefsUpdated.Any() && findReplaceNameList.Any())
			{
				try
				{
					foreach (var templateFile in templateFilesNeedingRefsUpdated)
					{
						var templateFileName = Path.GetFileName(templateFile);
						var initialMsg = "  " + templateFileName;
						renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(initialMsg, String.Empty, 0, false, false));
						// Each call gets a new empty FindReplaceTmplList and null as its fourth
						// argument; the other options come straight from this method's parameters.
						var findReplaceFormsResult = await editTemplateService.FindReplaceRefsAsync(templateFile, findReplaceNameList, new FindReplaceTmplList(), null, convertMultipleChoice, createTextVar, readOnly, windowHandle);
						templateFileName = Path.GetFileName(findReplaceFormsResult.TemplateFilePath);
						// Multiple-choice format names found in each template are appended to the
						// caller's list when one was given. A null mcFormats only skips collecting
						// them.
						mcFormats?.AddRange(findReplaceFormsResult.MCFormats);
						var specificErrorMessage = string.Empty;
						var hasError = false;
						if (findReplaceFormsResult.HasError)
						{
							hasError = true;
							var sb = new System.Text.StringBuilder();
							// Each parser error becomes its own line prefixed with " --- ", and
							// these lines go in the report's detail text.
							foreach (var error in findReplaceFormsResult.ParserErrors)
							{
								sb.AppendLine(" --- " + error.Message);
							}
							specificErrorMessage = string.Empty;
							renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(specificErrorMessage, sb.ToString(), 1, hasError));
							success = false;
							// The first template with errors ends the loop, so later templates
							// keep their old references.
							break;
						}
						specificErrorMessage = string.Empty;
						renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(specificErrorMessage, String.Empty, 1, hasError));
					}
				}
				catch (Exception e)
				{
					// Any exception from the loop, including from FindReplaceRefsAsync, becomes
					// one generic report carrying the exception message with both flags true, and
					// is then logged.
					renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(
						ComponentManagerViewResources.RenameComponentsGenericExceptionInTemplates, e.Message, 0, true,
						true));
					success = false;
					Logger.Log.Exception(e);
				}
			}
			return success;
		}

		/// <summary>
		/// Synchronous counterpart for the component file itself. It reports the file name, builds
		/// a CompLibParseItem over the context's FilePath and runs FindReplaceScanParser over it
		/// with the same convert, create-text-variable and read-only options. An empty name list
		/// returns true with no report.
		/// </summary>
		public bool FindReplaceRefsInComponents(IComponentRepositoryContext componentContext,
			FindReplaceNameList findReplaceNameList, bool convertMultipleChoice, bool createTextVar, bool readOnly, List<string> mcFormats, IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter) {
			if (componentContext == null) {
				throw new ArgumentNullException(nameof(componentContext));
			}
			if (renameComponentsProgressReporter == null) {
				throw new ArgumentNullException(nameof(renameComponentsProgressReporter));
			}
			if (!findReplaceNameList.Any()) {
				return true;
			}
			var success = true;
			var compFileName = Path.GetFileName(componentContext.FilePath);
			var initialMsg = "  " + compFileName;
			renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(initialMsg, String.Empty, 0, false, false));
			var pi = new CompLibParseItem(componentContext.FilePath, componentContext, 0);
			// If the parse item fails to initialize, the result is false and no closing report
			// follows the opening one.
			if (!pi.Initialize()) {
				success = false;
			}
			else {
				FindReplaceScanParser parser = new FindReplaceScanParser();
				if (parser.FindReplaceNames(pi, findReplaceNameList, convertMultipleChoice: convertMultipleChoice, createTextVar: createTextVar, readOnly: readOnly)) {
					// On success the parser's multiple-choice formats are collected like those
					// from the templates, and a count-1 report without error follows.
					mcFormats?.AddRange(parser.MCFormats);
					bool fl = false;
					var specificErrorMessage = string.Empty;
					var report = new RenameComponentsProgressReport(specificErrorMessage, String.Empty, 1, fl, false);
					renameComponentsProgressReporter.Report(report);
				}
				else {
					bool hasError = true;
					// On failure the parser's error text becomes the detail, prefixed with " --- "
					// as in the template reports.
					var specificErrorMessage = " --- " + parser.GetParseErrorText();
					var report = new RenameComponentsProgressReport(String.Empty, specificErrorMessage, 1, hasError);
					renameComponentsProgressReporter.Report(report);
					success = false;
				}
			}
			return success;
		}

		/// <summary>
		/// Renames by replacement: each component is deep-copied, the copy gets the trimmed new
		/// name, and the original is removed before the copy is added. The callback sees the copy
		/// before either repository change. Unlike DuplicateComponent, these changes are not
		/// wrapped in an undo group.
		/// </summary>
		public void RenameComponents(IComponentRepository componentRepository, IEnumerable<RenameData> renameData, Action<Component> onCompCreatedCallback) {
			if (componentRepository == null) {
				throw new ArgumentNullException(nameof(componentRepository));
			}
			if (renameData == null) {
				throw new ArgumentNullException(nameof(renameData));
			}
			foreach(var renameDataItem in renameData) {
				var compToRename = renameDataItem.Component.GetComponent();
				var renamedComp = compToRename.DeepCopy(false);
				renamedComp.Name = renameDataItem.NewName.Trim();
				if (onCompCreatedCallback != null) {
					onCompCreatedCallback(renamedComp);
				}
				componentRepository.Remove(compToRename);
				componentRepository.Add(renamedComp);
			} 
		}

		/// <summary>
		/// Reuses RenameComponentsView to gather new names for copies, passing no references and no
		/// file types and true as the last argument. Only a confirmed dialog leads to
		/// DuplicateComponent with the names the dialog collected.
		/// </summary>
		public void RaiseDuplicateComponentsRequest(IDialogService dialogService, IEnumerable<IComponentDescriptor> components, IComponentRepositoryContext context, Action<Component> onCreateCallback = null) {
			if (dialogService == null) {
				throw new ArgumentNullException(nameof(dialogService));
			}
			if (components == null) {
				throw new ArgumentNullException(nameof(components));
			}
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			var repo = context.Repository;
			var requestContext = new RenameComponentsRequestContext(components, repo, Enumerable.Empty<ComponentReference>(), Enumerable.Empty<FileType>(), true);
			dialogService.ShowNotification("RenameComponentsView", requestContext, dialogResult => {
				if (requestContext.Confirmed) {
					DuplicateComponent(requestContext.RenameDataList, context, onCreateCallback);
				}
			});
		}
		#endregion

		#region private methods

		private void DuplicateComponent(IEnumerable<RenameData> duplicateDetails, IComponentRepositoryContext context, Action<Component> onCreateCallback = null) {
			if (duplicateDetails == null) {
				throw new ArgumentNullException(nameof(duplicateDetails));
			}
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			var repo = context.Repository;
			// Materialized once so the count and the loop use the same items, even if the source
			// is a lazy sequence.
			var duplicateDetailsArr = duplicateDetails.ToArray();
			var dupCount = duplicateDetailsArr.Count();
			// An undo description is given only for more than one copy. For example, three items
			// format MultipleComponentsModified with 3, while a single item passes null to
			// UndoGroup.
			var undoDescription = dupCount > 1 ? string.Format(_sResourceAccessor.GetLocalizedString("MultipleComponentsModified"), dupCount) : null;
			// Every Add happens inside one undo group, and the group is disposed after the last
			// copy is added.
			using (repo.UndoGroup(undoDescription)) {
				foreach (var duplicateDetail in duplicateDetailsArr) {
					var compToDuplicate = duplicateDetail.Component.GetComponent();
					var dupComponent = compToDuplicate.DeepCopy(false);
					dupComponent.Name = duplicateDetail.NewName.Trim();
					// Copies of dialogs get LinkVariables turned off; other component types are
					// copied as they are.
					if (compToDuplicate.CompType == CompType.variableListType) {
						((Dialog)dupComponent).LinkVariables = false;
					}
					// The callback sees each copy, already named, before it is added, and the
					// original component stays in the repository.
					if (onCreateCallback != null) {
						onCreateCallback(dupComponent);
					}
					repo.Add(dupComponent);
				}
			}
		}

		#endregion

		#region variables

		/// <summary>
		/// Looks up ComponentManagerViewResources strings by key, for the error headers and the
		/// undo description; the other strings in this class come from the resource class's own
		/// properties.
		/// </summary>
		readonly ResourceAccessor _sResourceAccessor = new ResourceAccessor(nameof(ComponentManagerViewResources));

		#endregion
	}
}
