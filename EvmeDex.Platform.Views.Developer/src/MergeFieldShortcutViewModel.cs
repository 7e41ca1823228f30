/*
 * Drives a quick-insert window for merge fields. Typing a hint filters the editor's components on
 * a background task, and the matches are published on the UI thread. Choosing a component builds a
 * field of the matching kind and validates it against the component context. The field then
 * replaces the editor selection inside an undo group. Each new hint cancels and awaits the
 * previous filter run, so only the latest results reach FilteredComponents. Every selection
 * attempt ends by raising RequestClose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using EvmeDex.Platform;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser.Fields;
using Prism.Commands;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// ViewModel for the Application-level Quick Insert functionalities.
    /// </summary>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    public class MergeFieldShortcutViewModel : BindableBase
    {
        private IFieldEditorTemplateModel _model;
        /// <summary>
        /// Wraps the editor context in a FastMergeFieldComponentContext, which both filters
        /// components and validates inserted fields.
        /// </summary>
        private FastMergeFieldComponentContext _context;

        private string _hintText;
        private ObservableCollection<IComponentDescriptor> _filteredComponents;
        private IComponentDescriptor _selectedComponent;
        /// <summary>
        /// Shared by OnUpdateHintText and UpdateFilteredComponentsAsync. A new source is created
        /// per run, and it must exist before UpdateFilteredComponentsAsync reads its token.
        /// </summary>
        private Task _updateFilteredComponentsTask;
        private CancellationTokenSource _updateCancellationSource;

        public MergeFieldShortcutViewModel(ITextTemplateModel model)
        {
            _model = new FieldEditorTemplateModel(model);
            // The component context comes from the template's repository editor context.
            _context = new FastMergeFieldComponentContext(model.TemplateRepositoryContext.GetEditorContext());
        
            CloseCommand = new DelegateCommand(Close);
            ComponentSelectedCommand = new DelegateCommand(ExecuteComponentSelectedCommand);
        }

        public MergeFieldShortcutViewModel(IFieldEditorTemplateModel model, IEditorComponentContext context)
        {
            _model = model;
            _context = new FastMergeFieldComponentContext(context);

            CloseCommand = new DelegateCommand(Close);
            ComponentSelectedCommand = new DelegateCommand(ExecuteComponentSelectedCommand);
        }

        public void SetInitialValues(string hintText)
        {
            // Force UI Update for the new Hint Text.
            if (hintText != HintText)
            {
                HintText = hintText;
            }
            else
            {
                // The HintText setter refreshes only on a change, so an unchanged hint would
                // otherwise leave the list stale.
                OnUpdateHintText(HintText);
            }
        }

        public event Action RequestClose;

        #region Properties

        public string HintText
        {
            get
            {
                return _hintText;
            }
            set
            {
                if (_hintText != value)
                {
                    _hintText = value;
                    // Filtering starts before PropertyChanged is raised, and the setter does not
                    // wait for it because OnUpdateHintText is async void.
                    OnUpdateHintText(_hintText);
                    RaisePropertyChanged(nameof(HintText));
                }
            }
        }

        public ObservableCollection<IComponentDescriptor> FilteredComponents
        {
            get
            {
                return _filteredComponents;
            }
            private set
            {
                if (_filteredComponents != value)
                {
                    _filteredComponents = value;
                    RaisePropertyChanged(nameof(FilteredComponents));
                }
            }
        }

        public IComponentDescriptor SelectedComponent
        {
            get
            {
                return _selectedComponent;
            }
            set
            {
                if (_selectedComponent != value)
                {
                    _selectedComponent = value;
                    RaisePropertyChanged(nameof(SelectedComponent));
                }
            }
        }

        /// <summary>
        /// Gates RepositoryChanged, so repository changes refilter only while this is true.
        /// </summary>
        public bool IsWindowActive { get; set;  }

        /// <summary>
        /// Gets a value indicating whether this instance can open the window.
        /// </summary>
        public bool CanOpenWindow
        {
            get
            {
                // Opening is allowed only when there is no single selected field and the
                // selected-fields list is empty.
                return _model.SelectedField == null && _model.GetSelectedFields().Count == 0;
            }
        }

        #endregion

        #region Commands
        public DelegateCommand CloseCommand { get; }
        public DelegateCommand ComponentSelectedCommand { get; }

        private void ExecuteComponentSelectedCommand()
        {
            try
            {
                // With no selection nothing is inserted, but Close below still runs.
                if (SelectedComponent != null)
                {
                    Field insertingField = null;

                    // First, determine which type of field should be inserted based on the component chosen.
                    switch (SelectedComponent.Type)
                    {
                        case CompType.compVarType:
                            {
                                insertingField = new ComputationField(_model.NewFieldId());
                                break;
                            }
                        case CompType.multChoiceVarType:
                            {
                                insertingField = new MultipleChoiceField(_model.NewFieldId());
                                break;
                            }
                        // Single- and multi-select components both become a SelectionField.
                        case CompType.singleSelectVarType:
                        case CompType.multiSelectVarType:
                            {
                                insertingField = new SelectionField(_model.NewFieldId());
                                break;
                            }
                        case CompType.imageVarType:
                            {
                                insertingField = new ImageVariableField(_model.NewFieldId());
                                break;
                            }
                        default:
                            {
                                // Any type not listed above, including unknown ones, gets a
                                // textual variable field.
                                insertingField = new TextualVariableField(_model.NewFieldId());
                                break;
                            }
                    }

                    // If we found a valid component, insert it into the editor
                    if (insertingField != null)
                    {
                        // Only fields implementing IVariableField receive the component name.
                        if (insertingField is IVariableField insertingVariableField)
                        {
                            insertingVariableField.VariableName = SelectedComponent.Name;
                        }

                        // A field that fails validation is not inserted, and the window still
                        // closes.
                        if (insertingField.ValidateField(_context))
                        {
                            try
                            {
                                _model.BeginUndoGroup("Insert EvmeDex field(s).");
                                // The finally block ends the selection change and undo group in
                                // reverse order even if the replacement throws.
                                _model.BeginProgSelChange();

                                _model.ReplaceSelectionWithField(insertingField);
                            }
                            finally
                            {
                                _model.EndProgSelChange();
                                _model.EndUndoGroup();
                            }
                        }
                    }
                }
            }
            catch { }

            // Reached whether the insert succeeded, was skipped or threw, since exceptions above
            // are swallowed.
            Close();
        }

        public void RepositoryChanged(object sender, EventArgs e)
        {
            if (IsWindowActive)
            {
                // Reruns the filter with the current hint so the list reflects the changed
                // repository.
                OnUpdateHintText(HintText);
            }
        }

        private Task UpdateFilteredComponentsAsync(string hintText)
        {
            // Captures the calling thread's dispatcher so results are applied back on that thread.
            Dispatcher uiThread = Dispatcher.CurrentDispatcher;
            // The token is captured now, so later replacement of the source does not affect this
            // run's check.
            CancellationToken token = _updateCancellationSource.Token;

            if(hintText == null)
            {
                hintText = string.Empty;
            }
            // If the filter task is cancelled or throws, reading Result in the continuation
            // throws. That faults the returned task, and OnUpdateHintText swallows the fault.
            return Task.Factory.StartNew(() => {
                return _context.GetFilteredComponents(hintText);
            }, _updateCancellationSource.Token)
            .ContinueWith((results)=>{
                IEnumerable<IComponentDescriptor> items = results.Result;
                uiThread.Invoke(() => {
                    // Checked on the UI thread right before publishing, so a run superseded while
                    // filtering discards its results.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    FilteredComponents = new ObservableCollection<IComponentDescriptor>(items);
                    if(FilteredComponents.Count == 1)
                    {
                        // Auto-selection needs exactly one match and a non-blank hint. For
                        // example, "ab" with one match selects it, while an empty hint with one
                        // match selects nothing.
                        if(!string.IsNullOrWhiteSpace(hintText))
                        {
                            SelectedComponent = FilteredComponents[0];
                        }
                    }
                });
            });
        }

        private async void OnUpdateHintText(string hintText)
        {
            // Cancel any filtering that's already running.
            if(_updateFilteredComponentsTask != null &&
                (!_updateFilteredComponentsTask.IsCompleted &&
                !_updateFilteredComponentsTask.IsCanceled &&
                !_updateFilteredComponentsTask.IsFaulted))
            {
                // The running filter is cancelled and awaited before a new one starts; its
                // exceptions are ignored.
                if(_updateCancellationSource != null)
                {
                    _updateCancellationSource.Cancel();
                }
                try
                {
                    await _updateFilteredComponentsTask;
                }
                catch { }
            }

            try
            {
                // The previous source is cancelled again before being replaced by a fresh one for
                // this run.
                _updateCancellationSource?.Cancel();
                _updateCancellationSource = new CancellationTokenSource();
                _updateFilteredComponentsTask = UpdateFilteredComponentsAsync(hintText);
                await _updateFilteredComponentsTask;
            }
            catch { }
        }

        private void Close()
        {
            // Does nothing when no listener is attached.
            RequestClose?.Invoke();
        }

        #endregion
    }

}
