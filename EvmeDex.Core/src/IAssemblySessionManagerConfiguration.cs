/*
 * Exposes a flag for always presenting the end of the interview, the URL and path for each runtime
 * version, and the full list of runtimes.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace EvmeDex.Core
{
	public interface IAssemblySessionManagerConfiguration
	{
	  bool AlwaysPresentEndOfInterview { get; }
		Uri GetRuntimeUrl(RuntimeVersion runtimeVersion);
		string GetRuntimePath(RuntimeVersion runtimeVersion);

		IEnumerable<IRuntimeInfo> AllRuntimes { get; }
	}
}
