/*
 * Turns a room's wall tile into a door. A fresh tile of the dungeon's type at index 5 takes
 * checkTile's ID and location, matching actors on the old tile are removed, and a door actor is
 * spawned onto the new tile.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmDungeonLevel_Original : dmDungeonLevel
    {
        public override dmDoor AddDoorToRoom( WorldTile checkTile, dmDungeonRoom room, dmGame theGame )
        {
            WorldTile newTile = theGame.CreateTileFromArchetype( dunData.terrainTileTypes[5] );
            newTile.iTerrain = TerrainType.TT_DOOR;
            newTile.iTileID = checkTile.iTileID;
            newTile.Location = checkTile.Location;

            foreach( dmActor actor in checkTile.ContainedObjects() )
            {
                if( actor.ArchetypeName == dunData.terrainTileTypes[27] )
                {
                    actor.RemoveMeFromGame( theGame );
                }
            }

            dmActor newDoor = theGame.SpawnActorFromArchetype( dunData.doorType );

            AddObjectToTile( newDoor, newTile );

            // Storing under the same ID replaces checkTile in the map.
            worldTileData[newTile.iTileID] = newTile;
            if( room != null )
            {
                room.doorsInRoom.Add( newTile.iTileID );
            }

            return (dmDoor)newDoor;
        }
    }
}
