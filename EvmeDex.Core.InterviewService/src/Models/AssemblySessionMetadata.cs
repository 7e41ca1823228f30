/*
 * Holds a session's identifier, state, product version, target interview version and endpoint URLs
 * as settable properties with no logic of their own; the alias binds TargetInterviewVersion to the
 * Platform.Components type rather than one in this namespace.
 */
using TargetInterviewVersion = EvmeDex.Platform.Components.TargetInterviewVersion;

namespace EvmeDex.Core.InterviewService.Models
{
    /// <summary>
    /// Identifiers and endpoint URLs a client needs to run an assembly session.
    /// </summary>
    public class AssemblySessionMetadata
    {
        public string SessionID { get; set; }
        /// <summary>
        /// State is a plain string, so nothing here limits which values it can take.
        /// </summary>
        public string State { get; set; }
        public ProductVersion ProductVersion { get; set; }
        public string RuntimeUrl { get; set; }
        public string RuntimeImagesUrl { get; set; }
        public string DefinitionUrl { get; set; }
        public string TemplateImagesUrl { get; set; }
        public string AnswerImagesUrl { get; set; }
        public string PreviewUrl { get; set; }
        public string FinishInterviewUrl { get; set; }
        public string ImageUploadUrl { get; set; }
        public TargetInterviewVersion TargetInterviewVersion { get; set; }
    }
}
