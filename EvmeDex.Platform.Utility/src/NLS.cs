/*
 * Returns the user's default Windows locale name, or null when the native call fails.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace EvmeDex.Platform.Utility
{
  public static class NLS
  {
    const int LOCALE_NAME_MAX_LENGTH = 85;

    [DllImport("kernel32.DLL", CharSet = CharSet.Auto)]
    static extern int GetUserDefaultLocaleName(StringBuilder sbLocaleName, int localeNameLen);

    public static string GetUserDefaultLocaleName()
    {
      StringBuilder sbLocaleName = new StringBuilder( LOCALE_NAME_MAX_LENGTH );
      // The buffer's capacity is passed as its length; a positive return means success.
      if( 0 < GetUserDefaultLocaleName(sbLocaleName, sbLocaleName.Capacity) )
        return sbLocaleName.ToString();

      return null;
    }
  }
}
