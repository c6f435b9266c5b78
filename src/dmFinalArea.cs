/*
 * Defines four dungeon level types that replace the usual generator with fixed or procedural
 * layouts: a uniform 100 by 100 map with one 5 by 5 floor patch that asks before letting the hero
 * onto leave-area tiles, a fully lit starfield arena for a final boss, a 50 by 50 floor stamped
 * from a randomly chosen baked arena, and a procedurally carved warren. Each type sets its world
 * size in InitializeFromData before handing over to the base. GenerateWorld then runs the shared
 * base setup, clears the map to one terrain type, carves floor, places stairs, creatures and
 * props, and builds render tiles last so they match the finished terrain. The space and warren
 * levels also repair state after a load through PostLoadMapCleanup, and the space level drives the
 * starfield from Update every frame.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace DungeonMans
{
    /// <summary>
    /// Level with one small open patch in an otherwise uniform 100 by 100 map; moving onto a tile
    /// that holds a dmPlayerLeaveAreaActor opens a confirmation instead of completing the move.
    /// </summary>
    public class dmDungeonLevel_StructuredEmpty : dmDungeonLevel
    {
        /// <summary>
        /// Sets the world size before InitializeWorld so the tiles are allocated at 100 by 100,
        /// starts with empty room and hall lists, turns wandering monsters off, and calls the base
        /// initialization last.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            // Set up
            iRoomCount = 1;

            iWorldSizeX = 100;
            iWorldSizeY = 100;

            // InitializeWorld is passed iWorldSizeX and iWorldSizeY, so the two assignments above
            // must stay before this call.
            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
            this.ListOfRooms = new List<dmDungeonRoom>();
            this.ListOfHalls = new List<dmDungeonHall>();

            WanderingMonsterRules = EWanderingMonsterRules.never_wandering_monsters_dont_change_this;

            base.InitializeFromData(theGame);
        }
        /// <summary>
        /// Runs the shared dungeon setup first, then overwrites the whole map with a single terrain
        /// type and carves the floor; render data is built last so it reflects the final tiles.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            // Forced to 1 after the base setup, so the passed _floorNum does not decide this
            // level's floor number.
            floorNum = 1;

            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27]);

            // Carves a 5 by 5 floor square covering x and y 20 through 24, since both upper bounds
            // are exclusive.
            for (int i = 20; i < 25; i++)
            {
                for (int j = 20; j < 25; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false);
                }
            }

            // (22, 22) is the centre of the carved square, two tiles from each of its edges.
            this.startLocation = new LocValue(22, 22);

            // Runs after all carving so the stairway count and the render tiles describe the
            // finished map.
            FinalizeDownStairwellCount();
            GenerateRenderTiles();
            CreateCymeroRenderDataForTiles();
        }
        /// <summary>
        /// Returns false to stop the hero moving onto a tile holding a leave-area actor, after
        /// opening a confirmation dialog and arming the overworld gateway; any other tile returns
        /// true.
        /// </summary>
        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            // The base check's return value is discarded; the answer from this override depends
            // only on the leave-area test below.
            base.CheckPotentialHeroPosition(iXLoc, iYLoc, theGame);

            // check to see if the hero is somehow stepping onto a player leave area thing.

            bool bIsOnLeaveArea = false;
            // Scans the objects on the target tile; one dmPlayerLeaveAreaActor is enough, so the
            // loop breaks on the first match.
            foreach (dmObject testObject in GetTile(iXLoc, iYLoc).ContainedObjects())
            {
                dmPlayerLeaveAreaActor leaveActor = testObject as dmPlayerLeaveAreaActor;
                if (leaveActor != null)
                {
                    bIsOnLeaveArea = true;
                    break;
                }
            }

            if (bIsOnLeaveArea)
            {
                // Option 0 leaves and option 1 stays; which question is being answered is marked
                // by dialogReason, set below.
                string[] options = new string[2];
                options[0] = "To the Overworld!";
                options[1] = "Don't leave yet.";

                dmDialogBox generalHeroLeaveAreaConfirm = new dmDialogBox(theGame.dungeonMans, "Are you ready to leave " + levelName + "?", options);

                // Tags the hero's pending dialog as a leave-area question, so its answer is read
                // in that context.
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
                generalHeroLeaveAreaConfirm.bUseSmallBox = true;

                theGame.SpawnDialog(generalHeroLeaveAreaConfirm, 0f);

                // The gateway is spawned only the first time a leave tile is reached and reused on
                // later visits; bDontDrawMe keeps it off screen.
                if (gatewayOutOfArea == null)
                {
                    gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
                    gatewayOutOfArea.bDontDrawMe = true;
                }

                // Assigned every time the dialog opens, so it refers to this level's gateway even
                // if another gateway was activated earlier.
                theGame.currentActivatedGateway = gatewayOutOfArea;

                return false;
            }

            // Reached only when the tile holds no leave actor; the declined flag is cleared before
            // the move is allowed.
            bInExitAreaButDeclined = false;
            return true;
        }
    }

    // Generically empty boss area for space boss.
    public class dmDungeonLevel_Space : dmDungeonLevel
    {
        public override bool enforceLOS()
        {
            // Space mode enforces unbroken omniscience.
            return false;
        }
        /// <summary>
        /// Same order as the structured empty level: world size fixed at 100 by 100 before
        /// InitializeWorld, empty room and hall lists, no wandering monsters, base initialization
        /// last.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            // Set up
            iRoomCount = 1;

            iWorldSizeX = 100;
            iWorldSizeY = 100;

            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
            this.ListOfRooms = new List<dmDungeonRoom>();
            this.ListOfHalls = new List<dmDungeonHall>();

            WanderingMonsterRules = EWanderingMonsterRules.never_wandering_monsters_dont_change_this;

            base.InitializeFromData(theGame);
        }
        /// <summary>
        /// Builds a fixed plus-shaped arena inside a fully clipped, fully lit map, spawns the final
        /// boss at its top, and starts a camera glide onto the hero's start tile.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            floorNum = 1;

            // Clears the map to a single terrain type before any tile is marked clipped or carved.
            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[38]);


            // Clips every tile first; only the carved floor below is unclipped, so the playable
            // shape is exactly the union of the four rectangles.
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].bClipped = true;
            }

            // The arena is four rectangles with exclusive upper bounds: a 3 by 1 strip at y 25 (x
            // 29 to 31) where the boss stands, a 7 by 12 block at x 27 to 33 and y 26 to 37, a 13
            // by 2 band at x 24 to 36 and y 28 to 29, and a 20 by 10 block at x 20 to 39 and y 30
            // to 39.
            for (int i = 29; i < 32; i++)
            {
                for (int j = 25; j < 26; j++)
                {
                    // ChangeTileToArchetype returns the changed tile, which lets the clip flag be
                    // cleared in the same statement.
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false).bClipped = false;
                }
            }

            for (int i = 27; i < 34; i++)
            {
                for (int j = 26; j < 38; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false).bClipped = false;
                }
            }
            for (int i = 24; i < 37; i++)
            {
                for (int j = 28; j < 30; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false).bClipped = false;
                }
            }
            for (int i = 20; i < 40; i++)
            {
                for (int j = 30; j < 40; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false).bClipped = false;
                }
            }
            // (30, 27) lies in the central block, two rows below the boss at (30, 25).
            startLocation = new LocValue(30, 27);

            // Cyriro!
            SpawnCreature(new LocValue(30, 25), "boss_final_cyriro", -1);

            // Every tile, clipped or not, is lit at full brightness and marked explored, which
            // pairs with enforceLOS returning false.
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1.0f;
                worldTileData[i].bExplored = true;
            }

            // Render tiles are built after the lighting pass so they use the final brightness; the
            // starfield is then organized for this map.
            GenerateRenderTiles();
            CreateCymeroRenderDataForTiles();
            theGame.theRenderer.OrganizeStarfield();

            // The camera follows a spawned anchor rather than the hero: the anchor is placed at
            // (30, 20) and glides from (30, 18) to the start tile (30, 27) with a duration
            // argument of 1.2f.
            dmMovingCameraAnchorActor anchor = (dmMovingCameraAnchorActor)theGame.SpawnActorFromArchetype("default_moving_camera_anchor");
            theGame.actorCameraFocus = anchor;
            anchor.Location = new LocValue(30, 20);
            anchor.BeginSmoothMove(new Vector2(30, 18), new Vector2(30, 27), 1.2f);
        }

        /// <summary>
        /// In infinite dungeon mode the title bar shows the current floor number held by
        /// dmFiniteDungeon; otherwise it shows the level name.
        /// </summary>
        public override string GetAreaStringForTitleBar()
        {
            if (dmFiniteDungeon.bInfiniteDungeonMode)
            {
                return "Finite Dungeon Floor " + dmFiniteDungeon.iDungeonFloor;
            }
            return levelName;
        }
        /// <summary>
        /// After a load, the space level rebuilds its clipping and lighting from scratch instead of
        /// relying on the saved tiles, then drops an escape scroll near the start and opens a
        /// dialog; no boss is spawned here.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            base.PostLoadMapCleanup(theGame);

            // Lights, explores, brightens and clips every tile, so the carving below can unclip
            // exactly the four rectangles that GenerateWorld carved.
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile wt = GetTile(i);
                wt.ChangeTileLighting(true);
                wt.bExplored = true;
                wt.fBrightness = 1.0f;
                wt.bClipped = true;
            }

            // These rectangles must match the ones in GenerateWorld; if the two sets differ, a
            // loaded arena has a different walkable shape from a freshly generated one.
            for (int i = 29; i < 32; i++)
            {
                for (int j = 25; j < 26; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false).bClipped = false;
                }
            }

            for (int i = 27; i < 34; i++)
            {
                for (int j = 26; j < 38; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false).bClipped = false;
                }
            }
            for (int i = 24; i < 37; i++)
            {
                for (int j = 28; j < 30; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false).bClipped = false;
                }
            }
            for (int i = 20; i < 40; i++)
            {
                for (int j = 30; j < 40; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false).bClipped = false;
                }
            }
            // Repeated after the carving so every tile touched by ChangeTileToArchetype is lit,
            // bright and explored again.
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1.0f;
                worldTileData[i].bExplored = true;
            }

            dmUtilities.theGame.theRenderer.OrganizeStarfield();

            // The scroll is tossed from (30, 30) toward (30, 33); both points lie inside the
            // carved 20 by 10 block.
            dmItem scroll = theGame.SpawnItemFromArchetype("scroll_carefully_escape_dungeon", -1);
            dmUtilities.TossLoot(new LocValue(30, 30), new LocValue(30, 33), scroll, false);

            // Built with the parameterless constructor and filled field by field; iNumResponses is
            // 1, so only dialogResponses[0] is set.
            dmDialogBox generalMash = new dmDialogBox();
            generalMash.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("boss_wizard"));
            generalMash.bUseInstigatorSpriteList = true;
            generalMash.strDialogText = "My mastery of space and time is too great for you, Lazymans! While you were busy doing whatever it is you do while not playing Dungeonmans, I have escaped! Escaped! Guess you'll have to find me again.";
            generalMash.strName = "Through the nether!";
            generalMash.iNumResponses = 1;
            generalMash.dialogResponses[0] = "There's no spire purple enough for you to hide in, you monster! I'm sure I'll find you... if I can get out of here.";
            theGame.SpawnDialog(generalMash, 0f);
        }

        /// <summary>
        /// Time left before the next starfield direction change, counted down by
        /// GameUpdateFrameDeltaTime; it starts at zero, so the first Update with a positive delta
        /// makes it negative and triggers a change.
        /// </summary>
        private float fTimeToSwitchStars;

        /// <summary>
        /// Runs every frame after the base update: keeps the renderer in space-grid mode and counts
        /// down to the next starfield change.
        /// </summary>
        public override void Update(GameTime gameTime, dmGame theGame)
        {
            base.Update(gameTime, theGame);

            // Set on every update rather than once, so the mode holds for as long as this level is
            // being updated.
            theGame.theRenderer.bSpaceGridMode = true;


            fTimeToSwitchStars -= (float)theGame.GameUpdateFrameDeltaTime;

            if (fTimeToSwitchStars < 0)
            {
                // Reset to between 20 and 30 for a RandomDouble from 0 to 1; for example 0.5 gives
                // 0.5 * 10 + 20 = 25.
                fTimeToSwitchStars = (float)dmUtilities.RandomDouble() * 10.0f + 20;

                theGame.theRenderer.ChangeStarfieldDirection(Vector3.Zero);
            }
        }
    }

    /// <summary>
    /// Finite-dungeon boss floor: a 50 by 50 map holding one of three baked arenas, a boss promoted
    /// to ultra champion and boss, guard monsters and healing-potion treasures; killing the boss
    /// opens a portal beside the hero.
    /// </summary>
    public class dmDungeonLevel_FiniteBossFloor : dmDungeonLevel
    {
        /// <summary>
        /// Same setup order as the other fixed levels, with a 50 by 50 world.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            // Set up
            iRoomCount = 1;

            iWorldSizeX = 50;
            iWorldSizeY = 50;

            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
            this.ListOfRooms = new List<dmDungeonRoom>();
            this.ListOfHalls = new List<dmDungeonHall>();

            WanderingMonsterRules = EWanderingMonsterRules.never_wandering_monsters_dont_change_this;

            base.InitializeFromData(theGame);
        }

        /// <summary>
        /// Runs the shared setup, fills the map with one terrain type, stamps the baked arena with
        /// its creatures and items, then finalizes the stairway count and render data.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            // Forced to 2 after the base setup and before BuildBossRoom, which passes this level
            // to GetEncounterForThisFloor.
            floorNum = 2;
            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27]);

            BuildBossRoom();

            FinalizeDownStairwellCount();

            GenerateRenderTiles();
            CreateCymeroRenderDataForTiles();
        }

        /// <summary>
        /// Calls the base first, then spawns a downward post-boss portal on a clear tile next to
        /// the hero, not next to the boss, and registers it on that tile.
        /// </summary>
        public override void OnBossKilled(dmMonster boss)
        {
            base.OnBossKilled(boss);

            // On boss killed, make a post boss portal in the room with the dungeonman.
            dmGateway postBossGate = (dmGateway)theGame.SpawnActorFromArchetype("post_boss_portal");
            postBossGate.direction = GatewayDirection.down;
            postBossGate.Location = FindClearSpaceAdjacentTo(theGame.dungeonMans.Location, false, true);
            // The portal's Location and the tile it is added to use the same coordinates, so its
            // position and the tile's contents agree.
            AddObjectToTile(postBossGate, postBossGate.Location.X, postBossGate.Location.Y);
        }

        // Let's make this pretty easy.
        private void BuildBossRoom()
        {
            // Stamps the baked arena with its top-left corner at (5, 5), so an arena up to 45
            // tiles wide and tall fits in the 50 by 50 map.
            LocValue bossRoomTopLeft = new LocValue(5, 5);
            // Rolls 1 to 3 and appends it after "0", so a roll of 2 selects the room named
            // "finite_dungeon_boss_arena_02".
            int iBossRoomChoice = dmUtilities.RollDice("1d3");
            dmBakedRoomInfo bakedRoom = theGame.GetSpecialBakedRoom("finite_dungeon_boss_arena_0" + iBossRoomChoice);

            // Create the baked room.
            int iCurrIndex = -1;
            // Fallbacks for an arena with no '1' or '2' marker: hero start at (20, 20) and boss at
            // (22, 20).
            WorldTile bossStartingTile = GetTile(20, 20);
            WorldTile bossTile = GetTile(22, 20);
            List<WorldTile> monsterLocations = new List<WorldTile>();
            List<WorldTile> itemLocations = new List<WorldTile>();
            // Rows outer and columns inner, so iCurrIndex walks areaData in row-major order; in a
            // 10-wide room, column 3 of row 2 is index 2 * 10 + 3 = 23.
            for (int j = bossRoomTopLeft.Y; j < bossRoomTopLeft.Y + bakedRoom.iRoomTall; j++)
            {
                for (int i = bossRoomTopLeft.X; i < bossRoomTopLeft.X + bakedRoom.iRoomWide; i++)
                {
                    // Incremented before the skip test so skipped tiles still consume their index
                    // and later characters stay aligned with their tiles.
                    iCurrIndex++;
                    if (bakedRoom.DontWorryAboutTileForRoomSpacing(iCurrIndex))
                    {
                        // Let the room getter take care of this.
                        continue;
                    }
                    WorldTile thisTile = GetTile(i, j);
                    // Markers: 'd' is floor plus a door of the dungeon's door type, '+' a guard
                    // spot, '1' the hero start, '2' the boss spot, '3' a treasure spot, 'w' wall,
                    // and any other character becomes plain floor. If '1' or '2' appears more than
                    // once, the last one in reading order wins.
                    switch (bakedRoom.areaData[iCurrIndex])
                    {
                        case '.':
                            //setup floor
                            ChangeTileToArchetype(ref thisTile, TerrainType.TT_FLOOR, false);
                            break;
                        case 'd':
                            ChangeTileToArchetype(ref thisTile, TerrainType.TT_FLOOR, false);
                            dmActor door = theGame.SpawnActorFromArchetype(dunData.doorType);
                            AddObjectToTile(door, thisTile);
                            break;
                        case '+':
                            ChangeTileToArchetype(ref thisTile, TerrainType.TT_FLOOR, false);
                            monsterLocations.Add(thisTile);
                            break;
                        case '1':
                            ChangeTileToArchetype(ref thisTile, TerrainType.TT_FLOOR, false);
                            bossStartingTile = thisTile;
                            break;
                        case '2':
                            ChangeTileToArchetype(ref thisTile, TerrainType.TT_FLOOR, false);
                            bossTile = thisTile;
                            break;
                        case '3':
                            ChangeTileToArchetype(ref thisTile, TerrainType.TT_FLOOR, false);
                            itemLocations.Add(thisTile);
                            break;
                        case 'w':
                            ChangeTileToArchetype(ref thisTile, TerrainType.TT_WALL, false);
                            break;
                        case ',':
                        case '-':
                        case '/':
                        case '0':
                        default:
                            // Setup floor.
                            ChangeTileToArchetype(ref thisTile, TerrainType.TT_FLOOR, false);
                            break;
                    }
                }
            }
            
            // The hero starts on the '1' tile, or on (20, 20) if the arena had none.
            startLocation = bossStartingTile.Location;
            // The boss comes from an encounter chosen for this floor; one element is picked by
            // RandomInt modulo the element count, so a value of 7 with 3 elements picks index 1.
            string bossEncounter = dmUtilities.GetEncounterForThisFloor(this, 0, false);

            dmEncounterData boseEnc = (dmEncounterData)theGame.GetNewGenerationDataArchetype(bossEncounter);

            dmEncounterElement chosenBossEnc = boseEnc.encounterElements[dmUtilities.RandomInt() % boseEnc.encounterElements.Count];

            // Spawned on the '2' tile, then promoted to ultra champion at the hero's level, then
            // to boss monster for this level, with boss treasure rank 1.
            dmMonster boss = SpawnCreature(bossTile.Location, chosenBossEnc.monster, -1) as dmMonster;
            boss.PromoteToUltraChampion(theGame, true, theGame.dungeonMans.iLevel, this);
            boss.PromoteToBossMonster(this, 0f);
            boss.iBossTreasureRank = 1;

            // Every '+' tile gets its own encounter lookup, so guards in one arena can come from
            // different encounters.
            foreach (WorldTile currMon in monsterLocations)
            {
                string encounterIndex = dmUtilities.GetEncounterForThisFloor(this, 0, false);

                dmEncounterData encDat = (dmEncounterData)theGame.GetNewGenerationDataArchetype(encounterIndex);

                dmEncounterElement chosenEnc = encDat.encounterElements[dmUtilities.RandomInt() % encDat.encounterElements.Count];

                dmMonster mon = SpawnCreature(currMon.Location, chosenEnc.monster, -1) as dmMonster;

                // A 1d10 of 9 or 10, two chances in ten, makes the guard a champion at the hero's
                // level; every guard is activated either way.
                if (dmUtilities.RollDice("1d10") >= 9)
                {
                    mon.PromoteToChampion(theGame, true, theGame.dungeonMans.iLevel, this);
                }
                mon.bActivated = true;
            }

            // Each '3' tile receives a standard treasure holding a glorious healing potion, given
            // the tile's location and added to that tile's contained objects.
            foreach (WorldTile currItem in itemLocations)
            {
                dmItem healPot = dmUtilities.GenerateGloriousHealingPotion();
                dmTreasure treasure = ((dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure"));
                treasure.AssignItem(healPot, currItem.Location);
                treasure.Location = currItem.Location;
                currItem.AddObjectToContainedList(treasure);
            }
        }
    }

    /// <summary>
    /// Procedural warren: circular hubs joined by wide tunnels, 5 by 5 clutter blocks, a boss arena
    /// on the last floor outside infinite mode, and stairways placed at hubs; wandering monsters
    /// are enabled.
    /// </summary>
    public class dmDungeonLevel_Warren : dmDungeonLevel
    {
        /// <summary>
        /// Centre of the first hub; it is also the hero's start, and GenerateWallClutter places
        /// encounters only more than 12 tiles from it.
        /// </summary>
        private LocValue stairsUpLocation;
        /// <summary>
        /// Tile IDs of hubs picked to receive a down stairway; filled by BuildBubblyHub and turned
        /// into stairways near the end of GenerateWorld.
        /// </summary>
        private List<int> locationsToBuildStairsDown;

        /// <summary>
        /// Width grows with the floor: 70 + floorNum * 15, so floor 2 gives 100 by 30 and iMaxTiles
        /// = 3,000; floorNum is read with whatever value it holds when this runs. Unlike the fixed
        /// levels, InitializeWorld is not called here; the sizes are set and the base takes over.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            iWorldSizeX = 70 + floorNum * 15;
            iWorldSizeY = 30;

            iMaxTiles = iWorldSizeX * iWorldSizeY;

            WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;

            // Great set up! Do the base.
            base.InitializeFromData(theGame);
        }
        /// <summary>
        /// Fills the map, walls the border, carves up to six hubs, scatters clutter blocks, adds
        /// the boss arena when due, tunnels between hubs, may promote one spawned creature, then
        /// builds down and up stairways, pyres, wall variants and render tiles.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            Stopwatch warrenGen = new Stopwatch();
            warrenGen.Start();

            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27]);
            long time = warrenGen.ElapsedMilliseconds;

            CreateBorderAroundMap(2, TerrainType.TT_WALL);


            // Recreated empty before any spawning; the champion promotion below picks from the
            // creatures gathered here during generation.
            this.listOfCreaturesDuringSpawning = new List<dmCreature>();

            List<int> listHubAreaLocations = new List<int>();
            locationsToBuildStairsDown = new List<int>();

            // Attempt to build bubbly hub areas!
            for (int i = 0; i < 6; i++)
            {
                // Only the first attempt (i == 0) is the start hub; an attempt that returns -1 is
                // left out, so the list can hold fewer than six hubs.
                int hubInt = BuildBubblyHub(i == 0);
                if (hubInt != -1)
                {
                    listHubAreaLocations.Add(hubInt);
                }
            }
            time = warrenGen.ElapsedMilliseconds;


            // Create random spikes (hard to get to spots, basically)
            for (int i = 4; i < iWorldSizeX - 5; i += 3 + dmUtilities.RandomInt() % 4)
            {
                // Columns and rows both advance 3 to 6 tiles per step (3 + RandomInt() % 4 for a
                // non-negative value), starting at 4 and stopping before size - 5.
                for (int j = 4; j < iWorldSizeY - 5; j += 3 + dmUtilities.RandomInt() % 4)
                {
                    // On failure j drops by 2 before the loop adds its 3 to 6 step, so the next
                    // attempt lands only 1 to 4 rows below the failed one.
                    if (!GenerateWallClutter(i, j))
                    {
                        // failed.
                        j -= 2;
                    }
                }
            }
            time = warrenGen.ElapsedMilliseconds;

            // The boss arena exists only outside infinite mode and only on the last floor; a
            // missing boss archetype is given a default first.
            if (!dmFiniteDungeon.bInfiniteDungeonMode)
            {
                if (myGDE.strArchetypeOfDungeonBoss == null)
                {
                    myGDE.strArchetypeOfDungeonBoss = "scrobold_berserker";
                }
                // On the final floor the arena becomes the only entry in ListOfRooms, and its
                // entrance tile is put at the front of the hub list so the tunnel pass links it to
                // the first hub.
                if (floorNum == myGDE.numFloors)
                {
                    // Add boss room!
                    strSpecialRoomClass = "dmRoom_WarrenBossArena";
                    dmRoom_WarrenBossArena bossArena = new dmRoom_WarrenBossArena();
                    bossArena.iRoomDepthFromEntrance = 0;
                    bossArena.iRoomID = 0;
                    bossArena.strClassNameForSaving = strSpecialRoomClass;
                    bossArena.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);
                    this.ListOfRooms = new List<dmDungeonRoom>();
                    this.ListOfRooms.Add(bossArena);
                    iRoomCount = 1;
                    listHubAreaLocations.Insert(0, GetTile(bossArena.entranceLoc).iTileID);
                }
            }

            // Connect each hub to the next with a wide tunnel.
            for (int i = 0; i < listHubAreaLocations.Count - 1; i++)
            {
                // Only consecutive hubs are linked, so n hubs get n - 1 tunnels in list order, and
                // fewer than two hubs get none.
                WorldTile fromTile = GetTile(listHubAreaLocations[i]);
                WorldTile toTile = GetTile(listHubAreaLocations[i + 1]);
                ConvertLineToTerrain(fromTile, toTile, TerrainType.TT_FLOOR, 1);
                // Eight more lines are drawn, each after moving both endpoints one step in
                // direction k from where they already were; the shifts add up, widening the tunnel
                // around the first line.
                for (int k = 0; k < 8; k++)
                {
                    fromTile = GetTileNeighbor(fromTile, k);
                    toTile = GetTileNeighbor(toTile, k);
                    ConvertLineToTerrain(fromTile, toTile, TerrainType.TT_FLOOR, 1);
                }
            }
            time = warrenGen.ElapsedMilliseconds;


            #region Build Encounter Level for Finite Dungeon
            dmHero hero = theGame.dungeonMans;
            // The hero may be null; the defensemans mechanism feature allows promotion even on
            // floor 1 and raises its chance.
            bool bDefenseMechanism = hero != null && (hero.enabledClassFeatures & (ulong)ClassFeatures.defensemans_mechanism) != 0;
            // Only a level whose monsters were recorded while spawning has one to promote.
            if ((floorNum != 1 || bDefenseMechanism) && listOfCreaturesDuringSpawning.Count > 0)
            {
                // Chance in percent, 40 normally and 100 with the mechanism; a 1d100 at or below
                // it succeeds, so a roll of 40 promotes and 41 does not.
                int scroTreasureChanceChance = 40;
                if (bDefenseMechanism)
                {
                    scroTreasureChanceChance = 100;
                }

                // One creature is picked at random; only a dmMonster is promoted, so picking any
                // other creature kind means no champion on this floor.
                dmCreature champConverted = listOfCreaturesDuringSpawning[dmUtilities.RandomInt() % listOfCreaturesDuringSpawning.Count];
                if (champConverted is dmMonster && dmUtilities.RollDice("1d100") <= scroTreasureChanceChance)
                {
                    // Promoted at the larger of the floor number and the creature's own level;
                    // floor 3 and level 1 gives 3.
                    champConverted.PromoteToChampion(theGame, true, Math.Max(floorNum, champConverted.iLevel), this);


                    AddDungeonSenseMessage("Though you may crush easily these chittering weaklings, do not underestimate their champions...", dmUtilities.RollDice("2d6+10"));
                }
            }
            #endregion

            // Each queued hub tile is turned to floor before its down stairway is built.
            foreach (int locToStairwellBuild in locationsToBuildStairsDown)
            {
                // Make sure it's a floor tile.
                ChangeTileToArchetype(locToStairwellBuild, TerrainType.TT_FLOOR, false);
                this.BuildDownStairway(GetTile(locToStairwellBuild).Location);
            }

            if (!dmFiniteDungeon.bInfiniteDungeonMode)
            {
                if (floorNum == 1)
                {
                    // On floor 1 the start tile is set to floor again with the last argument true;
                    // its up stairway was already built in BuildBubblyHub.
                    WorldTile stairsUpTile = GetTile(stairsUpLocation);
                    ChangeTileToArchetype(ref stairsUpTile, TerrainType.TT_FLOOR, true);
                }
                else
                {
                    // downStairwaysOnFloor[floorNum - 2] is the floor above's entry when floors
                    // count from 1; the loop starts at 1 because BuildBubblyHub already built one
                    // up stairway at the start hub, so 3 down stairways above give 2 more here.
                    for (int i = 1; i < myGDE.downStairwaysOnFloor[floorNum - 2]; i++)
                    {
                        // choose a hub location to place a stairway.
                        int iHubLoc = dmUtilities.RandomInt() % listHubAreaLocations.Count;
                        // Each extra stairway goes near a randomly chosen hub, and the same hub
                        // can be chosen more than once.
                        LocValue hubLocation = GetTile(listHubAreaLocations[iHubLoc]).Location;

                        // Fallback used if none of the 100 tries succeeds: the tile just right of
                        // the hub centre.
                        LocValue locStair = hubLocation;
                        locStair.X++;
                        for (int k = 0; k < 100; k++)
                        {
                            // Each axis gets an offset of 7 to 18 tiles with a random sign; rolls
                            // of 10 and 8 with signs minus and plus test (hub.X - 10, hub.Y + 8),
                            // and a null tile is skipped.
                            int iRandX = dmUtilities.RollDice("1d12 + 6");
                            int iRandY = dmUtilities.RollDice("1d12 + 6");
                            iRandX *= (dmUtilities.RandomInt() % 2 == 0) ? -1 : 1;
                            iRandY *= (dmUtilities.RandomInt() % 2 == 0) ? -1 : 1;

                            WorldTile wt = GetTile(new LocValue(hubLocation.X + iRandX, hubLocation.Y + iRandY));
                            if (wt != null)
                            {
                                // The first non-wall tile found is taken and the search stops.
                                if (!wt.IsWall())
                                {
                                    locStair = wt.Location;
                                    break;
                                }
                            }
                        }
                        // The chosen tile is made floor before the stairway is built, which
                        // matters when the fallback tile is still wall.
                        ChangeTileToArchetype(locStair.X, locStair.Y, TerrainType.TT_FLOOR, false);
                        BuildUpStairway(locStair);
                        // same kind of setup as overworld portal stairways
                    }
                }
                time = warrenGen.ElapsedMilliseconds;
            }

            // Pyres, the stairway count, wall and floor variants and render tiles come after every
            // carve and stairway, so they work on the final terrain.
            BuildPyresForEachFallenDungeonmans();

            FinalizeDownStairwellCount();

            ApplyWallAndFloorVariants();

            GenerateRenderTiles();

            time = warrenGen.ElapsedMilliseconds;
        }

        #region BubblyHubStuff
        /// <summary>
        /// Returns top tile, or -1 if failed.
        /// </summary>
        /// <returns></returns>
        private int BuildBubblyHub(bool bStartHere)
        {
            Stopwatch hub = new Stopwatch();
            hub.Start();
            // Returns the tile ID of the chosen centre, or -1 when the central area produced no
            // ring tiles.
            List<int> lastRings = new List<int>();
            // Pick random tile that is at least 8 spaces away from any side.
            int iXLoc = dmUtilities.RandomInt() % (WorldSizeX - 16) + 8;
            // With a non-negative random value the centre lies from 8 to size - 9 on each axis: y
            // from 8 to 21 on the 30-tall map, x from 8 to 91 on a 100-wide map.
            int iYLoc = dmUtilities.RandomInt() % (WorldSizeY - 16) + 8;

            Stopwatch subHub = new Stopwatch();
            subHub.Start();
            // Radius argument 6 around the centre; lastRings is the list the branches seed from,
            // and an empty list means the hub failed.
            GenerateCircularArea(GetTile(iXLoc, iYLoc), 6, lastRings, 0.002f);
            subHub.Stop();

            if (lastRings.Count == 0)
            {
                // dang, failed. this happens.
                hub.Stop();
                return -1;
            }

            int hubTile = GetTile(iXLoc, iYLoc).iTileID;

            // The start hub sets the hero start and, outside infinite mode, an up stairway; other
            // hubs can be queued for a down stairway only when a floor below exists.
            if (bStartHere)
            {
                stairsUpLocation = new LocValue(iXLoc, iYLoc);
                this.startLocation = stairsUpLocation;
                if (!dmFiniteDungeon.bInfiniteDungeonMode)
                {
                    BuildUpStairway(stairsUpLocation);
                }
            }
            else if (dmFiniteDungeon.bInfiniteDungeonMode || floorNum < myGDE.numFloors)
            {
                // make sure we don't make too many.

                if (dmUtilities.RollDice("1d100") < 40 || stairsDown == null || stairsDown.Count == 0)
                {
                    // Queued when a 1d100 roll is under 40, or when there is no down stairway yet.
                    locationsToBuildStairsDown.Add(GetTile(iXLoc, iYLoc).iTileID);
                }
            }
            long hubSubTimeTotal = 0;

            // Now, generate numerous tapering branches off the central circular area.
            for (int i = 0; i < 8; i++)
            {
                // Eight branches of up to 20 steps; a step seeds from lastRings on the first step
                // or while the branch's own rings list is empty, and from rings otherwise.
                List<int> rings = new List<int>();
                for (int j = 0; j < 20; j++)
                {
                    // Try up to 1,000 times to find the right spot.
                    bool bTryingTo = false;
                    int chosenWorldLoc = 0;
                    int iCurrTries = 0;
                    // A candidate is accepted only when one of its eight neighbours is wall, so
                    // new bubbles grow at the edge of open space; after 1,000 rejections the step
                    // gives up. A null neighbour ends the scan for that candidate.
                    while (!bTryingTo && iCurrTries < 1000)
                    {
                        // Slightly lopsided, towards the first branches.
                        if (j == 0 || rings == null || rings.Count == 0)
                        {
                            chosenWorldLoc = lastRings[dmUtilities.RandomInt() % lastRings.Count];
                        }
                        else
                        {
                            chosenWorldLoc = rings[dmUtilities.RandomInt() % rings.Count];
                        }

                        WorldTile testTile = GetTile(chosenWorldLoc);
                        // we must test the tile to see if it has a wall in the path to ensure that we don't overbuild bubbles
                        for (int k = 0; k < 8 && j != 0; k++)
                        {
                            WorldTile testNeigbor = GetTileNeighbor(testTile, k);
                            if (testNeigbor == null)
                            {
                                break;
                            }
                            if (testNeigbor.iTerrain == TerrainType.TT_WALL)
                            {
                                // it's good.
                                bTryingTo = true;
                                break;
                            }
                        }

                        // don't actually need to test large enough squares, since the circular area tester automatically does it.

                        if (bTryingTo == true)
                        {
                            subHub.Reset();
                            subHub.Start();
                            // Radius from 1d4 and argument 0.08f, against 0.002f for the central
                            // area; rings is passed in the way lastRings was for the hub.
                            GenerateCircularArea(GetTile(chosenWorldLoc), dmUtilities.RollDice("1d4"), rings, 0.08f);
                            subHub.Stop();
                            hubSubTimeTotal += subHub.ElapsedMilliseconds;
                            
                        }
                        else
                        {
                            iCurrTries++;
                        }
                    }
                }
            }

            hub.Stop();
            return hubTile;
        }
        #endregion
        #region WarrenClutter
        /// <summary>
        /// Overload that searches for the block position at random instead of taking one.
        /// </summary>
        protected bool GenerateWallClutter()
        {
            return GenerateWallClutter(-1, -1);
        }

        /// <summary>
        /// Tries to claim a 5 by 5 block of empty, non-wall tiles and fills it with one of five
        /// clutter patterns; an xLoc of -1 searches up to 1,000 random positions, otherwise only
        /// the block with top-left (xLoc, yLoc) is tested. Returns false when no block qualified.
        /// </summary>
        protected bool GenerateWallClutter(int xLoc, int yLoc)
        {
            int iCurrTries = 0;
            bool possibleToGenerate = false;
            // Filled column by column: index = (x - xStart) * 5 + (y - yStart). Index 12 is the
            // centre, 0, 4, 20 and 24 are the corners, k * 5 to k * 5 + 4 is column k from top to
            // bottom, and c to c + 20 is row c from left to right.
            WorldTile[] twentieth = new WorldTile[25];

            if (xLoc == -1)
            {
                while (iCurrTries < 1000 && !possibleToGenerate)
                {
                    possibleToGenerate = true;
                    // Random top-left from 0 to size - 9, which keeps the 5 by 5 block inside the
                    // map.
                    int xStart = dmUtilities.RandomInt() % (iWorldSizeX - 8);
                    int yStart = dmUtilities.RandomInt() % (iWorldSizeY - 8);
                    int twentieths = 0;
                    for (int i = xStart; possibleToGenerate && i < xStart + 5; i++)
                    {
                        for (int j = yStart; possibleToGenerate && j < yStart + 5; j++)
                        {
                            // Tiles are stored row by row, so (x, y) sits at x + y * iWorldSizeX;
                            // on a 100-wide map (4, 2) is index 204.
                            int iActualIndex = i + j * iWorldSizeX;
                            if (worldTileData[iActualIndex].IsWall() || !worldTileData[iActualIndex].IsEmpty())
                            {
                                possibleToGenerate = false;
                            }
                            else
                            {
                                twentieth[twentieths] = worldTileData[iActualIndex];
                            }
                            twentieths++;
                        }
                    }

                    // Each failed position counts as a try; the search ends on the first block
                    // that qualifies, leaving twentieth holding all 25 of its tiles.
                    if (!possibleToGenerate)
                    {
                        iCurrTries++;
                    }
                }
            }
            else
            {
                possibleToGenerate = true;
                int xStart = xLoc;
                int yStart = yLoc;
                int twentieths = 0;
                for (int i = xStart; possibleToGenerate && i < xStart + 5; i++)
                {
                    for (int j = yStart; possibleToGenerate && j < yStart + 5; j++)
                    {
                        int iActualIndex = i + j * iWorldSizeX;
                        if (worldTileData[iActualIndex].IsWall() || !worldTileData[iActualIndex].IsEmpty())
                        {
                            possibleToGenerate = false;
                        }
                        else
                        {
                            twentieth[twentieths] = worldTileData[iActualIndex];
                        }
                        twentieths++;
                    }
                }
            }


            bool bAddItemToThisArea = false;
            if (possibleToGenerate)
            {
                // 1d5 picks the pattern: 1 wall lines, 2 props, 3 corner walls, 4 a walled centre
                // with two openings and an item, 5 camp props.
                int iWhichToGenerate = dmUtilities.RollDice("1d5");
                // generate clutter!
                switch (iWhichToGenerate)
                {
                    case 1:
                        // open corridors.
                        int iRandCorridor1 = dmUtilities.RollDice("1d5-1");
                        // Two values from 0 to 4: the first picks a column drawn as a vertical
                        // wall, the second a row drawn as a horizontal wall; 2 and 1 wall column 2
                        // (indices 10 to 14) and row 1 (indices 1 to 21).
                        int iRandCorridor2 = dmUtilities.RollDice("1d5-1");
                        ConvertLineToTerrain(twentieth[iRandCorridor1 * 5], twentieth[iRandCorridor1 * 5 + 4], TerrainType.TT_WALL, 1);
                        ConvertLineToTerrain(twentieth[iRandCorridor2], twentieth[iRandCorridor2 + 4 * 5], TerrainType.TT_WALL, 1);
                        break;
                    case 2:
                        // clutter! spawn props.
                        for (int i = 0; i < 25; i++)
                        {
                            WorldTile wt = GetTile(twentieth[i].iTileID);
                            if (wt != null && wt.IsEmpty() && !wt.IsWall())
                            {
                                // A roll of 0 to 29 places a stalagmite, 30 to 39 an urn, and 40
                                // to 99 nothing.
                                int iPropRoll = dmUtilities.RandomInt() % 100;
                                if (iPropRoll < 30)
                                {
                                    SpawnActorProp(twentieth[i].iTileID, "warren_stalagmite");
                                }
                                else if (iPropRoll < 40)
                                {
                                    dmContainer spawnedUrn = (dmContainer)SpawnActorProp(twentieth[i].iTileID, "breakable_brown_urn");
                                    // Urn content chance of 40, raised to 65 with the fiscal
                                    // organization feature; a 1d100 below it gives the urn one
                                    // item from the named table, spawned on its location.
                                    int iChanceForAdditionalBarrel = 40;
                                    if (theGame.dungeonMans != null && (theGame.dungeonMans.enabledClassFeatures & (ulong)ClassFeatures.master_of_fiscal_organization) != 0)
                                    {
                                        iChanceForAdditionalBarrel += 25;
                                    }
                                    if (dmUtilities.RollDice("1d100") < iChanceForAdditionalBarrel)
                                    {
                                        spawnedUrn.treasureTable = "scrobold_warren_master_barrel_table";
                                        spawnedUrn.numItems = 1;
                                        spawnedUrn.bSpawnContentsOnLocation = true;
                                    }
                                }
                            }
                        }
                        break;
                    // Pattern 3 walls the four corners, indices 0, 4, 20 and 24.
                    case 3:
                        // head spur
                        ChangeTileToArchetype(ref twentieth[0], TerrainType.TT_WALL, false);
                        ChangeTileToArchetype(ref twentieth[4], TerrainType.TT_WALL, false);
                        ChangeTileToArchetype(ref twentieth[20], TerrainType.TT_WALL, false);
                        ChangeTileToArchetype(ref twentieth[24], TerrainType.TT_WALL, false);
                        break;
                    case 4:
                        // choose 2 distinct directions, and make everything else wall
                        int iFirstDirection = dmUtilities.RollDice("1d4-1x2+1");
                        int iSecondDirection = iFirstDirection;
                        while (iSecondDirection == iFirstDirection && iSecondDirection != (iFirstDirection + 1) % 8
                            && iSecondDirection != (iFirstDirection - 1) % 8)
                        {
                            iSecondDirection = dmUtilities.RollDice("1d8-1");
                        }
                        // The centre's eight neighbours become wall except the two chosen
                        // directions, and the centre is later given an item.
                        for (int i = 0; i < 8; i++)
                        {
                            if (i == iFirstDirection || i == iSecondDirection)
                            {
                                continue;
                            }
                            else
                            {
                                WorldTile putWallHere = GetTileNeighbor(twentieth[12], i);
                                ChangeTileToArchetype(ref putWallHere, TerrainType.TT_WALL, false);
                            }
                        }
                        bAddItemToThisArea = true;
                        break;
                    // Props go at indices 1 and 3 (left column, rows 1 and 3), 7 (column 1, row
                    // 2), and 20 and 24 (the right-hand corners).
                    case 5:
                        // Falls, pray, cook food, etc.
                        SpawnActorProp(twentieth[1].iTileID, RandomScroboldWarrenCrap());
                        SpawnActorProp(twentieth[3].iTileID, RandomScroboldWarrenCrap());
                        // A RandomDouble below 0.6 places a lit campfire; otherwise a bubbling
                        // cauldron.
                        if (dmUtilities.RandomDouble() < 0.6)
                        {
                            SpawnActorProp(twentieth[7].iTileID, "lit_campfire");
                        }
                        else
                        {
                            SpawnActorProp(twentieth[7].iTileID, "bubbling_cauldron");
                        }
                        SpawnActorProp(twentieth[20].iTileID, RandomScroboldWarrenCrap());
                        SpawnActorProp(twentieth[24].iTileID, RandomScroboldWarrenCrap());
                        break;
                }
                
                // random encounter?
                if (bAddItemToThisArea)
                {
                    // make it floor!
                    ChangeTileToArchetype(ref twentieth[12], TerrainType.TT_FLOOR, false);
                    // Only pattern 4 sets the flag; the centre is forced to floor, then an item
                    // from the area's master treasure table at the actual threat is generated
                    // there.
                    dmUtilities.GenerateItemFromMasterTable(dunData.masterAreaTreasureTable, iActualThreat, twentieth[12], null, twentieth[12], this, null);
                }
                // An encounter needs a 1d100 below 60 and the block's top-left corner more than 12
                // flat tiles from the up stairway location.
                if (dmUtilities.RollDice("1d100") < 60 && twentieth[0].Location.FlatTileDistanceFrom(stairsUpLocation) > 12)
                {
                    dmUtilities.PlaceEncounterInArea(this.dunData.strEncounterTable, twentieth[0], 6, 6, this);
                }
                // Separately, a 1d100 below 25 makes the top-left corner floor and places an item
                // there, even if pattern 3 had just walled it.
                if (dmUtilities.RollDice("1d100") < 25)
                {
                    ChangeTileToArchetype(ref twentieth[0], TerrainType.TT_FLOOR, false);
                    dmUtilities.GenerateItemFromMasterTable(dunData.masterAreaTreasureTable, iActualThreat, twentieth[0], null, twentieth[0], this, null);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Picks one of four prop archetypes with equal odds for a non-negative RandomInt; the
        /// default case is reached only when the remainder is negative.
        /// </summary>
        private string RandomScroboldWarrenCrap()
        {
            switch (dmUtilities.RandomInt() % 4)
            {
                case 0:
                    return "scrobold_totem_01";
                case 1:
                    return "scrobold_totem_02";
                case 2:
                    return "leather_rack";
                case 3:
                    return "spear_pile";
                default:
                    return "scrobold_totem_01";
            }
        }
        #endregion

        /// <summary>
        /// Lights the tile before the base exploration handling runs, so the base sees it already
        /// lit.
        /// </summary>
        public override void OnTileExplored(WorldTile explored)
        {
            explored.ChangeTileLighting(true);
            base.OnTileExplored(explored);
        }

        /// <summary>
        /// Always false for this level, whatever creature is passed.
        /// </summary>
        public override bool IsTrivial(dmCreature dmans)
        {
            return false;
        }

        /// <summary>
        /// Re-applied after loading, so a loaded warren again allows wandering monsters.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            base.PostLoadMapCleanup(theGame);
            WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;
        }
    }

}
