/*
 * Declares one read-only flag that a view can bind to show a warning.
 */
namespace EvmeDex.Platform.Views.Developer
{
    public interface IIfExpressionWarningVM
    {
        bool IsEmptyWarningVisible { get; }
    }
}
