/*
 * Builds and runs a dungeon floor whose walls are laid out at fixed offsets: two mirrored wings of
 * throne rooms, room pairs, sub-hallways and hourglass passages, joined by hallways to a central
 * chamber that holds the up stairway and a sealed portal room. GenerateWorld drives the builders,
 * which share encounterTiles and the wing entrance fields, and it places encounters only after
 * every builder has run. Each of the four throne rooms spawns a champion boss kept in
 * doorGuardians. When none of them remain, the hero's next visit to the tile below the portal door
 * unlocks it, and stepping inside moves the hero to a fixed tile. Guardian and door ids are saved
 * and resolved back to actors after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	public class dmDungeonLevel_PurpleSpire : dmDungeonLevel
	{
		/***************
		 * MEMBERS *
		 ***************/

		public List<int>			throneTiles;
		/// <summary>
		/// Champion bosses spawned one per throne room. Its Count is the number of lit runes at the
		/// portal, and the portal unlocks when it reaches zero; entries flagged bRemove are dropped
		/// each hero turn.
		/// </summary>
		public List<dmMonster>		doorGuardians;

		/// <summary>
		/// Tile just beyond the west wing's between-hourglass room's east doors, set by
		/// BuildBetweenHourglassRoom; GenerateWorld starts the west hallway here, so the west wing
		/// must be built first.
		/// </summary>
		private LocValue			WestSideEntranceToMain;
		/// <summary>
		/// Tile just beyond the east wing's between-hourglass room's west doors, set when
		/// BuildBetweenHourglassRoom gets bDoorsOnEastSide false.
		/// </summary>
		private LocValue			EastSideEntranceToMain;

		/// <summary>
		/// Tile just south of the locked portal door; standing on it shows the rune dialog, and the
		/// tile two rows north of it is the one that moves the hero. Saved and loaded with the
		/// level.
		/// </summary>
		private LocValue			doorAlertLocation;

		/// <summary>
		/// Tile ids collected by the builders during GenerateWorld; each gets an encounter once the
		/// layout is done. It must exist before the first builder runs.
		/// </summary>
		public List<int>			encounterTiles;

		/// <summary>
		/// Incremented before each boss lookup, so the throne rooms read entries 1 through 4 of
		/// purple_unique_bosses in build order.
		/// </summary>
		private int					iBossCount;

		/// <summary>
		/// Set when the rune dialog shows; cleared at the end of each hero turn only while the
		/// portal is locked, so the dialog appears at most once per turn and never again after the
		/// door unlocks.
		/// </summary>
		private bool				bHasTalkedAboutDoorThisFrame;

		/// <summary>
		/// Tile of the portal prop inside the sealed chamber.
		/// </summary>
		private LocValue			entranceToHighChamber;

		/// <summary>
		/// Locked, uncrushable door on the south wall of the portal chamber; Update unlocks it once
		/// all guardians are gone.
		/// </summary>
		private dmDoor				specialDoor;

		/// <summary>
		/// Guardian actor ids read from a save, resolved to actors in PostLoadMapCleanup.
		/// </summary>
		private List<int>			id_doorGuardians;
		/// <summary>
		/// Portal door id read from a save, resolved in PostLoadMapCleanup.
		/// </summary>
		private int					id_specialDoor;

		/***************
		 * METHODS *
		 ***************/

		// first function to call when making a brand new dungeon/level
		public override void InitializeFromData(dmGame theGame)
		{
			// World size is fixed at 300 by 300 tiles and passed to InitializeWorld; the layout
			// coordinates used by the builders stay well inside that.
			iRoomCount		= 1;
			iWorldSizeX		= 300;
			iWorldSizeY		= 300;
			InitializeWorld(iWorldSizeX, iWorldSizeY, this.levelName, theGame);

			// Created here so the throne-room builder can add guardians during generation.
			throneTiles = new List<int>();
			doorGuardians = new List<dmMonster>();

			WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;

			// level-up base monsters based on current dungeon level
			base.InitializeFromData(theGame);
		}

		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			// Everything starts from a base map cleared to one terrain type; the builders then
			// overwrite rectangles and lines of it.
			DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

			// 1. clear the whole level to either floor or wall
			this.GenerateClearDungeonBaseMap(dunData.terrainTileTypes[18]);
			encounterTiles = new List<int>();

			// With start (10, 30) the west wing runs from y 30 to y 149, and its between-hourglass
			// room sits at (10, 84), so WestSideEntranceToMain becomes (29, 85).
			int iXStart = 10;
			int iYStart = 30;
			BuildDungeonSideChambers(iXStart, iYStart, true);
			// The first hallway spans x 29 to 52 and returns (53, 85), the center block's top-left
			// corner. The second starts 30 tiles further east, past the 30-wide center, at x 83
			// and returns (107, 85), where the east wing starts so its west-side doors meet the
			// hallway.
			LocValue southWestHallwayEndpoint = BuildHallwayTowardCenter(WestSideEntranceToMain.X, WestSideEntranceToMain.Y);
			LocValue southEastHallwayEndpoint = BuildHallwayTowardCenter(southWestHallwayEndpoint.X + 30, WestSideEntranceToMain.Y);
			BuildDungeonSideChambers(southEastHallwayEndpoint.X, iYStart, false);

			// Crystals are scattered over whatever empty floor exists at this point, before the
			// center area is carved.
			CrystalizeDungeon(350);
			BuildCenterArea(southWestHallwayEndpoint.X, southWestHallwayEndpoint.Y);


			// Encounters go in only after all walls and doors exist, so they land in the finished
			// layout.
			foreach (int encTile in encounterTiles)
			{
				dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(encTile), 4, 4, this);
			}

			// The builders' areas are not kept as rooms: ListOfRooms is replaced by just the
			// final-boss room, which Update later asks to react to the hero's position.
			strSpecialRoomClass = "dmRoom_FinalBossRoom";
			dmRoom_FinalBossRoom specialRoom = new dmRoom_FinalBossRoom();
			specialRoom.iRoomDepthFromEntrance	= 0;	// a parameter to the below function, but really just can be zero in almost all cases
			specialRoom.iRoomID					= 0;
			specialRoom.strClassNameForSaving	= strSpecialRoomClass;
			specialRoom.CreateSpecialRoomType( iWorldSizeX, iWorldSizeY, this);
			this.ListOfRooms = new List<dmDungeonRoom>(); // empty list form scratch 
			this.ListOfRooms.Add(specialRoom);

			FinalizeDownStairwellCount();
			ApplyWallAndFloorVariants();

			GenerateRenderTiles();

			// Runs after render tiles exist, to set the floor art overrides.
			PurpleizeFloors();
		}
		/// <summary>
		/// Tries up to five times the requested number of random tiles, stopping early once every
		/// crystal is placed; for 350 that is at most 1750 attempts. Each attempt keeps rolling
		/// until it hits an empty floor tile, then counts obstacles among its eight neighbours: a
		/// wall or tile-blocking actor counts one and a door counts ten. A crystal is placed only
		/// under two obstacles, so none ever lands next to a door.
		/// </summary>
		private void CrystalizeDungeon(int iNumCrystals)
		{
			int UGH = iNumCrystals * 5;		// this is here because of monstrously high numbers being generated. arrrgh
			for (int i = 0; i < UGH && iNumCrystals > 0; i++)
			{
				WorldTile crystBox = null;
				while (crystBox == null)
				{
					int roll = dmUtilities.RandomInt() % iMaxTiles;
					crystBox = GetTile(roll);

					// Yes, I know this is yet another reimplementationof crystals! :)
					if (crystBox == null || crystBox.iTerrain != TerrainType.TT_FLOOR || !crystBox.IsEmpty())
						crystBox = null;
				}

				int numObstacles = 0;
				for (int dd = 0; dd < 8; dd++)
				{
					WorldTile neighbor = GetTileNeighbor(crystBox, (CompassDirection)dd);
					if (neighbor != null)
					{
						if (neighbor.IsWall())
							numObstacles++;
						else
						{
							foreach (dmActor actor in neighbor.ContainedObjects())
							{
								if (actor is dmDoor)
									numObstacles += 10;
								else if (actor.bBlockTileEntry)
									numObstacles++;
							}
						}
					}
				}

				if (numObstacles < 2)
				{
					// A 1d100 roll under 15 gives a large crystal, otherwise a small one.
					string assetName = (dmUtilities.RollDice("1d100") < 15) ? "dungeon_crystal_large" : "dungeon_crystal_small";
					SpawnActorProp(crystBox, assetName);
					iNumCrystals--;
				}
			}
		}

		// called just before gen, levels up based on relative difficult of level to normal Anntiqa
		public override int DetermineThreatFromLocation(int xLoc, int yLoc)
		{
			// Threat is 15 for every location on this floor.
			return 15;
		}

		/// <summary>
		/// With the corner at (53, 85) from GenerateWorld, the block spans x 53 to 82 and y 85 to
		/// 124: a 15-row chamber on top, a 7-wide corridor below leading to the up stairway at (68,
		/// 112), and a stepped funnel north of the chamber. Inside the chamber a walled 5x5 box,
		/// entered only by a locked door on its south side, holds the portal prop.
		/// </summary>
		private void BuildCenterArea(int xCorner, int yCorner)
		{
			// wall off the whole center block first
			for (int xx = xCorner; xx < (xCorner + 30); xx++)
			{
				for (int yy = yCorner; yy < (yCorner + 40); yy++)
				{
					ChangeTileToArchetype(xx, yy, TerrainType.TT_WALL, false);
				}
			}

			// Wall columns just outside the chamber's west and east edges at rows y+10 to y+15,
			// below the rows where the hallways meet it.
			ConvertLineToTerrain( new LocValue(xCorner - 1, yCorner + 10), new LocValue(xCorner - 1, yCorner + 15), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 30, yCorner + 10), new LocValue(xCorner + 30, yCorner + 15), TerrainType.TT_WALL, 1);

			// main chamber
			for (int xx = xCorner; xx < (xCorner + 30); xx++)
			{
				for (int yy = yCorner; yy < (yCorner + 15); yy++)
				{
					ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, false);
				}
			}

			// corridor down to the stairs
			for (int xx = xCorner + 12; xx < (xCorner + 19); xx++)
			{
				for (int yy = yCorner + 15; yy < (yCorner + 31); yy++)
				{
					ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, false);
				}
			}

			// narrowing steps to the north
			int xStripe = xCorner;
			// Seven stripes going north from row y, each 4 tiles narrower and shifted 2 east:
			// widths 30, 26 down to 6. The last, at y-6, leaves one floor tile at x+15, which the
			// next line walls up.
			int iWidth = 30;
			for (int yy = yCorner; yy > (yCorner - 7); yy--)
			{
				BuildHourglassHallwayStripeHorizontal(xStripe, yy, iWidth);
				xStripe += 2;	iWidth -= 4;
			}
			ChangeTileToArchetype(xCorner + 15, yCorner - 6, TerrainType.TT_WALL, false);

			BuildUpStairway(new LocValue(xCorner + 15, yCorner + 27));

			// A wall across the corridor at y+23, with a door in its middle at x+15 and short
			// stubs at y+24, separates the stair end from the chamber.
			ConvertLineToTerrain( new LocValue(xCorner + 12, yCorner + 23), new LocValue(xCorner + 14, yCorner + 23), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 16, yCorner + 23), new LocValue(xCorner + 18, yCorner + 23), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 12, yCorner + 24), new LocValue(xCorner + 13, yCorner + 24), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 17, yCorner + 24), new LocValue(xCorner + 18, yCorner + 24), TerrainType.TT_WALL, 1);
			BuildRegularDoor(xCorner + 15, yCorner + 23);

			// crystals around the stairs
			SpawnActorProp(xCorner + 14, yCorner + 25, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 16, yCorner + 25, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 13, yCorner + 27, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 17, yCorner + 27, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 14, yCorner + 29, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 16, yCorner + 29, "dungeon_crystal_large");

			// crystals lining the corridor
			for (int yOffset = 21; yOffset > 8; yOffset -= 3)
			{
				SpawnActorProp(xCorner + 13, yCorner + yOffset, "dungeon_crystal_large");
				SpawnActorProp(xCorner + 17, yCorner + yOffset, "dungeon_crystal_large");
			}

			// the sealed portal chamber
			ConvertLineToTerrain( new LocValue(xCorner + 13, yCorner + 3), new LocValue(xCorner + 17, yCorner + 3), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 13, yCorner + 7), new LocValue(xCorner + 17, yCorner + 7), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 13, yCorner + 3), new LocValue(xCorner + 13, yCorner + 7), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 17, yCorner + 3), new LocValue(xCorner + 17, yCorner + 7), TerrainType.TT_WALL, 1);

			SpawnActorProp(xCorner + 14, yCorner + 4, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 14, yCorner + 6, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 16, yCorner + 4, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 16, yCorner + 6, "dungeon_crystal_large");

			BuildLittleWallBox(xCorner + 9, yCorner + 5);
			BuildLittleWallBox(xCorner + 21, yCorner + 5);
			BuildLittleWallBox(xCorner + 15, yCorner - 1);

			// Kept as specialDoor, locked and uncrushable until Update finds every guardian gone.
			specialDoor = BuildRegularDoor(xCorner + 15, yCorner + 7);
			specialDoor.bLocked = true;
			specialDoor.bCantBeCrushed = true;

			// The alert tile is just outside the door; the tile two rows north of it, (x+15, y+6),
			// is just inside and is where Update teleports the hero from.
			doorAlertLocation = new LocValue(xCorner + 15, yCorner + 8);
			entranceToHighChamber = new LocValue(xCorner + 15, yCorner + 5);
			SpawnActorProp(xCorner + 15, yCorner + 5, "fakey_portal");
		}

		// 3x3 block of wall around the center point
		private void BuildLittleWallBox(int xCenter, int yCenter)
		{
			for (int yy = yCenter - 1; yy <= yCenter + 1; yy++)
			{
				ConvertLineToTerrain( new LocValue(xCenter - 1, yy), new LocValue(xCenter + 1, yy), TerrainType.TT_WALL, 1);
			}
		}

		/// <summary>
		/// Floors rows y-1 to y+8 over 24 columns, then walls row y-1 and row y+9, and walls rows y
		/// and y+8 from x to x+7 and from x+16 to x+23, so the ends are narrower than the middle. A
		/// wall block at x+10 to x+13, rows y+2 to y+6, splits the middle. Returns the tile 24 east
		/// of the start, where the next piece begins.
		/// </summary>
		private LocValue BuildHallwayTowardCenter(int xCorner, int yCorner)
		{
			
			for (int xx = xCorner; xx < (xCorner + 24); xx++)
			{
				for (int yy = yCorner - 1; yy < (yCorner + 9); yy++)
				{
					ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, false);
				}
			}

			// now fill in the hall-walls, too
			ConvertLineToTerrain( new LocValue(xCorner, yCorner - 1), new LocValue(xCorner + 24, yCorner - 1), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner, yCorner + 9), new LocValue(xCorner + 24, yCorner + 9), TerrainType.TT_WALL, 1);

			ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner + 7, yCorner), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner, yCorner + 8), new LocValue(xCorner + 7, yCorner + 8), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue( xCorner + 16, yCorner), new LocValue(xCorner + 23, yCorner), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue( xCorner + 16, yCorner + 8), new LocValue(xCorner + 23, yCorner + 8), TerrainType.TT_WALL, 1);

			for (int i = 2; i < 7; i++)
			{
				ConvertLineToTerrain( new LocValue(xCorner + 10, yCorner + i), new LocValue(xCorner + 13, yCorner + i), TerrainType.TT_WALL, 1);
			}

			// Encounter anchors on the top and bottom rows of that block.
			encounterTiles.Add(GetTile(xCorner + 12, yCorner + 2).iTileID);
			encounterTiles.Add(GetTile(xCorner + 12, yCorner + 6).iTileID);

			return new LocValue( xCorner + 24, yCorner);
		}

		/// <summary>
		/// Stacks one wing from north to south in a single column: throne room, room pair,
		/// sub-hallway, hourglass, between-hourglass room, hourglass, sub-hallway, room pair,
		/// throne room. Each step advances yAreaStart so the pieces abut; from y 30 they start at
		/// 30, 48, 65, 68, 84, 95, 111, 114 and 131. bWestSide only decides which side of the
		/// middle room gets the doors toward the center.
		/// </summary>
		private void BuildDungeonSideChambers(int xAreaStart, int yAreaStart, bool bWestSide)
		{
			// throne room
			BuildThroneRoom(xAreaStart, yAreaStart, true);

			yAreaStart += 18;  
			// room-ish corridor
			BuildHorizontalRoomPair(xAreaStart, yAreaStart);
			yAreaStart += 17;

			BuildSubHallwayHorizontal(xAreaStart, yAreaStart, true);
			yAreaStart += 3;  // because that part is TALL
			// The hourglass starts 2 tiles west, so its 22-wide top stripe has floor from x+1 to
			// x+17, meeting the sub-hallway doors at those columns.
			yAreaStart = BuildHourglass(xAreaStart - 2, yAreaStart);	// hourglass near throne to center
			BuildBetweenHourglassRoom(xAreaStart, yAreaStart, bWestSide);

			// The between-hourglass room's 10 rows plus its bottom wall put the second hourglass
			// 11 rows lower.
			yAreaStart += 11;
			yAreaStart = BuildHourglass(xAreaStart - 2, yAreaStart);
			BuildSubHallwayHorizontal(xAreaStart, yAreaStart, false);

			yAreaStart += 3;
			// another room-ish corridor
			BuildHorizontalRoomPair(xAreaStart, yAreaStart);
			yAreaStart += 17;

			BuildThroneRoom(xAreaStart, yAreaStart, false);
		}

		// returns y value at bottom of hourglass
		private int BuildHourglass(int xCorner, int yCorner)
		{
			// Six stripes narrowing by 2 and moving 1 east (widths 22 down to 12), three stripes
			// of width 10 at the waist, then seven stripes widening back to 22. From y 68 it
			// covers rows 68 to 83 and returns 84.
			int iLength = 22;
			int xCurr = xCorner;
			int yCurr = yCorner;
			for (int yy = yCurr; yy < (yCurr + 6); yy++)
			{
				BuildHourglassHallwayStripeHorizontal(xCurr, yy, iLength);
				iLength -= 2;   xCurr++;
			}

			yCurr += 6;
			for (int yy = yCurr; yy < (yCurr + 3); yy++)
			{
				BuildHourglassHallwayStripeHorizontal(xCurr, yy, iLength);
			}
			encounterTiles.Add(GetTile(xCurr + 2, yCurr).iTileID);	// a little bit of encounter-dodging!

			yCurr += 3;

			for (int yy = yCurr; yy < (yCurr + 7); yy++)
			{
				BuildHourglassHallwayStripeHorizontal(xCurr, yy, iLength);
				iLength += 2; xCurr--;
			}

			return yCurr + 7;
		}

		/// <summary>
		/// The 18x16 block is walled on all sides and split by a wall at x+9 into west and east
		/// rooms, with a partial wall from x+5 to x+13 across row y+8. Each end gets a group of
		/// four doors, two on the divider and two on the outer wall beside it, and LinkDoors makes
		/// each door alert the other three when opened.
		/// </summary>
		private void BuildHorizontalRoomPair(int xCorner, int yCorner)
		{
			
			// 18x16 square
			for (int xx = xCorner; xx < (xCorner + 18); xx++)
			{
				for (int yy = yCorner; yy < (yCorner + 16); yy++)
				{
					ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, false);
				}
			}

			// now fill in the top & bottom walls
			ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner + 18, yCorner), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner, yCorner + 16), new LocValue(xCorner + 18, yCorner + 16), TerrainType.TT_WALL, 1);

			// all these patterns are to create encounter zones
			ConvertLineToTerrain( new LocValue(xCorner + 5, yCorner + 8), new LocValue(xCorner + 13, yCorner + 8), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner, yCorner + 16), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 9, yCorner), new LocValue(xCorner + 9, yCorner + 16), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 18, yCorner), new LocValue(xCorner + 18, yCorner + 16), TerrainType.TT_WALL, 1);

			// south path
			List<dmDoor> myDoors = new List<dmDoor>();
			// The doors at (x+8, y+16) and (x+10, y+16) sit on the bottom wall either side of the
			// divider, opening onto the piece below.
			BuildDoorForLinkedDoors(xCorner + 9, yCorner + 13, myDoors);
			BuildDoorForLinkedDoors(xCorner + 9, yCorner + 15, myDoors);
			BuildDoorForLinkedDoors(xCorner + 8, yCorner + 16, myDoors);
			BuildDoorForLinkedDoors(xCorner + 10, yCorner + 16, myDoors);
			LinkDoors(myDoors);

			// north path
			myDoors = new List<dmDoor>();
			BuildDoorForLinkedDoors(xCorner + 9, yCorner + 3, myDoors);
			BuildDoorForLinkedDoors(xCorner + 9, yCorner + 1, myDoors);
			BuildDoorForLinkedDoors(xCorner + 8, yCorner, myDoors);
			BuildDoorForLinkedDoors(xCorner + 10, yCorner, myDoors);
			LinkDoors(myDoors);

			// traps and encounters
			encounterTiles.Add( this.GetTile(xCorner + 4, yCorner + 4).iTileID );
			encounterTiles.Add( this.GetTile(xCorner + 12, yCorner + 4).iTileID );
			encounterTiles.Add( this.GetTile(xCorner + 4, yCorner + 12).iTileID );
			encounterTiles.Add( this.GetTile(xCorner + 12, yCorner + 12).iTileID );
		}

		/// <summary>
		/// Three floor rows closed at both ends. One outer row, the bottom if bDoorsOnSouthSide and
		/// otherwise the top, becomes a wall with doors at x+1 and x+17, which line up with the end
		/// floor tiles of the neighbouring hourglass stripe.
		/// </summary>
		private void BuildSubHallwayHorizontal(int xCorner, int yCorner, bool bDoorsOnSouthSide)
		{
			// make floor
			ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner + 18, yCorner), TerrainType.TT_FLOOR, 1);
			ConvertLineToTerrain( new LocValue(xCorner, yCorner + 1), new LocValue(xCorner + 18, yCorner + 1), TerrainType.TT_FLOOR, 1);
			ConvertLineToTerrain( new LocValue(xCorner, yCorner + 2), new LocValue(xCorner + 18, yCorner + 2), TerrainType.TT_FLOOR, 1);

			// make walls
			ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner, yCorner + 3), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 18, yCorner), new LocValue(xCorner + 18, yCorner + 3), TerrainType.TT_WALL, 1);

			int yWallLevel = bDoorsOnSouthSide ? (yCorner + 2) : yCorner;
			ConvertLineToTerrain( new LocValue(xCorner, yWallLevel), new LocValue(xCorner + 18, yWallLevel), TerrainType.TT_WALL, 1);
			BuildRegularDoor(xCorner + 1, yWallLevel);		BuildRegularDoor(xCorner + 17, yWallLevel);

			// encounter spot
			encounterTiles.Add( this.GetTile(xCorner + 9, yCorner + 1).iTileID );
		}

		/// <summary>
		/// Walls the whole span from x to x+width, then floors x+3 to x+width-3 over it; this order
		/// leaves wall at each end. For width 22 at x 8, floor runs from 11 to 27.
		/// </summary>
		private void BuildHourglassHallwayStripeHorizontal(int x, int y, int width)
		{
			ConvertLineToTerrain( new LocValue(x, y), new LocValue(x + width, y), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(x + 3, y), new LocValue(x + width - 3, y), TerrainType.TT_FLOOR, 1);
		}

		/// <summary>
		/// A walled 18x10 room with two doors on the side facing the center (east for the west
		/// wing) and doors at x+6 and x+12 on both its top and bottom walls, opening onto the
		/// hourglasses' wide end rows. It records the tile beyond its center-side doors as that
		/// wing's entrance, and short inner walls split it into pockets for the four encounter
		/// tiles.
		/// </summary>
		private void BuildBetweenHourglassRoom(int xCorner, int yCorner, bool bDoorsOnEastSide)
		{
			// 18x10 room
			for (int xx = xCorner; xx < (xCorner + 18); xx++)
			{
				for (int yy = yCorner; yy < (yCorner + 10); yy++)
				{
					ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, false);
				}
			}

			// now fill in the top & bottom and side walls
			ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner + 18, yCorner), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner, yCorner + 10), new LocValue(xCorner + 18, yCorner + 10), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner, yCorner + 10), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 18, yCorner), new LocValue(xCorner + 18, yCorner + 10), TerrainType.TT_WALL, 1);

			int xDoors = bDoorsOnEastSide ? (xCorner + 18) : xCorner;

			// For the west wing at (10, 84) this gives (29, 85). The doors at rows 87 and 91 open
			// onto the west hallway's full-length rows 86 to 92.
			if (bDoorsOnEastSide)
				WestSideEntranceToMain = new LocValue(xDoors + 1, yCorner + 1);
			else
				EastSideEntranceToMain = new LocValue(xDoors -1, yCorner + 1);

			BuildRegularDoor(xDoors, yCorner + 3);		BuildRegularDoor(xDoors, yCorner + 7);

			// door leading into an hourglass
			BuildRegularDoor(xCorner + 6, yCorner);		BuildRegularDoor(xCorner + 12, yCorner);		// these lead to subhallways

			BuildRegularDoor(xCorner + 6, yCorner + 10);		BuildRegularDoor(xCorner + 12, yCorner + 10);		// these lead to hourglasses

			// encounter blocker walls in middle (outside of big big room)
			ConvertLineToTerrain( new LocValue(xCorner + 3, yCorner + 3), new LocValue(xCorner + 3, yCorner + 7), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 15, yCorner + 3), new LocValue(xCorner + 15, yCorner + 7), TerrainType.TT_WALL, 1);

			ConvertLineToTerrain( new LocValue(xCorner + 5, yCorner), new LocValue(xCorner + 5, yCorner + 3), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 5, yCorner + 7), new LocValue(xCorner + 5, yCorner + 10), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 13, yCorner), new LocValue(xCorner + 13, yCorner + 3), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 13, yCorner + 7), new LocValue(xCorner + 13, yCorner + 10), TerrainType.TT_WALL, 1);

			ConvertLineToTerrain( new LocValue(xCorner + 5, yCorner + 3), new LocValue(xCorner + 7, yCorner + 3), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 11, yCorner + 3), new LocValue(xCorner + 13, yCorner + 3), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 5, yCorner + 7), new LocValue(xCorner + 7, yCorner + 7), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 11, yCorner + 7), new LocValue(xCorner + 13, yCorner + 7), TerrainType.TT_WALL, 1);

			encounterTiles.Add( this.GetTile(xCorner + 3, yCorner + 6).iTileID );
			encounterTiles.Add( this.GetTile(xCorner + 6, yCorner + 6).iTileID );
			encounterTiles.Add( this.GetTile(xCorner + 9, yCorner + 6).iTileID );
			encounterTiles.Add( this.GetTile(xCorner + 12, yCorner + 6).iTileID );
		}

		/// <summary>
		/// An 18x18 chamber walled on both sides and on one end; the open end borders a room pair's
		/// wall with its linked doors. Four large crystals ring the center tile (x+9, y+9), where a
		/// champion boss is spawned and added to doorGuardians.
		/// </summary>
		private void BuildThroneRoom(int xCorner, int yCorner, bool bExitsToSouth)
		{
			// 18x18 chamber
			for (int xx = xCorner; xx < (xCorner + 18); xx++)
			{
				for (int yy = yCorner; yy < (yCorner + 18); yy++)
				{
					ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, false);
				}
			}

			ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner, yCorner + 18), TerrainType.TT_WALL, 1);
			ConvertLineToTerrain( new LocValue(xCorner + 18, yCorner), new LocValue(xCorner + 18, yCorner + 18), TerrainType.TT_WALL, 1);

			if (bExitsToSouth)
				ConvertLineToTerrain( new LocValue(xCorner, yCorner), new LocValue(xCorner + 18, yCorner), TerrainType.TT_WALL, 1);
			else
				ConvertLineToTerrain( new LocValue(xCorner, yCorner + 18), new LocValue(xCorner + 18, yCorner + 18), TerrainType.TT_WALL, 1);

			SpawnActorProp(xCorner + 7, yCorner + 7, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 11, yCorner + 7, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 7, yCorner + 11, "dungeon_crystal_large");
			SpawnActorProp(xCorner + 11, yCorner + 11, "dungeon_crystal_large");

			WorldTile hotspot = GetTile(xCorner + 9, yCorner + 9);
			iBossCount++;
			// iBossCount is 1 for the first throne room built and 4 for the last.
			string strAssetName = dmUtilities.GetTableEntry("purple_unique_bosses", iBossCount, null);

			dmMonster bossMonster = (dmMonster)SpawnCreature(hotspot.Location, strAssetName);
			bossMonster.PromoteToChampion(theGame, false, this);
			// Each boss counts as a door guardian; the portal stays locked while any remains in
			// this list.
			this.doorGuardians.Add(bossMonster);

			encounterTiles.Add( this.GetTile(xCorner + 4, yCorner + 9).iTileID );
			encounterTiles.Add( this.GetTile(xCorner + 14, yCorner + 9).iTileID );
		}

		// lines for easy specific data saving
		public override void WriteToBinaryFile(ref BinaryWriter w)
		{
			// Writes the guardian count and ids, the portal door id, and then the alert tile's X
			// and Y, ahead of the base data. ReadFromBinaryFile reads the same fields in the same
			// order, so the two must change together.
			w.Write(doorGuardians.Count);
			for (int i = 0; i < doorGuardians.Count; ++i)
				w.Write(doorGuardians[i].m_id);

			w.Write( this.specialDoor.m_id );

			w.Write(doorAlertLocation.X);
			w.Write(doorAlertLocation.Y);

			// call base writing function - necessary! - gets the rest of the dungeon!
			base.WriteToBinaryFile(ref w);
		}

		public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
		{
			// Only ids are read here; the actors are looked up in PostLoadMapCleanup.
			int iSize = r.ReadInt32();
			this.id_doorGuardians = new List<int>();
			for (int i = 0; i < iSize; ++i)
				id_doorGuardians.Add( r.ReadInt32() );

			this.id_specialDoor = r.ReadInt32();

			this.doorAlertLocation = new LocValue(r.ReadInt32(), r.ReadInt32());

			base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
		}

		public override void PostLoadMapCleanup(dmGame theGame)
		{
			// Rebuilt from the saved ids when the list is null or holds fewer entries than were
			// saved.
			if (this.doorGuardians == null || this.doorGuardians.Count < this.id_doorGuardians.Count)
			{
				this.doorGuardians = new List<dmMonster>();
				for (int i = 0; i < id_doorGuardians.Count; ++i)
					this.doorGuardians.Add( (dmMonster)dmUtilities.GetGameActorByID( id_doorGuardians[i]) );
			}

			// EndOfHeroTurnUpdate reads specialDoor.bLocked, so it must resolve here.
			this.specialDoor = (dmDoor)dmUtilities.GetGameActorByID( id_specialDoor );
			base.PostLoadMapCleanup(theGame);
			// Set after the base cleanup, so this is the value left in place.
			this.WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;

			// re-enforce crystalosity!
			PurpleizeFloors();
		}

		/// <summary>
		/// Turns off floor mirroring on every tile. For tiles whose basicFloorStyle is 3, a roll of
		/// 0 keeps the current floor rectangle, while 1 to 3 pick one of three 64x64 cells in the
		/// row at y 448 (x 192, 256 or 320). The pick is random on each call, so after a reload the
		/// cells may differ.
		/// </summary>
		public void PurpleizeFloors()
		{
			for (int i = 0; i < iMaxTiles; ++i)
			{
				WorldTile myWT = GetTile(i);
				myWT.bMirrorFloorTile = false;		// indoor tiles!
				if (myWT.basicFloorStyle == 3)
					switch (dmUtilities.RandomInt() % 4)
				{
					case 1:
						myWT.rectCymeroFloor = new Rectangle(192, 448, 64, 64);
						break;
					case 2:
						myWT.rectCymeroFloor = new Rectangle(256, 448, 64, 64);
						break;
					case 3:
						myWT.rectCymeroFloor = new Rectangle(320, 448, 64, 64);
						break;

				}
			}
		}

		/// <summary>
		/// Adds every other door in the group to each door's alert list, skipping only the door
		/// itself; a group of four gives 12 links.
		/// </summary>
		private void LinkDoors(List<dmDoor> doors)
		{
			for (int ii = 0; ii < doors.Count; ++ii)
				for (int j = 0; j < doors.Count; ++j)
					if (doors[ii] != doors[j])
						doors[ii].actorsToAlertWhenIAmOpened.Add(doors[j]);
		}
		
		// just one
		private dmDoor BuildRegularDoor(int xLoc, int yLoc)
		{
			// The tile is made floor first so the door stands on floor, and the door is placed
			// both by its Location and in the tile's contents.
			ChangeTileToArchetype(xLoc, yLoc, TerrainType.TT_FLOOR, false);
			dmDoor door = (dmDoor)theGame.SpawnActorFromArchetype(dunData.doorType);
			door.Location = new LocValue(xLoc, yLoc);
			AddObjectToTile(door, xLoc, yLoc);

			return door;
		}

		/// <summary>
		/// Builds a door the way BuildRegularDoor does, but appends it to doorList for LinkDoors
		/// instead of returning it.
		/// </summary>
		private void BuildDoorForLinkedDoors(int xLoc, int yLoc, List<dmDoor> doorList)
		{
			ChangeTileToArchetype(xLoc, yLoc, TerrainType.TT_FLOOR, false);
			dmDoor door = (dmDoor)theGame.SpawnActorFromArchetype(dunData.doorType);
			door.Location = new LocValue(xLoc, yLoc);
			AddObjectToTile(door, xLoc, yLoc);
			doorList.Add(door);
		}

		public override void EndOfHeroTurnUpdate()
		{
			// no need to check if the specialDoor ain't locked
			if (specialDoor.bLocked)
			{
				// this will let the dungeon update speak up about the door guardians being close, if they are
				bHasTalkedAboutDoorThisFrame = false;
			}

			// Guardians flagged bRemove are dropped here, and the log reports it if any were. The
			// lower count is what Update then shows as lit runes.
			int iPreCount = doorGuardians.Count;
			doorGuardians.RemoveAll(m => m.bRemove);
			int iPostCount = doorGuardians.Count;
			if (iPreCount != iPostCount)
				theGame.AddStringToLog("^3The tower shakes slightly as new magic is released somewhere...^7");

			base.EndOfHeroTurnUpdate();
		}

		public override void Update(GameTime gameTime, dmGame theGame)
		{
			// Shows the rune dialog when the hero stands on the alert tile and the flag has been
			// cleared since it last showed. Lit runes are the guardian count and dark runes are 4
			// minus that: with 2 guardians left, the text reports 2 lit and 2 dark. With none
			// left, the door is unlocked instead.
			if (!bHasTalkedAboutDoorThisFrame && theGame.dungeonMans.Location == this.doorAlertLocation)
			{
				bHasTalkedAboutDoorThisFrame = true;

				dmDialogBox dialog = new dmDialogBox();
				dialog.instigatorSprites.Add( theGame.theRenderer.GetSpriteByName( "dungeon_door_purple" ));
				int iLockStatus = doorGuardians.Count;
				int iUnlockStatus = 4 - iLockStatus;
				if (iUnlockStatus == 4)
				{
					dialog.strDialogText = "The portal, once locked, now flashes with arcs of purple energy as the mechanism binding it has failed. Go get 'em, champ!";
					specialDoor.bLocked = false;
				}
				else
				{
					dialog.strDialogText = "The portal ahead of you is locked tight! Lights swirl around it, and there are " +
					iLockStatus.ToString() + " glowing runes hovering around the center.";

					if (iUnlockStatus != 0)
						dialog.strDialogText += " There are also " + iUnlockStatus.ToString() + " runes, where the light has gone out.";
					else
						dialog.strDialogText += " How interesting!";
				}

				dialog.iNumResponses = 1;
				dialog.dialogResponses[0] = "Ok.";

				theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
				theGame.SpawnDialog(dialog);
			}

			// The tile two rows north of the alert tile is just inside the portal door. Reaching
			// it moves the hero to tile (155, 160), sets both smooth-movement positions, Location
			// and the camera to that tile, and spends all remaining AP.
			if (theGame.dungeonMans.Location == new LocValue(doorAlertLocation.X, doorAlertLocation.Y - 2))
			{
				theGame.MoveActorToTile(theGame.dungeonMans, 155, 160, false);

				theGame.dungeonMans.smoothMovement.vCurrentPosition = new Vector2(155, 160);
				theGame.dungeonMans.smoothMovement.vDestinationPosition = new Vector2(155, 160);
				theGame.dungeonMans.Location = new LocValue(155, 160);
				theGame.theRenderer.TelebamfCameraToPoint(new LocValue(155, 160));

				theGame.SpawnEmitterFromArchetype("summoning_poof").Location = theGame.dungeonMans.Location;
				theGame.dungeonMans.iCurrentAP = 0;

				dmAudio.PlayFX("ui_reveal");

				// The rooms then check the hero's new position; after generation ListOfRooms holds
				// only the final-boss room.
				if (ListOfRooms != null)
				{
					foreach (dmDungeonRoom dunRoom in this.ListOfRooms)
					{
						dunRoom.CheckSpecialConditionsBasedOnHeroPosition(this, theGame.dungeonMans);
					}
				}
			}

			base.Update(gameTime, theGame);
		}

		public override void HandleDeadHero(dmHero victim, dmActor killer)
		{
			// Records this floor and location id as the hero's death place, and marks the location
			// unavenged unless the career status is dead_and_forgotten. It then stores the epitaph
			// and adds the hero to the location's list of defeated heroes.
			RecordOfPlayerCharacter hRecord = dmGazetteer.GetRecordOfPlayerCharacter(victim.Name, false);
			hRecord.iDeathLocation_Floor = floorNum;	// throw the dungeon and dungeon-ish level into the character, yay
			hRecord.iDeathLocation_GDE_ID = myGDE.id;

			// unavenge the location
			if (hRecord.careerStatus != HeroCareerStatus.dead_and_forgotten)
				myGDE.status = LocationStatus.unavenged;

			theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath(victim, killer);
			myGDE.AddDefeatedDungeonmansToList(victim);
		}

		public override string GenerateEpitaphBasedOnDungeonDeath(dmHero victim, dmActor killer)
		{
			// Uses the current hero's level and class name and the player name, not the victim or
			// killer passed in.
			string epitaph = "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel +
				" " + theGame.dungeonMans.strFriendlyClassName + ", dragged screaming into an eternal sunless hell. Unfortunate!";
			return epitaph;
		}
	}
}
