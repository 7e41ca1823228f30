using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Events;
using System;
using System.Text;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Editor for expression fields; keeps the expression text box, format and text component name
    /// in sync with the underlying field properties.
    /// </summary>
    public class ExpressionFieldEditorVM : MergeFieldLeafEditorVM
    {
        private string _editedExpression = string.Empty;

        /// <summary>
        /// Construtor of this view model.
        /// </summary>
        public ExpressionFieldEditorVM (IFieldProperty<string> expression,
                                        IFieldProperty<string> format,
                                        IFieldProperty<string> mergeTextComponentName,
                                        IFieldProperty<bool> preserveEmptyPara,
                                        IFieldProperty<string> comment,
                                        IFieldSpecification fieldSpec,
                                        IFieldEditorTemplateModel model,
                                        ISelectionMonitor selectionMonitor,
                                        IUserNotification exceptionNotification,
                                        IAdvancedMergeFieldPropsVM advancedMergeFieldPropsVM,
                                        IFindReplaceModel findReplaceModel,
                                        EvmeDex.Platform.Parser.Fields.IFieldReader fieldReader,
                                        IAdvancedCommonFieldPropsVM commonFieldProps,
                                        IEventAggregator eventAggregator)
            : base(selectionMonitor, findReplaceModel, fieldSpec, exceptionNotification, commonFieldProps, eventAggregator)
        {
            this.Expression = expression;
            this.Format = format;
            // Text component name has no public property; it is reached only through FullFormat.
            this._mergeTextComponentName = mergeTextComponentName;
            this.PreserveEmptyPara = preserveEmptyPara;
            this.Comment = comment;
            this._fieldSpec = fieldSpec;
            this._model = model;
            this._selectionMonitor = selectionMonitor;
            this.FieldReader = fieldReader;
            this.AdvancedMergeFieldProps = advancedMergeFieldPropsVM;

            // Handlers are registered before the initial updates so later resolved-choice changes
            // keep the insert state and edited text current.
            this.Expression.AddResolvedChoiceChangedHandler(this.Expression_ResolvedChoiceChanged);
            this.Format.AddResolvedChoiceChangedHandler(this._format_ResolvedChoiceChanged);
            this._mergeTextComponentName.AddResolvedChoiceChangedHandler(this._mergeTextComponentName_ResolvedChoiceChanged);

            // Seeds the insert state and edited text from whatever the properties already resolve
            // to.
            this.UpdateIsNewFieldAllowed();
            this.UpdateEditedExpression();
        }

        /// <summary>
        /// Handler for handling text component name changed event.
        /// </summary>
        private void _mergeTextComponentName_ResolvedChoiceChanged(object sender, EventArgs args)
        {
            // FullFormat is computed from two properties, so a change to either must re-notify it.
            this.RaisePropertyChanged("FullFormat");
        }

        /// <summary>
        /// Handler for handling format changed event.
        /// </summary>
        private void _format_ResolvedChoiceChanged(object sender, EventArgs args)
        {
            this.RaisePropertyChanged("FullFormat");
        }

        /// <summary>
        /// Handler for handling expression changed event.
        /// </summary>
        private void Expression_ResolvedChoiceChanged(object sender, EventArgs args)
        {
            // An expression change can both enable or disable insert and change the text shown for
            // editing.
            this.UpdateIsNewFieldAllowed();
            this.UpdateEditedExpression();
        }

        /// <summary>
        /// Sees if the Is New Field button should be enabled if either merge field or conditional expression is valid.
        /// </summary>
        private void UpdateIsNewFieldAllowed ()
        {
            // Insert needs a non-empty expression and a caret outside any existing field;
            // whitespace-only text still counts as non-empty here.
            this.IsNewFieldAllowed = this.Expression.ResolvedChoice != "" &&
                                     !this._selectionMonitor.IsSelectionInField;
        }

        /// <summary>
        /// The insert implementation.
        /// </summary>
        protected override Task ExecuteInsert ()
        {
            // The finally block always closes the progress-selection change and undo group, and
            // logs the insert even when parsing or replacement throws.
            try
            {
                // Parsed before the undo group opens, so a parse exception leaves no group open
                // for the finally to close.
                Field field = this.CreateFieldFromExpression();

                this._model.BeginUndoGroup(FieldEditorLocResources.InsertEvmeDexFieldUndoGroup);
                this._model.BeginProgSelChange();
                this._model.ReplaceSelectionWithField(field);
                this._model.SetFocusToDoc();
            }
            finally
            {
                this._model.EndProgSelChange();
                this._model.EndUndoGroup();
                EvmeDex.Platform.Logging.Logger.Log.FieldInserted("Expression");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Persists the field.
        /// </summary>
        public override void PersistField(Field field)
        {
            try
            {
                // Every change below lands in one undo record, closed in the finally even on
                // failure.
                this._model.BeginUndoGroup(FieldEditorLocResources.UpdateEvmeDexFieldUndoGroup);

                ExpressionField exprField;

                if (field is ExpressionField eField)
                {
                    exprField = eField;
                }
                else
                {
                    // A field of another type is rebuilt as an expression field carrying the
                    // current decision tree.
                    exprField = new ExpressionField(this._model.NewFieldId());
                }

                this._fieldSpec.SaveDecisionTreeToField(exprField);

                // If the generated text does not parse as a more specific field type, it is kept
                // as a plain expression field holding the raw text.
                if (!this.FieldReader.TryParseField (exprField.ToString(), this._model.NewFieldId(), out Field newField))
                {
                    newField = new ExpressionField(_model.NewFieldId())
                    {
                        Statement = exprField.ToString()
                    };
                }

                // Same type: the existing instance is updated in place so references held
                // elsewhere stay valid; otherwise the new object replaces it.
                if (field.FieldType == newField.FieldType)
                {
                    // need to clone props from newField to field object than any external copy of the field object is still
                    //  valid (i.e. keep the physical reference, but just update the props).
                    this.FieldReader.CopyField (newField, field);
                    newField = field;
                }

                // Must run before the document text is updated because of the transform logic that
                // follows.
                this._fieldSpec.WriteFieldToDecisionTree(newField, false);

                // this HAS to be done before updating field text (because of CS to CM transform logic)
                if (newField == field)
                    this._model.UpdateFieldText(field);
                else
                    this._model.ReplaceField(field, newField);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._model.EndUndoGroup();
                EvmeDex.Platform.Logging.Logger.Log.FieldUpdated("Expression");
            }
        }

        /// <summary>
        /// Creates the Merge/Conditional field from the expression.
        /// </summary>
        private Field CreateFieldFromExpression()
        {
            // Format is joined with a colon only when present, e.g. expression "Total" with format
            // "0.00" gives "Total:0.00".
            string text = this.CreateFieldText();

            // If the text does not parse as a more specific field type, it is kept as a plain
            // expression field holding the raw text.
            if (!this.FieldReader.TryParseField(text, this._model.NewFieldId(), out Field field))
            {
                field = new ExpressionField(this._model.NewFieldId())
                {
                    Statement = text
                };
            }

            return field;
        }

        /// <summary>
        /// Creates the field text.
        /// </summary>
        private string CreateFieldText()
        {
            if (!string.IsNullOrWhiteSpace(this.Format.ResolvedChoice))
            {
                return this.Expression.ResolvedChoice + ":" + this.Format.ResolvedChoice;
            }

            return this.Expression.ResolvedChoice;
        }


        /// <summary>
        /// When a ToggleButton is in the toggled on state, <see cref="OnToggled"></see> is called.
        /// It is possible to have multiple views bound to the same viewmodel.And, the "active" views -the ones that the user has
        /// a chance to interact with - can change over time. Thus, a mechanism is needed to inform the ViewModel when a view
        /// has been toggled on, so the ViewModel can do whatever synchronization it needs to do to configure itself to the 
        /// active view's state.This method is used for this purpose.
        /// </summary>
        /// <remarks>Framework code calls this method</remarks>
        public override void Update ()
        {
            this.RaisePropertyChanged("IsInsertVisible");
        }


        #region Properties

        /// <summary>
        /// Sees if the Insert button should be visible.
        /// </summary>
        public bool IsInsertVisible
        {
            get
            {
                return !this._selectionMonitor.IsSelectionInField;
            }
        }

        /// <summary>
        /// Sets or gets the advance merge field properties view model.
        /// </summary>
        public IAdvancedMergeFieldPropsVM AdvancedMergeFieldProps { get; }

        /// <summary>
        /// Sets or gets the expression property. This is the merge field name or the conditional expression.
        /// </summary>
        public IFieldProperty<string> Expression { get; }

        /// <summary>
        /// Sets or gets the format property. This is the number format.
        /// </summary>
        public IFieldProperty<string> Format { get; }

        /// <summary>
        /// Sets or gets the text component name property.
        /// </summary>
        private IFieldProperty<string> _mergeTextComponentName { get; } 

        /// <summary>
        /// Sets or get the full format property.
        /// </summary>
        public string FullFormat
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                // Name and format join as "name:format"; with only a format the colon is dropped,
                // e.g. "0.00".
                if (!string.IsNullOrWhiteSpace(this._mergeTextComponentName.ResolvedChoice))
                {
                    builder.Append(this._mergeTextComponentName.ResolvedChoice + ":");
                }
                if (!string.IsNullOrWhiteSpace(this.Format.ResolvedChoice))
                {
                    builder.Append(this.Format.ResolvedChoice);
                }

                return builder.ToString();
            }
            set
            {
                string mergeText, format;
                // Splits at the first colon only, so "Head:a:b" gives name "Head" and format
                // "a:b"; no colon means the whole string is the format.
                GetFormats(value, out mergeText, out format);
                this._mergeTextComponentName.Choice = mergeText;
                this.Format.Choice = format;
            }
        }

        /// <summary>
        /// Extracts the merge text name and format from the specified full format.
        /// </summary>
        /// <param name="fullFormat">Format containing both merge text name and format.</param>
        /// <param name="mergeText">Merge text name</param>
        /// <param name="format">Format</param>
        private void GetFormats(string fullFormat, out string mergeText, out string format)
        {
            mergeText = "";
            format = "";

            // A null value would throw here.
            int index = fullFormat.IndexOf(':');
            if (index == -1)
            {
                format = fullFormat;
                return;
            }

            mergeText = fullFormat.Substring(0, index);
            format = fullFormat.Substring(index + 1, (fullFormat.Length - index - 1));
        }

        /// <summary>
        /// Sets or gets the preserve empty paragraph property.
        /// </summary>
        public IFieldProperty<bool> PreserveEmptyPara { get; }

        /// <summary>
        /// Sets or gets the field comment property.
        /// </summary>
        public IFieldProperty<string> Comment { get; }


        public string EditedExpression
        {
            get
            {
                return this._editedExpression;
            }
            set
            {
                // Equality guard stops a loop between this setter and the expression change
                // handler.
                if (this._editedExpression != value)
                {
                    this._editedExpression = value;
                    this.RaisePropertyChanged("EditedExpression");
                    this.Expression.Choice = value;
                }
            }
        }
        #endregion // Properties

        #region Private Methods

        /// <summary>
        /// Expression has changed, update the edited expression to match
        /// </summary>
        private void UpdateEditedExpression()
        {
            // Trimmed compare keeps surrounding whitespace the user typed from being overwritten
            // by the resolved value.
            if (this.EditedExpression.Trim() != this.Expression.ResolvedChoice)
            {
                this.EditedExpression = this.Expression.ResolvedChoice;
            }
        }
        #endregion // Private Methods

        private readonly IFieldEditorTemplateModel _model;
        private readonly IFieldSpecification _fieldSpec;
        private readonly ISelectionMonitor _selectionMonitor;
        private readonly Parser.Fields.IFieldReader FieldReader;
    }
}
