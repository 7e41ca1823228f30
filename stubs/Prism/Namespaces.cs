// Stand-in for Prism.Core's Prism.Logging namespace: the code only names it in a using directive, so it holds just a marker.
namespace Prism.Logging
{
	static class NamespaceMarker
	{
	}
}
