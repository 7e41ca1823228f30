/*
 * Names the six JSON value kinds; Bool covers both true and false.
 */
using System;


namespace EvmeDex.Platform.Utility
{
    public enum JsonValType
    {
        String,
        Number,
        Object,
        Array,
        Bool,
        Null
    }
}
