/*
 * Declares six QueryComponents overloads that filter component descriptors by a match string, a
 * CompMask, a ValueMask or a combination of them, each returning an IQueryResult of descriptors.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// Defines the interface for querying a collection of components.
    /// </summary>
    public interface IComponentQuery
    {
        /// <summary>
        /// The constraints parameter is optional in every overload and defaults to null, so callers
        /// can pass only the filter arguments.
        /// </summary>
        IQueryResult<IComponentDescriptor> QueryComponents(string matchString, IQueryConstraints<IComponentDescriptor> constraints = null);

        IQueryResult<IComponentDescriptor> QueryComponents(CompMask componentTypes, IQueryConstraints<IComponentDescriptor> constraints = null);

        IQueryResult<IComponentDescriptor> QueryComponents(string matchString, CompMask componentTypes, IQueryConstraints<IComponentDescriptor> constraints = null);

        IQueryResult<IComponentDescriptor> QueryComponents(ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null);

        IQueryResult<IComponentDescriptor> QueryComponents(CompMask componentTypes, ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null);

        /// <summary>
        /// This is the only overload that takes all three filters together.
        /// </summary>
        IQueryResult<IComponentDescriptor> QueryComponents(string matchString, CompMask componentTypes, ValueMask valueTypes, IQueryConstraints<IComponentDescriptor> constraints = null);
    }
}
