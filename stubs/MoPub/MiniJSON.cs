// Stand-in for the MoPub SDK (MoPubInternal.ThirdParty.MiniJSON): src imports the namespace but uses nothing from it. Not the real SDK.
namespace MoPubInternal.ThirdParty.MiniJSON
{
	// A namespace exists in C# only if a type is declared in it.
	internal static class NamespaceMarker
	{
	}
}
