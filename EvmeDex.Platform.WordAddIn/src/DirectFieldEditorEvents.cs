/*
 * Declares two Prism pub/sub events, each carrying a DirectFieldEditorRequestContext payload.
 */
using Prism.Events;

using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.WordAddIn
{
	public sealed class DirectFieldEditorShowEvent
		: PubSubEvent<DirectFieldEditorRequestContext>
	{
	}

	public sealed class DirectFieldEditorSizeEvent
		: PubSubEvent<DirectFieldEditorRequestContext>
	{
	}
}
