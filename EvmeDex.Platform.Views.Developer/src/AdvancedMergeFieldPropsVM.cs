/*
 * Keeps a merge field's advanced formatting properties (format name, unanswered text, font, width,
 * alignment, fill character) in step with the defaults of the variable the field refers to. That
 * variable is looked up by name and type through the editor's component repository. Each
 * property's resolved-choice handler runs much the same pipeline: copy the variable's implied
 * values into the field where needed, recompute PropertiesAreDefault and
 * HasNonDefaultFieldProperties, then refresh the fallback unanswered text. _useFieldProps decides
 * whether the displayed padding values come from the field or from the variable, and _resetting
 * suppresses copying while this model writes choices itself.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Views.Common;
using System;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Mvvm;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    public class AdvancedMergeFieldPropsVM : BindableBase, IAdvancedMergeFieldPropsVM
    {
        // constants
        private const int DefaultFieldWidth = 10;

        // fields: backing
        private bool _areAllFieldPropsDefaults;
        /// <summary>
        /// The Ex fields hold the displayed padding values; depending on _useFieldProps, they
        /// mirror either the field's own properties or the variable's defaults.
        /// </summary>
        private Parser.Fields.TextualField.Align _alignmentEx;
        private int _fieldWidthEx;
        private char _fillCharacterEx;
        private bool _hasNonDefaultFieldProperties;

        // fields: for bound controls
        private readonly IFieldProperty<string> _componentName;
        private readonly IFieldProperty<CompType> _compType;
        private readonly IFieldProperty<string> _formatName;
        private readonly IFieldProperty<string> _listFormatName;

        // fields
        private bool _resetting;
        /// <summary>
        /// True once the field carries its own advanced values; the Calc*Ex methods then read the
        /// field properties instead of the variable's defaults.
        /// </summary>
        private bool _useFieldProps;

        // services
        private readonly IEditorComponentContext _context;

        // constructors
        public AdvancedMergeFieldPropsVM(IAdvancedMergeFieldService advancedMergeFieldService, IFieldProperty<string> componentName, IFieldProperty<CompType> compType, IEditorComponentContext context, IFieldProperty<string> formatName, IFieldProperty<string> listFormatName, IFieldProperty<string> unansweredText, IFieldProperty<string> fontName, IFieldProperty<int> fieldWidth, IFieldProperty<Parser.Fields.TextualField.Align> alignment, IFieldProperty<char> fillCharacter)
        {
            _advancedMergeFieldService = advancedMergeFieldService;
            _context = context;
            _componentName = componentName;
            // A different name or type can resolve to a different variable, so the defaults flag,
            // the padding display and the fallback text are all recomputed.
            _componentName.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                UpdateFallbackProperties();
                PropertiesAreDefault = !FieldHasNonDefaultAdvancedProperties() && !VariableHasNonDefaultAdvancedProperties();
                UpdatePaddingProperties();
                RaiseAdvancedFieldPropertyChanged();
            });
            _compType = compType;
            _compType.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                UpdateFallbackProperties();
                PropertiesAreDefault = !FieldHasNonDefaultAdvancedProperties() && !VariableHasNonDefaultAdvancedProperties();
                UpdatePaddingProperties();
                RaiseAdvancedFieldPropertyChanged();
            });
            _formatName = formatName;
            _formatName.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                // Format name counts toward HasNonDefaultFieldProperties but not toward
                // FieldHasNonDefaultAdvancedProperties, so PropertiesAreDefault is recomputed here
                // rather than forced to false.
                UpdateAdvancedProperties(PropertyType.FormatName);
                PropertiesAreDefault = !FieldHasNonDefaultAdvancedProperties() && !VariableHasNonDefaultAdvancedProperties();
                _useFieldProps = true;
                UpdateHasNonDefaultFieldProperties();
                UpdateFallbackProperties();
            });
            _listFormatName = listFormatName;
            // Handled the same way as _formatName; GetFormatNameProp decides which of the two is
            // consulted, based on whether the component type is a list variable.
            _listFormatName.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                UpdateAdvancedProperties(PropertyType.FormatName);
                PropertiesAreDefault = !FieldHasNonDefaultAdvancedProperties() && !VariableHasNonDefaultAdvancedProperties();
                _useFieldProps = true;
                UpdateHasNonDefaultFieldProperties();
                UpdateFallbackProperties();
            });
            UnansweredText = unansweredText;
            UnansweredText.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                // Passing the edited property as the exclusion keeps the user's new value from
                // being overwritten by the variable's default while the other implied values are
                // copied.
                UpdateAdvancedProperties(PropertyType.UnansweredText);
                PropertiesAreDefault = false;
                _useFieldProps = true;
                UpdateHasNonDefaultFieldProperties();
                UpdateFallbackProperties();
                RaiseAdvancedFieldPropertyChanged();
            });
            FontName = fontName;
            FontName.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                // None is passed because font name is not among the properties
                // MakeImpliedPropertiesExplicit copies.
                UpdateAdvancedProperties(PropertyType.None);
                PropertiesAreDefault = false;
                _useFieldProps = true;
                UpdateHasNonDefaultFieldProperties();
                UpdateFallbackProperties();
                RaiseAdvancedFieldPropertyChanged();
            });
            FieldWidth = fieldWidth;
            FieldWidth.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                // Updates the displayed width, and through SetFieldWidthEx the UsePadding
                // notification, before the implied properties are copied.
                FieldWidthEx = FieldWidth.ResolvedChoice;
                UpdateAdvancedProperties(PropertyType.FieldWidth);
                PropertiesAreDefault = false;
                _useFieldProps = true;
                UpdateHasNonDefaultFieldProperties();
                UpdateFallbackProperties();
                RaiseAdvancedFieldPropertyChanged();
            });
            Alignment = alignment;
            Alignment.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                AlignmentEx = Alignment.ResolvedChoice;
                UpdateAdvancedProperties(PropertyType.Alignment);
                PropertiesAreDefault = false;
                _useFieldProps = true;
                UpdateHasNonDefaultFieldProperties();
                UpdateFallbackProperties();
                RaiseAdvancedFieldPropertyChanged();
            });
            FillCharacter = fillCharacter;
            FillCharacter.AddResolvedChoiceChangedHandler((sender, args) =>
            {
                FillCharacterEx = FillCharacter.ResolvedChoice;
                UpdateAdvancedProperties(PropertyType.FillCharacter);
                PropertiesAreDefault = false;
                _useFieldProps = true;
                UpdateHasNonDefaultFieldProperties();
                UpdateFallbackProperties();
                RaiseAdvancedFieldPropertyChanged();
            });

            RevertCommand = new DelegateCommand(Revert);

            PropertiesAreDefault = !FieldHasNonDefaultAdvancedProperties() && !VariableHasNonDefaultAdvancedProperties();
            // At start-up, a field that already has its own advanced values uses them for the
            // padding display; otherwise the variable's defaults are shown.
            _useFieldProps = FieldHasNonDefaultAdvancedProperties();
            UpdatePaddingProperties();
            UpdateHasNonDefaultFieldProperties();
            UpdateFallbackProperties();

            // If the referenced variable is added to the repository after this model is created,
            // this subscription picks up its defaults.
            _context.ComponentCollectionChanged += _componentRepositoryContext_ComponentCollectionChanged;
        }

        // public properties
        public bool UsePadding
        {
            get
            {
                return FieldWidthEx > 0;
            }
            set
            {
                // Acts only on an actual switch. For example, turning padding on with a resolved
                // width of 0 picks the variable's DefFieldWidth if it is above 0, else 10; turning
                // padding off sets the width to 0.
                if (value != FieldWidthEx > 0)
                {
                    int choice = FieldWidth.ResolvedChoice;
                    if (!value)
                        choice = 0;
                    else if (FieldWidth.ResolvedChoice < 1)
                        choice = GetInitialPaddedFieldWidth();
                    // Assigning Choice lets the FieldWidth handler do the follow-up work. When the
                    // value already matches, this assignment does not reach that handler, so the
                    // implied properties are copied directly instead.
                    if (FieldWidth.Choice != choice)
                        FieldWidth.Choice = choice;
                    else
                    {
                        UpdateAdvancedProperties(PropertyType.FieldWidth);
                    }
                    // Toggling padding is a field-level edit, so the display switches to the
                    // field's own width.
                    _useFieldProps = true;
                    UpdateFieldWidth();
                }
            }
        }

        public bool PropertiesAreDefault
        {
            get => _areAllFieldPropsDefaults;
            private set
            {
                // Listeners get both PropertyChanged and PropertiesAreDefaultChanged, and only
                // when the value actually flips.
                if (value != _areAllFieldPropsDefaults)
                {
                    _areAllFieldPropsDefaults = value;
                    RaisePropertyChanged();
                    RaisePropertiesAreDefaultChanged();
                }
            }
        }

        private string _fallbackUnansweredText = string.Empty;

        public event EventHandler PropertiesAreDefaultChanged;

        public IFieldProperty<string> UnansweredText { get; }
        public IFieldProperty<string> FontName { get; }

        public int FieldWidthEx
        {
            get => _fieldWidthEx;
            set
            {
                if (_fieldWidthEx != value) // always update backing field if value has changed
                {
                    SetFieldWidthEx(value);

                    if (FieldWidth.Choice != value) // only update bound field property if value has changed
                        FieldWidth.Choice = value;
                }
            }
        }

        private void SetFieldWidthEx(int value)
        {
            if (_fieldWidthEx != value)
            {
                // UsePadding is derived from the width, so its old value is captured before the
                // write. It is then notified only when the width crosses zero: 0 to 12 notifies, 8
                // to 12 does not.
                var oldUsePadding = UsePadding;
                _fieldWidthEx = value;
                RaisePropertyChanged();

                if (UsePadding != oldUsePadding)
                    RaisePropertyChanged(nameof(UsePadding));
            }
        }

        public Parser.Fields.TextualField.Align AlignmentEx
        {
            get => _alignmentEx;
            set
            {
                if (_alignmentEx != value) // always update backing field if value has changed
                {
                    SetAlignmentEx(value);

                    if (Alignment.Choice != value) // only update bound field property if value has changed
                        Alignment.Choice = value;
                }
            }
        }

        private void SetAlignmentEx(Parser.Fields.TextualField.Align value)
        {
            if (_alignmentEx != value)
            {
                _alignmentEx = value;
                RaisePropertyChanged();
            }
        }

        public char FillCharacterEx
        {
            get => _fillCharacterEx;
            set
            {
                if (_fillCharacterEx != value) // always update backing field if value has changed
                {
                    SetFillCharacterEx(value);

                    if (value != FillCharacter.Choice) // only update bound field property if value has changed
                        FillCharacter.Choice = value;
                }
            }
        }

        private void SetFillCharacterEx(char value)
        {
            if (_fillCharacterEx != value)
            {
                _fillCharacterEx = value;
                RaisePropertyChanged();
            }
        }

        public bool HasNonDefaultFieldProperties
        {
            get => _hasNonDefaultFieldProperties;
            set
            {
                if (_hasNonDefaultFieldProperties != value)
                {
                    _hasNonDefaultFieldProperties = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string FallbackUnansweredText
        {
            get => _fallbackUnansweredText;
            set
            {
                if (_fallbackUnansweredText != value)
                {
                    _fallbackUnansweredText = value;
                    RaisePropertyChanged();
                }
            }
        }

        public IComponentRepositoryContext ComponentRepositoryContext => _context.ComponentRepositoryContext;

        // private properties
        private IFieldProperty<int> FieldWidth { get; }
        private IFieldProperty<Parser.Fields.TextualField.Align> Alignment { get; }
        private IFieldProperty<char> FillCharacter { get; }
        private readonly IAdvancedMergeFieldService _advancedMergeFieldService;

        // commands
        public DelegateCommand RevertCommand { get; }

        // public events
        public event EventHandler AdvancedFieldPropertyChanged;

        // commands
        private void Revert()
        {
            _resetting = true;

            try
            {
                // v is null when the name resolves to nothing or to a non-variable component; the
                // service defaults are queried with it either way.
                var v = GetComponent() as Variable;

                _formatName.Choice = "";
                _listFormatName.Choice = "";
                UnansweredText.Choice = "";
                FontName.Choice = "";
                // Each field choice is cleared, then the displayed Ex value is set directly to the
                // variable's default. This bypasses the public setters, which would write the
                // value back into the choice.
                FieldWidth.Choice = 0;
                SetFieldWidthEx(_advancedMergeFieldService.DefaultFieldWidthEx(v));
                FillCharacter.Choice = '\0';
                SetFillCharacterEx(_advancedMergeFieldService.DefaultFillCharacter(v));
                Alignment.Choice = 0;
                SetAlignmentEx(_advancedMergeFieldService.DefaultAlignment(v));
                // With no variable there is nothing to inherit, so the field counts as default.
                PropertiesAreDefault = v == null || !_advancedMergeFieldService.VariableHasNonDefaultAdvancedProperties(v);
                // Cleared after the assignments above, whose handlers may have set it to true, so
                // the display returns to the variable's defaults.
                _useFieldProps = false;
                UpdateFallbackProperties(v);
            }
            finally
            {
                _resetting = false;
            }
        }

        private void RaisePropertiesAreDefaultChanged()
        {
            PropertiesAreDefaultChanged?.Invoke(this, new System.EventArgs());
        }

        private void RaiseAdvancedFieldPropertyChanged()
        {
            AdvancedFieldPropertyChanged?.Invoke(this, new System.EventArgs());
        }

        private void _componentRepositoryContext_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
        {
            // Only an added component that matches both the referenced name and type, and is a
            // variable, affects this field.
            if (e.Action == ComponentCollectionChangedAction.Add 
                && e.Item.Name == _componentName.ResolvedChoice
                && e.Item.CompType == _compType.ResolvedChoice
                && e.Item is Variable v)
            {
                UpdateFallbackProperties(v);
                PropertiesAreDefault = !FieldHasNonDefaultAdvancedProperties() && !VariableHasNonDefaultAdvancedProperties();
                UpdatePaddingProperties();
            }
        }

        // methods
        public void Update()
        {
            // Repeats the constructor's final sync, including resetting _useFieldProps from the
            // field's current values.
            PropertiesAreDefault = !FieldHasNonDefaultAdvancedProperties() && !VariableHasNonDefaultAdvancedProperties();
            _useFieldProps = FieldHasNonDefaultAdvancedProperties();
            UpdatePaddingProperties();
            UpdateFallbackProperties();
        }

        private void UpdatePaddingProperties()
        {
            UpdateFieldWidth();
            UpdateFillCharacter();
            UpdateAlignment();
        }

        // gets or sets the field width property and whether it is padded or not
        private void UpdateFieldWidth()
        {
            SetFieldWidthEx(CalcFieldWidthEx());
        }

        /// <summary>
        /// For example, with _useFieldProps false and a variable whose DefFieldWidth is 12, this
        /// returns 12 even when the field's own width is 0.
        /// </summary>
        private int CalcFieldWidthEx()
        {
            // if we are using the field properties, use the field width
            if (_useFieldProps)
                return FieldWidth.ResolvedChoice;

            // otherwise use the variable's default field width
            if (GetComponent() is Variable v)
                return v.DefFieldWidth;

            // otherwise 0
            return 0;
        }

        private void UpdateAlignment()
        {
            SetAlignmentEx(CalcAlignmentEx());
        }

        /// <summary>
        /// The variable's alignment is converted through the service into the field's alignment
        /// type; without a variable the display shows Left.
        /// </summary>
        private Parser.Fields.TextualField.Align CalcAlignmentEx()
        {
            // if we are using the field properties, use the field alignment
            if (_useFieldProps)
                return Alignment.ResolvedChoice;

            // otherwise use the variable's default alignment
            if (GetComponent() is Variable v)
                return _advancedMergeFieldService.ConvertAlignment(v.DefAlignment);

            // otherwise left
            return Parser.Fields.TextualField.Align.Left;
        }

        private void UpdateFillCharacter()
        {
            SetFillCharacterEx(CalcFillCharacterEx());
        }

        private char CalcFillCharacterEx()
        {
            // if we are using the field properties, use the field's fill character
            if (_useFieldProps)
                return FillCharacter.ResolvedChoice;

            // otherwise use the variable's fill character
            if (GetComponent() is Variable v)
                return v.DefFillChar;

            // otherwise nothing
            return '\0';
        }

        // other methods

        [Flags]
        private enum PropertyType
        {
            None = 0,
            FormatName = 1,
            UnansweredText = 2,
            FieldWidth = 4,
            FillCharacter = 8,
            Alignment = 16
        }

        private void UpdateAdvancedProperties(PropertyType exclude)
        {
            if (GetComponent() is Variable v)
                UpdateAdvancedProperties(v, exclude);
        }

        private Component GetComponent()
        {
            // May return null or a non-variable component; callers check with 'is Variable' before
            // use.
            return ComponentRepositoryContext.FindComponent(_componentName.ResolvedChoice, _compType.ResolvedChoice);
        }

        private void UpdateAdvancedProperties(Variable v, PropertyType exclude)
        {
            // Copying is skipped during a reset and once the field has its own values. It also
            // needs the variable to have non-default field properties to carry over.
            if (!_resetting && !_useFieldProps && _advancedMergeFieldService.VariableHasNonDefaultFieldProperties(v))
            {
                // The flag stays set during the copy because each ResolvedChoice write below can
                // fire its handler, which would otherwise re-enter this method.
                _resetting = true;
                MakeImpliedPropertiesExplicit(v, exclude);
                _resetting = false;
            }
        }

        private void MakeImpliedPropertiesExplicit(Variable v, PropertyType exclude)
        {
            if (!exclude.HasFlag(PropertyType.FormatName))
            {
                // Each property is copied only when the field still holds the default and the
                // variable does not, so an explicit field value is never overwritten.
                if (_advancedMergeFieldService.IsDefaultFormat(GetFormatNameProp().ResolvedChoice) && !_advancedMergeFieldService.IsDefaultFormat(v.DefFormat))
                {
                    GetFormatNameProp().ResolvedChoice = v.DefFormat;
                }
            }

            if (!exclude.HasFlag(PropertyType.UnansweredText))
            {
                if (_advancedMergeFieldService.IsDefaultUnAnsText(UnansweredText.ResolvedChoice) && !_advancedMergeFieldService.IsDefaultUnAnsText(v.DefUnansText))
                {
                    UnansweredText.ResolvedChoice = v.DefUnansText;
                }
            }

            if (!exclude.HasFlag(PropertyType.FieldWidth))
            {
                if (_advancedMergeFieldService.IsDefaultFieldWidth(FieldWidth.ResolvedChoice) && !_advancedMergeFieldService.IsDefaultFieldWidth(v.DefFieldWidth))
                {
                    FieldWidth.ResolvedChoice = v.DefFieldWidth;
                }
            }

            if (!exclude.HasFlag(PropertyType.FillCharacter))
            {
                if (_advancedMergeFieldService.IsDefaultFillChar(FillCharacter.ResolvedChoice) && !_advancedMergeFieldService.IsDefaultFillChar(v.DefFillChar))
                {
                    FillCharacter.ResolvedChoice = v.DefFillChar;
                }
            }

            if (!exclude.HasFlag(PropertyType.Alignment))
            {
                if (_advancedMergeFieldService.IsDefaultAlignment(Alignment.ResolvedChoice) && !_advancedMergeFieldService.IsDefaultAlignment(v.DefAlignment))
                {
                    // Any variable alignment other than MergeAlignment.Right maps to Left.
                    Alignment.ResolvedChoice = v.DefAlignment == MergeAlignment.Right ? Parser.Fields.TextualField.Align.Right : Parser.Fields.TextualField.Align.Left;
                }
            }
        }

        public bool FieldHasNonDefaultAdvancedProperties()
        {
            // Format name is left out of this test; UpdateHasNonDefaultFieldProperties performs
            // the broader check that includes it.
            return !_advancedMergeFieldService.IsDefaultUnAnsText(UnansweredText.ResolvedChoice)
                   || !_advancedMergeFieldService.IsDefaultFieldWidth(FieldWidth.ResolvedChoice)
                   || !_advancedMergeFieldService.IsDefaultFillChar(FillCharacter.ResolvedChoice)
                   || !_advancedMergeFieldService.IsDefaultAlignment(Alignment.ResolvedChoice)
                   || !_advancedMergeFieldService.IsDefaultFontName(FontName.ResolvedChoice);
        }

        private bool VariableHasNonDefaultAdvancedProperties()
        {
            if (!(GetComponent() is Variable v))
                return false;

            return _advancedMergeFieldService.VariableHasNonDefaultAdvancedProperties(v);
        }

        private void UpdateHasNonDefaultFieldProperties()
        {
            // Unlike FieldHasNonDefaultAdvancedProperties, this includes the format name, read
            // from the list or plain format property according to the component type.
            HasNonDefaultFieldProperties = !_advancedMergeFieldService.IsDefaultFormat(GetFormatNameProp().ResolvedChoice)
                                           || !_advancedMergeFieldService.IsDefaultUnAnsText(UnansweredText.ResolvedChoice)
                                           || !_advancedMergeFieldService.IsDefaultFontName(FontName.ResolvedChoice)
                                           || !_advancedMergeFieldService.IsDefaultFieldWidth(FieldWidth.ResolvedChoice)
                                           || !_advancedMergeFieldService.IsDefaultAlignment(Alignment.ResolvedChoice)
                                           || !_advancedMergeFieldService.IsDefaultFillChar(FillCharacter.ResolvedChoice);
        }

        private int GetInitialPaddedFieldWidth()
        {
            // whenever the UsePadding goes from false to true, we need to choose a
            // reasonable field width. First we look at the variable's field width, if
            // it has one set. Otherwise we choose a default of 10.
            if (GetComponent() is Variable v && v.DefFieldWidth > 0)
                return v.DefFieldWidth;

            return DefaultFieldWidth;
        }

        private void UpdateFallbackProperties()
        {
            var component = GetComponent();
            UpdateFallbackProperties(component as Variable);
        }

        private void UpdateFallbackProperties(Variable v)
        {
            // Suppose the variable has a DefUnansText and all of the field's advanced values are
            // default: that text is shown as the fallback. Any field-level advanced value, or a
            // missing variable, clears the fallback to empty.
            FallbackUnansweredText = v == null || FieldHasNonDefaultAdvancedProperties()
                ? ""
                : v.DefUnansText;
        }

        private IFieldProperty<string> GetFormatNameProp()
        {
            // List-variable fields store their format in a separate property from other fields.
            return _compType.ResolvedChoice == CompType.listVarType
                ? _listFormatName
                : _formatName;
        }
    }
}
