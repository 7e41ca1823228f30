/*
 * Declares helpers for multiple-choice formats and merge text. Choice lists can be trimmed,
 * matched against existing formats in a repository context, or turned into a new format component.
 * A merge text name can also be checked asynchronously for other uses.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.Services
{
    public interface IMergeTextService
    {
        MultipleChoiceFormat CreateNewMultipleChoiceFormatComponent(IComponentRepository context, string name, IEnumerable<string> choices);
        MergeTextItem GetMergeTextItem(string name, string category);
        IList<string> GetTrimmedChoices(IEnumerable<string> choices);
        MultipleChoiceFormat FindExistingMatchingFormat(IComponentRepositoryContext context, IEnumerable<string> choices);

        Task<bool> MergeTextIsUsedElsewhereAsync(IComponentRepositoryContext componentContext, IComponentTranslationService componentTranslationService, string mergeTextName);
    }
}
