/*
 * A dungeon data type that adds nothing to what it inherits.
 */
using Microsoft.Xna.Framework;	//required for input
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	public class dmAcademyData : dmDungeonData
	{
	}
}
