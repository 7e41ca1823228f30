/*
 * Registers test files by path and shows a test browser for one of them, given a title and
 * translation metadata.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EvmeDex.Platform.Parser;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	public interface ITestBrowserService : IDisposable
	{
		void Add(string testFilePath);

		void Remove(string testFilePath);

		Task ShowTestBrowserAsync(string testFilePath, string testTitle, IEnumerable<TranslationMetadata> translationMetadata);
	}
}
