/*
 * Generates a 60x30 encounter map crossed by a horizontal road. GenerateWorld lays lit floor,
 * hides a return gateway at (0,0) and picks a start on the road. It then calls
 * CreateCymeroRenderDataForTiles, which paints road rows 9 to 17, scatters 2x2 road decals and
 * turns the remaining floor into forest grass. Props go only outside the road's middle rows, and
 * encounters are placed around the road. The decal positions in roadTilesTurnedToDecals are saved
 * before the base data, read back in the same order and replayed by PostLoadMapCleanup.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmOutdoorEncounter_Road : dmOutdoorEncounter
    {
        /// <summary>
        /// Maps the top-left tile ID of each 2x2 road decal to its decal index, 0 to 2;
        /// PostLoadMapCleanup uses it to redraw the decals after a load.
        /// </summary>
        private Dictionary<int, int> roadTilesTurnedToDecals;
        #region Interface

        public override bool IsFloorTile(WorldTile checkTile)
        {
            // All floor, all the time, maybe for sieges we want walls later?
            return true;
        }


        public override void InitializeFromData(dmGame theGame)
        {
            // 60 x 30 = 1800 tiles; the hard-coded road rows 9 to 17 lie within these 30 rows.
            iWorldSizeX = 60;
            iWorldSizeY = 30;
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            // Do base function to set up our world tile array
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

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
            // The gateway gets no location data and is not drawn, so it stays hidden at its limbo
            // spot.
            gatewayOutOfArea.locationDataID = -1;
            gatewayOutOfArea.bDontDrawMe = true;
            //add it to the map, at out out-of-area limbo spot
            AddObjectToTile(gatewayOutOfArea, 0, 0);

            // Both starts are on road row 15: the west end (5,15) for an enemy start and the
            // middle (30,15) otherwise. The condition is then reset, so it applies to this
            // generation only.
            startLocation = ((theGame.oe_startCondition == OverworldEncounterStartCondition.enemy) ? new LocValue(5, 15) : new LocValue(30, 15));
            theGame.oe_startCondition = OverworldEncounterStartCondition.normal;

            // Runs before prop placement, so the road terrain and decals are already set when
            // props are added.
            CreateCymeroRenderDataForTiles();
            #region SetUpWorldFeatures
            for (int i = 0; i < 200; ++i)
            {
                int lookX = dmUtilities.RandomInt() % iWorldSizeX;
                int lookY = dmUtilities.RandomInt() % iWorldSizeY;
                // Only rows outside 10 to 16 get props, which keeps the road's middle clear; the
                // edge rows 9 and 17 can still get them. The rolls split 20% tree, 40% bush and
                // 40% rock.
                if (lookY < 10 || lookY > 16)
                {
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
            }

            //Deploy encounters
            PlaceEncountersInField();

            //all lit
            LightEverything(true);
            ApplyWallAndFloorVariants();

            GenerateRenderTiles();

            #endregion


            
        }

        public override void CreateCymeroRenderDataForTiles()
        {

            base.CreateCymeroRenderDataForTiles();
            // The decal record is replaced on each call, so a repeated call starts from an empty
            // dictionary.
            roadTilesTurnedToDecals = new Dictionary<int, int>();
            // Set up road tiles
            List<int> alreadyTurned = new List<int>();
            // The code reads this texture as a grid of 64-pixel cells. Row 0 holds the top-edge
            // pieces, row 1 the bottom-edge pieces, X 256 and 320 on rows 0 and 1 the interior
            // fill, and rows 2 and 3 the three 128-pixel-wide decals.
            int roadTexID = theGame.theRenderer.GetIDFromTexturePath("textures/outdoor_road_worn_4x2");
            for (int x = 0; x < iWorldSizeX; ++x)
            {
                // Row 9 is the road's top edge and takes one of four cells from the sheet's first
                // row.
                WorldTile checkTile = GetTile(x, 9);
                checkTile.iSpecialSnowflakeTexture = roadTexID;
                checkTile.rectCymeroFloor.Y = 0;
                checkTile.rectCymeroFloor.X = (dmUtilities.RandomInt() % 4) * 64;
                checkTile.iTerrain = TerrainType.TT_ROAD;
                // Rows 10 to 16 are the road's interior; each tile takes one of four interior
                // cells at X 256 or 320 and Y 0 or 64.
                for (int y = 10; y < 17; ++y)
                {
                    // Get the tile
                    WorldTile thisTile = this.GetTile(x, y);
                    thisTile.iSpecialSnowflakeTexture = roadTexID;
                    thisTile.rectCymeroFloor.Y = (dmUtilities.RandomInt() % 2) * 64;
                    thisTile.rectCymeroFloor.X = (dmUtilities.RandomInt() % 2) * 64 + 256;
                    thisTile.iTerrain = TerrainType.TT_ROAD;
                }
                // Row 17 is the bottom edge and uses the sheet's second row.
                checkTile = GetTile(x, 17);
                checkTile.iSpecialSnowflakeTexture = roadTexID;
                checkTile.rectCymeroFloor.Y = 64;
                checkTile.rectCymeroFloor.X = (dmUtilities.RandomInt() % 4) * 64;
                checkTile.iTerrain = TerrainType.TT_ROAD;
            }
            // Scatter 2x2 road decals along the road
            for (int x = 0; x < (iWorldSizeX - 2); ++x )
            {
                int attempts = 5;
                bool added = false;
                while (attempts > 0 && !added)
                {
                    // y runs from 11 to 14, so a decal covers rows 11 to 15 and always stays
                    // inside the interior rows.
                    int y = dmUtilities.RollDice("1d4 + 10");
                    WorldTile checkTile = GetTile(x, y);
                    // Because x moves one column at a time, neighbouring blocks often overlap. The
                    // check rejects any block that shares a tile with an earlier one, and after
                    // five failed rows the column gets no decal.
                    if (IsClear4x4ForDecal(checkTile.iTileID, alreadyTurned))
                    {
                        int iDecalToUse = dmUtilities.RandomInt() % 3;
                        Turn4x4ToRoadDecal(checkTile.iTileID, iDecalToUse, roadTexID);
                        // Each added corner is also recorded in alreadyTurned, so the same key can
                        // never reach Add twice.
                        roadTilesTurnedToDecals.Add(checkTile.iTileID, iDecalToUse);
                        int corner = checkTile.iTileID;
                        alreadyTurned.Add(corner);
                        alreadyTurned.Add(corner + 1);
                        alreadyTurned.Add(corner + iWorldSizeX);
                        alreadyTurned.Add(corner + iWorldSizeX + 1);
                        added = true;
                    }
                    --attempts;
                }

            }
            #region ClearOutskirtsTiles
            // Any tile still floor after the road pass is off the road and becomes forest grass,
            // picking one of six columns (X 0 to 320).
            foreach (WorldTile thisTile in this.worldTileData)
            {
                if (thisTile.iTerrain == TerrainType.TT_FLOOR)
                {                        

                    // Turn it into generic forest grass

                    thisTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/forest_grass");

                    thisTile.rectCymeroFloor.Y = 0;
                    thisTile.rectCymeroFloor.X = (64 * (dmUtilities.RandomInt() % 6));
                }
            }
            #endregion
        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            return startLocation;
        }

        public override LocValue GetAmbushPlayerStart()
        {
            return (new LocValue(40, 11));
        }
        /// <summary>
        /// A block is clear only if none of its four tiles (the corner, its right neighbour and the
        /// two below them) is listed; with a width of 60, corner 665 tests 665, 666, 725 and 726.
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

        /// <summary>
        /// Paints a 2x2 block with one 128x128 decal split into four 64-pixel cells. The top row
        /// uses Y 128 and the bottom row Y 192, and decal index d picks X d*128 and d*128+64, so d
        /// = 2 gives X 256 and 320. All four tiles also become road terrain.
        /// </summary>
        void Turn4x4ToRoadDecal(int cornerID, int iDecalToUse, int roadTextureID)
        {
            WorldTile worldTile1 = GetTile(cornerID);
            worldTile1.iTerrain = TerrainType.TT_ROAD;
            worldTile1.iSpecialSnowflakeTexture = roadTextureID;
            worldTile1.rectCymeroFloor.X = (iDecalToUse % 3) * 128;
            worldTile1.rectCymeroFloor.Y = 128;
            WorldTile worldTile2 = GetTile(cornerID + 1);
            worldTile2.iTerrain = TerrainType.TT_ROAD;
            worldTile2.iSpecialSnowflakeTexture = roadTextureID;
            worldTile2.rectCymeroFloor.X = (iDecalToUse % 3) * 128 + 64;
            worldTile2.rectCymeroFloor.Y = 128;
            WorldTile worldTile3 = GetTile(cornerID + iWorldSizeX);
            worldTile3.iTerrain = TerrainType.TT_ROAD;
            worldTile3.iSpecialSnowflakeTexture = roadTextureID;
            worldTile3.rectCymeroFloor.X = (iDecalToUse % 3) * 128;
            worldTile3.rectCymeroFloor.Y = 192;
            WorldTile worldTile4 = GetTile(cornerID + iWorldSizeX + 1);
            worldTile4.iTerrain = TerrainType.TT_ROAD;
            worldTile4.iSpecialSnowflakeTexture = roadTextureID;
            worldTile4.rectCymeroFloor.X = (iDecalToUse % 3) * 128 + 64;
            worldTile4.rectCymeroFloor.Y = 192;
        }
        /// <summary>
        /// Turns every row except 11 to 15 into forest-grass floor, setting iTextureID and
        /// texCoords rather than the snowflake fields used elsewhere; row 10 gets border cells
        /// instead.
        /// </summary>
        private void ConvertTopAreaToShaggyGrass()
        {
            int textureok = theGame.theRenderer.GetIDFromTexturePath("textures/forest_grass");
            int xIndex = 0;
            for (int x = 0; x < iWorldSizeX; ++x)
            {
                for (int y = 0; y < iWorldSizeY; ++y)
                {
                    if (y > 10 && y < 16)
                    {
                        continue;
                    }
                    // Get the tile
                    WorldTile thisTile = this.GetTile(x, y);

                    // Turn it into generic forest grass

                    thisTile.iTerrain = TerrainType.TT_FLOOR;
                    thisTile.iTextureID = textureok;
                    // 80% of tiles pick columns 0 to 2 and the rest columns 3 to 5; the next line
                    // scales the column to pixels.
                    thisTile.texCoords.X = (dmUtilities.RandomDouble() < 0.8) ? dmUtilities.RandomInt() % 3 : dmUtilities.RandomInt() % 3 + 3;
                    thisTile.texCoords.X *= 64;
                    thisTile.texCoords.Y = 0;
                    if (y == 10)
                    {
                        // xIndex carries over from column to column as x grows. With a 10% chance
                        // a two-tile pair starts, drawing X 640 on this column and 384 on the
                        // next. Otherwise row 10 takes column 7, 8 or 9 (X 448 to 576).
                        if (xIndex == 0 && dmUtilities.RandomDouble() < 0.1)
                        {
                            xIndex = 1;
                        }
                        if (xIndex == 1)
                        {
                            thisTile.texCoords.X = (640);
                            ++xIndex;
                        }
                        else if (xIndex == 2)
                        {
                            thisTile.texCoords.X = (384);
                            xIndex = 0;
                        }
                        else
                        {
                            int xind = 6 + dmUtilities.RollDice("1d3");
                            thisTile.texCoords.X = 64 * xind;
                        }
                    }
                    
                }
            }
        }

        public override void PostLoadMapCleanup(dmGame theGame)
        {
            // Runs after the base cleanup, then replays every saved decal so the road decals match
            // the ones generated before saving.
            base.PostLoadMapCleanup(theGame);
            int roadTexID = theGame.theRenderer.GetIDFromTexturePath("textures/outdoor_road_worn_4x2");
            foreach (KeyValuePair<int, int> turnThis in roadTilesTurnedToDecals)
            {
                Turn4x4ToRoadDecal(turnThis.Key, turnThis.Value, roadTexID);
            }
            // Plain floor is repainted as forest grass with an explicit 64x64 source rectangle.
            // Here the column comes from four choices (X 0 to 192) and is rerolled on each load.
            foreach (WorldTile thisTile in this.worldTileData)
            {
                if (thisTile.iTerrain == TerrainType.TT_FLOOR)
                {                        
                    // Turn it into generic forest grass

                    thisTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/forest_grass");

                    thisTile.rectCymeroFloor.Y = 0;
                    thisTile.rectCymeroFloor.X = (64 * (dmUtilities.RandomInt() % 4));
                    thisTile.rectCymeroFloor.Width = 64;
                    thisTile.rectCymeroFloor.Height = 64;
                }
            }
        }
        public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {
            // The decal count and key/value pairs are written before the base data, and
            // ReadFromBinaryFile reads them in the same order. For two decals this writes the
            // count 2, then four ints.
            w.Write(roadTilesTurnedToDecals.Count);
            foreach (KeyValuePair<int, int> turnThis in roadTilesTurnedToDecals)
            {
                w.Write(turnThis.Key);
                w.Write(turnThis.Value);
            }

            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {

            // The decal record is read first, matching the write order, and only then the base
            // data.
            roadTilesTurnedToDecals = new Dictionary<int, int>();
            int numOfRoadDecals = r.ReadInt32();
            for (int i = 0; i < numOfRoadDecals; ++i)
            {
                roadTilesTurnedToDecals.Add(r.ReadInt32(), r.ReadInt32());
            }

            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);

        }


        public override void PlaceEncountersInField()
        {
            // Place an encounter here
            WorldTile checkTile = GetTile(15, 15);
            // Two fixed encounters are placed on road row 15, at x 15 and x 25.
            dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, checkTile, 5, 3, this);

            // Place an encounter here
            checkTile = GetTile(25, 15);
            dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, checkTile, 5, 3, this);

            // Place a couple encounters throughout the field
            for (int i = 0; i < 8; ++i)
            {
                // For non-negative rolls, random centres span x 15 to 44 and y 7 to 21, around the
                // road rows.
                checkTile = GetTile((15) + (dmUtilities.RandomInt() % 30), 7 + (dmUtilities.RandomInt() % (15)));
                dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, checkTile, 3, 3, this);
            }
            // base function places sites with quests
            base.PlaceEncountersInField();
        }

    #endregion
    }
}
