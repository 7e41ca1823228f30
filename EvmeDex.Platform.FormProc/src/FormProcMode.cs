/*
 * Modes a form processor is opened in, passed to the factory's CreateTextFormProc and
 * CreateGraphicFormProc.
 */
namespace EvmeDex.Platform.FormProc
{
    public enum FormProcMode
    {
        TEMPLATE_READ_ONLY,
        TEMPLATE_READ_WRITE,
        BASED_ON_TEMPLATE_INTERVIEW,
        BASED_ON_TEMPLATE_INTERVIEW_TRANSLATION,
        BASED_ON_TEMPLATE_ASSEMBLY,
        BASED_ON_TEMPLATE_SPELLCHECK,
        Preview,
    }
}
