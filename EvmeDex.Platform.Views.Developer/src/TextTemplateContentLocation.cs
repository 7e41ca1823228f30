/*
 * Adapts a text range to ITemplateContentLocation: Start and Select are passed straight through to
 * the range given at construction.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
    public class TextTemplateContentLocation : ITemplateContentLocation
    {
        private ITextRange _range;

        public TextTemplateContentLocation(ITextRange range)
        {
            _range = range;
        }

        public int Start
        {
            get { return _range.Start; }
        }

        public void Select()
        {
            _range.Select();
        }
    }
}
