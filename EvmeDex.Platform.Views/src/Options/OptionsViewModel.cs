using System.Collections.ObjectModel;
using System.Linq;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// The options dialog: one page per kind of option, each with its own view model over the options model.
    /// OK saves every page, and is possible only while no page has errors. The Form page is not among them: its
    /// save is not implemented in this version (FormOptionsViewModel.SaveChanges throws).
    /// </summary>
    public class OptionsViewModel : DialogViewModelBase<OptionsRequestContext>
    {
        private readonly IOptionsModel _optionsModel;
        private OptionsPageDetails _selectedPage;

        public OptionsViewModel() : this(OptionsModel.GetStaticInstance())
        {
        }

        public OptionsViewModel(IOptionsModel optionsModel)
        {
            _optionsModel = optionsModel;
            Pages = new ObservableCollection<OptionsPageDetails>
            {
                new OptionsPageDetails(OptionsPage.General, m => new GeneralOptionsViewModel(m)),
                new OptionsPageDetails(OptionsPage.Workspace, m => new WorkspaceOptionsViewModel(m)),
                new OptionsPageDetails(OptionsPage.TestInterview, m => new TestInterviewOptionsViewModel(m)),
                new OptionsPageDetails(OptionsPage.ScriptEditor, m => new ScriptEditorOptionsViewModel(m)),
                new OptionsPageDetails(OptionsPage.MyFormats, m => new MyFormatsOptionsViewModel(m, null)),
            };
            foreach (var page in Pages)
                page.ErrorChanged += (s, e) => OkCommand.RaiseCanExecuteChanged();
        }

        public ObservableCollection<OptionsPageDetails> Pages { get; }

        public OptionsPageDetails SelectedPage
        {
            get { return _selectedPage; }
            set { SetProperty(ref _selectedPage, value); }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // Each opening reads the options afresh.
            foreach (var page in Pages)
                page.Model = page.InjectViewModel(_optionsModel);
            SelectedPage = Pages.FirstOrDefault();
        }

        protected override bool CanProceed()
        {
            return Pages.All(p => p.Model == null || p.Model.CanSaveChanges());
        }

        protected override void Proceed()
        {
            // A page not yet checked is checked before any page is saved, so a refusal saves nothing.
            if (!CanProceed())
                return;
            foreach (var page in Pages)
                page.Model?.SaveChanges();
            base.Proceed();
        }
    }
}
