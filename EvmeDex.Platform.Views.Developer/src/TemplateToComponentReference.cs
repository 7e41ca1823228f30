/*
 * Represents a reference to a template file, identified by its path, template type and locality.
 * The shorter constructor derives the type from the path with Util.GetTemplateType and then defers
 * to the full constructor. The full constructor stores the values and precomputes a key string and
 * its hash, which GetHashCode and Equals then reuse without recomputing.
 */
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
    public sealed class TemplateToComponentReference : ComponentReference
    {
        private readonly string _hashString;
        private readonly int _hashCode;

        public TemplateToComponentReference(string templateFilePath, bool isLocal = true, IEnumerable<ParseContext> locations = null, int index = 0)
            : this(templateFilePath, Util.GetTemplateType(templateFilePath), isLocal, locations, index)
        {
        }
        public TemplateToComponentReference(string templateFilePath, FileType templateType, bool isLocal = true, IEnumerable<ParseContext> locations = null, int index = 0)
            : base(templateFilePath, locations, index)
        {
            TemplateType = templateType;
            IsLocal = isLocal;
            // The path is lower-cased, so "Main.tpl" and "main.tpl" with the same type and
            // locality produce the same key and hash.
            _hashString = string.Format("{0}|{1}|{2}|{3}", this.ComponentReferenceType, templateFilePath.ToLower(), templateType, isLocal);
            _hashCode = _hashString.GetHashCode();
        }
        public override ComponentReferenceType ComponentReferenceType
        {
            get { return ComponentReferenceType.Template; }
        }
        public FileType TemplateType { get; }
        public bool IsLocal { get; }
        public string Title
        {
            // An Index above zero is shown in brackets after the file name; for example, Index 2
            // gives "name (2)". The field numbers string is appended in both cases.
            get { return ((Index > 0) ? string.Format("{0} ({1})", FileName, Index) : FileName) + GetFieldNumbersStr(); }
        }
        public override int GetHashCode()
        {
            return _hashCode;
        }
        public override bool Equals(ComponentReference other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // The hash is compared first because it is cheap, then the full key string to rule out
            // collisions, and finally base equality for the inherited fields.
            if (other is TemplateToComponentReference tcr && (_hashCode == tcr._hashCode) && (_hashString == tcr._hashString))
                return base.Equals(other);
            return false;
        }
    }
}
