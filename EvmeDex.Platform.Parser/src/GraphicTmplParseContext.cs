/*
 * Holds the parse state for a graphic template: the session and document handle taken from the
 * GraphicTmplParseItem at construction, plus a field location string that callers set through
 * SetFieldLocation while parsing. The copy constructor, which DeepCopy uses, carries all three
 * values into the copy, and Equals adds them to the base comparison. Repeat push, pop and reset
 * reach the base class only while InScript() is true, so outside a script they do nothing.
 */
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.Parser
{
    public class GraphicTmplParseContext : TmplParseContext
    {
        private IHotFormsSession _session;
        private IHotFormsDocument _docHandle;
        private string _fieldLocation;

        public GraphicTmplParseContext(GraphicTmplParseItem graphicTmplParseItem, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose) : base(graphicTmplParseItem, parsePurpose)
        {
            _session = graphicTmplParseItem.GetSession();
            _docHandle = graphicTmplParseItem.GetDocHandle();
        }
        public GraphicTmplParseContext(GraphicTmplParseContext graphicTmplParseContext, string newItemFilePath = null) : base(graphicTmplParseContext, newItemFilePath)
        {
            _session = graphicTmplParseContext._session;
            _docHandle = graphicTmplParseContext._docHandle;
            _fieldLocation = graphicTmplParseContext._fieldLocation;
        }

        public override ParseContextType ContextType => ParseContextType.GraphicTmpl;

        public override ParseContext DeepCopy(string newItemFilePath = null)
        {
            return new GraphicTmplParseContext(this, newItemFilePath);
        }

        static bool DecodeFieldLocation(string location, out string text, bool relpnr) => HotForms.GetFieldLocationText(out text, location, relpnr);

        public override string GetFieldLocationText()
        {
            string fieldLocationText = string.Empty;
            // Decoding goes through HotForms.GetFieldLocationText, and when it reports failure the
            // method returns an empty string rather than whatever text was written out.
            if (DecodeFieldLocation(_fieldLocation, out string fieldLocationuserString, true))
            {
                fieldLocationText = fieldLocationuserString;
            }

            return fieldLocationText;
        }
        /// <summary>
        /// Outside a script this call has no effect, so the base repeat stack only changes for
        /// pushes, pops and resets made while InScript() holds.
        /// </summary>
        public override void PushRepeat()
        {
            if (InScript())
            {
                base.PushRepeat();
            }
        }
        public override void PopRepeat()
        {
            if (InScript())
            {
                base.PopRepeat();
            }
        }

        public override void ResetTopRepeat()
        {
            if (InScript())
            {
                base.ResetTopRepeat();
            }
        }

        public IHotFormsSession GetSession()
        {
            return _session;
        }
        public IHotFormsDocument GetDocHandle()
        {
            return _docHandle;
        }
        public void SetFieldLocation(string fieldLocation)
        {
            _fieldLocation = fieldLocation;
        }
        public string GetFieldLocation()
        {
            return _fieldLocation;
        }

        public override bool Equals(ParseContext other)
        {
            if (!base.Equals(other))
                return false;

            GraphicTmplParseContext otherContext = (GraphicTmplParseContext)other;
            // Runs only after the base comparison has passed; the session and document handles are
            // compared by reference, and the field location by string value.
            return _session == otherContext._session
                && _docHandle == otherContext._docHandle
                && _fieldLocation == otherContext._fieldLocation;
        }
    }
}
