/*
 * Builds a tower area on a 100x100 map and decides where the hero enters and leaves it.
 * GenerateWorld fills the map with base terrain and, except on floor 4, carves a walled disc of
 * radius 19 around tile (49,49). It then reads a 40x40 character layout for the current floor,
 * which places walls, doors, encounters, chests, stairs and treasury corners. Per-floor builders,
 * memorial pyres and render data follow in that order. CheckPotentialHeroPosition uses
 * bInExitAreaButDeclined so the leave prompt appears once each time the hero enters the edge zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;

namespace DungeonMans
{
	public class dmDungeonLevel_Tower: dmDungeonLevel
	{
		public override void InitializeFromData(dmGame theGame)
		{
			iRoomCount = 1;
			iWorldSizeX = 100;
			iWorldSizeY = 100;
			// The world grid must exist before the room list is reset and the base class finishes
			// initialisation.
			InitializeWorld(this.iWorldSizeX, this.iWorldSizeY, this.levelName, theGame);
			ListOfRooms = new List<dmDungeonRoom>();
			WanderingMonsterRules = EWanderingMonsterRules.never_wandering_monsters_dont_change_this;
			base.InitializeFromData(theGame);
		}

		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
			// Every tile starts as the same base terrain from the dungeon data, and the tower is
			// carved out of it.
			GenerateClearDungeonBaseMap(this.dunData.terrainTileTypes[18]);
			WorldTile rectCentralTower = this.GetTile(49, 49);
			// The summit (floor 4) keeps the plain base map and relies entirely on its layout.
			if (this.floorNum != 4)
			{
				int towerRadius = 19;
				for (int j = -towerRadius; j <= towerRadius; j++)
				{
					for (int i = -towerRadius; i <= towerRadius; i++)
					{
						// This is a disc test. For example, (19,0) gives 361, which is inside,
						// while (14,14) gives 392, which is past 361 and so outside.
						if (i * i + j * j <= towerRadius * towerRadius)
						{
							ChangeTileToArchetype(rectCentralTower.Location.X + i, rectCentralTower.Location.Y + j, TerrainType.TT_FLOOR, true);
						}
					}
				}
				// The four tiles where the disc touches its bounding box, (30,49), (68,49),
				// (49,68) and (49,30), are forced to walls.
				ChangeTileToArchetype(rectCentralTower.Location.X - towerRadius, rectCentralTower.Location.Y, TerrainType.TT_WALL, true);
				ChangeTileToArchetype(rectCentralTower.Location.X + towerRadius, rectCentralTower.Location.Y, TerrainType.TT_WALL, true);
				ChangeTileToArchetype(rectCentralTower.Location.X, rectCentralTower.Location.Y + towerRadius, TerrainType.TT_WALL, true);
				ChangeTileToArchetype(rectCentralTower.Location.X, rectCentralTower.Location.Y - towerRadius, TerrainType.TT_WALL, true);
				// Any base tile with a floor neighbour becomes wall, giving a ring one tile thick.
				// The new walls are not floor, so the ring cannot grow while the scan continues.
				// Setting dir to CD_MAX ends the neighbour loop at the first match.
				for (int i = 0; i < iMaxTiles; i++)
				{
					WorldTile defaultTile = this.worldTileData[i];
					if (defaultTile.iTerrain == TerrainType.TT_DUNGEON_BASE)
					{
						for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_MAX; dir = (CompassDirection)((int)dir + 1))
						{
							WorldTile neigh = GetTileNeighbor(defaultTile, dir);
							if (neigh != null)
							{
								if (neigh.iTerrain == TerrainType.TT_FLOOR)
								{
									this.ChangeTileToArchetype(i, TerrainType.TT_WALL);
									dir = CompassDirection.CD_MAX;
								}
							}
						}
					}
				}

			}
			LocValue localToStairsUp = new LocValue(0, 0);
			LocValue localToStairsDown = new LocValue(0, 0);
			// Layouts are indexed from zero, so floor 1 reads the first entry.
			dmTowerLayoutInfo theLayout = this.theGame.towerLayouts[this.floorNum - 1];
			string theDoorType = this.dunData.doorType;

			List<WorldTile> treasuryRoomCorners = new List<WorldTile>();
			// On floor 3 every 'd' in the layout spawns a treasury door instead of the dungeon's
			// usual door.
			if (this.floorNum == 3)
			{
				theDoorType = "tower_treasury_door";
			}

			int iMaxChamps = 2;
			int iNumChamps = 0;
			bool bHeroIsWorldChampion = false;
			if (this.theGame.dungeonMans != null)
			{
				// When this class-feature bit is set, AddTowerEncounter uses a higher champion
				// chance and the champion cap rises from 2 to 4.
				if ((this.theGame.dungeonMans.enabledClassFeatures & 524288uL) != 0uL)
				{
					bHeroIsWorldChampion = true;
					iMaxChamps = 4;
				}
			}

			// jj walks the layout string row by row across the window x,y = 29..68, which is 1600
			// characters. It must also advance on skipped tiles to stay aligned. For example,
			// (30,29) reads index 1 and (29,30) reads index 40.
			int jj = 0;
			for (int j = 29; j < 69; j++)
			{
				for (int i = 29; i < 69; i++)
				{
					WorldTile checkTile = this.GetTile(i, j);
					// Off floor 4, layout characters that fall on walls or on base terrain outside
					// the disc are ignored.
					if (checkTile.iTerrain != TerrainType.TT_FLOOR && floorNum != 4)
					{
						jj++;
						continue;
					}
					// Characters not listed here leave the tile unchanged.
					switch (theLayout.areaData[jj])
					{
						case 'w':
							this.ChangeTileToArchetype(ref checkTile, TerrainType.TT_WALL, false);
							break;
						case 'd':
							this.SpawnActorProp(i, j, theDoorType);
							break;
						case 'm':
							this.AddTowerEncounter(checkTile, bHeroIsWorldChampion, ref iNumChamps, ref iMaxChamps);
							break;
						case 't':
							this.CreateTreasureChestAtLocation(checkTile.Location, this.dunData.chestType, "1d2+4");
							break;
						case 's':
							// If 's' or 'u' appears more than once, the last one wins. If it is
							// absent, the location stays (0,0).
							localToStairsUp = checkTile.Location;
							break;
						case 'u':
							localToStairsDown = checkTile.Location;
							break;
						case '1':
							// Corners are only used on floor 3, where BuildFloor3 spawns a guard
							// and a 10x5 treasury at each one.
							treasuryRoomCorners.Add(checkTile);
							break;
						case '.':
							this.ChangeTileToArchetype(ref checkTile, TerrainType.TT_FLOOR2, false);
							break;
					}
					jj++;
				}
			}

			if (this.floorNum == 1)
			{
				// The floor 1 start sits on the south road outside the tower. It is not in the
				// exit zone, because that zone needs y > 80.
				startLocation = new LocValue(49, 80);
				this.BuildDownStairway(localToStairsDown);
				// This builds a road three tiles wide, x = 48..50, from the tower wall at y = 68
				// to the map bottom. Row 68 is opened into floor and given doors.
				for (int i = 48; i <= 50; i++)
				{
					for (int j = 68; j < this.iWorldSizeY; j++)
					{
						WorldTile spec = this.GetTile(i, j);
						if (j == 68)
						{
							ChangeTileToArchetype(ref spec, TerrainType.TT_FLOOR, false);
							this.SpawnActorProp(i, j, theDoorType);
						}
						else
						{
							ChangeTileToArchetype(ref spec, TerrainType.TT_PATH1, true);
							// The tile keeps the path appearance but is relabelled TT_ROAD.
							// IsFloorTile and ConvertOutsideOfTowerToProperSpace rely on that
							// label.
							spec.iTerrain = TerrainType.TT_ROAD;
						}
					}
				}

				// Trees are scattered on both sides of the road, x = 2..47 and x = 52..97, for y =
				// 70..99. Each tile has a 1-in-10 roll.
				for (int i = 2; i < 48; i++)
				{
					for (int j = 70; j < this.iWorldSizeY; j++)
					{
						WorldTile spec = this.GetTile(i, j);
						if (dmUtilities.RollDice("1d10") == 1)
						{
							this.AddTree(spec);
						}
						spec = this.GetTile(50 + i, j);
						if (spec != null && dmUtilities.RollDice("1d10") == 1)
						{
							this.AddTree(spec);
						}
					}
				}
			}
			else if (this.floorNum < 4)
			{
				this.BuildUpStairway(localToStairsUp);
				this.BuildDownStairway(localToStairsDown);
				// On floors 2 and 3 the hero starts on the up stairs.
				this.startLocation = localToStairsUp;
			}
			else
			{
				// the summit
				foreach (WorldTile spec in this.worldTileData)
				{
					// On the summit everything except layout walls and '.' floor becomes
					// TT_NODRAW. ConvertOutsideOfTowerToProperSpace later clips those tiles.
					if (spec.iTerrain != TerrainType.TT_FLOOR2 && spec.iTerrain != TerrainType.TT_WALL)
					{
						spec.iTerrain = TerrainType.TT_NODRAW;
					}
				}
				startLocation = new LocValue(49, 53);
				LightEverything(true);
			}

			if (this.floorNum == 3)
			{
				// This runs after the layout pass so the down-stairs location and the treasury
				// corners are known.
				this.BuildFloor3(localToStairsDown, treasuryRoomCorners);
			}

			if (this.floorNum == 4)
			{
				this.BuildFloor4();
			}

			if (floorNum == 1)
			{
				// Floor 1 gets a hidden gateway, which CheckPotentialHeroPosition activates when
				// the hero reaches the edge.
				gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
				gatewayOutOfArea.bDontDrawMe = true;
			}

			// Pyres come after BuildFloor3 so that on floor 3 they can be placed on treasury coin
			// tiles.
			BuildPyresForEachFallenDungeonmans();

			GenerateRenderTiles();
			// This also converts the outside tiles and rebuilds the render tiles again.
			CreateCymeroRenderDataForTiles();
		}

		/// <summary>
		/// Makes a single locked boss arena the floor's only room, with ID 0 and sized to the whole
		/// map, and resets the room count to 1 to match.
		/// </summary>
		protected virtual dmRoom_TowerBossArena BuildFloor4()
		{
			dmRoom_TowerBossArena arena = new dmRoom_TowerBossArena();
			arena.iRoomDepthFromEntrance = 0;
			arena.iRoomID = 0;
			arena.CreateSpecialRoomType(this.iWorldSizeX, this.iWorldSizeY, this);
			arena.strClassNameForSaving = "dmRoom_TowerBossArena";
			arena.bArenaDoorsLocked = true;
			this.ListOfRooms.Add(arena);
			iRoomCount = 1;
			return arena;
		}

		protected virtual void BuildFloor3(LocValue stairsDownLoc, List<WorldTile> treasuryRoomCorners)
		{
			// The first guard stands one tile west of the down stairs. It carries the key-holder
			// perk and is scaled to one level above the hero, so a hero must be present.
			dmMonster guard = (dmMonster)SpawnCreature(new LocValue(stairsDownLoc.X - 1, stairsDownLoc.Y), "treasury_guard");
			guard.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_treasury_key_holder"));
			dmUtilities.AdjustMonsterStatsForLevel(guard, theGame.dungeonMans.iLevel + 1);
			LocValue spawnLoc = guard.Location;
			List<dmCreature> encounters = dmUtilities.PlaceEncounterInArea(this.dunData.strEncounterTable, this.GetTile(guard.Location), 8, 4, this);
			// Only the first creature of this stairs encounter is promoted to champion.
			if (encounters[0] != null)
			{
				encounters[0].PromoteToChampion(this.theGame, true, this);
			}
			foreach (WorldTile corner in treasuryRoomCorners)
			{
				guard = (dmMonster)SpawnCreature(corner.Location, "treasury_guard");
				guard.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_treasury_key_holder"));
				dmUtilities.AdjustMonsterStatsForLevel(guard, theGame.dungeonMans.iLevel + 1);
				// The offset (5,2) centres the corner encounter on its 10x5 treasury block. Every
				// creature in that encounter is promoted.
				spawnLoc = new LocValue(corner.Location.X + 5, corner.Location.Y + 2);
				encounters = dmUtilities.PlaceEncounterInArea(this.dunData.strEncounterTable, GetTile(spawnLoc), 8, 4, this);
				foreach (dmCreature treasuryGuard in encounters)
				{
					treasuryGuard.PromoteToChampion(this.theGame, true, this);
				}

				// Coins are placed only while the empty-treasury modifier is below 1. Each of the
				// 50 tiles in the block gets its own pile.
				if (dmPay2Lose.GetModifier(EPay2LoseModifiers.tower_empty_treasury) < 1)
				{
					for (int i = corner.Location.X; i < corner.Location.X + 10; i++)
					{
						for (int j = corner.Location.Y; j < corner.Location.Y + 5; j++)
						{
							int iTreasureDepth = 21;
							int iTotalTreasureForRoom = 600 * iTreasureDepth;
							// The base is 600*21 = 12600. A random roll adds up to ten times that,
							// so a roll of 0.5 adds 63000, for 75600 in total. The hero's bonus
							// percentage is then applied as a fraction, so 0.1 adds 10%.
							iTotalTreasureForRoom += (int)(dmUtilities.RandomDouble() * (iTotalTreasureForRoom * 10));
							if (theGame.dungeonMans != null)
							{
								iTotalTreasureForRoom += (int)(iTotalTreasureForRoom * theGame.dungeonMans.GetBonusCoinDropPercent());
							}
							dmCoins coinsPile = dmUtilities.CreateCoinActorForMoney(iTotalTreasureForRoom);
							coinsPile.iQuantity = iTotalTreasureForRoom;
							coinsPile.Location = new LocValue(i, j);
							this.AddObjectToTile(coinsPile, coinsPile.Location.X, coinsPile.Location.Y);
						}
					}
				}
			}
		}

		protected virtual void AddTowerEncounter(WorldTile checkTile, bool bHeroIsWorldChampion, ref int iNumChamps, ref int iMaxChamps)
		{
			// The encounter is placed around the layout 'm' tile.
			List<dmCreature> encounters = dmUtilities.PlaceEncounterInArea(this.dunData.strEncounterTable, checkTile, 3, 3, this);

			int iChampChance = 5;
			if (bHeroIsWorldChampion)
			{
				iChampChance = 15;
			}
			// A 1d100 result below the chance succeeds, which is 4 of 100 rolls normally and 14
			// with the world-champion feature. iNumChamps is shared across every call in one
			// GenerateWorld, so the cap applies to the whole floor.
			if (dmUtilities.RollDice("1d100") < iChampChance && iNumChamps < iMaxChamps)
			{
				dmCreature promotedToChamp = encounters[dmUtilities.RandomInt() % encounters.Count];
				// The champion is picked at random from the encounter and promoted to at least the
				// hero's level.
				promotedToChamp.PromoteToChampion(this.theGame, true, Math.Max(promotedToChamp.iLevel, this.theGame.dungeonMans.iLevel), this);
				iNumChamps++;
				dmUtilities.Halloween_AddHeadsmans(promotedToChamp.Location, promotedToChamp.iLevel);
			}
		}

		/// <summary>
		/// Dungeonmans fall in battle.  They are placed in a dungeon level so the dungeon can remember them.
		/// Here we create a funerary pyre for each one and leave it for them.
		/// </summary>
		public override void BuildPyresForEachFallenDungeonmans()
		{
			List<RecordOfPlayerCharacter> heroesDeadHere = dmGazetteer.GetUncollectedDungeonmansWhoDiedHere(this.myGDE, this.floorNum);
			// Whether coins exist is checked once, before any pyre is placed.
			bool bCoinsPlaced = floorNum == 3 && AnyTileHoldsCoins();
			foreach (RecordOfPlayerCharacter record in heroesDeadHere)
			{
				dmDeadDungeonmansMemorial pyre = (dmDeadDungeonmansMemorial)theGame.SpawnActorFromArchetype("hero_memorial");
				LocValue loc = new LocValue(-1, -1);
				// This loops until a random tile qualifies. On floor 3 a tile only qualifies if it
				// holds coins when any treasury coins were placed; otherwise any floor tile qualifies.
				while (loc.IsValid() == false)
				{
					// A random tile index is drawn on each pass until a tile qualifies.
					WorldTile potentialTile = GetTile(dmUtilities.RandomInt() % worldTileData.Length);
					if (floorNum != 3 || !bCoinsPlaced)
					{
						if (potentialTile.iTerrain == TerrainType.TT_FLOOR || potentialTile.iTerrain == TerrainType.TT_FLOOR2)
						{
							loc = potentialTile.Location;
						}
					}
					else
					{
						foreach (Object theObj in potentialTile.ContainedObjects())
						{
							if (theObj as dmCoins != null)
							{
								loc = potentialTile.Location;
							}
						}
					}
				}
				AddObjectToTile(pyre, loc.X, loc.Y);
				// The pyre is placed on the tile first and then filled in from the fallen hero's
				// record.
				pyre.BuildFromHeroRecord(record);
			}
		}

		private bool AnyTileHoldsCoins()
		{
			foreach (WorldTile spec in worldTileData)
			{
				foreach (Object theObj in spec.ContainedObjects())
				{
					if (theObj as dmCoins != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		void AddTree(WorldTile checkTile)
		{
			dmActor myTree = SpawnActorProp(checkTile.iTileID, this.genData.treeActorType);
			if (myTree == null)
			{
				return;
			}
			else
			{
				// Taking 1d11 and 1d10 as dice rolls, the horizontal offset falls in -5..5 and the
				// vertical offset in -20..-11.
				myTree.iHorizontalOffsetFromLeftOfTile = -6 + dmUtilities.RollDice("1d11");
				myTree.iVerticalOffsetFromBottomOfSprite = -10 - dmUtilities.RollDice("1d10");
			}
		}

		public override bool IsFloorTile(WorldTile checkTile)
		{
			// Outside tiles and road tiles count as floor here, in addition to whatever the base
			// class accepts.
			if (checkTile.iTerrain == TerrainType.TT_UNINITIALIZED 
				|| checkTile.iTerrain == TerrainType.TT_NODRAW
				|| checkTile.iTerrain == TerrainType.TT_DUNGEON_BASE
				|| checkTile.iTerrain == TerrainType.TT_ROAD)
			{
				return true;
			}
			return base.IsFloorTile(checkTile);
		}

		public override bool ShouldDrawBackdrop() { return true; }

		public override LocValue GetStartLocation(dmGateway stairwell)
		{
			// The summit always uses its fixed start at (49,53).
			if (this.floorNum == 4)
			{
				return startLocation;
			}

			if (this.floorNum == 1)
			{
				// On floor 1, arriving through an up gateway means returning from floor 2, so the
				// hero lands on the first down stair. Any other gateway uses the road start.
				if (stairwell.direction != GatewayDirection.up)
				{
					return this.startLocation;
				}
				else
				{
					return this.stairsDown[0].Location;
				}
			}
			return base.GetStartLocation(stairwell);
		}

		public override void CreateCymeroRenderDataForTiles()
		{
			base.CreateCymeroRenderDataForTiles();
			ConvertOutsideOfTowerToProperSpace();
		}

		void ConvertOutsideOfTowerToProperSpace()
		{
			for (int jj = 0; jj < iMaxTiles; jj++)
			{
				WorldTile spec = worldTileData[jj];
				if (spec.iTerrain == TerrainType.TT_DUNGEON_BASE
					|| spec.iTerrain == TerrainType.TT_UNINITIALIZED
					|| spec.iTerrain == TerrainType.TT_NODRAW)
				{
					// On floor 1, outside tiles become grass plains. Each one takes a random
					// 64-pixel cell from the texture strip at X = 0, 64, 128 or 192. On other
					// floors outside tiles are clipped.
					if (this.floorNum == 1)
					{
						spec = ChangeTileToArchetype(jj, TerrainType.TT_PLAINS, true);
						this.DetermineCymeroFloorData(spec);
						spec.iSpecialSnowflakeTexture = this.theGame.theRenderer.GetIDFromTexturePath("textures/town_grass_64");
						spec.rectCymeroFloor.Y = 0;
						spec.rectCymeroFloor.X = 64 * (dmUtilities.RandomInt() % 4);
						spec.rectCymeroFloor.Width = 64;
						spec.rectCymeroFloor.Height = 64;
					}
					else
					{
						spec.bClipped = true;
					}
				}
				// Road tiles get the path archetype, are relabelled TT_ROAD again, and receive the
				// same grass texturing.
				if (spec.iTerrain == TerrainType.TT_ROAD)
				{
					ChangeTileToArchetype(ref spec, TerrainType.TT_PATH1, true);
					spec.iTerrain = TerrainType.TT_ROAD;
					this.DetermineCymeroFloorData(spec);
					spec.iSpecialSnowflakeTexture = this.theGame.theRenderer.GetIDFromTexturePath("textures/town_grass_64");
					spec.rectCymeroFloor.Y = 0;
					spec.rectCymeroFloor.X = 64 * (dmUtilities.RandomInt() % 4);
					spec.rectCymeroFloor.Width = 64;
					spec.rectCymeroFloor.Height = 64;
				}
			}
			// The render tiles are rebuilt so the changed terrain is shown.
			GenerateRenderTiles();
		}


		public override string GetAreaStringForTitleBar()
		{
			// For example, floor 2 gives the level name followed by " 2F".
			return levelName + " " + floorNum.ToString() + "F";
		}

		public override string GetNameOfPreviousFloor()
		{
			if (this.floorNum == 1)
			{
				return "The Overworld";
			}
			else
			{
				return this.levelName + " " + ((floorNum - 1).ToString()) + "F";
			}
		}

		public override string GetNameOfNextFloor() { return this.levelName + " " + ((floorNum + 1).ToString()) + "F"; }

		public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
		{
			// Only the first monster whose archetype name contains "warlord" is checked. If it
			// stands on a missing, clipped, hidden or wall tile, it is moved to (49,47).
			foreach (dmUpdateActor actor in theGame.allUpdateActors)
			{
				dmMonster mon = actor as dmMonster;
				if (mon != null && mon.ArchetypeName.Contains("warlord"))
				{
					WorldTile warlordTile = GetTile(mon.Location);
					if (warlordTile == null || warlordTile.bClipped || warlordTile.iTerrain == TerrainType.TT_NODRAW || warlordTile.IsWall() == true)
					{
						theGame.MoveActorToTile(mon, 49, 47);
					}
					break;
				}
			}

			base.CheckPotentialHeroPosition(iXLoc, iYLoc, theGame);

			bool bTransitionToOverworld = false;
			// Combined with the checks below, the exit zone is x <= 10, x >= 90, y < 2 or y > 80.
			// For example, a hero at (49,81) triggers it.
			if (iXLoc < 2 || this.iWorldSizeX - iXLoc < 2 || iYLoc < 2 || this.iWorldSizeY - iYLoc < 2)
			{
				bTransitionToOverworld = true;
			}

			if (iXLoc >= 90)
			{
				bTransitionToOverworld = true;
			}
			if (iXLoc <= 10)
			{
				bTransitionToOverworld = true;
			}

			if (iYLoc > 80)
			{
				bTransitionToOverworld = true;
			}

			if (bTransitionToOverworld)
			{
				// After the hero declines once, further steps inside the zone are allowed without
				// a prompt.
				if (bInExitAreaButDeclined)
				{
					return true;
				}
				bInExitAreaButDeclined = true;
				string[] exitOptions = new string[]
				{
					"To the Overworld!",
					"Don't leave yet."
				};

				dmDialogBox exitFromTowerDialog = new dmDialogBox(this.theGame.dungeonMans, "Are you ready to leave " + this.levelName + "?", exitOptions);
				theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
				exitFromTowerDialog.bUseSmallBox = true;
				theGame.SpawnDialog(exitFromTowerDialog);
				// If the hero confirms, the dialog result is handled through this gateway.
				theGame.currentActivatedGateway = this.gatewayOutOfArea;
				return false;
			}
			// Leaving the zone clears the flag, so the prompt shows again on the next entry.
			this.bInExitAreaButDeclined = false;
			return true;
		}

		public override bool IsTrivial(dmCreature dmans)
		{
			// No creature is trivial here, whatever its level.
			return false;
		}

		public override string GenerateEpitaphBasedOnDungeonDeath(dmHero victim, dmActor killer)
		{
			if (killer == null)
			{
				return ("And so ends the journey of ^3" + this.theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName + ", on floor " + floorNum + " of " + (theGame.theCurrentLevel.levelName) +
					". \n\n Slain by forces unknown!");

			}
			if (victim == killer)
			{
				return ("And so ends the journey of ^3" + this.theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName + ", on floor " + floorNum + " of " + (theGame.theCurrentLevel.levelName) +
					", face frozen in a death mask of shock and betrayal.");
			}

			// Non-boss monster killers get a generated name before their name is used in the text.
			if (killer as dmMonster != null)
			{
				dmMonster monsterKiller = (dmMonster)killer;
				if (!monsterKiller.bIsBossMonster)
				{
					monsterKiller.GenerateAndAssignName();
				}
			}
			string theStr = ""; 
			// A death on the summit uses the warlord-battle text, which reads killer.Name.
			if (floorNum == 4)
			{
				theStr = "Flashes of light and deafening explosions burst forth from the summit of " + levelName + " as a battle between titans ripped apart the sky! " +
					"In the end, " + killer.Name + " stood triumphant, a cruel warlord whose trophies now include the broken remains of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName + "^7.";
			}
			else
			{
				theStr = "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName + ", on floor " + floorNum + " of " + (theGame.theCurrentLevel.levelName) +
					". Weighed in the balance and found wanting, " + this.theGame.dungeonMans.Name + " was felled before [he] could challenge the mighty Warlord awaiting at the pinnacle.";
			}
			// Markup such as "[he]" is turned into words for the hero.
			theStr = dmUtilities.ConvertStringMarkupToWords(theStr, theGame.dungeonMans);
			return theStr;
		}
	}
}
