/*
 * Wraps a CompType value as an options list item, so that items holding the same CompType compare
 * equal and hash alike.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Class that lets us box an OptionsItem in a ListBoxItem.
  /// </summary>
  public class CompTypeOptionListBoxItem : OptionsItem
  {
    public CompTypeOptionListBoxItem( CompTypeOptionListBoxItem item )
      : base( item )
    {
      Option = item.Option;
    }

    public CompTypeOptionListBoxItem(CompType compType, bool advanced = false, string groupName = "")
     : base(advanced, groupName)
    {
      Option = compType;
    }

    public CompType Option { get; set; }

    public override bool Equals( object obj )
    {
      if (base.Equals(obj))
      {
        return true;
      }
      // Falls back to comparing Option when base equality fails. Objects of any other type are
      // unequal.
      var item = obj as CompTypeOptionListBoxItem;
      if (item == null)
      {
        return false;
      }
      return Option == item.Option;
    }

    public override int GetHashCode()
    {
      return (int) Option;    
    }
  }
}
