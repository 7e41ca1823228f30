using System;
using System.Collections.Generic;

using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// A list of Option objects for a multiple choice variable,
    /// addressable by either name or index.
    /// </summary>
    public class OptionList : UndoableCollection<Option>
    {
        #region constructors and overrides

        public OptionList() { }

        public OptionList(bool readOnly)
            : base(readOnly)
        { }

        public OptionList(IEnumerable<Option> options)
            : base(options)
        { }

        public OptionList(List<Option> options)
            : base(options)
        { }

        /// <summary>
        /// OptionList copy constructor.  Copies the structure of a container,
        /// making deep copies of its elements.
        /// </summary>
        /// <param name="other">OptionList to be copied</param>
        /// <param name="readOnly">Lock the result, making it immutable if true, mutable if false (default)</param>
        /// <exception cref="ArgumentNullException">Source container is null</exception>
        public OptionList(OptionList other, bool readOnly = false) : base(other, readOnly) { }

        /// <summary>
        /// Adds the options in order, as one undo step.
        /// </summary>
        public void AddRange(IEnumerable<Option> options)
        {
            using (UndoGroup())
            {
                foreach (Option option in options)
                    Add(option);
            }
        }

        /// <summary>
        /// Make a deep copy of the current OptionList.
        /// </summary>
        /// <param name="readOnly">Lock the result, making it immutable if true, mutable if false (default)</param>
        /// <returns>Deep copy of the current OptionList</returns>
        public OptionList DeepCopy(bool readOnly = false)
        {
            return new OptionList(this, readOnly);
        }

        /// <summary>
        /// Make a deep copy of the current OptionList, returning an IUndoable.
        /// </summary>
        /// <param name="readOnly">Lock the result, making it immutable if true, mutable if false (default)</param>
        /// <returns>Deep copy of the current OptionList</returns>
        public override IUndoable DeepCopyIUndoable(bool readOnly = false)
        {
            return DeepCopy(readOnly);
        }

        /// <summary>
        /// Return a read-only snapshot of the current OptionList.
        /// If the current OptionList is read-only, return it.  Otherwise,
        /// return a deep copy of it (also read-only).
        /// </summary>
        /// <returns>Read-only snapshot of the current OptionList</returns>
        public OptionList Snapshot()
        {
            if (_isReadOnly)
                return this;

            if (_snapshot == null)
                _snapshot = DeepCopy(true);

            return _snapshot as OptionList;
        }
        #endregion

        #region accessors

        /// <summary>
        /// Keys are compared ignoring case in the current culture; if two options share a name that
        /// way, the later index wins.
        /// </summary>
        private void CreateIndex()
        {
            var idxDict = new Dictionary<string, int>(this.Count, StringComparer.CurrentCultureIgnoreCase);
            for (int i = 0; i < this.Count; i++)
                idxDict[this[i].Name] = i;

            _listIndex = idxDict;
        }

        public int IndexOf(string name)
        {
            // The index is built on first lookup and kept until Invalidate clears it.
            if (_listIndex == null)
                CreateIndex();

            int idx;
            // Gives -1 rather than throwing when the name is absent.
            if (_listIndex.TryGetValue(name, out idx)) return idx;

            return -1;
        }

        public int IndexOfPrompt(string prompt)
        {
            // A null or empty prompt always gives -1; otherwise the first match by a
            // case-insensitive current-culture compare wins, found by a linear scan since prompts
            // are not indexed.
            if (!string.IsNullOrEmpty(prompt))
            {
                for (var i = 0; i < this.Count; i++)
                    if (string.Compare(this[i].Prompt, prompt, StringComparison.CurrentCultureIgnoreCase) == 0) return i;
            }

            return -1;
        }

        /// <summary>
        /// Gets Option object by name (read-only).
        /// </summary>
        public Option this[string name]
        {
            get
            {
                var i = IndexOf(name);
                // Unlike IndexOf, a missing name throws here.
                if (i < 0) throw new KeyNotFoundException("The requested Multiple Choice option '" + name + "' was not found.");
                return this[i];
            }
        }

        public bool Contains(string name)
        {
            if (_listIndex == null)
                CreateIndex();

            return _listIndex.ContainsKey(name);
        }

        /// <summary>
        /// The cached index is cleared on every change so lookups rebuild it from the current
        /// items.
        /// </summary>
        public override void Invalidate(object obj, bool isPropChange)
        {
            // Reset the cached index before propagating the event up the containment chain.

            _listIndex = null;

            base.Invalidate(obj, isPropChange);
        }
        #endregion

        #region private members
        /// <summary>
        /// Shared read-only instance handed out to read-only variables; never modify it.
        /// </summary>
        public static readonly OptionList Empty = new OptionList(true);
        private Dictionary<string, int> _listIndex = null; // Cache the list of options for speed.
        #endregion
    }
}
