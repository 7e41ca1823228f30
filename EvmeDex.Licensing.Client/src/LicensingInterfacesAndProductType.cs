/*
 * Declares the types around licensing: the internal callbacks that let a licensing workflow talk
 * to the user, the public ILicensing surface, and the ProductType enum that Licensing maps to
 * workflow products and ids.
 */
using System.Windows.Forms;
using EvmeDex.Licensing.Auth;

namespace EvmeDex.Licensing.Client
{
  internal interface ILicenseCheckUI
  {
    void NotifyUser(string message);
    void NotifyUserOfError(string message);
    void NotifyUserOfDebugMessage(string message);
    void ShowLicenseInfo(LicenseCheck.SoftwareProduct hdProduct, AuthToken authToken, bool licenseWasDeauthorized, out bool deauthorizeLicense);
    LicenseKey GetLicenseKeyFromUser(int productId, LicenseCheck.SoftwareProduct hdProduct, string installErrorMessage, out bool exitApp);
    LicenseKey GetLicenseKeyFromUser(int productId, LicenseCheck.SoftwareProduct hdProduct, string errorMessage);
  }

  public interface ILicensing
  {
    void ShowLicensingInfo();
    bool Licensed();
  }

  /// <summary>
  /// Member order fixes the integer ids that Licensing casts from these values, so reordering
  /// members changes the ids.
  /// </summary>
  public enum ProductType
  {
    None,
    EvmeDexDeveloper,
    EvmeDexDeveloperLE,
    EvmeDexUser,
    EvmeDexPlayer,
    EvmeDexAuthor,
    EvmeDexCore
  };
}
