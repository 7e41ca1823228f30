using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// This view model represents a single string property of a component (i.e. Template.Title)
    /// that can be edited using CodeText, which allows inline Fast Fields to be presented and manipulated
    /// using standard Field editing rules.
    /// 
    /// When created, document is initialized with the value of the indicated property.
    /// Changes to the document are throttled for 500 milliseconds and then asynchronously
    /// update the indicated string property of the component.
    /// Changes to the property from outside the view model will cause the contents of the document to update.
    /// 
    /// This view model is meant to be used as DataContext for a single CodeText instance, and a new one should be
    /// instantiated if a different property is to be edited.
    /// </summary>
    public class TemplatableTextPropertyViewModel : BindableBase, ITemplatableTextPropertyViewModel, IDisposable
    {
        private IComponentPropertyTemplateModel _template;
        private INotifyPropertyChanged _component;
        private string _propertyName;
        private PropertyInfo _propertyInfo;
        private Action<string> _alternateAction;
        private IDisposable _eventSubscription;
        private ISchedulerProvider _schedulerProvider;
        private readonly IDialogService _dialogService;
        private bool _isFastFieldOpen = false;
        private bool _isDisposed = false;

        public TemplatableTextPropertyViewModel(
            ISchedulerProvider schedulerProvider,
            IDialogService dialogService,
            IComponentPropertyTemplateModel template,
            INotifyPropertyChanged component,
            string propertyName,
            Prism.Events.IEventAggregator eventAggregator,
            Action<string> alternateSetAction = null)
        {
            _schedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            _dialogService = dialogService;
            _template = template ?? throw new ArgumentNullException(nameof(template));
            _component = component ?? throw new ArgumentNullException(nameof(component));
            _propertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            EventAggregator = eventAggregator;
            _alternateAction = alternateSetAction;

            // Reflection looks up the property on the component's runtime type, so it must be a
            // public instance property of that type; a missing one or a non-string one is rejected
            // here rather than failing on the first write.
            _propertyInfo = _component.GetType().GetProperty(propertyName);
            if (_propertyInfo == null)
            {
                throw new ArgumentException("Property " + propertyName + " not found on object.");
            }

            if (_propertyInfo.PropertyType != typeof(string))
            {
                throw new ArgumentException("Property " + propertyName + " on object is not of type string.");
            }

            // The document starts with the property's current value; a null value is passed
            // through as is.
            this.Document = new PlainTextDocument() { TextContents = this.GetPropertyValue() };

            // Observe the TextChanged event of the PlainTextDocument and throttle updates to prevent a 
            // ram spike when the user chooses "Select All" then types, "Paste", etc. on a large block of text.
            var manyChangesToSingleNotification =
                     Observable
                    .FromEvent<EventHandler, EventArgs>(
                        handler => (s, e) => handler(new EventArgs()),
                        changeHandler => this.Document.TextChanged += changeHandler,
                        changeHandler => this.Document.TextChanged -= changeHandler)
                    .Throttle(TimeSpan.FromMilliseconds(500), _schedulerProvider.ThreadPool);

            // We observe on the Dispatcher to make sure that the editing operations are performed on the UI thread.
            _eventSubscription = manyChangesToSingleNotification
                                        .ObserveOn(_schedulerProvider.Dispatcher)
                                        .Subscribe(e => this.ThrottledUpdateProperty());

            // Update document when property changes.
            _component.PropertyChanged += this.OnComponentPropertyChanged;

            // The shortcut editor is built on the same template, so the fields it inserts land in
            // this template's document.
            this.FastMergeField = new MergeFieldShortcutViewModel(new FieldEditorTemplateModel(template), template.ComponentRepositoryContext.GetEditorContext());
            this.FastMergeField.RequestClose += this.CloseFastField;

            this.FastFieldOpenCommand = new Prism.Commands.DelegateCommand(this.OpenFastField, this.CanOpenFastField);
            this.DirectFieldEditCommand = new Prism.Commands.DelegateCommand(this.OpenDirectFieldEditor, this.CanOpenDirectFieldEditor);
            // Both follow the caret and the field entered or left, as Composer's ribbon commands do.
            EventHandler requery = (s, e) =>
            {
                ((Prism.Commands.DelegateCommand)this.FastFieldOpenCommand).RaiseCanExecuteChanged();
                this.DirectFieldEditCommand.RaiseCanExecuteChanged();
            };
            this.Document.SelectionChanged += requery;
            this.Document.SelectedFieldChanged += (s, e) => requery(s, e);
        }

        internal Prism.Events.IEventAggregator EventAggregator { get; }

        public PlainTextDocument Document { get; }

        public string Text
        {
            get { return this.Document.TextContents; }
            set { this.Document.TextContents = value; }
        }

        public bool IsTextUpToDate
        {
            // This compares by string value, so it is false while a throttled write is still
            // pending, or after the property was changed from outside without a PropertyChanged
            // event.
            get => this.Text == GetPropertyValue();
        }

        public void SynchronizeToProperty()
        {
            UpdateProperty();
        }

        #region Fast Fields

        public MergeFieldShortcutViewModel FastMergeField { get; }

        public bool IsFastFieldOpen
        {
            get => this._isFastFieldOpen;
            set
            {
                if (this._isFastFieldOpen != value)
                {
                    this._isFastFieldOpen = value;
                    RaisePropertyChanged();
                }
            }
        }

        public ICommand FastFieldOpenCommand { get; }

        private bool CanOpenFastField() => this.FastMergeField.CanOpenWindow;

        private void OpenFastField()
        {
            // The current selection seeds the shortcut editor before the popup is shown.
            this.FastMergeField.SetInitialValues(this.Document.Selection.Text);
            IsFastFieldOpen = true;
        }

        private void CloseFastField()
        {
            IsFastFieldOpen = false;
            // Focus goes back to the document so typing can continue after the popup closes.
            this.Document.SetFocus();
        }

        public Prism.Commands.DelegateCommand DirectFieldEditCommand { get; }

        /// <summary>
        /// Raised before the direct field editor opens; the view sets the request's ManualSize
        /// (the caret's rectangle on screen), which DirectFieldEditorView places its window at.
        /// </summary>
        internal event Action<DirectFieldEditorRequestContext> DirectFieldEditorPositionRequested;

        private bool CanOpenDirectFieldEditor()
        {
            // Without a selection there is nothing to edit or replace.
            if (this.Document?.Selection == null)
                return false;

            if (this.Document.IsReadOnly)
                return false;

            // A selected field can always be edited, whatever the selection text holds.
            if (this.Document.SelectedField != null)
                return true;

            // A field cannot span lines, so a selection containing a line break cannot become a
            // new field.
            if (this.Document.Selection.Text.Contains("\r"))
                return false;

            // A selection that covers the start or end of a field's inner range would cut into
            // that field, so a new field is refused.
            if (this.Document.Fields.Any(f => this.Document.Selection.Contains(f.InnerRange.Start) || this.Document.Selection.Contains(f.InnerRange.End)))
                return false;

            return true;
        }

        private void OpenDirectFieldEditor()
        {
            // The command can run after the selection has changed since CanExecute was last
            // evaluated, so the check is repeated here.
            if (!CanOpenDirectFieldEditor())
                return;

            var currentText = this.Document.SelectedField != null ? this.Document.SelectedField.FieldText : this.Document.Selection.Text;

            var ctx = new DirectFieldEditorRequestContext("DirectFieldEditorRequest")
            {
                IsNewField = this.Document.SelectedField == null,
                FieldText = currentText
            };
            DirectFieldEditorPositionRequested?.Invoke(ctx);
            _dialogService.ShowNotification("DirectFieldEditorView", ctx,
                r =>
                {
                    if (!ctx.Confirmed)
                    {
                        this.Document.SetFocus();
                        return;
                    }

                    // Confirming an existing field without changing its text leaves the document
                    // untouched.
                    if (_template.SelectedField != null && ctx.FieldText == currentText)
                    {
                        return;
                    }

                    var reader = new FieldReader(new FieldComponentCollection(_template.ComponentRepositoryContext));

                    if (string.IsNullOrWhiteSpace(ctx.FieldText))
                    {
                        // Nothing left - delete the field, if any            
                        if (_template.SelectedField != null)
                        {
                            // EndUndoGroup runs only if BeginUndoGroup returned, so a failing
                            // Begin never leaves an unmatched End.
                            var cleanup = false;
                            try
                            {
                                _template.BeginUndoGroup("Delete field");
                                cleanup = true;
                                _template.DeleteField(_template.SelectedField);
                            }
                            finally
                            {
                                if (cleanup)
                                    _template.EndUndoGroup();
                            }
                        }
                    }
                    else
                    {
                        // Text entered - We could reparse the field that's in the editor
                        // but that might cause id's to bounce around, so we'll just get
                        // a new Field instance and let the editor create a new id.
                        reader.TryParseField(ctx.FieldText, _template.NewFieldId(), out Field field);
                        // Text that does not parse as a field is kept as the statement of an
                        // expression field instead of being dropped.
                        if (field == null)
                            field = new ExpressionField(_template.NewFieldId())
                            {
                                Statement = ctx.FieldText
                            };

                        if (this._template.SelectedField != null)
                            _template.ReplaceField(_template.SelectedField, field);
                        else
                        {
                            var editorTemplate = new FieldEditorTemplateModel(this._template);
                            try
                            {
                                // The insertion forms one undo step, and the selection change is
                                // marked as programmatic while the field is placed.
                                editorTemplate.BeginUndoGroup("Insert EvmeDex field(s).");
                                editorTemplate.BeginProgSelChange();
                                editorTemplate.ReplaceSelectionWithField(field);
                            }
                            finally
                            {
                                editorTemplate.EndProgSelChange();
                                editorTemplate.EndUndoGroup();
                            }
                        }

                        // The caret moves past the field so typing continues after it.
                        _template.MoveSelectionAfterField(field);
                    }
                });
        }
        #endregion

        public void ReceivedFocus()
        {
            // The template edits whichever document it holds, so focus gives this editor's
            // document to the template.
            if (_template.Document != Document)
                _template.Document = Document;
        }

        public void LostFocus()
        {
            // After disposal the component may no longer be listened to, so nothing is written
            // back.
            if (_isDisposed)
                return;

            // Ensure pending updates propagate before restoring Document
            UpdateProperty();

            // Restore Document to null assuming it hasn't been repopulated by someone else
            if (_template.Document == this.Document)
                _template.Document = null;
        }

        /// <summary>
        /// Update the component for which the indicated property is edited.
        /// 
        /// If the specified component is different from the previous component,
        /// update the Document with the value of the property.
        /// </summary>
        /// <param name="component">Component that contains the property to be edited</param>
        public void UpdateComponent(INotifyPropertyChanged component)
        {
            if (component != _component)
            {
                // Pending text is written to the old component before the handlers move, so
                // throttled edits are not lost.
                UpdateProperty();
                _component.PropertyChanged -= this.OnComponentPropertyChanged;
                _component = component;
                // The text is loaded before the new handler is attached, so this load does not
                // trigger a handler call.
                this.Document.TextContents = this.GetPropertyValue();
                _component.PropertyChanged += this.OnComponentPropertyChanged;
            }
        }

        private void OnComponentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == this._propertyName)
            {
                // An outside change replaces the text, which raises TextChanged and later writes
                // the same value back once the throttle elapses.
                this.Document.TextContents = this.GetPropertyValue();
            }
        }

        private void SetPropertyValue(string value)
        {
            // When an alternate setter is given it replaces the reflection write.
            if (_alternateAction == null)
                _propertyInfo.SetValue(_component, value);
            else
                _alternateAction(value);
        }

        private string GetPropertyValue()
        {
            return _propertyInfo.GetValue(_component) as string;
        }

        private void UpdateProperty()
        {
            SetPropertyValue(this.Document.TextContents);
        }

        private void ThrottledUpdateProperty()
        {
            // On an undoable component the throttled write is tagged so it can be told apart from
            // other changes; other components are written with no undo group.
            using ((_component as IUndoable)?.TaggedGroup(new ThrottledChangeTag()))
            {
                this.UpdateProperty();
            }
        }

        /// <summary>
        /// Indicates whether the view model has been suspended from listening to the component for updates.
        /// </summary>
        public bool IsDisposed
        {
            get => _isDisposed;
            private set
            {
                if (value != _isDisposed)
                {
                    _isDisposed = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void Dispose()
        {
            _alternateAction = null;
            // Disposing the subscription drops any throttled write still pending; nothing flushes
            // it here.
            _eventSubscription.Dispose();
            _eventSubscription = null;
            if (this.FastMergeField != null)
            {
                this.FastMergeField.RequestClose -= this.CloseFastField;
                this.FastMergeField.SelectedComponent = null;
            }

            if (_component != null)
                _component.PropertyChanged -= this.OnComponentPropertyChanged;

            this.IsDisposed = true;
        }
    }
}
