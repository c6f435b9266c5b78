/*
 * Generates a 40x40 open plains encounter map. InitializeFromData fixes the size. GenerateWorld
 * fills every tile with lit floor, parks a return gateway at (0,0), picks the start from the
 * game's start condition and scatters trees, bushes and rocks. It then places encounters and
 * builds render data, and CreateCymeroRenderDataForTiles gives every tile a dry grass texture.
 * Loading from a save rerolls the per-tile grass variance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmOutdoorEncounter_Plains : dmOutdoorEncounter
    {
        #region Interface

        public override bool IsFloorTile(WorldTile checkTile)
        {
            // All floor, all the time, maybe for sieges we want walls later?
            return true;
        }


        public override void InitializeFromData(dmGame theGame)
        {
            // iMaxTiles is set here so the tile loops cover 40 x 40 = 1600 tiles.
            iWorldSizeX = 40;
            iWorldSizeY = 40;
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            // The tile array is allocated after the base setup and is sized from iMaxTiles.
            worldTileData = new WorldTile[iMaxTiles];

            #region SetUpWorldTiles
            for (int i = 0; i < iMaxTiles; ++i)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = (i % iWorldSizeX);
                worldTileData[i].Location.Y = (i / iWorldSizeX);
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = true;
                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1.0f;
                worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
            }
            #endregion

            // we need to spawn the outdoor gateway back home
            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            gatewayOutOfArea.Location.X = 0;
            gatewayOutOfArea.Location.Y = 0;
            //add it to the map, at out out-of-area limbo spot
            AddObjectToTile(gatewayOutOfArea, 0, 0);

            // An enemy start puts the player near the west edge at (5,20), and any other start
            // puts them at the centre (20,20). The condition is reset to normal at once, so it
            // applies to this generation only.
            startLocation = ((theGame.oe_startCondition == OverworldEncounterStartCondition.enemy) ? new LocValue(5, 20) : new LocValue(20, 20));
            theGame.oe_startCondition = OverworldEncounterStartCondition.normal;

            #region SetUpWorldFeatures
            // There are 200 random probes, and occupied tiles are skipped, so fewer than 200
            // features can appear. A d10 of 1-2 gives a tree (20%), 3-6 a bush (40%) and 7-10 a
            // rock (40%).
            for (int i = 0; i < 200; ++i)
            {
                int lookX = dmUtilities.RandomInt() % iWorldSizeX;
                int lookY = dmUtilities.RandomInt() % iWorldSizeY;
                WorldTile thisTile = GetTile(lookX, lookY);
                if (thisTile.IsEmpty())
                {
                    //place a tree, bush or rock
                    int thingRoll = dmUtilities.RollDice("1d10");
                    if (thingRoll < 3)
                    {
                        AddTree(lookX, lookY);
                    }
                    else if (thingRoll < 7)
                    {
                        SpawnActorProp(thisTile, "outdoor_bush");//can be done on forest tiles
                    }
                    else
                    {
                        SpawnActorProp(thisTile, "outdoor_rock");//can be done on forest tiles
                    }
                }
            }

            //Deploy encounters
            PlaceEncountersInField();

            //all lit
            LightEverything(true);
            ApplyWallAndFloorVariants();

            // Render data is built last, once all terrain and props are in place.
            CreateCymeroRenderDataForTiles();
            GenerateRenderTiles();

            #endregion


            

        }

        public override void CreateCymeroRenderDataForTiles()
        {

            base.CreateCymeroRenderDataForTiles();
            // Dry grass, all around
            foreach (WorldTile thisTile in this.worldTileData)
            {
                thisTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/town_grass_64");
                if (thisTile.iTerrain == TerrainType.TT_FLOOR)
                {                        
                    thisTile.rectCymeroFloor.Y = 0;
                    // Floor tiles pick one of four 64-pixel columns on the texture's top row, so X
                    // is 0, 64, 128 or 192.
                    thisTile.rectCymeroFloor.X = (64 * (dmUtilities.RandomInt() % 4));
                }
            }
        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            return startLocation;
        }

        public override LocValue GetAmbushPlayerStart()
        {
            // A fixed spot in the last column of the map.
            return (new LocValue(iWorldSizeX - 1, 15));
        }

        /// <summary>
        /// Checks that none of the four tiles in the 2x2 block whose top-left is targetSpace is
        /// already taken; with a width of 40, target 85 tests 85, 86, 125 and 126.
        /// </summary>
        bool IsClear4x4ForDecal(int targetSpace, List<int> alreadyTurned)
        {
            if (alreadyTurned.Contains(targetSpace))
            {
                return false;
            }
            if (alreadyTurned.Contains(targetSpace + 1))
            {
                return false;
            }
            if (alreadyTurned.Contains(targetSpace + iWorldSizeX))
            {
                return false;
            }
            if (alreadyTurned.Contains(targetSpace + iWorldSizeX + 1))
            {
                return false;
            }
            return true;
        }

        public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);

            // Grass variance is rolled fresh after loading, so it can differ from what was shown
            // before saving.
            for (int i = 0; i < iMaxTiles; ++i)
            {
                worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
            }
        }


        public override void PlaceEncountersInField()
        {
            // Place an encounter here
            WorldTile checkTile = GetTile(15, 15);
            // Two fixed encounters are placed near the middle of the map, at (15,15) and (25,15).
            dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, checkTile, 5, 3, this);

            // Place an encounter here
            checkTile = GetTile(25, 15);
            dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, checkTile, 5, 3, this);

            // Place a couple encounters throughout the field
            for (int i = 0; i < 8; ++i)
            {
                // Random centres fall from 2 to width minus 1 on each axis: for a non-negative
                // roll, 2 + RandomInt() % 38 gives 2 to 39 on the 40-tile map.
                checkTile = GetTile(2 + (dmUtilities.RandomInt() % (WorldSizeX - 2)), 2 + (dmUtilities.RandomInt() % (WorldSizeY - 2)));
                dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, checkTile, 3, 3, this);
            }

            CheckPlaceBeastmasterAndCrewInArea();
            
            // base function places sites with quests
            base.PlaceEncountersInField();
        }

    #endregion
    }
}
