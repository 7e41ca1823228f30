/*
 * Relays tracking database updates from the workspace services process to listeners on the UI
 * thread, and asks that process which templates reference a component. A single lazily created
 * instance is used. RegisterIpcListener must be called with the UI dispatcher before any events
 * are raised; each incoming update message becomes three events queued on that dispatcher, and
 * these are dropped while no dispatcher is set. Queries go through a short-lived client proxy and
 * translate between full paths and the bare file names the service works with.
 */
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Ipc.Payload;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.WorkspaceServices;
using EvmeDex.Platform.WorkspaceServices.Client.Proxies;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EvmeDex.Platform.Views.Developer
{
	public class TrackingDatabaseManager : IComponentReferenceManagerDatabaseAccess
	{
		private static readonly Lazy<TrackingDatabaseManager> s_instance = new Lazy<TrackingDatabaseManager>(() => new TrackingDatabaseManager());

		private Dispatcher _uiDispatcher;

		public static TrackingDatabaseManager Instance => s_instance.Value;

		private TrackingDatabaseManager()
		{
		}

		/// <summary>
		/// Throws when a dispatcher is already stored, so a second registration without
		/// UnregisterIpcListener fails before it adds another handler. Locking on the shared Lazy
		/// serializes this check-and-set with UnregisterIpcListener.
		/// </summary>
		public static void RegisterIpcListener(Dispatcher uiDispatcher)
		{
			if (uiDispatcher == null)
			{
				throw new ArgumentNullException("uiDispatcher");
			}
			lock (s_instance)
			{
				if (Instance._uiDispatcher != null)
				{
					throw new InvalidOperationException("Attempting to register IpcListner after it has already been registered.");
				}
				Instance._uiDispatcher = uiDispatcher;
			}
			IpcListener.Register(IpcMessageType.TrackingDatabaseUpdated, IpcProcess.GetType<WorkspaceServicesProcess>(), Instance.IpcMessageHandler);
		}

		/// <summary>
		/// Removes the handler before clearing the dispatcher; a message arriving in between is
		/// still handled while the dispatcher remains set.
		/// </summary>
		public static void UnregisterIpcListener()
		{
			IpcListener.Unregister(IpcMessageType.TrackingDatabaseUpdated, IpcProcess.GetType<WorkspaceServicesProcess>(), Instance.IpcMessageHandler);
			lock (s_instance)
			{
				Instance._uiDispatcher = null;
			}
		}

		public event EventHandler<WorkspaceUpdatedEventArgs> WorkspaceUpdated;

		public event ExternalTemplateChangedHandler ExternalTemplateChanged;

		public event EventHandler<ComponentReferenceManagerTemplatesUpdatedArg> TemplatesUpdated;

		/// <summary>
		/// The component's directory is treated as the workspace folder. The service receives only
		/// file names, and each returned template file name is joined back onto that folder; for
		/// example C:\ws\Panel.cmp queries folder C:\ws with file name Panel.cmp, and a result of
		/// Main.tpl becomes C:\ws\Main.tpl.
		/// </summary>
		public async Task<IEnumerable<TemplateToComponentReference>> GetTemplateToComponentReferencesAsync(string componentFilePath, string componentName, IEnumerable<string> excludedTemplateFilePaths, CancellationToken cancellationToken = default(CancellationToken))
		{
			using (TemplateComponentTrackingClient proxy = new TemplateComponentTrackingClient())
			{
				try
				{
					string workspaceFolderPath = Path.GetDirectoryName(componentFilePath);
					// A path with no directory part, such as a bare file name, yields an empty
					// result without calling the service.
					if (string.IsNullOrEmpty(workspaceFolderPath))
					{
						return Enumerable.Empty<TemplateToComponentReference>();
					}
					return (await proxy.GetComponentTemplateDependenciesAsync(workspaceFolderPath, new List<ComponentIdentifierDTO>
					{
						new ComponentIdentifierDTO
						{
							FileName = Path.GetFileName(componentFilePath),
							Name = componentName
						}
					}, excludedTemplateFilePaths.Select((string t) => Path.GetFileName(t)))).Select((string t) => new TemplateToComponentReference(Path.Combine(workspaceFolderPath, t), false, null, 0))
						.ToList();
				}
				catch
				{
					// Aborts the proxy before the using block disposes it, then rethrows the
					// original exception.
					proxy.Abort();
					throw;
				}
			}
		}

		/// <summary>
		/// Ignores any payload that is not a TrackingDatabaseUpdated. Otherwise it joins the
		/// workspace folder with the affected template and component file names and queues three
		/// events in this order: workspace updated, external template changed, templates updated.
		/// </summary>
		private void IpcMessageHandler(IpcMessage message)
		{
			TrackingDatabaseUpdated trackingDatabaseUpdated = message.Payload as TrackingDatabaseUpdated;
			if (trackingDatabaseUpdated != null)
			{
				DispatchWorkspaceUpdatedEvent(trackingDatabaseUpdated.WorkspaceFolderPath);
				DispatchExternalTemplateChanged(Path.Combine(trackingDatabaseUpdated.WorkspaceFolderPath, trackingDatabaseUpdated.EffectedTemplateFileName));
				DispatchTemplatesUpdated(new ComponentReferenceManagerTemplatesUpdatedArg(new DatabaseUpdateInfo[]
				{
					new DatabaseUpdateInfo
					{
						TemplateFilePath = Path.Combine(trackingDatabaseUpdated.WorkspaceFolderPath, trackingDatabaseUpdated.EffectedTemplateFileName),
						EffectedComponentFilePaths = (from cf in trackingDatabaseUpdated.EffectedComponentFileNames
						select Path.Combine(trackingDatabaseUpdated.WorkspaceFolderPath, cf)).ToArray()
					}
				}));
			}
		}

		private void DispatchWorkspaceUpdatedEvent(string workspaceFolderPath)
		{
			// InvokeAsync queues the event on the UI thread and returns without waiting for
			// handlers; when no dispatcher is registered the event is skipped.
			if (_uiDispatcher != null)
			{
				_uiDispatcher.InvokeAsync(delegate
				{
					this.WorkspaceUpdated?.Invoke(this, new WorkspaceUpdatedEventArgs(workspaceFolderPath));
				});
			}
		}

		private void DispatchExternalTemplateChanged(string templateFilePath)
		{
			// Same dispatcher check and queuing as the workspace event; the full template path is
			// captured for the UI-thread call.
			if (_uiDispatcher != null)
			{
				_uiDispatcher.InvokeAsync(delegate
				{
					this.ExternalTemplateChanged?.Invoke(templateFilePath);
				});
			}
		}

		private void DispatchTemplatesUpdated(ComponentReferenceManagerTemplatesUpdatedArg args)
		{
			// The argument object is built on the calling thread and handed unchanged to the
			// UI-thread handlers.
			if (_uiDispatcher != null)
			{
				_uiDispatcher.InvokeAsync(delegate
				{
					this.TemplatesUpdated?.Invoke(this, args);
				});
			}
		}
	}
}
