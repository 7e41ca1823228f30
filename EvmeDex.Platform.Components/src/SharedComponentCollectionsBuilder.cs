/*
 * Gathers the shared components that a root component references, loading each one from a ".cmp"
 * file in the root's folder. The constructor does all the work: it registers the root, then passes
 * the root's references to Add. Add skips blank and already-seen paths and turns load failures
 * into error messages instead of throwing. It follows a loaded component's own references only
 * when IsRecursive is true. Enumeration yields the loaded components in load order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EvmeDex.Platform.Components.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
    public class SharedComponentCollectionsBuilder<T> : IEnumerable<T> {
        Func<T, string[]> _getSharedCmp;
        Func<string, T> _load;
        bool? _isRecursive;
        string _folder;
        /// <summary>
        /// Keys are compared case-insensitively, so the same file path written in different letter
        /// case counts once.
        /// </summary>
        Dictionary<string, T> _dict = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        List<T> _list = new List<T>();
        List<string> _errors = new List<string>();

        public SharedComponentCollectionsBuilder(T root, string rootFilePath, Func<T, string[]> getSharedCmp, Func<string, T> load) {
            if (root == null)
                throw new ArgumentNullException("root");
            if (string.IsNullOrEmpty(rootFilePath))
                throw new ArgumentNullException("rootFilePath");
            _getSharedCmp = getSharedCmp ?? throw new ArgumentNullException("getSharedCmp");
            _load = load ?? throw new ArgumentNullException("load");
            
            _isRecursive = null;
            _folder = Path.GetDirectoryName(rootFilePath);
            // The root goes into the dictionary but not the list, so enumeration excludes it and a
            // reference back to the root path is skipped.
            _dict[rootFilePath] = root;
            Add(getSharedCmp(root));
        }

        #region Errors
        public bool HasErrors {
            get { return _errors.Count > 0; }
        }

        public IEnumerable<string> Errors {
            get { return _errors; }
        }

        public string AllErrors {
            get { return string.Join("\r\n", _errors); }
        }
        #endregion

        #region IEnumerable<T>
        public IEnumerator<T> GetEnumerator() {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        #endregion

        #region Private Implementation
        bool IsRecursive {
            get {
                // The setting is read on first use and then cached for the rest of the build.
                if (!_isRecursive.HasValue) {
                    _isRecursive = Util.GetHDRegBool("Internal", "RecursiveSharedCmp", false);
                }
                return _isRecursive.Value;
            }
        }

        void Add(string sharedCmp) {
            if (string.IsNullOrWhiteSpace(sharedCmp))
                return;
            
            // Only the reference's bare name is kept, so " Lib\Common.xyz " becomes
            // "<folder>\Common.cmp".
            string cmpFile = Util.EnforceActualFileName(Path.Combine(_folder, Path.GetFileNameWithoutExtension(sharedCmp.Trim()) + ".cmp"));
            
            // Checking before loading stops repeated loads and endless recursion on cyclic
            // references.
            if (_dict.ContainsKey(cmpFile))
                return;

            T cmp;
            try {
                cmp = _load(cmpFile);
            } catch (Exception x) {
                AddError(string.Format(Resources.CMP_LOAD_FAILED, cmpFile, x.Message));
                return;
            }

            // A path is stored only after it loads, so a failed file referenced again is retried
            // and logged again.
            _dict[cmpFile] = cmp;
            _list.Add(cmp);
            
            if (IsRecursive) {
                Add(_getSharedCmp(cmp));
            }
        }
        
        void Add(string[] sharedCmp) {
            foreach (string cmp in sharedCmp)
                Add(cmp);
        }
        
        void AddError(string errMsg) {
            _errors.Add((errMsg ?? string.Empty).Trim());
        }
        #endregion
    }
}
