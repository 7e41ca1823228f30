/*
 * Carries a failed lock's results as bindable collections: locked files grouped by owner, and
 * out-of-date file names.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.SubversionPlugin.Controls {
	public class LockFailedViewModel : BindableBase {
		private ObservableCollection<LockedFilesViewModel> _lockedFiles;
		public ObservableCollection<LockedFilesViewModel> LockedFiles {
			get { return _lockedFiles; }
			set {
				// Only swapping the whole collection raises this; item changes come from the
				// collection's own events.
				if (_lockedFiles != value) {
					_lockedFiles = value;
					RaisePropertyChanged(nameof(LockedFiles));
				}
			}
		}

		private ObservableCollection<string> _outOfDateFiles;
		public ObservableCollection<string> OutOfDateFiles {
			get { return _outOfDateFiles; }
			set {
				if (_outOfDateFiles != value) {
					_outOfDateFiles = value;
					RaisePropertyChanged(nameof(OutOfDateFiles));
				}
			}
		}
	}
}
