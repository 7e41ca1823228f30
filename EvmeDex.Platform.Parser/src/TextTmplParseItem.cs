using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.Parser {
  /// <summary>
  /// Parse item for parsing a template to export the text.
  /// </summary>
  public class TextTmplParseItem : TmplParseItem {
    string _itemMapPathOverride;

    /// <summary>
    /// TMPL_ITEM structure constructor.
    /// </summary>
    public TextTmplParseItem(string tmplFilePath, TemplateContextFactory templateContextFactory, TemplateCache tmplCache, string physicalTmplPath=null, string itemMapPathOverride=null, uint itemFlags=3 /* default is Run | Interview flags */)
        : base(tmplFilePath, templateContextFactory, tmplCache, itemFlags) {
      InitializeState(tmplFilePath, physicalTmplPath, itemMapPathOverride);
    }

    public TextTmplParseItem(string tmplFilePath, ITemplateContext templateContext, IFormProc formProc, TemplateCache templateCache = null, TemplateContextFactory templateContextFactory = null, string physicalTmplPath = null, string itemMapPathOverride = null, uint itemFlags=3 /* default is Run | Interview flags */)
      : base(tmplFilePath, templateContext, templateContextFactory, templateCache, formProc, itemFlags) {
      InitializeState(tmplFilePath, physicalTmplPath, itemMapPathOverride);
    }

    public TextTmplParseItem(string tmplFilePath, PartiallyTranslatedTemplate partiallyTranslatedTemplate, IFormProc formProc, string physicalTmplFilePath=null, string itemMapPathOverride=null, uint itemFlags=3 /* default is Run | Interview flags */)
      : base(tmplFilePath, partiallyTranslatedTemplate, formProc, itemFlags) {
      InitializeState(tmplFilePath, physicalTmplFilePath, itemMapPathOverride);
    }

    private void InitializeState(string tmplFilePath, string physicalTmplFilePath, string itemMapPathOverride) {
      _tmplFilePath = tmplFilePath;
      // With no physical path given, the logical template path is used for both.
      _physicalTmplFilePath = string.IsNullOrEmpty(physicalTmplFilePath) ? _tmplFilePath : physicalTmplFilePath;
      // An empty override is ignored, so ItemFilePath falls back to the base path.
      if (!string.IsNullOrEmpty(itemMapPathOverride)) _itemMapPathOverride = itemMapPathOverride;
    }

    /// <summary>
    /// Return a different name based on whether or not an override method is being used.
    /// </summary>
    public override string ItemFilePath {
      get {
        // A non-empty map path override replaces the path reported for this item.
        return string.IsNullOrEmpty(_itemMapPathOverride) ? base.ItemFilePath : _itemMapPathOverride;
      }
    }

    /// <summary>
    /// PA_FIRST_TMPL_ITEM
    /// </summary>
    public override ParseItemType ParseItemType {
      get { return ParseItemType.FirstTmplItem; }
    }

    /// <summary>
    /// True if the TmplParseItem should use an InterviewParseItem for computation.
    /// </summary>
    public override bool UseInterviewComputation() {
      // Always true here, so Initialize may set up an InterviewParseItem when the template
      // references one.
      return true;
    }
  } // class TextTmplParseItem
}
