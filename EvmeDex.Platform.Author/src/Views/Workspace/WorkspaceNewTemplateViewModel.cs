/*
 * Sets up the dialog model for making a new template inside the open workspace, building on the
 * shared new-template dialog base. A static table, fixed once per process, decides which template
 * types the dialog offers. The workspace folder is read from and written to the request context
 * rather than stored here. File filters and the default document extension follow the chosen
 * TemplateType. A command refills the list of documents currently open for that type by asking the
 * workspace over IPC.
 */
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public class WorkspaceNewTemplateViewModel : NewTemplateBaseViewModel
    {
        /// <summary>
        /// One accessor is shared by all instances and the static constructor, and it reads from
        /// the developer views' resources, so the keys below must exist in that resource set.
        /// </summary>
        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("EvmeDex.Platform.Views.Developer", "NewTemplateViewResources");

        public WorkspaceNewTemplateViewModel(IDialogService dialogService)
                : base(dialogService)
        {
            // The command only starts the fetch; the list it fills is created here empty, so the
            // view can bind to it before any fetch runs.
            PopulateCurrentDocumentsCommand = new DelegateCommand(PopulateCurrentDocuments);
            CurrentDocuments = new ObservableCollection<string>();
        }

        private static Dictionary<FileType, string> s_allowedFileTypes;
        // the file types that can be selected as a template type

        static WorkspaceNewTemplateViewModel()
        {
            // The two tables differ only in whether the form (PDF) template type is offered; Word,
            // plain text and intake templates are always in the table. The choice is made once,
            // when the type is first used.
            if (!Util.UseHptForms)
            {
                s_allowedFileTypes = new Dictionary<FileType, string>
                {
                    { FileType.MSWordTemplateX, s_resourceAccessor.GetLocalizedString("WordTemplate") },
                    { FileType.PlainTextTemplate, s_resourceAccessor.GetLocalizedString("PlainTextTemplate") },
                    { FileType.IntakeTemplate, s_resourceAccessor.GetLocalizedString("AnswerIntake") },
                };
            }
            else
            {
                s_allowedFileTypes = new Dictionary<FileType, string>
                {
                    { FileType.MSWordTemplateX, s_resourceAccessor.GetLocalizedString("WordTemplate") },
                    { FileType.PlainTextTemplate, s_resourceAccessor.GetLocalizedString("PlainTextTemplate") },
                    { FileType.IntakeTemplate, s_resourceAccessor.GetLocalizedString("AnswerIntake") },
                    { FileType.AutomatorPdfTemplate, s_resourceAccessor.GetLocalizedString("FormTemplate") },
                };
            }
        }

        // The template is made in the open workspace's folder, which the context brings. The view's
        // folder box binds two-way, so the property keeps a setter (a getter-only override is read-only).
        public override string WorkspaceFolder
        {
            // With no context, the getter returns null and the setter does nothing, so an edit
            // made before a context arrives is lost.
            get { return this.Context?.WorkspaceFolderPath; }
            set { if (this.Context != null) this.Context.WorkspaceFolderPath = value; }
        }

        protected override void RaisePropertyChangedEvents()
        {
            // Adds WorkspaceFolder to the notifications the base raises, because its value comes
            // from the context and not from a field that raises its own change event.
            this.RaisePropertyChanged(nameof(WorkspaceFolder));
            base.RaisePropertyChangedEvents();
        }

        /// <summary>
        /// Gets the allowed template types for the current platform.
        /// </summary>
        public override Dictionary<FileType, string> AllowedTemplateTypes
        {
            get { return s_allowedFileTypes; }
        }

        protected override string DocumentFileFilter
        {
            get
            {
                string filterBeginning = string.Empty;

                // IntakeTemplate has no case, so its filter starts with an empty description.
                switch (TemplateType)
                {
                    case FileType.MSWordTemplateX:
                        filterBeginning = s_resourceAccessor.GetLocalizedString("WordDocuments");
                        break;
                    case FileType.PlainTextTemplate:
                        filterBeginning = s_resourceAccessor.GetLocalizedString("PlainTextDocuments");
                        break;
                    case FileType.AutomatorPdfTemplate:
                        filterBeginning = s_resourceAccessor.GetLocalizedString("FormDocuments");
                        break;
                }

                // The result alternates description and pattern, separated by bars. For a Word
                // template it is the localized Word documents text, then "|*.docx|", the localized
                // all-files text, and "|*.*".
                return filterBeginning + "|*" + DefaultDocumentExt + "|" + s_resourceAccessor.GetLocalizedString("AllFiles") + "|*.*";
            }
        }

        private string FileFilter
        {
            get
            {
                string filterBeginning = string.Empty;

                // Unlike the document filter, this one has a description for intake templates too,
                // and its pattern uses TemplateExtension instead of a document extension.
                switch (TemplateType)
                {
                    case FileType.MSWordTemplateX:
                        filterBeginning = s_resourceAccessor.GetLocalizedString("WordTemplates");
                        break;
                    case FileType.PlainTextTemplate:
                        filterBeginning = s_resourceAccessor.GetLocalizedString("PlainTextTemplates");
                        break;
                    case FileType.IntakeTemplate:
                        filterBeginning = s_resourceAccessor.GetLocalizedString("InterviewTemplates");
                        break;
                    case FileType.AutomatorPdfTemplate:
                        filterBeginning = s_resourceAccessor.GetLocalizedString("FormTemplates");
                        break;
                }

                return filterBeginning + "|*" + TemplateExtension + "|" + s_resourceAccessor.GetLocalizedString("AllFiles") + "|*.*";
            }
        }

        private string DefaultDocumentExt
        {
            get
            {
                switch (TemplateType)
                {
                    case FileType.MSWordTemplateX:
                        return ".docx";
                    case FileType.AutomatorPdfTemplate:
                        return ".pdf";
                    case FileType.PlainTextTemplate:
                        return ".txt";
                    // Any other type, intake included, falls back to the template's own extension.
                    default:
                        return TemplateExtension;
                }
            }
        }

        private async void PopulateCurrentDocuments()
        {
            // Only a workspace request context carries the open-documents service; with any other
            // context the command leaves the list unchanged.
            if (Context is WorkspaceNewTemplateRequestContext requestContext)
            {
                try
                {
                    // Cleared before the await, so the list stays empty while the request is
                    // pending, and stays empty if it fails. The editable box clears its text (and so
                    // the chosen name) when its selected item leaves the list: the name is put back.
                    var chosen = ExistingFileName;
                    CurrentDocuments.Clear();
                    ExistingFileName = chosen;
                    // The request is for the currently chosen TemplateType. If the type changes
                    // while it is pending, the list is filled with documents for the type chosen
                    // when the request began.
                    var docs = await requestContext.GetOpenDocumentsService.GetOpenDocumentsAsync(this.TemplateType);
                    CurrentDocuments.AddRange(docs);
                }
                catch (IpcProcessTerminatedException) { }
            }
        }

        // You can't run the interview in EvmeDex Author, so you can't provide the initial content for an
        //  interview template.
        public override bool CanHaveInitialContent
        {
            get { return this.TemplateType != FileType.IntakeTemplate; }
        }
    }
}
