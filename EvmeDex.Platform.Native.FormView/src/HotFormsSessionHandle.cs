/*
 * Opaque four-byte native struct; its static DestroyNative passes the given pointer to
 * Module1.FreeHotFormsSessionHandle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=4)]
internal struct HotFormsSessionHandle
{
    [SpecialName]
    public static unsafe void DestroyNative(HotFormsSessionHandle* native)
    {
        Module1.FreeHotFormsSessionHandle(native);
    }
}
