/*
 * Asynchronously returns strings identifying the open documents of a given FileType.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IGetOpenDocumentsService
	{
		Task<IEnumerable<string>> GetOpenDocumentsAsync(FileType templateType);
	}
}
