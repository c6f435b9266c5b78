using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// A persistent zone map utilizing a premade floor that can be tested.
	/// </summary>
	public class dmDungeonLevel_BossLair : dmDungeonLevel_Structured
	{

		/// <summary>
		/// 
		/// </summary>
		/// <param name="theGame"></param>
		public override void InitializeFromData(dmGame theGame)
		{
			iRoomCount = 1;
			// Each floor adds 60 tiles per side, so floor 1 is 260x260 and floor 2 is 320x320.
			iWorldSizeX = 200 + (60 * floorNum);
			iWorldSizeY = 200 + (60 * floorNum);

			InitializeWorld(iWorldSizeX, iWorldSizeY, "dungeon", theGame);

			this.ListOfRooms = new List<dmDungeonRoom>();
			this.ListOfHalls = new List<dmDungeonHall>();
			this.SeedTiles = new List<WorldTile>();

			// Trap tables are looked up by name, with the threat level appended, and a separate
			// "_H" variant is used for halls.
			this.trapTable = menace.strTrapChartBase + "_" + iActualThreat.ToString();
			this.trapHallTable = menace.strTrapChartBase + "_H" + iActualThreat.ToString();

			// Floor 0 rolls 1d6 for 13 to 18 sections; floor 2 rolls 5d6 for 17 to 42.
			MAX_FLOOR_SECTIONS = 12 + dmUtilities.RollDice((1 + floorNum * 2).ToString() + "d6");
			MAX_FAILED_EXPANSIONS = 10000;
			WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;

			// The base initialisation runs last, after all the size and table fields it may read
			// are set.
			base.InitializeFromData(theGame);
		}

		/// <summary>
		/// Lays turns the big walls of the Gorebox Sanctum into special wall locations.
		/// </summary>
		/// <param name="x1">Lowest X index of the section</param>
		/// <param name="y1">Lowest Y index of the section</param>
		/// <param name="x2">Highest X index of the section</param>
		/// <param name="y2">Highest Y index of the section</param>
		public void CraftWallSection(int x1, int y1, int x2, int y2, dmGame theGame)
		{
			for (int i = x1; i <= x2; i++)
			{
				for (int j = y1; j <= y2; j++)
				{
					// The tile is null-checked because the section bounds are not clamped to the
					// map.
					if (GetTile(i, j) != null)
						ChangeTileToArchetype(i, j, TerrainType.TT_WALL, true);
				}
			}
		}

		/// <summary>
		/// Spawns an actor from the given archetype into the tile.
		/// </summary>
		/// <param name="obstacleName"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="theGame"></param>
		public virtual void CreateObstacle(string obstacleName, int x, int y, dmGame theGame)
		{
			dmActor theObject = theGame.SpawnActorFromArchetype(obstacleName); 

			// Unlike AddObjectToTile, this sets the location and appends the actor straight to the
			// tile's list, and it has no null check on the spawned actor or the tile.
			theObject.Location = new LocValue(x, y);

			GetTile(x, y).AddObjectToContainedList(theObject);
			
		}

		/// <summary>
		/// Adds a chest to the tile.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="theGame"></param>
		public void CreateChestAtLocation(int x, int y, dmGame theGame)
		{
			dmContainer theContainer;
			
			theContainer = (dmContainer)theGame.SpawnActorFromArchetype(genData.chestType);
			// A chest archetype that fails to spawn is skipped without error.
			if (theContainer == null)
				return;
			theContainer.treasureTable = "treasure_table_10";
			// Each chest holds 5 to 7 items from the fixed table.
			theContainer.numItems = dmUtilities.RollDice("4+1d3");

			LocValue loc;
			loc = new LocValue(x, y);
			// An invalid location also drops the chest silently, after it has been spawned.
			if (!loc.IsValid())
				return;

			AddObjectToTile(theContainer, loc.X, loc.Y);
		}

		/// <summary>
		/// Construct a region of the dungeon.
		/// </summary>
		/// <param name="WorldGenSeed"> random generation number seed</param>
		/// <param name="_theGame"> refererence to the game</param>
		/// <param name="strAreaName">a refenential name assigned to next area, if any</param>
		/// <param name="_floorNum">user-presented floor number</param>
		/// <param name="strGenData"> name of data archetype used for dungeon visual theming</param>
		/// <param name="iBaseThreat">threat level applied to random generation</param>
		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			// Load in the gorebox sanctum
			dmUtilities.SeedWorldGenerator(WorldGenSeed);
			// instance the best-known level data
			genData = dunData = (dmDungeonData)_theGame.GetNewGenerationDataArchetype(strGenData); 

			// save all variables the InitializeWorld function would be okay having already filled.
			theGame = _theGame;
			// floorNum and the threat level have to be set before InitializeFromData, which uses
			// them for the map size and the trap table names.
			floorNum = _floorNum;
			SetThreatLevel(iBaseThreat);

			InitializeFromData(theGame);
			this.levelName = strAreaName;
			this.saveName = this.levelName.Replace(' ', '_');
			this.saveName = this.saveName + "_F_" + this.floorNum.ToString();

			// Every tile starts as floor; the rim and the wall sections added afterwards mark out
			// the chambers, and doors, obstacles and stairs go in between.
			for (int i = 0; i < iMaxTiles; i++)
			{

				// fill every tile with floor
				worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[(int)TerrainType.TT_FLOOR]);

				worldTileData[i].iTileID = i;
				worldTileData[i].Location.X = i % iWorldSizeX;
				worldTileData[i].Location.Y = i / iWorldSizeX;

				// Marks a two-tile rim on every edge. Y is taken as i / iWorldSizeY, which gives
				// the right row only because the map is square.
				if (i % this.iWorldSizeX < 2 || i / this.iWorldSizeY < 2 ||
					i % this.iWorldSizeX > this.iWorldSizeX - 3 || i / this.iWorldSizeY > this.iWorldSizeY - 3)
				{
					ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
				}
			}

			WorldTile seedTile = null;

			// The GP 2
			CraftWallSection( 9, 19,  22, 19, theGame);
			CraftWallSection(9, 25,  22, 25, theGame);
			CraftWallSection(9, 19, 9, 25, theGame);
			CraftWallSection(22, 19, 22, 25, theGame);

			// The up stairway is placed at a fixed (11,12), which does not change with the map
			// size.
			BuildUpStairway(new LocValue(11, 12));

			// The South Door 5
			seedTile = GetTile(22, 22);
			CreateDoorAtLocation(seedTile, theGame);

			// Draw Campfires Center 12
			CreateObstacle("obstacle_fire_pit_lit", 10, 20, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 12, 20, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 14, 20, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 16, 20, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 18, 20, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 20, 20, theGame);

			CreateObstacle("obstacle_fire_pit_lit", 10, 24, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 12, 24, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 14, 24, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 16, 24, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 18, 24, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 20, 24, theGame);

			CreateObstacle("obstacle_fire_pit_lit", 21, 21, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 21, 23, theGame);


			// The South Stairs 7
			CraftWallSection(23, 18, 24, 20, theGame);
			CraftWallSection(23, 24, 24, 26, theGame);
			CraftWallSection(22, 26, 22, 33, theGame);

			// North Campfire 4
			CraftWallSection(22, 12, 22, 19, theGame);

			// Hydra Section Placed 8
			CraftWallSection(25, 15, 28, 16, theGame);
			CraftWallSection(25, 28, 28, 29, theGame);
			CraftWallSection(26, 22, 27, 22, theGame);

			// The North-East Section 5
			CraftWallSection(22, 12, 30,12, theGame);
			CraftWallSection(30, 12, 30, 16, theGame);
			CraftWallSection(31, 16, 35, 16, theGame);

			// The chests sit between the wall sections of the north-east and south-east parts.
			CreateChestAtLocation(27, 13, theGame);

			// The South-East Section 5
			CraftWallSection(22, 32, 30, 32, theGame);
			CraftWallSection(30, 28, 30, 32, theGame);
			CraftWallSection(31, 28, 35, 28, theGame);

			CreateChestAtLocation(27, 32, theGame);

			// The sealed off area 13
			CraftWallSection(34, 18, 34, 21, theGame);
			CraftWallSection(34, 23, 34, 26, theGame);

			seedTile = GetTile(34, 22);
			CreateDoorAtLocation(seedTile, theGame);

			CraftWallSection(36, 16, 36, 19, theGame);
			CraftWallSection(36, 25, 36, 28, theGame);
			CraftWallSection(36, 19, 40, 19, theGame);
			CraftWallSection(36, 25, 40, 25, theGame);

			CraftWallSection(39, 20, 39, 21, theGame);
			CraftWallSection(39, 23, 39, 24, theGame);

			seedTile = GetTile(39, 22);
			CreateDoorAtLocation(seedTile, theGame);

			CreateObstacle("obstacle_skull_orb", 27, 18, theGame);
			CreateObstacle("obstacle_skull_orb", 27, 26, theGame);
			CreateObstacle("obstacle_skull_orb", 30, 20, theGame);
			CreateObstacle("obstacle_skull_orb", 30, 24, theGame);
			CreateObstacle("obstacle_skull_orb", 32, 21, theGame);
			CreateObstacle("obstacle_skull_orb", 32, 23, theGame);

			CreateObstacle("obstacle_fire_pit_lit", 33, 19, theGame);
			CreateObstacle("obstacle_fire_pit_lit", 33, 25, theGame);

			// Monsters are placed through CreateObstacle, so they go straight into the tile lists
			// rather than through AddObjectToTile.
			CreateObstacle("royal_cobra", 25, 17, theGame);
			CreateObstacle("royal_cobra", 26, 17, theGame);
			CreateObstacle("royal_cobra", 27, 17, theGame);
			CreateObstacle("royal_cobra", 25, 27, theGame);
			CreateObstacle("royal_cobra", 26, 27, theGame);
			CreateObstacle("royal_cobra", 27, 27, theGame);

			CreateObstacle("cultist_tea-reaver", 29, 21, theGame);
			CreateObstacle("cultist_tea-reaver", 29, 23, theGame);
			CreateObstacle("cultist_ballcaster", 33, 21, theGame);
			CreateObstacle("cultist_ballcaster", 33, 23, theGame);
			CreateObstacle("cultist_ballcaster", 37, 21, theGame);
			CreateObstacle("cultist_ballcaster", 37, 23, theGame);
			CreateObstacle("cultist_tea-reaver", 36, 21, theGame);
			CreateObstacle("cultist_tea-reaver", 36, 22, theGame);
			CreateObstacle("cultist_tea-reaver", 36, 23, theGame);

			CreateObstacle("elemental_hydra", 37, 22, theGame);
			

			// The Wizard chamber 13
			CraftWallSection(40, 19, 41, 19, theGame);
			CraftWallSection(40, 18, 42, 18, theGame);
			CraftWallSection(40, 17, 51, 17, theGame);

			CraftWallSection(40, 25, 41, 25, theGame);
			CraftWallSection(40, 26, 42, 26, theGame);
			CraftWallSection(40, 27, 51, 27, theGame);
			CraftWallSection(51, 17, 51, 27, theGame);

			CraftWallSection(43, 20, 43, 21, theGame);
			CraftWallSection(49, 20, 49, 21, theGame);

			CraftWallSection(43, 23, 43, 24, theGame);
			CraftWallSection(49, 23, 49, 24, theGame);

			CreateObstacle("obstacle_snake_pillar", 45, 20, theGame);
			CreateObstacle("obstacle_snake_pillar", 45, 24, theGame);
			CreateObstacle("obstacle_snake_pillar", 47, 20, theGame);
			CreateObstacle("obstacle_snake_pillar", 47, 24, theGame);
			CreateObstacle("boss_wizard", 46, 22, theGame);
			CreateObstacle("scorpion_compy", 45, 21, theGame);
			CreateObstacle("scorpion_compy", 45, 22, theGame);
			CreateObstacle("scorpion_compy", 45, 23, theGame);
			CreateObstacle("scorpion_compy", 46, 21, theGame);
			CreateObstacle("scorpion_compy", 46, 23, theGame);
			CreateObstacle("scorpion_compy", 47, 21, theGame);
			CreateObstacle("scorpion_compy", 47, 22, theGame);
			CreateObstacle("scorpion_compy", 47, 23, theGame);

			// Leave all of this unexplored

			for (int i = 0; i < iMaxTiles; i++)
			{
				worldTileData[i].bExplored = false;
			}

			ApplyWallAndFloorVariants();

		}
	}
}
