/*
 * Groups the files locked by one owner within a lock failure; each property notifies the view when
 * replaced.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.SubversionPlugin.Controls {
	public class LockedFilesViewModel : BindableBase {
		private string _lockOwner;
		public string LockOwner {
			get { return _lockOwner; }
			set {
				// Strings compare by value, so reassigning the same owner raises nothing.
				if (_lockOwner != value) {
					_lockOwner = value;
					RaisePropertyChanged(nameof(LockOwner));
				}
			}
		}

		private ObservableCollection<string> _files;
		public ObservableCollection<string> Files {
			get { return _files; }
			set {
				if (_files != value) {
					_files = value;
					RaisePropertyChanged(nameof(Files));
				}
			}
		}
	}
}
