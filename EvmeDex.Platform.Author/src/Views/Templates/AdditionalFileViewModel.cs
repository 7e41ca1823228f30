/*
 * Carries one settable file name and has no other state or behavior.
 */
namespace EvmeDex.Platform.Author.Views.Templates
{
    public class AdditionalFileViewModel
    {
        public string FileName { get; set; }
    }
}
