// Stand-in for the DOTween and DigitalRuby tween packages: the game imports their namespaces and uses nothing from them,
// so each holds only a marker (a namespace without a type does not reach another assembly). Not the real packages.
namespace DG.Tweening
{
	internal static class NamespaceMarker
	{
	}
}

namespace DigitalRuby.Tween
{
	internal static class NamespaceMarker
	{
	}
}
