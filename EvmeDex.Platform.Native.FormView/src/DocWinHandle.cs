/*
 * Opaque four-byte native struct; its static FreeNative hands the pointer to
 * Module1.FreeDocWinHandle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=4)]
internal struct DocWinHandle
{
    [SpecialName]
    public static unsafe void FreeNative(DocWinHandle* native)
    {
        Module1.FreeDocWinHandle(native);
    }
}
