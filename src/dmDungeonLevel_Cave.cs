using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
namespace DungeonMans
{
	/// <summary>
	/// A level used to connect two overworld regions.
	/// </summary>
	public class dmDungeonLevel_Cave : dmDungeonLevel
	{
		LocValue westStartLocation;
		LocValue eastStartLocation;

		LocValue westOverworldExitLocation;
		LocValue eastOverworldExitLocation;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="WorldGenSeed"></param>
		/// <param name="_theGame"></param>
		/// <param name="strAreaName"></param>
		/// <param name="_floorNum"></param>
		/// <param name="strGenData"></param>
		/// <param name="iBaseThreat"></param>
		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			// SEED ALL DI WURLD
			dmUtilities.SeedWorldGenerator(WorldGenSeed); 

			// ESGTABLISH SOME THINGS
			// Time to load this puppy up!
			theGame = _theGame;
			// genData is cast to dmAreaData here and then to dmDungeonData, so the archetype must
			// be a dmDungeonData.
			genData = (dmAreaData)theGame.GetNewGenerationDataArchetype(strGenData);

			// set up some shortcuts to generation data
			dunData = (dmDungeonData)(genData);

			theGame = _theGame;
			floorNum = _floorNum; SetThreatLevel(iBaseThreat);
			this.levelName = strAreaName;
			// The world is initialised twice, first here and then again at 200x80 below; tiles and
			// sizes come from the second call.
			InitializeFromData(theGame);
			this.saveName = this.levelName.Replace(' ', '_');
			this.saveName = this.saveName + "_F_" + this.floorNum.ToString();

			// PART ONE - MAKE SOME TILES
			InitializeWorld(200, 80, strAreaName, _theGame);

			// who made this overworld
			dmCaveGateway dmPlacedTheGateway = (dmCaveGateway)theGame.currentActivatedGateway;
			westOverworldExitLocation = dmPlacedTheGateway.westExitLocation;
			eastOverworldExitLocation = dmPlacedTheGateway.eastExitLocation;

			for (int i = 0; i < iMaxTiles; i++)
			{
				worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[(int)TerrainType.TT_MOUNTAINS]);

				worldTileData[i].iTileID = i;
				worldTileData[i].Location.X = i % iWorldSizeX;
				worldTileData[i].Location.Y = i / iWorldSizeX;

				// Make all tiles come to life to avoid a dark cave.
				worldTileData[i].bIsLit = true;
			}

			// Time to populate the tile list with a couple of important markers first, so that we can have
			// the guarantee of an entrance, exit, path the size of a chokepoint, and STILL allow the other
			// room to generate in parallel!
			List<CaveBuildMarker>[] caveSections;
			CaveBuildMarker mkr;

			// The cave is divided into 9 sections. Randomly select how many markers will appear in each section.
			caveSections = new List<CaveBuildMarker>[9];
			// There will be one marker for the start of the map
			int numMarkers = 1;
			// Sections 0..7 get their columns at 10 + 20*section, giving x 10, 30 ... 150. Section
			// 0 gets one marker, and later sections get 2 to 4 each.
			for (int section = 0; section < 8; section++)
			{
				int edgeLocation = 10 + (section * 20);
				for (int curMarker = 0; curMarker < numMarkers; curMarker++)
				{
					// A row offset of 9 to 72 keeps the markers away from the top and bottom of
					// the 80-row map.
					int randomNegativeOffset = dmUtilities.RollDice("1d64 + 8" );
					mkr = new CaveBuildMarker();
					// Every section's first marker is flagged bIsWestEnd, not only the map start.
					if (curMarker == 0)
						mkr.bIsWestEnd = true;
					mkr.iTileNum = edgeLocation + (randomNegativeOffset * this.iWorldSizeX);
					if (caveSections[section] == null)
						caveSections[section] = new List<CaveBuildMarker>();
					caveSections[section].Add(mkr);
				}
				numMarkers = dmUtilities.RollDice("1d3+1");
			}

			// last marker is the end of the map.
			mkr = new CaveBuildMarker();
			mkr.bIsEastEnd = true;
			// The east end uses column 190, ten tiles in from the 200-wide map's right edge.
			mkr.iTileNum = ( 190 ) + (dmUtilities.RollDice("1d64 + 8") * this.iWorldSizeX);
			caveSections[8] = new List<CaveBuildMarker>();
			caveSections[8].Add(mkr);


			// Next, we're going to construct some rooms. Rooms need only land in one of the sections, but should not OVERLAP
			// the markers, so they need to be small enough to not overlap the markers, while creating the large pockets that would
			// comprise a real cave room.
			for (int section = 0; section < 9; section++)
			{
				foreach (CaveBuildMarker curMarker in caveSections[section])
				{
					// Rooms are carved before the corridors, so the corridors can cut through the
					// rooms later.
					CreateCaveRoomFromLocation(curMarker.iTileNum);
				}
			}
			// Joining roads


			for (int section = 0; section < 8; section++)
			{
				foreach (CaveBuildMarker wMarker in caveSections[section])
				{
					// Just walk forward, and in any direction from section to section, making the connections.
					CaveBuildMarker target = caveSections[section + 1][dmUtilities.RandomInt() % caveSections[section + 1].Count];
					ConnectTwoCaveMarkers(wMarker, target);
				}
			}

			for (int section = 1; section <= 8; section++)
			{
				foreach (CaveBuildMarker ebmkr in caveSections[section])
				{
					// Section 0 gets no encounter, so the west start stays clear, while the east
					// end in section 8 does get one.
					dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(ebmkr.iTileNum), 6, 6, this);
				}
			}

			// The stairs are built on the marker tiles after the rooms, corridors and encounters,
			// so nothing carved earlier overwrites them.
			startLocation = GetTile(caveSections[0][0].iTileNum).Location;
			westStartLocation = startLocation;
			BuildUpStairway(westStartLocation);
			eastStartLocation = GetTile(caveSections[8][0].iTileNum).Location;
			BuildUpStairway(eastStartLocation);

			ApplyWallAndFloorVariants();

			// now calculate sprites and stuff
			this.GenerateRenderTiles();
			this.CreateCymeroRenderDataForTiles();
			
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override LocValue GetStartLocation(dmGateway entry)
		{
			// A cave gateway picks the west or east start by its bWestSideEntry flag; any other
			// gateway uses startLocation.
			if (entry is dmCaveGateway)
				if (((dmCaveGateway)entry).bWestSideEntry == true)
					return westStartLocation;
				else
					return eastStartLocation;
			else
				return startLocation;
		}


		/// <summary>
		/// This function will open up 'caves' that can generate into adjacent tiles, similar to
		/// the piston problemi in Minecraft, where you sometimes need to pull back a block before
		/// advancing the piston head, so that rooms can 'grow' into other floor spaces that would
		/// otherwise trap the entire entry point in a wall.
		/// </summary>
		/// <param name="iTileNum"></param>
		private void CreateCaveRoomFromLocation(int iTileNum)
		{
			// Create a core of floor at the position.
			WorldTile coreFloor = GetTile(iTileNum);

			ChangeTileToArchetype(ref coreFloor, TerrainType.TT_FLOOR, true);

			// Rooms are 8 to 12 wide and 6 to 9 tall, centred on the marker; off-map cells are
			// skipped.
			int width = dmUtilities.RollDice("1d5 + 7");
			int height = dmUtilities.RollDice("1d4 + 5");

			List<int> edgeTiles = new List<int>();

			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					int curX = coreFloor.Location.X + i - (width/2);
					int curY = coreFloor.Location.Y + j - (height/2);

					WorldTile curTile = GetTile(curX, curY);

					if (curTile != null)
					{
						ChangeTileToArchetype(ref curTile, TerrainType.TT_FLOOR, true);

						// Add the border tiles of the rectangle to our edge list.
						if (i == 0 || j == 0 || i == width - 1 || j == height - 1 )
						{
							edgeTiles.Add(curTile.iTileID);
						}
					}
				}
			}

			// now finalize extrusion - take each tile in the EdgeTiles list, and add 3 to N steps in either
			// cardinal or ordinal directions.
			foreach (int rootTileNum in edgeTiles)
			{
				WorldTile rootTile = GetTile(rootTileNum);
				
				// some edge tiles just need to be wall...
				if (dmUtilities.RollDice("1d8") < 3)
				{
					ChangeTileToArchetype(ref rootTile, TerrainType.TT_WALL, true);
					continue; // so that I'm not filling in slow as hell.
				}
					
				int steps = dmUtilities.RollDice("1d4");

				for (int i = 0; i < steps; i++)
				{
					// The direction is 0 to 7, covering all eight neighbours. The result is not
					// null-checked, so this needs the room edge to stay off the map border.
					int randDir = dmUtilities.RollDice("1d8 -1 ");
					WorldTile candidateTile = GetTileNeighbor(rootTile, randDir);
					// knock out walls, and wall up anything else.
					if (candidateTile.iTerrain == TerrainType.TT_WALL)
					{
						ChangeTileToArchetype(ref candidateTile, TerrainType.TT_FLOOR, true);
					}
					else
					{
						ChangeTileToArchetype(ref candidateTile, TerrainType.TT_WALL, true);
					}
				}
			}
		}

		/// <summary>
		/// This function will generate a path between two markers that has chokepoints of min size three.
		/// path is like a roman road - directly east if possible, 
		/// </summary>
		/// <param name="west"></param>
		/// <param name="east"></param>
		private void ConnectTwoCaveMarkers(CaveBuildMarker west, CaveBuildMarker east)
		{
			// make the markers aware of eachother
			west.east = east;
			east.west = west;

			WorldTile eastTarget = GetTile(east.iTileNum);
			WorldTile westTarget = GetTile(west.iTileNum);

			// at every tile, the next tile is generated as a normal to the
			// line between the markers, connecting all of the tiles.
			// I normalize the unit vector using tile direction, then add it to the chonker.

			Vector2 stepDir = eastTarget.Location - westTarget.Location;
			LocValue curTileLoc = westTarget.Location;
			Vector2 stepWorker = curTileLoc;

			stepDir.Normalize();

			while(curTileLoc != eastTarget.Location)
			{
				// Make the current tile a walkable cave.
				WorldTile curTile = GetTile(curTileLoc);
				ChangeTileToArchetype(ref curTile, TerrainType.TT_FLOOR, true);

				// Select pre and post heights, then decrease and apply to tiles in a straight line.
				int preSize= dmUtilities.RollDice("1d3 + 1");
				int postSize = dmUtilities.RollDice("1d4 - 1");

				int yMin = curTileLoc.Y - preSize;
				int yMax = curTileLoc.Y + postSize;

				for (int yHeight = yMin; yHeight <= yMax; yHeight++)
				{
					WorldTile buildTile = GetTile(curTileLoc.X, yHeight);
					if (buildTile != null)
						ChangeTileToArchetype(ref buildTile, TerrainType.TT_FLOOR, true);
				}

				// establish stepDir as a unit vector for next point, then
				// advance the origin
				stepDir = eastTarget.Location - stepWorker;
				if (stepDir.Length() <= 1.0f)
				{
					curTileLoc = eastTarget.Location;
					continue;
				}
				stepDir.Normalize();
				stepWorker = stepWorker + stepDir;
				// make sure we're not overwriting the tileloc with our current value, and rework the step if we are.
				while (((int)stepWorker.X == curTileLoc.X && (int)stepWorker.Y == curTileLoc.Y))
					stepWorker = stepWorker + stepDir;
				curTileLoc = stepWorker;
			}
		}

		/// <summary>
		/// Set heroes for appropriate entry gateway locations.
		/// </summary>
		public override void PostLoadMapCleanup(dmGame theGame)
		{
			// Checked before the base cleanup, while the hero location still reflects the arrival
			// point.
			CheckHeroPositionVsOverworldExits(theGame.dungeonMans.Location);

			base.PostLoadMapCleanup(theGame);
		}

		/// <summary>
		/// Setting locations needs to check and set what to send the player back to the overworld.
		/// </summary>
		/// <param name="nextLoc"></param>
		private void CheckHeroPositionVsOverworldExits(LocValue nextLoc)
		{
			LocValue curHeroLoc = theGame.dungeonMans.Location;
			// The hero's current tile wins. The candidate position matters only when the hero is
			// at neither start.
			if (curHeroLoc == this.eastStartLocation)
			{
				theGame.lastOverworldPosition = eastOverworldExitLocation;
			}
			else if (curHeroLoc == this.westStartLocation)
			{
				theGame.lastOverworldPosition = westOverworldExitLocation;
			}

			// now check with what's coming so we're ready for the next load...
			else if (nextLoc == this.eastStartLocation)
			{
				theGame.lastOverworldPosition = eastOverworldExitLocation;
			}
			else if (nextLoc == this.westStartLocation)
			{
				theGame.lastOverworldPosition = westOverworldExitLocation;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="iXLoc"></param>
		/// <param name="iYLoc"></param>
		/// <param name="theGame"></param>
		/// <returns></returns>
		public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
		{
			CheckHeroPositionVsOverworldExits(new LocValue(iXLoc, iYLoc));
			return base.CheckPotentialHeroPosition(iXLoc, iYLoc, theGame);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="w"></param>
		public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
		{
			// save entrance and exit locations.
			w.Write(westStartLocation.X);
			w.Write(westStartLocation.Y);
			w.Write(eastStartLocation.X);
			w.Write(eastStartLocation.Y);

			w.Write(westOverworldExitLocation.X);
			w.Write(westOverworldExitLocation.Y);
			w.Write(eastOverworldExitLocation.X);
			w.Write(eastOverworldExitLocation.Y);

			base.WriteToBinaryFile(ref w);
		}


		/// <summary>
		/// Load the zone definition from a saved binary file
		/// </summary>
		/// <param name="r"></param>
		/// <param name="_theGame"></param>
		public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
		{
			// Each LocValue's two reads are arguments, which C# evaluates left to right, so X is
			// read before Y.
			westStartLocation = new LocValue(r.ReadInt32(), r.ReadInt32());
			eastStartLocation = new LocValue(r.ReadInt32(), r.ReadInt32());

			westOverworldExitLocation = new LocValue(r.ReadInt32(), r.ReadInt32());
			eastOverworldExitLocation = new LocValue(r.ReadInt32(), r.ReadInt32());

			base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
		}

	}


}
