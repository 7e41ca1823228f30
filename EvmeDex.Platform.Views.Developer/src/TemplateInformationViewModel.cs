/*
 * View model for a template information panel that shows the template's parse errors and a tree of
 * the templates it depends on. It listens to the model's TranslationMetadataUpdated event. The
 * first metadata entry is the template itself, and the remaining entries are looked up by path
 * while dependencies are walked recursively. After rebuilding both lists it recomputes the Has
 * flags and count texts. The errors section and the auxiliary section are mutually exclusive, and
 * IsExpanded follows whichever one is open. An ExpandErrorListEvent opens the errors section, or
 * the auxiliary section when only a dependency has errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class TemplateInformationViewModel : ManagedEventsBaseViewModel
	{
		public TemplateInformationViewModel(ITemplateModel model, IEventAggregator eventAggregator) : base(eventAggregator)
		{
			if (model == null) throw new System.ArgumentNullException(nameof(model));
			_model = model;
			// The collections are created after subscribing, so the handler depends on no update
			// arriving during construction.
			this.EventAggregator = eventAggregator ?? throw new System.ArgumentNullException(nameof(eventAggregator));
			this.SubscribeToEvents();
			this.Errors = new ObservableCollection<ParseErrorViewModel>();
			this.AuxiliaryTemplates = new ObservableCollection<TemplateViewModel>();
		}

		#region Properties

		/// <summary>
		/// Set only by the two section setters: it becomes true when either section opens and false
		/// once both are closed.
		/// </summary>
		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			private set
			{
				if (value != _isExpanded)
				{
					_isExpanded = value;
					this.RaisePropertyChanged("IsExpanded");
				}
			}
		}

		/// <summary>
		/// Opening errors closes the auxiliary section and expands the panel. Closing errors
		/// collapses the panel only if the auxiliary section is also closed.
		/// </summary>
		public bool IsErrorsExpanded
		{
			get
			{
				return _isErrorsExpanded;
			}
			set
			{
				if (value != _isErrorsExpanded)
				{
					_isErrorsExpanded = value;
					this.RaisePropertyChanged("IsErrorsExpanded");
					if (_isErrorsExpanded)
					{
						this.IsAuxiliaryTemplatesExpanded = false;
						this.IsExpanded = true;
					}
					else if (!this.IsAuxiliaryTemplatesExpanded)
					{
						this.IsExpanded = false;
					}
				}
			}
		}

		public bool IsAuxiliaryTemplatesExpanded
		{
			get
			{
				return _isAuxiliaryTemplatesExpanded;
			}
			set
			{
				if (value != _isAuxiliaryTemplatesExpanded)
				{
					// The field is assigned before the errors section is closed below. The nested
					// errors setter therefore sees this section open and leaves IsExpanded true
					// instead of collapsing the panel.
					_isAuxiliaryTemplatesExpanded = value;
					this.RaisePropertyChanged("IsAuxiliaryTemplatesExpanded");
					if (_isAuxiliaryTemplatesExpanded)
					{
						this.IsErrorsExpanded = false;
						this.IsExpanded = true;
					}
					else if (!this.IsErrorsExpanded)
					{
						this.IsExpanded = false;
					}
				}
			}
		}

		public bool HasErrors
		{
			get
			{
				return _hasErrors;
			}
			private set
			{
				if (value != _hasErrors)
				{
					_hasErrors = value;
					// Losing all errors also closes the errors section, which may collapse the
					// panel.
					if (!_hasErrors)
						this.IsErrorsExpanded = false;
					this.RaisePropertyChanged("HasErrors");
				}
			}
		}

		public ObservableCollection<ParseErrorViewModel> Errors { get; private set; }

		/// <summary>
		/// The count text is not recomputed automatically; the metadata handler raises its change
		/// notice after rebuilding Errors.
		/// </summary>
		public string ErrorCountText
		{
			get
			{
				if (!this.HasErrors)
					return string.Empty;
				return string.Format(s_resourceAccessor.GetLocalizedString("ParenTextParen"), this.Errors.Count());
			}
		}

		public bool HasAuxiliaryTemplates
		{
			get
			{
				return _hasAuxiliaryTemplates;
			}
			private set
			{
				if (value != _hasAuxiliaryTemplates)
				{
					_hasAuxiliaryTemplates = value;
					// Losing all auxiliary templates closes that section in the same way.
					if (!_hasAuxiliaryTemplates)
						this.IsAuxiliaryTemplatesExpanded = false;
					this.RaisePropertyChanged("HasAuxiliaryTemplates");
				}
			}
		}

		public bool HasAuxiliaryTemplateError
		{
			get
			{
				return _hasAuxiliaryTemplateErrors;
			}
			private set
			{
				if (value != _hasAuxiliaryTemplateErrors)
				{
					_hasAuxiliaryTemplateErrors = value;
					this.RaisePropertyChanged("HasAuxiliaryTemplateError");
				}
			}
		}

		public ObservableCollection<TemplateViewModel> AuxiliaryTemplates { get; private set; }

		public string AuxiliaryTemplateCountText
		{
			get
			{
				if (!this.HasAuxiliaryTemplates)
					return string.Empty;
				return string.Format(s_resourceAccessor.GetLocalizedString("ParenTextParen"), this.AuxiliaryTemplates.Count());
			}
		}

		#endregion

		#region MemberVariables

		private bool _isExpanded;
		private bool _isErrorsExpanded;
		private bool _isAuxiliaryTemplatesExpanded;
		private bool _hasErrors;
		private bool _hasAuxiliaryTemplates;
		private bool _hasAuxiliaryTemplateErrors;
		private readonly ITemplateModel _model;

		#endregion

		#region Private/Protected Methods

		/// <summary>
		/// Both lists are cleared and rebuilt from scratch on each update. For example, with
		/// metadata [A, B, C], where A depends on B and B depends on C, Errors gets A's errors and
		/// AuxiliaryTemplates gets B at level 0, then C at level 1.
		/// </summary>
		private void model_TranslationMetadataUpdated(object sender, TranslationMetadataEventArgs args)
		{
			this.Errors.Clear();
			this.AuxiliaryTemplates.Clear();

			var tmList = args.TranslationMetadata;
			// A null or empty list leaves both collections empty, so all the flags below become
			// false.
			if (tmList != null && tmList.Any())
			{
				var translationMetadata = tmList.First();
				if (!string.IsNullOrEmpty(translationMetadata.TranslationError))
					this.Errors.Add(new ParseErrorViewModel(translationMetadata.TranslationError, this.EventAggregator));

				// The translation error, if any, comes first, followed by parser errors, which
				// keep their error stacks for navigation.
				this.Errors.AddRange(translationMetadata.ParserErrors.Select(pe => new ParseErrorViewModel(pe.Message, this.EventAggregator, pe.ErrorStack)));

				var rest = tmList.Skip(1);
				// The remaining entries are keyed by path with case ignored. Two entries whose
				// paths differ only in case would make ToDictionary throw.
				if (rest.Any())
				{
					// convert remaining TranslationMetadata objects to a dictionary for sake of lookups
					var metadataDict = rest.ToDictionary(tm => tm.TemplateFilePath, StringComparer.OrdinalIgnoreCase);
					var viewModels = new List<TemplateViewModel>();
					// The walk starts at level 0 with the root path already visited, so a
					// dependency that points back to the root is never listed.
					this.VisitTemplateDependenciesRecursive(translationMetadata, viewModels, metadataDict, 0, this.EventAggregator, ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, translationMetadata.TemplateFilePath));
					this.AuxiliaryTemplates.AddRange(viewModels);
				}
			}

			// The flags are set after the lists are complete, and the computed count texts are
			// raised explicitly because they have no setters.
			this.HasErrors = this.Errors.Count > 0;
			this.RaisePropertyChanged("ErrorCountText");
			this.HasAuxiliaryTemplates = this.AuxiliaryTemplates.Count > 0;
			// True when at least one listed dependency has a status other than OK.
			this.HasAuxiliaryTemplateError = this.AuxiliaryTemplates.Any(vm => vm.TemplateStatus != TemplateStatus.OK);
			this.RaisePropertyChanged("AuxiliaryTemplateCountText");
		}

		/// <summary>
		/// Siblings are all marked visited before any of them is descended into. If B and C are
		/// both direct dependencies and B also depends on C, C appears once as a sibling and not
		/// again under B. The set is immutable and passed down, so a template reached through two
		/// separate branches is listed in each.
		/// </summary>
		private void VisitTemplateDependenciesRecursive(TranslationMetadata translationMetadata, List<TemplateViewModel> viewModels, Dictionary<string, TranslationMetadata> metadataDict, int level, IEventAggregator eventAggregator, ImmutableHashSet<string> visitedTemplates)
		{
			// get all template dependencies that are not already visited
			List<FileDependency> dependencies = translationMetadata.DependentFiles.Where(fd => fd.IsTemplateDependency && !visitedTemplates.Contains(fd.FileName))
																			.OrderBy(fd => Path.GetFileName(fd.FileName), WindowsLogicalStringComparer.DefaultComparer)
																			.ToList();
			if (dependencies.Count > 0)
			{
				visitedTemplates = visitedTemplates.Union(dependencies.Select(fd => fd.FileName));
				foreach (var fileDep in dependencies)
				{
					// Throws KeyNotFoundException if a template dependency has no matching
					// metadata entry.
					TranslationMetadata subMetadata = metadataDict[fileDep.FileName];
					// add the viewmodel for fileDep
					var viewModel = new AuxiliaryTemplateViewModel(fileDep.FileName, subMetadata.Title, subMetadata.Description,
																   subMetadata.HasErrors ? TemplateStatus.Error : TemplateStatus.OK,
																   fileDep.DependencyType, eventAggregator, level);
					viewModels.Add(viewModel);
					// add viewmodels for fileDep's dependencies
					VisitTemplateDependenciesRecursive(subMetadata, viewModels, metadataDict, level + 1, eventAggregator, visitedTemplates);
				}
			}
		}

		/// <summary>
		/// Own errors take priority. The auxiliary section opens only when there are no own errors
		/// and some dependency has an error.
		/// </summary>
		private void ExpandErrorList()
		{
			if (this.HasErrors)
			{
				this.IsErrorsExpanded = true;
			}
			else if (this.HasAuxiliaryTemplateError)
			{
				this.IsAuxiliaryTemplatesExpanded = true;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Subscribing and unsubscribing must be paired so the handlers attached here are removed
		/// again.
		/// </summary>
		public override void SubscribeToEvents()
		{
			this.EventAggregator.SubscribeToEvent<ExpandErrorListEvent>(
				this.ExpandErrorList, ref _refCount);
			_model.TranslationMetadataUpdated += this.model_TranslationMetadataUpdated;
		}

		public override void UnSubscribeFromEvents()
		{
			this.EventAggregator.UnSubscribeFromEvent<ExpandErrorListEvent>(
				this.ExpandErrorList, ref _refCount);
			_model.TranslationMetadataUpdated -= this.model_TranslationMetadataUpdated;
		}

		#endregion

		private IEventAggregator EventAggregator { get; }

		private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("TemplateInformationViewResources");
	}
}
