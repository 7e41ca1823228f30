// Stand-in for the Microsoft.Xaml.Behaviors.Core and .Layout namespaces: the code only names them in using directives,
// so each holds just a marker that makes the namespace exist.
namespace Microsoft.Xaml.Behaviors.Core
{
	static class NamespaceMarker
	{
	}
}

namespace Microsoft.Xaml.Behaviors.Layout
{
	static class NamespaceMarker
	{
	}
}
