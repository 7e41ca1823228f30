using System;
using System.Threading.Tasks;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Description of an object that is editable as a text document. This interface extends
	/// the IPlainTextDocument interface.
	/// </summary>
	public interface ITextDocument : IPlainTextDocument, IDisposable
	{
		#region Properties
		/// <summary>
		/// Gets the full path to the source of the document or an empty string if no path is available.
		/// </summary>
		string FullName { get; }

		/// <summary>
		/// Returns true if the document has been saved since its last modification, and false otherwise.
		/// </summary>
		bool IsSaved { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Saves the document to its source on disk synchronously.
		/// </summary>
		/// <remarks>The document's underlying content is not reloaded as a result of this operation.  Use
		/// <see cref="ITextDocument.Refresh"/> to ensure the current in-memory document is synchronized with the
		/// on disk source.</remarks>
		void Save();

		/// <summary>
		/// Saves the document to its source on disk asynchronously.
		/// </summary>
		/// <remarks>The document's underlying content is not reloaded as a result of this operation.  Use
		/// <see cref="ITextDocument.RefreshAsync"/> to ensure the current in-memory document is synchronized with the
		/// on disk source.</remarks>
		Task SaveAsync();

		/// <summary>
		/// Reloads the document from the file, removing all changes and deletions since last saved.
		/// </summary>
		/// <remarks>This also resets the document undo history.</remarks>
		void Refresh();

		/// <summary>
		/// Asynchronously reloads the document from the file, removing all changes and deletions since last saved.
		/// </summary>
		/// <remarks>This also resets the document undo history.</remarks>
		Task RefreshAsync();
		#endregion
	}
}
