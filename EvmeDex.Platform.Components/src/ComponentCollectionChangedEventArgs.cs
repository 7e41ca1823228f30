using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// Event args for a change to a component collection
    /// </summary>
    public class ComponentCollectionChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor for when a whole collection has changed
        /// </summary>
        /// <param name="action">reset action</param>
        /// <param name="tags">tags, if any, that were applied prior to the change</param>
        public ComponentCollectionChangedEventArgs(ComponentCollectionChangedAction action, IEnumerable<object> tags = null)
        {
            Action = action;
            // A null tag list becomes an empty sequence, so handlers can enumerate Tags without a
            // null check.
            Tags = tags ?? Enumerable.Empty<object>();
        }

        /// <summary>
        /// Constructor for a change to a single item in a collection
        /// </summary>
        /// <param name="action">add/remove/etc...</param>
        /// <param name="changedItem">item that changed, if any</param>
        /// <param name="tags">tags, if any, that were applied prior to the change</param>
        public ComponentCollectionChangedEventArgs(ComponentCollectionChangedAction action, Component changedItem, IEnumerable<object> tags = null)
        {
            // Item stays null when the change has no single item; handlers should check it before
            // use.
            Action = action;
            Item = changedItem;
            Tags = tags ?? Enumerable.Empty<object>();
        }

        /// <summary>
        /// Constructor for a change of a property this component
        /// </summary>
        /// <param name="action">property change</param>
        /// <param name="propName">name of property that changed</param>
        /// <param name="tags">tags, if any, that were applied prior to the change</param>
        public ComponentCollectionChangedEventArgs(ComponentCollectionChangedAction action, string propName, IEnumerable<object> tags = null)
        {
            // Only the property name is recorded here; Item stays null, so the component must be
            // found some other way.
            Action = action;
            PropName = propName;
            Tags = tags ?? Enumerable.Empty<object>();

        }

        /// <summary>
        /// The theoretically all encompassing action of the change
        /// </summary>
        public ComponentCollectionChangedAction Action { get; }

        /// <summary>
        /// The item that changed in some way
        /// </summary>
        public Component Item { get; }

        /// <summary>
        /// The propert name that changed on a component in the collection
        /// </summary>
        public string PropName { get; }

        /// <summary>
        /// The list of tags that were applied at the time of this event
        /// </summary>
        public IEnumerable<object> Tags { get; }
    }
}
