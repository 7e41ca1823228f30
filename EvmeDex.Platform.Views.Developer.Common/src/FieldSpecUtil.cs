/*
 * Extension that counts set bits in a long by shifting right until it is zero; 0b1011 gives 3.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
    public static class FieldSpecUtil
    {
        public static int GetFlagCount(this long flags)
        {
            var count = 0;
            for (; flags != 0; flags >>= 1)
            {
                if ((flags & 1) == 1)
                    count++;
            }
            return count;
        }
    }
}
