/*
 * Groups commands into categories, with Unassigned as zero, the value an uninitialized field
 * holds.
 */
namespace EvmeDex.Platform.Utility
{
    public enum CommandCategory
    {
        Unassigned = 0,
        General = 1,
        AssemblyAnswerSources = 2,
        InterviewOptions = 3,
        SavingAnswers = 4,
        AssembledDocumentOptions = 5
    }
}
