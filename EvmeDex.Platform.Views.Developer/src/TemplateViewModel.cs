using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.IO;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// View model for a template.
    /// </summary>
    public abstract class TemplateViewModel : BindableBase
    {
        /// <summary>
        /// Used to indent a section template by the file depedency level.
        /// </summary>
        private const int IndentPixelsPerLevel = 10;

        private string _title;
        private string _description;
        private TemplateStatus _templateStatus;
        private FileDependencyType _fileDependencyType;

        /// <summary>
        /// filePath must be non-null and non-empty, eventAggregator must be non-null, and level
        /// must be zero or more. Otherwise the constructor throws.
        /// </summary>
        protected TemplateViewModel(string filePath, string title, string description, TemplateStatus templateStatus, FileDependencyType fileDependencyType, IEventAggregator eventAggregator, int level = 0)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            if (String.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("A non-empty file path is required.", nameof(filePath));
            }
            if (eventAggregator == null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }
            if (level < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(level));
            }

            // For example, level 3 gives an indentation of 30 pixels.
            Indentation = level * TemplateViewModel.IndentPixelsPerLevel;
            FilePath = filePath;
            TemplateType = Util.GetTemplateType(filePath);
            // A blank title falls back to the file name without its extension, so
            // "C:\t\Letter.docx" gives "Letter".
            _title = String.IsNullOrWhiteSpace(title) ? Path.GetFileNameWithoutExtension(filePath) : title;
            // Description is never null after construction.
            _description = String.IsNullOrWhiteSpace(description) ? String.Empty : description;
            _templateStatus = templateStatus;
            _fileDependencyType = fileDependencyType;
            EventAggregator = eventAggregator;
            // The command can always execute. Subclasses supply the behaviour by overriding
            // TemplateSelected.
            TemplateSelectedCommand = new DelegateCommand(TemplateSelected);
        }

        /// <summary>
        /// A called to select a template.
        /// </summary>
        public DelegateCommand TemplateSelectedCommand { get; }

        /// <summary>
        /// A command called when an item within a template is selected.
        /// </summary>
        protected virtual void TemplateSelected() { }

        /// <summary>
        /// Gets the number of pixels a section template within a tree should be indented.
        /// </summary>
        public double Indentation { get; }

        /// <summary>
        /// Gets the full file path of the template.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Gets the file name of the template.
        /// </summary>
        public string FileName => Path.GetFileName(FilePath);

        /// <summary>
        /// Gets the template type.
        /// </summary>
        public FileType TemplateType { get; }

        /// <summary>
        /// Gets or sets the title of the template.
        /// </summary>
        public string Title
        {
            get { return _title; }
            protected set
            {
                // Setting a blank title restores the file-name fallback. PropertyChanged is raised
                // only when the stored title actually changes.
                if (_title != value)
                {
                    if (String.IsNullOrWhiteSpace(value))
                    {
                        if (_title != Path.GetFileNameWithoutExtension(FileName))
                        {
                            _title = Path.GetFileNameWithoutExtension(FileName);
                            RaisePropertyChanged(nameof(Title));
                        }
                    }
                    else
                    {
                        _title = value;
                        RaisePropertyChanged(nameof(Title));
                    }                    
                }
            }
        }

        /// <summary>
        /// Gets or sets the description of the template.
        /// </summary>
        public string Description
        {
            get { return _description; }
            protected set
            {
                // Unlike Title, a null or blank description is stored exactly as given.
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Gets or sets the status of the template, such as invalid file or missing component.
        /// </summary>
        public TemplateStatus TemplateStatus
        {
            get { return _templateStatus; }
            protected set
            {
                if (_templateStatus != value)
                {
                    _templateStatus = value;
                    RaisePropertyChanged(nameof(TemplateStatus));
                }
            }
        }

        /// <summary>
        /// Gets or sets the file dependency type, such as dependent or auxiliary.
        /// </summary>
        public FileDependencyType FileDependencyType
        {
            get { return _fileDependencyType; }
            protected set
            {
                if (_fileDependencyType != value)
                {
                    _fileDependencyType = value;
                    RaisePropertyChanged(nameof(FileDependencyType));
                }
            }
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        /// <returns>String that represents the current Object.</returns>
        public override string ToString()
        {
            return "Filename: " + FileName;
        }

        /// <summary>
        /// Gets the EventAggregator used by this TemplateViewModel
        /// </summary>
        protected IEventAggregator EventAggregator { get; }
    }
}
