namespace EvmeDex.Platform
{
	/// <summary>
	/// HDTopics enum - enumerates the HTML Help file that is displayed an F1 is clicked in a given application
	/// </summary>
	public enum HDHelp
	{
		// Numbers must match what's in HDHelpWinForms.cs

		Author_Main                  = 1000,	// clicked F1 in HDAuthor
		/// <summary>
		/// Takes 1001 implicitly. Entries added to a block must stay below the next thousand.
		/// </summary>
		Author_ImportDeveloperTemplates,

		Composer_Main                = 2000,	// clicked F1 in HDComposeOBJ

		Word_Main                    = 3000,	// clicked F1 in HDWord

		ComponentStudio_Main         = 4000,	// clicked F1 in HDComponentStudio

		Automator_Main               = 5000		// clicked F1 in HDAutomator
	}
}
