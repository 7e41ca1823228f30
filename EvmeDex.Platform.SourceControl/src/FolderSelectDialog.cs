/*
 * Turns the WinForms OpenFileDialog into a folder picker. ShowDialog reaches FileDialog's
 * non-public Vista dialog members by name through Reflector and adds the pick-folders option to
 * the native dialog. It then shows the dialog against an optional owner handle. An events object
 * built around _dialog is advised for the duration, so the FileOk handler can run ValidateFolder
 * and keep the dialog open when it reports an error.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using EvmeDex.Platform.SourceControl.Resources;


namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    public class FolderSelectDialog
    {
        private static readonly string s_filter = @"Folders|" + "\n";

        /// <summary>
        /// Keeps the settings, and its FileName carries the selection out as FolderName.
        /// </summary>
        private OpenFileDialog _dialog;

        public FolderSelectDialog()
        {
            _dialog = new OpenFileDialog()
            {
                Filter = s_filter,
                AddExtension = false,
                CheckFileExists = false,
                DereferenceLinks = true,
                Multiselect = false
            };

            _dialog.FileOk += Dialog_FileOk;
        }

        /// <summary>
        /// ValidateFolder returns an error message: null or empty accepts the folder, anything else
        /// is shown and the cancel keeps the dialog open for another choice.
        /// </summary>
        private void Dialog_FileOk(object sender, CancelEventArgs e)
        {
            if (this.ValidateFolder != null)
            {
                var errorMsg = this.ValidateFolder(_dialog.FileName);
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    System.Windows.MessageBox.Show(errorMsg, SourceControlResources.SubversionPlugin);
                    e.Cancel = true;
                }
            }
        }

        public Func<string, string> ValidateFolder { get; set; }

        public string InitialDirectory
        {
            get
            {
                return _dialog.InitialDirectory;
            }
            set
            {
                // Null or empty falls back to the process's current directory.
                _dialog.InitialDirectory = (value == null || value.Length == 0) ? Environment.CurrentDirectory : value;
            }
        }

        public string Title
        {
            get { return _dialog.Title; }
            set { _dialog.Title = value; }
        }

        public string FolderName
        {
            get { return _dialog.FileName; }
        }

        public bool ShowDialog()
        {
            // IntPtr.Zero means the dialog has no owner window.
            return ShowDialog(IntPtr.Zero);
        }

        public bool ShowDialog(Window owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");

            var window = new WindowInteropHelper(owner);
            return ShowDialog(window.Handle);
        }

        public bool ShowDialog(IntPtr hWndOwner)
        {
            uint adviseCookie = 0;
            bool result = false;
            Type fileDialogType = typeof(FileDialog);
            Reflector reflector = new Reflector(fileDialogType.Namespace);
            Type iFileDialogType = reflector.GetType("FileDialogNative.IFileDialog");
            // The native dialog is created and prepared through _dialog's own internal methods;
            // its options are then read and FOS_PICKFOLDERS is OR-ed in so it selects folders
            // rather than files.
            object dialog = reflector.Call(_dialog, "CreateVistaDialog", new object[0]);
            reflector.Call(_dialog, "OnBeforeVistaDialog", new object[]
            {
                dialog
            });
            uint options = (uint)reflector.CallAs(fileDialogType, _dialog, "GetOptions", new object[0]);
            options |= (uint)reflector.GetEnum("FileDialogNative.FOS", "FOS_PICKFOLDERS");
            reflector.CallAs(iFileDialogType, dialog, "SetOptions", new object[]
            {
                options
            });
            object dialogEvents = reflector.New("FileDialog.VistaDialogEvents", new object[]
            {
                _dialog
            });
            // Advise returns the cookie through an out parameter, which reflection writes back
            // into this array, so the cookie is read from slot 1 afterwards.
            object[] adviseArguments = new object[]
            {
                dialogEvents,
                adviseCookie
            };
            reflector.CallAs2(iFileDialogType, dialog, "Advise", adviseArguments);
            adviseCookie = (uint)adviseArguments[1];
            try
            {
                int hresult = (int)reflector.CallAs(iFileDialogType, dialog, "Show", new object[]
                {
                    hWndOwner
                });
                // An HRESULT of 0 (S_OK) means the user confirmed; a cancel yields a failure code.
                result = (hresult == 0);
            }
            finally
            {
                // Unadvise runs even if Show throws, and KeepAlive keeps the events object from
                // being collected before then.
                reflector.CallAs(iFileDialogType, dialog, "Unadvise", new object[]
                {
                    adviseCookie
                });
                GC.KeepAlive(dialogEvents);
            }
            return result;
        }
    }
}
