/*
 * Hosts the main workspace window and tracks whichever view model arrives as its DataContext. It
 * listens to that view model to set the wait cursor and to show or hide the tutorial column. It
 * keeps one import report window per report URI, replacing any earlier window for the same URI,
 * and closes them all when it closes. Window placement is restored from a string held by the
 * application when the native window is created, and it is saved on any close that isn't
 * cancelled. On close, the model is detached from the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EvmeDex.Platform.Author.Views.Import;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common.Interfaces;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public partial class WorkspaceView : Window, ITopLevelWindow, IReusableWindow<Models.IWorkspaceModel>
    {
        // The Prism view/viewmodel pattern needs some help "reusing" windows.

        private const double TutorialColumnDefaultWidth = 345.0;
        /// <summary>
        /// Applied to the tutorial column only while the pane is shown; hiding the pane drops the
        /// minimum to zero.
        /// </summary>
        private const double TutorialColumnMinimumWidth = 200.0;
        private const double TutorialColumnMaximumWidth = 600.0;
        private WorkspaceViewModel _viewModel;
        /// <summary>
        /// Keyed by report URI, so reopening a report replaces its window rather than adding a
        /// second one. An entry is removed when its window closes.
        /// </summary>
        private readonly Dictionary<Uri, Window> _importReportWindows = new Dictionary<Uri, Window>();
        /// <summary>
        /// Remembers the last tutorial column width across hide and show, starting at the 345
        /// default.
        /// </summary>
        private GridLength _tutorialColumnWidth = new GridLength(TutorialColumnDefaultWidth);
        
        public WorkspaceView()
        {
            InitializeComponent();
            Logger.Log.WorkspaceWindowCreated();

            DataContextChanged += (s, e) =>
            {
                // We need to detach the event handler from the old model before
                // attaching the new one, because the workspace gets recreated when
                // it is modified behind the scenes; but if we don't detach, we get
                // a null reference exception when the old workspace is destroyed.

                // Detach old
                if (_viewModel != null)
                {
                    // Detaching comes first so the outgoing view model no longer drives this
                    // window.
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
                // Attach new
                _viewModel = (WorkspaceViewModel)e.NewValue;
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    // Applies the current pane state at once, because no change event fires for
                    // the state the new view model already holds.
                    UpdateTutorialPane();
                }
            };
        }

        public string FilePath
        {
            get
            {
                // Empty with no view model; otherwise a fixed file name inside the workspace
                // folder.
                return _viewModel == null ? string.Empty : System.IO.Path.Combine(_viewModel.WorkspaceFolderPath, "AuthorWorkspace.hdw");
            }
        }

        #region IReusableWindow<Models.IWorkspaceModel> Members

        public void SetNewModel(Models.IWorkspaceModel model)
        {
            if (_viewModel != null)
            {
                // With no view model, the model is dropped, because there is nothing to hand it
                // to.
                _viewModel.Model = model;
            }
        }

        #endregion

        /// <summary>
        /// Opens an import report window for a given report URI.
        /// </summary>
        public void OpenImportReport(string reportPath)
        {
            var reportUri = new Uri(reportPath);
            var window = new ImportReportView
            {
                DataContext = new ImportReportViewModel(reportUri)
            };

            // Closing the earlier window for the same URI runs its Closed handler, which removes
            // the key before the new window is stored under it.
            if (_importReportWindows.ContainsKey(reportUri))
            {
                _importReportWindows[reportUri].Close();
            }
            _importReportWindows[reportUri] = window;
            // Removes the entry for this URI whenever the window closes, whether the user closes
            // it or CloseImportReports does.
            window.Closed += (sender, e) =>
            {
                if (_importReportWindows.ContainsKey(reportUri))
                {
                    _importReportWindows.Remove(reportUri);
                }
            };

            window.Show();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var app = Application.Current as SingleInstanceApplication;
            // Restores placement once the native window exists. The stored string is then cleared
            // so it is not applied again.
            this.RestorePlacement(app.PlacementStr);
            app.PlacementStr = null;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Runs before the cancel check, so report windows close even when the workspace close
            // is cancelled.
            CloseImportReports();
            if (!e.Cancel)
            {
                // Placement is saved only when the close will go ahead.
                this.SavePlacement();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Passing null detaches the model from the view model before the window is gone.
            SetNewModel(null);
            base.OnClosed(e);
            Logger.Log.WorkspaceWindowDestroyed();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsWaiting" || e.PropertyName == "IsBusy")
            {
                // Either flag shows the wait cursor; null drops the window's own cursor setting.
                Cursor = (_viewModel.IsWaiting || _viewModel.IsBusy) ? Cursors.Wait : null;
            }
            else if (e.PropertyName == "IsTutorialPaneVisible")
            {
                UpdateTutorialPane();
            }
        }

        private void UpdateTutorialPane()
        {
            if (_viewModel.IsTutorialPaneVisible)
            { // [pane visible]
                // The tutorial view is built the first time the pane is shown and is then kept
                // while the pane is hidden.
                if (TutorialViewContainer.Content == null)
                {
                    TutorialViewContainer.Content = new EvmeDex.Platform.Views.TutorialView
                    {
                        DataContext = _viewModel.TutorialViewModel,
                    };
                }
                TutorialColumnDefinition.MinWidth = TutorialColumnMinimumWidth;
                TutorialColumnDefinition.MaxWidth = TutorialColumnMaximumWidth;
                // Restores the width saved at the last hide, or 345 the first time.
                TutorialColumnDefinition.Width = _tutorialColumnWidth;
            }
            else
            { // [pane hidden]
                // Width is saved only if the pane has been shown before, so hiding it first keeps
                // the default width.
                if (TutorialViewContainer.Content != null)
                {
                    _tutorialColumnWidth = TutorialColumnDefinition.Width;
                }
                // MaxWidth is left unchanged; a zero minimum and zero width are enough to collapse
                // the column.
                TutorialColumnDefinition.MinWidth = 0;
                TutorialColumnDefinition.Width = new GridLength(0);
            }
        }

        private void RefreshWorkspace(object sender, ExecutedRoutedEventArgs e)
        {
            // Does nothing while no view model is attached.
            if (_viewModel != null)
            {
                _viewModel.RefreshWorkspace();
            }
        }

        private void CloseImportReports()
        {
            // ToList copies the windows, because each Close runs a Closed handler that removes
            // from the dictionary during the loop.
            foreach(var window in _importReportWindows.Values.ToList())
            {
                try
                {
                    // A failure while closing one window is ignored so the remaining windows are
                    // still closed.
                    window?.Close();
                }
                catch { } // squashing error state
            }
        }
    }
}
