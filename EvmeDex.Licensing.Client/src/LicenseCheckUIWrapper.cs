using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using EvmeDex.Licensing.Auth;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;

//UI-specific code for checking licensing

namespace EvmeDex.Licensing.Client {

	//This is a class that wraps up the functionality we want to support in this UI dialog approach
	public class LicenseCheckUIWrapper {
		/// <summary>
		/// Static constructor that sets up the default licensing state.
		/// </summary>
		static LicenseCheckUIWrapper() {
			// Static state lasts for the whole process; each public entry point creates MachineKey
			// on first use.
			LicenseWasDeauthorized = false;
			LicenseUIEnabled = true;

			// AutoFlush makes trace lines reach their listeners right away, without waiting for an
			// explicit flush.
			Trace.AutoFlush = true;

			TrialUserHasBeenReminded = false;
			LicenseCheck.MachineKey = null;
			StillEvaluationgTrialLicense = false;
		}

		static public bool LicenseWasDeauthorized { get; private set; }

		static public bool TrialUserHasBeenReminded { get; private set; }

		static public bool LicenseUIEnabled { get; set; }

		static public bool StillEvaluationgTrialLicense { get; private set; }

		#region Public methods

		/// <summary>
		/// Activates the license encapsulated in the License Key provided.
		/// </summary>
		/// <param name="hdProduct">The new software license</param>
		/// <param name="licenseKeyStr">The license key (possibly empty indicating new-style evaluation license).</param>
		/// <param name="productId">The product ID of the EvmeDex product being licensed.</param>
		/// <param name="errorMessage">On return, contains the error message, if any.</param>
		/// <returns><em>true</em> if the new software license was accepted; <em>false</em> otherwise.</returns>
		static public bool GetNewSoftwareLicense(LicenseCheck.SoftwareProduct hdProduct, string licenseKeyStr, int productId, out string errorMessage) {

			// The out parameter must be set before the early return for None.
			errorMessage = string.Empty;

			if (LicenseCheck.DebugLicensingMessages()) {
				MessageBox.Show("Entered GetNewSoftwareLicense");
			}

			if (null == LicenseCheck.MachineKey) {
				LicenseCheck.MachineKey = new MachineKey();
			}

			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

			bool bEval = false;
			bool bRet = true;

			if (LicenseCheck.SoftwareProduct.None == hdProduct) {
				return false;
			}

			LicenseCheck.ProductId = productId;

			LicenseKey licenseKey = null;

			//If licenseKeyStr is an empty string, then the user wants to use evaluation licensing
			if (string.IsNullOrWhiteSpace(licenseKeyStr)) {
				if (LicenseUIEnabled) {
					var licenseDialog = new LicenseKeyEntryDialog() { ProductId = productId };
					string strText = licenseDialog.LicenseKeyEntryLabel.Text;
					string strProduct = LicenseCheck.GetProductString(hdProduct);
					// The label text is used as a format string. {0} receives the product name,
					// and any other unescaped brace would make string.Format throw.
					licenseDialog.LicenseKeyEntryLabel.Text = string.Format(strText, strProduct);

					// Reading the installer message deletes its file, so it is shown only once.
					var msg = CheckAndReadInstallationErrorMessage();
					if (!string.IsNullOrEmpty(msg)) {
						licenseDialog.ErrorMessageText = "A licensing problem occurred during installation: " + msg;
					}

					licenseDialog.StartPosition = FormStartPosition.CenterParent;
					licenseDialog.ShowDialog();
					if (licenseDialog.IsValid) {
						licenseKey = licenseDialog.LicenseKey;
					}
					// Cancel marks the whole program as exiting, which skips every later licensing
					// step.
					if (DialogResult.Cancel == licenseDialog.DialogResult) {
						LicenseCheck.ExitingEvmeDex = true;
						bRet = false;
					}
				}
			}
			else {
				licenseKeyStr = licenseKeyStr.Trim(); //remove leading and trailing whitespace before we create a LicenseKey from this string.
				licenseKey = new LicenseKey(licenseKeyStr);
				string licenseKeyValidationError = licenseKey.Validate();
				// The detailed validation text is replaced by a generic message.
				if (null != licenseKeyValidationError) {
					errorMessage = "The license key you entered is not valid.";
					LicenseCheck.ExitingEvmeDex = true;
					licenseKey = null;
				}
			}

			// ExitingEvmeDex is static and nothing in this class clears it, so once a cancel or an
			// invalid key sets it, this method returns false on every later call in the process.
			if (!LicenseCheck.ExitingEvmeDex) {

				AuthToken authToken = null;
				bool bUserHasEvalToken = false;

				try {

					// A null key here means the user closed the entry dialog without a valid key
					// (but did not cancel), or there was no UI and the key was empty. Either way
					// it falls back to a trial, which is allowed only once per product on this
					// machine.
					if (null == licenseKey) {

						if (false == LicenseCheck.AlreadyHasEvalToken(hdProduct, productId)) {
							licenseKey = LicenseKey.FreeTrialLicenseKey;
							bEval = true;
						}
						else {
							if (LicenseUIEnabled) {
								MessageBox.Show("A trial license (with an empty license key) cannot be used on this machine because a trial license was already used previously", "EvmeDex Licensing");
							}
							else {
								errorMessage = "Your 30 day trial period has expired. To continue using the software, you must enter a valid software license key.";
							}
							bUserHasEvalToken = true;
							bRet = false;
						}
					}

					if (null != licenseKey) {
						if (LicenseCheck.DebugLicensingMessages()) {
							MessageBox.Show("GetNewSoftwareLicense: calling GetLicensedAuthToken");
						}
						// A silent trial never contacts the server; a placeholder token is made
						// and saved locally.
						if (bEval && !LicenseUIEnabled) {
							authToken = LicenseCheck.CreateAndSaveDummyAuthToken(licenseKey, productId);
						}
						else {
							// The key is passed by ref, so the call may replace it.
							authToken = LicenseCheck.GetLicensedAuthToken(ref licenseKey, hdProduct, productId, out errorMessage);
						}
						bRet = (null == authToken) ? false : true;
						if (null != authToken) {
							if (LicenseCheck.DebugLicensingMessages()) {
								MessageBox.Show("GetNewSoftwareLicense: called GetLicensedAuthToken, and authToken is not null");
							}
						}
						else if (!LicenseCheck.ExitingEvmeDex) {
							//We'll get here if there was a problem with the license key, like it was previously authorized for 
							//a different product or it's expired or it's invalid.
							//We need to prompt the user and allow them to re enter the license key

							if(errorMessage.Length == 0) {
								errorMessage = "There was a problem connecting to the EvmeDex licensing server";
							}
							if (LicenseUIEnabled) {
								MessageBox.Show(errorMessage, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
								// Cleared once shown, so the same text is not shown again or
								// returned.
								errorMessage = string.Empty;
								var licenseDialog = new LicenseKeyEntryDialog() { ProductId = productId };
								string strText = licenseDialog.LicenseKeyEntryLabel.Text;
								string strProduct = LicenseCheck.GetProductString(hdProduct);
								licenseDialog.LicenseKeyEntryLabel.Text = string.Format(strText, strProduct);
								licenseDialog.StartPosition = FormStartPosition.CenterParent;
								licenseDialog.ShowDialog();
								if (licenseDialog.IsValid) {
									licenseKey = licenseDialog.LicenseKey;
								}

								if (DialogResult.Cancel == licenseDialog.DialogResult) {
									LicenseCheck.ExitingEvmeDex = true;
								}
								else {
									//if the user did not enter a license key, fall back to a trial license
									if (null == licenseKey) {
										if (false == LicenseCheck.AlreadyHasEvalToken(hdProduct, productId)) {
											licenseKey = LicenseKey.FreeTrialLicenseKey;
											bEval = true;
										}
										else {
											if (LicenseUIEnabled) {
												MessageBox.Show("A trial license (with an empty license key) cannot be used on this machine because a trial license was already used previously", "EvmeDex Licensing");
												bUserHasEvalToken = true;
											}
										}
									}
									if (!bUserHasEvalToken) {
										authToken = LicenseCheck.GetLicensedAuthToken(ref licenseKey, hdProduct, productId, out errorMessage);
										if (null == authToken) {
											if (errorMessage.Length == 0) {
												errorMessage = "There was a problem connecting to the EvmeDex licensing server";
											}
											MessageBox.Show(errorMessage, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
										}
									}
								}
							}
							else {
								bRet = false;
							}
						}
					}
				}
				catch (CannotConnectException) {
					if (bEval) {
						LicenseCheck.CreateAndSaveDummyAuthToken(licenseKey, productId);
						bRet = true;
					}
					else if (LicenseUIEnabled) {
						var dlg = new AuthTokenDialog(hdProduct, productId) { LicenseKey = licenseKey, MachineKey = LicenseCheck.MachineKey, StartPosition = FormStartPosition.CenterParent };
						DialogResult dlgResult = dlg.ShowDialog();
						if (DialogResult.OK == dlgResult) {
							authToken = dlg.AuthToken;
							bRet = LicenseCheck.CheckExistingAuthToken(authToken, productId, LicenseCheck.MachineKey, ref errorMessage);
							if (bRet) {
								//save it to the authorization token file
								bRet = StoreAuthTokenOnCurrentPC(hdProduct, authToken);
							}
							else {
								MessageBox.Show(errorMessage, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
						}
						else {
							LicenseCheck.ExitingEvmeDex = true;
						}

					}
					else {
						LicenseCheck.CreateAndSaveDummyAuthToken(licenseKey, productId);
						errorMessage = "The internet connection failed, and the licensing information could not be retrieved.";
					}
				}
				catch (Exception) {
					bRet = false;
					errorMessage = string.Format("When attempting to get a new software license, a general exception occurred.");
				}
			}
			else {
				bRet = false;
			}
			if (LicenseCheck.DebugLicensingMessages()) {
				string strDbg = string.Format("GetNewSoftwareLicense: soon returning, bRet is: {0}, and errorMessage is: {1}", bRet, errorMessage);
				MessageBox.Show(strDbg);
			}
			bool bWritten = false;
			// Failure text is written to a file only in the silent (installer) mode; the next
			// launch with UI reads it back and shows it in the key entry dialog, and the read
			// deletes the file.
			if (!bRet && !LicenseUIEnabled && !string.IsNullOrEmpty(errorMessage)) {
				bWritten = WriteInstallationErrorMessage(errorMessage);
				if (LicenseCheck.DebugLicensingMessages()) {
					string dbgMsg = string.Format("GetNewSoftwareLicense: just called WriteInstallationErrorMessage, bWritten is: {0}", bWritten);
					MessageBox.Show(dbgMsg);
				}
			}
			// The confirmation appears only with UI, on success, and when the program is not
			// exiting.
			if (bRet && LicenseUIEnabled && !LicenseCheck.ExitingEvmeDex) {
				if (bEval) {
					MessageBox.Show("Your trial license has been accepted.", "EvmeDex Licensing");
				}
				else {
					MessageBox.Show("Your license key has been authorized.", "EvmeDex Licensing");
				}
			}

			return bRet;
		}

		/// <summary>
		/// LicenseUIEnabled is static and nothing in this class sets it back to true, so after any
		/// Ex call every later call in the process runs without dialogs.
		/// </summary>
		public static bool GetNewSoftwareLicenseEx(string strProduct, string licenseKeyStr, int productId, out string errorMessage) {
			LicenseUIEnabled = false;
			var product = ConvertSoftwareProduct(strProduct);
			return GetNewSoftwareLicense(product, licenseKeyStr, productId, out errorMessage);
		}


		/// <summary>
		/// Verifies the current software license by checking the authorization token information.  The token is on server decrypted, 
		/// the EvmeDex product ID is used to retrieve the license key, the license key and machine key are in the authorization token,	
		/// and the software product is provided so that a completely earlier version of the software cannot be used with this product.
		/// The DLL checks to see if the authorization token has expired, if the license was feature limited, etc.
		/// </summary>
		/// <param name="hdProduct">The product to verify license for</param>
		/// <param name="productId">The product ID of the EvmeDex product being licensed.</param>
		/// <param name="errorMessage">On return, contains the error message, if any.</param>
		/// <returns><em>true</em> if the existing software license was accepted; <em>false</em> otherwise.</returns>
		static public bool VerifyExistingSoftwareLicense(LicenseCheck.SoftwareProduct hdProduct, int productId, out string errorMessage)
				 {

			errorMessage = string.Empty;

			if (null == LicenseCheck.MachineKey) {
				LicenseCheck.MachineKey = new MachineKey();
			}

			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

			//find out if the DLLs match up in terms of version
			var myDLL = Assembly.GetExecutingAssembly();
			var myVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(myDLL.Location);
			var directoryName = Path.GetDirectoryName(myDLL.Location);
			var otherDLL = Assembly.LoadFrom(Path.Combine(directoryName, "HDOpenXml.dll"));
			var otherVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(otherDLL.Location);
			if (false == myVersionInfo.FileVersion.Equals(otherVersionInfo.FileVersion)) {
				string strDbg = string.Format("The version of the EvmeDex Licensing DLLs does not match the version of the installed {0} software.",
					LicenseCheck.GetProductStringFromId(productId));
				MessageBox.Show(strDbg, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			} 

			// Reading the installer message deletes its file. The text becomes the starting error
			// message and is overwritten by VerifyAuthToken.
			errorMessage = CheckAndReadInstallationErrorMessage();

			AuthToken authToken = null;
			LicenseKey nonTrialLicenseKey = null;
			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;
			LicenseCheck.ProductId = productId;
			bool bRet = false;

			// After a deauthorization in this process, the check fails without reading the token
			// file.
			if (LicenseWasDeauthorized || LicenseCheck.SoftwareProduct.None == hdProduct) {
				bRet = false;
			}
			else {
				authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);
				// VerifyAuthToken takes the token by ref and may hand back a different one, so
				// prevToken keeps the copy read from disk; comparing the two strings shows whether
				// the server refreshed it and the file must be rewritten.
				AuthToken prevToken = authToken; //in case we need to compare say the eval license token with what ws entered
				if (null != authToken) {
					try {
						bRet = LicenseCheck.VerifyAuthToken(ref authToken, hdProduct, productId, out errorMessage);
						if (bRet) {
							if (authToken.ToString() != prevToken.ToString()) {
								//save it to the authorization token file
								bRet = StoreAuthTokenOnCurrentPC(hdProduct, authToken);
							}
							else {
								// The trial reminder is shown at most once per process, and only
								// with UI.
								if (LicenseTypeEnum.Trial == authToken.LicenseType
									 && LicenseUIEnabled
									 && !TrialUserHasBeenReminded
									) {
									LicenseCheck.CanContinueTrial = true;
									var remindTrialUserDialog = new RemindTrialUserDialog();
									StillEvaluationgTrialLicense = true;
									remindTrialUserDialog.AuthToken = authToken;
									remindTrialUserDialog.ProductString = LicenseCheck.GetProductString(hdProduct);
									remindTrialUserDialog.StartPosition = FormStartPosition.CenterParent;
									DialogResult result = remindTrialUserDialog.ShowDialog();
									if ((result == DialogResult.OK) && (remindTrialUserDialog.LicenseKey != null)) {
										nonTrialLicenseKey = remindTrialUserDialog.LicenseKey;
										AuthToken newAuthToken = LicenseCheck.GetLicensedAuthToken(ref nonTrialLicenseKey, hdProduct, productId, out errorMessage);
										if (null != newAuthToken) {
											authToken = newAuthToken;
											bRet = true;
										}
									}
									TrialUserHasBeenReminded = true;
								}
							}
						}
						else if (!LicenseCheck.ExitingEvmeDex && LicenseUIEnabled && null != authToken) {
							//Here it has failed because the authorization token has expired
							//(rather than the license key was not allowed). We want to prompt the user and
							//let them re-enter the license key (to see if it has been updated recently)
							if (DateTime.Today > authToken.ExpirationDate
								 && ((LicenseTypeEnum.Trial == authToken.LicenseType) || (LicenseTypeEnum.Temporary == authToken.LicenseType))) {
								var handleExpirationDialog = new HandleExpirationDialog();
								handleExpirationDialog.AuthToken = authToken;
								handleExpirationDialog.ProductString = LicenseCheck.GetProductString(hdProduct);
								handleExpirationDialog.StartPosition = FormStartPosition.CenterParent;
								if (handleExpirationDialog.ShowDialog() == DialogResult.OK) {
									errorMessage = string.Empty;
									nonTrialLicenseKey = handleExpirationDialog.LicenseKey;
									AuthToken newAt = LicenseCheck.GetLicensedAuthToken(ref nonTrialLicenseKey, hdProduct, productId, out errorMessage);
									if (null != newAt) {
										authToken = newAt;
										bRet = true;
									}
									else {
										if (errorMessage.Length == 0) {
											errorMessage = "There was a problem connecting to the EvmeDex licensing server";
										}
										MessageBox.Show(errorMessage, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
									}
								}
								else {
									// Declining the expiration dialog marks the program as
									// exiting.
									LicenseCheck.ExitingEvmeDex = true;
									bRet = false;
								}
							}
							else if (errorMessage.Length > 0) {
								MessageBox.Show(errorMessage, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
						}
					}
					catch (CannotConnectException) {
						bRet = false;
						if (LicenseUIEnabled) {
							var dlg = new AuthTokenDialog(hdProduct, productId);
							if (null != nonTrialLicenseKey) {
								dlg.LicenseKey = nonTrialLicenseKey;
							}
							else {
								dlg.LicenseKey = prevToken.LicenseKey;
							}
							if (StillEvaluationgTrialLicense) {
								dlg.AuthToken = authToken;
							}
							dlg.MachineKey = prevToken.MachineKey;
							dlg.StartPosition = FormStartPosition.CenterParent;
							DialogResult dlgResult = dlg.ShowDialog();
							if (DialogResult.OK == dlgResult) {
								if (StillEvaluationgTrialLicense
									 && authToken.ToString() == dlg.AuthToken.ToString()) {
									bRet = true;
								}
								else {
									if (StillEvaluationgTrialLicense
										 && (LicenseTypeEnum.Trial == dlg.AuthToken.LicenseType)
										 ) {
										MessageBox.Show("The authorization token you entered corresponds to a trial license, which is what you already have. Your license remains unchanged.", "EvmeDex Licensing");
										bRet = false;
									}
									else {
										authToken = dlg.AuthToken;
										bRet = StoreAuthTokenOnCurrentPC(hdProduct, authToken);
									}
								}
							}
							else {
								LicenseCheck.ExitingEvmeDex = true;
							}
						}
						else {
							// Offline without UI, a placeholder token is saved using the stored
							// key.
							LicenseCheck.CreateAndSaveDummyAuthToken(prevToken.LicenseKey, productId);
							errorMessage = "The internet connection failed, and the licensing information could not be retrieved.";
						}
					}
					catch (Exception ex) {
						bRet = false;
						errorMessage = "LicenseCheckUIWrapper.VerifyExistingSoftwareLicense: A general exception was thrown. ";
						Trace.WriteLine(string.Format("VerifyExistingSoftwareLicense: general exception occurred: {0}", ex.Message));
						if (LicenseUIEnabled) {
							MessageBox.Show(errorMessage, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
					}
					// The confirmation is shown only for a non-trial token that differs from the
					// one read from disk.
					if (   bRet
						 && (null != authToken)
						 && authToken.LicenseType != LicenseTypeEnum.Trial
						 && authToken.ToString() != prevToken.ToString()
						 && !LicenseCheck.SuppressLicenseAuthorizationMessage) {
						MessageBox.Show("Your license key has been authorized.", "EvmeDex Licensing");
					}
				}
				else if (LicenseUIEnabled) {
					// With UI and no token file, the full new-license flow runs with an empty key,
					// which opens the key entry dialog.
					bRet = GetNewSoftwareLicense(hdProduct, string.Empty, productId, out errorMessage);
				}
			}

			// A successful trial check records the eval marker, so a later empty key cannot start
			// a second trial.
			if (bRet && null != authToken && LicenseTypeEnum.Trial == authToken.LicenseType) {
				if (false == LicenseCheck.AlreadyHasEvalToken(hdProduct, productId)) {
					LicenseCheck.WriteEvalToken(hdProduct, productId);
				}
			}

			// These trial flags only last for one call; they are cleared on every path that
			// reaches this point.
			LicenseCheck.ContinuingTrial = false;
			LicenseCheck.CanContinueTrial = false;

			return bRet;
		}

		/// <summary>
		/// Verifies the current software license by checking the authorization token information.  The token is on server decrypted, 
		/// the EvmeDex product ID is used to retrieve the license key, the license key and machine key are in the authorization token,	
		/// and the software product is provided so that a completely earlier version of the software cannot be used with this product.
		/// The DLL checks to see if the authorization token has expired, if the license was feature limited, etc.
		/// </summary>
		/// <param name="strProduct">The string representation of the product to verify license for</param>
		/// <param name="productId">The product ID of the EvmeDex product being licensed.</param>
		/// <param name="errorMessage">On return, contains the error message, if any.</param>
		/// <returns><em>true</em> if the existing software license was accepted; <em>false</em> otherwise.</returns>
		public static bool VerifyExistingSoftwareLicenseEx(string strProduct, int productId, out string errorMessage) {
			LicenseUIEnabled = false;
			return VerifyExistingSoftwareLicense(ConvertSoftwareProduct(strProduct), productId, out errorMessage);
		}

		/// <summary>
		/// Deauthorizes the software license of the given product, or, for a trial license,
		/// lets the user enter a license key.
		/// </summary>
		/// <param name="hdProduct">The product to deauthorize the license for</param>
		/// <param name="productId">The product ID of the EvmeDex product being licensed.</param>
		/// <param name="errorMessage">On return, contains the error message, if any.</param>
		/// <returns><em>true</em> if the software license was deauthorized; <em>false</em> otherwise.</returns>
		static public bool LicenseInformation(LicenseCheck.SoftwareProduct hdProduct, int productId, out string errorMessage) {

			if (LicenseCheck.DebugLicensingMessages()) {
				MessageBox.Show("LicenseInformation: just entered");
			}

			if (null == LicenseCheck.MachineKey) {
				LicenseCheck.MachineKey = new MachineKey();
			}

			bool bIsTrialLicense = false;
			errorMessage = string.Empty;

			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;
			bool bRet = false;

			if (LicenseCheck.SoftwareProduct.None == hdProduct) {
				return bRet;
			}

			try {
				// Once deauthorized in this process, every later call only reports that state.
				if (LicenseWasDeauthorized) {
					if (LicenseCheck.DebugLicensingMessages()) {
						MessageBox.Show("LicenseInformation: LicenseWasDeauthorized is true.");
					}
					errorMessage = "Your EvmeDex license has been deauthorized.";
					if (LicenseUIEnabled) {
						MessageBox.Show(errorMessage, "EvmeDex Licensing");
					}
				}
				else if (IsAuthTokenFileLocked(hdProduct)) {
					if (LicenseCheck.DebugLicensingMessages()) {
						MessageBox.Show("LicenseInformation: IsAuthTokenFileLocked returned true.");
					}
					errorMessage = string.Format("Your EvmeDex software license cannot be deauthorized because EvmeDex cannot access the license information. For more information contact EvmeDex Support at {0}, {1}, or {2}", RetrieveSupportPhoneNumber(), RetrieveSupportEmail(), RetrieveSupportUrl());
					if (LicenseUIEnabled) {
						MessageBox.Show(errorMessage, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
				else if (!LicenseUIEnabled) {
					if (LicenseCheck.DebugLicensingMessages()) {
						MessageBox.Show("LicenseInformation: about to call RetrieveAuthTokenOnCurrentPC");
					}

					AuthToken authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);
					if (null != authToken) {

						if (LicenseCheck.DebugLicensingMessages()) {
							MessageBox.Show("LicenseInformation: about to call LicenseCheck.DeauthorizeLicense");
						}

						LicenseCheck.DeauthorizeLicense(authToken);
						bRet = true;

						if (LicenseCheck.DebugLicensingMessages()) {
							MessageBox.Show("LicenseInformation: back from LicenseCheck.DeauthorizeLicense, bRet is: " + bRet);
						}
					}

					if (bRet) {
						if (LicenseCheck.DebugLicensingMessages()) {
							MessageBox.Show("LicenseInformation: about to call DeleteAuthTokenOnCurrentPC");
						}

						//we want to remove the AuthToken file but not delete the license key
						bRet = DeleteAuthTokenOnCurrentPC(hdProduct);

						if (LicenseCheck.DebugLicensingMessages()) {
							MessageBox.Show("LicenseInformation: back from DeleteAuthTokenOnCurrentPC, bRet is: " + bRet);
						}
					}
				}
				else {
					// With UI, a trial token leads to the upgrade prompt. Any other token leads to
					// the deauthorize dialog, which only deletes the local file;
					// LicenseCheck.DeauthorizeLicense is called only on the silent path.
					AuthToken authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);
					if (null != authToken) {
						if (LicenseTypeEnum.Trial == authToken.LicenseType) {
							bIsTrialLicense = true;
							LicenseCheck.CanContinueTrial = true;

							var remindTrialUserDialog = new RemindTrialUserDialog();
							StillEvaluationgTrialLicense = true;
							remindTrialUserDialog.AuthToken = authToken;
							remindTrialUserDialog.ProductString = LicenseCheck.GetProductString(hdProduct);
							remindTrialUserDialog.StartPosition = FormStartPosition.CenterParent;
							DialogResult result = remindTrialUserDialog.ShowDialog();
							if ((result == DialogResult.OK) && (remindTrialUserDialog.LicenseKey != null)) {

								try {
									LicenseKey nonTrialLicenseKey = remindTrialUserDialog.LicenseKey;
									AuthToken newAuthToken = LicenseCheck.GetLicensedAuthToken(ref nonTrialLicenseKey, hdProduct, productId, out errorMessage);
									if (null != newAuthToken) {
										authToken = newAuthToken;
										bRet = true;
									}
									else if (LicenseCheck.ContinuingTrial) {
										//the user wants to continue the trial, so we'll continue.
										bRet = true;
									}
									else {
										if (errorMessage.Length == 0) {
											errorMessage = "There was a problem connecting to the EvmeDex licensing server";
										}
										MessageBox.Show(errorMessage, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Hand);
									}
								}
								catch (CannotConnectException) {
									var dlg = new AuthTokenDialog(hdProduct, productId);
									dlg.LicenseKey = remindTrialUserDialog.LicenseKey;
									dlg.AuthToken = authToken;
									dlg.MachineKey = authToken.MachineKey;
									dlg.StartPosition = FormStartPosition.CenterParent;
									dlg.CalledFromDeauthorizeLicense = true;
									DialogResult dlgResult = dlg.ShowDialog();
									if (DialogResult.OK == dlgResult) {
										if (LicenseTypeEnum.Trial == dlg.AuthToken.LicenseType) {
											MessageBox.Show("The authorization token you entered corresponds to a trial license, which is what you already have. Your license remains unchanged.", "EvmeDex Licensing");
											bRet = false;
										}
										else if (authToken.ToString() != dlg.AuthToken.ToString()) {
											authToken = dlg.AuthToken;
											bRet = StoreAuthTokenOnCurrentPC(hdProduct, authToken);
										}
										else {
											bRet = true;
										}
									}
								}
							}
						}
						else {
							//Only display the deauthorize dialog when an AT file is present.
							DeauthorizeLicenseDialog deauthorizeLicenseDlg = new DeauthorizeLicenseDialog();
							deauthorizeLicenseDlg.AuthorizationToken = authToken;
							deauthorizeLicenseDlg.StartPosition = FormStartPosition.CenterParent;
							DialogResult dialogResult = deauthorizeLicenseDlg.ShowDialog();
							if (dialogResult == DialogResult.Yes) {
								bRet = DeleteAuthTokenOnCurrentPC(hdProduct);
							}
							// Blocks VerifyExistingSoftwareLicense and LicenseInformation for the
							// rest of the process.
							if (bRet) {
								LicenseWasDeauthorized = true;
							}
						}
					}
				}
			}
			catch (CannotConnectException ex) {
				if (LicenseCheck.DebugLicensingMessages()) {
					MessageBox.Show("LicenseInformation: exception occurred: " + ex.Message);
				}
				errorMessage = string.Format("EvmeDex could not connect to the Internet to deauthorize your software license." +
					"For more information contact EvmeDex Support at {0}, {1}, or {2}", RetrieveSupportPhoneNumber(), RetrieveSupportEmail(), RetrieveSupportUrl());
				if (LicenseUIEnabled) {
					MessageBox.Show(errorMessage, "EvmeDex", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				bRet = false;
			}
			catch (Exception ex) {
				if (LicenseCheck.DebugLicensingMessages()) {
					MessageBox.Show("LicenseInformation: exception occurred: " + ex.Message);
				}
				errorMessage = string.Format("While deauthorizing your EvmeDex software license, a general exception occurred. For more information contact EvmeDex Support at {0}, {1}, or {2}", RetrieveSupportPhoneNumber(), RetrieveSupportEmail(), RetrieveSupportUrl());
				if (LicenseUIEnabled) {
					MessageBox.Show(errorMessage, "EvmeDex License Deauthorization Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				bRet = false;
			}
			// On the trial path, true is turned into false after the message, so a true return
			// always means the license was removed.
			if (bRet) {
				if (bIsTrialLicense) {
					if (!LicenseCheck.ContinuingTrial) {
						MessageBox.Show("Your license key has been authorized.", "EvmeDex");
					}
					bRet = false;
				}
			}

			if (LicenseCheck.DebugLicensingMessages()) {
				MessageBox.Show("LicenseInformation: about to return, bRet is: " + bRet);
			}

			LicenseCheck.ContinuingTrial = false;
			LicenseCheck.CanContinueTrial = false;
			return bRet;
		}

		/// <summary>
		/// Deauthorizes the software license of the given product without showing any UI.
		/// </summary>
		/// <param name="strProduct">The string representation of the software license</param>
		/// <param name="productId">The product ID of the EvmeDex product being licensed.</param>
		/// <param name="errorMessage">On return, contains the error message, if any.</param>
		/// <returns><em>true</em> if the software license was deauthorized; <em>false</em> otherwise.</returns>
		public static bool DeauthorizeLicenseEx(string strProduct, int productId, out string errorMessage) {
			LicenseUIEnabled = false;
			return LicenseInformation(ConvertSoftwareProduct(strProduct), productId, out errorMessage);
		}



		/// <summary>Gets the information about the license, if available.</summary>
		/// <param name="hdProduct">The product to retrieve information about.</param>
		/// <param name="productId">The product related to the license.</param>
		/// <param name="licenseKey">On return, contains the license key.</param>
		/// <param name="expirationDate">On return, contains the expiration date of the license.</param>
		/// <param name="licenseType">On return, contains the license type.</param>
		/// <param name="machineKey">On return, contains the machine key.</param>
		/// <returns><em>true</em> if the license information was successfully retrieved; <em>false</em> otherwise.</returns>
		static public bool RetrieveLicenseInfo(LicenseCheck.SoftwareProduct hdProduct, int productId,
			out string licenseKey, out string expirationDate, out string licenseType, out string machineKey) {

			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

			bool bResult = true;

			if (null == LicenseCheck.MachineKey) {
				LicenseCheck.MachineKey = new MachineKey();
			}

			licenseKey = string.Empty;
			expirationDate = string.Empty;
			licenseType = string.Empty;
			machineKey = string.Empty;

			try {

				string errorMessage = string.Empty;
				AuthToken authToken = RetrieveAuthTokenOnCurrentPC(hdProduct);

				// if this auth token contains a "permanent" expiration date, then it's one of the new authorization tokens;
				// so let's have the server convert it into a non-permanent token so it's completely transparent to the product
				if ((null != authToken) && (authToken.ExpirationDate == LicenseCheck.BaseDate)) {
					licenseKey = authToken.LicenseKey.ToString();

					RestClient client;
					// A non-empty debug server setting sends the request to that server instead of
					// the default.
					var debugServer = LicenseCheck.DebugLicensingServer();
					if(string.IsNullOrEmpty(debugServer)) {
						client = new RestClient();
					}
					else {
						client = new RestClient(debugServer);
					}
					string serializedAuthToken = LicenseCheck.GetNewAuthToken(client, authToken.LicenseKey, productId, LicenseCheck.MachineKey, ref errorMessage);

					if (!string.IsNullOrEmpty(serializedAuthToken)) {
						authToken = new AuthToken(serializedAuthToken);
						errorMessage = authToken.Validate();
						// Validate returns null for a valid token; any text is an error.
						if (null != errorMessage) {
							serializedAuthToken = string.Empty;
							authToken = null;
						}
						else {
							StoreAuthTokenOnCurrentPC(hdProduct, authToken);
						}
					}
					else {
						authToken = null;
					}
				}

				if (null != authToken) {
					licenseKey = authToken.LicenseKey.ToString();
					// The "D" pattern gives the long date in the current culture.
					expirationDate = authToken.ExpirationDate.ToString("D");
					licenseType = authToken.LicenseType.ToString();
					machineKey = authToken.MachineKey.ToString();
				}

			}
			catch (Exception) {
				bResult = false;
			}

			return bResult;
		}

		/// <summary>
		/// Returns null for None, for a missing or unreadable file, and for text the AuthToken
		/// constructor rejects.
		/// </summary>
		static public AuthToken RetrieveAuthTokenOnCurrentPC(LicenseCheck.SoftwareProduct hdProduct) {
			if (LicenseCheck.SoftwareProduct.None == hdProduct) {
				return null;
			}
			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

			AuthToken authToken = null;
			string fullPath = BuildFullAuthPath(hdProduct);
			try {
				if (null != fullPath) {
					string strAuthToken = File.ReadAllText(fullPath);
					authToken = new AuthToken(strAuthToken);
				}
				else {
					authToken = null;
				}
			}
			catch (Exception) {
				authToken = null;
			}
			return authToken;
		}

		static public string RetrieveLicenseKey(string strProduct, int productId) {
			string licenseKeyRet = string.Empty;

			try {

				if (LicenseCheck.DebugLicensingMessages()) {
					MessageBox.Show("RetrieveLicenseKey: just entered, strProduct is: " + strProduct + " and productId is: " + productId);
				}

				LicenseUIEnabled = false;

				AuthToken authToken = RetrieveAuthTokenOnCurrentPC(ConvertSoftwareProduct(strProduct));
				if (null != authToken) {

					if (LicenseCheck.DebugLicensingMessages()) {
						MessageBox.Show("RetrieveLicenseKey: just called RetrieveAuthTokenOnCurrentPC, and authToken is not null");
					}

					//get the license key return
					if ((!(LicenseTypeEnum.Trial == authToken.LicenseType
								|| LicenseTypeEnum.Temporary == authToken.LicenseType))
							|| (DateTime.Today <= authToken.ExpirationDate)
							) {
						// ProductId 0 marks a token not tied to any product, so it matches any
						// productId.
						if ((authToken.ProductId == 0) || (authToken.ProductId == productId))
							licenseKeyRet = authToken.LicenseKey.ToString();
					}

				}
			}
			catch (Exception ex) {
				if (LicenseCheck.DebugLicensingMessages()) {
					MessageBox.Show("RetrieveLicenseKey: exception occurred: " + ex.Message);
				}
			}

			if (LicenseCheck.DebugLicensingMessages()) {
				MessageBox.Show("RetrieveLicenseKey: exiting, ret is: " + licenseKeyRet);
			}

			return licenseKeyRet;
		}

		internal static string RetrieveSalesPhoneNumber() {
			if (IsNorthAmericanInstallation())
				return "800-555-0100";
			return "0800 000 0100 (U.K.) or +44 20 0000 0100 (International)";
		}
		internal static string RetrieveSalesEmail() {
			if (IsNorthAmericanInstallation())
				return "sales@vendor.example";
			return "sales@vendor-uk.example";
		}
		internal static string RetrieveSalesUrl() {
			return "www.vendor.example";
		}

		internal static string RetrieveSupportPhoneNumber() {
			if (IsNorthAmericanInstallation())
				return "800-555-0199";
			return "0800 000 0199 (U.K.) or +44 20 0000 0199 (Int'l)";
		}
		internal static string RetrieveSupportUrl() {
			return "www.vendor.example/support";
		}
		internal static string RetrieveSupportEmail() {
			if (IsNorthAmericanInstallation())
				return "support@vendor.example";
			return "support@vendor-uk.example";
		}
		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Defaults to North America when the registry key or the Contact value is missing or not a
		/// string. Only a Contact string without "(800)" switches to the other contacts.
		/// </summary>
		internal static bool IsNorthAmericanInstallation() {
			bool bIsNA = true;
			RegistryKey regKeyEvmeDexProvider = Registry.LocalMachine.OpenSubKey(@"Software\EvmeDex\EvmeDex\Provider");
			if (regKeyEvmeDexProvider != null) {
				object subValue = regKeyEvmeDexProvider.GetValue("Contact");
				if (subValue is string) {
					string strAddressInfo = subValue as string;
					if (strAddressInfo.IndexOf("(800)") == -1) {
						bIsNA = false;
					}
				}
			}
			return bIsNA;
		}

		/// <summary>
		/// Stores the authorization token for the product in the EvmeDex folder under the common application data folder.
		/// </summary>
		/// <param name="hdProduct">The environment to save this on</param>
		/// <param name="authToken">The authorization token to save</param>
		/// <returns><em>true</em> if the authorization token is saved on this PC successfully; <em>false</em> otherwise.</returns>
		internal static bool StoreAuthTokenOnCurrentPC(LicenseCheck.SoftwareProduct hdProduct, AuthToken authToken) {
			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

			bool bRet;

			string fullPath = BuildFullAuthPath(hdProduct);
			if (null != fullPath) {

				try {
					// The old file is deleted first. If the write then fails, no token file
					// remains and false is returned.
					if (File.Exists(fullPath)) {
						File.Delete(fullPath);
					}

					File.WriteAllText(fullPath, authToken.ToString());

					// Everyone gets full control of the file, so any user account on the machine
					// can later rewrite or delete it.
					FileSecurity fileSecurity = File.GetAccessControl(fullPath);
					SecurityIdentifier everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
					fileSecurity.SetAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.FullControl, AccessControlType.Allow));
					File.SetAccessControl(fullPath, fileSecurity);

					bRet = true;

					// The eval marker is removed only after a successful write of a non-trial
					// token, so a failed write leaves it in place.
					if (LicenseTypeEnum.Trial != authToken.LicenseType) {
						// we're writing something other than an eval token; if an eval token exists,
						// get rid of it
						LicenseCheck.RemoveEvalToken(hdProduct);
					}
				}
				catch (Exception) {
					bRet = false;
				}
			}
			else {
				bRet = false;
			}

			return bRet;
		}        


		/// <summary>
		/// Converts specified string into the specified product
		/// </summary>
		/// <param name="strProduct">The product string to convert</param>
		/// <returns>The converted product; if specified string could not be converted, returns SoftwareProduct.None</returns>
		static private LicenseCheck.SoftwareProduct ConvertSoftwareProduct(string strProduct) {
			// Matching ignores case. Null or unknown text gives None, and every entry point treats
			// None as failure.
			var product = LicenseCheck.SoftwareProduct.None;
			if (string.Equals(strProduct, LicenseCheck.SoftwareProduct.EvmeDexDeveloper.ToString(), StringComparison.OrdinalIgnoreCase)) {
				product = LicenseCheck.SoftwareProduct.EvmeDexDeveloper;
			}
			else if (string.Equals(strProduct, LicenseCheck.SoftwareProduct.EvmeDexDeveloperLE.ToString(), StringComparison.OrdinalIgnoreCase)) {
				product = LicenseCheck.SoftwareProduct.EvmeDexDeveloperLE;
			}
			else if (string.Equals(strProduct, LicenseCheck.SoftwareProduct.EvmeDexUser.ToString(), StringComparison.OrdinalIgnoreCase)) {
				product = LicenseCheck.SoftwareProduct.EvmeDexUser;
			}
			return product;
		}

		/// <summary>
		/// Deletes the authorization token for the specified product on current PC
		/// </summary>
		/// <param name="hdProduct">The environment to deauthorize this on</param>
		/// <returns><em>true</em> if the authorization token is deleted on this PC successfully; <em>false</em> otherwise.</returns>
		internal static bool DeleteAuthTokenOnCurrentPC(LicenseCheck.SoftwareProduct hdProduct) {

			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;

			bool bRet;

			string fullPath = BuildFullAuthPath(hdProduct);

			if (null != fullPath) {
				try {
					if (File.Exists(fullPath)) {
						File.Delete(fullPath);
					}
					// Success means no file remains afterwards, so an already missing file counts
					// as deleted.
					bRet = (File.Exists(fullPath) == false);
				}
				catch (Exception) {
					bRet = false;
				}
			}
			else {
				bRet = false;
			}

			return bRet;
		}

		/// <summary>
		/// Has a side effect: the first call creates the folder and grants Everyone read, write and
		/// delete, inherited by the files and subfolders in it. A folder that already exists keeps
		/// its ACL. The path is built from the enum name, e.g. EvmeDexUser becomes
		/// &lt;CommonApplicationData&gt;\EvmeDex\EvmeDexUser.auth.
		/// </summary>
		static private string BuildFullAuthPath(LicenseCheck.SoftwareProduct hdProduct) {
			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;
			string fullPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			fullPath += @"\EvmeDex";
			if (!System.IO.Directory.Exists(fullPath)) {
				System.IO.Directory.CreateDirectory(fullPath);

				DirectorySecurity hdDirSecurity = System.IO.Directory.GetAccessControl(fullPath);
				SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
				hdDirSecurity.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.ReadData
					| FileSystemRights.WriteData
					| FileSystemRights.AppendData
					| FileSystemRights.ReadExtendedAttributes
					| FileSystemRights.WriteExtendedAttributes
					| FileSystemRights.ExecuteFile
					| FileSystemRights.ReadAttributes
					| FileSystemRights.WriteAttributes
					| FileSystemRights.Delete
					| FileSystemRights.ReadPermissions
					| FileSystemRights.Synchronize,
					InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
					PropagationFlags.None, AccessControlType.Allow));
				System.IO.Directory.SetAccessControl(fullPath, hdDirSecurity);
			}
			fullPath = Path.Combine(fullPath, hdProduct.ToString()) + ".auth";
			return fullPath;
		}

		static private bool IsAuthTokenFileLocked(LicenseCheck.SoftwareProduct hdProduct) {
			LicenseCheck.EvmeDexSoftwareProduct = hdProduct;
			string fullPath = BuildFullAuthPath(hdProduct);
			return IsFileLocked(fullPath);
		}

		/// <summary>
		/// An exclusive read/write open fails while any other handle is open. Any exception,
		/// including access denied, counts as locked, and a missing file counts as not locked.
		/// </summary>
		static private bool IsFileLocked(string fileName) {
			bool bIsFileLocked = false;
			FileStream stream = null;

			try {
				FileInfo fileInfo = new FileInfo(fileName);
				if (fileInfo.Exists)
					stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException ex) {
				Trace.WriteLine("LicenseCheckUIWrapper.IsFileLocked: IOException occurred: " + ex.Message);
				bIsFileLocked = true;
			}
			catch (Exception ex) {
				Trace.WriteLine("LicenseCheckUIWrapper.IsFileLocked: Exception occurred: " + ex.Message);
				bIsFileLocked = true;
			}
			finally {
				if (null != stream) {
					stream.Close();
				}
			}

			return bIsFileLocked;
		}

		//this way the installer authentication function can write its error message out to the common application data directory.
		//then when EvmeDex comes up it can read out the text and then erase that text file.
		static private bool WriteInstallationErrorMessage(string errorMessage) {
			bool bRet = false;
			try {
				// Whitespace-only text writes nothing and returns false.
				if (string.IsNullOrWhiteSpace(errorMessage)) {
					return bRet; //don't write anything out
				}
				string strFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				strFolder += @"\EvmeDex";
				if (!Directory.Exists(strFolder)) {
					Directory.CreateDirectory(strFolder);
				}
				string fullPathFile = Path.Combine(strFolder, "InstallErrorMessage.Txt");

				if (File.Exists(fullPathFile)) {
					File.Delete(fullPathFile);
				}
				//Write out a text file in the folder
				File.WriteAllText(fullPathFile, errorMessage);
				bRet = true;
			}
			catch (Exception) {
				//for now just eat any exceptions
			}
			return bRet;
		}

		//this is where we try to figure out if there was an error message that the installer authentication function wrote out.
		//if it was there, we read that error message into our return string and then delete it
		static private string CheckAndReadInstallationErrorMessage() {
			string strErr = string.Empty;
			try {
				//build fullpath
				string strFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				strFolder += @"\EvmeDex";
				if (!Directory.Exists(strFolder)) {
					Directory.CreateDirectory(strFolder);
				}
				string fullPathFile = Path.Combine(strFolder, "InstallErrorMessage.Txt");
				if (File.Exists(fullPathFile)) {
					strErr = File.ReadAllText(fullPathFile);
					File.Delete(fullPathFile);
				}
			}
			catch (Exception) {
				//for now we'll just eat any exceptions.
			}
			return strErr;
		}

#endregion Private methods
	}
}
