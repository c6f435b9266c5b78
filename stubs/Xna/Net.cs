// Stand-in for XNA 4 (Microsoft.Xna.Framework.Net): see README.md
namespace Microsoft.Xna.Framework.Net
{
	// src/ only names this namespace in using lines; a namespace needs one type to exist for them.
	internal static class NetNamespace
	{
	}
}
