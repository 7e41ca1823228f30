/*
 * Extension methods that wrap either repository context kind in a new EditorComponentContext, so
 * each call returns a fresh adapter; a null context makes the constructor throw
 * ArgumentNullException.
 */
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Controls
{
    public static class EditorComponentContextExtensions
    {
        public static IEditorComponentContext GetEditorContext(this ITemplateRepositoryContext context)
        {
            return new EditorComponentContext(context);
        }
        public static IEditorComponentContext GetEditorContext(this IComponentRepositoryContext context)
        {
            return new EditorComponentContext(context);
        }
    }
}
