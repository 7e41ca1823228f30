using System;
using System.Runtime.Serialization;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects {
    /// <summary>
    /// Class representing the status of a package creation job.
    /// </summary>
    [DataContract]
    public class PackageCreationStatus : IEquatable<PackageCreationStatus> {

        #region Properties

        /// <summary>
        /// Gets the path to the workspace folder.
        /// </summary>
        [DataMember]
        public string WorkspaceFolderPath { get; set; }

        /// <summary>
        /// Gets the package creation job ID.
        /// </summary>
        [DataMember]
        public string JobId {get; set;}

        /// <summary>
        /// Holds the enum's default value until a state is assigned.
        /// </summary>
        PackageCreationState _currentState;
        /// <summary>
        /// Gets the current state of the package creation job.
        /// </summary>
        [DataMember]
        public PackageCreationState CurrentState {
            get { return _currentState; }
            set {
                // Assigning the same state again raises no event.
                if (_currentState != value) {
                    _currentState = value;
                    OnStatusChanged();
                }
            }
        }

        /// <summary>
        /// Gets the current message.
        /// </summary>        
        [DataMember]
        public string CurrentMessage { get; set; } = String.Empty;

        #endregion

        #region Methods

        void OnStatusChanged() {
            // The null-conditional call reads the delegate once, so a handler removed between the
            // check and the call cannot cause a null dereference.
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the status changes.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Reports a status change.
        /// </summary>
        /// <param name="value">The message to report.</param>
        public void Report(string value) {
            // Changes only the message and leaves CurrentState as it is.
            if (CurrentMessage != value) {
                CurrentMessage = value;
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Reports that the package creation is in progress.
        /// </summary>
        /// <param name="value">The message to report.</param>
        public void ReportInProgress(string value) {
            // A repeat report with the same state and the same message raises no event. A new
            // message alone is enough to raise one.
            if (CurrentState != PackageCreationState.InProgress || CurrentMessage != value) {
                // Writes the field rather than the property so that one call raises StatusChanged
                // once, not once for the state and again for the message.
                _currentState = PackageCreationState.InProgress;
                CurrentMessage = value;
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Reports that the package creation failed.
        /// </summary>
        /// <param name="value">The message to report.</param>
        public void ReportFailed(string value) {
            if (CurrentState != PackageCreationState.Failed || CurrentMessage != value) {
                _currentState = PackageCreationState.Failed;
                CurrentMessage = value;
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Reports that the package creation was cancelled.
        /// </summary>
        /// <param name="value">The message to report.</param>
        public void ReportCancelled(string value) {
            if (CurrentState != PackageCreationState.Cancelled || CurrentMessage != value) {
                _currentState = PackageCreationState.Cancelled;
                CurrentMessage = value;
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Reports that the package creation completed.
        /// </summary>
        /// <param name="value">The message to report.</param>
        public void ReportCompleted(string value) {
            if (CurrentState != PackageCreationState.Completed || CurrentMessage != value) {
                _currentState = PackageCreationState.Completed;
                CurrentMessage = value;
                OnStatusChanged();
            }
        }
        #endregion


        #region Object overrides and equality implementation

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>False if other is null or is not of type PackageCreationStatus; otherwise true only if each property equals its corresponding property in the current object.</returns>
        public bool Equals(PackageCreationStatus other) {
            if (ReferenceEquals(this, other)) {
                return true;
            }

            if (ReferenceEquals(other, null)) {
                return false;
            }

            // Requires the exact type, so an instance of a derived class never equals a base
            // instance and the comparison stays symmetric.
            if (other.GetType() != typeof(PackageCreationStatus)) {
                return false;
            }

            // The folder path is compared ignoring case, while JobId and CurrentMessage below are
            // compared ordinally with case. Two nulls count as equal.
            if (!String.Equals(this.WorkspaceFolderPath, other.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }

            if (!String.Equals(this.JobId, other.JobId)) {
                return false;
            }

            if (this.CurrentState != other.CurrentState) {
                return false;
            }

            return String.Equals(this.CurrentMessage, other.CurrentMessage);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>False if obj is null or is not of type PackageCreationStatus; otherwise true only if each property equals its corresponding property in the current object.</returns>
        public override bool Equals(object obj) {
            return this.Equals(obj as PackageCreationStatus);
        }

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>System.Int32. A 32-bit signed integer that is the hash code for this object.</returns>
        public override int GetHashCode() {
            // Only the identity fields feed the hash, so the Report methods never change it while
            // the object sits in a hashed collection.
            return (this.WorkspaceFolderPath == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.WorkspaceFolderPath)) ^ (this.JobId == null ? 0 : this.JobId.GetHashCode());
        }
        /// <summary>
        /// Compares two objects for equality.
        /// </summary>
        /// <param name="a">The first object to compare.</param>
        /// <param name="b">The second object to compare.</param>
        /// <returns>True if a and b represent the same unique identity; otherwise false.</returns>
        public static bool operator ==(PackageCreationStatus a, PackageCreationStatus b) {
            if (ReferenceEquals(a, b)) {
                return true;
            }


            // A null left operand with a non-null right one is unequal. A non-null left operand
            // with a null right one reaches Equals, which returns false.
            if (ReferenceEquals(a, null)) {
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Compares two objects for inequality.
        /// </summary>
        /// <param name="a">The first object to compare.</param>
        /// <param name="b">The second object to compare.</param>
        /// <returns>False if a and b represent the same unique identity; otherwise true.</returns>
        public static bool operator !=(PackageCreationStatus a, PackageCreationStatus b) {
            // Defined through == so that the two operators can never disagree.
            return !(a == b);
        }
        #endregion
    }
}
