using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// A node of a field specification's decision tree: it owns value properties, hears their
	/// choice changes and passes them on to its parent, so the root learns of every change below it.
	/// </summary>
	public abstract class DecisionNode : BindableBase, IDecisionNode
	{
		protected DecisionNode(IDecisionNode parent)
		{
			Parent = parent;
		}

		public IDecisionNode Parent { get; }

		public List<IFieldProperty> ValueProperties { get; } = new List<IFieldProperty>();

		public bool HaveChoicesChangedSinceSnapshot { get; set; }

		public void AddValueProperty(IFieldProperty prop)
		{
			ValueProperties.Add(prop);
			prop.AddChoiceChangedHandler(OnDescendantChoiceChanged);
			prop.AddResolvedChoiceChangedHandler(OnDescendantResolvedChoiceChanged);
		}

		public void RemoveValueProperty(IFieldProperty prop)
		{
			prop.RemoveChoiceChangedHandler(OnDescendantChoiceChanged);
			prop.RemoveResolvedChoiceChangedHandler(OnDescendantResolvedChoiceChanged);
			ValueProperties.Remove(prop);
		}

		public virtual void ApplyToOwnAndChildProperties(Action<IFieldProperty> a)
		{
			foreach (IFieldProperty prop in ValueProperties)
			{
				a(prop);
			}
		}

		public void ApplyToSelfAndAncestors(Action<DecisionNode> a)
		{
			a(this);
			(Parent as DecisionNode)?.ApplyToSelfAndAncestors(a);
		}

		public virtual void ClearAllFieldProperties()
		{
			foreach (IFieldProperty prop in ValueProperties)
			{
				prop.ClearAll();
			}
		}

		/// <summary>
		/// src must be a node of the same shape: its value properties are copied pairwise, in the
		/// order they were added.
		/// </summary>
		public virtual void CopyToSelf(IDecisionNode src)
		{
			for (int i = 0; i < ValueProperties.Count; i++)
			{
				ValueProperties[i].CopyToSelf(src.ValueProperties[i]);
			}
		}

		public virtual bool HasNonDefaultChoice()
		{
			return ValueProperties.Any(prop => prop.HasNonEmptyChoice);
		}

		/// <summary>
		/// A node without a decision property has nothing to choose.
		/// </summary>
		public virtual void MakeDecisionChoice()
		{
		}

		public virtual void OnDescendantChoiceChanged(object sender, EventArgs args)
		{
			HaveChoicesChangedSinceSnapshot = true;
			Parent?.OnDescendantChoiceChanged(sender, args);
		}

		public virtual void OnDescendantResolvedChoiceChanged(object sender, EventArgs args)
		{
			Parent?.OnDescendantResolvedChoiceChanged(sender, args);
		}
	}
}
