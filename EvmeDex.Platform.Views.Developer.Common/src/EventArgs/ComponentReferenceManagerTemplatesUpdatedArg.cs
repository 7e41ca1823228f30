/*
 * Event data carrying the updated templates' database update info, fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class ComponentReferenceManagerTemplatesUpdatedArg : System.EventArgs
    {
        public ComponentReferenceManagerTemplatesUpdatedArg(IEnumerable<DatabaseUpdateInfo> updatedTemplates)
            : base()
        {
            // A null collection throws here, so handlers may enumerate UpdatedTemplates without a
            // null check.
            if (updatedTemplates == null)
                throw new ArgumentNullException("updatedTemplates");

            UpdatedTemplates = updatedTemplates;
        }

        public IEnumerable<DatabaseUpdateInfo> UpdatedTemplates { get; }
    }
}
