#region

using System.Collections.Generic;
using System.Threading.Tasks;

using EvmeDex.Platform.Content;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// View model to support template creation.
	/// </summary>
	public interface ITemplateSelectorModel
	{
		#region Properties

		/// <summary>
		/// Gets the folder path to the workspace in which the templates will be created.
		/// </summary>
		string WorkspaceFolderPath { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Determines if a template name is valid under file naming conventions enforced
		/// by Windows and EvmeDex.
		/// </summary>
		bool IsValidFileName(string templateName);

		/// <summary>
		/// Determines if a template is valid by analyzing the underlying workspace and workbook metadata.
		/// </summary>
		Task<bool> IsValidTemplate(string templateName);

		/// <summary>
		/// Determines if the given template name has a validated workbook type.
		/// </summary>
		bool IsValidTemplateType(string templateName);

		/// <summary>
		/// Determines if the given template name has a workbook type that we know how to create templates for.
		/// </summary>
		bool CanCreateTemplateType(string templateName);

		/// <summary>
		/// Determines if a template name length is valid in the current workspace, given the workspace folder name.
		/// </summary>
		bool IsValidTemplateNameLength(string templateName, out string message);

		/// <summary>
		/// Determines if the given template name is already used in the current workspace. 
		/// </summary>
		/// <remarks>Note that case is ignored when checking the  template name.</remarks>
		bool DoesFileNameExist(string templateName);

		/// <summary>
		/// Determines if a template has errors in the integration/syntax checker.
		/// </summary>
		Task<bool> DoesTemplateHaveErrors(string templateName);

		/// <summary>
		/// Provides the full path for the given template file name.
		/// </summary>
		string GetFullTemplatePath(string templateName);

		/// <summary>
		/// Compare the given (probably user-entered) name to the names in the file system and return the name with
		/// proper case. Caller beware: in a case-sensitive file system, the result is not necessarily a match for an existing file name.
		/// </summary>
		string EnforceActualFileName(string templateName);

		/// <summary>
		/// Returns a collection of template file names that are able to be inserted into the current template as a subtemplate.
		/// </summary>
		Task<IList<string>> GetInsertableTemplates(bool refresh = false);

		/// <summary>
		/// Returns an array of all strings that represent valid file extensions for EvmeDex templates.
		/// </summary>
		string[] GetValidExtensions();

		/// <summary>
		/// Returns an array of the valid extension that are supported as new template answer files.
		/// </summary>
		string[] GetCreatableTemplateTypes();

		/// <summary>
		/// Notifies the model that a new template has been inserted.
		/// </summary>
		void NotifyOfNewInsertedTemplate(string templateName);

		#endregion
	}
}
