/*
 * Orders template items by title and falls back to the logical file-name order when titles compare
 * equal; the non-generic overload casts and calls the typed one.
 */
using EvmeDex.Platform.Utility;
using System.Collections;
using System.Collections.Generic;

namespace EvmeDex.Platform.Author.Views.Templates
{
    public class TemplateEditViewModelTitleComparer : IComparer, IComparer<CheckableTemplateViewModel>
    {
        public int Compare(CheckableTemplateViewModel x, CheckableTemplateViewModel y)
        {
            if(ReferenceEquals(x, y))
                return 0;

            // string.Compare uses the current culture and is case-sensitive; a null title sorts
            // before any non-null one.
            var titleResult = string.Compare(x?.Title, y?.Title);
            // Equal titles, two null titles included, are ordered by file name instead.
            return titleResult == 0 
                ? WindowsLogicalStringComparer.DefaultComparer.Compare(x?.FileName, y?.FileName) 
                : titleResult;
        }

        public int Compare(object x, object y)
        {
            return Compare(x as CheckableTemplateViewModel, y as CheckableTemplateViewModel);
        }
    }
}
