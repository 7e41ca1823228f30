/*
 * Describes a graphic template to be parsed, adding a session and an optional document handle to
 * the TmplParseItem base. Each of the three constructors gives the base its own source (a context
 * factory with a cache, an existing template context with a form processor, or a partially
 * translated template), then calls InitializeState to set the paths and handles.
 * UseInterviewComputation returns true for this item type.
 */
using System.Xml.XPath;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
    public class GraphicTmplParseItem : TmplParseItem
    {
        private IHotFormsSession _session;
        private IHotFormsDocument _docHandle;
        
        /// <summary>
        /// itemFlags defaults to 3 in every constructor and is passed to the base unchanged.
        /// </summary>
        public GraphicTmplParseItem(string tmplFilePath, EvmeDex.Platform.Components.TemplateContextFactory templateContextFactory, TemplateCache tmplCache, string physicalTmplFilePath, IHotFormsSession session, IHotFormsDocument docHandle = null, uint itemFlags = 3u)
            : base(tmplFilePath, templateContextFactory, tmplCache, itemFlags)
        {
            InitializeState(tmplFilePath, physicalTmplFilePath, session, docHandle);
        }
        public GraphicTmplParseItem(string tmplFilePath, ITemplateContext templateContext, IFormProc formProc, string physicalTmplFilePath, IHotFormsSession session, IHotFormsDocument docHandle = null, uint itemFlags = 3u) :
            base(tmplFilePath, templateContext, null, null, formProc, itemFlags)
        {
            InitializeState(tmplFilePath, physicalTmplFilePath, session, docHandle);
        }
        public GraphicTmplParseItem(string tmplFilePath, PartiallyTranslatedTemplate partiallyTranslatedTemplate, IFormProc formProc, string physicalTmplFilePath, IHotFormsSession session, IHotFormsDocument docHandle = null, uint itemFlags = 3u)
            : base(tmplFilePath, partiallyTranslatedTemplate, formProc, itemFlags)
        {
            InitializeState(tmplFilePath, physicalTmplFilePath, session, docHandle);
        }

        private void InitializeState(string tmplFilePath, string physicalTmplFilePath, IHotFormsSession session, IHotFormsDocument docHandle) {
            _tmplFilePath = tmplFilePath;
            // A null or empty physical path falls back to the logical path, so passing null with
            // tmplFilePath "a.tmpl" leaves both paths as "a.tmpl".
            _physicalTmplFilePath = !string.IsNullOrEmpty(physicalTmplFilePath) ? physicalTmplFilePath : _tmplFilePath;
            _session = session;
            _docHandle = docHandle;
        }

        public override ParseItemType ParseItemType => ParseItemType.GraphicTmplItem;

        public override bool UseInterviewComputation()
        {
            return true;
        }

        public IHotFormsSession GetSession()
        {
            return _session;
        }
        public IHotFormsDocument GetDocHandle()
        {
            return _docHandle;
        }
    }
}
