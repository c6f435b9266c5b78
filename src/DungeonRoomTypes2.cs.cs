/*
 * Declares dmRoom_SummoningChamber, a class with no members and no base type, so it carries
 * neither state nor behavior.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using dmActorStateID = DungeonMans.EActorState;
using dmTerrainType = DungeonMans.TerrainType;

namespace DungeonMans
{
    class dmRoom_SummoningChamber
    {
    }
}
