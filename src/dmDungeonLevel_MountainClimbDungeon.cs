/*
 * Builds a fixed 100 by 100 level filled with one base terrain, carves a 5 by 5 floor patch and
 * starts the player in its middle, then picks a cell of one shared environment texture for each
 * tile. Floor tiles take an edge cell when the west or east neighbor is missing or TT_NODRAW, and
 * otherwise a random plain cell. Fence tiles choose a row from their north and south neighbors and
 * a column from their west and east neighbors. Hallway tiles become ladder pieces, chosen by
 * whether hallway continues above or below them. The Vector2 fields hold the origins of those
 * cells.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public class dmDungeonLevel_MountainClimbDungeon : dmDungeonLevel
	{
		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
			// The size is set before iMaxTiles is derived from it, giving 10000 tiles here.
			iWorldSizeX = 100;
			iWorldSizeY = 100;
			iMaxTiles = iWorldSizeX * iWorldSizeY;
			GenerateClearDungeonBaseMap(dunData.terrainTileTypes[38]); // chasm
			// Carve a 5 by 5 floor patch covering x and y 20 through 24; every other tile keeps
			// the base terrain.
			for (int x = 20; x < 25; ++x)
			{
				for (int y = 20; y < 25; ++y)
				{
					ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
				}
			}
			// 22,22 is the middle tile of the carved patch.
			startLocation = new LocValue(22, 22);			
			FinalizeDownStairwellCount();
			GenerateRenderTiles();
		}
		/// <summary>
		/// Overridden with an empty body, so calling it does nothing on this level.
		/// </summary>
		public override void CreateCymeroRenderDataForTiles() { }
		public override void CreateSingleRenderTile(int iTileIdx) 
		{
			WorldTile currTile = GetTile(iTileIdx);
			if (currTile == null) return;
			// Every tile, whatever its terrain, is pointed at the same environment texture; the
			// Vector2 offsets below select cells within it.
			currTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/mountain_climb_environment");
			if (currTile.iTerrain == TerrainType.TT_FLOOR)
			{
				// The west side is checked first, so a floor only one tile wide gets a left-edge
				// cell. A 1d10 roll below 5 picks the _01 cell and any other roll picks the _02
				// cell.
				WorldTile left = GetTileNeighbor(currTile, CompassDirection.CD_W);
				if (left == null || left.iTerrain == TerrainType.TT_NODRAW)
				{
					currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(dmUtilities.RollDice("1d10") < 5 ? tex_floor_left_01 : tex_floor_left_02);
					return;
				}
				WorldTile right = GetTileNeighbor(currTile, CompassDirection.CD_E);
				if (right == null || right.iTerrain == TerrainType.TT_NODRAW)
				{
					currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(dmUtilities.RollDice("1d10") < 5 ? tex_floor_right_01 : tex_floor_right_02);
					return;
				}
				// Floors with both side neighbors present pick one of four plain cells by a 1d4
				// roll.
				switch (dmUtilities.RollDice("1d4")) 
				{
					case 1:
						currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(tex_floor_01);
						return;
					case 2:
						currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(tex_floor_02);
						return;
					case 3:
						currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(tex_floor_03);
						return;
					case 4:
						currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(tex_floor_04);
						return;
				}
			}
			else if (currTile.iTerrain == TerrainType.TT_FENCE)
			{
				// A side counts as an edge when its neighbor is missing or is not fence. North and
				// south pick the row: both edges give the ftc row, south only gives the bottom
				// row, north only the top row, and neither the middle row. West and east pick the
				// column, with west checked first, so a fence tile with no fence on either side
				// gets the left cell.
				WorldTile south = GetTileNeighbor(currTile, CompassDirection.CD_S);
				bool isWallSouth = (south == null || south.iTerrain != TerrainType.TT_FENCE);
				WorldTile north = GetTileNeighbor(currTile, CompassDirection.CD_N);
				bool isWallNorth = (north == null || north.iTerrain != TerrainType.TT_FENCE);
				WorldTile left = GetTileNeighbor(currTile, CompassDirection.CD_W);
				bool isWallLeft = (left == null || left.iTerrain != TerrainType.TT_FENCE);
				WorldTile right = GetTileNeighbor(currTile, CompassDirection.CD_E);
				bool isWallRight = (right == null || right.iTerrain != TerrainType.TT_FENCE);
				if (isWallSouth && isWallNorth)
				{
					if (isWallLeft) { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(tex_wall_ftc_left); return; }
					else if (isWallRight) { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(tex_wall_ftc_right); }
					else { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(dmUtilities.RollDice("1d10") < 5 ? tex_wall_ftc_middle_01 : tex_wall_ftc_middle_02); return; }
				}
				else if (isWallSouth)
				{
					if (isWallLeft) { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(tex_wall_bottom_left); return; }
					else if (isWallRight) { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(tex_wall_bottom_right); }
					else { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(dmUtilities.RollDice("1d10") < 5 ? tex_wall_bottom_middle_01 : tex_wall_bottom_middle_02); return; }
				}
				else if (isWallNorth)
				{
					if (isWallLeft) { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(tex_wall_top_left_01); return; }
					else if (isWallRight) { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(tex_wall_top_right_01); }
					else { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(dmUtilities.RollDice("1d10") < 5 ? tex_wall_top_middle_01 : tex_wall_top_middle_02); return; }
				}
				else
				{
					if (isWallLeft) { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(tex_wall_left_01); return; }
					else if (isWallRight) { currTile.rectCymeroWall = dmUtilities.Vec2TileRect(tex_wall_right_01); }
					else {currTile.rectCymeroWall = dmUtilities.Vec2TileRect(dmUtilities.RollDice("1d10") < 5 ? tex_wall_middle_01 : tex_wall_middle_02); return; }
				}
			}
			else if (currTile.iTerrain == TerrainType.TT_HALLWAY)
			{
				// Ladders follow the same vertical rule against hallway neighbors: no hallway
				// above or below gives tex_ladder_ftc, none below gives the bottom piece, none
				// above the top piece, and otherwise the middle piece.
				WorldTile south = GetTileNeighbor(currTile, CompassDirection.CD_S);
				bool isWallSouth = (south == null || south.iTerrain != TerrainType.TT_HALLWAY);
				WorldTile north = GetTileNeighbor(currTile, CompassDirection.CD_N);
				bool isWallNorth = (north == null || north.iTerrain != TerrainType.TT_HALLWAY);
				if (isWallSouth && isWallNorth) { currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(tex_ladder_ftc); }
				else if (isWallSouth) { currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(tex_ladder_bottom); }
				else if (isWallNorth) { currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(tex_ladder_top); }
				else { currTile.rectCymeroFloor = dmUtilities.Vec2TileRect(tex_ladder_middle); }
			}
			
		}
		/// <summary>
		/// Hallway tiles count as floor along with TT_FLOOR, and a null tile is never floor.
		/// </summary>
		public override bool IsFloorTile(WorldTile checkTile) { return checkTile != null && (checkTile.iTerrain == TerrainType.TT_FLOOR || checkTile.iTerrain == TerrainType.TT_HALLWAY); }
		/// <summary>
		/// Cell origins in the environment texture, all multiples of 64: columns 0, 64/128 and 192
		/// hold the left, middle and right pieces, each row steps down by 64, and the ladder cells
		/// sit in columns 256 and 320.
		/// </summary>
		Vector2 tex_floor_01 = new Vector2(64, 128);
		Vector2 tex_floor_02 = new Vector2(128, 128);
		Vector2 tex_floor_03 = new Vector2(64, 192);
		Vector2 tex_floor_04 = new Vector2(128, 192);
		Vector2 tex_floor_left_01 = new Vector2(0, 128);
		Vector2 tex_floor_left_02 = new Vector2(0, 192);
		Vector2 tex_floor_right_01 = new Vector2(192, 128);
		Vector2 tex_floor_right_02 = new Vector2(192, 192);
		Vector2 tex_wall_ftc_left = new Vector2(0, 256);
		Vector2 tex_wall_ftc_middle_01 = new Vector2(64, 256);
		Vector2 tex_wall_ftc_middle_02 = new Vector2(128, 256);
		Vector2 tex_wall_ftc_right = new Vector2(192, 256);
		Vector2 tex_wall_top_left_01 = new Vector2(0, 320);
		Vector2 tex_wall_top_middle_01 = new Vector2(64, 320);
		Vector2 tex_wall_top_middle_02 = new Vector2(128, 320);
		Vector2 tex_wall_top_right_01 = new Vector2(192, 320);
		Vector2 tex_wall_left_01 = new Vector2(0, 384);
		Vector2 tex_wall_middle_01 = new Vector2(64, 384);
		Vector2 tex_wall_middle_02 = new Vector2(128, 384);
		Vector2 tex_wall_right_01 = new Vector2(192, 384);
		Vector2 tex_wall_bottom_left = new Vector2(0, 448);
		Vector2 tex_wall_bottom_middle_01 = new Vector2(64, 448);
		Vector2 tex_wall_bottom_middle_02 = new Vector2(128, 448);
		Vector2 tex_wall_bottom_right = new Vector2(192, 448);
		Vector2 tex_ladder_top = new Vector2(256, 320);
		Vector2 tex_ladder_middle = new Vector2(256, 384);
		Vector2 tex_ladder_bottom = new Vector2(256, 448);
		Vector2 tex_ladder_ftc = new Vector2(320, 448);
	}
}
