/*
 * A collection of dialog item records that can be undone, deep-copied and frozen as read-only
 * snapshots. Building it from dialog items pairs each item, by position, with a placement and a
 * variable map. Any change first makes an owning Dialog invalidate its item map, then runs the
 * base invalidation.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Components
{
  using Utility;

  public class DialogItemsInfo : UndoableCollection<DialogItemInfo>
  {
    #region Construction
    public DialogItemsInfo() { }

    public DialogItemsInfo(bool readOnly) : base(readOnly) { }

    public DialogItemsInfo(IEnumerable<DialogItemInfo> items) : base(items) { }
    public DialogItemsInfo(List<DialogItemInfo> items) : base(items) { }

    public DialogItemsInfo(DialogItemsInfo other, bool readOnly = false) : base(other, readOnly) { }

    public DialogItemsInfo DeepCopy(bool readOnly = false)
    {
      return new DialogItemsInfo(this, readOnly);
    }

    public override IUndoable DeepCopyIUndoable(bool readOnly = false)
    {
      return DeepCopy(readOnly);
    }

    // Special thread-safe version of DeepCopyIfNotReadOnly
    public DialogItemsInfo Snapshot()
    {
      if (_isReadOnly)
        return this;

      // The field is read once into a local, so the value checked and the value returned are the
      // same. The first call stores a read-only copy that later calls reuse.
      var s = _snapshot;
      if (s == null)
        _snapshot = s = DeepCopy(readOnly: true);

      return (DialogItemsInfo)s;
    }

    public static DialogItemsInfo FromDialogItems(IEnumerable<IDialogItem> items, VariablePlacement[] placements, VariableMap[] mappings)
    {
      var list = new List<DialogItemInfo>();

      int i = 0;
      if (items != null)
      {
        foreach (var item in items)
        {
          // An item past the end of a missing or shorter array gets VariablePlacement.Default and
          // a null map; with three items and two placements, the third item gets the default
          // placement.
          var placement = (placements != null && i < placements.Length) ? placements[i] : VariablePlacement.Default;
          var mapping = (mappings != null && i < mappings.Length) ? mappings[i] : null;

          // Create the new DialogItemInfo
          list.Add(new DialogItemInfo(item.Name, placement, mapping));

          i += 1;
        }
      }

      return new DialogItemsInfo(list);
    }
    #endregion

    #region Overrides
    public override void Invalidate(object obj, bool isPropChange)
    {
      var dlg = Owner as Dialog;
      if (dlg != null)
        dlg.InvalidateItemMap();

      base.Invalidate(obj, isPropChange);
    }
    #endregion

    #region Data
    public static readonly DialogItemsInfo Empty = new DialogItemsInfo(readOnly: true);
    #endregion
  }
}
