// Stand-in for XNA 4 (Microsoft.Xna.Framework.PlayerIndex): see README.md
namespace Microsoft.Xna.Framework
{
	public enum PlayerIndex
	{
		One = 0
	}
}
