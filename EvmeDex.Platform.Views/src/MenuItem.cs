/*
 * Bindable context-menu entry built from a MenuItemType. The main constructor looks up a localized
 * display name and gesture text for the type, then stores the command, image and child items. The
 * parameterless constructor produces a separator, and the static Separator field holds one shared
 * instance of it. Apart from Visibility, which raises change notification only when its value
 * actually changes, the properties are fixed at construction. The one exception is CommandName,
 * which remains publicly settable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.LocalResources;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views
{
    public class MenuItem : BindableBase
    {
        /// <summary>
        /// The seven listed types map to resource strings; any other type, Separator included,
        /// falls back to the enum name, so MenuItemType.Separator yields "Separator".
        /// </summary>
        private static string MenuItemTypeToCommandName(MenuItemType type)
        {
            switch (type)
            {
                case MenuItemType.Edit:
                    return ComponentsViewResources.Edit;

                case MenuItemType.Cut:
                    return ComponentsViewResources.Cut;

                case MenuItemType.Copy:
                    return ComponentsViewResources.Copy;

                case MenuItemType.Paste:
                    return ComponentsViewResources.Paste;

                case MenuItemType.Delete:
                    return ComponentsViewResources.Delete;

                case MenuItemType.Rename:
                    return ComponentsViewResources.Rename;

                case MenuItemType.Duplicate:
                    return ComponentsViewResources.Duplicate;

                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// Types without a shortcut get an empty string rather than null, so a bound gesture label
        /// simply shows nothing.
        /// </summary>
        private static string MenuItemTypeToCommandGesture(MenuItemType type)
        {
            switch (type)
            {
                case MenuItemType.Edit:
                    return ComponentsViewResources.EditGesture;

                case MenuItemType.Rename:
                    return ComponentsViewResources.RenameGesture;

                case MenuItemType.Duplicate:
                    return ComponentsViewResources.DuplicateGesture;

                case MenuItemType.Cut:
                    return ComponentsViewResources.CutGesture;

                case MenuItemType.Copy:
                    return ComponentsViewResources.CopyGesture;

                case MenuItemType.Paste:
                    return ComponentsViewResources.PasteGesture;

                case MenuItemType.Delete:
                    return ComponentsViewResources.DeleteGesture;

                default:
                    return string.Empty;
            }
        }

        public MenuItem()
        {
            Type = MenuItemType.Separator;
        }

        public MenuItem(MenuItemType type, ICommand command, Uri imageUri, params MenuItem[] childItems)
        {
            string commandName = MenuItemTypeToCommandName(type);

            // The default branch never returns null, so this throws only when a resource lookup
            // returns null.
            if (commandName == null)
                throw new ArgumentNullException("commandName");

            if (command == null)
                throw new ArgumentNullException("command");

            CommandName = commandName;
            CommandGesture = MenuItemTypeToCommandGesture(type);
            Command = command;
            ImageUri = imageUri;
            // The params array is copied into a new list, and an explicit null becomes an empty
            // list. Only the parameterless constructor leaves ChildItems null.
            ChildItems = childItems != null ? childItems.ToList() : new List<MenuItem>();
            Type = type;
        }

        public MenuItemType Type { get; private set; }

        /// <summary>
        /// Publicly settable, with no change notification raised on assignment.
        /// </summary>
        public string CommandName { get; set; }

        public string CommandGesture { get; private set; }

        public ICommand Command { get; private set; }

        public Uri ImageUri { get; private set; }

        public IList<MenuItem> ChildItems { get; private set; }

        public bool IsSeparator { get { return Type == MenuItemType.Separator; } }

        /// <summary>
        /// One instance shared wherever a separator is placed, with a null Command and null
        /// ChildItems.
        /// </summary>
        public static readonly MenuItem Separator = new MenuItem();

        /// <summary>
        /// Starts as Visible, the zero value of the Visibility enum.
        /// </summary>
        private Visibility visibility;

        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    RaisePropertyChanged(nameof(Visibility));
                }
            }
        }
    }
}
