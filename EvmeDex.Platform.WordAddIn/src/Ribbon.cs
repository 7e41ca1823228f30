/*
 * Drives the visibility and enabled state of the add-in's Word ribbon and forwards button clicks
 * to the active template view. Ribbon_Load subscribes to the add-in's licence and active-template
 * events and to Word's window events. Each of these re-runs InitializeRibbon, which decides what
 * to show from the licence state, the document's template kind, the required add-ins and whether
 * the workspace is a tutorial one. SetActiveTemplateEditor keeps track of the single active
 * template view in _activeTemplateView, which the click handlers and pane listeners share. Until a
 * view arrives through ActiveTemplateChanged, the view buttons stay disabled and their clicks do
 * nothing.
 */
using System;
using EvmeDex.Platform.WordInterface;
using EvmeDex.Platform.Utility;
using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
    public partial class Ribbon
    {
        #region Ribbon management

        #region Events
        /// <summary>
        /// Raised when Word has loaded the ribbon: joins the ribbon to the add-in's licence and template
        /// events and to Word's window events, then sets up the controls for the active document.
        /// </summary>
        private void Ribbon_Load(object sender, Microsoft.Office.Tools.Ribbon.RibbonUIEventArgs e)
        {
            // The licence and active-template events re-evaluate the ribbon and track the active
            // view, while the window events re-evaluate it each time a Word window gains or loses
            // focus.
            Globals.ThisAddIn.LicenseChanged += ThisAddIn_LicenseChanged;
            Globals.ThisAddIn.ActiveTemplateChanged += ThisAddIn_ActiveTemplateChanged;
            Globals.ThisAddIn.Application.WindowActivate += Application_WindowActivate;
            Globals.ThisAddIn.Application.WindowDeactivate += Application_WindowDeactivate;
            // The template commands act on the active template view, so they wait for one.
            this.EnableButtons(false);
            // Applies the visibility rules at once to the active document, so the tab is already
            // correct before any window event arrives.
            this.InitializeRibbon();
        }

        private void ThisAddIn_LicenseChanged(object sender, EventArgs e)
        {
            this.InitializeRibbon();
        }

        private void Application_WindowActivate(Document doc, Window wn)
        {
            // The activated window's document is passed in explicitly, rather than being looked up
            // as the active document.
            this.InitializeRibbon(doc);
        }

        private void Application_WindowDeactivate(Document doc, Window wn)
        {
            // No document is passed here, so InitializeRibbon falls back to
            // Globals.ThisAddIn.ActiveDocument and returns without changes if that is null.
            this.InitializeRibbon();
        }
        #endregion

        /// <summary>
        /// Initialize the ribbon
        /// </summary>
        /// <param name="doc">The target document, or null to use the current active document.</param>
        internal void InitializeRibbon(Document doc = null, string localTemplateFilePath = null)
        {
            // If no local template path was given, fall back to the path of the active template view.
            if (string.IsNullOrEmpty(localTemplateFilePath) && _activeTemplateView != null)
            {
                // The checks below use this path only when the document's own path is a web file
                // path.
                localTemplateFilePath = _activeTemplateView.ViewModel.TemplateFilePath;
            }

            doc = doc ?? Globals.ThisAddIn.ActiveDocument;
            // With no document, every control keeps whatever visibility it had before.
            if (doc == null)
            {
                // No document open - nothing to do.
                return;
            }


            bool licenseValid = Globals.ThisAddIn.IsLicenseValid;
            
            bool isV12Template;
            bool isPre12Template;
            bool isTutorialWorkspace;
            bool isRequiredComponentsInstalled;

            // Both branches run the same four checks and differ only in the path they receive: the
            // local template path when the document path is a web path and a local path is known,
            // otherwise the document's own path.
            if (Util.IsWebFilePath(doc.Path) && !string.IsNullOrEmpty(localTemplateFilePath))
            {
                isV12Template = ThisAddIn.IsEvmeDex12Template(doc, null, localTemplateFilePath);
                isPre12Template = ThisAddIn.IsPreEvmeDex12Template(doc, false, localTemplateFilePath);
                isTutorialWorkspace = AuthorWorkspaceUtilities.IsTutorialWorkspace(localTemplateFilePath);
                isRequiredComponentsInstalled = AgnosticResourceManager.AreRequiredAddInsInstalled(localTemplateFilePath, false);
            }
            else
            {
                isV12Template = ThisAddIn.IsEvmeDex12Template(doc, null, null);
                isPre12Template = ThisAddIn.IsPreEvmeDex12Template(doc, false, null);
                isTutorialWorkspace = AuthorWorkspaceUtilities.IsTutorialWorkspace(doc.Path);
                isRequiredComponentsInstalled = AgnosticResourceManager.AreRequiredAddInsInstalled(doc.Path, false);
            }

            // The Template and View groups need all three conditions, so a valid licence with a
            // version 12 template still hides both groups if the required add-ins are missing.
            bool showGroups = isV12Template && licenseValid && isRequiredComponentsInstalled;


            this.TemplateGroup.Visible = showGroups;
            this.ViewsGroup.Visible = showGroups;
            
            this.TutorialsButton.Visible = isTutorialWorkspace && licenseValid;
            
            // Create Template appears only for an open document that is neither kind of template,
            // with a valid licence and the add-ins installed.
            this.CreateTemplateButton.Visible = Globals.ThisAddIn.Application.Documents.Count > 0 && 
                                                (!isV12Template && !isPre12Template) && licenseValid && isRequiredComponentsInstalled;
            
            this.WorkspaceButton.Visible = isV12Template && licenseValid && isRequiredComponentsInstalled;
            
            // This is the only control here that is shown when the licence is invalid.
            this.UpdateLicenseButton.Visible = licenseValid == false;
            
            this.AuthorHelpMenu.Visible = isV12Template && licenseValid;
            
            // The tab is hidden only for a pre-12 template that is not a 12 template (pre=true,
            // v12=false gives false); an ordinary document, with both false, still shows the tab.
            this.EvmeDexAuthorTab.Visible = isV12Template || !isPre12Template;
        }

        private void ThisAddIn_ActiveTemplateChanged(object sender, ActiveTemplateChangedEventArgs e)
        {
            // Skipping an unchanged view avoids removing and re-adding the same handlers and
            // re-reading the pane states for nothing.
            if (e.WordTemplateView != _activeTemplateView)
            {
                SetActiveTemplateEditor(e.WordTemplateView);
            }
        }

        /// <summary>
        /// The currently active template view (null if no EvmeDex 12 template is displayed)
        /// </summary>
        private WordTemplateView _activeTemplateView;
        /// <summary>
        /// Switches the ribbon to follow a new template view, or no view when null is passed.
        /// Handlers are removed from the old view before the field changes, so only one view's
        /// panes, test command and Closed event drive the ribbon at any time.
        /// </summary>
        private void SetActiveTemplateEditor(WordTemplateView templateView)
        {
            // wire up/unwire event handlers
            if (_activeTemplateView != null)
            {
                _activeTemplateView.OutlineTaskPane.VisibleChanged -=
                    new EventHandler(OutlineTaskPane_VisibleChanged);
                _activeTemplateView.FieldsTaskPane.VisibleChanged -=
                    new EventHandler(FieldsTaskPane_VisibleChanged);
                // The tutorials pane can be null, so each subscription to it, and each read of it,
                // is guarded.
                if (_activeTemplateView.TutorialsTaskPane != null)
                {
                    _activeTemplateView.TutorialsTaskPane.VisibleChanged -= 
                        new EventHandler(this.TutorialsTaskPane_VisibleChanged);
                }
                _activeTemplateView.ViewModel.TestCommand.CanExecuteChanged -=
                       new EventHandler(TestCommand_CanExecuteChanged);
                _activeTemplateView.Closed -=
                    new EventHandler(ActiveTemplateView_Closed);
            }
            // The assignment sits between unwiring and rewiring; moving it earlier would leave the
            // handlers attached to the old view.
            _activeTemplateView = templateView;
            if (_activeTemplateView != null)
            {
                EnableButtons(true);
                // The Checked states are first copied from the panes, and the VisibleChanged
                // handlers attached below then keep them in step.
                OutlinerButton.Checked = _activeTemplateView.OutlineTaskPane.Visible;
                FieldEditorButton.Checked = _activeTemplateView.FieldsTaskPane.Visible;
                if (_activeTemplateView.TutorialsTaskPane != null)
                {
                    TutorialsButton.Checked = _activeTemplateView.TutorialsTaskPane.Visible;
                }
                _activeTemplateView.OutlineTaskPane.VisibleChanged +=
                    new EventHandler(OutlineTaskPane_VisibleChanged);
                _activeTemplateView.FieldsTaskPane.VisibleChanged +=
                    new EventHandler(FieldsTaskPane_VisibleChanged);
                if (_activeTemplateView.TutorialsTaskPane != null)
                {
                    _activeTemplateView.TutorialsTaskPane.VisibleChanged += 
                        new EventHandler(this.TutorialsTaskPane_VisibleChanged);
                }
                _activeTemplateView.ViewModel.TestCommand.CanExecuteChanged +=
                       new EventHandler(TestCommand_CanExecuteChanged);
                _activeTemplateView.Closed +=
                    new EventHandler(ActiveTemplateView_Closed);
                // Runs the CanExecuteChanged handling now, so the Test button's enabled state
                // follows the new view's command instead of the blanket enable above.
                _activeTemplateView.ViewModel.TestCommand.RaiseCanExecuteChanged();
            }
            else
            {
                // With no view, the command buttons are disabled and the toggles are unchecked,
                // because there is no pane for them to reflect.
                EnableButtons(false);
                OutlinerButton.Checked = false;
                FieldEditorButton.Checked = false;
                TutorialsButton.Checked = false;
            }
        }

        /// <summary>
        /// Changes only Enabled; visibility is decided separately in InitializeRibbon, so a button
        /// can be enabled but hidden, or visible but disabled.
        /// </summary>
        private void EnableButtons(bool enabled)
        {
            OutlinerButton.Enabled = enabled;
            FieldEditorButton.Enabled = enabled;
            TutorialsButton.Enabled = enabled;
            ComponentStudioButton.Enabled = enabled;
            TestButton.Enabled = enabled;
            HelpButton.Enabled = enabled;
            AboutButton.Enabled = enabled;
            TestButton.Enabled = enabled;
            FieldAppearanceButton.Enabled = enabled;
            TemplatePropertiesButton.Enabled = enabled;
            WorkspaceButton.Enabled = enabled;
        }

        private void ActiveTemplateView_Closed(object sender, EventArgs e)
        {
            // A Closed event from a view that is no longer the active one is ignored, so it does
            // not clear the current ribbon state.
            if (sender == _activeTemplateView)
            {
                SetActiveTemplateEditor(null);
            }
        }

        private void OutlineTaskPane_VisibleChanged(object sender, EventArgs e)
        {
            // Reads the pane state from the active view rather than from the sender.
            if (_activeTemplateView != null)
            {
                OutlinerButton.Checked = _activeTemplateView.OutlineTaskPane.Visible;
            }
        }

        private void FieldsTaskPane_VisibleChanged(object sender, EventArgs e)
        {
            if (_activeTemplateView != null)
            {
                FieldEditorButton.Checked = _activeTemplateView.FieldsTaskPane.Visible;
            }
        }

        private void TutorialsTaskPane_VisibleChanged(object sender, EventArgs e)
        {
            if (((_activeTemplateView != null) && (_activeTemplateView.TutorialsTaskPane != null)))
            {
                TutorialsButton.Checked = _activeTemplateView.TutorialsTaskPane.Visible;
            }
        }

        #endregion

        private void OutlinerButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (_activeTemplateView != null)
            {
                // Only flips the pane's visibility; the button's Checked state is then updated by
                // OutlineTaskPane_VisibleChanged.
                _activeTemplateView.OutlineTaskPane.Visible = !_activeTemplateView.OutlineTaskPane.Visible;
            }
        }

        private void FieldEditorButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (_activeTemplateView != null)
            {
                _activeTemplateView.FieldsTaskPane.Visible = !_activeTemplateView.FieldsTaskPane.Visible;
            }
        }

        private void TutorialsButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (_activeTemplateView != null && _activeTemplateView.TutorialsTaskPane != null)
            {
                _activeTemplateView.TutorialsTaskPane.Visible = !_activeTemplateView.TutorialsTaskPane.Visible;
            }
        }

        private void ComponentStudioButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (_activeTemplateView != null)
            {
                _activeTemplateView.ViewModel.ShowComponentStudioCommand.Execute();
            }
        }

        private void ModelDocApplyColor_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // With no document open, nothing is recoloured.
            if (Globals.ThisAddIn.Application.Documents.Count == 0) return;

            // Existing text colour is removed first, then the fields are coloured and their
            // clutter is hidden in two separate passes.
            WordUtil.RemoveTextColor();
            WordUtil.IterateFields(IterationAction.ColorizeAction);
            WordUtil.IterateFields(IterationAction.HideClutterAction);

            // Proofing is removed from tables only when the selection is collapsed, meaning Start
            // equals End.
            if (Globals.ThisAddIn.Application.Selection.Start == Globals.ThisAddIn.Application.Selection.End)
            { WordUtil.RemoveProofingFromTables(); }
        }

        private void AssembleButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // The designer wires the Test button to this handler, which runs the view model's test
            // command.
            if (_activeTemplateView != null)
            {
                _activeTemplateView.ViewModel.TestCommand.Execute();
            }
        }

        private void HelpButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            HelpFileHelper.ShowHelp(HDHelp.Word_Main);
        }

        private void TestCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            // With no active view the Test button is disabled, whatever the command would report.
            TestButton.Enabled = _activeTemplateView != null ? _activeTemplateView.ViewModel.TestCommand.CanExecute() : false;
        }

        private void FieldAppearanceButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (_activeTemplateView != null)
            {
                _activeTemplateView.ViewModel.EditFieldAppearanceCommand.Execute();
            }
        }

        private void TemplatePropertiesButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (_activeTemplateView != null)
            {
                _activeTemplateView.ViewModel.EditTemplatePropertiesCommand.Execute();
            }
        }

        private void WorkspaceButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (_activeTemplateView != null)
            {
                _activeTemplateView.ViewModel.GotoWorkspaceCommand.Execute();
            }
        }

        private void AboutButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (_activeTemplateView != null)
            {
                _activeTemplateView.ViewModel.ShowAboutDialogCommand.Execute();
            }
        }

        private void CreateTemplateButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // The synchronization context is set up before the template is created from the active
            // document.
            WordTemplateView.InitializeSynchronizationContext();
            WordTemplateView.CreateTemplateFromActiveDocument();
        }

        private void UpdateLicenseButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ShowUpdateLicenseDialog();
        }

        private void SuggestFeaturesButton_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            HelpFileHelper.SuggestFeatures();
        }
    }
}
