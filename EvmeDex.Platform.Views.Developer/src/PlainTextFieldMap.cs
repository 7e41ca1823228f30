using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The parser field read from each field of a plain text document, kept while its text is
    /// unchanged so the field keeps its ID. Shared by the plain text and component property
    /// template models.
    /// </summary>
    internal sealed class PlainTextFieldMap
    {
        private readonly IdGenerator _idGenerator = new IdGenerator();
        private readonly Dictionary<FieldTextContent, Field> _fields = new Dictionary<FieldTextContent, Field>();

        public string NewFieldId() => _idGenerator.NewFieldId();

        /// <summary>
        /// The parser field of a document field, read again when its text has changed since it was
        /// last read. Text no field reader takes becomes an expression field.
        /// </summary>
        public Field ToField(FieldTextContent content, IComponentRepositoryContext componentRepositoryContext)
        {
            string text = content.FieldText;
            if (_fields.TryGetValue(content, out Field field) && field.ToString() == text)
                return field;
            var reader = new FieldReader(new FieldComponentCollection(componentRepositoryContext));
            if (!reader.TryParseField(text, NewFieldId(), out field) || field == null)
                field = new ExpressionField(NewFieldId()) { Statement = text };
            _fields[content] = field;
            return field;
        }

        public FieldTextContent Find(Field field, ICollection<FieldTextContent> documentFields) =>
            field == null ? null : _fields.FirstOrDefault(p => p.Value == field && documentFields.Contains(p.Key)).Key;

        public FieldTextContent Get(Field field, ICollection<FieldTextContent> documentFields) =>
            Find(field, documentFields) ?? throw new ArgumentException("The field is not in this template.", nameof(field));

        /// <summary>
        /// The fields lying wholly within the range.
        /// </summary>
        public List<Field> FieldsInRange(IPlainTextDocument document, TextRange range, IComponentRepositoryContext componentRepositoryContext) =>
            document.Fields.Where(f => f.IsContainedWithinRange(range)).Select(f => ToField(f, componentRepositoryContext)).ToList();

        public void Insert(IPlainTextDocument document, Field field, TextRange range) => _fields[document.InsertField(field.ToString(), range)] = field;

        public void InsertPaired(IPlainTextDocument document, Field startingField, Field endingField, TextRange range)
        {
            // The ending field goes in first so the range's start is still where the text begins.
            Insert(document, endingField, new TextRange(range.End, range.End));
            Insert(document, startingField, new TextRange(range.Start, range.Start));
        }

        public void UpdateText(IPlainTextDocument document, Field field)
        {
            FieldTextContent content = Get(field, document.Fields);
            content.FieldText = field.ToString();
            _fields[content] = field;
        }

        /// <summary>
        /// Puts the new field where the old one was.
        /// </summary>
        public void Replace(IPlainTextDocument document, Field oldField, Field newField)
        {
            FieldTextContent content = Get(oldField, document.Fields);
            TextPointer position = content.Range.Start;
            document.DeleteField(content);
            Insert(document, newField, new TextRange(position, position));
        }

        /// <summary>
        /// Forgets the fields no longer in the document.
        /// </summary>
        public void RemoveMissing(ICollection<FieldTextContent> documentFields)
        {
            foreach (FieldTextContent removed in _fields.Keys.Where(k => !documentFields.Contains(k)).ToList())
                _fields.Remove(removed);
        }
    }
}
