using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Four-byte native handle holder; releasing it frees the assembly handle.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct NativeSlotOne
{
    [SpecialName]
    public static unsafe void ReleaseNative(NativeSlotOne* native)
    {
        Module1.FreeAssemblyHandle(native);
    }
}
