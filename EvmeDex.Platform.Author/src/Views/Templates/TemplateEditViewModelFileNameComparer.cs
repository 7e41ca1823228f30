/*
 * Orders template items by file name with the Windows logical string comparer; the non-generic
 * overload lets a collection view use it as CustomSort.
 */
using EvmeDex.Platform.Utility;
using System.Collections;
using System.Collections.Generic;

namespace EvmeDex.Platform.Author.Views.Templates
{
    public class TemplateEditViewModelFileNameComparer : IComparer, IComparer<CheckableTemplateViewModel>
    {
        public int Compare(CheckableTemplateViewModel x, CheckableTemplateViewModel y)
        {
            // The same instance, or two nulls, returns 0 without calling the string comparer.
            if (ReferenceEquals(x, y))
                return 0;

            return WindowsLogicalStringComparer.DefaultComparer.Compare(x?.FileName, y?.FileName);
        }

        public int Compare(object x, object y)
        {
            // An object that is not a template item becomes null and is compared as a null file
            // name.
            return Compare(x as CheckableTemplateViewModel, y as CheckableTemplateViewModel);
        }
    }
}
