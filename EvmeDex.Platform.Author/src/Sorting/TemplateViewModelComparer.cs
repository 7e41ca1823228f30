/*
 * Orders workspace template view models for list display by title, template type, status or file
 * name. The chosen key is compared first, and the file name breaks ties. Compare delegates to
 * InnerCompare and flips the sign for any order other than ascending, so every option can run in
 * either direction.
 */
using System;
using System.Collections;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Author.Views.Workspace;

namespace EvmeDex.Platform.Author.Sorting
{
    /// <summary>
    /// IComparer implementation for sorting template lists.
    /// </summary>
    public sealed class TemplateViewModelComparer : ICheckableListItemComparer
    {
        /// <summary>
        /// Defaults exposed to callers. In this class only DefaultSortOption is applied, through
        /// the SortOption initializer.
        /// </summary>
        internal const SortOrder DefaultSortOrder = SortOrder.Ascending;
        internal const SortOption DefaultSortOption = SortOption.FileName;

        /// <summary>
        /// Reverses the order of the sort operation when set to <see cref="SortOrder.Descending"/>
        /// </summary>
        public SortOrder SortOrder { get; set; }

        /// <summary>
        /// The sort option specifies how to sort list items.
        /// </summary>
        public SortOption SortOption { get; set; } = DefaultSortOption;


        /// <summary>
        /// Method corresponding to IComparer.Compare.
        /// </summary>
        public int Compare(object x, object y)
        {
            // Negating the inner result reverses the order. If InnerCompare ranks x before y with
            // -1, a non-ascending order returns 1 and puts y first.
            int result = InnerCompare(x, y);
            return this.SortOrder == SortOrder.Ascending ? result : -result;
        }


        private int InnerCompare(object x, object y)
        {
            // Both arguments must be WorkspaceTemplateViewModel instances; any other non-null type
            // throws InvalidCastException.
            var templateX = (WorkspaceTemplateViewModel)x;
            var templateY = (WorkspaceTemplateViewModel)y;
            var sortOption = this.SortOption;

            // Compare the objects
            switch (sortOption)
            {
                case SortOption.Title:
                    // Titles use the default string CompareTo, while file names use
                    // WindowsLogicalStringComparer. Equal titles fall back to the file-name order.
                    int titleCompare = templateX.Title.CompareTo(templateY.Title);
                    return titleCompare == 0 ?
                        WindowsLogicalStringComparer.DefaultComparer.Compare(templateX.FileName, templateY.FileName) :
                        titleCompare;
                // Types and statuses are ranked by FileTypeOrdering and TemplateStatusOrdering.
                // Equal values fall back to the file-name order.
                case SortOption.Type:
                    return templateX.TemplateType == templateY.TemplateType ?
                        WindowsLogicalStringComparer.DefaultComparer.Compare(templateX.FileName, templateY.FileName) :
                        FileTypeOrdering.Compare(templateX.TemplateType, templateY.TemplateType);
                case SortOption.Status:
                    return templateX.TemplateStatus == templateY.TemplateStatus ?
                        WindowsLogicalStringComparer.DefaultComparer.Compare(templateX.FileName, templateY.FileName) :
                        TemplateStatusOrdering.Compare(templateX.TemplateStatus, templateY.TemplateStatus);
                case SortOption.FileName:
                // FileNameRelativePath sorts exactly like FileName here, since both compare only
                // FileName.
                case SortOption.FileNameRelativePath:
                    return WindowsLogicalStringComparer.DefaultComparer.Compare(templateX.FileName, templateY.FileName);
                default:
                    throw new Exception($"There is no template list sort order '{SortOption}'");
            }
        }
    }
}
