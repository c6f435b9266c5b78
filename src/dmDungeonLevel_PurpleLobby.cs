/*
 * Builds the lobby floor from the saved "dreadspire_lobby" editor layout with wandering monsters
 * enabled. It then turns the lobby's overworld stairs actor into this floor's up stairway, leading
 * to "Overworld", and places the player on it.
 */
using System.Collections.Generic;

namespace DungeonMans
{
	public class dmDungeonLevel_PurpleLobby : dmDungeonLevel_StructuredEmpty
	{
		public override void InitializeFromData(dmGame theGame)
		{
			base.InitializeFromData(theGame);
			WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;
		}
		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
			theGame.EditMode_LoadLevel("dreadspire_lobby", this);
			theGame.EditMode_PulseAllEditorActors(this);

			foreach (dmActor obj in theGame.allActors)
			{
				if (obj.ArchetypeName == "dreadspire_stairs_to_overworld_from_lobby")
				{
					// The list is created anew for each matching actor, so only the last match
					// stays as the up stairway.
					stairsUp = new List<dmGateway>();
					dmGateway newUp = obj as dmGateway;
					newUp.bSendToOverworld = true;
					newUp.levelName = "Overworld";
					stairsUp.Add(newUp);
					startLocation = newUp.Location;
					// sticky workaround: hardcoded move the character to the upstairs we just placed.
					dmGateway newGateway = theGame.currentActivatedGateway;
					theGame.MoveActorToTile(theGame.dungeonMans, startLocation.X, startLocation.Y, false);
					theGame.currentActivatedGateway = newGateway;
				}
			}
		}
	}
}
