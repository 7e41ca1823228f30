/*
 * Holds the common state of a template name selector and turns it into view properties. Derived
 * classes implement ValidateSelectedTemplate to set the protected validity flags and then call
 * SetCommonProperties, which derives IsEmpty, CanCreateTemplate and the length and type warnings
 * from those flags. A name change arrives through the resolved-choice handler on the template name
 * property: it raises the TemplateName notification, derives SelectedTemplateExtension from the
 * name and runs validation. The model supplies the lists of creatable and insertable template
 * types used in the warning texts.
 */
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.LocalResources;
using Prism.Events;
using System;
using System.IO;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
  public abstract class TemplateSelectorBaseVM : ManagedEventsBaseViewModel
  {
    /// <summary>
    /// These flags are written by derived validation and read only when SetCommonProperties turns
    /// them into view properties.
    /// </summary>
    protected bool _isValidName;
    protected bool _isNameEmpty = true;
    private bool _isEmptyField = true;
    protected bool _isValidNameLength;
    protected bool _isValidInsertType;
    protected bool _templateNameExists;
    protected bool _isValidCreateTemplateType;
    private bool _CanCreateTemplate;
    private string _invalidFileNameWarning = String.Empty;
    private string _invalidLengthWarningField = String.Empty;
    private string _invalidTemplateTypeWarningField = String.Empty;
    private bool _showWarningsField = true;
    /// <summary>
    /// While true, the TemplateName setter ignores every write.
    /// </summary>
    protected bool _programaticNameChange = false;
    private IFieldProperty<string> _templateName;
    private string _selectedTemplateExtension;

    public TemplateSelectorBaseVM(ITemplateSelectorModel model, IEventAggregator eventAggregator, IFieldProperty<string> templateName) :
        base(eventAggregator)
    {
      if (model == null)
        throw new ArgumentNullException(nameof(model));

      if (eventAggregator == null)
        throw new ArgumentNullException(nameof(eventAggregator));

      if (templateName == null)
        throw new ArgumentNullException(nameof(templateName));

      Model = model;
      EventAggregator = eventAggregator;

      _templateName = templateName;
      // Every change to the resolved choice runs TemplateNameChanged, which is what triggers
      // validation.
      _templateName.AddResolvedChoiceChangedHandler(TemplateNameChanged);
    }

    protected IEventAggregator EventAggregator { get; }

    protected ITemplateSelectorModel Model { get; }

    /// <summary>
    /// The first creatable type, or null when the model returns no list or an empty one.
    /// </summary>
    public string DefaultFileExtension => Model?.GetCreatableTemplateTypes()?.FirstOrDefault();

    public bool IsEmpty
    {
      get => _isEmptyField;
      protected set
      {
        if (_isEmptyField != value)
        {
          _isEmptyField = value;
          RaisePropertyChanged("IsEmpty");
        }
      }
    }
    public bool CanCreateTemplate
    {
      get => _CanCreateTemplate;
      protected set
      {
        if (_CanCreateTemplate != value)
        {
          _CanCreateTemplate = value;
          RaisePropertyChanged("CanCreateTemplate");
        }
      }
    }
    /// <summary>
    /// The getter returns the resolved choice while the setter writes the raw Choice, so the value
    /// read back can differ from the value set; null is stored as an empty string and an equal
    /// value is not rewritten.
    /// </summary>
    public string TemplateName
    {
      get { return _templateName.ResolvedChoice; }
      set
      {
        if (_programaticNameChange)
        {
          return;
        }
        if (value == null)
        {
          value = String.Empty;
        }
        if (_templateName.Choice != value)
        {
          _templateName.Choice = value;
        }
      }
    }
    public string SelectedTemplateExtension
    {
      get { return _selectedTemplateExtension; }
      private set
      {
        if (_selectedTemplateExtension != value)
        {
          _selectedTemplateExtension = value;
          RaisePropertyChanged();
        }
      }
    }

    /// <summary>
    /// Raised together with InvalidFileNameWarning because it is derived from it.
    /// </summary>
    public bool ShowInvalidFileNameWarning => !String.IsNullOrEmpty(InvalidFileNameWarning);

    public string InvalidFileNameWarning
    {
      get { return _invalidFileNameWarning; }
      set
      {
        if (_invalidFileNameWarning != value)
        {
          _invalidFileNameWarning = value;
          RaisePropertyChanged(nameof(InvalidFileNameWarning));
          RaisePropertyChanged(nameof(ShowInvalidFileNameWarning));
        }
      }
    }
    public string InvalidLengthWarning
    {
      get { return _invalidLengthWarningField; }
      set
      {
        if (value == null)
        {
          value = String.Empty;
        }
        if (_invalidLengthWarningField != value)
        {
          _invalidLengthWarningField = value;
          RaisePropertyChanged("InvalidLengthWarning");
        }
      }
    }
    public string InvalidTemplateTypeWarning
    {
      get { return _invalidTemplateTypeWarningField; }
      protected set
      {
        if (_invalidTemplateTypeWarningField != value)
        {
          _invalidTemplateTypeWarningField = value;
          RaisePropertyChanged("InvalidTemplateTypeWarning");
        }
      }
    }
    public Boolean ShowWarnings
    {
      get { return _showWarningsField; }
      protected set
      {
        if (_showWarningsField != value)
        {
          _showWarningsField = value;
          RaisePropertyChanged("ShowWarnings");
        }
      }
    }
    /// <summary>
    /// Path.GetExtension turns a name such as "report.ext" into ".ext" and a name without a dot
    /// into an empty string; if it throws, the extension falls back to empty so validation still
    /// runs.
    /// </summary>
    private void TemplateNameChanged(object sender, EventArgs args)
    {
      RaisePropertyChanged("TemplateName");

      try
      {
        SelectedTemplateExtension = Path.GetExtension(TemplateName);
      }
      catch
      {
        SelectedTemplateExtension = string.Empty;
      }

      ValidateSelectedTemplate();
    }
    protected abstract void ValidateSelectedTemplate();
    /// <summary>
    /// Example: a non-empty, valid name whose length is not valid gets nameLengthMessage as its
    /// length warning, CanCreateTemplate false and an empty type warning. Type warnings are only
    /// considered once the name is non-empty, valid and of valid length.
    /// </summary>
    protected void SetCommonProperties(string nameLengthMessage)
    {
      IsEmpty = _isNameEmpty;
      CanCreateTemplate = !_isNameEmpty && _isValidName && _isValidNameLength && _isValidCreateTemplateType && !_templateNameExists;
      if (!_isNameEmpty && _isValidName && !_isValidNameLength)
      {
        InvalidLengthWarning = nameLengthMessage;
      }
      else
      {
        InvalidLengthWarning = string.Empty;
      }
      if (!_isNameEmpty && _isValidName && _isValidNameLength)
      {
        // Reads CanCreateTemplate as just set above: a new name of an insertable type that still
        // cannot be created gets a warning listing the creatable types.
        if (!_templateNameExists && !_CanCreateTemplate && _isValidInsertType)
        {
          string[] canCreateExtensions = Model.GetCreatableTemplateTypes();
          // No creatable types at all gives a general warning instead of an empty list.
          if (canCreateExtensions.Count() == 0)
          {
            InvalidTemplateTypeWarning = TemplateChooserViewResources.CannotCreateTemplates;
            return;
          }
          else
          {
            InvalidTemplateTypeWarning =
                string.Format(TemplateChooserViewResources.CannotCreateTemplateType, string.Join(", ", canCreateExtensions));

            return;
          }
        }
        // Reached when the name is new but creatable, or already exists; an invalid insert type
        // then lists the extensions that can be inserted.
        if (!_isValidInsertType)
        {
          string[] canInsertExtensions = Model.GetValidExtensions();
          InvalidTemplateTypeWarning = GetInvalidExtensionError(canInsertExtensions);
          return;
        }

        InvalidTemplateTypeWarning = string.Empty;
        return;
      }
      InvalidTemplateTypeWarning = string.Empty;
    }

    /// <summary>
    /// Zero extensions means nothing can be inserted, one gets the single-type message, and two or
    /// more are joined with ", " into the multiple-type message.
    /// </summary>
    private static string GetInvalidExtensionError(string[] extensions)
    {
      switch (extensions.Length)
      {
        case 0:
          return TemplateChooserViewResources.InsertFieldsNotAllowed;
        case 1:
          return string.Format(TemplateChooserViewResources.InvalidTemplateType_Single, extensions[0]);
        default:
          return string.Format(TemplateChooserViewResources.InvalidTemplateType_Multiple, string.Join(", ", extensions));
      }
    }
  }
}
