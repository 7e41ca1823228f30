/*
 * Holds the conflicts to resolve; each item keeps its own chosen resolution, and only replacing
 * the whole list notifies.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.SubversionPlugin.Controls {
	public class ResolveConflictViewModel : BindableBase {
		private ObservableCollection<ConflictViewModel> _conflicts;
		public ObservableCollection<ConflictViewModel> Conflicts {
			get { return _conflicts; }
			set {
				if (_conflicts != value) {
					_conflicts = value;
					RaisePropertyChanged(nameof(Conflicts));
				}
			}
		}
	}
}
