/*
 * Nine format kinds with implicit values 0 to 8, so FST_RTF is the default value.
 */
namespace EvmeDex.Platform.Utility {

    public enum FORMPROC_SPECIFIC_TYPE {
        FST_RTF,
        FST_HFT,
        FST_WP5,
        FST_WP6,
        FST_DOT,
        FST_EXT,
        FST_TXT,
        FST_WML,
        FST_DOCX,
    };
}
