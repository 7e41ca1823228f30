/*
 * Immutable event data that ties a template file path to its translation metadata.
 */
using System;
using System.Collections.Generic;

using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class TranslationMetadataEventArgs : System.EventArgs
    {
        public TranslationMetadataEventArgs(string templateFilePath,
            IEnumerable<TranslationMetadata> translationMetadata)
        {
            if (templateFilePath == null)
                throw new ArgumentNullException(nameof(templateFilePath));

            // After the null check above, only the empty string reaches this line. A
            // whitespace-only path still passes.
            if (string.IsNullOrEmpty(templateFilePath))
                throw new ArgumentException("Cannot be an empty string.", nameof(templateFilePath));

            // The metadata may be empty but not null, so handlers can always enumerate it.
            if (translationMetadata == null)
                throw new ArgumentNullException(nameof(translationMetadata));

            TemplateFilePath = templateFilePath;
            TranslationMetadata = translationMetadata;
        }

        public string TemplateFilePath { get; }

        public IEnumerable<TranslationMetadata> TranslationMetadata { get; }
    }
}
