/*
 * Carries a parameter or local variable name into RenameLocalVM and, after OK, the trimmed new
 * name back out, with name sets to reject; either set may be null to skip its check.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class RenameLocalRequestContext : RequestContextBase
    {
        public RenameLocalRequestContext(string title)
        {
            Title = title;
        }

        public override string Title { get; }

        public string LocalName { get; set; }
        public bool IsParam { get; set; } // false if a LocalVariable
        public ISet<string> ExcludedParamNames { get; set; }
        public ISet<string> ExcludedLocalNames { get; set; }
    }
}
