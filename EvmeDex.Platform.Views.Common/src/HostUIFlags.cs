/*
 * Bit flags for host UI settings. Each member is a distinct power of two, so settings combine with
 * bitwise OR and are tested by masking; for example, DIALOG | SCROLL_NO is 1 + 8 = 9. The value
 * 32768 is not assigned, so the sequence skips from ENABLE_FORMS_AUTOCOMPLETE to
 * ENABLE_INPLACE_NAVIGATION.
 */
namespace EvmeDex.Platform.Views.Common
{
    using System;
    [Flags]
    public enum HostUIFlags
    {
        DIALOG = 1,
        DISABLE_HELP_MENU = 2,
        NO3DBORDER = 4,
        SCROLL_NO = 8,
        DISABLE_SCRIPT_INACTIVE = 16,
        OPENNEWWIN = 32,
        DISABLE_OFFSCREEN = 64,
        FLAT_SCROLLBAR = 128,
        DIV_BLOCKDEFAULT = 256,
        ACTIVATE_CLIENTHIT_ONLY = 512,
        OVERRIDEBEHAVIORFACTORY = 1024,
        CODEPAGELINKEDFONTS = 2048,
        URL_ENCODING_DISABLE_UTF8 = 4096,
        URL_ENCODING_ENABLE_UTF8 = 8192,
        ENABLE_FORMS_AUTOCOMPLETE = 16384,
        ENABLE_INPLACE_NAVIGATION = 65536,
        IME_ENABLE_RECONVERSION = 131072,
        THEME = 262144,
        NOTHEME = 524288,
        NOPICS = 1048576,
        NO3DOUTERBORDER = 2097152,
        DISABLE_EDIT_NS_FIXUP = 4194304,
        LOCAL_MACHINE_ACCESS_CHECK = 8388608,
        DISABLE_UNTRUSTEDPROTOCOL = 16777216,
        HOST_NAVIGATES = 33554432,
        ENABLE_REDIRECT_NOTIFICATION = 67108864,
        USE_WINDOWLESS_SELECTCONTROL = 134217728,
        USE_WINDOWED_SELECTCONTROL = 268435456,
        ENABLE_ACTIVEX_INACTIVATE_MODE = 536870912,
        /// <summary>
        /// This is 2^30, the highest single bit that keeps an int enum positive.
        /// </summary>
        DPI_AWARE = 1073741824,
    }
}
