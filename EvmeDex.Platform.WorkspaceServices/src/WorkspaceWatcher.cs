using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;

namespace EvmeDex.Platform.WorkspaceServices {
	/// <summary>
	/// This class is responsible for watching a workspace folder to detect changes to the workspace's files.
	/// </summary>
	internal sealed class WorkspaceWatcher : IDisposable {
		private const int BufferTimeSpanMilliseconds = 500;
		private readonly FileSystemWatcher _fileSystemWatcher;
		private bool _disposed;

		/// <summary>
		/// An empty path is rejected as well as null. Events flow only after StartWatcher.
		/// </summary>
		internal WorkspaceWatcher(string workspaceFolderPath, CancellationToken cancellationToken) {
			if (string.IsNullOrEmpty(workspaceFolderPath)) {
				throw new ArgumentNullException("workspaceFolderPath");
			}

			_fileSystemWatcher = new FileSystemWatcher(workspaceFolderPath) {
				// FileName raises events when files are added, removed, or renamed.
				// LastWrite raises events when a file's content is saved.
				NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
			};

			// A rename feeds both pipelines: its new path is reported here as changed, and its old
			// path is reported below as deleted. Each 500 ms window is reduced to distinct paths,
			// compared ignoring case, so a save that raises several events gives one call per
			// file.
			Observable.FromEventPattern<RenamedEventHandler, RenamedEventArgs>(evh => _fileSystemWatcher.Renamed += evh, evh => _fileSystemWatcher.Renamed -= evh).Select(
				ev => ev.EventArgs.FullPath)
				.Merge(Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(evh => _fileSystemWatcher.Changed += evh, evh => _fileSystemWatcher.Changed -= evh)
					.Select(ev => ev.EventArgs.FullPath))
				.Merge(Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(evh => _fileSystemWatcher.Created += evh, evh => _fileSystemWatcher.Created -= evh)
					.Select(ev => ev.EventArgs.FullPath))
				.Buffer(TimeSpan.FromMilliseconds(BufferTimeSpanMilliseconds)) // collect changes that happen within the buffer time span
				.SelectMany(b => b.Distinct(StringComparer.OrdinalIgnoreCase))  // Remove duplicate entries, which the OS often sends for a single file change operation, and flatten the list
				.Subscribe(RaiseEvmeDexFileChanged, EvmeDexFileChangeException, cancellationToken);

			// Respond to files deleted
			Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(evh => _fileSystemWatcher.Deleted += evh, evh => _fileSystemWatcher.Deleted -= evh)
				.Select(ev => ev.EventArgs.FullPath)
				.Merge(Observable.FromEventPattern<RenamedEventHandler, RenamedEventArgs>(evh => _fileSystemWatcher.Renamed += evh, evh => _fileSystemWatcher.Renamed -= evh)
					.Select(ev => ev.EventArgs.OldFullPath))
				.Buffer(TimeSpan.FromMilliseconds(BufferTimeSpanMilliseconds)) // collect changes that happen within the buffer time span
				.Subscribe(RaiseEvmeDexFilesDeleted, EvmeDexFileChangeException, cancellationToken);

			_disposed = false;
		}

		public void StartWatcher() {
			_fileSystemWatcher.EnableRaisingEvents = true;
		}

		public void StopWatcher() {
			_fileSystemWatcher.EnableRaisingEvents = false;
		}

		public event EvmeDexFileChanged EvmeDexFileChanged;
		public event EvmeDexFilesDeleted EvmeDexFilesDeleted;

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void RaiseEvmeDexFileChanged(string filePath) {
			// Copying to a local keeps a handler removed on another thread from causing a null
			// call; these handlers run on the buffer's timer thread.
			var evmeDexFileChanged = EvmeDexFileChanged;
			if (evmeDexFileChanged != null) {
				evmeDexFileChanged(filePath);
			}
		}

		/// <summary>
		/// The buffer emits on every window even when nothing happened, so an empty batch is
		/// dropped and handlers never receive a zero-length array.
		/// </summary>
		private void RaiseEvmeDexFilesDeleted(IEnumerable<string> filePaths) {
			var filePathArray = filePaths.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
			if (filePathArray.Length == 0) {
				return;
			}

			var evmeDexFilesDeleted = EvmeDexFilesDeleted;
			if (evmeDexFilesDeleted != null) {
				evmeDexFilesDeleted(filePathArray);
			}
		}

		private void EvmeDexFileChangeException(Exception ex) {
			// Eat OperationCanceledException since they will usually be the result of the cancellation token being cancelled when an instance of
			// Workspaces is being closed.
			var opCanceledEx = ex as OperationCanceledException;
			if (opCanceledEx != null) {
				return;
			}

			// We expect OperationCanceledException here, but not other kinds of exceptions.
			Logging.Logger.Log.Exception(ex);
		}

		/// <summary>
		/// Repeat calls do nothing. The Rx subscriptions end only when the cancellation token is
		/// cancelled.
		/// </summary>
		private void Dispose(bool isDisposing) {
			if (_disposed) {
				return;
			}

			if (isDisposing) {
				_fileSystemWatcher.Dispose();
			}

			_disposed = true;
		}

		private void ThrowIfDisposed() {
			if (_disposed) {
				throw new ObjectDisposedException(string.Format("Attempt to use a Disposed() '{0}'.", GetType().FullName));
			}
		}
	}
}
