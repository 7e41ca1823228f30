/*
 * Hosts the composer window for a template: it builds the window, binds the view model, and wires
 * the ribbon Cut, Copy and Paste commands to the embedded template editor. Once the window has
 * loaded, the editor's availability events re-query those commands. Window placement is restored
 * from the single-instance application when the native window is created, and saved again when a
 * close is not cancelled. Parser-error navigation asks the view model for a target window handle
 * and falls back to this window's own handle, which is created in the constructor. Two
 * focus-cycling handlers move keyboard focus between the editor, the fields view and the menu bar.
 */
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EvmeDex.Platform.Composer
{
    /// <summary>
    /// Interaction logic for ComposerTemplateView.xaml
    /// </summary>
    public partial class ComposerTemplateView
        : IParserErrorTargetWindow, ISetFocusable, ITopLevelWindow
    {
        private const double TemplatePropertiesWindowMinHeight = 450d;
        private const double TemplatePropertiesWindowMinWidth = 500d;

        internal ComposerTemplateView(ComposerTemplateViewModel viewModel)
        {
            // The theme and, on Windows 7 and below, the icon and small ribbon images are applied
            // after InitializeComponent, because the named elements they touch exist only from
            // that point.
            InitializeComponent();
            Logger.Log.CreatingComposerWindow();

            AnswerIntakeTemplateView.ApplyEvmeDexBlueTheme(this);

            if (Util.IsWindows7AndBelow())
            {
                Icon = new BitmapImage(new Uri("pack://application:,,,/Composer;component/Images/HD6_256.ico"));
                SaveButton.ImageSourceSmall = new BitmapImage(new Uri("pack://application:,,,/EvmeDex.Platform.Views;component/Images/Save16.png"));
                UndoButton.ImageSourceSmall = new BitmapImage(new Uri("pack://application:,,,/EvmeDex.Platform.Views;component/Images/Undo16.png"));
                RedoButton.ImageSourceSmall = new BitmapImage(new Uri("pack://application:,,,/EvmeDex.Platform.Views;component/Images/Redo16.png"));
            }

            // EnsureHandle creates the native window now, before it is shown, so WindowHandle is
            // already valid for the parser-error methods even if the window has never been
            // displayed.
            WindowHandle = new WindowInteropHelper(this).EnsureHandle();

            DataContext = viewModel;

            // Each command's CanExecute reads the editor's current flag. The ribbon updates only
            // when RaiseCanExecuteChanged is called, which the handlers hooked in the Loaded
            // handler do.
            CutCommand = new DelegateCommand(Cut, CanCut);
            CopyCommand = new DelegateCommand(Copy, CanCopy);
            PasteCommand = new DelegateCommand(Paste, CanPaste);

            CutRibbonCommand.Command = CutCommand;
            CopyRibbonCommand.Command = CopyCommand;
            PasteRibbonCommand.Command = PasteCommand;

            Loaded += ComposerTemplateView_Loaded;
        }

        private void ComposerTemplateView_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Subscriptions are made on Loaded rather than in the constructor. The editor's
            // CanCut, CanCopy and CanPaste events pass straight through to its inner document
            // editor, so each change re-queries the matching command.
            ViewModel.FieldsViewModel.FieldEditorViewModel.IsSelectionEmptyChanged += FieldEditorViewModel_IsSelectionEmptyChanged;
            TemplateEditor.CanCutChanged += (s, e) => CutCommand.RaiseCanExecuteChanged();
            TemplateEditor.CanCopyChanged += (s, e) => CopyCommand.RaiseCanExecuteChanged();
            TemplateEditor.CanPasteChanged += (s, e) => PasteCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A change in the field editor's selection re-queries Cut and Copy; Paste is not
        /// re-queried by this event.
        /// </summary>
        private void FieldEditorViewModel_IsSelectionEmptyChanged(object sender, EventArgs e)
        {
            CutCommand.RaiseCanExecuteChanged();
            CopyCommand.RaiseCanExecuteChanged();
        }

        public DelegateCommand CutCommand { get; }

        public DelegateCommand CopyCommand { get; }

        public DelegateCommand PasteCommand { get; }

        public void Cut()
        {
            TemplateEditor?.Cut();
        }

        /// <summary>
        /// A missing editor yields null, which is not equal to true, so the command reports false
        /// instead of throwing; CanCopy and CanPaste follow the same pattern.
        /// </summary>
        private bool CanCut()
        {
            return TemplateEditor?.CanCut == true;
        }

        public void Copy()
        {
            TemplateEditor?.Copy();
        }

        private bool CanCopy()
        {
            return TemplateEditor?.CanCopy == true;
        }

        public void Paste()
        {
            TemplateEditor?.Paste();
        }

        private bool CanPaste()
        {
            return TemplateEditor?.CanPaste == true;
        }

        private PlainTextTemplateViewModel ViewModel => DataContext as PlainTextTemplateViewModel;

        #region Component Methods

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The stored placement string is applied as the native window is created, before the
            // window is first shown. It is then cleared, so it is applied only once.
            var app = Application.Current as SingleInstanceApplication;
            this.RestorePlacement(app.PlacementStr);
            app.PlacementStr = null;
        }

        protected override void OnActivated(EventArgs e)
        {
            // Every activation, including returning to the window from elsewhere, triggers a
            // view-model refresh.
            base.OnActivated(e);
            ((ComposerTemplateViewModel)DataContext)?.Refresh();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // base.OnClosing runs first so that Closing handlers can set Cancel. Placement is
            // saved only when the close will go ahead.
            base.OnClosing(e);
            if (!e.Cancel)
            {
                this.SavePlacement();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Logger.Log.ClosingComposerWindow();
        }

        #endregion

        #region IParserErrorTargetWindow implementation

        /// <summary>
        /// Implementation of IParserErrorTargetWindow.
        /// </summary>
        public string FilePath => ((ComposerTemplateViewModel)DataContext)?.TemplateFilePath;

        /// <summary>
        /// Implementation of IParserErrorTargetWindow.
        /// </summary>
        public IntPtr GoToErrorLocation(ParserStackEntry parserStackEntry)
        {
            // A nonzero handle from the view model is passed back to the caller. IntPtr.Zero means
            // the view model gave no window, so this window's own handle is returned instead.
            IntPtr handle = ((ComposerTemplateViewModel)DataContext).GoToErrorLocation(parserStackEntry);
            return handle != IntPtr.Zero ? handle : WindowHandle;
        }

        /// <summary>
        /// Implementation of IParserErrorTargetWindow.
        /// </summary>
        public IntPtr EditComponent(string componentName)
        {
            // Same fallback as GoToErrorLocation: a zero handle from the view model returns this
            // window's handle.
            IntPtr handle = ((ComposerTemplateViewModel)DataContext).EditComponent(componentName);
            return handle != IntPtr.Zero ? handle : WindowHandle;
        }

        private IntPtr WindowHandle { get; }

        #endregion IParserErrorTargetWindow implementation

        #region ISetFocusable implementation

        /// <summary>
        /// Forward cycle: from the editor, focus goes to the fields view when it is visible,
        /// otherwise to the element PredictFocus finds right of the menu bar. From the fields view,
        /// focus goes to that element. From anywhere else, including the menu bar, focus returns to
        /// the editor.
        /// </summary>
        private void CycleFocusForwardCommand_Executed(object sender, object e)
        {
            if (TemplateEditor.IsKeyboardFocusWithin)
            {
                if(FieldsView.IsVisible)
                {
                    FieldsView.MoveFocusToFieldsViewByKeyboard();
                }
                else
                {
                    UIElement target = ComposerMenuBar.PredictFocus(FocusNavigationDirection.Right) as UIElement; // UIElement rather than DependencyObject, because DependencyObject does not have the Focus method.
                    target?.Focus();
                }
            }
            else if (FieldsView.IsKeyboardFocusWithin)
            {
                UIElement target = ComposerMenuBar.PredictFocus(FocusNavigationDirection.Right) as UIElement; // UIElement rather than DependencyObject, because DependencyObject does not have the Focus method.
                target?.Focus();
            }
            else
            {
                (TemplateEditor as IFocusable)?.SetFocus();
            }
        }

        /// <summary>
        /// Backward cycle: from the menu bar, focus goes to the fields view when visible, otherwise
        /// to the editor. From the editor, focus goes to the element PredictFocus finds right of
        /// the menu bar. From anywhere else, including the fields view, focus returns to the
        /// editor.
        /// </summary>
        private void CycleFocusBackwardCommand_Executed(object sender, object e)
        {
            if (ComposerMenuBar.IsKeyboardFocusWithin)
            {
                if (FieldsView.IsVisible)
                {
                    FieldsView.MoveFocusToFieldsViewByKeyboard();
                }
                else
                {
                    (TemplateEditor as IFocusable)?.SetFocus();
                }
            }
            else if (TemplateEditor.IsKeyboardFocusWithin)
            {
                UIElement target = ComposerMenuBar.PredictFocus(FocusNavigationDirection.Right) as UIElement; // UIElement rather than DependencyObject, because DependencyObject does not have the Focus method.
                target?.Focus();
            }
            else 
            {
                (TemplateEditor as IFocusable)?.SetFocus();
            }
        }
        public bool RequestSetFocus(RequestSetFocusArgs args)
        {
            // Focus moves to the element bound to the requested property, and the request is
            // always reported as handled.
            FocusUtilities.SetFocusFromBinding(this, args.FocusProperty);
            return true;
        }

        #endregion ISetFocusable implementation
    }
}
