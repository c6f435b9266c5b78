/*
 * Builds and saves playable areas: a small fixed-size inn map, the overworld with its towns, and
 * the pathing creatures whose CanPathThroughTile rules decide where roads and hallways may run.
 * dmHeroInn.GenerateWorld seeds the generator, sets up a 30x30 map through InitializeFromData,
 * lays grass, places one inn blueprint, and dresses its innkeeper and weaponsmith from the current
 * hero. dmOverworldArea.GenerateWorld scatters four towns and then either builds roads between
 * them once or replays the saved road tiles. It then links each town gateway to its eight
 * neighbours. WriteToBinaryFile and ReadFromBinaryFile must read and write the same fields in the
 * same order. In the road builders, returning false forbids a tile and fExtraCost sets what it
 * costs to enter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.IO;
using System.Collections.Generic;

namespace DungeonMans
{
    public class dmHeroInn : dmTown
    {
        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            // Seeding comes before every RandomInt draw below, including the blueprint pick.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            // The explicit cast throws InvalidCastException if the archetype named by strGenData
            // is not town data.
            genData = (dmTownData)theGame.GetNewGenerationDataArchetype(strGenData);
            // Just to keep the niceties of our inheritance.
            dunData = (dmDungeonData)genData;
            iOverworldThreatAtThisLocation = iBaseThreat;
            strTownName = strAreaName;

            // This is such a cross-cutting concern that we'll just write it our own way.
            // a call to assign and init blueprints.
            InitializeFromData(theGame);


            bAlwaysVisible = true;
            levelName = strTownName;
            // Spaces become underscores, so a level named "Old Inn" is saved as "Old_Inn".
            saveName = levelName.Replace(' ', '_');
            // start with grass; make sure it's explored right away.
            for (int i = 0; i < iMaxTiles; i++)
            {
                // The flat index maps to X = i % width and Y = i / width. With a width of 30, i =
                // 65 gives (5, 2).
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = true;
                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1f;
                worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
                
            }

            // Here's a guaranteed-not-to-be-seen barrier
            for (int y = 0; y < iWorldSizeY; y += (iWorldSizeY - 1))
            {
                
                // The outer loop steps by height minus one, so with a height of 30 y is 0 and then
                // 29, and only the top and bottom rows are clipped.
                for (int x = 0; x < iWorldSizeX; x++)
                {
                    worldTileData[x + y * iWorldSizeX].bClipped = true;
                }
            }

            /*
              IN THE INN:
                -- Create a big building with an entrance, standing on grass, 
                no initial spawning...
            */
            /// THE LIST-OF-LISTS APPROACH
            List<dmTownBuildingInfo>[] theList = SortBuildingBlueprints();
            // This picks list 7 of the array SortBuildingBlueprints returns; a random blueprint
            // from that list is used.
            int buildingID = 7;           

            // RandomInt() % Count picks the entry. For example, 3 blueprints and a draw of 8 give
            // index 2.
            dmTownBuildingInfo blueprint = theList[buildingID][dmUtilities.RandomInt() % theList[buildingID].Count];

            // Only X and Y (10, 10) reach CreateBuilding; the width and height of 20 are not
            // passed on.
            Rectangle newPos = new Rectangle(10, 10, 20, 20);

            CreateBuilding(newPos.X, newPos.Y, blueprint, null, null, null);

            // Find the innkeeper and the weaponsmith.

            dmRetiredDungeonmansBartender theBarkeep = null;
            dmShopkeeper merchant = null;

            // Every unclipped tile is scanned, x in the outer loop and y in the inner. If two
            // actors match the same archetype name, the last one found wins. The as-cast leaves
            // null when the actor is not of the expected class, and the blocks below then skip it.
            for (int i = 0; i < WorldSizeX; i++)
            {
                for (int j = 0; j < WorldSizeY; j++)
                {
                    WorldTile ourTile = GetTile(i, j);

                    if (ourTile != null && !ourTile.bClipped)
                    {
                        if (!ourTile.IsEmpty())
                        {
                            foreach (dmActor theActor in ourTile.ContainedObjects())
                            {
                                if (theActor.ArchetypeName == "npc_retired_dungeonmans_innkeeper")
                                {
                                    theBarkeep = theActor as dmRetiredDungeonmansBartender;
                                }
                                else if (theActor.ArchetypeName == "npc_weaponsmith")
                                {
                                    merchant = theActor as dmShopkeeper;
                                }

                            }
                        }
                    }
                }
            }

            if(merchant != null)
            {
                // The shop is stocked for the hero's current level, and then each item from the
                // hero's inventory list is added as well.
                merchant.PrepareShopInventory(theGame, theGame.dungeonMans.iLevel);

                foreach( dmItem nextItem in theGame.dungeonMans.GetInventoryList())
                {
                    merchant.AddItemToInventoryList(nextItem);
                }
            }

            if(theBarkeep != null)
            {
                // The innkeeper takes the hero's sprite, sprite name and gender, and is named
                // "Innkeeper " followed by the hero's name.
                theBarkeep.sprite = theGame.dungeonMans.sprite;
                theBarkeep.spriteName = theBarkeep.sprite.Name;
                theBarkeep.Name = "Innkeeper " + theGame.dungeonMans.Name;
                theBarkeep.gender = theGame.dungeonMans.gender;
            }

            // The exit gateway sits at (0,0), in the clipped top row, and is not drawn. The cast
            // throws if the archetype is not a dmGateway.
            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            gatewayOutOfArea.Location.X = 0;
            gatewayOutOfArea.Location.Y = 0;
           
            AddObjectToTile(gatewayOutOfArea, 0, 0);
            gatewayOutOfArea.bDontDrawMe = true;

            // Changing this... again... to 18... too damn long.
            // Changing this to yield 20; some graphics overlap the dividing road via accident.
            // No guts, and this is less embarrassing... let's call it confirmed.
            for (int i = 18; i < (20); i++)
            {
                // This lays a road two tiles wide (x 18 and 19) from y 23 down to the last row, so
                // on the 30-tall map it covers rows 23 to 29.
                for (int j = 23 ; j < WorldSizeY; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_ROAD, true);
                }
            }

            AddTreesAroundTheTown();
            // (19, 27) lies on that road strip, so the hero starts on the road below the building.
            startLocation = new LocValue(19, 27);

            PostLoadMapCleanup(theGame);
        }

        public override void InitializeFromData(dmGame theGame)
        {
            // At the moment, this all starts with generic town stuff...
            base.InitializeFromData(theGame);

            // But we override some stuff here.
            iWorldSizeX = 30;
            // The size must be set here, after the base call and before InitializeWorld, so that
            // the world is built as 30x30.
            iWorldSizeY = 30;

            // We add exactly two tiles to the NW and SE.
            townNWCorner.X = 2;
            townNWCorner.Y = 2;

            // Integer halves of the size: 30 / 2 puts the centre at (15, 15).
            townCenter.X = iWorldSizeX / 2;
            townCenter.Y = iWorldSizeY / 2;

            // strTownName must already be set. GenerateWorld assigns it before calling this
            // method.
            InitializeWorld(iWorldSizeX, iWorldSizeY, strTownName, theGame);
        }


    }

    public class dmHallwayCrawler : dmCreature
    {
        public bool bTurnWallsIntoDoors;
        public float fCostMultiplierForExistingRoad;

        public dmHallwayCrawler()
        {
            bTurnWallsIntoDoors = false;
            fCostMultiplierForExistingRoad = 0.05f;
        }

        /// <summary>
        /// This path rule never adds cost; it only allows or forbids a tile. Clipped tiles, walls,
        /// TT_FLOOR tiles, closed doors and any object that blocks entry all return false. Every
        /// other tile passes at its base cost.
        /// </summary>
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped == true) return false;

            if (tile.IsWall() || tile.iTerrain == TerrainType.TT_FLOOR) return false;

            foreach (dmObject a in tile.ContainedObjects())
            {
                if ((a is dmDoor) && ((a as dmDoor).bOpen == false))
                {

                    return false;
                }

                if (a.bBlockTileEntry)                      
                {
                    return false;
                }
            }

            return (true);
        }
    }

    public class dmTownRoadBuilder : dmRoadBuilder
    {
        public dmTownRoadBuilder()
        {
            bTurnWallsIntoDoors = false;
            fCostMultiplierForExistingRoad = 0.1f;
        }

        /// <summary>
        /// Water stays passable but costs 50. Existing road returns early with a cost of 0.1. Walls
        /// are refused, and unlike the base rule, objects that block entry are not checked.
        /// </summary>
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped == true) return false;
            if (tile.iTerrain == TerrainType.TT_WATER) fExtraCost = 50.0f;
            
            if( tile.iTerrain == TerrainType.TT_ROAD)
            {
                fExtraCost = fCostMultiplierForExistingRoad;
                return (true);
            }

            if (tile.IsWall()) return false;

            return (true);
        }
    }
    //--------------------------------------------------------------------
    // dmOverworldArea: Overworld Data Class
    //--------------------------------------------------------------------
    public class dmOverworldArea : wgWorldData
    {
        // The list of the towns.
        public LinkedList<WorldTile> townList;

        /// <summary>
        /// LocValue is a struct here (its fields are assigned without new), so the increment below
        /// moves only the returned copy. townList.First is the town added last, because towns are
        /// added with AddFirst; the start is one tile east of it. With no list at all, the start is
        /// (10, 10).
        /// </summary>
        public override LocValue GetStartLocation(dmGateway entry)
        {
            LocValue theLoc;


            if (townList == null)
            {
                theLoc.X = 10;
                theLoc.Y = 10;
                return theLoc;
            }

            theLoc = townList.First.Value.Location;
            theLoc.X++;

            return theLoc;

        }

        //--------------------------------------------------------------------
        // GenerateWorld( dmGame theGame )
        //--------------------------------------------------------------------
        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            bAlwaysVisible = true;
            // first, default it all.
            for (int i = 0; i < iMaxTiles; i++)
            {

                worldTileData[i] = theGame.CreateTileFromArchetype("grass_tile");
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
            }

            for (int i = 0; i < iMaxTiles; i++)
            {

                if (GetTile(i).iTerrain == TerrainType.TT_MOUNTAIN)
                {
                    dmActor theMtn = theGame.SpawnActorFromArchetype("simple_mountain");
                    theMtn.Location.X = i % iWorldSizeX;
                    theMtn.Location.Y = i / iWorldSizeX;

                    AddObjectToTile(theMtn, theMtn.Location.X, theMtn.Location.Y);
                }
            }

            // Now, let's pick a few random places to put towns.
            // Remember, there's a five tile no-build band around the edge.

            townList = new LinkedList<WorldTile>();
            // Placement retries random spots until four towns exist. locFails counts tries since
            // the last success.
            int locCount = 0;
            int locFails = 0;
            List<string> strNextLevelList = new List<string>();

            while (locCount < 4)
            {
                bool bGoodLocation = true;
                // The random range keeps a 5-tile band clear on each edge: 5 + r % (width - 10).
                // With a width of 100 this gives 5 to 94.
                int myX = 5 + (dmUtilities.RandomInt() % (iWorldSizeX - 10));
                int myY = 5 + (dmUtilities.RandomInt() % (iWorldSizeY - 10));
                locFails++;

                // CHECK TO SEE IF THIS IS A GOOD PLACE FOR A TOWN...
                // If it's a mountain, try again.
                // If its surroundings are too mountainous, try again.

                if (locFails > 50)
                {
                    // I should destroy any mountains nearby. There was probably one in the way.
                    for (int i = -1; i < 2; i++)
                    {
                        
                        for (int j = -1; j < 2; j++)
                        {
                            foreach( dmActor nextActor in GetTile(myX + i, myY + j).ContainedObjects() )
                            {
                                if( (nextActor.ArchetypeName == "overworld_tree") || (nextActor.ArchetypeName == "simple_mountain") )
                                {
                                    nextActor.RemoveMeFromGame(theGame);

                                }
                            }
                        }
                    }
                }
                else
                {
                    // Check for nearby mountains.
                    for (int i = -1; i < 2; i++)
                    {
                        for (int j = -1; j < 2; j++)
                        {
                            // Any blocked tile in the 3x3 block around the spot rejects it.
                            if (IsTileBlocked(myX + i, myY + j))
                            {
                                bGoodLocation = false;
                            }
                        }
                    }

                    // Check for too-close-ness
                    if ((townList.Count > 0) && bGoodLocation )
                    {
                        foreach (WorldTile checkMe in townList)
                        {
                            // A spot closer than 20 to any existing town, as measured by
                            // DistanceFrom, is rejected.
                            if (DistanceFrom(checkMe.iTileID, GetTile(myX, myY).iTileID) < 20)
                            {
                                bGoodLocation = false;
                            }
                        }
                    }
                }

                if (bGoodLocation)
                {
                    dmGateway goToTown = (dmGateway)theGame.SpawnActorFromArchetype("simple_town");
                    goToTown.Location.X = myX;
                    goToTown.Location.Y = myY;

                    goToTown.levelName = theGame.GenerateTownName();
                    goToTown.saveName = goToTown.levelName.Replace(' ', '_');
                    goToTown.areaGenerationData = "town_generation_data";
                    townList.AddFirst(GetTile(myX, myY));

                    AddObjectToTile(goToTown, myX, myY);
                    // The town is registered with the gazetteer, together with the threat computed
                    // for its tile; the returned id is kept on the gateway.
                    goToTown.locationDataID = dmGazetteer.AddTownInfo(goToTown.levelName, "town_generation_data", goToTown.Location, DetermineThreatFromLocation(goToTown.Location) );

                    locFails = 0;

                    strNextLevelList.Add(goToTown.levelName);
                    locCount++;

                }

            }

            if (theGame.bOverworldRoadsHaveBeenGenerated == false)
            {
                // The town tiles are the endpoints given to the road builder.
                GenerateRoadsBetweenTiles(townList, theGame);

                theGame.bOverworldRoadsHaveBeenGenerated = true;
            }
            else
            {
                // If we're already generated, the above function should have already saved our
                // road list... so we can just turn all the tiles on that list into roads.

                foreach (int tileID in theGame.overworldRoadTileList)
                {
                    TurnTileToRoad(tileID, theGame);
                }
            }

            // This runs after all towns are placed, because it walks townList.
            CleanUpGatewayTiles();
        }

        public void CleanUpGatewayTiles()
        {
            foreach (WorldTile tileX in this.townList)
            {
                foreach (dmObject theObject in tileX.ContainedObjects())
                {
                    // The exact type test skips subclasses of dmGateway. Each matching gateway
                    // gets neighbours 0 to 7 from GetTileNeighbor.
                    if (theObject.GetType() == typeof(dmGateway))
                    {
                        dmGateway theGoUp = (dmGateway)theObject;

                        for (int i = 0; i < 8; i++)
                        {
                            theGoUp.adjacentTiles[i] = GetTileNeighbor(tileX, i);
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Threat is baseThreat plus a wilderness bonus plus two corner bonuses, raised to any
        /// gateway's nextAreaThreat on the tile; an off-map tile gives -1. Worked example:
        /// baseThreat 1, rank 30 (+3), x 35 ((35-20)/6 = 2), y 10 (0) gives 6, and a gateway asking
        /// for 8 makes the result 8.
        /// </summary>
        public override int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            int iThreat = baseThreat;
            WorldTile myTile = GetTile(xLoc, yLoc);

            if (myTile == null) return -1;
            int iPassedDownThreat = 0;

            foreach (dmActor a in myTile.ContainedObjects())
            {
                if (a is dmGateway)
                {
                    iPassedDownThreat = (a as dmGateway).nextAreaThreat;
                }
            }

            // The brackets use a strict greater-than, so a rank of exactly 40 earns +4, not +5.
            if (myTile.iWildernessRank > 40)
            {
                iThreat += 5;
            }
            else if (myTile.iWildernessRank > 35)
            {
                iThreat += 4;
            }
            else if (myTile.iWildernessRank > 28)
            {
                iThreat += 3;
            }
            else if (myTile.iWildernessRank > 22)
            {
                iThreat += 2;
            }
            else if (myTile.iWildernessRank > 15)
            {
                iThreat++;
            }

            int cornerFactorX = (xLoc - 20); // 0- ~20ish

            if (cornerFactorX > 0)
            {
                // Integer division: x 25 gives 5/6 = 0, x 26 gives 1, and x 38 gives 3.
                cornerFactorX = cornerFactorX / 6;
            }
            else {
                cornerFactorX = 0; // 0-3 :-)
            }

            int cornerFactorY = (yLoc - 20); // 0- ~20ish

            if (cornerFactorY > 0)
            {
                cornerFactorY = cornerFactorY / 6;
            }
            else
            {
                cornerFactorY = 0; // 0-3 :-)
            }

            iThreat += cornerFactorX + cornerFactorY;

            return Math.Max(iThreat, iPassedDownThreat);
        }

        //--------------------------------------------------------------------
        // PostLoadMapCleanup
        //--------------------------------------------------------------------
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            // townList is refilled from every exact dmGateway found on the map, and then each
            // gateway is given its neighbours again.
            if (townList == null)
            {
                townList = new LinkedList<WorldTile>();
            }

            for (int i = 0; i < iMaxTiles; i++)
            {

                if (worldTileData[i].bExplored == true)
                {
                    // Tiles already explored are lit right away.
                    worldTileData[i].ChangeTileLighting(true);
                }

                // Just in case I have, for some reason, overworldgateways.
                foreach (dmObject theObject in worldTileData[i].ContainedObjects())
                {
                    if (theObject.GetType() == typeof(dmGateway))
                    {
                        townList.AddFirst(GetTile(theObject.Location));
                    }
                }
            }

            CleanUpGatewayTiles();
        }

        //--------------------------------------------------------------------
        // WriteToBinaryFile
        //--------------------------------------------------------------------
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            // This is the per-tile record layout that ReadFromBinaryFile expects: terrain as one
            // byte, the explored flag, then texture id and texCoords X and Y for mountain and
            // forest-mountain tiles only, then the wilderness rank.
            base.WriteToBinaryFile(ref w);

            w.Write(overworldName);
            w.Write(WorldSizeX);
            w.Write(WorldSizeY);

            for (int i = 0; i < worldTileData.Length; i++)
            {
                int tileResult = 0;

                WorldTile theTile = GetTile(i);

                tileResult = (ushort)theTile.iTerrain;

                w.Write((byte)tileResult);

                if (worldTileData[i].bExplored == true)
                {
                    w.Write(true);
                }
                else
                {
                    w.Write(false);
                }

                if (worldTileData[i].iTerrain == TerrainType.TT_MOUNTAIN || worldTileData[i].iTerrain == TerrainType.TT_FORESTMOUNTAIN)
                {
                    w.Write(theTile.iTextureID);
                    w.Write(theTile.texCoords.X);
                    w.Write(theTile.texCoords.Y);
                }

                w.Write(theTile.iWildernessRank);

            }
        }

        //--------------------------------------------------------------------
        // ReadFromBinaryFile
        //--------------------------------------------------------------------
        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, DungeonmansWorldVersions SavedVersion)
        {
            // this only lets us pull from the archetype list, which we need if we
            // want to use those functions.
            WorldTile placeHolderTile = theGame.GetTileArchetype("grass_tile");

            base.ReadFromBinaryFile(ref r, theGame, SavedVersion);

            overworldName = r.ReadString();

            int xSize = r.ReadInt32();
            int ySize = r.ReadInt32();

            InitializeWorld(xSize, ySize, "overworld", overworldName, theGame);

            int totalCount = xSize * ySize;

            for (int i = 0; i < totalCount; i++)
            {
                // The byte picks the archetype to rebuild the tile from. Both mountain kinds load
                // as "mountain_tile".
                byte terrainLabel = r.ReadByte();
                string strTileType = "";

                switch (terrainLabel)
                {
                    case (int) TerrainType.TT_PLAINS:
                        strTileType = "grass_tile";
                        break;
                    case (int) TerrainType.TT_ROAD:
                        strTileType = "grass_road";
                        break;
                    case (int) TerrainType.TT_WATER:
                        strTileType = "overworld_river";
                        break;
                    case (int) TerrainType.TT_MOUNTAIN:
                        strTileType = "mountain_tile";
                        break;
                    case (int) TerrainType.TT_FORESTMOUNTAIN:
                        strTileType = "mountain_tile";
                        break;
                    case (int) TerrainType.TT_FOREST:
                        strTileType = "overworld_forest";
                        break;
                    case (int) TerrainType.TT_BADLANDS:
                        strTileType = "badlands_tile";
                        break;
                    case (int) TerrainType.TT_BADLANDS_BUSTED_MOUNTAIN:
                        strTileType = "busted_badlands_tile";
                        break;
                    case (int) TerrainType.TT_CORRUPT_PLAINS:
                        strTileType = "corrupted_grass_tile";
                        break;
                    case (int) TerrainType.TT_CORRUPT_CRYSTAL:
                        strTileType = "corrupted_crystal_tile";
                        break;
                    case (int) TerrainType.TT_DESERT:
                        strTileType = "overworld_desert_tile";
                        break;
                    case (int) TerrainType.TT_SWAMP:
                        strTileType = "overworld_swamp_tile";
                        break;
                    case (int) TerrainType.TT_HALLWAY:
                    case (int) TerrainType.TT_DUNGEON_BASE:
                    case (int) TerrainType.TT_DUNGEON_EXPANSION_SEED:
                    case (int) TerrainType.TT_TREE:
                        // the above cases never are hit in the overworld.
                        break;
                        
                    default:
                        break;


                }

                worldTileData[i] = theGame.CreateTileFromArchetype(strTileType);

                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % xSize;
                worldTileData[i].Location.Y = i / xSize;

                // The forest-mountain terrain is restored before the texture check below. That
                // check reads the tile's terrain, so without this restore the texture fields the
                // writer saved would not be read.
                if (terrainLabel == (int)TerrainType.TT_FORESTMOUNTAIN)
                {
                    worldTileData[i].iTerrain = TerrainType.TT_FORESTMOUNTAIN;
                }
                // Line of sight is never restored from the save. Only explored tiles are marked
                // lit.
                worldTileData[i].bHasHeroLOS = false;

                worldTileData[i].bExplored = r.ReadBoolean();

                if (worldTileData[i].bExplored == true)
                {
                    worldTileData[i].bIsLit = true;
                }

                if (worldTileData[i].iTerrain == TerrainType.TT_MOUNTAIN || worldTileData[i].iTerrain == TerrainType.TT_FORESTMOUNTAIN)
                {
                    worldTileData[i].iTextureID = r.ReadInt32();
                    worldTileData[i].texCoords.X = r.ReadInt32();
                    worldTileData[i].texCoords.Y = r.ReadInt32();
                }

                worldTileData[i].iWildernessRank = r.ReadInt32();
                worldTileData[i].bIsInOverworld = true;
            }

            // genData always comes from "base_overworld" after a load.
            genData = (dmAreaData)theGame.GetNewGenerationDataArchetype("base_overworld");
        }

        //--------------------------------------------------------------------
        // Update( void )
        //--------------------------------------------------------------------
        public override void Update(GameTime gameTime, dmGame theGame )
        {
            bool bTestingMode;

            if (theGame.dungeonMans != null)
            {
                bTestingMode = theGame.dungeonMans.bDebugMode;
            }
            else
            {
                bTestingMode = false;
            }

            for (int i = 0; i < iMaxTiles; i++)
            {
                // A tile that is unexplored but now in the hero's line of sight goes through
                // OnTileExplored. Each tile's lighting then follows its explored flag, and its
                // brightness is set to full.
                if (worldTileData[i].bExplored == false)
                {
                    if (worldTileData[i].bHasHeroLOS == true)
                    {
                        OnTileExplored( worldTileData[i] );
                    }
                }

                worldTileData[i].ChangeTileLighting(worldTileData[i].bExplored);
                worldTileData[i].fBrightness = 1.0f;
            }


        }

        //--------------------------------------------------------------------
        // GetSightRadiusForMapType 
        //--------------------------------------------------------------------
        public override int GetSightRadiusForMapType()
        {
            // The overworld uses a sight radius of 6 tiles.
            return 6;
        }

        //--------------------------------------------------------------------
        // HandleDeadHero
        //--------------------------------------------------------------------
        public override void HandleDeadHero(dmHero victim, dmActor killer)
        {
            theGame.strEpitaph = "And so ends the journey of ^3" + theGame.strPlayerName + "^7 " + "the level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName + ", who set out to travel across the unknown wilds... but never returned.";
        }

        //--------------------------------------------------------------------
        // getDescriptionString
        //--------------------------------------------------------------------
        public override string GetDescriptionString()
        {
            return "the wild lands of " + theGame.strActiveWorldName;
        }

    }


    /// <summary>
    /// This is the general road-carving pathfinder. Its cost table, the terrain it may crush, and
    /// whether it turns walls into doors can all be tuned on the instance.
    /// </summary>
    public class dmRoadBuilder : dmCreature
    {
        public bool bTurnWallsIntoDoors;
        public List<TerrainType> terrainWeCanCrush;
        public float fBlockedTileCost;
        public bool bUseOverworldAdditionalDataForPathing;
        public float fCostMultiplierForExistingRoad;

        public dmRoadBuilder()
        {
            bTurnWallsIntoDoors = false;
            fCostMultiplierForExistingRoad = 0.1f;

            terrainWeCanCrush = new List<TerrainType>();
            fBlockedTileCost = 5.0f;
        }

        public override int MaxPathfindingTries()
        {
            // This caps the pathfinding search at 65536 (2^16) tries.
            return 65536;
        }

        /// <summary>
        /// Only clipped tiles are refused; every other tile passes, with a cost. Existing road
        /// returns early at the road cost. Otherwise the cost comes either from iAdditionalData
        /// times 0.1 (40 gives 4.0) or from the terrain table. Later steps replace the cost rather
        /// than add to it, so a forest tile holding a blocking object costs 5, not 6.5.
        /// </summary>
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped == true) return false;
            
            if( tile.iTerrain == TerrainType.TT_ROAD)
            {
                fExtraCost = fCostMultiplierForExistingRoad;

                return (true);
            }

            // bUseOverworldAdditionalDataForPathing is never set by the constructor, so it starts
            // false.
            if (bUseOverworldAdditionalDataForPathing == true)
            {
                fExtraCost = (float)tile.iAdditionalData * 0.1f;
            }
            else
            {
                if (tile.iTerrain == TerrainType.TT_CORRUPT_PLAINS || tile.iTerrain == TerrainType.TT_DESERT)
                {
                    // A cost of 99999 makes these tiles a last resort, not a hard block.
                    fExtraCost = 99999.0f;
                }
                else if (tile.iTerrain == TerrainType.TT_SWAMP)
                {
                    // Swamp and mountain costs are drawn again on every query, so the same tile
                    // can price differently on different calls.
                    fExtraCost = 3.0f + ((float)dmUtilities.RandomDouble() * 10.0f);
                }
                else if (tile.iTerrain == TerrainType.TT_WATER)
                {
                    fExtraCost = 50.0f;
                }
                else if (tile.iTerrain == TerrainType.TT_MOUNTAIN || tile.iTerrain == TerrainType.TT_BADLANDS)
                {
                    fExtraCost = 3.0f + ((float)dmUtilities.RandomDouble() * 500.0f);
                }
                else if (tile.iTerrain == TerrainType.TT_FOREST)
                {
                    fExtraCost = 1.5f;
                }
            }

            // Terrain the builder may crush returns at once with its terrain cost and skips the
            // wall and object checks below.
            foreach (TerrainType type in terrainWeCanCrush)
            {
                if (tile.iTerrain == type)
                {
                    return (true);
                }
            }

            // Walls cost a flat 10 when they may be turned into doors. Otherwise any object that
            // blocks entry sets the cost to fBlockedTileCost, which is 5 by default.
            if ((tile.IsWall()) && (bTurnWallsIntoDoors == true))
            {
                fExtraCost = 10.0f;
            }
            else
            {
                foreach (dmObject o in tile.ContainedObjects())
                {
                    if (o.bBlockTileEntry == true) fExtraCost = fBlockedTileCost;
                }
            }

            return (true);
        }
    }
}
