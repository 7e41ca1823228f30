/*
 * Loads a native UI helper assembly by reflection and calls static methods of one type inside it.
 * Load, CreateHotFormsApp and ShowOptionsDialog each get that type through GetNativeUIHelperType,
 * which gets the assembly through GetNativeUIHelperAssembly. Both lookups keep a success in a
 * static field, so later calls skip the loading. A failure leaves its field null, so the next call
 * tries again.
 */
namespace EvmeDex.Platform.Utility;

using System;
using System.IO;
using System.Reflection;

public static class UIHelper
{
    public static bool Load(out string errMsg)
    {
        // True only when both the assembly and the type were found; errMsg carries the reason
        // otherwise.
        return GetNativeUIHelperType(out errMsg) != null;
    }

    public static IHotFormsApp CreateHotFormsApp()
    {
        var errMsg = string.Empty;

        // The error text is dropped here; the caller only sees null.
        var nativeUIHelperType = GetNativeUIHelperType(out errMsg);

        if (nativeUIHelperType == null)
        {
            return null;
        }

        var createHotFormsAppMethod = nativeUIHelperType.GetMethod("CreateHotFormsApp");
        object[] args = { };

        // The static method is invoked with a null target, and `as` yields null if the result is
        // not an IHotFormsApp.
        return createHotFormsAppMethod.Invoke(null, args) as IHotFormsApp;
    }

    public static bool ShowOptionsDialog(nint hwndOwner)
    {
        var errMsg = string.Empty;

        var nativeUIHelperType = GetNativeUIHelperType(out errMsg);

        if (nativeUIHelperType == null)
        {
            return false;
        }

        var showOptionsDialogMethod = nativeUIHelperType.GetMethod("ShowToolsOptionsDialog");
        object[] args = { hwndOwner };

        // The owner handle is the single argument, and the returned object is unboxed to bool.
        return (bool)showOptionsDialogMethod.Invoke(null, args);
    }

    private static Assembly s_nativeUIHelperAssembly;

    private static Assembly GetNativeUIHelperAssembly(out string errMsg)
    {
        errMsg = string.Empty;

        if (s_nativeUIHelperAssembly != null)
        {
            return s_nativeUIHelperAssembly;
        }

        // Checked before loading, so a 64-bit process gets this message on every call and nothing
        // is cached.
        if (Environment.Is64BitProcess)
        {
            errMsg = "Unmanaged UIHelper assembly is not supported in 64bit processes.";
            return null;
        }

        var nativeUIHelperPath = Path.Combine(Path.GetDirectoryName(Util.GetExecutingAssemblyFilePath()), "EvmeDex.Platform.Native.UIHelper.dll");

        try
        {
            var assembly = Assembly.LoadFrom(nativeUIHelperPath);
            s_nativeUIHelperAssembly = assembly;
            return assembly;
        }
        catch (Exception ex)
        {
            // Any load exception is turned into the message, and the cache stays empty.
            errMsg = ex.Message;
            return null;
        }
    }

    private static Type s_nativeUIHelperType;

    private static Type GetNativeUIHelperType(out string errMsg)
    {
        errMsg = string.Empty;

        if (s_nativeUIHelperType != null)
        {
            return s_nativeUIHelperType;
        }

        var assembly = GetNativeUIHelperAssembly(out errMsg);

        if (assembly == null)
        {
            return null;
        }

        // This overload returns null rather than throwing when the type is absent.
        var type = assembly.GetType("EvmeDex.Platform.Native.UIHelper.UIHelperWrap");

        if (type == null)
        {
            errMsg = "Type UIHelperWrap not found in native UIHelper assembly";
            return null;
        }

        s_nativeUIHelperType = type;

        return type;
    }
}
