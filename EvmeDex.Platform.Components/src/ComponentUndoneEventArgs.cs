using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// Event args package for ComponentLibrary.CollectionUndone event
    /// </summary>
    public class ComponentUndoneEventArgs : EventArgs
    {
        private UndoneEventArgs _args;
        private string _propName;
        private string _compName;
        private Component _component;
        private ComponentCollection _collection;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">args from EvmeDex.Platform.Utility</param>
        public ComponentUndoneEventArgs(UndoneEventArgs args)
        {
            _args = args;

            // Property and collection records are checked first; the target-type checks below
            // apply only to other kinds.
            if (args.Kind == UndoneKind.Property)
            {
                Kind = ComponentUndoneKind.Property;
            }
            else if (args.Kind == UndoneKind.Collection)
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // The record holds the change that applying it reverses, on undo and redo
                        // alike (undoing an add records a Remove for its redo), so the reported
                        // kind is the opposite of the recorded action: an applied Add gives RemoveItem.
                        Kind = ComponentUndoneKind.ItemRemove;
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        Kind = ComponentUndoneKind.ItemAdd;
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        Kind = ComponentUndoneKind.ItemReplace;
                        break;
                    case NotifyCollectionChangedAction.Move:
                        Kind = ComponentUndoneKind.ItemMove;
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        Kind = ComponentUndoneKind.ItemReset;
                        break;
                }
            }
            else if (args.Target is Component)
            {
                _component = (Component)args.Target;
                _compName = _component.Name;
                _collection = _component.CompLib;

                // A ValType value is reported as a change of the "ValType" property, whatever the
                // hint says.
                if (args.Val is ValType)
                {
                    Kind = ComponentUndoneKind.Property;
                    _propName = "ValType";
                }
                else
                {
                    // Hint is read with .Value, so a component record without a hint would throw
                    // here. Only the set and remove hints are mapped; any other value leaves Kind
                    // at its default.
                    switch ((ComponentUndoneKind)args.Hint.Value)
                    {
                        case ComponentUndoneKind.ComponentSetProperty:
                            Kind = args.IsUndone ? ComponentUndoneKind.ComponentRemoveProperty : ComponentUndoneKind.ComponentSetProperty;
                            break;
                        case ComponentUndoneKind.ComponentRemoveProperty:
                            Kind = args.IsUndone ? ComponentUndoneKind.ComponentSetProperty : ComponentUndoneKind.ComponentRemoveProperty;
                            break;
                    }
                    // A property value may arrive as a key/value pair, in which case the key is
                    // the property name; otherwise it is taken as a plain string.
                    if (args.Val is KeyValuePair<string, string>)
                    {
                        _propName = ((KeyValuePair<string, string>)args.Val).Key;
                    }
                    else
                    {
                        _propName = args.Val as string;
                    }
                }

            }
            else if (args.Target is ComponentCollection)
            {
                switch ((ComponentUndoneKind)args.Hint.Value)
                {
                    case ComponentUndoneKind.AddComponent:
                        // As with item changes, applying the record reverses the recorded action:
                        // an applied AddComponent reports RemoveComponent.
                        Kind = ComponentUndoneKind.RemoveComponent;
                        break;
                    case ComponentUndoneKind.RemoveComponent:
                        Kind = ComponentUndoneKind.AddComponent;
                        break;
                }

                _collection = (ComponentCollection)args.Target;
                if (args.Val is Component)
                {
                    _component = (Component)args.Val;
                    _compName = _component.Name;
                }
                else
                {
                    // When the value is not a Component, it is read as the component's name, and
                    // the component itself stays unresolved until asked for.
                    _compName = args.Val as string;
                }
            }
        }

        /// <summary>
        /// Is this an undo (if false, then it's a redo)
        /// </summary>
        public bool IsUndone => _args.IsUndone;

        /// <summary>
        /// Kind of change that was undone
        /// </summary>
        public ComponentUndoneKind Kind { get; private set; }

        /// <summary>
        /// Replacement for the source of the event
        /// </summary>
        public string Message => _args.Message;

        /// <summary>
        /// The component collection that contains the affected object
        /// </summary>
        public ComponentCollection Collection
        {
            get
            {
                // This is resolved lazily through Component, which may set _collection as it runs.
                if (_collection == null && Component != null)
                {
                    _collection = Component.CompLib;
                }
                return _collection;
            }
        }

        /// <summary>
        /// The component that was changed
        /// </summary>
        public Component Component
        {
            get
            {
                if (_component == null)
                {
                    // Walks up the Owner chain from the target to the nearest Component or
                    // ComponentCollection. If a collection is reached first, only the collection
                    // is set and the component stays null.
                    IUndoable target = _args.Target as IUndoable;
                    while (target != null)
                    {
                        if (target is Component)
                        {
                            _component = (Component)target;
                            _collection = _component.CompLib;
                            break;
                        }
                        if (target is ComponentCollection)
                        {
                            _collection = (ComponentCollection)target;
                            break;
                        }
                        target = target.Owner;
                    }
                }
                // The search is repeated on every call while the result is null.
                return _component;
            }
        }

        /// <summary>
        /// The path to the component that was changed, using pseudo labels if necessary
        /// </summary>
        public Component[] ComponentLocation => Component == null ? null : Collection.FindComponentLocation(Component);

        /// <summary>
        /// The object that the undoable change happened to
        /// </summary>
        public object Target => _args.Target;

        /// <summary>
        /// The name of the component to which the action applies, if component name makes any sense to report
        /// </summary>
        public string CompName
        {
            get
            {
                // Falls back to the resolved component's name, and stays null if no component is
                // found.
                if (_compName == null)
                {
                    Component component = Component;
                    _compName = component?.Name;
                }
                return _compName;
            }
        }

        /// <summary>
        /// Name of the property that changed, if any
        /// </summary>
        public string PropName
        {
            get
            {
                if (_propName == null)
                {
                    _propName = _args.PropName;
                    // Internal property names are mapped to the public ones, so handlers see
                    // "Prompt" or "Title".
                    if (_propName == "InternalPrompt")
                    {
                        _propName = "Prompt";
                    }
                    else if (_propName == "InternalTitle")
                    {
                        _propName = "Title";
                    }
                }
                return _propName;
            }
        }

        /// <summary>
        /// The old property value
        /// </summary>
        public object OldVal => _args.OldVal;

        /// <summary>
        /// The new property value
        /// </summary>
        public object NewVal => _args.NewVal;

        /// <summary>
        /// Returned index, if supplied, otherwise, -1
        /// </summary>
        public int Index => _args.Index ?? -1;
    }
}
