/*
 * Static feature queries for PDF support. Each method calls one matching native HF_ function with
 * no arguments and turns its int result into a bool. No state is kept, so the methods can be
 * called in any order and as often as needed.
 */
namespace EvmeDex.Platform.Native.FormView
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    public static class HotFormsWrap
    {
        /// <summary>
        /// The bool is marshaled as a single byte wherever this method is called across the native
        /// boundary; the same holds for every method in this class.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool HasBasicPDFSupport()
        {
            bool flag2;
            int num = Module1.HF_HasBasicPDFSupport();
            // Any nonzero result, for example 2 or -1, is folded to 1 before the comparison, so
            // only a native zero gives false.
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool BasicPDFSupportExists()
        {
            bool flag2;
            // Same nonzero-is-true test as HasBasicPDFSupport, applied to a separate native
            // function.
            int num = Module1.HF_BasicPDFSupportExists();
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool HasPDFSecuritySupport()
        {
            bool flag2;
            int num = Module1.HF_HasPDFSecuritySupport();
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool HasPDFPageRotationSupport()
        {
            bool flag2;
            int num = Module1.HF_HasPDFPageRotationSupport();
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            return flag2;
        }
    }
}
