/*
 * Lets Automator PDF templates be opened for editing by quoting the template path, wrapping it in
 * an Automator command-switch parser and handing it to the injected open-file service. The base
 * class receives the content repository, while this class keeps only the open-file service.
 * Finding and replacing references in a form template is not supported here and throws
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.Automator
{
    internal sealed class AutomatorEditTemplateService : EditTemplateService
    {
        internal AutomatorEditTemplateService(IContentRepository contentRepository, IOpenFileService openFileService)
            : base(contentRepository)
        {
            // A null service is rejected here, so EditFormTemplateAsync can call it without a
            // check.
            OpenFileService = openFileService ?? throw new ArgumentNullException(nameof(openFileService));
        }

        /// <summary>
        /// The App: a form template opens in its window as on Author's request.
        /// </summary>
        private IOpenFileService OpenFileService { get; }
        /// <summary>
        /// Returns the same shared static array on every call, listing only the Automator PDF
        /// template type.
        /// </summary>
        public override IEnumerable<FileType> InProcessEditableTemplateTypes { get { return s_editableTemplateTypes; } }
        protected override Task EditFormTemplateAsync(string templateFilePath)
        {
            // Quoting keeps a path that contains spaces together as one argument when the parser
            // splits the command line.
            var commandLine = new CommandSwitchParser(CommandSwitchParserType.AutomatorSwitchParser, Util.InQuotes(templateFilePath));
            return OpenFileService.OpenFileAsync(commandLine, true);
        }
        protected override Task<FindReplaceRefsResult> FindReplaceRefsInFormTemplateAsync(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle)
        {
            throw new NotImplementedException("Need to implement finding and replacing references in a form template in Automator.");
        }
        private static readonly FileType[] s_editableTemplateTypes = new FileType[] { FileType.AutomatorPdfTemplate };
    }
}
