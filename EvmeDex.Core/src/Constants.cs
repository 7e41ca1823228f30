/*
 * Holds shared string constants in nested static classes: the gzip content-encoding header value
 * and the MIME type names for JavaScript and CSS.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace EvmeDex.Core;

public static class Constants
{
  public static class HeaderValues
  {
    public static class Encoding
    {
      public const string Gzip = "gzip";
    }
  }

  public static class MimeTypeNames
  {
    public static class Text
    {
      public const string Javascript = "text/javascript";
      public const string CSS = "text/css";
    }
  }
}
