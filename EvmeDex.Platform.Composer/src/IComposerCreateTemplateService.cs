using System.Threading.Tasks;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Composer
{
	/// <summary>
	/// Composer's template creation: besides blocking and allowing background translation, it
	/// creates an inserted template from a range of an open plain-text template.
	/// </summary>
	internal interface IComposerCreateTemplateService : ICreateTemplateService
	{
		Task CreateInsertedTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties,
			PlainTextTemplateModel model, int rangeStart, int rangeEnd);
	}
}
