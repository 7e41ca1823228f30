/*
 * Mutable property bag that gathers a template path, two find/replace list objects, three flags
 * and a window handle into one argument object, with no validation on any setter.
 */
using EvmeDex.Platform.Parser;
using System;

namespace EvmeDex.Platform.Views.Developer
{
    public sealed class FindReplaceRefsPayload
    {
        public string TemplateFilePath { get; set; }
        public FindReplaceNameList FindReplaceNameList { get; set; }
        public FindReplaceTmplList FindReplaceTmplList { get; set; }
        public string ParentComponentName { get; set; }
        public bool ConvertMultipleChoice { get; set; }
        public bool CreateTextVar { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Stays IntPtr.Zero unless assigned.
        /// </summary>
        public IntPtr WindowHandle { get; set; }
    }
}
