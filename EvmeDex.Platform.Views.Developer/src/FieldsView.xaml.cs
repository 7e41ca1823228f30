using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvmeDex.Platform.Controls;
using Prism.Events;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer {
    public partial class FieldsView : UserControl {
        #region Member Variables

        const int MaxHeightPercent = 67;
        FieldsViewModel _viewModel;
        double _templateInformationViewMinHeight = 0;
        bool _isExpanded = false;

        #endregion

        #region Constructors/Destructors/etc.

        public FieldsView()  : base() {
            InitializeComponent();
            TaskPaneGrid.SizeChanged += TaskPaneGrid_SizeChanged;
        }
       

        #endregion

        #region Properties

        public FieldsViewModel ViewModel {
            get => _viewModel;
            set {
                if (value != _viewModel) {
                    _viewModel = value;
                    DataContext = _viewModel;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Focus to the invoke target, namely the one predicted by keyboard focus.
        /// </summary>
        public void MoveFocusToFieldsViewByKeyboard() {
            // Leaves focus where it is when it is already inside this view. This way a focused
            // field is not moved.
            if (!IsKeyboardFocusWithin) {
                var target = GetFocusTarget();
                if (target != null) SetFocusToTargetByKeyboard(target);
            }
        }


        /// <summary>
        /// Notify the got keyboard focus event of the invoke target.
        /// </summary>
        public void NotifyGotFocusByKeyboard() {
            var target = Keyboard.FocusedElement;
            if (target != null) NotifyGotFocusByKeyboard(target);
        }

        #endregion

        #region Private Methods

        IInputElement GetFocusTarget() {
            var logicalFocalTarget = GetLogicalFocus();
            // With no remembered focused element in this scope, the next focusable element below
            // this view is used. If none is found, the result is null and no focus change happens.
            if (logicalFocalTarget == null)
                logicalFocalTarget = PredictFocus(FocusNavigationDirection.Down) as IInputElement;
            return logicalFocalTarget;
        }

        IInputElement GetLogicalFocus() {
            return FocusManager.GetFocusedElement(this);
        }

        /// <summary>
        /// Set focus to element and notify the focus means.
        /// </summary>
        void SetFocusToTargetByKeyboard(IInputElement target) {
            target.Focus();           
            // The event is raised even if Focus did not succeed, so handlers see a keyboard focus
            // attempt on the target.
            NotifyGotFocusByKeyboard(target);
        }

        void NotifyGotFocusByKeyboard(IInputElement target) {
            var args = new RoutedEventArgs(FocusMeans.GotFocusByKeyboardEvent);
            target.RaiseEvent(args);
        }

        private void TaskPaneGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged && _isExpanded)
            {
                // Ties the panel's cap to the pane height while expanded, so the two-thirds limit
                // follows pane resizing. For example, a 600-pixel-high pane allows at most 402
                // pixels. When collapsed the minimum-height cap from Minimize stays in place.
                var newHeight = e.NewSize.Height * 0.67;
                // SetCurrentValue keeps any binding or style on MaxHeight, and the row cap is set
                // alongside it so the splitter cannot drag the row past the limit.
                TemplateInformationView.SetCurrentValue(TemplateInformationView.MaxHeightProperty, newHeight);
                TemplateInformationRowDefinition.MaxHeight = newHeight;
            }
        }

        private void TemplateInformationView_Expanded(object sender, System.EventArgs e)
        {
            // Maximize the TemplateInformationView height within the allowed boundaries and show the grid splitter
            var newHeight = TaskPaneGrid.ActualHeight * 0.67;
            TemplateInformationView.SetCurrentValue(TemplateInformationView.MaxHeightProperty, newHeight);
            TemplateInformationRowDefinition.MaxHeight = newHeight;
            // Returns the row to Auto so it sizes to the panel's content within the new limits.
            // This undoes the fixed height that Minimize sets.
            TemplateInformationRowDefinition.Height = GridLength.Auto;
            // Adds 30 pixels above the panel's reported minimum so the expanded row stays taller
            // than the collapsed one, even when the splitter is dragged up.
            TemplateInformationRowDefinition.MinHeight = _templateInformationViewMinHeight + 30;
            TemplateInformationGridSplitter.Visibility = Visibility.Visible;
            // Set last so SizeChanged only starts tracking the pane height once the expanded
            // limits are in place.
            _isExpanded = true;
        }

        private void TemplateInformationView_Collapsed(object sender, System.EventArgs e)
        {
            // Minimize the TemplateInformationView height and hide the grid splitter
            Minimize();
            TemplateInformationGridSplitter.Visibility = Visibility.Collapsed;
            _isExpanded = false;
        }

        private void TemplateInformationView_MinHeightChanged(object sender, MinHeightEvevtArgs e)
        {
            // Kept so later expand and collapse calls use the latest minimum. The value reported
            // by the panel is stored even when nothing is resized right away.
            _templateInformationViewMinHeight = e.MinHeight;

            // Even if this view is expanded, the minimum height of the TemplateInformationView row should
            // be adjusted since the minimum height has changed.
            if (_isExpanded)
            {
                TemplateInformationRowDefinition.MinHeight = _templateInformationViewMinHeight + 30;
            }
            else
            {
                // If the view isn't expanded, the TemplateInformationView should only be the minimum height
                Minimize();
            }
        }

        private void Minimize()
        {
            // Shrink the TemplateInformationView and its row to the minimum height
            TemplateInformationView.SetCurrentValue(TemplateInformationView.MaxHeightProperty, _templateInformationViewMinHeight);
            TemplateInformationRowDefinition.MaxHeight = _templateInformationViewMinHeight;
            // A fixed height replaces Auto so the row cannot grow with its content. Min, max and
            // height all match, so the collapsed row cannot be resized.
            TemplateInformationRowDefinition.Height = new GridLength(_templateInformationViewMinHeight);                                    
            TemplateInformationRowDefinition.MinHeight = _templateInformationViewMinHeight;
        }

        #endregion
    }
}
