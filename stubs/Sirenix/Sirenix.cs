// Stand-in for the Odin Inspector package (Sirenix): the inspector attribute the game uses; the other namespaces it
// imports hold only a marker, since a namespace without a type does not reach another assembly. Not the real package.
using System;

namespace Sirenix.OdinInspector
{
	// Shown read-only in the inspector; nothing here.
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class ReadOnlyAttribute : Attribute
	{
	}
}

namespace Sirenix.Serialization
{
	internal static class NamespaceMarker
	{
	}
}

namespace Sirenix.Utilities
{
	internal static class NamespaceMarker
	{
	}
}
