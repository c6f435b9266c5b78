/*
 * Builds a dungeon floor by growing it outward from one seed room. GenerateWorld places a normal
 * or special seed room. TryExpanding then keeps picking a tile from SeedTiles, the frontier of
 * expansion seeds left around rooms and hallways, and grows a baked room, a hallway or a hidden
 * room from it. During growth the shared lists SeedTiles, TreasureTiles, ListOfRooms and
 * ListOfHalls fill up. Afterwards the level picks start and end rooms, builds stairs, populates
 * rooms, adds traps, champions, extra doors and an optional exiled chest, and then turns leftover
 * seeds, hallways and blank base into final walls and floors. InitializeFromData has to run before
 * GenerateWorld, because it creates the lists this class grows into and sets the expansion limits.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace DungeonMans
{
	// The 'Structured' type of level, in which we take a sparse number of rooms
	// and 'expand' them until we run out of space in the dungeon.

	// These levels can have monsters, doors, out-of-the-way treasure, and special rooms.

	public class dmDungeonLevel_Structured : dmDungeonLevel
	{
		/// <summary>
		/// Bit mask tested against the player's enabledClassFeatures; a nonzero result marks the
		/// run as a daily challenge, which raises the champion odds and count in GenerateWorld.
		/// </summary>
		private const ulong DAILY_CHALLENGE_FEATURE = 524288ul;

		/// <summary>
		/// Frontier of TT_DUNGEON_EXPANSION_SEED tiles, each carrying the ID of the room or hall
		/// that made it. TryExpanding draws from this list at random. A seed is removed once a door
		/// is placed on it, and the Contains checks on insert keep each tile in the list at most
		/// once.
		/// </summary>
		protected List<WorldTile> SeedTiles;
		/// <summary>
		/// Tiles marked 't' in baked rooms. CreateTreasureChestInRoom tries these first before
		/// falling back to any free space in the room.
		/// </summary>
		protected List<WorldTile> TreasureTiles;

		/// <summary>
		/// Number of successful expansions GenerateWorld aims for in its main growth loop; set per
		/// floor in InitializeFromData.
		/// </summary>
		protected int MAX_FLOOR_SECTIONS;
		/// <summary>
		/// Cap on failed TryExpanding calls for each growth phase, so a map with no room left to
		/// grow still ends its loops.
		/// </summary>
		protected int MAX_FAILED_EXPANSIONS;

		/// <summary>
		/// Sizes the square world from the floor number, creates the room, hall, seed and treasure
		/// lists, and sets the growth limits, then hands off to the base initialization.
		/// </summary>
		public override void InitializeFromData(dmGame theGame)
		{
			iRoomCount = 1;

			// Resize the area based on the floor and the threat.
			iWorldSizeX = 30 + 10 * floorNum;
			iWorldSizeY = 30 + 10 * floorNum;

			iActualThreat = DetermineThreatFromLocation(0, 0);
			// Above threat 7 each side grows by another 20 per floor. On floor 3 the side is first
			// 30 + 30 = 60, then 60 + 60 = 120 tiles.
			if (iActualThreat > 7)
			{
				iWorldSizeX += 20 * floorNum;
				iWorldSizeY += 20 * floorNum;
			}

			// The world has to be created at its final size here, since everything after this
			// indexes tiles by iWorldSizeX.
			InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);

			ListOfRooms = new List<dmDungeonRoom>();
			ListOfHalls = new List<dmDungeonHall>();

			SeedTiles = new List<WorldTile>();
			TreasureTiles = new List<WorldTile>();

			// How many rooms and halls we try to grow on this floor.

			MAX_FLOOR_SECTIONS = 11 + dmUtilities.RollDice(floorNum.ToString() + "d4");
			// Failures are counted separately from successes, so this only bounds how long a
			// crowded map keeps retrying.
			MAX_FAILED_EXPANSIONS = 10000;

			// Harder Dungeons can have a bit more floorspace for some extra challenge.
			if (iActualThreat > 7)
			{
				// Worked example: on floor 2 with dice showing 3 and 4, MAX_FLOOR_SECTIONS is 11 +
				// 7 = 18; above threat 7 it gains (int)(18 * 0.20) = 3, for 21 in all.
				MAX_FLOOR_SECTIONS += (int)(MAX_FLOOR_SECTIONS * 0.20);
			}

			WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;

			base.InitializeFromData(theGame);
		}

		/// <summary>
		/// After a saved map loads, rebuilds each TT_FLOOR4 tile from the TT_PATH1 archetype and
		/// then puts its terrain type back. These tiles keep the path tile's data while still
		/// reading as FLOOR4 to CreateSingleRenderTile.
		/// </summary>
		public override void PostLoadMapCleanup(dmGame theGame)
		{
			for (int iCountTile = 0; iCountTile < iMaxTiles; ++iCountTile)
			{
				WorldTile loopTile = GetTile(iCountTile);

				if (loopTile == null) continue;

				if (loopTile.iTerrain == TerrainType.TT_FLOOR4)
				{
					// Get the original 'round' tile that these FLOOR4s borrow their tall geometry from.
					ChangeTileToArchetype(ref loopTile, TerrainType.TT_PATH1, true);
					// ChangeTileToArchetype overwrote the terrain with TT_PATH1, so the FLOOR4
					// type must be restored or the tile would lose its wooden render treatment.
					loopTile.iTerrain = TerrainType.TT_FLOOR4;
				}
			}

			base.PostLoadMapCleanup(theGame);

			// Set again after the base cleanup so this level type always ends up with wandering
			// monsters, whatever the base call left.
			WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;
		}

		/// <summary>
		/// Returns the class name of a special room to use as the seed room, the marker
		/// "exiled_chest", or an empty string. On the last floor of a finite dungeon it always
		/// returns a boss arena or an unfinished floor; other floors only get a special result at
		/// threat 3 or more, with a 1 in 10 chance.
		/// </summary>
		public virtual string DetermineSpecialRoomTypeOnFloorIfAny()
		{
			string strRoomName = "";

			if (!dmFiniteDungeon.bInfiniteDungeonMode)
			{
				if (floorNum == myGDE.numFloors || theGame.bNextAreaOnlyHasOneFloor)
				{
					// The dungeon_end_early modifier is a percent chance. A roll of 1d100 at or
					// under it swaps the boss arena for the unfinished floor room, and a chance of
					// 0 always yields the arena.
					int iPay2LoseChance = dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_end_early);
					if (iPay2LoseChance > 0 && (dmUtilities.RollDice("1d100") <= iPay2LoseChance))
					{
						strRoomName = "dmRoom_UnfinishedFloor";
					}
					else
					{
						strRoomName = "dmRoom_BossArena";
					}

					return strRoomName;
				}
			}

			// At threat 3 or more, a 1d10 roll of 1 picks one of three features with equal odds.
			// Each feature also queues a dungeon sense message hinting at it.
			if (DetermineThreatFromLocation(0, 0) >= 3 && dmUtilities.RollDice("1d10") <= 1)
			{
				switch (dmUtilities.RollDice("1d3"))
				{
					case 1:
						strRoomName = "dmRoom_DungeonArmory";
						AddDungeonSenseMessage("The hallways are warmer than you'd expect, and there's the ringing of " +
							"metal on metal echoing in the distance.", 30);
						break;

					case 2:
						strRoomName = "dmRoom_DungeonLibrary";
						AddDungeonSenseMessage("You catch the musty scent of old paper and worn leather...", 30);
						break;

					case 3:
						// Not a room class. GenerateWorld catches this value, clears it and places
						// an exiled chest prop after the map is built.
						strRoomName = "exiled_chest";
						AddDungeonSenseMessage("What fortunes are left behind by those thrown into exile?", 30);
						break;
				}
			}

			return strRoomName;
		}

		/// <summary>
		/// Builds the whole floor in a fixed order: base canvas, seed room, main growth, secret
		/// rooms, teleport traps, seed and wall cleanup, start room and stairs, room depth, stairs
		/// down, population, trap halls, champions, terrain finalization, extra doors, the exiled
		/// chest, and finally wall variants and render tiles. Later steps depend on earlier ones,
		/// for example extra doors need the final walls.
		/// </summary>
		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

			// Set up a blank canvas
			GenerateClearDungeonBaseMap(dunData.terrainTileTypes[(int)(TerrainType.TT_DUNGEON_BASE)]);

			// On the last floor, the dungeon may end early with an unfinished floor.
			if (myGDE != null && myGDE.numFloors == _floorNum)
			{
				// On the last floor a separate end-early roll can replace the whole layout with
				// the small unfinished room. When it does, the method returns at once and nothing
				// below runs.
				int iEndEarlyChance = dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_end_early);
				if (iEndEarlyChance > 0 && dmUtilities.RollDice("1d100") <= iEndEarlyChance)
				{
					GenerateUnfinishedDungeonRoom();
					return;
				}
			}

			// Create rooms from which we grow the rest of the dungeon.

			// Create the 'seed room'.
			dmDungeonRoom firstSeedRoom = null;

			// The plain seed room is 8 by 8. Its corner is drawn from 0 up to the world size minus
			// 8 so that the whole room fits inside the map.
			int iStartRoomX = 8;
			int iStartRoomY = 8;

			int iMaximumXZone = iWorldSizeX - iStartRoomX;
			int iMaximumYZone = iWorldSizeY - iStartRoomY;

			int X = dmUtilities.RandomInt() % iMaximumXZone;
			int Y = dmUtilities.RandomInt() % iMaximumYZone;

			strSpecialRoomClass = DetermineSpecialRoomTypeOnFloorIfAny();
			bool bIsExiledRoom = false;
			// The exiled chest choice is stored in a flag and the class name is cleared, so the
			// code below builds an ordinary seed room instead of trying to instantiate a class by
			// that name.
			if (strSpecialRoomClass == "exiled_chest")
			{
				bIsExiledRoom = true;
				strSpecialRoomClass = "";
			}

			dmDungeonRoom specialBossRoom = null;
			// A special room class is found by name in the DungeonMans namespace through
			// reflection, so the string from DetermineSpecialRoomTypeOnFloorIfAny must name a real
			// dmDungeonRoom subclass. The class name is stored for saving so that the same type
			// can be recreated on load.
			if (!String.IsNullOrEmpty(strSpecialRoomClass))
			{
				// Original save structure absolutely assumes we're focused on the seed room being 0, 0 so do that for now.
				specialBossRoom = (dmDungeonRoom)Activator.CreateInstance(null, "DungeonMans." + strSpecialRoomClass).Unwrap();
				specialBossRoom.iRoomDepthFromEntrance = 0;
				specialBossRoom.iRoomID = 0;

				specialBossRoom.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);

				specialBossRoom.strClassNameForSaving = strSpecialRoomClass;

				// The seed room is always at index 0 with ID 0. Rooms built later take iRoomCount
				// as their ID just before being appended, which keeps the ID equal to the list
				// index used by ListOfRooms[iOwningRoom] lookups.
				ListOfRooms.Add(specialBossRoom);
				iRoomCount = 1;
			}
			else
			{
				firstSeedRoom = new dmDungeonRoom();

				// Original save structure absolutely assumes we're focused on the seed room being 0, 0 so do that for now.
				firstSeedRoom.iRoomDepthFromEntrance = 0;
				firstSeedRoom.iRoomID = 0;

				BuildRoom(X, Y, iStartRoomX, iStartRoomY, theGame, TerrainType.TT_FLOOR, ref firstSeedRoom);
				ListOfRooms.Add(firstSeedRoom);
				iRoomCount = 1;
			}

			// See MAX_FLOOR_SECTIONS for the maximum number of rooms and hallways that we can have.

			int iExpandsComplete = 0;
			int iFailedExpansions = 0;

			// Main growth: each success counts toward MAX_FLOOR_SECTIONS and each failure toward
			// MAX_FAILED_EXPANSIONS, and the loop stops at whichever limit comes first.
			while (iExpandsComplete < MAX_FLOOR_SECTIONS && iFailedExpansions < MAX_FAILED_EXPANSIONS)
			{
				if (TryExpanding(false))
				{
					iExpandsComplete++;
				}
				else
				{
					iFailedExpansions++;
				}
			}

			int iSecretSectionsComplete = 0;
			iFailedExpansions = 0;

			// A random number of hidden secret rooms, at most three.

			int iMaximumSecretSections = dmUtilities.RollDice("1d6") - 3;

			// 1d6 - 3 gives -2 to 3, so about half of all floors get no secret room. Here every
			// attempt counts against the failure cap, including the successful ones.
			while (iFailedExpansions < MAX_FAILED_EXPANSIONS && iSecretSectionsComplete < iMaximumSecretSections)
			{
				iFailedExpansions++;

				if (TryExpanding(true))
				{
					iSecretSectionsComplete++;
				}
			}

			// Above threat level 5, threaten players with up to two teleport traps in the dungeon.

			if (DetermineThreatFromLocation(0, 0) > 5)
			{
				int iSanityForTeleports = 0;
				// 1d3 - 1 gives 0 to 2 traps. Each candidate must be a free, empty TT_FLOOR tile,
				// and the loop stops after 10000 random draws even if traps remain to be placed.
				int iTeleportsRemainingToMake = dmUtilities.RollDice("1d3-1");

				while (iTeleportsRemainingToMake > 0 && iSanityForTeleports < 10000)
				{
					iSanityForTeleports++;

					int iTileToTest = dmUtilities.RandomInt() % iMaxTiles;
					WorldTile tileToTest = GetTile(iTileToTest);
					// Find a free space that isn't occupied by a special room.
					if (tileToTest != null
						&& tileToTest.iTerrain == TerrainType.TT_FLOOR
						&& !tileToTest.bNotFreeSpaceOrStairs && tileToTest.IsEmpty())
					{
						// The range checks guard the list lookup: tiles owned by no room
						// (negative) or by an ID past the list still qualify, while tiles in rooms
						// with a purpose are skipped.
						if (tileToTest.iOwningRoom < 0 || tileToTest.iOwningRoom >= ListOfRooms.Count || !ListOfRooms[tileToTest.iOwningRoom].bHasPurpose)
						{
							CreateTrapTeleportalFromHereToSomewhere(tileToTest.Location);

							iTeleportsRemainingToMake--;
						}
					}
				}
			}

			// Now go back and clean up the data a little.

			foreach (dmDungeonRoom rm in ListOfRooms)
			{
				// Room tiles may have been marked explored during building, so they are reset
				// before the start room is chosen.
				foreach (int roomTileRef in rm.tilesInRoom)
				{
					worldTileData[roomTileRef].bExplored = false;
				}
			}

			// Turn leftover expansion seeds into walls.

			for (int iClear = 0; iClear < iMaxTiles; iClear++)
			{
				// Seeds that never grew and existing walls are both rebuilt as full TT_WALL
				// archetypes, which turns the untouched frontier into solid wall.
				if (worldTileData[iClear].iTerrain == TerrainType.TT_DUNGEON_EXPANSION_SEED
					|| worldTileData[iClear].iTerrain == TerrainType.TT_WALL)
				{
					ChangeTileToArchetype(iClear, TerrainType.TT_WALL, true);
				}
			}

			dmDungeonRoom startRoom = ListOfRooms[0];
			// If we ended up with a special room no matter what, choose instead from the normal rooms.
			if (startRoom == specialBossRoom)
			{
				// A special seed room at index 0 is never used as the start. The +1 offset keeps
				// index 0 out of the pick, which draws from the remaining rooms.
				startRoom = ListOfRooms[(dmUtilities.RandomInt() % (ListOfRooms.Count - 1)) + 1];
			}
			LocValue validStart = new LocValue(-1, -1);

			// Keeps drawing rooms until one reports a free tile; each redraw also skips index 0.
			while (!validStart.IsValid())
			{
				validStart = startRoom.GetFreeSpaceInRoom(this);

				if (!validStart.IsValid())
				{
					startRoom = ListOfRooms[(dmUtilities.RandomInt() % (ListOfRooms.Count - 1)) + 1];
				}
			}
			startLocation = validStart;

			// Infinite mode gets no up stairway. The start location is still recorded either way.
			if (!dmFiniteDungeon.bInfiniteDungeonMode)
			{
				BuildUpStairway(validStart);
			}

			// Depths are measured from the chosen start room, which the stairs-down choice below
			// depends on.
			DetermineRoomDepth(ref startRoom);

			int iMaxRoomDepth = -1;

			for (int chkDepth = 0; chkDepth < ListOfRooms.Count; chkDepth++)
			{
				if (ListOfRooms[chkDepth].iRoomDepthFromEntrance > iMaxRoomDepth)
				{
					iMaxRoomDepth = ListOfRooms[chkDepth].iRoomDepthFromEntrance;
				}
			}

			dmDungeonRoom tempEndRoom = null;
			// Runs after the depth pass, because it puts the stairs in the deepest eligible room.
			DetermineWhatSortOfStairsDownWeUse(ref startRoom, ref tempEndRoom);

			List<dmDungeonRoom> possibleEndRooms = new List<dmDungeonRoom>();

			foreach (dmDungeonRoom checkRoom in ListOfRooms)
			{
				if (checkRoom.iRoomDepthFromEntrance == iMaxRoomDepth)
				{
					possibleEndRooms.Add(checkRoom);
				}
			}

			BuildPyresForEachFallenDungeonmans();

			// Reset the explored flags before the rooms get their content.

			for (int iCountCleanup = 0; iCountCleanup < iMaxTiles; iCountCleanup++)
			{
				worldTileData[iCountCleanup].bExplored = false;
			}

			// Connections have to be listed before population, so that PopulateRoom and the trap
			// halls see the finished room graph.
			ListAllRoomConnections();

			listOfCreaturesDuringSpawning = new List<dmCreature>();

			// Now create some themed spawns.

			for (int iLoop = 0; iLoop < ListOfRooms.Count; iLoop++)
			{
				dmDungeonRoom curRoom = ListOfRooms[iLoop];

				// Rooms with a purpose, such as special and baked challenge rooms, already have
				// their contents and are not populated again.
				if (curRoom.bHasPurpose)
				{
					continue;
				}

				PopulateRoom(ref curRoom, theGame);
			}

			// Each hall's bounding box is first marked unowned by ClearHallway, then handed to the
			// trap placer. This only happens when the level data provides a trap hall table.
			if (trapHallTable != null)
			{
				foreach (dmDungeonHall curHall in ListOfHalls)
				{
					dmDungeonLevel locLevelToPass = this;
					ClearHallway(curHall);
					dmUtilities.PlaceTrapsInThisHall(trapHallTable, curHall, theGame, ref locLevelToPass);
				}
			}

			// Random champions, more likely at higher threat and in the daily challenge.
			int iNumberOfChampions = DetermineThreatFromLocation(0, 0);
			// Champion chance in percent is 10 + 10 × threat, plus 25 for a daily challenge. At
			// threat 4 in a daily that is 50 + 25 = 75, and a 1d100 roll below 75 spawns
			// champions.
			int iChanceOfSchmuck = 10 + 10 * iNumberOfChampions;
			bool bIsDaily = false;

			// Bitwise test of a single feature flag on the current player; with no player the run
			// never counts as daily.
			if (theGame.dungeonMans != null && ((theGame.dungeonMans.enabledClassFeatures & DAILY_CHALLENGE_FEATURE) != 0ul)) { bIsDaily = true; }
			if (bIsDaily)
			{
				iChanceOfSchmuck += 25;
			}

			if (dmUtilities.RollDice("1d100") < iChanceOfSchmuck)
			{
				// 1d4 - 2 yields -1 to 2 and is raised to at least 1, so three of four rolls give
				// one champion. A daily run adds 0 to 2 more.
				int iHowManyChampions = dmUtilities.RollDice("1d4-2");
				if (iHowManyChampions < 1) iHowManyChampions = 1;

				if (bIsDaily)
				{
					iHowManyChampions += dmUtilities.RollDice("1d3-1");
				}

				CreateRandomChampions(iHowManyChampions);

				bRandomChampionSpawned = true;
			}

			// Turn hallways into floor and unused space into walls.

			for (int activateCleanup = 0; activateCleanup < iMaxTiles; activateCleanup++)
			{
				// From here on hallways are plain floor and any blank base is wall, so the extra
				// door pass below sees only final terrain.
				if (worldTileData[activateCleanup].iTerrain == TerrainType.TT_HALLWAY)
				{
					ChangeTileToArchetype(activateCleanup, TerrainType.TT_FLOOR, true);
				}
				if (worldTileData[activateCleanup].iTerrain == TerrainType.TT_DUNGEON_BASE)
				{
					ChangeTileToArchetype(activateCleanup, TerrainType.TT_WALL, true);
				}
			}

			// Knock some extra doors through walls that separate two areas.

			int iLevelEpicDoorsPlaced = 4 + floorNum * 2;
			// Aims for 4 + 2 × floor doors, for example 10 on floor 3, using at most 10000 random
			// tile draws.
			int iEpicDoorSanity = 10000;

			List<WorldTile> epicDoorListing = new List<WorldTile>();
			while (iEpicDoorSanity > 0 && iLevelEpicDoorsPlaced > 0)
			{
				iEpicDoorSanity--;

				int iCheckTile = dmUtilities.RandomInt() % iMaxTiles;
				WorldTile checkTile = GetTile(iCheckTile);
				// Only wall tiles qualify. The wall must have passable, unrelated tiles on two
				// opposite sides, either east and west or north and south.
				if (checkTile.iTerrain == TerrainType.TT_WALL)
				{
					bool rejectTile = false;
					// The tile is rejected only when both axes fail, so one good pair of opposite
					// neighbours is enough.
					if (!TestForGoodExtraDoorLocation(GetTileNeighbor(checkTile, CompassDirection.CD_E)
						, GetTileNeighbor(checkTile, CompassDirection.CD_W))
						&& !TestForGoodExtraDoorLocation(GetTileNeighbor(checkTile, CompassDirection.CD_N)
						, GetTileNeighbor(checkTile, CompassDirection.CD_S)))
					{
						rejectTile = true;
					}

					if (!rejectTile)
					{
						foreach (WorldTile testTile in epicDoorListing)
						{
							// Keeps extra doors more than 8 tiles apart (flat distance) from every
							// door already placed in this pass.
							if (testTile.Location.FlatTileDistanceFrom(checkTile.Location) <= 8)
							{
								rejectTile = true;
							}
						}
					}

					if (!rejectTile)
					{
						// The wall tile becomes floor and gets a door actor of the dungeon's door
						// type, opening a shortcut between the two sides.
						ChangeTileToArchetype(ref checkTile, TerrainType.TT_FLOOR, true);
						dmActor theDoor = theGame.SpawnActorFromArchetype(dunData.doorType);

						AddObjectToTile(theDoor, checkTile);

						epicDoorListing.Add(checkTile);

						iLevelEpicDoorsPlaced--;
					}
				}
			}

			// Up to 1001 random free tiles are tried. A tile is accepted only when it is at least
			// 5 tiles from every stair and its 5 by 5 surroundings are all present, unclipped and
			// not reserved.
			if (bIsExiledRoom)
			{
				// Pick a spot for the exiled chest. Try to avoid stairs.
				bool bExtiledChestSpawned = false;
				LocValue exiledLoot = new LocValue(-1, -1);
				int iSanityLoop = 0;
				while (!bExtiledChestSpawned && iSanityLoop <= 1000)
				{
					LocValue testLoc = GetFreeSpaceInLevel();
					iSanityLoop++;

					bool targetSpaceIsOkay = true;

					// The stair lists may be null, for example when a floor has no stairs down, so
					// each one is checked before it is scanned.
					if (stairsDown != null)
					{
						for (int iCheckDown = 0; iCheckDown < stairsDown.Count; ++iCheckDown)
						{
							if (testLoc.FlatTileDistanceFrom(stairsDown[iCheckDown].Location) < 5)
							{
								targetSpaceIsOkay = false;
							}
						}
					}
					if (stairsUp != null)
					{
						for (int iCheckUp = 0; iCheckUp < stairsUp.Count; ++iCheckUp)
						{
							if (testLoc.FlatTileDistanceFrom(stairsUp[iCheckUp].Location) < 5)
							{
								targetSpaceIsOkay = false;
							}
						}
					}
					// Reject locations near clipped or reserved tiles.
					for (int iCheckX = -2; iCheckX <= 2; iCheckX++)
					{
						// Checks the 5 by 5 block centred on the candidate. A missing tile at the
						// map edge also rejects it.
						for (int iCheckY = -2; iCheckY <= 2; iCheckY++)
						{
							WorldTile chkTile = GetTile(testLoc.X + iCheckX, testLoc.Y + iCheckY);
							if (chkTile == null || chkTile.bClipped || chkTile.bNotFreeSpaceOrStairs)
							{
								targetSpaceIsOkay = false;
							}
						}
					}

					bExtiledChestSpawned = targetSpaceIsOkay;
					if (bExtiledChestSpawned)
					{
						exiledLoot = testLoc;
					}
				}

				// If we didn't get a valid location, that's fine. Just don't have the special loot with us right now.
				if (exiledLoot.IsValid())
				{
					// Clear a 5x5 area and remove any doors in it.
					for (int checkXD = -2; checkXD <= 2; checkXD++)
					{
						// The 5 by 5 block is forced to floor and any doors in it are removed,
						// which opens the space the chest prop sits in.
						for (int checkYD = -2; checkYD <= 2; checkYD++)
						{
							WorldTile chkTile = GetTile(exiledLoot.X + checkXD, exiledLoot.Y + checkYD);
							ChangeTileToArchetype(ref chkTile, TerrainType.TT_FLOOR, true);

							foreach (dmActor checkActor in chkTile.ContainedObjects())
							{
								if (checkActor is dmDoor)
								{
									checkActor.RemoveMeFromGame(theGame);
								}
							}
						}
					}

					SpawnActorProp(exiledLoot, "exiled_chest");

				}
			}

			// These closing steps run after every terrain change above, so the variants and render
			// tiles reflect the final map.
			FinalizeDownStairwellCount();

			ApplyWallAndFloorVariants();
				
			GenerateRenderTiles();
		}

		/// <summary>
		/// Replaces a normal floor with a small closed arena. It has a 7 by 7 floor at tiles 19 to
		/// 25, short hallways pushed out from its walls, barricades, and bee encounters around the
		/// start, all on a TT_DUNGEON_ERROR canvas.
		/// </summary>
		void GenerateUnfinishedDungeonRoom()
		{
			// Set up a blank canvas

			GenerateClearDungeonBaseMap(dunData.terrainTileTypes[(int)(TerrainType.TT_DUNGEON_ERROR)]);

			// The floor loop runs from iMin up to but not including iMax, which gives 7 tiles per
			// side: 19 through 25.
			int iMin = 19;
			int iMax = 26;

			// Create 7x7 floor space.
			for (int x = iMin; x < iMax; x++)
			{
				for (int y = iMin; y < iMax; y++)
				{
					ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
				}
			}

			// (22, 22) is the centre of the 19 to 25 block. The up stairway is built here later.
			startLocation = new LocValue(22, 22);

			// Step out to the wall line around the floor space, where the hallways start.

			iMin -= 1;

			// Now create some hallways, consistent with the way we do it for all the regular dungeons.
			for (CompassDirection i = CompassDirection.CD_N; i < CompassDirection.CD_INVALID; i += 2)
			{
				// The loop steps the direction by two. The switch gives a start tile on the wall
				// line for N, E, S and W, and any other value keeps (0, 0).
				LocValue tileStart = new LocValue(0, 0);

				switch (i)
				{
					case CompassDirection.CD_N:
						// With iMin now 18, RandomInt() % 8 picks an offset, so for example an
						// offset of 3 starts the north hallway at (21, 18).
						tileStart = new LocValue(iMin + (dmUtilities.RandomInt() % (iMax - iMin)), iMin);
						break;
						
					case CompassDirection.CD_E:
						tileStart = new LocValue(iMax, iMin + (dmUtilities.RandomInt() % (iMax - iMin)));
						break;

					case CompassDirection.CD_S:
						tileStart = new LocValue(iMin + (dmUtilities.RandomInt() % (iMax - iMin)), iMax);
						break;

					case CompassDirection.CD_W:
						tileStart = new LocValue(iMin, iMin + (dmUtilities.RandomInt() % (iMax - iMin)));
						break;
				}

				// Hallways are 1 to 3 tiles long and owned by room -1, so they never link to a
				// real room ID.
				GenerateHallway(i, tileStart, dmUtilities.RollDice("1d3"), -1);

				// On a 1d10 roll of 6 or less the direction is stepped back, so the next pass uses
				// the same side again. A side can therefore get several hallways.
				if (dmUtilities.RollDice("1d10") <= 6)
				{
					i -= 2;
				}
			}

			// Hallways become floor, while base and seed tiles become wall, which seals the
			// hallway ends. Doors that GenerateHallway placed are then removed, so the arena has
			// no openings.
			for (int iCountTile = 0; iCountTile < iMaxTiles; ++iCountTile)
			{
				WorldTile loopTile = worldTileData[iCountTile];

				if (loopTile.iTerrain == TerrainType.TT_HALLWAY)
				{
					ChangeTileToArchetype(iCountTile, TerrainType.TT_FLOOR, true);
				}
				if (loopTile.iTerrain == TerrainType.TT_DUNGEON_BASE || worldTileData[iCountTile].iTerrain == TerrainType.TT_DUNGEON_EXPANSION_SEED)
				{
					ChangeTileToArchetype(iCountTile, TerrainType.TT_WALL, true);
				}

				// Remove any doors, so the area stays closed.

				foreach (dmActor scanDoors in loopTile.ContainedObjects())
				{
					if (scanDoors is dmDoor)
					{
						scanDoors.RemoveMeFromGame(theGame);
					}
				}
			}

			// The up stairway goes at the centre, even in infinite mode, unlike the normal path in
			// GenerateWorld.
			BuildUpStairway(startLocation);

			// Now spawn a bunch of 'obstacles' to break up the line of sight for the player

			for (int iLoop = 0; iLoop < 8; ++iLoop)
			{
				// Eight tries at barricades; a try with no free space is skipped rather than
				// retried.
				LocValue checkLoc = GetFreeSpaceInLevel();
				if (!checkLoc.IsValid()) continue;

				SpawnActorProp(checkLoc, "obstacle_barricade");
			}

			// Populate it with some bees.
			int nPopulate = dmUtilities.RollDice("2d3+1");
			// 2d3 + 1 gives 3 to 7 rounds. Each round places one carpenter bee and one mountain
			// bee encounter within a 15 by 15 area around the start.
			for (int iSpawn = 0; iSpawn < nPopulate; iSpawn++)
			{
				dmUtilities.PlaceSpecifcEncounterInArea("one_carpenter_bee", GetTile(startLocation)
					, 15, 15, this, startLocation);
				dmUtilities.PlaceSpecifcEncounterInArea("one_mountain_bee", GetTile(startLocation)
					, 15, 15, this, startLocation);
			}

			FinalizeDownStairwellCount();

			ApplyWallAndFloorVariants();

			GenerateRenderTiles();
		}

		// Picks the room for the stairs down and decides what kind of level they lead to.
		public virtual void DetermineWhatSortOfStairsDownWeUse(ref dmDungeonRoom startRoom, ref dmDungeonRoom endRoom)
		{
			// Outside the last floor of a finite dungeon, or in infinite mode, builds the down
			// stairway in the deepest room that is neither the start room nor a purpose room.
			// Otherwise it clears stairsDown. Nothing is ever assigned to endRoom except null and
			// that deepest room.
			endRoom = null;

			if (dmFiniteDungeon.bInfiniteDungeonMode || (floorNum != myGDE.numFloors && !theGame.bNextAreaOnlyHasOneFloor))
			{
				// Starting below any real depth means the first eligible room always wins at
				// first. The strict comparison keeps the earliest room among rooms of equal depth.
				int iMaxDepth = -2;

				for (int i = 0; i < ListOfRooms.Count; i++)
				{
					if (ListOfRooms[i].iRoomDepthFromEntrance > iMaxDepth
						&& (object)ListOfRooms[i] != (object)startRoom
						&& !ListOfRooms[i].bHasPurpose)
					{
						iMaxDepth = ListOfRooms[i].iRoomDepthFromEntrance;

						endRoom = ListOfRooms[i];
					}
				}

				// The stairway is placed at whatever free tile the end room reports.
				LocValue validEnd = endRoom.GetFreeSpaceInRoom(this);

				dmGateway downstairs = BuildDownStairway(validEnd);

				// In a finite dungeon with at least two floors still to go and threat above 7, a
				// 1d10 roll of 1 sends these stairs to a spiral maze level. This is done by
				// editing the gateway's generation data and archetype.
				if (!dmFiniteDungeon.bInfiniteDungeonMode && floorNum < (myGDE.numFloors - 1) && iActualThreat > 7 && dmUtilities.RollDice("1d10") == 1)
				{
					downstairs.areaGenerationData = downstairs.areaGenerationData.Replace("standard_dungeon", "spiral_dungeon");
					downstairs.worldArchetypeToLoad = "dmDungeonLevel_SpiralMaze";
				}

			}
			else
			{
				// Setting null marks a floor with no way down, such as the boss floor, for code
				// that later checks stairsDown.
				stairsDown = null;
			}
		}

		/// <summary>
		/// Rebuilds TT_FLOOR4 tiles from the TT_PATH1 archetype and restores their type, the same
		/// way PostLoadMapCleanup does, before the base variant pass runs.
		/// </summary>
		public override void ApplyWallAndFloorVariants()
		{
			for (int iCountTile = 0; iCountTile < iMaxTiles; ++iCountTile)
			{
				WorldTile loopTile = GetTile(iCountTile);

				if (loopTile == null) continue;

				if (loopTile.iTerrain == TerrainType.TT_FLOOR4)
				{
					// Get the original 'round' tile that these FLOOR4s borrow their tall geometry from.
					loopTile = ChangeTileToArchetype(loopTile.iTileID, TerrainType.TT_PATH1, true);
					// The archetype change replaced the terrain with TT_PATH1, so FLOOR4 is
					// written back onto the returned tile.
					loopTile.iTerrain = TerrainType.TT_FLOOR4;
				}
			}

			base.ApplyWallAndFloorVariants();
		}

		/// <summary>
		/// FLOOR4 and FLOOR5 tiles, as used by the bee marketplace, get the wooden floor texture
		/// set up before the base render tile is built.
		/// </summary>
		public override void CreateSingleRenderTile(int iTileIdx)
		{
			WorldTile checkTile = GetTile(iTileIdx);

			if (checkTile == null) return;

			if (checkTile.iTerrain == TerrainType.TT_FLOOR5 || checkTile.iTerrain == TerrainType.TT_FLOOR4)
			{
				PrepareWoodenFloorTile(checkTile);
			}

			base.CreateSingleRenderTile(iTileIdx);
		}

		/// <summary>
		/// Points the tile at the town tileset texture and picks one of four 64-pixel cells in row
		/// 4. A random value of 2 gives the rectangle at x = 128, y = 256.
		/// </summary>
		protected virtual void PrepareWoodenFloorTile(WorldTile checkTile)
		{
			checkTile.iSpecialSnowflakeTexture = dmUtilities.theGame.theRenderer.GetIDFromTexturePath("textures/town_tileset");

			checkTile.rectCymeroFloor = new Rectangle(((dmUtilities.RandomInt() % 4) * 64), (4 * 64), 64, 64);
		}

		/// <summary>
		/// Returns true only when two opposite neighbours of a wall are both present, unclipped,
		/// not walls, not in the same owned room, and not in a room with a purpose. Cutting a door
		/// there then joins two distinct areas.
		/// </summary>
		private bool TestForGoodExtraDoorLocation(WorldTile buddy1, WorldTile buddy2)
		{
			if (buddy1 == null || buddy2 == null)
			{
				return false;
			}
			if (buddy1.bClipped || buddy2.bClipped)
			{
				return false;
			}
			// Tiles with no owner (negative ID) never count as the same room, so two unowned
			// passages can still be joined.
			if (buddy1.iOwningRoom >= 0 && (buddy1.iOwningRoom == buddy2.iOwningRoom))
			{
				return false;
			}
			if (buddy1.IsWall() || buddy2.IsWall())
			{
				return false;
			}
			// Owned tiles are looked up by ID in ListOfRooms. Any tile that belongs to a purpose
			// room rejects the door.
			if (buddy1.iOwningRoom >= 0)
			{
				dmDungeonRoom testRoom = ListOfRooms[buddy1.iOwningRoom];
				if (testRoom != null && testRoom.bHasPurpose) { return false; }
			}
			if (buddy2.iOwningRoom >= 0)
			{
				dmDungeonRoom testRoom = ListOfRooms[buddy2.iOwningRoom];
				if (testRoom != null && testRoom.bHasPurpose) { return false; }
			}

			return true;
		}

		// Utility function for looking up a dungeon room and creating/populating the bank
		// of treasure chests.

		public override dmContainer CreateTreasureChestInRoom(dmDungeonRoom TargetRoom, string strOptionalChestArc = null, string strOptionalNumItemsDieRoll = null)
		{
			// Returns null for a missing room. Otherwise it uses the first empty 't' tile of this
			// room, or any free tile in the room, and returns null when the room has no free
			// space.
			if (TargetRoom == null) return null;

			// Attempt to create the chest at a preordained special location if possible,
			// else around that area.

			List<WorldTile> CandidateTreasureTiles = new List<WorldTile>();

			// Matches treasure tiles to the room by owning ID, so only 't' tiles from this room's
			// baked layout are candidates.
			foreach (WorldTile maybeTile in TreasureTiles)
			{
				if (maybeTile.iOwningRoom == TargetRoom.iRoomID)
				{
					CandidateTreasureTiles.Add(maybeTile);
				}
			}

			if (CandidateTreasureTiles.Count > 0)
			{
				foreach (WorldTile maybeTile in CandidateTreasureTiles)
				{
					if (maybeTile.IsEmpty())
					{
						return CreateTreasureChestAtLocation(maybeTile.Location, strOptionalChestArc, strOptionalNumItemsDieRoll);
					}
				}
			}

			// Fallback: Pick any free space in the room.

			LocValue optionalFreeSpaceLoc = TargetRoom.GetFreeSpaceInRoom(this);
			// Any free tile in the room is the fallback when there are no baked treasure tiles, or
			// when all of them are already occupied.
			if (!optionalFreeSpaceLoc.IsValid()) return null;

			return CreateTreasureChestAtLocation(optionalFreeSpaceLoc, strOptionalChestArc, strOptionalNumItemsDieRoll);
		}



		/// <summary>
		/// Floors the inside of the rectangle and records corners and centre. It then seeds every
		/// edge tile that is still blank base, so the room can grow in all directions, before
		/// running the base room setup.
		/// </summary>
		protected override void BuildRoom(int iXCorner, int iYCorner, int iWidth, int iHeight, dmGame theGame, TerrainType floorType, ref dmDungeonRoom room)
		{
			// Only the interior is floored. An 8 by 8 room at (10, 10) floors x and y from 11 to
			// 16, and its edge row becomes walls or seeds.
			for (int iWorkX = iXCorner + 1; iWorkX < iXCorner + iWidth - 1; iWorkX++)
			{
				for (int iWorkY = iYCorner + 1; iWorkY < iYCorner + iHeight - 1; iWorkY++)
				{
					WorldTile thisTile = GetTile(iWorkX, iWorkY);
					thisTile.iOwningRoom = 33;

					ChangeTileToArchetype(ref thisTile, floorType, true);

					if (room != null)
					{
						room.tilesInRoom.Add(thisTile.iTileID);
						thisTile.iOwningRoom = room.iRoomID;
					}
				}
			}

			// For the example room the SE corner is (17, 17) and the centre is (14, 14).
			room.roomHeight = iHeight;
			room.roomWidth = iWidth;
			room.NWCorner.X = iXCorner;
			room.NWCorner.Y = iYCorner;
			room.SECorner.X = iXCorner + iWidth - 1;
			room.SECorner.Y = iYCorner + iHeight - 1;
			room.roomCenter.X = iXCorner + (iWidth / 2);
			room.roomCenter.Y = iYCorner + (iHeight / 2);

			// Build expansion seeds.

			int iRightMostX = iXCorner + iWidth - 1;
			int iLowestY = iYCorner + iHeight - 1;

			// The top, bottom, left and right edges are seeded. The position overload skips tiles
			// that are not blank base, so edges shared with existing structures stay as they are.
			for (int iWorkX = iXCorner; iWorkX <= iRightMostX; iWorkX++)
			{
				MarkAsExpansionSeed(iWorkX, iYCorner, room.iRoomID);
				MarkAsExpansionSeed(iWorkX, iLowestY, room.iRoomID);

			}

			for (int iWorkY = iYCorner; iWorkY <= iLowestY; iWorkY++)
			{
				MarkAsExpansionSeed(iXCorner, iWorkY, room.iRoomID);
				MarkAsExpansionSeed(iRightMostX, iWorkY, room.iRoomID);
			}

			base.BuildRoom(iXCorner, iYCorner, iWidth, iHeight, theGame, floorType, ref room);
		}

		// We build quite a few expansion seeds for any given room.

		public override void MarkAsExpansionSeed(int x, int y, int iRoomNum)
		{
			// Seeds only blank base tiles; null or already used tiles are ignored.
			WorldTile seedTile = GetTile(x, y);
			if (seedTile == null || seedTile.iTerrain != TerrainType.TT_DUNGEON_BASE) return;
			MarkAsExpansionSeed(ref seedTile, iRoomNum);
		}

		/// <summary>
		/// Unlike the position overloads, this one does not check terrain, so GenerateHallway can
		/// turn hallway flanks into seeds directly. It still refuses tiles already in SeedTiles.
		/// </summary>
		public override void MarkAsExpansionSeed(ref WorldTile thisTile, int iRoomNum)
		{
			if (SeedTiles.Contains(thisTile)) return;

			thisTile.iTerrain = TerrainType.TT_DUNGEON_EXPANSION_SEED;
			thisTile.iOwningRoom = iRoomNum;
			SeedTiles.Add(thisTile);
		}

		public override void MarkAsExpansionSeed(LocValue vHere, int iRoomNum)
		{
			WorldTile seedTile = GetTile(vHere);
			if (seedTile == null || seedTile.iTerrain != TerrainType.TT_DUNGEON_BASE) return;
			MarkAsExpansionSeed(ref seedTile, iRoomNum);
		}

		// Attempt to build a special room from baked room data somewhere in free space.

		protected virtual LocValue TryToPlaceSpecialRoomSomewhere(dmBakedRoomInfo bri, ref dmDungeonRoom createdRoom)
		{
			// Tries up to 10000 random corners for a baked room with no door and no seeds, which
			// marks it as a purpose room. It returns the corner, or an invalid LocValue when every
			// try failed, and in that case createdRoom is left null.
			int iSanity = 0;
			bool bRoomPlaced = false;

			LocValue SaveNWCorner = new LocValue(0, 0);

			while (iSanity < 10000 && !bRoomPlaced)
			{
				iSanity++;

				SaveNWCorner = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);

				createdRoom = TryToBuildBakedRoomAtLocation(SaveNWCorner, SaveNWCorner, null, bri, true);

				bRoomPlaced = (createdRoom != null);

				if (!bRoomPlaced)
				{
					// Invalidating on each failure makes the returned value invalid if the loop
					// runs out of tries.
					SaveNWCorner.Invalidate();
				}
			}

			return SaveNWCorner;
		}

		protected virtual bool TryExpanding(bool bBuildSecretRoom)
		{
			// Lets try to expand in the single direction in which we can.

			WorldTile randomNonSeed = SeedTiles[dmUtilities.RandomInt() % SeedTiles.Count];
			// The seed tile's owning ID picks the room the new section connects to, which relies
			// on IDs matching list indices.
			dmDungeonRoom TargetRoom = ListOfRooms[randomNonSeed.iOwningRoom];

			// Determine which ordinal directions we can generate in from this tile,
			// if any.

			CompassDirection iValidDirection = CompassDirection.CD_N;
			int iValidExpandDirectionCount = 0;
			LocValue baseLocation = randomNonSeed.Location;

			// Hallway length is 4 plus RandomInt() % 10. IsClearSpaceForHallway may shorten it.
			int iMyHallwayLength = 4 + (dmUtilities.RandomInt() % 10);

			if (IsTileOfType(baseLocation + (LocValue)dmUtilities.GetVectorFromCompassDirection(CompassDirection.CD_N),
				TerrainType.TT_DUNGEON_BASE)) { iValidDirection = CompassDirection.CD_N; iValidExpandDirectionCount++; }
			if (IsTileOfType(baseLocation + (LocValue)dmUtilities.GetVectorFromCompassDirection(CompassDirection.CD_E),
				TerrainType.TT_DUNGEON_BASE)) { iValidDirection = CompassDirection.CD_E; iValidExpandDirectionCount++; }
			if (IsTileOfType(baseLocation + (LocValue)dmUtilities.GetVectorFromCompassDirection(CompassDirection.CD_S),
				TerrainType.TT_DUNGEON_BASE)) { iValidDirection = CompassDirection.CD_S; iValidExpandDirectionCount++; }
			if (IsTileOfType(baseLocation + (LocValue)dmUtilities.GetVectorFromCompassDirection(CompassDirection.CD_W),
				TerrainType.TT_DUNGEON_BASE)) { iValidDirection = CompassDirection.CD_W; iValidExpandDirectionCount++; }

			// A seed qualifies only when exactly one of its four straight neighbours is blank
			// base. That means it sits on a flat edge facing open space; corners and enclosed
			// seeds fail.
			if (iValidExpandDirectionCount != 1)
			{
				return false;
			}

			if (bBuildSecretRoom)
			{
				int sizeOfSecretRoom = dmUtilities.RollDice("1d3+6");
				// Secret rooms are square, 7 to 9 tiles per side from 1d3 + 6, and they always go
				// through TryToBuildRoom's secret path.
				return TryToBuildRoom(iValidDirection, baseLocation, sizeOfSecretRoom, sizeOfSecretRoom, ref TargetRoom, true);
			}

			// 60% chance to try building a baked room, otherwise a hallway.
			if ((dmUtilities.RandomInt() % 10) < 6)
			{
				// A draw of 0 to 5 out of 10 tries baked rooms, up to 50 random layouts from this
				// seed. The remaining draws try a hallway.
				int attempts = 0;
				bool hasSucceeded = false;

				while (attempts < 50
					&& !hasSucceeded)
				{
					attempts++;

					hasSucceeded = TryToBuildBakedRoom(iValidDirection, baseLocation, TargetRoom, false) != null;
				}

				return hasSucceeded;
			}
			else
			{
				// The hallway check may shorten iMyHallwayLength so that the hallway ends just
				// before the wall or seed it meets.
				if (!IsClearSpaceForHallway(iValidDirection, baseLocation, ref iMyHallwayLength))
				{
					return false;
				}

				return GenerateHallway(iValidDirection, baseLocation, iMyHallwayLength, TargetRoom.iRoomID);
			}
		}

		/// <summary>
		/// Picks a random prebaked layout and finds an edge connector facing the given direction.
		/// If the layout has none it returns null, otherwise it tries to place the room so that
		/// connector touches the door tile.
		/// </summary>
		protected virtual dmDungeonRoom TryToBuildBakedRoom(CompassDirection dir, LocValue doorLocation, dmDungeonRoom seedRoom,
			bool bDontAddSeeds)
		{
			// Find a baked room.
			dmBakedRoomInfo bakedRoomPtr = theGame.preBakedRooms[(dmUtilities.RandomInt() % theGame.preBakedRooms.Count)];

			// Pick a starting edge from the doorsInRoom.

			int iMatchingEdge = bakedRoomPtr.GetMatchingEdgeLocation(dir);
			if (iMatchingEdge == -1) { return null; }

			// Find the NW corner and do a clearance check.
			LocValue NWCornerPossibility = bakedRoomPtr.GetNWCornerIfRoomConnectorIsTouchingLocation(iMatchingEdge, doorLocation, dir);

			return TryToBuildBakedRoomAtLocation(NWCornerPossibility, doorLocation, seedRoom, bakedRoomPtr, bDontAddSeeds);
		}

		/// <summary>
		/// Checks that every tile the layout cares about is existing, unblocked, blank base. It
		/// then creates the room, carves its tiles from areaData, and unless bDontAddSeeds is set
		/// adds a door at doorLocation, a connection to seedRoom and new seeds around its floor. On
		/// failure it returns null.
		/// </summary>
		protected virtual dmDungeonRoom TryToBuildBakedRoomAtLocation(LocValue nwCorner, LocValue doorLocation, dmDungeonRoom seedRoom,
			dmBakedRoomInfo bri, bool bDontAddSeeds)
		{
			// Perform a space check.

			int iCountWide = -1;

			for (int iHeight = nwCorner.Y; iHeight < nwCorner.Y + bri.iRoomTall; iHeight++)
			{
				for (int iWidth = nwCorner.X; iWidth < nwCorner.X + bri.iRoomWide; iWidth++)
				{
					// iCountWide walks the layout row by row, as the linear index into areaData
					// and the spacing mask. It starts at -1 because it is incremented before use.
					iCountWide++;
					if (bri.DontWorryAboutTileForRoomSpacing(iCountWide)) continue;

					WorldTile checkTile = GetTile(iWidth, iHeight);
					if (checkTile == null) { return null; }
					if (checkTile.iTerrain != TerrainType.TT_DUNGEON_BASE) { return null; }
					if (checkTile.bPreventDungeonExpansion) { return null; }
				}
			}

			// Start the building process.

			dmDungeonRoom newlyCreated = new dmDungeonRoom();
			// The ID is taken before iRoomCount is incremented and the room is appended, so the ID
			// equals its position in ListOfRooms.
			newlyCreated.iRoomID = this.iRoomCount;
			newlyCreated.bForbidStairs = true;
			ListOfRooms.Add(newlyCreated);
			iRoomCount++;

			// A connected room consumes the seed it grew from and puts a door there. A room
			// without seeds is instead flagged as having a purpose, which keeps it out of
			// population, stairs and trap targets.
			if (!bDontAddSeeds)
			{
				// Setup the door.
				SeedTiles.Remove(GetTile(doorLocation));
				CreateDoorAtLocation(GetTile(doorLocation), theGame);
				newlyCreated.doorsInRoom.Add(GetTile(doorLocation).iTileID);

				// Tell them internally about each other.
				RecordConnectionBetweenRooms(newlyCreated.iRoomID, seedRoom.iRoomID);
			}
			else
			{
				// If we're able to not add seeds, this is a special room and needs a special flag inside.
				newlyCreated.bHasPurpose = true;
			}

			// Add the room itself.

			iCountWide = -1;

			for (int iHeight = nwCorner.Y; iHeight < nwCorner.Y + bri.iRoomTall; iHeight++)
			{
				for (int iWidth = nwCorner.X; iWidth < nwCorner.X + bri.iRoomWide; iWidth++)
				{
					// Every footprint tile is listed in the room, including ones the spacing mask
					// skips; the index is x + y × world width.
					newlyCreated.tilesInRoom.Add(iWidth + (iHeight * iWorldSizeX));

					iCountWide++;
					if (bri.DontWorryAboutTileForRoomSpacing(iCountWide)) continue;

					WorldTile checkTile = GetTile(iWidth, iHeight);

					// Layout legend as handled here: '.' floor, 'd' floor with a door actor, 't'
					// floor recorded as a treasure tile, 'w' wall, and any other character floor.
					switch (bri.areaData[iCountWide])
					{
						case '.':
							ChangeTileToArchetype(ref checkTile, TerrainType.TT_FLOOR, false);
							break;

						case 'd':
							ChangeTileToArchetype(ref checkTile, TerrainType.TT_FLOOR, false);
							dmActor theDoor = theGame.SpawnActorFromArchetype(dunData.doorType);
							AddObjectToTile(theDoor, checkTile);
							break;

						case 't':
							ChangeTileToArchetype(ref checkTile, TerrainType.TT_FLOOR, false);
							TreasureTiles.Add(checkTile);
							break;

						case 'w':
							ChangeTileToArchetype(ref checkTile, TerrainType.TT_WALL, false);
							break;

						default:
							ChangeTileToArchetype(ref checkTile, TerrainType.TT_FLOOR, false);
							break;
					}

					checkTile.iOwningRoom = newlyCreated.iRoomID;
				}
			}

			// Purpose rooms return here, so they get no seeds and nothing else grows from them.
			if (bDontAddSeeds)
			{
				return newlyCreated;
			}

			// Add more seeds so that it has a viable expansion...

			iCountWide = -1;

			for (int iHeight = nwCorner.Y; iHeight < nwCorner.Y + bri.iRoomTall; iHeight++)
			{
				for (int iWidth = nwCorner.X; iWidth < nwCorner.X + bri.iRoomWide; iWidth++)
				{
					iCountWide++;
					if (bri.DontWorryAboutTileForRoomSpacing(iCountWide)) continue;

					WorldTile buildSeedsTile = GetTile(iWidth, iHeight);

					if (buildSeedsTile.iTerrain == TerrainType.TT_FLOOR)
					{
						// Every blank base neighbour of a floor tile in all compass directions
						// becomes a seed owned by the new room. This gives the room frontier on
						// every open side.
						for (CompassDirection seedDir = CompassDirection.CD_N; seedDir < CompassDirection.CD_INVALID; seedDir++)
						{
							WorldTile seedChecker = GetTileNeighbor(buildSeedsTile, seedDir);

							if (seedChecker != null && seedChecker.iTerrain == TerrainType.TT_DUNGEON_BASE)
							{
								seedChecker.iTerrain = TerrainType.TT_DUNGEON_EXPANSION_SEED;
								seedChecker.iOwningRoom = newlyCreated.iRoomID;

								if (!SeedTiles.Contains(seedChecker))
								{
									SeedTiles.Add(seedChecker);
								}
							}
						}
					}
				}
			}

			return newlyCreated;
		}

		/// <summary>
		/// Turns the door tile and the next two tiles in the growth direction into walls holding
		/// linked secret door actors. It reserves the whole square against spawning and expansion,
		/// floors the centre, and fills it with a themed encounter or, failing that, coins. It
		/// always returns true.
		/// </summary>
		protected virtual bool TryToBuildSecretRoom(CompassDirection dir, LocValue doorLocation, LocValue topLeftLocation, int iWidth, int iHeight,
			ref dmDungeonRoom seedRoom)
		{
			// Space check complete. Start building.

			WorldTile gameDoorLocation = GetTile(doorLocation);
			// The first secret door is the parent. The two further ones, at one and two steps in,
			// are attached to it so they act as one door.
			ChangeTileToArchetype(ref gameDoorLocation, TerrainType.TT_WALL, false);

			dmSecretDoor theSecretDoor = (dmSecretDoor)theGame.SpawnActorFromArchetype("default_secret_door");
			theSecretDoor.Location = doorLocation;
			theSecretDoor.bCanBeDetected = true;
			AddObjectToTile(theSecretDoor, gameDoorLocation);

			for (int secretDoorTileBuilder = 0; secretDoorTileBuilder < 2; secretDoorTileBuilder++)
			{
				gameDoorLocation = GetTileNeighbor(gameDoorLocation, dir);
				ChangeTileToArchetype(ref gameDoorLocation, TerrainType.TT_WALL, false);
				dmSecretDoor ancilliarySecretDoor = (dmSecretDoor)theGame.SpawnActorFromArchetype("default_secret_door");
				ancilliarySecretDoor.Location = gameDoorLocation.Location;
				AddObjectToTile(ancilliarySecretDoor, gameDoorLocation);

				ancilliarySecretDoor.parentDoor = theSecretDoor;
				ancilliarySecretDoor.bAttachedToParentDoor = true;
			}

			// Reserve the whole area so nothing else spawns or expands into it.
			for (int hiderX = topLeftLocation.X; hiderX < topLeftLocation.X + iWidth; hiderX++)
			{
				// Both flags are set on every tile of the square. This keeps stairs, spawns,
				// teleport targets and later growth out of the hidden room.
				for (int hiderY = topLeftLocation.Y; hiderY < topLeftLocation.Y + iHeight; hiderY++)
				{
					GetTile(hiderX, hiderY).bNotFreeSpaceOrStairs = true;
					GetTile(hiderX, hiderY).bPreventDungeonExpansion = true;
				}
			}

			// Then put in the floors. Also make them not count as free space...

			for (int floorX = topLeftLocation.X + 2; floorX < (topLeftLocation.X + (iWidth - 2)); floorX++)
			{
				// The floor is inset two tiles on each side: a 7-wide room floors offsets 2 to 4
				// (3 by 3) and a 9-wide room offsets 2 to 6 (5 by 5).
				for (int floorY = topLeftLocation.Y + 2; floorY < (topLeftLocation.Y + (iHeight - 2)); floorY++)
				{
					ChangeTileToArchetype(floorX, floorY, TerrainType.TT_FLOOR, false);
					GetTile(floorX, floorY).bNotFreeSpaceOrStairs = true;
				}
			}

			LocValue center = new LocValue((topLeftLocation.X + iWidth / 2), (topLeftLocation.Y + iHeight / 2));

			// Now do fancy secret room logic.

			int threat = DetermineThreatFromLocation(center);
			bool bSpawnedArea = false;

			// Below threat 5, a 1d10 roll gives: 1-2 treasure with traps, 3-4 compies, 5-6 pools,
			// 7-8 bookshop, 9-10 out-of-depth champion.
			if (threat < 5)
			{
				int roll = dmUtilities.RollDice("1d10");

				if (roll <= 2)
				{
					bSpawnedArea = BuildTreasureRoomWithPortals(center);
				}
				else if (roll <= 4)
				{
					bSpawnedArea = BuildCompyStompRoom(center);
				}
				else if (roll <= 6)
				{
					bSpawnedArea = BuildPoolRoom(center);
				}
				else if (roll <= 8)
				{
					bSpawnedArea = BuildDungeonBookshopMerchant(center, theSecretDoor);
				}
				else
				{
					bSpawnedArea = BuildOutOfDepthChampRoom(center, theSecretDoor);
				}
			}
			else
			{
				// At threat 5 or more, a 1d20 roll gives: 1-2 bling reaper, 3-4 king, 5-6 pools,
				// 7-8 bookshop, 9-12 hall of champions, 13-17 bee market, 18-20 monster party. The
				// baked-room choices can fail when no space is found.
				int roll = dmUtilities.RollDice("1d20");

				if (roll <= 2)
				{
					bSpawnedArea = BuildBlingReaperRoom(center);
				}
				else if (roll <= 4)
				{
					bSpawnedArea = BuildKingChampRoom(center, theSecretDoor);
				}
				else if (roll <= 6)
				{
					bSpawnedArea = BuildPoolRoom(center);
				}
				else if (roll <= 8)
				{
					bSpawnedArea = BuildDungeonBookshopMerchant(center, theSecretDoor);
				}
				else if (roll <= 12)
				{
					bSpawnedArea = BuildHallOfChampions(center);
				}
				else if (roll <= 17)
				{
					bSpawnedArea = BuildBeeMarketplace(center);
				}
				else if (roll <= 20)
				{
					bSpawnedArea = BuildPrebakedMonsterParty(center);
				}
			}

			// Coins are placed only when the chosen builder reported failure, which happens only
			// for the baked-room choices.
			if (bSpawnedArea)
			{
				return true;
			}

			// Fallback: fill the floor with coins.

			for (int floorX = topLeftLocation.X; floorX < (topLeftLocation.X + iWidth); floorX++)
			{
				// Every floor tile in the square gets one coin pile, sized from the player's level
				// (2 when there is no player).
				for (int floorY = topLeftLocation.Y; floorY < (topLeftLocation.Y + iHeight); floorY++)
				{
					if (GetTile(floorX, floorY).iTerrain == TerrainType.TT_FLOOR)
					{
						int dungeonLevelPass = 2;
						if (theGame.dungeonMans != null)
						{
							dungeonLevelPass = theGame.dungeonMans.iLevel;
						}

						int iCoinTypeRoll = dmUtilities.RollDice("1d5");

						if (iCoinTypeRoll == 1)
						{
							dungeonLevelPass--;
						}
						else if (iCoinTypeRoll == 5)
						{
							dungeonLevelPass++;
						}

						// Worked example: at level 3 with a middle 1d5 roll, the base is 900, the
						// random add is up to 9000, and the player's bonus coin percent then
						// scales the total.
						int iMaxCoinPasses = 300 * dungeonLevelPass;

						iMaxCoinPasses += (int)((dmUtilities.RandomDouble() * (iMaxCoinPasses * 10)));

						if (theGame.dungeonMans != null)
						{
							iMaxCoinPasses += (int)(iMaxCoinPasses * theGame.dungeonMans.GetBonusCoinDropPercent());
						}

						dmCoins theCoin = dmUtilities.CreateCoinActorForMoney(iMaxCoinPasses);

						// Distribute loot.
						theCoin.iQuantity = iMaxCoinPasses;
						theCoin.Location = new LocValue(floorX, floorY);
						AddObjectToTile(theCoin, theCoin.Location.X, theCoin.Location.Y);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Offsets the room so the door tile sits on one of its edges, never at a corner. It checks
		/// that the interior is clear blank base and then builds either a secret room or a normal
		/// room joined to seedRoom by a door.
		/// </summary>
		protected virtual bool TryToBuildRoom(CompassDirection dir, LocValue doorLocation, int iWidth, int iHeight,
			ref dmDungeonRoom seedRoom, bool bIsSecretRoom)
		{
			Vector2 outtie = new Vector2(0, 0);

			// Example for north: a door at (20, 20) with width 7 gets an X offset of -(RandomInt()
			// % 5 + 1), say -3, and a Y offset of -6. The NW corner is then (17, 14) and the door
			// lands on the bottom edge at x = 20.
			if (dir == CompassDirection.CD_N)
			{
				outtie.X = -1 * ((dmUtilities.RandomInt() % (iWidth - 2)) + 1); // Never at corner.
				outtie.Y = (iHeight - 1) * -1;
			}

			if (dir == CompassDirection.CD_S)
			{
				outtie.X = -1 * ((dmUtilities.RandomInt() % (iWidth - 2)) + 1);  // Never at corner.
				outtie.Y = 0;
			}

			if (dir == CompassDirection.CD_E)
			{
				outtie.X = 0;
				outtie.Y = -1 * ((dmUtilities.RandomInt() % (iHeight - 2)) + 1);  // Never at corner.
			}

			if (dir == CompassDirection.CD_W)
			{
				outtie.X = (iWidth - 1) * -1;
				outtie.Y = -1 * ((dmUtilities.RandomInt() % (iHeight - 2)) + 1);  // Never at corner.
			}

			LocValue NWCorner = doorLocation + (LocValue)((outtie));

			// Validate space.

			WorldTile validator = null;

			// Only the interior is checked, so the room's edge may overlap seeds or walls of
			// neighbouring sections.
			for (int iCountX = NWCorner.X + 1; iCountX < NWCorner.X + iWidth - 1; iCountX++)
			{
				for (int iCountY = NWCorner.Y + 1; iCountY < NWCorner.Y + iHeight - 1; iCountY++)
				{
					validator = GetTile(iCountX, iCountY);

					if (validator == null || validator.bClipped || validator.iTerrain != TerrainType.TT_DUNGEON_BASE)
					{
						return false;
					}
					if (validator.bClipped || validator.bPreventDungeonExpansion)
					{
						return false;
					}
				}
			}

			// Secret rooms return here, before any room object is created or added to ListOfRooms.
			if (bIsSecretRoom)
			{
				return TryToBuildSecretRoom(dir, doorLocation, NWCorner, iWidth, iHeight,
					ref seedRoom);
			}

			// Space check complete. Start building.

			dmDungeonRoom newlyCreated = new dmDungeonRoom();
			// The ID is set before BuildRoom so that interior tiles and edge seeds get this room's
			// ID.
			newlyCreated.iRoomID = iRoomCount;
			BuildRoom(NWCorner.X, NWCorner.Y, iWidth, iHeight, theGame, TerrainType.TT_FLOOR, ref newlyCreated);

			ListOfRooms.Add(newlyCreated);
			iRoomCount++;

			// Setup the door.

			SeedTiles.Remove(GetTile(doorLocation));
			CreateDoorAtLocation(GetTile(doorLocation), theGame);
			newlyCreated.doorsInRoom.Add(GetTile(doorLocation).iTileID);

			// Tell them internally about each other.

			RecordConnectionBetweenRooms(newlyCreated.iRoomID, seedRoom.iRoomID);

			// The door consumes the seed the room grew from; the seed room and the new room are
			// recorded as connected.
			return true;
		}

		/// <summary>
		/// Walks forward from the seed and requires blank base with blank base on both flanks.
		/// After at least two steps it may meet a wall or seed, and then the tile beyond plus its
		/// flanks must also be wall or seed. In that case the length is cut to end right before the
		/// joint.
		/// </summary>
		protected bool IsClearSpaceForHallway(CompassDirection dir, LocValue startLocation,
			ref int iDesiredLength)
		{
			Vector2 vThisCheck;
			vThisCheck = new Vector2();

			// Always stand 'to the side' of the hallway from its baseline

			vThisCheck.X = (int)Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).Y);
			// Swapping and taking absolute values of the direction vector gives the perpendicular
			// offset, for example north (0, -1) becomes (1, 0).
			vThisCheck.Y = (int)Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).X);

			LocValue locThisTile = startLocation;

			bool bIsValidHallConnection = false;

			// Seeds on a reserved tile, such as one next to a secret or special room, cannot start
			// a hallway.
			if (GetTile(locThisTile).bPreventDungeonExpansion) return false;

			for (int iCountForward = 0; iCountForward < iDesiredLength; ++iCountForward)
			{
				// Update the check tiles.

				locThisTile += dmUtilities.GetVectorFromCompassDirection(dir);

				WorldTile buddyOne = GetTile(locThisTile);

				if (buddyOne.bPreventDungeonExpansion) return false;

				// Have we found a valid endpoint, or still searching to find one?
				if (bIsValidHallConnection)
				{
					// Second confirming step after hitting a wall or seed: the tile beyond and
					// both of its flanks must be wall or seed and not reserved.
					buddyOne = GetTile(locThisTile);
					if (buddyOne.bPreventDungeonExpansion
						|| (!buddyOne.IsWall()
						&& buddyOne.iTerrain != TerrainType.TT_DUNGEON_EXPANSION_SEED)) return false;

					buddyOne = GetTile(locThisTile + vThisCheck);
					if (buddyOne.bPreventDungeonExpansion
						|| (!buddyOne.IsWall()
						&& buddyOne.iTerrain != TerrainType.TT_DUNGEON_EXPANSION_SEED)) return false;

					buddyOne = GetTile(locThisTile - vThisCheck);
					if (buddyOne.bPreventDungeonExpansion
						|| (!buddyOne.IsWall()
						&& buddyOne.iTerrain != TerrainType.TT_DUNGEON_EXPANSION_SEED)) return false;

					// Example: a wall found at the fourth step (iCountForward 3) is confirmed at
					// iCountForward 4, giving a length of 3. The hallway then fills three tiles
					// and ends next to that wall.
					iDesiredLength = iCountForward - 1;
					return true;
				}

				// Test to see if we're still in valid space, or if we need to flag this.

				if (!IsTileOfType(locThisTile, TerrainType.TT_DUNGEON_BASE))
				{
					// If we are rejecting stuff at the beginning, we're doing something wrong.
					if (iCountForward < 2) { return false; }

					// Otherwise, we might just be filling in a corner and are already ready to stop.
					if (IsTileOfType(locThisTile, TerrainType.TT_WALL) || IsTileOfType(locThisTile, TerrainType.TT_DUNGEON_EXPANSION_SEED))
					{
						// Hitting a wall or seed after the first two steps marks a candidate joint
						// that the next step confirms. Any other non-base tile rejects the
						// hallway.
						bIsValidHallConnection = true;
					}
					else { return false; }
				}
				else
				{
					// Hall space is still valid, but neither of the halves are.

					if (!IsTileOfType(locThisTile + vThisCheck, TerrainType.TT_DUNGEON_BASE)) return false;
					// Both flanks must still be blank base while the hallway runs through open
					// space, which keeps it one tile wide and away from other structures.
					if (!IsTileOfType(locThisTile - vThisCheck, TerrainType.TT_DUNGEON_BASE)) return false;
				}
			}

			// Reaching the full length through open space also succeeds, and the length stays
			// unchanged.
			return true;
		}

		/// <summary>
		/// Carves the hallway tile by tile after the seed tile becomes a door. It seeds both
		/// flanks, records the hall's bounding box, and then either joins a room it ran into or
		/// leaves three seeds at its end so growth can continue. It always returns true.
		/// </summary>
		protected virtual bool GenerateHallway(CompassDirection dir, LocValue startLocation, int iDesiredLength, int iRoomID)
		{
			Vector2 vThisCheck;
			vThisCheck = new Vector2();

			// Always stand 'to the side' of the hallway from its baseline

			vThisCheck.X = (int)Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).Y);
			vThisCheck.Y = (int)Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).X);

			LocValue locThisTile = startLocation;

			// Build the doors now, since we already know their final location. Otherwise we need a secondary Linking pass.

			SeedTiles.Remove(GetTile(startLocation));
			// The door goes on the seed tile at once, because its final position is already known.
			CreateDoorAtLocation(GetTile(startLocation), theGame);

			for (int iCountForward = 0; iCountForward < iDesiredLength; ++iCountForward)
			{
				// Update the check tiles.

				locThisTile += dmUtilities.GetVectorFromCompassDirection(dir);

				WorldTile buddyOne = GetTile(locThisTile);
				WorldTile buddyTwo = GetTile(locThisTile + vThisCheck);
				WorldTile buddyThree = GetTile(locThisTile - vThisCheck);

				// Hallway tiles are owned by the room the seed came from, so the hallway counts as
				// part of that room's area.
				buddyOne.iOwningRoom = iRoomID;

				ChangeTileToArchetype(ref buddyOne, TerrainType.TT_HALLWAY, true);

				// The ref overload skips the blank base check, so both flanks become seeds
				// whatever they were.
				MarkAsExpansionSeed(ref buddyTwo, iRoomID);
				MarkAsExpansionSeed(ref buddyThree, iRoomID);
			}

			// Now save away the BoundingBox of the halls for traphall logic.
			dmDungeonHall hallStats = new dmDungeonHall();

			// The box spans from the start door to the last hallway tile, normalised so NWCorner
			// holds the smaller coordinates.
			if (locThisTile.X > startLocation.X)
			{
				hallStats.NWCorner.X = startLocation.X;
				hallStats.SECorner.X = locThisTile.X;
			}
			else
			{
				hallStats.NWCorner.X = locThisTile.X;
				hallStats.SECorner.X = startLocation.X;
			}

			if (locThisTile.Y > startLocation.Y)
			{
				hallStats.NWCorner.Y = startLocation.Y;
				hallStats.SECorner.Y = locThisTile.Y;
			}
			else
			{
				hallStats.NWCorner.Y = locThisTile.Y;
				hallStats.SECorner.Y = startLocation.Y;
			}

			ListOfHalls.Add(hallStats);

			// Save seed connection into tile.
			locThisTile += dmUtilities.GetVectorFromCompassDirection(dir);

			// The tile past the end belongs to a room with an ID above 0, so the two are linked
			// and a second door goes on the last hallway tile. Room 0, the seed room, never takes
			// this branch.
			if (GetTile(locThisTile).iOwningRoom > 0)
			{
				RecordConnectionBetweenRooms(iRoomID, GetTile(locThisTile).iOwningRoom);

				CreateDoorAtLocation(GetTile(locThisTile - dmUtilities.GetVectorFromCompassDirection(dir)), theGame);
			}
			else
			{
				// The end is left open: the tile beyond and its two flanks become seeds for
				// further growth, but only where they are still blank base.
				MarkAsExpansionSeed(locThisTile, iRoomID);
				MarkAsExpansionSeed(locThisTile + (LocValue)((vThisCheck)), iRoomID);
				MarkAsExpansionSeed(locThisTile - (LocValue)((vThisCheck)), iRoomID);
			}

			return true;
		}

		// Separate our hallway clear logic from the generation logic.
		protected void ClearHallway(dmDungeonHall hall)
		{
			// Prepare for the Traphall by marking the hall's bounding box as unowned.

			WorldTile holder;
			// The box is inclusive on both corners, so the start door tile is also made unowned.
			for (int iX = hall.NWCorner.X; iX <= hall.SECorner.X; ++iX)
			{
				for (int iY = hall.NWCorner.Y; iY <= hall.SECorner.Y; ++iY)
				{
					holder = GetTile(iX, iY);
					if (holder != null) { holder.iOwningRoom = -1; }
				}
			}
		}

		/// <summary>
		/// Lists every unclipped wall tile that borders floor from more than one room and has no
		/// door next to it. These are the walls where a connecting door could be cut.
		/// </summary>
		protected List<WorldTile> FindWallTilesThatCouldConnectTwoRooms(bool bNoDiagonals)
		{
			List<WorldTile> retVal = new List<WorldTile>();

			foreach (WorldTile testTile in worldTileData)
			{
				int iDummy, iDummy2;
				if (testTile.IsWall() && !testTile.bClipped
					&& IsTileNeighboredByMoreThanOneRoom(testTile, true, bNoDiagonals, out iDummy, out iDummy2))
				{
					retVal.Add(testTile);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Looks at the tile's neighbours (every direction, or every second one when bNoDiagonals)
		/// and records the first two distinct owning rooms with IDs above 0. Owners 0 and negative
		/// never count. With bRejectTilesAdjacentToDoors, any door neighbour makes it return false
		/// at once.
		/// </summary>
		protected bool IsTileNeighboredByMoreThanOneRoom(WorldTile wt, bool bRejectTilesAdjacentToDoors, bool bNoDiagonals,
			out int iFirstRoom, out int iSecondRoom)
		{
			iFirstRoom = -1;
			iSecondRoom = -1;

			// Stepping by two from CD_N visits only every other direction value; stepping by one
			// visits all of them.
			int iIterator = bNoDiagonals ? 2 : 1;
			bool bRetVal = false;

			for (CompassDirection dir = CompassDirection.CD_N; dir <= CompassDirection.CD_INVALID; dir += iIterator)
			{
				// Get the next tile safely!

				WorldTile nextTile = GetTileNeighbor(wt, dir);

				if (nextTile != null)
				{
					if (bRejectTilesAdjacentToDoors)
					{
						bool bQualifies = true;

						// Look for doors, and if we encounter one make ourselves not qualify.
						foreach (dmActor test in nextTile.ContainedObjects())
						{
							if (test is dmDoor)
							{
								bQualifies = false;
							}
						}

						if (bRejectTilesAdjacentToDoors && !bQualifies)
						{
							return false;
						}
					}

					// A neighbour counts only when it is passable, unclipped, not blank base, and
					// owned by a room other than the one already recorded.
					if (!nextTile.IsWall() && !nextTile.bClipped
						&& nextTile.iTerrain != TerrainType.TT_DUNGEON_BASE
						&& nextTile.iOwningRoom > 0
						&& nextTile.iOwningRoom != iFirstRoom)
					{
						// Once a first room is known, any further different room sets the second
						// ID and the true result; later matches overwrite that second ID.
						if (iFirstRoom > 0)
						{
							iSecondRoom = nextTile.iOwningRoom;
							bRetVal = true;
						}
						else
						{
							iFirstRoom = nextTile.iOwningRoom;
						}
					}
				}
			}

			return bRetVal;
		}

		/// <summary>
		/// Places the monster_arena_01 baked room somewhere on the map. It links it to the secret
		/// room centre with a pair of portals and stocks it with three epic chests, a promoted
		/// Dance Commander and many encounters. The room is then reserved, and the method returns
		/// false when no spot was found.
		/// </summary>
		protected bool BuildPrebakedMonsterParty(LocValue teleporterLocation)
		{
			// Try to find a room.

			dmBakedRoomInfo bakedRoom = theGame.GetSpecialBakedRoom("monster_arena_01");

			dmDungeonRoom createdRoom = null;
			LocValue NWCornerLoc = TryToPlaceSpecialRoomSomewhere(bakedRoom, ref createdRoom);

			if (NWCornerLoc.IsValid())
			{
				// Baked layout markers are offsets from the room's NW corner. A missing 's' falls
				// back to (3, 3).
				LocValue commanderLoc = bakedRoom.GetLocationOfTileMarked('s');
				if (!commanderLoc.IsValid()) commanderLoc = new LocValue(3, 3);

				// The outbound portal sits at the secret room centre and lands at the arena's 's'
				// point. The hide-portals modifier swaps in generic text.
				dmTeleportal ptTeleportal = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
				AddObjectToTile(ptTeleportal, teleporterLocation.X, teleporterLocation.Y);

				LocValue totalMonsterLocation = NWCornerLoc + commanderLoc;

				ptTeleportal.teleportLocation = totalMonsterLocation;
				ptTeleportal.strEntryDialogText = "Do you want to take this portal to the Super Awesome Monster Party?";
				ptTeleportal.strResponse1 = "Yes, I love parties!";
				ptTeleportal.strResponse2 = "No, I am too scared and/or afraid.";
				ptTeleportal.bThisIsASuperAwesomeMonsterPartyPortal = true;

				// Pay 2 Lose option
				if (dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_hide_portals) > 0) { P2L_CleansePortalOfText(ptTeleportal); }

				// Now the return trip.

				LocValue freakBoard = bakedRoom.GetLocationOfTileMarked('1');
				// The return portal at marker '1' leads back to the secret room centre.
				freakBoard = NWCornerLoc + freakBoard;
				ptTeleportal = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
				AddObjectToTile(ptTeleportal, freakBoard.X, freakBoard.Y);

				ptTeleportal.teleportLocation = teleporterLocation;
				ptTeleportal.strEntryDialogText = "Done partying?";
				ptTeleportal.strResponse1 = "Yeah, this place is dead anyway.";
				ptTeleportal.strResponse2 = "No way, I'm just getting started!";

				if (dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_hide_portals) > 0) { P2L_CleansePortalOfText(ptTeleportal); }

				// Three magical treasure chests.

				LocValue spawnChestMarker = bakedRoom.GetLocationOfTileMarked('2');
				spawnChestMarker = NWCornerLoc + spawnChestMarker;

				// Markers '2', '3' and '4' each get a fancy chest with one item from the epic
				// table, one treasure rank above the player's level.
				dmContainer magicalBooty = CreateTreasureChestAtLocation(spawnChestMarker, "chest_fancy", "1");

				magicalBooty.iTreasureRank = theGame.dungeonMans.iLevel + 1;
				magicalBooty.treasureTable = "epic_loot_master_treasure_table";
				magicalBooty.numItems = 1;

				spawnChestMarker = bakedRoom.GetLocationOfTileMarked('3');
				spawnChestMarker = NWCornerLoc + spawnChestMarker;

				magicalBooty = CreateTreasureChestAtLocation(spawnChestMarker, "chest_fancy", "1");

				magicalBooty.iTreasureRank = theGame.dungeonMans.iLevel + 1;
				magicalBooty.treasureTable = "epic_loot_master_treasure_table";
				magicalBooty.numItems = 1;

				spawnChestMarker = bakedRoom.GetLocationOfTileMarked('4');
				spawnChestMarker = NWCornerLoc + spawnChestMarker;

				magicalBooty = CreateTreasureChestAtLocation(spawnChestMarker, "chest_fancy", "1"); 

				magicalBooty.iTreasureRank = theGame.dungeonMans.iLevel + 1;
				magicalBooty.treasureTable = "epic_loot_master_treasure_table";
				magicalBooty.numItems = 1;


				// The Dance Commander.

				LocValue spawnMonsterMarker = bakedRoom.GetLocationOfTileMarked('5');

				spawnMonsterMarker = NWCornerLoc + spawnMonsterMarker;

				// The commander is drawn from the boss table one level above the player, promoted
				// to champion and given the dance commander perk.
				string strCreatureType = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 1);

				dmMonster leMonster = (dmMonster)theGame.SpawnActorFromArchetype(strCreatureType);
				AddObjectToTile(leMonster, spawnMonsterMarker.X, spawnMonsterMarker.Y);


				leMonster.PromoteToChampion(theGame, true, this);
				leMonster.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_dance_commander"));
				leMonster.Name = "Dance Commander " + leMonster.Name;
				
				// Fill the party with monsters around the arrival point.

				for (int iCountSpawn = 0; iCountSpawn < 5; iCountSpawn++)
				{
					// Five encounters land within a 7 by 7 area around the arrival point, then
					// thirty more within 19 by 19, all one level above the player.
					dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(totalMonsterLocation), 7, 7,
						this, totalMonsterLocation, theGame.dungeonMans.iLevel + 1);
				}

				for (int iCountSpawn = 0; iCountSpawn < 30; iCountSpawn++)
				{
					dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(totalMonsterLocation), 19, 19,
						this, totalMonsterLocation, theGame.dungeonMans.iLevel + 1);
				}

				// Every room tile is marked not free, so stairs, traps and free space searches
				// ignore the arena, and its borders are closed to further expansion.
				foreach (int iCheckLoc in createdRoom.tilesInRoom)
				{
					WorldTile gameTile = GetTile(iCheckLoc);
					if (gameTile != null) { gameTile.bNotFreeSpaceOrStairs = true; }
				}

				createdRoom.PreventDungeonExpansionAtBorders(this);

				return true;
			}

			return false;
		}

		// Replaces a portal's text with generic text that doesn't reveal where it leads.
		protected void P2L_CleansePortalOfText(dmTeleportal portal)
		{
			// Overwrites the prompt and both answers with one of four texts chosen by 1d4, none of
			// which names the destination.
			switch (dmUtilities.RollDice("1d4"))
			{
				case 1:
					portal.strEntryDialogText = "This portal goes somewhere.";
					portal.strResponse1 = "Guess I'll just jump right in!";
					portal.strResponse2 = "I bet it does. Not gonna try it though.";
					break;

				case 2:
					portal.strEntryDialogText = "Do you want to take this portal to Somewhere?";
					portal.strResponse1 = "Yes, I love somewhere!";
					portal.strResponse2 = "No, I am too scared and/or afraid.";
					break;

				case 3:
					portal.strEntryDialogText = "You slept through Introduction to Tesseracts, and you aren't sure if " +
						"this portal is a yawning void of purple destruction or a convenient broom closet.";
					portal.strResponse1 = "Yes... because portals.";
					portal.strResponse2 = "No? Why would I go into either of those things?";
					break;

				case 4:
					portal.strEntryDialogText = "Ahead of you lies a swirling cerulean portal, " +
						"destination unknown. ^lDungeon Sense:^7 This is a portal.";
					portal.strResponse1 = "I will enter it!";
					portal.strResponse2 = "Nope. Looks like another unsolved mystery.";
					break;
			}
		}

		/// <summary>
		/// Places the bee_marketplace_01 baked room, links it to the secret room centre with
		/// portals, gives its floor the wooden tile type, and sets up eight bee shopkeepers with
		/// countertops. The room is then reserved, and the method returns false when no spot was
		/// found.
		/// </summary>
		protected virtual bool BuildBeeMarketplace(LocValue teleporterLocation)
		{
			// Try to find a room.

			dmBakedRoomInfo bakedRoom = theGame.GetSpecialBakedRoom("bee_marketplace_01");

			dmDungeonRoom createdRoom = null;
			LocValue NWCornerLoc = TryToPlaceSpecialRoomSomewhere(bakedRoom, ref createdRoom);

			if (NWCornerLoc.IsValid())
			{
				// Read once and used for both portals.
				bool bHideThisPortal = dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_hide_portals) > 0;

				// Spawn the teleporters.

				LocValue commanderLoc = bakedRoom.GetLocationOfTileMarked('s');
				if (!commanderLoc.IsValid()) commanderLoc = new LocValue(3, 3);

				dmTeleportal ptTeleportal = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
				AddObjectToTile(ptTeleportal, teleporterLocation.X, teleporterLocation.Y);

				LocValue totalMonsterLocation = NWCornerLoc + commanderLoc;

				ptTeleportal.teleportLocation = totalMonsterLocation;
				ptTeleportal.strEntryDialogText = "Do you want to take this portal to the Hive of Savings?";
				ptTeleportal.strResponse1 = "Yes, who can resist the call of savings?";
				ptTeleportal.strResponse2 = "No! I avoid all things 'hive'.";

				// Pay 2 Lose option
				if (bHideThisPortal) { P2L_CleansePortalOfText(ptTeleportal); }

				// Now the return trip.

				LocValue unwELLingPlace = bakedRoom.GetLocationOfTileMarked('z');
				// Marker 'z' holds the return portal back to the secret room centre.
				unwELLingPlace = NWCornerLoc + unwELLingPlace;
				ptTeleportal = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
				AddObjectToTile(ptTeleportal, unwELLingPlace.X, unwELLingPlace.Y);

				ptTeleportal.teleportLocation = teleporterLocation;
				ptTeleportal.strEntryDialogText = "All done shopping?";
				ptTeleportal.strResponse1 = "Yes, my coin pouch can take no more!";
				ptTeleportal.strResponse2 = "No, there's still value yet to be wrung out of these insects.";

				if (bHideThisPortal) { P2L_CleansePortalOfText(ptTeleportal); }

				// Make the marketplace itself.

				for (int iCountX = NWCornerLoc.X; iCountX < NWCornerLoc.X + bakedRoom.iRoomWide; iCountX++)
				{
					for (int iCountY = NWCornerLoc.Y; iCountY < NWCornerLoc.Y + bakedRoom.iRoomTall; iCountY++)
					{
						WorldTile workTile = GetTile(iCountX, iCountY);

						// Floor becomes TT_FLOOR5, which CreateSingleRenderTile gives the wooden
						// texture.
						if (workTile.iTerrain == TerrainType.TT_FLOOR)
						{
							ChangeTileToArchetype(ref workTile, TerrainType.TT_FLOOR5, true);
						}
					}
				}

				// Now make the shopkeepers.

				List<LocValue> marketModeLocations = bakedRoom.GetListOfTilesMarked('a');

				// The layout must have at least eight 'a' markers, one per shop. Each shopkeeper
				// archetype name ends in 0, 1 or 2, chosen at random.
				for (int iBuiltShopNumber = 0; iBuiltShopNumber < 8; iBuiltShopNumber++)
				{
					// Build the shopkeeper.
					LocValue creatureLoc = marketModeLocations[iBuiltShopNumber] + NWCornerLoc;
					dmCreature shopGuy = SpawnCreature(creatureLoc, "npc_bee_shopkeeper_0" + (dmUtilities.RandomInt() % 3).ToString(), 1);

					// Build the tables.
					List<LocValue> buildTablesHere = bakedRoom.GetListOfTilesMarked((char)('1' + iBuiltShopNumber));

					// Shop n's tables use marker character '1' + n, so shop 0 reads '1' and shop 7
					// reads '8'.
					foreach (LocValue maybeTable in buildTablesHere)
					{
						LocValue temp = NWCornerLoc + maybeTable;
						WorldTile tableTile = GetTile(temp);
						// Table tiles become TT_FLOOR4 and carry a countertop owned by that shop's
						// keeper, which ties the counter to that seller.
						ChangeTileToArchetype(ref tableTile, TerrainType.TT_FLOOR4, false);
						dmUsableActor tableTop = (dmUsableActor)SpawnActorProp(temp, "usable_countertop");
						tableTop.actorsWhoOwnMe.Add(shopGuy);
					}
				}

				// Keep the rest of the level from using this room's space.
				foreach (int roomTileRef in createdRoom.tilesInRoom)
				{
					WorldTile roomTile = GetTile(roomTileRef);
					if (roomTile != null) { roomTile.bNotFreeSpaceOrStairs = true; }
				}

				createdRoom.PreventDungeonExpansionAtBorders(this);

				return true;
			}

			return false;
		}

		// Hall of Champions!

		protected bool BuildHallOfChampions(LocValue teleporterLocation)
		{
			// Places the hall_of_champions_01 baked room, linked by portals, with four champions,
			// a stronger boss and two one-way ground teleporters inside. The room is reserved, and
			// the method returns false when no spot was found.
			dmBakedRoomInfo bakedRoom = theGame.GetSpecialBakedRoom("hall_of_champions_01");

			dmDungeonRoom createdRoom = null;
			LocValue NWCornerLoc = TryToPlaceSpecialRoomSomewhere(bakedRoom, ref createdRoom);

			if (NWCornerLoc.IsValid())
			{
				bool bHideThisPortal = dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_hide_portals) > 0;

				// Spawn the teleporters.

				LocValue commanderLoc = bakedRoom.GetLocationOfTileMarked('s');
				if (!commanderLoc.IsValid()) commanderLoc = new LocValue(3, 3);

				dmTeleportal ptTeleportal = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
				AddObjectToTile(ptTeleportal, teleporterLocation.X, teleporterLocation.Y);

				LocValue totalMonsterLocation = NWCornerLoc + commanderLoc;

				ptTeleportal.teleportLocation = totalMonsterLocation;
				ptTeleportal.strEntryDialogText = "Do you want to take this portal to the Hall of Champions?";
				ptTeleportal.strResponse1 = "Yes, that sounds exactly like where I belong.";
				ptTeleportal.strResponse2 = "No, I'm more a 'Hall of Leisure' kind of Dungeonmans.";

				// Pay 2 Lose option
				if (bHideThisPortal) { P2L_CleansePortalOfText(ptTeleportal); }

				// Now the return trip.

				LocValue unwELLingPlace = bakedRoom.GetLocationOfTileMarked('z');
				unwELLingPlace = NWCornerLoc + unwELLingPlace;
				ptTeleportal = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
				AddObjectToTile(ptTeleportal, unwELLingPlace.X, unwELLingPlace.Y);

				ptTeleportal.teleportLocation = teleporterLocation;
				ptTeleportal.strEntryDialogText = "Ready to go, champ?";
				ptTeleportal.strResponse1 = "Yes, my work here is done.";
				ptTeleportal.strResponse2 = "Not yet, I'm rather enjoying my time in the Hall.";

				if (bHideThisPortal) { P2L_CleansePortalOfText(ptTeleportal); }

				// Now give 'em monsters!

				List<LocValue> championsList = bakedRoom.GetListOfTilesMarked('c');
				string strCreatureType;

				// Creature strength follows the higher of the level's threat and the player's
				// level. At threat 9 and player level 6, champions use table level 10 and the boss
				// 11.
				int displayLevel = Math.Max(iActualThreat, theGame.dungeonMans.iLevel);

				// The layout must supply at least four 'c' markers.
				for (int iRankChamps = 0; iRankChamps < 4; iRankChamps++)
				{
					strCreatureType = dmUtilities.GetTableEntry("generic_humanoid_boss", displayLevel + 1);

					LocValue totalRideLocation = NWCornerLoc + championsList[iRankChamps];
					dmCreature champCreature = SpawnCreature(totalRideLocation, strCreatureType);
					champCreature.PromoteToChampion(theGame, true, this);

					AddObjectToTile(champCreature, totalRideLocation.X, totalRideLocation.Y);
				}

				// The UberBoss is always bigger than the Lieutenants.

				strCreatureType = dmUtilities.GetTableEntry("generic_humanoid_boss", displayLevel + 2);


				LocValue UberBossLocation = NWCornerLoc + bakedRoom.GetLocationOfTileMarked('1');
				dmCreature bossCreature = SpawnCreature(UberBossLocation, strCreatureType);

				// Only in a dungeon modified by the adventure map, on a 1d20 roll of 1 and when
				// echoes may spawn, does the boss become an omega champion at display level + 5.
				// Otherwise it is an ultra champion at + 2.
				if (myGDE != null && myGDE.bDungeonHasBeenModdedByAdventureMap
					&& dmUtilities.RollDice("1d20") == 1
					&& dmGazetteer.CanSpawnEchoes())
				{
					bossCreature.PromoteToOmegaChampion(theGame, true, displayLevel + 5, this);
				}
				else
				{
					bossCreature.PromoteToUltraChampion(theGame, true, displayLevel + 2, this);
				}

				AddObjectToTile(bossCreature, UberBossLocation.X, UberBossLocation.Y);



				LocValue groundPortalTempLocation;
				LocValue endPortalTempLocation;

				// Two automatic ground teleporters: '2' leads to '4' and is visible, while '3'
				// leads to '5' and stays hidden until used.
				groundPortalTempLocation = bakedRoom.GetLocationOfTileMarked('2');
				endPortalTempLocation = bakedRoom.GetLocationOfTileMarked('4');

				groundPortalTempLocation = groundPortalTempLocation + NWCornerLoc;
				endPortalTempLocation = endPortalTempLocation + NWCornerLoc;

				dmTeleportal theTeleporter = (dmTeleportal)SpawnActorProp(groundPortalTempLocation, "ground_teleportal");
				theTeleporter.bHiddenUntilUsed = false;
				theTeleporter.bAutoPortal = true;

				theTeleporter.teleportLocation = endPortalTempLocation;

				groundPortalTempLocation = bakedRoom.GetLocationOfTileMarked('3');
				endPortalTempLocation = bakedRoom.GetLocationOfTileMarked('5');

				groundPortalTempLocation = groundPortalTempLocation + NWCornerLoc;
				endPortalTempLocation = endPortalTempLocation + NWCornerLoc;

				theTeleporter = (dmTeleportal)SpawnActorProp(groundPortalTempLocation, "ground_teleportal");
				theTeleporter.bHiddenUntilUsed = true;
				theTeleporter.bAutoPortal = true;

				theTeleporter.teleportLocation = endPortalTempLocation;

				foreach (int roomTileRef in createdRoom.tilesInRoom)
				{
					WorldTile roomTile = GetTile(roomTileRef);
					if (roomTile != null) { roomTile.bNotFreeSpaceOrStairs = true; }
				}

				createdRoom.PreventDungeonExpansionAtBorders(this);

				return true;
			}

			return false;
		}


		// 'Wandering Merchant' logic.

		protected bool BuildDungeonBookshopMerchant(LocValue merchantLoc, dmSecretDoor sd)
		{
			// Puts the merchant at the centre with bookshelves on either side, and sets the text
			// the secret door shows when it is opened.
			SpawnCreature(merchantLoc, "npc_dungeon_merchant_bookshop", 0);

			SpawnActorProp(merchantLoc.X - 1, merchantLoc.Y, "dungeon_bookshelf_lowchance_01");
			SpawnActorProp(merchantLoc.X + 1, merchantLoc.Y, "dungeon_bookshelf_lowchance_01");

			sd.strOnOpening = "^3Dungeon Used Book Merchant^o says: 'This area is climate controlled! My books! Precious books!'";

			return true;
		}

		protected bool BuildPoolRoom(LocValue poolLoc)
		{
			// One pool on each diagonal around the centre; the centre itself stays empty.
			SpawnActorProp(poolLoc.X - 1, poolLoc.Y - 1, "mysterious_pool");
			SpawnActorProp(poolLoc.X - 1, poolLoc.Y + 1, "mysterious_pool");
			SpawnActorProp(poolLoc.X + 1, poolLoc.Y - 1, "mysterious_pool");
			SpawnActorProp(poolLoc.X + 1, poolLoc.Y + 1, "mysterious_pool");

			return true;
		}

		protected bool BuildOutOfDepthChampRoom(LocValue champLoc, dmSecretDoor sd)
		{
			// The creature is drawn from the boss table two levels above the player, while the
			// champion promotion uses the player's own level.
			string strCreatureType = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 2);

			dmCreature introToCreature = SpawnCreature(champLoc, strCreatureType);

			introToCreature.PromoteToChampion(theGame, true, theGame.dungeonMans.iLevel, this);

			AddObjectToTile(introToCreature, champLoc.X, champLoc.Y);

			sd.strOnOpening = "What have you awakened? This foe may be beyond you!";

			return true;
		}

		protected bool BuildKingChampRoom(LocValue champLoc, dmSecretDoor sd)
		{
			// The king comes from the boss table three levels above the player. It is promoted to
			// omega or ultra champion, and a fancy epic chest goes on its tile.
			string strCreatureType = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 3);

			dmCreature theMonster = SpawnCreature(champLoc, strCreatureType);

			// 1:10 chance of being an Omega-Champion at high threat.
			bool bDropsDoubleOmegaLoot = false;
			// At threat 13 or more, a 1d10 roll of 1 when echoes may spawn makes the king an omega
			// champion at the higher of level + 3 and threat + 3. Otherwise it is an ultra
			// champion using + 2.
			if (iActualThreat >= 13
				&& dmUtilities.RollDice("1d10") == 1
				&& dmGazetteer.CanSpawnEchoes())
			{
				theMonster.PromoteToOmegaChampion(theGame, true, Math.Max(theGame.dungeonMans.iLevel + 3, iActualThreat + 3), this);
				bDropsDoubleOmegaLoot = true;

				sd.strOnOpening = "An Ancient King!? There may be no greater foe!";
			}
			else
			{
				theMonster.PromoteToUltraChampion(theGame, true, Math.Max(theGame.dungeonMans.iLevel + 2, iActualThreat + 2), this);

				sd.strOnOpening = "An Ancient King!? There may be no greater foe!";
			}
			AddObjectToTile(theMonster, champLoc.X, champLoc.Y);

			// A royal chest of loot at his feet.

			dmContainer jackpot = CreateTreasureChestAtLocation(champLoc, "chest_fancy", "1");

			jackpot.iTreasureRank = theGame.dungeonMans.iLevel + 1;
			jackpot.treasureTable = "epic_loot_master_treasure_table";
			// An omega king's chest holds three items instead of one.
			jackpot.numItems = bDropsDoubleOmegaLoot ? 3 : 1;

			return true;
		}

		// Fills the empty floor tiles of the room around the center with compies.
		protected bool BuildCompyStompRoom(LocValue center)
		{
			// Compies fill only tiles of the same owning room as the centre, so the 7 by 7 scan
			// cannot spill into neighbouring areas.
			int iMyRoomNumber = GetTile(center).iOwningRoom;

			for (int scorpionCountX = center.X - 3; scorpionCountX <= (center.X + 3); scorpionCountX++)
			{
				for (int scorpionCountY = center.Y - 3; scorpionCountY <= (center.Y + 3); scorpionCountY++)
				{
					WorldTile checkStompTile = GetTile(scorpionCountX, scorpionCountY);
					if (checkStompTile == null || checkStompTile.IsWall() || checkStompTile.iTerrain != TerrainType.TT_FLOOR
						|| !checkStompTile.IsEmpty() || checkStompTile.iOwningRoom != iMyRoomNumber) { continue; }

					SpawnCreature(new LocValue(scorpionCountX, scorpionCountY), "scorpion_compy");
				}
			}

			return true;
		}

		protected bool BuildTreasureRoomWithPortals(LocValue center)
		{
			// Puts a chest at the centre, then rolls each direction around it: 1 to 6 on 1d10
			// places a teleport trap, up to five traps in all.
			CreateTreasureChestAtLocation(center, null, null);

			// Load the neighbors of the treasure tile with teleport traps. To a point.

			WorldTile startPoint = GetTile(center);
			int iMaxTrapsPerBox = 0;

			for (int i = 0; i < (int)CompassDirection.CD_INVALID; i++)
			{
				WorldTile trapTile = GetTileNeighbor(startPoint, (CompassDirection)i);
				if (dmUtilities.RollDice("1d10") < 7 && iMaxTrapsPerBox < 5)
				{
					CreateTrapTeleportalFromHereToSomewhere(trapTile.Location);
					iMaxTrapsPerBox++;
				}
			}

			return true;
		}

		protected bool BuildBlingReaperRoom(LocValue reaperLocation)
		{
			// Try to find a room.

			dmBakedRoomInfo bakedRoom = theGame.GetSpecialBakedRoom("treasure_challenge_01");

			// Places the treasure_challenge_01 baked room. The secret room centre gets a bling
			// reaper statue that sends the player to the room's 's' point and knows every 't'
			// treasure spot. A return portal at 'z' comes back one tile below the statue, so
			// arrivals do not land on it.
			dmDungeonRoom createdRoom = null;
			LocValue NWCornerLoc = TryToPlaceSpecialRoomSomewhere(bakedRoom, ref createdRoom);

			if (NWCornerLoc.IsValid())
			{
				// The return portal drops the player one tile below the reaper.
				LocValue actualSpawnLocation = reaperLocation;
				++actualSpawnLocation.Y;

				// Spawn the reaper.
				dmBlingReaper reaper 
				= (dmBlingReaper)SpawnActorProp(reaperLocation, "statue_slotmachine");

				// Configure his list of locations from the 't' taggings in the baked room.
				foreach (LocValue prop in bakedRoom.GetListOfTilesMarked('t'))
				{
					// Treasure spots are stored in world coordinates by adding the room's NW
					// corner to each marker offset.
					reaper.AddTreasureLocation(prop + NWCornerLoc);
				}

				// ...and send the player to the 's' location when used.
				reaper.teleportDestination = bakedRoom.GetLocationOfTileMarked('s') + NWCornerLoc;


				// Spawn a return portal at the 'z' location.
				LocValue returnLocation = bakedRoom.GetLocationOfTileMarked('z');
				returnLocation = NWCornerLoc + returnLocation;
				dmTeleportal toPortal = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
				AddObjectToTile(toPortal, returnLocation.X, returnLocation.Y);
				
				toPortal.teleportLocation = actualSpawnLocation;
				toPortal.strEntryDialogText = "Back to the dungeon?";
				toPortal.strResponse1 = "Yes, I'm ready to get back to work.";
				toPortal.strResponse2 = "No, I'm going to stomp around here some more.";

				// Pay 2 Lose option
				if (dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_hide_portals) > 0) { P2L_CleansePortalOfText(toPortal); }

				// Room tiles are reserved and its borders closed, as with the other baked
				// challenge rooms.
				foreach (int roomTileRef in createdRoom.tilesInRoom)
				{
					WorldTile roomTile = GetTile(roomTileRef);
					if (roomTile != null) { roomTile.bNotFreeSpaceOrStairs = true; }
				}

				createdRoom.PreventDungeonExpansionAtBorders(this);

				return true;
			}

			return false;
		}

		protected dmTeleportal CreateTrapTeleportalFromHereToSomewhere(LocValue here)
		{
			// Pick somewhere to go to, in an area that doesn't have special room purposes,
			// and isn't in our line of sight.

			int iSanity = 0;

			LocValue targetLocation;
			targetLocation = new LocValue();
			targetLocation.Invalidate();

			// Up to 10000 random tiles are tried. A target must be unclipped floor or hallway, out
			// of sight of the trap, free, and not in a purpose room, so the trap always sends the
			// player somewhere unseen.
			while (iSanity < 10000 && !targetLocation.IsValid())
			{
				iSanity++;

				int iTileIndex = dmUtilities.RandomInt() % iMaxTiles;
				WorldTile selectedTargetTile = GetTile(iTileIndex);

				if (selectedTargetTile == null || selectedTargetTile.bClipped)
				{
					continue;
				}

				if (!selectedTargetTile.IsFloor() && selectedTargetTile.iTerrain != TerrainType.TT_HALLWAY)
				{
					continue;
				}

				if (LineOfSightBetween(here, selectedTargetTile.Location)
					|| selectedTargetTile.bNotFreeSpaceOrStairs)
				{
					continue;
				}

				// The range check guards the ListOfRooms lookup. Tiles owned by no room, or by IDs
				// beyond the list, are accepted.
				if (selectedTargetTile.iOwningRoom >= 0 && selectedTargetTile.iOwningRoom < ListOfRooms.Count && ListOfRooms[selectedTargetTile.iOwningRoom].bHasPurpose)
				{
					continue;
				}

				targetLocation = selectedTargetTile.Location;
			}

			// When no target is found, no portal is spawned and callers get null.
			if (!targetLocation.IsValid()) return null;

			// Okay, we're golden.

			dmTeleportal ret = (dmTeleportal)theGame.SpawnActorFromArchetype("ground_teleportal");

			AddObjectToTile(ret, here.X, here.Y);
			// The portal is hidden until used and triggers automatically, which makes it work as a
			// trap rather than a visible exit.
			ret.bHiddenUntilUsed = true;
			ret.bAutoPortal = true;
			ret.teleportLocation = targetLocation;

			return ret;
		}
	}
}
