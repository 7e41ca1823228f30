/*
 * Backs the composer screen for an Answer Intake template: it extends the shared composer template
 * view model, adds a template information sub-view model, and exposes commands that open the
 * interview component or edit a named template property. Change events are turned into a refresh
 * of command availability and of bound property notifications. The _cmpFileChanging flag is set in
 * OnComponentFileChanging and cleared in OnComponentFileChanged, so template property changes
 * raised between those two calls do not each trigger a refresh; one refresh runs when the file
 * change finishes. Find and replace requests go straight to the model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.Services;

namespace EvmeDex.Platform.Composer
{
	internal sealed class AnswerIntakeViewModel : ComposerTemplateViewModel
	{
		private bool _cmpFileChanging; //< This is true while we're changing the file so we don't have to do redundant maintenance actions while we're doing it.

		internal AnswerIntakeViewModel(
			IContentRepository contentRepository,
			IAnswerIntakeModel model,
			IDialogService dialogService,
			IMergeTextService mergeTextService,
			IAdvancedMergeFieldService advancedMergeFieldService,
			IComponentManagementService componentManagementService,
			IEventAggregator eventAggregator,
			IComposerCreateTemplateService createTemplateService,
			IEditTemplateService editTemplateService,
			ITemplateTranslationService templateTranslationService,
			ITestBrowserService testBrowserService) : base(contentRepository, model, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, createTemplateService, editTemplateService, templateTranslationService, testBrowserService)
		{
			// create the template information view model after our super has assigned the _model field
			this.TemplateInformationViewModel = new TemplateInformationViewModel(model, this.EventAggregator);

			// The command takes no parameter and always opens the component currently named by
			// InterviewComponentName.
			this.EditInterviewComputationCommand = new DelegateCommand(this.EditInterviewComputation);
			// The string command parameter is passed unchanged to base.EditTemplateProperties, so
			// one command serves every property the view can name.
			this.EditSpecificTemplatePropertyCommand = new DelegateCommand<string>(base.EditTemplateProperties);
		}

		#region Properties

		public TemplateInformationViewModel TemplateInformationViewModel { get; }

		#endregion

		#region Public Methods

		public ComponentStudioView GetComponentStudioView()
		{
			// Passing null opens the studio without selecting a component.
			return base.ShowComponentStudioWindow(null);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Opens the component studio once per descriptor, by name; a null sequence returns at once
		/// and an empty one opens nothing.
		/// </summary>
		private void EditComponents(IEnumerable<IComponentDescriptor> componentDescriptors)
		{
			if (componentDescriptors == null)
			{
				return;
			}

			foreach (IComponentDescriptor cd in componentDescriptors)
			{
				this.ShowComponentStudio(cd.Name);
			}
		}

		#endregion

		#region Interview Computation

		public DelegateCommand<string> EditSpecificTemplatePropertyCommand { get; private set; }

		public DelegateCommand EditInterviewComputationCommand { get; private set; }

		private void EditInterviewComputation()
		{
			base.ShowComponentStudio(this.InterviewComponentName);
		}

		public string InterviewComponentName
		{
			get
			{
				// Read fresh from the template properties on each get, which is why
				// RefreshViewModel raises a change notification for it.
				return this.Model.TemplateRepositoryContext.TemplateProperties.CustomInterviewOrINTERVIEW;
			}
		}

		public string ComponentFileName
		{
			get
			{
				// Only the file name part of the path is returned, so "dir\x.cmp" gives "x.cmp".
				return Path.GetFileName(this.Model.TemplateRepositoryContext.ComponentRepositoryContext.FilePath);
			}
		}

		protected override IntPtr GoToComponentScriptErrorLocation(ComponentScriptParserStackEntry parserStackEntry)
		{
			return base.GoToComponentScriptErrorLocation(parserStackEntry);
		}

		protected override void GoToTextTemplateErrorLocation(TextTemplateParserStackEntry parserStackEntry)
		{
			// Every call throws, so text template parse errors cannot be navigated to from this
			// view model.
			throw new InvalidOperationException("Cannot navigate to a parse error in a field in an Answer Intake.");
		}

		/// <summary>
		/// Raising CanExecuteChanged makes bound buttons re-query their enabled state; the property
		/// notifications cover the values read live from the model.
		/// </summary>
		private void RefreshViewModel()
		{
			EditTemplatePropertiesCommand.RaiseCanExecuteChanged();
			ShowComponentStudioCommand.RaiseCanExecuteChanged();
			SaveTemplateCommand.RaiseCanExecuteChanged();
			TestCommand.RaiseCanExecuteChanged();
			this.RaisePropertyChanged("WindowTitle");
			this.RaisePropertyChanged("InterviewComponentName");
			this.RaisePropertyChanged("ComponentFileName");
		}

		/// <summary>
		/// Only checks its argument: null throws ArgumentNullException, and the entry's component
		/// name must equal InterviewComponentName under an ordinal, case-sensitive comparison, so
		/// "interview" against "INTERVIEW" throws ArgumentException.
		/// </summary>
		private void NavigateToIntakeErrorLocation(ComponentScriptParserStackEntry parserStackEntry)
		{
			if (parserStackEntry == null)
			{
				throw new ArgumentNullException("parserStackEntry");
			}
			if (!parserStackEntry.ComponentName.Equals(InterviewComponentName, StringComparison.Ordinal))
			{
				throw new ArgumentException(
					"The parser stack entry component name '" + parserStackEntry.ComponentName +
					"' does not match the interview component name '" + InterviewComponentName + "'.",
					"parserStackEntry");
			}
		}

		#endregion

		#region Event Handlers

		protected override void TemplateProperties_Changed(object sender, EventArgs e)
		{
			base.TemplateProperties_Changed(sender, e);
			// While the component file is changing, this refresh is skipped and left to
			// OnComponentFileChanged.
			if (!_cmpFileChanging)
			{
				// this is how we get notified about template property changes
				RefreshViewModel();
			}
		}

		protected override void TemplateRepositoryContext_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
		{
			// Only removals refresh here, and the refresh runs before the base handler.
			if (e.Action == ComponentCollectionChangedAction.Remove)
			{
				this.RefreshViewModel();
			}
			base.TemplateRepositoryContext_ComponentCollectionChanged(sender, e);
		}

		protected override void OnComponentFileChanging()
		{
			// The flag is set before the base call, so property changes that arrive during the
			// file change skip their refresh.
			_cmpFileChanging = true;
			base.OnComponentFileChanging();
		}

		protected override void OnComponentFileChanged()
		{
			// The flag is cleared before the refresh, so later property changes refresh normally
			// again.
			_cmpFileChanging = false;

			// we need to refresh the UI after we change the file
			this.RefreshViewModel();

			base.OnComponentFileChanged();
		}

		#endregion

		#region Replace Mechanisms

		internal FindReplaceRefsResult FindReplaceRefs(
			FindReplaceNameList findReplaceNameList,
			FindReplaceTmplList findReplaceTmplList,
			string parentComponentName,
			bool convertMultipleChoice,
			bool createTextVar,
			bool readOnly)
		{
			// All arguments are passed unchanged and the model's result is returned as is.
			return Model.FindReplaceReferences(findReplaceNameList, findReplaceTmplList, parentComponentName,
				convertMultipleChoice, createTextVar, readOnly);
		}

		#endregion
	}
}
