using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser {
  /// <summary>
  /// The purpose of the TextParseItem class is to provide a structure Parsed
  /// objects can leave information about themselves with, when parsing with
  /// a TextParser. In addition to Base information, a pointer to all text
  /// parsed is kept. This is important when parsing an ItemBlock, so that an
  /// item that jumps to another item can pass its text up to the top level item
  /// to modify as a whole value.
  /// </summary>
  public class TextParseItem : CompLibParseItem {
    /// <summary>
    /// Keeps the whole parsed text so an item can pass it up to the top-level item.
    /// </summary>
    readonly string _text;

    /// <summary>
    /// Constructor that takes name, char* text, long size, long flags, component
    /// cache, and context data.
    /// </summary>
    public TextParseItem(string itemFilePath, TemplateContextFactory templateContextFactory, string text, uint itemFlags=0)
      : base(itemFilePath, templateContextFactory, itemFlags) {
      _text = text;
    }

    /// <summary>
    /// Constructor that takes text (char*)
    /// </summary>
    public TextParseItem(string itemFilePath, ITemplateContext templateContext, string text, uint itemFlags=0)
      : base(itemFilePath, templateContext, itemFlags) {
      _text = text;
    }

    /// <summary>
    /// PA_TEXT_ITEM
    /// </summary>
    public override ParseItemType ParseItemType {
      get { return ParseItemType.TextItem; }
    }       

    /// <summary>
    /// Return commented text, if you have it
    /// </summary>
    public string GetText() {
      return _text;
    }     
  } // class TextParseItem
} // namespace EvmeDex.Platform.Parser
