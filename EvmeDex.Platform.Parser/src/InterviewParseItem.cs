/*
 * Parses a component file whose entry point is a computed-variable component, named INTERVIEW by
 * default. Initialize first runs the base initialization, then lets a non-empty CustomInterview
 * template property replace that name when UseInterviewComputation is set.
 */
using EvmeDex.Platform.Components;
using System.IO;

namespace EvmeDex.Platform.Parser
{
    public class InterviewParseItem : CompParseItem
    {
        public InterviewParseItem(string cmpFilePath, TemplateContextFactory templateContextFactory, uint itemFlags = 3u) : base(cmpFilePath, templateContextFactory, "INTERVIEW", itemFlags: itemFlags)
        {
        }

        public InterviewParseItem(string cmpFilePath, ITemplateContext templateContext, uint itemFlags = 3u) : base(cmpFilePath, templateContext, "INTERVIEW", itemFlags: itemFlags)
        {
        }
        public InterviewParseItem(string cmpFilePath, PartiallyTranslatedTemplate partiallyTranslatedTemplate, uint itemFlags = 3u)
            : base(cmpFilePath, partiallyTranslatedTemplate, "INTERVIEW", itemFlags: itemFlags)
        {
        }

        public override bool Initialize()
        {
            if (!base.Initialize())
                return false;

            // check for the interview property
            if (TemplateProperties.UseInterviewComputation)
            {
                string value = TemplateProperties.CustomInterview;
                if (!string.IsNullOrEmpty(value))
                {
                    _compName = value;
                }
            }

            // is there an INTERVIEW computation?
            if (GetComponent(_compName, CompMask.M_COMPUTED_VAR) != null)
            {
                return true;
            }

            // Only when flag bit 0x200 is set can a missing computation fall back to one named
            // STARTUP; _compName then switches to it so later lookups use that name.
            if ((GetParseItemFlags() & 0x200u) != 0u)     // PIF_ALLOW_STARTUP_AS_INTERVIEW
            {
                // obsolete - fall back to a STARTUP computation 
                if (GetComponent("STARTUP", CompMask.M_COMPUTED_VAR) != null)
                {
                    _compName = "STARTUP";
                    return true;
                }
            }

            // no computation?
            SetError(string.Format(EvmeDex.Platform.Parser.Properties.Resources.NO_INTERVIEW_COMPUTATION, Path.GetFileName(EffectiveCmpFilePath)));

            // Reaching this point means no allowed computed variable was found, and the error
            // message names the file taken from EffectiveCmpFilePath.
            return false;
        }

        public override ParseItemType ParseItemType => ParseItemType.InterviewItem;
    }
}
