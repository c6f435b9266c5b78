/*
 * Builds a 90 by 90 swamp dungeon floor. GenerateWorld fills the map with one base terrain and
 * then lays out the floor in one of two ways. Even floors get a chain of circles that steps away
 * from the upper left corner. Odd floors get overlapping circles around (30,30), and swamp is then
 * spilled southward. Both layouts place the stairs, then treasure and snakes are scattered over
 * the result, and the final passes finish the map. The routines share map state by marking tiles
 * with TT_SWAMP or pathTerrain, and later steps test those marks. IsFloorTile, snake placement and
 * PostLoadMapCleanup all read TT_SWAMP.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmDungeonLevel_Swamp : dmDungeonLevel
    {
        // Local resources:
        protected List<WorldTile> SeedTiles;
        protected List<WorldTile> TreasureTiles;
        protected int MAX_FLOOR_SECTIONS;
        protected int MAX_FAILED_EXPANSIONS;
        /// <summary>
        /// Y row set by SpillSwampsSouth: the southernmost non-wall row, moved up by 5.
        /// RecursiveSwampDrain stops once it reaches this row or any row south of it.
        /// </summary>
        private int iSouthernSwampEdgeY;

        // Set data for room count and world size.
        public override void InitializeFromData(dmGame theGame)
        {
            // The size has to be set before InitializeWorld runs, because that call is given these
            // dimensions.
            iRoomCount = 1;
            iWorldSizeX = 90;
            iWorldSizeY = 90;

            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);

            ListOfRooms = new List<dmDungeonRoom>();
            ListOfHalls = new List<dmDungeonHall>();

            SeedTiles = new List<WorldTile>();
            TreasureTiles = new List<WorldTile>();
            // A deeper floor gets more dice. For example, on floor 2 the roll is 5d4, so the total
            // falls between 17 and 32.
            MAX_FLOOR_SECTIONS = 12 + dmUtilities.RollDice((1 + floorNum * 2) + "d4");
            MAX_FAILED_EXPANSIONS = 10000;

            WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;
            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, String strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27]);

            // Even floors use the linear chain layout and odd floors use the open circle layout.
            // Odd floors also get 6 extra treasure piles below.
            bool bFloorHasLinearSwampArea = floorNum % 2 == 0;
            
            if (bFloorHasLinearSwampArea)
            {
                GenerateLinearSwampArea();
            }
            else
            {
                GenerateOpenSwampArea();
            }

            // Spawn treasure piles.
            int iPropsSpawned = 0;
            int iTries = 0;
            // The count is 10 to 24 on a linear floor and 16 to 30 on an open floor. Both loops
            // give up after 1000 random picks, so fewer piles can appear on a crowded map.
            int iTreasuresToSpawn = 8 + dmUtilities.RollDice("2d8") + (bFloorHasLinearSwampArea ? 0 : 6);
            while (iPropsSpawned < iTreasuresToSpawn && iTries < 1000)
            {
                iTries++;
                LocValue spawnWhere = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
                WorldTile dropTile = GetTile(spawnWhere);
                // A pile is placed only on an empty tile that is not a wall. Tiles off the map
                // come back null and are skipped.
                if (dropTile != null && !dropTile.IsWall() && dropTile.IsEmpty())
                {
                    iPropsSpawned++;
                    dmContainer cont = (dmContainer)SpawnActorProp(spawnWhere, "swamp_pile");
                    // The treasure rank depends on where the pile sits. Its item count is 1d3-1,
                    // so a pile can hold 0 to 2 items.
                    cont.iTreasureRank = DetermineThreatFromLocation(cont.Location);
                    cont.numItems = dmUtilities.RollDice("1d3-1");
                    cont.treasureTable = "generic_master_treasure_table";
                }
            }

            // Spawn miniboss snakes.
            // The bDungeonHasBeenModdedByAdventureMap check keeps snakes from spawning
            // throughout swamps spawned with an adventure map.
            if (myGDE?.bDungeonHasBeenModdedByAdventureMap != true)
            {
                iPropsSpawned = 0;
                iTries = 0;
                int snakesToSpawn = 20;
                while (iPropsSpawned < snakesToSpawn && iTries < 1000)
                {
                    iTries++;
                    LocValue spawnLocation = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
                    WorldTile spawnTile = GetTile(spawnLocation);
                    // Snakes are placed only on empty tiles marked TT_SWAMP, so the fill and drain
                    // routines decide where snakes can appear.
                    if (spawnTile != null && spawnTile.iTerrain == TerrainType.TT_SWAMP && spawnTile.IsEmpty())
                    {
                        iPropsSpawned++;
                        // The two kinds alternate by placement count. The odd counts give spitting
                        // snakes and the even counts give slimesnakes, so a full run of 20 places
                        // 10 of each.
                        if (iPropsSpawned % 2 == 0)
                        {
                            SpawnCreature(spawnLocation, "oozing_slimesnake", -1);
                        }
                        else
                        {
                            SpawnCreature(spawnLocation, "spitting_swamp_snake", -1);
                        }
                    }
                }
            }

            // These finishing calls run after all layout and spawning. ApplyWallAndFloorVariants
            // turns leftover TT_NONE tiles into swamp, so it has to run before GenerateRenderTiles
            // builds tiles from the terrain.
            FinalizeDownStairwellCount();

            ApplyWallAndFloorVariants();
            BuildPyresForEachFallenDungeonmans();
            GenerateRenderTiles();
            CreateCymeroRenderDataForTiles();
        }

        private void GenerateOpenSwampArea()
        {
            List<int> endPoints_Start = new List<int>();
            List<int> tempEndPoints = new List<int>();
            // Four non-swampy filled circles of radius 10 are placed at the corners of a square.
            // Their circle end points are gathered in endPoints_Start, and the small swamp patches
            // below grow from them. The tempEndPoints list is cleared after each circle so no
            // point is added twice.
            GenerateFilledCircularArea(GetTile(20, 20), 10, tempEndPoints, false);    dmUtilities.AddAllItemsFrom<int>(endPoints_Start, tempEndPoints);    tempEndPoints.Clear();
            GenerateFilledCircularArea(GetTile(40, 20), 10, tempEndPoints, false);    dmUtilities.AddAllItemsFrom<int>(endPoints_Start, tempEndPoints);    tempEndPoints.Clear();
            GenerateFilledCircularArea(GetTile(20, 40), 10, tempEndPoints, false);    dmUtilities.AddAllItemsFrom<int>(endPoints_Start, tempEndPoints);    tempEndPoints.Clear();
            GenerateFilledCircularArea(GetTile(40, 40), 10, tempEndPoints, false);    dmUtilities.AddAllItemsFrom<int>(endPoints_Start, tempEndPoints);    tempEndPoints.Clear();
            // The large central circle is swampy. Its end points are never copied into
            // endPoints_Start, so no patch starts from it.
            GenerateFilledCircularArea(GetTile(30, 30), 15, tempEndPoints, true);

            int iTries = 0;
            int iSwampAreasToSpawn = 15;
            int iSwampAreasSpawned = 0;
            while (iTries < 1000 && iSwampAreasSpawned < iSwampAreasToSpawn)
            {
                iTries++;
                // The pick is a random end point of the four corner circles. A null tile still
                // uses up a try but does not count as a patch.
                int endPointIndex = dmUtilities.RandomInt() % endPoints_Start.Count;
                WorldTile randomEndPoint = GetTile(endPoints_Start[endPointIndex]);
                if (randomEndPoint != null)
                {
                    // A roll below 5 on 1d10 gives a 40% chance of a hollow circle and a 60%
                    // chance of a filled swampy one. Either way the radius is 1d3+2, which is 3 to
                    // 5.
                    if (dmUtilities.RollDice("1d10") < 5)
                    {
                        GenerateCircularArea(randomEndPoint, dmUtilities.RollDice("1d3+2"), tempEndPoints, 0.002f);
                    }
                    else
                    {
                        GenerateFilledCircularArea(randomEndPoint, dmUtilities.RollDice("1d3+2"), tempEndPoints, true);
                    }
                    iSwampAreasSpawned++;
                    tempEndPoints.Clear();
                }
            }

            // SpillSwampsSouth runs after every circle is placed, because it scans the finished
            // map for its southern edge.
            SpillSwampsSouth();

            dmGateway downStairway = null;
            // The iTries counter is not reset before this loop. The stair search only gets
            // whatever is left of the 1000 tries after the patch loop. If none are left, the fixed
            // spot below is used.
            while (downStairway == null && iTries < 1000)
            {
                iTries++;
                LocValue spawnWhere = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
                WorldTile desiredTile = GetTile(spawnWhere);
                if (desiredTile != null && !desiredTile.IsWall() && desiredTile.IsEmpty())
                {
                    // Make the spot a floor so the down stairway can be placed there.
                    ChangeTileToArchetype(ref desiredTile, TerrainType.TT_FLOOR, false);

                    downStairway = BuildDownStairway(desiredTile.Location);
                }
            }

            if (downStairway == null)
            {
                // last ditch
                downStairway = BuildDownStairway(new LocValue(34, 35));
            }

            // By default the stairway on floor 4 leads to the boss lair. On an adventure map the
            // last floor, numFloors, leads there instead.
            bool bDownStairwayLeadsToSwampBossLair = floorNum == 4;
            if (myGDE != null && myGDE.bDungeonHasBeenModdedByAdventureMap)
            {
                bDownStairwayLeadsToSwampBossLair = floorNum == myGDE.numFloors;
            }

            if (bDownStairwayLeadsToSwampBossLair)
            {
                downStairway.areaGenerationData = "swamp_boss_dungeon_data";
                downStairway.worldArchetypeToLoad = "dmDungeonLevel_SwampBossLair";
            }

            // We're going to get our up pyre location while we're at it.
            iTries = 0;
            LocValue upPyre = new LocValue();
            upPyre.Invalidate();
            while (!upPyre.IsValid() && iTries < 1000)
            {
                iTries++;
                LocValue spawnWhere = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
                WorldTile desiredTile = GetTile(spawnWhere);
                // Condition for having one: The tile is not nothing, is not a wall, is not a blocked location, and is at least 7 tiles away from the down pyre.
                if (desiredTile != null && !desiredTile.IsWall() && desiredTile.IsEmpty() && desiredTile.Location.FlatTileDistanceFrom(downStairway.Location) >= 7)
                {
                    ChangeTileToArchetype(ref desiredTile, TerrainType.TT_FLOOR, false);
                    upPyre = desiredTile.Location;
                }
            }

            if (!upPyre.IsValid())
            {
                upPyre = new LocValue(36, 35);
            }

            startLocation = upPyre;
            // In infinite mode startLocation is still set, but no up stairway is built.
            if (!dmFiniteDungeon.bInfiniteDungeonMode)
            {
                BuildUpStairway(startLocation);
            }

            //// Spawn monsters! ////
            for (CompassDirection iDirection = CompassDirection.CD_N; iDirection <= CompassDirection.CD_NW; iDirection++)
            {
                Vector2 vMonsterSpriteStart = dmUtilities.GetVectorFromCompassDirection(iDirection);
                for (int i = 0; i < 2; i++)
                {
                    Vector2 vMonsterSpriteOffsetVector = vMonsterSpriteStart * (float)dmUtilities.RollDice("2d5+7");
                    dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(30 + (int)vMonsterSpriteOffsetVector.X, 30 + (int)vMonsterSpriteOffsetVector.Y), 6, 6, this);
                }
            }
        }

        /// <summary>
        /// Steps a chain of circles from (10,10) until the next step would come within 10 tiles of
        /// the east or south edge. The up stair goes near the first circle and the down stair near
        /// the last one.
        /// </summary>
        private void GenerateLinearSwampArea()
        {
            // Generate the cavern-filled blob in the middle.
            List<int> endPoints_Main = new List<int>();
            // Column of them like if you're climbing down.
            Vector2 vSwampAreaLocus = new Vector2(10, 10);
            Vector2 vUpPyreOffset = vSwampAreaLocus;
            Vector2 vDownPyreOffset = vSwampAreaLocus;
            // This flag flips on every pass. Circles at odd steps (1, 3, 5 ...) are small,
            // non-swampy and have no monsters. The even steps use the random variety below.
            bool bLooksLikeMoatToStart = false;
            int iSwampcaveLoop = 0;
            while (vDownPyreOffset.X < iWorldSizeX - 10 && vDownPyreOffset.Y < iWorldSizeY - 10)
            {
                int iNumMonstersToSpawn = 0;

                vSwampAreaLocus = vDownPyreOffset;
                int iNewCircleRadius = 0;
                int iSpawnVarietyChance = dmUtilities.RollDice("1d10");
                if (bLooksLikeMoatToStart)
                {
                    // A moat circle has radius 2+1d4, which is 3 to 6.
                    iNewCircleRadius = 2 + dmUtilities.RollDice("1d4");
                    GenerateFilledCircularArea(GetTile((LocValue)vSwampAreaLocus), iNewCircleRadius, endPoints_Main, false);
                    iNumMonstersToSpawn = 0;
                }
                else if (iSpawnVarietyChance < 3)
                {
                    // A roll of 1 or 2 on 1d10 (20%) gives a hollow circle of radius 5 to 11 with
                    // 1+r/3 encounters. For example, r=9 gives 4 encounters.
                    iNewCircleRadius = 3 + dmUtilities.RollDice("2d4");
                    GenerateCircularArea(GetTile((LocValue)vSwampAreaLocus), iNewCircleRadius, endPoints_Main, 0.002f);
                    iNumMonstersToSpawn = 1 + iNewCircleRadius / 3;
                }
                else
                {
                    // Otherwise the circle is filled and swampy with radius 4 to 7. It gets 1+r/6
                    // encounters, which is 1 for r=4 or 5 and 2 for r=6 or 7.
                    iNewCircleRadius = 3 + dmUtilities.RollDice("1d4");
                    GenerateFilledCircularArea(GetTile((LocValue)vSwampAreaLocus), iNewCircleRadius, endPoints_Main, true);
                    iNumMonstersToSpawn = 1 + iNewCircleRadius / 6;
                }

                // The first circle never gets encounters, because that is where the up stair is
                // placed.
                if (iSwampcaveLoop != 0)
                {
                    for (; iNumMonstersToSpawn > 0; iNumMonstersToSpawn--)
                    {
                        dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile((LocValue)vSwampAreaLocus), iNewCircleRadius, iNewCircleRadius, this);
                    }
                }

                iSwampcaveLoop++;
                bLooksLikeMoatToStart = !bLooksLikeMoatToStart;
                Vector2 vRandomDown = new Vector2((float)dmUtilities.RandomDouble(), (float)dmUtilities.RandomDouble());
                // The normalized direction is scaled by the radius plus 1d2. The next centre
                // therefore lands 1 or 2 tiles past the current circle's radius.
                vRandomDown.Normalize();
                vRandomDown *= iNewCircleRadius + dmUtilities.RollDice("1d2");
                vDownPyreOffset = vSwampAreaLocus + vRandomDown;
            }

            // Spawn downpyre locus at the end point.
            dmGateway downPyre = BuildDownStairway(GetStairAreaNear(vSwampAreaLocus));

            bool bDownPyreLeadsToSwampLordLair = floorNum == 4;
            if (myGDE?.bDungeonHasBeenModdedByAdventureMap ?? false)
            {
                bDownPyreLeadsToSwampLordLair = floorNum == myGDE.numFloors;
            }

            if (bDownPyreLeadsToSwampLordLair)
            {
                downPyre.areaGenerationData = "swamp_boss_dungeon_data";
                downPyre.worldArchetypeToLoad = "dmDungeonLevel_SwampBossLair";
            }

            // Upstairs at the beginning of the caverns
            {
                startLocation = GetStairAreaNear(vUpPyreOffset);
                if (!dmFiniteDungeon.bInfiniteDungeonMode)
                {
                    BuildUpStairway(startLocation);
                }
                else
                {
                    // In infinite mode no stairway is built, but the start tile is still turned to
                    // floor.
                    ChangeTileToArchetype(startLocation.X, startLocation.Y, TerrainType.TT_FLOOR, false);
                }
            }
        }

        /// <summary>
        /// Returns the center tile when it exists and is not a wall. Otherwise it tries random
        /// spots 1d12-6 tiles away on each axis, which is -5 to +6. It keeps trying until a
        /// non-null tile that is not a wall turns up.
        /// </summary>
        private LocValue GetStairAreaNear(Vector2 vCenter)
        {
            LocValue rtnValueToStair = (LocValue)vCenter;
            WorldTile existingTile = GetTile(rtnValueToStair);
            while (existingTile == null || existingTile.IsWall())
            {
                rtnValueToStair.X = (int)vCenter.X - 6 + dmUtilities.RollDice("1d12");
                rtnValueToStair.Y = (int)vCenter.Y - 6 + dmUtilities.RollDice("1d12");
                existingTile = GetTile(rtnValueToStair);
            }

            return rtnValueToStair;
        }

        /// <summary>
        /// Both stair overrides turn the tile into floor before the base class builds the stair on
        /// it.
        /// </summary>
        protected override int BuildUpStairway(LocValue location)
        {
            ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR, false);
            return base.BuildUpStairway(location);
        }

        protected override dmGateway BuildDownStairway(LocValue location)
        {
            ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR, false);
            return base.BuildDownStairway(location);
        }

        public override void ApplyWallAndFloorVariants()
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile checkTile = GetTile(i);
                // A tile still at TT_NONE after layout is given TT_SWAMP before the base variant
                // pass runs.
                if (checkTile != null && checkTile.iTerrain == TerrainType.TT_NONE)
                {
                    checkTile.iTerrain = TerrainType.TT_SWAMP;
                }
            }

            base.ApplyWallAndFloorVariants();
        }

        public override void PostLoadMapCleanup(dmGame theGame)
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile worldTile = GetTile(i);
                if (worldTile != null && worldTile.iTerrain == TerrainType.TT_SWAMP)
                {
                    // The archetype change is made on each swamp tile, and then iTerrain is set
                    // back to TT_SWAMP. The tile therefore keeps the swamp mark that IsFloorTile
                    // and other code check.
                    ChangeTileToArchetype(worldTile.iTileID, TerrainType.TT_PATH1, true);
                    worldTile.iTerrain = TerrainType.TT_SWAMP;
                }
            }

            GenerateRenderTiles();
            base.PostLoadMapCleanup(theGame);

            // This is set after the base cleanup, so it is the value in effect when cleanup
            // returns.
            WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;
        }

        /// <summary>
        /// Recursively lays rooms along one axis, going east when bEast is set and south otherwise.
        /// A count of 0, a null start or a clipped start places nothing. A count of 1 places only
        /// the first hollow circle.
        /// </summary>
        public void GenerateSwampCavernChain(WorldTile startTile, int iTriesRemaining, int iStartRoomRadius, bool bEast)
        {
            if (iTriesRemaining == 0)
            {
                return;
            }

            if (startTile == null || startTile.bClipped)
            {
                return;
            }

            List<int> endPoints = new List<int>();
            int iSetBaseRadius = iStartRoomRadius;
            int iDistanceBetweenRooms = dmUtilities.RollDice("1d4+3");
            // East paths are 2d4+2, which is 4 to 10, and south paths are 1d2+2, which is 3 to 4.
            // The sideways jitter 1d5-2 gives -1 to 3.
            int iSetPathLength = bEast ? dmUtilities.RollDice("2d4+2") : dmUtilities.RollDice("1d2+2");
            
            GenerateCircularArea(startTile, iSetBaseRadius, endPoints, 0.002f);

            if (iTriesRemaining == 1)
            {
                return;
            }

            Vector2 nextOffset = bEast ? new Vector2(iSetBaseRadius + iSetPathLength, dmUtilities.RollDice("1d5-2")) : new Vector2(dmUtilities.RollDice("1d5-2"), iSetBaseRadius + iSetPathLength);
            WorldTile pathEnd = GetTile(startTile.Location + nextOffset);

            if (pathEnd == null || pathEnd.bClipped)
            {
                return;
            }

            bool bOrganicRoom = dmUtilities.RollDice("1d10") < (bEast ? 6 : 4);

            // The connecting area is a filled circle of radius path+1. It is organic 50% of the
            // time going east and 30% going south.
            GenerateFilledCircularArea(pathEnd, iSetPathLength + 1, endPoints, bOrganicRoom);
            // The next room sits at radius + spacing + twice the path length. For example, radius
            // 5, spacing 5 and path 6 put it 22 tiles away while the hall centre is 11 tiles away.
            // The next room's radius becomes iDistanceBetweenRooms, which is 4 to 7.
            nextOffset = bEast ? new Vector2(iSetBaseRadius + iDistanceBetweenRooms + (iSetPathLength * 2), nextOffset.Y) : new Vector2(nextOffset.X, iSetBaseRadius + iDistanceBetweenRooms + (iSetPathLength * 2));
            WorldTile next = GetTile(startTile.Location + nextOffset);

            // When heading south, branch a chain off to the east.
            if (!bEast)
            {
                Vector2 eastOffset = new Vector2((float)iSetBaseRadius, (float)dmUtilities.RollDice("1d5-2"));
                WorldTile eastTile = GetTile(startTile.Location + eastOffset);
                // Each south step starts an east chain of 3 to 6 rooms from the current room's
                // edge.
                GenerateSwampCavernChain(eastTile, dmUtilities.RollDice("1d4+2"), iDistanceBetweenRooms, true);
            }

            GenerateSwampCavernChain(next, iTriesRemaining - 1, iDistanceBetweenRooms, bEast);
        }

        /// <summary>
        /// First draws a hollow circle whose end points are appended to endPoints. It then fills
        /// the inside in a second pass. Tiles added by the fill are not added to endPoints.
        /// </summary>
        public virtual void GenerateFilledCircularArea(WorldTile center, int radius, List<int> endPoints, bool bMakeSwampy)
        {
            GenerateCircularArea(center, radius, endPoints, 0.002f);

            // Going to try a slow fill because GenerateRandomCircle behaves VERY UNPREDICTABLY FOR BIG RADII.
            List<int> fillEndPoints = new List<int>();
            // The scan covers a half-open square from -radius to radius-1. Only TT_FLOOR tiles for
            // which SlowlyCheckToSeeIfWallsAreNearThisTile(tile, 2) is false are collected, so
            // tiles near walls are left alone.
            for (int x = center.Location.X - radius; x < center.Location.X + radius; x++)
            {
                for (int y = center.Location.Y - radius; y < center.Location.Y + radius; y++)
                {                    
                    // If it's initialized to a wall, do not grow from it.
                    WorldTile worldTile = GetTile(x, y);
                    if (worldTile != null && worldTile.iTerrain == TerrainType.TT_FLOOR && !SlowlyCheckToSeeIfWallsAreNearThisTile(worldTile, 2))
                    {
                        fillEndPoints.Add(worldTile.iTileID);
                    }
                }
            }

            foreach(int tileID in fillEndPoints)
            {
                // With bMakeSwampy, 80% of the collected tiles become swamp and the rest become
                // walls. Without it, every collected tile becomes a wall.
                if (bMakeSwampy && dmUtilities.RollDice("1d10") < 9)
                {
                    ChangeTileToArchetype(tileID, TerrainType.TT_PATH1, false);
                    GetTile(tileID).iTerrain = TerrainType.TT_SWAMP;
                }
                else
                {
                    ChangeTileToArchetype(tileID, TerrainType.TT_WALL, false);
                }
            }
        }

        private void SpillSwampsSouth()
        {
            // Spill the swamps out of the way of any potential down pyre blocking.
            List<int> aSwampTilesToDrain = new List<int>();
            // The first pass records the lowest Y of any non-wall tile. It also picks, with a 60%
            // chance each, tiles that have pathTerrain but whose south neighbor has none.
            foreach (WorldTile tile in worldTileData)
            {
                if (tile != null)
                {
                    if (!tile.IsWall() && tile.Location.Y > iSouthernSwampEdgeY)
                    {
                        iSouthernSwampEdgeY = tile.Location.Y;
                    }

                    // Is a swamp but no path south.
                    if (tile.pathTerrain != TerrainType.TT_NONE && GetTileNeighbor(tile, CompassDirection.CD_S).pathTerrain == TerrainType.TT_NONE && dmUtilities.RollDice("1d10") < 7)
                    {
                        aSwampTilesToDrain.Add(tile.iTileID);
                    }
                }
            }

            // The band is drawn around the edge row once it has been moved up by 5. For example,
            // if the lowest open row is 45, the edge becomes 40 and rows 39 to 41 are drawn. Each
            // tile from x=20 to 49 on those rows has a 60% chance of becoming swamp.
            iSouthernSwampEdgeY -= 5;
            for (int i = 20; i < 50; i++)
            {
                
                if (dmUtilities.RollDice("1d10") < 7)
                {
                    ChangeTileToArchetype(i, iSouthernSwampEdgeY, TerrainType.TT_PATH1, true);
                    GetTile(i, iSouthernSwampEdgeY).iTerrain = TerrainType.TT_SWAMP;
                }

                if (dmUtilities.RollDice("1d10") < 7)
                {
                    ChangeTileToArchetype(i, iSouthernSwampEdgeY - 1, TerrainType.TT_PATH1, true);
                    GetTile(i, iSouthernSwampEdgeY - 1).iTerrain = TerrainType.TT_SWAMP;
                }

                if (dmUtilities.RollDice("1d10") < 7)
                {
                    ChangeTileToArchetype(i, iSouthernSwampEdgeY + 1, TerrainType.TT_PATH1, true);
                    GetTile(i, iSouthernSwampEdgeY + 1).iTerrain = TerrainType.TT_SWAMP;
                }
            }

            foreach(int iSwampTileID in aSwampTilesToDrain)
            {
                // Each chosen tile gets 100 drain points.
                RecursiveSwampDrain(GetTile(iSwampTileID), 100);
            }
        }

        /// <summary>
        /// Moves one tile at a time from a swamp tile toward the edge row. It stops when the points
        /// run out, the tile is null, the edge row is reached, or the chosen neighbor is missing,
        /// clipped or already has pathTerrain.
        /// </summary>
        private void RecursiveSwampDrain(WorldTile swampTile, int iDrainPointsRemaining)
        {
            if (iDrainPointsRemaining <= 0)
            {
                return;
            }

            if (swampTile == null)
            {
                return;
            }

            if (swampTile.Location.Y >= iSouthernSwampEdgeY)
            {
                return;
            }

            // A 1d3 roll plus 2 gives an enum value from 3 to 5 for the direction the drain moves
            // next.
            CompassDirection directionToMove = (CompassDirection)(dmUtilities.RollDice("1d3") + 2);
            WorldTile tileToMoveTo = GetTileNeighbor(swampTile, directionToMove);
            if (tileToMoveTo == null || tileToMoveTo.bClipped || tileToMoveTo.pathTerrain != TerrainType.TT_NONE)
            {
                return;
            }

            for(CompassDirection i = CompassDirection.CD_SE; i <= CompassDirection.CD_SW; i++)
            {
                // The chosen direction always becomes swamp if it falls in the range. Each other
                // direction from CD_SE through CD_SW has a 60% chance.
                if (i == directionToMove || dmUtilities.RollDice("1d10") < 7)
                {
                    WorldTile neighbor = GetTileNeighbor(swampTile, i);
                    if (neighbor != null)
                    {
                        ChangeTileToArchetype(ref neighbor, TerrainType.TT_PATH1, true);
                        neighbor.iTerrain = TerrainType.TT_SWAMP;
                    }
                }
            }

            // Each step subtracts 1d9-3, which is -2 to 6. A negative roll adds points back, so
            // the number of steps varies from run to run.
            iDrainPointsRemaining -= dmUtilities.RollDice("1d9-3");
            RecursiveSwampDrain(tileToMoveTo, iDrainPointsRemaining);
        }

        // Swamp override: No duty to render, but still a floor.
        public override bool IsFloorTile(WorldTile checkTile)
        {
            // A null tile is not floor, a swamp tile always is, and every other tile is left to
            // the base rule.
            if (checkTile == null)
            {
                return false;
            }

            if (checkTile.iTerrain == TerrainType.TT_SWAMP)
            {
                return true;
            }

            return base.IsFloorTile(checkTile);
        }
    }
}
