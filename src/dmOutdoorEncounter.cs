/*
 * Base class for outdoor encounter maps. It places trees, spawns barricades, prompts the hero to
 * leave near a map edge, and uses a fixed sight radius and threat. When the hero dies here, it
 * turns the killer into a new overworld dungeon. Outdoor bosses are saved as actor ids after the
 * boss flag, and PostLoadMapCleanup turns those ids back into live actors. The subclasses shown
 * call PlaceEncountersInField on the base last from their own overrides; there it places any
 * queued retired adventurer and that adventurer's guards near the start.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;	//required for input
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace DungeonMans
{
	/// <summary>
	/// This serves as the base class for outdoor encounters
	/// </summary>
	public class dmOutdoorEncounter : dmDungeonLevel
	{
		/// <summary>
		/// The most recently spawned tree, passed to SpawnActorFromArchetype as the stamp for the
		/// next tree; it starts null.
		/// </summary>
		protected dmActor treeArchStamp;

		public List<dmMonster> bossMonsters;
		/// <summary>
		/// Filled only by ReadFromBinaryFile and turned back into bossMonsters by
		/// PostLoadMapCleanup.
		/// </summary>
		public List<int> id_bossMonsters;	//boss monster ids for keeping track if it's dead
		/// <summary>
		/// When true, PostLoadMapCleanup rebuilds bossMonsters from the saved ids.
		/// </summary>
		public bool bHasOutdoorBoss;

		public override bool ShouldDrawHangingEdgeTileIfTileUnderMeIsNull()
		{
			return false;
		}

		public override void WriteToBinaryFile( ref BinaryWriter w )
		{
			// This write order must match ReadFromBinaryFile: boss flag, boss count, one id per
			// boss (0 for a null entry), then the base level data. A null list writes a count of 0
			// and no ids.
			w.Write( bHasOutdoorBoss );
			if ( bossMonsters == null )
			{
				w.Write( 0 );
			}
			else
			{
				w.Write( bossMonsters.Count );
				foreach ( dmMonster b in bossMonsters )
				{
					if ( b != null )
					{
						w.Write( b.m_id );
					}
					else
					{
						w.Write( 0 );
					}
				}
			}

			base.WriteToBinaryFile( ref w );
		}

		public override void ReadFromBinaryFile( ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion )
		{
			// Saves older than CorruptionAndWorldMap hold no boss block, so reading goes straight
			// to the base data and these fields keep their defaults.
			if ( SavedVersion >= DungeonmansWorldVersions.CorruptionAndWorldMap )
			{
				bHasOutdoorBoss = r.ReadBoolean();
				int size = r.ReadInt32();
				id_bossMonsters = new List<int>();
				for ( int i = 0; i < size; i++ )
				{
					id_bossMonsters.Add( r.ReadInt32() );
				}
			}

			base.ReadFromBinaryFile( ref r, _theGame, SavedVersion );
		}


		/// <summary>
		/// This returns the sight radius of the current level.
		/// </summary>
		public override int GetSightRadiusForMapType()
		{
			// Fixed for every outdoor map, whatever the generation data says.
			return 20;
		}

		/// <summary>
		/// This returns the start location to send the player to if an ambush is rolled from the overworld.
		/// </summary>
		public virtual LocValue GetAmbushPlayerStart()
		{
			// Default ambush start; the Badlands and Forest maps override it with their own
			// coordinates.
			return new LocValue( 0, 0 );
		}

		public void AddTree( int x, int y )
		{
			// Each tree copies the previous tree as its stamp. The vertical offset 1d22+4,
			// negated, runs from -26 to -5, and the horizontal 1d22-11 runs from -10 to 11, which
			// scatters trees within their tiles.
			dmActor t = theGame.SpawnActorFromArchetype( genData.treeActorType + "_01", -1, treeArchStamp );
			t.iVerticalOffsetFromBottomOfSprite = dmUtilities.RollDice( "1d22+4" ) * -1;
			t.iHorizontalOffsetFromLeftOfTile = dmUtilities.RollDice( "1d22-11" );
			WorldTile wt = GetTile( x, y );
			t.Location = wt.Location;
			AddObjectToTile( t, wt );
			treeArchStamp = t;
		}
		/// <summary>
		/// Same as AddTree(x, y), but takes the tile directly instead of looking it up by
		/// coordinates.
		/// </summary>
		public void AddTree( WorldTile treeTile )
		{
			dmActor t = theGame.SpawnActorFromArchetype( genData.treeActorType + "_01", -1, treeArchStamp );
			t.iVerticalOffsetFromBottomOfSprite = dmUtilities.RollDice( "1d22+4" ) * -1;
			t.iHorizontalOffsetFromLeftOfTile = dmUtilities.RollDice( "1d22-11" );
			t.Location = treeTile.Location;
			AddObjectToTile( t, treeTile );
			treeArchStamp = t;
		}

		/// <summary>
		/// This function places encounters throughout the field, given a specific density, or hell, roadblocks or other non-special encounter areas.
		/// </summary>
		public virtual void PlaceEncountersInField()
		{
			dmGame theGame = dmUtilities.theGame;
			// Acts only when a retired adventurer is queued for the next map; the name is cleared
			// at the end so the adventurer spawns once.
			if ( !String.IsNullOrEmpty( theGame.strNameOfRetiredAdventurerToSpawnInNextMap ) )
			{
				dmRetiredDungeonmansMonster retiredDungeonmansMonster = theGame.ReadRetiredDungeonmansAdventurerActor( theGame.strNameOfRetiredAdventurerToSpawnInNextMap );
				if ( retiredDungeonmansMonster == null )
				{
					throw new Exception( "Your retired hero folder has gone missing." );
				}

				WorldTile retiredDungeonmansTile = null;
				// Scans columns 7 to 11 to the right of the start, and rows from 5 above to 4
				// below it, for a free, unclipped, non-wall tile. The break leaves only the row
				// loop; the column loop then stops because the found tile is no longer null.
				for ( int x = startLocation.X + 7; x < startLocation.X + 12 && retiredDungeonmansTile == null; x++ )
				{
					for ( int y = startLocation.Y - 5; y < startLocation.Y + 5; y++ )
					{
						WorldTile wt = GetTile( x, y );
						if ( wt != null && !wt.bClipped && !wt.IsWall() && wt.IsEmpty() )
						{
							retiredDungeonmansTile = wt;
							break;
						}
					}
				}
				// Falls back to the start tile when that box has no free tile.
				if ( retiredDungeonmansTile == null )
				{
					retiredDungeonmansTile = GetTile( startLocation );
				}

				AddObjectToTile( retiredDungeonmansMonster, retiredDungeonmansTile.Location.X, retiredDungeonmansTile.Location.Y );

				int iEncountersPlaced = 0;
				int iFailures = 0;
				// Places up to 6 guard encounters around the adventurer and gives up after 100
				// rejected tiles. For a non-negative random value the offsets span -8 to 7 in x
				// and -6 to 5 in y.
				while ( iEncountersPlaced < 6 && iFailures < 100 )
				{
					WorldTile wt = GetTile( -8 + dmUtilities.RandomInt() % 16 + retiredDungeonmansTile.Location.X, -6 + dmUtilities.RandomInt() % 12 + retiredDungeonmansTile.Location.Y );
					if ( wt == null || wt.bClipped || wt.IsWall() || !wt.IsEmpty() )
					{
						iFailures++;
						continue;
					}
					// The creatures of each encounter go on the adventurer's need-to-die list.
					retiredDungeonmansMonster.AddCreaturesToNeedToDieList( dmUtilities.PlaceEncounterInArea( dunData.strEncounterTable, wt, 3, 3, this ) );
					iEncountersPlaced++;
				}

				theGame.strNameOfRetiredAdventurerToSpawnInNextMap = null;
			}
		}

		public override void PostLoadMapCleanup( dmGame theGame )
		{
			base.PostLoadMapCleanup( theGame );
			AddPolymorphicActorArcToUpdate( "obstacle_barricade" );

			// Rebuilds the live boss list from the saved ids and drops any id that does not
			// resolve to a dmMonster.
			if ( bHasOutdoorBoss && id_bossMonsters.Count > 0 )
			{
				bossMonsters = new List<dmMonster>();
				foreach ( int x in id_bossMonsters )
				{
					dmMonster cur = dmUtilities.GetGameActorByID( x ) as dmMonster;
					if ( cur != null )
					{
						bossMonsters.Add( cur );
					}
				}
			}
		}

		public virtual dmMonster SpawnBarricade( LocValue spawnLoc, int iType, bool bLoadedFromTextFile )
		{
			return SpawnBarricade( spawnLoc.X, spawnLoc.Y, iType, bLoadedFromTextFile );
		}

		public virtual dmMonster SpawnBarricade( int x, int y, int iType, bool bLoadedFromTextFile )
		{
			// With iType forced to 0, every barricade gets xLoc 0, and yLoc 128 when loaded from a
			// text layout or 0 otherwise.
			iType = 0;	//I think I'm retiring having more than one type of barricade.
			dmMonster barr = (dmMonster)SpawnActorProp( x, y, "obstacle_barricade" );
			// The sprite sheet is read in 64-pixel cells, with the column given by iType % 3. For
			// example, iType 4 gives xLoc 64 and yLoc 64 on both paths. Text layouts count rows
			// from the bottom (types 6 and up at yLoc 0), while generated ones count from the top
			// (iType 7 would give yLoc 128).
			barr.sprite.xLoc = (iType % 3) * 64;
			if ( bLoadedFromTextFile )
			{
				if ( iType >= 6 )
				{
					barr.sprite.yLoc = 0;
				}
				else if ( iType >= 3 )
				{
					barr.sprite.yLoc = 64;
				}
				else
				{
					barr.sprite.yLoc = 128;
				}
			}
			else
			{
				barr.sprite.yLoc = (iType / 3) * 64;
			}

			return barr;
		}

		public override void EndOfHeroTurnUpdate()
		{
			// Checks the hero's position after each hero turn; the check is skipped when there is
			// no hero.
			if ( theGame.dungeonMans != null )
			{
				CheckHeroExit( theGame.dungeonMans.Location.X, theGame.dungeonMans.Location.Y );
			}
			base.EndOfHeroTurnUpdate();
		}

		public virtual bool CheckHeroExit( int iXLoc, int iYLoc )
		{
			// Triggers within two tiles of any edge: a coordinate below 2, or the map size minus
			// the coordinate below 2. With a width of 60, x 58 stays (60 - 58 = 2) and x 59
			// prompts. The method returns false when the leave prompt is raised, and the choice is
			// handled through the HERODR_LeaveArea dialog reason.
			if ( iXLoc < 2 || iWorldSizeX - iXLoc < 2 || iYLoc < 2 || iWorldSizeY - iYLoc < 2 )
			{
				dmDialogBox db = new dmDialogBox( theGame.dungeonMans,
					"Are you ready to leave " + levelName + "?",
					new string[] { "To the Overworld!", "Don't leave yet." } );
				theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
				db.bUseSmallBox = true;
				theGame.SpawnDialog( db, 0f );
				return false;
			}

			return true;
		}

		public override string GenerateEpitaphBasedOnDungeonDeath( dmHero victim, dmActor killer )
		{
			// There are three epitaphs: an unknown killer, a self-inflicted death (which also
			// names floorNum), and a named killer.
			if ( killer == null )
			{
				return "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " "
					+ theGame.dungeonMans.strFriendlyClassName + ", slain on the battlefields of " + theGame.theCurrentLevel.levelName + " by forces unknown! ";
			}
			if ( victim == killer )
			{
				return "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " "
					+ theGame.dungeonMans.strFriendlyClassName + ", on floor " + floorNum + " of " + theGame.theCurrentLevel.levelName + ", face frozen in a death mask of shock and betrayal.";
			}
			return "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " "
				+ theGame.dungeonMans.strFriendlyClassName + ", slain on the battlefields of " + theGame.theCurrentLevel.levelName + ". "
				+ "\n\n Defeated by ^1" + killer.Name + "^7, now a champion of evil, who in the coming months will play " +
				"up his Dungeonmans-slaying prowess into getting funding for a sweet new dungeon to rule.";
		}

		public override int DetermineThreatFromLocation( int xLoc, int yLoc )
		{
			// Threat is the same across the whole outdoor map, whatever coordinates are passed.
			return iActualThreat;
		}

		/// <summary>
		/// This should be overridden by other levels to do whatever shit they need to when a ShitHasHitTheFan situation has happened, otherwise....everything dies.
		/// </summary>
		public override void HandleDeadHero( dmHero victim, dmActor killer )
		{
			//Epitaph message.
			if ( victim == killer || killer == null )   //slew it self?
			{
				// A self-kill or an unknown killer sets only the epitaph; no dungeon is created.
				theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath( victim, killer );
				return;
			}

			LocValue refLoc = theGame.lastOverworldPosition;
			wgWorldData theWorld = theGame.theWorld;
			refLoc.Invalidate();

			//find out an "okay" spot to place the newly generated dungeon that killed the hero
			int iAttemptsRemaining = 100;
			// Tries up to 100 overworld tiles, each offset by 1d8-4 (-3 to 4) on both axes from
			// the last overworld position. Null, clipped, occupied, water, mountain, road and
			// corrupted tiles are rejected by invalidating the candidate.
			while ( iAttemptsRemaining > 0 && !refLoc.IsValid() )
			{
				refLoc.X = theGame.lastOverworldPosition.X + ( dmUtilities.RollDice( "1d8" ) - 4 );
				refLoc.Y = theGame.lastOverworldPosition.Y + ( dmUtilities.RollDice( "1d8" ) - 4 );
				iAttemptsRemaining--;
				WorldTile wt = theWorld.GetTile( refLoc );
				if ( wt == null || wt.bClipped || !wt.IsEmpty() || wt.iTerrain == TerrainType.TT_WATER || wt.iTerrain == TerrainType.TT_MOUNTAIN || wt.iTerrain == TerrainType.TT_ROAD || wt.iTerrain == TerrainType.TT_CORRUPT_PLAINS || wt.iTerrain == TerrainType.TT_CORRUPT_CRYSTAL )
				{
					refLoc.Invalidate();
				}
			}
			// If every try fails, only the epitaph is set.
			if ( !refLoc.IsValid() )
			{
				theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath( victim, killer );
				return;
			}

			//create the dungeon
			int idOfDungeon = dmGazetteer.GenerateDungeonEntryForLocation( theWorld.GetTile( refLoc ), DetermineThreatFromLocation( victim.Location ) );
			GazetteerDungeonEntry ourEntry = dmGazetteer.GetGDEForDungeon( idOfDungeon );
			dmDungeonData myData = (dmDungeonData)theGame.GetNewGenerationDataArchetype( ourEntry.dungeonArchetype );

			RecordOfPlayerCharacter deadDungeonmansRecord = dmGazetteer.GetRecordOfPlayerCharacter( victim.Name, false );
			deadDungeonmansRecord.iDeathLocation_Floor = 1;
			deadDungeonmansRecord.iDeathLocation_GDE_ID = idOfDungeon;
			// Records the death as floor 1 of the new dungeon. The location is marked unavenged
			// unless the hero's career status is dead_and_forgotten.
			if ( deadDungeonmansRecord.careerStatus != HeroCareerStatus.dead_and_forgotten )
				ourEntry.status = LocationStatus.unavenged;
			ourEntry.AddDefeatedDungeonmansToList( victim );

			//if killer is a creature and wants to do this, make it the boss of the dungeon
			if ( killer.ShouldReactToKillingHero( victim ) )
			{
				// A killer that reacts to killing the hero is cast to dmCreature, named, and made
				// the dungeon's boss; the entry can then no longer be claimed by the hero's
				// killer.
				dmCreature c = (dmCreature)killer;
				ourEntry.strNameOfDungeonBoss = c.GenerateAndAssignName();
				ourEntry.strArchetypeOfDungeonBoss = c.ArchetypeName;
				ourEntry.bCanBeClaimedByDmansKiller = false;
			}

			// Flags the entry to be added to the overworld and records it as the most recent death
			// location.
			ourEntry.bNeedsToBeAddedToOverworld = true;
			dmGazetteer.idOfLocationOfMostRecentDeath = idOfDungeon;

			theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath( victim, killer );
		}

		protected void CheckPlaceBeastmasterAndCrewInArea()
		{
			// Only areas with a threat of 8 or higher get a beastmaster.
			if ( iActualThreat < 8 || dmUtilities.RollDice( "1d10" ) > 10 )
			{
				return;
			}

			LocValue beastMasterLocation = new LocValue( WorldSizeX / 2, WorldSizeY / 2 );
			// Looks for free space in an 11 by 11 box centred on the map; if there is none,
			// nothing spawns.
			LocValue actualLoc = GetFreeSpaceInArea( beastMasterLocation.X - 5, beastMasterLocation.Y - 5, 11, 11, false );
			if ( !actualLoc.IsValid() )
			{
				return;
			}

			int iThreatAtLocation = DetermineThreatFromLocation( actualLoc );
			dmMonster b = theGame.SpawnActorFromArchetype( "brigand_beastmaster" ) as dmMonster;
			b.ScaleMonsterToThreatLevel( iThreatAtLocation, true );
			AddObjectToTile( b, actualLoc.X, actualLoc.Y );

			for ( int i = 0; i < 10; i++ )
			{
				// Rolls 10 squads. A roll that names another beastmaster is rerolled without
				// counting, so 10 non-beastmaster squads are used.
				string EncounterTable = dmUtilities.RollOnTable( "adventure_squad_beastmasters", 0 );
				if ( EncounterTable.Contains( "brigand_beastmaster" ) )
				{
					i--;
					continue;
				}

				foreach ( dmEncounterElement elm in ( (dmEncounterData)theGame.GetNewGenerationDataArchetype( EncounterTable ) ).encounterElements )
				{
					// Each squad member takes its own free tile in a 13 by 13 box around the
					// beastmaster and is skipped if none is found. Every member is scaled to the
					// beastmaster's threat level.
					LocValue crewLoc = GetFreeSpaceInArea( actualLoc.X - 6, actualLoc.Y - 6, 13, 13, false );
					if ( !crewLoc.IsValid() )
					{
						continue;
					}
					dmMonster m = theGame.SpawnActorFromArchetype( elm.monster ) as dmMonster;
					m.ScaleMonsterToThreatLevel( iThreatAtLocation, true );
					m.Name = "Well Trained " + m.Name;
					AddObjectToTile( m, crewLoc.X, crewLoc.Y );
				}
			}

		}
	}
}
