/*
 * Hosts the component studio window, a docking site of component editor tabs driven by a
 * ComponentStudioViewModel. When the DataContext becomes that view model, the window subscribes to
 * its event aggregator and to dock-site events, so that sidebar layout is copied between editor
 * tabs that share a parent container. On throttled data requests and on deactivation, the focused
 * TextBox binding is pushed to its source. Undo and redo keys are routed to the view model,
 * activation refreshes data, and the window placement and docking layout are restored when the
 * window source is initialized and saved on close.
 */
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using System.Linq.Expressions;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public partial class ComponentStudioView : Window, ITopLevelWindow, IParserErrorTargetWindow
	{
		/// <summary>
		/// Supplies the localized texts that the constructor uses to override the docking library's
		/// built-in captions and tooltips.
		/// </summary>
		private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");
		/// <summary>
		/// Static, so every instance shares one serializer; RestoreLayout reads its RootNode right
		/// after LoadFromString, so that node reflects the most recent load.
		/// </summary>
		private static DockSiteLayoutSerializer s_serializer = new DockSiteLayoutSerializer();

		#region Static methods

		/// <summary>
		/// Checks the visual ancestry of the focus target against ComponentStudioView and
		/// BaseToolWindowView; an input element that is not a DependencyObject is passed on as
		/// null.
		/// </summary>
		public static bool InsideComponentStudio(IInputElement location)
		{
			return VisualTreeUtil.IsElementChildOfParentType(location as DependencyObject, typeof(ComponentStudioView), typeof(BaseToolWindowView));
		}

		#endregion

		#region Constructors

		public ComponentStudioView()
		{
			InitializeComponent();

			// These are static calls on the docking library's string table, so the overrides are
			// not tied to this window instance.
			ActiproSoftware.Products.Docking.SR.SetCustomString("UIStandardSwitcherDocumentsText", s_resourceAccessor.GetLocalizedString("OpenComponents"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandCloseAllDocumentsText", s_resourceAccessor.GetLocalizedString("CloseAllTabs"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandPinTabText", s_resourceAccessor.GetLocalizedString("PinTab"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UIAdvancedTabItemToggleLayoutKindButtonToolTip", s_resourceAccessor.GetLocalizedString("UnpinTab"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandKeepTabOpenText", s_resourceAccessor.GetLocalizedString("KeepTabOpen"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UIAdvancedTabItemKeepOpenButtonToolTip", s_resourceAccessor.GetLocalizedString("KeepTabOpen"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandCloseOthersText", s_resourceAccessor.GetLocalizedString("CloseOtherTabs"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandMoveToNewHorizontalContainerText", s_resourceAccessor.GetLocalizedString("NewHorizontalTabGroup"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandMoveToNewVerticalContainerText", s_resourceAccessor.GetLocalizedString("NewVerticalTabGroup"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandMoveToPreviousContainerText", s_resourceAccessor.GetLocalizedString("MoveToPreviousTabGroup"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandMoveToNextContainerText", s_resourceAccessor.GetLocalizedString("MoveToNextTabGroup"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandCloseWindowText", s_resourceAccessor.GetLocalizedString("CloseTab"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UIAdvancedTabItemCloseButtonToolTip", s_resourceAccessor.GetLocalizedString("CloseTab"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandMakeFloatingWindowText", s_resourceAccessor.GetLocalizedString("Float"));
			ActiproSoftware.Products.Docking.SR.SetCustomString("UICommandMoveToPrimaryMdiHostText", s_resourceAccessor.GetLocalizedString("MoveToMainWindow"));

            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(ComponentStudioView_PreviewKeyDown);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ComponentStudioView_DataContextChanged);
            this.Deactivated += ComponentStudioView_Deactivated;//v10.9 workaround: during binding updates attached by TextMacroControl.BindTextTo, current element's binding source is not updated, so before save and close we call UpdateCurrentElementBindingSource.

            Logger.Log.ComponentStudioWindowCreated();
        }
		#endregion
		
        /// <summary>
        /// Dock-site handlers are removed before being added again, so repeated DataContext changes
        /// never attach them twice; if the new DataContext is not a ComponentStudioViewModel (for
        /// example null after closing), they stay detached.
        /// </summary>
        private void ComponentStudioView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            ComponentsDockSite.WindowActivated -= ComponentsDockSite_WindowActivated;
            ComponentsDockSite.WindowsDragged -= ComponentsDockSite_WindowsDragged;
            if (this.DataContext is ComponentStudioViewModel viewModel)
			{
                viewModel.EventAggregator.GetEvent<ThrottledComponentDataRequestedEvent>().Subscribe(UpdateCurrentElementBindingSource);
                viewModel.EventAggregator.GetEvent<SidebarLayoutChangedEvent>().Subscribe(SidebarLayoutChanged);
                ComponentsDockSite.WindowActivated += ComponentsDockSite_WindowActivated;
                ComponentsDockSite.WindowsDragged += ComponentsDockSite_WindowsDragged;
            }
		}

        private void ComponentStudioView_Deactivated(object sender, EventArgs e)
        {
            this.UpdateCurrentElementBindingSource();
        }

        /// <summary>
        /// Only editor tabs react: the activated tab first adopts a sibling's sidebar layout and
        /// then reloads its data.
        /// </summary>
        private void ComponentsDockSite_WindowActivated(object sender, DockingWindowEventArgs e)
        {
            if (e.Window.DataContext is BaseComponentViewModel)
            {
                CopySidebarLayoutFromSiblingWindow(e.Window);

                //ensure we have pristine data, since the user might have left the window open while changes appeared in other editors
                (e.Window.DataContext as BaseComponentViewModel)?.Refresh();
            }
        }

        /// <summary>
        /// After a drag, each dragged editor takes the sidebar layout of a sibling in the parent
        /// container it now belongs to; non-editor windows are skipped, which keeps
        /// CopySidebarLayoutFromSiblingWindow from throwing.
        /// </summary>
        private void ComponentsDockSite_WindowsDragged(object sender, DockingWindowsEventArgs e)
        {
            foreach (DockingWindow w in e.Windows)
            {
				if (w.DataContext is BaseComponentViewModel)
				{
					CopySidebarLayoutFromSiblingWindow(w);
				}
            }
        }

        /// <summary>
        /// Copies from the first other editor document with the same ParentContainer; if the target
        /// is alone in its container, nothing changes. Throws when the target is not an editor, so
        /// callers check the DataContext first.
        /// </summary>
        private void CopySidebarLayoutFromSiblingWindow(DockingWindow targetWindow)
        {
            if (targetWindow == null)
            {
                throw new ArgumentNullException(nameof(targetWindow));
            }

            if (!(targetWindow.DataContext is BaseComponentViewModel targetViewModel))
            {
                throw new ArgumentException(nameof(targetWindow));
            }

            BaseComponentViewModel sourceViewModel = ComponentEditorWindows.Where(w =>
                w != targetWindow &&
                w.ParentContainer == targetWindow.ParentContainer &&
                w.DataContext is BaseComponentViewModel)
               .Select(w => w.DataContext as BaseComponentViewModel)
               .FirstOrDefault();

            if (sourceViewModel != null)
            {
                BaseComponentViewModel.CopySidebarProperties(sourceViewModel, targetViewModel);
            }
        }

        /// <summary>
        /// The reverse of CopySidebarLayoutFromSiblingWindow: the source's sidebar properties are
        /// pushed to every other editor document in the same ParentContainer.
        /// </summary>
        private void CopySidebarLayoutToSiblingWindows(DockingWindow sourceWindow)
        {
            if (sourceWindow == null)
            {
                throw new ArgumentNullException(nameof(sourceWindow));
            }

            if (!(sourceWindow.DataContext is BaseComponentViewModel sourceViewModel))
            {
                throw new ArgumentException(nameof(sourceWindow));
            }
			
			foreach (BaseComponentViewModel targetViewModel in ComponentEditorWindows.Where(w =>
                w != sourceWindow &&
                w.ParentContainer == sourceWindow.ParentContainer &&
                w.DataContext is BaseComponentViewModel)
               .Select(w => w.DataContext as BaseComponentViewModel))
            {
                BaseComponentViewModel.CopySidebarProperties(sourceViewModel, targetViewModel);
            }
        }

        /// <summary>
        /// Evaluated anew on each enumeration and limited to document windows whose DataContext is
        /// a component view model; tool windows are never included.
        /// </summary>
        private IEnumerable<DockingWindow> ComponentEditorWindows
        {
            get { return ComponentsDockSite.Documents.Where(w => (w.DataContext is BaseComponentViewModel)); }
        }

        /// <summary>
        /// Pushes pending text only when the studio is writable and the element with logical focus
        /// in this window has a binding on TextBox.Text; any other focused element is left
        /// untouched.
        /// </summary>
        private void UpdateCurrentElementBindingSource()
        {
            if (this.DataContext is ComponentStudioViewModel viewModel && !viewModel.IsReadOnly && 
                FocusManager.GetFocusedElement(this) is FrameworkElement current)
            {
                var bindingExpression = current.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
            }
        }

        /// <summary>
        /// Matches the window by DataContext reference; if the source view model is not shown in
        /// any editor document, no layout is propagated.
        /// </summary>
        private void SidebarLayoutChanged(BaseComponentViewModel source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            DockingWindow sourceWindow = this.ComponentEditorWindows.FirstOrDefault(w => w.DataContext == source);
            if (sourceWindow != null)
            {
                CopySidebarLayoutToSiblingWindows(sourceWindow);
            }
        }

		/// <summary>
		/// Marking the key handled in the preview phase stops it from reaching focused controls, so
		/// a TextBox does not run its own undo or redo as well. Keys other than undo and redo pass
		/// through unchanged.
		/// </summary>
		private void ComponentStudioView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			ComponentStudioViewModel viewModel = this.DataContext as ComponentStudioViewModel;

			if (viewModel == null)
				return;

			KeyCommandEvaluator.KeyCommand command = KeyCommandEvaluator.GetKeyCommand(e);
			if (command == KeyCommandEvaluator.KeyCommand.Undo)
			{
				viewModel.UndoComponentCommand.Execute();
				e.Handled = true;
				return;
			}
			if (KeyCommandEvaluator.KeyCommand.Redo == command)
			{
				viewModel.RedoComponentCommand.Execute();
				e.Handled = true;
			}
		}

		public string FilePath
		{
			// Requires the DataContext to be a ComponentStudioViewModel; a null DataContext makes
			// this getter throw NullReferenceException, and another type throws
			// InvalidCastException.
			get { return ((ComponentStudioViewModel)this.DataContext).ComponentFilePath; }
		}

		public Task OpenFileAsync(CommandSwitchParser commandLine)
		{
			throw new NotSupportedException();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

            //ensure we have pristine data, since the user might have left the window open while changes appeared in other editors
            (this.DataContext as ComponentStudioViewModel)?.Refresh();
        }

		/// <summary>
		/// base.OnClosing raises the Closing event, so a handler that cancels closing also prevents
		/// the layout from being saved.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!e.Cancel)
			{
				SaveLayout();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// need to explicitly set DataContext to null; otherwise, the CS VM will not be disposed
			this.DataContext = null;
		}

		/// <summary>
		/// Layout is restored here because the window handle exists by now but the window is not
		/// yet shown, so placement applies before the first display.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			RestoreLayout();
		}

		private void SaveLayout()
		{
			this.SavePlacement();
			// The serialized dock-site layout is stored as one string under
			// "Window"/"ComponentStudioLayout", which RestoreLayout reads back.
			string layout = s_serializer.SaveToString(ComponentsDockSite);
			Util.WriteHDRegString("Window", "ComponentStudioLayout", layout);
		}

		private void RestoreLayout()
		{
			// Placement is restored even when no saved docking layout exists; a null or empty
			// saved string leaves the dock site at its XAML defaults.
			this.RestorePlacement();

			//Load layout
			string savedLayout = Util.GetHDRegString("Window", "ComponentStudioLayout", null);
			if (!String.IsNullOrEmpty(savedLayout))
			{
				s_serializer.LoadFromString(savedLayout, ComponentsDockSite);

				foreach (ToolWindow toolWindow in ComponentsDockSite.ToolWindows)
				{
					// Each tool window is reopened, and then its State is taken from the saved
					// node with the same SerializationId; tool windows absent from the saved
					// layout stay open with their current state.
					toolWindow.IsOpen = true;
					var savedToolWindow = s_serializer.RootNode.ToolWindows.Where(xmlWindow => xmlWindow.SerializationId == toolWindow.SerializationId).FirstOrDefault();
					if (savedToolWindow != null)
					{
						toolWindow.State = savedToolWindow.State;
					}
				}
			}
		}

		public IntPtr GoToErrorLocation(ParserStackEntry parserStackEntry)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Blank or whitespace names are rejected with ArgumentNullException. The window is shown
		/// before the view model opens the component, and IntPtr.Zero is returned in every case,
		/// including when the DataContext is not a studio view model.
		/// </summary>
		public IntPtr EditComponent(string componentName)
		{
			if (String.IsNullOrWhiteSpace(componentName))
				throw new ArgumentNullException(nameof(componentName));

			ComponentStudioViewModel vm = this.DataContext as ComponentStudioViewModel;
			if (vm != null)
			{
				this.Show();
				vm.EditComponent(componentName);
			}
			return IntPtr.Zero;
		}

        /// <summary>
        /// Publishes only when the new focus is inside the studio, not within a
        /// TemplatableTextPropertyView, and outside any templatable text focus scope; focus moving
        /// to other windows publishes nothing.
        /// </summary>
        private void ComponentStudio_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (!(this.DataContext is ComponentStudioViewModel vm))
				return;

			if (InsideComponentStudio(e.NewFocus) && !IsPartOfTemplatableTextPropertyView(e.NewFocus) && OutsideTemplatableTextFocusScope(e.NewFocus))
			{
				vm.EventAggregator.GetEvent<FocusChangedToNonTemplatableLocationInsideComponentStudio>().Publish();
			}
		}

		private bool OutsideTemplatableTextFocusScope(object location)
		{
			return TemplatableTextFocusScope.OutsideTemplatableTextFocusScope(location);
		}

		private bool IsPartOfTemplatableTextPropertyView(IInputElement location)
		{
            return VisualTreeUtil.IsElementChildOfParentType(location as DependencyObject, typeof(TemplatableTextPropertyView));
		}
	}
}
