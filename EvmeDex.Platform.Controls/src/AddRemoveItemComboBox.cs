/*
 * A watermark combo box whose editable text box gets its own context menu with Cut, Copy and
 * Paste, a separator, and two items whose header and command come from four dependency properties.
 * OnApplyTemplate builds the menu and keeps the two bindable items in fields. The property-changed
 * callbacks copy new values onto those items once they exist. Before the template is applied,
 * OnApplyTemplate reads the current property values instead. When a context menu opens,
 * OnContextMenuOpening re-queries the three text commands, so their enabled state matches the
 * current selection and clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;
using System.Collections.Generic;
using Prism.Commands;
using System;
using EvmeDex.Platform.Controls.LocalResources;
namespace EvmeDex.Platform.Controls
{
    public class AddRemoveItemComboBox : WatermarkComboBox
    {
        /// <summary>
        /// Read only by the Paste command's can-execute check, which asks it whether the clipboard
        /// holds text.
        /// </summary>
        private IClipboardManager _clipboardManager = new ClipboardManager();

        /// <summary>
        /// Defaults to null, and each change goes through the matching callback below; the other
        /// three properties follow the same pattern for the add command and the remove header and
        /// command.
        /// </summary>
        public static readonly DependencyProperty AddItemHeaderProperty =
            DependencyProperty.Register("AddItemHeader", typeof(object), typeof(AddRemoveItemComboBox),
            new PropertyMetadata(null, new PropertyChangedCallback(AddItemHeaderChanged)));
        public static readonly DependencyProperty AddItemCommandProperty =
            DependencyProperty.Register("AddItemCommand", typeof(ICommand), typeof(AddRemoveItemComboBox),
            new PropertyMetadata(null, new PropertyChangedCallback(AddItemCommandChanged)));
        public static readonly DependencyProperty RemoveItemHeaderProperty =
            DependencyProperty.Register("RemoveItemHeader", typeof(object), typeof(AddRemoveItemComboBox),
            new PropertyMetadata(null, new PropertyChangedCallback(RemoveItemHeaderChanged)));
        public static readonly DependencyProperty RemoveItemCommandProperty =
            DependencyProperty.Register("RemoveItemCommand", typeof(ICommand), typeof(AddRemoveItemComboBox),
            new PropertyMetadata(null, new PropertyChangedCallback(RemoveItemCommandChanged)));

        /// <summary>
        /// Before OnApplyTemplate has run, _addItemMenuItem is null and the new header is dropped
        /// here. It still reaches the menu, because OnApplyTemplate reads AddItemHeader when it
        /// creates the item.
        /// </summary>
        private static void AddItemHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var arc = d as AddRemoveItemComboBox;
            MenuItem addItemItem = arc._addItemMenuItem;
            if (addItemItem != null)
                addItemItem.Header = e.NewValue;
        }

        /// <summary>
        /// Same forwarding as the header callback; if the template has not been applied yet, the
        /// command is picked up later from AddItemCommand.
        /// </summary>
        private static void AddItemCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var arc = d as AddRemoveItemComboBox;
            MenuItem addItemItem = arc._addItemMenuItem;
            if (addItemItem != null)
                addItemItem.Command = e.NewValue as ICommand;
        }

        private static void RemoveItemHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var arc = d as AddRemoveItemComboBox;
            MenuItem removeItemItem = arc._removeItemMenuItem;
            if (removeItemItem != null)
                removeItemItem.Header = e.NewValue;
        }

        private static void RemoveItemCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var arc = d as AddRemoveItemComboBox;
            MenuItem removeItemItem = arc._removeItemMenuItem;
            if (removeItemItem != null)
                removeItemItem.Command = e.NewValue as ICommand;
        }

        /// <summary>
        /// Holds the Cut, Copy and Paste commands. It stays null until a template with a TextBox
        /// part has been applied, which is why OnContextMenuOpening checks it.
        /// </summary>
        private List<DelegateCommand> _textBoxCommands;
        /// <summary>
        /// Set only by OnApplyTemplate; the property callbacks write to these two items, so they
        /// must point at the items currently in the menu.
        /// </summary>
        private MenuItem _addItemMenuItem;
        private MenuItem _removeItemMenuItem;

        public object AddItemHeader
        {
            get { return GetValue(AddItemHeaderProperty); }
            set { SetValue(AddItemHeaderProperty, value); }
        }

        public ICommand AddItemCommand
        {
            get { return (ICommand)GetValue(AddItemCommandProperty); }
            set { SetValue(AddItemCommandProperty, value); }
        }

        public object RemoveItemHeader
        {
            get { return GetValue(RemoveItemHeaderProperty); }
            set { SetValue(RemoveItemHeaderProperty, value); }
        }

        public ICommand RemoveItemCommand
        {
            get { return (ICommand)GetValue(RemoveItemCommandProperty); }
            set { SetValue(RemoveItemCommandProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no part by this name, or the part is not a TextBox, no menu is
            // built and the command list and menu item fields keep their earlier values.
            var tb = GetTemplateChild("PART_EditableTextBox") as TextBox;

            if (tb != null) {
                var cm = new ContextMenu();
                _textBoxCommands = new List<DelegateCommand>();

                // Each '|' in the resource text becomes a tab character in the menu header.
                var cmi = new MenuItem() { Header = ControlsResources.CutCommand.Replace('|', '\t') };
                // Cut and Copy are enabled only while text is selected; a selection length of 0
                // disables them.
                var cmd = new Prism.Commands.DelegateCommand(tb.Cut, () => tb.SelectionLength > 0);
                cmi.Command = cmd;
                _textBoxCommands.Add(cmd);
                cm.Items.Add(cmi);

                cmi = new MenuItem() { Header = ControlsResources.CopyCommand.Replace('|', '\t') };
                cmd = new Prism.Commands.DelegateCommand(tb.Copy, () => tb.SelectionLength > 0);
                cmi.Command = cmd;
                _textBoxCommands.Add(cmd);
                cm.Items.Add(cmi);

                cmi = new MenuItem() { Header = ControlsResources.PasteCommand.Replace('|', '\t') };
                // Paste is enabled only when the clipboard manager reports that the clipboard
                // contains text.
                cmd = new Prism.Commands.DelegateCommand(tb.Paste, () => _clipboardManager.ContainsText());
                cmi.Command = cmd;
                _textBoxCommands.Add(cmd);
                cm.Items.Add(cmi);

                cm.Items.Add(new System.Windows.Controls.Separator());

                // Takes the property values as they stand at this point; later changes arrive
                // through the callbacks because this field now refers to the item.
                _addItemMenuItem = new MenuItem() { Header = AddItemHeader, Command = AddItemCommand };
                cm.Items.Add(_addItemMenuItem);

                _removeItemMenuItem = new MenuItem() { Header = RemoveItemHeader, Command = RemoveItemCommand };
                cm.Items.Add(_removeItemMenuItem);

                tb.ContextMenu = cm;
            }
        }

        /// <summary>
        /// Raising CanExecuteChanged makes each text command's menu item re-evaluate its predicate
        /// as the menu opens. Without this, Cut, Copy and Paste could show the enabled state from
        /// an earlier selection or clipboard.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            if (_textBoxCommands != null)
            {
                _textBoxCommands.ForEach((c) => c.RaiseCanExecuteChanged());
            }
        }
    }
}
