using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.Services
{
    /// <summary>
    /// Creates and looks up multiple-choice formats (merge texts) for the option editors.
    /// </summary>
    public sealed class MergeTextService : IMergeTextService
    {
        public MultipleChoiceFormat CreateNewMultipleChoiceFormatComponent(IComponentRepository context, string name, IEnumerable<string> choices)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            var component = new MultipleChoiceFormat(name, string.Empty, choices);
            context.Add(component);
            return component;
        }

        public MergeTextItem GetMergeTextItem(string name, string category)
        {
            return new MergeTextItem(name, category);
        }

        /// <summary>
        /// Only trailing blanks are removed; blanks in the middle keep the choices aligned with the options.
        /// </summary>
        public IList<string> GetTrimmedChoices(IEnumerable<string> choices)
        {
            var trimmedChoices = new List<string>(choices ?? Enumerable.Empty<string>());
            while (trimmedChoices.Count > 0 && string.IsNullOrEmpty(trimmedChoices[trimmedChoices.Count - 1]))
            {
                trimmedChoices.RemoveAt(trimmedChoices.Count - 1);
            }
            return trimmedChoices;
        }

        /// <summary>
        /// The first multiple-choice format of the context whose choices equal the given ones, in order; null when none does.
        /// </summary>
        public MultipleChoiceFormat FindExistingMatchingFormat(IComponentRepositoryContext context, IEnumerable<string> choices)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            var wanted = (choices ?? Enumerable.Empty<string>()).ToList();
            return context.OfType<MultipleChoiceFormat>()
                .FirstOrDefault(f => f.Choices.SequenceEqual(wanted));
        }

        /// <summary>
        /// True when more than one reference to the merge text is found (the one being edited is one of them).
        /// </summary>
        public async Task<bool> MergeTextIsUsedElsewhereAsync(IComponentRepositoryContext componentContext, IComponentTranslationService componentTranslationService, string mergeTextName)
        {
            if (componentContext == null) throw new ArgumentNullException(nameof(componentContext));
            if (componentTranslationService == null) throw new ArgumentNullException(nameof(componentTranslationService));
            var references = await componentTranslationService.GetUpToDateComponentReferencesAsync(componentContext.FilePath, mergeTextName);
            return references != null && references.Count() > 1;
        }
    }
}
