/*
 * Adapts the structured dungeon for a multi-floor level: a 100 by 100 world, 30 floor sections and
 * no fancy walls. Floors are named "<levelName> B<n>F", and floor 1 links back to "Dread Spire:
 * Lobby". On the last floor the down stairs, and on floor 1 the up stairs, are replaced by
 * gateways spawned from archetypes named in dunData. These gateways clear any teleportal on their
 * tile, do not send to the overworld and target floor 1. Every floor gets the "exiled_chest"
 * challenge and no bee marketplace, and the down stairs go in the deepest free room.
 */
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
	public class dmDungeonLevel_StructuredPurple : dmDungeonLevel_Structured
	{
		public override void InitializeFromData(dmGame theGame)
		{
			base.InitializeFromData(theGame);
			iWorldSizeX = 100;
			iWorldSizeY = 100;
			MAX_FLOOR_SECTIONS = 30;
			bCymeroRendering_ForceNoFancyWalls = true;
			// This runs after the base initialization, so the world is built with the 100 by 100
			// size set here.
			InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
		}
		public override string GetNameOfPreviousFloor() {
			// Floor 1 links back to the lobby; in a level named X, floor 3's previous floor is "X
			// B2F".
			if (floorNum == 1)
			{
				return "Dread Spire: Lobby";
			}
			else
			{
				return levelName + " B" + (floorNum - 1).ToString() + "F";
			}
		}
		public override string GetNameOfNextFloor() { return levelName + " B" + (floorNum + 1).ToString() + "F"; }
		public override void DoBaseGenerateWorldFunctionsForDungeon(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			base.DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
		}
			
		protected override dmGateway BuildDownStairway(LocValue location) {
			// Only the final floor, where floorNum equals numFloors, gets the special stairway;
			// other floors use the base behavior.
			if (floorNum != dmUtilities.GetIntValue(dunData.numFloors))
			{
				return base.BuildDownStairway(location);
			}
			else
			{
				WorldTile stairsDownTile = GetTile(location);
				// Any teleportal already on the tile is removed before the new gateway is added.
				foreach (dmActor objActor in stairsDownTile.ContainedObjects())
				{
					if (objActor is dmTeleportal)
					{
						objActor.RemoveMeFromGame(theGame);
					}
				}
				dmGateway newDown = (dmGateway)theGame.SpawnActorFromArchetype(dunData.strStairwayDownToHandcraftedFloorInsteadOfBottom);
				AddObjectToTile(newDown, stairsDownTile);
				newDown.direction = GatewayDirection.down;
				newDown.bSendToOverworld = false;
				newDown.iDestinationFloor = 1; // first floor of the structured purple level.
				// bugfix: no stairs leading directly up to the lobby floor from the last one.
				if (stairsDown == null) stairsDown = new List<dmGateway>();
				stairsDown.Add(newDown);
				return newDown;
			}
		}

		protected override int BuildUpStairway(LocValue location)
		{
			if (floorNum != 1)
			{
				return base.BuildUpStairway(location);
			}
			else
			{
				WorldTile stairsUpTile = GetTile(location);
				foreach (dmActor objActor in stairsUpTile.ContainedObjects())
				{
					if (objActor is dmTeleportal)
					{
						objActor.RemoveMeFromGame(theGame);
					}
				}
				// The archetype comes from dunData, and the result is cast to dmGateway before
				// being placed on the tile.
				dmGateway newUp = (dmGateway)theGame.SpawnActorFromArchetype(dunData.strStairwayUpToHandcraftedFloorInsteadOfOverworld);
				AddObjectToTile(newUp, stairsUpTile);
				newUp.direction = GatewayDirection.up;
				newUp.bSendToOverworld = false;
				// note: Default INI for stairway-to-start is for it to send you to lobby.
				newUp.iDestinationFloor = 1; // first floor of the structured purple level.
				// bugfix: no stairs leading directly up to the lobby floor from the last one.
				if (stairsUp == null) stairsUp = new List<dmGateway>();
				stairsUp.Add(newUp);
				// The caller receives the new gateway's per-level id, as the base version returns.
				return newUp.gatewayIdForLevel;
			
			}
		}
		public override string DetermineSpecialRoomTypeOnFloorIfAny()
		{
			// Every floor of this level gets this challenge along with its dungeon sense message.
			string floorChallenge = "exiled_chest";
			AddDungeonSenseMessage("What fortunes are left behind by those thrown into exile?", 30);
			return floorChallenge;
		}
		protected override bool BuildBeeMarketplace(LocValue teleporterLocation)
		{
			// Bee marketplaces are never built on these floors.
			return false;
		}
		public override void DetermineWhatSortOfStairsDownWeUse(ref dmDungeonRoom startRoom, ref dmDungeonRoom endRoom)
		{
			endRoom = null;
			// Starting at -2 lets any room of depth -1 or more qualify. The strict > keeps the
			// first of several equally deep rooms, and both the start room and rooms with a
			// purpose are skipped.
			int iFarthestRoomFromEntrance = -2;
			
			for (int iRoomIdx = 0; iRoomIdx < ListOfRooms.Count; iRoomIdx++)
			{
				if (ListOfRooms[iRoomIdx].iRoomDepthFromEntrance > iFarthestRoomFromEntrance
					&& ListOfRooms[iRoomIdx] != startRoom
					&& !ListOfRooms[iRoomIdx].bHasPurpose)
				{
					iFarthestRoomFromEntrance = ListOfRooms[iRoomIdx].iRoomDepthFromEntrance;
					endRoom = ListOfRooms[iRoomIdx];
				}
			}
			LocValue endLoc = endRoom.GetFreeSpaceInRoom(this);
			// This goes through the override above, so on the last floor it places the special
			// stairway.
			BuildDownStairway(endLoc);

		}
	}
}
