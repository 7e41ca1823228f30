/*
 * Holds commit dialog state: the remote path as text and a commit message whose changes also
 * refresh CanAccept.
 */
using System;

namespace EvmeDex.Platform.SubversionPlugin.Controls {
	public class CommitChangesViewModel : ChangeListViewModel {
		public CommitChangesViewModel(Uri remotePath) {
			RemotePath = remotePath.ToString();
		}

		public string RemotePath { get; }

		private string _commitMessage;
		public string CommitMessage {
			get { return _commitMessage; }
			set {
				if (_commitMessage != value) {
					_commitMessage = value;
					RaisePropertyChanged(nameof(CommitMessage));
					RaisePropertyChanged(nameof(CanAccept));
				}
			}
		}

		/// <summary>
		/// Needs a non-empty message and AllSelected not false; a null AllSelected also passes.
		/// </summary>
		public override bool CanAccept => !string.IsNullOrEmpty(_commitMessage) && (AllSelected != false);
	}
}
