/*
 * Opaque four-byte native struct; its static DisposeNative hands the pointer to
 * Module1.FreeEditDocHandle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct EditDocHandle
{
    [SpecialName]
    public static unsafe void DisposeNative(EditDocHandle* native)
    {
        Module1.FreeEditDocHandle(native);
    }
}
