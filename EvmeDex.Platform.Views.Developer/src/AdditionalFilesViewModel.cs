/*
 * Backs a view's editable list of extra file paths. Subclasses implement AddFiles to fill Files,
 * and this base removes entries. It keeps both commands' enabled state in step with Files,
 * SelectedFile and TemplateDirectory. OpenFileDialogRequest and MessageBoxRequest are created once
 * here, so the view and subclasses can raise dialogs through them.
 */
using Prism.Commands;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using EvmeDex.Platform.Views.Triggers;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Base for a list of extra template files; subclasses supply AddFiles, and both commands stay
    /// disabled until Files is assigned and while IsReadWrite is false; Remove also until a file is selected.
    /// </summary>
    public abstract class AdditionalFilesViewModel : BindableBase
    {
        public AdditionalFilesViewModel()
        {
            OpenFileDialogRequest = new OpenFileDialogRequest();
            MessageBoxRequest = new MessageBoxRequest();

            // Both commands must exist before any setter runs, because the Files, SelectedFile and
            // TemplateDirectory setters call RaiseCanExecuteChanged on them.
            AddFileCommand = new DelegateCommand(AddFiles, CanAddFile);
            RemoveFileCommand = new DelegateCommand<string>(RemoveFile, CanRemoveFile);
        }

        public DelegateCommand AddFileCommand { get; }
        public DelegateCommand<string> RemoveFileCommand { get; }

        public OpenFileDialogRequest OpenFileDialogRequest { get; }
        public MessageBoxRequest MessageBoxRequest { get; }

        private ObservableCollection<string> _files;

        public ObservableCollection<string> Files
        {
            get => _files;
            set
            {
                _files = value;
                RaisePropertyChanged(nameof(Files));
                // Both predicates test Files for null, so replacing the collection re-queries both
                // commands.
                AddFileCommand.RaiseCanExecuteChanged();
                RemoveFileCommand.RaiseCanExecuteChanged();
            }
        }

        public string Label { get; set; }
        public string DialogTitle { get; set; }
        public string Filter { get; set; }
        private string _selectedFile;

        public string SelectedFile
        {
            get => _selectedFile;
            set
            {
                _selectedFile = value;
                // Only the remove command is re-queried, because CanRemoveFile falls back to
                // SelectedFile when it is called without a parameter.
                RemoveFileCommand.RaiseCanExecuteChanged();
            }
        }

        private string _templateDirectory;

        public string TemplateDirectory
        {
            get => _templateDirectory;
            set
            {
                if(_templateDirectory == value) return;
                _templateDirectory = value;
                AddFileCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsReadWrite { get; set; } = true;
        
        protected abstract void AddFiles();

        private bool CanAddFile()
        {
            return Files != null && IsReadWrite;
        }

        private bool CanRemoveFile(string fileName)
        {
            // A command parameter takes precedence and a null parameter falls back to the
            // selection. For example, a null parameter with SelectedFile "a.txt" enables removal
            // of "a.txt", while both null disables it.
            return Files != null && IsReadWrite && (fileName ?? SelectedFile) != null;
        }

        private void RemoveFile(string fileName)
        {
            // If a path appears twice, only the first matching entry is removed; a path not in the
            // list leaves Files unchanged.
            Files.Remove( fileName ?? SelectedFile );
        }
    }
}
