using System;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	/// <summary>
	/// DTO that holds the result of a call to 
	/// <see cref="ITestAssemblyManagementService.CreateAssemblySessionAsync(string, string, string, bool)">ITestAssemblyManagementService.CreateSessionAsync</see>
	/// </summary>
	public class CreateAssemblySessionResultDTO
	{
		/// <summary>
		/// Identifier for the session that can be used to access the session with other methods of
		/// <see cref="ITestAssemblyManagementService">the interface</see>
		/// </summary>
		public string SessionID { get; set; }

		/// <summary>
		/// URL that has been assigned for accessing the ObmeRel document assembly interview mode. May be null.
		/// </summary>
		/// <remarks>
		/// Only populated if requested during session creation.
		/// </remarks>
		public Uri InterviewUrl { get; set; }
	}
}
