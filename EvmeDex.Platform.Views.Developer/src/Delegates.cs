/*
 * Declares three delegate signatures: a handler taking a sender and an AddComponentEventArg, a
 * callback given a template file path, and a parameterless function returning a string.
 */
using EvmeDex.Platform.Views.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer
{
    public delegate void CreateComponentHandler(object sender, AddComponentEventArg e);

    public delegate void ExternalTemplateChangedHandler(string templateFilePath);

    public delegate string GetExpression();
}
