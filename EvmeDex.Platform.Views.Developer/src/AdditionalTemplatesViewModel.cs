using System;
using System.IO;
using System.Linq;
using System.Windows;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Triggers;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Lists templates that already sit in the template folder. Nothing is copied, and each template
  /// must have a config file beside it.
  /// </summary>
  public class AdditionalTemplatesViewModel : AdditionalFilesViewModel
  {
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

      if (fileDialog.DialogResult && fileDialog.FileNames.Length > 0)
      {
        //Check to see if user is trying to select a file that already if in the WD
        var sourceDirectoryName = Path.GetDirectoryName(fileDialog.FileNames[0]);
        // Only the first file's folder is checked; this is an exact, case-sensitive string
        // comparison, and a mismatch rejects the whole selection.
        if (sourceDirectoryName != TemplateDirectory)
        {
          //if not already in the workspace folder raise messaging indicating that...
          MessageBoxRequest.Raise(new MessageBoxRequestContext(TemplatePropertiesResources.ImportTemplateFirstWarning)
          {
            Button = MessageBoxButton.OK,
            Image = MessageBoxImage.Hand
          });
          return;
        }

        foreach (string filePath in fileDialog.FileNames)
        {
          string selectedFileName = Path.GetFileName(filePath);

          //Check to see if the template have a valid .config file. Otherwise not all resources will be deployed correctly
          if (File.Exists(Util.GetTemplateConfigFilePath(filePath)))
          {
            //Add that file to FilesToBeAdded Collection if it's not already added
            if (!Files.Any(s => s.Equals(selectedFileName, StringComparison.OrdinalIgnoreCase)))
            {
              // The duplicate check ignores case, so "A.dot" and "a.dot" give one entry.
              Files.Add(selectedFileName);
            }
          }
          else
          {
            //if not raise messaging indicating that...
            MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(TemplatePropertiesResources.InvalidTemplateWarning, selectedFileName))
            {
              Button = MessageBoxButton.OK,
              Image = MessageBoxImage.Hand
            });
          }
        }
      }
    }
  }
}
