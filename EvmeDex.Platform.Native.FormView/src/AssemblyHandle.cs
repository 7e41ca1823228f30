/*
 * Opaque four-byte native struct; its static ReleaseNative hands the pointer to
 * Module1.FreeAssemblyHandle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct AssemblyHandle
{
    [SpecialName]
    public static unsafe void ReleaseNative(AssemblyHandle* native)
    {
        Module1.FreeAssemblyHandle(native);
    }
}
