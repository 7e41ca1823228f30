/*
 * Lists the component files in a template folder, and builds four name lists from a component
 * file: repeated dialogs, parameterless computations, parameterless text computations, and
 * true/false variables together with parameterless boolean computations. Each list is first seeded
 * with fixed entries and the currently configured name. If the component file exists, the list is
 * then extended with sorted names queried through a read-only repository context. The finally
 * block releases that context. A failure during querying is logged, and the lists are returned as
 * built up to that point.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.Services {

    public sealed class ComponentEnumerationService : IComponentEnumerationService {
        /// <summary>
        /// A null or empty path throws ArgumentException, while a folder that does not exist yields
        /// an empty list.
        /// </summary>
        public IEnumerable<string> PopulateComponentFileList(string templateFolderPath) {
            if (string.IsNullOrEmpty(templateFolderPath)) {
                throw new ArgumentException(nameof(templateFolderPath));
            }

            List<string> componentFileList = new List<string>();
            if (Directory.Exists(templateFolderPath)) {
                // Only bare file names are kept, names beginning with "~$" are dropped, and the
                // rest are ordered by WindowsLogicalStringComparer.DefaultComparer.
                componentFileList.AddRange(Directory.GetFiles(templateFolderPath, "*.cmp")
                                        .Select(Path.GetFileName)
                                        .Where(s => !s.StartsWith("~$"))
                                        .OrderBy(s => s, WindowsLogicalStringComparer.DefaultComparer));
            }

            return componentFileList;
        }

        public async Task<(IEnumerable<string> repeatedDialogs, IEnumerable<string> parameterLessComputations, IEnumerable<string> parameterLessComputationsWithResultTypeText, IEnumerable<string> computationsOrTFVars)> PopulateComponentListsAsync(IContentRepository contentRepository, string repeatContext, string customInterview, string documentTitleComputationName, string outputAsPDFConditionName, string componentFileName, string templateDirectory) {
            if (contentRepository == null) {
                // A null repository is the one case that returns four empty sequences, without the
                // seed entries the other paths add.
                return (Enumerable.Empty<string>(), Enumerable.Empty<string>(), Enumerable.Empty<string>(), Enumerable.Empty<string>());
            }

            // The first entry is always an empty string. repeatContext follows it only when it is
            // not blank.
            List<string> allRepeatedDialogs = new List<string> { string.Empty };
            if (!string.IsNullOrWhiteSpace(repeatContext)) {
                allRepeatedDialogs.Add(repeatContext);
            }

            List<string> allParameterLessComputations = new List<string>();
            string defaultName = "INTERVIEW";
            allParameterLessComputations.Add(defaultName);
            // INTERVIEW is always first, and customInterview is added only if it differs and is
            // not blank. For example, customInterview "INTERVIEW" leaves the list as
            // ["INTERVIEW"], with no duplicate.
            if (customInterview != defaultName && !string.IsNullOrWhiteSpace(customInterview)) {
                allParameterLessComputations.Add(customInterview);
            }

            List<string> allParameterLessComputationsWithResultTypeText = new List<string> { string.Empty };
            if (!string.IsNullOrWhiteSpace(documentTitleComputationName)) {
                allParameterLessComputationsWithResultTypeText.Add(documentTitleComputationName);
            }

            List<string> allComputationsOrTFVars = new List<string> { string.Empty };
            if (!string.IsNullOrWhiteSpace(outputAsPDFConditionName)) {
                allComputationsOrTFVars.Add(outputAsPDFConditionName);
            }

            // Without a file name or directory, only the seeded lists are returned.
            if (string.IsNullOrEmpty(componentFileName) || string.IsNullOrEmpty(templateDirectory)) {
                return (allRepeatedDialogs.AsEnumerable(), allParameterLessComputations.AsEnumerable(), allParameterLessComputationsWithResultTypeText.AsEnumerable(), allComputationsOrTFVars.AsEnumerable());
            }

            string cmpFilePath = Path.Combine(templateDirectory, componentFileName);
            if (!File.Exists(cmpFilePath)) {
                return (allRepeatedDialogs.AsEnumerable(), allParameterLessComputations.AsEnumerable(), allParameterLessComputationsWithResultTypeText.AsEnumerable(), allComputationsOrTFVars.AsEnumerable());
            }

            IComponentRepositoryContext componentRepositoryContext = null;
            try {
                // TryGet is tried first, and a null result falls back to Get. The assignment sits
                // inside try, so the finally block releases the context only once one was
                // obtained.
                componentRepositoryContext = await contentRepository.TryGetComponentRepositoryContextAsync(cmpFilePath, AccessMode.ReadOnly) 
                                            ?? await contentRepository.GetComponentRepositoryContextAsync(cmpFilePath, AccessMode.ReadOnly);
                // Get ALL repeated dialogs
                IOrderedEnumerable<string> repeatedDialogs = componentRepositoryContext.QueryComponents(CompMask.M_VARIABLE_LIST, null).Items.Select(cd => cd.GetComponent(true))
                        .Cast<Dialog>()
                        .Where(d => d.Name != repeatContext && d.IsRepeated)
                        .Select(d => d.Name)
                        .OrderBy(n => n);
                allRepeatedDialogs.AddRange(repeatedDialogs);

                // Get INTERVIEW and all parameterless computations
                IOrderedEnumerable<string> parameterLessComputations = componentRepositoryContext.QueryComponents(CompMask.M_COMPUTED_VAR, null).Items.Select(cd => cd.GetComponent(true))
                        .Cast<ComputedVariable>()
                        .Where(cv => cv.Name != customInterview && cv.Name != defaultName && !cv.HasParameters())
                        .Select(cv => cv.Name)
                        .OrderBy(n => n);
                allParameterLessComputations.AddRange(parameterLessComputations);

                // Get all parameterless computations of type text
                IOrderedEnumerable<string> parameterLessComputationsWithResultTypeText = componentRepositoryContext.QueryComponents(CompMask.M_COMPUTED_VAR, null).Items.Select(cd => cd.GetComponent(true))
                        .Cast<ComputedVariable>()
                        .Where(cv => cv.Name != documentTitleComputationName && cv.ResultType == ValType.Text && !cv.HasParameters())
                        .Select(cv => cv.Name)
                        .OrderBy(n => n);
                allParameterLessComputationsWithResultTypeText.AddRange(parameterLessComputationsWithResultTypeText);

                // Get TF variables and all parameterless computations with a boolean result type
                IOrderedEnumerable<string> computationsOrTFVars = componentRepositoryContext.QueryComponents(CompMask.M_COMPUTED_VAR | CompMask.M_TRUE_FALSE_VAR, null).Items.Select(cd => cd.GetComponent(true))
                        .Where(c => c.CompType == CompType.trueFalseVarType || (c.CompType == CompType.compVarType && ((ComputedVariable)c).ResultType == ValType.TrueFalse && !((ComputedVariable)c).HasParameters()))
                        .Where(c => c.Name != outputAsPDFConditionName)
                        .Select(c => c.Name)
                        .OrderBy(n => n);
                allComputationsOrTFVars.AddRange(computationsOrTFVars);

            } catch (Exception ex) {
                Logger.Log.Exception(ex);
                Logger.Log.Error(SubSystem.ComponentStudio, "Failed to populate component lists.");
            } finally {
                if (componentRepositoryContext != null) {
                    contentRepository.ReleaseComponentRepositoryContext(componentRepositoryContext);
                }
            }

            // The lists are handed back as IEnumerable<string>, each with its seed entries first,
            // followed by the queried names in sorted order.
            return (allRepeatedDialogs.AsEnumerable(), allParameterLessComputations.AsEnumerable(), allParameterLessComputationsWithResultTypeText.AsEnumerable(), allComputationsOrTFVars.AsEnumerable());
        }
    }
}
