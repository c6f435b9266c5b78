/*
 * Models one generated room: its corner box, center, size, the indices of its tiles and per-room
 * flags. Door placement picks a wall by where another point lies relative to roomCenter, then a
 * random spot on that wall starting one tile past NWCorner. The three free-space searches sample
 * random entries of tilesInRoom up to 10000 times and return an invalidated LocValue when nothing
 * passes. WriteToBinaryFile and ReadFromBinaryFile must keep the same field order, and reading
 * also stamps each tile with this room's depth and ID. Virtual hooks let special room types add
 * setup and behavior.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DungeonMans
{
    public class dmDungeonRoom : dmObject
    {
        /// <summary>
        /// Calls the virtual init, so a subclass override runs here, before the subclass's own
        /// constructor body.
        /// </summary>
        public dmDungeonRoom() : base()
        {
            init();
        }

        /// <summary>
        /// The lists start empty; ReadFromBinaryFile appends to tilesInRoom and the free-space
        /// searches sample it, so both depend on this having run.
        /// </summary>
        protected virtual void init()
        {
            this.tilesInRoom = new List<int>();
            this.doorsInRoom = new List<int>();
            this.connectedRooms = new List<int>();
            this.assignedActors = new List<dmActor>();
            bRoomHasBeenLit = false;
            bRoomHasAmbientLight = false;

            // -1 marks depth and ID as not yet set; ReadFromBinaryFile replaces iRoomID with the
            // roomID it is given.
            iRoomDepthFromEntrance = -1;		
            iRoomID = -1;

            bHasPurpose = false;
            strClassNameForSaving = "";	// for saving

        }

        /// <summary>
        /// The base room does nothing in this and the next two hooks; room types with extra setup,
        /// load fixes or hero-position triggers override them.
        /// </summary>
        public virtual void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {
        }

        public virtual void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
        }


        public virtual void CheckSpecialConditionsBasedOnHeroPosition(dmDungeonLevel owningLevel, dmHero hero)
        {
        }

        /// <summary>
        /// Record order: depth, ambient-light flag, NWCorner X and Y, SECorner X and Y, tile count,
        /// each tile index, then bForbidStairs. roomCenter, roomWidth, roomHeight, doors,
        /// connections and actors are not in the record.
        /// </summary>
        public virtual void WriteToBinaryFile(ref BinaryWriter w)
        {
            w.Write(iRoomDepthFromEntrance);
            w.Write(bRoomHasAmbientLight);
            w.Write(NWCorner.X);
            w.Write(NWCorner.Y);
            w.Write(SECorner.X);
            w.Write(SECorner.Y);
            w.Write(tilesInRoom.Count);
            for (int i = 0; i < tilesInRoom.Count; i++) { w.Write(tilesInRoom[i]); }

            w.Write(bForbidStairs);

        }
        /// <summary>
        /// Reads in exactly WriteToBinaryFile's order, since a mismatch shifts every later value.
        /// owningLevel.worldTileData must already hold the level's tiles, because each index read
        /// is used to index it.
        /// </summary>
        public virtual void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
        {
            iRoomID = roomID;


            iRoomDepthFromEntrance = r.ReadInt32();
            bRoomHasAmbientLight = r.ReadBoolean();
            NWCorner.X = r.ReadInt32();
            NWCorner.Y = r.ReadInt32();
            SECorner.X = r.ReadInt32();
            SECorner.Y = r.ReadInt32();

            // Appends to tilesInRoom without clearing it, so it expects the empty list from init.
            int tilesInRoomCount = r.ReadInt32();
            for (int i = 0; i < tilesInRoomCount; i++)
            {
                int index = r.ReadInt32();
                tilesInRoom.Add(index);
                // Links each tile back to this room by its depth and ID.
                owningLevel.worldTileData[index].iDepthFromCenter = iRoomDepthFromEntrance;
                owningLevel.worldTileData[index].iOwningRoom = iRoomID;
            }

            // Saves below world version 4 lack this value, leaving bForbidStairs unchanged; the
            // base init does not set it, so it stays false for a new room.
            if ((int)dmUtilities.theGame.Global_WorldVersionInSaveFile >= 4)
            {
                bForbidStairs = r.ReadBoolean();
            }

        }

        /// <summary>
        /// Picks the wall facing relativePos along whichever axis has the larger gap to roomCenter,
        /// with ties going east or west. Example: center (10,10) and relativePos (2,12) give xDelta
        /// 8 and yDelta -2; 8 &gt;= 2 and xDelta &gt; 0, so the west wall is used.
        /// </summary>
        public LocValue ReturnDoorLocBasedOnPositionRelativeTo(LocValue relativePos)
        {
            float xDelta = roomCenter.X - relativePos.X;
            float yDelta = roomCenter.Y - relativePos.Y;

            if (Math.Abs(xDelta) >= Math.Abs(yDelta))
            {
                if (xDelta > 0.0f)
                {
                    return GetValidDoorLocationWest();
                }
                else
                {
                    return GetValidDoorLocationEast();
                }
            }
            else
            {
                // A positive yDelta means relativePos has a smaller Y than the center, the
                // NWCorner side, hence north.
                if (yDelta > 0.0f)
                {
                    return GetValidDoorLocationNorth();
                }
                else
                {
                    return GetValidDoorLocationSouth();
                }
            }

        }

        /// <summary>
        /// X is NWCorner.X + 1 plus RandomInt() % (roomWidth - 1): with NWCorner.X 10 and roomWidth
        /// 6 that gives 11 through 15 for a non-negative random value, never the NW corner column.
        /// roomWidth must be at least 2, or the modulo divides by zero.
        /// </summary>
        public LocValue GetValidDoorLocationNorth()
        {
            LocValue result;
            result.Y = NWCorner.Y;
            result.X = NWCorner.X + 1 + (dmUtilities.RandomInt() % (roomWidth - 1));
            return result;
        }
        public LocValue GetValidDoorLocationSouth()
        {
            LocValue result;
            result.Y = SECorner.Y;
            result.X = NWCorner.X + 1 + (dmUtilities.RandomInt() % (roomWidth - 1));
            return result;
        }
        /// <summary>
        /// Same scheme along Y for the east and west walls, using roomHeight - 1, so roomHeight
        /// must be at least 2.
        /// </summary>
        public LocValue GetValidDoorLocationEast()
        {
            LocValue result;
            result.X = SECorner.X;
            result.Y = NWCorner.Y + 1 + (dmUtilities.RandomInt() % (roomHeight - 1));
            return result;
        }
        public LocValue GetValidDoorLocationWest()
        {
            LocValue result;
            result.X = NWCorner.X;
            result.Y = NWCorner.Y + 1 + (dmUtilities.RandomInt() % (roomHeight - 1));
            return result;
        }

        /// <summary>
        /// A tile fails if its terrain is TT_WALL, or if it holds a live (bRemove false) object
        /// that blocks entry or is a door, or any live object when bTotallyUnoccupied. It then
        /// fails if a cardinal neighbor holds a live door or is TT_WALL. tilesInRoom must not be
        /// empty, since the random index is taken modulo its count.
        /// </summary>
        public LocValue GetFreeSpaceThatDoesntTouchWallsOrBlockExit(wgWorldData currentMap, bool bTotallyUnoccupied = false)
        {
            bool bFoundUsableSpace = false;
            LocValue result;
            result = new LocValue();
            result.Invalidate();
            int iGuard = 0;

            while (bFoundUsableSpace == false && iGuard < 10000)
            {
                iGuard++;
                bool bTileBad = false;


                WorldTile tileCheck = currentMap.GetTile(tilesInRoom[dmUtilities.RandomInt() % tilesInRoom.Count]);
                if (tileCheck.iTerrain != TerrainType.TT_WALL)
                {
                    foreach (dmActor obj in tileCheck.ContainedObjects())
                    {
                        if (obj.bRemove == false)
                        {
                            if (bTotallyUnoccupied)
                            {
                                bTileBad = true;
                            }
                            if (obj.bBlockTileEntry)
                            {
                                bTileBad = true;
                            }
                            if (obj is dmDoor)
                            {
                                bTileBad = true;
                            }
                        }
                    }

                    if (!bTileBad)	// check neighbor tiles for doors and walls
                    {
                        // Even directions 0, 2, 4 and 6 are used as the cardinals, and the scan
                        // stops at the first bad neighbor.
                        for (int neighbor = 0; neighbor < 8; neighbor += 2 /*cardinal only*/)
                        {
                            foreach (dmActor obj in currentMap.GetTileNeighbor(tileCheck, (CompassDirection)neighbor).ContainedObjects())
                            {
                                if (obj.bRemove == false)
                                {
                                    if (obj is dmDoor)
                                    {
                                        bTileBad = true;
                                    }
                                }
                            }

                            if (currentMap.GetTileNeighbor(tileCheck, (CompassDirection)neighbor).iTerrain == TerrainType.TT_WALL)
                            {
                                bTileBad = true;
                            }

                            if (bTileBad)
                            {
                                break;
                            }
                        }
                        if (!bTileBad)
                        {
                            result = tileCheck.Location;
                            bFoundUsableSpace = true;
                        }
                    }
                }

            }
            return result;

        }
        /// <summary>
        /// Same sampling and own-tile tests as GetFreeSpaceThatDoesntTouchWallsOrBlockExit, but it
        /// counts TT_WALL among the four cardinal neighbors and accepts only 1 or 2. Example: a
        /// tile along a straight wall counts 1 and a corner tile counts 2, both accepted; open
        /// floor counts 0 and a tile walled on three sides counts 3, both rejected.
        /// </summary>
        public LocValue GetFreeSpaceNextToWallInRoom(wgWorldData currentMap, bool bTotallyUnoccupied = false)
        {
            bool bFoundUsableSpace = false;
            LocValue result;
            result = new LocValue();
            result.Invalidate();
            int iGuard = 0;

            while (bFoundUsableSpace == false && iGuard < 10000)
            {
                iGuard++;
                bool bTileBad = false;

                int iWallCount;

                WorldTile tileCheck = currentMap.GetTile(tilesInRoom[dmUtilities.RandomInt() % tilesInRoom.Count]);
                if (tileCheck.iTerrain != TerrainType.TT_WALL)
                {
                    foreach (dmActor obj in tileCheck.ContainedObjects())
                    {
                        if (obj.bRemove == false)
                        {
                            if (bTotallyUnoccupied)
                            {
                                bTileBad = true;
                            }
                            if (obj.bBlockTileEntry)
                            {
                                bTileBad = true;
                            }
                            if (obj is dmDoor)
                            {
                                bTileBad = true;
                            }
                        }
                    }

                    if (!bTileBad)	// check neighbor tiles for doors and count walls
                    {
                        iWallCount = 0;
                        for (int neighbor = 0; neighbor < 8; neighbor += 2 /*cardinal only*/)
                        {
                            foreach (dmActor obj in currentMap.GetTileNeighbor(tileCheck, (CompassDirection)neighbor).ContainedObjects())
                            {
                                if (obj.bRemove == false)
                                {
                                    if (obj is dmDoor)
                                    {
                                        bTileBad = true;
                                    }
                                }
                            }

                            // A door on this neighbor ends the scan before its wall is counted,
                            // and the tile is rejected.
                            if (bTileBad)
                            {
                                break;
                            }
                            if (currentMap.GetTileNeighbor(tileCheck, (CompassDirection)neighbor).iTerrain == TerrainType.TT_WALL)
                            {
                                iWallCount++;
                            }
                        }
                        if (!bTileBad && iWallCount != 0 && iWallCount <= 2)
                        {
                            result = tileCheck.Location;
                            bFoundUsableSpace = true;
                        }
                    }
                }

            }
            return result;
        }



        /// <summary>
        /// Uses the looser test that lets non-blocking objects share the tile.
        /// </summary>
        public LocValue GetFreeSpaceInRoom(wgWorldData currentMap)
        {
            return GetFreeSpaceInRoom(currentMap, false);
        }
        /// <summary>
        /// Unlike the other searches, it returns at once for an empty room and never looks at
        /// neighbors. A candidate must not pass IsWall, must not be TT_DUNGEON_BASE and must not be
        /// flagged bNotFreeSpaceOrStairs.
        /// </summary>
        public LocValue GetFreeSpaceInRoom(wgWorldData currentMap, bool bEmptySpace)
        {
            bool bFoundUsableSpace = false;
            LocValue result;
            result = new LocValue();
            result.Invalidate();
            int iGuard = 0;

            if (tilesInRoom.Count == 0)
            {
                return result;
            }

            while (bFoundUsableSpace == false && iGuard < 10000)
            {
                iGuard++;

                WorldTile tileCheck = currentMap.GetTile(tilesInRoom[dmUtilities.RandomInt() % tilesInRoom.Count]);

                if (!tileCheck.IsWall() && tileCheck.iTerrain != TerrainType.TT_DUNGEON_BASE && !tileCheck.bNotFreeSpaceOrStairs)
                {
                    bool bTileBad = false;
                    // bEmptySpace requires IsEmpty; otherwise the tile is refused only for a
                    // blocking object, a gateway or a door, with no check of bRemove.
                    if (bEmptySpace)
                    {
                        bTileBad = !tileCheck.IsEmpty();
                    }
                    else
                    {
                        foreach (dmActor obj in tileCheck.ContainedObjects())
                        {
                            if (obj.bBlockTileEntry)
                            {
                                bTileBad = true;
                            }
                            if (obj is dmGateway)
                            {
                                bTileBad = true;
                            }
                            if (obj is dmDoor)
                            {
                                bTileBad = true;
                            }
                        }
                    }
                    if (!bTileBad)
                    {
                        result = tileCheck.Location;
                        bFoundUsableSpace = true;
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// Flags every neighbor in each direction up to CD_COUNT for every room tile, so the flag
        /// lands on the ring around the room and on each room tile that has another room tile
        /// beside it.
        /// </summary>
        public void PreventDungeonExpansionAtBorders(dmDungeonLevel currentLevel)
        {
            foreach (int tileIndex in tilesInRoom)
            {
                WorldTile tileCheck = currentLevel.GetTile(tileIndex);
                for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_COUNT; dir++)
                {
                    currentLevel.GetTileNeighbor(tileCheck, dir).bPreventDungeonExpansion = true;
                }
            }
        }


        public int iRoomID;					// index of this room in the master list of rooms.

        public int iRoomDepthFromEntrance;			// tile depth index from the initial room.
        public List<int> tilesInRoom;				// Index of every tile that room uses.
        public List<int> doorsInRoom;				// Index of every dungeon door in the room
        public List<int> connectedRooms;			// Indices of every room this room connects to via halls.


        public LocValue roomCenter;					// Location of the center point of the room
        public LocValue NWCorner;					// North West corner of the room.
        public LocValue SECorner;					// South East corner of the room.

        /// <summary>
        /// These set the ranges for door placement, so each must be at least 2 before a door is
        /// requested.
        /// </summary>
        public int roomWidth, roomHeight;

        public bool bRoomHasBeenLit;
        public bool bRoomHasAmbientLight;

        public List<dmActor> assignedActors;		// All actors assigned to this room


        public bool bHasPurpose;					// Does this room have a special purpose?
        public string strClassNameForSaving;		// The exact type of room this is, used for saving

        public bool bForbidStairs;
    }
}
