/*
 * Holds an image file name for image and link dialog elements, checks it, and lets the user browse
 * for an image that is copied into the workspace file's folder. The constructor and
 * InitializeAsync both reject any component that is not an ImageDialogElement or
 * LinkDialogElement. A ValidationHelper holds one rule on ImageFilePath, and its ResultChanged
 * event feeds InvalidImageFilePathError, which also raises HasInvalidImageFilePath. A change to
 * the component's ImageFile property, a completed browse and a cancelled browse all run validation
 * again. Subclasses supply the storage behind ImageFilePath and may override the rule.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Triggers;
using MvvmValidation;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public abstract class BaseImageDialogElementViewModel : BaseComponentViewModel
    {
        public BaseImageDialogElementViewModel(Component component, IDialogService dialogService,
            Services.IMergeTextService mergeTextService, Services.IAdvancedMergeFieldService advancedMergeFieldService,
            Services.IComponentManagementService componentManagementService, IEventAggregator eventAggregator, 
            IComponentRepositoryContext context,
            IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService,
            ISchedulerProvider schedulerProvider,
            bool isModal)
            : base(component, dialogService, mergeTextService, advancedMergeFieldService,
                  componentManagementService, eventAggregator, context, componentTranslationService,
                  testBrowserService, schedulerProvider, isModal)
        {
            // The same type check is repeated in InitializeAsync because a component is passed in
            // again there.
            if (!(component is ImageDialogElement || component is LinkDialogElement))
                throw new ArgumentOutOfRangeException(nameof(component));

            OpenFileDialogRequest = new OpenFileDialogRequest();

            BrowseImageFileCommand = new DelegateCommand(BrowseImageFile);

            ImageFileValidator = new ValidationHelper();
            // The rule is keyed on ImageFilePath, so Validate(() => this.ImageFilePath) elsewhere
            // runs just this rule, while ValidateAll also includes it.
            ImageFileValidator.AddRule(() => this.ImageFilePath, () => this.ValidateImageFilePath());
            // Subscribing here means every result change, including the first validation run by
            // InitializeAsync, updates InvalidImageFilePathError.
            ImageFileValidator.ResultChanged += Validator_ResultChanged;
        }

        public override async Task InitializeAsync(Component component)
        {
            if (!(component is ImageDialogElement || component is LinkDialogElement))
                throw new ArgumentOutOfRangeException(nameof(component));

            // Validation starts only after the base initialization has completed for this
            // component.
            await base.InitializeAsync(component);

            // kick off validation of image file path
            ImageFileValidator.Validate(() => this.ImageFilePath);
        }

        protected override string GetVMPropertyFromComponentProperty(string propertyName)
        {
            // Maps the component's "ImageFile" property to this view model's ImageFilePath so
            // base-class lookups reach the right binding; other names use the base mapping.
            if (propertyName == "ImageFile")
            {
                return nameof(ImageFilePath);
            }
            else
            {
                return base.GetVMPropertyFromComponentProperty(propertyName);
            }
        }

        #region Properties

        /// <summary>
        /// Any non-blank error text counts as an error; the empty string set for a valid result
        /// does not.
        /// </summary>
        public bool HasInvalidImageFilePath { get { return !string.IsNullOrWhiteSpace(InvalidImageFilePathError); } }

        public abstract string ImageFilePath { get; set; }

        // backing variable for error property
        private string _invalidImageFilePathError;

        /// <summary>
        /// If the image file path does not exist in the workspace, this property will describe the issue.
        /// </summary>
        public string InvalidImageFilePathError
        {
            get { return _invalidImageFilePathError; }
            set
            {
                // Both properties are raised because HasInvalidImageFilePath has no setter and
                // depends only on this value.
                if (_invalidImageFilePathError != value)
                {
                    _invalidImageFilePathError = value;
                    RaisePropertyChanged(nameof(InvalidImageFilePathError));
                    RaisePropertyChanged(nameof(HasInvalidImageFilePath));
                }
            }
        }

        // contains the file dialog parameters we would like to cache
        private static List<string> s_itemFileFilters = new List<string>
        {
            "JPEG (*.jpg, .jpeg)|*.jpg;*.jpeg",
            "PNG (*.png)|*.png",
            "GIF (*.gif)|*.gif",
            "All Image Files (*.jpg, *.jpeg, *.png, *.gif)|*.jpg;*.jpeg;*.png;*.gif"
        };

        protected ValidationHelper ImageFileValidator { get; private set; }

        /// <summary>
        /// Opens a file dialog to select an image file.
        /// </summary>
        public DelegateCommand BrowseImageFileCommand { get; private set; }

        /// <summary>
        /// Indicates that processing should commence to select an image for an image component.
        /// </summary>
        public OpenFileDialogRequest OpenFileDialogRequest { get; private set; }

        #endregion

        //update the image file path by copying the selected file into the same directory as the workspace
        private void BrowseImageFile()
        {
            // This folder is the dialog's start folder and the copy destination, and
            // ValidateImageFilePath looks up the file name in the same folder.
            string currentDocDir = Path.GetDirectoryName(Context.FilePath);
            // FilterIndex is one-based, so Count (4) selects the last filter, "All Image Files".
            OpenFileDialogRequestContext context = new OpenFileDialogRequestContext(s_resourceAccessor.GetLocalizedString("Browse"))
            {
                AddExtension = true,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true,
                Filter = string.Join("|", s_itemFileFilters),
                FilterIndex = s_itemFileFilters.Count,
                InitialDirectory = currentDocDir,
                ValidateNames = true,
                Multiselect = true,
                ShowReadOnly = false
            };
            // DialogResult and FileName are read from the context as soon as Raise returns, so
            // whatever handles the request must fill them in before then.
            OpenFileDialogRequest.Raise(context, null);
            if (context.DialogResult)
            {
                string selectedItemFilePath = context.FileName;
                string selectedItemDir = Path.GetDirectoryName(selectedItemFilePath);
                string selectedItemFileName = Path.GetFileName(selectedItemFilePath);

                // Only the file name is kept, so choosing logo.png from any other folder targets
                // logo.png beside the workspace file.
                string destPath = Path.Combine(currentDocDir, selectedItemFileName);

                // The comparison ignores case; a file already in the workspace folder is used
                // where it is, with no copy and no conflict prompt.
                if (string.Compare(selectedItemDir, currentDocDir, true) != 0)
                {
                    bool overwrite = true;
                    if (File.Exists(destPath))
                    {
                        // overwrite becomes false only when the destination exists and is
                        // read-only, and the prompt then uses the read-only message instead.
                        overwrite = !Util.IsFileReadOnly(destPath);

                        ConfirmationInteractionRequest request =
                            new ConfirmationInteractionRequest(s_resourceAccessor.GetLocalizedString("FileConflict_Title"),
                                                                string.Format(overwrite ? s_resourceAccessor.GetLocalizedString("FileConflict") :
                                                                                            s_resourceAccessor.GetLocalizedString("FileConflict_ReadOnly"),
                                                                                              selectedItemFileName));
                        // The callback is empty, so the code reads request.Confirmed right after
                        // ShowDialog returns.
                        _dialogService.ShowDialog("ConfirmationView", new DialogParametersDictionary(request), r => { });
                        // Declining leaves ImageFilePath as it was and skips revalidation.
                        if (!request.Confirmed)
                            return;
                    }
                    // If the existing file is read-only and the user confirms, nothing is copied;
                    // that existing file's name is still assigned below.
                    if (overwrite)
                    {
                        // The user has agreed to replace an existing file; if the copy fails, it
                        // is logged and ImageFilePath stays unchanged.
                        if (!Util.CopyFile(selectedItemFilePath, destPath, false))
                        {
                            Logger.Log.Error(SubSystem.ComponentStudio, "Could not copy image file to the workspace folder.");
                            return;
                        }
                        // After this the copy is not read-only, so a later browse of a file with
                        // the same name takes the overwrite prompt instead of the read-only one.
                        Util.MakeFileWritable(destPath);
                    }
                }
                // Assigning an equal name may raise no change, so that case validates explicitly,
                // since the file on disk may just have been replaced.
                if (ImageFilePath != selectedItemFileName)
                    ImageFilePath = selectedItemFileName;
                else
                    ImageFileValidator.ValidateAll();
            }
            else
            {
                // A cancelled dialog still revalidates, which picks up the file having been added
                // to or removed from the folder since the last check.
                ImageFileValidator.ValidateAll();
            }
        }

        private void Validator_ResultChanged(object sender, ValidationResultChangedEventArgs e)
        {
            // Only the first error's text is shown; a valid result sets the empty string.
            InvalidImageFilePathError = ImageFileValidator.GetResult().IsValid ? string.Empty :
                                                                                ImageFileValidator.GetResult().ErrorList[0].ErrorText;
        }

        #region ValidationRule-specific methods

        /// <summary>
        /// Validation rule that returns either Valid() or Invalid(errorMessage).
        /// </summary>
        protected virtual RuleResult ValidateImageFilePath()
        {
            // A blank path passes this rule.
            if (!string.IsNullOrWhiteSpace(ImageFilePath))
            {
                // Only a bare file name is accepted: a name with a folder part, such as
                // images\a.png, or a rooted path fails before the existence check.
                try
                {
                    // throws ArgumentException if ImageFilePath is invalid.
                    if (!(string.IsNullOrWhiteSpace(Path.GetDirectoryName(ImageFilePath))) ||
                        Path.IsPathRooted(ImageFilePath))
                        return RuleResult.Invalid(s_resourceAccessor.GetLocalizedString("ImageError_ContainsPath"));
                    // Existence is checked in the workspace file's folder, the same place
                    // BrowseImageFile copies files to.
                    string docDir = Path.GetDirectoryName(Context.FilePath);
                    string fileName = Path.GetFileName(ImageFilePath);
                    if (!File.Exists(Path.Combine(docDir, fileName)))
                        return RuleResult.Invalid(s_resourceAccessor.GetLocalizedString("ImageError_Missing"));
                }
                catch (Exception e)
                {
                    // The exception's own message becomes the error text shown in the view.
                    return RuleResult.Invalid(e.Message);
                }
            }
            return RuleResult.Valid();
        }
        #endregion

        /// <summary>
        /// Overridden to favor the formatting tab for the ImageFile property
        /// </summary>
        public override FocusedProperty SetFocusedProperty(String propertyName, object focusData, ExpanderTag tag)
        {
            if (propertyName == "ImageFile")
            {
                tag = ExpanderTag.DisplayTab;
            }
            return base.SetFocusedProperty(propertyName, focusData, tag);
        }

        protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // images and links
            if (e.PropertyName == nameof(ImageDialogElement.ImageFile))
            {
                // The component holds the stored name, so a change there is validated and
                // re-raised as ImageFilePath for bindings before the base handler runs, which it
                // does for every property.
                ImageFileValidator.Validate(() => this.ImageFilePath);
                RaisePropertyChanged(nameof(ImageFilePath));
            }

            base.component_PropertyChanged(sender, e);
        }
    }
}
