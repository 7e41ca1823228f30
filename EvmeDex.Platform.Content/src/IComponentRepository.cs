using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using Component = EvmeDex.Platform.Components.Component;
using ComponentCollection = EvmeDex.Platform.Components.ComponentCollection;
using EvmeDex.Platform.Utility;
using System.Threading;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// Defines a collection of Components as well as the data needed to define how the Components are persisted
    /// in a self-contained repository such as a Template or Library.
    /// </summary>
    public interface IComponentRepository : IComponentCollection, IComponentQuery, IDialogManagement, INotifyPropertyChanged, IDisposable
    {
        #region Informational Properties

        /// <summary>
        /// Gets the absolute path to the Component Repository file/database.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Gets a value indicating how this Component Repository was opened.
        /// </summary>
        AccessMode AccessMode { get; }

        /// <summary>
        /// Gets a value indicating how this Repository's components are managed.
        /// </summary>
        ComponentCollectionMode ComponentCollectionMode { get; }

        /// <summary>
        /// Nullable, so a repository can report that it has no timestamp.
        /// </summary>
        DateTime? TimeStamp { get; }

        bool IsLocked { get; set; }

        /// <summary>
        /// A method rather than a property, so implementations may do work to find the answer.
        /// </summary>
        bool IsRegistered();

        /// <summary>
        /// Two Contains overloads exist: by instance and by name; they may differ when another
        /// component shares the name.
        /// </summary>
        bool Contains(Component component);

        #endregion Informational Properties

        #region Preferences (Properties Associated with the entire Repository)

        /// <summary>
        /// Gets a string property associated with this Component Repository.
        /// </summary>
        string GetStringPreference(string preferenceName, string defaultValue = null);

        /// <summary>
        /// Sets a string property associated with this Component Repository.
        /// </summary>
        void SetStringPreference(string preferenceName, string value);

        /// <summary>
        /// Gets a boolean property associated with this Component Repository.
        /// </summary>
        bool GetBoolPreference(string preferenceName, bool defaultValue = false);

        /// <summary>
        /// Sets a boolean property associated with this Component Repository.
        /// </summary>
        void SetBoolPreference(string preferenceName, bool value);

        /// <summary>
        /// Gets an integer property associated with this Component Repository.
        /// </summary>
        int GetIntPreference(string preferenceName, int defaultValue = 0);

        /// <summary>
        /// Sets an integer property associated with this Component Repository.
        /// </summary>
        void SetIntPreference(string preferenceName, int value);

        /// <summary>
        /// Indicates whether this component repository contains the specified preference.
        /// </summary>
        bool ContainsPreference(string preferenceName);

        /// <summary>
        /// Attempts to remove the specified preference from this component repository.
        /// </summary>
        bool RemovePreference(string preferenceName);

        #endregion Preferences (Properties Associated with the entire Repository)

        #region Repository IO

        /// <summary>
        /// Chooses the format version used by later saves.
        /// </summary>
        SaveAsVersion SaveAsVersion { get; set; }
        bool IsModified { get; set; }

        /// <summary>
        /// Saves any changes made since the last save.
        /// </summary>
        void SaveChanges();

        /// <summary>
        /// Cancellable form of SaveChanges; the token defaults to none.
        /// </summary>
        Task SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken));
        void Refresh();
        void Close();

        #endregion Repository IO

        #region Component Management

        string GetDefaultName(CompType compType);
        void Add(Component component);
        void AddComponentRange(IEnumerable<Component> components);
        void Remove(Component component);
        void Remove(string componentName);
        /// <summary>
        /// Two Create overloads take either a dialog item type or a component type.
        /// </summary>
        Component Create(string componentName, DialogItemType compType);
        Component Create(string componentName, CompType compType);
        bool Contains(string componentName);
        ComponentCollection ComponentCollection { get; }
        /// <summary>
        /// Returns a ComponentCollection separate from the live ComponentCollection property.
        /// </summary>
        ComponentCollection Snapshot();
        IEnumerable<VariableDictionaryEntry> VariableDictionary { get; }

        #endregion Component Management

        #region Undo

        /// <summary>
        /// Returned disposables mark a scope; disposing them ends the changed or undo group, so
        /// wrap them in using blocks to keep groups balanced.
        /// </summary>
        IDisposable ChangedGroup();

        bool UndoEnabled { get; set; }
        UndoStatus GetUndoStatus();
        /// <summary>
        /// The message is optional and defaults to null.
        /// </summary>
        IDisposable UndoGroup(string msg = null);

        bool CanUndo { get; }
        /// <summary>
        /// Count defaults to one step; UndoAll and RedoAll exist for the full history.
        /// </summary>
        void Undo(int count = 1);
        void UndoAll();
        bool CanRedo { get; }
        void Redo(int count = 1);
        void RedoAll();
        void ClearUndo();

        event EventHandler CanUndoChanged;
        event EventHandler CanRedoChanged;
        event EventHandler UndoItemAdded;
        /// <summary>
        /// Reports components undone individually, separately from the general Changed event.
        /// </summary>
        event EventHandler<ComponentUndoneEventArgs> ComponentsUndone;

        #endregion Undo

        #region Events

        /// <summary>
        /// Raised when IsModified flips, so saving or editing can refresh UI state.
        /// </summary>
        event EventHandler IsModifiedChanged;
        event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
        event EventHandler Changed;

        #endregion Events

        #region Descriptors

        IComponentDescriptor GetDescriptor(Component component);

        #endregion Descriptors
    }
}
