/*
 * Opaque four-byte native struct; its static CloseNative passes the given pointer to
 * Module1.FreeHotFormsAppHandle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct HotFormsAppHandle
{
    [SpecialName]
    public static unsafe void CloseNative(HotFormsAppHandle* native)
    {
        Module1.FreeHotFormsAppHandle(native);
    }
}
