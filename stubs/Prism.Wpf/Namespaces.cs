// Stand-in for Prism.Wpf's Prism.Regions and Prism.Interactivity.InteractionRequest namespaces: the code only names them in
// using directives (and doc comments), so each holds just a marker that makes the namespace exist.
namespace Prism.Regions
{
	static class NamespaceMarker
	{
	}
}

namespace Prism.Interactivity.InteractionRequest
{
	static class NamespaceMarker
	{
	}
}
