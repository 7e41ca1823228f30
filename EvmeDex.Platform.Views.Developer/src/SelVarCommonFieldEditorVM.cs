using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Mvvm;
using System.Text.RegularExpressions;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Shared view model for the merge-column editor of a selection variable. Subclasses decide how
    /// the option source, the selection variable and other components are found.
    /// </summary>
    public abstract class SelVarCommonFieldEditorVM : BindableBase, ISelVarCommonFieldEditorVM
    {
        private IFieldProperty<string> _columnName;
        protected IVariableComponentNameSelector _variableSelector;
        protected IFieldProperty<CompType> _variableType;
        private ValType _columnType = ValType.Undefined;
        private IEnumerable<RecordFieldDef> _optionColumns;
        private string _mergeColumnError = string.Empty;
        private bool _hasOptionSource;
        private bool _optionSourceHasSingleKey;

        #region abstract (to be overridden) properties and methods
        protected abstract IOptionSourceComponent GetOptionSource();
        protected abstract SelectionVariable GetSelectionVariable();
        protected abstract Component FindComponent(string name, CompMask mask);
        #endregion


        #region : public properties and constructor
        /// <summary>
        /// The column name property may be null, and then no resolved-choice handler is attached.
        /// The ColumnName getter then returns null.
        /// </summary>
        public SelVarCommonFieldEditorVM(IVariableComponentNameSelector variableSelector, IFieldProperty<string> columnName)
        {
            _variableSelector = variableSelector;
            _columnName = columnName;

            // When the selected variable is validated, the option source can change, so the
            // columns and the error message are rebuilt.
            _variableSelector.OnComponentSelectionValidated += _variableSelector_OnComponentSelectionValidated;
            _columnName?.AddResolvedChoiceChangedHandler(_columnName_ResolvedChoiceChanged);
        }

        private void _variableSelector_OnComponentSelectionValidated(object e, ComponentSelectionValidationEventArgs args)
        {
            UpdateOptionSourceProperties();
            UpdateMergeColumnError();
        }
        #endregion


        #region : public interface
        #region : public properties
        public string ColumnName
        {
            get { return _columnName?.ResolvedChoice; }
            // A null value is ignored. Runs of whitespace collapse to one space, so "Unit   Price"
            // is stored as "Unit Price".
            set
            {
                if (value != null)
                {
                    // in the future we may decide to encode the name here instead of in the Generator so that there is a single point of encoding, but right now
                    // that would introduce additional possible issues (i.e., encoding twice) that we don't want to deal with right now when we don't have need for it.
                    string val = string.IsNullOrEmpty(value) ? value : Regex.Replace(value, @"\s+", " ");

                    // Equal values return early. This prevents the re-entry from
                    // UpdateOptionColumns, which assigns ColumnName back, from repeating the
                    // update.
                    if (_columnName.ResolvedChoice != val)
                    {
                        _columnName.ResolvedChoice = val;
                        // The columns are rebuilt before the type is computed, because a blank
                        // name takes its type from the first key column.
                        UpdateOptionColumns(GetOptionSource());
                        UpdateColumnType();
                        RaiseColumnNameChanged();
                    }
                }
            }
        }

        public ValType ColumnType
        {
            get { return _columnType; }
            set
            {
                if (value != _columnType)
                {
                    _columnType = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// This is the value we use in the UI for binding.
        /// </summary>
        public IEnumerable<RecordFieldDef> OptionColumns
        {
            get { return _optionColumns; }
            // Assigning a new list instance always counts as a change, even if its content
            // matches. This recomputes the type, the watermark and the error each time.
            private set
            {
                if (value != _optionColumns)
                {
                    _optionColumns = value;
                    RaisePropertyChanged();

                    UpdateColumnType();
                    RaisePropertyChanged("ColumnWatermark");
                    UpdateMergeColumnError();
                }
            }
        }

        /// <summary>
        /// This is a public property that we can then bind to our UI so that we can determine when the Grid
        /// should be enabled or shwon and when it shouldn't.
        /// </summary>
        public bool HasOptionSource
        {
            get { return _hasOptionSource; }
            set
            {
                if (value != _hasOptionSource)
                {
                    _hasOptionSource = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged("ColumnWatermark");
                }
            }
        }

        public string ColumnWatermark
        {
            // The watermark names the key column that an empty entry falls back to. It is empty
            // when the table or dialog has zero or several key columns.
            get
            {
                if (OptionColumns != null)
                {
                    if (HasOptionSource)
                    {
                        var keyColumns = OptionColumns.Where(c => c.IsKey);
                        if (keyColumns.Count() == 1)
                        {
                            return string.Format(FieldEditorLocResources.MergeColumnWatermarkText, keyColumns.First().Name);
                        }
                    }
                    else if (CalcHasBuiltInOptionSource())
                    {
                        // the built-in option source always has a single key column named "Key"
                        return string.Format(FieldEditorLocResources.MergeColumnWatermarkText, "Key");
                    }
                }
                return string.Empty;
            }
        }

        public string MergeColumnError
        {
            get { return _mergeColumnError; }
            private set
            {
                if (_mergeColumnError != value)
                {
                    _mergeColumnError = value;
                    RaisePropertyChanged();
                    RaiseColumnErrorChanged();
                }
            }
        }

        /// <summary>
        /// Reading this throws unless HasOptionSource is true, so callers must check
        /// HasOptionSource first.
        /// </summary>
        public bool OptionSourceHasSingleKey
        {
            get
            {
                if (!HasOptionSource)
                {
                    throw new Exception("OptionSourceHasSingleKey was called where HasOptionSource is false.");
                }
                return _optionSourceHasSingleKey;
            }
            private set
            {
                _optionSourceHasSingleKey = value;
            }
        }
        #endregion


        #region : public events
        public event EventHandler<EventArgs> ColumnNameChanged;

        private void RaiseColumnNameChanged()
        {
            ColumnNameChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler<EventArgs> ColumnErrorChanged;

        private void RaiseColumnErrorChanged()
        {
            ColumnErrorChanged?.Invoke(this, new EventArgs());
        }
        #endregion


        #region : public methods
        public void Initialize()
        {
            UpdateOptionSourceProperties();
            UpdateMergeColumnError();
        }

        /// <summary>
        /// Order matters. HasOptionSource and OptionSourceHasSingleKey must be set before the
        /// columns are rebuilt, because that rebuild runs UpdateMergeColumnError, which reads both.
        /// </summary>
        public void UpdateOptionSourceProperties()
        {
            IOptionSourceComponent optionSource = GetOptionSource();
            HasOptionSource = optionSource != null;
            OptionSourceHasSingleKey = optionSource?.HasSingleKey ?? false;
            UpdateOptionColumns(optionSource);
        }

        public void OptionSourceChanged()
        {
            UpdateColumnType();
            UpdateMergeColumnError();
        }
        #endregion
        #endregion


        #region : internal implementation
        #region : private event handlers
        private void _columnName_ResolvedChoiceChanged(object sender, System.EventArgs args)
        {
            RaisePropertyChanged("ColumnName");
            UpdateColumnType();
            UpdateMergeColumnError();
        }
        #endregion


        #region : private methods
        #region : option source properties
        internal void UpdateColumnType()
        {
            ColumnType = GetColumnType();
        }

        /// <summary>
        /// A blank column name falls back to the first key column. With no option source, only the
        /// built-in "Key" column has a known type (text).
        /// </summary>
        public ValType GetColumnType()
        {
            string columnName = GetColumnNameOrDefault();

            IOptionSourceComponent optionSource = GetOptionSource();
            if (optionSource == null)
            {
                if (CalcHasBuiltInOptionSource() && (string.IsNullOrWhiteSpace(columnName) || columnName == "Key"))
                {
                    // resorting to checkings Key column vs. just using columnName because we need to be case insensative and in the case where there are no option-source columns, 
                    // we don't have a column name provided to us - nor do we have any option column in which to compare.
                    // the built-in option source always has one key column and the column type of that built-in option source key column is always string.
                    return ValType.Text;
                }
                else
                {
                    return ValType.Undefined;
                }
            }

            var recordComponent = optionSource as IRecordComponent;
            if (recordComponent != null)
            {
                return GetColumnType(columnName, recordComponent);
            }

            var dlg = optionSource as Dialog;
            if (dlg != null)
            {
                return GetColumnType(columnName, dlg);
            }

            // Only record components and dialogs are supported. Any other option-source type
            // throws here.
            throw new Exception("Unsupported option source.");
        }

        private string GetColumnNameOrDefault()
        {
            if (!string.IsNullOrWhiteSpace(ColumnName))
                return ColumnName;
            else
                return GetFirstKeyColumnName();
        }

        private ValType GetColumnType(string columnName, IRecordComponent recordComponent)
        {
            // The name match is exact and case-sensitive. An unknown name gives vtUnknown.
            RecordFieldDef columnDef = recordComponent.Fields.Where(c => c.Name == columnName)?.FirstOrDefault();

            if (columnDef != null)
                return columnDef.Type;
            else
                return ValType.Undefined;
        }

        private ValType GetColumnType(string columnName, Dialog dlg)
        {
            // The dialog field is matched by name, and its type comes from the variable of the
            // same name, found among variables and selection variables.
            for (int i = 0; i < dlg.FieldsCount; i++)
            {
                bool isKey = dlg.GetLocalIsKey(i);
                string field = dlg.GetLocalName(i);
                if (field == columnName)
                {
                    var resourceComponent = FindComponent(field, CompMask.M_ALL_VARIABLES);
                    if (resourceComponent != null && resourceComponent is Variable)
                    {
                        return ((Variable)resourceComponent).ValType;
                    }
                    return ValType.Undefined;
                }
            }
            return ValType.Undefined;
        }

        /// <summary>
        /// With no option source, the list holds only the built-in single text key column "Key".
        /// </summary>
        private void ClearOptionColumns()
        {
            List<RecordFieldDef> tableCols = new List<RecordFieldDef>();
            tableCols.Add(new RecordFieldDef("Key", ValType.Text, true, false));

            OptionColumns = tableCols;
        }

        internal void UpdateOptionColumns(IRecordComponent recordComponent)
        {
            List<RecordFieldDef> tableCols = new List<RecordFieldDef>();
            if (recordComponent != null)
            {
                foreach (RecordFieldDef col in recordComponent.Fields)
                {
                    tableCols.Add(col.DeepCopy(false));
                }
            }

            OptionColumns = tableCols;
        }

        internal void UpdateOptionColumns(IOptionSourceComponent optionSource)
        {
            // The current name is kept and reassigned after the rebuild. The assignment is a no-op
            // if the name is unchanged.
            string columnName = ColumnName;
            var recordComponent = optionSource as IRecordComponent;
            if (recordComponent != null)
            {
                UpdateOptionColumns(recordComponent);
            }
            else
            {
                var dlg = optionSource as Dialog;
                if (dlg != null)
                {
                    UpdateOptionColumns(dlg);
                }
                else if (optionSource == null)
                {
                    ClearOptionColumns();
                }
            }
            ColumnName = columnName;
        }

        /// <summary>
        /// Dialog fields become columns only if a variable of the same name exists with a known,
        /// non-picture type. IsRequired is the inverse of WarnIfUnanswered.
        /// </summary>
        internal void UpdateOptionColumns(Dialog dlg)
        {
            List<RecordFieldDef> tableCols = new List<RecordFieldDef>();
            for (int i = 0; i < dlg.FieldsCount; i++)
            {
                bool isKey = dlg.GetLocalIsKey(i);
                string field = dlg.GetLocalName(i);
                var component = FindComponent(field, CompMask.M_ALL_VARIABLES);
                if (component != null && component is Variable)
                {
                    Variable variable = component as Variable;
                    ValType valType = ValType.Undefined;
                    valType = variable.ValType; // We can't create a column out of a picture, so exclude these from the list.

                    // Vars with a name of the form Dat[n] will have no ValType on initialization of dialog component 
                    // in the editor - we cannot get ValType of variable to use it inside the SelectionVar 
                    // hence we should skip creation of RecordFieldDef for this column 
                    if (valType != ValType.Image && valType != ValType.Undefined)
                    {
                        tableCols.Add(new RecordFieldDef(field, valType, isKey, !variable.WarnIfUnanswered));
                    }
                }
            }

            OptionColumns = tableCols;
        }
        #endregion

        public string GetFirstKeyColumnName()
        {
            // Returns "" when there are no columns or no key column.
            return OptionColumns?.Where(c => c.IsKey)?.FirstOrDefault()?.Name ?? "";
        }

        private bool CalcHasBuiltInOptionSource()
        {
            SelectionVariable selVar = GetSelectionVariable();
            // A missing selection variable is treated as a built-in option source.
            return selVar == null || selVar.OptionSource == "BUILTIN";
        }

        /// <summary>
        /// The error is empty when the column is valid. A blank name is accepted only if the option
        /// source has exactly one key.
        /// </summary>
        private void UpdateMergeColumnError()
        {
            string errorResult = string.Empty;

            // if we do have an option source, we may have a column name and it may or may not match up on an option-source column name
            if (HasOptionSource)
            {
                if (string.IsNullOrWhiteSpace(ColumnName))
                {
                    // OptionSourceHasSingleKey lookup requires HasOptionSource to be initialized and that it's non-null (which it now is) - otherwise we get an exception.
                    if (!OptionSourceHasSingleKey)
                    {
                        errorResult = FieldEditorLocResources.ColumnEntryRequired;
                    }
                    // else part is column name - and we have a single key column that might be a generated name
                }
                else if (!OptionSourceHasColumn(ColumnName))
                {
                    errorResult = string.Format(FieldEditorLocResources.ColumnEntryNotInOptionSource, ColumnName);
                }
            }
            // do we have a built-in option source?
            else if (CalcHasBuiltInOptionSource() && GetSelectionVariable() == null) // if the SelectionVar is null then this code was run against the PropertyEditorVM
            {
                if (!string.IsNullOrWhiteSpace(ColumnName) && ColumnName != "Key")
                {
                    // if we use Key as a name, warn them of their error
                    errorResult = string.Format(FieldEditorLocResources.ColumnEntryNotInOptionSource, ColumnName);
                }
                // else it's correctly the key and we don't need a message.
            }
            // else there is no OptionSource and we are a PlaceholderVM and thus don't need to display the message

            MergeColumnError = errorResult;
        }

        /// <summary>
        /// Throws unless HasOptionSource is set and OptionColumns is non-null. For dialogs, the
        /// name is checked against all items, not just the listed columns.
        /// </summary>
        private bool OptionSourceHasColumn(string columnName)
        {
            if (!HasOptionSource)
            {
                throw new Exception("OptionSourceHasColumn was called where HasOptionSource is false.");
            }
            if (OptionColumns == null)
            {
                throw new ArgumentNullException();
            }

            IOptionSourceComponent optionSource = GetOptionSource();
            if (optionSource == null)
            {
                return false;
            }

            var recordComponent = optionSource as IRecordComponent;
            if (recordComponent != null)
            {
                return recordComponent.Fields.Any(c => c.Name == columnName);
            }

            var dlg = optionSource as Dialog;
            if (dlg != null)
            {
                return dlg.Items.Any(v => v.Name == columnName);
            }

            throw new Exception("Unsupported option source type for TableHasColumn.");
        }
        #endregion
        #endregion
    }
}
