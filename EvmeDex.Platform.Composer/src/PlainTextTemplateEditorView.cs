/*
 * Wraps the plain-text template document editor: it exposes the editor's cut, copy, paste and
 * focus, forwarding the availability-change events to the inner editor, and positions the
 * fast-field popup at the caret. When the data context becomes a PlainTextTemplateViewModel, it
 * subscribes to that model's window event aggregator for manual-position requests. It fills in a
 * caret-based screen position and size, then republishes the request as a show event on the same
 * aggregator. A preview key handler runs matching key bindings and routed-command gestures before
 * the inner editor sees the key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using Prism.Events;
using Prism.Ioc;

namespace EvmeDex.Platform.Composer
{
    /// <summary>
    /// Interaction logic for PlainTextTemplateEditorView.xaml
    /// </summary>
    public partial class PlainTextTemplateEditorView : IFocusable
    {
        private const int DocumentPadding = 15;
        /// <summary>
        /// Holds the aggregator of the current view model, so the old subscription can be removed
        /// from the same instance when the data context changes.
        /// </summary>
        private IEventAggregator _eventAggregator;

        public PlainTextTemplateEditorView()
        {
            this.InitializeComponent();
            this.DataContextChanged += PlainTextTemplateEditorView_DataContextChanged;
        }

        private void PlainTextTemplateEditorView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The unsubscribe must come before _eventAggregator is replaced below, since at this
            // point it still holds the old model's aggregator. Otherwise the old aggregator would
            // keep calling this view.
            if (e.OldValue is PlainTextTemplateViewModel)
            {
                _eventAggregator.GetEvent<DirectFieldEditorManualPositionEvent>().Unsubscribe(ProcessDirectFieldEditorManualPositionEvent);
            }
            if (this.DataContext is PlainTextTemplateViewModel viewModel)
            {
                // The view model's own aggregator, on which it subscribes to DirectFieldEditorShowEvent.
                _eventAggregator = viewModel.WindowEventAggregator;
                _eventAggregator.GetEvent<DirectFieldEditorManualPositionEvent>().Subscribe(ProcessDirectFieldEditorManualPositionEvent);
            }
        }

        /// <summary>
        /// The caret rectangle is in editor coordinates: padding is added, then the point is
        /// converted to screen coordinates and scaled. For a caret at (40, 100) with height 18, the
        /// point (55, 115) is converted, and ManualSize becomes a 150 by 18 rectangle at that
        /// position. The filled context is then published as a show event.
        /// </summary>
        private void ProcessDirectFieldEditorManualPositionEvent(DirectFieldEditorRequestContext ctx)
        {
            var documentRect = DocumentEditor.Document.Selection.Start.GetCharacterRect(LogicalDirection.Forward);
            ctx.ManualPosition = ScreenInfo.GetScaledPoint(this.PointToScreen(new Point(documentRect.Left + DocumentPadding, documentRect.Top + DocumentPadding)), this);
            // DirectFieldEditorView sizes its window from ManualSize: a line high, 150 wide as the Word add-in's at a caret.
            ctx.ManualSize = new Rect(ctx.ManualPosition, new Size(150, documentRect.Height));
            _eventAggregator.GetEvent<DirectFieldEditorShowEvent>().Publish(ctx);
        }

        private void Document_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DocumentEditor.IsFocused) return;
            // If nothing is selected, keep the editor focused on scroll so the user can continue typing with the keyboard.
            if (DocumentEditor.Document?.Selection?.IsEmpty == true)
            {
                Keyboard.Focus(DocumentEditor);
            }
        }
        
        private void FastFieldPopup_Opened(object sender, EventArgs e)
        {
            //Get the fast field menu position based on the text cursor location
            var documentRect = DocumentEditor.Document.Selection.Start.GetCharacterRect(LogicalDirection.Forward);
            // The offsets are the caret rectangle's left and top, so the popup opens at the
            // insertion point. Unlike the direct field editor position, no padding is added.
            FastFieldPopup.HorizontalOffset = documentRect.Left;
            FastFieldPopup.VerticalOffset = documentRect.Top;

            //Give focus to the Quick field tree and button
            FastFieldControl.SetFocus();
        }

        public void SetFocus()
        {
            DocumentEditor.SetFocus();
        }

        public void Cut()
        {
            DocumentEditor?.Cut();
        }

        public bool CanCut => DocumentEditor.CanCut;

        public event EventHandler<EventArgs> CanCutChanged
        {
            // Handlers attach to the inner editor itself, so the sender they receive is
            // DocumentEditor, not this control.
            add => DocumentEditor.CanCutChanged += value;
            remove => DocumentEditor.CanCutChanged -= value;
        }

        public void Copy()
        {
            DocumentEditor?.Copy();
        }

        public bool CanCopy => DocumentEditor.CanCopy;

        public event EventHandler<EventArgs> CanCopyChanged
        {
            add => DocumentEditor.CanCopyChanged += value;
            remove => DocumentEditor.CanCopyChanged -= value;
        }

        public void Paste()
        {
            DocumentEditor?.Paste();
        }

        public bool CanPaste => DocumentEditor.CanPaste;

        public event EventHandler<EventArgs> CanPasteChanged
        {
            add => DocumentEditor.CanPasteChanged += value;
            remove => DocumentEditor.CanPasteChanged -= value;
        }

        /// <summary>
        /// Handling keys in the preview phase lets this control's bindings run before the inner
        /// editor processes the key, and setting Handled stops the key reaching the editor.
        /// Modifiers must match exactly, so Ctrl+Shift+C does not trigger a Ctrl+C gesture. Direct
        /// input bindings are checked first, then routed-command gestures; the first match runs
        /// with parameter 0 and ends the search.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            foreach (InputBinding inputBinding in InputBindings)
            {
                var keyGesture = inputBinding.Gesture as KeyGesture;
                if (keyGesture != null && keyGesture.Key == e.Key && keyGesture.Modifiers == Keyboard.Modifiers)
                {
                    // A matching binding that has no command is skipped, and the search continues.
                    if (inputBinding.Command != null)
                    {
                        inputBinding.Command.Execute(0);
                        e.Handled = true;
                        return;
                    }
                }
            }
            foreach (var commandBinding in CommandBindings)
            {
                var command = ((CommandBinding)commandBinding).Command as RoutedCommand;
                if (command != null)
                {
                    foreach (InputGesture inputGesture in command.InputGestures)
                    {
                        KeyGesture keyGesture = inputGesture as KeyGesture;
                        if (keyGesture != null && keyGesture.Key == e.Key && keyGesture.Modifiers == Keyboard.Modifiers)
                        {
                            // The routed command is executed with this control as its target, so
                            // it routes from here.
                            command.Execute(0, this);
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }
    }
}
