namespace EvmeDex.Platform.Ipc
{
	/// <summary>
	/// The messages the programs send each other; sender and receiver of one message use one name.
	/// </summary>
	public enum IpcMessageType
	{
		Listening,
		GetWorkspaceServicesBaseUrl,
		GetWorkspaceServicesBaseUrlSuccess,
		ChangeWorkingFolderRequest,
		ChangeWorkingFolderResponse,
		OpenWorkspace,
		OpenWorkspaceSuccess,
		TemplateAdded,
		TemplateChanged,
		TemplateDeleted,
		TrackingDatabaseUpdated,
		PackageCreationStatusChanged,
		PackageCreationProgressChanged,
		SCFileStatusChanged,
		EditTemplateRequest,
		EditTemplateResponse,
		FindReplaceRefsRequest,
		FindReplaceRefsResponse,
		FindReplaceRefsResult,
		GoToParserErrorRequest,
		EditComponentRequest,
		RefreshAssemblyWindow,
		DisplayAssemblyWindowError,
		DeveloperCreate,
		WordOpenDocuments,
		AcInvalidateImages,
	}
}
