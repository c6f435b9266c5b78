/*
 * Builds a fixed 40 by 40 outdoor temple map: grass everywhere, a stone platform ringed by six
 * columns, an anvil linked to an orb, a hidden exit gateway in the top-left corner, scattered
 * trees, and a cleared lane up from the start tile. GenerateWorld lays terrain first, then places
 * props, then trees, then removes blockers along column 20, and only then converts platform edges
 * and builds render data. After loading, ReadFromBinaryFile rerolls grass variance and
 * PostLoadMapCleanup reruns the edge conversion and render tile generation. Each hero position
 * check may also print a remark when a particular weapon is held.
 */
using System.IO;
using DungeonMans;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmTempleOfTheStars : dmOutdoorEncounter
    {
        /// <summary>
        /// Set in GenerateWorld; WriteToBinaryFile here only calls the base, so these links are not
        /// written by this class.
        /// </summary>
        dmStarshardOrb templeOrb;
        dmStellarAnvil anvil;
        public override void InitializeFromData(dmGame theGame)
        {
            // The sizes and the derived tile count (40 * 40 = 1600) are assigned before the base
            // call so it runs with these dimensions.
            iWorldSizeX = 40;
            iWorldSizeY = 40;
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            // One tile per index; the fill loop below expects the length to match iMaxTiles.
            worldTileData = new WorldTile[iMaxTiles];

            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]); //create grass everywhere
                worldTileData[i].iTileID = i;
                // Index maps row-major to coordinates, e.g. i = 85 gives X = 85 % 40 = 5, Y = 85 /
                // 40 = 2.
                worldTileData[i].Location.X = (i % this.iWorldSizeX);
                worldTileData[i].Location.Y = (i / this.iWorldSizeX);
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = true;
                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1.0f;
                worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
            }

            //make a base for the sharshard anvil, etc
            {
                // Platform covers X 16 to 24 and Y 15 to 24, nine by ten tiles.
                for (int x = 16; x < 25; x++)
                {
                    for (int y = 15; y < 25; y++)
                    {
                        ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR2);
                    }
                }

                //make a couple of paths out, leading down, using floor
                for (int x = 19; x <= 21; x++)
                {
                    // Rows 25 to 39 under columns 19 to 21; each tile becomes floor when
                    // RandomInt() % 10 is 0 to 3, so the lane is patchy.
                    for (int y = 25; y < 40; y++)
                    {
                        if (dmUtilities.RandomInt() % 10 < 4)
                            ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR2);
                    }
                }
            }


            //place the six columns of the temple around the gathering place
            {
                // Columns sit in mirrored pairs around X = 20 at the platform's top, middle and
                // bottom rows.
                SpawnActorProp(new LocValue(18, 16), "ruin_column_tall");
                SpawnActorProp(new LocValue(22, 16), "ruin_column_tall");
                SpawnActorProp(new LocValue(17, 20), "ruin_column_tall");
                SpawnActorProp(new LocValue(23, 20), "ruin_column_tall");
                SpawnActorProp(new LocValue(18, 24), "ruin_column_tall");
                SpawnActorProp(new LocValue(22, 24), "ruin_column_tall");

            }


            //place the anvil
            LocValue anvilLoc = new LocValue(20, 21);
            {
                // The casts assume these archetypes spawn these types; the orb is two tiles north
                // of the anvil and is handed to it through myOrb.
                anvil = (dmStellarAnvil)SpawnActorProp(anvilLoc, "stellar_anvil");
                templeOrb = (dmStarshardOrb)SpawnActorProp(new LocValue(20, 19), "temple_star_orb");
                anvil.myOrb = templeOrb;
            }


            //place a hidden gateway out of the area in the corner
            {
                // The exit sits at tile (0,0) and is hidden with bDontDrawMe, yet is still added
                // to its tile.
                gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
                gatewayOutOfArea.Location.X = 0;
                gatewayOutOfArea.Location.Y = 0;
                gatewayOutOfArea.bDontDrawMe = true;
                AddObjectToTile(gatewayOutOfArea, 0, 0);
            }

            // Start is on column 20 below the platform, inside the random floor lane.
            startLocation = new LocValue(20, 35);


            //add the plant life
            for (int iTries = 0; iTries < 1000; iTries++) //just a limit to stop infinite attempts where there is no room
            {
                // Each try picks a random tile index; picks that are not empty grass are skipped,
                // so at most 1000 trees and usually far fewer.
                int iTrees = dmUtilities.RandomInt() % iMaxTiles;
                WorldTile checkTile = GetTile(iTrees);

                if (checkTile.iTerrain == TerrainType.TT_PLAINS && checkTile.IsEmpty()) //only in grass
                {
                    AddTree(checkTile);
                }
            }

            //clear blocking objects from the column leading out the bottom
            dmRoadBuilder pathBuilder = new dmRoadBuilder();
            // Whether a path from the start to the anvil exists decides how much of column 20 is
            // cleared.
            bool bFoundPath = FindBestPath(GetTile(startLocation), GetTile(anvilLoc), pathBuilder, false);
            // With a path, clearing covers Y 33 to 39 (35 - 2 onward); without one it starts at
            // the anvil row, Y 21.
            int iPathEndY  =startLocation.Y - 2;
            if (bFoundPath == false)
            {
                iPathEndY = anvilLoc.Y;
            }

            for (int y = iPathEndY; y < WorldSizeY; y++)  //do below the start for safety
            {
                // Only actors on the anvil's column X = 20 are checked, and only those flagged
                // bBlockTileEntry are removed.
                foreach (dmActor checkActor in GetTile(anvilLoc.X, y).ContainedObjects())
                {
                    if (checkActor.bBlockTileEntry)
                        checkActor.RemoveMeFromGame(theGame);
                }
            }

            //end the map
            LightEverything(true);
            // Edge conversion must run before CreateCymeroRenderDataForTiles, which picks textures
            // by terrain type.
            ApplyWallAndFloorVariants();
            ConvertFloor2ToRuinsPath();
            CreateCymeroRenderDataForTiles();
            GenerateRenderTiles();


        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            // The stairwell is ignored; every arrival uses the same start tile.
            return startLocation;
        }

        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            // Only base data is saved; nothing specific to the temple is stored.
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);

            // After loading, TT_FLOOR tiles get a fresh grass variance roll.
            for (int i = 0; i < iMaxTiles; i++)
            {
                if (worldTileData[i].iTerrain == TerrainType.TT_FLOOR)
                {
                    worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
                }
            }
        }


        public override void CreateCymeroRenderDataForTiles()
        {
            base.CreateCymeroRenderDataForTiles();
            // An ID of 0 is treated below as no override, leaving that tile with the base render
            // data.
            int iNorthernPlainsTexture = theGame.theRenderer.GetIDFromTexturePath("textures/grass_ruins");
            int iFloor2Texture = theGame.theRenderer.GetIDFromTexturePath("textures/ruin_floor_outdoor");
            for (int i = 0; i < iMaxTiles; i++)
            {
                int iTextureToUse = 0;
                int iMaxX = 0;

                // Plains and floor take 6 grass frames on row 0, floor2 takes 4 ruin frames on row
                // 64, floor3 takes 8 ruin frames on row 0; other terrains keep the base result.
                switch (GetTile(i).iTerrain)
                {
                    case TerrainType.TT_PLAINS:
                        iTextureToUse = iNorthernPlainsTexture;
                        iMaxX = 6;
                        worldTileData[i].rectCymeroFloor.Y = 0;
                        break;
                    case TerrainType.TT_FLOOR: //empty
                        iTextureToUse = iNorthernPlainsTexture;
                        iMaxX = 6;
                        worldTileData[i].rectCymeroFloor.Y = 0;
                        break;
                    case TerrainType.TT_FLOOR2: 
                        iTextureToUse = iFloor2Texture;
                        iMaxX = 4;
                        worldTileData[i].rectCymeroFloor.Y = 64;
                        break;
                    case TerrainType.TT_FLOOR3:
                        iTextureToUse = iFloor2Texture;
                        iMaxX = 8;
                        worldTileData[i].rectCymeroFloor.Y = 0;
                        break;
                }

                if (iTextureToUse != 0)
                {
                    worldTileData[i].iSpecialSnowflakeTexture = iTextureToUse;
                    // Frame column is random times 64, e.g. a roll of 5 with iMaxX 4 gives 5 % 4 =
                    // 1, so X = 64.
                    worldTileData[i].rectCymeroFloor.X = (dmUtilities.RandomInt() % iMaxX) * 64;
                    worldTileData[i].bMirrorFloorTile = false;
                    worldTileData[i].rectCymeroFloor.Width = 64;
                    worldTileData[i].rectCymeroFloor.Height = 64;
                }
            }

        }

        /// <summary>
        /// Any floor2 tile with a plains or floor neighbour in any compass direction becomes
        /// floor3, making the platform's rim an edge texture. This does not spread, because a
        /// converted tile is floor3 and never triggers its neighbours.
        /// </summary>
        void ConvertFloor2ToRuinsPath()
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile checkTile = GetTile(i);
                if (checkTile != null && checkTile.iTerrain == TerrainType.TT_FLOOR2)
                {
                    for (CompassDirection d = CompassDirection.CD_N; (int)d < (int)CompassDirection.CD_COUNT; d++)
                    {
                        WorldTile adjacentTile = GetTileNeighbor(checkTile, d);
                        if (adjacentTile != null)
                        {
                            if (adjacentTile.iTerrain == TerrainType.TT_PLAINS || adjacentTile.iTerrain == TerrainType.TT_FLOOR)
                            {
                                checkTile = ChangeTileToArchetype(checkTile.iTileID, TerrainType.TT_FLOOR3, true);
                                // One grass neighbour is enough, so the rest of the directions are
                                // skipped.
                                break;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// All four ground terrains count as floor; null and every other terrain do not.
        /// </summary>
        public override bool IsFloorTile(WorldTile checkTile)
        {
            if (checkTile == null)
                return false;

            if (checkTile.iTerrain == TerrainType.TT_PLAINS || checkTile.iTerrain == TerrainType.TT_FLOOR ||
                checkTile.iTerrain == TerrainType.TT_FLOOR2 || checkTile.iTerrain == TerrainType.TT_FLOOR3)
                return true;

            return false;
        }

        public override void PostLoadMapCleanup(dmGame theGame)
        {
            // Conversion runs again on load; tiles already turned into floor3 are no longer
            // floor2, so they are left alone.
            ConvertFloor2ToRuinsPath();
            GenerateRenderTiles();
            base.PostLoadMapCleanup(theGame);
        }

        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            // Only the right-hand slot is checked for the weapon.
            dmItem itemWepon = theGame.dungeonMans.equippedItems[(int)ESlot.ES_RightHand];
            if (itemWepon != null && itemWepon.ArchetypeName == "weapon_vedar_gal")
            {
                // A roll below 15 on 1d100 (1 to 14) gives about a 14 percent chance of a remark
                // on each check.
                if (dmUtilities.RollDice("1d100") < 15) //balance out harmless roll with a little comment some of the time
                {
                    theGame.AddStringToLog("^l" + "Vedar-Gal, Anticosmic Bringer of the End frets: " + dmUtilities.RollOnTable("table_vedar_worry", 0), null);
                    dmAudio.PlayFX("vedar_gal_sound", 0);
                }
            }


            // The remark never changes the outcome; the answer always comes from the base class.
            return base.CheckPotentialHeroPosition(iXLoc, iYLoc, theGame);
        }

    }

}
