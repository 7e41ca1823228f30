using System.Collections.Generic;

using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.Author.Services
{
    /// <summary>
    /// Provides a mechanism for controlling which tyype of templates can be edited in Developer
    /// in-process. By default, this is a Composer-related (interview, answer file, document)
    /// template types. This overriden variant allows for editing no in-process template types.
    /// </summary>
    internal sealed class AuthorEditTemplateService : EditTemplateService
    {
        internal AuthorEditTemplateService(IContentRepository contentRepository)
            : base(contentRepository)
        {
        }

        /// <summary>
        /// An empty array means no template type is editable in-process, which replaces the base
        /// set.
        /// </summary>
        public override IEnumerable<FileType> InProcessEditableTemplateTypes => s_editableTemplateTypes;
        /// <summary>
        /// One shared empty array is returned on every call, so callers must not expect a new array
        /// each time.
        /// </summary>
        private static readonly FileType[] s_editableTemplateTypes = new FileType[0];
    }
}
