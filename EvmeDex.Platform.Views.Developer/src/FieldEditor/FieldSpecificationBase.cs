/*
 * A decision-tree node that owns one decision property of type ValueT and maps each option value
 * of that property to a child node. Copying, clearing, default detection and property application
 * each combine the base node's handling, the decision property and every child, so a whole subtree
 * is handled from its root.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Import;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.FieldEditor
{
	public class FieldSpecificationBase<ValueT> : DecisionNode, IFieldSpecificationBase<ValueT>
	{
		#region Construction
		private Dictionary<ValueT, IDecisionNode> _children = new Dictionary<ValueT, IDecisionNode>();

		public FieldSpecificationBase(IDecisionNode parent, FieldProperty<ValueT> decisionProperty)
			: base(parent)
		{
			DecisionProperty = decisionProperty;
		}
		#endregion

		public void AddChild(ValueT option, IDecisionNode decisionNode)
		{
			// Dictionary.Add throws on a duplicate option, so each option can own only one child.
			_children.Add(option, decisionNode);
		}

		#region IFieldSpecificationBase<ValueT> Members

		public FieldProperty<ValueT> DecisionProperty { get; protected set; }

		#endregion

		public override void CopyToSelf(IDecisionNode src)
		{
			// The cast throws if src is a different node type, so copies only work between nodes
			// of the same specification class.
			FieldSpecificationBase<ValueT> fieldSpecs = (FieldSpecificationBase<ValueT>)src;
			base.CopyToSelf(src);

			DecisionProperty.CopyToSelf(fieldSpecs.DecisionProperty);

			foreach (var childEntry in _children)
			{
				IDecisionNode thisChild = childEntry.Value;
				// Children are matched by option key, so src must hold a child for every option
				// this node has, or the indexer throws KeyNotFoundException; src children with
				// keys this node lacks are ignored.
				IDecisionNode srcChild = fieldSpecs._children[childEntry.Key];
				thisChild.CopyToSelf(srcChild);
			}
		}

		/// <summary>
		/// Stops at the first non-default found: base node first, then the decision property, then
		/// each child's subtree.
		/// </summary>
		public override bool HasNonDefaultChoice()
		{
			if (base.HasNonDefaultChoice())
			{
				return true;
			}

			if (DecisionProperty.HasNonEmptyChoice)
			{
				return true;
			}

			foreach (var childEntry in _children)
			{
				if (childEntry.Value.HasNonDefaultChoice())
				{
					return true;
				}
			}

			return false;
		}

		public override void ClearAllFieldProperties()
		{
			base.ClearAllFieldProperties();

			DecisionProperty.ClearAll();

			if (_children != null)
			{
				foreach (var childEntry in _children)
				{
					childEntry.Value.ClearAllFieldProperties();
				}
			}
		}

		public override void MakeDecisionChoice()
		{
			if (!DecisionProperty.HasChoice)
			{
				// Fixes the resolved value as an explicit choice only when none is set, so an
				// existing choice is kept; children are not visited here.
				DecisionProperty.Choice = DecisionProperty.ResolvedChoice;
			}
		}

		public override void ApplyToOwnAndChildProperties(Action<EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding.IFieldProperty> saveProperty)
		{
			// The decision property is passed before the base node's properties, and children
			// follow depth-first.
			saveProperty(DecisionProperty);
			base.ApplyToOwnAndChildProperties(saveProperty);

			if (_children != null)
			{
				foreach (var childEntry in _children)
				{
					childEntry.Value.ApplyToOwnAndChildProperties(saveProperty);
				}
			}
		}
	}
}
