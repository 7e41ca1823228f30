/*
 * Plugs Subversion into the host through SharpSvn and is exported as an ISourceModule. The
 * constructor prepares the logger and registers a resolver that loads SharpSvn from an x64 folder
 * beside this assembly. GetSourceControlRepository and IsUnderSourceControl both rely on
 * CheckForExistingRepository, which asks SvnClient for the working copy's remote URL.
 * AddToSourceControl and RetrieveFromSourceControl first show a modal dialog through the invoker.
 * They then use a SubversionCommandSession to create or check out a workspace and wrap the result
 * in a SubversionRepository.
 */
using EvmeDex.Platform.SourceControl.SubversionPlugin.Resources;
using SharpSvn;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Windows.Interop;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    #region Module Construction, Identification and Factory Methods
    /// <summary>
    /// The metadata values come from the two constants below, so the host sees the same identifier
    /// and specifier that the logger is initialized with.
    /// </summary>
    [Export(typeof(ISourceModule))]
    [ExportMetadata("Identifier", SubversionSourceControl.SubversionIdentifier)]
    [ExportMetadata("Specifier", SubversionSourceControl.SubversionSpecifier)]
    public class SubversionSourceControl : ISourceModule, ICheckoutModel
    {
        #region Constants
        /// <summary>
        /// Identifies the plugin module with a short, constant string.
        /// </summary>
        public const string SubversionIdentifier = "Subversion";

        /// <summary>
        /// Identifies the plugin (with options or version) with a short, constant string.
        /// </summary>
        public const string SubversionSpecifier = "1.9";
        #endregion

        #region Data
        private LoggerHelper _logger;
        #endregion

        #region Construction and Identification
        /// <summary>
        /// Construction.
        /// </summary>
        /// <param name="logger">The logger, which should be here for you already.</param>
        [ImportingConstructor]
        public SubversionSourceControl([Import(AllowDefault = true)]ILogger logger)
        {
            // The import allows a default, so logger may be null; it is initialized only when
            // present but is passed to LoggerHelper either way.
            if (logger != null)
            {
                logger.Initialize(SubversionSourceControl.SubversionIdentifier, SubversionSourceControl.SubversionSpecifier);
            }
            _logger = new LoggerHelper(logger);

            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string assemblyPath = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            if (!string.IsNullOrEmpty(assemblyPath))
            {
                // The runtime raises this event only after normal resolution fails; any assembly
                // name beginning with SharpSvn is answered with the same x64\SharpSvn.dll file.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, arg) =>
                {
                    if (arg.Name.StartsWith("SharpSvn", StringComparison.OrdinalIgnoreCase))
                    {
                        string filePath = Path.Combine(assemblyPath, "x64", "SharpSvn.dll");
                        try
                        {
                            return Assembly.LoadFile(filePath);
                        }
                        catch (Exception ex)
                        {
                            // A load failure is logged and the handler falls through to null,
                            // leaving the runtime to report the unresolved assembly.
                            _logger.LogException(ex);
                        }
                    }
                    return null;
                };
            }
            _logger.LogDebug("Module loaded");
        }
        #endregion

        #region ISourceModule Members

        /// <summary>
        /// Returns null when the folder is not a working copy, so callers can test the result
        /// instead of catching an error.
        /// </summary>
        public ISourceRepository GetSourceControlRepository(string directoryPath)
        {
            Uri remotePath = CheckForExistingRepository(directoryPath);
            if (remotePath == null)
            {
                return null;
            }
            _logger.LogInfo("Opening repository " + directoryPath);
            return new SubversionRepository(_logger, directoryPath, remotePath);
        }

        public ISourceRepository AddToSourceControl(IDialogInvoker dialogInvoker, string localWorkspacePath)
        {
            bool? result = null;
            // The view model receives this module as its ICheckoutModel.
            InitialCheckoutViewModel checkoutVM = new InitialCheckoutViewModel(this, localWorkspacePath);

            // The delegate sets result, which is read straight after this call; ShowDialog is
            // modal and returns true only when the user confirms.
            dialogInvoker.ExecuteOnUIThread(delegate(IntPtr dialogOwner)
            {
                var checkoutView = new InitialCheckoutDialog { DataContext = checkoutVM };
                var parentHandle = new WindowInteropHelper(checkoutView);
                parentHandle.Owner = dialogOwner;
                result = checkoutView.ShowDialog(); 
            });

            // A null or false result means the dialog was cancelled, and the method returns null.
            if (result == true)
            {
                if (string.IsNullOrWhiteSpace(localWorkspacePath) || string.IsNullOrWhiteSpace(checkoutVM.RepositoryURI))
                {
                    return null;
                }

                Uri remotePath = new Uri(checkoutVM.RepositoryURI, UriKind.Absolute);
                // Trailing separators are trimmed so GetFileName yields the folder name rather
                // than an empty string, e.g. C:\work\proj\ becomes C:\work\proj, giving proj.
                localWorkspacePath = localWorkspacePath.TrimEnd(new char[] { '/', '\\' });
                var folderTrail = System.IO.Path.GetFileName(localWorkspacePath);
                _logger.LogInfo("Creating repository " + checkoutVM.RepositoryURI + " for " + localWorkspacePath);
                var session = new SubversionCommandSession(_logger, dialogInvoker);
                // A blank URI from CreateNewWorkspace signals failure, and no repository is
                // returned.
                var newURI = session.CreateNewWorkspace(checkoutVM.RepositoryURI, localWorkspacePath, folderTrail);
                if (string.IsNullOrWhiteSpace(newURI))
                {
                    return null;
                }

                var repo = new SubversionRepository(_logger, localWorkspacePath, new Uri(newURI));
                // Once the workspace is created, everything in the local folder is committed to
                // the new remote location; the commit result is not checked.
                repo.ExecuteCommitAll(dialogInvoker);
                return repo;
            }
            return null;
        }

        public ISourceRepository RetrieveFromSourceControl(IDialogInvoker dialogInvoker, 
            ValidateLocalPathCallback validationCallback,
            string initialLocalFolderPath)
        {
            bool? result = null;
            CheckoutExistingViewModel checkoutVM = new CheckoutExistingViewModel(validationCallback, initialLocalFolderPath);

            dialogInvoker.ExecuteOnUIThread(delegate(IntPtr dialogOwner)
            {
                var checkoutView = new CheckoutExistingDialog { DataContext = checkoutVM };
                var parentHandle = new WindowInteropHelper(checkoutView);
                parentHandle.Owner = dialogOwner;
                result = checkoutView.ShowDialog();
            });
            
            if (result == true)
            {
                // The Uri constructor throws if the entered text is not an absolute URI.
                Uri remotePath = new Uri(checkoutVM.RepositoryURI, UriKind.Absolute);
                var session = new SubversionCommandSession(_logger, dialogInvoker);
                if (!session.IsValidWorkspace(checkoutVM.RepositoryURI))
                {
                    return null;
                }

                // Create the new workspace folder inside of the specified path. The name is based on the last part of the VisualSVN URL
                var insideFolderTrail = System.IO.Path.GetFileName(Uri.UnescapeDataString(remotePath.AbsolutePath).TrimEnd(new char[] { '/', '\\' }));
                var localWorkspacePath = System.IO.Path.Combine(checkoutVM.LocalPath, insideFolderTrail);
                // An existing folder is never checked out into; the method returns null instead.
                if (Directory.Exists(localWorkspacePath))
                {
                    return null;
                }
                Directory.CreateDirectory(localWorkspacePath);

                _logger.LogInfo("Checking out repository " + checkoutVM.RepositoryURI + " at " + localWorkspacePath);
                // If the checkout fails, the folder created above stays in place and null is
                // returned.
                if (session.ExecuteSubversionCheckout(checkoutVM.RepositoryURI, localWorkspacePath))
                {
                    return new SubversionRepository(_logger, localWorkspacePath, new Uri(checkoutVM.RepositoryURI));
                }
            }
            return null;
        }

        public bool IsUnderSourceControl(string directoryPath)
        {
            return CheckForExistingRepository(directoryPath) != null;
        }
        #endregion

        #region Repository Lookup
        /// <summary>
        /// Returns the URI of the remote repository, or null if no working copy exists at the local path.
        /// </summary>
        public Uri CheckForExistingRepository(string localPath)
        {
            // A blank path returns null without creating an SvnClient.
            if (string.IsNullOrWhiteSpace(localPath))
                return null;
            // The client is disposed as soon as the lookup returns.
            using (SvnClient client = new SvnClient())
            {
                return client.GetUriFromWorkingCopy(localPath);
            }
        }
        #endregion
    }
    #endregion
}
