/*
 * Holds a template's file name as a settable property, without validation.
 */
namespace EvmeDex.Platform.Views.Common
{
    public class TemplateIdentifier
    {
    	public string FileName { get; set; }
    }
}
