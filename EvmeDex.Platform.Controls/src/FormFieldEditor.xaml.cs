using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls
{
    /// <summary>
    /// The field panel beside a form window's FormView: shows the selected field of the viewer
    /// (its FieldInfo) and keeps edits to type, variable, condition and wizard until Apply writes
    /// them back. The window forwards the viewer's docwin callbacks (Apply, GoTo*, EditComponent) here.
    /// </summary>
    public partial class FormFieldEditor : UserControl
    {
        HotFormsWindow _formWindow;
        bool _inEditComponent;

        public FormFieldEditor()
        {
            InitializeComponent();
            fieldType.ItemsSource = Enum.GetValues(typeof(HF_FLDTYPE));
            displayType.ItemsSource = Enum.GetValues(typeof(HF_DSPTYPE));
            // The viewer (and its field information) is made when the form view's host window is built in the
            // window's first layout, after the window's SourceInitialized set FormWindow.
            Loaded += (s, e) => DataContext = DataContext ?? _formWindow?.FieldInfo;
        }

        /// <summary>
        /// The window whose viewer's field information this panel edits; set once the window's
        /// native source exists.
        /// </summary>
        public HotFormsWindow FormWindow
        {
            get { return _formWindow; }
            set {
                _formWindow = value;
                DataContext = value?.FieldInfo;
            }
        }

        /// <summary>
        /// Writes the pending edits to the field. False when a value was refused, so the viewer
        /// keeps the field selected.
        /// </summary>
        public bool Apply()
        {
            if (DataContext == null)
                return true;

            bool ok = true;
            foreach (var binding in new[] {
                fieldType.GetBindingExpression(ComboBox.SelectedItemProperty),
                displayType.GetBindingExpression(ComboBox.SelectedItemProperty),
                variable.GetBindingExpression(TextBox.TextProperty),
                condition.GetBindingExpression(TextBox.TextProperty),
                wizard.GetBindingExpression(TextBox.TextProperty) }) {
                if (binding == null || !binding.IsDirty)
                    continue;
                binding.UpdateSource();
                ok &= !binding.HasError;
            }
            return ok;
        }

        public void GoToVariable() { GoTo(variable); }

        public void GoToCondition() { GoTo(condition); }

        public void GoToWizard() { GoTo(wizard); }

        /// <summary>
        /// Applies the variable name, then asks the viewer to edit its component (the viewer's
        /// Edit Component command, which reaches the document's component editor).
        /// </summary>
        public void EditComponent()
        {
            if (_inEditComponent || !Apply())
                return;

            _inEditComponent = true;
            try {
                _formWindow?.FormView?.FieldEditComponent();
            } finally {
                _inEditComponent = false;
            }
        }

        static void GoTo(TextBox box)
        {
            box.Focus();
            box.SelectAll();
        }

        void First_Click(object sender, RoutedEventArgs e) { if (Apply()) (DataContext as IHotFormsFieldInfo)?.SelectFirstField(); }

        void Previous_Click(object sender, RoutedEventArgs e) { if (Apply()) (DataContext as IHotFormsFieldInfo)?.SelectPreviousField(); }

        void Next_Click(object sender, RoutedEventArgs e) { if (Apply()) (DataContext as IHotFormsFieldInfo)?.SelectNextField(); }

        void Last_Click(object sender, RoutedEventArgs e) { if (Apply()) (DataContext as IHotFormsFieldInfo)?.SelectLastField(); }

        void EditComponent_Click(object sender, RoutedEventArgs e) { EditComponent(); }

        void Apply_Click(object sender, RoutedEventArgs e) { Apply(); }
    }
}
