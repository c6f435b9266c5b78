/*
 * Generates a maze of nested square wall rings around tile 50,50. Doors are set into the rings,
 * and single wall tiles are placed in the corridors between them. Attempts repeat with a new seed
 * until the center can be reached from the start at 22,22. After that, unreachable tiles become
 * wall, chests go beside the corridor blockers, and doors standing in open space are removed. The
 * center holds the down stairs to a structured level, and encounters are placed on a grid. The
 * doorsAdded and ringObstacleTiles lists are filled during ring building and read later in
 * GenerateWorld.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
	public class dmDungeonLevel_SpiralMaze : dmDungeonLevel
	{
		List<dmActor> doorsAdded;
		List<WorldTile> ringObstacleTiles;
		/// <summary>
		/// Largest ring radius that can carry doors. The solid outer band reaches iMaxRadius+5,
		/// which is 36 tiles from the center, spanning x and y from 14 to 86.
		/// </summary>
		int iMaxRadius = 31;

		public override void InitializeFromData(dmGame theGame)
		{
			iRoomCount = 1;
			iWorldSizeX = 100;
			iWorldSizeY = 100;
			InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
			ListOfRooms = new List<dmDungeonRoom>();
			ListOfHalls = new List<dmDungeonHall>();
			WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;
			base.InitializeFromData(theGame);
		}
		void BuildConcentricWalls()
		{
			GenerateClearDungeonBaseMap(dunData.terrainTileTypes[5]);
			// Rings at odd radii 3, 5, … 31 leave one-tile corridors at the even radii between
			// them. Rings up to radius 29 get doors; radius 31 does not.
			for (int iRadius = 3; iRadius <= iMaxRadius; iRadius += 2)
			{
				BuildSingleWideWallRing(new LocValue(50, 50), iRadius, (iRadius < iMaxRadius-1));
			}
			// Radii 32 to 36 form a solid band with no doors.
			for (int iRadius = iMaxRadius+1; iRadius <= (iMaxRadius + 5); iRadius++)
			{
				BuildSingleWideWallRing(new LocValue(50, 50), iRadius, false);
			}
		}

		void BuildOpenAreasInConcentricWalls()
		{
			// Eleven clearings are cut, each centered on a ring of radius 12 plus 5d4, with a size
			// of 2 plus 1d5.
			for (int iRoomCount = 0; iRoomCount < 11; iRoomCount++)
			{
				int iRoomRadius = 12 + dmUtilities.RollDice("5d4");
				int iRoomSize = 2 + dmUtilities.RollDice("1d5");
			
				LocValue roomLoc = GetRandomLocationOnRingFromCenter(new LocValue(50, 50), iRoomRadius);
				CreateClearSquareArea(roomLoc, iRoomSize);
			}
		}

		void CreateClearSquareArea(LocValue areaCenter, int iRoomSize)
		{
			// The half-size is integer-divided, so the cleared side is always odd: size 3 clears 3
			// by 3, and sizes 4 and 5 both clear 5 by 5.
			for (int x = areaCenter.X - (iRoomSize/2); x <= areaCenter.X + (iRoomSize/2); x++)
			{
				for (int y = areaCenter.Y - (iRoomSize/2); y <= areaCenter.Y + (iRoomSize/2); y++)
				{
					ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
				}
			}
		}

		void BuildSingleWideWallRing(LocValue center, int radius, bool bMakeDoors)
		{
			LocValue corner1 = new LocValue(center.X-radius, center.Y-radius);
			LocValue corner2 = new LocValue(center.X + radius, center.Y - radius);
			LocValue corner3 = new LocValue(center.X - radius, center.Y + radius);
			LocValue corner4 = new LocValue(center.X + radius, center.Y + radius);
			ConvertLineToTerrain(corner1, corner2, TerrainType.TT_WALL, 1);
			ConvertLineToTerrain(corner1, corner3, TerrainType.TT_WALL, 1);
			ConvertLineToTerrain(corner2, corner4, TerrainType.TT_WALL, 1);
			ConvertLineToTerrain(corner3, corner4, TerrainType.TT_WALL, 1);

			// The door count grows with radius: 1 up to radius 3, 2 up to 8, 4 up to 14, 8 up to
			// 20, and 12 beyond. A ring with doors also gets one fewer blocker in the corridor at
			// radius+1. For example, radius 21 gets 12 doors and 11 blockers, while radius 3 gets
			// one door and none.
			int iNumDoors = 1;
			if (radius > 20)
			{
				iNumDoors = 12;
			}
			else if (radius > 14)
			{
				iNumDoors = 8;
			}
			else if (radius > 8)
			{
				iNumDoors = 4;
			}
			else if (radius > 3)
			{
				iNumDoors = 2;
			}
			for (int iDoorIter = 0; iDoorIter < iNumDoors && bMakeDoors; iDoorIter++)
			{
				PlaceDoorOrWallInRing(center, radius, true);
			}

			for (int iWallIter = 0; iWallIter < (iNumDoors - 1) && bMakeDoors; iWallIter++)
			{
				PlaceDoorOrWallInRing(center, radius + 1, false);
			}
		}

		void PlaceDoorOrWallInRing(LocValue center, int radius, bool bPlaceDoor)
		{
			LocValue locDoor = GetRandomLocationOnRingFromCenter(center, radius);
			if (bPlaceDoor)
			{
				doorsAdded.Add(CreateDoorAtLocation(GetTile(locDoor), theGame));
			}
			else
			{
				ChangeTileToArchetype(locDoor.X, locDoor.Y, TerrainType.TT_WALL, false);
				ringObstacleTiles.Add(GetTile(locDoor));
			}
		}

		LocValue GetRandomLocationOnRingFromCenter(LocValue center, int radius)
		{
			int iDirection = dmUtilities.RollDice("1d4");
			LocValue freeLoc = new LocValue(-1, -1);
			switch (iDirection)
			{
				case 1: // negative x
					freeLoc.X = center.X - radius;
					// 1d4 picks a side, and the other coordinate is center minus radius plus
					// RandomInt modulo twice the radius. For a non-negative RandomInt this spans
					// center-r through center+r-1.
					freeLoc.Y = (dmUtilities.RandomInt() % (radius * 2)) + (center.Y - radius);
					break;
				case 2: // positive x
					freeLoc.X = center.X + radius;
					freeLoc.Y = (dmUtilities.RandomInt() % (radius * 2)) + (center.Y - radius);
					break;
				case 3: // negative y
					freeLoc.X = (dmUtilities.RandomInt() % (radius * 2)) + (center.X - radius);
					freeLoc.Y = center.Y - radius;
					break;
				case 4: // positive y
					freeLoc.X = (dmUtilities.RandomInt() % (radius * 2)) + (center.X - radius);
					freeLoc.Y = center.Y + radius;
					break;
				
			}
			return freeLoc;
		}

		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			// Attempts repeat until the center tile is reachable. Each failure increments the seed
			// passed to the base generation and discards that attempt's doors and blocker tiles.
			bool bFoundValidSolution = false;
			List<WorldTile> listReachableTiles = null;
			doorsAdded = new List<dmActor>();
			ringObstacleTiles = new List<WorldTile>();
			WorldTile centerTile = GetTile(50, 50);
			while (!bFoundValidSolution)
			{
				DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
				// Doors from a failed attempt are removed in the retry branch; recorded obstacle
				// tiles are cleared there too.
				GenerateClearDungeonBaseMap(dunData.terrainTileTypes[5], true); // walls
				BuildConcentricWalls();
				BuildOpenAreasInConcentricWalls();
				startLocation = new LocValue(22, 22);
				CreateClearSquareArea(startLocation, 7);

				// The center tile is read again after each regeneration rather than reused from
				// before the loop.
				centerTile = GetTile(50, 50);
				listReachableTiles = GetAllReachableTilesFromStartPoint(startLocation, false, false, false);
				if (listReachableTiles.Contains(centerTile))
				{
					bFoundValidSolution = true;
				}
				else
				{
					WorldGenSeed++;
					// remove pre-placed doors:
					foreach (dmActor door in doorsAdded)
					{
						if (door != null)
						{
							door.RemoveMeFromGame(theGame);
						}
					}
					doorsAdded.Clear();
					ringObstacleTiles.Clear();
				}
			}
			if (!dmFiniteDungeon.bInfiniteDungeonMode)
			{
				BuildUpStairway(startLocation);
			}

			// Every tile not reachable from the start becomes wall, which seals off any pocket the
			// maze cut off.
			for (int iTile = 0; iTile < iMaxTiles; iTile++)
			{
				if (!listReachableTiles.Contains(GetTile(iTile)))
				{
					ChangeTileToArchetype(iTile, TerrainType.TT_WALL, false);
				}
			}

			// place treasure chests beside the single-wide wall segments.
			foreach (WorldTile ringObstacle in ringObstacleTiles)
			{
				// All eight neighbors of each blocker are checked. An open, unclipped neighbor
				// with at most one adjacent open tile gets a chest half the time.
				for (CompassDirection iNeighbor = CompassDirection.CD_N; (int)iNeighbor < 8; iNeighbor++)
				{
					WorldTile neighborTile = GetTileNeighbor(ringObstacle, iNeighbor);
					if (neighborTile != null 
						&& !neighborTile.bClipped 
						&& !neighborTile.IsWall() 
						&& dmUtilities.RollDice("1d100") <= 50 
						&& NumAdjacentOpenTiles(neighborTile, false) <= 1)
					{
						CreateTreasureChestAtLocation(neighborTile.Location, null, null);
					}
				}
			}
			
			// A door with 7 or more open neighbors no longer separates anything and is removed.
			foreach (dmActor door in doorsAdded)
			{
				if (door != null)
				{
					WorldTile doorTile = GetTile(door.Location);
					if (NumAdjacentOpenTiles(doorTile, false) >= 7)
					{
						door.RemoveMeFromGame(theGame);
					}
				}
				
			}
			
			dmGateway stairsDown = BuildDownStairway(centerTile.Location);
			// The generation data has "spiral_dungeon" replaced with "standard_dungeon", so the
			// floor below is built as a structured level.
			stairsDown.areaGenerationData = stairsDown.areaGenerationData.Replace("spiral_dungeon", "standard_dungeon");
			stairsDown.worldArchetypeToLoad = "dmDungeonLevel_Structured";
			// Encounters go on a 7-tile grid from 23 to 72 on both axes (50 ± 27, step 7), which
			// gives 64 placements of a 5 by 5 area.
			for (int iRow = 50 - (iMaxRadius-4); iRow <= 50 + (iMaxRadius - 4); iRow += 7)
			{
				for (int iCol = 50 - (iMaxRadius - 4); iCol <= 50 + (iMaxRadius - 4); iCol += 7)
				{
					dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(iRow, iCol), 5, 5, this);
				}
			}
			FinalizeDownStairwellCount();
			GenerateRenderTiles();
			CreateCymeroRenderDataForTiles();
		}
	}
}
