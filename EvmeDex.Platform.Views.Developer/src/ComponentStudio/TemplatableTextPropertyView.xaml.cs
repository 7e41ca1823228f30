/*
 * Code-behind for a templatable text editor control that attaches to the
 * TemplatableTextPropertyViewModel set as its DataContext. It subscribes to the view model's
 * PropertyChanged, its direct-field-editor requests and an aggregator focus event when loaded or
 * when the DataContext changes. It removes those subscriptions on unload, on a DataContext change,
 * or when the view model reports IsDisposed. Keyboard focus entering the control is reported as
 * ReceivedFocus, and focus leaving to another place in component studio outside the templatable
 * text scope is reported as LostFocus. It also places the field popup and the direct field editor
 * at the caret, and moves the caret to a requested character or field offset.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Interaction logic for TemplatableTextPropertyView.xaml
    /// </summary>
    public partial class TemplatableTextPropertyView
    {
        /// <summary>
        /// The registered defaults are: Watermark null, AcceptsReturn false, BorderThickness 1 on
        /// every side.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object), typeof(TemplatableTextPropertyView), new UIPropertyMetadata(null));
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TemplatableTextPropertyView), new UIPropertyMetadata(false));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(TemplatableTextPropertyView), new UIPropertyMetadata(new Thickness(1)));

        public TemplatableTextPropertyView()
        {
            InitializeComponent();
            this.DataContextChanged += TemplatableTextPropertyView_DataContextChanged;


            // The load and unload hooks make the subscriptions follow the editor in and out of the
            // visual tree, not only DataContext changes.
            DocumentEditor.Loaded += DocumentEditor_Loaded;
            DocumentEditor.Unloaded += DocumentEditor_Unloaded;
        }

        private void DocumentEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is TemplatableTextPropertyViewModel vm)
            {
                SubscribeToViewModelEvents(vm);
            }
        }

        private void DocumentEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is TemplatableTextPropertyViewModel vm)
            {
                UnsubscribeFromViewModelEvents(vm);
            }
        }

        private void TemplatableTextPropertyView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is released before the new one is attached, so a replaced view
            // model no longer drives this view.
            if (e.OldValue is TemplatableTextPropertyViewModel oldVm)
            {
                UnsubscribeFromViewModelEvents(oldVm);
            }
            if (this.DataContext is TemplatableTextPropertyViewModel vm)
            {
                SubscribeToViewModelEvents(vm);
            }
        }

        private void UnsubscribeFromViewModelEvents(TemplatableTextPropertyViewModel vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm));
            }

            vm.EventAggregator.GetEvent<FocusChangedToNonTemplatableLocationInsideComponentStudio>().Unsubscribe(EventAggregator_FocusChangedToNonTemplatableLocationInsideComponentStudio);
            vm.PropertyChanged -= Vm_PropertyChanged;
            vm.DirectFieldEditorPositionRequested -= PositionDirectFieldEditor;
        }

        private void SubscribeToViewModelEvents(TemplatableTextPropertyViewModel vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm));
            }

            // Unsubscribing first makes this call repeatable. Loaded and DataContextChanged can
            // both fire for the same view model, and without this each event would be delivered
            // twice.
            UnsubscribeFromViewModelEvents(vm);
            vm.EventAggregator.GetEvent<FocusChangedToNonTemplatableLocationInsideComponentStudio>().Subscribe(EventAggregator_FocusChangedToNonTemplatableLocationInsideComponentStudio);
            vm.PropertyChanged += Vm_PropertyChanged;
            vm.DirectFieldEditorPositionRequested += PositionDirectFieldEditor;
        }

        private void PositionDirectFieldEditor(DirectFieldEditorRequestContext ctx)
        {
            // The field editor opens over the caret: its rectangle in editor coordinates, taken to
            // screen points scaled for DPI, a line high and 150 wide as Composer's editor view sizes it.
            var caretRect = DocumentEditor.Document.Selection.Start.GetCharacterRect(LogicalDirection.Forward);
            ctx.ManualPosition = ScreenInfo.GetScaledPoint(DocumentEditor.PointToScreen(caretRect.TopLeft), this);
            // For a caret 18 units high, this yields a 150 by 18 rectangle anchored at the scaled
            // screen point.
            ctx.ManualSize = new Rect(ctx.ManualPosition, new Size(150, caretRect.Height));
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the view model reports it is disposed, the view detaches completely, including
            // its own DataContextChanged handler, so a later DataContext does not re-subscribe.
            if (e.PropertyName == "IsDisposed")
            {
                if (this.DataContext is TemplatableTextPropertyViewModel vm)
                {
                    UnsubscribeFromViewModelEvents(vm);
                    this.DataContextChanged -= TemplatableTextPropertyView_DataContextChanged;
                    ViewUtility.RemoveTriggersAndBehaviorsRecursively(this);
                }
            }
        }

        public object Watermark
        {
            get => this.GetValue(WatermarkProperty);
            set => this.SetValue(WatermarkProperty, value);
        }

        public bool AcceptsReturn
        {
            get => (bool)this.GetValue(AcceptsReturnProperty);
            set => this.SetValue(AcceptsReturnProperty, value);
        }

        public Thickness BorderThickness
        {
            get => (Thickness)this.GetValue(BorderThicknessProperty);
            set => this.SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// Popup offsets are taken directly from the caret's character rectangle in editor
        /// coordinates, unlike PositionDirectFieldEditor, which converts to screen points. Focus
        /// then moves into the popup's control.
        /// </summary>
        private void FastFieldPopup_Opened(object sender, EventArgs e)
        {
            var selRange = DocumentEditor.Document.Selection;
            var caretPosition = selRange.Start;
            var caretRect = caretPosition.GetCharacterRect(System.Windows.Documents.LogicalDirection.Forward);
            this.FastFieldPopup.HorizontalOffset = caretRect.Left;
            this.FastFieldPopup.VerticalOffset = caretRect.Top;
            FastFieldControl.SetFocus();
        }

        private void PropertyView_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (this.DataContext as TemplatableTextPropertyViewModel)?.ReceivedFocus();
        }

        private void PropertyView_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // LostFocus is sent when focus moves somewhere in component studio outside the
            // templatable text scope, or whenever the control is no longer visible. Focus moving
            // elsewhere leaves the view model focused.
            if ((OutsideTemplatableTextFocusScope(e.NewFocus) 
                && InsideComponentStudio(e.NewFocus))
                || !IsVisible)
            {
                // we have just left the edit area...
                (this.DataContext as TemplatableTextPropertyViewModel)?.LostFocus();
            }
        }

        /// <summary>
        /// Because this arrives through the aggregator, the view model can lose focus even when no
        /// keyboard focus change reaches this control.
        /// </summary>
        private void EventAggregator_FocusChangedToNonTemplatableLocationInsideComponentStudio()
        {
            (this.DataContext as TemplatableTextPropertyViewModel)?.LostFocus();
        }

        private bool OutsideTemplatableTextFocusScope(object location)
        {
            return TemplatableTextFocusScope.OutsideTemplatableTextFocusScope(location);
        }

        private bool InsideComponentStudio(IInputElement location)
        {
            return ComponentStudioView.InsideComponentStudio(location);
        }

        private void PropertyView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds the editor's display after the DataContext changes.
            DocumentEditor.RefreshEditor();
        }

        public void SetFocus(FocusedProperty focusedProperty)
        {
            var editor = DocumentEditor;

            // A negative FieldNumber means a plain character offset. Otherwise the caret goes to
            // FieldOffset within field FieldNumber. With no document, nothing happens.
            if (focusedProperty.FieldNumber < 0)
                editor.Document?.GoToCharacterOffset(focusedProperty.Offset);
            else
                editor.Document?.GoToFieldLocation(focusedProperty.FieldNumber, focusedProperty.FieldOffset);
        }
    }
}
