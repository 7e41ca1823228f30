/*
 * Declares a disposable pipeline contract whose single asynchronous call assembles a document from
 * a template path and answer set, and can be cancelled through the token.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Parser;

using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Core.Assembler.Pipelines
{
	public interface IAssemblyPipeline:
		IDisposable
	{
		Task<AssemblyPipelineResult> AssembleDocument( string templateFilePath, IAnswerSet answerSet, AssemblyOptions assemblyOptions, MarkedVariables markedVariables, IList<HDContext> assemblePaths, HDStringTable insertPaths, IList<RepeatContext> repeatContext, CancellationToken cancellationToken );
	}
}
