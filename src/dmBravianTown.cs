/*
 * Builds a town layout on an existing tile map. CreateTownLayout is the entry point: it stamps six
 * square huts through CreateBravianHut and one walled wurm pen through CreateTremorWurmRanch. It
 * then plants trees, paints an east-west road along row 25 and a north-south road down column 29,
 * and spawns townsfolk at fixed tiles. Last, it sets the hero's start tile.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// A town of huts, trees and roads, with a wurm ranch and its townsfolk.
	/// </summary>
	public class dmBravianTown : dmTown
	{
		/// <summary>
		/// A simple one-room hut with a single door, and no differentiated furniture.
		/// </summary>
		private void CreateBravianHut(dmGame theGame, int iRoomSize, LocValue center)
		{
			// Integer halving puts the given center at or just right of and below the middle for
			// even sizes; size 4 at center (30,21) gives corner (28,19) and floor columns 28..31,
			// rows 19..22.
			LocValue upperLeftCorner = new LocValue(center.X - (iRoomSize / 2), center.Y - (iRoomSize / 2));

			// first efficiently block out the inner overall space
			for (int i = upperLeftCorner.X; i < upperLeftCorner.X + iRoomSize; i++)
			{
				for (int j = upperLeftCorner.Y; j < upperLeftCorner.Y + iRoomSize; j++)
				{
					ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false);
				}
			}

			// select border tiles and change terrain
			for (int i = upperLeftCorner.X; i <= upperLeftCorner.X + iRoomSize - 1; i++)
			{
				// The wall ring sits one tile outside the floor square: the row above uses
				// interior-wall terrain, the row below plain wall. These loops leave the ring's
				// four diagonal corner tiles unchanged.
				ChangeTileToArchetype(i, upperLeftCorner.Y - 1, TerrainType.TT_WALL_INTERIOR, false);
				ChangeTileToArchetype(i, upperLeftCorner.Y + iRoomSize, TerrainType.TT_WALL, false);
			}
			// Side walls go in columns X-1 and X+size, covering only the floor's rows.
			for (int j = upperLeftCorner.Y; j <= upperLeftCorner.Y + iRoomSize - 1; j++)
			{
				ChangeTileToArchetype(upperLeftCorner.X - 1, j, TerrainType.TT_WALL, false);
				ChangeTileToArchetype(upperLeftCorner.X + iRoomSize, j, TerrainType.TT_WALL, false);
			}

			// Handle hut corners specially.
			ChangeTileToArchetype(upperLeftCorner.X, upperLeftCorner.Y, TerrainType.TT_WALL_INTERIOR, false);
			// The floor square's own corners are then walled, the top pair as interior wall and
			// the bottom pair as plain wall, so a size-3 hut keeps floor only in a plus shape.
			ChangeTileToArchetype(upperLeftCorner.X + iRoomSize - 1, upperLeftCorner.Y, TerrainType.TT_WALL_INTERIOR, false);
			ChangeTileToArchetype(upperLeftCorner.X, upperLeftCorner.Y + iRoomSize - 1, TerrainType.TT_WALL, false);
			ChangeTileToArchetype(upperLeftCorner.X + iRoomSize - 1, upperLeftCorner.Y + iRoomSize -1, TerrainType.TT_WALL, false);

			// exit location at (center.X, upperLeftCorner.Y + roomSize
			CreateDoorAtLocation(GetTile(center.X, upperLeftCorner.Y + iRoomSize), theGame);

		}

		/// <summary>
		/// Create the building where the yon can breed their little fire lizards!
		/// </summary>
		/// <param name="theGame"></param>
		/// <param name="topLeftCorner"></param>
		private void CreateTremorWurmRanch(dmGame theGame, LocValue topLeftCorner)
		{
			// Build the frame of the ranch, starting with the upper wall.
			for (int i = topLeftCorner.X; i < topLeftCorner.X + 9; i++)
			{
				// The outline spans ten tiles each way. These rows cover X..X+8, and the column
				// loop below adds X and X+9 over Y..Y+9, closing the corners. With the corner at
				// (50,20), walls run 50..59 by 20..29.
				ChangeTileToArchetype(i, topLeftCorner.Y, TerrainType.TT_WALL3, false);
				ChangeTileToArchetype(i, topLeftCorner.Y + 9, TerrainType.TT_WALL3, false);
			}

			for (int i = topLeftCorner.Y; i < topLeftCorner.Y + 10; i++)
			{
				ChangeTileToArchetype(topLeftCorner.X, i, TerrainType.TT_WALL3, false);
				ChangeTileToArchetype(topLeftCorner.X + 9, i, TerrainType.TT_WALL3, false);
			}
			// make the entrance
			ChangeTileToArchetype(topLeftCorner.X, topLeftCorner.Y + 5, TerrainType.TT_PLAINS, false);

			// With 1d5 giving 1 to 5, each wurm lands 3 to 7 tiles from the corner, inside the
			// outline; rolls can repeat a spot.
			for (int i = 0; i < 8; i++)
			{
				LocValue spot = new LocValue( topLeftCorner.X + 2 + dmUtilities.RollDice("1d5"), topLeftCorner.Y + 2 + dmUtilities.RollDice("1d5"));
				SpawnTownsmans(spot, "npc_bravian_tame_wurm", 4);
			}
			// The wrangler stands on the entrance row, two tiles in from the opening at (X, Y+5).
			SpawnTownsmans(new LocValue(topLeftCorner.X + 2, topLeftCorner.Y + 5), "npc_bravian_wurm_wrangler", 2);
		}


		/// <summary>
		/// 
		/// </summary>
		/// <param name="_theGame"></param>
		public override void CreateTownLayout(dmGame _theGame)
		{
			// Stored first because the helpers below read the field, not just the parameter.
			theGame = _theGame;

			CreateBravianHut(theGame, 3, new LocValue(21,21));
			CreateBravianHut(theGame, 4, new LocValue(30, 21));
			CreateBravianHut(theGame, 5, new LocValue(40, 20));
			CreateBravianHut(theGame, 5, new LocValue(24, 31));
			CreateBravianHut(theGame, 5, new LocValue(33, 31));
			CreateBravianHut(theGame, 5, new LocValue(41, 31));
			// The pen occupies 50..59 by 20..29, just east of where the row-25 road ends at 49.
			CreateTremorWurmRanch(theGame, new LocValue(50, 20));

			// Create trees along the road.
			WorldTile toUse = null;
			// i takes 20, 23, ..., 47. Each pass plants a tree on row 24 and paints i..i+2 on row
			// 25, so the road runs unbroken from 20 to 49 with a tree every third tile to its
			// north.
			for (int i = 20; i < 50; i += 3)
			{
				toUse = GetTile(i, 28);
				toUse = GetTile(i, 24);
				CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
				ChangeTileToArchetype(i, 25, TerrainType.TT_ROAD, false);
				ChangeTileToArchetype(i + 1, 25, TerrainType.TT_ROAD, false);
				ChangeTileToArchetype(i + 2, 25, TerrainType.TT_ROAD, false);
			}

			// and trees in the middle
			toUse = GetTile(28, 26);
			// These two trees flank the south road in column 29.
			CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
			toUse = GetTile(30, 26);
			CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
			toUse = GetTile(45, 30);
			CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
			toUse = GetTile(49, 29);
			CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
			toUse = GetTile(48, 31);
			CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
			toUse = GetTile(46, 29);
			CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
			toUse = GetTile(45, 22);
			CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
			toUse = GetTile(49, 23);
			CreateTreeAtLocation(toUse, theGame, genData.treeActorType).iVerticalOffsetFromBottomOfSprite = -16;
			
			// a road running south through town.
			for (int i = 25; i < 45; i++)
			{
				// Column 29 from row 25 to 44 meets the east-west road at (29,25). It runs between
				// the hut at (24,31), whose east wall is column 27, and the hut at (33,31), whose
				// west wall is column 30.
				ChangeTileToArchetype(29, i, TerrainType.TT_ROAD, false);
			}

			SpawnTownsmans(new LocValue(30, 25), "npc_bravian_archer", 4);
			SpawnTownsmans(new LocValue(26, 23), "npc_bravian_town_guard", 2);
			SpawnTownsmans(new LocValue(32, 25), "npc_bravian_town_guard", 2); 
			SpawnTownsmans(new LocValue(24, 25), "npc_bravian_town_guard", 2);
			SpawnTownsmans(new LocValue(22, 27), "npc_bravian_town_guard", 2);
			SpawnTownsmans(new LocValue(36, 25), "npc_bravian_town_guard", 2);

			SpawnTownsmans(new LocValue(40, 25), "npc_bravian_adventurer", 4); 
			SpawnTownsmans(new LocValue(40, 23), "npc_bravian_sorceress", 3);

			// These spawns fall inside the southern huts: (23,30), (25,30) and the mother at
			// (24,30) on the floor of the hut at (24,31); (32,30), (34,30) and the townsbird on
			// the hut at (33,31).
			SpawnTownsmans(new LocValue(23,30), "npc_bravian_babby_flock", 1);
			SpawnTownsmans(new LocValue(25, 30), "npc_bravian_babby_flock", 1);
			SpawnTownsmans(new LocValue(32, 30), "npc_bravian_babby_flock", 1);
			SpawnTownsmans(new LocValue(34, 30), "npc_bravian_babby_flock", 1);
			SpawnTownsmans(new LocValue(24, 30), "npc_bravian_mother", 1);
			SpawnTownsmans(new LocValue(33, 30), "npc_bravian_townsbird", 1);
			// Create default starting location in center of town.
			startLocation.X = 30;
			// (30,20) lies on the floor of the size-4 hut centered at (30,21), which covers 28..31
			// by 19..22.
			startLocation.Y = 20;
		}

	}
}
