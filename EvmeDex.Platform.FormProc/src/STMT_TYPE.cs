using System;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// STMT_ALL is 255, covering all eight flags.
    /// </summary>
    [Flags]
    public enum STMT_TYPE
    {
        STMT_NONE = 0,
        STMT_MERGE = 1,
        STMT_IF = 2,
        STMT_ELSE = 4,
        STMT_RPT = 8,
        STMT_WHILE = 16, // 0x00000010
        STMT_TEXT_MODIFIABLE = 32, // 0x00000020
        STMT_TEXT_MODIFIED = 64, // 0x00000040
        STMT_CLAUSE = 128, // 0x00000080
        STMT_ALL = 255, // 0x000000FF
        STMT_INDEX = 256, // index span: its fields merge (EvmeDex.Core.Assembler)
        STMT_MARKUP = 512, // form markup span (EvmeDex.Core.Assembler)
    }
}
