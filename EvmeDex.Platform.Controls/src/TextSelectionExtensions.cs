/*
 * Tells which end of a TextSelection holds its anchor by reading WPF's non-public AnchorPosition
 * property through reflection and comparing it with Start or End; a null selection yields false.
 */
using System.Reflection;
using System.Windows.Documents;

namespace EvmeDex.Platform.Controls {
  internal static class TextSelectionExtensions {
    internal static bool IsAnchoredLeft(this TextSelection selection) {
      if (selection == null) {
        return false;
      }
      TextPointer anchor = GetAnchorPosition(selection);
      return anchor.CompareTo(selection.Start) == 0;
    }

    internal static bool IsAnchoredRight(this TextSelection selection) {
      if (selection == null) {
        return false;
      }

      TextPointer anchor = GetAnchorPosition(selection);
      return anchor.CompareTo(selection.End) == 0;
    }

    /// <summary>
    /// The lookup runs on every call and depends on the framework's internal property name, hence
    /// NonPublic with Instance.
    /// </summary>
    private static TextPointer GetAnchorPosition(TextSelection selection) {
      PropertyInfo property = typeof(System.Windows.Documents.TextSelection).GetProperty("AnchorPosition", BindingFlags.NonPublic | BindingFlags.Instance);
      return property.GetValue(selection) as TextPointer;
    }
  }
}
