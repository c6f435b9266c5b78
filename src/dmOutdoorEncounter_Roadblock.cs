/*
 * Builds a road map through the base class, then stamps a randomly chosen roadblock layout over
 * it. The layout is a 40 by 7 character grid laid onto tiles x 10 to 49 and y 10 to 16: 'x' spawns
 * a barricade, 'r' the camp's ranged creature, 'e' marks an encounter spot and 'b' the boss spot.
 * The generation data must be a dmOutdoorAreaCampData. The boss is promoted to champion and boss,
 * and killing it flags the area's gazetteer entry for removal. PlaceEncountersInField is empty, so
 * no random field encounters are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;	//required for input
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	/// <summary>
	/// This class is for the Roadblock encounter area.
	/// </summary>
	public class dmOutdoorEncounter_Roadblock : dmOutdoorEncounter_Road
	{
		public override void GenerateWorld( int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat )
		{
			base.GenerateWorld( WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat );
			dmOutdoorAreaCampData campData = (dmOutdoorAreaCampData)genData;

			//now pick a roadblock and use it.
			dmRoadblockLayoutInfo layoutInfo = theGame.roadblockLayouts[dmUtilities.RandomInt() % theGame.roadblockLayouts.Count];
			// The boss spot used when the layout has no 'b'.
			LocValue bossSpawn = new LocValue( 20, 20 );
			List<LocValue> enemyBarricadierSpawnPoints = new List<LocValue>();
			for ( int y = 10; y < 17; y++ )
			{
				for ( int x = 10; x < 50; x++ )
				{
					// Row-major index with 40 characters per row: x 12, y 11 reads index 2 + 40 =
					// 42.
					char c = layoutInfo.areaData[x - 10 + ( y - 10 ) * 40];
					WorldTile wtTemp = GetTile( x, y );
					switch ( c )
					{
						case 'x':
							SpawnActorProp( x, y, "obstacle_barricade" );
							break;
						case 'r':
							SpawnCreature( new LocValue(x,y), campData.strRangedGuy, 2 );
							break;
						case 'e':
							enemyBarricadierSpawnPoints.Add( new LocValue(x,y) );
							break;
						case 'b':
							bossSpawn = new LocValue(x,y);
							break;
					}
				}
			}

			foreach ( LocValue enemyBarricadierLoc in enemyBarricadierSpawnPoints )
			{
				dmUtilities.PlaceEncounterInArea( dunData.strEncounterTable, GetTile(enemyBarricadierLoc), 3, 3, this );
			}

			dmMonster boss = (dmMonster)SpawnCreature( bossSpawn, campData.bossArchetype, -1 );
			// The champion level is the larger of the boss's level plus one and the area threat.
			boss.PromoteToChampion( dmUtilities.theGame, true, Math.Max( boss.iLevel + 1, DetermineThreatFromLocation( 0,0 ) ), this );
			bossMonsters = new List<dmMonster>();
			bossMonsters.Add( boss );
			boss.PromoteToBossMonster( this, 0 );
			// The loot count is 1 + level / 4 with integer division, so a level 9 boss drops 3
			// purloined inventory items.
			int max = 1 + boss.iLevel / 4;
			for ( int i = 0; i < max; i++ )
			{
				dmItem lootItem = theGame.SpawnItemFromArchetype( "item_purloined_inventory", -1 );
				boss.AddItemToForceDropOnDeath( lootItem );
			}
			// Set so the boss id is saved and bossMonsters is rebuilt on load.
			bHasOutdoorBoss = true;

			if ( boss.tags.Contains( "can_be_rejected_pc" ) && dmUtilities.RollDice( "1d10" ) == 1 )
			{
				RecordOfPlayerCharacter pcRecord = dmGazetteer.GetRandomUnusedRejectedApplicant();
				if ( pcRecord != null )
				{
					boss.Name = pcRecord.strName;
					pcRecord.bIsUsedInWorld = true;
				}
			}

			UpdatePolymorphicActorsOfType( "obstacle_barricade" );
		}

		public override void PlaceEncountersInField()
		{
		}

		public override void OnBossKilled( dmMonster boss )
		{
			base.OnBossKilled( boss );
			if ( myGDE != null )
			{
				myGDE.bNeedsToBeRemovedFromGame = true;
			}
		}
	}
}
