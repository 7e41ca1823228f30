/*
 * Tracks every field held in a Word content control, keeping a flat list of (field, control) pairs
 * in the same order as a private tree that mirrors where each control sits: main text, per-section
 * headers and footers, footnotes, endnotes, comments and text-box shapes. Set FieldSerializer
 * first, then call Populate exactly once; it walks the document, builds the tree, sorts each
 * container, and flattens it depth-first into the list through AppendField. After that, Add,
 * Remove and ReplaceField change the tree first and use the index the tree computes to keep the
 * list in step. A dictionary inside the tree, keyed by field ID, serves every lookup by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.WordInterface.Resources;

namespace EvmeDex.Platform.WordInterface
{
	public class DocxFieldRepository : IDocxFieldRepository
	{
		#region Constructor

		/// <summary>
		/// The tree gets a back reference to this repository so that PopulateFromDocument can push
		/// each field into _list through AppendField.
		/// </summary>
		public DocxFieldRepository(IWordDocument doc) =>
			_fieldTree = new DocxFieldTree(this, doc);

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Write-only and forwarded to the tree, which needs it during Populate to read fields from
		/// controls, issue new IDs and write renamed fields back. If it is not set before Populate,
		/// the first tagged control dereferences a null serializer.
		/// </summary>
		public IDocxFieldDeserializer FieldSerializer
		{
			set
			{
				_serializer = value;
				_fieldTree.FieldSerializer = _serializer;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// The tree inserts the new node into its container by range start and returns the node's
		/// depth-first index, and the pair goes into _list at that same position. For example, with
		/// fields A and B in main text and a new control starting between them, AddField returns 1
		/// and _list becomes A, new, B.
		/// </summary>
		public int Add(Field field, IWordContentControl control)
		{
			if (field == null)
				throw new ArgumentNullException(nameof(field));
			if (control == null)
				throw new ArgumentNullException(nameof(control));

			var fieldControl = new FieldControl(field, control);
			var index = _fieldTree.AddField(field, control);
			_list.Insert(index, fieldControl);
			return index;
		}

		/// <summary>
		/// The control is read before RemoveField because RemoveField deletes the dictionary entry
		/// that GetContentControl reads. The index comes from the tree before the node is detached,
		/// so it equals the field's position in _list.
		/// </summary>
		public int Remove(Field field)
		{
			if (field == null)
				throw new ArgumentNullException(nameof(field));

			var control = _fieldTree.GetContentControl(field);
			var index = _fieldTree.RemoveField(field);

			if (control != null)
			{
				_list.RemoveAt(index);
				return index;
			}

			throw new InvalidOperationException("Field is not in the field repository.");
		}

		/// <summary>
		/// Rejects a reference-equal pair. The tree re-keys the same node and _list keeps its entry
		/// with only Field swapped, so the position and control stay the same. newField's ID must
		/// not already be registered, otherwise Dictionary.Add in the tree throws.
		/// </summary>
		public int ReplaceField(Field oldField, Field newField)
		{
			if (oldField == null)
				throw new ArgumentNullException(nameof(oldField));
			if (newField == null)
				throw new ArgumentNullException(nameof(newField));
			if (oldField == newField)
				throw new ArgumentException($"Cannot replace a field in the field repository with the same field.");

			var control = _fieldTree.GetContentControl(oldField);
			if (control != null)
			{
				var index = GetFieldIndex(oldField);
				_fieldTree.ReplaceField(oldField, newField);
				_list[index].Field = newField;
				return index;
			}

			throw new InvalidOperationException("Field is not in the field repository.");
		}

		/// <summary>
		/// Linear scan that matches on ID rather than reference, so a different Field object with
		/// the same ID finds the same slot. The loop runs off the end only when nothing matches,
		/// leaving index equal to Count. An empty list gives 0 == 0 and throws.
		/// </summary>
		public int GetFieldIndex(Field field)
		{
			if (field == null)
				throw new ArgumentNullException(nameof(field));

			var index = 0;
			foreach (var fieldControl in _list)
			{
				if (fieldControl.Field.ID == field.ID)
					break;
				index++;
			}

			if (index == _list.Count)
				throw new InvalidOperationException("Field is not in the field repository.");

			return index;
		}


		/// <summary>
		/// Lazy LINQ view over _list; enumerating it while Add or Remove changes the list makes the
		/// List enumerator throw.
		/// </summary>
		public IEnumerable<Field> AllFields => _list.Select(fc => fc.Field);
		public int FieldCount => _list.Count;

		/// <summary>
		/// A null ID and an empty ID are rejected with different exception types. The lookup uses
		/// the tree's dictionary, not the list.
		/// </summary>
		public bool TryGetField(string fieldId, out Field field)
		{
			if (fieldId == null)
				throw new ArgumentNullException(nameof(fieldId));
			if (string.IsNullOrEmpty(fieldId))
				throw new ArgumentException("Cannot be an empty string.", nameof(fieldId));

			return _fieldTree.TryGetField(fieldId, out field);
		}

		/// <summary>
		/// The index is a position in _list, which follows the tree's depth-first order.
		/// </summary>
		public Field GetField(int index)
		{
			if (index < 0 || index >= FieldCount)
				throw new ArgumentOutOfRangeException(nameof(index));

			return _list[index].Field;
		}

		/// <summary>
		/// A null control from the tree means the ID is not registered.
		/// </summary>
		public bool TryGetContentControl(string fieldId, out IWordContentControl control)
		{
			if (fieldId == null)
				throw new ArgumentNullException(nameof(fieldId));
			if (string.IsNullOrEmpty(fieldId))
				throw new ArgumentException("Cannot be an empty string.", nameof(fieldId));

			control = _fieldTree.GetContentControl(fieldId);
			return control != null;
		}

		public IWordContentControl GetContentControl(int index)
		{
			if (index < 0 || index >= FieldCount)
				throw new ArgumentOutOfRangeException(nameof(index));

			return _list[index].Control;
		}

		/// <summary>
		/// No argument check here, so a null ID reaches Dictionary.TryGetValue, which throws
		/// ArgumentNullException.
		/// </summary>
		public IWordContentControl GetContentControl(string fieldID) =>
			_fieldTree.GetContentControl(fieldID);

		/// <summary>
		/// One-shot: a second call throws, because the tree's root container already exists.
		/// </summary>
		public void Populate() =>
			_fieldTree.PopulateFromDocument();

		/// <summary>
		/// A fresh FieldContext is filled on each call. A field that is not registered raises
		/// ArgumentOutOfRangeException from the tree.
		/// </summary>
		public void GetFieldContext(Field field, out FieldContext context)
		{
			context = new FieldContext();
			_fieldTree.GetFieldContext(field, context);
		}

		/// <summary>
		/// Called only from the tree's TryAppendField during Populate. Appending at the end is
		/// correct there because the tree is walked depth-first in sorted order.
		/// </summary>
		private void AppendField(Field field, IWordContentControl control)
		{
			var edit = new FieldControl(field, control);
			_list.Add(edit);
		}

		#endregion Methods

		#region Fields

		private IDocxFieldDeserializer _serializer;
		private readonly DocxFieldTree _fieldTree;
		/// <summary>
		/// Entry i is the i-th field node met in a depth-first walk of the tree. Every mutation
		/// keeps that correspondence.
		/// </summary>
		private readonly List<FieldControl> _list = new List<FieldControl>();
		private readonly FieldControlComparer _comparer = new FieldControlComparer();

		#endregion Fields

		#region Private Classes

		/// <summary>
		/// Pairs a field with its control. Field is settable so ReplaceField can swap it while the
		/// control and list position stay.
		/// </summary>
		private class FieldControl
		{
			#region Constructor

			internal FieldControl(Field field, IWordContentControl control)
			{
				Field = field ?? throw new ArgumentNullException(nameof(field));
				Control = control ?? throw new ArgumentNullException(nameof(control));
			}

			#endregion Constructor

			#region Properties

			internal Field Field { get; set; }

			internal IWordContentControl Control { get; }

			#endregion Properties
		}

		/// <summary>
		/// Orders pairs by control range start, with null before non-null: (null, a) gives -1, (a,
		/// null) gives 1, and two nulls give 0.
		/// </summary>
		private class FieldControlComparer : IComparer<FieldControl>
		{
			#region IComparer<FieldEdit>

			public int Compare(FieldControl x, FieldControl y)
			{
				if (x == null || y == null)
				{
					if (x != y)
						return x != null ? 1 : -1;
					return 0;
				}

				var xStart = x.Control.Range.Start;
				var yStart = y.Control.Range.Start;
				if (xStart < yStart)
					return -1;
				else if (xStart > yStart)
					return 1;

				return 0;
			}

			#endregion IComparer<FieldEdit>
		}

		/// <summary>
		/// Root container over the document content. Its children are field nodes for main-text
		/// controls, shape nodes for text boxes, one headers-footers node per section with fields
		/// there, and footnote, endnote and comment reference nodes. Containers are sorted by range
		/// start, except headers-footers nodes, which use a fixed type order. _fieldDictionary
		/// gives direct access to each field node by ID.
		/// </summary>
		private class DocxFieldTree
		{
			#region Constructor

			public DocxFieldTree(DocxFieldRepository repository, IWordDocument doc)
			{
				_repository = repository;
				_doc = doc;
			}

			#endregion Constructor

			#region Properties

			public IDocxFieldDeserializer FieldSerializer
			{
				set => _serializer = value;
			}

			#endregion Properties

			#region Methods

			public IWordContentControl GetContentControl(Field field) =>
				GetContentControl(field.ID);

			public IWordContentControl GetContentControl(string fieldID) =>
				_fieldDictionary.TryGetValue(fieldID, out var fieldNode) ? fieldNode.Control : null;

			public bool ContainsField(Field field) =>
				_fieldDictionary.TryGetValue(field.ID, out _);

			/// <summary>
			/// The indexer throws KeyNotFoundException if the old ID is absent. The node keeps its
			/// place in the tree because its control and range do not change.
			/// </summary>
			public void ReplaceField(Field oldField, Field newField)
			{
				var node = _fieldDictionary[oldField.ID];
				_fieldDictionary.Remove(oldField.ID);
				_fieldDictionary.Add(newField.ID, node);
				node.Field = newField;
			}

			public bool TryGetField(string fieldID, out Field field)
			{
				field = null;
				if (_fieldDictionary.TryGetValue(fieldID, out var fieldNode))
				{
					field = fieldNode.Field;
					return true;
				}
				return false;
			}

			/// <summary>
			/// The table check uses the field's own range. The other flags come only from its
			/// ancestors, starting at the parent. For a field in a text box inside a header, the
			/// shape node sets _inTextBox and the header node sets _inHeaderFooter. The root
			/// matches no flag.
			/// </summary>
			public void GetFieldContext(Field field, FieldContext context)
			{
				if (!_fieldDictionary.TryGetValue(field.ID, out var fieldNode))
					throw new ArgumentOutOfRangeException(nameof(field));

				var inTable = InTable(fieldNode.Range);

				GetContextAtNode(fieldNode.Parent, context);

				context._inTable = inTable;
				context._isPicture = (fieldNode.Control.Type == WordContentControlType.Picture);
			}

			/// <summary>
			/// Recursion ends past the root, whose Parent is null.
			/// </summary>
			private void GetContextAtNode(DocxTreeNode node, FieldContext context)
			{
				if (node == null)
					return;

				GetNodeContextInfo(node, context);

				GetContextAtNode(node.Parent, context);
			}

			/// <summary>
			/// Flags are only ever set to true, so they accumulate along the path up to the root.
			/// </summary>
			private void GetNodeContextInfo(DocxTreeNode node, FieldContext context)
			{
				if (node is DocxHeaderFooterNode)
				{
					context._inHeaderFooter = true;
				}
				else if (node is DocxFootnoteRefNode || node is DocxEndnoteRefNode || node is DocxCommentRefNode)
				{
					context._inNoteOrComment = true;
				}
				else if (node is DocxShapeNode)
				{
					context._inTextBox = true;
				}
			}

			/// <summary>
			/// False if any node from here up to the root is a note, comment or shape container.
			/// Reaching past the root (null) means nothing blocked it.
			/// </summary>
			private bool IsInsertAllowedAtNode(DocxTreeNode node)
			{
				if (node == null)
					return true;

				if (!IsInsertAllowedInNodeType(node))
					return false;

				return IsInsertAllowedAtNode(node.Parent);
			}

			private bool IsInsertAllowedInNodeType(DocxTreeNode node)
			{
				if (node is DocxFootnoteRefNode || node is DocxEndnoteRefNode || node is DocxCommentRefNode || node is DocxShapeNode)
					return false;
				return true;
			}

			///
			/// Returns true if the range is in a table.
			///
			private bool InTable(IWordRange range) =>
				range.Tables.Count() > 0;

			/// <summary>
			/// Sections come first, each adding its headers-footers node and then its main-text
			/// controls; footnote, endnote and comment nodes are appended after. The root sort then
			/// moves every child to its range start. Note nodes use their reference mark, so each
			/// note's fields end up at the mark's place in the main text.
			/// </summary>
			public void PopulateFromDocument()
			{
				if (_rootContainer != null)
					throw new Exception($"{nameof(PopulateFromDocument)} is expected to be called once. To call it twice, we need to clear the tree.");

				_rootContainer = new DocxContainerNode(_doc.Content);

				int sectionIndex = 0;
				foreach (var section in _doc.Sections)
					PopulateFromSection(section, sectionIndex++);
				PopulateFromFootnotes();
				PopulateFromEndnotes();
				PopulateFromComments();

				// Although appending fields in right-to-left order was considered, that would cause confusion
				//    when valid, but out-of-order fields were Validated.  The choice then was to validate them
				//    in left-to-right order and display errors in validation leftmost field first.
				// Since appending fields needs to be in sorted order, that is not possible, so we'll sort the tree manually.
				_rootContainer.Sort(); //I know it's wrapped in a container, but all of the nodes in the header ref node are actually on this

				// Collects the display text of fields that TryAppendField rejects. A non-empty
				// list becomes one exception listing the names joined by newlines.
				List<string> duplicates = new List<string>();
				AddToFieldListFromContainer(_rootContainer, duplicates);

				if (duplicates.Count > 0)
					throw new DuplicateEvmeDexFieldException(Resources.Resources.DuplicateFieldErrorMessage + string.Join("\n", duplicates), duplicates);
			}

			/// <summary>
			/// The order of additions here does not matter, because PopulateFromDocument sorts the
			/// root afterwards.
			/// </summary>
			private void PopulateFromSection(IWordSection section, int sectionIndex)
			{
				var range = section.Range;

				PopulateFromHeadersAndFooters(section, sectionIndex);
				PopulateContainerIncludingTextBoxes(range, _rootContainer);
			}

			/// <summary>
			/// The six stories are read in the same order that HeaderFooterComparison assigns. The
			/// section's node joins the root only if some header or footer produced fields.
			/// </summary>
			private void PopulateFromHeadersAndFooters(IWordSection section, int sectionIndex)
			{
				var hfRef = new DocxHeadersFootersRefNode(section);
				PopulateFromHeader(WordHeaderFooterIndex.FirstPage, hfRef, sectionIndex);
				PopulateFromFooter(WordHeaderFooterIndex.FirstPage, hfRef, sectionIndex);
				PopulateFromHeader(WordHeaderFooterIndex.Primary, hfRef, sectionIndex);
				PopulateFromFooter(WordHeaderFooterIndex.Primary, hfRef, sectionIndex);
				PopulateFromHeader(WordHeaderFooterIndex.EvenPages, hfRef, sectionIndex);
				PopulateFromFooter(WordHeaderFooterIndex.EvenPages, hfRef, sectionIndex);
				if (hfRef.Count > 0)
					_rootContainer.Add(hfRef);
			}

			private void PopulateFromHeader(WordHeaderFooterIndex headerFooterIndex, DocxHeadersFootersRefNode container, int sectionIndex)
			{
				var headerFooter = container.Section.Headers[headerFooterIndex];
				if (headerFooter.Exists)
				{
					// For sections after the first, a header linked to the previous section shares
					// its content, so it is skipped to avoid registering the same controls twice.
					// The first section is always read.
					if (sectionIndex == 0 || !headerFooter.LinkToPrevious)
					{
						var header = new DocxHeaderNode(headerFooter, Converters.GetHeaderStoryType(headerFooterIndex));
						PopulateContainerIncludingTextBoxes(headerFooter.Range, header);
						// Sorted by position within its own story; a header with no fields is
						// dropped.
						header.Sort();
						if (header.Count > 0)
							container.Add(header);
					}
				}
			}

			private void PopulateFromFooter(WordHeaderFooterIndex headerFooterIndex, DocxHeadersFootersRefNode container, int sectionIndex)
			{
				var headerFooter = container.Section.Footers[headerFooterIndex];
				if (headerFooter.Exists)
				{
					if (sectionIndex == 0 || !headerFooter.LinkToPrevious)
					{
						var footer = new DocxFooterNode(headerFooter, Converters.GetFooterStoryType(headerFooterIndex));
						PopulateContainerIncludingTextBoxes(headerFooter.Range, footer);
						footer.Sort();
						if (footer.Count > 0)
							container.Add(footer);
					}
				}
			}

			/// <summary>
			/// Notes are scanned with PopulateContainer only, so shapes inside a footnote are not
			/// walked. Endnotes and comments below follow the same pattern.
			/// </summary>
			private void PopulateFromFootnotes()
			{
				foreach (var footnote in _doc.Footnotes)
				{
					var footnoteRef = new DocxFootnoteRefNode(footnote);
					PopulateContainer(footnote.Range, footnoteRef);
					if (footnoteRef.Count > 0)
					{
						footnoteRef.Sort();
						_rootContainer.Add(footnoteRef);
					}
				}
			}

			private void PopulateFromEndnotes()
			{
				foreach (var endnote in _doc.Endnotes)
				{
					var endnoteRef = new DocxEndnoteRefNode(endnote);
					PopulateContainer(endnote.Range, endnoteRef);
					if (endnoteRef.Count > 0)
					{
						endnoteRef.Sort();
						_rootContainer.Add(endnoteRef);
					}
				}
			}

			private void PopulateFromComments()
			{
				foreach (var comment in _doc.Comments)
				{
					var commentRef = new DocxCommentRefNode(comment);
					PopulateContainer(comment.Range, commentRef);
					if (commentRef.Count > 0)
					{
						commentRef.Sort();
						_rootContainer.Add(commentRef);
					}
				}
			}

			/// <summary>
			/// Controls lying directly in the range go into the container. Each shape in the range
			/// then gets its own shape node, so text-box fields sit one level below the container.
			/// </summary>
			private void PopulateContainerIncludingTextBoxes(IWordRange range, DocxContainerNode container)
			{
				PopulateContainer(range, container);

				foreach (var shape in range.ShapeRange)
					PopulateContainer(shape, container);
			}

			/// <summary>
			/// Only controls whose tag parses as a field tag become fields; other content controls
			/// are ignored. Nodes are appended unsorted, and callers sort afterwards.
			/// </summary>
			private void PopulateContainer(IWordRange range, DocxContainerNode container)
			{
				foreach (var control in range.ContentControls)
				{
					var tag = DocxTemplateModel.GetFieldTag(control);
					if (tag != null)
					{
						// The tag is then rewritten from the tag's version and the deserialized
						// field's ID, so the control carries its field's ID.
						var field = _serializer.DeserializeFieldFromControl(control);

						// Assign unique tags
						control.Tag = FieldTag.MakeFieldTagText(tag.Version, field.ID);

						container.Add(new DocxFieldNode(field, control));
					}
				}
			}

			/// <summary>
			/// A shape node is added for every shape, even one that is neither a group nor a text
			/// box and so stays empty. Each group member gets its own nested shape node. A text
			/// box's text, including shapes inside it, is read into its node, which is then sorted.
			/// </summary>
			private void PopulateContainer(IWordShape shape, DocxContainerNode container)
			{
				var shapeNode = new DocxShapeNode(shape);
				container.Add(shapeNode);
				if (shape.Type == WordShapeType.Group)
				{
					PopulateContainer(shape.GroupItems, shapeNode);
				}
				else if (shape.Type == WordShapeType.TextBox)
				{
					PopulateContainerIncludingTextBoxes(shape.TextFrame.TextRange, shapeNode);
					shapeNode.Sort();
				}
			}

			private void PopulateContainer(IWordGroupShapes groupShapes, DocxContainerNode container)
			{
				foreach (var shape in groupShapes)
					PopulateContainer(shape, container);
				container.Sort();
			}

			/// <summary>
			/// Depth-first walk in container order. Since every container was sorted, fields are
			/// appended in reading order, with header, note and text-box fields placed at their
			/// container's position.
			/// </summary>
			private void AddToFieldListFromContainer(DocxContainerNode container, ICollection<string> duplicates)
			{
				foreach (var node in container)
				{
					if (node is DocxFieldNode)
					{
						var fieldNode = (DocxFieldNode)node;
						if (!TryAppendField(fieldNode))
						{
							duplicates.Add(fieldNode.Field.FieldDisplayText);
						}
					}
					else if (node is DocxContainerNode)
					{
						AddToFieldListFromContainer((DocxContainerNode)node, duplicates);
					}
				}
			}

			/// <summary>
			/// When the ID is already taken, new IDs are drawn until one is unused, set on the
			/// field and written back to its control. For example, with two controls tagged X, the
			/// first registers as X and the second gets a fresh ID Y before registration.
			/// </summary>
			private bool TryAppendField(DocxFieldNode fieldNode)
			{
				var field = fieldNode.Field;
				if (_fieldDictionary.ContainsKey(field.ID))
				{
					string newID;
					do
					{
						newID = _serializer.NewFieldId();
					} while (_fieldDictionary.ContainsKey(newID));

					field.SetNewID(newID);
					_serializer.SerializeFieldToControl(fieldNode.Field, fieldNode.Control);
				}

				_fieldDictionary.Add(field.ID, fieldNode);
				_repository.AppendField(field, fieldNode.Control);
				return true;
			}

			///
			/// Removes the specified field from the field tree.
			/// The content control is assumed to have already been deleted.
			///
			public int RemoveField(Field field)
			{
				if (!_fieldDictionary.TryGetValue(field.ID, out var fieldNode))
					throw new Exception("The field must exist to call RemoveField");

				var index = CalcFieldIndex(field, _rootContainer, out var fieldExists);
				if (!fieldExists)
					throw new Exception("The field to remove does not exist.");

				RemoveNode(fieldNode);
				return index;
			}

			/// <summary>
			/// Only field nodes have dictionary entries. A parent left empty is removed in turn, so
			/// removing a footnote's only field also drops the footnote node from the root. The
			/// root has no parent, so it is never removed.
			/// </summary>
			private void RemoveNode(DocxTreeNode node)
			{
				if (node is DocxFieldNode)
					_fieldDictionary.Remove((node as DocxFieldNode).Field.ID);

				if (node.Parent != null)
				{
					var parent = node.Parent;
					parent.Remove(node);
					if (parent.Count == 0)
						RemoveNode(parent);
				}
			}

			/// <summary>
			/// The container is chosen by story type and the node is inserted before the first
			/// child starting at or after it. The node is registered before CalcFieldIndex runs,
			/// and an ID that is already registered makes Dictionary.Add throw.
			/// </summary>
			public int AddField(Field field, IWordContentControl control)
			{
				var parentContainer = GetContainerNode(control);
				var fieldNode = new DocxFieldNode(field, control);
				AddNodeToContainer(fieldNode, parentContainer);
				_fieldDictionary.Add(field.ID, fieldNode);
				return CalcFieldIndex(field);
			}

			/// <summary>
			/// Main text maps straight to the root. Note, comment, text-frame and header/footer
			/// stories find or create their container. Story types not listed give null.
			/// </summary>
			private DocxContainerNode GetContainerNode(IWordContentControl control)
			{
				var storyType = control.Range.StoryType;
				switch (storyType)
				{
					case WordStoryType.MainText:
						return _rootContainer;

					case WordStoryType.Footnotes:
						return GetFootnoteRefNode(control);

					case WordStoryType.Endnotes:
						return GetEndnoteRefNode(control);

					case WordStoryType.Comments:
						return GetCommentRefNode(control);

					case WordStoryType.TextFrame:
						return GetShapeNode(control);

					case WordStoryType.EvenPagesHeader:
					case WordStoryType.PrimaryHeader:
					case WordStoryType.EvenPagesFooter:
					case WordStoryType.PrimaryFooter:
					case WordStoryType.FirstPageHeader:
					case WordStoryType.FirstPageFooter:
						return GetHeaderFooterNode(control, storyType);

					default:
						return null;
				}
			}

			/// <summary>
			/// The control's tag ID identifies the footnote that holds it, and that footnote's
			/// existing node is reused or a new one is created. The endnote and comment variants
			/// below do the same.
			/// </summary>
			private DocxFootnoteRefNode GetFootnoteRefNode(IWordContentControl control)
			{
				var tag = DocxTemplateModel.GetFieldTag(control);
				var footnote = FindFootnote(tag.ID);
				return GetFootnoteRefNode(footnote);
			}

			private DocxEndnoteRefNode GetEndnoteRefNode(IWordContentControl control)
			{
				var tag = DocxTemplateModel.GetFieldTag(control);
				var endnote = FindEndnote(tag.ID);
				return GetEndnoteRefNode(endnote);
			}

			private DocxCommentRefNode GetCommentRefNode(IWordContentControl control)
			{
				var tag = DocxTemplateModel.GetFieldTag(control);
				var comment = FindComment(tag.ID);
				return GetCommentRefNode(comment);
			}

			/// <summary>
			/// Reuses the parent of another registered field in the same story; if there is none,
			/// it searches the sections for the shape and builds a node.
			/// </summary>
			private DocxShapeNode GetShapeNode(IWordContentControl control)
			{
				var containerNode = FindControlContainer(control);
				if (containerNode != null)
					return (DocxShapeNode)containerNode;

				return CreateShapeContainer(control);
			}

			/// <summary>
			/// The control itself is skipped by comparing field IDs, because a control being added
			/// is not registered yet. The result is the parent of the first other registered field
			/// found.
			/// </summary>
			private DocxContainerNode FindControlContainer(IWordContentControl control)
			{
				if (!TryGetFieldID(control, out var fieldID))
					throw new Exception("The control is not a field control.");

				var storyRange = GetStoryParseBoundaries(control);
				foreach (var c in storyRange.ContentControls)
				{
					if (TryGetFieldID(c, out string id) && fieldID != id)
					{
						if (_fieldDictionary.TryGetValue(id, out var fieldNode))
							return fieldNode.Parent;
					}
				}

				return null;
			}

			/// <summary>
			/// Main, text-frame and header/footer stories are scanned whole. For notes and
			/// comments, only the single note or comment that holds the range is scanned.
			/// </summary>
			private IWordRange GetStoryParseBoundaries(IWordContentControl control)
			{
				var range = control.Range;
				switch (range.StoryType)
				{
					case WordStoryType.MainText:
					case WordStoryType.TextFrame:
					case WordStoryType.EvenPagesHeader:
					case WordStoryType.PrimaryHeader:
					case WordStoryType.EvenPagesFooter:
					case WordStoryType.PrimaryFooter:
					case WordStoryType.FirstPageHeader:
					case WordStoryType.FirstPageFooter:
						return GetStoryRange(range);

					case WordStoryType.Footnotes:
						return GetFootnoteRange(range);

					case WordStoryType.Endnotes:
						return GetEndnoteRange(range);

					case WordStoryType.Comments:
						return GetCommentRange(range);

					default:
						throw new Exception("Story not supported.");
				}
			}

			/// <summary>
			/// Duplicate is expanded instead of the control's own range, so WholeStory does not
			/// move the control's range.
			/// </summary>
			private IWordRange GetStoryRange(IWordRange rangeInStory)
			{
				var result = rangeInStory.Duplicate;
				result.WholeStory();
				return result;
			}

			/// <summary>
			/// Footnotes are walked in order. For footnotes spanning 10–20 and 30–40, a range
			/// starting at 25 fails the first footnote (25 &lt; 10 is false), sets rightLast to 20,
			/// and then matches the second on 20 &lt; 25 &lt; 30. A range starting after the last
			/// footnote throws.
			/// </summary>
			private IWordRange GetFootnoteRange(IWordRange rangeInFootnote)
			{
				int rightLast = -1;

				foreach (var footnote in _doc.Footnotes)
				{
					var range = footnote.Range;
					var right = range.End;

					// Return if rangeInFootnote is anywhere in this footnote
					if (range.Start <= rangeInFootnote.Start && rangeInFootnote.End <= right)
					{
						return range;
					}

					// Check to see if we went through the search range in between footnotes
					// This would happen if a content control was deleted and was the last content control in a footnote
					// or if content controls are in order but are not contained within the footnote range.
					if (rangeInFootnote.Start > rightLast && rangeInFootnote.Start < range.Start)
					{
						return range;
					}

					rightLast = right;
				}

				// If we made it to the end, throw an exception
				throw new ArgumentOutOfRangeException(nameof(rangeInFootnote));
			}

			/// <summary>
			/// Same gap-aware search as GetFootnoteRange, over endnotes.
			/// </summary>
			private IWordRange GetEndnoteRange(IWordRange rangeInEndNote)
			{
				int rightLast = -1;

				foreach (var endnote in _doc.Endnotes)
				{
					var range = endnote.Range;
					var right = range.End;

					// Return if rangeInEndnote is anywhere in this endnote
					if (range.Start <= rangeInEndNote.Start && rangeInEndNote.End <= right)
					{
						return range;
					}

					// Check to see if we went through the search range in between endnotes
					// This would happen if a content control was deleted and was the last content control in a endnote
					// or if content controls are in order but are not contained within the endnote range.
					if (rangeInEndNote.Start > rightLast && rangeInEndNote.Start < range.Start)
					{
						return range;
					}

					rightLast = right;
				}

				// If we made it to the end, throw an exception
				throw new ArgumentOutOfRangeException(nameof(rangeInEndNote));
			}

			/// <summary>
			/// Same gap-aware search as GetFootnoteRange, over comments.
			/// </summary>
			private IWordRange GetCommentRange(IWordRange rangeInComment)
			{
				int rightLast = -1;

				foreach (var comment in _doc.Comments)
				{
					var range = comment.Range;
					var right = range.End;

					// Return if rangeInComment is anywhere in this comment
					if (range.Start <= rangeInComment.Start && rangeInComment.End <= right)
					{
						return range;
					}

					// Check to see if we went through the search range in between comments
					// This would happen if a content control was deleted and was the last content control in a comment
					// or if content controls are in order but are not contained within the comment range.
					if (rangeInComment.Start > rightLast && rangeInComment.Start < range.Start)
					{
						return range;
					}

					rightLast = right;
				}

				// If we made it to the end, throw an exception
				throw new ArgumentOutOfRangeException(nameof(rangeInComment));
			}
			/// <summary>
			/// Each section's shapes are searched for one whose text holds a control tagged with
			/// this field ID. If no section has one, the location is reported as unsupported.
			/// </summary>
			private DocxShapeNode CreateShapeContainer(IWordContentControl control)
			{
				if (!TryGetFieldID(control, out string fieldID))
					throw new Exception("The control is not a field.");

				foreach (var section in _doc.Sections)
				{
					if (CreateShapeNodeForFieldInSection(fieldID, section, out DocxShapeNode shapeNode))
						return shapeNode;
				}

				throw new UnsupportedFieldLocationException(WordInterfaceResources.UnsupportedFieldLocationException);
			}

			private bool CreateShapeNodeForFieldInSection(string fieldID, IWordSection section, out DocxShapeNode shapeNode)
			{
				if (CreateShapeNodeForFieldInRange(fieldID, section.Range, out shapeNode))
				{
					// A shape node's range is the shape's anchor, so the new node is placed among
					// the root's children by anchor position.
					var insertionIndex = GetInsertionIndex(_rootContainer, shapeNode);
					_rootContainer.Insert(insertionIndex, shapeNode);
					return true;
				}

				shapeNode = null;
				return false;
			}

			private bool CreateShapeNodeForFieldInRange(string fieldID, IWordRange range, out DocxShapeNode shapeNode)
			{
				foreach (var shape in range.ShapeRange)
				{
					if (CreateShapeNodeForFieldInShape(fieldID, shape, out shapeNode))
						return true;
				}

				shapeNode = null;
				return false;
			}

			/// <summary>
			/// Groups are searched recursively, and other shapes only if their text frame has text.
			/// The node is built for the innermost matching shape, not for the group, and is not
			/// attached to the group.
			/// </summary>
			private bool CreateShapeNodeForFieldInShape(string fieldID, IWordShape shape, out DocxShapeNode shapeNode)
			{
				if (shape.Type == WordShapeType.Group)
				{
					if (CreateShapeNodeForFieldInGroup(fieldID, shape.GroupItems, out shapeNode))
						return true;
				}
				else if (shape.TextFrame.HasText)
				{
					var range = shape.TextFrame.TextRange;
					if (RangeContainsField(fieldID, range))
					{
						shapeNode = new DocxShapeNode(shape);
						return true;
					}
				}

				shapeNode = null;
				return false;
			}

			private bool CreateShapeNodeForFieldInGroup(string fieldID, IWordGroupShapes groupShapes, out DocxShapeNode shapeNode)
			{
				foreach (var shape in groupShapes)
				{
					if (CreateShapeNodeForFieldInShape(fieldID, shape, out shapeNode))
						return true;
				}

				shapeNode = null;
				return false;
			}

			private bool ShapeContainsField(string fieldID, IWordShape shape)
			{
				var range = shape.TextFrame.TextRange;
				return RangeContainsField(fieldID, range);
			}

			/// <summary>
			/// Reuses a header or footer node of the same type that already holds the control;
			/// otherwise a new one is created.
			/// </summary>
			private DocxContainerNode GetHeaderFooterNode(IWordContentControl control, WordStoryType storyType)
			{
				var result = FindHeaderFooterNode(control, storyType);
				if (result != null)
					return result;

				return CreateHeaderFooterNode(control, storyType);
			}

			/// <summary>
			/// Finds the section whose header or footer of this type holds the control, gets or
			/// creates that section's headers-footers node, adds the new node and re-sorts it into
			/// the fixed type order.
			/// </summary>
			private DocxHeaderFooterNode CreateHeaderFooterNode(IWordContentControl control, WordStoryType headerFooterType)
			{
				var shf = FindSectionHeaderFooter(control, headerFooterType);
				var headersFooters = GetHeadersFootersNode(shf);
				var result = new DocxHeaderNode(shf.HeaderFooter, headerFooterType);
				headersFooters.Add(result);
				headersFooters.Sort();
				return result;
			}

			/// <summary>
			/// Suppose the root's children start at 0 (section 1's headers-footers node), 5 and
			/// 120, and section 2 starts at 100. The location is the field at 5 with index 1. If
			/// that field ends before 100, a new node goes in at index 2. With no child at or
			/// before the section start, the node goes first.
			/// </summary>
			private DocxHeadersFootersRefNode GetHeadersFootersNode(SectionHeaderFooter shf)
			{
				GetStartEnd(shf.Section.Range, out var controlSectionStart, out _);
				FindHeadersFootersInsertionLocation(controlSectionStart, out HeadersFootersRefLocation location);
				if (location.Node != null)
				{
					if (location.Node.Range.End > controlSectionStart)
					{
						if (location.Node is DocxHeadersFootersRefNode)
							return (DocxHeadersFootersRefNode)location.Node;

						// Insert after the location index.
						var result = new DocxHeadersFootersRefNode(shf.Section);
						_rootContainer.Insert(location.Index + 1, result);
						return result;
					}

					// The location node is past the section range.  Insert after the location index.
					var nodeAfterLocation = new DocxHeadersFootersRefNode(shf.Section);
					_rootContainer.Insert(location.Index + 1, nodeAfterLocation);
					return nodeAfterLocation;
				}

				// There is no header descendant node.  Insert before the first node in the container.
				var firstNode = new DocxHeadersFootersRefNode(shf.Section);
				_rootContainer.Insert(0, firstNode);
				return firstNode;
			}

			///
			/// Gets the start and end points of a container.
			///
			private void GetStartEnd(IWordRange range, out int start, out int end)
			{
				start = range.Start;
				end = range.End;
			}

			///
			/// Finds the appropriate location for inserting a headers footers reference node in the tree.
			///
			private void FindHeadersFootersInsertionLocation(int controlSectionStart, out HeadersFootersRefLocation location)
			{
				DocxTreeNode node = null;
				int index = -1;
				DocxHeadersFootersRefNode hfNode = null;

				foreach (var child in _rootContainer)
				{
					var childRange = child.Range;
					if (controlSectionStart < childRange.Start)
						break;

					if (child is DocxHeadersFootersRefNode)
						hfNode = (DocxHeadersFootersRefNode)child;

					node = child;
					index++;
				}

				if (hfNode != null && hfNode.Range.Start == node.Range.Start)
					node = hfNode;

				location = new HeadersFootersRefLocation(node, index);
			}

			/// <summary>
			/// The story type gives the header/footer index and kind. The first section whose
			/// existing header or footer of that kind holds a control with the same control ID is
			/// returned. The field-ID check only validates the control.
			/// </summary>
			private SectionHeaderFooter FindSectionHeaderFooter(IWordContentControl control, WordStoryType headerFooterType)
			{
				var index = Converters.GetHeaderFooterIndex(headerFooterType);
				var isHeader = Converters.IsHeader(headerFooterType);

				if (!TryGetFieldID(control, out string fieldID))
					throw new ArgumentOutOfRangeException(nameof(control));

				var controlID = control.ID;

				foreach (var section in _doc.Sections)
				{
					var hf = isHeader ? section.Headers[index] : section.Footers[index];
					if (hf.Exists && HeaderFooterContainsControl(hf, controlID))
						return new SectionHeaderFooter { Section = section, HeaderFooter = hf };
				}

				throw new Exception("No section was found for the content control.");
			}

			/// <summary>
			/// Matches by Word control ID; the overload below first requires a field tag.
			/// </summary>
			private bool HeaderFooterContainsControl(IWordHeaderFooter headerFooter, string controlID)
			{
				foreach (var control in headerFooter.Range.ContentControls)
				{
					if (control.ID == controlID)
						return true;
				}
				return false;
			}

			private bool TryGetFieldID(IWordContentControl control, out string id) =>
				FieldTag.TryGetFieldID(control.Tag, out id);

			/// <summary>
			/// Only the root's direct children are scanned, since headers-footers nodes are only
			/// ever placed in the root.
			/// </summary>
			private DocxHeaderFooterNode FindHeaderFooterNode(IWordContentControl control, WordStoryType headerFooterType)
			{
				foreach (var node in _rootContainer)
				{
					if (node is DocxHeadersFootersRefNode)
					{
						var result = FindHeaderFooter((DocxHeadersFootersRefNode)node, headerFooterType);
						if (result != null && HeaderFooterContainsControl(result.HeaderFooter, control))
							return result;
					}
				}
				return null;
			}

			/// <summary>
			/// The foreach cast relies on headers-footers nodes holding only header/footer nodes,
			/// which is all that PopulateFromHeader, PopulateFromFooter and CreateHeaderFooterNode
			/// add.
			/// </summary>
			private DocxHeaderFooterNode FindHeaderFooter(DocxHeadersFootersRefNode container, WordStoryType headerFooterType)
			{
				foreach (DocxHeaderFooterNode node in container)
				{
					if (node.HeaderFooterType == headerFooterType)
						return node;
				}
				return null;
			}

			/// <summary>
			/// Returns the first footnote holding a control tagged with the ID, or null.
			/// </summary>
			private IWordFootnote FindFootnote(string fieldID)
			{
				foreach (var footnote in _doc.Footnotes)
				{
					if (FootnoteContainsField(fieldID, footnote))
						return footnote;
				}
				return null;
			}

			private IWordEndnote FindEndnote(string fieldID)
			{
				foreach (var endnote in _doc.Endnotes)
				{
					if (EndnoteContainsField(fieldID, endnote))
						return endnote;
				}
				return null;
			}

			private IWordComment FindComment(string fieldID)
			{
				foreach (var comment in _doc.Comments)
				{
					if (CommentContainsField(fieldID, comment))
						return comment;
				}
				return null;
			}

			private bool FootnoteContainsField(string fieldID, IWordFootnote footnote) =>
				RangeContainsField(fieldID, footnote.Range);

			private bool EndnoteContainsField(string fieldID, IWordEndnote endnote) =>
				RangeContainsField(fieldID, endnote.Range);

			private bool CommentContainsField(string fieldID, IWordComment comment) =>
				RangeContainsField(fieldID, comment.Range);

			/// <summary>
			/// Matches by field-tag ID, unlike HeaderFooterContainsControl, which matches by Word
			/// control ID.
			/// </summary>
			private bool RangeContainsField(string fieldID, IWordRange range)
			{
				foreach (var control in range.ContentControls)
				{
					if (ControlMatchesFieldID(fieldID, control))
						return true;
				}
				return false;
			}

			private bool HeaderFooterContainsControl(IWordHeaderFooter hf, IWordContentControl control)
			{
				if (!TryGetFieldID(control, out string fieldID))
					throw new Exception("Not a field control.");

				var tf = control.ID;
				foreach (var ctrl in hf.Range.ContentControls)
				{
					if (ctrl.ID == tf)
						return true;
				}
				return false;
			}

			private bool ControlMatchesFieldID(string fieldID, IWordContentControl control)
			{
				var tag = DocxTemplateModel.GetFieldTag(control);
				return (tag != null && fieldID == tag.ID);
			}

			/// <summary>
			/// An existing node is found through any other registered field inside the footnote;
			/// the new field itself is not in the dictionary yet. Otherwise a node is created and
			/// placed by the footnote's reference mark.
			/// </summary>
			private DocxFootnoteRefNode GetFootnoteRefNode(IWordFootnote footnote)
			{
				var node = FindFootnoteRefNode(footnote);
				if (node != null)
					return node;

				node = new DocxFootnoteRefNode(footnote);
				var notePosn = GetFootnoteInsertionIndex(node);
				_rootContainer.Insert(notePosn, node);
				return node;
			}

			private DocxEndnoteRefNode GetEndnoteRefNode(IWordEndnote endnote)
			{
				var node = FindEndnoteRefNode(endnote);
				if (node != null)
					return node;

				node = new DocxEndnoteRefNode(endnote);
				var notePosn = GetEndnoteInsertionIndex(node);
				_rootContainer.Insert(notePosn, node);
				return node;
			}

			private DocxCommentRefNode GetCommentRefNode(IWordComment comment)
			{
				var node = FindCommentRefNode(comment);
				if (node != null)
					return node;

				node = new DocxCommentRefNode(comment);
				var commentPosn = GetCommentInsertionIndex(node);
				_rootContainer.Insert(commentPosn, node);
				return node;
			}

			private int GetFootnoteInsertionIndex(DocxFootnoteRefNode footnoteRef)
			{
				var footnote = footnoteRef.Footnote;
				return GetInsertionIndex(_rootContainer, footnote.ReferenceRange);
			}

			private int GetEndnoteInsertionIndex(DocxEndnoteRefNode endnoteRef)
			{
				var endnote = endnoteRef.Endnote;
				return GetInsertionIndex(_rootContainer, endnote.ReferenceRange);
			}

			private int GetCommentInsertionIndex(DocxCommentRefNode commentRef)
			{
				var comment = commentRef.Comment;
				return GetInsertionIndex(_rootContainer, comment.ReferenceRange);
			}

			private DocxFootnoteRefNode FindFootnoteRefNode(IWordFootnote footnote) =>
				(DocxFootnoteRefNode)FindContainer(footnote.Range);

			private DocxEndnoteRefNode FindEndnoteRefNode(IWordEndnote endnote) =>
				(DocxEndnoteRefNode)FindContainer(endnote.Range);

			private DocxCommentRefNode FindCommentRefNode(IWordComment comment) =>
				(DocxCommentRefNode)FindContainer(comment.Range);

			/// <summary>
			/// Returns the parent of the first control in the range that has a registered field
			/// node; callers cast it to the expected note type.
			/// </summary>
			private DocxContainerNode FindContainer(IWordRange range)
			{
				foreach (var control in range.ContentControls)
				{
					var fieldNode = FindFieldNode(control);
					if (fieldNode != null)
						return fieldNode.Parent;
				}
				return null;
			}

			/// <summary>
			/// An unparsable tag or an unregistered ID gives null.
			/// </summary>
			private DocxFieldNode FindFieldNode(IWordContentControl control)
			{
				// Assumption: control has a FieldTag (since we're doing FindFieldNode)
				if (FieldTag.TryParse(control.Tag, out FieldTag tag))
				{
					if (_fieldDictionary.TryGetValue(tag.ID, out var fieldNode))
						return fieldNode;
				}
				return null;
			}

			///
			/// Adds the node to the correct container.
			///
			private void AddNodeToContainer(DocxTreeNode node, DocxContainerNode container)
			{
				var index = GetInsertionIndex(container, node);
				container.Insert(index, node);
			}

			private int GetInsertionIndex(DocxContainerNode container, DocxTreeNode node) =>
				GetInsertionIndex(container, node.Range);

			/// <summary>
			/// Returns the first child whose start is at or after the range start, so ties place
			/// the new node first. With child starts 0, 50 and 90, a range at 50 gives 1 and one at
			/// 95 gives 3. An empty container gives 0.
			/// </summary>
			private int GetInsertionIndex(DocxContainerNode container, IWordRange range)
			{
				int index = 0;
				foreach (var child in container)
				{
					if (child.Range.Start >= range.Start)
						return index;
					index++;
				}
				return index;
			}

			/// <summary>
			/// If the field is not found, the result is the total number of field nodes in the
			/// tree.
			/// </summary>
			private int CalcFieldIndex(Field field) =>
				CalcFieldIndex(field, _rootContainer, out _);

			///
			/// Recursively calculates the databind index of the field passed.
			///
			/// The field node in question
			/// The current container to search for the field.
			/// Whether or not the field node was found inside the container.
			///
			/// The databind index of the field if the field is found in the specified container, meaningless otherwise
			///
			private int CalcFieldIndex(Field field, DocxContainerNode container, out bool found)
			{
				found = false;
				int index = 0;
				foreach (var node in container)
				{
					if (node is DocxFieldNode)
					{
						if ((node as DocxFieldNode).Field == field)
						{
							found = true;
							return index;
						}

						index++;
					}
					else if (node is DocxContainerNode)
					{
						index += CalcFieldIndex(field, (DocxContainerNode)node, out found);
						if (found)
							return index;
					}
				}
				return index;
			}

			#region Nested structures

			/// <summary>
			/// Pairs a section with the header or footer found in it.
			/// </summary>
			private struct SectionHeaderFooter
			{
				public IWordSection Section { get; set; }
				public IWordHeaderFooter HeaderFooter { get; set; }
			}

			/// <summary>
			/// Node is null and Index -1 when no root child starts at or before the section start.
			/// </summary>
			private class HeadersFootersRefLocation
			{
				public DocxTreeNode Node { get; }
				public int Index { get; }

				public HeadersFootersRefLocation(DocxTreeNode node, int index) =>
					(Node, Index) = (node, index);
			}
			#endregion

			#endregion Methods

			#region Fields
			private readonly IWordDocument _doc;
			private IDocxFieldDeserializer _serializer;
			private readonly DocxFieldRepository _repository;
			/// <summary>
			/// Each key must equal its node's current Field.ID; ReplaceField re-keys the node to
			/// keep this true.
			/// </summary>
			private readonly Dictionary<string, DocxFieldNode> _fieldDictionary = new Dictionary<string, DocxFieldNode>();
			/// <summary>
			/// Null until PopulateFromDocument runs; that null is what lets the first call through
			/// and makes a second call throw.
			/// </summary>
			private DocxContainerNode _rootContainer;
			#endregion Fields
		}

		/// <summary>
		/// Parent is set by a container's Add and Insert and cleared by Remove.
		/// </summary>
		private abstract class DocxTreeNode
		{
			#region Constructor

			protected DocxTreeNode(IWordRange range) =>
				Range = range;

			#endregion Constructor

			#region Properties

			public IWordRange Range { get; }
			public DocxContainerNode Parent { get; set; }

			/// <summary>
			/// Counts edges up to the root, so the root is 0 and its children are 1.
			/// </summary>
			private int Depth
			{
				get
				{
					int result = 0;
					var node = this;
					while (node.Parent != null)
					{
						node = node.Parent;
						result++;
					}

					return result;
				}
			}

			#endregion Properties

			#region Methods

			///
			/// Compares two nodes for insert order.  This can be used to determine the next available content control.
			///
			public static int Comparison(DocxTreeNode x, DocxTreeNode y)
			{
				if (x.Parent == y.Parent) // same container, so comparison is easy
					return ComparisonInSameContainer(x, y);
				return ComparisonInSeparateContainers(x, y);
			}

			/// <summary>
			/// Only range starts are compared; ends are ignored.
			/// </summary>
			private static int ComparisonInSameContainer(DocxTreeNode x, DocxTreeNode y)
			{
				var xPosn = x.Range.Start;
				var yPosn = y.Range.Start;
				if (xPosn < yPosn)
					return -1;
				if (xPosn > yPosn)
					return 1;
				return 0;
			}

			private static int ComparisonInSeparateContainers(DocxTreeNode x, DocxTreeNode y)
			{
				var pair = Tuple.Create(x, y);

				var ancestorPair = FindChildrenOfCommonContainer(pair);

				return ComparisonInSameContainer(ancestorPair.Item1, ancestorPair.Item2);
			}

			/// <summary>
			/// The side whose parent is deeper climbs until both parents sit at the same depth,
			/// then both climb until the parents match. For x under a footnote node and y directly
			/// under the root, x climbs once, and the footnote node is compared with y.
			/// </summary>
			private static Tuple<DocxTreeNode, DocxTreeNode> FindChildrenOfCommonContainer(Tuple<DocxTreeNode, DocxTreeNode> pair)
			{
				var xChild = pair.Item1;
				var yChild = pair.Item2;
				DocxTreeNode xParent = xChild.Parent;
				DocxTreeNode yParent = yChild.Parent;

				while (xParent != null && yParent != null && xParent.Depth > yParent.Depth)
				{
					xChild = xParent;
					xParent = xParent.Parent;
				}

				while (yParent != null && xParent != null && yParent.Depth > xParent.Depth)
				{
					yChild = yParent;
					yParent = yParent.Parent;
				}

				while (xParent != null && yParent != null && xParent != yParent)
				{
					xChild = xParent;
					yChild = yParent;
					xParent = xParent.Parent;
					yParent = yParent.Parent;
				}

				return Tuple.Create(xChild, yChild);
			}

			#endregion Methods
		}

		/// <summary>
		/// Add appends without sorting and Insert places at an index; both take ownership by
		/// setting Parent. Count reaching zero triggers pruning in RemoveNode.
		/// </summary>
		private class DocxContainerNode : DocxTreeNode, IEnumerable<DocxTreeNode>
		{
			#region Constructor

			public DocxContainerNode(IWordRange range) : base(range) { }

			#endregion Constructor

			#region Properties

			protected List<DocxTreeNode> NodeList { get; } =
				new List<DocxTreeNode>();

			public int Count => NodeList.Count;

			#endregion Properties

			#region Methods

			public void Add(DocxTreeNode node)
			{
				node.Parent = this;
				NodeList.Add(node);
			}

			public void Insert(int index, DocxTreeNode node)
			{
				node.Parent = this;
				NodeList.Insert(index, node);
			}

			public virtual void Sort() =>
				NodeList.Sort(Comparison);

			/// <summary>
			/// Removes the first matching occurrence, then clears Parent so the node is detached.
			/// </summary>
			public void Remove(DocxTreeNode node)
			{
				NodeList.Remove(node);
				node.Parent = null;
			}

			#endregion Methods

			#region IEnumerable<DocxTreeNode>

			public IEnumerator<DocxTreeNode> GetEnumerator() =>
				NodeList.GetEnumerator();

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion IEnumerable<DocxTreeNode>
		}

		/// <summary>
		/// The range is the control's range. Field is settable so ReplaceField can swap it in
		/// place.
		/// </summary>
		private sealed class DocxFieldNode : DocxTreeNode
		{
			#region Constructor

			public DocxFieldNode(Field field, IWordContentControl control)
				: base(control.Range)
			{
				Field = field;
				Control = control;
			}

			#endregion Constructor

			#region Properties

			public Field Field { get; set; }

			public IWordContentControl Control { get; }

			#endregion Properties
		}

		/// <summary>
		/// The range is the reference mark in the main text, so the note's fields sort at the mark.
		/// Endnote and comment nodes below do the same.
		/// </summary>
		private sealed class DocxFootnoteRefNode : DocxContainerNode
		{
			#region Constructor

			public DocxFootnoteRefNode(IWordFootnote footnote) :
				base(footnote.ReferenceRange) =>
				Footnote = footnote;

			#endregion Constructor

			#region Properties

			public IWordFootnote Footnote { get; }

			#endregion Properties
		}

		private sealed class DocxEndnoteRefNode : DocxContainerNode
		{
			#region Constructor

			public DocxEndnoteRefNode(IWordEndnote endnote) : base(endnote.ReferenceRange) =>
				Endnote = endnote;

			#endregion Constructor

			#region Properties

			public IWordEndnote Endnote { get; }

			#endregion Properties
		}

		private sealed class DocxCommentRefNode : DocxContainerNode
		{
			#region Constructor

			public DocxCommentRefNode(IWordComment comment) : base(comment.ReferenceRange) =>
				Comment = comment;

			#endregion Constructor

			#region Properties

			public IWordComment Comment { get; }

			#endregion Properties
		}

		/// <summary>
		/// Covers the whole section, so it sorts at the section start. Its children are ordered by
		/// fixed type rather than by position, because they come from separate header and footer
		/// stories.
		/// </summary>
		private sealed class DocxHeadersFootersRefNode : DocxContainerNode
		{
			#region Constructor

			public DocxHeadersFootersRefNode(IWordSection section) : base(section.Range) =>
				Section = section;

			#endregion Constructor

			#region Properties

			public IWordSection Section { get; }

			#endregion Properties

			#region Methods

			public override void Sort() =>
				NodeList.Sort(DocxHeaderFooterNode.HeaderFooterComparison);

			#endregion Methods
		}

		private class DocxHeaderFooterNode : DocxContainerNode
		{
			#region Constructor

			public DocxHeaderFooterNode(IWordHeaderFooter headerFooter, WordStoryType headerFooterType) : base(headerFooter.Range)
			{
				HeaderFooterType = headerFooterType;
				HeaderFooter = headerFooter;
			}

			#endregion Constructor

			#region Properties

			public WordStoryType HeaderFooterType { get; }
			public IWordHeaderFooter HeaderFooter { get; }

			#endregion Properties

			#region Methods

			/// <summary>
			/// Each argument must be a header/footer node, or the cast throws. A primary footer (4)
			/// sorts after a first-page footer (2).
			/// </summary>
			public static int HeaderFooterComparison(DocxTreeNode x, DocxTreeNode y)
			{
				var xOrder = Order(((DocxHeaderFooterNode)x).HeaderFooterType);
				var yOrder = Order(((DocxHeaderFooterNode)y).HeaderFooterType);

				if (xOrder < yOrder)
					return -1;
				if (xOrder > yOrder)
					return 1;
				return 0;
			}

			/// <summary>
			/// Any story type other than the six header and footer types throws.
			/// </summary>
			private static int Order(WordStoryType headerFooterType)
			{
				switch (headerFooterType)
				{

					case WordStoryType.FirstPageHeader:
						return 1;

					case WordStoryType.FirstPageFooter:
						return 2;

					case WordStoryType.PrimaryHeader:
						return 3;

					case WordStoryType.PrimaryFooter:
						return 4;

					case WordStoryType.EvenPagesHeader:
						return 5;

					case WordStoryType.EvenPagesFooter:
						return 6;

					default:
						throw new ArgumentOutOfRangeException(nameof(headerFooterType));
				}
			}

			#endregion Methods
		}

		private sealed class DocxHeaderNode : DocxHeaderFooterNode
		{
			#region Constructor

			public DocxHeaderNode(IWordHeaderFooter headerFooter, WordStoryType headerFooterType)
				: base(headerFooter, headerFooterType) { }

			#endregion Constructor
		}

		private sealed class DocxFooterNode : DocxHeaderFooterNode
		{
			#region Constructor

			public DocxFooterNode(IWordHeaderFooter headerFooter, WordStoryType headerFooterType) : base(headerFooter, headerFooterType) { }

			#endregion Constructor
		}

		/// <summary>
		/// The range is the shape's anchor, so a text box's fields sort at the anchor's place in
		/// the surrounding story.
		/// </summary>
		private sealed class DocxShapeNode : DocxContainerNode
		{
			#region Constructor

			public DocxShapeNode(IWordShape shape) : base(shape.Anchor) { }

			#endregion Constructor
		}

		#endregion Private Classes
	}
}
