/*
 * Produces red error squiggles for an Actipro SyntaxEditor document from TagPositions, a list of
 * (start offset, end offset, message) tuples. The static constructor registers a red style for the
 * compiler-error classification, callers replace or fill the list, and the editor asks GetTags for
 * the ranges it displays. Each tuple overlapping a range becomes one squiggle carrying its message
 * as plain-text content.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Controls
{
  public class PositionSquiggleTagger : TaggerBase<ISquiggleTag>
  {
    public List<Tuple<int, int, string>> TagPositions { get; set; }

    static PositionSquiggleTagger()
    {
      AmbientHighlightingStyleRegistry.Instance.Register(ClassificationTypes.CompilerError, new HighlightingStyle(System.Windows.Media.Brushes.Red));
    }

    public PositionSquiggleTagger(ICodeDocument document) : base("PositionSquiggleTagger", null, document, true)
    {
      TagPositions = new List<Tuple<int, int, string>>();
    }

    public void ClearTags()
    {
      TagPositions = new List<Tuple<int, int, string>>();
    }

    public override IEnumerable<TagSnapshotRange<ISquiggleTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
    {
      if (snapshotRanges != null && TagPositions.Any())
      {
        // Starts below any offset so no tuple is filtered by it in the first range.
        int previousEndOffset = int.MinValue;
        foreach (TextSnapshotRange snapshotRange in snapshotRanges)
        {
          string snapshotRangeText = snapshotRange.Text;
          foreach (var squiggle in TagPositions)
          {
            // Skips tuples wholly outside the range, ends being exclusive (a tuple ending at 20
            // misses a range starting at 20), and ones starting before the previous range's end,
            // so a squiggle spanning two ranges is yielded once.
            if (squiggle.Item1 >= snapshotRange.EndOffset || squiggle.Item2 <= snapshotRange.StartOffset || squiggle.Item1 < previousEndOffset)
              continue;
            var squiggleText = new SquiggleTag();
            squiggleText.ClassificationType = ClassificationTypes.CompilerError;
            squiggleText.ContentProvider = new PlainTextContentProvider(squiggle.Item3);
            yield return new TagSnapshotRange<ISquiggleTag>(TextSnapshotRange.FromSpan(snapshotRange.Snapshot, squiggle.Item1, squiggle.Item2 - squiggle.Item1), squiggleText);
          }
          previousEndOffset = snapshotRange.EndOffset;
        }
      }
    }
  }
}
