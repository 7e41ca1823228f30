/*
 * Bit flags controlling a file insertion; KEEP_HEADER and KEEP_FOOTER share values with
 * INSERT_FILE_ALLOWED, but IMAGE_VAR here is 8, not 16.
 */
using System;

namespace EvmeDex.Platform.FormProc
{
    [Flags]
    public enum INSERT_FILE_OPTIONS
    {
        KEEP_NONE = 0,
        KEEP_HEADER = 1,
        KEEP_FOOTER = 2,
        IMAGE_FILE = 4,
        IMAGE_VAR = 8,
        startNewPage = 16,
        startNewSection = 32,
        insertIntoPicture = 64,
        clearFormatting = 128,
        PAGE_FORMAT_LOCAL = 256,
        ENFORCE_INCLUDE_EXCLUDE = 512,
        DEFAULT_INCLUDE = 1024,
        INSERT_WITH_IF = 2048,
    }
}
