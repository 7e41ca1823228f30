/*
 * Three date redisplay choices numbered 0 to 2 by position, so REDISPLAY_DATE_ALWAYS is the
 * default.
 */
namespace EvmeDex.Platform.Utility
{
    public enum DATE_REDISPLAY_OPT
    {
        REDISPLAY_DATE_ALWAYS,
        REDISPLAY_DATE_ROLLOVER,
        REDISPLAY_DATE_NEVER
    }
}
