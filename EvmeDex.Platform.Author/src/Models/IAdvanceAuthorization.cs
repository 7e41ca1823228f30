/*
 * Exposes the most recent token and a way to prompt for authorization.
 */
namespace EvmeDex.Platform.Author.Models
{
    public interface IAdvanceAuthorization
    {
        string LastToken { get; }
        void ShowAuthorizationDialog();
    }
}
