using System;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// Defines a Component Descriptor that is associated with an Component Answer Source Item belonging to a
    /// component.
    /// </summary>
    public interface IComponentDescriptor
    {
        #region Properties

        /// <summary>
        /// Descriptor properties expose the component's identity and the access and collection mode
        /// of its repository without loading the component; only IsOverride can be written.
        /// </summary>
        string Name { get; }
        CompType Type { get; }
        ValType ValueType { get; }
        AccessMode AccessMode { get; }
        ComponentCollectionMode ComponentCollectionMode { get; }
        bool IsOverride { get; set; }
        string FilePath { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Asynchronous form of GetComponent; attachToCollection has the same meaning and default.
        /// </summary>
        Task<Component> GetComponentAsync(bool attachToCollection = true);

        /// <summary>
        /// Retrieves the component mapped to this component descriptor.
        /// </summary>
        /// <param name="attachToCollection">
        /// true if the returned component should be attached to a component collection; false otherwise.
        /// </param>
        Component GetComponent(bool attachToCollection = true);

        #endregion Methods
    }
}
