/*
 * Combines text template, field ID generation and disposal in one contract, and adds a settable
 * PlainTextDocument.
 */
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser.Fields;
using System;

namespace EvmeDex.Platform.Views.Developer
{
	public interface IComponentPropertyTemplateModel : ITextTemplateModel, IFieldIDGenerator, IDisposable
	{
		PlainTextDocument Document { get; set; }
	}
}
