/*
 * Generic control that shows, inside a content host, a child view chosen by the resolved choice of
 * its branch view model's decision property. On each DataContext change it moves its choice
 * handler from the old view model to the new one. Views are created through the abstract factory
 * on first use and then cached per option. Subclasses must call Initialize with the host before
 * any decision is displayed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Prism.Mvvm;
using Prism.Events;
using System.Collections.Generic;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer
{
  public abstract class FieldEditorBranchView<OptionT> : UserControl
	{
		private ContentControl _fieldView;
		private Dictionary<OptionT, FrameworkElement> _cachedViews;

		public FieldEditorBranchView() : base()
		{
			DataContextChanged += FieldEditorView_DataContextChanged;
			_cachedViews = new();
		}

		protected void Initialize(ContentControl fieldView)
		{
			_fieldView = fieldView;
		}

		private void FieldEditorView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			FieldEditorBranchVM<OptionT> oldVM = e.OldValue as FieldEditorBranchVM<OptionT>;
			FieldEditorBranchVM<OptionT> newVM = e.NewValue as FieldEditorBranchVM<OptionT>;
			if (oldVM != null)
			{
				oldVM.Decision.RemoveResolvedChoiceChangedHandler(OnDecisionChanged);
				// Dropping the cache means views built while the old view model was bound are
				// never shown for the new one.
				_cachedViews.Clear();
			}

			if (newVM != null)
			{
				newVM.Decision.AddResolvedChoiceChangedHandler(OnDecisionChanged);
				// Called directly so the new view model's current choice is shown at once, without
				// waiting for a change event.
				OnDecisionChanged(newVM);
			}
		}

		private void OnDecisionChanged(object sender, EventArgs args)
		{
			// The sender is ignored: the view model is read from the current DataContext.
			FieldEditorBranchVM<OptionT> vm = this.DataContext as FieldEditorBranchVM<OptionT>;
			OnDecisionChanged(vm);
		}

		private void OnDecisionChanged(FieldEditorBranchVM<OptionT> vm)
		{
			OptionT decisionValue = vm.Decision.ResolvedChoice;
			FrameworkElement view;

			if (!_cachedViews.ContainsKey(decisionValue))
			{
				view = CreateViewFromOptionType(decisionValue);
				if (view != null)
				{
					view.DataContext = vm.ActiveChild;
				}
				// A null result is cached too, so the factory is not asked again for an option
				// that has no view, and the host is emptied.
				_cachedViews.Add(decisionValue, view);
			}
			else
			{
				view = _cachedViews[decisionValue];
				// A reused view is rebound when the active child has changed since it was cached.
				if (view != null && view.DataContext != vm.ActiveChild)
				{
					view.DataContext = vm.ActiveChild;
				}
			}

			if (view != null)
			{
				_fieldView.Content = view;
				_fieldView.UpdateLayout();
			}
			else
			{
				_fieldView.Content = null;
			}
		}
		protected abstract FrameworkElement CreateViewFromOptionType(OptionT option);
	}
}
