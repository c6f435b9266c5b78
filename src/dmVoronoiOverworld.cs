/*
 * Generates and runs the overworld map. GenerateWorld builds everything from a seed in a fixed
 * order: Voronoi terrain zones, random border growth, a water rim and rivers, then the academy,
 * towns, fixed and random dungeons, roads, roadblocks, camps and mountain clumps, registering each
 * site with dmGazetteer. Later steps read what earlier ones leave behind: seed lists feed rivers,
 * tile-ID lists feed clumping, iAdditionalData weights feed roads, and townList feeds spacing and
 * wilderness ranks. During play, EndOfHeroTurnUpdate uses wilderness ranks to time encounters,
 * which SpawnRandomEncounterAtLocation and CheckForReadTheSkyEncounter turn into dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using static DungeonMans.dmUtilities;


namespace DungeonMans
{
    /// <summary>
    /// The tile-ID and name lists held below are created at the start of GenerateWorld and filled
    /// during it.
    /// </summary>
    public class dmVoronoiOverworld : dmOverworldArea
    {
        /// <summary>
        /// Caps on seeds per Voronoi pass. The constants are also reused elsewhere:
        /// MAX_MOUNTAIN_ZONES (40) sets how many random dungeons GenerateWorld places, serves as a
        /// percent threshold, and times 25 gives the port-town try limit. MAX_FOREST_ZONES (100) is
        /// a squared-distance spacing between towns and, divided by 4, a coordinate threshold.
        /// MAX_DESERT_ZONES (10) appears as a coordinate, a distance, a threat value, a modulus and
        /// a message slot.
        /// </summary>
        public const int MAX_MOUNTAIN_ZONES = 40;
        public const int MAX_WATER_ZONES = 450;
        public const int MAX_FOREST_ZONES = 100;
        public const int MAX_DESERT_ZONES = 10; 


        /// <summary>
        /// Zones of the most recent GenerateVoronoiZones pass. Each call replaces the array, so
        /// after GenerateWorld it holds only the forest zones.
        /// </summary>
        public VoronoiZone[] vorZones;
        /// <summary>
        /// Anchor points per terrain, indexed by (int)TerrainType with 42 slots, so every terrain
        /// used as an index must be below 42. A terrain's list is created fresh by its Voronoi pass
        /// and receives only the seeded zones that took that terrain. The mountain list also gains
        /// the wall tiles, and the water list gains the rim tiles converted at the map edge. River
        /// generation picks its start and end lakes from the water list.
        /// </summary>
        private List<LocValue>[] seedLocationsByTerrain;
        /// <summary>
        /// Twenty status lines. Each stage writes its own slot: 0 title, 1 tile creation, 2 to 4
        /// the Voronoi passes, 5 and 6 terrain growth, 7 and 8 rivers and finalizing, 9 and 10
        /// later stages, 11 mountain clumps. The whole array is handed to
        /// theGame.strWorldGenMessages after updates.
        /// </summary>
        private string[] strGenerationMessages;
        /// <summary>
        /// Names of towns created by GeneratePortTown and GenerateSimpleTown, in creation order.
        /// </summary>
        private List<string> strTownNames;
        /// <summary>
        /// Plains tiles with at least three water neighbours, collected in the finalizing pass.
        /// GeneratePortTown draws from this list and GenerateSimpleTown avoids it.
        /// </summary>
        List<int> portTownTileIDs;
        List<int> caveTileIDs;

        /// <summary>
        /// Tile IDs that were mountain or forest after the finalizing pass. The clump passes and
        /// MakeBadlands pick from these lists. MakeForestMountainClumps removes the tiles it
        /// converts, and TurnTileToRoad removes tiles that become road.
        /// </summary>
        List<int> mountainTileIDs;
        List<int> forestTileIDs;

        public LocValue lastHeroLocation;

        /// <summary>
        /// Name string identifying this world type; it matches the class name.
        /// </summary>
        public override string GetWorldArchetype()
        {
            return "dmVoronoiOverworld";
        }

        /// <summary>
        /// Pathfinding try limit this area reports to the base class.
        /// </summary>
        protected override int MaxPathfindingTries()
        {
            return 10000;
        }

        public override bool enforceLOS()
        {
           return false;
        }

        /// <summary>
        /// Builds the whole overworld from WorldGenSeed, and the order of steps matters. Terrain
        /// must exist before rivers and towns are placed. The gazetteer entries registered with
        /// null tiles must exist before the fortress gateway looks its entry up by name.
        /// iAdditionalData weights must be set before roads are built. Roads and dungeons must be
        /// placed before the clump passes, whose emptiness tests then see the new gateways.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            // Seeding happens before any random draw below.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            // These lists are rebuilt on every call, so a regenerated world does not inherit
            // entries from a previous one.
            this.portTownTileIDs = new List<int>();
            this.caveTileIDs = new List<int>();
            this.mountainTileIDs = new List<int>();
            this.forestTileIDs = new List<int>();
            this.strTownNames = new List<string>();
            this.townList = new LinkedList<WorldTile>();

            this.genData = (dmAreaData)theGame.GetNewGenerationDataArchetype(strGenData);

            //First set all tiles to grassland
            strGenerationMessages = new string[20];
            for(int i=0; i<strGenerationMessages.Length; i++)
            {
                strGenerationMessages[i] = "";
            }
            strGenerationMessages[0] = "Generating High Adventure!";

            // Creates every tile from the grass archetype and derives its coordinates from its
            // index in row-major order: with iWorldSizeX 80, tile 165 is at X 5, Y 2. Progress
            // runs from 0 to 9 over this loop.
            for (int i = 0; i < iMaxTiles; i++)
            {
                this.worldTileData[i] =  theGame.CreateTileFromArchetype("grass_tile");
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % this.iWorldSizeX;
                worldTileData[i].Location.Y = i / this.iWorldSizeX;
                worldTileData[i].bIsInOverworld = true;
                strGenerationMessages[1] = "Creating tile " + i.ToString() + " / " + iMaxTiles.ToString() + "...";
                theGame.strWorldGenMessages = strGenerationMessages;
                theGame.iThreadCompleteNumber = (int)(10f * (float)((float)i / (float)this.iMaxTiles));
            }

            strGenerationMessages[1] = "Base tile layout COMPLETE";
            // Terrain slots are created by GenerateVoronoiZones. The three passes that follow run
            // in the order mountain, water, forest, and a tile claimed by an earlier pass is
            // skipped by later ones, so mountains take precedence over water and water over
            // forest. For a non-negative RandomInt(), the iChance arguments 1, 1 and 4 give each
            // non-first seed a 1 in 10, 1 in 10 or 4 in 10 chance of carrying the terrain.
            this.seedLocationsByTerrain = new List<LocValue>[42];

            //Now do voronoi for mountains
            GenerateVoronoiZones(MAX_MOUNTAIN_ZONES, TerrainType.TT_MOUNTAIN,  1, 2,  theGame,  new Vector2(0, iWorldSizeX), new Vector2(0, iWorldSizeY));
            theGame.iThreadCompleteNumber = 15;
            //Do water
            GenerateVoronoiZones(MAX_WATER_ZONES, TerrainType.TT_WATER, 1, 3, theGame,  new Vector2(0, iWorldSizeX), new Vector2(0, iWorldSizeY));
            theGame.iThreadCompleteNumber = 20;
            //And forest
            GenerateVoronoiZones(MAX_FOREST_ZONES, TerrainType.TT_FOREST, 4, 4, theGame,  new Vector2(0, iWorldSizeX), new Vector2(0, iWorldSizeY));
            theGame.iThreadCompleteNumber = 25;

            //This part randomly grows forest, mountain, and water tiles to smooth out the edges
            //The array is the relative spread/growth chance for various terrains
            const int iMammami = 42;
            // Growth weights indexed by TerrainType; a terrain with no entry stays at 0 and gains
            // no expansion chance. The scan below adds a tile's weight once per neighbour of a
            // different terrain, so a mountain tile with two foreign neighbours gets 0.65 + 0.65 =
            // 1.3 added, a chance above 1.
            float[] terrGrowths = new float[iMammami];
            terrGrowths[(int)TerrainType.TT_MOUNTAIN] = 0.65f;
            terrGrowths[(int)TerrainType.TT_FOREST] = 0.25f;
            terrGrowths[(int)TerrainType.TT_WATER] = 0.25f;
            terrGrowths[(int)TerrainType.TT_BADLANDS] = 1.15f;
            terrGrowths[(int)TerrainType.TT_MPORT] = 0.65f;
            terrGrowths[(int)TerrainType.TT_CORRUPT_CRYSTAL] = 1.45f;
            terrGrowths[(int)TerrainType.TT_DESERT] = 0.85f;


            // Lays an L-shaped mountain wall. This loop covers columns 48 to 52 from row 48 to the
            // bottom edge, and the next loop covers rows 48 to 52 from column 48 to the right
            // edge. Each wall location is removed from whichever seed lists held it and added to
            // the mountain list, so no location sits in two terrain lists.
            for (int i = 48; i < 53; i++)
            {
                for (int j = 48; j < WorldSizeY; j++)
                {
                    LocValue v = new LocValue(i, j);
                    this.GetTile(i, j).iTerrain = TerrainType.TT_MOUNTAIN;
                    for(int k = 0; k < seedLocationsByTerrain.Length; k++)
                    {
                        if(seedLocationsByTerrain[k] != null && (seedLocationsByTerrain[k].Contains(v))){
                            seedLocationsByTerrain[k].Remove(v);
                        }
                    }
                    seedLocationsByTerrain[(int)TerrainType.TT_MOUNTAIN].Add(v);
                }
            }
            for (int j = 48; j < 53; j++)
            {
                for (int i = 48; i < WorldSizeX; i++)
                {
                    LocValue v = new LocValue(i, j);
                    this.GetTile(i, j).iTerrain = TerrainType.TT_MOUNTAIN;
                    for (int k = 0; k < seedLocationsByTerrain.Length; k++)
                    {
                        if (seedLocationsByTerrain[k] != null && (seedLocationsByTerrain[k].Contains(v)))
                        {
                            seedLocationsByTerrain[k].Remove(v);
                        }
                    }
                    seedLocationsByTerrain[(int)TerrainType.TT_MOUNTAIN].Add(v);
                }
            }

            // A 12 by 12 badlands block at columns and rows 68 to 79, inside the area the wall
            // bounds. The Dread Spire gateway is placed at (72, 72) within it later.
            for (int j = 68; j < 80; j++)
            {
                for (int i = 68; i < 80; i++)
                {
                    this.GetTile(i, j).iTerrain = TerrainType.TT_BADLANDS;
                }
            }

            
            // Collects every non-plains tile as a growth source. Each source adds its terrain
            // weight to fVoronoiExpansionChance once for every neighbour of a different terrain,
            // checking every second compass value from CD_N to CD_NW. Tiles whose checked
            // neighbours all share their terrain gain nothing from this scan. Progress runs from
            // 25 toward 45 here.
            List<int> terrainGrowthTiles = new List<int>();
            for (int i = 0; i< iMaxTiles; i++)
            {
                strGenerationMessages[5] = "Testing for terrain growth tiles " + i.ToString() + " / " + iMaxTiles.ToString() + "...";
                theGame.strWorldGenMessages = strGenerationMessages;
                if (worldTileData[i].iTerrain != TerrainType.TT_PLAINS)
                {
                    for (int k = (int)CompassDirection.CD_N; k <= (int)CompassDirection.CD_NW; k+=2)
                    {
                        WorldTile neighbor = GetTileNeighbor(worldTileData[i], (CompassDirection)k);
                        if (neighbor != null && neighbor.iTerrain != worldTileData[i].iTerrain)
                        {
                            worldTileData[i].fVoronoiExpansionChance += terrGrowths[(int)(worldTileData[i].iTerrain)];
                        }
                    }
                    terrainGrowthTiles.Add(i);
                    theGame.iThreadCompleteNumber = (int)(25 + 20f*(float)((float)i/ (float)iMaxTiles));
                }
            }

            strGenerationMessages[5] = "Growth list filled";

            // Processes the growth list as a queue. The front tile rolls once per direction
            // against its expansion chance, and each neighbour it converts takes its terrain and a
            // chance equal to the parent's chance scaled by RandomDouble(). A converted neighbour
            // rejoins the end of the list only while that chance is at least 0.05, so chains
            // shrink as they spread. For example, 0.6 scaled by 0.3 gives 0.18 and is queued
            // again, while 0.18 scaled by 0.2 gives 0.036 and stops.
            while(terrainGrowthTiles.Count > 0)
            {
                strGenerationMessages[6] = "Expanding terrains: " + terrainGrowthTiles.Count.ToString() + " remain...";
                theGame.strWorldGenMessages = strGenerationMessages;
                // Remove deletes the first matching value, which is the front entry just read.
                int growTileID = terrainGrowthTiles[0]; terrainGrowthTiles.Remove(growTileID);
                for (int i = (int)CompassDirection.CD_N; i <= (int)CompassDirection.CD_NW; i += 2)
                {
                    WorldTile neighbor = GetTileNeighbor(worldTileData[growTileID], (CompassDirection)i);
                    // Blocking rules: nothing spreads off the map or onto corrupt crystal, and
                    // corrupt plains can be taken over only by corrupt crystal.
                    bool bAbleToRandomlyGrow = true;
                    if(neighbor == null)
                    {
                        bAbleToRandomlyGrow = false;
                    }
                    else if(neighbor.iTerrain == TerrainType.TT_CORRUPT_CRYSTAL)
                    {
                        bAbleToRandomlyGrow = false;
                    }
                    else if(worldTileData[growTileID].iTerrain != TerrainType.TT_CORRUPT_CRYSTAL && neighbor.iTerrain == TerrainType.TT_CORRUPT_PLAINS)
                    {
                        bAbleToRandomlyGrow = false;
                    }

                    if(bAbleToRandomlyGrow && dmUtilities.RandomDouble() < worldTileData[growTileID].fVoronoiExpansionChance)
                    {
                        neighbor.iTerrain = worldTileData[growTileID].iTerrain;
                        neighbor.fVoronoiExpansionChance = worldTileData[growTileID].fVoronoiExpansionChance * (float)dmUtilities.RandomDouble();
                        //Add it back onto the list if the random expansion is more than a specific amount
                        if(neighbor.fVoronoiExpansionChance >= 0.05f)
                        {
                            terrainGrowthTiles.Add(neighbor.iTileID);
                        }
                    }
                }
            }

            theGame.iThreadCompleteNumber = 65;

            strGenerationMessages[6] = "Expansion COMPLETE";
            theGame.strWorldGenMessages = strGenerationMessages;


            //Cut down the island via the edges to ensure we have a solid boundary
            for (int i = 0; i < iWorldSizeX; i++)
            {
                // Only tiles within 5 of an edge are considered, and each becomes water with a
                // chance set by max, the larger of its X and Y offsets from the centre. With
                // iWorldSizeX 100 the centre is 50. Columns 0 and 1 (offsets 50 and 49) always
                // convert, column 2 (48) converts at 0.7, column 3 (47) at 0.4, and columns 4 and
                // 5 (46 and 45) at 0.2.
                for(int j = 0; j < iWorldSizeY; j++)
                {
                    if (i <= 5 || i >= this.WorldSizeX - 5 || j <= 5 || j >= this.WorldSizeY - 5)
                    {
                        int dist1 = System.Math.Abs(iWorldSizeX/2 - i);
                        int dist2 = System.Math.Abs(iWorldSizeY/2 - j);
                        int max = System.Math.Max(dist1, dist2);
                        float chanceToConvert = 0;
                        if(max >= iWorldSizeX/2 - 1)
                        {
                            chanceToConvert = 1.0f;
                        }
                        else if(max == iWorldSizeX / 2 - 2)
                        {
                            chanceToConvert = 0.7f;
                        }
                        else if(max == iWorldSizeX / 2 - 3)
                        {
                            chanceToConvert = 0.4f;
                        }
                        else if(max >= iWorldSizeX / 2 - 5)
                        {
                            chanceToConvert = 0.2f;
                        }

                        if(dmUtilities.RandomDouble() <= chanceToConvert)
                        {
                            this.ChangeTileToArchetype(i, j, TerrainType.TT_WATER, false);
                            // Rim tiles join the water seed list, so rivers may start or end at
                            // the coast.
                            this.seedLocationsByTerrain[((int)TerrainType.TT_WATER)].Add(new LocValue(i, j));
                        }
                    }
                }
            }

            theGame.iThreadCompleteNumber = 70;

            //Generate much rivers!
            int iMaxRivers = 20 + dmUtilities.RandomInt() % 21;
            // For a non-negative RandomInt(), iMaxRivers is 20 to 40. The failure budget is its
            // square, for example 900 for 30 rivers, and it is only spent when a lake has no
            // partner.
            int iRiverGenerationTries = iMaxRivers*iMaxRivers;
            for(int i = 0; i < iMaxRivers && iRiverGenerationTries > 0; i++)
            {
                strGenerationMessages[7] = "Attempting River Generation: " + i.ToString() + "/" + iMaxRivers.ToString() + "...";
                //Find the lakes one by one
                int targetLake = dmUtilities.RandomInt() % seedLocationsByTerrain[(int)TerrainType.TT_WATER].Count;

                strGenerationMessages[8] = "Searching for good match for for lake #" + targetLake.ToString() + "...";
                theGame.strWorldGenMessages = this.strGenerationMessages;

                //Find the lake that is closest to it (and located to SOUTH!)
                float maxDistance = float.MaxValue;
                int closestLake = -1;
                // Keeps the nearest other water seed whose Y is not less than the target's.
                // maxDistance holds the smallest squared distance found so far.
                for (int j = 0; j < seedLocationsByTerrain[(int)TerrainType.TT_WATER].Count; j++)
                {
                    if(j != targetLake && seedLocationsByTerrain[(int)TerrainType.TT_WATER][j].Y >= seedLocationsByTerrain[(int)TerrainType.TT_WATER][targetLake].Y)
                    {
                        LocValue dist = seedLocationsByTerrain[(int)TerrainType.TT_WATER][j];
                        if (dist.SquareDistanceFrom(seedLocationsByTerrain[(int)TerrainType.TT_WATER][targetLake]) < maxDistance)
                        {
                            dist = seedLocationsByTerrain[(int)TerrainType.TT_WATER][j];
                            maxDistance = dist.SquareDistanceFrom(seedLocationsByTerrain[(int)TerrainType.TT_WATER][targetLake]);
                            closestLake = j;
                        }
                    }
                }

                if(closestLake == -1)
                {
                    // No seed lies level with or south of this lake. The counter is stepped back
                    // so the attempt repeats with a new random lake, and one unit of the failure
                    // budget is spent; the loop ends once the budget reaches zero.
                    i--; iRiverGenerationTries--; continue;
                }
                else
                {

                    // The builder is passed to FindBestPath as the pathing creature, and the same
                    // creature then goes to GenerateTerrainAlongPath to lay water along the
                    // result. A lake pair with no path produces no river but still counts towards
                    // iMaxRivers.
                    dmCreature riverMaker = new dmOverworldRiverBuilder();

                    WorldTile fromTile = GetTile(seedLocationsByTerrain[(int)TerrainType.TT_WATER][targetLake]);
                    WorldTile toTile = GetTile(seedLocationsByTerrain[(int)TerrainType.TT_WATER][closestLake]);

                    strGenerationMessages[8] = "Generating river from lake #" + targetLake.ToString() + " to " + closestLake.ToString();
                    theGame.strWorldGenMessages = this.strGenerationMessages;

                    bool hasPath = this.FindBestPath(fromTile, toTile, riverMaker, true);

                    if (hasPath)
                    {
                        GenerateTerrainAlongPath(riverMaker, theGame, true, TerrainType.TT_WATER);
                    }

                    // Progress moves from 70 towards 80 over the rivers.
                    theGame.iThreadCompleteNumber = (int)(70 + 10f*(float)((float)i/(float)iMaxRivers));
                }
            }

            strGenerationMessages[7] = "River generation COMPLETE";
            theGame.strWorldGenMessages = this.strGenerationMessages;

            //Clear a ring of plains around the academy site
            WorldTile sand = GetTile(MAX_DESERT_ZONES, MAX_DESERT_ZONES);

            // Sweeps an angle from 0 to about 6.28 radians in steps of 0.05, about 126 rays. Along
            // each ray it draws a plains line from (10, 10) to the point 5 tiles away, clearing a
            // disc of radius 5 around the academy site. A null ray end makes GenerateWorld return
            // at this point, so no later step runs.
            for (float circle = 0; circle <= 2 * 3.14f; circle += 0.05f)
            {
                Vector2 target = new Vector2(0, 1);
                target = dmUtilities.RotateVector(target, circle);
                target *= 5.0f;
                WorldTile circleTile = this.GetTile(sand.Location + target);

                if(circleTile == null)
                {
                    return;
                }

                this.ConvertLineToTerrain(sand, circleTile, TerrainType.TT_PLAINS, 1);
            }

            
            
            //Generate the academy, or its ruins
            dmGateway academyEntrance = null;
            // When dmGazetteer.bIronmansMode is set, GenerateAcademyRuins supplies the gateway;
            // otherwise an academy gateway is spawned at (10, 10) and its gazetteer entry is
            // created. Either way academyEntrance is dereferenced just below and again for
            // wilderness ranks.
            if (dmGazetteer.bIronmansMode)
            {
                academyEntrance = GenerateAcademyRuins();
            }
            else
            {
                academyEntrance = (dmGateway)theGame.SpawnActorFromArchetype("overworld_academy");
                academyEntrance.Location = new LocValue(MAX_DESERT_ZONES, MAX_DESERT_ZONES);
                academyEntrance.iDestinationFloor = 1;
                academyEntrance.levelName = "The Dungeonmans Academy";
                // The save name is the level name with spaces turned into underscores, giving
                // The_Dungeonmans_Academy.
                academyEntrance.saveName = academyEntrance.levelName.Replace(' ', '_');
                academyEntrance.areaGenerationData = "academy_data";
                academyEntrance.worldArchetypeToLoad = "dmAcademy";
                academyEntrance.direction = GatewayDirection.down;
                int id = dmGazetteer.GenerateDungeonEntryForLocation(this.GetTile(academyEntrance.Location), 1,
                    "academy_data", "The Dungeonmans Academy", 9998881, null);
            }
            WorldTile academyTile = GetTile(academyEntrance.Location);
            AddObjectToTile(academyEntrance, academyTile);
            academyTile.iTerrain = TerrainType.TT_PLAINS;


            

            //Generate a little scrobold warren nearby - the birthplace of all true dungeonmans
            dmGateway baseGateway = PlaceAreaEntranceForDataType(GetTile(13, MAX_DESERT_ZONES).iTileID, "scrobold_warren");
            // The two starter dungeons sit on row 10 at columns 13 and 16, east of the academy.
            // Each stores its gazetteer entry ID in locationDataID and has its tile forced to
            // plains. Column 13 lies inside the cleared disc; column 16 lies outside it, and its
            // neighbours are cleared separately below.
            baseGateway.iDestinationFloor = 1;
            baseGateway.levelName = "Convenient Scrobold Warren";
            baseGateway.saveName = baseGateway.levelName.Replace(' ', '_');
            baseGateway.areaGenerationData = "scrobold_warren";
            baseGateway.nextAreaThreat = 1;
            baseGateway.direction = GatewayDirection.down;
            int warrenDataEntryID = dmGazetteer.GenerateDungeonEntryForLocation
                (this.GetTile(baseGateway.Location), 1, "scrobold_warren", "Convenient Scrobold Warren", 10000);
            baseGateway.locationDataID = warrenDataEntryID;
            WorldTile closestTo36 = GetTile(baseGateway.Location);
            AddObjectToTile(baseGateway, closestTo36);
            closestTo36.iTerrain = TerrainType.TT_PLAINS;

            //Ookfells
            baseGateway = PlaceAreaEntranceForDataType(GetTile(16, MAX_DESERT_ZONES).iTileID, "standard_dungeon_a");
            baseGateway.iDestinationFloor = 1;
            baseGateway.levelName = "The Ookfells";
            baseGateway.saveName = baseGateway.levelName.Replace(' ', '_');
            baseGateway.areaGenerationData = "standard_dungeon_a";
            baseGateway.nextAreaThreat = 1;
            baseGateway.direction = GatewayDirection.down;
            warrenDataEntryID = dmGazetteer.GenerateDungeonEntryForLocation
                (this.GetTile(baseGateway.Location), 1, "standard_dungeon_a", "The Ookfells", 10002);
            baseGateway.locationDataID = warrenDataEntryID;
            closestTo36 = GetTile(baseGateway.Location);
            AddObjectToTile(baseGateway, closestTo36);
            closestTo36.iTerrain = TerrainType.TT_PLAINS;

            //Clear the tiles around the Ookfells
            for (CompassDirection direction = CompassDirection.CD_N;
                direction < CompassDirection.CD_TOTAL;
                direction++)
            {
                // Every neighbour of (16, 10) lies inside the map, so each lookup finds a tile.
                WorldTile next = this.GetTileNeighbor(closestTo36, direction);
                next.iTerrain = TerrainType.TT_PLAINS;
            }


            // The starting town is forced to (10, 14), four rows south of the academy. As a
            // townList entry it takes part in road building and in the spacing checks for later
            // random towns.
            WorldTile townTile = this.GetTile(10, 14);
            GenerateSimpleTown(theGame, townTile);
            townTile.iTerrain = TerrainType.TT_PLAINS;
                
            //Next, the entries for the mountain fortresses and dreadspire 

            //Dread Spire 1
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "dreadspire_boss_tunnel_a", "Dread Spire - Astrolarium Descent", 20001);
            // These calls register fixed dungeon levels with the gazetteer under set IDs and
            // threat levels without placing anything on the map, since the tile is null. The Dread
            // Spire levels and the two space lairs use threat 15 or 16, and the Mountain Fortress
            // levels use 10 or 11, passed through MAX_DESERT_ZONES.
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "dreadspire_boss_tunnel_b", "Dread Spire - Conquest Descent", 20002);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "dreadspire_boss_tunnel_c", "Dread Spire - Crystal Charnel Descent", 20003);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "dreadspire_boss_tunnel_d", "Dread Spire - Menagerie Descent", 20004);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "dreadspire_boss_hub_a", "Dread Spire - Astrolarium", 20011);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "dreadspire_boss_hub_b", "Dread Spire - Conquest", 20012);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "dreadspire_boss_hub_c", "Dread Spire - Crystal Charnel", 20013);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "dreadspire_boss_hub_d", "Dread Spire - Menagerie", 20014);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 16, "dreadspire_sanctum_ascent", "Dread Spire - Sanctum Ascent", 20020);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 16, "dreadspire_sanctum", "Dread Spire - Sanctum", 20021);
            // The fortress gateway below finds the Mountain Fortress West entry by this exact
            // name, so this registration must stay ahead of that lookup and the name must match.
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_external_empty", "Mountain Fortress West", 30000);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES+1, "mountain_fortress_external_empty", "Mountain Fortress East", 30001);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_internal_empty", "Mountain Fortress - Barracks" , 30010);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_internal_empty", "Mountain Fortress - Armory", 30011);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_internal_empty", "Mountain Fortress - Transit", 30012);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_internal_empty", "Mountain Fortress - Lounge", 30013);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_internal_empty", "Mountain Fortress - Headquarters", 30014);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_internal_empty", "Mountain Fortress - Throne Room", 30015);

            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_cave_empty", "Mountain Fortress - Cavern", 30020);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_cave_empty", "Mountain Fortress - Alcove", 30021);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_cave_empty", "Mountain Fortress - Grotto", 30022);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_cave_empty", "Mountain Fortress - Subterrane", 30023);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_cave_empty", "Mountain Fortress - Hideyhole", 30024);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_skybridge", "Mountain Fortress - Skybridge", 30101);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_internal_empty", "Mountain Fortress - Arena", 30102);
            dmGazetteer.GenerateDungeonEntryForLocation(null, MAX_DESERT_ZONES, "mountain_fortress_skybridge", "Mountain Fortress - Final Ascent", 30104);

            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "space_lair", "Amaranth Horizon", 66665, null);
            dmGazetteer.GenerateDungeonEntryForLocation(null, 15, "space_lair", "Amaranth Paradox", 66666, null);

            // The cathedral gateway sits at (72, 72), inside the badlands block, and
            // GenerateRoadsBetweenTiles later links it to the fortress. It names a handmade map
            // and entry object to load.
            LocValue dspireLoc = new LocValue(72, 72);
            dmGateway dreadSpireGateway = PlaceAreaEntranceForDataType(GetTile(dspireLoc).iTileID, "dread_purple_dungeon");
            dreadSpireGateway.iDestinationFloor = 1;
            dreadSpireGateway.levelName = "Dread Spire - Cathedral";
            dreadSpireGateway.saveName = "dread_spire_-_cathedral";
            dreadSpireGateway.areaGenerationData = "dread_purple_dungeon";
            dreadSpireGateway.nextAreaThreat = 15;
            dreadSpireGateway.direction = GatewayDirection.down;
            dreadSpireGateway.Location = dspireLoc;
            dreadSpireGateway.strHandmadeMapToLoad = "dreadspire_lobby";
            dreadSpireGateway.strHandmadeEntryObject = "dreadspire_stairs_to_overworld_from_lobby";
            dreadSpireGateway.bDreadSpireOverworldGateway = true;
            int cathedralDataEntryID = dmGazetteer.GenerateDungeonEntryForLocation
                (this.GetTile(dreadSpireGateway.Location), 15, "dread_purple_dungeon", "Dread Spire - Cathedral", 10001);
            dreadSpireGateway.locationDataID = cathedralDataEntryID;
            AddObjectToTile(dreadSpireGateway, dreadSpireGateway.Location.X, dreadSpireGateway.Location.Y);

            //Go around the fort and clear out all land around it
            LocValue mtFortressLoc = new LocValue(49, 49);
            // Flattens the 5 by 5 block around the fortress at (49, 49), the corner of the
            // mountain wall, into badlands. Each tile is marked bUsedInClump, so
            // SuitableForClumpingAsThisTerrain rejects it and MakeBadlands leaves it alone.
            for (int i = mtFortressLoc.X - 2; i <= mtFortressLoc.X + 2; i++)
            for (int j = mtFortressLoc.Y - 2; j <= mtFortressLoc.Y +2; j++)
            {
                WorldTile challengeFortressFlat = GetTile(i, j);
                challengeFortressFlat.bUsedInClump = true;
                challengeFortressFlat.iTerrain = TerrainType.TT_BADLANDS;
            }

            //Entrance to Mountain Fortress West
            dmGateway mtGate = PlaceAreaEntranceForDataType(GetTile(mtFortressLoc).iTileID, "mountain_fortress_external_empty");
            mtGate.iDestinationFloor = 1;
            mtGate.levelName = "Mountain Fortress West";
            mtGate.saveName = "mountain_fortress_west";
            mtGate.areaGenerationData = "mountain_fortress_external_empty";
            mtGate.nextAreaThreat = 9;
            mtGate.direction = GatewayDirection.down;
            mtGate.Location = mtFortressLoc;
            mtGate.strHandmadeMapToLoad = "mountain_fortress_external_01";
            mtGate.strHandmadeEntryObject = "mountain_fortress_entrance_west";
            mtGate.AssignSprite("sprite_overworld_mountain_fortress_west");
            // GetGDEForDungeon looks the entry up by name and hands back its ID through the ref
            // argument. The entry's location is then set to the fortress tile, because the entry
            // was registered with a null tile.
            dmGazetteer.GetGDEForDungeon("Mountain Fortress West", ref mtGate.locationDataID).location = mtFortressLoc;
            AddObjectToTile(mtGate, mtGate.Location.X, mtGate.Location.Y);

            //Now tidy the rest of the loose ends
            for (int i = 0; i < this.iMaxTiles; i++)
            {
                strGenerationMessages[8] = "Finalizing tiles " + i.ToString() + " / " + iMaxTiles.ToString();
                theGame.strWorldGenMessages = this.strGenerationMessages;
                WorldTile tile = this.worldTileData[i];
                // Reapplies the archetype for each tile's current terrain, so the terrain values
                // assigned above take effect on the tile. The same pass records mountain and
                // forest IDs for the clump passes and finds port-town candidates.
                this.ChangeTileToArchetype(ref tile, tile.iTerrain, false);
                if(tile.iTerrain == TerrainType.TT_MOUNTAIN)
                {
                    this.mountainTileIDs.Add(i);
                }else if(tile.iTerrain == TerrainType.TT_FOREST)
                {
                    this.forestTileIDs.Add(i);
                }

                //Plains next to enough water are candidates for port towns
                if (tile.iTerrain == TerrainType.TT_PLAINS)
                {
                    // A plains tile becomes a port-town candidate once three of its neighbours are
                    // water. The break stops the count there, so a tile is added only once.
                    int waterCount = 0;
                    for(CompassDirection d = CompassDirection.CD_N; d < CompassDirection.CD_TOTAL; d++)
                    {
                        WorldTile datile = GetTileNeighbor(tile, d);
                        if (datile != null)
                        {
                            if (datile.iTerrain == TerrainType.TT_WATER)
                            {
                                waterCount++;
                            }
                            if (waterCount >= 3)
                            {
                                this.portTownTileIDs.Add(tile.iTileID);
                                break;
                            }
                        }
                    }
                }else if(tile.iTerrain == TerrainType.TT_MOUNTAIN)
                {
                    int snowcount = 0;
                    for (CompassDirection d = CompassDirection.CD_N; d < CompassDirection.CD_TOTAL; d++)
                    {
                        WorldTile datile = GetTileNeighbor(tile, d);
                        if (datile != null)
                        {
                            if (datile.iTerrain != TerrainType.TT_WATER && datile.iTerrain != TerrainType.TT_MOUNTAIN)
                            {
                                snowcount++;
                            }
                            if (snowcount >= 3)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            //Next generate a port town
            int numLocationsOfInterest = 1;
            // Three port-town attempts, then seven random simple towns. GeneratePortTown can
            // return without building when no candidate remains or its tries run out, while
            // GenerateSimpleTown keeps drawing until it finds a site. numLocationsOfInterest
            // therefore counts attempts, not towns built.
            for (int i = 0; i < 3; i++)
            {
                GeneratePortTown(theGame);
                strGenerationMessages[9] = "Generating locations of interest " + numLocationsOfInterest.ToString();
                theGame.strWorldGenMessages = this.strGenerationMessages;
                numLocationsOfInterest++;
            }

            theGame.iThreadCompleteNumber = 81;

            for (int i = 0; i < 7; i++)
            {
                GenerateSimpleTown(theGame, null);
                strGenerationMessages[9] = "Generating locations of interest " + numLocationsOfInterest.ToString();
                theGame.strWorldGenMessages = this.strGenerationMessages;
                numLocationsOfInterest++;
            }

            theGame.iThreadCompleteNumber = 82;


            //Place towns which the hero had built in previous worlds, which they decided to save
            if(dmGazetteer.playerMadeTownsToSaveBetweenWorldRerolls != null && dmGazetteer.playerMadeTownsToSaveBetweenWorldRerolls.Count > 0)
            {
                // Each town saved from an earlier world is rebuilt on a random empty tile with
                // coordinates 5 to 74 that is not water or corrupt. This requires the world to be
                // at least 75 tiles each way. The town gets a new gazetteer entry with the town's
                // threat level carried over.
                for (int i = 0; i < dmGazetteer.playerMadeTownsToSaveBetweenWorldRerolls.Count; i++)
                {
                    GazetteerLocationEntry extantTown = dmGazetteer.playerMadeTownsToSaveBetweenWorldRerolls[i];
                    //We need to find a suitable place to put it
                    bool badTile = true;
                    WorldTile tile = this.GetTile(0, 0);
                    while (badTile)
                    {
                        int x = 5 + dmUtilities.RandomInt() % 70;
                        int y = 5 + dmUtilities.RandomInt() % 70;
                        tile = this.GetTile(x, y);
                        if (tile.iTerrain != TerrainType.TT_WATER && 
                            tile.iTerrain != TerrainType.TT_CORRUPT_PLAINS && tile.iTerrain != TerrainType.TT_CORRUPT_CRYSTAL &&
                            tile.IsEmpty())
                        {
                           badTile = false;
                        }
                    }

                    dmGateway gate = (dmGateway)theGame.SpawnActorFromArchetype("hero_inn_town");
                    gate.Location.X = tile.Location.X;
                    gate.Location.Y = tile.Location.Y;
                    gate.levelName = extantTown.strLocationName;
                    gate.saveName = gate.levelName.Replace(' ', '_');
                    gate.areaGenerationData = "hero_inn_generation_data";
                    gate.direction = GatewayDirection.down;
                    this.townList.AddFirst(tile);
                    this.AddObjectToTile(gate, tile);
                    gate.locationDataID = dmGazetteer.AddTownInfo(gate.levelName, "hero_inn_generation_data", gate.Location, extantTown.iThreatLevel);
                    extantTown = dmGazetteer.GetLocationEntry(gate.locationDataID);
                    extantTown.bCreatedByPlayerAndShouldPersistBetweenOverworldWipes = true;
                }
            }


            // Marks the two-tile border as bClipped, which later dungeon placement rejects.
            // Interior tiles get an iAdditionalData weight by terrain for the road builder, whose
            // bUseOverworldAdditionalDataForPathing flag is set in GenerateRoadsBetweenTiles.
            // Plains get 10, forest 15 to 24, swamp from 30, mountain and badlands from 30, water
            // 500, and corrupt plains and desert 99999. A non-town gateway tile gets 2000, but the
            // terrain weights are assigned after that check and replace it for listed terrains.
            for(int i = 0; i < iWorldSizeX; i++)
            {
                for(int j = 0; j< iWorldSizeY; j++)
                {
                    WorldTile checkTile = GetTile(i,j);
                    if (i > this.iWorldSizeX - 3 || i < 2 || j > this.iWorldSizeY - 3 || j < 2)
                    {
                        checkTile.bClipped = true;
                    }
                    else
                    {
                        //Previously determined unsuitable spots
                        foreach (dmObject content in checkTile.ContainedObjects())
                        {
                            if (content is dmGateway && !this.townList.Contains(checkTile))
                            {
                                checkTile.iAdditionalData = 2000;
                            }
                        }

                        if (checkTile.iTerrain == TerrainType.TT_CORRUPT_PLAINS || checkTile.iTerrain == TerrainType.TT_DESERT)
                        {
                            checkTile.iAdditionalData = 99999;
                        }else if(checkTile.iTerrain == TerrainType.TT_SWAMP)
                        {
                            checkTile.iAdditionalData = 30 + (int)(dmUtilities.RandomDouble() * 100.0);
                        }else if(checkTile.iTerrain == TerrainType.TT_WATER)
                        {
                            checkTile.iAdditionalData = 500;
                        }
                        else if (checkTile.iTerrain == TerrainType.TT_MOUNTAIN || checkTile.iTerrain == TerrainType.TT_BADLANDS)
                        {
                            checkTile.iAdditionalData = 30 + (int)(dmUtilities.RandomDouble() * 500.0);
                        }else if(checkTile.iTerrain == TerrainType.TT_FOREST)
                        {
                            checkTile.iAdditionalData = 15 + (int)(dmUtilities.RandomDouble() * 10.0);
                        }
                        else if (checkTile.iTerrain == TerrainType.TT_PLAINS)
                        {
                            checkTile.iAdditionalData = MAX_DESERT_ZONES;
                        }


                    }
                }
            }

            //Generate roads between all the locations of interest
            this.GenerateRoadsBetweenTiles(townList, theGame, mtFortressLoc, dspireLoc);

            //Determine the wilderness rank of all tiles
            for(int i = 0; i < this.iMaxTiles; i++)
            {
                strGenerationMessages[MAX_DESERT_ZONES] = "Determining area wilderness " + ((float)i / (float)this.iMaxTiles)* 100f + "%";
                theGame.strWorldGenMessages = this.strGenerationMessages;
                WorldTile tile = this.GetTile(i);
                // Wilderness rank is the distance to the nearest of the academy and all towns,
                // then adjusted by terrain: forest adds 5, road subtracts 3 with a floor of 2, and
                // mountain and badlands add 10. A forest tile 8 from a town gets 13, and a road
                // tile 4 away gets 2. EndOfHeroTurnUpdate subtracts this rank from the hero's
                // encounter countdown.
                int wildernessRank = tile.Location.DistanceFrom(academyEntrance.Location);
                foreach (WorldTile town in townList)
                {
                    int check = tile.Location.DistanceFrom(town.Location);
                    if (check < wildernessRank)
                    {
                        wildernessRank = check;
                    }
                }

                if (tile.iTerrain == TerrainType.TT_FOREST)
                {
                    wildernessRank += MAX_DESERT_ZONES/2;
                }
                else if (tile.iTerrain == TerrainType.TT_ROAD)
                {
                    wildernessRank = System.Math.Max(2, wildernessRank - 3);
                }else if(tile.iTerrain == TerrainType.TT_MOUNTAIN || tile.iTerrain == TerrainType.TT_BADLANDS)
                {
                    wildernessRank += 10;
                }

                tile.iWildernessRank = wildernessRank;
            }

            //Next generate the smaller dungeons, with all the following concessions
            int iMountainNetherGateCount = 0;
            // Caps for each special dungeon kind: tower, fallen castle, graveyard ruin and swamp
            // dungeons at 6 each, and standard_dungeon_e at 5. Any site that fits none of these
            // gets a default dungeon.
            int iFarEastGeneratedDungeonCount = 0;
            int iEvilDungeonCount = 0;
            int iSwampDungeonCount = 0;
            int iFortCount = 0;


            // Places MAX_MOUNTAIN_ZONES (40) random dungeons, each found by up to 50000 random
            // tile draws; a slot that runs out of tries places nothing. A site must be outside the
            // 18 by 18 corner round the academy, unclipped, empty, and not water, mountain,
            // corrupt or road. It must also be at least 10 from any existing dungeon, at least 6
            // from every town and at least 3 from the fortress.
            for (int i = 0; i < MAX_MOUNTAIN_ZONES; i++)
            {
                WorldTile tile = null;
                bool badTile = true;
                int iTries = 0;
                while (badTile && iTries < 50000)
                {
                    iTries++;
                    tile = this.GetTile(dmUtilities.RandomInt() % this.iMaxTiles);
                    int threat = this.DetermineThreatFromLocation(tile.Location);

                    //Constraints
                    if (tile.Location.X >= 18 || tile.Location.Y >= 18)
                    {
                        if (tile != null && !tile.bClipped && tile.IsEmpty() &&
                            tile.iTerrain != TerrainType.TT_WATER && tile.iTerrain != TerrainType.TT_MOUNTAIN &&
                            tile.iTerrain != TerrainType.TT_CORRUPT_PLAINS && tile.iTerrain != TerrainType.TT_CORRUPT_CRYSTAL &&
                            tile.iTerrain != TerrainType.TT_ROAD)
                        {
                            int currentDistToDungeon = 0;
                            dmGazetteer.GetClosestDungeonToLocation(tile.Location, ref currentDistToDungeon);
                            if (currentDistToDungeon >= MAX_DESERT_ZONES)
                            {
                                bool bTooNearTown = false;
                                foreach (WorldTile town in townList)
                                {
                                    if (town.Location.FlatTileDistanceFrom(tile.Location) < 6)
                                    {
                                        bTooNearTown = true;
                                    }
                                }

                                //no dungeons right next to town or the fortress
                                if (!bTooNearTown && (tile.Location.FlatTileDistanceFrom(mtFortressLoc) >= 3))
                                {
                                    // The coin flip splits the choice above threat 6: one side
                                    // tries a tower, the other a fallen castle of one of three
                                    // kinds picked by 1d3. Once a kind's cap is reached, the later
                                    // branches are tried in order, down to the default dungeon.
                                    // Threat comes from DetermineThreatFromLocation at the tile.
                                    bool towerChance = dmUtilities.RandomDouble() > 0.50;
                                    if (iMountainNetherGateCount < 6 && towerChance == false && threat > 6)
                                    {
                                        GenerateDungeon(theGame, tile, "tower_dungeon_data");
                                        iMountainNetherGateCount++;
                                    }
                                    //Fallen castles
                                    else if (iFortCount < 6 && towerChance == true && threat > 6)
                                    {
                                        int whichFortress = dmUtilities.RollDice("1d3");
                                        switch (whichFortress)
                                        {
                                            case 1: this.GenerateDungeon(theGame, tile, "fallen_castle_bandit"); break;
                                            case 2: this.GenerateDungeon(theGame, tile, "fallen_castle_orc"); break;
                                            case 3: this.GenerateDungeon(theGame, tile, "fallen_castle_lizardmans"); break;
                                        }
                                        iFortCount++;
                                    }
                                    else if (iEvilDungeonCount < 6 && threat > 4 && tile.iTerrain == TerrainType.TT_FOREST)
                                    {
                                        this.GenerateDungeon(theGame, tile, "graveyard_ruin_data");
                                        iEvilDungeonCount++;
                                    }
                                    else if (iSwampDungeonCount < 6 && threat > 5 && tile.Location.Y > 35)
                                    {
                                        this.GenerateDungeon(theGame, tile, "swamp_dungeon_data");
                                        iSwampDungeonCount++;
                                    }
                                    else if (iFarEastGeneratedDungeonCount < 5 && threat > 12)
                                    {
                                        this.GenerateDungeon(theGame, tile, "standard_dungeon_e");
                                        iFarEastGeneratedDungeonCount++;
                                    }
                                    else
                                    {
                                        this.GenerateDungeon(theGame, tile);
                                    }
                                    badTile = false;

                                    if(tile.iTerrain == TerrainType.TT_FOREST)
                                    {
                                        ChangeTileToArchetype(ref tile, TerrainType.TT_PLAINS, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Generate roadblocks, ruins, and camps
            this.AddRoadblocksAndCamps(false);

            theGame.iThreadCompleteNumber = 98;
            strGenerationMessages[9] = numLocationsOfInterest.ToString() + " locales generated!";
            strGenerationMessages[MAX_DESERT_ZONES] = "Prettying up roads and tile borders.";
            theGame.strWorldGenMessages = this.strGenerationMessages;

            //Create mountain clumps
            this.MakeBigMountainClumps(500, 8000, theGame);
            // Clumping follows roads and dungeons, so the emptiness tests in both clump passes see
            // those gateways. The mountain pass allows up to 500 clumps in 8000 tries, and the
            // forest pass up to 500 in 2000. MakeBadlands must run after them, because it turns
            // every unclumped mountain into badlands and leaves only 2 by 2 clumps as mountain.
            this.MakeForestMountainClumps(500, 2000, theGame);

            //Convert some old mountains to badlands
            this.MakeBadlands(theGame);

            this.CleanUpGatewayTiles();

            //Unexplore all tiles
            foreach (WorldTile tileie in worldTileData)
            {
                tileie.bExplored = false;
            }

            theGame.WriteSettingsToDisk();

            theGame.iThreadCompleteNumber = 100;
        }

        /// <summary>
        /// Places eight roadblocks and eight forest camps by random draws, each slot limited to
        /// 50000 tries. A roadblock needs an empty road tile outside the corner, at least 10 from
        /// (10, 10) and from earlier roadblocks, and at least 6 from any tile holding an actor
        /// whose archetype name contains town. A camp needs a forest tile outside the corner with
        /// threat 5 or more, at least 10 from (10, 10), and no contained objects. The flag is
        /// copied to each new entry's bNeedsToBeAddedToOverworld.
        /// </summary>
        public override void AddRoadblocksAndCamps(bool bAddRoadblocksWhenWorldLoaded)
        {
            List<LocValue> alreadyUsedCampTiles = new List<LocValue>();

            List<LocValue> townUsedEmbankmentTiles = new List<LocValue>();
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile tile = GetTile(i);
                foreach (dmObject content in tile.ContainedObjects())
                {
                    if (content is dmActor && ((dmActor)content).ArchetypeName.Contains("town"))
                    {
                        townUsedEmbankmentTiles.Add(tile.Location);
                    }    
                }
            }

            for (int j = 0; j < 8; j++)
            {
                WorldTile roadblockTile = null;
                bool badLocation = true;
                int iTries = 0;
                while (badLocation && iTries < 50000)
                {
                    iTries++;
                    bool Rejected = false;
                    roadblockTile = this.GetTile(dmUtilities.RandomInt() % this.iMaxTiles);
                    // This test rejects only tiles whose X and Y are both below 18, the square
                    // around the academy.
                    if (roadblockTile.Location.X >= 18 || roadblockTile.Location.Y >= 18)
                    {
                        if (roadblockTile.iTerrain == TerrainType.TT_ROAD && roadblockTile.IsEmpty())
                        {
                            LocValue homeLoc = new LocValue(MAX_DESERT_ZONES, MAX_DESERT_ZONES);
                            if (homeLoc.FlatTileDistanceFrom(roadblockTile.Location) < MAX_DESERT_ZONES)
                            {
                                Rejected = true;
                            }
                            else
                            {
                                if (alreadyUsedCampTiles.Count > 0)
                                {
                                    foreach (LocValue campLoc in alreadyUsedCampTiles)
                                    {
                                        if (campLoc.FlatTileDistanceFrom(roadblockTile.Location) < MAX_DESERT_ZONES)
                                        {
                                            Rejected = true;
                                        }
                                    }
                                }
                                if (townUsedEmbankmentTiles.Count > 0)
                                {
                                    foreach (LocValue townUsed in townUsedEmbankmentTiles)
                                    {
                                        if (townUsed.FlatTileDistanceFrom(roadblockTile.Location) < 6)
                                        {
                                            Rejected = true;
                                        }
                                    }
                                }   
                                if (!Rejected)
                                {
                                    this.GenerateRoadblock(roadblockTile, bAddRoadblocksWhenWorldLoaded);
                                    alreadyUsedCampTiles.Add(roadblockTile.Location);
                                    badLocation = false;
                                }
                            }
                        }
                    }
                }
            }

            //Add over-worldly camps
            List<LocValue> proscribedGateTiles = new List<LocValue>();
            for (int j = 0; j < 8; j++)
            {
                WorldTile roadblockTile = null;
                bool badLocation = true;
                int iTries = 0;
                while (badLocation && iTries < 50000)
                {
                    iTries++;
                    roadblockTile = this.GetTile(dmUtilities.RandomInt() % this.iMaxTiles);
                    if (roadblockTile.Location.X >= 18 || roadblockTile.Location.Y >= 18)
                    {
                        if (roadblockTile.iTerrain == TerrainType.TT_FOREST)
                        {
                            int CR = DetermineThreatFromLocation(roadblockTile.Location);

                            if (CR >= 5)
                            {
                                LocValue homeLoc = new LocValue(MAX_DESERT_ZONES, MAX_DESERT_ZONES);
                                if (homeLoc.FlatTileDistanceFrom(roadblockTile.Location) >= MAX_DESERT_ZONES)
                                {
                                    if (roadblockTile.ContainedObjects().Count <= 0)
                                    {
                                        this.GenerateEnemyCamp(roadblockTile, bAddRoadblocksWhenWorldLoaded);
                                        proscribedGateTiles.Add(roadblockTile.Location);
                                        badLocation = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs badlands tiles that have open land (road, plains, desert or forest) to the west
        /// with badlands tiles that have it to the east, joining up to five pairs through
        /// BuildCaveEastAndWestEntrances. A tile goes into Easters only when its west neighbour
        /// exists but is not open. A pair needs the west tile left of the east one, a flat distance
        /// of 15 to 30, and both ends at least 10 from every tile of an earlier pair. At most 1000
        /// tries are made.
        /// </summary>
        public void CreateLinkedCaves()
        {
            List<int> Westers = new List<int>();
            List<int> Easters = new List<int>();
            List<int> TileIDUseds = new List<int>();

            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile badlottie = GetTile(i);
                if(badlottie.iTerrain == TerrainType.TT_BADLANDS)
                {
                    // A tile whose west neighbour is off the map goes into neither list.
                    WorldTile westers = GetTileNeighbor(badlottie, CompassDirection.CD_W);
                    if (westers != null)
                    {
                        if(westers.iTerrain == TerrainType.TT_ROAD || westers.iTerrain == TerrainType.TT_PLAINS || westers.iTerrain == TerrainType.TT_DESERT || westers.iTerrain == TerrainType.TT_FOREST)
                        {
                            Westers.Add(i);
                        }
                        else
                        {
                            WorldTile easters = GetTileNeighbor(badlottie, CompassDirection.CD_E);
                            if(easters != null)
                            {
                                if (easters.iTerrain == TerrainType.TT_ROAD || easters.iTerrain == TerrainType.TT_PLAINS || easters.iTerrain == TerrainType.TT_DESERT || easters.iTerrain == TerrainType.TT_FOREST)
                                {
                                    Easters.Add(i);
                                }
                            }
                        }
                    }
                }
            }

            int iNumClumps = 0;
            int itries = 0;
            while(itries < 1000 && iNumClumps < 5)
            {
                itries++;
                // Both lists must be non-empty whenever a draw is made, because the index is taken
                // modulo their counts. Each successful pair removes one entry from each list.
                int wilay = Westers[dmUtilities.RandomInt() % Westers.Count];
                int eazy = Easters[dmUtilities.RandomInt() % Easters.Count];
                WorldTile west = GetTile(wilay);
                WorldTile east = GetTile(eazy);
                if(west.Location.X < east.Location.X)
                {
                    int dist = west.Location.FlatTileDistanceFrom(east.Location);
                    if(dist >= 15 && dist <= 30)
                    {
                        bool badtown = false;
                        foreach(int id in TileIDUseds)
                        {
                            WorldTile tileUsed = GetTile(id);
                            int distFromTown = west.Location.FlatTileDistanceFrom(tileUsed.Location);
                            int distFromTown2 = east.Location.FlatTileDistanceFrom(tileUsed.Location);
                            if (distFromTown < MAX_DESERT_ZONES || distFromTown2 < MAX_DESERT_ZONES)
                            {
                                badtown = true;
                                break;
                            }
                        }
                        if (!badtown)
                        {
                            this.BuildCaveEastAndWestEntrances(east, west, "east_west_cave_data");
                            Westers.Remove(wilay);
                            Easters.Remove(eazy);
                            TileIDUseds.Add(wilay);
                            TileIDUseds.Add(eazy);
                            iNumClumps++;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Turns every listed mountain tile that is not part of a clump into badlands. Tiles that
        /// TurnTileToRoad removed from mountainTileIDs are not visited.
        /// </summary>
        public void MakeBadlands(dmGame theGame)
        {
            foreach (int iTileID in mountainTileIDs)
            {
                WorldTile tile = GetTile(iTileID);
                if(!tile.bUsedInClump && tile.iTerrain == TerrainType.TT_MOUNTAIN)
                {
                    this.ChangeTileToArchetype(ref tile, TerrainType.TT_BADLANDS, false);
                }
            }
        }

        /// <summary>
        /// Turns 2 by 2 groups inside solid forest into forest-mountain clumps. A random forest
        /// tile is the top-left of a 4 by 4 block of IDs, and the inner 2 by 2, one column and one
        /// row in, is converted only when all sixteen are listed forest tiles and empty. Converted
        /// tiles leave forestTileIDs, so no later block can include them. The loop stops after
        /// iMaxTries draws.
        /// </summary>
        public void MakeForestMountainClumps(int iMaxClumps, int iMaxTries, dmGame theGame)
        {
            if(forestTileIDs.Count == 0)
            {
                return;
            }
            int iSuccesses = 0;
            int iTryNumber = 0;
            while (iSuccesses < iMaxClumps && iTryNumber < iMaxTries)
            {
                iTryNumber++;
                int iTileID = forestTileIDs[dmUtilities.RandomInt() % forestTileIDs.Count];

                bool suitable = false;

                // This steps i over consecutive tile IDs and looks each tile up by its ID.
                // "suitable" means a blocker was found, and a clump is
                // built only when suitable is still false.
                for(int i = iTileID; i < iTileID + 4 && !suitable; i++)
                {
                    for(int j = 0; j < 4 && !suitable; j++)
                    {
                        if (!forestTileIDs.Contains(i + j * iWorldSizeX))
                        {
                            suitable = true;
                        }
                        WorldTile tile = suitable ? null : GetTile(i + j * iWorldSizeX);
                        if(tile == null || !tile.IsEmpty())
                        {
                            suitable = true;
                        }
                    }
                }

                if (suitable == false)
                {
                    //Start one x and y in to avoid edge detection clamp
                    iTileID = (iTileID + 1) + iWorldSizeX;
                    string mountainClumpSpriteName = "overworld_clump_mountain";

                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            WorldTile clumpingTile = GetTile(iTileID + i + j * iWorldSizeX);
                            this.ConvertTileToMountainClump(clumpingTile, i, j, mountainClumpSpriteName, 0, 0);
                            // The forest-mountain terrain and texture coordinates (128 or 192 in
                            // X, 192 or 256 in Y) replace what ConvertTileToMountainClump set. The
                            // texture ID and bUsedInClump that it set remain.
                            clumpingTile.iTerrain = TerrainType.TT_FORESTMOUNTAIN;
                            clumpingTile.texCoords.X = 128 + i * 64;
                            clumpingTile.texCoords.Y = 192 + j * 64;
                            this.forestTileIDs.Remove(clumpingTile.iTileID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries up to iMaxTries random mountain tiles as the top-left of a 2 by 2 block. A block
        /// is converted when all four tiles pass SuitableForClumpingAsThisTerrain, and each success
        /// counts towards iMaxClumps. mountainTileIDs must be non-empty, because the draw is taken
        /// modulo its count.
        /// </summary>
        public void MakeBigMountainClumps(int iMaxClumps, int iMaxTries, dmGame theGame)
        {
            //Big mountains
            int iSuccesses = 0;
            int iTryNumber = 0;
            while(iSuccesses < iMaxClumps &&  iTryNumber < iMaxTries)
            {
                iTryNumber++;
                strGenerationMessages[11] = "Clumping Mountains! Successes: " + iSuccesses.ToString() + ", Tries: " + iTryNumber.ToString();
                theGame.strWorldGenMessages = this.strGenerationMessages;
                int tileID = this.mountainTileIDs[dmUtilities.RandomInt() % this.mountainTileIDs.Count];

                if(SuitableForClumpingAsThisTerrain(tileID, TerrainType.TT_MOUNTAIN) &&
                    SuitableForClumpingAsThisTerrain(tileID + 1, TerrainType.TT_MOUNTAIN) &&
                    SuitableForClumpingAsThisTerrain(tileID + WorldSizeX, TerrainType.TT_MOUNTAIN)&&
                    SuitableForClumpingAsThisTerrain(tileID + WorldSizeX + 1, TerrainType.TT_MOUNTAIN))
                {
                    string mountainClumpSpriteName = "overworld_clump_mountain";
                    int xOffset = 0;
                    // Picks one of three art variants: yOffset 128 gives (0, 128); otherwise
                    // xOffset is 0 or 128, giving (0, 0) or (128, 0).
                    int yOffset = dmUtilities.RandomInt() % 2 * 128;
                    if (yOffset == 0)
                    {
                        xOffset = dmUtilities.RandomInt() % 2 * 128;
                    }

                    ConvertTileToMountainClump(this.GetTile(tileID), 0, 0, mountainClumpSpriteName, xOffset, yOffset);
                    ConvertTileToMountainClump(this.GetTile(tileID + 1), 1, 0, mountainClumpSpriteName, xOffset, yOffset);
                    ConvertTileToMountainClump(this.GetTile(tileID + WorldSizeX), 0, 1, mountainClumpSpriteName, xOffset, yOffset);
                    ConvertTileToMountainClump(this.GetTile(tileID + WorldSizeX + 1), 1, 1, mountainClumpSpriteName, xOffset, yOffset);
                    iSuccesses++;
                }
            }
        }

        /// <summary>
        /// Shows one quadrant of a 2 by 2 clump on this tile after removing any simple_mountain
        /// object. The texture coordinates are the sprite's origin plus 64 pixels per x or y step
        /// plus the variant offset, so x 1, y 0 with offset (128, 0) lands 192 pixels right of the
        /// origin. The tile becomes mountain and is marked bUsedInClump, so no other clump or the
        /// badlands pass takes it.
        /// </summary>
        private void ConvertTileToMountainClump(WorldTile currentTile, int x, int y, string strSpriteName, int xOffset, int yOffset)
        {
            
            foreach (dmObject content in currentTile.ContainedObjects())
            {
                if (content.ArchetypeName == "simple_mountain")
                {
                    content.RemoveMeFromGame(this.theGame);
                }
            }
            dmSprite mtnClump = this.theGame.theRenderer.GetSpriteByName(strSpriteName);
            currentTile.iTextureID = mtnClump.iTextureID;
            currentTile.texCoords.X = mtnClump.xLoc + x * 64 + xOffset;
            currentTile.texCoords.Y = mtnClump.yLoc + y * 64 + yOffset;
            currentTile.iTerrain = TerrainType.TT_MOUNTAIN;
            currentTile.bUsedInClump = true;
        }

        /// <summary>
        /// Breaks up the 2 by 2 clump containing checkTile. The top-left corner is found from
        /// checkTile's texture coordinates. Each of the four tiles then gets cleared texture
        /// coordinates and becomes busted badlands mountain on a 1d10 roll of 1 to 3, or
        /// grass-textured plains otherwise. GenerateRenderTiles is rerun afterwards so the change
        /// is drawn.
        /// </summary>
        public void ConvertMountainClumpToBrokenMountain(WorldTile checkTile)
        {
            LocValue XYcoordUpperLeft = checkTile.Location;
            WorldTile grassArchetype = theGame.GetTileArchetype("grass_tile"); 
            if (checkTile.texCoords.X % 128 != 0)
            {
                XYcoordUpperLeft.X -= 1;
            }
            if (checkTile.texCoords.Y % 128 != 64)
            {
                XYcoordUpperLeft.Y -= 1;
            }

            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    WorldTile mtTile = GetTile(XYcoordUpperLeft.X + i, XYcoordUpperLeft.Y + j);
                    mtTile.texCoords.X = 0;
                    mtTile.texCoords.Y = 0;

                    if(dmUtilities.RollDice("1d10") <= 3)
                    {
                        mtTile.iTerrain = TerrainType.TT_BADLANDS_BUSTED_MOUNTAIN;
                    }
                    else
                    {
                        mtTile.iTerrain = TerrainType.TT_PLAINS;
                        mtTile.iTextureID = grassArchetype.iTextureID;
                    }
                }
            }

            GenerateRenderTiles();
        }

        /// <summary>
        /// Rejects IDs at or past iMaxTiles, missing tiles, tiles already in a clump, tiles of
        /// another terrain, and tiles holding objects. Callers add 1 and WorldSizeX to a tile ID,
        /// so the first check covers blocks that run past the last row.
        /// </summary>
        public bool SuitableForClumpingAsThisTerrain(int iTileID, TerrainType thisType)
        {
            if (iTileID >= iMaxTiles)
            {
                return false;
            }

            WorldTile tile = GetTile(iTileID);
            
            if (tile == null)
            {
                return false;
            }

            if (tile.bUsedInClump)
            {
                return false;
            }

            if (tile.iTerrain != thisType)
            {
                return false;
            }

            if (!tile.IsEmpty())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs one Voronoi pass for ttTerrain. Anchors are drawn at random within vXRange and
        /// vYRange (X is the minimum, Y the maximum), rerolling while the anchor is invalid,
        /// already claimed or on corrupt plains. Zone 0 always takes ttTerrain, and the other zones
        /// take it with chance iChance in 10, otherwise plains. Every unclaimed, non-corrupt tile
        /// then joins the zone with the nearest anchor, taking its terrain and being claimed when
        /// that zone is not plains.
        /// </summary>
        public void GenerateVoronoiZones(int iMaxVzones, TerrainType ttTerrain, int iChance, int iGenMessageID, dmGame theGame, Vector2 vXRange, Vector2 vYRange)
        {
            this.vorZones = new VoronoiZone[iMaxVzones];
            this.seedLocationsByTerrain[(int)ttTerrain] = new List<LocValue>();
            bool mtMiddle;
            if(ttTerrain == TerrainType.TT_MOUNTAIN)
            {
                mtMiddle = dmUtilities.RandomDouble() > 0.20;
            }
            else
            {
                mtMiddle = false;
            }
            //First create all the seeds for the zones
            for (int i = 0; i < iMaxVzones; i++)
            {
                strGenerationMessages[iGenMessageID] = "Creating zones for " + ttTerrain.ToString() + ": " + i.ToString() + " / " + iMaxVzones.ToString();
                theGame.strWorldGenMessages = this.strGenerationMessages;
                //Test that it is unique
                vorZones[i].anchorTile = new LocValue();
                vorZones[i].anchorTile.Invalidate();
                int x = 0;
                int y = 0;
                int iTries = 0;
                // After 1000 tries the last accepted anchor is kept even if its tile was already
                // claimed.
                while ((!vorZones[i].anchorTile.IsValid()  || this.GetTile(vorZones[i].anchorTile).bUsedInVoronoiAlready ) && iTries < 1000) //Keep trying until we find a valid one
                {
                    iTries++;
                    x = (int)(vXRange.X + dmUtilities.RandomDouble() * (vXRange.Y - vXRange.X));
                    y = (int)(vYRange.X + dmUtilities.RandomDouble() * (vYRange.Y - vYRange.X));
                    if(this.GetTile(x, y).iTerrain == TerrainType.TT_CORRUPT_PLAINS)
                    {
                        continue;
                    }
                    vorZones[i].anchorTile = new LocValue(x, y);
                }

                

                // For forest, iChance is 4, so remainders 0 to 3 of a non-negative RandomInt() %
                // 10 pass, a 40% chance. Zone 0 always passes, so each pass seeds at least one
                // zone.
                if(i == 0 || dmUtilities.RandomInt() % MAX_DESERT_ZONES < iChance)
                {
                    vorZones[i].myTerrainType = ttTerrain;
                    seedLocationsByTerrain[(int)ttTerrain].Add(vorZones[i].anchorTile);
                }
                else
                {
                    vorZones[i].myTerrainType = TerrainType.TT_PLAINS;
                }

                vorZones[i].containedTileIDs = new List<int>();
                vorZones[i].containedTileIDs.Add(GetTile(x, y).iTileID);
            }

            //Then assign all the individual tiles to their zones
            for (int i = 0; i < iMaxTiles; i++)
            {
                strGenerationMessages[iGenMessageID] = "Assigning terrain to zones for " + ttTerrain.ToString() + ": " + i.ToString() + " / " + iMaxTiles.ToString();
                theGame.strWorldGenMessages = this.strGenerationMessages;
                if (!this.worldTileData[i].bUsedInVoronoiAlready && this.worldTileData[i].iTerrain != TerrainType.TT_CORRUPT_PLAINS)
                {
                    int myClosestZone = -1;
                    float closest = float.MaxValue;
                    // Ties keep the lower-numbered zone, because only a strictly smaller squared
                    // distance replaces the current best.
                    for (int j = 0; j < iMaxVzones; j++)
                    {
                        if (this.worldTileData[i].Location.SquareDistanceFrom(vorZones[j].anchorTile) < closest)
                        {
                            closest = this.worldTileData[i].Location.SquareDistanceFrom(vorZones[j].anchorTile);
                            myClosestZone = j;
                        }
                    }

                    vorZones[myClosestZone].containedTileIDs.Add(i);
                    if (vorZones[myClosestZone].myTerrainType != TerrainType.TT_PLAINS)
                    {
                        this.worldTileData[i].bUsedInVoronoiAlready = true;
                        this.worldTileData[i].iTerrain = ttTerrain;
                    }
                    else
                    {
                        // Tiles nearest a plains zone stay unclaimed, so a later pass may still
                        // give them its terrain.
                        this.worldTileData[i].bUsedInVoronoiAlready = false;
                    }
                }
            }
            strGenerationMessages[iGenMessageID] = "Voronoi Generation for " + ttTerrain.ToString() + " complete.";
            theGame.strWorldGenMessages = this.strGenerationMessages;
        }

        /// <summary>
        /// Registers a gazetteer dungeon of the given archetype at the tile, with threat from
        /// DetermineThreatFromLocation, then hands the entry to the overload that builds the
        /// gateway.
        /// </summary>
        public dmGateway GenerateDungeon(dmGame theGame, WorldTile tile, string strDungeonArc)
        {
            LocValue loc = tile.Location;
            int iThreat = this.DetermineThreatFromLocation(loc);

            int id = dmGazetteer.GenerateDungeonEntryForLocation(tile, iThreat, strDungeonArc);
            GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(id);

            return GenerateDungeon(theGame, tile, gde);
        }


        /// <summary>
        /// Same as the overload above, but no archetype is passed to the gazetteer call.
        /// </summary>
        public dmGateway GenerateDungeon(dmGame theGame, WorldTile tile)
        {
            LocValue loc = tile.Location;
            int iThreat = this.DetermineThreatFromLocation(loc);
            int id = dmGazetteer.GenerateDungeonEntryForLocation(tile, iThreat);
            GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(id);

            return GenerateDungeon(theGame, tile, gde);
        }

        /// <summary>
        /// Places the entrance for the entry's archetype on the tile and copies the entry's name,
        /// threat and ID onto it. The save name gets a _F_1 suffix, so an entry named Old Crypt
        /// becomes Old_Crypt_F_1.
        /// </summary>
        public dmGateway GenerateDungeon(dmGame theGame, WorldTile tile, GazetteerDungeonEntry gde)
        {
            dmDungeonData gateData = (dmDungeonData)theGame.GetNewGenerationDataArchetype(gde.dungeonArchetype);

            dmGateway maccer = this.PlaceAreaEntranceForDataType(tile.iTileID, gde.dungeonArchetype);
            maccer.iDestinationFloor = 1;
            maccer.levelName = gde.strLocationName;
            maccer.saveName = maccer.levelName.Replace(' ', '_');
            maccer.nextAreaThreat = gde.baseThreat;
            maccer.locationDataID = gde.id;
            maccer.direction = GatewayDirection.down;

            maccer.saveName = (maccer.saveName) + "_F_1";

            return maccer;
        }

        /// <summary>
        /// Chooses a roadblock type from the outdoor_roadblock_types table by local threat, places
        /// its gateway and registers a gazetteer entry for it. The gateway is then filled from that
        /// entry and from the type's generation data, which supplies the sprite and world
        /// archetype. The save name is the entry name with underscores plus _f_1.
        /// </summary>
        public void GenerateRoadblock(WorldTile roadblockTile, bool bNeedsToBeAddedWhenWorldLoaded)
        {
            int roadblockThreat = this.DetermineThreatFromLocation(roadblockTile.Location);

            string outDataType = dmUtilities.GetTableEntry("outdoor_roadblock_types", roadblockThreat);

            dmOutdoorAreaData gdata = (dmOutdoorAreaData)this.theGame.GetNewGenerationDataArchetype(outDataType);
            
            dmGateway gate = this.PlaceAreaEntranceForDataType(roadblockTile, outDataType);
            int location = dmGazetteer.GenerateDungeonEntryForLocation(roadblockTile, roadblockThreat, outDataType);
            GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(location);
            gde.bNeedsToBeAddedToOverworld = bNeedsToBeAddedWhenWorldLoaded;
            gate.levelName = gde.strLocationName;
            gate.saveName = gate.levelName.Replace(' ', '_');
            gate.saveName = gate.saveName + "_f_1";
            gate.sprite = this.theGame.theRenderer.GetSpriteByName(gdata.strOverworldGatewaySprite);
            gate.Location = roadblockTile.Location;
            gate.iDestinationFloor = 1;
            gate.nextAreaThreat = roadblockThreat;
            gate.worldArchetypeToLoad = gdata.worldArchetype;
            gate.locationDataID = location;
            gate.direction = GatewayDirection.down;
        }

        /// <summary>
        /// Same steps as GenerateRoadblock, with the type drawn from outdoor_camp_types.
        /// </summary>
        public void GenerateEnemyCamp(WorldTile campTile, bool bNeedsToBeAddedWhenWorldLoaded)
        {
            int campThreat = this.DetermineThreatFromLocation(campTile.Location);

            string strEnemyCampType = dmUtilities.GetTableEntry("outdoor_camp_types", campThreat);

            dmOutdoorAreaData gdata = (dmOutdoorAreaData)this.theGame.GetNewGenerationDataArchetype(strEnemyCampType);
            dmGateway gate = this.PlaceAreaEntranceForDataType(campTile, strEnemyCampType);
            int location = dmGazetteer.GenerateDungeonEntryForLocation(campTile, campThreat, strEnemyCampType);
            GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(location);
            gde.bNeedsToBeAddedToOverworld = bNeedsToBeAddedWhenWorldLoaded;
            gate.levelName = gde.strLocationName;
            gate.saveName = gate.levelName.Replace(' ', '_');
            gate.saveName = gate.saveName + "_f_1";
            gate.sprite = this.theGame.theRenderer.GetSpriteByName(gdata.strOverworldGatewaySprite);
            gate.Location = campTile.Location;
            gate.iDestinationFloor = 1;
            gate.nextAreaThreat = campThreat;
            gate.worldArchetypeToLoad = gdata.worldArchetype;
            gate.locationDataID = location;
            gate.direction = GatewayDirection.down;
        }

        /// <summary>
        /// Builds a port town on a random candidate from portTownTileIDs that lies within X and Y
        /// 48, is not corrupt, and is more than 10 tiles from every town. SquareDistanceFrom is
        /// compared with MAX_FOREST_ZONES (100), so a town 6 across and 8 down (36 + 64 = 100)
        /// counts as too close. The search gives up after 1000 tries or when the list is empty.
        /// </summary>
        public void GeneratePortTown(dmGame theGame)
        {
            //Pick a random water tile
            WorldTile watertile = this.GetTile(0, 0);
            bool badTile = true;
            int iTryLimiter = MAX_MOUNTAIN_ZONES * 25;
            if (portTownTileIDs == null || portTownTileIDs.Count <= 0)
            {
                return;
            }
            while (badTile && iTryLimiter > 0 && portTownTileIDs != null && portTownTileIDs.Count > 0)
            {
                iTryLimiter--;
                // The index scales RandomDouble() by the count, so it stays in range only while
                // RandomDouble() is below 1.
                int id = portTownTileIDs[(int)(dmUtilities.RandomDouble() * portTownTileIDs.Count)];
                watertile = this.GetTile(id);
                if (watertile.Location.X <= 48 && watertile.Location.Y <= 48 &&
                    watertile.iTerrain != TerrainType.TT_CORRUPT_CRYSTAL && watertile.iTerrain != TerrainType.TT_CORRUPT_PLAINS)
                {
                    badTile = false;
                    foreach (WorldTile singleton in this.townList)
                    {
                        if (SquareDistanceFrom(singleton.iTileID, watertile.iTileID) <= MAX_FOREST_ZONES)
                        {
                            badTile = true;
                            continue;
                        }
                    }
                }
            }

            // A site accepted on the very last try still passes this check, because badTile is
            // false.
            if (iTryLimiter <= 0 && badTile)
            {
                return;
            }

            int townThreat = this.DetermineThreatFromLocation(watertile.Location);

            dmGateway townGateway = (dmGateway)theGame.SpawnActorFromArchetype("simple_town");
            townGateway.Location = watertile.Location;
            townGateway.levelName = theGame.GenerateTownName();
            townGateway.saveName = townGateway.levelName.Replace(' ', '_');
            townGateway.areaGenerationData = "town_generation_data";
            townGateway.nextAreaThreat = townThreat;
            townGateway.direction = GatewayDirection.down;
            // New towns go to the front of townList, so the most recent town comes first.
            this.townList.AddFirst(watertile);
            this.AddObjectToTile(townGateway, watertile);
            townGateway.locationDataID = dmGazetteer.AddTownInfo(townGateway.levelName, 
                "town_generation_data", townGateway.Location, townThreat);
            this.strTownNames.Add(townGateway.levelName);
        }


        //Generates a simple town, pleaseBuildHere can be NULL is letting the function select a random spot
        public void GenerateSimpleTown(dmGame theGame, WorldTile pleaseBuildHere)
        {
            // Builds a town at pleaseBuildHere or, when that is null, at a random tile with X and
            // Y from 5 to 52. The random tile must not be water, corrupt or a port-town candidate,
            // and must lie more than 10 tiles from every town (squared distance above 100). The
            // random search has no try limit, so such a tile must exist. The chosen tile is forced
            // to plains after the gateway is added.
            bool badTile = true;
            WorldTile tile = this.GetTile(0, 0);
            if(pleaseBuildHere == null)
            {
                while (badTile)
                {
                    int x = 5 + dmUtilities.RandomInt() % 48;
                    int y = 5 + dmUtilities.RandomInt() % 48;
                    tile = this.GetTile(x, y);
                    if (tile.iTerrain != TerrainType.TT_WATER && tile.iTerrain != TerrainType.TT_CORRUPT_PLAINS &&
                        tile.iTerrain != TerrainType.TT_CORRUPT_CRYSTAL && !portTownTileIDs.Contains(tile.iTileID))
                    {
                        badTile = false;
                        foreach (WorldTile singleton in this.townList)
                        {
                            if (SquareDistanceFrom(singleton.iTileID, tile.iTileID) <= MAX_FOREST_ZONES)
                            {
                                badTile = true;
                                continue;
                            }
                        }
                    }
                }
            }else
            {
                tile = pleaseBuildHere;
            }

            dmGateway gate = (dmGateway)theGame.SpawnActorFromArchetype("simple_town");
            gate.Location.X = tile.Location.X;
            gate.Location.Y = tile.Location.Y;
            gate.levelName = theGame.GenerateTownName();
            gate.saveName = gate.levelName.Replace(' ', '_');
            gate.areaGenerationData = "town_generation_data";
            gate.direction = GatewayDirection.down;
            this.townList.AddFirst(tile);
            this.AddObjectToTile(gate, tile);
            gate.locationDataID = dmGazetteer.AddTownInfo(gate.levelName, "town_generation_data", gate.Location,
                this.DetermineThreatFromLocation(gate.Location));
            this.strTownNames.Add(gate.levelName);
            tile.iTerrain = TerrainType.TT_PLAINS;
        }

        /// <summary>
        /// Connects every pair of towns in roadPoints with a road, so n towns give n(n-1)/2 roads
        /// (55 for 11), using a builder flagged to path by the overworld additional data. While
        /// doing so it tracks the town nearest mtFortressLoc among the second towns of each pair.
        /// Three more paths, each with a fresh builder, go to
        /// ConvertUnwalkableTerrainToWalkableAlongPath instead of GenerateRoadAlongPath: that town
        /// to the fortress, the fortress to dreadSpireLoc, and (10, 1) to the fortress.
        /// </summary>
        public void GenerateRoadsBetweenTiles(LinkedList<WorldTile> roadPoints, dmGame theGame, LocValue mtFortressLoc, LocValue dreadSpireLoc)
        {
            int roadCounter = 1;
            dmCreature roadMaker = new dmRoadBuilder();
            ((dmRoadBuilder)roadMaker).bUseOverworldAdditionalDataForPathing = true;
            //Connect all the key points to form a network of roads
            LinkedListNode<WorldTile> current = roadPoints.First;
            //Town closest to the mountain fortress
            WorldTile mountainFortTile = null;

            while (current != null)
            {
                LinkedListNode<WorldTile> next = current.Next;
                while (next != null)
                {
                    strGenerationMessages[MAX_DESERT_ZONES] = "Connecting towns: Road #" + roadCounter.ToString();
                    theGame.strWorldGenMessages = this.strGenerationMessages;
                    bool hasPath = this.FindBestPath(current.Value, next.Value, roadMaker, true);
                    this.GenerateRoadAlongPath(roadMaker, theGame, true, "grass_road");

                    if(mountainFortTile == null)
                    {
                        mountainFortTile = next.Value;
                    }
                    else if( mountainFortTile.Location.FlatTileDistanceFrom(mtFortressLoc) 
                        > next.Value.Location.FlatTileDistanceFrom(mtFortressLoc))
                    {
                        mountainFortTile = next.Value;
                    }

                    next = next.Next;
                    roadCounter++;
                }
                current = current.Next;

                // Progress rises by one with a 2 in 10 chance per town, so the total increase here
                // varies.
                if (dmUtilities.RandomInt() % MAX_DESERT_ZONES < 2)
                {
                    theGame.iThreadCompleteNumber++;
                }
            }


            //Mountain fortress road!
            roadMaker = new dmRoadBuilder();
            // mountainFortTile is set by this point, because GenerateWorld adds at least eight
            // towns (the start town and seven GenerateSimpleTown calls), so the inner loop runs at
            // least once.
            this.FindBestPath(mountainFortTile, GetTile(mtFortressLoc), roadMaker, false);
            this.ConvertUnwalkableTerrainToWalkableAlongPath(roadMaker, theGame);

            //And on to the dread spire
            roadMaker = new dmRoadBuilder();
            this.FindBestPath(GetTile(mtFortressLoc), GetTile(dreadSpireLoc), roadMaker, false);
            this.ConvertUnwalkableTerrainToWalkableAlongPath(roadMaker, theGame);

            //Road from near the academy to the mountain fortress
            roadMaker = new dmRoadBuilder();
            this.FindBestPath(GetTile(MAX_DESERT_ZONES, 1), GetTile(mtFortressLoc), roadMaker, false);
            this.ConvertUnwalkableTerrainToWalkableAlongPath(roadMaker, theGame);
        }

        public void GenerateOverworldEncounter(WorldTile encounterTile)
        {

        }

        /// <summary>
        /// After a load, gives every tile a fresh random iSpecialSnowflakeTexture and points
        /// mountain and forest-mountain tiles at the overworld_clump_mountain sprite's texture, the
        /// texture whose coordinates were set when the clumps were made.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            base.PostLoadMapCleanup(theGame);
            dmSprite snowSprite = theGame.theRenderer.GetSpriteByName("overworld_clump_mountain");

            //Max weather fx
            for(int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].iSpecialSnowflakeTexture = dmUtilities.RandomInt();

                if (worldTileData[i].iTerrain == TerrainType.TT_MOUNTAIN || worldTileData[i].iTerrain == TerrainType.TT_FORESTMOUNTAIN)
                {
                    worldTileData[i].iTextureID = snowSprite.iTextureID;
                }
            }
        }

        /// <summary>
        /// Runs the encounter clock after each hero turn. Nothing happens while the hero stands on
        /// a gateway tile or is asleep, and these early returns also skip the star-temple check and
        /// the base update. Otherwise the countdown drops by the tile's wilderness rank. Once it
        /// reaches zero or below, each turn rolls 1d100 against 5 plus half the local threat (10%
        /// at threat 10), and a hit resets it to 100 and calls SpawnRandomEncounterAtLocation. A
        /// miss leaves the countdown unchanged, so the roll repeats next turn.
        /// </summary>
        public override void EndOfHeroTurnUpdate()
        {
            dmHero currentHero = this.theGame.dungeonMans;
            LocValue checkLoc = currentHero.Location;
            WorldTile me = this.GetTile(checkLoc);
            if (me == null)
            {
                return;
            }

            foreach (dmObject gate in me.ContainedObjects())
            {
                if (gate is dmGateway)
                {
                    return;
                }
            }

            if(currentHero.tirednessState == ETirednessState.asleep)
            {
                return;
            }

            currentHero.iTicksTillEncounterChance -= me.iWildernessRank;
            if (currentHero.iTicksTillEncounterChance <= 0)
            {
                int iThreat = DetermineThreatFromLocation(checkLoc);
                int chanceToEncounter = 5 + iThreat / 2;
                if (dmUtilities.RollDice("1d100") <= chanceToEncounter)
                {
                    currentHero.iTicksTillEncounterChance = 100;
                    this.SpawnRandomEncounterAtLocation(me);
                }
            }

            //Read the Sky
            if ((currentHero.enabledClassFeatures & 128ul) != 0 && !dmGazetteer.bStellarAnvilRevealed)
            {
                // With the feature bit tested by 128ul set and the temple not yet revealed, coming
                // within 7 tiles of stellarAnvilLocation reveals it.
                if (currentHero.Location.FlatTileDistanceFrom(dmGazetteer.stellarAnvilLocation) < 7)
                {
                    RevealStellarAnvil();
                }
            }

            base.EndOfHeroTurnUpdate();
        }

        /// <summary>
        /// Chooses among three special outdoor events, each opening a dialog. The first fires when
        /// the hero has no Foomwardens unlock and no received_starter_map flag, is level 8 or more,
        /// stands beyond X and Y 25 on plains, and rolls 40 or less on 1d100. Heroes without the
        /// 128ul feature bit stop after that. Others get a 1 in 100 doomtalker event on plains or
        /// forest, and otherwise, until the temple is revealed, a hint of its direction, with its
        /// location chosen on first use.
        /// </summary>
        public void CheckForReadTheSkyEncounter()
        {
            dmHero currentHero = this.theGame.dungeonMans;
            LocValue checkLoc = currentHero.Location;
            WorldTile me = this.GetTile(checkLoc);

            bool farmerDude = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS) <= 0
                && (currentHero.GetScriptVar("received_starter_map") != "true") && currentHero.iLevel >= 8 &&
                currentHero.Location.X > MAX_FOREST_ZONES/4 && currentHero.Location.Y > MAX_FOREST_ZONES/4 &&
                me.iTerrain == TerrainType.TT_PLAINS && !(dmUtilities.RollDice("1d100") > MAX_MOUNTAIN_ZONES);
            

            // Recovery case: the hero is marked as having received the starter map and still lacks
            // the unlock. If the hero holds neither an adventure map forced to
            // purple_plot_tower_dungeon_data nor the academyitem_foomwardens item, and no
            // gazetteer location has that tower's name, the flag is reset and the first event
            // fires again.
            if((!farmerDude) && (currentHero.GetScriptVar("received_starter_map") == "true") 
                && dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS) == 0)
            {
                //Check for the presence of the dungeon
                bool mementoPresent = false;
                foreach (dmItem item in currentHero.GetInventoryList())
                {
                    if (item is dmAdventureMap && ((dmAdventureMap)item).strForcedArc == "purple_plot_tower_dungeon_data")
                    {
                        mementoPresent = true;
                        break;
                    }else if(item.ArchetypeName == "academyitem_foomwardens")
                    {
                        mementoPresent = true;
                        break;
                    }
                }
                if (!mementoPresent)
                {
                    foreach (KeyValuePair<int, GazetteerLocationEntry> entry in dmGazetteer.locationDictionary)
                    {
                        if (entry.Value.strLocationName == "Anarosh-Cai, The Tower Imperiled")
                        {
                            mementoPresent = true;
                            break;
                        }
                    }
                }
                if (!mementoPresent)
                {
                    currentHero.SetScriptVar_String("received_starter_map", "false");
                    farmerDude = true;
                }
            }

            if (farmerDude)
            {
                currentHero.strOverworldEncounterArc = "outdoor_plains_first_map";
                dmDialogBox db = new dmDialogBox();
                db.dialogInstigator = currentHero;
                db.strDialogText =
                    "A foe appears on the horizon! One of those creatinous Brigands that plague the fields and roads of the land. "
                    + "Something isn't quite right, however. He stumbles clumsily, and it appears that he is covered in wounds.";
                this.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_EnterOutdoorEncounter;
                db.iNumResponses = 1;
                db.dialogResponses[0] = "Let's see what this is all about.";
                this.theGame.dungeonMans.overworldEncounterStartCondition = OverworldEncounterStartCondition.normal;
                this.theGame.SpawnDialog(db, 0);
            }

            if((currentHero.enabledClassFeatures & 128ul) == 0)
            {
                return;
            }

            if(me.iTerrain == TerrainType.TT_PLAINS || me.iTerrain == TerrainType.TT_FOREST)
            {
                if(dmUtilities.RollDice("1d100") <= 1)
                {
                    currentHero.strOverworldEncounterArc = "outdoor_plains_doomtalker";
                    dmDialogBox db = new dmDialogBox();
                    db.dialogInstigator = currentHero;
                    db.strDialogText
                        = "You hear a distant jangle, mixed with the sound of sing-song rhymes from a rasping, elder voice.";
                    this.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_EnterOutdoorEncounter;
                    db.iNumResponses = 1;
                    db.dialogResponses[0] = "I will certainly investigate this.";
                    this.theGame.dungeonMans.overworldEncounterStartCondition = OverworldEncounterStartCondition.normal;
                    this.theGame.SpawnDialog(db, 0);
                    return;
                }
            }

            

            if (dmGazetteer.bStellarAnvilRevealed)
            {
                return;
            }

            if(!dmGazetteer.stellarAnvilLocation.IsValid())
            {
                //Look for a forest tile surrounded by forest or plains
                int iTries = 0;
                // Searches up to 10000 times for a forest tile with X 50 to 79 and Y 8 to 87 whose
                // neighbours, at every compass value from CD_N to CD_NW, are forest or plains. If
                // none is found, it falls back to (30, 12). The location is stored in dmGazetteer,
                // and later calls skip this search while it stays valid.
                while(!dmGazetteer.stellarAnvilLocation.IsValid() && iTries < 10000)
                {
                    iTries++;
                    int guessX = 50 + dmUtilities.RandomInt() % 30;
                    int guessY = 8 + dmUtilities.RandomInt() % 80;
                    WorldTile guess = GetTile(guessX, guessY);
                    if (guess != null && guess.iTerrain == TerrainType.TT_FOREST)
                    {
                        bool good = true;
                        WorldTile fg = null;
                        //Now check all around this tile for good terrain to make its neighbors visible
                        for (CompassDirection cd = CompassDirection.CD_N; cd <= CompassDirection.CD_NW; cd++)
                        {
                            fg = GetTileNeighbor(guess, (int)cd);
                            if(fg.iTerrain != TerrainType.TT_FOREST && fg.iTerrain != TerrainType.TT_PLAINS)
                            {
                                good = false;
                            }
                        }
                        if(good)
                        {
                            dmGazetteer.stellarAnvilLocation = guess.Location;
                        }
                    }
                }

                if(!dmGazetteer.stellarAnvilLocation.IsValid())
                {
                    dmGazetteer.stellarAnvilLocation = new LocValue(30, 12);
                }
            }

            string direction = dmUtilities.GetDirectionAsStringFrom(currentHero.Location, dmGazetteer.stellarAnvilLocation);

            dmDialogBox d = new dmDialogBox();
            d.strDialogText = "Night after night you take note of the movements of the stars, the phase of the moon, "+
                "and the hidden truths of the sky above. "+
                "Though you can never be certain, you feel like there's something waiting for you " + direction + " of here. What could it be?";

            d.dialogInstigator = this.theGame.dungeonMans;
            d.iNumResponses = 1;
            d.dialogResponses[0] = "Interesting!";
            this.theGame.SpawnDialog(d, 0);
        }

        /// <summary>
        /// Opens the star temple at stellarAnvilLocation, moving it to (8, 5) if that tile does not
        /// exist. The tile and its neighbours become explored plains with the grass texture, and
        /// render tiles are rebuilt for the 5 by 5 block of IDs around it. A gateway and gazetteer
        /// entry for temple_of_the_stars_data are created and an effect is spawned.
        /// bStellarAnvilRevealed is then set, so neither EndOfHeroTurnUpdate nor
        /// CheckForReadTheSkyEncounter offers it again.
        /// </summary>
        public void RevealStellarAnvil()
        {
            WorldTile stellarTile = GetTile(dmGazetteer.stellarAnvilLocation);
            WorldTile grassArchetype = theGame.GetTileArchetype("grass_tile");
            if(stellarTile == null)
            {
                dmGazetteer.stellarAnvilLocation = new LocValue(8, 5);
                stellarTile = GetTile(dmGazetteer.stellarAnvilLocation);
            }

            //First set the area around the tile to plains
            stellarTile.iTerrain = TerrainType.TT_PLAINS;
            // This is the override below, so each call also explores the tile's 2 by 2 block.
            OnTileExplored(stellarTile);
            stellarTile.iTextureID = grassArchetype.iTextureID;
            stellarTile.texCoords.X = 1;
            stellarTile.texCoords.Y = 0;
            //Now the neighbors
            for (int i = (int)CompassDirection.CD_N; i <= (int)CompassDirection.CD_NW; i++)
            {
                WorldTile neighbor = GetTileNeighbor(stellarTile, i);
                neighbor.iTerrain = TerrainType.TT_PLAINS;
                OnTileExplored(neighbor);
                neighbor.iTextureID = grassArchetype.iTextureID;
                neighbor.texCoords.X = 0;
                neighbor.texCoords.Y = 0;
            }

            for (int i = stellarTile.iTileID - 2; i <= (stellarTile.iTileID + 2); i++)
            {
                CreateSingleRenderTile(i - iWorldSizeX * 2);
                CreateSingleRenderTile(i - iWorldSizeX);
                CreateSingleRenderTile(i);
                CreateSingleRenderTile(i + iWorldSizeX);
                CreateSingleRenderTile(i + iWorldSizeX * 2);
            }

            //Next spawn the temple entrance
            GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(dmGazetteer.GenerateDungeonEntryForLocation
                (stellarTile, 1, "temple_of_the_stars_data", "Ancient Starlight Temple"));
            dmGateway maccer = this.PlaceAreaEntranceForDataType(stellarTile.Location, "temple_of_the_stars_data");
            maccer.iDestinationFloor = 1;
            maccer.levelName = gde.strLocationName;
            maccer.saveName = maccer.levelName.Replace(' ', '_');
            
            maccer.saveName = (maccer.saveName) + "_F_1";
            maccer.nextAreaThreat = gde.baseThreat;
            maccer.direction = GatewayDirection.down;


            theGame.SpawnEmitterFromArchetype("summoning_poof").Location = dmGazetteer.stellarAnvilLocation;

            dmGazetteer.bStellarAnvilRevealed = true;


            dmDialogBox d = new dmDialogBox();
            d.strDialogText = "Finally, the signs make sense to you. You see it now, a lost place of power,"+
                " hidden in the forest. What power could lay within?";

            d.dialogInstigator = this.theGame.dungeonMans;
            d.iNumResponses = 1;
            d.dialogResponses[0] = "One way to find out!";
            this.theGame.SpawnDialog(d, 0);
        }

        /// <summary>
        /// Exploring any tile explores the 2 by 2 block holding it. Coordinates are rounded down to
        /// even values, so exploring (7, 4) reveals (6, 4), (7, 4), (6, 5) and (7, 5). Tiles off
        /// the map are skipped.
        /// </summary>
        public override void OnTileExplored(WorldTile explored)
        {
            int xLoc = explored.Location.X;
            if (xLoc % 2 != 0)
            {
                xLoc--;
            }
            int yLoc = explored.Location.Y;
            if (yLoc % 2 != 0)
            {
                yLoc--;
            }
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    WorldTile crossTile = GetTile(xLoc + i, yLoc + j);
                    if (crossTile != null)
                    {
                        base.OnTileExplored(crossTile);
                    }
                }
            }
        }

        /// <summary>
        /// Turns an encounter trigger into a dialog. Water tiles never get one. If the local threat
        /// is more than one below the hero's level, or on a 20% roll, the star-reading check runs
        /// instead. Otherwise a retired hero may be set up, Undying heroes skip ordinary fights,
        /// and an encounter is rolled from a terrain table by threat, with an ambush roll unless
        /// the hero has the scouting feature bit.
        /// </summary>
        public void SpawnRandomEncounterAtLocation(WorldTile encounterTile)
        {
            if (encounterTile.iTerrain == TerrainType.TT_WATER)
            {
                return;
            }


            dmHero currentHero = this.theGame.dungeonMans;
            LocValue checkLoc = currentHero.Location;
            int iThreat = DetermineThreatFromLocation(checkLoc);
            // For a level 10 hero, threat 9 gives -1 and continues, while threat 8 gives -2 and
            // diverts to the star-reading check.
            if (iThreat - currentHero.iLevel < -1 || dmUtilities.RollDice("1d100") <= 20)
            {
                CheckForReadTheSkyEncounter();
                return;
            }

            RecordOfPlayerCharacter whoami = null;

            //Spawn in a retired hero?
            if (currentHero.iLevel > 6 && iThreat >= MAX_DESERT_ZONES && dmUtilities.RollDice("1d100") < 5)
            {
                // Requires level above 6, threat 10 or more, and 1d100 below 5 (4%). Only records
                // with careerStatus alive_and_wandering qualify; one is picked at random and its
                // name is stored on theGame for the next map.
                List<RecordOfPlayerCharacter> charactersWhoACRd = dmGazetteer.GetDeadAndRetiredHeroCharacters();
                List<string> appropriateRetiredHeros = new List<string>();
                //Restrictions
                foreach (RecordOfPlayerCharacter hero in charactersWhoACRd)
                {
                    if (hero.careerStatus == HeroCareerStatus.alive_and_wandering)
                        {
                        appropriateRetiredHeros.Add(hero.strName);
                        }
                }

                //If we have some guys
                if (appropriateRetiredHeros.Count >= 1)
                {
                    theGame.strNameOfRetiredAdventurerToSpawnInNextMap = appropriateRetiredHeros[dmUtilities.RandomInt() % appropriateRetiredHeros.Count];

                    whoami = dmGazetteer.GetRecordOfPlayerCharacter(theGame.strNameOfRetiredAdventurerToSpawnInNextMap, false);
                    dmRetiredDungeonmansMonster hero = theGame.ReadRetiredDungeonmansAdventurerActor(theGame.strNameOfRetiredAdventurerToSpawnInNextMap);
                    
                    // A missing record clears the pending name, saves the gazetteer and ends the
                    // encounter. A record whose actor fails to load is instead made a teacher with
                    // the wildcard mastery, the pending name is cleared and saved, and an ordinary
                    // encounter follows.
                    if (whoami == null)
                    {
                        dmUtilities.LogError("Trying to spawn a retired hero encounter, but the hero name '" 
                            + theGame.strNameOfRetiredAdventurerToSpawnInNextMap + "' is returning a null record.");
                        theGame.strNameOfRetiredAdventurerToSpawnInNextMap = null;
                        theGame.SaveGazetteerData();
                        return;
                    }

                    if(hero == null)
                    {
                        dmUtilities.LogError("Trying to spawn a retired hero encounter, but the hero name '"
                            + theGame.strNameOfRetiredAdventurerToSpawnInNextMap + "' is returning a record that doesn't load a hero correctly.");
                        whoami.careerStatus = HeroCareerStatus.alive_and_teaching;
                        theGame.strNameOfRetiredAdventurerToSpawnInNextMap = null;
                        whoami.strBestMasteryArc = "wildcard";
                        whoami.bIsTeacher = true;
                        theGame.SaveGazetteerData();
                    }
                }
            }

            // Undying heroes are spared ordinary encounters; a retired-hero rescue still goes
            // ahead.
            if (currentHero.bUndying && whoami == null)
            {
                theGame.AddStringToLog("You hear a resigned sigh as ^3Ambushing Monsters^7 retreat from a hero with ^3Undying^7 active...");
                return;
            }

            // The plains table is the default; forest, badlands and road tiles use their own
            // tables, all indexed by threat. An encounter archetype that does not load falls back
            // to outdoor_plains_encounter_01.
            string encounterTable = dmUtilities.GetTableEntry("plains_encounter_master_table", iThreat);
            switch (encounterTile.iTerrain)
            {
                case TerrainType.TT_FOREST:
                    encounterTable = dmUtilities.GetTableEntry("forest_encounter_master_table", iThreat);
                    break;
                case TerrainType.TT_BADLANDS:
                    encounterTable = dmUtilities.GetTableEntry("badlands_encounter_master_table", iThreat);
                    break;
                case TerrainType.TT_ROAD:
                    encounterTable = dmUtilities.GetTableEntry("road_encounter_master_table", iThreat);
                    break;
                case TerrainType.TT_PLAINS:
                default:
                    break;
            }

            string strEncounter = dmUtilities.RollOnTable(encounterTable);

            dmOutdoorAreaData encounterData = (dmOutdoorAreaData)this.theGame.GetNewGenerationDataArchetype(strEncounter);

            if (encounterData == null)
            {
                strEncounter = "outdoor_plains_encounter_01";
                encounterData = (dmOutdoorAreaData)this.theGame.GetNewGenerationDataArchetype(strEncounter);
            }

            bool isAmbushed = false;

            //Scouts are never ambushed
            if ((currentHero.enabledClassFeatures & 64ul) == 0 && dmUtilities.RollDice("1d100") < encounterData.iAmbushChance)
            {
                isAmbushed = true;
            }

            // The dialog sprite is taken from a random creature of an encounter type drawn from
            // the encounter's own table at this threat.
            string dialog = null;
            dmDialogBox db = new dmDialogBox();
            currentHero.strOverworldEncounterArc = strEncounter;
            string encounterSubTable = dmUtilities.GetTableIfExists(encounterData.strEncounterTable).GetEntry(iThreat);
            dmEncounterData encounterTypeData = (dmEncounterData)this.theGame.GetNewGenerationDataArchetype(dmUtilities.RollOnTable(encounterSubTable));
            db.instigatorSprites.Add(this.theGame.theRenderer.GetSpriteByName(encounterTypeData.GetSpriteNameForRandomCreatureInEncounter()));

            // A pending retired-hero name takes precedence over an ambush and swaps in that hero's
            // sprite. An ambush offers only the fight. A normal encounter also offers to avoid it,
            // labelled as scouting when the hero has that feature bit.
            if (!String.IsNullOrEmpty(theGame.strNameOfRetiredAdventurerToSpawnInNextMap))
            {
                dialog = "The sounds of a pitched battle ring out in the distance. You climb a nearby rise to see a tremendous conflict: ^3"
                    + whoami.strName + ", a retired " + whoami.strClassName + "^7, is surrounded by foes! "
                    + "Though mighty (as all Dungeonmens are), the battle is going poorly, and your help is sorely needed. What say you!?";
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_OutdoorRescueRetiredMans;
                db.iNumResponses = 2;
                db.dialogResponses[0] = "To the rescue!";
                db.dialogResponses[1] = "Every great Dungeonmans deserves to die in battle, I'll just let nature take its course.";
                theGame.dungeonMans.overworldEncounterStartCondition = OverworldEncounterStartCondition.normal;
                db.bUseInstigatorSpriteList = true;
                db.instigatorSprites.Clear();
                db.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName(whoami.strHeroSprite));
            }
            else if(isAmbushed)
            {
                dialog = encounterData.strDialogAmbush;
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_OutdoorAmbush;
                db.iNumResponses = 1;
                db.dialogResponses[0] = "To battle!";
                theGame.dungeonMans.overworldEncounterStartCondition = OverworldEncounterStartCondition.player_ambushed;
            }else
            {
                dialog = encounterData.strDialogNormal;
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_EnterOutdoorEncounter;
                db.iNumResponses = 2;
                db.dialogResponses[0] = "To battle!";
                if ((currentHero.enabledClassFeatures & 64ul) > 0)
                {
                    db.dialogResponses[1] = "^3[Scouting]^7 Avoid this encounter.";
                }
                else
                {
                    db.dialogResponses[1] = "Try to avoid this encounter.";
                }
                theGame.dungeonMans.overworldEncounterStartCondition = OverworldEncounterStartCondition.normal;
            }
            db.strDialogText = dialog;
            this.theGame.SpawnDialog(db, 0);
        }

        public override void Update(GameTime gameTime, dmGame theGame)
        {
            base.Update(gameTime, theGame);
        }

        /// <summary>
        /// Mountains, water and forest mountains are blocked; every other terrain is allowed
        /// whether or not the game has finished loading.
        /// </summary>
        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            WorldTile checkTile = this.GetTile(iXLoc, iYLoc);
            
            if (checkTile.iTerrain == TerrainType.TT_MOUNTAIN || checkTile.iTerrain == TerrainType.TT_WATER || checkTile.iTerrain == TerrainType.TT_FORESTMOUNTAIN)
            {
                return false;
            }

            if (theGame.bGameNotLoadedYet)
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// Keeps mountainTileIDs and forestTileIDs in step with the map, so the later clump and
        /// badlands passes do not pick a tile that has become road.
        /// </summary>
        public override WorldTile TurnTileToRoad(ref WorldTile changeTile, dmGame theGame, string roadTileType)
        {
            if(mountainTileIDs.Contains(changeTile.iTileID))
            {
                mountainTileIDs.Remove(changeTile.iTileID);
            }
            if(forestTileIDs.Contains(changeTile.iTileID))
            {
                forestTileIDs.Remove(changeTile.iTileID);
            }
            return base.TurnTileToRoad(ref changeTile, theGame, roadTileType);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, DungeonmansWorldVersions SavedVersion)
        {
            base.ReadFromBinaryFile(ref r, theGame, SavedVersion);
        }

        /// <summary>
        /// Consumes the creature's path stack. Each tile the hero could not enter becomes badlands
        /// if it was mountain, or plains otherwise. overworld_tree, simple_wall and simple_mountain
        /// objects on every path tile are removed.
        /// </summary>
        public override void CreateWalkablePath(dmCreature pathMaker, dmGame theGame, bool bForOverworld)
        {
            while(pathMaker.currentPath.Count > 0)
            {
                LocValue AH = pathMaker.currentPath.Pop();
                WorldTile thisWay = GetTile(AH.X, AH.Y);
                if (!CheckPotentialHeroPosition(AH.X, AH.Y, theGame))
                {
                    if(thisWay.iTerrain == TerrainType.TT_MOUNTAIN)
                    {
                        ChangeTileToArchetype(ref thisWay, TerrainType.TT_BADLANDS, true);
                    }
                    else
                    {
                        ChangeTileToArchetype(ref thisWay, TerrainType.TT_PLAINS, true);
                    }
                }

                //Very inanimate tile contents get removed
                foreach(dmObject objAt in thisWay.ContainedObjects())
                {
                    if (objAt.ArchetypeName == "overworld_tree" || objAt.ArchetypeName == "simple_wall" || objAt.ArchetypeName == "simple_mountain")
                    {
                        objAt.RemoveMeFromGame(theGame);
                    }
                }
            }
        }
    }
}
