using EvmeDex.Platform.Utility;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.FileSystemContent
{
	/// <summary>
	/// Base class for transactional write to change-log file.
	/// </summary>
	/// <typeparam name="T">Snapshot type</typeparam>
	public abstract class StringChangeLog<T> : IDisposable where T : class
	{
		/// <summary>
		/// Change log file prefix.
		/// </summary>
		public const string Prefix = "~$";

			// time to wait before starting a new converter
		private const int ConverterDelay = 4000;
			// maximum number of pending writes; new snapshots are ignored beyond it because we're falling behind.
		private const int MaxPendingWritesCount = 20;

		// We start every file with this magic number and version
		private const uint MagicID = 0x23ABEFBB;
		private const ushort Version = 1;

		private readonly string _logFilePath;
		private readonly FileStream _fileStream;

		private T _snapshot;
		private string _prevString;

			// it is recycled every time a new snapshot is set, we cancel any previous one.
		private CancellationTokenSource _converterCts;
		private Task<ConverterResult> _converterTask;

			// writing to file runs in parallel, so a converter can finish even when a write
			// is already ongoing.
			// we use a list to hold pending writes.
		private CancellationTokenSource _writerCts;
		private Task<bool> _writerTask;
		private List<MemoryStream> _pendingWrites;
		private bool _disposed;

		protected abstract Task<string> SerializeAsync(T snapshot, CancellationToken cancellationToken);

		private bool _enabled = true;

		protected StringChangeLog(string logFilePath, FileStream fileStream, string prevString, T snapshot)
		{
			this._logFilePath = logFilePath ?? throw new ArgumentNullException("logFilePath");
			this._fileStream = fileStream ?? throw new ArgumentNullException("fileStream");
			// Baseline for the next diff. Null becomes empty, matching recovery, which also starts
			// from empty.
			this._prevString = prevString ?? string.Empty;
			this._snapshot = snapshot;
		}

		/// <summary>
		/// Tries to open the change log for a file and recover from unsaved changes it may contain.
		/// </summary>
		/// <param name="filePath">The path of the target file.</param>
		/// <param name="createNew">Pass <code>true</code> to create a new change log if it doesn't exist already.</param>
		/// <param name="logFilePath">The path of the the log file created, or <code>null</code> if it couldn't be opened.</param>
		/// <param name="fileStream">
		/// The log file's stream, or <code>null</code> if the log file couldn't be opened.
		/// </param>
		/// <param name="recoveredString">The recovered text, or <code>null</code> if there's no text to recover.</param>
		/// <returns></returns>
		protected static bool TryOpen(
			string filePath,
			bool createNew,
			out string logFilePath,
			out FileStream fileStream,
			out string recoveredString)
		{
			bool opened = false;

			if (filePath == null)
				throw new ArgumentNullException("filePath");

			fileStream = null;
			recoveredString = null;

			logFilePath = GetLogFilePath(filePath);
			// A null path means the document path is too long. In that case no log is kept.
			if(logFilePath == null)
			{
				return false;
			}

			if (!File.Exists(logFilePath) && !createNew)
			{
				return false;
			}

			// we open the file read-write without sharing, so 2 instances are not allowed to open the same file,
			// just an extra protection from writing it with 2 different processes.
			try
			{
				fileStream = Util.OpenReadWrite(logFilePath, shareReadWrite: false);
				if (fileStream != null)
				{
					if (fileStream.Length > 0)
					{
						try
						{
							// check the magic/version
							uint magic;
							ushort version;
							// leaveOpen keeps fileStream usable for reading the records that
							// follow the header.
							using (var reader = new BinaryReader(fileStream, Encoding.UTF8, leaveOpen: true))
							{
								magic = reader.ReadUInt32();
								version = reader.ReadUInt16();
							}

							if (magic == MagicID && version == Version)
							{
								// read the log and recover text
								string curString = string.Empty;
								bool gotRecoveredString = false;
								// Records are replayed in order, each one applied to the result of
								// the previous.
								while (fileStream.Position < fileStream.Length)
								{
									var offset = fileStream.Position;
									try
									{
										var diff = fileStream.ReadSimpleStringDiff();
										curString = diff.Apply(curString);
										gotRecoveredString = true;
									}
									catch
									{
										// The first unreadable record and everything after it are
										// cut off. Earlier records still count as recovered text,
										// and new records then follow the last good one.
										fileStream.Position = offset;
										fileStream.SetLength(offset); // trim bad bytes, allow new changes to be appended to a valid location.
										break;
									}
								}

								// A log holding only the header leaves recoveredString null, which
								// means nothing to recover.
								if (gotRecoveredString)
								{
									recoveredString = curString;
								}

								opened = true;
							}
							else
							{
								// reinitialise if the file is unknown
								InitLog(fileStream);
								opened = true;
							}
						}
						catch
						{
							// This also covers a file shorter than the 6-byte header, where the
							// header read throws.
							InitLog(fileStream);
							opened = true;
						}
					}
					else
					{
						// a new, empty file is hidden and initialised.
						FileAttributes attributes = File.GetAttributes(logFilePath);
						File.SetAttributes(logFilePath, attributes | FileAttributes.Hidden);
						InitLog(fileStream);
						opened = true;
					}
				}
			}
			catch
			{
			}

			return opened;
		}

		/// <summary>
		/// This tells change-log what new values will be collected later.
		/// This method activates a timer and will collect snapshot upon its expiration.
		/// Then the change log will begin its computations.
		/// </summary>
		/// <param name="snapshot">the expectation of ultimate snapshot</param>
		/// <exception cref="ArgumentNullException"><paramref name="snapshot"/> is null.</exception>
		public void SetNextSnapshot(T snapshot)
		{
			if (snapshot == null)
			{
				throw new ArgumentNullException("snapshot");
			}

			if (_disposed || !_enabled)
			{
				return;
			}

			// Passing the same instance again is ignored. Once 20 writes are queued, new snapshots
			// are dropped until the writer catches up.
			if (!ReferenceEquals(_snapshot, snapshot) && PendingWritesCount < MaxPendingWritesCount)
			{
				// Each accepted snapshot cancels the pending conversion, so rapid edits keep
				// restarting the 4-second delay.
				CancelBackgroundConverter();

				_snapshot = snapshot;

				// Here we define a background task that will wait for some delay, then collect snapshot and compute diff.
				var prevString = _prevString;
				// Progress captures the SynchronizationContext of the calling thread, so results
				// come back on that thread when it has one.
				var progress = new Progress<ConverterResult>(r => SetConverterResult(r));

				_converterCts = new CancellationTokenSource();
				var ct = _converterCts.Token;

				// SetNextSnapshot(...) is called on the main thread,
				// but we need to convert and write in the background so
				// we start a separate converter for it.
				_converterTask = Task.Run(async () =>
				{
					return await ConvertAsync(snapshot, prevString, ct, progress).ConfigureAwait(false);
				}, ct);
			}
		}

		/// <summary>
		/// This should be called when a document is saved. This will reset change log, remove it from file, etc.
		/// </summary>
		public void NotifyDocumentSaved()
		{
			if (_disposed || !_enabled)
			{
				return;
			}

			CancelBackgroundConverter();
			// Waiting keeps a running writer from appending after InitLog has truncated the file.
			CancelBackgroundWriter(wait: true);
			_pendingWrites = null;

			_prevString = string.Empty;
			_snapshot = null;

			// The log shrinks to its header, and the next diff is taken against empty, so it
			// records the whole text.
			InitLog(_fileStream);
		}

		/// <summary>
		/// Gets the path of the log file on disk.
		/// </summary>
		public string LogFilePath
		{
			get
			{
				ThrowIfDisposed();
				return _logFilePath;
			}
		}

		private int PendingWritesCount
		{
			get
			{
				return _pendingWrites?.Count ?? 0;
			}
		}
		/// <summary>
		/// Called by progress when a new diff is calculated in the background thread.
		/// We consider it done here and write to the FS.
		/// </summary>
		/// <param name="result"></param>
		/// <remarks><note>This method is called in the main thread</note></remarks>
		private void SetConverterResult(ConverterResult result)
		{
			// if change-log is disposed while we works - ignore it
			if (_disposed || !_enabled)
			{
				return;
			}

			// this converter task is done
			if (_converterTask != null)
			{
				_converterCts.Dispose();
				_converterCts = null;
				_converterTask = null;
			}

			// A result for an older snapshot is dropped, and its baseline is not taken. This keeps
			// _prevString equal to the text the written records rebuild.
			if (ReferenceEquals(_snapshot, result.Snapshot))
			{
				_prevString = result.CurString; // ok: instances match, take the result string, it will be synchronized now.

				// Only one writer runs at a time, so records reach the file in the order they were
				// accepted.
				if (_writerTask == null)
				{
					// no background writer, we don't have to queue this.
					var pendingWrites = _pendingWrites ?? new List<MemoryStream>();
					_pendingWrites = null;

					pendingWrites.Add(result.Stream);
					var progress = new Progress<bool>(r => SetWriterResult(r));

					_writerCts = new CancellationTokenSource();
					var ct = _writerCts.Token;
					_writerTask = Task.Run(async () =>
					{
						return await WriteAsync(pendingWrites, ct, progress).ConfigureAwait(false);
					}, ct);
				}
				else
				{
					// a background writer is running, so we append to the queue.
					if(_pendingWrites == null)
					{
						_pendingWrites = new List<MemoryStream>();
					}
					_pendingWrites.Add(result.Stream);
				}
			}
		}

		/// <summary>
		/// Called by progress when the background writer has finished.
		/// Starts a new writer for any writes queued in the meantime.
		/// </summary>
		/// <param name="ok"></param>
		/// <remarks><note>This method is called in the main thread</note></remarks>
		private void SetWriterResult(bool ok)
		{
			// if change-log is disposed while we works - ignore it
			if(_disposed || !_enabled)
			{
				return;
			}

			// this writer task is done
			if (_writerTask != null)
			{
				_writerCts.Dispose();
				_writerCts = null;
				_writerTask = null;
			}

			if (ok)
			{
				// we can handle remaining _pendingWrites, so start a new task
				if(_pendingWrites != null && _pendingWrites.Count > 0)
				{
					var pendingWrites = _pendingWrites;
					_pendingWrites = null;

					var progress = new Progress<bool>(r => SetWriterResult(r));

					_writerCts = new CancellationTokenSource();
					var ct = _writerCts.Token;
					_writerTask = Task.Run(async () =>
					{
						return await WriteAsync(pendingWrites, ct, progress).ConfigureAwait(false);
					}, ct);
				}
			}
			else
			{
				// writing failed, just shut down everything
				_enabled = false;
				_pendingWrites = null; // just to be safe
			}
		}

		private void CancelBackgroundConverter()
		{
			if (_converterTask != null)
			{
				_converterCts.Cancel();
				_converterCts.Dispose();
				_converterCts = null;
				_converterTask = null;
			}
		}

		private void CancelBackgroundWriter(bool wait)
		{
			if (_writerTask != null)
			{
				_writerCts.Cancel();
				// Exceptions from the writer are swallowed here, because the task is being
				// abandoned either way.
				if (wait && !_writerTask.IsCompleted && !_writerTask.IsFaulted && !_writerTask.IsCanceled)
				{
					try
					{
						_writerTask.Wait();
					}
					catch (OperationCanceledException)
					{
					}
					catch (Exception)
					{
					}
				}

				_writerCts.Dispose();
				_writerCts = null;
				_writerTask = null;
			}
		}

		private static string GetLogFilePath(string docFilePath)
		{
			if(docFilePath == null)
			{
				throw new ArgumentNullException("docFilePath");
			}
			var directoryName = Path.GetDirectoryName(docFilePath);
			var fileName = Path.GetFileName(docFilePath);

			// Path.Combine(...) seemingly can't handle long paths
			var logFilePath = docFilePath.Length + Prefix.Length <= AuthorWorkspaceUtilities.MaxFilePathLength
				? Path.Combine(directoryName, Prefix + fileName)
				: null;

			return logFilePath;
		}

		private static void InitLog(FileStream fileStream)
		{
			// The header is rewritten at offset 0, and everything after it is discarded below.
			fileStream.Position = 0;
			using (var writer = new BinaryWriter(fileStream, Encoding.UTF8, leaveOpen: true))
			{
				writer.Write(MagicID);
				writer.Write(Version);
			}

			// drop anything left behind the header
			if (fileStream.Position < fileStream.Length)
			{
				fileStream.SetLength(fileStream.Position);
			}
		}

		private async Task<ConverterResult> ConvertAsync(T snapshot, string prevString, CancellationToken ct, IProgress<ConverterResult> progress)
		{
			// This delay groups edits together. Cancelling during it throws, so nothing is
			// reported.
			await Task.Delay(ConverterDelay, ct);
			ct.ThrowIfCancellationRequested();

			string curString = await SerializeAsync(snapshot, ct);
			ct.ThrowIfCancellationRequested();

			SimpleStringDiff diff = await SimpleStringDiff.CreateAsync(prevString, curString, ct);
			if (diff.IsEmpty)
			{
				// An unchanged text counts as cancelled, so no result is reported and no record is
				// written.
				throw new OperationCanceledException("ConvertAsync cancelled, string diff is empty");
			}
			ct.ThrowIfCancellationRequested();

			var stream = new MemoryStream();
			stream.Write(diff);
			var result = new ConverterResult(snapshot, prevString, curString, stream);
			ct.ThrowIfCancellationRequested();

			progress?.Report(result);
			return result;
		}

		private async Task<bool> WriteAsync(List<MemoryStream> pendingWrites, CancellationToken ct, IProgress<bool> progress)
		{
			bool ok = true;
			int count = pendingWrites.Count;
			try
			{
				for (int i = 0; i < count && ok; i++)
				{
					ct.ThrowIfCancellationRequested();
					MemoryStream stream = pendingWrites[i];
					stream.Position = 0;
					// Remembered so a partly copied record can be cut off, leaving the file ending
					// on a record boundary as recovery requires.
					long pos = _fileStream.Position;
					try
					{
						await stream.CopyToAsync(_fileStream, 4096, ct);
					}
					catch (OperationCanceledException)
					{
						throw;
					}
					catch (Exception)
					{
						// trim what was partly written
						ok = false;
						_fileStream.Position = pos;
						_fileStream.SetLength(pos);
					}
				}
				_fileStream.Flush();
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception)
			{
				ok = false;
			}

			if (ok)
			{
				// When cancelled after a successful write, this throws before Report, so
				// SetWriterResult is not called.
				ct.ThrowIfCancellationRequested();
			}

			progress?.Report(ok);
			return ok;
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				// Set first, so progress callbacks that arrive later are ignored.
				_enabled = false;
				CancelBackgroundConverter();
				CancelBackgroundWriter(wait: true);
				_pendingWrites = null;
				_fileStream.Close();
				// A normal dispose deletes the log. Only a process that ends without disposing
				// leaves text to recover.
				File.Delete(_logFilePath);
				_disposed = true;
			}
		}

		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(string.Format("Attempt to use a disposed '{0}'.", GetType().FullName));
			}
		}

		private class ConverterResult
		{
			public ConverterResult(T snapshot, string prevString, string curString, MemoryStream memoryStream)
			{
				Snapshot = snapshot;
				PrevString = prevString;
				CurString = curString;
				Stream = memoryStream;
			}

			public T Snapshot { get; }

			public string PrevString { get; }

			public string CurString { get; }

			public MemoryStream Stream { get; }
		}
	}
}
