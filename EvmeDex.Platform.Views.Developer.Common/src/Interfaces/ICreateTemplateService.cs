/*
 * Pairs calls that allow and block background translation of one template, named by workspace
 * folder and file name; the service is disposable.
 */
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface ICreateTemplateService : IDisposable
	{
		Task AllowBackgroundTranslationAsync(string workspaceFolderPath, string templateFileName);
		Task BlockBackgroundTranslationAsync(string workspaceFolderPath, string templateFileName);
	}
}
