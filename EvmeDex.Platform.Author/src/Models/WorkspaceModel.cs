/*
 * Backs one template workspace folder in the authoring UI. It reads the workspace properties,
 * sends template queries, file removal and packaging to a workspace-service tracking client,
 * publishes packages over HTTP, and imports legacy and current template files into the folder. IPC
 * messages from the workspace-services process arrive on static handlers, which raise static
 * events. Every instance subscribes to those events in its constructor, drops messages for other
 * folders by a case-insensitive path match, and re-raises the rest as instance events on the UI
 * dispatcher captured at creation. RegisterIPCMessages must run before any of these events can
 * fire, and Dispose detaches the instance from the static events and closes the tracking client.
 * Imports run file by file through a shared set of processed paths and one report log, and
 * translation of each imported name stays disabled until the whole batch is done and the tracking
 * database is refreshed.
 */
using EvmeDex.Core.HubClient;
using EvmeDex.Core.HubClient.Models;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Import;
using EvmeDex.Platform.Author.Files;
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Author.Views.Import;
using EvmeDex.Platform.Author.Views.Publishing;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.WorkspaceServices.Client.Proxies;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace EvmeDex.Platform.Author.Models {
	/// <summary>
	/// Built only through CreateModelAsync, so a model always holds workspace properties that were
	/// read successfully and a dispatcher taken from the creating thread. The folder path it serves
	/// never changes after construction.
	/// </summary>
	internal sealed class WorkspaceModel : IWorkspaceModel, IPackageTemplatesModel, IDisposable {
		#region Constants and Fields

		/// <summary>
		/// Current source control repository for the folder, resolved once in the constructor. It
		/// may be null, and every use below checks for that before calling it.
		/// </summary>
		private ISourceControlRepository _sourceRepository;

		/// <summary>
		/// Shared by both upload methods to look up the localized header and message formats used
		/// in progress reports.
		/// </summary>
		private static readonly ResourceAccessor s_publishResourceAccessor = new ResourceAccessor("PublishTemplatesViewResources");

		/// <summary>
		/// Created lazily by the TrackingClient getter and replaced there when its channel has
		/// faulted. Dispose closes or aborts it and sets it to null.
		/// </summary>
		private TemplateComponentTrackingClient _trackingClient;

		/// <summary>
		/// Holds the names whose translation was disabled during an import, so that all of them can
		/// be re-enabled with one call at the end of ImportFilesAsync.
		/// </summary>
		private readonly ImportBlockedTranslationList _importBlockedTranslationList;
		/// <summary>
		/// UI dispatcher captured in CreateModelAsync. Every event that starts from an IPC message
		/// or from the file-status timer is raised through InvokeAsync on this dispatcher.
		/// </summary>
		private readonly Dispatcher _uiDispatcher;
		/// <summary>
		/// Subscription to the buffered file-status pipeline. Disposing it in Dispose stops the
		/// pipeline and detaches it from the static event.
		/// </summary>
		private IDisposable _scFileStatusEventObserver;
		/// <summary>
		/// Set once by Dispose. ThrowIfDisposed checks it at the start of the methods that call it.
		/// </summary>
		private bool _disposedValue;
		#endregion

		#region Registration of IPC Messages

		/// <summary>
		/// Hooks the static IPC handlers below to their message types. Template and package
		/// messages are accepted only from the workspace-services process type, while file-status
		/// messages are registered without a process type. Until this runs, no instance event fed
		/// by IPC fires, however many models exist.
		/// </summary>
		internal static void RegisterIPCMessages() {
			IpcListener.Register(IpcMessageType.TemplateAdded, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCTemplateAdded);
			IpcListener.Register(IpcMessageType.TemplateChanged, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCTemplateChanged);
			IpcListener.Register(IpcMessageType.TemplateDeleted, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCTemplateDeleted);
			IpcListener.Register(IpcMessageType.SCFileStatusChanged, OnIPCSCFileStatusChanged);

			IpcListener.Register(IpcMessageType.PackageCreationStatusChanged, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCPackageCreationStatusChanged);
			IpcListener.Register(IpcMessageType.PackageCreationProgressChanged, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCPackageCreationProgress);
		}

		/// <summary>
		/// Removes exactly the registrations made by RegisterIPCMessages, using the same type,
		/// process and handler for each, so the listener can match them.
		/// </summary>
		internal static void UnregisterIPCMessages() {
			IpcListener.Unregister(IpcMessageType.TemplateAdded, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCTemplateAdded);
			IpcListener.Unregister(IpcMessageType.TemplateChanged, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCTemplateChanged);
			IpcListener.Unregister(IpcMessageType.TemplateDeleted, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCTemplateDeleted);
			IpcListener.Unregister(IpcMessageType.SCFileStatusChanged, OnIPCSCFileStatusChanged);

			IpcListener.Unregister(IpcMessageType.PackageCreationStatusChanged, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCPackageCreationStatusChanged);
			IpcListener.Unregister(IpcMessageType.PackageCreationProgressChanged, IpcProcess.GetType<WorkspaceServicesProcess>(), OnIPCPackageCreationProgress);
		}
		#endregion

		#region Workspace Creation and Construction

		/// <summary>
		/// Validates the arguments, then captures Dispatcher.CurrentDispatcher before the first
		/// await, so the dispatcher belongs to the calling thread. When this is called from the UI
		/// thread, all later events arrive there. It throws if the workspace config is missing, and
		/// it lets the InvalidOperationException from ReadPropertiesAsync escape, so no model is
		/// ever built for an unreadable folder.
		/// </summary>
		internal static async Task<WorkspaceModel> CreateModelAsync(
				String workspaceFolderPath,
				IContentRepository contentRepository,
				IOpenFileService openFileService) {
			if (workspaceFolderPath == null) {
				throw new ArgumentNullException(nameof(workspaceFolderPath));
			}
			// Null is reported separately above. This check catches empty paths and all-whitespace
			// paths such as "   ".
			if (String.IsNullOrWhiteSpace(workspaceFolderPath)) {
				throw new ArgumentException("Cannot be an empty string.", nameof(workspaceFolderPath));
			}
			if (contentRepository == null) {
				throw new ArgumentNullException(nameof(contentRepository));
			}
			if (openFileService == null) {
				throw new ArgumentNullException(nameof(openFileService));
			}

			var dispatcher = Dispatcher.CurrentDispatcher;

			AuthorWorkspaceUtilities.VerifyWorkspaceConfigExists(workspaceFolderPath);
			AuthorWorkspaceProperties workspaceProperties = await ReadPropertiesAsync(workspaceFolderPath);

			return new WorkspaceModel(workspaceFolderPath, contentRepository, openFileService, dispatcher, workspaceProperties);
		}

		private WorkspaceModel(
				String workspaceFolderPath,
				IContentRepository contentRepository,
				IOpenFileService openFileService,
				Dispatcher uiDispatcher,
				AuthorWorkspaceProperties properties) {

			this.ContentRepository = contentRepository;
			this.OpenFileService = openFileService;
			WorkspaceFolderPath = workspaceFolderPath;
			// Path.GetFileName returns the last segment: C:\Work\Letters gives Letters, while a
			// path ending in a separator gives an empty name.
			WorkspaceName = Path.GetFileName(workspaceFolderPath);
			WorkspaceProperties = properties;
			// Resolved once here. Later changes arrive only through the SourceRepository setter.
			_sourceRepository = SourceControlResolver.GetCurrentSourceControlRepository(WorkspaceFolderPath);

			// File-status payloads are file paths. A path passes only when its directory equals
			// WorkspaceFolderPath ignoring case, so files in subfolders are dropped. Paths are
			// collected in 500 ms windows and reduced to distinct folders. Ten saves within one
			// window therefore raise SourceRepositoryChanged once, and an empty window raises
			// nothing. Buffer emits on a timer thread, which is why the raise goes through the UI
			// dispatcher.
			_scFileStatusEventObserver = Observable.FromEventPattern<string>(evh => IPCSCFileStatusChangedEvent += evh, evh => IPCSCFileStatusChangedEvent -= evh)
																								 .Where(e => string.Equals(Path.GetDirectoryName(e.EventArgs), WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase))
																								 .Select(e => Path.GetDirectoryName(e.EventArgs))
																								 .Buffer(TimeSpan.FromMilliseconds(500.0))
																								 .SelectMany(b => b.Distinct(StringComparer.OrdinalIgnoreCase))
																								 .Subscribe(e => { _uiDispatcher.InvokeAsync(() => RaiseSourceRepositoryChanged()); });
			// Subscribing instance handlers to static events keeps this model reachable from the
			// static delegates until Dispose removes them.
			IPCTemplateAddedEvent += WorkspaceModel_IPCTemplateAddedEvent;
			IPCTemplateChangedEvent += WorkspaceModel_IPCTemplateChangedEvent;
			IPCTemplateDeletedEvent += WorkspaceModel_IPCTemplateDeletedEvent;
			IPCPackageCreationStatusChangedEvent += WorkspaceModel__IPCPackageCreationStatusChangedEvent;
			IPCPackageCreationProgressEvent += WorkspaceModel__IPCPackageCreationProgressEvent;

			_uiDispatcher = uiDispatcher;
			// The list reads WorkspaceFolderPath from this model and talks to the service through
			// its own client.
			_importBlockedTranslationList = new ImportBlockedTranslationList(this);
		} // ctor

		#endregion

		#region Workspace Properties

		public String WorkspaceFolderPath {
			get;
		}

		public String WorkspaceName {
			get;
		}

		/// <summary>
		/// Replaced only by RefreshWorkspacePropertiesAsync, which then raises
		/// WorkspacePropertiesChanged.
		/// </summary>
		public AuthorWorkspaceProperties WorkspaceProperties {
			get;
			private set;
		}

		public IContentRepository ContentRepository {
			get;
		}

		/// <summary>
		/// Used by EditComponentFileAsync to open the component file in the editor host.
		/// </summary>
		private IOpenFileService OpenFileService {
			get;
		}

		/// <summary>
		/// Raised directly on the caller's thread after RefreshWorkspacePropertiesAsync has stored
		/// new properties, not through the dispatcher.
		/// </summary>
		public event EventHandler WorkspacePropertiesChanged;

		#endregion

		#region Workspace Service Interaction

		/// <summary>
		/// Returns the cached client unless its channel is Faulted. A faulted client is aborted and
		/// a fresh one is created in the same call, so this getter never hands out a faulted
		/// channel. Only Faulted is checked, so a client in any other state is returned as is.
		/// </summary>
		public TemplateComponentTrackingClient TrackingClient {
			get {
				if (_trackingClient != null) {
					// if the channel faulted, recreate the client
					if (_trackingClient.State == CommunicationState.Faulted) {
						_trackingClient.Abort();
					} else {
						return _trackingClient;
					}
				}

				// create a new client
				_trackingClient = new TemplateComponentTrackingClient();
				return _trackingClient;
			}
		} // property TrackingClient

		/// <summary>
		/// Retries only CommunicationException: the first call plus up to three retries, 100 ms
		/// apart, so at most four calls before the last failure is rethrown. Each attempt goes
		/// through TrackingClient, which replaces a faulted channel. Any other exception is logged
		/// and rethrown at once.
		/// </summary>
		public async Task<IEnumerable<TemplateInfoDTO>> GetTemplateListAsync() {
			ThrowIfDisposed();

			var retryGetList = 0;
			while (true) {
				try {
					return await TrackingClient.GetTemplateListAsync(WorkspaceFolderPath);
				} catch (CommunicationException ce) {
					Logger.Log.Exception(ce);
					// Pre-increment: retries run while the counter is 1, 2 and 3. On the fourth
					// failure the counter becomes 4 and the exception is rethrown.
					if (++retryGetList <= 3) {
						await Task.Delay(100);
						continue;
					}
					throw;
				} catch (Exception ex) {
					Logger.Log.Exception(ex);
					throw;
				}
			}
		} // method GetTemplateListAsync

		/// <summary>
		/// Same retry scheme as GetTemplateListAsync, with at most four calls, for the details of
		/// one template in this workspace. The disposal check runs before argument validation, so a
		/// disposed model reports ObjectDisposedException even for a null path.
		/// </summary>
		public async Task<TemplateDetailsDTO> GetTemplateDetailsAsync(String templateFilePath) {
			ThrowIfDisposed();

			var retryGetDetails = 0;
			if (templateFilePath == null) {
				throw new ArgumentNullException(nameof(templateFilePath));
			}
			if (String.IsNullOrWhiteSpace(templateFilePath)) {
				throw new ArgumentException("Cannot be an empty string.", nameof(templateFilePath));
			}
			while (true) {
				try {
					return await TrackingClient.GetTemplateDetailsAsync(WorkspaceFolderPath, templateFilePath);
				} catch (CommunicationException ce) {
					Logger.Log.Exception(ce);
					if (++retryGetDetails <= 3) {
						await Task.Delay(100);
						continue;
					}
					throw;
				} catch (Exception ex) {
					Logger.Log.Exception(ex);
					throw;
				}
			}

		} // method GetTemplateDetailsAsync

		/// <summary>
		/// A single attempt with no retry. forceRebuild is passed straight to the service, and any
		/// failure is logged and rethrown.
		/// </summary>
		public async Task RefreshDatabaseAsync(bool forceRebuild) {
			ThrowIfDisposed();
			try {
				await TrackingClient.RefreshWorkspaceDatabaseAsync(WorkspaceFolderPath, forceRebuild);
			} catch (Exception ex) {
				Logger.Log.Exception(ex);
				throw;
			}
		} // method RefreshDatabaseAsync

		/// <summary>
		/// Materializes the sequence with ToArray before sending, so a lazy sequence is enumerated
		/// once here. An empty sequence is sent as an empty array.
		/// </summary>
		public async Task<TemplateDeletionResultDTO> GetTemplateDetailsFilteredForDeletionAsync(IEnumerable<String> templateFilePaths) {
			ThrowIfDisposed();
			if (templateFilePaths == null) {
				throw new ArgumentNullException(nameof(templateFilePaths));
			}

			try {
				return await TrackingClient.GetTemplateDetailsFilteredForDeleteAsync(WorkspaceFolderPath, templateFilePaths.ToArray());
			} catch (Exception ex) {
				Logger.Log.Exception(ex);
				throw;
			}
		} // method GetTemplateDetailsFilteredForDeletionAsync

		#endregion

		#region Source Control

		/// <summary>
		/// The setter compares by reference and raises SourceRepositoryChanged only when the
		/// instance really changes, so assigning the same repository again raises nothing.
		/// </summary>
		public ISourceControlRepository SourceRepository {
			get {
				return _sourceRepository;
			}
			set {
				if (!Object.ReferenceEquals(_sourceRepository, value)) {
					_sourceRepository = value;
					RaiseSourceRepositoryChanged();
				}
			}
		} // property SourceRepository

		/// <summary>
		/// Raised synchronously by RaiseSourceRepositoryChanged on the calling thread. The
		/// file-status pipeline calls it through the UI dispatcher.
		/// </summary>
		public event EventHandler SourceRepositoryChanged;

		/// <summary>
		/// Public so callers can ask listeners to re-read source control state. It is also raised
		/// from the buffered file-status pipeline and at the end of EditComponentFileAsync.
		/// </summary>
		public void RaiseSourceRepositoryChanged() {
			SourceRepositoryChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region IPC Template Events

		public event EventHandler<TemplateInfoDTO> TemplateAdded;

		/// <summary>
		/// Item1 is the workspace folder path of the message and Item2 is the template info.
		/// Messages for other folders are ignored; the rest raise TemplateAdded on the UI
		/// dispatcher without waiting for it to run.
		/// </summary>
		private void WorkspaceModel_IPCTemplateAddedEvent(object sender, Tuple<String, TemplateInfoDTO> e) {
			var messageWorkspaceFolderPath = e.Item1;
			if (String.Equals(messageWorkspaceFolderPath, this.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase)) {
				_uiDispatcher.InvokeAsync(() => { TemplateAdded?.Invoke(this, e.Item2); });
			}
		}

		public event EventHandler<TemplateInfoDTO> TemplateUpdated;

		/// <summary>
		/// Same filtering and dispatch as the added handler, but it raises TemplateUpdated.
		/// </summary>
		private void WorkspaceModel_IPCTemplateChangedEvent(object sender, Tuple<String, TemplateInfoDTO> e) {
			var messageWorkspaceFolderPath = e.Item1;
			if (String.Equals(messageWorkspaceFolderPath, this.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase)) {
				_uiDispatcher.InvokeAsync(() => { TemplateUpdated?.Invoke(this, e.Item2); });
			}
		}

		public event EventHandler<string> TemplateDeleted;

		/// <summary>
		/// For deletions, Item2 is a string rather than a template info, and TemplateDeleted passes
		/// that string on unchanged.
		/// </summary>
		private void WorkspaceModel_IPCTemplateDeletedEvent(object sender, Tuple<String, String> e) {
			var messageWorkspaceFolderPath = e.Item1;
			if (String.Equals(messageWorkspaceFolderPath, this.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase)) {
				_uiDispatcher.InvokeAsync(() => { TemplateDeleted?.Invoke(this, e.Item2); });
			}
		}
		#endregion

		#region IPC SC Events

		/// <summary>
		/// Occurs when the status of files in a Source Control workspace changes.
		/// </summary>        
		private static event EventHandler<String> IPCSCFileStatusChangedEvent;

		/// <summary>
		/// Static entry point for the file-status message. The payload is cast with as, so a
		/// payload of another type arrives as null. Every live model receives it through the static
		/// event and filters it in its own pipeline.
		/// </summary>
		private static void OnIPCSCFileStatusChanged(IpcMessage message) {
			var payload = message.Payload as String;
			IPCSCFileStatusChangedEvent?.Invoke(null, payload);
		}

		#endregion

		#region IPC Template Event Handlers

		/// <summary>
		/// Occurs when an EvmeDex Author template has been added.	 
		/// </summary>
		private static event EventHandler<Tuple<String, TemplateInfoDTO>> IPCTemplateAddedEvent;

		/// <summary>
		/// Passes the payload to every subscribed model; each model checks the folder path in Item1
		/// itself.
		/// </summary>
		private static void OnIPCTemplateAdded(IpcMessage message) {
			var payload = message.Payload as Tuple<String, TemplateInfoDTO>;
			IPCTemplateAddedEvent?.Invoke(null, payload);
		}

		/// <summary>
		/// Occurs when a template is updated
		/// </summary>
		private static event EventHandler<Tuple<String, TemplateInfoDTO>> IPCTemplateChangedEvent;

		private static void OnIPCTemplateChanged(IpcMessage message) {
			var payload = message.Payload as Tuple<String, TemplateInfoDTO>;
			IPCTemplateChangedEvent?.Invoke(null, payload);
		}

		/// <summary>
		/// Occurs when an EvmeDex Author template has been deleted.
		/// </summary>
		private static event EventHandler<Tuple<String, String>> IPCTemplateDeletedEvent;

		private static void OnIPCTemplateDeleted(IpcMessage message) {
			var payload = message.Payload as Tuple<String, String>;
			IPCTemplateDeletedEvent?.Invoke(null, payload);
		}
		#endregion

		#region IPC Package Event Handlers

		private static event EventHandler<PackageCreationStatus> IPCPackageCreationStatusChangedEvent;

		/// <summary>
		/// Status messages carry their own WorkspaceFolderPath, which the instance handler compares
		/// instead of a tuple item.
		/// </summary>
		private static void OnIPCPackageCreationStatusChanged(IpcMessage message) {
			var payload = message.Payload as PackageCreationStatus;
			IPCPackageCreationStatusChangedEvent?.Invoke(null, payload);
		}

		public event EventHandler<PackageCreationStatus> PackageCreationStatusChanged;

		/// <summary>
		/// Raises PackageCreationStatusChanged on the UI dispatcher for this folder's messages.
		/// PackageTemplatesAsync attaches its StatusChangeWaiter to that event, so pushed statuses
		/// reach the waiter on the UI thread.
		/// </summary>
		private void WorkspaceModel__IPCPackageCreationStatusChangedEvent(object sender, PackageCreationStatus e) {
			var messageWorkspaceFolderPath = e.WorkspaceFolderPath;
			if (String.Equals(messageWorkspaceFolderPath, this.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase)) {
				_uiDispatcher.InvokeAsync(() => { PackageCreationStatusChanged?.Invoke(this, e); });
			}
		}

		private static event EventHandler<PackageCreationProgress> IPCPackageCreationProgressEvent;

		/// <summary>
		/// Same pattern as the status handler: the payload is cast with as and passed to every
		/// model.
		/// </summary>
		private static void OnIPCPackageCreationProgress(IpcMessage message) {
			var payload = message.Payload as PackageCreationProgress;
			IPCPackageCreationProgressEvent?.Invoke(null, payload);
		}

		/// <summary>
		/// Progress messages for this folder are re-raised as PackageCreationProgressUpdate.
		/// Nothing else in this class consumes them.
		/// </summary>
		private void WorkspaceModel__IPCPackageCreationProgressEvent(object sender, PackageCreationProgress e) {
			var messageWorkspaceFolderPath = e.WorkspaceFolderPath;
			if (String.Equals(messageWorkspaceFolderPath, this.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase)) {
				_uiDispatcher.InvokeAsync(() => { PackageCreationProgressUpdate?.Invoke(this, e); });
			}
		}
		#endregion

		#region Template Editing

		/// <summary>
		/// Only the file-name part of the argument is used, so the template is always looked up in
		/// the workspace root, whatever folder the caller passes. An invalid template path throws
		/// with the validator's message instead of returning a value.
		/// </summary>
		public bool IsTemplateLocked(String templateFileName) {
			if (templateFileName == null) {
				throw new ArgumentNullException(nameof(templateFileName));
			}
			if (String.IsNullOrEmpty(templateFileName)) {
				throw new ArgumentException("A template file name must be specified", nameof(templateFileName));
			}

			var templateFilePath = Path.Combine(this.WorkspaceFolderPath, Path.GetFileName(templateFileName));
			templateFilePath = Util.EnforceActualFileName(templateFilePath);
			String message;
			if (!AuthorWorkspaceUtilities.IsTemplateFilePathValid(templateFilePath, out message)) {
				throw new Exception(message);
			}

			// If the lock file exists, try to delete it.  If we are successful, then we know the template was open but is no
			// longer open, so we return false.  If we are not successful, we assume some process has a lock on the file.
			var lockFilePath = templateFilePath + ".lock";
			// For Letter.docx the lock file is Letter.docx.lock next to it. A missing lock file
			// means the template is not locked.
			if (!File.Exists(lockFilePath)) {
				return false;
			} 

			// The delete doubles as the test. If it succeeds, a stale lock file is cleared and
			// false is returned. If it fails for any reason, true is returned.
			try {
				File.Delete(lockFilePath);
				return false;
			} catch {
				return true;
			}
		} // method IsTemplateLocked

		/// <summary>
		/// Resolves the template in the workspace root and reads its properties read-only. It then
		/// takes the component file name from PointedToCmp and opens that file, which sits in the
		/// same folder as the template. Each step throws on failure, so nothing is opened when the
		/// template path or PointedToCmp is invalid.
		/// </summary>
		public async Task EditComponentFileAsync(String templateFileName) {
			ThrowIfDisposed();
			if (templateFileName == null) {
				throw new ArgumentNullException(nameof(templateFileName));
			}
			if (String.IsNullOrEmpty(templateFileName)) {
				throw new ArgumentException("A template file name must be specified", nameof(templateFileName));
			}

			var templateFilePath = Path.Combine(this.WorkspaceFolderPath, Path.GetFileName(templateFileName));
			templateFilePath = Util.EnforceActualFileName(templateFilePath);
			var validationErrors = new List<String>();
			if (!AuthorWorkspaceUtilities.IsTemplateFilePathValid(templateFilePath, validationErrors)) {
				throw new Exception(AuthorWorkspaceUtilities.FormatErrorMessages(validationErrors));
			}
			var templateProperties = await this.ContentRepository.GetTemplatePropertiesAsync(templateFilePath, AccessMode.ReadOnly);

			var pointedToCmp = templateProperties.PointedToCmp;
			// IsValidPointedToCmp turns the stored reference into a file name. The error message
			// names the template's config file, the raw reference and the validator's message.
			if (!Util.IsValidPointedToCmp(pointedToCmp, out var cmpFileName, out var message)) {
				throw new Exception(String.Format(WorkspaceViewResources.ConfigInvalidPointedToCmp, Path.GetFileName(Util.GetTemplateConfigFilePath(templateFilePath)), pointedToCmp, message));
			}
			
			var componentFilePath = Path.Combine(Path.GetDirectoryName(templateFilePath), cmpFileName);

			// Applied after combining, so the path handed to the editor goes through the same
			// EnforceActualFileName step as the template path.
			componentFilePath = Util.EnforceActualFileName(componentFilePath);

			var cic = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, componentFilePath);

			await this.OpenFileService.OpenFileAsync(cic, true);

			// Raised after the open completes, so listeners re-read source control state for the
			// folder.
			RaiseSourceRepositoryChanged();
		} // method EditComponentFileAsync

		#endregion Template editing

		#region Template Properties

		/// <summary>
		/// Not async: argument and path errors are thrown by the call itself, before any task is
		/// returned, and the repository's task is returned unchanged.
		/// </summary>
		public Task<TemplateProperties> ReadTemplatePropertiesAsync(String templateFileName) {

			if (templateFileName == null) {
				throw new ArgumentNullException(nameof(templateFileName));
			}

			if (String.IsNullOrEmpty(templateFileName)) {
				throw new ArgumentException("A template file name must be specified", nameof(templateFileName));
			}

			var templateFilePath = Path.Combine(this.WorkspaceFolderPath, Path.GetFileName(templateFileName));
			templateFilePath = Util.EnforceActualFileName(templateFilePath);

			var validationErrors = new List<String>();
			if (!AuthorWorkspaceUtilities.IsTemplateFilePathValid(templateFilePath, validationErrors)) {
				throw new Exception(AuthorWorkspaceUtilities.FormatErrorMessages(validationErrors));
			}

			return this.ContentRepository.GetTemplatePropertiesAsync(templateFilePath, AccessMode.ReadOnly);
		} // method ReadTemplatePropertiesAsync

		/// <summary>
		/// As with ReadTemplatePropertiesAsync, validation failures throw from the call itself, and
		/// only the save runs inside the returned task.
		/// </summary>
		public Task WriteTemplatePropertiesAsync(String templateFileName, TemplateProperties templateProperties) {
			if (templateFileName == null) {
				throw new ArgumentNullException(nameof(templateFileName));
			}

			if (String.IsNullOrEmpty(templateFileName)) {
				throw new ArgumentException("A template file name must be specified", nameof(templateFileName));
			}

			if (templateProperties == null) {
				throw new ArgumentNullException(nameof(templateProperties));
			}

			var templateFilePath = Path.Combine(this.WorkspaceFolderPath, Path.GetFileName(templateFileName));
			templateFilePath = Util.EnforceActualFileName(templateFilePath);

			var validationErrors = new List<String>();
			if (!AuthorWorkspaceUtilities.IsTemplateFilePathValid(templateFilePath, validationErrors)) {
				throw new Exception(AuthorWorkspaceUtilities.FormatErrorMessages(validationErrors));
			}

			return ContentRepository.SaveTemplatePropertiesAsync(templateFilePath, templateProperties);
		} // method WriteTemplatePropertiesAsync

		#endregion Template Properties

		#region Metadata

		/// <summary>
		/// If the read fails, the InvalidOperationException propagates before the assignment. The
		/// old properties stay in place and no change event is raised.
		/// </summary>
		public async Task RefreshWorkspacePropertiesAsync() {
			WorkspaceProperties = await ReadPropertiesAsync(WorkspaceFolderPath);
			WorkspacePropertiesChanged?.Invoke(this, EventArgs.Empty);
		} // method RefreshWorkspacePropertiesAsync

		/// <summary>
		/// Any failure of the read, such as a missing or malformed AuthorWorkspace.hdw, is logged
		/// and replaced by an InvalidOperationException that names the folder. The original
		/// exception appears only in the log; it is not attached as an inner exception.
		/// </summary>
		private static async Task<AuthorWorkspaceProperties> ReadPropertiesAsync(String workspaceFolderPath) {
			var workspaceFilePath = Path.Combine(workspaceFolderPath, "AuthorWorkspace.hdw");
			try {
				return await WorkspacePropertiesFile.ReadPropertiesAsync(workspaceFilePath);
			} catch (Exception e) {
				Logger.Log.Exception(e);
			}
			throw new InvalidOperationException(String.Format("The configuration file for the workspace at {0} is invalid or corrupt.", workspaceFolderPath));
		} // static method ReadPropertiesAsync

		/// <summary>
		/// With a source repository, the properties file must be checked out first. A refused
		/// checkout returns a completed task holding null, which callers have to treat as a cancel.
		/// Without a repository, the file is opened for edit directly.
		/// </summary>
		public Task<IWorkspacePropertiesFile> EditWorkspacePropertiesAsync() {
			var workspaceFilePath = Path.Combine(this.WorkspaceFolderPath, "AuthorWorkspace.hdw");
			if (this.SourceRepository != null) {
				if (!this.SourceRepository.CheckoutForEdit(workspaceFilePath)) {
					return Task.FromResult<IWorkspacePropertiesFile>(null);
				}
			}
			return WorkspacePropertiesFile.OpenForEditAsync(workspaceFilePath);
		} // method EditWorkspacePropertiesAsync

		#endregion Metadata

		#region File Management

		/// <summary>
		/// Each name is reduced to its file name and resolved in the workspace root. Templates and
		/// component files that fail path validation are skipped without notice, and any other file
		/// type throws. The deletes for one call run concurrently and are awaited together, so a
		/// failure surfaces only after all of them have finished.
		/// </summary>
		public async Task RemoveWorkspaceFilesAsync(IEnumerable<String> fileNames) {
			var deletes = new List<Task>();

			if (fileNames == null) {
				throw new ArgumentNullException(nameof(fileNames));
			}

			// One suffix is computed per call, so every file removed in this batch is given the
			// same value.
			var nameMangle = "." + MangleDateTime(DateTime.UtcNow);
			foreach (var fileName in fileNames) {
				var filePath = Path.Combine(this.WorkspaceFolderPath, Path.GetFileName(fileName));
				filePath = Util.EnforceActualFileName(filePath);
				var fileType = Util.GetFileType(filePath);
				switch (fileType) {
					case FileType.PlainTextTemplate:
					case FileType.MSWordTemplateX:
					case FileType.AutomatorPdfTemplate:
					case FileType.IntakeTemplate: {
							if (AuthorWorkspaceUtilities.IsTemplateFilePathValid(filePath, null)) {
								deletes.Add(DeleteFileAsync(filePath, nameMangle));
							}
						} break;
					case FileType.ComponentFile: {
							if (AuthorWorkspaceUtilities.IsComponentFilePathValid(filePath, null)) {
								deletes.Add(DeleteFileAsync(filePath, nameMangle));
							}
						} break;
					default: {
							throw new InvalidOperationException("Cannot remove a file of type '" + Util.GetFileType(filePath) + "' from a workspace.");
						} /* not break */
				}
			}

			await Task.WhenAll(deletes);
		} // method RemoveWorkspaceFilesAsync

		/// <summary>
		/// The tracking service is told only after the content repository removal succeeds. If that
		/// removal throws, the service is not called.
		/// </summary>
		private async Task DeleteFileAsync(String filePath, String nameMangle) {
			await ContentRepository.RemoveItemAsync(filePath, nameMangle);
			await TrackingClient.RemoveFileAsync(WorkspaceFolderPath, filePath);
		} // method DeleteFileAsync

		#endregion File Management

		#region IDE Integration

		/// <summary>
		/// Picks the host process by template type and starts it if needed: Word for Word
		/// templates, Composer for plain text and intake templates, Automator for PDF forms. The
		/// request is posted, and the method waits for a response of the same message type.
		/// </summary>
		public async Task GotoErrorAsync(ParserStackEntry parserStackEntry) {
			var fileType = Util.GetTemplateType(parserStackEntry.FilePath);
			IpcProcess ipcProcess;
			switch (fileType) {
				case FileType.MSWordTemplateX:
					ipcProcess = await IpcProcess.FindOrStartAsync<WordProcess>();
					break;
				case FileType.PlainTextTemplate:
				case FileType.IntakeTemplate:
					ipcProcess = await IpcProcess.FindOrStartAsync<ComposerProcess>();
					break;
				case FileType.AutomatorPdfTemplate:
					ipcProcess = await IpcProcess.FindOrStartAsync<AutomatorProcess>();
					break;
				default:
					throw new Exception("A template of type '" + Util.GetTemplateType(parserStackEntry.FilePath) + "' is not supported.");
			}

			var message = await ipcProcess.PostAndGetResponseAsync(
					IpcMessageType.GoToParserErrorRequest,
					parserStackEntry,
					IpcMessageType.GoToParserErrorRequest);

			// A non-empty string payload is an error from the host and is thrown here; an empty
			// string is ignored. A payload that is an IntPtr is treated as the host's main window
			// handle, and that window is brought to the foreground.
			var payload = message.Payload as String;
			if (payload != null) {
				var errorMessage = payload.ToString();
				if (!String.IsNullOrEmpty(errorMessage)) {
					throw new Exception(errorMessage);
				}
			} else {
				if (message.Payload is IntPtr templateMainWindowHandle) {
					WindowManager.BringWindowToForeGround(templateMainWindowHandle);
				}
			}
		} // method GotoErrorAsync

		/// <summary>
		/// Passes the selection to the tracking service unchanged. Errors are logged and rethrown.
		/// </summary>
		public async Task<IEnumerable<String>> GetAllUsedInTemplatesAsync(IEnumerable<string> selectedTemplates) {
			ThrowIfDisposed();

			if (selectedTemplates is null) {
				throw new ArgumentNullException(nameof(selectedTemplates));
			}

			try {
				return await TrackingClient.GetAllUsedInTemplatesAsync(WorkspaceFolderPath, selectedTemplates);
			} catch (Exception ex) {
				Logger.Log.Exception(ex);
				throw;
			}
		} // method GetAllUsedInTemplatesAsync

		#endregion

		#region Packaging

		/// <summary>
		/// Raised only by PackageTemplatesAsync, once for each status change it observes.
		/// </summary>
		public event EventHandler<PackageCreationStatus> PackageCreationStatusUpdate;
		public event EventHandler<PackageCreationProgress> PackageCreationProgressUpdate;

		/// <summary>
		/// Starts a package job on the tracking service, then loops while the state is Started or
		/// InProgress. Each turn waits up to 500 ms for a status pushed over IPC for this job, and
		/// polls the service when none arrives. The finally block always detaches the waiter and,
		/// once a job id is known, ends the job. Errors from ending the job are logged and
		/// swallowed. The method returns the last status it raised.
		/// </summary>
		public async Task<PackageCreationStatus> PackageTemplatesAsync(IEnumerable<String> templateFileNames) {
			if (templateFileNames == null) {
				throw new ArgumentNullException(nameof(templateFileNames));
			}

			// Placeholder holding the default state. The first status from the service is compared
			// against it and, when they differ, raised as the first update.
			var lastStatus = new PackageCreationStatus() { WorkspaceFolderPath = this.WorkspaceFolderPath, CurrentState = default(PackageCreationState) };
			String jobId = null;
			StatusChangeWaiter statusChangeWaiter = null;
			try {
				var initialStatus = await this.TrackingClient.BeginPackageCreationAsync(this.WorkspaceFolderPath, templateFileNames.ToList());
				jobId = initialStatus.JobId;
				// The waiter is attached only after BeginPackageCreationAsync returns, so a status
				// pushed before that point is never seen. The polling fallback in the loop still
				// fetches the current state.
				statusChangeWaiter = new StatusChangeWaiter(jobId);
				PackageCreationStatusChanged += statusChangeWaiter.StatusChangedHandler;

				if (lastStatus != initialStatus) {
					RaisePackageCreationStatusUpdate(initialStatus);
					lastStatus = initialStatus;
				}
				// Any state other than Started or InProgress skips the loop, and the initial
				// status is returned.
				var isActive = initialStatus.CurrentState == PackageCreationState.Started || initialStatus.CurrentState == PackageCreationState.InProgress;
				PackageCreationStatus currentStatus = initialStatus;
				while (isActive) {
					var messageStatus = await statusChangeWaiter.GetStatusAsync();
					// No matching message arrived within 500 ms, so the service is asked directly
					// for this job's status.
					if (messageStatus == null) {
						currentStatus = await this.TrackingClient.GetPackageCreationStatusAsync(this.WorkspaceFolderPath, jobId);
					} else {
						currentStatus = messageStatus;
					}

					// If there's a change in status, raise the event
					if (lastStatus != currentStatus) {
						RaisePackageCreationStatusUpdate(currentStatus);
						lastStatus = currentStatus;
					}

					// Check to see if we're still active
					if (currentStatus != null) {
						isActive = currentStatus.CurrentState == PackageCreationState.Started || currentStatus.CurrentState == PackageCreationState.InProgress;
					} else {
						// A null status from polling ends the loop. The comparison above has
						// already raised an update with null and stored it as lastStatus, so the
						// method returns null.
						isActive = false;
					}
				}
			} catch (Exception ex) {
				Logger.Log.Exception(ex);
				throw;
			} finally {
				if (statusChangeWaiter != null) {
					PackageCreationStatusChanged -= statusChangeWaiter.StatusChangedHandler;
				}

				// Ending the job is attempted even after a failure in the loop. Its own errors are
				// only logged, so they cannot replace the exception being rethrown.
				try {
					if (!String.IsNullOrEmpty(jobId)) {
						await this.TrackingClient.EndPackageCreationAsync(this.WorkspaceFolderPath, jobId);
					}
				} catch (Exception ex) {
					Logger.Log.Exception(ex);
				}
			}
			return lastStatus;
		} // method PackageTemplatesAsync

		/// <summary>
		/// Only asks the service to cancel. A running PackageTemplatesAsync loop sees the outcome
		/// through its next pushed or polled status.
		/// </summary>
		public async Task CancelTemplatePackagingAsync(String jobId) {
			if (jobId == null) {
				throw new ArgumentNullException(nameof(jobId));
			}
			if (String.IsNullOrWhiteSpace(jobId)) {
				throw new ArgumentException("Job Id cannot be empty or white space.", nameof(jobId));
			}
			try {
				await TrackingClient.CancelPackageCreationAsync(WorkspaceFolderPath, jobId);
			} catch (Exception ex) {
				Logger.Log.Exception(ex);
				throw;
			}
		} // method CancelTemplatePackagingAsync

		/// <summary>
		/// Uploads each package with the caller's stored token and stops at the first failure.
		/// Packages uploaded before the failure are left on the server. It returns
		/// destination.RedirectUrl unchanged, since this path opens no upload session.
		/// </summary>
		public async Task<String> UploadPackagesToAdvanceAsync(IEnumerable<string> packageFilePaths, UploadDestination destination, IProgress<UploadProgressReport> progress, IAdvanceAuthorization advanceAuthorization, string comment, CancellationToken cancellationToken) {
			if (packageFilePaths == null) {
				throw new ArgumentNullException(nameof(packageFilePaths));
			}
			if (!packageFilePaths.Any()) {
				throw new ArgumentException("At least one package needs to be specified for publishing.", nameof(packageFilePaths));
			}
			if (destination == null) {
				throw new ArgumentNullException(nameof(destination));
			}
			if (progress == null) {
				throw new ArgumentNullException(nameof(progress));
			}
			if (advanceAuthorization == null) {
				throw new ArgumentNullException(nameof(advanceAuthorization));
			}

			// The same report object is changed and passed to Report at every step. Count is the
			// number of packages uploaded so far and starts at 0.
			var progressReport = new UploadProgressReport {HasError = false, Count = 0, Header = s_publishResourceAccessor.GetLocalizedString("Publishing_UploadingPackages"), Message = null};
			progress.Report(progressReport);

			// BaseAddress comes from HubClientBase.MakeBaseUrl, and JSON is the only accepted
			// media type. The client is disposed when all packages are done or when one fails.
			using (var httpClient = new HttpClient() { BaseAddress = HubClientBase.MakeBaseUrl(destination.UploadUrl) }) {
				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				var hubClient = new TemplateHubApiClient(httpClient);

				var uploadedIds = new List<Tuple<Guid, string>>();

				// Upload each package one at a time
				try {
					foreach (var packageFilePath in packageFilePaths) {
						try {
							TempFileUploadModel packageData;

							// The package is opened from disk and read into memory, including its
							// full content as a byte array. It is disposed before the network
							// call.
							using (var package = new EvmeDex.Platform.Parser.TemplatePackage()) {
								await package.OpenAsync(packageFilePath, String.Empty);
								// Guid.Parse throws FormatException for a malformed template id,
								// and the catch below reports that as an upload error for this
								// package.
								packageData = new TempFileUploadModel {
										MainTemplateId = Guid.Parse(package.Manifest.MainTemplate.TemplateId),
										Title = package.Manifest.MainTemplate.Title,
										Description = package.Manifest.MainTemplate.Description,
										EvmeDexVersion = package.Manifest.EvmeDexVersion,
										PackageContent = package.ToByteArray(),
										VariableManifest = package.VariableManifest,
										Comment = comment
								};
							}

							Guid packageId;
							try {
								packageId = await hubClient.UploadPackageToAdvanceAsync(packageData, advanceAuthorization.LastToken, cancellationToken);
							} catch (EvmeDex.Core.HubClient.Exceptions.NotAuthorizedException) {
								// On NotAuthorizedException the user sees the authorization
								// dialog. If the dialog leaves no token, the original exception is
								// rethrown. Otherwise the upload is retried exactly once with the
								// new token, and a second failure goes to the catch below.
								advanceAuthorization.ShowAuthorizationDialog();
								if (string.IsNullOrWhiteSpace(advanceAuthorization.LastToken)) {
									throw;
								}
								packageId = await hubClient.UploadPackageToAdvanceAsync(packageData, advanceAuthorization.LastToken, cancellationToken);
							}
							uploadedIds.Add(Tuple.Create(packageId, Path.GetFileName(packageFilePath)));
							// After the second package, for example, Count is 2.
							progressReport.Count++;
							progressReport.Message = String.Format(s_publishResourceAccessor.GetLocalizedString("ProgressText_PackageUploaded"), Path.GetFileName(packageFilePath));
							progress.Report(progressReport);
						} catch (Exception uploadEx) {
							// Marks the report as failed, with the package name and the error
							// message, reports it, and rethrows. This ends the loop, so later
							// packages are not attempted.
							progressReport.HasError = true;
							progressReport.Message = String.Format(s_publishResourceAccessor.GetLocalizedString("Publishing_UploadPackageError"), Path.GetFileName(packageFilePath), uploadEx.Message);
							progress.Report(progressReport);
							throw uploadEx;
						}
					}
				} catch (Exception ex) {
					throw ex;
				}
			}

			return destination.RedirectUrl;
		}


		/// <summary>
		/// Publishes in four steps: an optional token from the identity server, a new upload
		/// session, one upload per package tagged with the session id, and, if any package fails,
		/// removal of the packages already uploaded in this session. The returned URL is the
		/// redirect URL with the session id appended directly, with no separator added.
		/// </summary>
		public async Task<String> UploadPackagesAsync(IEnumerable<String> packageFilePaths, UploadDestination destination, IProgress<UploadProgressReport> progress, CancellationToken cancellationToken) {
			if (packageFilePaths == null) {
				throw new ArgumentNullException(nameof(packageFilePaths));
			}
			if (!packageFilePaths.Any()) {
				throw new ArgumentException("At least one package needs to be specified for publishing.", nameof(packageFilePaths));
			}
			if (destination == null) {
				throw new ArgumentNullException(nameof(destination));
			}
			if (progress == null) {
				throw new ArgumentNullException(nameof(progress));
			}
			var progressReport = new UploadProgressReport { HasError = false, Count = 0, Header = s_publishResourceAccessor.GetLocalizedString("Publishing_ConnectingToDestination"), Message = null };
			progress.Report(progressReport);

			// Stays empty when the destination names no identity server; the empty token is then
			// sent with every call.
			var accessToken = String.Empty;

			try { 
				// If Identity Server info is present, authenticate with the identity server first.
				if (!String.IsNullOrWhiteSpace(destination.IdentityServer)) {
					// Requests a token from the destination's identity server, using its client
					// id, its decrypted secret and the TemplateHubAPI scope.
					accessToken = await HubClientBase.GetAccessToken(
						new SecurityData {
							UserServiceUrl = destination.IdentityServer,
							ClientId = destination.ClientId,
							ApplicationSecret = AesUtil.Decrypt(destination.Secret),
							Scope = "TemplateHubAPI",
						}, cancellationToken);
				}
			} catch (Exception authEx) {
				// Authentication failures are reported to progress with HasError set and rethrown
				// before any HTTP client for the upload is created.
				progressReport.HasError = true;
				progressReport.Message = String.Format(s_publishResourceAccessor.GetLocalizedString("Publishing_UploadError"), authEx.Message);
				progress.Report(progressReport);
				throw authEx;
			}

			using (var httpClient = new HttpClient() { BaseAddress = HubClientBase.MakeBaseUrl(destination.UploadUrl) }) {
				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				var hubClient = new TemplateHubApiClient(httpClient);

				Guid sessionId;
				try {
					// Get (relatively) unique upload session id
					sessionId = await hubClient.BeginUploadSessionAsync(accessToken, cancellationToken);

					// Creating the session counts as the first step, so with two packages the
					// reported counts run 1, 2, 3.
					progressReport.Count = 1;
					progressReport.Header = s_publishResourceAccessor.GetLocalizedString("Publishing_UploadingPackages");
					progressReport.Message = String.Format(s_publishResourceAccessor.GetLocalizedString("ProgressText_UploadSessionCreated"), sessionId);
					progress.Report(progressReport);
				} catch (Exception sessionEx) {
					progressReport.HasError = true;
					progressReport.Message = String.Format(s_publishResourceAccessor.GetLocalizedString("Publishing_UploadError"), sessionEx.Message);
					progress.Report(progressReport);
					throw sessionEx;
				}


				var uploadedIds = new List<Tuple<Guid, string>>();

				// Upload each package one at a time
				try {
					foreach (var packageFilePath in packageFilePaths) {
						try {
							TempFileUploadModel packageData;

							using (var package = new EvmeDex.Platform.Parser.TemplatePackage()) {
								await package.OpenAsync(packageFilePath, String.Empty);
								packageData = new TempFileUploadModel {
										UploadSessionId = sessionId,
										MainTemplateId = Guid.Parse(package.Manifest.MainTemplate.TemplateId),
										Title = package.Manifest.MainTemplate.Title,
										Description = package.Manifest.MainTemplate.Description,
										EvmeDexVersion = package.Manifest.EvmeDexVersion,
										PackageContent = package.ToByteArray()
								};
							}

							// The server returns the uploaded package. Its Id is kept with the
							// file name so the package can be removed again if a later one fails.
							var uploadedPackage = await hubClient.UploadPackageAsync(packageData, accessToken, cancellationToken);
							uploadedIds.Add(Tuple.Create(uploadedPackage.Id, Path.GetFileName(packageFilePath)));
							progressReport.Count++;
							progressReport.Message = String.Format(s_publishResourceAccessor.GetLocalizedString("ProgressText_PackageUploaded"), Path.GetFileName(packageFilePath));
							progress.Report(progressReport);
						} catch (Exception uploadEx) {
							progressReport.HasError = true;
							progressReport.Message = String.Format(s_publishResourceAccessor.GetLocalizedString("Publishing_UploadPackageError"), Path.GetFileName(packageFilePath), uploadEx.Message);
							progress.Report(progressReport);
							throw uploadEx;
						}
					}
				} catch (Exception ex) {
					// Removes every package uploaded before the failure, concurrently. Each
					// removal is reported with HasError set and with the count and header at the
					// time of the failure. The original exception is rethrown once the removals
					// have finished.
					await Task.WhenAll(uploadedIds.Select(async upload => {
							await hubClient.RemoveUploadAsync(sessionId, upload.Item1, "<upload-access-key>");
							
							var removalReport = new UploadProgressReport {
								HasError = true,
								Count = progressReport.Count,
								Header = progressReport.Header,
								Message = String.Format(s_publishResourceAccessor.GetLocalizedString("ProgressText_UploadRemoved"), Path.GetFileName(upload.Item2))
							};
							progress.Report(removalReport);
						}));
					throw ex;
				}

				return $"{destination.RedirectUrl}{sessionId}";
			}
		}

		/// <summary>
		/// The single place that raises PackageCreationStatusUpdate for the packaging loop.
		/// </summary>
		private void RaisePackageCreationStatusUpdate(PackageCreationStatus packageCreationStatus) {
			PackageCreationStatusUpdate?.Invoke(this, packageCreationStatus);
		} // method RaisePackageCreationStatusUpdate

		/// <summary>
		/// Used for tracking completion of the call to EvmeDex Workspace Services Server for package 
		/// creation status changes.
		/// </summary>
		private class StatusChangeWaiter {
			/// <summary>
			/// StatusChangedHandler ignores statuses for other jobs in the same workspace.
			/// </summary>
			private String _jobId;

			public StatusChangeWaiter(String jobId) {
				if (jobId == null) {
					throw new ArgumentNullException(nameof(jobId));
				}
				if (String.IsNullOrWhiteSpace(jobId)) {
					throw new ArgumentException("Job ID cannot be empty or white space.", nameof(jobId));
				}
				this._jobId = jobId;
			}

			/// <summary>
			/// Completed by the first matching status after each GetStatusAsync, and replaced with
			/// a fresh source once that status has been taken.
			/// </summary>
			private TaskCompletionSource<PackageCreationStatus> _tcs = new TaskCompletionSource<PackageCreationStatus>();

			/// <summary>
			/// TrySetResult keeps only the first status since the last take. Statuses that arrive
			/// before GetStatusAsync consumes it are dropped, so a later state reaches the loop
			/// only through the next message or the poll. Job ids are compared ordinally and
			/// case-sensitively.
			/// </summary>
			public void StatusChangedHandler(Object sender, PackageCreationStatus e) {
				if (e != null && String.Equals(e.JobId, _jobId)) {
					this._tcs.TrySetResult(e);
				}
			} // method StatusChangedHandler

			/// <summary>
			/// Waits up to 500 ms. If a status is already set or arrives in time, the delay is
			/// cancelled, the source is replaced so the next call waits for a new message, and the
			/// status is returned. On timeout it returns null and keeps the pending source, so a
			/// status that arrives later is returned by the next call.
			/// </summary>
			public async Task<PackageCreationStatus> GetStatusAsync() {
				var delayCancel = new CancellationTokenSource();
				var delayTask = Task.Delay(500, delayCancel.Token);
				if (await Task.WhenAny(this._tcs.Task, delayTask) == this._tcs.Task) {
					delayCancel.Cancel();
					var retVal = this._tcs.Task.Result;
					this._tcs = new TaskCompletionSource<PackageCreationStatus>();
					return retVal;
				} else {
					return null;
				}
			}
		} // class StatusChangeWaiter
		#endregion

		#region Import

		/// <summary>
		/// Imports a supported type of template file— this results in the 
		/// creation of a new independent EvmeDex Author template file with an associated configuration file (.hdtc), 
		/// along with a new independent EvmeDex component file (.cmp) if one is needed.
		/// <para>
		/// You may also import an EvmeDex Author template file into a new EvmeDex Author workspace.
		/// </para>
		/// <para>
		/// Note that when you are performing a version 11 import of templates, any other files that 
		/// are referenced by the import file but are not stored in the same folder as the import 
		/// file will not be copied to the target directory during the importation.
		/// </para>
		/// </summary>
		/// <param name="filePaths">A list of file paths to import, in order.</param>
		/// <returns>Output HTML import log that was created as a result of importing the files..</returns>
		public async Task<String> ImportFilesAsync(IEnumerable<String> filePaths) {
			if (filePaths == null) {
				throw new ArgumentNullException(nameof(filePaths));
			}
			// The list is materialized once. An empty list throws before anything is blocked or
			// copied.
			var paths = filePaths.ToList();
			if (paths.Count == 0) {
				throw new InvalidOperationException("No files where specified to import.");
			}
			#region Per file	<= paths

			// Shared by all top-level and auxiliary imports of this call and matched
			// case-insensitively, so a file referenced by several templates is processed once.
			var alreadyProcessedFiles = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
			var importReportLog = new ImportReportLog();
			// Creates the first file's report before any import runs, ahead of every report that
			// the imports and their dependencies add.
			importReportLog.GetOrAddConversionReport(Path.GetFileName(paths[0]));
			// Files are imported one after another in the given order. Failures are recorded in
			// the report rather than thrown, so one bad file does not stop the rest.
			foreach (var filePath in paths) {
				await ImportIfNotProcessedAsync(filePath, importReportLog, alreadyProcessedFiles, isAuxiliary: false);
			}

			#endregion

			#region Refresh DB

			try {
				// Re-enables translation for every name blocked during this call, then refreshes
				// the database without a forced rebuild. A failure here is rethrown, and no log
				// file is written.
				await _importBlockedTranslationList.RemoveAllBlockedTemplatesAsync();
				await TrackingClient.RefreshWorkspaceDatabaseAsync(WorkspaceFolderPath, false);
			} catch (Exception ex) {
				Logger.Log.Exception(ex);
				throw;
			}

			#endregion

			#region Import Output Document

			if (Directory.Exists(Path.Combine(WorkspaceFolderPath, "Logs")) == false) {
				Directory.CreateDirectory(Path.Combine(WorkspaceFolderPath, "Logs"));
			}
			// The file name uses local time to the second: ImportLog_, then the yyyy-MM-dd HHmmss
			// stamp, then .html.
			var outputDocumentPath = Path.Combine(WorkspaceFolderPath, "Logs", "ImportLog_" + DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".html");
			importReportLog.WriteReportFile(outputDocumentPath);
			return outputDocumentPath;

			#endregion
		} // method ImportFilesAsync

		/// <summary>
		/// Imports a EvmeDex version 11 template and all its file dependencies.
		/// </summary>
		private async Task ImportIfNotProcessedAsync(String filePath, ImportReportLog importReportLog,
				ISet<String> alreadyProcessedFiles, bool isAuxiliary) {

			// The path is marked before any work starts, so a template that lists itself as
			// auxiliary, directly or through others, is not imported again, and the recursion
			// stops.
			if (alreadyProcessedFiles.Contains(filePath)) { return; }
			alreadyProcessedFiles.Add(filePath);

			var dependencies = new HashSet<FileDependency>();
			var conversionReport = importReportLog.GetOrAddConversionReport(Path.GetFileName(filePath));
			// Auxiliary marks a template reached through another template's dependencies rather
			// than through the caller's list.
			conversionReport.IsAuxiliary = isAuxiliary;
			try {
				// Translation of this name is disabled before any file is written. If the service
				// call fails, the file is recorded as an error and skipped entirely.
				await _importBlockedTranslationList.AddTemplateToBlockedListAsync(Path.GetFileName(filePath));
			} catch (Exception ex) {
				conversionReport.GetOrAddSection(WorkspaceViewResources.ImportReport).AddErrorEntry(string.Format(WorkspaceViewResources.Import_UnexpectedError, filePath, ex.Message));
				Logger.Log.Exception(ex);
				return;
			}
			try {
				// The copy, conversion and translation run on the thread pool. Translation happens
				// only when ImportFileAsync returns a path that still exists, because finalization
				// deletes the files when the report has errors. The resulting metadata is then
				// written to the tracking service, and the call waits for the write.
				var translationMetadata = await Task.Run<TranslationMetadata>(async () => {
					var destinationTemplatePath = await ImportFileAsync(
							filePath, importReportLog, conversionReport, dependencies, alreadyProcessedFiles);
					if (!String.IsNullOrEmpty(destinationTemplatePath) && File.Exists(destinationTemplatePath)) {
						var generatedFilesPath = AuthorWorkspaceUtilities.GetGeneratedFilesPath(Path.GetDirectoryName(destinationTemplatePath));
						var translator = new IncrementalTemplateTranslator(IncrementalTranslationOptions.NoTranslationOptions, generatedFilesPath);
						return await translator.TranslateTemplateAsync(destinationTemplatePath);
					}
					return null;
				});
				if (translationMetadata != null) {
					await TrackingClient.AddOrUpdateTemplateMetadataAsync(this.WorkspaceFolderPath, translationMetadata.ToTranslationMetadataDTO(), waitForWrite: true);
				}
			} catch (Exception ex) {
				// Exceptions from the import, the translation or the metadata write become an
				// error entry in this file's report and never reach ImportFilesAsync.
				conversionReport.GetOrAddSection(WorkspaceViewResources.ImportReport).AddErrorEntry(string.Format(WorkspaceViewResources.Import_UnexpectedError, filePath, ex.Message));
				Logger.Log.Exception(ex);
			}

		} // method ImportIfNotProcessedAsync

		/// <summary>
		/// Imports a EvmeDex version 11 template and all its file dependencies.
		/// </summary>
		/// <param name="filePath">Path of template file to import</param>
		/// <param name="conversionReport">Who to log messages to.</param>
		/// <returns>Path to resulting import, or <c>null</c>, if the file could not be converted.</returns>
		private async Task<String> ImportFileAsync(String filePath, ImportReportLog importReportLog, IConversionReport conversionReport, ISet<FileDependency> dependencies, ISet<string> alreadyProcessedFiles) {
			if (filePath == null) {
				throw new ArgumentNullException(nameof(filePath));
			}
			if (String.IsNullOrWhiteSpace(filePath)) {
				throw new ArgumentException("File path cannot be white space.", nameof(filePath));
			}
			if (!Util.IsValidFilePath(filePath)) {
				throw new ArgumentException("The file path '" + filePath + "' is invalid.", nameof(filePath));
			}
			if (importReportLog == null) {
				throw new ArgumentNullException(nameof(importReportLog));
			}
			if (conversionReport == null) {
				throw new ArgumentNullException(nameof(conversionReport));
			}
			if (dependencies == null) {
				throw new ArgumentNullException(nameof(dependencies));
			}

			// Every file gets its own analysis section. Through HasErrors, the entries logged here
			// decide whether the files are kept and whether dependencies are followed.
			var conversionLog = conversionReport.GetOrAddSection(WorkspaceViewResources.ImportAnalysisOfFilesSection);

			// A missing source is an error entry, not an exception, and the method returns before
			// dependencies are considered.
			if (!File.Exists(filePath)) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.ImportFileNotFound, filePath));
				return null;
			}

			// Legacy means a .cmp file with the same base name sits next to the file. Author means
			// the file's template config exists. Both checks look only at the source folder.
			var isLegacy = IsLegacyImportFile(filePath);
			var isAuthor = IsAuthorImportFile(filePath);
			var fileType = Util.GetTemplateType(filePath);

			String destTemplateFilePath = null;
			// Accepted types are Word, plain text, intake and component files, plus Automator PDF
			// forms only when Util.UseHptForms is set. Any other type is an error.
			if (fileType != FileType.MSWordTemplateX && fileType != FileType.PlainTextTemplate && fileType != FileType.IntakeTemplate && fileType != FileType.ComponentFile
					&& (!Util.UseHptForms || fileType != FileType.AutomatorPdfTemplate)) {
				conversionLog.AddErrorEntry(string.Format(WorkspaceViewResources.Import_CannotImportFileType, filePath));
			} else if (IsSourceFolderInTargetFolder(filePath)) {
				conversionLog.AddErrorEntry(string.Format(WorkspaceViewResources.ImportAlreadyInWorkspace_Single, Path.GetFileName(filePath)));
			} else if (!isLegacy && !isAuthor) {
				conversionLog.AddErrorEntry(WorkspaceViewResources.Import_NotAnImportableFile);
			} else {
				// Check if the path is too long.
				String message;
				// The length check uses the destination path in the workspace root, because every
				// import lands there.
				if (!AuthorWorkspaceUtilities.IsTemplateFilePathLengthValid(Path.Combine(this.WorkspaceFolderPath, Path.GetFileName(filePath)), out message)) {
					conversionLog.AddErrorEntry(message);
				} else 
				if (fileType == FileType.ComponentFile) {
					destTemplateFilePath = await ImportComponentFileAsync(filePath, conversionReport, conversionLog, dependencies);
				} else if (isAuthor) {
					destTemplateFilePath = await ImportAuthorTemplateFileAsync(filePath, conversionReport, conversionLog, dependencies);
				} else {
					destTemplateFilePath = await ImportLegacyTemplateFileAsync(filePath, conversionReport, conversionLog, dependencies);
				}
			}

			#region Subfiles
			// Copy all auxiliary files like templates, images...
			if (!conversionReport.HasErrors()) {
				conversionReport.SetResult(true);
				var auxTemplateFiles = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
				var auxOtherFiles = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
				// A name listed both as a template and as another dependency counts only as a
				// template, so it is imported rather than copied.
				foreach (var dependency in dependencies.Where(d => d.IsTemplateDependency)) {
					auxTemplateFiles.Add(dependency.FileName);
				}
				foreach (var dependency in dependencies.Where(d => !d.IsTemplateDependency && !auxTemplateFiles.Contains(d.FileName))) {
					auxOtherFiles.Add(dependency.FileName);
				}
				if (auxTemplateFiles.Any() || auxOtherFiles.Any()) {
					conversionReport.GetOrAddSection("Dependencies");
					foreach (var tf in auxTemplateFiles) {
						conversionLog.AddInfoEntry(String.Format(WorkspaceViewResources.ImportReferencesAuxillaryTemplate, tf));
					}
					foreach(var of in auxOtherFiles) {
						conversionLog.AddInfoEntry(String.Format(WorkspaceViewResources.ImportReferencesAdditionalFile, of));
					}
					// Imports all other files and writes info into conversionLog ActivityLog.
					foreach (var otherFilePath in auxOtherFiles) {
						CopyDependency(otherFilePath, conversionLog, alreadyProcessedFiles);
					}
					// Imports auxiliary templates of this template, writes into into conversionLog ActivityLog.
					foreach (var template in auxTemplateFiles) {
						await ImportIfNotProcessedAsync(template, importReportLog, alreadyProcessedFiles, isAuxiliary: true);
					}
				}
			}
			#endregion
			// May be null, or a path whose files were deleted on error; ImportIfNotProcessedAsync
			// checks that the file exists before translating.
			return destTemplateFilePath;

		} // method ImportFileAsync

		/// <summary>
		/// Copies one plain dependency into the workspace root. It shares the processed set with
		/// the template imports, so each path is copied at most once per import call. A missing
		/// source or an existing destination gives a log entry instead of a copy: info when the
		/// bytes are equal, a warning when they differ. A copy failure is logged as a warning, not
		/// an error, so it does not roll back the template that referenced the file.
		/// </summary>
		private void CopyDependency(String filePath, IConversionLog conversionLog, ISet<string> alreadyProcessedFiles) {
			if (alreadyProcessedFiles.Contains(filePath)) {
				return;
			}
			alreadyProcessedFiles.Add(filePath);
			if (!File.Exists(filePath)) {
				conversionLog.AddWarningEntry(String.Format(WorkspaceViewResources.ImportAdditionalFileNotFound, filePath));
				return;
			}
			var fileName = Path.GetFileName(filePath);
			var destinationPath = Path.Combine(WorkspaceFolderPath, fileName);
			if (File.Exists(destinationPath)) {
				if (Util.EqualFileBytes(filePath, destinationPath)) {
					conversionLog.AddInfoEntry(String.Format(WorkspaceViewResources.ImportAlreadyInWorkspace_SingleEqual, fileName));
				} else {
					conversionLog.AddWarningEntry(String.Format(WorkspaceViewResources.ImportAlreadyInWorkspace_SingleUnequal, fileName));
				}
				return;
			}
			try {
				System.IO.File.Copy(filePath, destinationPath);
				// force the destination file to be writable
				Util.MakeFileWritable(destinationPath);
				// AddFile receives just the file name, as in FinalizeTemplateFileImport.
				if(this.SourceRepository != null) {
					this.SourceRepository.AddFile(Path.GetFileName(destinationPath));
				}
			} catch (Exception ex) {
				conversionLog.AddWarningEntry(String.Format(WorkspaceViewResources.ImportAdditionalFileImportFailed, filePath, ex.Message));
				return;
			} finally {
				conversionLog.AddInfoEntry(String.Format(WorkspaceViewResources.ImportAdditionalFileImported, fileName));
			}
		} // method CopyDependency

		/// <summary>
		/// Any non-zero flag value produces one error entry naming the file, which makes that
		/// import fail. Each known bit adds a phrase, and the phrases are joined with commas. For
		/// example, LOCK_FILE together with EXPIRE_FILE gives the lock phrase, then the expiration
		/// phrase with the date in short format. A null descriptor, as when there is no pointed-to
		/// file, is ignored.
		/// </summary>
		private static void CheckComponentFileSecurityFlags(ComponentCollectionDescriptor descriptor, IConversionLog conversionLog) {
			if (descriptor != null) {
				var securityFlags = descriptor.Collection.SecurityFlags;
				if (securityFlags != 0) {
					var flagStrings = new List<String>();
					var fileName = Path.GetFileName(descriptor.FilePath);
					if ((securityFlags & SecurityOption.LOCK_FILE) != 0) {
						flagStrings.Add(String.Format(WorkspaceViewResources.Import_LockedCmp, fileName));
					}
					if ((securityFlags & SecurityOption.EXPIRE_FILE) != 0) {
						flagStrings.Add(String.Format(WorkspaceViewResources.Import_ExpirationDate, fileName, descriptor.Collection.ExpirationDate?.ToShortDateString()));
					}
					if ((securityFlags & SecurityOption.LOCK_ASM_FORM) != 0) {
						flagStrings.Add(WorkspaceViewResources.Import_PasswordProtectedDocument);
					}
					var flags = String.Join(", ", flagStrings);
					conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.Import_SecuritySettings, fileName, flags));
				}
			}
		} // static method CheckComponentFileSecurityFlags

		/// <summary>
		/// Reads the component file and any component file it points to, and logs security flags
		/// and read failures as errors. Files of version 12 or later are copied unchanged. Older
		/// files become a new intake template when they define an interview computation; otherwise
		/// they are converted and saved in the current format. Only the intake path returns a
		/// template path, so plain component imports are never translated afterwards.
		/// </summary>
		private async Task<String> ImportComponentFileAsync(String sourceComponentFilePath, IConversionReport report, IConversionLog conversionLog, ISet<FileDependency> dependencies) {
			ComponentCollectionDescriptor primaryDescriptor = null;
			ComponentCollectionDescriptor pointedToDescriptor = null;
			try {
				var descriptors = await ReadComponentFilesAsync(sourceComponentFilePath);
				primaryDescriptor = descriptors.Item1;
				pointedToDescriptor = descriptors.Item2;

				CheckComponentFileSecurityFlags(primaryDescriptor, conversionLog);
				CheckComponentFileSecurityFlags(pointedToDescriptor, conversionLog);
			} catch (FileNotFoundException fnfe) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.ImportFileNotFound, fnfe.Message));
			} catch (FileLoadException fle) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.ImportFileReadingFailed, fle.FileName, fle.Message));
			} catch (Exception ex) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.Import_UnexpectedError, sourceComponentFilePath, ex.Message));
				Logger.Log.Exception(ex);
			}
			String destTemplateFilePath = null;
			// Both conditions are needed. Security flags can log errors while the descriptor is
			// still set, and a read failure leaves the descriptor null.
			if (!report.HasErrors() && primaryDescriptor != null) {
				if (primaryDescriptor.Collection.FileVersion >= 12) {
					ImportAuthorComponentFile(sourceComponentFilePath, report, conversionLog, dependencies);
				} else {
					var interviewComputation = GetInterviewComputation(primaryDescriptor, pointedToDescriptor);
					if (interviewComputation != null) {
						destTemplateFilePath = await ImportLegacyInterviewTemplateFileAsync(sourceComponentFilePath, interviewComputation, primaryDescriptor, pointedToDescriptor, report, conversionLog, dependencies);
					} else {
						await ImportLegacyComponentFileAsync(sourceComponentFilePath, primaryDescriptor.Collection, report, conversionLog, dependencies);
					}
				}
			}
			return destTemplateFilePath;
		} // method ImportComponentFileAsync

		/// <summary>
		/// The pointed-to file's settings win when it is present. A computed variable is looked up
		/// only if the USE_INTERVIEW_COMPUTATION preference is true: first by the CUSTOM_INTERVIEW
		/// preference, which defaults to INTERVIEW, then by the name STARTUP. The result is null
		/// when the flag is off or neither variable exists.
		/// </summary>
		private ComputedVariable GetInterviewComputation(ComponentCollectionDescriptor primaryDescriptor, ComponentCollectionDescriptor pointedToDescriptor) {
			ComputedVariable interviewComputation = null;
			var compCollection = pointedToDescriptor != null ? pointedToDescriptor.Collection : primaryDescriptor.Collection;
			var useInterviewComputation = compCollection.GetPrefBool("(USE_INTERVIEW_COMPUTATION)", false);
			if (useInterviewComputation) {
				var interviewComputationName = compCollection.GetPrefString("(CUSTOM_INTERVIEW)", "INTERVIEW");
				interviewComputation = (ComputedVariable)compCollection.FindComponent(interviewComputationName, CompMask.M_COMPUTED_VAR);
				interviewComputation = interviewComputation ?? (ComputedVariable)compCollection.FindComponent("STARTUP", CompMask.M_COMPUTED_VAR);
			}
			return interviewComputation;
		} // method GetInterviewComputation

		/// <summary>
		/// A file with the same name already in the root is an error, and nothing is copied. The
		/// copy is made writable. Finalization then removes it if the report has errors, or adds it
		/// to source control otherwise.
		/// </summary>
		private void ImportAuthorComponentFile(String sourceComponentFilePath, IConversionReport report, IConversionLog conversionLog, ISet<FileDependency> dependencies) {
			if (ComponentFileCollision(sourceComponentFilePath, conversionLog)) {
				return;
			}
			String destComponentFilePath = null;
			try {
				destComponentFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(sourceComponentFilePath));
				File.Copy(sourceComponentFilePath, destComponentFilePath);
				Util.MakeFileWritable(destComponentFilePath);
			} catch (Exception ex) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.Import_UnexpectedError, sourceComponentFilePath, ex.Message));
				Logger.Log.Exception(ex);
			} finally {
				FinalizeComponentFileImport(report, conversionLog, destComponentFilePath);
			}
		} // method ImportAuthorComponentFile

		/// <summary>
		/// Conversion changes the in-memory collection and collects the files it references into a
		/// local set. That set is merged into the caller's dependencies only after the save
		/// succeeds.
		/// </summary>
		private async Task ImportLegacyComponentFileAsync(String sourceComponentFilePath, ComponentCollection collection, IConversionReport report, IConversionLog conversionLog, ISet<FileDependency> dependencies) {
			if (ComponentFileCollision(sourceComponentFilePath, conversionLog)) {
				return;
			}
			var sourceFolderPath = Path.GetDirectoryName(sourceComponentFilePath);
			String destComponentFilePath = null;
			try {
				var localDependencies = new HashSet<FileDependency>();
				// Conversion notes go to their own section of the report, headed with the source
				// file name.
				var tempConversionLog = report.GetOrAddSection(WorkspaceViewResources.ImportComponentConversionSection);
				tempConversionLog.AddInfoEntry(string.Format(WorkspaceViewResources.ImportComponentConversionFileName, Path.GetFileName(sourceComponentFilePath)));
				Converter.ConvertComponentCollectionTo12(collection, localDependencies, sourceFolderPath, tempConversionLog);
				destComponentFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(sourceComponentFilePath));
				await ComponentXmlSerializer.SerializeComponentCollectionAsync(destComponentFilePath, collection, SaveAsVersion.CURRENT);
				foreach (var dependency in localDependencies) {
					dependencies.Add(dependency);
				}
			} catch (Exception ex) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.Import_UnexpectedError, sourceComponentFilePath, ex.Message));
				Logger.Log.Exception(ex);
			} finally {
				FinalizeComponentFileImport(report, conversionLog, destComponentFilePath);
			}
		} // method ImportLegacyComponentFileAsync

		/// <summary>
		/// Creates a new .hdint template named after the component file, so Client.cmp gives
		/// Client.hdint in the workspace root. Translation of that name is disabled before the file
		/// is written. The template body is an empty intake template document, and the config and
		/// converted component come from the descriptors. The workspace path is returned even on
		/// failure, by which time finalization has deleted the file.
		/// </summary>
		private async Task<String> ImportLegacyInterviewTemplateFileAsync(String sourceComponentFilePath, ComputedVariable interviewComputation, ComponentCollectionDescriptor primaryDescriptor, ComponentCollectionDescriptor pointedToDescriptor, IConversionReport report, IConversionLog conversionLog, ISet<FileDependency> dependencies) {
			var sourceFolderPath = Path.GetDirectoryName(sourceComponentFilePath);
			var destTemplateFilePath = Path.ChangeExtension(sourceComponentFilePath, ".hdint");
			// The collision check uses the .hdint name, because that is the file that will be
			// created.
			if (TemplateFileCollision(destTemplateFilePath, conversionLog)) {
				return null;
			}
			String workspaceTemplateFilePath = null;
			String destConfigFilePath = null;
			String destComponentFilePath = null;
			try {
				var localDependencies = new HashSet<FileDependency>();
				workspaceTemplateFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(destTemplateFilePath));
				await _importBlockedTranslationList.AddTemplateToBlockedListAsync(Path.GetFileName(workspaceTemplateFilePath));
				Util.WriteAllText(workspaceTemplateFilePath,
"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<hd:intakeTemplate xmlns:hd=\"http://www.evmedex.com/schemas/intake_template/2015\">\r\n</hd:intakeTemplate>\r\n");
				// When a pointed-to component is present, it is the one that gets converted and
				// referenced by the config.
				var effectiveDescriptor = pointedToDescriptor ?? primaryDescriptor;
				destConfigFilePath = Util.GetTemplateConfigFilePath(workspaceTemplateFilePath);
				await WriteTemplateConfigFileAsync(destConfigFilePath, primaryDescriptor, pointedToDescriptor, effectiveDescriptor, localDependencies, sourceFolderPath, conversionLog);
				destComponentFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(effectiveDescriptor.FilePath));
				// A component already in the workspace is kept and not overwritten. Clearing the
				// path stops finalization from deleting or re-adding that existing file.
				if (!await WriteComponentFileAsync(destComponentFilePath, effectiveDescriptor.Collection, localDependencies, sourceFolderPath, report, conversionLog)) {
					destComponentFilePath = null;
				}
				foreach (var dependency in localDependencies) {
					dependencies.Add(dependency);
				}
			} catch (Exception ex) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.Import_UnexpectedError, sourceComponentFilePath, ex.Message));
				Logger.Log.Exception(ex);
			} finally {
				FinalizeTemplateFileImport(report, conversionLog, workspaceTemplateFilePath, destConfigFilePath, destComponentFilePath);
			}
			return workspaceTemplateFilePath;
		} // method ImportLegacyInterviewTemplateFileAsync

		/// <summary>
		/// Copies the template, then reads the .cmp with the same base name plus any file it points
		/// to. It converts the copied template in place according to its type, then writes the
		/// config and the converted component. Each later step runs only while the report has no
		/// errors. If any error was logged, finalization deletes whatever was created.
		/// </summary>
		private async Task<String> ImportLegacyTemplateFileAsync(String sourceTemplateFilePath, IConversionReport report, IConversionLog conversionLog, ISet<FileDependency> dependencies) {
			var fileType = Util.GetTemplateType(sourceTemplateFilePath);
			if (TemplateFileCollision(sourceTemplateFilePath, conversionLog)) {
				return null;
			}
			var sourceFolderPath = Path.GetDirectoryName(sourceTemplateFilePath);
			String destTemplateFilePath = null;
			String destConfigFilePath = null;
			String destComponentFilePath = null;
			try {
				var localDependencies = new HashSet<FileDependency>();
				destTemplateFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(sourceTemplateFilePath));
				File.Copy(sourceTemplateFilePath, destTemplateFilePath);
				Util.MakeFileWritable(destTemplateFilePath);
				var primarySourceComponentFilePath = Path.ChangeExtension(sourceTemplateFilePath, ".cmp");
				var descriptors = await ReadComponentFilesAsync(primarySourceComponentFilePath);
				var primaryDescriptor = descriptors.Item1;
				var pointedToDescriptor = descriptors.Item2;
				CheckComponentFileSecurityFlags(primaryDescriptor, conversionLog);
				CheckComponentFileSecurityFlags(pointedToDescriptor, conversionLog);
				var effectiveDescriptor = pointedToDescriptor ?? primaryDescriptor;
				if (!report.HasErrors()) {
					var tempConversionLog = report.GetOrAddSection(WorkspaceViewResources.ImportTemplateConversionSection);
					// Intake templates match no case here, so they are copied without template
					// conversion; the config and component are still written.
					switch (fileType) {
						case FileType.MSWordTemplateX:
						case FileType.PlainTextTemplate: {
								Converter.ConvertTextTemplateFrom11To12(destTemplateFilePath, effectiveDescriptor.Collection, localDependencies, sourceFolderPath, tempConversionLog);
							} break;
						case FileType.AutomatorPdfTemplate: {
								Converter.ConvertFormTemplateFrom11To12(destTemplateFilePath, effectiveDescriptor.Collection, localDependencies, sourceFolderPath, tempConversionLog);
							} break;
					}
				}
				// Checked again because the conversion may have logged errors.
				if (!report.HasErrors()) {
					destConfigFilePath = Util.GetTemplateConfigFilePath(destTemplateFilePath);
					await WriteTemplateConfigFileAsync(destConfigFilePath, primaryDescriptor, pointedToDescriptor, effectiveDescriptor, localDependencies, sourceFolderPath, conversionLog);
					destComponentFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(effectiveDescriptor.FilePath));
					if (!await WriteComponentFileAsync(destComponentFilePath, effectiveDescriptor.Collection, localDependencies, sourceFolderPath, report, conversionLog)) {
						destComponentFilePath = null;
					}
				}
				foreach (var dependency in localDependencies) {
					dependencies.Add(dependency);
				}
			} catch (FileNotFoundException fnfe) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.ImportFileNotFound, fnfe.Message));
			} catch (FileLoadException fle) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.ImportFileReadingFailed, fle.FileName, fle.Message));
			} catch (Exception ex) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.Import_UnexpectedError, sourceTemplateFilePath, ex.Message));
				Logger.Log.Exception(ex);
			} finally {
				FinalizeTemplateFileImport(report, conversionLog, destTemplateFilePath, destConfigFilePath, destComponentFilePath);
			}
			return destTemplateFilePath;
		} // method ImportLegacyTemplateFileAsync

		/// <summary>
		/// Builds version 12 template properties from the primary and pointed-to collections. A
		/// missing id gets a newly generated one and a missing title falls back to the file name,
		/// each with a warning. Legacy references to additional templates and files are resolved
		/// against the source folder and recorded as dependencies. PointedToCmp is set to the
		/// effective component's file name without extension, so Shared.cmp gives Shared.
		/// </summary>
		private async Task WriteTemplateConfigFileAsync(String destConfigFilePath, ComponentCollectionDescriptor primaryDescriptor, ComponentCollectionDescriptor pointedToDescriptor, ComponentCollectionDescriptor effectiveDescriptor, ISet<FileDependency> dependencies, String sourceFolderPath, IConversionLog conversionLog) {
			var templateProperties = TemplateProperties.FromHD11(primaryDescriptor.Collection, (pointedToDescriptor != null) ? pointedToDescriptor.Collection : null);
			if (String.IsNullOrWhiteSpace(templateProperties.TemplateId)) {
				templateProperties.GenerateNewTemplateId();
				conversionLog.AddWarningEntry(WorkspaceViewResources.Import_TemplateHasNoIdWarning);
			}
			if (String.IsNullOrWhiteSpace(templateProperties.TemplateTitle)) {
				var tempFileName = Path.GetFileNameWithoutExtension(destConfigFilePath); // template.hdtc
				// Stripping twice removes two extensions, so a config named Letter.docx.hdtc would
				// give the title Letter.
				templateProperties.TemplateTitle = Path.GetFileNameWithoutExtension(tempFileName); // template
				conversionLog.AddWarningEntry(WorkspaceViewResources.Import_TemplateHasNoTitle);
			}

			var additionalTemplates = templateProperties.AdditionalTemplates;
			if (additionalTemplates.Length > 0) {
				templateProperties.AdditionalTemplates = LegacyFileReference.ResolveWithoutSwitches(
						additionalTemplates, WorkspaceViewResources.ImportLegacyFileReferencesAdditionalTemplate,
						FileDependencyType.AdditionalTemplate, dependencies, sourceFolderPath, conversionLog);
			}
			var otherAdditionalFiles = templateProperties.OtherAdditionalFiles;
			if (otherAdditionalFiles.Length > 0) {
				templateProperties.OtherAdditionalFiles = LegacyFileReference.ResolveWithoutSwitches(
						otherAdditionalFiles, WorkspaceViewResources.ImportLegacyFileReferencesOtherAdditionalFile,
						FileDependencyType.AdditionalFile, dependencies, sourceFolderPath, conversionLog);
			}
			templateProperties.PointedToCmp = Path.GetFileNameWithoutExtension(effectiveDescriptor.FilePath);
			await TemplatePropertiesXmlSerializer.SerializeTemplatePropertiesAsync(destConfigFilePath, templateProperties);
		} // method WriteTemplateConfigFileAsync

		/// <summary>
		/// Returns false without writing when the destination exists, leaving that file untouched.
		/// The caller then treats the component as not created by this import.
		/// </summary>
		private async Task<Boolean> WriteComponentFileAsync(String destComponentFilePath, ComponentCollection collection, ISet<FileDependency> dependencies, String sourceFolderPath, IConversionReport report, IConversionLog conversionLog) {
			if (File.Exists(destComponentFilePath)) {
				conversionLog.AddWarningEntry(String.Format(WorkspaceViewResources.Import_SkippedComponentFileWarning, Path.GetFileName(destComponentFilePath)));
				return false;
			}
			var tempConversionLog = report.GetOrAddSection(WorkspaceViewResources.ImportComponentConversionSection);
			tempConversionLog.AddInfoEntry(string.Format(WorkspaceViewResources.ImportComponentConversionFileName, Path.GetFileName(destComponentFilePath)));
			Converter.ConvertComponentCollectionTo12(collection, dependencies, sourceFolderPath, tempConversionLog);
			await ComponentXmlSerializer.SerializeComponentCollectionAsync(destComponentFilePath, collection, SaveAsVersion.CURRENT);
			return true;
		} // method WriteComponentFileAsync

		/// <summary>
		/// Copies the template and its config, then reads PointedToCmp from the copied config. The
		/// referenced component is copied from the template's source folder unless a file with the
		/// same name is already in the workspace. The remaining dependencies come from an
		/// incremental translation of the source template.
		/// </summary>
		private async Task<String> ImportAuthorTemplateFileAsync(String sourceTemplateFilePath, IConversionReport report, IConversionLog conversionLog, ISet<FileDependency> dependencies) {
			var fileType = Util.GetTemplateType(sourceTemplateFilePath);
			if (TemplateFileCollision(sourceTemplateFilePath, conversionLog)) {
				return null;
			}
			String destTemplateFilePath = null;
			String destConfigFilePath = null;
			String destComponentFilePath = null;
			try {
				destTemplateFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(sourceTemplateFilePath));
				File.Copy(sourceTemplateFilePath, destTemplateFilePath);
				Util.MakeFileWritable(destTemplateFilePath);
				var sourceConfigFilePath = Util.GetTemplateConfigFilePath(sourceTemplateFilePath);
				destConfigFilePath = Util.GetTemplateConfigFilePath(destTemplateFilePath);
				File.Copy(sourceConfigFilePath, destConfigFilePath);
				Util.MakeFileWritable(destConfigFilePath);
				var templateInfo = await TemplatePropertiesXmlSerializer.DeserializeTemplatePropertiesAsync(destConfigFilePath);
				if (!Util.IsValidPointedToCmp(templateInfo.PointedToCmp, out var sourceComponentFile, out var message)) {
					conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.InvalidPointedToComponentFileName, templateInfo.PointedToCmp, message));
					// The early return still runs the finally block, and the logged error makes
					// finalization delete the copied template and config.
					return destTemplateFilePath;
				}
				var sourceComponentFilePath = Path.Combine(Path.GetDirectoryName(sourceTemplateFilePath), sourceComponentFile);
				if (!File.Exists(sourceComponentFilePath)) {
					// A missing component is an error, so finalization removes both copied files.
					conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.Import_MissingComponentFile, sourceComponentFilePath));
				} else {
					destComponentFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(sourceComponentFilePath));
					if (File.Exists(destComponentFilePath)) {
						conversionLog.AddWarningEntry(String.Format(WorkspaceViewResources.Import_SkippedComponentFileWarning, Path.GetFileName(destComponentFilePath)));
						destComponentFilePath = null;
					} else {
						File.Copy(sourceComponentFilePath, destComponentFilePath);
						Util.MakeFileWritable(destComponentFilePath);
					}
				}
				var localDependencies = new HashSet<FileDependency>();
				// Built from the source path, not from the copy in the workspace.
				var tac = IncrementallyTranslatedTemplate.Create(sourceTemplateFilePath);
				// Dependent files, additional files and the template dependencies of the
				// translated components are pooled in one set, so duplicates collapse.
				var allDependencies = tac.DependentFiles.Concat(tac.AdditionalFiles).Concat(tac.PartiallyTranslatedTemplate.TranslatedComponents.TemplateDependencies);
				foreach (var dependency in allDependencies) {
					localDependencies.Add(dependency);
				}
				// The config and base component were handled above. Their entries are removed so
				// they are not copied again as plain dependencies.
				localDependencies.Remove(new FileDependency(sourceConfigFilePath, FileDependencyType.ConfigFile));
				localDependencies.Remove(new FileDependency(sourceComponentFilePath, FileDependencyType.BaseCmpFile));
				foreach (var dependency in localDependencies) {
					dependencies.Add(dependency);
				}
			} catch (Exception ex) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.Import_UnexpectedError, sourceTemplateFilePath, ex.Message));
				Logger.Log.Exception(ex);
			} finally {
				FinalizeTemplateFileImport(report, conversionLog, destTemplateFilePath, destConfigFilePath, destComponentFilePath);
			}
			return destTemplateFilePath;
		} // method ImportAuthorTemplateFileAsync

		private void WarnIfMissingDependency(ISet<FileDependency> dependencies, IConversionLog conversionLog) {
			foreach (var dependency in dependencies) {
				if (!File.Exists(dependency.FileName)) {
					conversionLog.AddWarningEntry(String.Format(WorkspaceViewResources.Import_MissingDependency, dependency.FileName));
				}
			}
		} // method WarnIfMissingDependency

		/// <summary>
		/// Component-only imports reuse the template finalization with no template or config path,
		/// so only the component file is deleted or committed.
		/// </summary>
		private void FinalizeComponentFileImport(IConversionReport report, IConversionLog conversionLog, String destComponentFilePath) {
			FinalizeTemplateFileImport(report, conversionLog, null, null, destComponentFilePath);
		} // method FinalizeComponentFileImport

		/// <summary>
		/// Rolls back or commits one import based on the whole report. Any error entry, even one
		/// from an earlier section, deletes every file path given here. Otherwise each given file
		/// is added to source control by name and logged. Null or empty paths are skipped in both
		/// branches, which is how callers leave out files they did not create.
		/// </summary>
		private void FinalizeTemplateFileImport(IConversionReport report, IConversionLog conversionLog, String destTemplateFilePath, String destConfigFilePath, String destComponentFilePath) {
			if (report.HasErrors()) {
				if (!String.IsNullOrEmpty(destTemplateFilePath)) {
					File.Delete(destTemplateFilePath);
				}
				if (!String.IsNullOrEmpty(destConfigFilePath)) {
					File.Delete(destConfigFilePath);
				}
				if (!String.IsNullOrEmpty(destComponentFilePath)) {
					File.Delete(destComponentFilePath);
				}
			} else {
				if (!String.IsNullOrEmpty(destTemplateFilePath)) {
					this.SourceRepository?.AddFile(Path.GetFileName(destTemplateFilePath));
					conversionLog.AddInfoEntry(String.Format(WorkspaceViewResources.Import_AddedToWorkspace, Path.GetFileName(destTemplateFilePath)));
				}
				if (!String.IsNullOrEmpty(destConfigFilePath)) {
					this.SourceRepository?.AddFile(Path.GetFileName(destConfigFilePath));
					conversionLog.AddInfoEntry(String.Format(WorkspaceViewResources.Import_AddedToWorkspace, Path.GetFileName(destConfigFilePath)));
				}
				if (!String.IsNullOrEmpty(destComponentFilePath)) {
					this.SourceRepository?.AddFile(Path.GetFileName(destComponentFilePath));
					conversionLog.AddInfoEntry(String.Format(WorkspaceViewResources.Import_AddedToWorkspace, Path.GetFileName(destComponentFilePath)));
				}
			}
		} // method FinalizeTemplateFileImport

		/// <summary>
		/// Walks up from the parent of the file's folder and compares each full path to
		/// WorkspaceFolderPath, ignoring case. For workspace\Sub\A.docx, the first ancestor checked
		/// is the workspace itself, so the result is true. For workspace\A.docx, the walk starts
		/// above the workspace and the result is false.
		/// </summary>
		private bool IsSourceFolderInTargetFolder(String filePath) {
			var containingFolderInfo = new DirectoryInfo(Path.GetDirectoryName(filePath));
			for (var ancestorDirectoryInfo = containingFolderInfo.Parent; ancestorDirectoryInfo != null; ancestorDirectoryInfo = ancestorDirectoryInfo.Parent) {
				if (ancestorDirectoryInfo.FullName.Equals(this.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}
			return false;
		} // method IsSourceFolderInTargetFolder

		/// <summary>
		/// Path.ChangeExtension replaces the last extension, so Letter.docx gives Letter.cmp.
		/// </summary>
		private Boolean IsLegacyImportFile(String filePath) {
			var componentFilePath = Path.ChangeExtension(filePath, ".cmp");
			return File.Exists(componentFilePath);
		} // method IsLegacyImportFile

		private Boolean IsAuthorImportFile(String filePath) {
			var templateConfigFilePath = Util.GetTemplateConfigFilePath(filePath);
			return File.Exists(templateConfigFilePath);
		} // method IsAuthorImportFile

		/// <summary>
		/// The pointed-to name comes from the primary file's POINTED TO CMP preference. Its
		/// extension is replaced by .cmp and the file is looked up in the primary file's folder, so
		/// a value of Shared gives Shared.cmp. An empty preference means there is no pointed-to
		/// file. Either read can throw FileNotFoundException or FileLoadException.
		/// </summary>
		private async Task<Tuple<ComponentCollectionDescriptor, ComponentCollectionDescriptor>> ReadComponentFilesAsync(String primaryComponentFilePath) {
			var primaryComponentCollection = await DeserializeComponentCollectionReadOnlyAsync(primaryComponentFilePath);
			var primaryDescriptor = new ComponentCollectionDescriptor(primaryComponentFilePath, primaryComponentCollection, ComponentCollectionMode.Primary, Util.GetFileTimeStamp(primaryComponentFilePath));

			ComponentCollectionDescriptor pointedToDescriptor = null;
			var pointedToComponentFileName = primaryDescriptor.Collection.GetPrefString("(POINTED TO CMP)", String.Empty);
			if (!String.IsNullOrEmpty(pointedToComponentFileName)) {
				var pointedToComponentFilePath = Path.Combine(Path.GetDirectoryName(primaryComponentFilePath), Path.GetFileNameWithoutExtension(pointedToComponentFileName) + ".cmp");
				var pointedToComponentCollection = await DeserializeComponentCollectionReadOnlyAsync(pointedToComponentFilePath);
				pointedToDescriptor = new ComponentCollectionDescriptor(pointedToComponentFilePath, pointedToComponentCollection, ComponentCollectionMode.PointedTo, Util.GetFileTimeStamp(pointedToComponentFilePath));
			}
			return Tuple.Create(primaryDescriptor, pointedToDescriptor);
		} // method ReadComponentFilesAsync

		/// <summary>
		/// Throws FileNotFoundException with the path as its message, and callers put that message
		/// into the report as is. Any read or parse failure is wrapped in a FileLoadException that
		/// carries the path. FileShare.ReadWrite lets the file be read while another process has it
		/// open for writing.
		/// </summary>
		private static async Task<ComponentCollection> DeserializeComponentCollectionReadOnlyAsync(String filePath) {
			if (filePath == null) {
				throw new ArgumentNullException(nameof(filePath));
			}
			if (!File.Exists(filePath)) {
				throw new FileNotFoundException(filePath);
			}
			try {
				using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					return await ComponentXmlSerializer.DeserializeComponentCollectionAsync(stream);
				}
			} catch (Exception ex) {
				throw new FileLoadException(ex.Message, filePath, ex);
			}
		} // static method DeserializeComponentCollectionReadOnlyAsync

		/// <summary>
		/// Any file with the same name in the workspace root blocks the import with an error,
		/// whether or not its content matches.
		/// </summary>
		private bool ComponentFileCollision(String sourceComponentFilePath, IConversionLog conversionLog) {
			// cmp file always goes to workspace root
			if (File.Exists(Path.Combine(WorkspaceFolderPath, Path.GetFileName(sourceComponentFilePath)))) {
				conversionLog.AddErrorEntry(String.Format(WorkspaceViewResources.FileAlreadyExistsInTargetFolder, Path.GetFileName(sourceComponentFilePath)));
				return true;
			}
			return false;
		} // method ComponentFileCollision

		/// <summary>
		/// Checks the template and its config in the workspace root against the source. Each
		/// existing destination lands in one list: a missing source is an error, equal bytes give
		/// an info entry, and different bytes or a failed comparison give a warning. Any entry at
		/// all returns true, so even an identical file already in the workspace stops the import.
		/// </summary>
		private bool TemplateFileCollision(String sourceTemplateFilePath, IConversionLog reportLog) {
			var equalFileList = new List<String>();
			var uniqueFileList = new List<String>();
			var differentFileList = new List<String>();

			var destTemplateFilePath = Path.Combine(WorkspaceFolderPath, Path.GetFileName(sourceTemplateFilePath));
			if (File.Exists(destTemplateFilePath)) {
				if (!File.Exists(sourceTemplateFilePath)) {
					uniqueFileList.Add(Path.GetFileName(sourceTemplateFilePath));
				} else {
					try {
						if (Util.EqualFileBytes(sourceTemplateFilePath, destTemplateFilePath)) {
							equalFileList.Add(Path.GetFileName(sourceTemplateFilePath));
						} else {
							differentFileList.Add(Path.GetFileName(sourceTemplateFilePath));

						}
					} catch {
						differentFileList.Add(Path.GetFileName(sourceTemplateFilePath));
					}
				}
			}

			var sourceTemplateConfigFilePath = Util.GetTemplateConfigFilePath(sourceTemplateFilePath);
			var destTemplateConfigFilePath = Util.GetTemplateConfigFilePath(destTemplateFilePath);
			if (File.Exists(destTemplateConfigFilePath)) {
				if (!File.Exists(sourceTemplateConfigFilePath)) {
					uniqueFileList.Add(Path.GetFileName(sourceTemplateConfigFilePath));
				} else if (Util.EqualFileBytes(sourceTemplateConfigFilePath, destTemplateConfigFilePath)) {
					equalFileList.Add(Path.GetFileName(sourceTemplateConfigFilePath));
				} else {
					differentFileList.Add(Path.GetFileName(sourceTemplateConfigFilePath));
				}
			}

			foreach (var file in uniqueFileList) {
				reportLog.AddErrorEntry(String.Format(WorkspaceViewResources.FileAlreadyExistsInTargetFolder, file));
			}
			foreach (var file in equalFileList) {
				reportLog.AddInfoEntry(String.Format(WorkspaceViewResources.FileAlreadyExistsInTargetFolderEqual, file));
			}
			foreach (var file in differentFileList) {
				reportLog.AddWarningEntry(String.Format(WorkspaceViewResources.FileAlreadyExistsInTargetFolderUnequal, file));
			}
			return uniqueFileList.Count > 0 || equalFileList.Count > 0 || differentFileList.Count > 0;
		} // method TemplateFileCollision
		#endregion Import

		#region Misc

		/// <summary>
		/// Packs the UTC time into seconds counted from the start of the two-digit year, treating
		/// every year as 366 days. The largest value, for year 99, day index 365 and 23:59:59, is
		/// 36599 days times 86400 plus 86399, which is 3,162,239,999 and still fits in a uint. The
		/// bytes are put in big-endian order before z-base-32 encoding, so the text is the same on
		/// either byte order.
		/// </summary>
		private static string MangleDateTime(DateTime dateTime) {
			var epoch = (((((uint)dateTime.Year % 100U * 366U + (uint)(dateTime.DayOfYear - 1)) * 24U + (uint)dateTime.Hour) * 60U + (uint)dateTime.Minute) * 60U + (uint)dateTime.Second);
			var bytes = BitConverter.GetBytes(epoch);
			if (BitConverter.IsLittleEndian) {
				Array.Reverse(bytes);
			}
			return Base32.ToZBase32String(bytes);
		} // method MangleDateTime

		/// <summary>
		/// Repeated calls are no-ops because of _disposedValue. Instance handlers are removed from
		/// the static events so the model can be collected. An opened tracking client is closed, or
		/// aborted if closing throws; a client in any other state is aborted.
		/// </summary>
		private void Dispose(Boolean disposing) {
			if (!_disposedValue) {
				if (disposing) {
					_scFileStatusEventObserver?.Dispose();
					IPCTemplateAddedEvent -= WorkspaceModel_IPCTemplateAddedEvent;
					IPCTemplateChangedEvent -= WorkspaceModel_IPCTemplateChangedEvent;
					IPCTemplateDeletedEvent -= WorkspaceModel_IPCTemplateDeletedEvent;
					IPCPackageCreationStatusChangedEvent -= WorkspaceModel__IPCPackageCreationStatusChangedEvent;
					IPCPackageCreationProgressEvent -= WorkspaceModel__IPCPackageCreationProgressEvent;
					if (_trackingClient != null) {
						if (_trackingClient.State == CommunicationState.Opened) {
							try {
								this._trackingClient.Close();
							} catch {
								this._trackingClient.Abort();
							}
						} else {
							this._trackingClient.Abort();
						}
						this._trackingClient = null;
					}
				}
				_disposedValue = true;
			}
		} // method Dispose

		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Called by the template query, database refresh, used-in and component editing methods.
		/// Packaging, import, property and upload methods do not check it.
		/// </summary>
		private void ThrowIfDisposed() {
			if (_disposedValue) {
				throw new ObjectDisposedException("Attempt to use a Disposed() '" + this.GetType().FullName + "'.");
			}
		} // method ThrowIfDisposed

		/// <summary>
		/// Reads through Util.GetHDRegString under UploadDestinations, keyed by the workspace
		/// folder path, so each workspace keeps its own destination. Returns null when none is
		/// stored.
		/// </summary>
		public string GetCurrentUploadDestination() {
			return Util.GetHDRegString("UploadDestinations", this.WorkspaceFolderPath, null);
		}

		public void SetCurrentUploadDestination(string destination) {
			Util.WriteHDRegString("UploadDestinations", this.WorkspaceFolderPath, destination);
		}
		#endregion

		#region Nested Types
		/// <summary>
		/// Tracks the template names whose translation was disabled on the service during an
		/// import, so that ImportFilesAsync can re-enable all of them in one call.
		/// </summary>
		private class ImportBlockedTranslationList {
			private readonly WorkspaceModel _workspace;
			/// <summary>
			/// Separate from the model's TrackingClient, but BlockingClient applies the same rule
			/// of recreating the client after a fault.
			/// </summary>
			private TemplateComponentTrackingClient _blockingClient;
			/// <summary>
			/// Uses the default comparer, so names that differ only in case are separate entries.
			/// </summary>
			private ISet<String> _blockedTemplates = new HashSet<String>();

			public ImportBlockedTranslationList(WorkspaceModel workspace) {
				_workspace = workspace;
			}

			private TemplateComponentTrackingClient BlockingClient {
				get {
					if (_blockingClient != null) {
						// if the channel faulted, recreate the client
						if (_blockingClient.State == CommunicationState.Faulted) {
							_blockingClient.Abort();
						} else {
							return _blockingClient;
						}
					}

					// create a new client
					_blockingClient = new TemplateComponentTrackingClient();
					return _blockingClient;
				}
			} // property BlockingClient

			/// <summary>
			/// HashSet.Add returns false for a name already present, so the service is called only
			/// once per name. The lock guards the set because calls come both from
			/// ImportIfNotProcessedAsync and from code running inside its Task.Run.
			/// </summary>
			public async Task AddTemplateToBlockedListAsync(string template) {
				bool needToUpdate = false;
				lock (_blockedTemplates) {
					needToUpdate = _blockedTemplates.Add(template);
				}
				if (needToUpdate) {
					await BlockingClient.DisableTemplateTranslationAsync(_workspace.WorkspaceFolderPath, template);
				}
			} // method AddTemplateToBlockedListAsync

			/// <summary>
			/// Sends every blocked name with retranslate set to false, then clears the set. If the
			/// call throws, the set is kept.
			/// </summary>
			public async Task RemoveAllBlockedTemplatesAsync() {
				await BlockingClient.EnableTemplateTranslationAsync(_workspace.WorkspaceFolderPath, _blockedTemplates.ToArray(), retranslate: false);
				_blockedTemplates.Clear();
			} // method RemoveAllBlockedTemplatesAsync
		} // class ImportBlockedTranslationList
		#endregion
	} // class WorkspaceModel
}
