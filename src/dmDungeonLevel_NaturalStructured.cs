/*
 * Generates a cave-like floor: a walled border, a jittered 10×10 starting room, then repeated
 * expansion from random seed tiles into new rooms or meandering hallways. Afterwards any leftover
 * seed, wall or base tile becomes wall, and up stairs go in the first room that allows them. Room
 * depths are measured from that room and drive the down stairs and treasure chest; room
 * populations, hallway wanderers and an optional shop follow. Room ids come from iRoomCount in the
 * order rooms are appended, which TryExpanding relies on when it maps a seed tile's iOwningRoom
 * back to ListOfRooms. BuildRoom and GenerateHallway register seeds through the
 * MarkAsExpansionSeed overloads, which feed SeedTiles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public class dmDungeonLevel_NaturalStructured : dmDungeonLevel_Structured
	{
		/// <summary>
		/// Tile ids carved by GenerateHallway, scanned after population to place wandering
		/// monsters.
		/// </summary>
		public List<int> hallwayTiles;

		public override void InitializeFromData( dmGame theGame )
		{
			base.InitializeFromData( theGame );

			// Reads floorNum, so it must already be set: floor 2 rolls 5d2 (5–10), giving 17–22
			// sections.
			MAX_FLOOR_SECTIONS = 12 + dmUtilities.RollDice( ( 1 + ( floorNum * 2 ) ).ToString() + "d2" );
			MAX_FAILED_EXPANSIONS = 10000;

			hallwayTiles = new List<int>();
		}

		public override void GenerateWorld(
			int WorldGenSeed,
			dmGame _theGame,
			string strAreaName,
			int _floorNum,
			string strGenData,
			int iBaseThreat )
		{
			dmUtilities.SeedWorldGenerator( WorldGenSeed );
			// The game from dmUtilities is used only to fetch generation data, then replaced by
			// the passed game.
			theGame = dmUtilities.theGame;

			genData = (dmAreaData)theGame.GetNewGenerationDataArchetype( strGenData );
			// The same object viewed as dungeon data.
			dunData = (dmDungeonData)(object)genData;

			theGame = _theGame;
			floorNum = _floorNum;
			SetThreatLevel( iBaseThreat );
			levelName = strAreaName;
			// Comes after floorNum is assigned, which the section count depends on.
			InitializeFromData( theGame );
			// e.g. "Old Cave" on floor 2 saves as "Old_Cave_F_2".
			saveName = levelName.Replace( ' ', '_' );
			saveName = saveName + "_F_" + floorNum.ToString();

			for ( int i = 0; i < iMaxTiles; i++ ) {
				worldTileData[ i ] = theGame.CreateTileFromArchetype( genData.terrainTileTypes[ 27 ] );

				worldTileData[ i ].iTileID = i;
				// Tile i sits at (i % width, i / width); the next test turns the two outermost
				// rows and columns on every side into wall.
				worldTileData[ i ].Location.X = i % iWorldSizeX;
				worldTileData[ i ].Location.Y = i / iWorldSizeX;

				if ( ( i % iWorldSizeX < 2 ) || ( i / iWorldSizeX < 2 ) ||
						( i % iWorldSizeX > ( iWorldSizeX - 3 ) ) || ( i / iWorldSizeX > ( iWorldSizeY - 3 ) ) ) {
					ChangeTileToArchetype( i, TerrainType.TT_WALL, true );
				}
			}

			//Creating first room
			int roomsize = 10;
			int roomheight = roomsize;
			int availableWidth = iWorldSizeX - roomsize;
			int availableHeight = iWorldSizeY - roomheight;

			// The corner is chosen so a 10×10 room fits inside the map.
			int firstRoomX = dmUtilities.RandomInt() % availableWidth;
			int firstRoomY = dmUtilities.RandomInt() % availableHeight;

			dmDungeonRoom firstRoom = new dmDungeonRoom();
			firstRoom.iRoomDepthFromEntrance = 0;
			firstRoom.iRoomID = 0;

			BuildRoom( firstRoomX, firstRoomY, roomsize, roomheight, theGame, TerrainType.TT_FLOOR, ref firstRoom );
			ListOfRooms.Add( firstRoom );
			iRoomCount = 1;

			int currentAmountOfSections = 0;
			int currentNumberOfFailedExpansions = 0;
			// Stops after MAX_FLOOR_SECTIONS successes or 10000 failures; only room attempts can
			// fail, because GenerateHallway always reports success.
			while ( ( currentAmountOfSections < MAX_FLOOR_SECTIONS ) && ( currentNumberOfFailedExpansions < MAX_FAILED_EXPANSIONS ) ) {
				if ( TryExpanding( false ) ) {
					currentAmountOfSections++;
				}else{
					currentNumberOfFailedExpansions++;
				}
			}

			foreach ( dmDungeonRoom r in ListOfRooms ) {
				foreach( int tile in r.tilesInRoom ) {
					worldTileData[ tile ].bExplored = false;
				}
			}

			// Anything not carved into floor or hallway, including leftover seeds, becomes solid
			// wall.
			for ( int i = 0; i < iMaxTiles; i++ ) {
				if ( ( worldTileData[ i ].iTerrain == TerrainType.TT_DUNGEON_EXPANSION_SEED ) ||
					 ( worldTileData[ i ].iTerrain == TerrainType.TT_WALL ) ||
					 ( worldTileData[ i ].iTerrain == TerrainType.TT_DUNGEON_BASE  ) ) {
					ChangeTileToArchetype( i, TerrainType.TT_WALL, true );
				}
			}

			dmDungeonRoom upstairsRoom = ListOfRooms[0];
			int stairsroomindex = 0;
			// First room without bForbidStairs; if every room forbids stairs, room 0 is used
			// anyway.
			while ( upstairsRoom.bForbidStairs == true ) {
				stairsroomindex++;
				if ( stairsroomindex >= ListOfRooms.Count ) {
					upstairsRoom = ListOfRooms[0];
					break;
				}
				upstairsRoom = ListOfRooms[ stairsroomindex ];
			}
			LocValue StairPosition = upstairsRoom.GetFreeSpaceInRoom( this );

			BuildUpStairway( StairPosition );
			// Depths are measured from the stairs room, so the down stairs, treasure and
			// population steps all depend on this call.
			DetermineRoomDepth( ref upstairsRoom );

			//Build stairs down so that it's in a room which is as far away from the start as possible.
			if ( floorNum != myGDE.numFloors ) {
				int deepestroomdepth = -1;
                dmDungeonRoom roomwithdeepestdepth = null;

				for ( int room = 0; room < ListOfRooms.Count; room++) {
                    if(ListOfRooms[room].iRoomDepthFromEntrance > deepestroomdepth) {
						deepestroomdepth = ListOfRooms[room].iRoomDepthFromEntrance;
						roomwithdeepestdepth = ListOfRooms[ room ];
					}
				}

				LocValue downStairPosition = roomwithdeepestdepth.GetFreeSpaceInRoom( this );

				BuildDownStairway( downStairPosition );
			} else {
                stairsDown = null;
            }

			//Determine the depth of the deepest room
			int iDeepestRoomDepth = -1;
			for(int i = 0; i < ListOfRooms.Count; i++) {
				if ( ListOfRooms[ i ].iRoomDepthFromEntrance > iDeepestRoomDepth ) {
					iDeepestRoomDepth = ListOfRooms[ i ].iRoomDepthFromEntrance;
				}
			}

			//Get a list of rooms which are the depth of the deepest room
			List<dmDungeonRoom> DeepestRooms = new List<dmDungeonRoom>();
			foreach( dmDungeonRoom thisroom in ListOfRooms ) {
				if( thisroom.iRoomDepthFromEntrance == iDeepestRoomDepth ) {
					DeepestRooms.Add( thisroom );
				}
			}

			//Choose a treasure room out of the deepest rooms
			if ( DeepestRooms.Count > 0 ) {
				// A random room among those sharing the greatest depth gets the chest.
				dmDungeonRoom chosenTreasureRoom = DeepestRooms[ dmUtilities.RandomInt() % DeepestRooms.Count ];
				if ( chosenTreasureRoom != null ) {
					CreateTreasureChestInRoom( chosenTreasureRoom );
				}
			}

			for ( int i = 0; i < iMaxTiles; i++ ) {
				worldTileData[ i ].bExplored = false;
			}

			ListAllRoomConnections();

			listOfCreaturesDuringSpawning = new List<dmCreature>();
			for ( int i = 0; i < ListOfRooms.Count; i++ ) {
				dmDungeonRoom curroom = ListOfRooms[ i ];

				// Rooms with a purpose and depth-0 rooms (the stairs room) stay unpopulated.
				if ( curroom.bHasPurpose == false && curroom.iRoomDepthFromEntrance != 0 ) {
					PopulateRoom( ref curroom, theGame );
				}
			}

			for ( int i = 0; i < hallwayTiles.Count; i++ ) {
				int tiletoplacemonster = hallwayTiles[i];

				WorldTile tile = GetTile( tiletoplacemonster );

				// Each hallway tile at least 20 tiles from the first up stairs has a 1-in-30
				// chance of a wanderer.
				if ( ( tile.Location.FlatTileDistanceFrom( stairsUp[ 0 ].Location ) >= 20 ) && ( dmUtilities.RollDice( "1d30" ) <= 1 ) && ( tile != null ) ) {
					SpawnWanderingMonsterAtLocation( tile.Location, theGame );
				}
			}

			if ( theGame.dungeonMans.iLevel > 1 ) {
                // At level 3 on floor 2 the threshold is 30, so results 0–30 of the 0–99 range
                // pass.
                if ( ( dmUtilities.RandomInt() % 100 ) <= 20 + 2 * ( theGame.dungeonMans.iLevel +  floorNum ) ) {
					CreateRandomShopInDungeon( theGame );
				}                
			}

			ApplyWallAndFloorVariants();
		}

		protected override void BuildRoom( int iXCorner, int iYCorner, int iWidth, int iHeight, dmGame theGame, TerrainType floorType, ref dmDungeonRoom room )
		{
			int maxX = iXCorner + iWidth - 1;
			int maxY = iYCorner + iHeight - 1;

			//Break up room creation by tile.
			for ( int x = iXCorner + 1; x < maxX; x++ ) {
				int xMin = x - ( dmUtilities.RandomInt() % 4 ) + 2;
				int xMax = maxX - ( dmUtilities.RandomInt() % 4 ) + 2;

				for ( int xRun = xMin; xRun < xMax; xRun++ ) {

					for ( int y = iYCorner + 1; y < maxY; y++ ) {
						int yMin = y - ( dmUtilities.RandomInt() % 4 ) + 2;
						int yMax = maxY - ( dmUtilities.RandomInt() % 4 ) + 2;

						for ( int yRun = yMin; yRun < yMax; yRun++ ) {
							WorldTile thisTile = GetTile( xRun, yRun );

							if ( thisTile != null ) {
								ChangeTileToArchetype( ref thisTile, floorType, true );

								// Carved tiles are owned by the room and listed in tilesInRoom,
								// which GenerateWorld later uses to reset exploration.
								if ( room != null ) {
									thisTile.iOwningRoom = room.iRoomID;
									room.tilesInRoom.Add( thisTile.iTileID );
								}
							}
						}
					}
				}
			}

			// The stored bounds are the nominal rectangle, not the jittered floor.
			room.roomHeight = iHeight;
			room.roomWidth = iWidth;
			room.NWCorner.X = iXCorner;
			room.NWCorner.Y = iYCorner;
			room.SECorner.X = iXCorner + iWidth - 1;
			room.SECorner.Y = iYCorner + iHeight - 1;
			room.roomCenter.X = iXCorner + iWidth / 2;
			room.roomCenter.Y = iYCorner + iHeight / 2;

			int maxXFull = iXCorner + iWidth - 1;
			int maxYFull = iYCorner + iHeight - 1;

			// The whole nominal perimeter becomes seed tiles owned by this room, so later
			// expansions can start from any edge.
			for ( int x = iXCorner; x <= maxXFull; x++ ) {
				MarkAsExpansionSeed( x, iYCorner, room.iRoomID );
				MarkAsExpansionSeed( x, maxYFull, room.iRoomID );
			}

			for ( int y = iYCorner; y <= maxYFull; y++ ) {
				MarkAsExpansionSeed( iXCorner, y, room.iRoomID );
				MarkAsExpansionSeed( maxXFull, y, room.iRoomID );
			}

			room.bRoomHasAmbientLight = false;
		}

		protected override bool TryExpanding( bool bAttLight )
		{
			// The seed tile's owner decides which room the new section connects to.
			WorldTile chosenSeedTile = SeedTiles[dmUtilities.RandomInt() % SeedTiles.Count];
			WorldTile newSeedTile = GetTile( chosenSeedTile.Location );

			dmDungeonRoom chosenRoom = ListOfRooms[ newSeedTile.iOwningRoom ];

			// Random cardinal direction as compass value 0, 2, 4 or 6.
			CompassDirection dir = (CompassDirection)( ( dmUtilities.RandomInt() % 4 ) * 2 );

			LocValue doorLocation = newSeedTile.Location;

			int hallwayLength = 15 + ( dmUtilities.RandomInt() % 90 );

			// Two in ten attempts try a room of 4d6 by 4d6 (4–24 per side), and the rest carve a
			// hallway of 15 to 104 steps.
			if ( ( dmUtilities.RandomInt() % 10 ) < 2 ) {
				int width = dmUtilities.RollDice(  "4d6" );
				int height = dmUtilities.RollDice( "4d6" );
				return TryToBuildRoom( dir, doorLocation, width, height, ref chosenRoom, false );
			}else{
				return GenerateHallway( dir, doorLocation, hallwayLength, chosenRoom.iRoomID );
			}
		}

		protected override bool TryToBuildRoom( CompassDirection dir, LocValue doorLocation, int iWidth, int iHeight, ref dmDungeonRoom seedRoom, bool b )
		{
			// Offsets put the door on the new room's edge facing back toward the seed, never on a
			// corner. Example: dir N, door (20, 30) and an 8×6 room give corner X 14–19 and Y 25,
			// so the bottom row is y = 30. A 4d6 side is at least 4, which keeps size − 2 positive
			// as a modulus.
			Vector2 offsetForCorner = new Vector2( 0, 0 );

			if ( dir == CompassDirection.CD_N ) {
				offsetForCorner.X = -( dmUtilities.RandomInt() % ( iWidth-2 ) + 1 );
				offsetForCorner.Y = ( iHeight - 1 ) * -1;
			}

			if ( dir == CompassDirection.CD_S ) {
				offsetForCorner.X = -( dmUtilities.RandomInt() % ( iWidth - 2 ) + 1 );
				offsetForCorner.Y = 0;
			}

			if ( dir == CompassDirection.CD_E ) {
				offsetForCorner.X = 0;
				offsetForCorner.Y = -( dmUtilities.RandomInt() % ( iHeight-2 ) + 1 );
			}

			if ( dir == CompassDirection.CD_W ) {
				offsetForCorner.X = ( iWidth - 1 ) * -1;
				offsetForCorner.Y = -( dmUtilities.RandomInt() % ( iHeight-2 ) + 1 );
			}

			LocValue newRoomCorner = doorLocation + offsetForCorner;

			// Only checks that interior tiles exist on the map; overlap with existing rooms or
			// hallways is not tested.
			for ( int x = ( newRoomCorner.X + 1 ); x < ( newRoomCorner.X + iWidth - 1 ); x++ ) {
				for ( int y = ( newRoomCorner.Y + 1 ); y < ( newRoomCorner.Y + iHeight - 1 ); y++ ) {
					if ( GetTile( x, y ) == null ) {
					  return false;
					} 
				}
			}

			dmDungeonRoom newRoom = new dmDungeonRoom();
			// The new id equals the current room count, keeping ids aligned with list positions.
			newRoom.iRoomID = iRoomCount;
			BuildRoom( newRoomCorner.X, newRoomCorner.Y, iWidth, iHeight, theGame, TerrainType.TT_FLOOR, ref newRoom );
			ListOfRooms.Add( newRoom );
			iRoomCount++;

			RecordConnectionBetweenRooms( newRoom.iRoomID, seedRoom.iRoomID );

			return true;
		}
		protected override bool GenerateHallway( CompassDirection dir, LocValue startLocation, int iDesiredLength, int iRoomID )
		{
			Vector2 right = new Vector2(0,0);

			// Swapping the absolute components of the step gives the perpendicular axis: (1, 0)
			// for north or south, (0, 1) for east or west.
			right.X = Math.Abs( (int)(dmUtilities.GetVectorFromCompassDirection( dir ).Y) );
			right.Y = Math.Abs( (int)(dmUtilities.GetVectorFromCompassDirection( dir ).X) );
			LocValue currentLocation = startLocation;

			for ( int i = 0; i < iDesiredLength; i++ ) {
				currentLocation = currentLocation + dmUtilities.GetVectorFromCompassDirection( dir );

				WorldTile curTile = GetTile( currentLocation );

				if ( curTile != null ) {
					// The owner is read before the tile is overwritten, so passing through a tile
					// owned by a room id above 0 records a connection; room 0's tiles never do.
					if ( curTile.iOwningRoom > 0 ) {
						RecordConnectionBetweenRooms( iRoomID, GetTile(currentLocation).iOwningRoom );
					}

					ChangeTileToArchetype( ref curTile, TerrainType.TT_HALLWAY, true );
					// Only centre-line tiles become seeds; the widening tiles on either side do
					// not.
					MarkAsExpansionSeed( ref curTile, iRoomID );
					curTile.iOwningRoom = iRoomID;
					if ( hallwayTiles.Contains( curTile.iTileID ) == false ) {
						hallwayTiles.Add( curTile.iTileID );
					}

					// Widens by 1–3 tiles on one side, then independently by 1–3 on the other.
					int halllength = 1 + ( dmUtilities.RandomInt() % 3 );
					while ( halllength > 0 ) {
						LocValue curPlusRight = currentLocation + right * halllength;
						WorldTile chosenTile = GetTile( curPlusRight );

						if ( chosenTile != null ) {
							ChangeTileToArchetype( ref chosenTile, TerrainType.TT_HALLWAY, true );
							chosenTile.iOwningRoom = iRoomID;
							if ( hallwayTiles.Contains( chosenTile.iTileID ) == false ) {
								hallwayTiles.Add( chosenTile.iTileID );
							}
						}

						halllength--;
					}

					halllength = 1 + (dmUtilities.RandomInt() % 3);
					while ( halllength > 0 ) {
						LocValue curMinusRight = currentLocation - right * halllength;
						WorldTile chosenTile = GetTile( curMinusRight );

						if ( chosenTile != null ) {
							ChangeTileToArchetype( ref chosenTile, TerrainType.TT_HALLWAY, true );
							chosenTile.iOwningRoom = iRoomID;
							if ( hallwayTiles.Contains( chosenTile.iTileID ) == false ) {
								hallwayTiles.Add( chosenTile.iTileID );
							}
						}

						halllength--;
					}
				}
			
				// Each step turns a quarter to one side with a 1-in-10 chance, or to the other
				// with 1-in-10; values outside 0–6 wrap to W or N.
				int randomDir = ( dmUtilities.RandomInt() % 10 );
				if ( randomDir == 0 ) {
					dir = (CompassDirection)( (int)dir + 2 );
				}

				if ( randomDir == 1 ) {
					dir = (CompassDirection)( (int)dir - 2 );
				}

				if ( (int)dir < 0 ) {
					dir = CompassDirection.CD_W;
				} else if ( (int)dir > 6 ) {
					dir = CompassDirection.CD_N;
				}
			}

			// Steps off the map are skipped, not treated as failure, so a hallway always counts as
			// a successful expansion.
			return true;
		}

		public override void MarkAsExpansionSeed( int x, int y, int iRoomNum )
		{
			// Positions off the map are ignored.
			WorldTile thisTile = GetTile( x, y );
			if ( thisTile == null )
				return;

			MarkAsExpansionSeed( ref thisTile, iRoomNum );
		}

		public override void MarkAsExpansionSeed( ref WorldTile thisTile, int iRoomNum )
		{
			// A tile already in SeedTiles keeps its current owner and is not added twice.
			if ( ( SeedTiles.Contains( thisTile ) == true ) )
				return;

			thisTile.iOwningRoom = iRoomNum;

			SeedTiles.Add( thisTile );
		}

		public override void MarkAsExpansionSeed( LocValue vHere, int iRoomNum )
		{
			WorldTile thisTile = GetTile( vHere );
			if ( thisTile == null )
				return;

			MarkAsExpansionSeed( ref thisTile, iRoomNum );
		}
	}
}
