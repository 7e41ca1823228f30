/*
 * Calls a WCF client to turn background translation of one template in a workspace folder on or
 * off. Each public call first throws if the object is disposed, then checks both strings, then
 * makes sure the client is usable before it starts the call asynchronously. The client is created
 * on first use and kept for later calls. Dispose shuts the client down, and any call after that
 * throws ObjectDisposedException.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.WorkspaceServices.Client.Proxies;

namespace EvmeDex.Platform.Views.Developer
{
	public abstract class CreateTemplateService : ICreateTemplateService, IDisposable
	{
		public Task AllowBackgroundTranslationAsync( string workspaceFolderPath, string templateFileName )
		{
			ThrowIfDisposed();
			if ( workspaceFolderPath == null )
				throw new ArgumentNullException( "workspaceFolderPath" );
			// Null is checked first so it raises ArgumentNullException; empty and whitespace-only
			// paths are then rejected separately.
			if ( String.IsNullOrWhiteSpace( workspaceFolderPath ) )
				throw new ArgumentException( "Cannot be an empty string.", "workspaceFolderPath" );

			if ( templateFileName == null )
				throw new ArgumentNullException( "templateFileName" );
			if ( String.IsNullOrWhiteSpace( templateFileName ) )
				throw new ArgumentException( "Cannot be an empty string.", "templateFileName" );

			ResetServiceClientIfFaulted();

			// The single file name is wrapped in a one-element array for this call, while the
			// disable call takes the name directly.
			return _devSvcClient.EnableTemplateTranslationAsync( workspaceFolderPath, new[] { templateFileName }, true );
		}

		public Task BlockBackgroundTranslationAsync( string workspaceFolderPath, string templateFileName )
		{
			ThrowIfDisposed();
			if ( workspaceFolderPath == null )
				throw new ArgumentNullException( "workspaceFolderPath" );
			if ( String.IsNullOrWhiteSpace( workspaceFolderPath ) )
				throw new ArgumentException( "Cannot be an empty string.", "workspaceFolderPath" );

			if ( templateFileName == null )
				throw new ArgumentNullException( "templateFileName" );
			if ( String.IsNullOrWhiteSpace( templateFileName ) )
				throw new ArgumentException( "Cannot be an empty string.", "templateFileName" );

			ResetServiceClientIfFaulted();

			return _devSvcClient.DisableTemplateTranslationAsync( workspaceFolderPath, templateFileName );
		}

		public void Dispose()
		{
			Dispose( true );
		}

		protected virtual void Dispose( bool disposing )
		{
			if ( !_disposed )
			{
				if ( disposing )
				{
					if ( _devSvcClient != null )
					{
						if ( _devSvcClient.State == CommunicationState.Opened )
						{
							// A failing Close falls back to Abort, so the channel is still torn
							// down.
							try
							{
								_devSvcClient.Close();
							}
							catch
							{
								_devSvcClient.Abort();
							}
						}
						else
						{
							_devSvcClient.Abort();
						}
						_devSvcClient = null;
					}
				}
				// This flag is set even when disposing is false, so a second Dispose does nothing.
				_disposed = true;
			}
		}

		protected void ThrowIfDisposed()
		{
			if ( _disposed )
				throw new ObjectDisposedException( "Attempt to use a Disposed() '" + this.GetType().FullName + "'." );
		}

		/// <summary>
		/// A faulted channel cannot be reused, so it is aborted and replaced. A null client gets a
		/// new one, and any other state keeps the existing client.
		/// </summary>
		private void ResetServiceClientIfFaulted()
		{
			if ( _devSvcClient != null )
			{
				if ( _devSvcClient.State == CommunicationState.Faulted )
				{
					_devSvcClient.Abort();
				}
				else
				{
					return;
				}
			}
			_devSvcClient = new TemplateComponentTrackingClient();
		}

		private TemplateComponentTrackingClient _devSvcClient;
		private bool _disposed;
	}
}
