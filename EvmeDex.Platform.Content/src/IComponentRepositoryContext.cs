using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Components;
using Component = EvmeDex.Platform.Components.Component;
using ComponentCollection = EvmeDex.Platform.Components.ComponentCollection;
using System.Threading;
using EvmeDex.Platform.Answers;
using Validation;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// A Component Repository Context is used to reference a <see cref="IComponentRepository"/> within a
    /// <see cref="IComponentContext"/>.
    ///
    /// Components can be referenced to other components or components within other component repositories.
    /// Of course, component references can only reference other components within these repositories if
    /// <see cref="AccessMode"/> allows it.
    /// </summary>
    public interface IComponentRepositoryContext : IComponentContext, IComponentQuery, IDialogManagement, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets a value indicating how this Component Repository was opened.
        /// </summary>
        AccessMode AccessMode { get; }

        /// <summary>
        /// The repository this context wraps; SharedRepositories lists further repositories whose
        /// components may be referenced, subject to AccessMode.
        /// </summary>
        IComponentRepository Repository { get; }

        IEnumerable<IComponentRepository> SharedRepositories { get; }

        /// <summary>
        /// Unlike the repository's Snapshot, this returns a context rather than a component
        /// collection.
        /// </summary>
        IComponentContext Snapshot();

        #region Repository IO

        /// <summary>
        /// Read-only here, whereas IComponentRepository lets IsModified be set.
        /// </summary>
        bool IsModified { get; }

        void SaveChanges();

        Task SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken));

        void Refresh();

        /// <summary>
        /// Returns a string, presumably the path of the written recovery file, kept separate from
        /// SaveChanges so recovery writes do not replace the normal save.
        /// </summary>
        string WriteRecoveryComponentFile();

        void Close();

        #endregion Repository IO

        #region Events

        /// <summary>
        /// This event is fired whenever one or more components are specifically undone. In other words, if a group of
        /// actions is undone (such as deleting a component and updating a rule referencing that component), this event
        /// will be fired only for the specific action (i.e. deleting that component), not (in this example) for updating
        /// the rule. Note that this event is also not fired when multiple undo operations (i.e. UndoGroup) are used.
        /// This event will not be fired unless the undo action is called directly after editing the components, any
        /// further changes to the component repository will trigger the old version of this event where the whole
        /// repository is updated from. The event is fired before any
        /// changes are written to the .rdx XML used by the model, so <see cref="ComponentsUndone"/> will be fired before
        /// the <see cref="ComponentCollectionChanged"/> event.
        /// </summary>
        event EventHandler<ComponentUndoneEventArgs> ComponentsUndone;

        event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
        event EventHandler Changed;

        #endregion Events

        #region IDisposable

        /// <summary>
        /// Lets callers check the state before use, since Close and Dispose may both end the
        /// context.
        /// </summary>
        bool IsDisposed { get; }

        #endregion IDisposable

        /// <summary>
        /// Same lookup as the repository method, exposed at context level.
        /// </summary>
        IComponentDescriptor GetDescriptor(Component component);
    }
}
