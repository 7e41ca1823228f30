using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects {
    /// <summary>
    /// Class representing progress of a package creation job.
    /// </summary>
    [DataContract]
    public class PackageCreationProgress {

        /// <summary>
        /// Gets the path to the workspace folder.
        /// </summary>
        [DataMember]
        public string WorkspaceFolderPath { get; set; }

        /// <summary>
        /// Gets the package creation job ID.
        /// </summary>
        [DataMember]
        public string JobId { get; set; }

        /// <summary>
        /// Gets the type of the progress.
        /// </summary>
        [DataMember]
        public PackageCreationProgressType ProgressType { get; set; }

        /// <summary>
        /// Gets the output message of the progress.
        /// </summary>        
        [DataMember]
        public string Message { get; set; } = String.Empty;

        /// <summary>
        /// Gets the file name of the template being processed.
        /// </summary>
        [DataMember]
        public string TemplateFileName { get; set; }

        /// <summary>
        /// Gets the detail messages of the progress.
        /// </summary>
        [DataMember]
        public List<string> MessageDetails { get; set; }
    }
}
