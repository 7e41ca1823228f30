/*
 * Builds an XML library document as text: the constructor writes the XML declaration and the
 * opening root element, AppendItem adds leaf items, and AppendBeginFolder/AppendEndFolder open and
 * close nested folders. _indent tracks the nesting depth and is used as the tab count for each new
 * line. ToString closes every open folder and the root on a copy of the buffer, so appending can
 * continue after it is called. Attribute values pass through EncodeXmlAttribute and description
 * text through EncodeXmlElementText.
 */
using System;
using System.Text;

namespace EvmeDex.Platform.Utility
{
  public class LibraryBuilder
  {
    /// <summary>
    /// Accumulated XML text. ToString briefly swaps in a copy and then restores this buffer.
    /// </summary>
    private StringBuilder _sb;
    /// <summary>
    /// Nesting depth and tab count: 1 means directly inside the root, and each open folder adds
    /// one.
    /// </summary>
    private int _indent;

    public LibraryBuilder(string title, string description = "", string declaredEncoding = "UTF-8")
    {
      _sb = new StringBuilder();
      _indent = 0;

      // A null or empty encoding falls back to UTF-8. Only the declaration text changes; this
      // class does no byte encoding.
      _sb.AppendFormat("<?xml version=\"1.0\" encoding=\"{0}\"?>", string.IsNullOrEmpty(declaredEncoding) ? "UTF-8" : declaredEncoding);
      _sb.AppendLine();
      _sb.AppendFormat("<hd:library xmlns:hd=\"{0}\" title=\"{1}\">", EncodeXmlAttribute("http://www.evmedex.com/schemas/library/2009"), EncodeXmlAttribute(string.IsNullOrEmpty(title) ? "title" : title));
      _sb.AppendLine();

      if (!string.IsNullOrEmpty(description))
      {
        AppendDescription(description);
      }

      // Raised after the root's description so that children get one tab, while the description
      // (indent + 1) also lands at one tab.
      _indent++;
    }

    public void AppendItem(string title, string commandLine, string description = "")
    {
      _sb.Append('\t', _indent);
      // The tag is left unclosed so that either "/>" or ">" plus a description and a closing tag
      // can follow.
      _sb.AppendFormat("<hd:item title=\"{0}\" filename=\"{1}\"", EncodeXmlAttribute(title), EncodeXmlAttribute(commandLine));

      if (!string.IsNullOrEmpty(description))
      {
        _sb.AppendLine(">");
        AppendDescription(description);
        _sb.Append('\t', _indent);
        _sb.AppendLine("</hd:item>");
      }
      else
      {
        _sb.AppendLine("/>");
      }
    }

    public void AppendBeginFolder(string title, string description = "")
    {
      _sb.Append('\t', _indent);
      _sb.AppendFormat("<hd:folder title=\"{0}\">", EncodeXmlAttribute(title));
      _sb.AppendLine();

      if (!string.IsNullOrEmpty(description))
      {
        AppendDescription(description);
      }

      // Incremented after the description, which already indents one level past the folder's own
      // depth.
      _indent++;
    }

    public void AppendEndFolder()
    {
      // Depth 1 means no folder is open, so extra calls write nothing and cannot close the root.
      // For example, depth 2 drops to 1 and writes one tab and then </hd:folder>.
      if (_indent > 1)
      {
        _indent--;
        _sb.Append('\t', _indent);
        _sb.AppendLine("</hd:folder>");
      }
    }

    public override string ToString()
    {
      // Save this builder's state.
      StringBuilder sbSave = _sb;
      int indentSave = _indent;

      // Put a copy of the xml in the working string builder and
      // close off all open folders.
      _sb = new StringBuilder(_sb.ToString());
      // Closes each open folder on the copy. For example, depth 3 writes closing tags with 2 tabs
      // and then 1 tab.
      while (_indent > 1)
      {
        AppendEndFolder();
      }
      _sb.AppendLine("</hd:library>");

      // Extract the result.
      string result = _sb.ToString();

      // Restore the original state.
      _sb = sbSave;
      // Restored so the real buffer stays unclosed and later appends continue at the same depth.
      _indent = indentSave;

      return result;
    }

    private void AppendDescription(string description)
    {
      // A description sits one tab deeper than the element that owns it.
      _sb.Append('\t', _indent + 1);
      _sb.AppendFormat("<hd:description>{0}</hd:description>", EncodeXmlElementText(description));
      _sb.AppendLine();
    }

    public static string EncodeXmlAttribute(string s)
    {
      // The ampersand is replaced first; otherwise the entities added later would be escaped again
      // ("<" → "&lt;" → "&amp;lt;").
      s = s.Replace("&", "&amp;");
      s = s.Replace("<", "&lt;");
      s = s.Replace(">", "&gt;");
      s = s.Replace("'", "&apos;");
      s = s.Replace("\"", "&quot;");
      return s;
    }

    public static string EncodeXmlElementText(string s)
    {
      // Element text needs only &, < and > escaped; quotes are left as they are.
      s = s.Replace("&", "&amp;");
      s = s.Replace("<", "&lt;");
      s = s.Replace(">", "&gt;");
      return s;
    }
  }
}
