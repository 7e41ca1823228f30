/*
 * Flags for which file insertions are permitted; ALL combines the first four values but excludes
 * IMAGE_VAR.
 */
using System;

namespace EvmeDex.Platform.FormProc
{
    [Flags]
    public enum INSERT_FILE_ALLOWED
    {
        NONE = 0,
        KEEP_HEADER = 1,
        KEEP_FOOTER = 2,
        IMAGE_FILE = 4,
        TEMPLATE = 8,
        ALL = IMAGE_FILE | TEMPLATE | KEEP_FOOTER | KEEP_HEADER, // 0x0000000F
        IMAGE_VAR = 16, // 0x00000010
    }
}
