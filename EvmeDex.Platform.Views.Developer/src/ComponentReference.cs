/*
 * Serves as the abstract base for a reference to a component found in a file, recording the file
 * path, its file name, an ordered list of parse locations and an index. Equality is defined over
 * those values. Derived classes supply the reference type and must override hashing. Protected
 * helpers turn the parse locations into field numbers through ErrorInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer {
    public abstract class ComponentReference : IEquatable<ComponentReference> {
        private readonly ReadOnlyList<ParseContext> _locations;

        public abstract ComponentReferenceType ComponentReferenceType { get; }

        /// <summary>
        /// A null locations argument yields an empty list, so _locations is never null. FileName
        /// keeps only the last path segment, so "dir/app.cfg" gives "app.cfg".
        /// </summary>
        public ComponentReference(string filePath, IEnumerable<ParseContext> locations = null, int index = 0) {
            if(filePath == null) {
                throw new ArgumentNullException(nameof(filePath));
            }
            this.FilePath = filePath;
            this.FileName = Path.GetFileName(filePath);
            _locations = locations != null ? new ReadOnlyList<ParseContext>(locations) : ReadOnlyList<ParseContext>.Empty;
            this.Index = index;
        }

        public string FilePath { get; }

        public string FileName { get; }

        public IEnumerable<ParseContext> Locations {
            get { return _locations; }
        }

        public int Index { get; }

        public override bool Equals(object obj) {
            return this.Equals(obj as ComponentReference);
        }

        /// <summary>
        /// Locations must match element by element and in the same order, and the path comparison
        /// is left to Util.EqualFilePath.
        /// </summary>
        public virtual bool Equals(ComponentReference other) {
            return other != null
                && Util.EqualFilePath(this.FilePath, other.FilePath)
                && _locations.SequenceEqual(other._locations)
                && this.Index == other.Index;
        }

        /// <summary>
        /// A derived type that does not override this throws whenever it is hashed, for example as
        /// a dictionary key or in a set.
        /// </summary>
        public override int GetHashCode() {
            throw new NotImplementedException("Derived classes must define this function");
        }

        public static bool Equals(ComponentReference a, ComponentReference b) {
            // Casting to object bypasses the overloaded == and so avoids endless recursion, and
            // two nulls count as equal.
            return (object)a != null ? a.Equals(b) : (object)b == null;
        }

        public static bool operator ==(ComponentReference a, ComponentReference b) {
            return Equals(a, b);
        }

        public static bool operator !=(ComponentReference a, ComponentReference b) {
            return !Equals(a, b);
        }

        #region Parse context helpers
        protected int FieldNumber {
            get {
                // With no locations, FirstOrDefault gives null, and that null is passed on to
                // GetFieldNumber.
                var firstLocation = this.Locations?.FirstOrDefault();
                return ErrorInfo.GetFieldNumber(firstLocation);
            }
        }

        protected IEnumerable<int> FieldNumbers {
            get {
                if(this.Locations == null) {
                    return Enumerable.Empty<int>();
                }
                return this.Locations.Select(pc => ErrorInfo.GetFieldNumber(pc));
            }
        }

        protected string GetFieldNumbersStr() {
            return string.Empty;
        }
        #endregion  Parse context helpers
    }
}
