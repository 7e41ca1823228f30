/*
 * Holds one file's text for editing, keeping the text as it is on disk as a saved baseline,
 * separate from the editable contents. Load or LoadAsync tries to open the file for writing and
 * keeps that stream open for later saves. When writing is allowed, it also opens a change log; any
 * text recovered from that log replaces the disk text as the editable contents. Each change of
 * TextContents is passed to the change log, and Save writes the contents back through the held
 * stream and resets the baseline. Refresh either gains write access later or reloads a read-only
 * copy when the file's timestamp moves, and Dispose releases the change log and the stream.
 */
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Utility;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
	public class TextDocument : PlainTextDocument, ITextDocument, IPlainTextDocument, IDisposable
	{
		/// <summary>
		/// Held open for the document's lifetime when write access was obtained; null means Save
		/// writes nothing.
		/// </summary>
		private FileStream _fileStream;

		/// <summary>
		/// Text last read from or written to disk, which IsSaved compares the current contents
		/// against.
		/// </summary>
		private string _original;

		/// <summary>
		/// File timestamp at the last load or save; Refresh reloads a read-only document only when
		/// the file's timestamp differs from this.
		/// </summary>
		private DateTime? _timeStamp;

		/// <summary>
		/// Encoding detected from the byte order mark on read, reused by Save so the file is
		/// written back in the same encoding.
		/// </summary>
		private Encoding _encoding;

		/// <summary>
		/// Opened only when write access is held; it receives a snapshot of each content change.
		/// </summary>
		private PlainTextChangeLog _changeLog;

		private AccessMode _fileAccessMode;

		private bool _disposed;

		/// <summary>
		/// Throws for a null path or a missing file. A ReadWrite request falls back to a read-only
		/// open when Util.OpenReadWrite returns null, so the caller can get a read-only document
		/// after asking for write access.
		/// </summary>
		public static TextDocument Load(string filePath, AccessMode accessMode = AccessMode.ReadWrite)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}
			if (!File.Exists(filePath))
			{
				throw new ArgumentException("The file does not exist!", "filePath");
			}
			FileStream fileStream = null;
			bool isReadOnly = accessMode == AccessMode.ReadOnly;
			TextDocument result;
			try
			{
				if (accessMode == AccessMode.ReadWrite)
				{
					fileStream = Util.OpenReadWrite(filePath);
				}
				if (fileStream == null)
				{
					fileStream = Util.OpenReadOnly(filePath);
					isReadOnly = true;
				}
				string text;
				Encoding currentEncoding;
				// leaveOpen keeps the stream alive after reading so a writable document can still
				// save through it; without a byte order mark the text is decoded with
				// Encoding.Default.
				using (StreamReader streamReader = new StreamReader(fileStream, Encoding.Default, detectEncodingFromByteOrderMarks: true, 4096, leaveOpen: true))
				{
					text = streamReader.ReadToEnd();
					currentEncoding = streamReader.CurrentEncoding;
				}
				string originalText = text;
				string currentText = null;
				PlainTextChangeLog changeLog = null;
				// The change log is consulted only with write access. Its recovered text, when
				// present, becomes the editable contents while the disk text stays the baseline,
				// so such a document starts out unsaved.
				if (fileStream != null && !isReadOnly)
				{
					changeLog = PlainTextChangeLog.Open(filePath, UsePlainTextChangeLog(), out currentText);
				}
				if (currentText != null)
				{
					originalText = currentText;
				}
				// A read-only document keeps no handle on the file, and the null stream is what
				// marks it read-only in the constructor.
				if (isReadOnly && fileStream != null)
				{
					fileStream.Close();
					fileStream = null;
				}
				result = new TextDocument(filePath, text, originalText, fileStream, accessMode, currentEncoding, changeLog);
			}
			catch
			{
				// Closes any stream opened so far before rethrowing, so a failed load leaves no
				// handle on the file.
				if (fileStream != null)
				{
					fileStream.Close();
				}
				throw;
			}
			return result;
		}

		/// <summary>
		/// Same steps as Load, but the streams are opened for asynchronous I/O and the text is read
		/// asynchronously.
		/// </summary>
		public static async Task<TextDocument> LoadAsync(string filePath, AccessMode accessMode = AccessMode.ReadWrite)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}
			if (!File.Exists(filePath))
			{
				throw new ArgumentException("The file does not exist!", "filePath");
			}
			FileStream fileStream = null;
			bool isReadOnly = accessMode == AccessMode.ReadOnly;
			TextDocument result;
			try
			{
				if (accessMode == AccessMode.ReadWrite)
				{
					fileStream = Util.OpenReadWrite(filePath, isAsync: true);
				}
				if (fileStream == null)
				{
					fileStream = Util.OpenReadOnly(filePath, isAsync: true);
					isReadOnly = true;
				}
				string text;
				Encoding currentEncoding;
				using (StreamReader reader = new StreamReader(fileStream, Encoding.Default, detectEncodingFromByteOrderMarks: true, 4096, leaveOpen: true))
				{
					text = await reader.ReadToEndAsync();
					currentEncoding = reader.CurrentEncoding;
				}
				string originalText = text;
				string currentText = null;
				PlainTextChangeLog changeLog = null;
				if (fileStream != null && !isReadOnly)
				{
					changeLog = PlainTextChangeLog.Open(filePath, UsePlainTextChangeLog(), out currentText);
				}
				if (currentText != null)
				{
					originalText = currentText;
				}
				if (isReadOnly && fileStream != null)
				{
					fileStream.Close();
					fileStream = null;
				}
				result = new TextDocument(filePath, text, originalText, fileStream, accessMode, currentEncoding, changeLog);
			}
			catch
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
				throw;
			}
			return result;
		}

		/// <summary>
		/// originalText becomes the saved baseline and currentText the editable contents.
		/// </summary>
		private TextDocument(string filePath, string originalText, string currentText, FileStream fileStream, AccessMode accessMode, Encoding encoding, PlainTextChangeLog changeLog)
		{
			_fileStream = fileStream;
			_timeStamp = Util.GetFileTimeStamp(filePath);
			FullName = filePath;
			AccessMode = accessMode;
			base.IsReadOnly = (fileStream == null);
			_encoding = encoding;
			_original = originalText;
			// The change log is assigned before TextContents, so the initial contents, when they
			// differ from the base's starting value, go through the setter's snapshot call.
			_changeLog = changeLog;
			TextContents = currentText;
		}

		public AccessMode AccessMode
		{
			get
			{
				return _fileAccessMode;
			}
			// Updates IsReadOnly only when the mode actually changes; an unchanged mode keeps
			// whatever IsReadOnly was set before.
			private set
			{
				if (_fileAccessMode != value)
				{
					_fileAccessMode = value;
					base.IsReadOnly = (_fileAccessMode == AccessMode.ReadOnly);
				}
			}
		}

		/// <summary>
		/// True only when the contents equal the last text read from or written to disk, so text
		/// recovered from the change log counts as unsaved.
		/// </summary>
		public bool IsSaved => TextContents == _original;

		public string FullName
		{
			get;
			private set;
		}

		public override string TextContents
		{
			get
			{
				return base.TextContents;
			}
			set
			{
				// Equal values are ignored, so the change log records only real changes.
				if (base.TextContents != value)
				{
					base.TextContents = value;
					_changeLog?.SetNextSnapshot(value);
				}
			}
		}

		/// <summary>
		/// Writes nothing unless a writable stream is held. After writing, the timestamp and
		/// baseline are refreshed so IsSaved turns true, and the change log is told that the
		/// contents are now on disk.
		/// </summary>
		public void Save()
		{
			ThrowIfDisposed();
			if (_fileStream != null && AccessMode == AccessMode.ReadWrite)
			{
				// Truncates first, so shorter text leaves no old bytes at the end of the file.
				_fileStream.SetLength(0L);
				using (StreamWriter streamWriter = new StreamWriter(_fileStream, _encoding, 4096, leaveOpen: true))
				{
					streamWriter.Write(TextContents);
				}
				// Storing the new timestamp keeps a later timestamp comparison in Refresh from
				// treating this write as an outside change.
				_timeStamp = Util.GetFileTimeStamp(FullName);
				_original = TextContents;
				_changeLog?.NotifyDocumentSaved();
			}
		}

		/// <summary>
		/// Asynchronous form of Save, with the same guards and bookkeeping.
		/// </summary>
		public async Task SaveAsync()
		{
			ThrowIfDisposed();
			if (_fileStream != null && AccessMode == AccessMode.ReadWrite)
			{
				_fileStream.SetLength(0L);
				using (StreamWriter writer = new StreamWriter(_fileStream, _encoding, 4096, leaveOpen: true))
				{
					await writer.WriteAsync(TextContents);
				}
				_timeStamp = Util.GetFileTimeStamp(FullName);
				_original = TextContents;
				_changeLog?.NotifyDocumentSaved();
			}
		}

		/// <summary>
		/// Works in two phases. First, a ReadWrite document without a stream retries the write
		/// open; on success it reads the file, opens a fresh change log, takes any recovered text
		/// as its contents and becomes writable. A document that now holds a writable stream stops
		/// there. Otherwise, when the stored and current file timestamps both exist and differ, the
		/// file is reread through a temporary read-only stream and the disk text replaces the
		/// contents, discarding in-memory edits.
		/// </summary>
		public void Refresh()
		{
			ThrowIfDisposed();
			if (AccessMode == AccessMode.ReadWrite && _fileStream == null)
			{
				FileStream fileStream = Util.OpenReadWrite(FullName);
				if (fileStream != null)
				{
					string text;
					Encoding currentEncoding;
					using (StreamReader streamReader = new StreamReader(fileStream, Encoding.Default, detectEncodingFromByteOrderMarks: true, 4096, leaveOpen: true))
					{
						text = streamReader.ReadToEnd();
						currentEncoding = streamReader.CurrentEncoding;
					}
					string currentText = text;
					string changeLogText = null;
					PlainTextChangeLog changeLog = PlainTextChangeLog.Open(FullName, UsePlainTextChangeLog(), out changeLogText);
					if (changeLogText != null)
					{
						currentText = changeLogText;
					}
					_fileStream = fileStream;
					// The new change log is set before TextContents so that this content change is
					// recorded in it.
					_changeLog = changeLog;
					_timeStamp = Util.GetFileTimeStamp(FullName);
					_encoding = currentEncoding;
					_original = text;
					base.IsReadOnly = false;
					TextContents = currentText;
				}
			}
			if (AccessMode != AccessMode.ReadOnly && _fileStream != null)
			{
				return;
			}
			// Without a stored timestamp there is nothing to compare against, so nothing is
			// reloaded.
			if (_timeStamp.HasValue)
			{
				DateTime? fileTimeStamp = Util.GetFileTimeStamp(FullName);
				if (fileTimeStamp.HasValue)
				{
					if (fileTimeStamp != _timeStamp)
					{
						string fileText;
						Encoding fileEncoding;
						using (FileStream readOnlyStream = Util.OpenReadOnly(FullName))
						{
							using (StreamReader streamReader = new StreamReader(readOnlyStream, Encoding.Default, detectEncodingFromByteOrderMarks: true, 4096, leaveOpen: false))
							{
								fileText = streamReader.ReadToEnd();
								fileEncoding = streamReader.CurrentEncoding;
							}
						}
						_timeStamp = fileTimeStamp;
						_encoding = fileEncoding;
						_original = fileText;
						base.IsReadOnly = true;
						TextContents = _original;
					}
				}
			}
		}

		/// <summary>
		/// Asynchronous form of Refresh, with the same two phases.
		/// </summary>
		public async Task RefreshAsync()
		{
			ThrowIfDisposed();
			if (AccessMode == AccessMode.ReadWrite && _fileStream == null)
			{
				FileStream fileStream = Util.OpenReadWrite(FullName, isAsync: true);
				if (fileStream != null)
				{
					string text;
					Encoding currentEncoding;
					using (StreamReader reader = new StreamReader(fileStream, Encoding.Default, detectEncodingFromByteOrderMarks: true, 4096, leaveOpen: true))
					{
						text = await reader.ReadToEndAsync();
						currentEncoding = reader.CurrentEncoding;
					}
					string currentText = text;
					PlainTextChangeLog changeLog = PlainTextChangeLog.Open(FullName, UsePlainTextChangeLog(), out string changeLogText);
					if (changeLogText != null)
					{
						currentText = changeLogText;
					}
					_fileStream = fileStream;
					_changeLog = changeLog;
					_timeStamp = Util.GetFileTimeStamp(FullName);
					_encoding = currentEncoding;
					_original = text;
					base.IsReadOnly = false;
					TextContents = currentText;
				}
			}
			if (AccessMode != AccessMode.ReadOnly && _fileStream != null)
			{
				return;
			}
			if (_timeStamp.HasValue)
			{
				DateTime? fileTimeStamp = Util.GetFileTimeStamp(FullName);
				if (fileTimeStamp.HasValue)
				{
					if (fileTimeStamp != _timeStamp)
					{
						string fileText;
						Encoding fileEncoding;
						using (FileStream readOnlyStream = Util.OpenReadOnly(FullName, isAsync: true))
						{
							using (StreamReader reader = new StreamReader(readOnlyStream, Encoding.Default, detectEncodingFromByteOrderMarks: true, 4096, leaveOpen: false))
							{
								fileText = await reader.ReadToEndAsync();
								fileEncoding = reader.CurrentEncoding;
							}
						}
						_timeStamp = fileTimeStamp;
						_encoding = fileEncoding;
						_original = fileText;
						base.IsReadOnly = true;
						TextContents = _original;
					}
				}
			}
		}

		/// <summary>
		/// True only with more than one processor and a boolean setting under these names that
		/// defaults to true; the result is passed to PlainTextChangeLog.Open.
		/// </summary>
		private static bool UsePlainTextChangeLog()
		{
			return Environment.ProcessorCount > 1 && Util.GetHDRegBool("Development", "Plain Text Change Log", defVal: true);
		}

		/// <summary>
		/// Repeated calls return early. The change log is disposed before the file stream is
		/// closed, and the flag is set and the base dispose runs even when disposing is false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			if (disposing)
			{
				if (_changeLog != null)
				{
					_changeLog.Dispose();
					_changeLog = null;
				}
				if (_fileStream != null)
				{
					_fileStream.Close();
					_fileStream = null;
				}
			}
			_disposed = true;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called by Save, SaveAsync, Refresh and RefreshAsync; property access does not check it.
		/// </summary>
		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException($"Attempt to use a Disposed() '{GetType().FullName}'.");
			}
		}
	}
}
