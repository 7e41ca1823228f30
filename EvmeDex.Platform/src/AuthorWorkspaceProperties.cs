/*
 * Holds workspace settings: a file format version, a workspace identifier string and a list of
 * upload destinations. Changes to the version or identifier raise PropertyChanged through
 * SetValue. The copy constructor builds a new collection from each destination's DeepCopy. Clear
 * restores the defaults but keeps the same collection instance. Adding or removing destinations is
 * reported by the collection's own events, not by PropertyChanged.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EvmeDex.Platform.Utility;

#endregion

namespace EvmeDex.Platform {
    public class AuthorWorkspaceProperties : INotifyPropertyChanged {

        #region Private Data

        private int _fileVersion;
        private string _authorWorkspaceId;
        private ObservableCollection<UploadDestination> _uploadDestinations;
        /// <summary>
        /// Version given to new instances and restored by Clear.
        /// </summary>
        public const int HDW_FILE_VERSION = 1;

        #endregion

        #region Constructor

        public AuthorWorkspaceProperties() {
            _fileVersion = HDW_FILE_VERSION;
            _authorWorkspaceId = String.Empty;
            _uploadDestinations = new ObservableCollection<UploadDestination>();
        }

        #endregion

        #region Copy Constructor

        public AuthorWorkspaceProperties(AuthorWorkspaceProperties other) {
            if (other == null) {
                throw new ArgumentNullException(nameof(other));
            }
            _fileVersion = other._fileVersion;
            _authorWorkspaceId = other._authorWorkspaceId;
            // A separate collection is built, so adding or removing destinations in the copy
            // leaves the source's list unchanged.
            _uploadDestinations = new ObservableCollection<UploadDestination>(other._uploadDestinations.Select(ud => ud.DeepCopy()));
        }

        public AuthorWorkspaceProperties DeepCopy() {
            return new AuthorWorkspaceProperties(this);
        }
        #endregion

        #region Clear

        public void Clear() {
            FileVersion = HDW_FILE_VERSION;
            AuthorWorkspaceId = String.Empty;
            // Emptied in place rather than replaced, since UploadDestinations has no setter and
            // listeners keep a reference to this same instance.
            _uploadDestinations.Clear();
        }

        #endregion

        #region File Version Property

        public int FileVersion {
            get {
                return _fileVersion;
            }
            set {
                SetValue(ref _fileVersion, value, nameof(FileVersion));
            }
        }

        #endregion

        #region AuthorWorkspaceId Property

        public string AuthorWorkspaceId {
            get {
                return _authorWorkspaceId;
            }
            set {
                SetValue(ref _authorWorkspaceId, value, nameof(AuthorWorkspaceId));
            }
        }

        /// <summary>
        /// Assigns a random GUID in its default hyphenated form (8-4-4-4-12 hex digits), which
        /// raises PropertyChanged for AuthorWorkspaceId.
        /// </summary>
        public void GenerateNewAuthorWorkspaceId() {
            Guid g = Guid.NewGuid();
            AuthorWorkspaceId = g.ToString();
        }
        #endregion

        #region UploadDestinations Property

        public ObservableCollection<UploadDestination> UploadDestinations => _uploadDestinations;

        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Compares with object.Equals, so strings match by value: assigning "abc" over "abc"
        /// raises nothing and returns false. Returns true only after the field is updated and the
        /// event has fired.
        /// </summary>
        protected virtual bool SetValue<TVal>(ref TVal val, TVal newVal, string propName) {
            // Intercept equality of values to avoid extra, unnecessary notification events
            if (!Equals(val, newVal)) {
                val = newVal;
                OnPropertyChanged(propName);
                return true;
            }
            return false;
        }
        #endregion
    }
}
