/*
 * Builds one randomly generated dungeon floor. InitializeFromData sizes the map from a random room
 * count. GenerateWorld then fills the map with base tiles, places rectangular rooms with a free
 * border, punches doors into wall tiles, links doors with hallways found by FindBestPath, walls
 * the hallways in, places stairs, monsters and treasure, and finally hides every tile.
 * GenerateHallwayFromRoomToRoom carves a path over base tiles only, and AddDoorToRoom swaps wall
 * tiles for door tiles. Rooms live in ListOfRooms, where each iRoomID equals its index. Links are
 * tracked both in the rooms' connectedRooms lists and in each door tile's
 * iTimesUsedAsDungeonDoorway count.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmDungeonLevel_Original : dmDungeonLevel
    {
        public override void InitializeFromData(dmGame theGame)
        {
            // For a non-negative random value this gives 6 to 17 rooms.
            iRoomCount = 6 + dmUtilities.RandomInt() % 12;

            // The map is square with 8 tiles per room, so 10 rooms give an 80 by 80 map.
            iWorldSizeX = iRoomCount * 8; 
            iWorldSizeY = iRoomCount * 8;

            InitializeWorld( iWorldSizeX, iWorldSizeY, "dungeon", theGame );
            ListOfRooms = new List<dmDungeonRoom>();

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld( int WorldGenSeed, dmGame theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat )
        {
            // The seed is set before any RandomInt draw below, so room count, layout and contents
            // are tied to WorldGenSeed.
            dmUtilities.SeedWorldGenerator( WorldGenSeed );
            // genData and dunData refer to the same object. The cast throws if the archetype named
            // by strGenData is not a dmDungeonData.
            genData = (dmAreaData)theGame.GetNewGenerationDataArchetype( strGenData );
            dunData = (dmDungeonData)genData;
            floorNum = _floorNum;

            SetThreatLevel( iBaseThreat );

            InitializeFromData( theGame );

            levelName = strAreaName;
            saveName = levelName.Replace( ' ', '_' );
            // For example, "Damp Cave" on floor 2 gives the save name "Damp_Cave_F_2".
            saveName = saveName + "_F_" + floorNum.ToString();

            // Room placement gives up after this many failed tries in a row, because attempts
            // resets on each success. A crowded map can therefore end with fewer than iRoomCount
            // rooms.
            const int attemptLimit = 1000;
            // first set up all the tiles that make up the level
            for( int i = 0; i < iMaxTiles; i++ )
            {
                worldTileData[i] = theGame.CreateTileFromArchetype( "dungeon_base" );
                worldTileData[i].iTileID = i;
            }

            for( int i = 0; i < iMaxTiles; i++ )
            {
                // Tile i sits at (i % width, i / width); with width 48, tile 100 is at (4, 2).
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
            }
            
            int room = 0;
            int attempts = 0;

            while( room < iRoomCount && attempts < attemptLimit )
            {
                int space_to_put_room_x = iWorldSizeX - 8;
                int space_to_put_room_y = iWorldSizeY - 8;

                // Room size shrinks as rooms are added: the first room is 5 to 16 tiles per side.
                // From room index 11 on, Math.Max keeps the divisor at 1, so every side is 5.
                int rWidth = 5 + dmUtilities.RandomInt() % Math.Max( 12 - room, 1 );
                int rHeight = 5 + dmUtilities.RandomInt() % Math.Max( 12 - room, 1 );

                // Origins start at 4 and leave space for the width plus a margin. On a 48-wide
                // map, a 16-wide room gets an X from 4 to 26, so its far edge is at most 42.
                int properSpaceX = 4 + dmUtilities.RandomInt() % ( space_to_put_room_x - rWidth - 1 );
                int properSpaceY = 4 + dmUtilities.RandomInt() % ( space_to_put_room_y - rHeight - 1 );

                attempts += 1;

                // The free-area test covers the room plus a one-tile border on every side.
                if( CheckForFreeArea( properSpaceX - 1, properSpaceY - 1, rWidth + 2, rHeight + 2, false ) )
                {
                    dmDungeonRoom NewRoom = new dmDungeonRoom();

                    NewRoom.roomCenter.X = properSpaceX + rWidth / 2;
                    NewRoom.roomCenter.Y = properSpaceY + rHeight / 2;

                    NewRoom.NWCorner.X = properSpaceX;
                    NewRoom.NWCorner.Y = properSpaceY;

                    NewRoom.SECorner.X = properSpaceX + rWidth;
                    NewRoom.SECorner.Y = properSpaceY + rHeight;

                    NewRoom.roomWidth = rWidth;
                    NewRoom.roomHeight = rHeight;

                    BuildRoom( properSpaceX, properSpaceY, rWidth, rHeight, theGame, TerrainType.TT_FLOOR, ref NewRoom );
                    // Each new room overwrites startLocation, so it ends one tile inside the last
                    // room's NW corner.
                    startLocation.X = properSpaceX + 1;
                    startLocation.Y = properSpaceY + 1;

                    ListOfRooms.Add( NewRoom );
                    // iRoomID equals the room's index in ListOfRooms. The hallway step relies on
                    // this when it indexes ListOfRooms by room ID.
                    NewRoom.iRoomID = room;
                    // only count the rooms that have actually been satisfactorily built
                    room++;
                    attempts = 0;
                }
            }

            foreach( dmDungeonRoom curRoom in ListOfRooms )
            {
                int doors_in_room = 0;

                // Anything from 0 to 5 doors does a decent job here.
                int BaseNumberofDoors = dmUtilities.RandomInt() % 20;
                int doorsToBuild = 0;
                // Door counts come from rand % 20. Values 0 to 4 give 1 door (25%), 5 to 14 give 2
                // (50%), 15 to 18 give 3 (20%), and 19 gives 4 (5%).
                if( BaseNumberofDoors < 5 )
                    doorsToBuild = 1;
                else if( BaseNumberofDoors < 15 )
                    doorsToBuild = 2;
                else if( BaseNumberofDoors < 19 )
                    doorsToBuild = 3;
                else
                    doorsToBuild = 4;

                // Tiles are drawn at random from the room until enough of them qualify. A
                // converted tile becomes TT_DOOR, so it is not picked again as a wall.
                while( doors_in_room < doorsToBuild )
                {
                    int TilePosition = dmUtilities.RandomInt() % curRoom.tilesInRoom.Count;
                    WorldTile checkTile = GetTile( curRoom.tilesInRoom[TilePosition] );
                    if( checkTile != null )
                    {
                        if( checkTile.iTerrain == TerrainType.TT_WALL )
                        {
                            int wallPattern = 0;
                            // Only the four even compass directions are tested, and direction i
                            // sets bit 2^i, so the bits used are 1, 4, 16 and 64. Missing
                            // neighbours count as non-wall.
                            for( int i = 0; i < 8; i += 2 )
                            {
                                Vector2 tilePos = dmUtilities.GetVectorFromCompassDirection( (CompassDirection)i );
                                LocValue TestLoc = checkTile.Location;
                                WorldTile testtile = GetTile( TestLoc.X + (int)tilePos.X, TestLoc.Y + (int)tilePos.Y );
                                if( testtile != null )
                                {
                                    if( testtile.iTerrain == TerrainType.TT_WALL )
                                    {
                                        wallPattern = wallPattern | (int)( Math.Pow( 2, i ) );
                                    }
                                }
                            }
                            // A pattern of 17 (1 + 16) means walls only toward directions 0 and 4,
                            // and 68 (4 + 64) means walls only toward 2 and 6. Any other mix, such
                            // as three wall neighbours, rejects the tile.
                            if( wallPattern == 17 || wallPattern == 68 )
                            {
                                AddDoorToRoom( checkTile, curRoom, theGame );
                                doors_in_room++;
                            }
                        }
                    }
                }
            }

            foreach( dmDungeonRoom curRoom in ListOfRooms )
            {
                foreach( int tileID in curRoom.tilesInRoom )
                {
                    worldTileData[tileID].bExplored = false;
                }
            }

            foreach( dmDungeonRoom curRoom in ListOfRooms )
            {
                foreach( int doorID in curRoom.doorsInRoom )
                {
                    // Doors already joined by an earlier hallway, from either end, are skipped, so
                    // each door starts at most one hallway of its own.
                    if( GetTile( doorID ).iTimesUsedAsDungeonDoorway == 0 )
                    {
                        // connect the start of the hallway to the nearest other unconnected door
                        int nearestRoomTileID = -1;
                        double minSquareDistance = Double.MaxValue;

                        int maxConnectionsAllowedToBeRandomlyMade = 0;

                        bool bFoundValidUnconnectedRooms = false;
                        // Finds the lowest connection cap that some room is below. If every room
                        // has 1 connection and one room has 0, the cap stays 1, so only
                        // unconnected rooms qualify as targets.
                        while( !bFoundValidUnconnectedRooms )
                        {
                            maxConnectionsAllowedToBeRandomlyMade++;

                            foreach( dmDungeonRoom checkRoom in ListOfRooms )
                            {
                                if( checkRoom.connectedRooms.Count < maxConnectionsAllowedToBeRandomlyMade )
                                {
                                    bFoundValidUnconnectedRooms = true;
                                }
                            }
                        }

                        // Picks the closest room by squared centre distance among rooms that are
                        // not this one, are not already linked to it, and are below the cap.
                        foreach( dmDungeonRoom checkRoom in ListOfRooms )
                        {
                            if( checkRoom.iRoomID != curRoom.iRoomID )
                            {
                                if( !curRoom.connectedRooms.Contains( checkRoom.iRoomID ) )
                                {
                                    if( checkRoom.connectedRooms.Count < maxConnectionsAllowedToBeRandomlyMade )
                                    {
                                        double dist = curRoom.roomCenter.SquareDistanceFrom( checkRoom.roomCenter );
                                        if( dist < minSquareDistance )
                                        {
                                            nearestRoomTileID = checkRoom.iRoomID;
                                            minSquareDistance = dist;
                                        }
                                    }
                                }
                            }
                        }

                        if( nearestRoomTileID != -1 )
                        {
                            dmDungeonRoom nearRoom = ListOfRooms[nearestRoomTileID];

                            int closestDoorID = 0;

                            // connect to the nearest door fromeach room, not just the nearest room
                            int minDistance = int.MaxValue;

                            int minDoorID = -1;

                            // Of the target room's doors, takes the one nearest to this door by
                            // squared distance, so the hallway joins door to door.
                            foreach( int checkDoorID in nearRoom.doorsInRoom )
                            {
                                if( GetTile( doorID ).Location.SquareDistanceFrom( GetTile( checkDoorID ).Location ) < minDistance )
                                {
                                    minDoorID = checkDoorID;
                                    minDistance = GetTile( doorID ).Location.SquareDistanceFrom( GetTile( checkDoorID ).Location );
                                }
                            }

                            closestDoorID = minDoorID;

                            // the closest room now depends on the doors
                            if( GenerateHallwayFromRoomToRoom( curRoom, nearRoom, theGame, doorID, closestDoorID ) )
                            {
                                // Links are recorded on both rooms and both door tiles only when a
                                // path was found. A failed hallway leaves both doors' usage counts
                                // unchanged.
                                curRoom.connectedRooms.Add( nearRoom.iRoomID );
                                nearRoom.connectedRooms.Add( curRoom.iRoomID );
                                worldTileData[closestDoorID].iTimesUsedAsDungeonDoorway++;
                                worldTileData[doorID].iTimesUsedAsDungeonDoorway++;
                            }
                        }
                    }
                }
            }

            // Build up walls around the hallways.
            for( int i = 0; i < iMaxTiles; i++ )
            {
                // Runs after every hallway is carved. Each of the eight neighbours of a hallway
                // tile that is still bare base turns into wall, boxing the corridor in.
                if( worldTileData[i].iTerrain == TerrainType.TT_HALLWAY )
                {
                    LocValue tileLoc = worldTileData[i].Location;

                    for( int dx = -1; dx < 2; dx++ )
                        for( int dy = -1; dy < 2; dy++ )
                        {
                            WorldTile gTile = GetTile( tileLoc.X + dx, tileLoc.Y + dy );
                            if( gTile != null )
                            {
                                if( gTile.iTerrain == TerrainType.TT_DUNGEON_BASE )
                                {
                                    ChangeTileToArchetype( tileLoc.X + dx, tileLoc.Y + dy, TerrainType.TT_WALL, true );
                                }
                            }
                        }
                }
            }

            // place the stairways
            dmDungeonRoom startRoom = ListOfRooms[dmUtilities.RandomInt() % ListOfRooms.Count];
            // The up stairway goes in a random room, which is then kept free of monsters and
            // treasure below.
            LocValue upStairLoc = startRoom.GetFreeSpaceInRoom( this );

            BuildUpStairway( upStairLoc );
            

            // Only the last floor, where floorNum equals myGDE.numFloors, lacks a down stairway;
            // it gets the quest chest further on instead.
            if( floorNum != myGDE.numFloors )
            {
                LocValue downStairLoc = ListOfRooms[dmUtilities.RandomInt() % ListOfRooms.Count].GetFreeSpaceInRoom( this );
                BuildDownStairway( downStairLoc );
            }
            else
            {
                // there are no stairs down on the last level.
                stairsDown = null;
            }

            // Populate the level.
            foreach( dmDungeonRoom curRoom in ListOfRooms )
            {
                if( curRoom != startRoom )
                {
                    // Each room other than the start room gets 1 to 4 monsters and 1 to 3
                    // treasures.
                    int monsters_in_room = 1 + dmUtilities.RandomInt() % 4;

                    LocValue monsterLoc = curRoom.GetFreeSpaceInRoom( this );

                    // Stops early once GetFreeSpaceInRoom returns an invalid location, so a full
                    // room takes fewer monsters.
                    while( monsterLoc.IsValid() && monsters_in_room > 0 )
                    {
                        dmMonster m = null;
                        // Out of 12 values, 0 to 3 give scrobold, 4 to 6 giant_bee and 7 to 11
                        // green_slime, which is 4, 3 and 5 chances.
                        int monsterNumber = dmUtilities.RandomInt() % 12;
                        if( monsterNumber < 4 )
                        {
                            m = (dmMonster)theGame.SpawnActorFromArchetype( "scrobold" );
                        }
                        else if( monsterNumber < 7 )
                        {
                            m = (dmMonster)theGame.SpawnActorFromArchetype( "giant_bee" );
                        }
                        else if( monsterNumber < 10 )
                        {
                            m = (dmMonster)theGame.SpawnActorFromArchetype( "green_slime" );
                        }
                        else
                        {
                            m = (dmMonster)theGame.SpawnActorFromArchetype( "green_slime" );
                        }

                        if( m != null )
                        {
                            AddObjectToTile( m, GetTile( monsterLoc ) );
                            monsters_in_room--;
                        }

                        monsterLoc = curRoom.GetFreeSpaceInRoom( this );
                    }

                    for( int numObjectsHere = 1 + dmUtilities.RandomInt() % 3; numObjectsHere > 0; numObjectsHere-- )
                    {
                        dmTreasure placedObject = (dmTreasure)( theGame.SpawnActorFromArchetype( "standard_treasure" ) );

                        // For now, just put a chest in the room.
                        dmItem newItem;


                        // The item inside each treasure is picked uniformly from all item
                        // archetypes.
                        int iRand = dmUtilities.RandomInt() % theGame.itemArchetypes.Count;
                        newItem = theGame.SpawnItemFromArchetype( theGame.itemArchetypes[iRand].ArchetypeName );
                        placedObject.AssignItem( newItem, monsterLoc );
                        
                        monsterLoc = curRoom.GetFreeSpaceInRoom( this );
                        AddObjectToTile( placedObject, GetTile( monsterLoc ) );
                        theGame.allActors.Add( placedObject );
                        theGame.allObjects.Add( placedObject );
                    }

                }


            }
            // Put down the special treasure chest with the MacGuffin                
            if( floorNum == myGDE.numFloors )
            {
                // The quest chest can land in any room, the start room included. It is skipped if
                // no free space is found.
                LocValue specialLoc = ListOfRooms[dmUtilities.RandomInt() % ListOfRooms.Count].GetFreeSpaceInRoom( this );
                if( specialLoc.IsValid() )
                {
                    dmTreasure placedObject = (dmTreasure)( theGame.SpawnActorFromArchetype( "standard_treasure" ) );
                    dmItem newItem = theGame.SpawnItemFromArchetype( "quest_chest" );
                    placedObject.AssignItem( newItem, specialLoc );
                    AddObjectToTile( placedObject, GetTile( specialLoc ) );
                    theGame.allActors.Add( placedObject );
                    theGame.allObjects.Add( placedObject );
                }
            }

            // Clears explored on every tile, hallways and walls included, not just the room tiles
            // cleared earlier.
            for( int i = 0; i < iMaxTiles; i++ )
            {
                worldTileData[i].bExplored = false;
            }
        }

        /// <summary>
        /// Convenience overload: passing -1 for both doors makes the hallway run between the two
        /// room centres.
        /// </summary>
        public bool GenerateHallwayFromRoomToRoom( dmDungeonRoom startRoom, dmDungeonRoom endRoom, dmGame theGame )
        {
            return GenerateHallwayFromRoomToRoom( startRoom, endRoom, theGame, -1, -1 );
        }

        /// <summary>
        /// Asks FindBestPath for a route, using a dmDungeonHallwayBuilder as the walker and
        /// allowing closed and blocked spaces. A door ID of -1 falls back to that room's centre.
        /// Returns false, without changing any tile here, when no path exists.
        /// </summary>
        public bool GenerateHallwayFromRoomToRoom( dmDungeonRoom startRoom, dmDungeonRoom endRoom, dmGame theGame, int iBaseRoomDoorToUse, int iEndRoomDoorToUse )
        {
            dmCreature pathing = new dmDungeonHallwayBuilder();

            WorldTile startRoomTile = ( iBaseRoomDoorToUse > -1 ) ? GetTile( iBaseRoomDoorToUse ) : GetTile( startRoom.roomCenter );
            WorldTile endroomtile = ( iEndRoomDoorToUse > -1 ) ? GetTile( iEndRoomDoorToUse ) : GetTile( endRoom.roomCenter );
            const bool bOverwriteClosedAndBlockedPathSpaces = true;

            if( FindBestPath( startRoomTile, endroomtile, pathing, bOverwriteClosedAndBlockedPathSpaces ) )
            {
                for( ; pathing.currentPath.Count > 0; )
                {
                    // The path is a stack and is popped until empty. Only bare base tiles become
                    // hallway, so rooms, walls and doors on the route keep their terrain.
                    LocValue nextloc = pathing.currentPath.Pop();
                    WorldTile curTile = GetTile( nextloc );

                    // check for terrain.  Do not ignore this even if they're supposed to be pass through because hallways shouldn't overwrite anything.
                    if( curTile.iTerrain == TerrainType.TT_DUNGEON_BASE )
                    {
                        ChangeTileToArchetype( ref curTile, TerrainType.TT_HALLWAY, true );
                    }
                }

                return true;
            }
            return false;
        }

    }
}
