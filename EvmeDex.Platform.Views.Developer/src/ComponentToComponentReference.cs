/*
 * Identifies one named component of a given type inside a component file, optionally flagged as a
 * linked dialog, for use as a reference target. The constructor fixes all identifying values and
 * builds one composite key string and its hash once. Equality then compares the hash, the key and
 * finally the base class's own equality. Because the key lowercases the file path, path casing
 * does not affect this class's part of the comparison.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
	public sealed class ComponentToComponentReference : ComponentReference
    {
        public ComponentToComponentReference(string componentFilePath, string componentName, CompType componentType,
            bool isLinkedDialog = false, IEnumerable<ParseContext> locations = null, int index = 0)
            : base(componentFilePath, locations, index)
        {
            if (componentName == null)
            {
                throw new ArgumentNullException(nameof(componentName));
            }

            ComponentName = componentName;
            ComponentType = componentType;
            IsLinkedDialog = isLinkedDialog;

            // The key joins the reference kind, the lowercased path, the name (case kept), the
            // type and the flag with '|'. For example, name "Intro" in "C:\A.cmp" with the flag
            // off gives "Component|c:\a.cmp|Intro|<type>|False".
            _hashString = $"{ComponentReferenceType}|{componentFilePath.ToLower()}|{componentName}|{componentType}|{isLinkedDialog}";
            _hashCode = _hashString.GetHashCode();
        }

        public override Common.ComponentReferenceType ComponentReferenceType => Common.ComponentReferenceType.Component;
        public string ComponentName { get; }
        /// <summary>
        /// Index above zero is shown in parentheses, e.g. "Intro" with Index 2 gives "Intro (2)",
        /// followed by whatever GetFieldNumbersStr appends.
        /// </summary>
        public string Title => (Index > 0 ? $"{ComponentName} ({Index})" : ComponentName) + GetFieldNumbersStr();
		public CompType ComponentType { get; }
        public bool IsLinkedDialog { get; }

        /// <summary>
        /// Cached from the same key that Equals compares, so equal references always hash alike.
        /// </summary>
        public override int GetHashCode() => _hashCode;
        public override bool Equals(ComponentReference other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other is ComponentToComponentReference csr)
            {
                // Hashes are compared first as a cheap filter; a matching key still needs the base
                // comparison of the state it holds.
                return _hashCode == csr._hashCode && _hashString == csr._hashString && base.Equals(csr);
            }

            return false;
        }

        private readonly string _hashString;
        private readonly int _hashCode;
    }
}
