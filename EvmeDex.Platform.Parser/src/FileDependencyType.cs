namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// The purpose a <see cref="FileDependency"/> serves for a template (written to and read from the template manifest).
	/// </summary>
	public enum FileDependencyType
	{
		NoDependency,
		ConfigFile,
		BaseCmpFile,
		PointedToCmpFile,
		TemplateInsert,
		ClauseInsert,
		ClauseLibraryInsert,
		ImageInsert,
		InterviewImage,
		Assemble,
		AssembleWithInterview,
		PublisherMapFile,
		UserMapFile,
		AdditionalTemplate,
		AdditionalFile,
		// Files generated for a template: its JavaScript interview and its template manifest.
		Interview,
		Manifest
	}
}
