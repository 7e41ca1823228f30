using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace EvmeDex.Platform
{
    /// <summary>
    /// Helpers for discovering Microsoft Word and interacting with the EvmeDex Word Add-In for Word
    /// </summary>
    public static class WordUtil
    {
        /// <summary>
        /// The name of MS Word executable (winword)
        /// </summary>
        /// <remarks>
        /// As of MS Word 2013, the value is forced to be <c>"winword"</c>. All of the actual public
        /// properties on this class call out to methods that currently only return constants. If
        /// the nature of where Word is stored on a machine ever changes, the implementation can be
        /// updated to compute those actual values from where the Word executable is
        /// installed. Since currently all but two of those properties are consts, and since the
        /// names of the two non-const properties are themselves constant, it is not clear how
        /// important it is that those two properties remain run-time evaluated. Given that there
        /// have been no changes to the structure of Office/Word installation nor to the
        /// registration of the Word Add-In for Word for over 10 years, it is reasonable to strip
        /// out all the complicated methods and simply return constants instead... given that
        /// there's meaningful benefit to loading EvmeDex.Platform.dll faster due to using managed
        /// code for all the Runtime evaluation.
        /// </remarks>
        public static string WordExeName => "winword";

        /// <summary>
        /// The name of the key containing the Word Add-In.
        /// </summary>
		/// <remarks>
		/// As of MS Word 2013, the value is forced to be <c>"EvmeDex.Platform.WordAddIn"</c>.
		/// See the Remarks on <see cref="WordUtil.WordExeName"/> to understand why this is a constant for now.
		/// </remarks>
        public static string AddInRegistryKey => "EvmeDex.Platform.WordAddIn";

        /// <summary>
        /// The installed version of word.
        /// </summary>
        public static WordVersion InstalledWordVersion => GetInstallationInfo().version;

        /// <summary>
        /// The installed path of Word.
        /// </summary>
        public static string InstalledWordPath => GetInstallationInfo().path;

        /// <summary>
        /// Returns a bool indicating whether the Word Add-In for Word is enabled.
        /// </summary>
        public static bool IsWordAddInEnabled
        {
            get
            {
                if (InstalledWordVersion == WordVersion.Unknown)
                {
                    return false;
                }

                using (RegistryKey addInKey = GetAddInKey())
                {
                    // Enabled only when LoadBehavior is stored as an int equal to 3. A missing
                    // key, a missing value or a value of another kind counts as disabled.
                    return addInKey != null &&
                           addInKey.GetValue(LoadBehavior) is int loadBehavior &&
                           loadBehavior == LoadAtStartUp;
                }
            }
        }

        /// <summary>
        /// Enables the Word Add-In for Word
        /// </summary>
        /// <returns>Returns true if the Word Add-In for Word was successfully enabled; otherwise, false.</returns>
        public static bool TryEnableWordAddIn()
        {
            // Read once because each InstalledWordVersion access queries the registry and the
            // executable again.
            var installedWordVersion = InstalledWordVersion;
            if (installedWordVersion == WordVersion.Unknown)
            {
                return false;
            }

            // The enum value is the Office major number, e.g. v2016 gives
            // "SOFTWARE\Microsoft\Office\16.0\Word".
            var officeVersionedKeyNamePath = string.Format(@"SOFTWARE\Microsoft\Office\{0}.0\Word", (int) installedWordVersion);

            // Clear Word's "Resiliency" folder for current user since Word may turn this add-in off if it crashes or times out.
            using (var wordRegKey = GetRegistryKey(RegistryHive.CurrentUser, officeVersionedKeyNamePath, writeAccess: true))
            {
                // A missing Word key or Resiliency subkey is not an error, and nothing is deleted
                // then.
                wordRegKey?.DeleteSubKeyTree("Resiliency", throwOnMissingSubKey: false);
            }

            try
            {
                // Current user is tried before local machine. A SecurityException while opening
                // for write leads to the per-user fallback below.
                using (var addInKey = GetAddInKey(writeAccess: true))
                {
                    // If neither hive has the key, this returns false without creating it. Only
                    // the fallback creates keys.
                    if (addInKey != null)
                    {
                        addInKey.SetValue(LoadBehavior, LoadAtStartUp, RegistryValueKind.DWord);
                        return true;
                    }
                }
            }
            catch (System.Security.SecurityException)
            {
                // Fail gracefully if a Group Policy or some other issue prevents access to the machine-wide location.
                if (installedWordVersion > WordVersion.v2010)
                {
                    // Writes the key in both the 64-bit and 32-bit views and succeeds if either
                    // worked. Any failure here ends in false.
                    try
                    {
                        // For Word 2013 and above, if admin rights are not available, fall back to
                        // enabling for just the current user.
                        var x64Result = CreateAddInKey(RegistryView.Registry64);
                        var x86Result = CreateAddInKey(RegistryView.Registry32);
                        return x64Result || x86Result;
                    }
                    catch
                    {
                    }
                }
            }

            // Fail gracefully if a Group Policy or some other issue prevents access to the current user location.
            return false;
        }

        #region Private

        static readonly WordVersion[] s_wordVersions = new[] { WordVersion.v2016, WordVersion.v2013, WordVersion.v2010 };

        /// <summary>
        /// The Word Add-In's Load Behavior values, taken from:
        /// https://technet.microsoft.com/en-us/library/ee692172.aspx
        /// </summary>
        const string LoadBehavior = "LoadBehavior";
        /// <summary>
        /// LoadBehavior 3 tells Office to load the add-in at startup. IsWordAddInEnabled compares
        /// against the same value.
        /// </summary>
        const int LoadAtStartUp = 3;

        /// <summary>
        /// The App Paths "Path" value is a folder, and winword.exe is joined onto it. If the key,
        /// the value or the file is missing, or the product major version is not a defined
        /// WordVersion, the result is Unknown with a null path.
        /// </summary>
        static (WordVersion version, string path) GetInstallationInfo()
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                var key = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\{WordExeName}.exe";
                using (var winwordApp = hklm.OpenSubKey(key))
                {
                    if (winwordApp != null)
                    {
                        if (winwordApp.GetValue("Path") is string wordInstallPath)
                        {
                            var winwordPath = Path.Combine(wordInstallPath, $"{WordExeName}.exe");
                            if (File.Exists(winwordPath))
                            {
                                var versionInfo = FileVersionInfo.GetVersionInfo(winwordPath);
                                if (Enum.IsDefined(typeof(WordVersion), versionInfo.ProductMajorPart))
                                {
                                    return ((WordVersion) versionInfo.ProductMajorPart, winwordPath);
                                }
                            }
                        }
                    }
                }
            }
            return (version: WordVersion.Unknown, path: null);
        }

		/// <summary>
		/// Gets the registry key of the Word Add-In.
		/// </summary>
		/// <param name="writeAccess">Indicates whether to open the key with write access.</param>
		static RegistryKey GetAddInKey(bool writeAccess = false)
		{
            string keyPath = string.Format(@"Software\Microsoft\Office\Word\Addins\{0}", AddInRegistryKey);

            // A current-user key wins over a machine-wide one.
            return GetRegistryKey(RegistryHive.CurrentUser, keyPath, writeAccess)
                ?? GetRegistryKey(RegistryHive.LocalMachine, keyPath, writeAccess);
        }

        /// <summary>
        /// The 32-bit view is searched before the 64-bit one. The returned subkey has its own
        /// handle, so disposing the base keys leaves it open, and the caller disposes it.
        /// </summary>
        static RegistryKey GetRegistryKey(RegistryHive hive, string keyPath, bool writeAccess)
        {
            // Get the key from the x86 hive first.  If not found, then check the x64 hive.
            using (var x86BaseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            using (var x64BaseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                return x86BaseKey.OpenSubKey(keyPath, writeAccess) ?? x64BaseKey.OpenSubKey(keyPath, writeAccess);
            }
        }

        /// <summary>
        /// CreateSubKey opens a key that already exists, so repeated calls just rewrite
        /// LoadBehavior in that view.
        /// </summary>
        static bool CreateAddInKey(RegistryView view)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view))
            {
                var addInPath = @"Software\Microsoft\Office\Word\Addins";

                using (var word10AddinsKey = baseKey.CreateSubKey(addInPath, writable: true))
                    if (word10AddinsKey != null)
                    {
                        using (var hdwordKey = word10AddinsKey.CreateSubKey(AddInRegistryKey, writable: true))
                        {
                            if (hdwordKey != null)
                            {
                                hdwordKey.SetValue(LoadBehavior, LoadAtStartUp, RegistryValueKind.DWord);
                                return true;
                            }
                        }
                    }
            }

            return false;
        }

        #endregion
    }
}
