using System;
using System.IO;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser {
  /// <summary>
  /// Surfaces information that certain generic operations need to access to query template information.
  /// </summary>
  public abstract class TmplParseContext : TextParseContext {
    readonly string _tmplFilePath;
    readonly string _physicalTmplFilePath;

    public TmplParseContext(TmplParseItem tmplParseItem, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
      : base(tmplParseItem.ItemFilePath, tmplParseItem.EffectiveCmpFilePath, parsePurpose) {
      _tmplFilePath = tmplParseItem.TmplFilePath;
      _physicalTmplFilePath = tmplParseItem.PhysicalTmplFilePath;
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    public TmplParseContext(TmplParseContext tmplParseContext, string newItemFilePath = null)
      : base(tmplParseContext, newItemFilePath) {
      _tmplFilePath = tmplParseContext._tmplFilePath;
      _physicalTmplFilePath = tmplParseContext._physicalTmplFilePath;
    }

    public override string GetDescription() {
      // Names only the file, without its directory, for a short description.
      return Path.GetFileName(_itemFilePath);
    }

    /// <summary>
    /// Returns a string containing position info
    /// </summary>
    /// <param name="includeLocs">what parts do you want in this string?</param>
    /// <param name="multiLine">should it be on one line or broken into two?</param>
    public override string GetLocationText(ParseLocationType includeLocs, bool multiLine) {
      string loctxt = String.Empty;

      string fieldLocationText = GetFieldLocationText();

      // Single-line output shows only the template's file name; multi-line output shows the full
      // path.
      if ((includeLocs & ParseLocationType.FileLocInfo) != 0) {
        // always single-line; append a space or linebreak
        loctxt += multiLine ? "Template: " : "in template ";

        // print out template name or full path
        loctxt += multiLine ? _tmplFilePath : Path.GetFileName(_tmplFilePath);
        // A separator is added only when field text will actually follow it.
        if ((includeLocs & ParseLocationType.FieldLocInfo) != 0 && !String.IsNullOrEmpty(fieldLocationText))
          loctxt += (multiLine ? '\n' : ' ');
      }

      // are we including field location info?
      if ((includeLocs & ParseLocationType.FieldLocInfo) != 0 && !String.IsNullOrEmpty(fieldLocationText)) {
        // prepend a string
        loctxt += multiLine ? "Location: " : "at ";

        // append the field position information
        loctxt += multiLine ? fieldLocationText : fieldLocationText.ToLower();
      }

      return loctxt;
    }

    public string TmplFilePath { get { return _tmplFilePath; } }

    public string PhysicalTmplFilePath { get { return _physicalTmplFilePath; } }

    public override bool Equals(ParseContext other) {
      if (!base.Equals(other)) return false;
      // This cast assumes base.Equals has already checked that other is a TmplParseContext.
      TmplParseContext that = (TmplParseContext)other;
      return this._tmplFilePath == that._tmplFilePath && this._physicalTmplFilePath == that._physicalTmplFilePath;
    }
  } // class TmplParseContext
} // namespace EvmeDex.Platform.Parser
