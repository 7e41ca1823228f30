using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Content
{
    public static class ComponentRepositoryContextExtensions
    {
        /// <summary>
        /// Finds the named child component of the specified parent if not null, falling back to the root components when none is found.
        /// </summary>
        public static Component FindComponent(this IComponentRepositoryContext context, string name, Component parent)
        {
            // A null parent or an unmatched child both fall through to a root search; the context
            // must also implement IComponentCollection or the cast throws.
            return parent?.FindChildComponent(name) ?? ((IComponentCollection)context).FindComponent(name);
        }
    }
}
