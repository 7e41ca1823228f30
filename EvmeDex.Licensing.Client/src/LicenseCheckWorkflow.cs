/*
 * Manages client-side license activation, verification, trial handling and deauthorization,
 * keeping one authorization token file per product under the machine-wide application data folder.
 * The Ex entry points set LicenseUIEnabled to false and then run the same workflows as interactive
 * callers. Those workflows check that flag to choose between prompting through ILicenseCheckUI and
 * WinForms dialogs, or filling errorMessage and appending it to an installation error log. Before
 * calling into LicenseCheck, the methods here set shared static state on it: the machine key, the
 * current product, the product id, the exit flag and the trial flags. When the server cannot be
 * reached, LicenseCheck raises CannotConnectException, and the flow switches to typing an
 * authorization code by hand or, for a first trial, to a trial token built locally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using EvmeDex.Licensing.Auth;
using Microsoft.Win32;
using EvmeDex.Platform.Utility;
using System.Reflection;
using System.Collections.Generic;

namespace EvmeDex.Licensing.Client
{
    #region LicenseCheckWorkflow

    /// <summary>
    /// Every member is static, so all callers in the process share the flags defined here and on
    /// LicenseCheck; one workflow's results, such as a deauthorization or a shown reminder, change
    /// how later workflows behave.
    /// </summary>
    public class LicenseCheckWorkflow
    {
        #region Construction/Initialization

        /// <summary>
        /// Sets the process-wide defaults once: prompts enabled, nothing deauthorized or reminded
        /// yet, and no machine key. The first workflow that needs the machine key creates it and
        /// caches it on LicenseCheck.
        /// </summary>
        static LicenseCheckWorkflow()
        {
            LicenseWasDeauthorized = false;
            LicenseUIEnabled = true;

            // With AutoFlush on, Debug listeners flush after every write, so trace output is not
            // lost if the process ends during a licensing dialog.
            Debug.AutoFlush = true;
            TrialUserHasBeenReminded = false;

            LicenseCheck.MachineKey = null;
            StillEvaluationgTrialLicense = false;
        }

        /// <summary>
        /// Set only by AttemptLicenseDeauthorization after both the server deauthorization and the
        /// local token deletion succeed. From then on, VerifyExistingSoftwareLicense fails at once
        /// and LicenseInformation reports the deauthorized state, for the rest of the process.
        /// </summary>
        public static bool LicenseWasDeauthorized { get; private set; }
        /// <summary>
        /// Limits the trial reminder in VerifyExistingSoftwareLicense to once per process.
        /// LicenseInformation shows its own reminder without checking this flag.
        /// </summary>
        public static bool TrialUserHasBeenReminded { get; private set; }

        /// <summary>
        /// When false, workflows skip most dialogs and report through errorMessage and the error
        /// log instead. Each Ex entry point and RetrieveLicenseKey set it to false, and only the
        /// static constructor in this class sets it to true.
        /// </summary>
        public static bool LicenseUIEnabled { get; set; }
        /// <summary>
        /// Becomes true once a trial reminder dialog has been shown. After that, the offline
        /// code-entry fallback passes the current trial token to its dialog and refuses trial
        /// authorization codes.
        /// </summary>
        public static bool StillEvaluationgTrialLicense { get; private set; }

        #endregion

        #region GetNewSoftwareLicense

        /// <summary>
        /// Obtains a new authorization for a product from a key passed in, a key the user types, or
        /// the machine's first free trial. It returns true on success and false on failure or exit;
        /// errorMessage holds the reason on failure. Example: with UI on, an empty key and no eval
        /// token yet, the free trial key is sent to the server; if that throws
        /// CannotConnectException, a local trial token is built and stored instead.
        /// </summary>
        private static bool GetNewSoftwareLicense(LicenseCheck.SoftwareProduct hdProduct,
                                                  string licenseKeyString,
                                                  int productId,
                                                  out string errorMessage,
                                                  ILicenseCheckUI interaction)
        {
            // Starts as success; each failing branch below sets it to false explicitly.
            bool bRet = true;

            try
            {
                errorMessage = String.Empty;

                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage("Entered GetNewSoftwareLicense");

                // The machine key is created lazily and cached on LicenseCheck, so later calls in
                // this process reuse the same instance instead of building a new one.
                if (null == LicenseCheck.MachineKey)
                {
                    LicenseCheck.MachineKey = new MachineKey();
                    if (LicenseCheck.DebugLicensingMessages())
                        interaction.NotifyUserOfDebugMessage("GetNewSoftwareLicense: the machine key was generated: " +
                                                             LicenseCheck.MachineKey.ToString());
                }

                // The product is recorded on LicenseCheck before the None check below, so a
                // rejected call still changes the shared current product.
                LicenseCheck.EvmeDexSoftwareProduct = hdProduct;
                bool bPrimaryTrial = false;

                if (hdProduct == LicenseCheck.SoftwareProduct.None)
                    return false;

                // The product id is stored on LicenseCheck for the LicenseCheck calls that follow.
                LicenseCheck.ProductId = productId;
                EvmeDex.Licensing.Auth.LicenseKey licenseKey = null;

                // With no key passed in, the user is prompted only when UI is on and this machine
                // has already used a trial. Otherwise licenseKey stays null and the trial logic
                // further down takes over.
                if (String.IsNullOrWhiteSpace(licenseKeyString))
                {
                    if (LicenseUIEnabled && LicenseCheck.AlreadyHasEvalToken(hdProduct, productId))
                    {
                        // prompt user for license key, or give them the option to cancel out.
                        // This call will only return a non-null LicenseKey object if the user actually 
                        // entered a valid license key. Other paths, such as EnterEvaluationLicenseCode,
                        // will return true but a LicenseKey will not be returned.
                        string installationMessage = CheckAndReturnInstallationErrorMessage();

                        bool bExitingEvmeDex;

                        // The installation error text is read from the log and the log is deleted,
                        // so any message left by an earlier headless run appears in this prompt
                        // only once. The prompt returns a LicenseKey only when a valid key was
                        // entered.
                        licenseKey = interaction.GetLicenseKeyFromUser(productId, hdProduct, installationMessage,
                                                                         out bExitingEvmeDex);

                        // Quitting from the prompt sets the shared exit flag, which skips the
                        // whole authorization block below.
                        if (bExitingEvmeDex)
                        {
                            LicenseCheck.ExitingEvmeDex = true;
                            bRet = false;
                        }
                    }
                }
                else
                {
                    // A key passed in is trimmed and checked locally before any server call.
                    // Validate returns null when the key is valid and error text otherwise. An
                    // invalid key sets the exit flag, so the method returns false with the fixed
                    // message in errorMessage.
                    licenseKeyString = licenseKeyString.Trim();

                    licenseKey = new LicenseKey(licenseKeyString);
                    string strValidationErrors = licenseKey.Validate();
                    if (null != strValidationErrors)
                    {
                        errorMessage = "The license key you entered is not valid.";
                        //licenseKey not valid, exit calling app
                        LicenseCheck.ExitingEvmeDex = true;
                        licenseKey = null;
                    }
                }

                // Nothing in this class clears the exit flag. If it was set earlier, either in
                // this call or in an earlier one, authorization is skipped and the method returns
                // false.
                if (!LicenseCheck.ExitingEvmeDex)
                {
                    AuthToken authToken = null;
                    // Records that a trial was refused because one was already used. This keeps
                    // the retry after the key dialog from requesting a token.
                    bool bLicneseNotAuthorized = false;

                    try
                    {
                        // If it's a blank license, indicating a trial period, go ahead and authorize the credentials.
                        if (null == licenseKey)
                        {
                            // A null key means a trial is requested. The free trial key is used
                            // only if this machine has no eval token yet. bPrimaryTrial then
                            // enables the local-token fallback when offline and selects the "trial
                            // has begun" message.
                            if (!LicenseCheck.AlreadyHasEvalToken(hdProduct, productId))
                            {
                                licenseKey = LicenseKey.FreeTrialLicenseKey;
                                bPrimaryTrial = true;
                            }
                            else
                            {
                                // A repeated trial is refused. With UI, the user is told directly.
                                // Headless, the expiry text goes into errorMessage, which is
                                // written to the error log near the end of the method.
                                if (LicenseUIEnabled)
                                {
                                    interaction.NotifyUser(
                                        "A trial license (with an empty license key) cannot be used on this machine because a trial license was already used previously.");
                                }
                                else
                                {
                                    errorMessage = String.Format(
                                        "Your 30-day trial period has ended. You must enter a license key to continue using the software.");
                                }

                                bLicneseNotAuthorized = true;
                                bRet = false;
                            }
                        }

                        if (null != licenseKey)
                        {
                            if (LicenseCheck.DebugLicensingMessages())
                                interaction.NotifyUserOfDebugMessage(
                                    "GetNewSoftwareLicense: calling GetLicensedAuthToken");
                            // In headless mode a first trial reports success straight away, with
                            // no server request and authToken left null.
                            if (bPrimaryTrial && !LicenseUIEnabled)
                            {
                                authToken = null;
                                bRet = true;
                            }
                            else
                            {
                                // GetLicensedAuthToken can replace licenseKey through the ref
                                // parameter. A null result means failure; if its errorMessage is
                                // empty, it is replaced below with a generic connection message.
                                authToken = LicenseCheck.GetLicensedAuthToken(ref licenseKey, hdProduct,
                                                                              productId, out errorMessage);

                                bRet = (authToken != null);

                                if (authToken != null)
                                {
                                    if (LicenseCheck.DebugLicensingMessages())
                                        interaction.NotifyUserOfDebugMessage("GetNewSoftwareLicense: called GetLicensedAuthToken, and authToken is not null");
                                }
                                else if (!LicenseCheck.ExitingEvmeDex) 
                                {
                                    if (0 == errorMessage.Length)
                                        errorMessage = "There was a problem connecting to the EvmeDex licensing server.";

                                    if (LicenseUIEnabled)
                                    {
                                        interaction.NotifyUserOfError(errorMessage);
                                        // Error text containing "WebException" ends the attempt
                                        // here. For other errors, the user gets one more chance
                                        // through the key entry dialog.
                                        if (errorMessage.IndexOf("WebException") == -1)
                                        {
                                            errorMessage = String.Empty;

                                            // The dialog is told the product id and display name
                                            // so it can check the key the user types.
                                            LicenseKeyEntryDialog dlg = new LicenseKeyEntryDialog();
                                            dlg.ProductId = productId;
                                            dlg.ProductString = LicenseCheck.GetProductString(hdProduct);
                                            dlg.StartPosition = FormStartPosition.CenterParent;

                                            dlg.ShowDialog();

                                            // Only a key the dialog has validated replaces
                                            // licenseKey. Cancel sets the exit flag. An empty
                                            // entry falls back to a first trial under the same
                                            // eval-token rule as above.
                                            if (dlg.IsValid)
                                                licenseKey = dlg.LicenseKey;

                                            if (dlg.DialogResult == DialogResult.Cancel)
                                            {
                                                LicenseCheck.ExitingEvmeDex = true;
                                            }
                                            else
                                            {
                                                if (null == licenseKey)
                                                {
                                                    if (!LicenseCheck.AlreadyHasEvalToken(hdProduct, productId))
                                                    {
                                                        licenseKey = LicenseKey.FreeTrialLicenseKey;
                                                        bPrimaryTrial = true;
                                                    }
                                                    else if (LicenseUIEnabled)
                                                    {
                                                        interaction.NotifyUser(
                                                            "A trial license (with an empty license key) cannot be used on this machine because a trial license was already used previously.");
                                                        bLicneseNotAuthorized = true;
                                                    }
                                                }

                                                if (!bLicneseNotAuthorized)
                                                {
                                                    // The second token request uses the key from the
                                                    // dialog or the free trial key. If it fails, an
                                                    // error is shown, with the generic connection
                                                    // message when the server gave no text.
                                                    authToken = LicenseCheck.GetLicensedAuthToken(ref licenseKey,
                                                                                                  hdProduct,
                                                                                                  productId,
                                                                                                  out errorMessage);

                                                    if (authToken == null)
                                                    {
                                                        if (0 == errorMessage.Length)
                                                            errorMessage =
                                                                "There was a problem connecting to the EvmeDex licensing server.";

                                                        interaction.NotifyUserOfError(errorMessage);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    else
                                        bRet = false;
                                }
                            }
                        }
                    }
                    catch (CannotConnectException)
                    {
                        // Server unreachable. A first trial is granted through a trial token built
                        // and stored locally. Otherwise, with UI, the user can type an
                        // authorization code obtained some other way. Headless callers without a
                        // first trial get a fixed message, and bRet keeps its earlier value.
                        if (bPrimaryTrial)
                        {
                            AuthToken autoAuthToken = LicenseCheck.CreateLocalTrialAuthToken(licenseKey, productId);

                            bRet = StoreAuthTokenOnCurrentPC(hdProduct, autoAuthToken);
                        }
                        else if (LicenseUIEnabled)
                        {
                            AuthTokenDialog authTokenDialog = new AuthTokenDialog(hdProduct, productId);
                            authTokenDialog.ProductString = LicenseCheck.GetProductString(hdProduct);
                            authTokenDialog.LicenseKey = licenseKey;
                            // The dialog gets the cached machine key so the authorization code it
                            // accepts can be tied to this machine.
                            authTokenDialog.MachineKey = LicenseCheck.MachineKey;
                            authTokenDialog.StartPosition = FormStartPosition.CenterParent;

                            if (authTokenDialog.ShowDialog() == DialogResult.OK)
                            {
                                authToken = authTokenDialog.AuthToken;

                                // CheckExistingAuthToken checks the typed token against the
                                // product id and the machine key. A token that passes is saved; a
                                // token that fails has its error shown and the method returns
                                // false.
                                bRet = LicenseCheck.CheckExistingAuthToken(authToken,
                                                                           productId,
                                                                           LicenseCheck.MachineKey,
                                                                           ref errorMessage);

                                if (bRet)
                                    bRet = StoreAuthTokenOnCurrentPC(hdProduct, authToken);
                                else
                                    interaction.NotifyUserOfError(errorMessage);
                            }
                            else
                            {
                                // Cancelling offline code entry requests an exit as well as
                                // returning false.
                                LicenseCheck.ExitingEvmeDex = true;
                                bRet = false;
                            }
                        }
                        else
                        {
                            errorMessage = "Unable to retrieve license information.";
                        }
                    }
                    catch (Exception)
                    {
                        // Any other failure during authorization is reported with a generic
                        // message. The exception text is not kept.
                        bRet = false;
                        errorMessage = String.Format(
                            "An unknown error occurred when attempting to authorize your license.");
                    }
                }
                else
                {
                    bRet = false;
                }

                if (LicenseCheck.DebugLicensingMessages())
                {
                    string strTmp = String.Format(
                        "GetNewSoftwareLicense: soon returning, bRet is: {0}, and errorMessage is: {1}", bRet,
                        errorMessage);
                    interaction.NotifyUserOfDebugMessage(strTmp);
                }

                // Headless failures that carry a message are appended to the installation error
                // log. The next interactive prompt in this method, or the next
                // VerifyExistingSoftwareLicense, reads the log and deletes it.
                if ((!bRet) && (!LicenseUIEnabled) && (!String.IsNullOrEmpty(errorMessage)))
                {
                    bool bWritten = WriteInstallationErrorMessage(errorMessage);

                    if (LicenseCheck.DebugLicensingMessages())
                    {
                        string strTmp = String.Format(
                            "GetNewSoftwareLicense: just called WriteInstallationErrorMessage, bWritten is: {0}, errorMessage is: {1}",
                            bWritten, errorMessage);
                        interaction.NotifyUserOfDebugMessage(strTmp);
                    }
                }
                // Success messages appear only with UI and no pending exit. The trial wording is
                // used when bPrimaryTrial is set, which includes a trial chosen through the retry
                // dialog.
                if (bRet && LicenseUIEnabled && !LicenseCheck.ExitingEvmeDex)
                {
                    if (bPrimaryTrial)
                        interaction.NotifyUser("Your trial period has begun.");
                    else
                        interaction.NotifyUser("Your license key has been authorized on this machine.");
                }
            }
            catch (Exception ex2)
            {
                // An unexpected exception is logged with the method name and stack trace through
                // the Exception overload, whether or not UI is enabled.
                errorMessage = String.Format("An unexpected error occurred in GetNewSoftwareLicense. " + ex2.Message);
                bool bWritten = LicenseCheckWorkflow.WriteInstallationErrorMessage(ex2, "GetNewSoftwareLicense");

                if (LicenseCheck.DebugLicensingMessages())
                {
                    string strTmp = String.Format(
                        "GetNewSoftwareLicense: just called WriteInstallationErrorMessage, bWritten is: {0}, errorMessage is: {1}",
                        bWritten, errorMessage);
                    interaction.NotifyUserOfDebugMessage(strTmp);
                }

                bRet = false;
            }
            finally
            {
                // Both trial-continuation flags are cleared on every exit from this method,
                // including the early returns, so trial state set during this call does not carry
                // over.
                LicenseCheck.ContinuingTrial = false;
                LicenseCheck.CanContinueTrial = false;
            }

            return bRet;
        }

        #endregion

        #region GetNewSoftwareLicenseExt

        /// <summary>
        /// Headless entry point. It sets LicenseUIEnabled to false for the rest of the process,
        /// maps the product name case-insensitively and runs the normal flow. An unknown name maps
        /// to None, which returns false with an empty errorMessage.
        /// </summary>
        internal static bool GetNewSoftwareLicenseEx(string strProduct,
                                                     string licenseKeyString,
                                                     int productId,
                                                     out string errorMessage,
                                                     ILicenseCheckUI interaction)
        {
            LicenseUIEnabled = false;
            return GetNewSoftwareLicense(ConvertSoftwareProduct(strProduct), licenseKeyString, productId,
                                         out errorMessage,
                                         interaction);
        }

        #endregion

        #region VerifyExistingSoftwareLicense

        /// <summary>
        /// Checks the stored token offline, with no UI and no server contact. It fails with a
        /// specific message when there is no token file, the token belongs to a different machine,
        /// the product id differs (a stored id of 0 matches any product), or a token of a
        /// limited-period type is past its expiration date.
        /// </summary>
        internal static bool VerifyExistingSoftwareLicense(LicenseCheck.SoftwareProduct hdProduct,
                                                           int productId,
                                                           out string errorMessage)
        {
            errorMessage = String.Empty;

            AuthToken authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);
            if (null == authToken)
            {
                errorMessage =
                    "Failed to find a EvmeDex authorization token on this machine.";

                return false;
            }
            // A fresh MachineKey is built for this comparison, so this overload neither needs nor
            // sets LicenseCheck.MachineKey.
            if (!authToken.MachineKey.IsMatch(new MachineKey()))
            {
                errorMessage =
                    "The authorization token on this machine was created for a different machine.";

                return false;
            }

            if (authToken.ProductId != 0 && authToken.ProductId != productId)
            {
                errorMessage = "This machine is not authorized to use the product '" +
                               LicenseCheck.GetProductStringFromId(productId) + "'.";
                return false;
            }

            // The comparison uses DateTime.Today, so the token still passes on its expiration date
            // itself. Example: a token expiring on the 10th fails from the 11th onward. Types for
            // which Util.IsLimitedPeriod is false never expire here.
            if (Util.IsLimitedPeriod(authToken.LicenseType) && 
                DateTime.Today > authToken.ExpirationDate)
            {
                errorMessage = "Authorization to use the license key '" + authToken.LicenseKey.ToString() +
                               "' expired on " + authToken.ExpirationDate.ToString("D") + ".";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Start-up check of the stored license, with server verification and recovery through the
        /// UI. It first requires matching assembly versions, then verifies the stored token through
        /// LicenseCheck.VerifyAuthToken. Failures lead to the trial reminder, the expiration dialog
        /// or offline code entry. With no stored token and UI on, it hands off to
        /// GetNewSoftwareLicense.
        /// </summary>
        internal static bool VerifyExistingSoftwareLicense(LicenseCheck.SoftwareProduct hdProduct,
                                                           int productId,
                                                           out string errorMessage,
                                                           ILicenseCheckUI interaction)
        {
            bool bRet = false;

            try
            {
                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage("Entered VerifyExistingSoftwareLicense");

                errorMessage = String.Empty;

                if (null == LicenseCheck.MachineKey)
                {
                    LicenseCheck.MachineKey = new MachineKey();
                    if (LicenseCheck.DebugLicensingMessages())
                        interaction.NotifyUserOfDebugMessage("VerifyExistingSoftwareLicense: the machine key was generated: " +
                                                             LicenseCheck.MachineKey.ToString());
                }

                LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

                // Version guard: the executing assembly and the assembly that defines CompType
                // must have exactly the same FileVersion string. Otherwise the check stops before
                // any license work, shows the error through interaction and leaves errorMessage
                // empty.
                FileVersionInfo exeFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                FileVersionInfo libraryFileVersionInfo = FileVersionInfo.GetVersionInfo(
                    typeof(EvmeDex.Platform.Components.CompType).Assembly.Location);

                if (!exeFileVersionInfo.FileVersion.Equals(libraryFileVersionInfo.FileVersion))
                {
                    string exeMessage = String.Format("Unexpected version of {0} detected.",
                        LicenseCheck.GetProductStringFromId(productId));
                    interaction.NotifyUserOfError(exeMessage);

                    return false; // this return overrides bRet
                }

                // Reads and deletes the installation error log. Its text stays in errorMessage
                // when no later step replaces it, for example when running headless with no stored
                // token.
                errorMessage = CheckAndReturnInstallationErrorMessage();
                AuthToken authToken = null;
                LicenseKey licenseKey = null;

                LicenseCheck.EvmeDexSoftwareProduct = hdProduct;
                LicenseCheck.ProductId = productId;

                // After a deauthorization in this process, or for the None product, verification
                // fails without reading the token file.
                if (LicenseWasDeauthorized || hdProduct == LicenseCheck.SoftwareProduct.None)
                {
                    bRet = false;
                }
                else
                {
                    authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);
                    // oldAuthToken keeps the token exactly as read from disk, because
                    // VerifyAuthToken may replace authToken through ref. Comparing the string
                    // forms of the two shows whether the token changed.
                    AuthToken oldAuthToken = authToken;

                    if (null != authToken)
                    {
                        try
                        {
                            bRet = LicenseCheck.VerifyAuthToken(ref authToken, hdProduct,
                                                                productId, out errorMessage, interaction);

                            // the authToken may be different if the license type was changed when we 
                            // relayed the auth token to the server.
                            if (bRet)
                            {
                                // A changed token is written back, and the result of that write
                                // becomes the return value.
                                if (authToken.ToString() != oldAuthToken.ToString())
                                {
                                    bRet = StoreAuthTokenOnCurrentPC(hdProduct, authToken);
                                }
                                else
                                {
                                    // Remind trial users of their trial period coming to an end,
                                    // we do it here instead in the cached token path to catch them at start up.
                                    if (authToken.LicenseType == LicenseTypeEnum.Trial)
                                    {
                                        // The reminder appears at most once per process and only
                                        // with UI. CanContinueTrial is raised for the dialog and
                                        // cleared again in the finally block. If the user enters a
                                        // key but it cannot be exchanged for a token, bRet stays
                                        // true because the trial token itself is still valid.
                                        if ((!TrialUserHasBeenReminded) && (LicenseUIEnabled))
                                        {
                                            LicenseCheck.CanContinueTrial = true;

                                            RemindTrialUserDialog remindDlg = new RemindTrialUserDialog();

                                            StillEvaluationgTrialLicense = true;
                                            remindDlg.AuthToken = authToken;
                                            remindDlg.ProductString = LicenseCheck.GetProductString(hdProduct);
                                            remindDlg.StartPosition = FormStartPosition.CenterParent;
                                            
                                            if ((DialogResult.OK == remindDlg.ShowDialog()) &&
                                                (null != remindDlg.LicenseKey) )
                                            {
                                                licenseKey = remindDlg.LicenseKey;

                                                AuthToken tmpAuthToken = LicenseCheck.GetLicensedAuthToken(ref licenseKey,
                                                                                              hdProduct,
                                                                                              productId,
                                                                                              out errorMessage);
                                                
                                                if (tmpAuthToken != null)
                                                {
                                                    authToken = tmpAuthToken;
                                                    bRet = true;
                                                }
                                            }

                                            // The flag is set whether the user entered a key,
                                            // cancelled, or the key exchange failed.
                                            TrialUserHasBeenReminded = true;
                                        }
                                    }
                                }
                            }
                            else if (!LicenseCheck.ExitingEvmeDex)
                            {
                                // Verification failed. An expired Trial or ValueAddPack token
                                // opens the expiration dialog: OK exchanges the typed key for a
                                // token, and Cancel requests an exit. For any other failure, the
                                // verifier's message is shown if it has one.
                                if (LicenseUIEnabled)
                                {
                                    // authToken is checked again because VerifyAuthToken may have
                                    // set it to null through ref.
                                    if (authToken != null)
                                    {
                                        if (DateTime.Today > authToken.ExpirationDate &&
                                            (authToken.LicenseType == LicenseTypeEnum.Trial ||
                                             authToken.LicenseType == LicenseTypeEnum.ValueAddPack))
                                        {
                                            HandleExpirationDialog dlg = new HandleExpirationDialog();

                                            dlg.AuthToken = authToken;
                                            dlg.ProductString = LicenseCheck.GetProductString(hdProduct);
                                            dlg.StartPosition = FormStartPosition.CenterParent;

                                            if (DialogResult.OK == dlg.ShowDialog())
                                            {
                                                errorMessage = String.Empty;

                                                licenseKey = dlg.LicenseKey;

                                                AuthToken tmpAuthToken = LicenseCheck.GetLicensedAuthToken(
                                                    ref licenseKey,
                                                    hdProduct,
                                                    productId,
                                                    out errorMessage);

                                                if (tmpAuthToken != null)
                                                {
                                                    authToken = tmpAuthToken;
                                                    bRet = true;
                                                }
                                                else
                                                {
                                                    if (0 == errorMessage.Length)
                                                        errorMessage =
                                                            "There was a problem connecting to the EvmeDex licensing server.";

                                                    interaction.NotifyUserOfError(errorMessage);
                                                }
                                            }
                                            else
                                            {
                                                LicenseCheck.ExitingEvmeDex = true;
                                                bRet = false;
                                            }
                                        }
                                        else if (errorMessage.Length > 0)
                                            interaction.NotifyUserOfError(errorMessage);
                                    }
                                }
                            }
                        }
                        catch (CannotConnectException)
                        {
                            // Server unreachable: the result is false unless the user enters an
                            // authorization code. The dialog is filled with the key from the
                            // reminder if one was entered, otherwise with the stored token's key,
                            // and with the stored token's machine key.
                            bRet = false;

                            if (LicenseUIEnabled)
                            {
                                AuthTokenDialog authTokenDialog = new AuthTokenDialog(hdProduct, productId);
                                authTokenDialog.ProductString = LicenseCheck.GetProductString(hdProduct);

                                if (licenseKey != null)
                                    authTokenDialog.LicenseKey = licenseKey;
                                else
                                    authTokenDialog.LicenseKey = oldAuthToken.LicenseKey;

                                if (StillEvaluationgTrialLicense)
                                    authTokenDialog.AuthToken = authToken;

                                authTokenDialog.MachineKey = oldAuthToken.MachineKey;
                                authTokenDialog.StartPosition = FormStartPosition.CenterParent;

                                if (DialogResult.OK == authTokenDialog.ShowDialog())
                                {
                                    // After a trial reminder, entering the current trial token
                                    // again counts as success without rewriting it, and any other
                                    // trial code is refused. Otherwise, including whenever no
                                    // reminder was shown, the entered token replaces the stored
                                    // one.
                                    if (StillEvaluationgTrialLicense && 
                                        authToken.ToString() == authTokenDialog.AuthToken.ToString())
                                    {
                                        bRet = true;
                                    }
                                    else
                                    {
                                        if (StillEvaluationgTrialLicense &&
                                            authTokenDialog.AuthToken.LicenseType == LicenseTypeEnum.Trial)
                                        {
                                            interaction.NotifyUser("The authorization code you entered cannot be used to activate a trial license.");
                                            bRet = false;
                                        }
                                        else
                                        {
                                            authToken = authTokenDialog.AuthToken;
                                            bRet = StoreAuthTokenOnCurrentPC(hdProduct, authToken);
                                        }
                                    }
                                }
                                else
                                    LicenseCheck.ExitingEvmeDex = true;
                            }
                            else
                            {
                                // Headless callers get this fixed message and a false result.
                                errorMessage = "Unable to retrieve license information.";
                            }
                        }
                        catch (Exception exc)
                        {
                            // Any other exception during verification fails the check and is
                            // traced; it is shown to the user only with UI.
                            bRet = false;
                            errorMessage = "An unexpected error occurred in VerifyExistingSoftwareLicense. " +
                                           exc.Message;
                            Trace.WriteLine(String.Format("VerifyExistingSoftwareLicense: general exception occurred: {0}",
                                exc.Message));

                            if (LicenseUIEnabled)
                                interaction.NotifyUserOfError(errorMessage);
                        }

                        // The authorized message appears only when a non-trial token was replaced
                        // during this call and LicenseCheck is not suppressing the message.
                        if (bRet &&
                            (authToken.LicenseType != LicenseTypeEnum.Trial) &&
                            (authToken.ToString() != oldAuthToken.ToString()) &&
                            !LicenseCheck.SuppressLicenseAuthorizationMessage)
                            interaction.NotifyUser("Your license key has been authorized on this machine.");
                    }
                    else
                    {
                        // No stored token. With UI, this becomes a new license request with an
                        // empty key: either a first trial or a key prompt. Headless, the result
                        // stays false.
                        if (LicenseUIEnabled)
                        {
                            bRet = GetNewSoftwareLicense(hdProduct, String.Empty, productId, out errorMessage,
                                                         interaction);
                        }
                    }

                    // A working trial token writes the eval marker the first time. Later empty-key
                    // requests in GetNewSoftwareLicense are then refused as repeated trials.
                    if (bRet &&
                        null != authToken &&
                        authToken.LicenseType == LicenseTypeEnum.Trial && 
                        !LicenseCheck.AlreadyHasEvalToken(hdProduct, productId))
                    {
                        LicenseCheck.WriteEvalToken(hdProduct, productId);
                    }
                }
            }
            catch (Exception exc)
            {
                // In this method the unhandled error is shown only in debug mode. Callers see it
                // through errorMessage.
                errorMessage = String.Format("An unhandled error occurred in VerifyExistingSoftwareLicense. " +
                                             exc.Message);
                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage(errorMessage);
                    
                bRet = false;
            }
            finally
            {
                LicenseCheck.ContinuingTrial = false;
                LicenseCheck.CanContinueTrial = false;
            }

            return bRet;
        }

        #endregion

        #region ValidateAuthorizationTokenWithoutInternetConnection

        /// <summary>
        /// Accepts a hand-typed authorization token and stores it only when every field matches
        /// this install: the same license key string, exactly the same product id (0 is not a
        /// wildcard here), server use allowed when running on a server, not yet expired, and the
        /// given machine key string. Any mismatch or invalid text returns false and stores nothing.
        /// </summary>
        internal static bool ValidateAuthorizationTokenWithoutInternetConnection(
            LicenseCheck.SoftwareProduct hdProduct,
            int productId,
            string machineKeyString,
            string authorizationTokenString,
            string licenseKeyString)
        {
            // An empty token is rejected before any parsing.
            if (authorizationTokenString.Length == 0)
                return false;

            // append license key string if needed
            if (licenseKeyString.Length > 0 &&
                authorizationTokenString.Length > 15 &&
                authorizationTokenString.IndexOf(licenseKeyString) == -1)
            {
                // A token longer than 15 characters that does not already contain the license key
                // gets "-" and the key appended. Example: a 20-character token and key K become
                // token + "-K". A token of 15 characters or fewer is kept as typed.
                authorizationTokenString = authorizationTokenString + "-" + licenseKeyString;
            }

            // make sure the user entered a valid auth token
            if (AuthToken.StaticValidate(authorizationTokenString) != null)
                return false;

            // verify the input token data
            AuthToken authToken = new AuthToken(authorizationTokenString);

            // DateTime.Now is used here instead of Today. If ExpirationDate has no time of day,
            // the token already fails on its expiration date, unlike the Today checks elsewhere.
            if (licenseKeyString != authToken.LicenseKey.ToString() ||
                productId != authToken.ProductId ||
                (LicenseCheck.GetIsServer() && !authToken.IsServerAllowed) ||
                DateTime.Now > authToken.ExpirationDate ||
                authToken.MachineKey.ToString() != machineKeyString)
                return false;

            // success! Now store the authorization token for use in future
            // license checks. We don't need to notify a license server for
            // this token change because the token was issued by a license
            // server.
            StoreAuthTokenOnCurrentPC(hdProduct, authToken);

            // Validation passed and the token was handed to StoreAuthTokenOnCurrentPC, whose
            // result is not checked here.
            return true;
        }

        #endregion

        #region AuthorizeTrialWithoutInternetConnection

        /// <summary>
        /// Creates and stores a local trial token only when the product has no token file that can
        /// be read. If any token is already present, including an expired or non-trial one, it
        /// returns false and changes nothing.
        /// </summary>
        internal static bool AuthorizeTrialWithoutInternetConnection(
            LicenseCheck.SoftwareProduct hdProduct,
            int productId)
        {
            AuthToken authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);
            if (authToken == null)
            {
                // Makes sure LicenseCheck.MachineKey exists before the local trial token is built.
                if (null == LicenseCheck.MachineKey)
                {
                    LicenseCheck.MachineKey = new MachineKey();
                }

                AuthToken newTrialToken = LicenseCheck.CreateLocalTrialAuthToken(LicenseKey.FreeTrialLicenseKey,
                                                                                 productId);
                StoreAuthTokenOnCurrentPC(hdProduct, newTrialToken);

                return true;
            }

            return false;
        }

        #endregion

        #region VerifyExistingSoftwareLicenseExt

        /// <summary>
        /// Headless verification: UI is disabled for the process before the interactive overload
        /// runs, so a missing token means failure rather than a new-license prompt.
        /// </summary>
        internal static bool VerifyExistingSoftwareLicenseEx(string strProduct,
                                                             int productId,
                                                             out string errorMessage,
                                                             ILicenseCheckUI interaction)
        {
            LicenseUIEnabled = false;
            return VerifyExistingSoftwareLicense(ConvertSoftwareProduct(strProduct), productId, out errorMessage,
                                                 interaction);
        }

        #endregion

        #region LicenseInformation

        /// <summary>
        /// Shows or removes the license on this machine, depending on the mode. Headless, it asks
        /// the server to deauthorize the stored token and then deletes the token file. With UI, a
        /// trial token gets the reminder dialog with a chance to enter a real key, and any other
        /// token goes to the license info view, which may deauthorize it. It returns true only when
        /// a deauthorization completed.
        /// </summary>
        internal static bool LicenseInformation(LicenseCheck.SoftwareProduct hdProduct, int productId,
                                                out string errorMessage, ILicenseCheckUI interaction)
        {
            if (LicenseCheck.DebugLicensingMessages())
                interaction.NotifyUserOfDebugMessage("LicenseInformation: just entered");

            if (null == LicenseCheck.MachineKey)
            {
                LicenseCheck.MachineKey = new MachineKey();
                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage("LicenseInformation: the machine key was generated: " +
                                                         LicenseCheck.MachineKey.ToString());
            }

            bool bRet = false;

            errorMessage = String.Empty;

            LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

            bool bTrialLicense = false;

            // The product is set on LicenseCheck and the machine key is created before this check,
            // so None still changes that shared state.
            if (hdProduct == LicenseCheck.SoftwareProduct.None)
                return bRet;

            try
            {
                // Once the license has been deauthorized in this process, the method only reports
                // that and returns false.
                if (LicenseWasDeauthorized)
                {
                    if (LicenseCheck.DebugLicensingMessages())
                        interaction.NotifyUserOfDebugMessage("LicenseInformation: LicenseWasDeauthorized is true.");
                    errorMessage = "Your license key has been deauthorized on this machine.";

                    if (LicenseUIEnabled)
                        interaction.NotifyUser(errorMessage);
                }
                else if (IsAuthTokenFileLocked(hdProduct))
                {
                    // A token file that cannot be opened exclusively blocks deauthorization. A
                    // missing file does not count as locked.
                    if (LicenseCheck.DebugLicensingMessages())
                        interaction.NotifyUserOfDebugMessage("LicenseInformation: IsAuthTokenFileLocked returned true.");
                    errorMessage = String.Format(
                        "Unable to retrieve license information to deauthorize your license key. For more information, {0}",
                        RetrieveSupportInfo());

                    if (LicenseUIEnabled)
                        interaction.NotifyUserOfError(errorMessage);
                }
                else if (!LicenseUIEnabled)
                {
                    if (LicenseCheck.DebugLicensingMessages())
                        interaction.NotifyUserOfDebugMessage(
                            "LicenseInformation: about to call RetrieveAuthTokenOnCurrentPC");
                    AuthToken authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);
                    if (null != authToken)
                    {
                        if (LicenseCheck.DebugLicensingMessages())
                            interaction.NotifyUserOfDebugMessage(
                                "LicenseInformation: about to call LicenseCheck.DeauthorizeLicense");
                        // best effort
                        LicenseCheck.DeauthorizeLicense(authToken);
                        // The return value of DeauthorizeLicense is ignored, so a refusal from the
                        // server still leads to deleting the local token. Only an exception, such
                        // as CannotConnectException, stops the deletion.
                        bRet = true;

                        if (LicenseCheck.DebugLicensingMessages())
                            interaction.NotifyUserOfDebugMessage(
                                "LicenseInformation: back from LicenseCheck.DeauthorizeLicense, bRet is: " +
                                bRet.ToString());
                    }

                    if (bRet)
                    {
                        if (LicenseCheck.DebugLicensingMessages())
                            interaction.NotifyUserOfDebugMessage(
                                "LicenseInformation: about to call DeleteAuthTokenOnCurrentPC");
                        // The result becomes whether the token file is gone. With no stored token,
                        // bRet stays false and nothing is deleted.
                        bRet = DeleteAuthTokenOnCurrentPC(hdProduct);
                        if (LicenseCheck.DebugLicensingMessages())
                            interaction.NotifyUserOfDebugMessage(
                                "LicenseInformation: back from DeleteAuthTokenOnCurrentPC, bRet is: " +
                                bRet.ToString());
                    }
                }
                else
                {
                    AuthToken authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);

                    if (authToken != null)
                    {
                        // Allow trial users to continue their evaluation if the want to, otherwise ask them to enter a valid license key.
                        if (authToken.LicenseType == LicenseTypeEnum.Trial)
                        {
                            // bTrialLicense makes the method return false at the end, whatever the
                            // reminder leads to.
                            bTrialLicense = true;

                            // Display reminder.
                            LicenseCheck.CanContinueTrial = true;

                            RemindTrialUserDialog remindDlg = new RemindTrialUserDialog();

                            StillEvaluationgTrialLicense = true;
                            remindDlg.AuthToken = authToken;
                            remindDlg.ProductString = LicenseCheck.GetProductString(hdProduct);
                            remindDlg.StartPosition = FormStartPosition.CenterParent;

                            if ((DialogResult.OK == remindDlg.ShowDialog()) &&
                                (null != remindDlg.LicenseKey))
                            {
                                try
                                {
                                    LicenseKey licenseKey = remindDlg.LicenseKey;
                                    // The typed key is exchanged for a token. If that fails but
                                    // LicenseCheck.ContinuingTrial is set afterwards, the user
                                    // chose to keep the trial, and that counts as success.
                                    AuthToken tmpAuthToken = LicenseCheck.GetLicensedAuthToken(ref licenseKey,
                                                                                               hdProduct,
                                                                                               productId,
                                                                                               out errorMessage);
                                    if (tmpAuthToken != null)
                                    {
                                        authToken = tmpAuthToken;
                                        bRet = true;
                                    }
                                    else if (LicenseCheck.ContinuingTrial)
                                    {
                                        bRet = true;
                                    }
                                    else
                                    {
                                        if (0 == errorMessage.Length)
                                            errorMessage =
                                                "There was a problem connecting to the EvmeDex licensing server.";

                                        interaction.NotifyUserOfError(errorMessage);
                                    }
                                }
                                catch (CannotConnectException)
                                {
                                    // Offline fallback like the one in
                                    // VerifyExistingSoftwareLicense, except that
                                    // CalledFromDeauthorizeLicense is set and cancelling does not
                                    // set the exit flag.
                                    AuthTokenDialog authTokenDialog = new AuthTokenDialog(hdProduct, productId);
                                    authTokenDialog.ProductString = LicenseCheck.GetProductString(hdProduct);
                                    authTokenDialog.LicenseKey = remindDlg.LicenseKey;
                                    authTokenDialog.AuthToken = authToken;
                                    authTokenDialog.MachineKey = authToken.MachineKey;
                                    authTokenDialog.StartPosition = FormStartPosition.CenterParent;
                                    authTokenDialog.CalledFromDeauthorizeLicense = true;

                                    if (DialogResult.OK == authTokenDialog.ShowDialog())
                                    {
                                        // A trial code cannot replace a trial. A code that differs
                                        // from the stored token is stored, and the same code
                                        // counts as success without a write.
                                        if (authTokenDialog.AuthToken.LicenseType == LicenseTypeEnum.Trial)
                                        {
                                            interaction.NotifyUser("The authorization code you entered cannot be used to activate a trial license.");
                                            bRet = false;
                                        }
                                        else if (authToken.ToString() != authTokenDialog.AuthToken.ToString())
                                        {
                                            authToken = authTokenDialog.AuthToken;
                                            bRet = StoreAuthTokenOnCurrentPC(hdProduct, authToken);
                                        }
                                        else
                                        {
                                            bRet = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                            bRet = AttemptLicenseDeauthorization(hdProduct, authToken, interaction);
                    }
                }
            }
            catch (CannotConnectException ex)
            {
                // Catches connection failures that the reminder path does not handle itself, such
                // as from the headless DeauthorizeLicense call. The support text is appended, and
                // the message is shown only with UI.
                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage("LicenseInformation: exception occurred: " +
                                                         ex.Message);
                errorMessage = String.Format(
                    "Unable to connect to the Internet to deauthorize your license key. For more information, {0}",
                    RetrieveSupportInfo());

                if (LicenseUIEnabled)
                    interaction.NotifyUserOfError(errorMessage);

                bRet = false;
            }
            catch (Exception ex2)
            {
                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage("LicenseInformation: exception occurred: " +
                                                         ex2.Message);
                errorMessage = String.Format(
                    "An unexpected error occurred while deauthorizing your license key. For more information, {0}",
                    RetrieveSupportInfo());

                if (LicenseUIEnabled)
                    interaction.NotifyUserOfError("EvmeDex License Deauthorization Failed\n\n" + errorMessage);

                bRet = false;
            }

            // The success message is skipped when ContinuingTrial shows the user kept the trial.
            // The return value is forced to false either way.
            if (bRet && bTrialLicense)
            {
                if (!LicenseCheck.ContinuingTrial)
                    interaction.NotifyUser("Your license key has been authorized on this machine.");

                bRet = false; //never exit trial learn users or developers
            }

            if (LicenseCheck.DebugLicensingMessages())
                interaction.NotifyUserOfDebugMessage("LicenseInformation: about to return, bRet is: " + bRet.ToString());

            // Clears both trial flags on normal exits; the early return for None skips this.
            LicenseCheck.ContinuingTrial = false;
            LicenseCheck.CanContinueTrial = false;

            return bRet;
        }

        /// <summary>
        /// Creates a RestClient for one connectivity check and disposes it as soon as the check
        /// returns.
        /// </summary>
        internal static bool CheckLicenseServerConnection()
        {
            using (RestClient restClient = new RestClient())
            {
                return restClient.CheckLicenseServerConnection();
            }
        }

        /// <summary>
        /// Shows the license details through the UI. Only when the user asks to shut down and the
        /// deauthorization fully succeeds does it set LicenseWasDeauthorized, which makes later
        /// verification in this process fail.
        /// </summary>
        private static bool AttemptLicenseDeauthorization(
            LicenseCheck.SoftwareProduct hdProduct,
            AuthToken authToken,
            ILicenseCheckUI interaction)
        {
            bool bShutDownRequested;

            interaction.ShowLicenseInfo(hdProduct, authToken, LicenseWasDeauthorized, out bShutDownRequested);

            if (bShutDownRequested && ExecuteLicenseDeauthorization(hdProduct, authToken, interaction))
            {
                LicenseWasDeauthorized = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the server to deauthorize the token and shows connection or other errors to the
        /// user. The local token file is deleted only after the server reports success, so a false
        /// result from either step gives false.
        /// </summary>
        private static bool ExecuteLicenseDeauthorization(
            LicenseCheck.SoftwareProduct hdProduct,
            AuthToken authToken,
            ILicenseCheckUI interaction)
        {
            bool bLicenseDeauthorized;

            try
            {
                bLicenseDeauthorized = LicenseCheck.DeauthorizeLicense(authToken);
            }
            catch (CannotConnectException)
            {
                string strTmp = String.Format(
                    "Unable to connect to the Internet to deauthorize your license key. For more information, {0}",
                    RetrieveSupportInfo());
                interaction.NotifyUserOfError(strTmp);
                bLicenseDeauthorized = false;
            }
            catch (Exception)
            {
                string strTmp = String.Format(
                    "An unexpected error occurred while deauthorizing your license key. For more information, {0}",
                    RetrieveSupportInfo());
                interaction.NotifyUserOfError(strTmp);
                bLicenseDeauthorized = false;
            }

            if (bLicenseDeauthorized)
                bLicenseDeauthorized = DeleteAuthTokenOnCurrentPC(hdProduct);

            return bLicenseDeauthorized;
        }

        #endregion

        #region DeauthorizeLicenseExt

        internal static bool DeauthorizeLicenseEx(string strProduct,
                                                  int productId,
                                                  out string errorMessage,
                                                  ILicenseCheckUI interaction)
        {
            // With UI off, LicenseInformation takes its branch that deauthorizes on the server and
            // deletes the token, instead of showing dialogs.
            LicenseUIEnabled = false;
            return LicenseInformation(ConvertSoftwareProduct(strProduct), productId, out errorMessage, interaction);
        }

        #endregion

        #region RetrieveLicenseInfoExt

        /// <summary>
        /// Fills the four out strings from the stored token and leaves them empty when there is
        /// none. Returns false only if an exception escapes. A token whose expiration equals
        /// LicenseCheck.BaseDate is exchanged with the server first, and the replacement is checked
        /// and stored. If the exchange fails, every output stays empty except licenseKey, which
        /// keeps the old key.
        /// </summary>
        internal static bool RetrieveLicenseInfo(LicenseCheck.SoftwareProduct hdProduct,
                                                 int productId,
                                                 out string licenseKey,
                                                 out string expirationDate,
                                                 out string licenseType,
                                                 out string machineKey,
                                                 ILicenseCheckUI interaction)
        {
            LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

            bool bRet = true;

            if (null == LicenseCheck.MachineKey)
            {
                LicenseCheck.MachineKey = new MachineKey();
                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage("RetrieveLicenseInfo: the machine key was generated: " +
                                                         LicenseCheck.MachineKey.ToString());
            }

            licenseKey = String.Empty;
            expirationDate = String.Empty;
            licenseType = String.Empty;
            machineKey = String.Empty;

            try
            {
                string errorMessage = String.Empty;
                AuthToken authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);

                if (authToken != null && authToken.ExpirationDate == LicenseCheck.BaseDate)
                {
                    // this is a local authorization machine token, go ahead and contact licensing server so that it 
                    // has a record of this computer and the users who are activating this computer
                    licenseKey = authToken.LicenseKey.ToString();
                    RestClient restClient;
                    // A debug server URL, when configured, replaces the default endpoint of the
                    // RestClient.
                    string url = LicenseCheck.DebugLicensingServer();
                    if (String.IsNullOrEmpty(url))
                    {
                        restClient = new RestClient();
                    }
                    else
                    {
                        restClient = new RestClient(url);
                    }

                    string newAuthTokenString = LicenseCheck.GetNewAuthToken(
                        restClient,
                        authToken.LicenseKey,
                        productId,
                        LicenseCheck.MachineKey,
                        ref errorMessage);

                    if (!String.IsNullOrEmpty(newAuthTokenString))
                    {
                        authToken = new AuthToken(newAuthTokenString);
                        // Validate returns null for a well-formed token. An invalid replacement is
                        // discarded rather than stored. errorMessage is local and is not returned
                        // to the caller.
                        errorMessage = authToken.Validate();
                        if (errorMessage != null)
                        {
                            newAuthTokenString = String.Empty;
                            authToken = null;
                        }
                        else
                            StoreAuthTokenOnCurrentPC(hdProduct, authToken);
                    }
                    else
                        authToken = null;
                }

                if (authToken != null)
                {
                    licenseKey = authToken.LicenseKey.ToString();
                    // Long date format "D" of the current culture, the same format used in the
                    // expiry message.
                    expirationDate = authToken.ExpirationDate.ToString("D");
                    licenseType = authToken.LicenseType.ToString();
                    machineKey = authToken.MachineKey.ToString();
                }
            }
            catch (Exception)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Reads the product's .auth file from the path built by BuildFullAuthPath, which creates
        /// the shared folder if needed, and parses its text into an AuthToken. Returns null for
        /// None, for a missing file, or for any read or parse exception.
        /// </summary>
        public static AuthToken RetrieveAuthTokenOnCurrentPC(LicenseCheck.SoftwareProduct hdProduct)
        {
            if (hdProduct == LicenseCheck.SoftwareProduct.None)
                return null;

            LicenseCheck.EvmeDexSoftwareProduct = hdProduct;
            AuthToken authToken = null;

            string strFullPath = BuildFullAuthPath(hdProduct);

            try
            {
                if (strFullPath != null &&
                    File.Exists(strFullPath))
                {
                    authToken = new AuthToken(File.ReadAllText(strFullPath));
                }
                else
                    authToken = null;
            }
            catch (Exception)
            {
                authToken = null;
            }
            
            return authToken;
        }

        #endregion

        #region Misc routines

        /// <summary>
        /// Builds a new MachineKey on each call and leaves the cached LicenseCheck.MachineKey
        /// untouched.
        /// </summary>
        internal static string GetNewMachineKeyString()
        {
            MachineKey machineKey = new MachineKey();
            return machineKey.ToString();
        }

        #endregion

        #region RetrieveLicenseKeyExt

        /// <summary>
        /// Returns the stored license key, or an empty string when there is no token, the token is
        /// an expired Trial or ValueAddPack, its product id is neither 0 nor productId, or anything
        /// throws. It also sets LicenseUIEnabled to false for the rest of the process.
        /// </summary>
        internal static string RetrieveLicenseKey(string strProduct, int productId, ILicenseCheckUI interaction)
        {
            string licenseKeyStr = String.Empty;

            try
            {
                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage("RetrieveLicenseKey: just entered, strProduct is: " +
                                                         strProduct +
                                                         " and productId is: " + productId.ToString());

                LicenseUIEnabled = false;

                AuthToken authToken = RetrieveAuthTokenOnCurrentPC(ConvertSoftwareProduct(strProduct));
                if (authToken != null)
                {
                    if (LicenseCheck.DebugLicensingMessages())
                        interaction.NotifyUserOfDebugMessage(
                            "RetrieveLicenseKey: just called RetrieveAuthTokenOnCurrentPC, and authToken is not null");

                    // This empty branch makes expired Trial and ValueAddPack tokens return an
                    // empty string. Because the check uses Today, the key is still returned on the
                    // expiration date itself.
                    if ((authToken.LicenseType == LicenseTypeEnum.Trial ||
                         authToken.LicenseType == LicenseTypeEnum.ValueAddPack) &&
                        (DateTime.Today > authToken.ExpirationDate))
                    {
                    }
                    else if (authToken.ProductId == 0 || authToken.ProductId == productId)
                    {
                        licenseKeyStr = authToken.LicenseKey.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                if (LicenseCheck.DebugLicensingMessages())
                    interaction.NotifyUserOfDebugMessage(
                        "RetrieveLicenseKey: exception occurred: " + ex.Message);
            }

            if (LicenseCheck.DebugLicensingMessages())
                interaction.NotifyUserOfDebugMessage("RetrieveLicenseKey: exiting, ret is: " + licenseKeyStr);

            return licenseKeyStr;
        }

        #endregion

        #region Retrieve contact information, some is used in dialogs and some by external callers

        internal static string RetrieveSalesPhoneNumber()
        {
            return "(800) 555-0100 (US) | +44 20 7946 0100 (INTL)";
        }

        internal static string RetrieveSalesEmail()
        {
            return "sales@vendor.example";
        }

        internal static string RetrieveSalesUrl()
        {
            return "www.vendor.example";
        }

        /// <summary>
        /// Combines the sales email and phone text into one sentence fragment, used to end a longer
        /// message.
        /// </summary>
        internal static string RetrieveSalesInfo()
        {
            return String.Format("please contact us today via email {0} or phone {1}",
                                 RetrieveSalesEmail(), RetrieveSalesPhoneNumber());
        }

        internal static string RetrieveSupportUrl()
        {
            return "www.vendor-support.example/support";
        }

        internal static string RetrieveSupportPhoneNumber()
        {
            // Picks one of two support numbers depending on the registry check below.
            if (IsNorthAmericanInstallation())
                return "800-555-0199";
            else
                return "020 7946 0999 (U.K.) or +44 20 7946 0998 (Int'l)";
        }

        internal static string RetrieveSupportEmail()
        {
            return "support@vendor.example";
        }

        /// <summary>
        /// Used as the ending of the error messages on the deauthorization paths.
        /// </summary>
        internal static string RetrieveSupportInfo()
        {
            return String.Format("EvmeDex Support details can be found here {0}",
                                 RetrieveSupportUrl());
        }

        /// <summary>
        /// Reads the Contact value under the provider key in HKLM. Returns false only when that
        /// value is a string without the substring searched for below; a missing key, a missing
        /// value or a value that is not a string gives true.
        /// </summary>
        internal static bool IsNorthAmericanInstallation()
        {
            bool bRet = true;

            RegistryKey regKeyProvider = Registry.LocalMachine.OpenSubKey(@"Software\EvmeDex\EvmeDex\Provider");

            if (null != regKeyProvider)
            {
                object objContact = regKeyProvider.GetValue("Contact");
                if (objContact is String)
                {
                    if (((String) objContact).IndexOf("(800)") == -1)
                        bRet = false;
                }
            }

            return bRet;
        }

        #endregion

        #region File and disk access methods

        /// <summary>
        /// Replaces the product's token file with the token's string form and returns false on any
        /// exception. Storing a non-trial token also removes the trial eval marker through
        /// LicenseCheck.RemoveEvalToken; a trial token leaves the marker in place.
        /// </summary>
        internal static bool StoreAuthTokenOnCurrentPC(LicenseCheck.SoftwareProduct hdProduct, AuthToken authToken)
        {
            LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

            bool bRet = true;

            string strAuthTokenPath = BuildFullAuthPath(hdProduct);

            if (strAuthTokenPath != null)
            {
                try
                {
                    // The old file is deleted before writing, so the new file is created fresh.
                    if (File.Exists(strAuthTokenPath))
                        File.Delete(strAuthTokenPath);

                    File.WriteAllText(strAuthTokenPath, authToken.ToString());

                    // Gives the account named "Everyone" full control of the file, so every user
                    // account can later rewrite or delete it. This rule is resolved by account
                    // name, unlike the folder rule in BuildFullAuthPath, which uses the world SID.
                    FileSecurity fileSecurity = File.GetAccessControl(strAuthTokenPath);
                    fileSecurity.SetAccessRule(new FileSystemAccessRule("Everyone", // IdentityReference
                                                                        FileSystemRights.FullControl,
                                                                        AccessControlType.Allow));
                    File.SetAccessControl(strAuthTokenPath, fileSecurity);
                    bRet = true;

                    // Since at this point we've stored a non-trial authToken, remove the trial evaluation token if it exits.
                    if (authToken.LicenseType != LicenseTypeEnum.Trial)
                        LicenseCheck.RemoveEvalToken(hdProduct);
                }
                catch (Exception)
                {
                    bRet = false;
                }
            }
            else
                bRet = false;

            return bRet;
        }

        /// <summary>
        /// Matches the name case-insensitively against five enum member names. Anything else,
        /// including null, maps to None, which makes most callers fail early.
        /// </summary>
        private static LicenseCheck.SoftwareProduct ConvertSoftwareProduct(string strProduct)
        {
            LicenseCheck.SoftwareProduct hdProduct = LicenseCheck.SoftwareProduct.None;

            if (String.Equals(strProduct, LicenseCheck.SoftwareProduct.EvmeDexDeveloper.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                hdProduct = LicenseCheck.SoftwareProduct.EvmeDexDeveloper;
            }
            else if (String.Equals(strProduct, LicenseCheck.SoftwareProduct.EvmeDexDeveloperLE.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                hdProduct = LicenseCheck.SoftwareProduct.EvmeDexDeveloperLE;
            }
            else if (String.Equals(strProduct, LicenseCheck.SoftwareProduct.EvmeDexUser.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                hdProduct = LicenseCheck.SoftwareProduct.EvmeDexUser;
            }
            else if (String.Equals(strProduct, LicenseCheck.SoftwareProduct.EvmeDexAuthor.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                hdProduct = LicenseCheck.SoftwareProduct.EvmeDexAuthor;
            }
            else if (String.Equals(strProduct, LicenseCheck.SoftwareProduct.EvmeDexCore.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                hdProduct = LicenseCheck.SoftwareProduct.EvmeDexCore;
            }

            return hdProduct;
        }

        /// <summary>
        /// Succeeds when the file is absent afterwards, so deleting a token that never existed
        /// returns true. A null path or an IO exception returns false.
        /// </summary>
        internal static bool DeleteAuthTokenOnCurrentPC(LicenseCheck.SoftwareProduct hdProduct)
        {
            LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

            bool bRet;

            string strAuthTokenPath = BuildFullAuthPath(hdProduct);
            if (strAuthTokenPath != null)
            {
                try
                {
                    if (File.Exists(strAuthTokenPath))
                        File.Delete(strAuthTokenPath);
                    bRet = !File.Exists(strAuthTokenPath);
                }
                catch (Exception)
                {
                    bRet = false;
                }
            }
            else
                bRet = false;

            return bRet;
        }

        /// <summary>
        /// Returns the product's token path in the machine-wide application data folder, named
        /// after the enum value plus ".auth". If the folder does not exist, it is created and the
        /// world SID is given read, write, delete and attribute rights, inherited by files and
        /// subfolders. An existing folder keeps its current access rules.
        /// </summary>
        private static string BuildFullAuthPath(LicenseCheck.SoftwareProduct hdProduct)
        {
            LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

            string sAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            sAppDataPath += @"\EvmeDex";

            if (!Directory.Exists(sAppDataPath))
            {
                Directory.CreateDirectory(sAppDataPath);

                // Use the most well-known security identifier, which allows anyone to do anything with the folder.
                // On a Windows Server machine, "Everyone" is not the same as everyone and doesn't allow anonymous
                // users to do anything with the folder, which breaks the system.
                DirectorySecurity ds = Directory.GetAccessControl(sAppDataPath);
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                ds.AddAccessRule(new FileSystemAccessRule(everyone, 
                    FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData |
                    FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes |
                    FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes |
                    FileSystemRights.WriteAttributes | FileSystemRights.Delete |
                    FileSystemRights.ReadPermissions | FileSystemRights.Synchronize,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                Directory.SetAccessControl(sAppDataPath, ds);
            }

            // Example: for the product EvmeDexUser this returns the folder path plus
            // "EvmeDexUser.auth"; None gives "None.auth".
            return Path.Combine(sAppDataPath, hdProduct.ToString() + ".auth");
        }

        private static bool IsAuthTokenFileLocked(LicenseCheck.SoftwareProduct hdProduct)
        {
            LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

            string strFullPath = BuildFullAuthPath(hdProduct);
            return IsFileLocked(strFullPath);
        }

        /// <summary>
        /// Tries to open an existing file for exclusive read and write access. Any failure counts
        /// as locked, not only a sharing violation, and a missing file counts as unlocked.
        /// </summary>
        private static bool IsFileLocked(string fileName)
        {
            bool bLocked = false;

            FileStream fs = null;

            try
            {
                FileInfo fi = new FileInfo(fileName);
                if (fi.Exists)
                    fs = fi.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException ex)
            {
                bLocked = true;
                System.Diagnostics.Trace.WriteLine(
                    "LicenseCheckWorkflow.IsFileLocked: IOException occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                bLocked = true;
                System.Diagnostics.Trace.WriteLine(
                    "LicenseCheckWorkflow.IsFileLocked: Exception occurred: " + ex.Message);
            }
            finally
            {
                // The test handle is closed here, so this check does not itself keep the file
                // locked.
                if (null != fs)
                    fs.Close();
            }

            return bLocked;
        }

        /// <summary>
        /// Joins the method name, the exception message and the stack trace into one entry. The
        /// lines of a multi-line stack trace become separate log lines because the writer splits on
        /// '\n'.
        /// </summary>
        internal static bool WriteInstallationErrorMessage(Exception ex1, string methodName)
        {
            return WriteInstallationErrorMessage(String.Format("{0}: An exception was thrown: {1}\n Stack Trace: {2}",
                methodName, ex1.Message, ex1.StackTrace));
        }

        /// <summary>
        /// Appends an entry stamped with the current time, plus RestClient.LastUrl when set, to the
        /// named file in the shared folder; with no name given, that is the installation error log
        /// read by CheckAndReturnInstallationErrorMessage. Blank messages and any IO failure return
        /// false.
        /// </summary>
        internal static bool WriteInstallationErrorMessage(string errorMessage, string fileName = null)
        {
            bool bWritten = false;

            try
            {
                if (String.IsNullOrWhiteSpace(errorMessage))
                    return bWritten;

                string sAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                sAppDataPath += @"\EvmeDex";

                if (!Directory.Exists(sAppDataPath))
                {
                    Directory.CreateDirectory(sAppDataPath);
                }

                string sFileName = fileName;
                if (String.IsNullOrEmpty(sFileName))
                    sFileName = "InstallErrorMessage.Txt";

                string sPath = Path.Combine(sAppDataPath, sFileName);

                // DateTime.Now.ToString() uses the current culture, so the timestamp format varies
                // between machines.
                string sError = DateTime.Now.ToString() + "\n" + errorMessage;

                if (!String.IsNullOrEmpty(RestClient.LastUrl))
                    sError += "\nLastUrl: " + RestClient.LastUrl;

                // Splitting on '\n' makes every line of the message a separate line in the file,
                // with the platform's line ending.
                File.AppendAllLines(sPath, sError.Split('\n'));
                bWritten = true;
            }
            catch (Exception)
            {
            }

            return bWritten;
        }

        /// <summary>
        /// Returns the installation error log's text and then deletes the file, so each recorded
        /// message is returned once. Errors are swallowed and give an empty string; if only the
        /// deletion fails, the text is still returned and the file stays in place.
        /// </summary>
        private static string CheckAndReturnInstallationErrorMessage()
        {
            string sReturnMessage = string.Empty;

            try
            {
                string sAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                sAppDataPath += @"\EvmeDex";

                if (!Directory.Exists(sAppDataPath))
                {
                    Directory.CreateDirectory(sAppDataPath);
                }

                string sErrorFile = Path.Combine(sAppDataPath, "InstallErrorMessage.Txt");

                if (File.Exists(sErrorFile))
                {
                    sReturnMessage = File.ReadAllText(sErrorFile);
                    File.Delete(sErrorFile);
                }
            }
            catch (Exception)
            {
            }

            return sReturnMessage;
        }

        #endregion
    }

    #endregion
}
