/*
 * Builds a 53×53 crypt floor from a 7×7 grid of 7-tile blocks. Each block is stamped from a random
 * template in theGame.cryptAreaBlocks whose exits agree with its neighbours. Growth starts at the
 * centre block and runs first-in first-out: BuildCryptBlock stamps a block, then
 * AlertBlockToNeighboringEntrance wakes each neighbour and queues it in activatedEdgeBlocks only
 * when the new block opens toward it. Whole layouts are regenerated until at least 20 blocks get
 * built. After that come encounters, the boss arena or down stairs, champions and the up stairs.
 * The parent graveyard's gazetteer id is saved with the level and marked cleared when the boss
 * dies.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public class dmDungeonLevel_Crypt : dmDungeonLevel
	{
		/// <summary>
		/// One block per grid cell in row-major order, so index = row * 7 + column; block 24 is the
		/// centre cell.
		/// </summary>
		dmCryptBlock[] areaBlocks;
		const int maxrows = 7;
		const int maxcols = 7;
		/// <summary>
		/// Block width in tiles; with the grid starting at tile 2, blocks cover tiles 2 to 50 on
		/// each axis.
		/// </summary>
		const int blocksize = 7;

		/// <summary>
		/// Awake, unbuilt blocks that a built neighbour opens into; GenerateWorld always builds
		/// entry 0, so blocks are laid out in the order they were queued.
		/// </summary>
		List<int> activatedEdgeBlocks;
		/// <summary>
		/// Blocks stamped in the current attempt; an attempt ending below 20 is discarded and
		/// retried.
		/// </summary>
		int iNumberOfBuiltAreas;

		/// <summary>
		/// Corner of the block chosen for the boss, also the 7×7 area searched for the down stairs.
		/// </summary>
		public LocValue bossArenaNWCorner;

		/// <summary>
		/// Props spawned while stamping blocks, kept so a rejected attempt can remove them before
		/// the next one.
		/// </summary>
		List<dmActor> actorsBuiltDuringBlockLayout;

		/// <summary>
		/// Inherited unchanged by deeper crypt floors, so every floor points at the same graveyard
		/// entry.
		/// </summary>
		public int gdeIDOfParentGraveyard;

		public override void WriteToBinaryFile( ref System.IO.BinaryWriter w )
		{
			// Written ahead of the base data, so ReadFromBinaryFile must read it first.
			w.Write( gdeIDOfParentGraveyard );
			base.WriteToBinaryFile( ref w );
		}

		public override void ReadFromBinaryFile( ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion )
		{
			gdeIDOfParentGraveyard = r.ReadInt32();

			base.ReadFromBinaryFile( ref r, _theGame, SavedVersion );
		}

		public override void InitializeFromData( dmGame theGame )
		{
			iWorldSizeX = 53;
			iWorldSizeY = 53;
			iMaxTiles = ( iWorldSizeX * iWorldSizeY );

			areaBlocks = new dmCryptBlock[( maxrows * maxcols )];
			int blockcounter = 0;
			// Corners step by 7 from tile 2: 2, 9, 16, 23, 30, 37, 44 on each axis.
			for ( int row = 2; row < ( 2 + ( maxrows * blocksize ) ); row += blocksize ) {
				for ( int col = 2; col < ( 2 + ( maxcols * blocksize ) ); col += blocksize ) {
					areaBlocks[ blockcounter ] = new dmCryptBlock( blockcounter, new LocValue( col, row ) );
					blockcounter++;
				}
			}

			activatedEdgeBlocks = new List<int>();

			base.InitializeFromData( theGame );
		}

		public override void GenerateWorld( int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat )
		{
			iNumberOfBuiltAreas = 0;

			actorsBuiltDuringBlockLayout = new List<dmActor>();

			theGame = _theGame;
			// The level being left is the parent: a graveyard supplies its own id, a crypt passes
			// on the one it inherited, and anything else leaves the field unchanged.
			if ( ( theGame.theCurrentLevel != null ) && ( theGame.theCurrentLevel is dmDungeonLevel ) ) {
				if ( theGame.theCurrentLevel is dmOutdoorGraveyard ) {
					dmOutdoorGraveyard parent = (dmOutdoorGraveyard)theGame.theCurrentLevel;

					gdeIDOfParentGraveyard = parent.myGDE.id;
				} else if ( theGame.theCurrentLevel is dmDungeonLevel_Crypt ) {
					dmDungeonLevel_Crypt parentcrypt = (dmDungeonLevel_Crypt)theGame.theCurrentLevel;

					gdeIDOfParentGraveyard = parentcrypt.gdeIDOfParentGraveyard;
				}
			}

			// Each pass draws a fresh seed from theGame.rand, rebuilds the base map and grows from
			// the centre until the queue empties; a layout that closes off before 20 blocks
			// triggers another pass.
			while ( iNumberOfBuiltAreas < 20 ) {


				// Props from the previous pass would otherwise stay behind on a map that is about
				// to be rebuilt.
				foreach ( dmActor a in actorsBuiltDuringBlockLayout ) {
					if ( a != null ) {
						a.RemoveMeFromGame( theGame );
					}
				}
				actorsBuiltDuringBlockLayout = new List<dmActor>();

				iNumberOfBuiltAreas = 0;
				WorldGenSeed = _theGame.rand.Next();

				DoBaseGenerateWorldFunctionsForDungeon( WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat );
				GenerateClearDungeonBaseMap( dunData.terrainTileTypes[ 27 ] );

				// Row 3, column 3: the centre block, index 24, whose corner is (23, 23).
				int initialcorridorblock = ( 3 * 7 ) + 3;

				ActivateBlock( initialcorridorblock );

				dmCryptBlock chosenblock = areaBlocks[ initialcorridorblock ];

				activatedEdgeBlocks.Add( initialcorridorblock );

				// BuildCryptBlock removes the block it builds from the queue and appends
				// neighbours reached through open exits, so the loop ends once no open exit leads
				// to an unbuilt block.
				while ( activatedEdgeBlocks.Count > 0 ) {
					BuildCryptBlock( activatedEdgeBlocks[ 0 ] );
				}
			}

			WorldTile PlayerSafeHavenTile = null;
			// Each built block's centre tile (corner + 3) gets an encounter when a 1d100 roll is
			// under 70, and a second one when a further roll is under 50.
			foreach( dmCryptBlock cb in areaBlocks ) {
				if (cb.bClaimedAndUnchangeable) {
					if ( dmUtilities.RollDice( "1d100" ) < 70 ) {
						PlayerSafeHavenTile = GetTile( cb.nwCorner.X + 3, cb.nwCorner.Y + 3 );

						if ( PlayerSafeHavenTile != null ) {
							dmUtilities.PlaceEncounterInArea( dunData.strEncounterTable, PlayerSafeHavenTile, 3, 3, this );

							if ( dmUtilities.RollDice( "1d100" ) < 50 ) {
								dmUtilities.PlaceEncounterInArea( dunData.strEncounterTable, PlayerSafeHavenTile, 3, 3, this );
							}
						}
					}
				}
			}

			dmCryptBlock bossBlock = null;
			int bestX = 0;
			// Takes the built block with the largest corner X whose corner is at least 16 tiles
			// from the north, east and south edges; with >=, a later block in the same column
			// wins, so ties go south. With a 53-tile world that allows corner X up to 30 and Y of
			// 16, 23 or 30, and the always-built centre block (23, 23) qualifies.
			foreach (dmCryptBlock cb in areaBlocks ) {
				if ( cb.bClaimedAndUnchangeable && ( cb.nwCorner.X <= ( WorldSizeX - 16 - 1 ) ) && ( cb.nwCorner.Y >= 16 ) && ( cb.nwCorner.Y <= ( WorldSizeY - 16 - 1 ) ) && ( cb.nwCorner.X >= bestX ) ) {
					bossBlock = cb;
					bestX = cb.nwCorner.X;
				}
			}

			bossArenaNWCorner = bossBlock.nwCorner;

			// The last floor of the gazetteer entry gets the boss arena; earlier floors get down
			// stairs inside the chosen block instead.
			if ( floorNum >= myGDE.numFloors ) {
				dmRoom_CryptBossArena bossArena = new dmRoom_CryptBossArena();
				CreateBossArea();
			}else{
				CreateStairsDownRoom();
			}

			// 1d4 champions, plus 2 when the tested class-feature bit is set.
			int ItemHolders = dmUtilities.RollDice("1d4");
			if ( theGame.dungeonMans != null && ( theGame.dungeonMans.enabledClassFeatures & 524288ul ) != 0ul ) {
				ItemHolders += 2;
			}
			CreateRandomChampions( ItemHolders );
				bRandomChampionSpawned = true;

			// (4, 25) lies in the west block of row 3; BuildUpStairway forces it and the tile east
			// of it to floor.
			BuildUpStairway( new LocValue( 4, 25 ) );
			BuildPyresForEachFallenDungeonmans();

			FinalizeDownStairwellCount();

			CreateCymeroRenderDataForTiles();

			GenerateRenderTiles();
		}

		/// <summary>
		/// Marks the parent graveyard's entry cleared and its boss defeated, skipping that if the
		/// lookup returns null, then requests a save after the update.
		/// </summary>
		public override void OnBossKilled( dmMonster boss ) {
			base.OnBossKilled( boss );

			GazetteerDungeonEntry g = (GazetteerDungeonEntry)dmGazetteer.GetLocationEntry( gdeIDOfParentGraveyard );

			if ( g != null ) {
				g.status = LocationStatus.cleared;
				g.bBossDefeated = true;
				g.bAreaCleared = true;
			}

			theGame.bSaveGameDataAfterUpdate = true;
		}

		/// <summary>
		/// Empty override: crypt floors get no wall or floor variant pass.
		/// </summary>
		public override void ApplyWallAndFloorVariants()
		{
		}

		void CreateStairsDownRoom()
		{
			// Tries up to 1000 random tiles inside the 7×7 boss block; the first existing,
			// non-wall, empty tile gets the stairs, and if every try fails no down stairs are
			// built.
			for ( int i = 0; i < 1000; i++ ) {
				int rx = dmUtilities.RandomInt() % 7;
				int ry = dmUtilities.RandomInt() % 7;

				LocValue pos = new LocValue( bossArenaNWCorner.X + rx, bossArenaNWCorner.Y + ry );

				WorldTile thisTile = GetTile( pos );

				if ( ( thisTile != null ) && ( thisTile.IsWall() == false ) && ( thisTile.IsEmpty() == true ) ) {
					BuildDownStairway( pos );
					return;
				}
			}
		}

		void CreateBossArea()
		{
			strSpecialRoomClass = "dmRoom_CryptBossArena";
			dmRoom_CryptBossArena bossArena = new dmRoom_CryptBossArena();
			bossArena.iRoomDepthFromEntrance = 0;
			bossArena.iRoomID = 0;
			bossArena.strClassNameForSaving = strSpecialRoomClass;
			bossArena.CreateSpecialRoomType( iWorldSizeX, iWorldSizeY, this );
			ListOfRooms = new List<dmDungeonRoom>();
			ListOfRooms.Add( bossArena );
			iRoomCount = 1;
		}

		/// <summary>
		/// Collects every template index whose exits satisfy both masks and picks one at random; if
		/// none match, the modulo by a zero count throws.
		/// </summary>
		dmCryptAreaInfo GetRandomAreaInfoThatMeetsTheseRequirements( int mustHaveExits, int cannotHaveExits )
		{
			List<int> PossibleIndexes = new List<int>();

			for ( int index = 0; index < theGame.cryptAreaBlocks.Count; index++ ) {
				if ( theGame.cryptAreaBlocks[ index ].MatchesConditions( mustHaveExits, cannotHaveExits ) == true ) {
					PossibleIndexes.Add( index );
				}
			}

			return theGame.cryptAreaBlocks[ PossibleIndexes[ dmUtilities.RandomInt() % ( PossibleIndexes.Count ) ] ];
		}

		void BuildCryptBlock( int iCryptBlockID )
		{
			dmCryptBlock chosenblock = areaBlocks[ iCryptBlockID ];

			dmCryptAreaInfo chosenAreaInfo = GetRandomAreaInfoThatMeetsTheseRequirements( chosenblock.openedExits, chosenblock.blockedExits );

			chosenblock.areaInfo = chosenAreaInfo;
			TurnAreaInfoIntoGameTiles( chosenAreaInfo, chosenblock.nwCorner );

			// The template's link flags become the block's exits: set bits are open, every other
			// bit (via ~) is blocked, and none stay undecided.
			int newBlockedExits = chosenAreaInfo.GetAreaLinkFlags();
			chosenblock.openedExits = newBlockedExits;
			chosenblock.blockedExits = ~newBlockedExits;
			chosenblock.unusedExits = 0;

			// dir 0–3 becomes compass value dir * 2 and exit bit 2^dir, matching the N=1, E=2,
			// S=4, W=8 bits ActivateBlock uses. Example: flags 5 open N and S, so the E and W
			// neighbours are told their facing entrance is blocked.
			for ( int dir = 0; dir < 4; dir++ ) {
				int neighborID = GetNeighborBlockID( iCryptBlockID, (CompassDirection)( dir * 2 ) );

				if ( neighborID != -1 ) {
					bool blocked = ( ( chosenblock.openedExits & ((int)Math.Pow( 2, dir )) ) == 0 );
					AlertBlockToNeighboringEntrance( neighborID, (CompassDirection)( dir * 2 ), blocked );
				}
			}

			if ( activatedEdgeBlocks.Contains( iCryptBlockID ) ) {
				activatedEdgeBlocks.Remove( iCryptBlockID );
			}

			// Claimed blocks are ignored by AlertBlockToNeighboringEntrance, so later neighbours
			// cannot change their exits.
			chosenblock.bClaimedAndUnchangeable = true;
			iNumberOfBuiltAreas++;
		}

		/// <summary>
		/// Sleeping neighbours are woken first so their map-edge exits get blocked, and built ones
		/// are left alone. The entrance that is set faces back toward the caller, so a connection
		/// heading N sets the neighbour's S entrance. Only open connections queue a block, so a
		/// block reached only through blocked exits stays awake but unbuilt.
		/// </summary>
		void AlertBlockToNeighboringEntrance( int ourID, CompassDirection connectDir, bool bBlocked )
		{
			dmCryptBlock block = areaBlocks[ ourID ];

			if ( block.bAwake == false ) {
				ActivateBlock( ourID );
			}else if ( block.bClaimedAndUnchangeable == true ) {
				return;
			}

			switch ( connectDir ) {
				case CompassDirection.CD_N:
					block.SetEntranceOpenOrBlocked( CompassDirection.CD_S, bBlocked );
					break;
				case CompassDirection.CD_S:
					block.SetEntranceOpenOrBlocked( CompassDirection.CD_N, bBlocked );
					break;
				case CompassDirection.CD_E:
					block.SetEntranceOpenOrBlocked( CompassDirection.CD_W, bBlocked );
					break;
				case CompassDirection.CD_W:
					block.SetEntranceOpenOrBlocked( CompassDirection.CD_E, bBlocked );
					break;
			}

			if ( ( bBlocked == false ) && ( activatedEdgeBlocks.Contains( ourID ) == false ) ) {
				activatedEdgeBlocks.Add( ourID );
			}
		}

		/// <summary>
		/// Row-major lookup returning -1 off the grid: from block 24, N is 17, S is 31, E is 25 and
		/// W is 23; block 6 has no E neighbour because 6 % 7 == 6.
		/// </summary>
		int GetNeighborBlockID( int baseBlockID, CompassDirection dir )
		{
			switch ( dir ) {
				case CompassDirection.CD_N:
					if ( baseBlockID < maxcols ) {
						return -1;
					}else{
						return baseBlockID - maxcols;
					}
				case CompassDirection.CD_S:
					if ( baseBlockID + maxcols >= ( maxcols * maxrows ) ) {
						return -1;
					} else {
						return baseBlockID + maxcols;
					}
				case CompassDirection.CD_E:
					if ( ( baseBlockID % maxcols ) == ( maxcols - 1 ) ) {
						return -1;
					} else {
						return baseBlockID + 1;
					}
				case CompassDirection.CD_W:
					if ( ( baseBlockID % maxcols ) == 0 ) {
						return -1;
					} else {
						return baseBlockID - 1;
					}
				default:
					throw new Exception( "Can't pass a direction into GetNeighborBlock that isn't N,E,S or W." );
			}
		}
		/// <summary>
		/// Exits facing off the grid are OR-ed into blockedExits and the rest into unusedExits.
		/// unusedExits is rebuilt from zero, but blockedExits keeps bits set by earlier alerts.
		/// </summary>
		private void ActivateBlock( int blockID )
		{
			dmCryptBlock cryptblock = areaBlocks[ blockID ];

			cryptblock.unusedExits = 0;

			if ( this.GetNeighborBlockID( blockID, CompassDirection.CD_N ) == -1 ) {
				cryptblock.blockedExits |= 1;
			} else {
				cryptblock.unusedExits |= 1;
			}

			if ( this.GetNeighborBlockID( blockID, CompassDirection.CD_E ) == -1 ) {
				cryptblock.blockedExits |= 2;
			} else {
				cryptblock.unusedExits |= 2;
			}

			if ( this.GetNeighborBlockID( blockID, CompassDirection.CD_S ) == -1 ) {
				cryptblock.blockedExits |= 4;
			} else {
				cryptblock.unusedExits |= 4;
			}

			if ( this.GetNeighborBlockID( blockID, CompassDirection.CD_W ) == -1 ) {
				cryptblock.blockedExits |= 8;
			} else {
				cryptblock.unusedExits |= 8;
			}

			cryptblock.bAwake = true;
		}

		protected override int BuildUpStairway( LocValue location )
		{
			// Forces floor under the stairs and one tile east, whatever the block templates put
			// there.
			ChangeTileToArchetype( location.X, location.Y, TerrainType.TT_FLOOR, false );
			ChangeTileToArchetype( location.X + 1, location.Y, TerrainType.TT_FLOOR, false );
			if(floorNum != 1 )
				return base.BuildUpStairway( location );

			// On floor 1 the gateway leads back to the level loaded during generation, the one
			// entered from. If that level is theWorld it sends to the overworld; otherwise it
			// stores that level's generation and world archetypes.
			dmGateway gw = (dmGateway)( theGame.SpawnActorFromArchetype( "default_gateway" ) );

			if ( dunData.stairsUpSprite != null && ( dunData.stairsUpSprite != "none" ) ) {
				gw.AssignSprite( dunData.stairsUpSprite );
			}

			gw.bSendToOverworld = false;
			gw.levelName = theGame.theCurrentLevel.levelName;
			gw.saveName = theGame.theCurrentLevel.saveName;
			gw.Location = location;
			gw.iDestinationFloor = 1;
			gw.direction = GatewayDirection.up;
			AddObjectToTile( gw, GetTile( gw.Location ) );

			if ( stairsUp == null ) {
				stairsUp = new List<dmGateway>();
			}

			// The gateway id is its index in stairsUp.
			gw.gatewayIdForLevel = stairsUp.Count;
			if ( theGame.theCurrentLevel == theGame.theWorld ) {
				gw.bSendToOverworld = true;
			}else{
				gw.areaGenerationData = theGame.theCurrentLevel.genData.ArchetypeName;
				gw.worldArchetypeToLoad = theGame.theCurrentLevel.genData.worldArchetype;
			}

			stairsUp.Add( gw );

			return gw.gatewayIdForLevel;
		}

		void TurnAreaInfoIntoGameTiles( dmCryptAreaInfo cai, LocValue nwcorner )
		{
			// Templates are read from index 1, so areaData[0] is skipped and 49 characters fill
			// the 7×7 block row by row.
			int charcounter = 1;
			TerrainType tilethen = TerrainType.TT_DUNGEON_BASE;
			LocValue buildpos = new LocValue(0,0);
			string prop = "";

			bool bSelectRandomObject = false;
			for ( int y = 0; y < maxrows; y++ ) {
				for ( int x = 0; x < maxcols; x++ ) {
					buildpos.X = nwcorner.X + x;
					buildpos.Y = nwcorner.Y + y;

					// An unlisted character keeps the previous cell's terrain, or dungeon base on
					// the first cell, because tilethen is not reset.
					switch( cai.areaData[ charcounter ] ) {
						case '#':
							tilethen = TerrainType.TT_WALL;
							break;
						case '.':
							tilethen = TerrainType.TT_FLOOR;
							break;
						case 'D':
							tilethen = TerrainType.TT_FLOOR;
							prop = this.dunData.doorType;
							break;
						case 'S':
							tilethen = TerrainType.TT_FLOOR;
							prop = "graveyard_statue";
							break;
						case 'P':
							tilethen = TerrainType.TT_FLOOR;
							prop = "mysterious_pool";
							break;
						case 'C':
							tilethen = TerrainType.TT_FLOOR;
							prop = "stone_coffin";
							break;
						case '?':
							tilethen = TerrainType.TT_FLOOR;
							bSelectRandomObject = true;
							break;		
					}
					ChangeTileToArchetype( buildpos.X, buildpos.Y, tilethen, false );

					if ( bSelectRandomObject == true ) {
						// '?' cells roll on crypt_random_object_table: "treasure" drops an item
						// from the area's master treasure table on the tile, and any other result
						// is spawned as a prop.
						string randomobject = dmUtilities.RollOnTable("crypt_random_object_table", 0);

						if ( randomobject == "treasure" ) {
							dmUtilities.GenerateItemFromMasterTable( this.dunData.masterAreaTreasureTable, DetermineThreatFromLocation( buildpos ), GetTile(buildpos), null, GetTile(buildpos), this, null );
						} else {
							prop = randomobject;
						}

						bSelectRandomObject = false;
					}

					if ( prop != "" ) {
						// Every prop is recorded for removal on retry; containers take their
						// treasure rank from the tile's threat and hold 1d2 items.
						dmActor newprop = SpawnActorProp( buildpos, prop );
						actorsBuiltDuringBlockLayout.Add( newprop );

						if ( newprop is dmContainer ) {
							dmContainer cont = ( (dmContainer)newprop );
							cont.iTreasureRank = DetermineThreatFromLocation( cont.Location );
							cont.numItems = dmUtilities.RollDice("1d2");
							cont.treasureTable = this.dunData.masterAreaTreasureTable;
                        }
					}
					// Reset so the next cell spawns nothing unless its character sets a prop.
					prop = "";

					charcounter++;
				}
			}
		}

		/// <summary>
		/// Floor 1 returns the level name stored on the first up gateway; deeper floors append the
		/// floor above, so floor 3 of "Crypt" gives "Crypt B2F".
		/// </summary>
		public override string GetNameOfPreviousFloor()
		{
			if ( floorNum == 1 ) {
				return stairsUp[ 0 ].levelName;
			}else{
				return levelName+" B"+(floorNum-1)+"F";
			}
		}
	}
}
