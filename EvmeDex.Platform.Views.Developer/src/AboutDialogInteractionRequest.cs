/*
 * Captures an assembly's version and standard identity attributes, read once at construction,
 * together with a caller-supplied title, for an about dialog to show. Only the icon and display
 * name can be changed afterward.
 */
using System;
using System.Reflection;
using System.Windows.Media;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer
{
  public class AboutDialogInteractionRequest : RequestContextBase
  {
    public AboutDialogInteractionRequest(string title, Assembly assembly) : base()
    {
      // A null assembly is allowed: every assembly-derived property then stays null and only the
      // title is set.
      if (assembly != null)
      {
        AssemblyVersion = assembly.GetName().Version;
        AssemblyFileVersion = GetAttributeValue<AssemblyFileVersionAttribute>(assembly, a => a.Version);
        AssemblyTitle = GetAttributeValue<AssemblyTitleAttribute>(assembly, a => a.Title);
        Product = GetAttributeValue<AssemblyProductAttribute>(assembly, a => a.Product);
        Description = GetAttributeValue<AssemblyDescriptionAttribute>(assembly, a => a.Description);
        Copyright = GetAttributeValue<AssemblyCopyrightAttribute>(assembly, a => a.Copyright);
        Company = GetAttributeValue<AssemblyCompanyAttribute>(assembly, a => a.Company);
        Trademark = GetAttributeValue<AssemblyTrademarkAttribute>(assembly, a => a.Trademark);
      }

      Title = title;
    }

    public override string Title { get; }

    public string AssemblyTitle { get; }
    public Version AssemblyVersion { get; }
    public string AssemblyFileVersion { get; }
    public string Product { get; }
    public string Description { get; }
    public string Copyright { get; }
    public string Company { get; }
    public string Trademark { get; }

    public ImageSource DisplayIcon { get; set; }
    public string DisplayName { get; set; }

    private static string GetAttributeValue<TAttr>(Assembly assembly, Func<TAttr, string> resolveFunc, string defaultResult = default(string)) where TAttr : Attribute
    {
      // Inherited attributes are not searched, and only the first match is used. With no match the
      // default is returned (null unless one is passed), so a missing attribute leaves its
      // property null rather than throwing.
      object[] attributes = assembly.GetCustomAttributes(typeof(TAttr), false);
      return attributes.Length > 0 ? resolveFunc(((TAttr)attributes[0])) : defaultResult;
    }
  }
}
