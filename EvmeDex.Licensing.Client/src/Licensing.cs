/*
 * Checks and shows the license of the one product chosen at construction. Each member maps the
 * stored ProductType to a workflow product and a numeric id, then calls LicenseCheckWorkflow. Most
 * calls pass a new LicenseCheckUI so the workflow can interact with the user. Methods that test
 * for SoftwareProduct.None return false or an empty string instead of calling the workflow. No
 * state besides the product type is kept between calls.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;


namespace EvmeDex.Licensing.Client
{
  public class Licensing : ILicensing
  {
    const string EVMEDEX_DEVELOPER = "EvmeDex Developer";
    const string EVMEDEX_DEVELOPER_LE = "EvmeDex Developer LE";
    const string EVMEDEX_USER = "EvmeDex User";
    const string EVMEDEX_PLAYER = "EvmeDex Player";
    const string EVMEDEX_AUTHOR = "EvmeDex Author";
    const string EVMEDEX_CORE = "EvmeDex Core";



    /// <summary>
    /// Set once by the constructor; every product name, id and workflow product below is derived
    /// from it.
    /// </summary>
    ProductType _productType;
    public Licensing(ProductType productType)
    {
      _productType = productType;
    }

    public bool IsLicenseValid(out string errorMessage)
    {

      // Unlike Licensed, no LicenseCheckUI is passed here; any failure text comes back only
      // through errorMessage.
      return (LicenseCheckWorkflow.VerifyExistingSoftwareLicense(
          GetSoftwareProduct(), GetProductId(), out errorMessage));
    }

    public bool Licensed()
    {
      GetLicenseInfo(GetSoftwareProduct(), GetProductId());

      string errMsg;
      // Verification gets a LicenseCheckUI so the workflow can interact with the user; the error
      // text is discarded and only the bool reaches the caller.
      return LicenseCheckWorkflow.VerifyExistingSoftwareLicense(GetSoftwareProduct(),
        GetProductId(),
        out errMsg,
        new LicenseCheckUI());
    }

    public void ShowLicensingInfo()
    {
      // The message appears only when the workflow reports true. For Player or an unknown type,
      // the helper returns false without calling the workflow, so nothing is shown.
      if (LicenseInformation(GetSoftwareProduct(), GetProductId()))
      {
        MessageBox.Show(string.Format(LicensingResources.LicenseNowDeauthorized, GetProductName()), LicensingResources.LicensingMessageTitle);
      }
    }

    bool LicenseInformation(LicenseCheck.SoftwareProduct hdProduct,
      int productId)
    {
      if (hdProduct != LicenseCheck.SoftwareProduct.None)
      {
        string error;
        return LicenseCheckWorkflow.LicenseInformation(hdProduct, productId, out error, new LicenseCheckUI());
      }
      else
        return false;
    }

    bool GetLicenseInfo(LicenseCheck.SoftwareProduct hdProduct,
      int productId)
    {
      if (hdProduct != LicenseCheck.SoftwareProduct.None)
      {
        string error, errorDesc, licType, expDate;
        return LicenseCheckWorkflow.RetrieveLicenseInfo(hdProduct, productId, out error, out expDate, out licType, out errorDesc, new LicenseCheckUI());
      }

      return false;
    }

    public string GetLicenseExpirationDateString(LicenseCheck.SoftwareProduct hdProduct)
    {
      if (hdProduct != LicenseCheck.SoftwareProduct.None)
      {
        string error, errorDesc, expDate, licType;
        // The id comes from this instance's product type, not from hdProduct, so the two can refer
        // to different products.
        LicenseCheckWorkflow.RetrieveLicenseInfo(hdProduct, GetProductId(), out error, out expDate, out licType, out errorDesc, new LicenseCheckUI());
        // Example: licType "Trial" returns expDate, while "Perpetual" or an empty licType returns
        // "N/A".
        return (licType != LicenseTypeEnum.Perpetual.ToString() && licType != string.Empty) ? expDate : "N/A";
      }

      return string.Empty;
    }

    public bool IsTrialLicense(LicenseCheck.SoftwareProduct hdProduct)
    {
      if (hdProduct != LicenseCheck.SoftwareProduct.None)
      {
        string error, errorDesc, expDate, licType;
        LicenseCheckWorkflow.RetrieveLicenseInfo(hdProduct, GetProductId(), out error, out expDate, out licType, out errorDesc, new LicenseCheckUI());
        // The comparison uses the enum member's name, so licType must hold exactly the text
        // "Trial".
        return licType == LicenseTypeEnum.Trial.ToString();
      }
      return false;
    }

    LicenseCheck.SoftwareProduct GetSoftwareProduct()
    {
      // EvmeDexPlayer maps to None, as the default case does, so the methods that check for None
      // skip the workflow for it.
      switch (_productType)
      {
        case ProductType.EvmeDexDeveloper:
          return LicenseCheck.SoftwareProduct.EvmeDexDeveloper;
        case ProductType.EvmeDexDeveloperLE:
          return LicenseCheck.SoftwareProduct.EvmeDexDeveloperLE;
        case ProductType.EvmeDexUser:
          return LicenseCheck.SoftwareProduct.EvmeDexUser;
        case ProductType.EvmeDexPlayer:
          return LicenseCheck.SoftwareProduct.None;
        case ProductType.EvmeDexAuthor:
          return LicenseCheck.SoftwareProduct.EvmeDexAuthor;
        case ProductType.EvmeDexCore:
          return LicenseCheck.SoftwareProduct.EvmeDexCore;
        default:
          return LicenseCheck.SoftwareProduct.None;
      }
    }

    private object GetProductName()
    {
      switch (_productType)
      {
        case ProductType.EvmeDexDeveloper:
          return EVMEDEX_DEVELOPER;
        case ProductType.EvmeDexDeveloperLE:
          return EVMEDEX_DEVELOPER_LE;
        case ProductType.EvmeDexUser:
          return EVMEDEX_USER;
        case ProductType.EvmeDexPlayer:
          return EVMEDEX_PLAYER;
        case ProductType.EvmeDexAuthor:
          return EVMEDEX_AUTHOR;
        case ProductType.EvmeDexCore:
          return EVMEDEX_CORE;
        default:
          return "";
      }
    }

    private int GetProductId()
    {
      // Ids are the enum's own values: with None at 0, EvmeDexDeveloper is 1 and EvmeDexCore is 6.
      // EvmeDexPlayer, whose value would be 4, returns -1, as does any unknown type.
      switch (_productType)
      {
        case ProductType.EvmeDexDeveloper:
          return (int)ProductType.EvmeDexDeveloper;
        case ProductType.EvmeDexDeveloperLE:
          return (int)ProductType.EvmeDexDeveloperLE;
        case ProductType.EvmeDexUser:
          return (int)ProductType.EvmeDexUser;
        case ProductType.EvmeDexAuthor:
          return (int)ProductType.EvmeDexAuthor;
        case ProductType.EvmeDexCore:
          return (int)ProductType.EvmeDexCore;
        case ProductType.EvmeDexPlayer:
          return -1;
        default:
          return -1;
      }
    }

    public void ShowUpdateLicenseNotice(IntPtr parentWindowHandle)
    {
      var view = new RequiredLicensingUpdateView();
      // WindowInteropHelper sets a Win32 handle as the WPF window's owner, so the modal dialog
      // from ShowDialog is owned by the caller's window even when that window is not WPF.
      var wih = new WindowInteropHelper(view) { Owner = parentWindowHandle };
      view.ShowDialog();
    }
  }
}
