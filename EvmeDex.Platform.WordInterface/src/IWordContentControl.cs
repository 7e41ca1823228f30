/*
 * Wraps one content control in a document, giving its range, metadata, placeholder handling,
 * deletion and the control that encloses it.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordContentControl {
		IWordRange Range { get; }
		WordContentControlType Type { get; }
		string Title { get; set; }
		string Tag { get; set; }
		bool LockContents { get; set; }
		void Delete();
		string PlaceholderText { get; }
		/// <summary>
		/// Placeholder text is read through a property but can only be set through this method.
		/// </summary>
		void SetPlaceholderText(string placeholderText);
		bool ShowingPlaceholderText { get; }
		string ID { get; }
		IWordContentControl ParentContentControl { get; }
	}
}
