/*
 * Builds the developer fields view from two child view models, a field editor and a template
 * information panel, both created once in the constructor from the injected template model and
 * services. The constructor also takes the model's editor context and subscribes to its
 * component-collection changes. Each change is forwarded through the event aggregator so that
 * other views learn of it and script validation is requested. Callers construct the view model,
 * then await Initialize to load the field editor, and call Dispose to remove the subscription.
 * Until Dispose runs, the editor context holds a reference to this instance through its handler.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
    public class FieldsViewModel : BindableBase, IDisposable
    {
        #region Fields & Properties

        /// <summary>
        /// The field is static and protected, so every instance and every derived class shares one
        /// accessor for this resource set.
        /// </summary>
        protected static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");
        private FieldEditorViewModel _fieldEditorViewModel;
        private TemplateInformationViewModel _templateInformationViewModel;
        private IEventAggregator _eventAggregator;
        private IEditorComponentContext _editorContext;

        public FieldEditorViewModel FieldEditorViewModel
        {
            get
            {
                return _fieldEditorViewModel;
            }

            // The setter is private, so only the constructor assigns it; raising PropertyChanged
            // lets bindings pick up the child view model once it exists.
            private set
            {
                _fieldEditorViewModel = value;
                this.RaisePropertyChanged(nameof(this.FieldEditorViewModel));
            }
        }

        public TemplateInformationViewModel TemplateInformationViewModel
        {
            get
            {
                return _templateInformationViewModel;
            }

            private set
            {
                _templateInformationViewModel = value;
                this.RaisePropertyChanged(nameof(this.TemplateInformationViewModel));
            }
        }

        #endregion

        #region Constructors

        public FieldsViewModel(ITemplateModel model, IFieldEditorTemplateModel fieldEditorTemplateModel,
            IDialogService dialogService, IMergeTextService mergeTextService, IEventAggregator eventAggregator,
            IAdvancedMergeFieldService advancedMergeFieldService,
            ITemplateTranslationService templateTranslationService, IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService)
        {
            // Only these four arguments are checked here; the remaining services are passed
            // straight to FieldEditorViewModel.Create.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (fieldEditorTemplateModel == null)
            {
                throw new ArgumentNullException(nameof(fieldEditorTemplateModel));
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            _eventAggregator = eventAggregator;
            // The context is kept in a field because Dispose must unsubscribe from the same
            // instance this line subscribes to.
            _editorContext = model.TemplateRepositoryContext.GetEditorContext();
            _editorContext.ComponentCollectionChanged += TemplateRepositoryContext_ComponentCollectionChanged;

            this.FieldEditorViewModel = FieldEditorViewModel.Create(advancedMergeFieldService, model, _editorContext, fieldEditorTemplateModel, dialogService,
                mergeTextService, eventAggregator, templateTranslationService, componentTranslationService, testBrowserService);
            this.TemplateInformationViewModel = new TemplateInformationViewModel(model, eventAggregator);
        }

        #endregion

        private void TemplateRepositoryContext_ComponentCollectionChanged(object sender, EvmeDex.Platform.Components.ComponentCollectionChangedEventArgs e)
        {
            // The same event args are published first to collection-change listeners and then to
            // script validation.
            _eventAggregator.GetEvent<ComponentCollectionChangedEvent>().Publish(e);
            _eventAggregator.GetEvent<InvokeScriptValidation>().Publish(e);
        }

        public async Task Initialize()
        {
            // Failures while loading are not rethrown; they are reported through the field
            // editor's notification request, so the awaiting caller does not receive them.
            try
            {
                await this.FieldEditorViewModel.Initialize();
            }
            catch (Exception ex)
            {
                _fieldEditorViewModel.RaiseNotificationRequestOfException(ex);
            }
        }

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes any later Dispose call a no-op, so the handler is removed at most
            // once; Dispose(false) only sets the flag without unsubscribing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _editorContext.ComponentCollectionChanged -= TemplateRepositoryContext_ComponentCollectionChanged;
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        public void NotifyFileStatusChanged()
        {
            // The event is published with no payload, so subscribers receive only the signal that
            // a file status changed.
            _eventAggregator.GetEvent<SCFileStatusChangedEvent>().Publish();
        }

        #endregion

    }
}
