using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// Specific zone used to develop for the Academy.
	/// </summary>
	public class dmAcademyPitstop : dmAcademy
	{

		/// <summary>
		/// 
		/// </summary>
		/// <param name="_theGame"></param>
		public override void InitializeFromData(dmGame _theGame)
		{
			iWorldSizeX = 50;
			iWorldSizeY = 50;
			theGame = _theGame;

			InitializeWorld(iWorldSizeX, iWorldSizeY, "Academy Pitstop", theGame);

			this.ListOfRooms = new List<dmDungeonRoom>();
			this.ListOfNPCs = new List<dmTownsmans>();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="WorldGenSeed"></param>
		/// <param name="_theGame"></param>
		/// <param name="strAreaName"></param>
		/// <param name="floorNum"></param>
		/// <param name="strGenData"></param>
		/// <param name="iBaseThreat"></param>
		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
		{
			// GenerateWorld ignores the seed, area name, floor and threat; the pitstop is always
			// the same fixed 50x50 layout.
			InitializeFromData(_theGame);

			// grab the tileset
			genData = (dmDungeonData)theGame.GetNewGenerationDataArchetype(strGenData);

			// Fill with grass tiles
			GenerateClearDungeonBaseMap(genData.terrainTileTypes[(int)TerrainType.TT_GRASS], true);

			// set up some shortcuts to generation data
			dunData = (dmDungeonData)(genData);

			// Let's go straight into academy building.
			BuildAcademyRoom(9, 12, 25, 25, true, false);



			// add a short hall
			for (int j = 19; j <= 20; j++)
			{
				for (int i = 24; i <= 26; i++)
				{
					ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false);
				}
			}

			// Change floor in the middle of the room to have fancy seals.
			int floorIDX = 1;
			// Numbers the nine centre tiles 1 to 9 row by row, so (24,24) gets 1 and (26,26) gets
			// 9.
			for (int iY = 24; iY <= 26; iY++)
			{
				for (int iX = 24; iX <= 26; iX++)
				{
					GetTile(iX, iY).iFancyFloorSealIDX = floorIDX;
					floorIDX++;
				}
			}
			
			// add the gateway back to the boss level
			dmGateway thePortal = (dmGateway)theGame.SpawnActorFromArchetype("post_boss_portal");
			// The portal sits at the top of the short hall at (25,20), facing down into the room.
			AddObjectToTile(thePortal, 25, 20);
			thePortal.direction = GatewayDirection.down;

			// now calculate sprites and stuff
			this.GenerateRenderTiles();

			this.CreateCymeroRenderDataForTiles();

			// Every entry lands here, since GetStartLocation returns this regardless of the
			// gateway.
			this.startLocation = new LocValue(25, 25);

			SpawnTownsmans(new LocValue(25, 23), "npc_academy_headmaster", 0);

			SpawnTownsmans(new LocValue(22, 22), "npc_academy_armorer", 0);
			SpawnTownsmans(new LocValue(28, 22), "npc_academy_drill_sgt", 0);

			SpawnTownsmans(new LocValue(22, 24), "npc_academy_alchemist", 0);
			SpawnTownsmans(new LocValue(28, 24), "npc_academy_librarian", 0);

			SpawnTownsmans(new LocValue(22, 26), "npc_academy_gravedigger", 0);
			SpawnTownsmans(new LocValue(28, 26), "npc_academy_curator", 0);

			SpawnTownsmans(new LocValue(28, 28), "npc_academy_hatch", 0);

			
		}


		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override string GetWorldArchetype() { return "dmAcademyPitstop"; }

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override bool enforceLOS()
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
		{
			return true;
		}

		/// <summary>
		/// Get location for placing hero upon reentering an already-seen world.
		/// </summary>
		/// <returns></returns>
		public override LocValue GetStartLocation(dmGateway entry)
		{
			// no matter what - 
			return startLocation;
		}

		/// <summary>
		/// Before the level is loaded, make sure that tiles are the right category.
		/// </summary>
		public override void PostLoadMapCleanup(dmGame theGame)
		{
			// The seal indices are set again after load, in the same order as in GenerateWorld,
			// and render tiles are rebuilt after them so the seals are drawn.
			base.PostLoadMapCleanup(theGame);
			// Change floor in the middle of the room to have fancy seals.
			int floorIDX = 1;
			for (int iY = 24; iY <= 26; iY++)
			{
				for (int iX = 24; iX <= 26; iX++)
				{
					GetTile(iX, iY).iFancyFloorSealIDX = floorIDX;
					floorIDX++;
				}
			}
			// now calculate sprites and stuff
			this.GenerateRenderTiles();

			this.CreateCymeroRenderDataForTiles();
		}

	}
}
