/*
 * Specializes the copy-template dialog by supplying the template types it may offer, each mapped
 * to a localized display name.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using H=EvmeDex.Platform.Utility;
using System.Collections.Generic;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public class WorkspaceCopyTemplateViewModel : CopyTemplateBaseViewModel
    {
        /// <summary>
        /// This field must be declared before s_allowedFileTypes because static field initializers
        /// run in declaration order, and the dictionary's initializer reads it.
        /// </summary>
        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("EvmeDex.Platform.Views.Developer", "NewTemplateViewResources");


        public WorkspaceCopyTemplateViewModel(Prism.Services.Dialogs.IDialogService dialogService) : base(dialogService)
        {
        }

        public override Dictionary<H.FileType, string> AllowedTemplateTypes => s_allowedFileTypes;

        /// <summary>
        /// Built once per type, from H.Util.UseHptForms as read at initialization. When the flag is
        /// false, three types are offered; when it is true, AutomatorPdfTemplate is added as a
        /// fourth.
        /// </summary>
        private static Dictionary<H.FileType, string> s_allowedFileTypes = 
            !H.Util.UseHptForms ? 
            new Dictionary<H.FileType, string>()
            {
                                                    {H.FileType.MSWordTemplateX, s_resourceAccessor.GetLocalizedString("WordTemplate")},
                                                    {H.FileType.PlainTextTemplate, s_resourceAccessor.GetLocalizedString("PlainTextTemplate")},
                                                    {H.FileType.IntakeTemplate, s_resourceAccessor.GetLocalizedString("AnswerIntake")},
            } :
            new Dictionary<H.FileType, string>()
            {
                                                    {H.FileType.MSWordTemplateX, s_resourceAccessor.GetLocalizedString("WordTemplate")},
                                                    {H.FileType.PlainTextTemplate, s_resourceAccessor.GetLocalizedString("PlainTextTemplate")},
                                                    {H.FileType.IntakeTemplate, s_resourceAccessor.GetLocalizedString("AnswerIntake")},
                                                    {H.FileType.AutomatorPdfTemplate, s_resourceAccessor.GetLocalizedString("FormTemplate")}
            };
    }
}
