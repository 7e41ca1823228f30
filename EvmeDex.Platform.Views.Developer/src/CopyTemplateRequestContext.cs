using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using System;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Request data passed into and read back from the copy-template dialog; the template
	/// properties must not be null.
	/// </summary>
	public class CopyTemplateRequestContext : RequestContextBase
	{
		/// <summary>
		/// Initializes a new instance of the CopyTemplateRequestContext class
		/// </summary>
		/// <param name="title">The title of the view</param>
		public CopyTemplateRequestContext(string title, TemplateProperties templateProperties)
		{
			Title = title;
			TemplateProperties = templateProperties ?? throw new ArgumentNullException(nameof(templateProperties));
		}

		/// <summary>
		/// Gets the title of the view
		/// </summary>
		public override string Title { get; }

		/// <summary>
		/// Holds properties common to all templates created in EvmeDex Author projects
		/// </summary>
		public TemplateProperties TemplateProperties { get; }

		/// <summary>
		/// Gets or sets the path of the top-level folder where this template should be copied
		/// </summary>
		public string WorkspaceFolderPath { get; set; }

		/// <summary>
		/// Gets or sets the filespec where the new template will be saved (relative path is okay)
		/// </summary>
		public string TemplateFileName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this copy operation should copy its
		/// associated component (CMP) file as well
		/// </summary>
		public bool CopyComponentFileIsVisible { get; set; }

		/// <summary>
		/// Whether the component file is copied along with the template; only meaningful when
		/// CopyComponentFileIsVisible is set.
		/// </summary>
		public bool CopyComponentFile { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this copy operation should allow the user the rename its
		/// associated component (CMP) file
		/// </summary>
		public bool RenameComponentFileIsVisible { get; set; }

		/// <summary>
		/// Whether the component file is renamed to match the new template name; the file name rule
		/// checks for collisions when set.
		/// </summary>
		public bool RenameComponentFile { get; set; }


		/// <summary>
		/// Gets or sets a value indicating whether the new copy operation should update references to the old copy in any
		/// associated compnent (CMP) file
		/// </summary>
		public bool UpdateReferencesIsVisible { get; set; }

		/// <summary>
		/// Whether references in the component file are updated to point at the new copy.
		/// </summary>
		public bool UpdateReferences { get; set; }
	}
}
