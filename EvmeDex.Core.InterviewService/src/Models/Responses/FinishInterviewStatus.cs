/*
 * Three possible outcomes reported when an interview finishes.
 */
namespace EvmeDex.Core.InterviewService.Models.Responses
{
    public enum FinishInterviewStatus
    {
        /// <summary>
        /// Value zero, so an unset status reads as this.
        /// </summary>
        SessionCompleted,
        AdditionalInterview,
        CurrentInterviewComplete
    }
}
