/*
 * Holds the data for a rename or duplicate dialog covering one or more components. The constructor
 * rejects null inputs and builds one RenameData per component from the component query. It then
 * picks one of four titles based on whether this is a duplicate and whether more than one
 * component is involved. The dialog later fills in which component and template files need their
 * references updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class RenameComponentsRequestContext : RequestContextBase
	{
		private ImmutableArray<string> _cmpFilesNeedingRefsUpdated;
		private ImmutableArray<string> _tmplFilesNeedingRefsUpdated;

		public RenameComponentsRequestContext(IEnumerable<IComponentDescriptor> components, IComponentQuery componentQuery, IEnumerable<ComponentReference> componentReferences,
			IEnumerable<FileType> editableTemplateFileTypes, bool isDuplicate = false)
		{
			if (components == null) throw new ArgumentNullException("components");
			if (componentQuery == null) throw new ArgumentNullException("componentQuery");
			if (componentReferences == null) throw new ArgumentNullException("componentReferences");
			if (editableTemplateFileTypes == null) throw new ArgumentNullException("editableTemplateFileTypes");

			// Materialised once, so the count and later reads all see the same RenameData objects.
			RenameDataList = components.Select(c => new RenameData(c, componentQuery)).ToList();
			ComponentReferences = componentReferences ?? throw new ArgumentNullException("componentReferences");
			EditableFileTypes = editableTemplateFileTypes ?? throw new ArgumentNullException("editableTemplateFileTypes");
			// Rename and duplicate are exclusive; OkButtonText picks its label from this flag.
			IsRename = !isDuplicate;
			RenameMultiple = RenameDataList.Count() > 1;
			// Example: duplicating two components gives DuplicateComponents, and renaming one
			// gives RenameSingleComponent.
			Title = isDuplicate
				? RenameMultiple
					? ComponentManagerViewResources.DuplicateComponents
					: ComponentManagerViewResources.DuplicateSingleComponent
				: RenameMultiple
					? ComponentManagerViewResources.RenameComponents
					: ComponentManagerViewResources.RenameSingleComponent;
		}

		public override string Title { get; }
		public IEnumerable<RenameData> RenameDataList { get; }
		public IEnumerable<ComponentReference> ComponentReferences { get; }
		public IEnumerable<FileType> EditableFileTypes { get; }
		public bool IsRename { get; }
		public bool RenameMultiple { get; }
		public bool UpdateTemplateReferences { get; set; }

		public string OkButtonText => !IsRename ? ComponentManagerViewResources.DuplicateButton_Label : ComponentManagerViewResources.RenameButton_Label;

		/// <summary>
		/// Null becomes an empty array, so the backing field is never left as a default
		/// array once it has been set.
		/// </summary>
		public IEnumerable<string> CmpFilesNeedingRefsUpdated
		{
			// Before the first set the field is a default array, which the getter reports as
			// empty.
			get => _cmpFilesNeedingRefsUpdated.IsDefault ? ImmutableArray<string>.Empty : _cmpFilesNeedingRefsUpdated;
			set
			{
				_cmpFilesNeedingRefsUpdated = value != null ? ImmutableArray.CreateRange(value) : ImmutableArray<string>.Empty;
			}
		}

		public IEnumerable<string> TmplFilesNeedingRefsUpdated
		{
			get => _tmplFilesNeedingRefsUpdated.IsDefault ? ImmutableArray<string>.Empty : _tmplFilesNeedingRefsUpdated;
			set
			{
				// Takes a snapshot of the sequence, so later changes to the caller's collection
				// are not seen here.
				_tmplFilesNeedingRefsUpdated = value != null ? ImmutableArray.CreateRange(value) : ImmutableArray<string>.Empty;
			}
		}
	}
}
