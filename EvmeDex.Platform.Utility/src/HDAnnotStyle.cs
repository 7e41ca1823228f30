/*
 * Two annotation styles; AnnotStyleCnt, equal to 2, counts the real members.
 */
namespace EvmeDex.Platform.Utility
{
    public enum HDAnnotStyle
    {
        NumbersStyle,
        LettersStyle,
        AnnotStyleCnt
    }
}
