using System.Collections.Generic;
using EvmeDex.Platform.Parser.Fields;
using System.Windows.Documents;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System.Linq;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Implements an ITextRange representation of a text range over a TextRange
    /// </summary>
    public class PlainTextRange : ITextRange
    {
        /// <summary>
        /// Creates a PlainTextRange for the given TextRange
        /// </summary>
        /// <param name="textRange">The TextRange from which the PlainTextRange derives</param>
        /// <param name="template">The PlainTextTemplateModel that owns the range</param>
        public PlainTextRange(TextRange range, PlainTextTemplateModel template)
        {
            if (template == null)
            {
                throw new System.ArgumentNullException(nameof(template));
            }
            if (range == null)
            {
                throw new System.ArgumentNullException(nameof(range));
            }
            this._range = range;
            this._template = template;
        }

        /// <summary>
        /// The backing TextRange
        /// </summary>
        public TextRange Range
        {
            get { return this._range; }
        }

        /// <summary>
        /// The starting offset of the text range
        /// </summary>
        public int Start
        {
            // Offsets are counted in TextPointer symbols, not characters, so they can differ from
            // indexes into Text.
            get { return this._range.Start.DocumentStart.GetOffsetToPosition(this._range.Start); }
        }

        /// <summary>
        /// The ending offset of the text range
        /// </summary>
        public int End
        {
            get { return this._range.Start.DocumentStart.GetOffsetToPosition(this._range.End); }
        }

        /// <summary>
        /// The fields within this text range
        /// </summary>
        public List<Field> Fields { get { return this._template.GetFieldsInRange(this); } }

        /// <see cref="EvmeDex.Platform.Views.Developer.Common.Interfaces.ITextRange.Text"/>
        public string Text
        {
            get { return _range.Text; }
        }

        /// <see cref="EvmeDex.Platform.Views.Developer.Common.Interfaces.ITextRange.StartsWithField()"/>
        public bool StartsWithField()
        {
            return this._template.Document.Fields.FirstOrDefault(f => f.IsAdjoiningForward(this._range.Start)) != null;
        }

        /// <see cref="EvmeDex.Platform.Views.Developer.Common.Interfaces.ITextRange.Select"/>
        public void Select()
        {
            this._template.Document.Select(this._range);
        }

        /// <see cref="EvmeDex.Platform.Views.Developer.Common.Interfaces.ITextRange.Delete"/>
        public void Delete()
        {
            this._range.Text = string.Empty;
        }

        /// <see cref="EvmeDex.Platform.Views.Developer.Common.Interfaces.ITextRange.CreateNewRange"/>
        public ITextRange CreateNewRange(int start, int end)
        {
            // Clamp the positions to valid document limits
            if (start < 0)
            {
                start = 0;
            }
            TextPointer docEnd = _range.Start.DocumentStart.GetPositionAtOffset(this._range.Start.DocumentStart.GetOffsetToPosition(this._range.End.DocumentEnd));
            if (end > _range.Start.DocumentStart.GetOffsetToPosition(docEnd))
            {
                end = _range.Start.DocumentStart.GetOffsetToPosition(docEnd);
            }
            return new PlainTextRange(new TextRange(this._range.Start.DocumentStart.GetPositionAtOffset(start), this._range.Start.DocumentStart.GetPositionAtOffset(end)), this._template);
        }

        /// <see cref="EvmeDex.Platform.Views.Developer.Common.Interfaces.ITextRange.CreateNewEmptyRange"/>
        public ITextRange CreateNewEmptyRange(int start)
        {
            return this.CreateNewRange(start, start);
        }

        /// <see cref="EvmeDex.Platform.Views.Developer.Common.Interfaces.ITextRange.IsInTemplate"/>
        public bool IsInTemplate(PlainTextTemplateModel template)
        {
            // Compares by reference, so only the owning template instance matches.
            return this._template == template;
        }

        /// <summary>
        /// The PlainTextTemplateModel that owns this TextRange
        /// </summary>
        private PlainTextTemplateModel _template = null;
        /// <summary>
        /// The TextRange that underlies this PlainTextRange
        /// </summary>
        private TextRange _range = null;
    }
}
