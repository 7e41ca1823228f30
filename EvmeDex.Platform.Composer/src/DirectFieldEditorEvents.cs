using EvmeDex.Platform.Views.Developer;
using Prism.Events;

/* These inherited PubSubEvent classes are public to enable communication between the PlainTextTemplateEditorView control and its subscribers. */

namespace EvmeDex.Platform.Composer
{
    /// <summary>
    /// Published by any requester that wants the direct field editor placed at the caret; the
    /// editor view fills in the position and republishes it as a show event.
    /// </summary>
    public sealed class DirectFieldEditorManualPositionEvent : PubSubEvent<DirectFieldEditorRequestContext>
    {
    }

    public sealed class DirectFieldEditorShowEvent : PubSubEvent<DirectFieldEditorRequestContext>
    {
    }
}
