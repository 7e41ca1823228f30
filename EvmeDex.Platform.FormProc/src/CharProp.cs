/*
 * Character formatting properties as distinct bit flags; BeginCharProp and EndCharProp match one
 * flag at a time and ignore combinations.
 */
using System;

namespace EvmeDex.Platform.FormProc
{
    [Flags]
    public enum CharProp
    {
        CP_CAPS = 1,
        CP_BOLD = 2,
        CP_HIDDEN = 4,
        CP_ITALICS = 8,
        CP_SMALL_CAPS = 16, // 0x00000010
        CP_UNDERLINE = 32, // 0x00000020
        CP_STRIKE = 64, // 0x00000040
        CP_LCAPS = 128, // 0x00000080
        CP_TCAPS = 256, // 0x00000100
    }
}
