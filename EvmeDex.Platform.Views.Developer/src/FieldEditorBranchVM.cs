/*
 * Acts as a branch node in a tree of field editors, keeping one child editor per option value and
 * routing work to the child that matches the decision property's resolved choice. Children are
 * registered with AddChildFieldEditor. When the decision's resolved choice changes, the handler
 * activates the matching child or deactivates the current one. Update, PersistField, replace-mode
 * queries, navigation and load callbacks reach only the active child, while Initialize,
 * ClearAdvancedMode and OnClearAllChoices reach every registered child. The constructor subscribes
 * to the decision, so UnSubscribeFromEvents is needed to detach the handler.
 */
using EvmeDex.Platform.Utility.Collections;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
	public abstract class FieldEditorBranchVM<TOption> : FieldEditorNodeVM, IFieldEditorBranchVM<TOption>
	{
		/// <summary>
		/// Keeps the option together with its child, and null means no child is active.
		/// </summary>
		private KeyValuePair<TOption, IFieldEditorNodeVM>? _activeChild = null;

		protected OrderedDictionary<TOption, IFieldEditorNodeVM> ChildFieldEditorNodes { get; } = new OrderedDictionary<TOption, IFieldEditorNodeVM>();

		public FieldEditorBranchVM(IFieldProperty<TOption> decisionProperty, IEventAggregator eventAggregator) : base(eventAggregator)
		{
			this.Decision = decisionProperty;

			SubscribeToEvents();
		}

		public override void SubscribeToEvents()
		{
			this.Decision.AddResolvedChoiceChangedHandler(DecisionResolvedChoiceChangedHandler);
			// Each subscribe raises this count and each unsubscribe lowers it, so calls should be
			// paired.
			_refCount++;
		}

		public override void UnSubscribeFromEvents()
		{
			this.Decision.RemoveResolvedChoiceChangedHandler(DecisionResolvedChoiceChangedHandler);
			_refCount--;
		}

		public IFieldProperty<TOption> Decision { get; }

		public IFieldEditorNodeVM ActiveChild => _activeChild?.Value;

		private void DecisionResolvedChoiceChangedHandler(object sender, EventArgs args)
		{
			TOption resolvedChoice = this.Decision.ResolvedChoice;
			// A resolved choice with no registered child leaves the branch with no active child,
			// so forwarded calls become no-ops.
			if (this.ChildFieldEditorNodes.ContainsKey(resolvedChoice))
			{
				this.ActivateChild(resolvedChoice);
			}
			else
			{
				this.DeactivateActiveChild();
			}
		}

		public override async Task Initialize()
		{
			// Children initialize concurrently, and the returned task finishes only when all of
			// them have.
			await Task.WhenAll(this.ChildFieldEditorNodes
				.Select(child => child.Value.Initialize()));
		}

		public void AddChildFieldEditor(TOption option, IFieldEditorNodeVM fieldEditorNodeVM)
		{
			this.ChildFieldEditorNodes.Add(option, fieldEditorNodeVM);
		}

		public void ActivateChild(TOption option)
		{
			if (!this.ChildFieldEditorNodes.TryGetValue(option, out IFieldEditorNodeVM childNodeVm))
				throw new ArgumentException("AddChildFieldEditor was not called for this option.", nameof(option));

			// Any previously active child is replaced here without its Deactivate being called.
			this._activeChild = new KeyValuePair<TOption, IFieldEditorNodeVM>(option, childNodeVm);
			this._activeChild.Value.Value.Activate();
		}

		public void DeactivateActiveChild()
		{
			if (this._activeChild.HasValue)
			{
				this._activeChild.Value.Value.Deactivate();
				this._activeChild = null;
			}
		}

		public override void Update()
		{
			// Call Update on the ActiveChild (passthrough)
			this.ActiveChild?.Update();
		}

		public override void PersistField(Field field)
		{
			// Call PersistField on the ActiveChild (passthrough)
			if (this._activeChild.HasValue)
			{
				this._activeChild.Value.Value.PersistField(field);
			}
		}

		public override void ClearAdvancedMode()
		{
			foreach (var child in this.ChildFieldEditorNodes)
			{
				child.Value.ClearAdvancedMode();
			}
		}

		public override bool GetInReplaceMode()
		{
			if (this._activeChild.HasValue)
			{
				return this._activeChild.Value.Value.GetInReplaceMode();
			}

			// With no active child, the answer comes from the base node instead.
			return base.GetInReplaceMode();
		}

		public override void OnNavigationOutsideField()
		{
			if (this._activeChild.HasValue)
			{
				this._activeChild.Value.Value.OnNavigationOutsideField();
			}
		}

		public override async Task OnClearAllChoices()
		{
			await Task.WhenAll(this.ChildFieldEditorNodes
				.Select(child => child.Value.OnClearAllChoices()));
		}

		public override void OnLoadedPropertiesFromField(Field field)
		{
			if (this._activeChild.HasValue)
			{
				this._activeChild.Value.Value.OnLoadedPropertiesFromField(field);
			}
		}

		~FieldEditorBranchVM()
		{
			// Following the dispose pattern, false marks this as a finalizer call rather than an
			// explicit dispose.
			Dispose(false);
		}
	}
}
