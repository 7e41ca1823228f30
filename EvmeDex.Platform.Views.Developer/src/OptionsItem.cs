/*
 * Represents one entry of an option list. Setting ItemName parses an underscore marker out of the
 * name to give the item a type-to character. The item exposes Current, Suggested and Chosen flags
 * for binding. HasKeyboardActivatedFocusAndTypeToCharacter combines that character with the state
 * of an assigned focus monitor, and change notification for it is raised whenever the monitor is
 * replaced or reports a change.
 */
using System;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer
{
    public class OptionsItem : BindableBase, IOptionsItem
    {
        string _itemName = "";
        string _typeToCharacter = "";

        public bool _current;

        bool _suggested;
        bool _chosen;

        /// <summary>
        /// Copies the descriptive properties only, so the Current, Suggested and Chosen flags and
        /// the focus monitor start unset. TypeToCharacter is assigned after ItemName, so the copy
        /// ends with the source's key.
        /// </summary>
        public OptionsItem(OptionsItem item)
        {
            ItemName = item.ItemName;
            ItemAltName = item.ItemAltName;
            ImagePath = item.ImagePath;
            GroupName = item.GroupName;
            Advanced = item.Advanced;
            IsGroupPlaceholder = item.IsGroupPlaceholder;
            TypeToCharacter = item.TypeToCharacter;
        }

        public OptionsItem(bool advanced, string groupName)
        {
            Advanced = advanced;
            GroupName = groupName;
        }

        public string ItemName
        {
            get { return _itemName; }
            set { SetItemName(value); }
        }

        // Parse _ out of name and put character immediately thereafter into TypeToCharacter.
        void SetItemName(string name)
        {
            // Examples: "_Date" gives key "D" and name "Date"; "Save__As" gives "Save_As" with no
            // key; "a_b_c" gives key "B" and name "ab_c", since only the first single underscore
            // counts. A trailing lone underscore, as in "A_", has no character after it and stays
            // in the name.
            int underline = -1;
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '_')
                {
                    if (i < name.Length - 1 && name[i+1] == '_')
                    {
                        // This is an escaped '_'. Remove the extra '_'
                        name = name.Remove(i, 1);
                    }
                    else
                    {
                        if (underline == -1)
                        {
                            underline = i;
                        }
                    }
                }
            }
            if (underline != -1 && underline < name.Length - 1)
            {
                TypeToCharacter = name[underline + 1].ToString();
                _itemName = name.Remove(underline, 1);
            }
            else
            {
                _itemName = name;
            }
        }

        public string ItemAltName { get; set; }

        public Uri ImagePath { get; set; }

        public string GroupName { get; set; }

        public bool Advanced { get; set; }

        public bool IsGroupPlaceholder { get; set; }

        public string TypeToCharacter
        {
            // The value is upper-cased when stored and again when read, so a marker before 'd' or
            // 'D' both yield "D".
            get { return _typeToCharacter.ToUpper(); }
            private set
            {
                string tempValue = value.ToUpper();
                if (tempValue != _typeToCharacter)
                {
                    _typeToCharacter = tempValue;
                }
            }
        }

        public bool HasKeyboardActivatedFocusAndTypeToCharacter
        {
            get
            {
                // True only when the item has a key and its monitor reports keyboard-activated
                // focus; with no monitor it is false.
                return TypeToCharacter != "" && HasKeyboardActivatedFocus();
            }
        }

        bool HasKeyboardActivatedFocus()
        {
            if (KeyboardActivatedFocusMonitor == null)
            {
                return false;
            }

            return KeyboardActivatedFocusMonitor.HasKeyboardActivatedFocus;
        }

        public bool Current
        {
            get { return _current; }
            // This setter and the two below notify on every assignment, even when the value is
            // unchanged.
            set
            {
                _current = value;
                RaisePropertyChanged(nameof(Current));
            }
        }

        public bool Suggested
        {
            get => _suggested;
            set
            {
                _suggested = value;
                 RaisePropertyChanged(nameof(Suggested));
            }
        }

        public bool Chosen
        {
            get => _chosen;
            set
            {
                _chosen = value;
                 RaisePropertyChanged(nameof(Chosen));

            }
        }

        private IKeyboardActivatedFocusMonitor _keyboardActivatedFocusMonitor;

        public IKeyboardActivatedFocusMonitor KeyboardActivatedFocusMonitor
        {
            get { return _keyboardActivatedFocusMonitor; }
            set
            {
                if (_keyboardActivatedFocusMonitor != value)
                {
                    _keyboardActivatedFocusMonitor = value;
                    RaisePropertyChanged(nameof(HasKeyboardActivatedFocusAndTypeToCharacter));
                    // This subscribes without unsubscribing from a previous monitor; a null value
                    // is not subscribed.
                    if (_keyboardActivatedFocusMonitor != null)
                        _keyboardActivatedFocusMonitor.HasKeyboardActivatedFocusChanged += KeyboardActivatedFocusMonitor_HasKeyboardActivatedFocusChanged;
                    RaisePropertyChanged(nameof(KeyboardActivatedFocusMonitor));
                }
            }
        }

        /// <summary>
        /// The monitor's flag feeds HasKeyboardActivatedFocusAndTypeToCharacter, so bindings are
        /// told to read it again.
        /// </summary>
        private void KeyboardActivatedFocusMonitor_HasKeyboardActivatedFocusChanged(object sender, HasKeyboardActivatedFocusChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HasKeyboardActivatedFocusAndTypeToCharacter));
        }
    }
}
