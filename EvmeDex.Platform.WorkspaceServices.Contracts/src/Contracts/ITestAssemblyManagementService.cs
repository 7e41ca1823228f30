using System.ServiceModel;
using System.Threading.Tasks;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.WorkspaceServices.Contracts
{
	/// <summary>
	/// Interface for managing test assembly sessions
	/// </summary>
	[ServiceContract()]
	public interface ITestAssemblyManagementService
	{
		/// <summary>
		/// Async call to create a test assembly session
		/// </summary>
		/// <param name="workspaceFolderPath"></param>
		/// <param name="templateFileName"></param>
		/// <param name="answers"></param>
		/// <param name="presentInterview"></param>
		/// <returns>
		/// Object holding the session ID, and the ObmeRel RESTful interview URL if <paramref name="presentInterview"/>
		/// is <c>true</c>
		/// </returns>
		[OperationContract]
		Task<CreateAssemblySessionResultDTO> CreateAssemblySessionAsync(
			string workspaceFolderPath,
			string templateFileName,
			string answers,
			bool presentInterview);

		/// <summary>
		/// Async call to clean up a test assembly session
		/// </summary>
		/// <param name="sessionID"></param>
		[OperationContract]
		Task DestroyAssemblySessionAsync(string sessionID);

		/// <summary>
		/// Async call to retrieve the current answer list
		/// </summary>
		/// <param name="sessionId"></param>
		/// <returns>XML string containing answers</returns>
		[OperationContract]
		Task<string> GetAnswersAsync(string sessionId);
	}
}
