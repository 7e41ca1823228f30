using ActiproSoftware.Windows;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common.Interfaces;
using System;
using System.Windows;

namespace EvmeDex.Platform.Automator
{
    /// <summary>
    /// Interaction logic for FormWindow.xaml
    /// </summary>
    public partial class FormWindow : HotFormsWindow, IFormWindow, ITopLevelWindow, IParserErrorTargetWindow
    {
        public FormWindow()
            : base()
        {
            // formView exists only after InitializeComponent, so FormView has to be assigned after
            // it.
            InitializeComponent();
            base.FormView = formView;

            // Create a new session right up front (the design is different from the Author, where there is an
            // implicit session that has to be emptied out of documents and then used).
            CondCreateSession(HF_STYPE.AUTOMATOR, null);

            // The field editor is linked to the window only once the native window source exists.
            this.SourceInitialized += new EventHandler(FormWindow_SourceInitialized);
            this.Activated += FormWindow_Activated;
            Logging.Logger.Log.FormWindowCreated();
        }


        private void FormWindow_SourceInitialized(object sender, EventArgs e)
        {
            HotFormsWindow.Trace("FormWindow.FormWindow_SourceInitialized");
            formFieldEditor.FormWindow = this;
        }


        /// <summary>
        /// Handles the Close event of the Window control.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Logging.Logger.Log.FormWindowDestroyed();
        }


        public override IHotFormsWindow CreateNewWindow()
        {
            // The new window is shown before it is returned, so callers get a visible window.
            var newWindow = new FormWindow();
            newWindow.Show();
            return newWindow;
        }


        public override string StatusText
        {
            get { return statusText.Text; }
            set { statusText.Text = value; }
        }


        public override string StatusXY
        {
            get { return statusXY.Text; }
            set { statusXY.Text = value; }
        }


        public override void NotifyDocOpened(IHotFormsDocument pdoc)
        {
            Trace("FormWindow.NotifyDocOpened");
            FormDocument.NotifyDocOpened(pdoc, this);
        }


        public override void NotifyDocClosed(IHotFormsDocument pdoc)
        {
            Trace("FormWindow.NotifyDocClosed");
            FormDocument.NotifyDocClosed(pdoc);
        }


        private void FormWindow_Activated(object sender, EventArgs e)
        {
            // CurrentDoc may be null here when nothing is open; FormDocument receives it as is.
            FormDocument.NotifyDocWinActivated(CurrentDoc, this);
        }
        #region ribbon commands

        /// <summary>
        /// These ribbon commands all act on the field editor docked beside the form view.
        /// </summary>
        public override bool Apply() { return formFieldEditor.Apply(); }

        public override void GoToVariable() { formFieldEditor.GoToVariable(); }

        public override void GoToCondition() { formFieldEditor.GoToCondition(); }

        public override void GoToWizard() { formFieldEditor.GoToWizard(); }

        public override void EditComponent() { formFieldEditor.EditComponent(); }

        #endregion


        #region IFormWindow Members

        /// Pull the FieldInfo out of the IFormWindow interface and hand it to the
        /// Automator to make available to it.
        IHotFormsFieldInfo IFormWindow.FieldInfo { get { return FieldInfo; } }

        IDisposable IFormWindow.ModalDialog() { return ModalDialog(); }

        #endregion

        #region ITopLevelWindow Members

        public Window Window { get { return this; } }

        /// <summary>
        /// The ITopLevelWindow members forward to the matching Window members of this window.
        /// </summary>
        bool ITopLevelWindow.IsActive { get { return IsActive; } }

        bool ITopLevelWindow.Activate() { return Activate(); }

        void ITopLevelWindow.Show() { Show(); }

        WindowState ITopLevelWindow.WindowState { get { return WindowState; } set { WindowState = value; } }

        double ITopLevelWindow.Top { get { return Top; } set { Top = value; } }

        double ITopLevelWindow.Left { get { return Left; } set { Left = value; } }

        #endregion


        #region IParserErrorTargetWindow Members
        // This is here to que the user where the problem occurred in the HPT, which is not supported yet.
        public IntPtr GoToErrorLocation(ParserStackEntry parserStackEntry)
        {
            throw new NotImplementedException("GoToErrorLocation() for a form template has not been implemented.");
        }

        public string FilePath
        {
            get
            {
                string templatePath;
                // Never null. The result is empty when there is no current document, the name
                // lookup fails, or the stored path is empty.
                return (CurrentDoc != null && CurrentDoc.GetFileName(out templatePath) && !string.IsNullOrEmpty(templatePath)) ? templatePath : string.Empty;
            }
        }

        // This is apparently meant to focus a specific component, which HPT's do not have
        public IntPtr EditComponent(string componentName)
        {
            throw new NotImplementedException("EditComponent() for a form template has not been implemented.");
        }

        // Brings up the component studio window to edit a component in this form
        public void OpenComponentEditor(string componentName = null)
        {
            // Does nothing when the current document has no FormDocument. A null componentName is
            // passed through unchanged.
            FormDocument _Document = FormDocument.GetFormDocument(CurrentDoc);

            if (_Document != null)
                _Document.OpenComponentStudioWindow(componentName);
        }


        public EvmeDex.Platform.Content.ITemplateRepositoryContext TemplateContext
        {
            get
            {
                // Null when there is no FormDocument for the current document.
                return FormDocument.GetFormDocument(CurrentDoc)?.TemplateContext;
            }
        }
        #endregion
    }
}
