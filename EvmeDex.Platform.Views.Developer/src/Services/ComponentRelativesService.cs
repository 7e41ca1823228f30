/*
 * Works out which components of a package count as relatives of one root dialog. The service
 * builds a new ComponentRelativesBuilder for each call, and its constructor does all the work in a
 * fixed order. It indexes the input components by name and position and maps each common component
 * to the dialogs that list it. It then collects relatives from the root, walking down into
 * referenced dialogs and up to the dialogs that list them. Last, it builds a dialog graph from the
 * repository context to find the root's descendants, its ancestors and its enclosing repeats.
 * GetRelatives returns the collected components in package order, filtered by IsValidRelative when
 * shared dialogs are allowed.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

#pragma warning disable IDE1006 // Naming Styles

namespace EvmeDex.Platform.Views.Developer.Services
{
	/// <summary>
	/// Given a list of all components in an Interviews Pkg, compute the variable contexts of referenced Dialog
	/// components
	/// </summary>
	public class ComponentRelativesService
	{
		private readonly IComponentRepositoryContext _context;

		public ComponentRelativesService(IComponentRepositoryContext context)
		{
			_context = context;
		}

		/// <summary>
		/// Throws ArgumentNullException for null components, and the builder throws the same for a
		/// null dialog or context. Each call builds a fresh graph, so the result reflects only the
		/// components passed in that call.
		/// </summary>
		public IEnumerable<IComponentDescriptor> GetDialogRelativeComponents(Dialog dialog, IEnumerable<IComponentDescriptor> components)
		{
			if (components == null)
			{
				throw new ArgumentNullException(nameof(components));
			}
			ComponentRelativesBuilder builder = new ComponentRelativesBuilder(components, _context, dialog);
			return builder.GetRelatives();
		}

		public bool IsComponentRelativeOfDialog(string componentName, Dialog dialog, IEnumerable<IComponentDescriptor> items)
		{
			// Matches by exact, case-sensitive name against the full relatives list, which is
			// rebuilt on every call.
			return GetDialogRelativeComponents(dialog, items).Any(r => r.Name == componentName);
		}

		private class ComponentRelativesBuilder
		{
			private readonly IComponentRepositoryContext _context;

			/// <summary>
			/// Maps each component name to its position in the input sequence and to its
			/// descriptor; the position sets the order GetRelatives returns.
			/// </summary>
			private readonly Dictionary<string, (int, IComponentDescriptor)> _allComponentsDictionary =
				new Dictionary<string, (int, IComponentDescriptor)>();

			/// <summary>
			/// The relatives gathered from the root dialog, keyed by name with the same (position,
			/// descriptor) pair, so each name appears once.
			/// </summary>
			private readonly Dictionary<string, (int, IComponentDescriptor)> _componentRelativesDictionary =
				new Dictionary<string, (int, IComponentDescriptor)>();

			/// <summary>
			/// For each common component, the dialogs whose items list it; Add uses this to climb
			/// from a dialog to the dialogs that contain it.
			/// </summary>
			private readonly Dictionary<string, List<Dialog>> _componentsAndParentDialogs = new Dictionary<string, List<Dialog>>();
			/// <summary>
			/// Nodes are built from every dialog in the repository context, not from the input
			/// list, so the graph can hold dialogs the input lacks.
			/// </summary>
			private readonly Dictionary<string, DialogNode> _dialogNodes = new Dictionary<string, DialogNode>();
			private readonly Dictionary<string, int> _dialogLevel = new Dictionary<string, int>();
			private readonly HashSet<string> _rootDialogDescendants = new HashSet<string>();
			private readonly HashSet<string> _rootDialogAncestors = new HashSet<string>();
			/// <summary>
			/// For each dialog name, the names of repeated dialogs that enclose it with no other
			/// repeat in between.
			/// </summary>
			private readonly Dictionary<string, HashSet<string>> _repeatContexts = new Dictionary<string, HashSet<string>>();
			private readonly Dialog _rootDialog;

			private readonly bool _debugging = false;

			/// <summary>
			/// Read once per builder; GetRelatives applies IsValidRelative only when this is true.
			/// </summary>
			private readonly bool _allowSharedDialogs = Util.AllowSharedDialogs();

			public ComponentRelativesBuilder(
				IEnumerable<IComponentDescriptor> allComponents,
				IComponentRepositoryContext context,
				Dialog rootDialog)
			{
				if (allComponents == null)
				{
					throw new ArgumentNullException(nameof(allComponents));
				}
				_context = context ?? throw new ArgumentNullException(nameof(context));

				_rootDialog = rootDialog ?? throw new ArgumentNullException(nameof(rootDialog));

				// The order matters: Add looks up both dictionaries filled here, and the
				// descendant, ancestor and repeat passes all read the nodes that CreateDialogNodes
				// makes.
				PopulateAllComponentsDictionary(allComponents);
				PopulateRelativesDictionary(allComponents);
				Add(rootDialog);
				CreateDialogNodes();
				// The root must be one of the context's dialogs, otherwise this indexer throws
				// KeyNotFoundException.
				AddDialogAndDescendants(_dialogNodes[_rootDialog.Name]);
				if (_debugging)
				{
					TraceSet(_rootDialogDescendants);
				}
				AddDialogAndAncestors(_dialogNodes[_rootDialog.Name]);
				if (_debugging)
				{
					TraceSet(_rootDialogAncestors);
				}
				CreateRepeatContexts();
				if (_debugging)
				{
					TraceRepeatContexts();
				}
			}

			public IEnumerable<IComponentDescriptor> GetRelatives()
			{
				List<IComponentDescriptor> dialogs =
					(from p in _componentRelativesDictionary
						select p.Value.Item2
						into d
						where d.Type == CompType.variableListType
						select d).ToList();
				// Every dialog in the relatives is reached by Add starting at the root, so a lone
				// dialog here is the root itself, and it is left out of the result; with two or
				// more dialogs the root stays in.
				IComponentDescriptor excludedDialogDescriptor = dialogs.Count == 1 ? dialogs[0] : null;

				// Return the list sorted by the position in the package because that's how the Exported Files dialog does it
				List<IComponentDescriptor> unsorted = (from p in _componentRelativesDictionary
					orderby p.Value.Item1
					select p.Value.Item2
					into componentDescriptor
					where componentDescriptor != excludedDialogDescriptor
					select componentDescriptor).ToList();
				if (_debugging)
				{
					// Dump out references that are not in the valid list
					List<IComponentDescriptor> invalidRelatives =
						unsorted.Where(r => !IsValidRelative(r))
							.ToList();
					Trace.WriteLine(string.Join(Environment.NewLine, invalidRelatives.Select(d => d.Name).OrderBy(n => n)));
				}

				// With shared dialogs allowed, dialogs that are not descendants, ancestors,
				// linked, or in a compatible repeat context are dropped, while non-dialog
				// components always pass.
				if (_allowSharedDialogs)
				{
					return unsorted.Where(r => IsValidRelative(r));
				}
				else
				{
					// Just return them all
					return unsorted;
				}
			}

			private void Add(Dialog dialog)
			{
				// Stops on null, on a dialog already collected, or on one missing from the input
				// list. The entry is stored before any recursion, and this ContainsKey check is
				// what ends the mutual recursion with AddChildComponentsToRelatives and
				// ProcessDialogsParentDialogs when dialogs refer to each other.
				if (dialog == null || _componentRelativesDictionary.ContainsKey(dialog.Name) ||
				    !_allComponentsDictionary.TryGetValue(dialog.Name, out (int, IComponentDescriptor) descriptor))
				{
					return;
				}

				// Add the dialog to the relatives dictionary
				_componentRelativesDictionary[dialog.Name] = descriptor;

				// Add components referenced from this dialog
				foreach (string componentName in dialog.Items.Select(i => i.Name)
					.Where(s => !string.IsNullOrEmpty(s) && !_componentRelativesDictionary.ContainsKey(s)))
				{
					// Nested dialogs are walked downward through Add, while a common component is
					// taken only when it has a linked dialog.
					AddChildComponentsToRelatives(componentName);
				}
				// Include parent dialogs of the dialog
				ProcessDialogsParentDialogs(dialog);
			}

			/// <summary>
			/// Positions count from zero in input order, so the third component gets 2.
			/// Dictionary.Add throws ArgumentException if two components share a name.
			/// </summary>
			private void PopulateAllComponentsDictionary(IEnumerable<IComponentDescriptor> allComponents)
			{
				int count = 0;
				foreach (IComponentDescriptor component in allComponents)
				{
					_allComponentsDictionary.Add(component.Name, (count++, component));
				}
			}

			/// <summary>
			/// Despite its name, this fills _componentsAndParentDialogs, not the relatives: each
			/// dialog in the input is loaded and every named item is recorded against it.
			/// </summary>
			private void PopulateRelativesDictionary(IEnumerable<IComponentDescriptor> allComponents)
			{
				// Hook up the component repositories
				foreach (IComponentDescriptor componentDescriptor in
					allComponents.Where(d => d.Type == CompType.variableListType))
				{
					Dialog dialogComponent = componentDescriptor.GetComponent(true) as Dialog;
					ProcessComponentsInDialog(dialogComponent);
				}
			}

			private void ProcessComponentsInDialog(Dialog dialogComponent)
			{
				foreach (string componentName in dialogComponent.Items.Select(i => i.Name)
					.Where(s => !string.IsNullOrEmpty(s)))
				{
					AddComponentsParentDialog(componentName, dialogComponent);
				}
			}

			private void AddComponentsParentDialog(string componentName, Dialog dialogComponent)
			{
				if (!_allComponentsDictionary.TryGetValue(componentName, out (int, IComponentDescriptor) descriptor))
				{
					// This can happen in tests that have unresolved references
					return;
				}

				if (!Component.Match(descriptor.Item2.GetComponent(true), CompMask.M_ALL_COMMON_COMPONENTS))
				{
					// Do not include InterviewView components in the repositories
					return;
				}

				// A dialog that lists the same component twice is recorded twice here, and Add
				// ignores the second visit.
				if (!_componentsAndParentDialogs.TryGetValue(componentName, out List<Dialog> dialogs))
				{
					dialogs = new List<Dialog>();
					_componentsAndParentDialogs[componentName] = dialogs;
				}
				dialogs.Add(dialogComponent);
			}

			/// <summary>
			/// Despite the parameter name, any component name arrives here. A dialog recurses into
			/// Add. A common component is added only when the context finds a linked dialog for it,
			/// and it is not walked further. Anything else is ignored.
			/// </summary>
			private void AddChildComponentsToRelatives(string dialogName)
			{
				if (!_allComponentsDictionary.TryGetValue(dialogName, out (int, IComponentDescriptor) descriptor))
				{
					return;
				}

				Component comp = descriptor.Item2.GetComponent(true);
				if (comp.CompType == CompType.variableListType)
				{
					Add(comp as Dialog);
				}
				else if (Component.Match(comp, CompMask.M_ALL_COMMON_COMPONENTS) && _context.FindLinkedDialog(comp) != null)
				{
					_componentRelativesDictionary[dialogName] = descriptor;
				}
			}

			/// <summary>
			/// Climbs to every dialog that lists this one, so each parent joins the relatives and,
			/// through Add, so do its own children and parents.
			/// </summary>
			private void ProcessDialogsParentDialogs(Dialog dialog)
			{
				if (!_componentsAndParentDialogs.TryGetValue(dialog.Name, out List<Dialog> parentDialogs))
				{
					return;
				}

				foreach (Dialog parentDialog in parentDialogs)
				{
					Add(parentDialog);
				}
			}

			private void CreateDialogNodes()
			{
				// Create a node for each dialog
				foreach (Dialog dialog in _context.Where(c => c.CompType == CompType.variableListType).Cast<Dialog>())
				{
					DialogNode node = new DialogNode(dialog);
					// Item names that are empty, or that the context cannot resolve as common
					// components, are left out of the node's items.
					node.Items.AddRange(dialog.Items.Select(i => i.Name)
						.Where(n => !string.IsNullOrEmpty(n))
						.Select(n => _context.FindComponent(n, CompMask.M_ALL_COMMON_COMPONENTS))
						.Where(c => c != null));
					_dialogNodes[dialog.Name] = node;
				}
				// Wire up the parents and children of each dialog
				foreach (DialogNode node in _dialogNodes.Values)
				{
					// Each dialog item becomes a child edge plus the reverse parent edge, so a
					// dialog listed by two dialogs ends up with two parents.
					foreach (Dialog dlg in node.Items.Where(c => c.CompType == CompType.variableListType).Cast<Dialog>())
					{
						DialogNode child = _dialogNodes[dlg.Name];
						node.Children.Add(child);
						child.Parents.Add(node);
					}
				}

				if (_debugging)
				{
					TraceDialogNodes(_dialogNodes.Values.Select(n => n.Dlg).OrderBy(d => GetDialogLevel(d.Name))
						.ThenBy(d => d.Name));
					TraceDialogNodeTree(_dialogNodes.Values.Where(n => n.Parents.Count == 0).OrderBy(n => n.Name));
				}
			}

			/// <summary>
			/// Depth-first walk that adds the node and its dialog items, then recurses into its
			/// children. A dialog reachable by several paths is visited once per path, and the set
			/// keeps one copy.
			/// </summary>
			private void AddDialogAndDescendants(DialogNode node)
			{
				_rootDialogDescendants.Add(node.Name);
				foreach (Component comp in node.Items.Where(n => n.CompType == CompType.variableListType))
				{
					_rootDialogDescendants.Add(comp.Name);
				}

				foreach (DialogNode child in node.Children)
				{
					AddDialogAndDescendants(child);
				}
			}

			/// <summary>
			/// Walks parent edges up from the root, the root included, so both the ancestor set and
			/// the descendant set contain the root's name.
			/// </summary>
			private void AddDialogAndAncestors(DialogNode node)
			{
				_rootDialogAncestors.Add(node.Name);
				foreach (DialogNode parent in node.Parents)
				{
					AddDialogAndAncestors(parent);
				}
			}

			private void AddRepeatContext(string contextName, string childDialogName)
			{

				if (!_repeatContexts.TryGetValue(childDialogName, out HashSet<string> hashSet))
				{
					hashSet = new HashSet<string>();
					_repeatContexts.Add(childDialogName, hashSet);
				}
				hashSet.Add(contextName);
			}

			/// <summary>
			/// Every child of the repeat gets contextName, but the walk continues only through
			/// non-repeated children. A nested repeat therefore receives the outer context, while
			/// its own children get only the nested one. For example, R (repeat) → A → B gives A
			/// and B the context R, while R → S (repeat) → C gives S the context R and C the
			/// context S.
			/// </summary>
			private void AddRepeatContext(string contextName, DialogNode node)
			{
				foreach (DialogNode child in node.Children)
				{
					AddRepeatContext(contextName, child.Name);
				}
				// Recurse all children that are not in a repeat
				foreach (DialogNode child in node.Children.Where(n => n.Dlg.RepeatType == RepeatType.None))
				{
					AddRepeatContext(contextName, child);
				}
			}

			private void CreateRepeatContexts()
			{
				// Add a repeat context for each dialog that is actually a repeat
				foreach (DialogNode node in _dialogNodes.Values.Where(n => n.Dlg.RepeatType != RepeatType.None))
				{
					AddRepeatContext(node.Name, node);
				}
			}

			/// <summary>
			/// Checks in this order: non-dialogs pass, then descendants, ancestors and dialogs with
			/// a linked dialog pass. Past that, a dialog needs a repeat context, and it is refused
			/// if the root is a repeat enclosing it or if its repeat contexts overlap the root's.
			/// For example, with root X in context {R}, a candidate Y in {R} fails, while Y in {Q}
			/// passes.
			/// </summary>
			private bool IsValidRelative(IComponentDescriptor componentDescriptor)
			{
				string name = componentDescriptor.Name;
				if (componentDescriptor.Type != CompType.variableListType)
				{
					// Embedded variables are considered shared even if define variables are not
					return true;
				}

				if (_rootDialogDescendants.Contains(name))
				{
					// Any dialog that is a descendant of the root dialog is a valid relative
					return true;
				}

				if (_rootDialogAncestors.Contains(name))
				{
					// Any dialog that is an ancestor of the root dialog is a valid relative
					return true;
				}

				// Allow link-share dialogs that are not related to root dialog by direct ancestry
				Component dlg = componentDescriptor.GetComponent(true);
				if (_context.FindLinkedDialog(dlg) != null)
				{
					return true;
				}

				if (!_repeatContexts.TryGetValue(name, out HashSet<string> ctx) || ctx.Count == 0)
				{
					// This dialog is not a repeat, so it's variables are not considered
					return false;
				}

				// If this relative is atomic it isn't a possible variable source when root is in a repeat
				if (_rootDialog.RepeatType != RepeatType.None)
				{
					if (ctx.Contains(_rootDialog.Name))
					{
						return false;
					}
				}

				// Variables in the root dialog are a subset of non-repeated relatives
				if (!_repeatContexts.TryGetValue(_rootDialog.Name, out HashSet<string> rootCtx) || rootCtx.Count == 0)
				{
					// A root outside every repeat accepts each repeated candidate that gets this
					// far.
					return true;
				}
				// Two repeated dialogs if their sets of containing repeats overlap are considered atomic.  These are 
				// likely part of two different branches of the tree.
				if (rootCtx.Overlaps(ctx))
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Height of the dialog in the node graph, memoized in _dialogLevel: a dialog with no
			/// children is 0, and a parent is one more than its tallest child. So A → B → C gives C
			/// 0, B 1 and A 2. Only the trace output uses it.
			/// </summary>
			private int GetDialogLevel(string dialogName)
			{
				if (_dialogLevel.TryGetValue(dialogName, out int level))
				{
					return level;
				}

				DialogNode node = _dialogNodes[dialogName];
				level = 0;
				if (node.Children.Count > 0)
				{
					foreach (DialogNode child in node.Children)
					{
						level = Math.Max(level, GetDialogLevel(child.Name));
					}
					level++;
				}
				_dialogLevel[dialogName] = level;

				return level;
			}

			/// <summary>
			/// Writes one trace fragment: the tab indent, the quoted name and runtime type, plus
			/// repeat, link-variable and level flags for dialogs, and the linked dialog's name when
			/// the context finds one.
			/// </summary>
			private void AppendComponent(StringBuilder sb, Component component, int indent = 0)
			{
				sb.Append(new string('\t', indent));
				sb.Append("'" + component.Name + "': " + component.GetType().Name);
				if (component is Dialog dialog)
				{
					if (dialog.RepeatType != RepeatType.None)
					{
						sb.Append(", repeated");
					}
					if (dialog.LinkVariables)
					{
						sb.Append(", link variables");
					}
					sb.Append($", level: {GetDialogLevel(dialog.Name)}");
				}

				Dialog link = _context.FindLinkedDialog(component);
				if (link != null)
				{
					sb.Append(",  linked to '" + link.Name + "'");
				}
			}

			/// <summary>
			/// Writes the dialog's line with its parents, then each item indented one tab deeper,
			/// then a blank line.
			/// </summary>
			private void AppendNode(StringBuilder sb, DialogNode node, int indent = 0)
			{
				AppendComponent(sb, node.Dlg, indent);
				if (node.Parents.Count > 0)
				{
					string parentList = string.Join(", ", node.Parents.Select(n => "'" + n.Name + "'"));
					sb.Append(", parents: (" + parentList + ")");
				}
				sb.AppendLine();
				foreach (Component componentItem in node.Items)
				{
					AppendComponent(sb, componentItem, indent + 1);
					sb.AppendLine();
				}
				sb.AppendLine();
			}

			private void TraceDialogNodes(IEnumerable<Dialog> dialogs)
			{
				StringBuilder sb = new StringBuilder();
				foreach (Dialog dialog in dialogs)
				{
					DialogNode node = _dialogNodes[dialog.Name];
					AppendNode(sb, node);
				}
				Trace.WriteLine(sb.ToString());
			}

			/// <summary>
			/// Prints the child tree under a node, one tab deeper per level; a dialog with several
			/// parents appears under each of them.
			/// </summary>
			private void AppendTreeNode(StringBuilder sb, DialogNode node, int indent = 0)
			{
				sb.Append(new string('\t', indent));
				sb.AppendLine(node.Name);
				foreach (DialogNode child in node.Children)
				{
					AppendTreeNode(sb, child, indent + 1);
				}
			}

			/// <summary>
			/// Called with the parentless nodes only, so each printed tree starts at a top-level
			/// dialog.
			/// </summary>
			private void TraceDialogNodeTree(IEnumerable<DialogNode> nodes)
			{
				StringBuilder sb = new StringBuilder();
				foreach (DialogNode node in nodes)
				{
					AppendTreeNode(sb, node);
				}
				Trace.WriteLine(sb.ToString());
			}

			private static string NamesToString(IEnumerable<string> names)
			{
				// Sorts the names before quoting them, so trace output from a HashSet comes out in
				// a stable order.
				return string.Join(", ", names.OrderBy(n => n).Select(n => "'" + n + "'"));
			}

			private void TraceSet(HashSet<string> names)
			{
				Trace.WriteLine(NamesToString(names));
			}

			private void TraceRepeatContexts()
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, HashSet<string>> entry in _repeatContexts.OrderBy(p => p.Key))
				{
					sb.AppendLine("'" + entry.Key + "' has repeat context " + NamesToString(entry.Value));
				}
				Trace.WriteLine(sb.ToString());
			}
		}
	}
}
