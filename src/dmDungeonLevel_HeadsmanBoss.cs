/*
 * Builds and runs a 40x40 boss arena: a tree-bordered clearing with a ghost NPC at its centre and
 * the boss parked on a clipped tile at (0,0). BeginChangeArenas or BeginFinalBattle loads a baked
 * room layout and shuffles every tile into a stack. While that stack drains, Update blocks other
 * updates and UpdateChangeMaze pops tiles in small timed batches, clearing their contents and
 * placing walls, monsters, potions and the ghost's spot by the layout's characters, then calls
 * OnFinishBuildMaze. In the final battle, EndOfHeroTurnUpdate advances a fire column every ten
 * hero turns and UpdateFinalBattleState fills the corridor behind it.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;

namespace DungeonMans
{
	public class dmDungeonLevel_HeadsmanBoss : dmDungeonLevel
	{

		/// <summary>
		/// The counter starts at 1 and wraps at iMaxArenas, so the first BeginChangeArenas call
		/// turns 1 into 2, wraps to 0 and loads arena 01; the next turns 0 into 1 and loads arena
		/// 02, and they alternate from then on.
		/// </summary>
		private int iCurrentArena = 1;
		private int iMaxArenas = 2;

		/// <summary>
		/// True while changeTileStack is being drained; Update sets bDelayingUpdate and returns
		/// early for that whole time.
		/// </summary>
		public bool bChangingMaze;
		private dmBakedRoomInfo currentMaze;
		/// <summary>
		/// Holds every world tile exactly once, in random order; it is refilled by
		/// BuildSpookyMazeFromFile and emptied by UpdateChangeMaze.
		/// </summary>
		private Stack<WorldTile> changeTileStack;
		/// <summary>
		/// Seconds until the next batch of tile changes; set to the start delay, then 0.05 is added
		/// after each batch.
		/// </summary>
		private float fChangeMazeTimer;

		/// <summary>
		/// Each AddTree call passes the previously spawned tree to SpawnActorFromArchetype and then
		/// stores the new one here.
		/// </summary>
		private dmActor treeArchStamp;

		/// <summary>
		/// Lets the first batch after the delay jump the hero to (20,20) exactly once per rebuild.
		/// </summary>
		private bool bPlayerHasntMovedYetForMazeChange;
		/// <summary>
		/// Decides whether coins and treasure on cleared tiles go to the hero or are simply
		/// removed.
		/// </summary>
		private bool bLastAnswerWasSuccessful;

		//
		// Final Battle
		private bool bFinalBattleActive;
		/// <summary>
		/// X column of the fire inside corridor rows 17 to 23; starts at 15 and is held at 35 at
		/// most.
		/// </summary>
		public int iFinalBattle_FireColumn;
		private int iFinalBattle_TurnsUntilColumnMoves;

		//
		// Boss Linking
		private NPCHorselessHeadsmansGhost ghost;
		/// <summary>
		/// Stays parked at (0,0) until OnFinishBuildMaze moves it to the ghost's spot in the final
		/// battle.
		/// </summary>
		private dmMonster_HorselessHeadsman boss;


		public override void InitializeFromData(dmGame theGame)
		{
			// The tree loops, interior bounds and fire-column limits in this class all assume this
			// 40x40 size.
			iWorldSizeX = 40;
			iWorldSizeY = 40;
			iMaxTiles = iWorldSizeX * iWorldSizeY;
			base.InitializeFromData(theGame);
		}

		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{

			DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);


			// Base Floor Texture
			string dungeonFloorTerrain = dunData.terrainTileTypes[(int)TerrainType.TT_FLOOR];
			GenerateClearDungeonBaseMap(dungeonFloorTerrain, false);

			startLocation = new LocValue(20, 20);


			gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
			

			//
			// Build Tree Stuff
			for (int x = 0; x < 40; ++x)
			{
				for (int y = 0; y < 40; ++y)
				{
					// Tiles are stored row-major, so (3,2) is index 3 + 2*40 = 83.
					WorldTile thisTile = worldTileData[x + y * iWorldSizeX];
					thisTile.bExplored = true;

					// Border Trees
					if (x < 5 || x >= 35 || y < 5 || y >= 35)
					{
						AddTree(thisTile, "spooky_tree");
					}
					else
					{
						// Inside the five-tile border, rows 17 to 23 stay tree-free as an open
						// corridor through the start at (20,20); other interior tiles get a tree
						// on a 1 in 8 roll.
						if (y < 17 || y > 23)
						{
							if (dmUtilities.RollDice("1d8") == 1)
							{
								AddTree(thisTile, "spooky_tree");
							}
						}
					}


				}
			}

			//
			// Spawn Ghost & Boss
			ghost = theGame.SpawnActorFromArchetype("npc_horseless_headsmans_ghost") as NPCHorselessHeadsmansGhost;
			ghost.PrepForArenaBattle();

			boss = theGame.SpawnActorFromArchetype("horseless_headsmans_boss") as dmMonster_HorselessHeadsman;
			boss.Location = new LocValue(0, 0);
			boss.ScaleMonsterToThreatLevel(theGame.dungeonMans.iLevel);


			AddObjectToTile(ghost, 22, 20);
			AddObjectToTile(boss, 0, 0);

			GetTile(0, 0).bClipped = true;

			FinalizeDownStairwellCount();
			ApplyWallAndFloorVariants();
			CreateCymeroRenderDataForTiles();
			GenerateRenderTiles();

			if (theGame.dungeonMans != null)
			{
				theGame.dungeonMans.bFacingRight = true;
			}

			// Starts the dialog only after the ghost, boss and render tiles are all in place.
			ghost.StartArenaDialog();
			
		}

		public void AddTree(WorldTile treeTile, string strTreeType)
		{
			// Each tree gets a random sprite offset: vertical 1d22+4 negated gives -5 to -26,
			// horizontal 1d22-11 gives -10 to 11.
			dmActor newTree = theGame.SpawnActorFromArchetype(strTreeType, -1, treeArchStamp);
			newTree.iVerticalOffsetFromBottomOfSprite = dmUtilities.RollDice("1d22+4") * -1;
			newTree.iHorizontalOffsetFromLeftOfTile = dmUtilities.RollDice("1d22-11");
			newTree.Location = treeTile.Location;
			AddObjectToTile(newTree, treeTile);
			treeArchStamp = newTree;
		}

		/// <summary>
		/// strForceArena replaces the layout name, but the arena counter still advances. The ghost
		/// is taken off its tile during the rebuild and OnFinishBuildMaze puts it back.
		/// </summary>
		public void BeginChangeArenas(float fStartDelay, bool bGoodAnswer = true, string strForceArena = "")
		{
			iCurrentArena++;
			if (iCurrentArena >= iMaxArenas)
			{
				iCurrentArena = 0;
			}


			// Counter 0 builds "horseless_arena_01" and counter 1 builds "horseless_arena_02".
			string inputName = "horseless_arena_0" + Convert.ToString(iCurrentArena + 1);


			//
			// Allow a force to be passed in, in case we want a failure map instead of the next one.
			if (!string.IsNullOrEmpty(strForceArena))
			{
				inputName = strForceArena;
			}


			bLastAnswerWasSuccessful = bGoodAnswer;
			BuildSpookyMazeFromFile(inputName);

			WorldTile ghostTile = GetTile(ghost.Location);
			if (ghostTile != null)
			{
				ghostTile.RemoveObjectFromContainedList(ghost);
			}

			bChangingMaze = true;
			bPlayerHasntMovedYetForMazeChange = true;
			fChangeMazeTimer = fStartDelay;

		}

		/// <summary>
		/// In the final battle the boss takes the ghost's position, which a '?' tile may have
		/// moved, and the ghost leaves the game. The 2-second-delayed drop effect suspends the game
		/// while it exists. Otherwise the ghost is put back on its possibly new tile and drawn
		/// again.
		/// </summary>
		private void OnFinishBuildMaze()
		{
			if (bFinalBattleActive)
			{
				boss.Location = ghost.Location;
				ghost.RemoveMeFromGame(theGame);

				dmParticleEffect thisPEFF = theGame.SpawnParticleEffectFromArchetype("particle_horseless_headsmans_drop");
				thisPEFF.sprite = boss.sprite;
				thisPEFF.Location = boss.Location;
				thisPEFF.script_actorInvoker = boss;
				thisPEFF.script_actorTarget = boss;
				thisPEFF.vfxEmitterArch = "vps_dashingtrail";
				thisPEFF.vfxSprite = boss.sprite;
				thisPEFF.bAssignSpriteToVertexEmitter = true;
				thisPEFF.bSuspendGameWhileExists = true;
				thisPEFF.SetStartDelay(2.0f);

				dmAudio.PlayFX("meteor_drop");

				dmEmitter embers = theGame.SpawnEmitterFromArchetype("fullscreen_embers_emitter");
				embers.Location = boss.Location;
				embers.SetAnchorActor(boss);
			}
			else
			{
				AddObjectToTile(ghost, ghost.Location.X, ghost.Location.Y);
				ghost.bDontDrawMe = false;
			}


		}

		/// <summary>
		/// Loads the layout and draws tiles at random without replacement from a list, so each of
		/// the 1600 tiles is pushed once in shuffled order.
		/// </summary>
		private void BuildSpookyMazeFromFile(string strFileName)
		{
			currentMaze = theGame.GetSpecialBakedRoom(strFileName);

			changeTileStack = new Stack<WorldTile>();

			List<WorldTile> allTileRefs = new List<WorldTile>();
			for (int i = 0; i < worldTileData.Length; ++i)
			{
				allTileRefs.Add(worldTileData[i]);
			}

			// Now, push list into stack randomly
			for (int i = 0; i < worldTileData.Length; ++i)
			{
				int iIndex = dmUtilities.RandomInt() % allTileRefs.Count;
				WorldTile thisTile = allTileRefs[iIndex];
				allTileRefs.Remove(thisTile);

				changeTileStack.Push(thisTile);
			}


		}

		/// <summary>
		/// The flags are set before BeginChangeArenas so the rebuild already follows final-battle
		/// rules: trees outside the corridor and the boss swap at the end.
		/// </summary>
		public void BeginFinalBattle()
		{
			bFinalBattleActive = true;
			iFinalBattle_FireColumn = 15;
			iFinalBattle_TurnsUntilColumnMoves = 10;

			// Clear Current Map
			BeginChangeArenas(3f, true, "horseless_arena_final");
		}

		/// <summary>
		/// The music check and final-battle updates run only after a rebuild finishes; the
		/// fire-column update then runs every frame.
		/// </summary>
		public override void Update(GameTime gameTime, dmGame theGame)
		{
			base.Update(gameTime, theGame);

			if (bChangingMaze)
			{
				theGame.bDelayingUpdate = true;
				UpdateChangeMaze();
				return;
			}

			CheckForPhase3BossMusic();


			if (bFinalBattleActive)
			{
				UpdateFinalBattleState();
			}
		}

		/// <summary>
		/// Queues boss_02 once the player has exactly two correct answers outside the final battle,
		/// and only if that track isn't already playing.
		/// </summary>
		private void CheckForPhase3BossMusic()
		{
			if (ghost != null)
			{
				if (bFinalBattleActive == false)
				{
					if (ghost.iNumPlayerCorrectAnswersThisBattle == 2)
					{
						if (dmAudio.GetCurrentTrackName(false) != "boss_02")
						{
							dmAudio.QueueTrack(TrackListing.boss_02);
						}
					}
				}
			}
		}

		private void UpdateChangeMaze()
		{
			dmHero thePlayer = theGame.dungeonMans;
			// Hero level below 8 picks encounter table 01; level 8 and above picks table 02.
			string strEncounterTable = "table_encounters_horseless_hollow_0" + ((thePlayer.iLevel < 8) ? "1" : "2");

			// After the start delay runs out, each batch adds 0.05 s, so batches follow about
			// every 0.05 s.
			fChangeMazeTimer -= (float)theGame.GameUpdateFrameDeltaTime;
			if (fChangeMazeTimer > 0)
			{
				return;
			}

			if (bPlayerHasntMovedYetForMazeChange)
			{
				bPlayerHasntMovedYetForMazeChange = false;
				// Runs on the first batch only and jumps the hero to the arena centre.
				dmUtilities.CreatureSpecialMovement(theGame.dungeonMans, GetTile(20, 20), 8.0f, theGame, SpecialMovementType.Jump, true, theGame.dungeonMans);


				CheckForPhase3BossMusic();
			}

			fChangeMazeTimer += 0.05f;

			int iNumTilesChangedThisFrame = 0;

			// Only tiles that visibly change count toward the five, so one batch can pop many more
			// tiles, for example border tiles that are skipped uncounted.
			while (iNumTilesChangedThisFrame < 5 && changeTileStack.Count > 0)
			{

				WorldTile thisTile = changeTileStack.Pop();


				// Only the 30x30 interior follows the layout, offset by 5: tile (5,5) reads layout
				// (0,0), and (34,34) reads (29,29).
				if (thisTile.Location.X >= 5 &&
					thisTile.Location.Y >= 5 &&
					thisTile.Location.X <= 34 &&
					thisTile.Location.Y <= 34)
				{

					//
					// Figure out tile in maze array
					int iVecX = thisTile.Location.X - 5;
					int iVecY = thisTile.Location.Y - 5;

					char archTile = currentMaze.GetTileChar(iVecX, iVecY);



					//
					// Destroy any coins present ( for reward chance )
					//


					// Remove Children
					foreach (dmActor contained in thisTile.ContainedObjects())
					{
						// First pass, with hero and ghost spared: coins are picked up and treasure
						// tossed toward the hero only after a good answer; coins, creatures and
						// treasure are always removed.
						if (contained == thePlayer || contained == ghost )
						{
							// Onsuuuuu our hero lives.  Das Goatt
							continue;
						}

						if (contained is dmCoins)
						{
							if (bLastAnswerWasSuccessful)
							{
								theGame.dungeonMans.PickupCoins(contained as dmCoins);
							}

							contained.RemoveMeFromGame(theGame);
						}
						else if (contained is dmCreature)
						{
							contained.RemoveMeFromGame(theGame);
						}
						else if (contained is dmTreasure)
						{
							if (bLastAnswerWasSuccessful)
							{
								dmItem tossItem = (contained as dmTreasure).containedItem;
								dmUtilities.TossLoot(contained.Location, theGame.dungeonMans.Location, tossItem);
							}
							
							contained.RemoveMeFromGame(theGame);
						}
					}

					//
					// Boss Battle Stuff
					bool bOutOfBoundsOfNormalArea = false;
					// During the final battle every tile outside rows 17 to 23 is treated like a
					// wall, leaving only the corridor walkable.
					if (bFinalBattleActive)
					{
						if (thisTile.Location.Y < 17 || thisTile.Location.Y > 23)
						{
							bOutOfBoundsOfNormalArea = true;
						}
					}

					//
					// Create Stuff and do stat changes
					bool bContainedObjectsFound = false;

					// An open tile loses everything left on it apart from hero and ghost; it shows
					// a poof and counts toward the batch only if something was removed.
					if (archTile != 'w')
					{
						// Default case, free tile:
						List<dmActor> contained = thisTile.CopyContainedObjects().ConvertAll(o => (dmActor)o);
						foreach (dmActor dm in contained)
						{
							if (dm == thePlayer || dm == ghost)
							{
								// Onsuuuuu our hero lives.  Das Goatt
								continue;
							}

							bContainedObjectsFound = true;
							dm.RemoveMeFromGame(theGame);
						}


						if (bContainedObjectsFound)
						{
							theGame.SpawnEmitterFromArchetype("summoning_poof").Location = thisTile.Location;
							++iNumTilesChangedThisFrame;
						}

						if (archTile == '?')
						{
							// A '?' tile marks where the ghost reappears, or where the boss lands
							// in the final battle.
							ghost.Location = thisTile.Location;
						}
						// A 'c' tile spawns a monster with damage and health adjustments of -0.5.
						// Once the player has two correct answers, a 1 in 10 roll adds a
						// headless_headsmans on the same tile.
						if (archTile == 'c')
						{
							String creatureArchetype = dmUtilities.RollOnTable(strEncounterTable, 0);
							dmMonster creature = theGame.SpawnActorFromArchetype(creatureArchetype) as dmMonster;
							creature.fScale_AdjustDamage = -0.5f;
							creature.fScale_AdjustHealth = -0.5f;
							creature.ScaleMonsterToThreatLevel(theGame.dungeonMans.iLevel, true);

							AddObjectToTile(creature, thisTile);
							theGame.SpawnEmitterFromArchetype("summoning_poof").Location = thisTile.Location;


							if (ghost.iNumPlayerCorrectAnswersThisBattle == 2)
							{
								if (dmUtilities.RollDice("1d10") == 1)
								{
									creature = theGame.SpawnActorFromArchetype("headless_headsmans") as dmMonster;
									creature.fScale_AdjustDamage = -0.5f;
									creature.fScale_AdjustHealth = -0.5f;
									creature.ScaleMonsterToThreatLevel(theGame.dungeonMans.iLevel, true);

									AddObjectToTile(creature, thisTile);
								}
							}



						}
						if (archTile == 't')
						{
							String potionArchetype = dmUtilities.RollOnTable("tt_purple_recovery_items");
							theGame.DropItemAtLocation(potionArchetype, thisTile.Location);
						}
					}

					// An obstacle is placed only if nothing but the hero or ghost remains, so an
					// occupied wall tile is left as it is. The final battle uses trees with a 1 in
					// 5 emitter, otherwise graveyard props with a 1 in 2 emitter.
					if (archTile == 'w' || bOutOfBoundsOfNormalArea)
					{
						// Check for Contained Objects, which of course, need to NOT be recreated all nice-like-wise.

						bContainedObjectsFound = false;



						List<dmActor> contained = thisTile.CopyContainedObjects().ConvertAll(o => (dmActor)o);
						foreach (dmActor dm in contained)
						{
							if (dm == thePlayer || dm == ghost)
							{
								// Onsuuuuu our hero lives.  Das Goatt
								continue;
							}

							bContainedObjectsFound = true;
						}

						// Only fix a wall... if the women and children are all leaving!!!!
						if (!bContainedObjectsFound)
						{

							if (bFinalBattleActive)
							{
								AddTree(thisTile, "spooky_tree");
								if (dmUtilities.RandomInt() % 5 == 0)
								{
									theGame.SpawnEmitterFromArchetype("emitter_spawn_grave_obstacle").Location = thisTile.Location;
								}
							}
							else
							{
								SpawnActorProp(thisTile, GetRandomGraveyardActor());
								if (dmUtilities.RandomInt() % 2 == 0)
								{
									theGame.SpawnEmitterFromArchetype("emitter_spawn_grave_obstacle").Location = thisTile.Location;
								}
							}
							
							++iNumTilesChangedThisFrame;
						}
					}



				}

			}

			// The finish step runs once, on the frame the last tile is popped.
			if (changeTileStack.Count == 0)
			{
				bChangingMaze = false;

				OnFinishBuildMaze();
			}


		}

		/// <summary>
		/// With the column at 15 and 4 steps the result is (19,20); with the column at 33 and 4
		/// steps, 37 is capped to 35.
		/// </summary>
		public LocValue GetLocationAwayFromFireTraps(int iStepsAway)
		{ 
			int iXLoc = Math.Min(iFinalBattle_FireColumn + iStepsAway, 35);

			return new LocValue(iXLoc, 20);
		}

		/// <summary>
		/// Rolls 1 to 4 each give one prop, a 1 in 8 chance each; rolls 5 to 8 give a headstone, so
		/// headstones appear half the time.
		/// </summary>
		private string GetRandomGraveyardActor()
		{
			switch (dmUtilities.RollDice("1d8"))
			{
				case 1:
				return "graveyard_statue";
				case 2:
				return "graveyard_tree";
				case 3:
				return "ruin_column_broken";
				case 4:
				return "ruin_column_tall";
				default:
				return "graveyard_headstone";
			}
		}

		/// <summary>
		/// Scans corridor rows 17 to 23 from column 0 up to the fire column and skips clipped
		/// tiles, so each tile behind the fire is filled once. Behind the fire, hazards are
		/// removed, creatures dash one tile east and gateways step east. Any tile without a
		/// blocking actor gets a prop and is clipped. Fire-column tiles without a hazard are
		/// collected for new fire.
		/// </summary>
		private void UpdateFinalBattleState()
		{
			// Shift the column too
			List<WorldTile> emptyTiles = new List<WorldTile>();
			for (int y = 17; y <= 23; ++y)
			{
				for (int x = 0; x <= iFinalBattle_FireColumn; ++x)
				{
					WorldTile thisTile = GetTile(x, y);
					if (thisTile.bClipped) { continue; }

					if (x < iFinalBattle_FireColumn)
					{
						// Each pass, a previous column will now be considered free space.  Add that stuff
						bool bBlocked = false;
						foreach (dmActor dm in thisTile.CopyContainedObjects())
						{
							if (dm is dmHazard)
							{
								dm.RemoveMeFromGame(theGame);
							}
							else if (dm is dmCreature)
							{
								// Manually move creatures forward
								dmCreature creature = dm as dmCreature;
								dmUtilities.CreatureSpecialMovement(creature, GetTileNeighbor(thisTile, CompassDirection.CD_E), 24f, theGame, SpecialMovementType.Dash, true, creature);
							}
							else if (dm is dmGateway)
							{
								// move me please
								LocValue loc = dm.Location;
								++loc.X;
								if (loc.X > 35) { loc.X = 35; }
								// The gateway moves one tile east and stops at x = 35.
								theGame.theCurrentLevel.AddObjectToTile(dm, loc.X, loc.Y);
							}
							else
							{
								if (dm.bBlockTileEntry)
								{
									bBlocked = true;
								}
							}
						}

						if (!bBlocked)
						{
							SpawnActorProp(thisTile, GetRandomGraveyardActor());
							if (dmUtilities.RandomInt() % 2 == 0)
							{
								theGame.SpawnEmitterFromArchetype("emitter_spawn_grave_obstacle").Location = thisTile.Location;
							}
							thisTile.bClipped = true;
						}
					}
					else
					{
						// is this tile available for use???
						bool bOccupied = false;
						foreach (dmObject dm in thisTile.CopyContainedObjects())
						{
							if ((dm as dmActor) is dmHazard)
							{
								bOccupied = true;
							}
						}

						if (bOccupied == false)
						{
							emptyTiles.Add(thisTile);
						}
					}
				}
			}

			if (emptyTiles.Count > 0)
			{
				// Tiles are collected row by row, so the last one is the free fire-column tile
				// with the highest y, and it serves as the hazard centre.
				WorldTile heroTile = emptyTiles[emptyTiles.Count-1];

				// Integer division: a hero with 90 max health gives 30, so the data string is
				// "fire,30,0".
				int iMaxDamage = theGame.dungeonMans.maxHealth / 3;
				String columnOfFireData = "fire," + iMaxDamage + ",0";

				dmUtilities.PlaceElementalHazardInArea(
					heroTile.Location,
					emptyTiles,
					columnOfFireData,
					boss,
					-1,
					"emitter_cyriro_column",
					"haz_fire" );
			}

		}

		/// <summary>
		/// Starting at column 15, the fire passes 35 after 21 advances, which is 210 hero turns. It
		/// then deals five times the hero's max health as typeless damage from the boss and is
		/// clamped back to 35.
		/// </summary>
		public override void EndOfHeroTurnUpdate()
		{
			if (bFinalBattleActive)
			{
				--iFinalBattle_TurnsUntilColumnMoves;
				if (iFinalBattle_TurnsUntilColumnMoves <= 0)
				{
					++iFinalBattle_FireColumn;
					iFinalBattle_TurnsUntilColumnMoves = 10;

					if (iFinalBattle_FireColumn > 35)
					{
						// Insta-kill hero
						theGame.dungeonMans.TakeDamage(new DamageData(theGame.dungeonMans.maxHealth * 5, DamageTypes.DMG_TYPELESS), boss);
						iFinalBattle_FireColumn = 35;
					}
				}
			}

			base.EndOfHeroTurnUpdate();
		}

		/// <summary>
		/// The only rule here is the edge-exit prompt; any other position is accepted.
		/// </summary>
		public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
		{
			if (!CheckHeroExit(iXLoc, iYLoc))
			{
				return false;
			}

			return true;
		}
#region Write & Read
		/// <summary>
		/// Must write in the same order ReadFromBinaryFile reads: bool, int, int, then the base
		/// data.
		/// </summary>
		public override void WriteToBinaryFile(ref BinaryWriter w)
		{

			w.Write(bFinalBattleActive);
			w.Write(iFinalBattle_FireColumn);
			w.Write(iFinalBattle_TurnsUntilColumnMoves);

			base.WriteToBinaryFile(ref w);
		}


		public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
		{

			bFinalBattleActive = r.ReadBoolean();
			iFinalBattle_FireColumn = r.ReadInt32();
			iFinalBattle_TurnsUntilColumnMoves = r.ReadInt32();

			// must go last to finish above steps
			base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);

		}
#endregion
		/// <summary>
		/// Prompts when x or y is 0, 1 or 39, since 40 - 39 &lt; 2. It shows the leave dialog and
		/// rejects the move.
		/// </summary>
		private bool CheckHeroExit(int iXLoc, int iYLoc)
		{
			//
			// If close to wall, ask to leave
			if (iXLoc < 2 || iWorldSizeX - iXLoc < 2 ||
				iYLoc < 2 || iWorldSizeY - iYLoc < 2)
			{
				string[] outOptions = { "To the Overworld!", "Don't leave yet." };
				dmDialogBox db = new dmDialogBox(theGame.dungeonMans, "Are you ready to leave " + levelName + "?", outOptions);

				theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
				db.bUseSmallBox = true;
				theGame.SpawnDialog(db);

				return false;
			}
			return true;
		}

		/// <summary>
		/// Ghost and boss aren't saved with this class, so they are relinked by type; if several
		/// match, the last one in allActors wins.
		/// </summary>
		public override void PostLoadMapCleanup(dmGame theGame)
		{
			base.PostLoadMapCleanup(theGame);


			foreach (dmActor dm in theGame.allActors)
			{
				if (dm is NPCHorselessHeadsmansGhost)
				{
					ghost = dm as NPCHorselessHeadsmansGhost;

				}
				else if (dm is dmMonster_HorselessHeadsman)
				{
					boss = dm as dmMonster_HorselessHeadsman;
				}
			}
		}

		/// <summary>
		/// Fancy walls are forced off before the base builds render data. Each tile then takes one
		/// of six 64-pixel cells from the top row of the spooky grass texture, so X is 0 to 320,
		/// and is mirrored on a 1 in 2 roll.
		/// </summary>
		public override void CreateCymeroRenderDataForTiles()
		{
			bCymeroRendering_ForceNoFancyWalls = true;
			base.CreateCymeroRenderDataForTiles();

			int iTextureID = theGame.theRenderer.GetIDFromTexturePath("textures/grass_spooky");

			int iTextureTileSize = 64;

			int iNumTiles = 6;

			for (int i = 0; i < iMaxTiles; ++i)
			{
				WorldTile thisTile = GetTile(i);
				thisTile.iSpecialSnowflakeTexture = iTextureID;
				int iRandX = dmUtilities.RandomInt() % iNumTiles;
				int iRandY = 0;
				thisTile.rectCymeroFloor.X = iRandX * iTextureTileSize;
				thisTile.rectCymeroFloor.Y = iRandY * iTextureTileSize;


				// Gonna make this a random thing.  Sue me.
				thisTile.bMirrorFloorTile = dmUtilities.RollDice("1d2") == 1;

			}
		}

		/// <summary>
		/// Returns the same fixed text whatever the victim or killer.
		/// </summary>
		public override string GenerateEpitaphBasedOnDungeonDeath(dmHero victim, dmActor killer)
		{
			String strEpitaph = "I'm sure you really tried your best. ^n" +
				   "Lifeless stare, unmoving chest, ^n" +
				   "Good Dungeonmans, it's time to rest. ^n" +
				   " ^n" +
				   "... ^n" +
				   "What's that? No snarky retort? Oh of course not! ^n" +

				   "BECAUSE I KILLED YOU. ^n" +
				   "So ends the journey of Jerko the Interrupting Ass. ^n";

			return strEpitaph;
		}

	}
}
