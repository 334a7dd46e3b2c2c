// Stand-in for the Unity engine (UnityEngine.Android): src imports the namespace but uses nothing from it. Not the real engine.
namespace UnityEngine.Android
{
	// A namespace exists in C# only if a type is declared in it.
	internal static class NamespaceMarker
	{
	}
}
