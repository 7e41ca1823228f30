/*
 * Internal interface with two requests, each given a file name.
 */
namespace EvmeDex.Platform.Views
{
  internal interface ITutorialView
  {
    void RequestTutorialInstallation(string tutorialFileName);
    void RequestTutorialDocumentInstallation(string documentFileName);
  }
}
