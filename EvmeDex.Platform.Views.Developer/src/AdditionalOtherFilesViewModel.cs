using System;
using System.IO;
using System.Linq;
using System.Windows;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Triggers;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Copies user-chosen files into the template folder and lists them. Files already in that folder
  /// are listed without being copied.
  /// </summary>
  public class AdditionalOtherFilesViewModel : AdditionalFilesViewModel
  {
    private readonly IDialogService _dialogService;

    public AdditionalOtherFilesViewModel(IDialogService dialogService) : base()
    {
      _dialogService = dialogService;
    }

    protected override void AddFiles()
    {
      var fileDialog = new OpenFileDialogRequestContext(DialogTitle)
      {
        AddExtension = false,
        CheckFileExists = true,
        CheckPathExists = true,
        DereferenceLinks = true,
        Filter = Filter,
        FilterIndex = 0,
        InitialDirectory = TemplateDirectory,
        ValidateNames = true,
        Multiselect = true,
        ShowReadOnly = true
      };

      OpenFileDialogRequest.Raise(fileDialog);

      if (fileDialog.DialogResult)
      {
        foreach (string filePath in fileDialog.FileNames)
        {
          //Check to see if user is trying to select a file that already is in the workspace folder
          var sourceDirectoryName = Path.GetDirectoryName(filePath);
          var selectedFileName = Path.GetFileName(filePath);
          // The comparison uses the current culture and ignores case, so the same folder spelled
          // with different casing is treated as local and nothing is copied.
          if (!String.Equals(sourceDirectoryName, TemplateDirectory, StringComparison.CurrentCultureIgnoreCase))
          {
            // Get Actual path in Template Directory
            var localFilePath = Path.Combine(TemplateDirectory, selectedFileName);

            if (File.Exists(localFilePath))
            {
              //Check to see if file is readonly and if so raise fileconflict message
              if (Util.IsFileReadOnly(localFilePath))
              {
                // An existing read-only target is never overwritten; the file is skipped.
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(TemplatePropertiesResources.ReadOnlyFileConflictWarning, selectedFileName))
                {
                  Button = MessageBoxButton.OK,
                  Image = MessageBoxImage.Hand
                });
                continue;
              }

              //Check to see if this is a config file and see if we would violate the rule that a folder cannot contain a template and a config file with the same name
              if ((Path.GetExtension(selectedFileName) == ".config" && File.Exists(Path.Combine(TemplateDirectory, Path.GetFileNameWithoutExtension(selectedFileName))))
                  || File.Exists(Util.GetTemplateConfigFilePath(localFilePath))) //Or otherwise this is a file that have a config file that already exists
              {
                // Raise messaging indicating that...
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(TemplatePropertiesResources.FileConflictsWithTemplateWarning, selectedFileName))
                {
                  Button = MessageBoxButton.OK,
                  Image = MessageBoxImage.Hand
                });

                continue;
              }

              var confirmNotification = new ConfirmationInteractionRequest(TemplatePropertiesResources.FileConflictWarning_Title,
                string.Format(TemplatePropertiesResources.FileConflictWarning, selectedFileName));

              // The callback is empty, so the code relies on the dialog being modal and having set
              // Confirmed by the time ShowNotification returns.
              _dialogService.ShowNotification("ConfirmationView", confirmNotification, r => { });
              if (!confirmNotification.Confirmed)
              {
                continue;
              }
            }

            // A failed copy is logged and the file is left out of Files, so the list only names
            // files present in the folder.
            var copyFileResult = Util.CopyFile(filePath, localFilePath, false);
            if (!copyFileResult)
            {
              Logger.Log.Error(SubSystem.ComponentStudio, "Could not copy {SelectedFileName} file to the workspace folder.", selectedFileName);
              continue;
            }
            // Copied files may keep a read-only flag from their source; clearing it keeps later
            // edits and overwrites possible.
            Util.MakeFileWritable(localFilePath);
          }

          //Add that file to FilesToBeAdded Collection if it's not already added
          if (!Files.Any(s => s.Equals(selectedFileName, StringComparison.OrdinalIgnoreCase)))
            Files.Add(selectedFileName);
        }
      }

    }
  }
}
