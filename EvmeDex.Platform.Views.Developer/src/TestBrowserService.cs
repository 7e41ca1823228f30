/*
 * Keeps one test browser process per test file, keyed by path, and talks to the test assembly
 * management service through a short-lived client proxy. Each static session method opens a proxy
 * and makes its calls. It then closes the proxy on success, or aborts it on any failure and
 * rethrows. Add must be called for a path before ShowTestBrowserAsync, which otherwise throws
 * InvalidOperationException. ShowTestBrowserAsync starts the process when first needed, or again
 * if it has exited, then posts either an error message or a refresh request. Remove and Dispose
 * tell the tracked processes to exit.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using System.Text;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.WorkspaceServices.Client.Proxies;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Prism.Ioc;

namespace EvmeDex.Platform.Views.Developer
{
	public sealed class TestBrowserService : ITestBrowserService, IDisposable
	{
		#region Public fields

		/// <summary>
		/// Prefixed to an instance's EditorId to form the single argument given to a newly started
		/// test browser process, giving "/editorid=" followed by a GUID string.
		/// </summary>
		public const string EditorIdSwitchName = "/editorid=";

		#endregion

		#region Fields

		/// <summary>
		/// Keys use OrdinalIgnoreCase, so paths that differ only in letter case share one instance
		/// and one process.
		/// </summary>
		private readonly Dictionary<string, TestBrowserInstance> _testBrowserInstances = new Dictionary<string, TestBrowserInstance>(StringComparer.OrdinalIgnoreCase);
		private bool _disposed;

		#endregion

		#region Public methods

		/// <see cref="ITestAssemblyManagementService.CreateAssemblySessionAsync(string, string, string, bool)"/>
		public static async Task<CreateAssemblySessionResultDTO> CreateAssemblySessionAsync(string testFilePath, string initialAnswerFilePath = null)
		{
			if (testFilePath == null) throw new ArgumentNullException(nameof(testFilePath));
			if (string.IsNullOrWhiteSpace(testFilePath)) throw new ArgumentException("Test file path cannot be white space.", nameof(testFilePath));
			
			// The service receives the folder as the workspace and the bare file name as a
			// separate argument.
			var workspaceFolderPath = Path.GetDirectoryName(testFilePath);
			var testFileName = Path.GetFileName(testFilePath);
			// Stays empty when no initial answer file is given, so the session is then created
			// with an empty answer string.
			var answerXml = String.Empty;

			if (!String.IsNullOrEmpty(initialAnswerFilePath))
			{
				var storage = new AnswerSetStorage_XML();
				storage.Open(new AnswerSetLocation_File(initialAnswerFilePath));
				answerXml = storage.GetXML();
			}

			using (var proxy = new TestAssemblyManagementClient())
			{
				try
				{
					var result = await proxy.CreateAssemblySessionAsync(workspaceFolderPath, testFileName, answerXml, true).ConfigureAwait(false);
					// Close runs only after the call succeeds. On any failure the catch calls
					// Abort instead, because Close on a faulted WCF channel throws.
					proxy.Close();

					return result;
				}
				catch
				{
					proxy.Abort();
					throw;
				}
			}
		}

		/// <see cref="TestAssemblyManagementClient.SaveAnswersAsync"/>
		public static async Task SaveAssemblySessionAnswersAsync(string sessionID, string answerFilePath)
		{
			if (sessionID == null) throw new ArgumentNullException(nameof(sessionID));
			if (string.IsNullOrWhiteSpace(sessionID)) throw new ArgumentException("Session ID cannot be white space.", nameof(sessionID));
			if (answerFilePath == null) throw new ArgumentNullException(nameof(answerFilePath));
			if (string.IsNullOrWhiteSpace(answerFilePath)) throw new ArgumentException("Answer file path cannot be white space.", nameof(answerFilePath));

			using (var proxy = new TestAssemblyManagementClient())
			{
				try
				{
					// Answers are fetched first, so the target file is created, or truncated if it
					// exists, only after the fetch succeeds.
					var answerXml = await proxy.GetAnswersAsync(sessionID).ConfigureAwait(false);

					// useAsync is true so WriteAsync does asynchronous I/O, and FileShare.None
					// keeps other handles off the file while it is written.
					using (var sw = new StreamWriter(new FileStream(answerFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true)))
					{
						await sw.WriteAsync(answerXml).ConfigureAwait(false);
					}

					// The writer is disposed before Close, so a failed write or flush also ends in
					// the catch and Abort.
					proxy.Close();
				}
				catch
				{
					proxy.Abort();
					throw;
				}
			}
		}

		/// <see cref="ITestAssemblyManagementService.DestroyAssemblySessionAsync(string)"/>
		public static async Task CloseAssemblySessionAsync(string sessionID)
		{
			if (sessionID == null) throw new ArgumentNullException(nameof(sessionID));
			if (string.IsNullOrWhiteSpace(sessionID)) throw new ArgumentException("Session ID cannot be white space.", nameof(sessionID));

			using (var proxy = new TestAssemblyManagementClient())
			{
				try
				{
					await proxy.DestroyAssemblySessionAsync(sessionID).ConfigureAwait(false);
					proxy.Close();
				}
				catch
				{
					proxy.Abort();
					throw;
				}
			}
		}

		/// <see cref="ITestAssemblyManagementService.DestroyAssemblySessionAsync(string)"/>
		public static async Task<CreateAssemblySessionResultDTO> RecreateAssemblySessionAsync(string testFilePath, string oldSessionId)
		{
			if (testFilePath == null) throw new ArgumentNullException(nameof(testFilePath));
			if (string.IsNullOrWhiteSpace(testFilePath)) throw new ArgumentException("Test file path cannot be white space.", nameof(testFilePath));

			var workspaceFolderPath = Path.GetDirectoryName(testFilePath);
			var testFileName = Path.GetFileName(testFilePath);

			using (var proxy = new TestAssemblyManagementClient())
			{
				try
				{
					// The old session's answer XML is deserialized into an AnswerCollection and
					// then serialized again before being handed to the new session.
					AnswerCollection answers;

					// get old session answers
					using (var trAnsXml = new StringReader(await proxy.GetAnswersAsync(oldSessionId).ConfigureAwait(false)))
					{
						answers = AnswerXmlSerializer.DeserializeAnswerCollection(trAnsXml);
					}

					// The old session is destroyed before the new one is created. If creation then
					// fails, the old session is already gone and the answers are not saved
					// anywhere.
					await proxy.DestroyAssemblySessionAsync(oldSessionId).ConfigureAwait(false);

					string answerXml;

					var sbAnsXml = new StringBuilder();
					AnswerXmlSerializer.SerializeAnswerCollection(sbAnsXml, answers, true, null);
					answerXml = sbAnsXml.ToString();

					var result = await proxy.CreateAssemblySessionAsync(workspaceFolderPath, testFileName, answerXml, true).ConfigureAwait(false);
					proxy.Close();

					return result;
				}
				catch
				{
					proxy.Abort();
					throw;
				}
			}
		}

		/// <see cref="ITestBrowserService.Add(string)"/>
		public void Add(string testFilePath)
		{
			ThrowIfDisposed();
			
			if (testFilePath == null) throw new ArgumentNullException(nameof(testFilePath));
			if (string.IsNullOrWhiteSpace(testFilePath)) throw new ArgumentException("Test file path cannot be white space.", nameof(testFilePath));

			// Adding a path that is already tracked keeps the existing instance, so its running
			// process and EditorId are kept.
			if (!_testBrowserInstances.TryGetValue(testFilePath, out TestBrowserInstance testBrowserInstance))
			{
				_testBrowserInstances[testFilePath] = new TestBrowserInstance();
			}
		}

		/// <see cref="ITestBrowserService.Remove(string)"/>
		public void Remove(string testFilePath)
		{
			ThrowIfDisposed();

			if (testFilePath == null) throw new ArgumentNullException(nameof(testFilePath));
			if (string.IsNullOrWhiteSpace(testFilePath)) throw new ArgumentException("Test file path cannot be white space.", nameof(testFilePath));

			// Unknown paths are ignored. A known instance is disposed first, which tells its
			// process to exit, and only then is the entry dropped.
			if (_testBrowserInstances.TryGetValue(testFilePath, out TestBrowserInstance testBrowserInstance))
			{
				testBrowserInstance.Dispose();
				_testBrowserInstances.Remove(testFilePath);
			}
		}

		/// <see cref="ITestBrowserService.ShowTestBrowserAsync(string, string, IEnumerable{TranslationMetadata})"/>
		public async Task ShowTestBrowserAsync(string testFilePath, string testTitle, IEnumerable<TranslationMetadata> translationMetadata)
		{
			ThrowIfDisposed();

			if (testFilePath == null)
				throw new ArgumentNullException(nameof(testFilePath));
			if (string.IsNullOrWhiteSpace(testFilePath))
				throw new ArgumentException("Test file path cannot be white space.", nameof(testFilePath));
			if (testTitle == null)
				throw new ArgumentNullException(nameof(testTitle));
			if (string.IsNullOrWhiteSpace(testTitle))
				throw new ArgumentException("Test title cannot be white space.", nameof(testTitle));
			if (translationMetadata == null)
				throw new ArgumentNullException(nameof(translationMetadata));
			
			// Are there any TM with errors?
			var hasErrors = translationMetadata.FirstOrDefault(tm => tm.HasErrors);
			IpcMessageType messageType;
			string[] payload;

			if (hasErrors != null)
			{
				// Prepare to display messages to the user.
				messageType = IpcMessageType.DisplayAssemblyWindowError;

				// Translation error text comes first, then the first parser error, otherwise an
				// unknown-error resource with empty detail. Every payload is a two-element array
				// of resource caption and detail.
				if (!string.IsNullOrEmpty(hasErrors.TranslationError))
				{
					payload = new string[2] { Properties.Resources.AssemblyWindowTranslationError, hasErrors.TranslationError };
				}
				else if (!hasErrors.ParserErrors.IsDefaultOrEmpty)
				{
					var pei = hasErrors.ParserErrors.First();
					// The last entry in the first parser error's ErrorStack supplies the location:
					// message "X" with location text "L" becomes "X [L]", and an empty stack gives
					// just "X".
					var peis = pei.ErrorStack.LastOrDefault();
					var peisMessage = (peis == null)
						? pei.Message
						: $"{pei.Message} [{peis.LocationText}]";
					payload = new string[2] { Properties.Resources.AssemblyWindowParserError, peisMessage };
				}
				else
				{
					payload = new string[2] { Properties.Resources.AssemblyWindowUnknownError, String.Empty };
				}
			}
			else
			{
				messageType = IpcMessageType.RefreshAssemblyWindow;
				// On success the process is told to refresh with the file path and the display
				// title.
				payload = new string[2] { testFilePath, testTitle };
			}

			// Throws if Add was not called for this path. This happens after the payload is built
			// but before any process is started.
			var instance = GetTestBrowserInstance(testFilePath);

			// An exited process is replaced by a new one started with the same EditorId, so the
			// instance keeps its id across restarts.
			if (instance.TestBrowserProcess == null || instance.TestBrowserProcess.HasExited)
			{
				instance.TestBrowserProcess = await IpcProcess.StartAsync<TestBrowserProcess>($"{EditorIdSwitchName}{instance.EditorId}");
			}

			await instance.TestBrowserProcess.PostAsync(messageType, payload);
			// The window is brought forward only after the message has been posted.
			WindowManager.BringWindowToForeGround(instance.TestBrowserProcess.MainWindowHandle);
		}

		#endregion

		#region IDisposable implementation

		/// <see cref="IDisposable.Dispose()"/>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private TestBrowserInstance GetTestBrowserInstance(string testFilePath)
		{
			if (!_testBrowserInstances.TryGetValue(testFilePath, out TestBrowserInstance testBrowserInstance))
			{
				throw new InvalidOperationException($"The {nameof(TestBrowserService)} is not managing a test browser instance for \"{testFilePath}\".");
			}

			return testBrowserInstance;
		}

		/// <summary>
		/// Each tracked instance is disposed once. The dictionary itself is not cleared, and any
		/// later public call throws ObjectDisposedException through ThrowIfDisposed.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					foreach (var instance in _testBrowserInstances.Values)
					{
						instance.Dispose();
					}
				}

				_disposed = true;
			}
		}

		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException($"Attempt to use a Disposed() '{GetType().FullName}'.");
			}
		}

		#endregion

		/// <summary>
		/// An instance of a test browser.
		/// </summary>
		private sealed class TestBrowserInstance : IDisposable
		{
			/// <summary>
			/// Generated once when the instance is created, so each tracked file keeps a distinct
			/// id that is passed to its process on every start.
			/// </summary>
			internal readonly string EditorId = Guid.NewGuid().ToString();

			/// <summary>
			/// This is the test browser that is currently displayed to the user.
			/// </summary>
			internal IpcProcess TestBrowserProcess { get; set; }

			private bool _disposed;

			/// <see cref="IDisposable.Dispose()"/>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			private void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					if (disposing)
					{
						// The process is null if ShowTestBrowserAsync was never called for this
						// path.
						TestBrowserProcess?.Exit();
					}

					_disposed = true;
				}
			}
		}
	}
}
