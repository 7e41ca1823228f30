using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common.LocalResources;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.WorkspaceServices;
using MvvmValidation;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// ViewModel for the Rename Components dialog.
	/// </summary>
	public class RenameComponentsViewModel : DialogViewModelBase<RenameComponentsRequestContext>
	{
		private string _errorMessage;

		/// <summary>
		/// ViewModel for the Rename Components dialog.
		/// </summary>
    public RenameComponentsViewModel()
    {
      // The command is disabled while SearchString is null or empty, because replacing an empty
      // search string would throw.
      FindReplaceCommand = new DelegateCommand( Replace, CanReplace );

      // The rule covers the whole list, so it checks per-item name validity and also that new
      // names are distinct across all items.
      Validator.AddRule( () => RenameDataList,
                         () =>
                         {
                           return ValidateNewComponentNames();
                         } );

      // Only the first error is shown, so ErrorMessage is refreshed whenever the validator's
      // overall result changes.
      Validator.ResultChanged += Validator_ResultChanged;


    }

	  private bool CanReplace()
	  {
	    return !string.IsNullOrEmpty( SearchString );
	  }

	  private void Replace()
	  {
	    // This guards against a direct call that bypasses CanExecute; string.Replace throws on an
	    // empty search string.
	    if ( !CanReplace() )
	      return;

	    foreach ( var renameData in RenameDataList )
	    {
	      // A null replacement is treated as empty, so matches are removed rather than causing an
	      // exception.
	      renameData.NewName = renameData.NewName.Replace( SearchString, ReplacementString ?? string.Empty );
	    }
	    // The items are changed in place, so the notification is raised for the list as a whole.
	    RaisePropertyChanged("RenameDataList");
	  }

	  private void Validator_ResultChanged( object sender, ValidationResultChangedEventArgs e )
    {
      // ErrorList[0] is read only when the result is invalid, which means the list holds at least
      // one entry.
      ErrorMessage = Validator.GetResult().IsValid
                       ? string.Empty
                       : Validator.GetResult().ErrorList[0].ErrorText;
    }

    private bool RenameDataListValidated { get; set; }


	  /// <summary>
	  /// Indicates whether there is an error message to display.
	  /// </summary>
	  public bool HasErrorMessage => !string.IsNullOrEmpty( ErrorMessage );

	  /// <summary>
	  /// Gets the current error message to be displayed.
	  /// </summary>
	  public string ErrorMessage
	  {
	    get { return _errorMessage; }
	    private set
	    {
	      if ( value != _errorMessage )
	      {
	        _errorMessage = value;
	        RaisePropertyChanged( "ErrorMessage" );
	        RaisePropertyChanged( "HasErrorMessage" );
	      }
	    }
	  }

    private RuleResult ValidateNewComponentNames()
    {
      // This lets Proceed skip a second ValidateAll once the rule has already run.
      RenameDataListValidated = true;

      // The query is deferred, so it is enumerated by both Count() and First(); each pass re-reads
      // IsNewNameValid.
      var errors = RenameDataList.Where( f => !f.IsNewNameValid );
      var errorCount = errors.Count();

      // The first error is shown in full and the rest are summarised. For example, 4 invalid names
      // give the first message plus a count of 3.
      if ( errorCount > 0)
      {
        var error = errors.First().NewNameErrorMessage;
        if ( errorCount > 1 )
        {
          error += "\r\n";

          // Exactly one extra error uses a singular message instead of the formatted count.
          if ( errorCount == 2 )
          {
            error += ComponentManagerViewResources.RenameComponentsOneMoreError;
          }
          else
          {
            error += string.Format(ComponentManagerViewResources.RenameComponentsInvalidNames, errorCount - 1);
          }
        }

        return RuleResult.Invalid(error);
      }

      //it's not valid unless the values under NewName are distinct
      var duplicateNames =  RenameDataList.GroupBy( x => x.NewName ).Where( g => g.Count() > 1 ).Select( f => f.Key );
      if ( duplicateNames.Any() )
      {
        // Only the first duplicated name is reported, even when there are several.
        return RuleResult.Invalid(string.Format(ComponentManagerViewResources.RenameComponentsDuplicateToName, duplicateNames.First() ));
      }

      return RuleResult.Valid();
    }

    /// The command for the Find/Replace Operation for the NewName Fields
  public DelegateCommand FindReplaceCommand { get; private set; }


    private string _searchString;
    /// <summary>
    /// Text to find in NewName
    /// </summary>
	  public string SearchString
	  {
	    get => _searchString;
	    set
	    {
	      if(_searchString != value)
	      {
	        _searchString = value;
	        RaisePropertyChanged( "SearchString" );
          // The command's availability depends on SearchString, so it is re-queried on every
          // change.
          FindReplaceCommand.RaiseCanExecuteChanged();
	      }
	    }
	  }

    private string _replacementString;
    /// <summary>
    /// Text to replace search string in NewName fields
    /// </summary>
	  public string ReplacementString
	  {
	    get => _replacementString;
	    set
	    {
	      if(_replacementString != value)
	      {

          // Characters matched by this pattern are stripped from the replacement, so find/replace
          // cannot insert them into a new name. Null and empty values are stored as-is.
          if ( !string.IsNullOrEmpty( value ) )
          {
            // The comparison above uses the raw value, but the stored value is filtered, so
            // re-entering the same text still gets past the check and is filtered again.
            var r = new System.Text.RegularExpressions.Regex( "[\u27E6\u27E7\"\u00AB\u00BB’:{}.$%\\(\\)\\[\\]]" );
            _replacementString = r.Replace( value, string.Empty );
          }
          else
          {
            _replacementString = value;
          }

          RaisePropertyChanged( "ReplacementString" );
	      }
	    }
	  }


    /// <summary>
    /// Gets the list of data necessary to rename a list of components.
    /// </summary>
    public IEnumerable<RenameData> RenameDataList => Context?.RenameDataList;


  /// <summary>
  /// Header string for the left column of the rename dialog.
  /// </summary>
  public string ExistingNameColumnHeading
  {
    get
    {
      return RenameMultiple ? ComponentManagerViewResources.SelectedComponents : ComponentManagerViewResources.SelectedComponent;
    }
  }

  /// <summary>
  /// Header string for the right column of the rename dialog.
  /// </summary>
  public string NewNameColumnHeading
  {
    get
    {
      return RenameMultiple ? ComponentManagerViewResources.NewNames : ComponentManagerViewResources.NewName;
    }
  }

  /// <summary>
  /// Header string for the checkbox to update references from old names to new names.
  /// </summary>
  public string UpdateReferencesHeading
  {
    get
    {
      return RenameMultiple ? ComponentManagerViewResources.UpdateReferencesMultipleComponents : ComponentManagerViewResources.UpdateReferencesSingleComponent;
    }
  }

  /// <summary>
  /// Header string for the unused components message.
  /// </summary>
  public string UnreferencedComponentsMessage
  {
    get
    {
      return RenameMultiple ? ComponentManagerViewResources.UnreferencedMultipleComponents : ComponentManagerViewResources.UnreferencedSingleComponent;
    }
  }


  /// <summary>
  /// Gets whether this ViewModel is handling a rename or a duplicate.
  /// </summary>
  public bool IsRename => Context?.IsRename ?? false;


	  /// <summary>
	  /// Indicates whether there are any component references that could need updating
	  /// </summary>
	  public bool HasComponentReferences => Context?.ComponentReferences == null ? false : Context?.ComponentReferences.Count() > 0;


	  /// <summary>
	  /// Gets whether multiple components are being renamed.
	  /// </summary>
	  public bool RenameMultiple => Context?.RenameMultiple ?? false;

    private IEnumerable<ComponentFileReference>  _componentFileReferences;
    /// <summary>
    /// Gets or sets the list of all component file references
    /// </summary>
    /// <remarks>This property allows for a PropertyChanged event to be raised when the value changes.</remarks>
    public IEnumerable<ComponentFileReference> ComponentFileReferences
    {
      get
      {
        return _componentFileReferences;
      }
      set
      {
        if( _componentFileReferences != value )
        {
          _componentFileReferences = value;
          RaisePropertyChanged( "ComponentFileReferences" );
          UpdateTemplateReferencesProperty();
        }
      }
    }

		private void UpdateTemplateReferencesProperty()
		{
			// Template references apply only to a rename; for a duplicate the list is emptied.
			if (!IsRename)
			{
				TemplateReferences.Clear();
				return;
			}

			// The as-cast gives null for any Template-type reference that is not a
			// TemplateToComponentReference, and later r.FileName would then throw.
			var tplToCmpRefs = Context?.ComponentReferences?
				.Where(reference => reference.ComponentReferenceType == EvmeDex.Platform.Views.Developer.Common.ComponentReferenceType.Template)
				.Select(reference => reference as TemplateToComponentReference)
				.Distinct() ?? Enumerable.Empty<TemplateToComponentReference>();

			// Extra entries are removed before missing ones are added, so view models whose files
			// are still referenced keep their Update state. Matching is by FileName only.
			RemoveExtraTemplateReferences(tplToCmpRefs);
			AddMissingTemplateReferences(tplToCmpRefs);
		}

		private void RemoveExtraTemplateReferences(IEnumerable<TemplateToComponentReference> tplToCmpRefs)
		{
			var extraVMs = new List<TemplateReferenceViewModel>();
			foreach (var vm in TemplateReferences)
			{
				if (!tplToCmpRefs.Any(r => r.FileName == vm.FileName))
				{
					extraVMs.Add(vm);
				}
			}
			foreach (var vm in extraVMs)
			{
				TemplateReferences.Remove(vm);
			}
		}

		private void AddMissingTemplateReferences(IEnumerable<TemplateToComponentReference> tplToCmpRefs)
		{
			foreach (var r in tplToCmpRefs)
			{
				if (!TemplateReferences.Any(vm => vm.FileName == r.FileName))
				{
					var vm = new TemplateReferenceViewModel(r);
					// A new entry picks up the current UpdateReferences state before it is shown.
					UpdateTemplateReferenceProperties(vm);
					TemplateReferences.Add(vm);
				}
			}
		}

		public ObservableCollection<TemplateReferenceViewModel> TemplateReferences { get; } = new ObservableCollection<TemplateReferenceViewModel>();

    private bool _updateReferences;
	  /// <summary>
	  /// Gets or sets whether to update the references.
    /// TRUE : References are updated
    /// FALSE : References are not updated
	  /// </summary>
	  public bool UpdateReferences
    {
      get {  return _updateReferences; }

      set
      {
        if( _updateReferences != value )
        {
          _updateReferences = value;

          // Turning references on re-checks every component file. Turning them off leaves each
          // file's Update flag unchanged, and Proceed then ignores those flags.
          if (value && ComponentFileReferences != null)
          {
            foreach (var f in ComponentFileReferences)
              f.Update = true;
          }

          // Template entries are refreshed whenever the flag changes: editable file types become
          // checked and enabled, and every entry is disabled when the flag is off.
          UpdateTemplateReferencesProperties();

          RaisePropertyChanged( "UpdateReferences" );
        }
      }

    }

		private void UpdateTemplateReferencesProperties()
		{
			foreach (var tr in TemplateReferences)
			{
				UpdateTemplateReferenceProperties(tr);
			}
		}

		private void UpdateTemplateReferenceProperties(TemplateReferenceViewModel tplRef)
		{
			if (UpdateReferences)
			{
				// When the flag is on, Update and CanUpdate are both set from whether the file
				// type is editable. When it is off, Update is kept and only CanUpdate is cleared.
				tplRef.Update = tplRef.CanUpdate =
					Context.EditableFileTypes.Contains(EvmeDex.Platform.Utility.Util.GetFileType(tplRef.FileName));
			}
			else
			{
				tplRef.CanUpdate = false;
			}
		}

		/// <summary>
		/// Gets or sets whether to Update Template References.
		/// </summary>
		public bool UpdateTemplateReferences
		{
			get => (Context == null) ? false : Context.UpdateTemplateReferences;
			set
			{
				if(Context != null && Context.UpdateTemplateReferences != value)
				{
					Context.UpdateTemplateReferences = value;
					RaisePropertyChanged("UpdateTemplateReferences");
				}
			}
		}


    /// <summary>
    /// Satisfies the <b>OnDialogOpen</b> contract for the <b>IDialogAware</b> interface.
    /// </summary>
    /// <param name="parameters"></param>
    public override void OnDialogOpened(IDialogParameters parameters)
    {
      base.OnDialogOpened(parameters);

      // The property setters raise notifications only on change, so the explicit raises after them
      // still refresh the view when the values were already empty.
      SearchString = string.Empty;
      RaisePropertyChanged("SearchString");
      ErrorMessage = string.Empty;
      ReplacementString = string.Empty;
      RaisePropertyChanged("ReplacementString");
      RenameDataListValidated = false;
      // This runs before ComponentFileReferences is assigned, so it acts on the previous open's
      // file list. The new list is built with Update taken from ComponentFileReference's own
      // default.
      UpdateReferences = true;
      UpdateTemplateReferences = false;

      if (Context?.ComponentReferences != null)
      {
        // This produces one ComponentFileReference per distinct file name, grouping all of the
        // Component-type references that point at that file.
        ComponentFileReferences = Context?.ComponentReferences
          .Where(reference => reference.ComponentReferenceType == EvmeDex.Platform.Views.Developer.Common.ComponentReferenceType.Component)
          .Select(f => f.FileName)
          .Distinct()
          .Select(s =>
          {
            var references = Context?.ComponentReferences.Where(reference => reference.ComponentReferenceType == EvmeDex.Platform.Views.Developer.Common.ComponentReferenceType.Component && reference.FileName == s).ToList();
            return new ComponentFileReference(s, references);
          }).ToList();
      }
      else
      {
        ComponentFileReferences = null;
      }

      RaisePropertyChanged("OkButtonText");
	    RaisePropertyChanged("TemplateReferences");
	    RaisePropertyChanged("RenameDataList");
	    RaisePropertyChanged("RenameMultiple");
	    RaisePropertyChanged("ExistingNameColumnHeading");
	    RaisePropertyChanged("NewNameColumnHeading");
	    RaisePropertyChanged("UpdateReferencesHeading");
	    RaisePropertyChanged("UnreferencedComponentsMessage");
	    RaisePropertyChanged("HasComponentReferences");
	    RaisePropertyChanged("IsRename");

      if (RenameDataList != null && RenameDataList.Any())
      {
        foreach (var r in RenameDataList)
        {
          // The handlers are removed only after a successful Proceed, so a dialog closed any other
          // way keeps its subscriptions. Reopening with the same items then subscribes them again.
          r.PropertyChanged += RenameData_PropertyChanged;
        }
      }

      // This sets RenameDataListValidated. The OK button state follows immediately, because
      // CanProceed reads the validator result.
      Validator.ValidateAll();

		     OkCommand.RaiseCanExecuteChanged();
    }

    private void RenameData_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "NewName")
      {
        Validator.ValidateAll();
        OkCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// Determines whether the Proceed operation can be performed.
    /// </summary>
    /// <returns>True if the Proceed operation can be performed; false if it cannot.</returns>
    protected override bool CanProceed()
    {
		return Validator.GetResult().IsValid;
    }

    /// <summary>
    /// Allows the proceed operation to occur.
    /// </summary>
    protected override void Proceed()
    {
      if (!RenameDataListValidated)
      {
        Validator.ValidateAll();
      }

      if (CanProceed())
      {
        // Both outputs are null when references are off, and contain only the entries still marked
        // Update when they are on. Component files are reported by name and template files by full
        // path.
        Context.CmpFilesNeedingRefsUpdated = UpdateReferences ? ComponentFileReferences?.Where(f => f.Update).Select(f => f.FileName) : null;
        Context.TmplFilesNeedingRefsUpdated = UpdateReferences ? TemplateReferences.Where(tr => tr.Update).Select(tr => tr.TemplateToComponentReference.FilePath) : null;
        // The handlers are detached after base.Proceed, so the rename list stops revalidating once
        // the dialog has accepted.
        base.Proceed();

        foreach (var r in RenameDataList)
        {
          r.PropertyChanged -= RenameData_PropertyChanged;
        }
      }
      else
      {
        OkCommand.RaiseCanExecuteChanged();
      }
    }

	  /// <summary>
	  /// The Ok Button Text
	  ///- Rename or Duplicate
	  /// </summary>
	  public string OkButtonText => Context == null ? string.Empty : Context.OkButtonText;
	}

}
