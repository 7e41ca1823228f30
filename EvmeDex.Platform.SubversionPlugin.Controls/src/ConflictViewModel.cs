/*
 * Describes one conflict through text fields set once in the constructor, and lets the user pick a
 * resolution from three localized choices. Choice starts null and, once picked from Choices,
 * matches one of the public static strings, so those strings tell which copy was chosen.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using EvmeDex.Platform.SubversionPlugin.Controls.Resources;

namespace EvmeDex.Platform.SubversionPlugin.Controls {
	public class ConflictViewModel : BindableBase {
		public ConflictViewModel(string name, string conflictType, string conflictReason, string conflictAction, string nodeKind) {
			Name = name;
			ConflictType = conflictType;
			ConflictReason = conflictReason;
			ConflictAction = conflictAction;
			NodeKind = nodeKind;
		}

		public string Name { get; private set; }

		public string ConflictType { get; private set; }

		public string ConflictReason { get; private set; }

		public string ConflictAction { get; private set; }

		public string NodeKind { get; private set; }

		public static readonly string ConflictChoice_BaseCopy = SubversionPluginControlsResources.ConflictChoice_BaseCopy;
		public static readonly string ConflictChoice_LocalCopy = SubversionPluginControlsResources.ConflictChoice_LocalCopy;
		public static readonly string ConflictChoice_RemoteCopy = SubversionPluginControlsResources.ConflictChoice_RemoteCopy;

		/// <summary>
		/// This order sets the order in which the choices are listed, local copy first.
		/// </summary>
		private string[] _choices = new string[] {
			ConflictChoice_LocalCopy,
			ConflictChoice_RemoteCopy,
			ConflictChoice_BaseCopy
		};

		public IEnumerable<string> Choices => _choices;

		private string _choice;
		public string Choice {
			get { return _choice; }
			set {
				// Strings compare by value, so setting the same text raises nothing.
				if (_choice != value) {
					_choice = value;
					RaisePropertyChanged(nameof(Choice));
				}
			}
		}
	}
}
