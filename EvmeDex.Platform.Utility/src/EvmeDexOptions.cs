/*
 * Exposes eight boolean user options as static properties, each read through Util.GetHDRegBool and
 * written through Util.WriteHDRegBool under the section "Assembly". A getter passes true as the
 * last argument of every read. A setter hands the value straight to Util. The class keeps no copy
 * of its own, so every get goes back to Util and no caching or call order is involved here.
 */
using System.Collections.Generic;
using Tbl = Microsoft.Win32;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Utility
{
    public static class EvmeDexOptions
    {
        /// <summary>
        /// These strings are the value names passed to Util. Renaming one makes its property read
        /// and write a different entry, and any setting stored under the old name is no longer
        /// read.
        /// </summary>
        public const string PromptAnswerFileName = "Prompt for Answer File";
        public const string ShowUnansweredWarningName = "Unanswered Warning";
        public const string PromptToSaveDocumentName = "Prompt to Save Document";
        public const string TreatSendAsSaveName = "Prompt for Send Documents";
        public const string QueueDisplayAssembliesName = "Completed Assemblies";
        public const string MultipleAssemblyWarningName = "Prompt for Queue";
        public const string WordprocessorPrintWarningName = "Prompt for Print Documents";
        public const string ExplainParagraphMarkName = "Explain paragraph mark added by the Document Text Editor when Show Codes is clicked";


        /// <summary>
        /// All eight properties follow the same pattern: section "Assembly", the matching name
        /// constant, and true passed on read. A new option that follows it is stored beside the
        /// others.
        /// </summary>
        public static bool PromptAnswerFile
        {
            get { return Util.GetHDRegBool("Assembly",PromptAnswerFileName,true); }
            set { Util.WriteHDRegBool("Assembly",PromptAnswerFileName,value); }
        }

        public static bool ShowUnansweredWarning
        {
            get { return Util.GetHDRegBool("Assembly",ShowUnansweredWarningName,true); }
            set { Util.WriteHDRegBool("Assembly",ShowUnansweredWarningName,value); }
        }

        public static bool PromptToSaveDocument
        {
            get { return Util.GetHDRegBool("Assembly",PromptToSaveDocumentName,true); }
            set { Util.WriteHDRegBool("Assembly",PromptToSaveDocumentName,value); }
        }

        public static bool TreatSendAsSave
        {
            get { return Util.GetHDRegBool("Assembly",TreatSendAsSaveName,true); }
            set { Util.WriteHDRegBool("Assembly",TreatSendAsSaveName,value); }
        }

        public static bool QueueDisplayAssemblies
        {
            get { return Util.GetHDRegBool("Assembly",QueueDisplayAssembliesName,true); }
            set { Util.WriteHDRegBool("Assembly", QueueDisplayAssembliesName, value); }
        }

        public static bool MultipleAssemblyWarning
        {
            get { return Util.GetHDRegBool("Assembly",MultipleAssemblyWarningName,true); }
            set { Util.WriteHDRegBool("Assembly",MultipleAssemblyWarningName,value); }
        }

        public static bool WordprocessorPrintWarning
        {
            get { return Util.GetHDRegBool("Assembly",WordprocessorPrintWarningName,true); }
            set { Util.WriteHDRegBool("Assembly",WordprocessorPrintWarningName,value); }
        }

        public static bool ExplainParagraphMark
        {
            get { return Util.GetHDRegBool("Assembly", ExplainParagraphMarkName,true); }
            set { Util.WriteHDRegBool("Assembly", ExplainParagraphMarkName, value); }
        }
    }
}
