using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Four-byte native handle holder; freeing it releases the document window handle.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=4)]
internal struct NativeSlotFour
{
    [SpecialName]
    public static unsafe void FreeNative(NativeSlotFour* native)
    {
        Module1.FreeDocWinHandle(native);
    }
}
