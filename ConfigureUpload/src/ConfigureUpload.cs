/*
 * Takes one config-file path as its only argument. It checks that the file exists and that at
 * least one of two products can be found through the machine's uninstall registry entries, then
 * imports the config into each product found. For the developer product it reads and validates the
 * file line by line, writes the values under a per-site key in the current user's registry, and
 * shows a success message. For the author product it launches that product's executable with the
 * file path as a switch. Install paths are looked up lazily and cached in static fields, and every
 * exception raised in Main ends up as a single message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Common;
using ConfigureUpload.Resources;

namespace ConfigureUpload
{
    class ConfigureUpload
    {
        const string msgBoxTitle = "EvmeDex Hub Upload";

        const string EvmeDexDeveloper = "EvmeDex Developer";
        const string EvmeDexDeveloperExe = "evmedex6.exe";
        const string EvmeDexAuthor = "EvmeDex Author";
        const string EvmeDexAuthorExe = "Author.exe";

        const string UninstallRegistryPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        const string UploadLocationsRegistryPath = "Software\\EvmeDex\\EvmeDex\\HubUploadLocations";

        /// <summary>
        /// These cache the path lookups. Null means not found, so for a product that is not
        /// installed the registry search is repeated on every property read.
        /// </summary>
        private static string _evmedexDeveloperPath;
        private static string _evmedexAuthorPath;

        static void Main(string[] args)
        {
            try
            {
                // Exactly one argument is accepted, and it is taken as the path to the config
                // file.
                if (!args.Any())
                    throw new Exception(ErrorMessages.NoArgumentError);

                if (args.Count() > 1)
                    throw new Exception(ErrorMessages.TooManyArgumentsError);

                var configFileName = args[0];

                if (!File.Exists(configFileName))
                    throw new FileNotFoundException(string.Format(ErrorMessages.FileNotFoundError, configFileName));

                if (EvmeDexDeveloperPath == null && EvmeDexAuthorPath == null)
                    throw new Exception(ErrorMessages.EvmeDexNotFound);

                // When both products are present the developer import runs first. If it throws,
                // control jumps to the catch and the author import is skipped.
                if (EvmeDexDeveloperPath != null)
                    DoDeveloperImport(configFileName);

                if (EvmeDexAuthorPath != null)
                    DoAuthorImport(configFileName);
            }
            catch (Exception e)
            {
                // Failures end here, with the exception's message shown beneath a fixed heading.
                // Nothing is rethrown, so the process exits without an error.
                MessageBox.Show(ErrorMessages.ErrorMessageBox + Environment.NewLine + e.Message, msgBoxTitle);
            }
        }

        /// <summary>
        /// The file is positional: display name, session URL, upload URL, redirect URL, a security
        /// flag, and, only when the flag is true, a user service URL and a client id. An empty
        /// line, or the end of the file (a null read), throws before the registry is touched.
        /// </summary>
        private static void DoDeveloperImport(string configFileName)
        {
            using (var fileReader = new StreamReader(configFileName))
            {
                var displayName = fileReader.ReadLine();
                if (string.IsNullOrEmpty(displayName))
                    throw new Exception(ErrorMessages.DisplayNameError);

                var sessionUrl = fileReader.ReadLine();
                if (string.IsNullOrEmpty(sessionUrl))
                    throw new Exception(ErrorMessages.SessionUrlError);
                if (!sessionUrl.IsValidUrl())
                    throw new Exception(ErrorMessages.InvalidSessionUrl + " " + GenericMessages.ValidURLPlease);

                var uploadUrl = fileReader.ReadLine();
                if (string.IsNullOrEmpty(uploadUrl))
                    throw new Exception(ErrorMessages.UploadUrlError);
                if (!uploadUrl.IsValidUrl())
                    throw new Exception(ErrorMessages.InvalidUploadUrl + " " + GenericMessages.ValidURLPlease);

                var redirectUrl = fileReader.ReadLine();
                if (string.IsNullOrEmpty(redirectUrl))
                    throw new Exception(ErrorMessages.UIUrlError);
                if (!redirectUrl.IsValidUrl())
                    throw new Exception(ErrorMessages.InvalidRedirectUrl + " " + GenericMessages.ValidURLPlease);

                // TryParse accepts "true" or "false" in any letter case. Any other text, an empty
                // line or the end of the file leaves the flag false, and the two security lines
                // are then never read.
                bool.TryParse(fileReader.ReadLine(), out var securityEnabled);

                var userServiceUrl = string.Empty;
                var clientId = string.Empty;
                if (securityEnabled)
                {
                    userServiceUrl = fileReader.ReadLine();
                    if (string.IsNullOrEmpty(userServiceUrl))
                        throw new Exception(ErrorMessages.UserServiceUrlError);
                    if (!userServiceUrl.IsValidUrl())
                        throw new Exception(ErrorMessages.InvalidUserServiceUrl + " " + GenericMessages.ValidURLPlease);

                    clientId = fileReader.ReadLine();
                    if (string.IsNullOrEmpty(clientId))
                        throw new Exception(ErrorMessages.ClientIdError);
                }

                // SiteName keeps the display name as written, and only the subkey name drops
                // spaces, so "My Hub Site" is stored under subkey "MyHubSite". Names that differ
                // only in spaces share one subkey, and the later import overwrites it.
                var siteName = displayName;
                // CreateSubKey opens an existing key, so re-importing a site updates it. Values
                // not written this time, such as UserServiceUrl and ClientId when security is now
                // off, stay in place.
                using (var key = Registry.CurrentUser.CreateSubKey(UploadLocationsRegistryPath))
                {
                    if (key == null)
                        throw new Exception(string.Format(ErrorMessages.RegistryError, UploadLocationsRegistryPath));

                    using (var siteKey = key.CreateSubKey(siteName.Replace(" ", "")))
                    {
                        if (siteKey == null)
                            throw new Exception(string.Format(ErrorMessages.RegistryError, UploadLocationsRegistryPath + $"\\{siteName}"));

                        siteKey.SetValue("DisplayName", displayName, RegistryValueKind.String);
                        siteKey.SetValue("SessionUrl", sessionUrl, RegistryValueKind.String);
                        siteKey.SetValue("UploadUrl", uploadUrl, RegistryValueKind.String);
                        siteKey.SetValue("SiteName", siteName, RegistryValueKind.String);
                        siteKey.SetValue("RedirectUrl", redirectUrl, RegistryValueKind.String);

                        // The bool is stored as its text, "True" or "False"; EnableSecurity is
                        // always written, while UserServiceUrl and ClientId are written only when
                        // security is on.
                        siteKey.SetValue("EnableSecurity", securityEnabled.ToString(), RegistryValueKind.String);
                        if (securityEnabled)
                        {
                            siteKey.SetValue("UserServiceUrl", userServiceUrl, RegistryValueKind.String);
                            siteKey.SetValue("ClientId", clientId, RegistryValueKind.String);
                        }
                    }
                }

                // Layout: site heading, blank line, upload URL, blank line, top instructions, then
                // the middle instructions and display name. The bottom instructions follow on the
                // same line with no separator.
                var msg = new StringBuilder();
                msg.Append(SuccessMessages.Site);
                msg.AppendLine();
                msg.AppendLine();
                msg.Append(uploadUrl);
                msg.AppendLine();
                msg.AppendLine();
                msg.Append(SuccessMessages.TopInstructions);
                msg.AppendLine();
                msg.Append(SuccessMessages.MiddleInstructions + " " + displayName);
                msg.Append(SuccessMessages.BottomInstructions);
                MessageBox.Show(msg.ToString(), msgBoxTitle);
            }
        }

        /// <summary>
        /// The path is quoted inside the switch so that a path with spaces stays one argument. The
        /// process is started without waiting for it, and its outcome is not checked.
        /// </summary>
        private static void DoAuthorImport(string configFileName)
        {
            var importerInfo = new ProcessStartInfo
            {
                FileName = EvmeDexAuthorPath,
                Arguments = $"/hdrepoconfig=\"{configFileName}\""
            };
            Process.Start(importerInfo);
        }

        #region Find install paths

        private static string EvmeDexDeveloperPath
        {
            get
            {
                if (_evmedexDeveloperPath == null)
                    _evmedexDeveloperPath = GetProductExePath(EvmeDexDeveloper, EvmeDexDeveloperExe);

                return _evmedexDeveloperPath;
            }
        }

        private static string EvmeDexAuthorPath
        {
            get
            {
                if (_evmedexAuthorPath == null)
                    _evmedexAuthorPath = GetProductExePath(EvmeDexAuthor, EvmeDexAuthorExe);

                return _evmedexAuthorPath;
            }
        }

        private static string GetProductExePath(string productName, string exeName)
        {
            // The 64-bit view is searched first. The 32-bit view is tried only when the 64-bit
            // search yields no InstallLocation string.
            var installLocation = GetInstallLocation(RegistryView.Registry64, productName) ??
                                  GetInstallLocation(RegistryView.Registry32, productName);

            // An empty InstallLocation counts as not installed, just like a missing one.
            if (!string.IsNullOrEmpty(installLocation))
                return Path.Combine(installLocation, exeName);

            return null;
        }

        private static string GetInstallLocation(RegistryView view, string productName)
        {
            var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view)?.OpenSubKey(UninstallRegistryPath);
            // This takes the first uninstall entry, in GetSubKeyNames order, whose DisplayName
            // contains the product name as a case-sensitive substring. For example, "EvmeDex
            // Developer" would also match "EvmeDex Developer Tools". Entries without a string
            // DisplayName are passed over.
            var registryKey = localKey?.GetSubKeyNames()
                .Select(keyName => localKey.OpenSubKey(keyName))
                .Where(sskey => (sskey.GetValue("DisplayName") as string)?.Contains(productName) ?? false)
                .FirstOrDefault();
            // The result is null when no entry matched or when the matched entry has no string
            // InstallLocation.
            return registryKey?.GetValue("InstallLocation") as string;
        }

        #endregion
    }
}
