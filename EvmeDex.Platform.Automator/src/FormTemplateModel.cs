using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace EvmeDex.Platform.Automator
{
    /// <summary>
    /// An implementation of an <see cref="ITemplateModel"/> that supports
    /// an HPT/DOCX form (<see cref="TemplateTypeModel.Form"/>).
    /// </summary>
    /// <seealso cref="TemplateModelBase" />
    /// <seealso cref="IDisposable" />
    internal sealed class FormTemplateModel : TemplateModelBase
    {
        /// <summary>
        /// A field snapshot is always read from this document's own session. It is never null after
        /// construction.
        /// </summary>
        private readonly IHotFormsDocument _document;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTemplateModel"/> class.
        /// </summary>
        /// <param name="document">A form document (if HPT, this should come from <see cref="IHotFormsBrowser"/>).</param>
        /// <param name="templateRepositoryContext">The template repository context of the template being worked on,
        /// which is needed by the parser when calculating the field snapshot (<see cref="IHotFormsDocument.Session"/>
        /// does not provide a template repository of its own).</param>
        /// <param name="templateTranslationService">The template translation service, passed to the template model
        /// for use in adding languages, exporting tables, and so on.</param>
        /// <param name="schedulerProvider">The scheduler provider, needed for parsing.</param>
        /// <exception cref="ArgumentNullException">document</exception>
        internal FormTemplateModel(IHotFormsDocument document, ITemplateRepositoryContext templateRepositoryContext, ITemplateTranslationService templateTranslationService, ISchedulerProvider schedulerProvider)
            : base(templateRepositoryContext, templateTranslationService, schedulerProvider)
        {
            // Only the document is null-checked here. The other arguments go to the base
            // constructor unchanged.
            _document = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <summary>
        /// If true, the underlying file for the model is modified (specifically,
        /// the model's <see cref="IHotFormsDocument"/> is modified)
        /// </summary>
        /// <seealso cref="TemplateModelBase.IsTemplateFileModified"/>
        public override bool IsTemplateFileModified => _document.IsModified();

        /// <inheritdoc cref="TemplateModelBase.IsReadOnly"/>
        public override bool IsReadOnly => false;

        /// <summary>
        /// If true, this template model supports image references, false otherwise.
        /// </summary>
        /// <seealso cref="TemplateModelBase.SupportsImages"/>
        public override bool SupportsImages => false;

        /// <summary>
        /// If true, supports the switching of rich text formats.
        /// </summary>
        /// <seealso cref="TemplateModelBase.SupportsRichFormats"/>
        public override bool SupportsRichFormats => false;

        /// <summary>
        /// Begins the undo group (calls the document's <see cref="IHotFormsDocument.EndCommand"/>).
        /// </summary>
        /// <param name="undoGroupName">Name of the undo group.</param>
        /// <seealso cref="TemplateModelBase.BeginUndoGroup(string)"/>
        public override void BeginUndoGroup(string undoGroupName)
        {
            ThrowIfDisposed();
            _document.EndCommand();
        }

        /// <summary>
        /// Ends the undo group (calls the document's <see cref="IHotFormsDocument.EndCommand"/>).
        /// </summary>
        /// <seealso cref="TemplateModelBase.EndUndoGroup"/>
        public override void EndUndoGroup()
        {
            ThrowIfDisposed();
            _document.EndCommand();
        }

        /// <summary>
        /// Registers that there is a change to the current field snapshot, from the point of
        /// view of the parser.
        /// </summary>
        public void InvalidateFieldSnapshot()
        {
            ThrowIfDisposed();
            FieldChanged();
        }

        #region TemplateModelBase Members
        /// <summary>
        /// Writes the model to a form template file, the path of which
        /// should be supplied by the document itself (if this is not true, this class should
        /// factor that path into the constructor).
        /// </summary>
        protected override void WriteTemplateFile()
        {
            ThrowIfDisposed();
            // When Save fails, the text it reports becomes the exception message, so the save
            // error reaches whoever asked for the write.
            if (_document.Save(out string error) == false)
                throw new Exception(error);
        }

        /// <summary>
        /// Gets the field snapshot for this model.
        /// This list may be periodically checked for changes during design-time.
        /// </summary>
        /// <returns>An immutable list of <see cref="TemplateField"/> objects
        /// that represent the current set of fields used in this model.</returns>
        protected override IImmutableList<TemplateField> GetFieldSnapshot()
        {
            // The assembly is built from a fresh repository snapshot on every call, because the
            // session has no template repository of its own.
            IHotFormsSession session = _document.Session;
            AssemblyBase asm = new AssemblyBase(TemplateRepositoryContext.Snapshot());

            List<string> strings = new List<string>();
            List<bool> bRTFs = new List<bool>();
            List<string> availLangs = new List<string>();
            var builder = ImmutableList.CreateBuilder<TemplateField>();

            ThrowIfDisposed();
            // The assembly callbacks are installed only around the extraction and cleared right
            // after, so the session does not keep this snapshot's assembly.
            session.SetEvmeDexAsmCallbacks(asm);
            // Parse all text fields into strings and types
            _document.ExtractTranslationFields(strings, bRTFs, availLangs);
            session.SetEvmeDexAsmCallbacks(null);

            // We compute a snapshot by extracting all fields and constructing a
            // bitwise-or INSERT_FILE_ALLOWED corresponding to each field's filter.
            for (int i = 0; i < strings.Count; i++)
            {
                // Each field gets exactly one filter. For example, strings[2] = "Name" with
                // bRTFs[2] = true and availLangs[2] = "en" becomes a field allowing IFA_RTF in
                // language "en". An empty extraction gives an empty list.
                builder.Add(new TemplateField(strings[i],
                    bRTFs[i] ?
                    INSERT_FILE_ALLOWED.TEMPLATE : INSERT_FILE_ALLOWED.NONE,
                    availLangs[i]));
            }

            return builder.ToImmutable();
        }

        /// <summary>
        /// Creates a parse item for the current model. This item may be
        /// given to a EvmeDex parser for dependency tracking.
        /// </summary>
        /// <returns>A parse item for the current model.</returns>
        protected override CParseItem CreateParseItem()
        {
            ThrowIfDisposed();
            throw new NotImplementedException("Cannot create a parse item for a PDF template (HPT) yet.");
        }
        #endregion

        #region Dispose Pattern
        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="FormTemplateModel"/> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Skips base cleanup once _disposed is set, so a repeated Dispose call does nothing.
            if (_disposed)
                return;

            base.Dispose(disposing);
        }
        #endregion
    }
}
