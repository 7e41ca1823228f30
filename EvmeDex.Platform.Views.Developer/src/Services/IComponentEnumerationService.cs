using EvmeDex.Platform.Content;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.Services
{
    /// <summary>
    /// Lists a template folder's components, both as a flat list and as the named lists the
    /// template settings offer.
    /// </summary>
    public interface IComponentEnumerationService
    {
        /// <summary>
        ///     This method synchronously populates the list of template components.
        /// </summary>
        /// <param name="templateFolderPath">The path to the current template folder.</param>
        /// <returns>An IEnumerable<string> containing template components.</string></returns>
        IEnumerable<string> PopulateComponentFileList(string templateFolderPath);

        /// <summary>
        ///     This method asynchronously populates:
        ///     Repeat Contexts
        ///     Custom Interviews
        ///     Title Computation Instructions
        ///     Output as PDF Conditions
        /// </summary>
        /// <param name="contentRepository">The repository containing template components.</param>
        /// <param name="repeatContext">String representation of the currently selected Repeat Context.</param>
        /// <param name="customInterview">String representation of the currently selected Custom Interview.</param>
        /// <param name="documentTitleComputationName">String representation of the currently selected Title Computation Instruction.</param>
        /// <param name="outputAsPDFConditionName">String representation of the currently selected Output as PDF Condition.</param>
        /// <param name="componentFileName">The path to the openTemplatePath (component file.)</param>
        /// <param name="templateDirectory">The path to openTemplatePath's folder.</param>
        /// <returns>An IEnumerable<string> each for Repeat Contexts, Custom Interviews, Title Computation Instructions, and Output as PDF Conditions.</string></returns>
        Task<(IEnumerable<string> repeatedDialogs, IEnumerable<string> parameterLessComputations, IEnumerable<string> parameterLessComputationsWithResultTypeText, IEnumerable<string> computationsOrTFVars)> PopulateComponentListsAsync(IContentRepository contentRepository, string repeatContext, string customInterview, string documentTitleComputationName, string outputAsPDFConditionName, string componentFileName, string templateDirectory);
    }
}
