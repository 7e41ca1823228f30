using System;

namespace EvmeDex.Core.HubClient.Models
{
    /// <summary>
    /// Upload payload. UploadPackageAsync serialises the whole object as JSON.
    /// UploadPackageToAdvanceAsync sends only MainTemplateId, Comment, VariableManifest and
    /// PackageContent.
    /// </summary>
    public class TempFileUploadModel
    {
        /// <summary>
        /// The Id of the upload session
        /// </summary>
        public Guid UploadSessionId { get; set; }

        /// <summary>
        /// This is the Id of the main template in the package... sent from Advance
        /// </summary>
        public Guid MainTemplateId { get; set; }

        /// <summary>
        /// Gets or sets the EvmeDex version.
        /// </summary>
        /// <value>
        /// The evmedex version.
        /// </value>
        public string EvmeDexVersion {get; set;}
        
        public string Title { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Must not be null for UploadPackageToAdvanceAsync, because UTF-8 encoding of null throws
        /// ArgumentNullException.
        /// </summary>
        public string VariableManifest { get; set; }

        public byte[] PackageContent { get; set; }
    }
}
