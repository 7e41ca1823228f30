using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.Parser {
  /// <summary>
  /// This is an abstract class representing the overlapping functionality of
  /// TextTmplParseItem and DTextTmplParseItem.
  /// </summary>
  /// <remarks>
  /// This class defines optional _tmplCache and _formProc fields, which are used to satisfy requests
  /// for FormProcs and insert operations, depending on which constructor was invoked.
  /// </remarks>
  public abstract class TmplParseItem : CParseItem {
    /// <summary>
    /// Null when built from a PartiallyTranslatedTemplate, or when no cache is passed to the
    /// form-proc constructor.
    /// </summary>
    TemplateCache _tmplCache;

    IFormProc _formProc;

    InterviewParseItem _interviewParseItem;

    protected string _tmplFilePath;

    protected string _physicalTmplFilePath;

    // true if InterviewParseItem should be initialized
    public abstract bool UseInterviewComputation();

    /// <summary>
    /// TMPL_ITEM structure constructor.
    /// </summary>
    public TmplParseItem(string itemFilePath, TemplateContextFactory templateContextFactory, TemplateCache tmplCache, uint itemFlags)
    : base(itemFilePath, templateContextFactory, itemFlags) {
      _tmplCache = tmplCache;
      _formProc = null;
      _interviewParseItem = null;
    }

    public TmplParseItem(string itemFilePath, ITemplateContext templateContext, TemplateContextFactory templateContextFactory,
                         TemplateCache templateCache, IFormProc formProc, uint itemFlags)
      : base(itemFilePath, templateContext, templateContextFactory, itemFlags) {
      _tmplCache = templateCache;
      _formProc = formProc;
      _interviewParseItem = null;
    }

    public TmplParseItem(string itemFilePath, PartiallyTranslatedTemplate partiallyTranslatedTemplate, IFormProc formProc, uint itemFlags)
    : base(itemFilePath, partiallyTranslatedTemplate, itemFlags) {
      _tmplCache = null;
      _formProc = formProc;
      _interviewParseItem = null;
    }

    public override bool Initialize() {
      if (base.Initialize()) {
        // Returns true without an interview item when the subclass does not use interview
        // computation.
        if (!this.UseInterviewComputation()) return true;
        // only bother initializing an InterviewParseItem if one is actually referenced
        if (!TemplateProperties.UseInterviewComputation || GetComponent(TemplateProperties.CustomInterviewOrINTERVIEW, CompType.compVarType) == null) return true;
        uint flags = GetParseItemFlags();
        // Clears bit 0x100 from this item's flags before passing them to the interview item.
        flags &= ~0x100u;

        // The interview item is built from the same source that built this item, tried in order:
        // factory, partially translated template, then context.
        if (_templateContextFactory != null)
          _interviewParseItem = new InterviewParseItem(ItemFilePath, _templateContextFactory, flags);
        else if (_partiallyTranslatedTemplate != null)
          _interviewParseItem = new InterviewParseItem(ItemFilePath, _partiallyTranslatedTemplate, flags);
        else
          _interviewParseItem = new InterviewParseItem(ItemFilePath, _templateContext, flags);

        // A failed interview initialization copies its error onto this item and returns false.
        if (!_interviewParseItem.Initialize())
          SetError(_interviewParseItem.GetLastError());
        else
          return true;
      }
      return false;
    }

    public virtual string TmplFilePath { get { return _tmplFilePath; } }

    public virtual string PhysicalTmplFilePath { get { return _physicalTmplFilePath; } }

    /// <summary>
    /// Return the type of the template. This is important
    /// in forming the proper function calls.
    /// </summary>
    public virtual FileType GetTmplFileType() {
      return Util.GetFileType(_tmplFilePath);
    }

    /// <summary>
    /// Similar to GetTmplType() except returns the Doc Type
    /// </summary>
    public virtual FileType GetDocFileType() {
      return Util.GetTemplateDocType(GetTmplFileType());
    }

    /// <summary>
    /// Returns a template cache if one was supplied to this context.
    /// If not, throws an InvalidOperationException.
    /// </summary>
    public TemplateCache GetTmplCache() {
      // Throws instead of returning null so a missing cache fails at once.
      return _tmplCache ?? throw new InvalidOperationException("The parser operation being attempted is not allowed to access a template cache.");
    }

    /// <summary>
    /// Attempts to obtain a FormProc.
    /// </summary>
    public virtual IFormProc GetTmplFormProc(FormProcMode formProcMode) {
      IFormProc formProc;
      // A FormProc given at construction always wins over one fetched from the cache.
      if (_formProc != null)
        formProc = _formProc;
      else {
        // With neither a FormProc nor a cache, this dereferences a null _tmplCache.
        formProc = _tmplCache.GetFormProc(this, formProcMode);
        if (formProc == null) SetError(_tmplCache.GetLastError());
      }
      return formProc;
    }

    /// <summary>
    /// Inserts the remainder of this template into the FormProc object
    /// </summary>
    public virtual bool InsertIntoTmplFormProc(IFormProc formProc, FormProcMode formProcMode, IFormMarker pMkr, string szInsertTrailer, INSERT_FILE_OPTIONS options=INSERT_FILE_OPTIONS.KEEP_NONE) {
      if (_tmplCache == null) {
        throw new InvalidOperationException("The parser operation being attempted is not allowed to access a template cache.");
      }
      if (_tmplCache.InsertIntoFormProc(formProc, this, formProcMode, pMkr, szInsertTrailer, options)) return true;
      SetError(_tmplCache.GetLastError());
      return false;
    }

    public virtual void ReleaseFormProc(IFormProc formProc) {
      // Does nothing when there is no cache.
      _tmplCache?.ReleaseFormProc(formProc);
    }

    public InterviewParseItem GetInterviewParseItem() {
      return _interviewParseItem;
    }

  } // class TmplParseItem
} // namepace EvmeDex.Platform.Parser
