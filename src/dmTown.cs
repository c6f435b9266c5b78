/*
 * Builds and runs a town level on a 46 by 46 outdoor grid that is always fully lit and explored.
 * GenerateWorld seeds the generator, loads the town generation data, fills every tile with the
 * base terrain and calls BuildTownSeptember2014. That method lays a central plaza and a west road,
 * stamps blueprint buildings with CreateBuilding, and paths roads between the building doors with
 * a navigator creature. Saving writes the threat, the gateway ID and the town center after the
 * base data, and loading reads them back in the same order. Both a freshly generated map and a
 * loaded one finish in PostLoadMapCleanup, which restyles roads and counters, closes doors,
 * relinks the gateway, and places the memorial stone and the Doomtalker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// A dungeon level with no line-of-sight rules and no stairs. The hero leaves by walking within
    /// two tiles of any map edge, and every tile shares the one threat value taken from the
    /// overworld.
    /// </summary>
    public class dmTown : dmDungeonLevel
    {
        public int			 iWalledCityChance;

        public int			 iTownSizeX;
        public int			 iTownSizeY;

        public LocValue		 townNWCorner;
        /// <summary>
        /// Set to half the world size in InitializeFromData, then set again by whichever layout
        /// method runs. It is saved and loaded, and PlaceHeroStatueIfNeeded uses it to find the
        /// fountain tile. CreateBuilding and PlaceBuildingBlock declare a local of the same name,
        /// computed from the world size, so they never read this field.
        /// </summary>
        public LocValue 	 townCenter;
        /// <summary>
        /// Set from the area name in GenerateWorld before InitializeFromData passes it to
        /// InitializeWorld. That order is why it has to be assigned first.
        /// </summary>
        protected string	 strTownName;

        /// <summary>
        /// Holds only what is added explicitly, as BuildAnInn does with its innkeeper.
        /// SpawnTownsmans does not add to it.
        /// </summary>
        public List<dmTownsmans>	 ListOfNPCs;
        /// <summary>
        /// Filled by AddBuildingAnchor. Only CreateTownLayout1 and CreateTownLayout2 read it.
        /// </summary>
        public List<TownBuildingAnchor>	 buildingAnchors;

        // order is north, east, south, west
        public int[] townGates;

        /// <summary>
        /// Comes from iBaseThreat in GenerateWorld. DetermineThreatFromLocation returns it for
        /// every tile, and it is the first value written after the base save data.
        /// </summary>
        public int iOverworldThreatAtThisLocation;

        /// <summary>
        /// Together with the fully lit and explored tiles set in GenerateWorld and Update, this
        /// lets the whole town be seen from anywhere.
        /// </summary>
        public override bool enforceLOS()
        {
            return false;
        }

        /// <summary>
        /// The entry gateway is ignored. Every arrival uses the startLocation set by the layout
        /// method, which BuildTownSeptember2014 puts at (2, townCenter.Y) on the west road.
        /// </summary>
        public override LocValue GetStartLocation(dmGateway entry)
        {
            return startLocation;
        }

        //override this if you want the town's edges to be different, or use custom object arrangement, etc.
        public override bool ShouldDrawHangingEdgeTileIfTileUnderMeIsNull()
        {
            return false;
        }


        /// <summary>
        /// genData must already be assigned, because the colors below are read from it.
        /// GenerateWorld takes care of this by setting genData before it calls here.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            // The sizes must be set before InitializeWorld runs, because it builds the world using
            // them. With 46 the center comes out at (23, 23).
            iWorldSizeX = 46;
            iWorldSizeY = 46;

            townNWCorner.X = 2;
            townNWCorner.Y = 2;

            townCenter.X = iWorldSizeX / 2;
            townCenter.Y = iWorldSizeY / 2;

            InitializeWorld(iWorldSizeX, iWorldSizeY, strTownName, theGame);

            iWalledCityChance = 60;

            // The lists are recreated on every call, so a second initialization drops all rooms,
            // NPCs and anchors recorded before it.
            ListOfRooms    = new List<dmDungeonRoom>();
            ListOfNPCs     = new List<dmTownsmans>();
            buildingAnchors = new List<TownBuildingAnchor>();

            townGates = new int[4];

            unlitColor    = genData.unlitColor;
            dungeonBGColor = genData.bgColor;

            // The base initialization runs last, after this level's sizes, lists and colors are in
            // place.
            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            // Seeding comes before any layout step, so every random draw made while building
            // starts from the state derived from WorldGenSeed.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            // The archetype is cast to town data. dunData is given the same object, so base-class
            // code, and the door type read by CreateBuilding's 'D' cell, see the same generation
            // data.
            genData = (dmTownData) theGame.GetNewGenerationDataArchetype(strGenData);

            dunData = (dmDungeonData)genData;

            iOverworldThreatAtThisLocation = iBaseThreat;

            strTownName = strAreaName;
            // Runs after genData and strTownName are set, because it reads the colors from the
            // first and passes the second to InitializeWorld.
            InitializeFromData(theGame);

            bAlwaysVisible = true;

            levelName = strTownName;

            // Spaces in the level name become underscores for the save name, so "Old Mill" becomes
            // "Old_Mill".
            saveName = levelName.Replace(' ', '_');

            // Every tile starts as the first terrain type in the town data and is marked explored,
            // in hero view and at full brightness. Tile j sits at (j % width, j / width), so with
            // a width of 46, j = 95 maps to (3, 2).
            for (int j = 0; j < iMaxTiles; j++)
            {
                worldTileData[j] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
                worldTileData[j].iTileID = j;
                worldTileData[j].Location.X = j % iWorldSizeX;
                worldTileData[j].Location.Y = j / iWorldSizeX;
                worldTileData[j].bExplored = true;
                worldTileData[j].bHasHeroLOS = true;
                worldTileData[j].bIsLit = true;
                worldTileData[j].fBrightness = 1;
                worldTileData[j].iXVariance = GetOutdoorWildGrassTileVariance();
            }

            // The step is height minus one, so y takes only 0 and 45 before passing the bottom
            // edge. This clips the top and bottom rows. They are not in the building ban list, so
            // the later unclip pass leaves them clipped.
            for (int y = 0; y < iWorldSizeY; y += iWorldSizeY-1) // only top and bottom row
            {
                for (int x = 0; x < iWorldSizeX; x += 1) // every column
                {
                    worldTileData[x + y * iWorldSizeX].bClipped = true;
                }
            }
            BuildTownSeptember2014();

            // The overworld gateway is a hidden actor on tile (0, 0). Its ID is what
            // WriteToBinaryFile stores.
            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            gatewayOutOfArea.Location.X = 0;
            gatewayOutOfArea.Location.Y = 0;
            AddObjectToTile(gatewayOutOfArea, 0, 0);
            gatewayOutOfArea.bDontDrawMe = true;
      
            // The mayor stands two tiles east of the plaza center. He is linked to this town's
            // gazetteer entry, found by level name; the town ID the lookup returns is not used
            // here.
            NPCTownMayor mayor = (NPCTownMayor) SpawnCreature(new LocValue(townCenter.X + 2, townCenter.Y), "npc_town_mayor", 2);
            int iTownID = 0;
            mayor.myTown = dmGazetteer.GetGTEForTown(levelName, ref iTownID);
            mayor.strTownName = levelName;

            // Uses the same finishing pass that runs after a save is loaded, so road styling,
            // lighting and render data come out the same either way.
            PostLoadMapCleanup(theGame);
        }

        /// <summary>
        /// Sorts the game's building layouts into eight buckets indexed by buildingType, keeping
        /// their order. Buckets with no layouts stay as empty lists. A buildingType outside 0 to 7
        /// throws an IndexOutOfRangeException here.
        /// </summary>
        protected List<dmTownBuildingInfo>[] SortBuildingBlueprints()
        {
            List<dmTownBuildingInfo>[] listsByType = new List<dmTownBuildingInfo>[8];
            for (int i = 0; i < 8; ++i)
            {
                listsByType[i] = new List<dmTownBuildingInfo>();
            }

            foreach (dmTownBuildingInfo tb in theGame.buildingLayouts)
            {
                listsByType[tb.buildingType].Add(tb);
            }
            return listsByType;
        }

        /// <summary>
        /// An empty hook in this class. No layout is built unless a subclass overrides it.
        /// </summary>
        public virtual void CreateTownLayout(dmGame _theGame) { }

        /// <summary>
        /// A fixed layout that moves townCenter to (30, 17). It lays a road plaza and a road square
        /// and registers property anchors through AddBuildingAnchor. GenerateWorld does not call
        /// it; it calls BuildTownSeptember2014 instead.
        /// </summary>
        public virtual void CreateTownLayout1()
        {
            List<dmTownBuildingInfo>[] listsByType = SortBuildingBlueprints();

            townCenter.X = 30;
            townCenter.Y = 17;
            // road rectangle "X" in the center
            for (int xx = townCenter.X - 2; xx <= townCenter.X + 2; ++xx)
            {
                for (int yy = townCenter.Y - 1; yy <= townCenter.Y + 2; ++yy)
                {
                    ChangeTileToArchetype(xx, yy, TerrainType.TT_ROAD);
                }
            }

            // given the X size of the map, the statue needs to go right on the X now, not under it
            // we know the center tile is on the X anyway
            SpawnActorProp(townCenter.X, townCenter.Y, "fountain_splashy");

            // Runs three road rows, from the row above the center to the row below it, west from
            // the plaza to column 0.
            for (int yy = townCenter.Y - 1; yy <= townCenter.Y + 1; ++yy)
            {
                ConvertLineToTerrain(new LocValue(townCenter.X, yy), new LocValue(0, yy), TerrainType.TT_ROAD);
            }

            // With the center at x 30, i takes the values 5, 11, 17 and 23. Each pass turns a
            // three-tile stretch of the middle road row back into plains and puts a tree at each
            // end.
            for (int i = 5; i < townCenter.X - 4; i += 6)
            {
                ConvertLineToTerrain(new LocValue(i, townCenter.Y), new LocValue(i + 2, townCenter.Y), TerrainType.TT_PLAINS);
                AddTree(i, townCenter.Y);
                AddTree(i + 2, townCenter.Y);
            }

            AddTree(townCenter.X - 2, townCenter.Y - 2);
            AddTree(townCenter.X - 2, townCenter.Y + 2);
            AddTree(townCenter.X + 2, townCenter.Y - 2);
            AddTree(townCenter.X + 2, townCenter.Y + 2);

            // These four lines outline a square of road 15 tiles on a side, with its north-west
            // corner at the plaza center.
            ConvertLineToTerrain(townCenter, new LocValue(townCenter.X + 15, townCenter.Y), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(townCenter.X, townCenter.Y + 15), new LocValue(townCenter.X + 15, townCenter.Y + 15), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(townCenter.X + 15, townCenter.Y), new LocValue(townCenter.X + 15, townCenter.Y + 15), TerrainType.TT_ROAD);
            ConvertLineToTerrain(townCenter, new LocValue(townCenter.X, townCenter.Y + 15), TerrainType.TT_ROAD);


            AddBuildingAnchor(5, 5, CompassDirection.CD_N);
            AddBuildingAnchor(15, 5, CompassDirection.CD_N);
            AddBuildingAnchor(25, 5, CompassDirection.CD_N);
            AddBuildingAnchor(35, 5, CompassDirection.CD_N);
            AddBuildingAnchor(45, 5, CompassDirection.CD_N);

            AddBuildingAnchor(5, 20, CompassDirection.CD_S);
            AddBuildingAnchor(15, 20, CompassDirection.CD_S);
            AddBuildingAnchor(townCenter.X + 17, 20, CompassDirection.CD_E);
            AddBuildingAnchor(townCenter.X + 17, 30, CompassDirection.CD_E);

            // The start is the tile just south of the fountain.
            startLocation.X = townCenter.X;
            startLocation.Y = townCenter.Y + 1;

            int numSpecialBuildings = 0; //Never let this top 3
            foreach (TownBuildingAnchor tba in buildingAnchors)
            {
                // Draws 0 to 9. Draws 0 to 5 give type 0, 6 and 7 give type 1, and 8 and 9 give
                // type 2. Once three special buildings have been counted, every anchor gets type
                // 0.
                int type = dmUtilities.RandomInt() % 10;
                int searchType = 0;
                if (type < 6 || numSpecialBuildings >= 3)
                {
                    searchType = 0;
                }
                else if (type < 8)
                {
                    searchType = 1; //Bar (rare)
                    numSpecialBuildings += 1;
                }
                else
                {
                    searchType = 2; //shop (very rare)
                    numSpecialBuildings += 1;
                }

                // Keeps only blueprints whose link status for the anchor's direction is nonzero.
                // If none qualify, bi.Count is zero and the modulo on the next line throws a
                // DivideByZeroException.
                var bi = listsByType[searchType].FindAll(delegate(dmTownBuildingInfo amt) { 
                    return amt.GetAreaLinkStatus(tba.directionOfProperty) != 0; 
                });

                var blueprint = bi[dmUtilities.RandomInt() % bi.Count];
            }

            foreach (dmTownBuildingInfo bd in theGame.buildingLayouts)
            {
            }
        }

        /// <summary>
        /// A second fixed layout with the center at (30, 20). It uses two-tile-wide roads: one from
        /// the west edge, one north to south at columns 25 and 26, and one east at rows 14 and 15.
        /// A small fountain square sits at (18, 34). GenerateWorld does not call it.
        /// </summary>
        public virtual void CreateTownLayout2()
        {
            List<dmTownBuildingInfo>[] listsByType = SortBuildingBlueprints();

            townCenter.X = 30;
            townCenter.Y = 20;

            AddBuildingAnchor(3, 3, CompassDirection.CD_N);
            AddBuildingAnchor(14, 5, CompassDirection.CD_N);

            AddBuildingAnchor(3, 16, CompassDirection.CD_S);
            AddBuildingAnchor(3, 29, CompassDirection.CD_W);

            AddBuildingAnchor(14, 19, CompassDirection.CD_S);

            AddBuildingAnchor(42, 3, CompassDirection.CD_N);

            AddBuildingAnchor(39, 16, CompassDirection.CD_S);
            AddBuildingAnchor(50, 16, CompassDirection.CD_S);

            AddBuildingAnchor(28, 17, CompassDirection.CD_E);
            AddBuildingAnchor(28, 28, CompassDirection.CD_E);



            // roads from the start
            ConvertLineToTerrain(new LocValue(0, 14), new LocValue(13, 14), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(0, 15), new LocValue(14, 15), TerrainType.TT_ROAD);

            // A second two-wide stretch, at rows 16 and 17, joins the entry road to the
            // north-south road at columns 25 and 26.
            ConvertLineToTerrain(new LocValue(12, 16), new LocValue(26, 16), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(13, 17), new LocValue(26, 17), TerrainType.TT_ROAD);

            ConvertLineToTerrain(new LocValue(25, 0), new LocValue(25, 39), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(26, 0), new LocValue(26, 39), TerrainType.TT_ROAD);

            ConvertLineToTerrain(new LocValue(26, 14), new LocValue(59, 14), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(26, 15), new LocValue(59, 15), TerrainType.TT_ROAD);

            // set up the start of the map
            startLocation.X = 2;
            startLocation.Y = 14;

            // road ring at square tile point 18,34
            LocValue roadSquareCenter = new LocValue(18, 34);
            // A 3 by 3 road patch around (18, 34) holds the fountain. A single road line then runs
            // east from it to column 25, the main north-south road.
            for (int xx = roadSquareCenter.X - 1; xx <= roadSquareCenter.X + 1; ++xx)
            {
                for (int yy = roadSquareCenter.Y - 1; yy <= roadSquareCenter.Y + 1; ++yy)
                {
                    ChangeTileToArchetype(xx, yy, TerrainType.TT_ROAD);
                }
            }

            ConvertLineToTerrain(roadSquareCenter, new LocValue(25, 34), TerrainType.TT_ROAD);
            SpawnActorProp(roadSquareCenter, "fountain_splashy");

            // Puts trees on rows 33 and 35 for x 20 to 24, so they line both sides of the row-34
            // road to the fountain.
            for (int i = 20; i < 25; ++i)
            {
                AddTree(i, 33);
                AddTree(i, 35);
            }

            AddTree(15, 30);
            AddTree(21, 31);
            AddTree(18, 37);
            AddTree(15, 36);
            AddTree(22, 39);

            // building generation from old code down here
            int numSpecialBuildings = 0; //Never let this top 3
            foreach (TownBuildingAnchor tba in buildingAnchors)
            {
                // Uses the same split as CreateTownLayout1: six in ten draws give type 0 and two
                // in ten each give types 1 and 2, with at most three special buildings.
                int type = dmUtilities.RandomInt() % 10;
                int listType = 0;
                if (type < 6 || numSpecialBuildings >= 3)
                {
                    listType = 0;
                }
                else if (type < 8)
                {
                    listType = 1; //Bar (rare)
                    numSpecialBuildings += 1;
                }
                else
                {
                    listType = 2; //shop (very rare)
                    numSpecialBuildings += 1;
                }

                var bi = listsByType[listType].FindAll(delegate(dmTownBuildingInfo amt) {
                    return amt.GetAreaLinkStatus(tba.directionOfProperty) != 0;
                });


                var blueprint = bi[dmUtilities.RandomInt() % bi.Count];
            }  

            foreach (dmTownBuildingInfo bd in theGame.buildingLayouts)
            {

            }
        }

        /// <summary>
        /// The layout GenerateWorld uses. It first lays a plaza and a west road. Then it places
        /// random buildings, keeping them clear of a list of banned rectangles; each building adds
        /// its door anchor and bans its own tiles from roads. The banned tiles are clipped, and
        /// roads are pathed between every pair of anchors. Finally the tiles are unclipped, the
        /// fountain is placed and the edge trees are added. Anchors are added at the front of the
        /// list, so the newest come first.
        /// </summary>
        public void BuildTownSeptember2014()
        {
            LinkedList<WorldTile> buildingAnchorLocations = new LinkedList<WorldTile>();
            List<int> bannedFromRoadTiles = new List<int>();
            List<Rectangle> bannedFromBuildingRects = new List<Rectangle>();

            // With a 46 by 46 world the center is (23, 23). This replaces any value set earlier.
            townCenter.X = iWorldSizeX / 2;
            townCenter.Y = iWorldSizeY / 2;

            // center the town is easier I think than lining up to four room points

            // town center
            for (int xx = townCenter.X - 2; xx <= townCenter.X + 2; ++xx)
            {
                for (int yy = townCenter.Y - 2; yy <= townCenter.Y + 2; ++yy)
                {
                    ChangeTileToArchetype(xx, yy, TerrainType.TT_ROAD);
                }
            }

            // Three road rows, y 22 to 24, run from the center west to column 0, the edge where
            // the hero starts.
            for (int yy = townCenter.Y - 1; yy <= townCenter.Y + 1; ++yy)
            {
                ConvertLineToTerrain(new LocValue(townCenter.X, yy), new LocValue(0, yy), TerrainType.TT_ROAD);
            }

            // trees and grass for the horizontal line bleeding out from the center
            for (int i = 5; i < townCenter.X - 4; i += 6)
            {
                ConvertLineToTerrain(new LocValue(i, townCenter.Y), new LocValue(i + 2, townCenter.Y), TerrainType.TT_PLAINS);
                //city does not have much woodland
                AddTree(i, townCenter.Y);
                AddTree(i + 2, townCenter.Y);
            }

            // trees near the center
            AddTree(townCenter.X - 2, townCenter.Y - 2);
            AddTree(townCenter.X - 2, townCenter.Y + 2);
            AddTree(townCenter.X + 2, townCenter.Y - 2);
            AddTree(townCenter.X + 2, townCenter.Y + 2);

            // road anchors from center to north and west edges
            buildingAnchorLocations.AddFirst(GetTile(townCenter.X, townCenter.Y - 2));
            buildingAnchorLocations.AddFirst(GetTile(townCenter.X - 2, townCenter.Y));
            //and the far west edge
            buildingAnchorLocations.AddFirst(GetTile(2, townCenter.Y));

            // rects for buildings we never want to overlap (road center, west-most point of road)
            bannedFromBuildingRects.Add(new Rectangle(townCenter.X - 3, townCenter.Y - 3, 6, 6));
            bannedFromBuildingRects.Add(new Rectangle(0, townCenter.Y - 3, townCenter.X, 6));

            //start of world
            startLocation = new LocValue(2, townCenter.Y);

            // Caps the filler loop below. That loop does not stop when a building fits, so it
            // always makes all 10000 placement tries.
            int MaxAttempts = 10000;

            // sort the building blueprints into their shop types
            List<dmTownBuildingInfo>[] blueprints = SortBuildingBlueprints();

            // big buildings pass
            if (dmUtilities.RollDice("1d10") > 1)
            {
                BuildSomeNumberOfBuildings(1, 5, blueprints, buildingAnchorLocations, bannedFromRoadTiles, bannedFromBuildingRects); // one tavern
            }
            else
            {
                BuildSomeNumberOfBuildings(1, 6, blueprints, buildingAnchorLocations, bannedFromRoadTiles, bannedFromBuildingRects); // one pig farm
            }
           
            BuildSomeNumberOfBuildings(2, 2, blueprints, buildingAnchorLocations, bannedFromRoadTiles, bannedFromBuildingRects); // two shops
            BuildSomeNumberOfBuildings(3, 1, blueprints, buildingAnchorLocations, bannedFromRoadTiles, bannedFromBuildingRects); // three stores
            
            while (MaxAttempts > 0)
            {
                MaxAttempts--;

                var bp = blueprints[1][dmUtilities.RandomInt() % blueprints[1].Count];
                // The north-west corner is drawn from 8 to 29 on each axis, since 46 minus 24 is
                // 22 and 8 is added. The rectangle has the blueprint's exact size. Because the
                // right edges are exclusive, a new building can sit right against an older one
                // without counting as an overlap.
                Rectangle newBuildingRect = new Rectangle(dmUtilities.RandomInt() % (iWorldSizeX - 24) + 8,
                    dmUtilities.RandomInt() % (iWorldSizeY - 24) + 8, bp.width, bp.height);

                bool bPossible = true;
                foreach (Rectangle bannedRect in bannedFromBuildingRects)
                {
                    if (bannedRect.Intersects(newBuildingRect))
                    {
                        bPossible = false;
                    }
                }

                if (bPossible)
                {
                    CreateBuilding(newBuildingRect.X, newBuildingRect.Y, bp, buildingAnchorLocations, bannedFromRoadTiles, bannedFromBuildingRects);
                    bannedFromBuildingRects.Add(newBuildingRect);
                }
            }

            // clip the building tiles so the roads path around them
            foreach (int iClip in bannedFromRoadTiles)
            {
                GetTile(iClip).bClipped = true;
            }

            // pathing algorithm
            // path directly between all unclipped anchor locations

            int iAnchors = 1;

            // This creature is used only as the path searcher. FindBestPath leaves the route in
            // its currentPath stack.
            dmCreature blockyManNavigator = new dmTownRoadBuilder();

            // Every pair of anchors is joined once, so n anchors give n(n-1)/2 paths. Three
            // starting anchors plus six buildings make 9 anchors and 36 paths. Later paths can run
            // along roads laid by earlier ones.
            for (LinkedListNode<WorldTile> node = buildingAnchorLocations.First; node != null; node = node.Next)
            {
                for (LinkedListNode<WorldTile> otherNode = node.Next; otherNode != null; otherNode = otherNode.Next)
                {
                    FindBestPath(node.Value, otherNode.Value, blockyManNavigator, true);
                    // Every step is popped and turned into road, which leaves the stack empty
                    // before the next pair is searched.
                    while (blockyManNavigator.currentPath.Count > 0)
                    {
                        LocValue locValTemp = blockyManNavigator.currentPath.Pop();
                        WorldTile wt = GetTile(locValTemp.X, locValTemp.Y);
                        ChangeTileToArchetype(ref wt, TerrainType.TT_ROAD);
                    }
                    iAnchors++;
                }
            }

            // unclip everything before the trees
            foreach (int iClip in bannedFromRoadTiles)
            {
                GetTile(iClip).bClipped = false;
            }
            
            // the fountain at the town center
            SpawnActorProp(townCenter.X, townCenter.Y, "fountain_splashy");

            AddTreesAroundTheTown(); 
        }

        /// <summary>
        /// Scatters trees in bands near all four map edges. The offset from the edge starts at 3
        /// and grows by half of itself, rounded down, while it stays below half the width. For a
        /// width of 46 that gives offsets 3, 4, 6, 9, 13 and 19: six bands of 30 tries each.
        /// </summary>
        public void AddTreesAroundTheTown()
        {
            // trees in rings around the map edge
            for (int startOffestFromEdge = 3; startOffestFromEdge < (WorldSizeX / 2); startOffestFromEdge += (int)(startOffestFromEdge * 0.5f))
            {
                // do 30 for each ring
                for (int treesForThisOffset = 0; treesForThisOffset < 30; ++treesForThisOffset)
                {
                    // Both coordinates start between 1 and the offset. One of them is then redrawn
                    // across the whole map, from 0 to size minus 2, so the tile lies along an edge
                    // band rather than only in a corner.
                    int xx = dmUtilities.RandomInt() % startOffestFromEdge + 1, yy = dmUtilities.RandomInt() % startOffestFromEdge + 1;
                    // random maths to get them on or next to an edge
                    if (dmUtilities.RandomDouble() < 0.5)
                    {
                        yy = dmUtilities.RandomInt() % (iWorldSizeY - 1);
                    }
                    else
                    {
                        xx = dmUtilities.RandomInt() % (iWorldSizeX - 1);
                    }

                    // possibly flip it
                    if (dmUtilities.RandomDouble() > 0.5)
                    {
                        xx = this.WorldSizeX - xx - 1;
                    }
                    if (dmUtilities.RandomDouble() > 0.5)
                    {
                        yy = this.WorldSizeY - yy - 1;
                    }

                    // get the tile so we can do some stuff to it and figure out if it's okay to spawn a tree there
                    var checkedTile = GetTile(xx, yy);

                    // the tile must be empty plains and every neighbor must be road or plains
                    if (checkedTile.iTerrain == TerrainType.TT_PLAINS && checkedTile.IsEmpty())
                    {
                        // Despite its name, this flag becomes true when any existing neighbor is
                        // something other than road or plains, such as a wall, fence or floor. A
                        // true flag rejects the tree. Neighbors that are off the map come back
                        // null and are skipped.
                        bool noRoadsAround = false;

                        // Counts from CD_N while the value is below 8, treating the direction enum
                        // as eight consecutive values.
                        for (CompassDirection nTile = CompassDirection.CD_N; (int)nTile < 8; nTile++)
                        {
                            var neighbor = GetTileNeighbor(checkedTile, nTile);
                            if (neighbor == null)
                            {
                                continue;
                            }
                            if (neighbor.iTerrain == TerrainType.TT_ROAD || neighbor.iTerrain == TerrainType.TT_PLAINS)
                            {
                                continue;
                            }
                            noRoadsAround = true;
                        }

                        if (noRoadsAround == false)
                        {
                            AddTree(xx, yy);
                        }
                    }
                }
            }
        }

        //
        //  blueprints comes from SortBuildingBlueprints above, indexed by building type
        //
        private void BuildSomeNumberOfBuildings(int iMaxBuildings, int iType, List<dmTownBuildingInfo>[] blueprints, 
            LinkedList<WorldTile> roadAnchorLocations, List<int> bannedFromRoadTiles, List<Rectangle> bannedFromBuildingRects)
        {
            // Places up to iMaxBuildings buildings of bucket iType at random spots that miss every
            // banned rectangle. Each one gets its door anchor and its own rectangle added, so
            // later buildings avoid it. If 100000 tries run out, the method returns with fewer
            // buildings. An empty bucket makes the blueprint modulo divide by zero.
            int ATTEMPT_CAP = 100000;

            int iBuildingsSoFarOfThisType = 0;
            while ((ATTEMPT_CAP > 0) && (iBuildingsSoFarOfThisType < iMaxBuildings))
            {
                ATTEMPT_CAP--;
                var bp = blueprints[iType][dmUtilities.RandomInt() % blueprints[iType].Count];
                // The corner is drawn from 8 to 29 on each axis for a 46-wide world. Both axes use
                // the world width here.
                Rectangle newBuildingRect = new Rectangle(dmUtilities.RandomInt() % (iWorldSizeX - 24) + 8, dmUtilities.RandomInt() % (iWorldSizeX - 24) + 8, bp.width, bp.height);

                bool bPossible = true;
                foreach (Rectangle bannedRect in bannedFromBuildingRects)
                {
                    if (bannedRect.Intersects(newBuildingRect))
                    {
                        bPossible = false;
                    }
                }

                // The rectangle is banned only after CreateBuilding, which does not read the
                // rectangle list.
                if (bPossible)
                {
                    CreateBuilding(newBuildingRect.X, newBuildingRect.Y, bp, roadAnchorLocations, bannedFromRoadTiles, bannedFromBuildingRects);
                    bannedFromBuildingRects.Add(newBuildingRect);
                    iBuildingsSoFarOfThisType++;
                }
            }
        }

        //  used for large buildings with two floors, etc
        private void PlaceBuildingBlock(LocValue nwCorner, dmTownBuildingInfo td, LinkedList<WorldTile> anchorLocations,
            List<int> bannedFromRoadTiles, List<Rectangle> bannedFromBuildingRects)
        {
            // Stamps a fixed 10 by 10 block. xx and yy are the column and row offsets inside it. A
            // wall ring sits at offsets 2 and 7, with floor inside from 3 to 6. Offsets 1 to 8 are
            // banned from roads, which leaves the outer ring of tiles free for paths.
            int xx = 0, yy = 0; // used as counters until the end
            // The whole 10 by 10 square is banned for buildings, including its outer road ring.
            bannedFromBuildingRects.Add(new Rectangle(nwCorner.X, nwCorner.Y, 10, 10));
            for (int j = nwCorner.X; j < nwCorner.X + 10; ++j)
            {
                for (int k = nwCorner.Y; k < nwCorner.Y + 10; ++k)
                {
                    if (yy == 2 || yy == 7) // edge cases for horizontal building walls
                    {
                        if (xx >= 2 && xx <= 7)
                        {
                            ChangeTileToArchetype(j, k, TerrainType.TT_WALL);
                        }
                    }
                    if (yy >= 2 && yy <= 7) // edge cases for vertical building walls
                    {
                        if (xx == 2 || xx == 7)
                        {
                            ChangeTileToArchetype(j, k, TerrainType.TT_WALL);
                        }
                    }
                    if (yy > 2 && yy < 7 && xx > 2 && xx < 7) // interior
                    {
                        ChangeTileToArchetype(j, k, TerrainType.TT_FLOOR);
                    }
                    // Bans an 8 by 8 square of tile indices (64 entries), computed as x + y ×
                    // width.
                    if (yy >= 1 && yy <= 8 && xx >= 1 && xx <= 8) // ban building to road map interiors
                    {
                        bannedFromRoadTiles.Add(j + k * iWorldSizeX);
                    }
                    yy++;
                }
                yy = 0;
                xx++;
            }

            // get the closest of the tiles to the building at this point and make it an anchor
            List<LocValue> possibleAnchors = new List<LocValue>();
            LocValue nearestAnchor = new LocValue(0, 0);
            LocValue townCenter = new LocValue(iWorldSizeX / 2, iWorldSizeY / 2);

            // The candidates are the midpoints of the north, south, west and east edges of the
            // block, all in the outer ring left free for roads.
            possibleAnchors.Add(new LocValue(nwCorner.X + 5, nwCorner.Y));
            possibleAnchors.Add(new LocValue(nwCorner.X + 5, nwCorner.Y + 9));
            possibleAnchors.Add(new LocValue(nwCorner.X, nwCorner.Y + 5));
            possibleAnchors.Add(new LocValue(nwCorner.X + 9, nwCorner.Y + 5));

            // The search starts from (0, 0), so a candidate is chosen only if it is strictly
            // nearer the map center than that corner. If none is, the anchor stays on tile (0, 0).
            foreach (LocValue locFromList in possibleAnchors)
            {
                if (locFromList.FlatTileDistanceFrom(townCenter) < nearestAnchor.FlatTileDistanceFrom(townCenter))
                {
                    nearestAnchor = locFromList;
                }
            }
            anchorLocations.AddFirst(GetTile(nearestAnchor.X, nearestAnchor.Y));
        }

        /// <summary>
        /// Records a property's north-west corner and the direction it faces. The anchor is
        /// returned so callers can change it after it is added.
        /// </summary>
        public TownBuildingAnchor AddBuildingAnchor(int x, int y, CompassDirection propertyDirection)
        {
            TownBuildingAnchor tba = new TownBuildingAnchor();
            tba.directionOfProperty = propertyDirection;
            tba.propertyNWCorner = new LocValue(x, y);
            buildingAnchors.Add(tba);
            return tba;
        }

        //  pass in null on the final arguments if you don't want doors and paths built to the new building
        public void CreateBuilding(int x, int y, dmTownBuildingInfo td, LinkedList<WorldTile> anchorLocations,
            List<int> bannedFromRoadTiles, List<Rectangle> bannedFromBuildingRects)
        {
            // blank strings on field for warning removal
            string npc1 = "", npc2 = "", prop1 = "", prop2 = "";
            // floors for those special npc props
            TerrainType ttProp1 = TerrainType.TT_FLOOR, ttProp2 = TerrainType.TT_FLOOR2;

            // we keep track of these four things because we want to add items or actors to them after their creation
            List<int> shopkeepTileList1 = new List<int>();
            // Builds one blueprint cell by cell from its character grid, row by row, setting
            // terrain and spawning props and NPCs. Every cell is banned from roads except 'd' door
            // cells, which become anchor candidates. Counter cells '0' and '9' get countertops
            // afterwards, owned by the first and second special NPC. The 'd' cell nearest the map
            // center is added as the building's road anchor. A null ban list or anchor list skips
            // that part.
            List<int> shopkeepTileList2 = new List<int>();
            dmTownsmans shopkeeper = null;
            dmTownsmans npc2Actor = null;

            // get information about this building
            GetSpecialNPCSForBuildingType(td.buildingType, ref npc1, ref npc2, ref prop1, ref prop2, ref ttProp1, ref ttProp2);

            // record a list of doors that spawned on this building's floor
            List<LocValue> doorsSpawnedOnFloor = new List<LocValue>();
            List<dmDoor> doorActorPointerList = new List<dmDoor>();

            // used to track current anchor and distance to give it in a post-building pass
            LocValue nearestAnchor = new LocValue(0, 0);
            LocValue townCenter = new LocValue(iWorldSizeX / 2, iWorldSizeY / 2);

            // we go to the east and then south to build the building by the object layout typed out in the table as a grid

            // the grid data is read from index 2 onward
            int iGridX = 2;
            // This value carries over between cells. A character with no case below keeps the
            // previous cell's terrain, or the dungeon base terrain if it is the very first cell.
            TerrainType tFloorTypeToUse = TerrainType.TT_DUNGEON_BASE;

            LocValue buildingLocForObject = new LocValue(x, y);
            string actorTypeToSpawn = "";
            // pattern variance to apply to the current tile
            int iTilesWithPatternVariance = 0;

            for (int height = 0; height < td.height; ++height)
            {
                for (int width = 0; width < td.width; ++width, ++iGridX) // when this fails we're done
                {
                    buildingLocForObject.X = x + width;
                    buildingLocForObject.Y = y + height;

                    actorTypeToSpawn = "";

                    // completely ban this tile from road map building
                    if (bannedFromRoadTiles != null)
                    {
                        bannedFromRoadTiles.Add(buildingLocForObject.X + buildingLocForObject.Y * iWorldSizeX);
                    }

                    // The grid is read row by row, starting at index 2. In a 5-wide blueprint, row
                    // 1, column 3 reads areaData[2 + 5 + 3], which is areaData[10].
                    char c = td.areaData[iGridX];
                    switch (c)
                    {
                        case 'x':
                            tFloorTypeToUse = TerrainType.TT_PLAINS;
                            break;
                        // A 'd' cell is an outdoor opening on plains, unlike 'D', which puts a
                        // door actor on the floor. Removing it from the ban list keeps it
                        // pathable, so roads can end there.
                        case 'd':
                            tFloorTypeToUse = TerrainType.TT_PLAINS;
                            // preserve door locations, first step in path generation
                            if (doorsSpawnedOnFloor != null)
                            {
                                doorsSpawnedOnFloor.Add(buildingLocForObject);
                            }
                            // door tiles can road path
                            if (bannedFromRoadTiles != null)
                            {
                                bannedFromRoadTiles.Remove(buildingLocForObject.X + buildingLocForObject.Y * iWorldSizeX);
                            }
                            break;
                        case '#':
                            tFloorTypeToUse = TerrainType.TT_WALL;
                            break;
                        case 'f':
                            tFloorTypeToUse = TerrainType.TT_FENCE;
                            break;
                        case ',':
                            tFloorTypeToUse = TerrainType.TT_PLAINS;
                            // Gives a variance from 0 to 7. Because the value is applied only when
                            // nonzero, a draw of 0 leaves the tile's existing variance unchanged.
                            iTilesWithPatternVariance = dmUtilities.RandomInt() % 8;
                            break;
                        case '.':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            break;
                        case 'r':
                            tFloorTypeToUse = TerrainType.TT_PLAINS;
                            actorTypeToSpawn = "barrel_short";
                            break;
                        case 'H':
                            tFloorTypeToUse = TerrainType.TT_FENCE;
                            break;
                        case 'D':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            // The door archetype comes from the level's generation data. Door
                            // actors spawned here are gathered in doorActorPointerList for the
                            // shopkeeper.
                            actorTypeToSpawn = dunData.doorType;
                            break;
                        case 'T':
                            tFloorTypeToUse = TerrainType.TT_PLAINS;
                            actorTypeToSpawn = "town_tree";
                            break;
                        case 't':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            actorTypeToSpawn = "house_table_prop";
                            break;
                        case 'S':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            actorTypeToSpawn = "stove_prop";
                            break;
                        case 's':
                            tFloorTypeToUse = TerrainType.TT_FLOOR3;
                            break;
                        case 'P':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            actorTypeToSpawn = "npc";
                            break;
                        case 'p':
                            tFloorTypeToUse = TerrainType.TT_PLAINS;
                            actorTypeToSpawn = "npc";
                            break;
                        case 'B':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            actorTypeToSpawn = "bed_prop";
                            break;
                        case 'b':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            actorTypeToSpawn = "usable_bookshelf";
                            break;
                        case 'g':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            actorTypeToSpawn = "red_yellow_rug_prop";
                            break;
                        case '1':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            actorTypeToSpawn = "specialnpc1"; // this is the owner of the building
                            break;
                        case '2':
                            tFloorTypeToUse = TerrainType.TT_FLOOR;
                            actorTypeToSpawn = "specialnpc2";
                            break;
                        case '3':
                            // The floor under special props comes from
                            // GetSpecialNPCSForBuildingType, so shop signs can stand on outdoor
                            // plains and shelves on indoor floor.
                            tFloorTypeToUse = ttProp1; // if we are using a stone tile, we don't want to blow it away
                            actorTypeToSpawn = "prop1"; // post process this building to use specials from the table
                            break;
                        case '4':
                            tFloorTypeToUse = ttProp2; // if we are using a stone tile, we don't want to blow it away
                            actorTypeToSpawn = "prop2"; // post process this building to use specials from the table
                            break;
                        // Counter cells keep TT_FLOOR5, which PostLoadMapCleanup draws with the
                        // second path look. Countertops are added only after the grid is finished
                        // and the owner has spawned.
                        case '0':
                            tFloorTypeToUse = TerrainType.TT_FLOOR5;
                            shopkeepTileList1.Add(buildingLocForObject.X + buildingLocForObject.Y * iWorldSizeX);
                            break;
                        case '9':
                            tFloorTypeToUse = TerrainType.TT_FLOOR5;
                            shopkeepTileList2.Add(buildingLocForObject.X + buildingLocForObject.Y * iWorldSizeX);
                            break;
                    }

                    ChangeTileToArchetype(buildingLocForObject.X, buildingLocForObject.Y, tFloorTypeToUse, false);
                    // The variance is applied after the tile is changed, then reset, so only the
                    // ',' cell that rolled it is affected.
                    if (iTilesWithPatternVariance != 0)
                    {
                        GetTile(buildingLocForObject.X, buildingLocForObject.Y).iXVariance = iTilesWithPatternVariance;
                        iTilesWithPatternVariance = 0;
                    }

                    // ok, now do some special stuff, switch on the type of the object

                    if (actorTypeToSpawn == "")
                    {
                        // don't add an object
                    }
                    else if (actorTypeToSpawn == "npc")
                    {
                        // can also use a table on case for more specific spawns per building type here
                        if (td.buildingType == 6)
                        {
                            // For a pig farm (type 6) the anchor range is 1d7−2, which gives −1 to
                            // 5. A roll of 1 gives −1, and SpawnTownsmans then skips anchoring, so
                            // that pig is free to wander.
                            SpawnTownsmans(buildingLocForObject, "npc_pig", dmUtilities.RollDice("1d7-2"));
                        }
                        else
                        {
                            // Every other building type draws one of four ordinary townsfolk with
                            // even odds, each anchored within range 2.
                            switch (dmUtilities.RollDice("1d4"))
                            {
                                case 1:
                                    SpawnTownsmans(buildingLocForObject, "npc_generic_male", 2);
                                    break;
                                case 2:
                                    SpawnTownsmans(buildingLocForObject, "npc_generic_female", 2);
                                    break;
                                case 3:
                                    SpawnTownsmans(buildingLocForObject, "npc_town_guard", 2);
                                    break;
                                case 4:
                                    SpawnTownsmans(buildingLocForObject, "npc_town_farmer", 2);
                                    break;
                            }

                        }
                    }
                    // this is the owner of that type of building
                    else if (actorTypeToSpawn == "specialnpc1")
                    {
                        // If a blueprint has more than one '1' cell, shopkeeper ends up as the
                        // last one spawned. That NPC owns the counters and doors.
                        shopkeeper = SpawnTownsmans(buildingLocForObject, npc1, 2);
                        // friendly female names
                        if (shopkeeper.gender == CreatureGender.female)
                        {
                            shopkeeper.Name = dmUtilities.RollOnTable("friendly_names_female");
                        }
                        else
                        {
                            shopkeeper.Name = dmUtilities.RollOnTable("friendly_names_male");
                        }
                    }
                    else if (actorTypeToSpawn == "specialnpc2")
                    {
                        npc2Actor = SpawnTownsmans(buildingLocForObject, npc2, 2);

                        if (npc2Actor.gender == CreatureGender.female)
                        {
                            npc2Actor.Name = dmUtilities.RollOnTable("friendly_names_female");
                        }
                        else
                        {
                            npc2Actor.Name = dmUtilities.RollOnTable("friendly_names_male");
                        }
                    }
                    // and these props are randomly selected per building (particularly the smaller ones)
                    else if (actorTypeToSpawn == "prop1")
                    {
                        SpawnActorProp(buildingLocForObject, prop1);
                    }
                    else if (actorTypeToSpawn == "prop2")
                    {
                        SpawnActorProp(buildingLocForObject, prop2);
                    }
                    else
                    {
                        // Any other value is a literal archetype name. The result is kept only if
                        // it is a door, for door assignment later.
                        var a = SpawnActorProp(buildingLocForObject, actorTypeToSpawn);
                        if (a is dmDoor)
                        {
                            doorActorPointerList.Add((dmDoor)a);
                        }
                    }
                }
            }

            // Countertops appear only when the matching special NPC was spawned, because each one
            // lists its owner in actorsWhoOwnMe. The shopkeeper alone is given the building's door
            // actors.
            if (shopkeeper != null)
            {
                foreach (int newProp in shopkeepTileList1)
                {
                    var a = SpawnActorProp(newProp, "usable_countertop");
                    ((dmUsableActor)a).actorsWhoOwnMe.Add(shopkeeper);
                }
                shopkeeper.AssignToDoors(doorActorPointerList, "");
            }
            if (npc2Actor != null)
            {
                foreach (int sk in shopkeepTileList2)
                {
                    var a = SpawnActorProp(sk, "usable_countertop");
                    ((dmUsableActor)a).actorsWhoOwnMe.Add(npc2Actor);
                }
            }


            // pick the location closest to the town square (this should be a tile not added inside the building map generation)
            foreach (var possibleLoc in doorsSpawnedOnFloor)
            {
                // The search starts from (0, 0). A blueprint with no 'd' cells, or whose doors are
                // no nearer the center than that corner, gets its anchor at tile (0, 0).
                if (possibleLoc.FlatTileDistanceFrom(townCenter) < nearestAnchor.FlatTileDistanceFrom(townCenter))
                {
                    nearestAnchor = possibleLoc;
                }
            }

            if (anchorLocations != null)
            {
                anchorLocations.AddFirst(GetTile(nearestAnchor.X, nearestAnchor.Y));
            }
        }


        /// <summary>
        /// Fills in the NPC archetypes, prop archetypes and prop floor terrain for a building type.
        /// Types 0, 3 and 4, and any type not listed, change nothing, so the caller's starting
        /// values remain: empty strings, TT_FLOOR and TT_FLOOR2.
        /// </summary>
        public void GetSpecialNPCSForBuildingType(int iType,
            ref string npc1, ref string npc2, 
            ref string prop1, ref string prop2,
            ref TerrainType ttProp1, ref TerrainType ttProp2)
        {
            switch(iType)
            {
                case 0: // misc
                    break;
                case 1: //store
                    // can also do these lookups on an actor name for special enum looking up of special table entries

                    npc1 = (dmUtilities.RollDice("1d10") <= 5) ? "npc_shopkeeper_male" : "npc_shopkeeper_female";
                    npc2 = "npc_town_guard";
                    prop1 = "shop_shelf_prop";
                    prop2 = "sign_item_shop";
                    ttProp1 = TerrainType.TT_FLOOR;
                    ttProp2 = TerrainType.TT_PLAINS;
                    break;
                case 2: // shop
                    npc1 = "npc_weaponsmith";
                    npc2 = "npc_town_guard";
                    prop1 = "shop_armor_or_weapon_prop";
                    prop2 = "sign_weapon_shop";
                    ttProp1 = TerrainType.TT_FLOOR;
                    ttProp2 = TerrainType.TT_PLAINS;
                    break;
                case 3: //misc
                case 4: // homes
                    break;
                case 5: // tavern
                    npc1 = "npc_innkeeper";
                    npc2 = "npc_waitress";
                    prop1 = "barstool_prop";
                    prop2 = "sign_inn";
                    ttProp1 = TerrainType.TT_FLOOR;
                    ttProp2 = TerrainType.TT_PLAINS;
                    break;
                case 6: // pig farm
                    npc1 = "npc_pig_farmer";
                    npc2 = "npc_waitress";
                    prop1 = "barstool_prop";
                    prop2 = "sign_pig_farm";
                    ttProp1 = TerrainType.TT_FLOOR;
                    ttProp2 = TerrainType.TT_PLAINS;
                    break;
                case 7: // smallshop
                    npc1 = "npc_retired_dungeonmans_innkeeper";
                    npc2 = "npc_weaponsmith";
                    prop1 = "barstool_prop";
                    prop2 = "shop_armor_or_weapon_prop";
                    ttProp1 = TerrainType.TT_FLOOR;
                    ttProp2 = TerrainType.TT_FLOOR;
                    break;
            }
        }

        /// <summary>
        /// Spawns the town data's tree archetype and nudges its sprite. The horizontal offset is −6
        /// + 1d11, giving −5 to 5. The vertical offset is −10 − 1d10, giving −20 to −11. A null
        /// spawn is left as it is.
        /// </summary>
        public void AddTree(int x, int y)
        {
            WorldTile checkedTile = GetTile(x, y);
            dmActor retVal = SpawnActorProp(x, y, genData.treeActorType);
            if (retVal != null)
            {
                retVal.iHorizontalOffsetFromLeftOfTile = -6 + dmUtilities.RollDice("1d11");
                retVal.iVerticalOffsetFromBottomOfSprite = -10 - dmUtilities.RollDice("1d10");
            }
        }

        /// <summary>
        /// Replaces a tile outright. Its objects are removed from the game, and a fresh tile of the
        /// base terrain copies the old tile's active information. The new tree goes into it, and
        /// the new tile is stored at the old tile's ID.
        /// </summary>
        public override dmActor CreateTreeAtLocation(WorldTile checkTile, dmGame theGame, string treeArchetype)
        {
            WorldTile newTile;
            dmActor retVal;
            foreach (dmObject obj in checkTile.ContainedObjects())
            {
                ((dmActor)obj).RemoveMeFromGame(theGame);
            }
            newTile = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
            newTile.CopyActiveInformation(checkTile);
            retVal = theGame.SpawnActorFromArchetype(treeArchetype);
            retVal.Location.X = newTile.Location.X;
            retVal.Location.Y = newTile.Location.Y;
            newTile.Location = retVal.Location;
            if (retVal != null)
            {
                AddObjectToTile(retVal, newTile);
            }
            worldTileData[checkTile.iTileID] = newTile;
            return retVal;
        }

        /// <summary>
        /// The order here must match ReadFromBinaryFile: threat, gateway ID, then center X and Y. A
        /// gateway ID of 0 means there is none, and PostLoadMapCleanup then skips the lookup.
        /// </summary>
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            base.WriteToBinaryFile(ref w);

            w.Write(iOverworldThreatAtThisLocation);
            if (gatewayOutOfArea == null)
            {
                w.Write(0);
            }
            else
            {
                w.Write(gatewayOutOfArea.m_id);
            }

            w.Write(townCenter.X);
            w.Write(townCenter.Y);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, DungeonmansWorldVersions SavedVersion)
        {
            base.ReadFromBinaryFile(ref r, theGame, SavedVersion);

            iOverworldThreatAtThisLocation = r.ReadInt32();
            // Only the ID is stored for now. PostLoadMapCleanup turns it back into the gateway
            // actor.
            iGatewayOutOfAreaID            = r.ReadInt32();

            townCenter.X                   = r.ReadInt32();
            townCenter.Y                   = r.ReadInt32();
        }

        /// <summary>
        /// Runs after generation and after loading. It restyles road and counter tiles, lights
        /// every tile, closes doors and relinks the gateway. It then handles the memorial stone and
        /// the Doomtalker and builds the render data. Render data comes after the statue step, and
        /// the base cleanup runs last.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            for (int j = 0; j < iMaxTiles; j++)
            {
                var checkTile = GetTile(j);
                if (checkTile != null)
                {
                    if (checkTile.iTerrain == TerrainType.TT_ROAD)
                    {
                        // Changing the archetype resets iTerrain. Restoring it lets the tile look
                        // like the first path terrain while tree placement and the rendering
                        // checks still treat it as road.
                        ChangeTileToArchetype(ref checkTile, TerrainType.TT_PATH1, true);
                        checkTile.iTerrain = TerrainType.TT_ROAD;
                    }

                    if (checkTile.iTerrain == TerrainType.TT_FLOOR5)
                    {
                        ChangeTileToArchetype(ref checkTile, TerrainType.TT_PATH2, true);
                        checkTile.iTerrain = TerrainType.TT_FLOOR5; // the control variable for renders, destroyed by previous call
                    }

                    checkTile.ChangeTileLighting(true);
                    checkTile.bExplored = true;
                    checkTile.fBrightness = 1.0f;
                }
            }

            // close doors
            foreach (var a in theGame.allActors)
            {
                if (a is dmDoor)
                {
                    ((dmDoor)a).TryCloseDoor(null);
                }
            }

            // A 0 ID leaves gatewayOutOfArea as it is, which keeps the gateway set during
            // generation.
            if (iGatewayOutOfAreaID != 0)
            {
                gatewayOutOfArea = (dmGateway)dmUtilities.GetGameActorByID(iGatewayOutOfAreaID);
            }

            PlaceHeroStatueIfNeeded();

            // check for spawning Doomtalker
            CheckDoomtalkerSpawn();

            CreateCymeroRenderDataForTiles();

            GenerateRenderTiles();

            base.PostLoadMapCleanup(theGame);
        }

        /// <summary>
        /// The location is ignored, so every tile has the same threat.
        /// </summary>
        public override int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            return iOverworldThreatAtThisLocation;
        }

        /// <summary>
        /// The bounds are inclusive, so the room spans iWidth + 1 columns. With x = 10 and width 4,
        /// it covers columns 10 to 14, with walls on 10 and 14 and floor on 11 to 13. Objects
        /// already on those tiles are removed first. roomWidth and roomHeight store the arguments,
        /// not the tile counts.
        /// </summary>
        protected override void BuildRoom(int iXCorner, int iYCorner, int iWidth, int iHeight, dmGame theGame, TerrainType floorType, ref dmDungeonRoom room)
        {
            for (int x = iXCorner; x <= iXCorner + iWidth; x++)
            {
                for (int y = iYCorner; y <= iYCorner + iHeight; y++)
                {
                    WorldTile checkTile = GetTile(x, y);
                    foreach (dmObject obj in checkTile.ContainedObjects())
                    {
                        ((dmActor)obj).RemoveMeFromGame(theGame);
                    }
                    ChangeTileToArchetype(ref checkTile, floorType, true);
                    if (room != null)
                    {
                        room.tilesInRoom.Add(checkTile.iTileID);
                        checkTile.iOwningRoom = room.iRoomID;
                    }
                }
            }

            room.roomHeight = iHeight;
            room.roomWidth = iWidth;

            room.NWCorner.X = iXCorner;
            room.NWCorner.Y = iYCorner;
            room.SECorner.X = iXCorner + iWidth;
            room.SECorner.Y = iYCorner + iHeight;

            // Integer division puts the center at the corner plus half the size, rounded down. A
            // corner at 10 with width 4 gives 12.
            room.roomCenter.X = iXCorner + (iWidth / 2);
            room.roomCenter.Y = iYCorner + (iHeight / 2);

            int MaxXCorner = iXCorner + iWidth;
            int MaxYCorner = iYCorner + iHeight;

            //build outer wall 
            for (int x = iXCorner; x <= MaxXCorner; x++)
            {
                ChangeTileToArchetype(x, iYCorner, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(x, MaxYCorner, TerrainType.TT_WALL, true);
            }
            for (int y = iYCorner; y <= MaxYCorner; y++)
            {
                ChangeTileToArchetype(iXCorner, y, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(MaxXCorner, y, TerrainType.TT_WALL, true);
            }
        }

        public override void Update(GameTime gameTime, dmGame theGame)
        {
            // Each frame, before the base update, every tile is marked explored, lit and in hero
            // view, so the whole town stays visible.
            for (int j = 0; j < iMaxTiles; j++)
            {
                worldTileData[j].bExplored    = true;
                worldTileData[j].bHasHeroLOS  = true;
                worldTileData[j].bIsLit       = true;
            }

            base.Update(gameTime, theGame);
        }

        /// <summary>
        /// Tries four floor holes in free spots: the first two use the first hole archetype and the
        /// last two the second. Any try that finds no valid spot is skipped. A stove then goes
        /// beside a wall.
        /// </summary>
        public virtual void BuildRundownHouse(ref dmDungeonRoom useRoom, dmGame theGame)
        {
            int count = 4;
            for (int i = 0; i < count; i++)
            {
                LocValue roomFreeLocation = useRoom.GetFreeSpaceInRoom(this);
                if (roomFreeLocation.IsValid())
                {
                    dmActor tObject = theGame.SpawnActorFromArchetype(i < 2 ? "floor_hole_01" : "floor_hole_02");
                    tObject.Location = roomFreeLocation;
                    AddObjectToTile(tObject, GetTile(tObject.Location));
                }
            }
            LocValue tableLocation = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this);
            tableLocation = useRoom.GetFreeSpaceNextToWallInRoom(this);
            if (tableLocation.IsValid())
            {
                dmActor tObject = theGame.SpawnActorFromArchetype("stove_prop");
                tObject.Location = tableLocation;
                AddObjectToTile(tObject, GetTile(tObject.Location));
            }
        }

        /// <summary>
        /// Adds two wall bookshelves, a table with chairs and a rug in spots clear of the walls and
        /// exit, and a stove beside a wall. Each item is skipped when no valid spot is found.
        /// </summary>
        public virtual void BuildHouse(ref dmDungeonRoom useRoom, dmGame theGame)
        {
            int count = 2;
            for (int i = 0; i < count; i++)
            {
                LocValue roomFreeLocation = useRoom.GetFreeSpaceNextToWallInRoom(this);
                if (roomFreeLocation.IsValid())
                {
                    dmBookshelf shelf = (dmBookshelf)theGame.SpawnActorFromArchetype("usable_bookshelf");
                    shelf.Location = roomFreeLocation;
                    AddObjectToTile(shelf, GetTile(shelf.Location));
                }
            }
            LocValue tableLocation = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this);
            if (tableLocation.IsValid())
            {
                dmActor table = theGame.SpawnActorFromArchetype("table_two_chairs_prop");
                table.Location = tableLocation;
                AddObjectToTile(table, GetTile(table.Location));
            }
            LocValue carpetLocation = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this);
            if (carpetLocation.IsValid())
            {
                dmActor carpet = theGame.SpawnActorFromArchetype("red_yellow_rug_prop");
                carpet.Location = carpetLocation;
                AddObjectToTile(carpet, GetTile(carpet.Location));
            }
            LocValue stoveLocation = useRoom.GetFreeSpaceNextToWallInRoom(this);
            if (stoveLocation.IsValid())
            {
                dmActor stoveProp = theGame.SpawnActorFromArchetype("stove_prop");
                stoveProp.Location = stoveLocation;
                AddObjectToTile(stoveProp, GetTile(stoveProp.Location));
            }
        }

        public virtual void BuildAWeaponShop(ref dmDungeonRoom useRoom, dmGame theGame)
        {
            // ConvertRoomToShop returns the smith, and BuildCountertop returns the spot behind the
            // counter.
            dmActor weaponSmith = ConvertRoomToShop(theGame, ref useRoom, "npc_weaponsmith", "sign_weapon_shop", null);
            LocValue desk = BuildCountertop(ref useRoom, 3, 2, theGame, (dmShopkeeper)weaponSmith);
            // The smith is removed from its old tile before its location changes and it is added
            // at the desk. Without this, the old tile would still list it.
            GetTile(weaponSmith.Location).RemoveObjectFromContainedList(weaponSmith);
            weaponSmith.Location = desk;
            AddObjectToTile(weaponSmith, GetTile(desk));
            useRoom.bHasPurpose = true;
        }

        /// <summary>
        /// The innkeeper is added to ListOfNPCs and owns three wall beds. Two shelves, a table and
        /// a rug are added when there is room for them.
        /// </summary>
        public virtual void BuildAnInn(ref dmDungeonRoom useRoom, dmGame theGame, dmCreature optionalHeroToBaseInnOffOf)
        {
            dmShopkeeper innkeeper = ConvertRoomToShop(theGame, ref useRoom, "npc_innkeeper", "sign_inn", optionalHeroToBaseInnOffOf);
            ListOfNPCs.Add(innkeeper);
            useRoom.bHasPurpose = true;
            int beds = 3;
            for (int i = 0; i < beds; i++)
            {
                dmUsableActor bed   = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_bed");
                bed.Location        = useRoom.GetFreeSpaceNextToWallInRoom(this);
                AddObjectToTile(bed, GetTile(bed.Location));
                bed.actorsWhoOwnMe.Add(innkeeper);
            }
            int shelves = 2;
            for (int i = 0; i < shelves; i++)
            {
                LocValue roomFreeLocation = useRoom.GetFreeSpaceNextToWallInRoom(this);
                if (roomFreeLocation.IsValid())
                {
                    dmBookshelf shelf = (dmBookshelf)theGame.SpawnActorFromArchetype("usable_bookshelf");
                    shelf.Location = roomFreeLocation;
                    AddObjectToTile(shelf, GetTile(shelf.Location));
                }
            }
            LocValue tableLocation = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this);
            if (tableLocation.IsValid())
            {
                dmActor table = theGame.SpawnActorFromArchetype("table_two_chairs_prop");
                table.Location = tableLocation;
                AddObjectToTile(table, GetTile(table.Location));
            }
            LocValue carpetLocation = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this);
            if (carpetLocation.IsValid())
            {
                dmActor carpet = theGame.SpawnActorFromArchetype("red_yellow_rug_prop");
                carpet.Location = carpetLocation;
                AddObjectToTile(carpet, GetTile(carpet.Location));
            }
        }

        /// <summary>
        /// On a 46-wide map, x of 0 or 1 is refused, and so is x of 45, since 46 − 45 is 1. Columns
        /// 2 to 44 are allowed. Stepping onto a refused tile opens the leave dialog, tagged with
        /// the leave-area reason, and the move is rejected.
        /// </summary>
        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            //Add any additional constraints here
            if ((iXLoc < 2) || (iWorldSizeX - iXLoc < 2) || (iYLoc < 2) || (iWorldSizeY - iYLoc < 2))
            {
                dmDialogBox leaveBox = new dmDialogBox(theGame.dungeonMans, "Are you ready to leave " + levelName + "?", new[] { "To the Overworld!", "Don't leave yet." });
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
                leaveBox.bUseSmallBox = true;
                theGame.SpawnDialog(leaveBox, 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks a square of side 2 × range + 1 around the center. Tiles off the map come back
        /// null and are skipped. Only actors whose archetype matches the town's tree type are
        /// removed.
        /// </summary>
        public virtual void RemoveTreesWithinRangeOfLocation(LocValue centerLoc, int iRange, dmGame theGame)
        {
            for (int x = centerLoc.X - iRange; x <= centerLoc.X + iRange; x++)
            {
                for (int y = centerLoc.Y - iRange; y <= centerLoc.Y + iRange; y++)
                {
                    WorldTile curTile = GetTile(x, y);
                    if (curTile != null)
                    {
                        foreach (dmActor actorInTile in curTile.ContainedObjects())
                        {
                            if (actorInTile.ArchetypeName == genData.treeActorType)
                            {
                                actorInTile.RemoveMeFromGame(theGame);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If the gazetteer entry for this town has the Doomtalker flag, this spawns him on a
        /// random usable tile in the east part of the map. It then asks the gazetteer to shuffle
        /// his location, using the town ID returned by the lookup.
        /// </summary>
        private void CheckDoomtalkerSpawn()
        {
            dmGame theGame = dmUtilities.theGame;
            int iTownID = 0;
            GazetteerTownEntry gte = dmGazetteer.GetGTEForTown(levelName, ref iTownID);

            // check for him being here
            if (gte != null && gte.bHasDoomtalker)
            {
                theGame.AddStringToConsole("^1Hey! Doomtalker is here!");

                // For a 46-wide map these give 9 and 41. The x spans 34 to 42, since (int)(46 ×
                // 0.75) is 34. The y spans 2 to 42, since (int)(46 × 0.05) is 2.
                int maximumXQuadrant = (int)(WorldSizeX * 0.2f);
                int maximumYQuadrant = (int)(WorldSizeY * 0.9f);
                
                bool foundSpawngSpot = false;

                // loop until we find a place in this town for the doomtalker npc to linger
                while (foundSpawngSpot == false)
                {
                    int xx = (dmUtilities.RandomInt() % maximumXQuadrant) + (int)(WorldSizeX * 0.75);
                    int yy = (dmUtilities.RandomInt() % maximumYQuadrant) + (int)(WorldSizeY * 0.05f);

                    WorldTile tile = GetTile(xx, yy);
                    if (tile != null)
                    {
                        if (tile.bClipped == false && tile.IsWall() == false)
                        {
                            bool tileIsClear = true;
                            foreach (dmObject obj in tile.ContainedObjects())
                            {
                                if (((dmActor)obj).bBlockTileEntry == true)
                                {
                                    tileIsClear = false;
                                }
                            }
                            if (tileIsClear == true)
                            {
                                foundSpawngSpot = true;
                                SpawnCreature(new LocValue(xx, yy), "npc_doomtalker", -1);
                            }
                        }
                    }
                }

                dmGazetteer.ShuffleDoomtalkerLocation(iTownID);
            }
        }

        /// <summary>
        /// Replaces the center fountain with a memorial stone when the town's recorded hero of
        /// maximum prosperity is known and dead. It returns early without change if the center
        /// tile, the gazetteer entry, the hero name or the hero record is missing, or if the hero
        /// is still alive.
        /// </summary>
        public void PlaceHeroStatueIfNeeded()
        {
            WorldTile pliznyaInTileVile = GetTile(townCenter);

            if (pliznyaInTileVile == null)
            {
                return;
            }


            dmGame theGame = dmUtilities.theGame;
            int iTownID = 0;
            GazetteerTownEntry gte = dmGazetteer.GetGTEForTown(levelName, ref iTownID);

            if (gte == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(gte.heroWhoBroughtMaximumProsperity))
            {
                return;
            }

            RecordOfPlayerCharacter maxProspHero = dmGazetteer.GetRecordOfPlayerCharacter(gte.heroWhoBroughtMaximumProsperity, false);


            if (maxProspHero == null)
            {
                return;
            }

            if (maxProspHero.bIsAlive)
            {
                return;
            }

            dmMemorialStone memStone = (dmMemorialStone)theGame.SpawnActorFromArchetype("usable_memorial_stone");
            memStone.GenerateMemorial(maxProspHero);

            // Every fountain actor on the center tile is removed, then the stone is added to that
            // tile.
            foreach (dmActor fountainFucker in pliznyaInTileVile.ContainedObjects())
            {
                if (fountainFucker != null && fountainFucker.ArchetypeName == "fountain_splashy")
                {
                    fountainFucker.RemoveMeFromGame(theGame);
                }
            }

            AddObjectToTile(memStone, pliznyaInTileVile);
        }

        /// <summary>
        /// Records the death as floor 0 at this town's gazetteer ID and sets the epitaph. The
        /// record and the entry are found by the hero's name and the level name.
        /// </summary>
        public override void HandleDeadHero(dmHero victim, dmActor killer)
        {
            RecordOfPlayerCharacter roopc = dmGazetteer.GetRecordOfPlayerCharacter(victim.Name, false);
            dmGame theGame = dmUtilities.theGame;
            int iTownID = 0;
            GazetteerTownEntry gte = dmGazetteer.GetGTEForTown(levelName, ref iTownID);

            roopc.iDeathLocation_Floor = 0;
            roopc.iDeathLocation_GDE_ID = gte.id;
            theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath(victim, killer);
        }

        /// <summary>
        /// A fixed verse in which only the player's name changes. The victim and the killer are not
        /// read. Each line ends with a newline followed by a space.
        /// </summary>
        public override string GenerateEpitaphBasedOnDungeonDeath(dmHero victim, dmActor killer)
        {
            string retVal = "The journey of ^3" + theGame.strPlayerName + "^7, is done, \n ";
            retVal += "Dead Dungeonmans. \n ";
            retVal += "Was mighty, but just not the one, \n ";
            retVal += "Crushed Dungeonmans. \n ";
            retVal += "Yet lo, like the rise of the sun: \n ";
            retVal += "New Dungeonmans.";

            return retVal;
        }

        public override string GetDescriptionString()
        {
            string retVal = "The friendly town of " + levelName;
            return retVal;
        }

        public override string GetAreaStringForTitleBar()
        {
            return levelName;
        }

        /// <summary>
        /// With no stairs, the way out is the map edge checked by CheckPotentialHeroPosition.
        /// </summary>
        public override bool AreaHasStairs()
        {
            return false;
        }

        /// <summary>
        /// Spawns the archetype and puts it on the tile at that location. A range below zero,
        /// including the default of −1, leaves it unanchored. The new townsperson is not added to
        /// ListOfNPCs.
        /// </summary>
        public virtual dmTownsmans SpawnTownsmans(LocValue location, string arch, int anchorRange = -1)
        {
            dmTownsmans tS = (dmTownsmans)theGame.SpawnActorFromArchetype(arch);
            WorldTile tile= GetTile(location);
            tile.AddObjectToContainedList(tS);
            tS.Location = location;
            if (anchorRange >= 0)
            {
                tS.SetAnchorLocation(location, anchorRange);
            }
            return tS;
        }

        public override void CreateCymeroRenderDataForTiles()
        {
            // The flag is on for this pass only and is cleared at the end.
            bCymeroRendering_ForceNoFancyWalls = true;
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile checkTile = GetTile(i);
                if (checkTile != null)
                {
                    // Floors and plains get floor data, and walls get wall data. Any tile whose
                    // pathTerrain is not plains also gets a second wall-data pass with the true
                    // argument.
                    if (checkTile.IsFloor() || checkTile.iTerrain == TerrainType.TT_PLAINS)
                    {
                        DetermineCymeroFloorData(checkTile);
                    }
                    else if (checkTile.IsWall())
                    {
                        DetermineCymeroWallData(checkTile, false);
                    }
                    if (checkTile.pathTerrain != TerrainType.TT_PLAINS)
                    {
                        DetermineCymeroWallData(checkTile, true);
                    }

                    // Walls other than fences get the exterior or interior texture depending on
                    // IsWallAnOutsideWall. TT_FLOOR and the counter terrain TT_FLOOR5 use the
                    // indoor floor.
                    if (checkTile.IsWall() && !checkTile.IsFence())
                    {
                        if (IsWallAnOutsideWall(checkTile))
                        {
                            PointRegularWallAtExteriorWallTexture(checkTile);
                        }
                        else
                        {
                            PointWallTileAtInteriorWallTexture(checkTile);
                        }
                    }
                    else if (checkTile.iTerrain == TerrainType.TT_FLOOR || checkTile.iTerrain == TerrainType.TT_FLOOR5)
                    {
                        PointRegularFloorAtInteriorFloor(checkTile);
                    }
                    else
                    {
                        if (IsExteriorFloorTile(checkTile))
                        {
                            // Exterior tiles that have a shadow are converted. Unshadowed ones use
                            // the grass sheet: plains pick one of four 64-pixel columns on row 0,
                            // and TT_FLOOR3 picks one of six on row 64. A draw of 2 for plains
                            // gives X = 128.
                            if (checkTile.floorShadowStyle != WorldTile.cymeroTileShadow.none)
                            {
                                ConvertTileFloorTextureDataToExteriorFloor(checkTile);
                            }
                            else
                            {
                                checkTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/town_grass_64");
                                if (checkTile.iTerrain == TerrainType.TT_PLAINS)
                                {
                                    checkTile.rectCymeroFloor.Y = 0;
                                    checkTile.rectCymeroFloor.X = 64 * (dmUtilities.RandomInt() % 4);
                                }
                                if (checkTile.iTerrain == TerrainType.TT_FLOOR3)
                                {
                                    checkTile.rectCymeroFloor.Y = 64;
                                    checkTile.rectCymeroFloor.X = 64 * (dmUtilities.RandomInt() % 6);
                                }
                            }

                        }
                    }
                }
            }
            bCymeroRendering_ForceNoFancyWalls = false;
        }

        /// <summary>
        /// A wall counts as outside when the tile south of it is off the map or is exterior floor.
        /// A building's south wall with grass below is exterior; a wall with indoor floor below is
        /// interior. Fences and non-walls return false.
        /// </summary>
        public override bool IsWallAnOutsideWall(WorldTile checkTile)
        {
            if (checkTile == null || checkTile.IsFence() || !checkTile.IsWall())
            {
                return false;
            }
            WorldTile tileToSouth = GetTileNeighbor(checkTile, CompassDirection.CD_S);
            if (tileToSouth == null)
            {
                return true;
            }
            if (IsExteriorFloorTile(tileToSouth))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only plains, TT_FLOOR3 and TT_FLOOR4 count. Road tiles keep iTerrain TT_ROAD after
        /// cleanup, so this test does not treat them as exterior.
        /// </summary>
        public override bool IsExteriorFloorTile(WorldTile checkTile)
        {
            if (checkTile.iTerrain == TerrainType.TT_PLAINS)
            {
                return true;
            }
            if (checkTile.iTerrain == TerrainType.TT_FLOOR3)
            {
                return true;
            }
            if (checkTile.iTerrain == TerrainType.TT_FLOOR4)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null tile is not floor. Plains count as floor here along with any tile whose IsFloor()
        /// is true.
        /// </summary>
        public override bool IsFloorTile(WorldTile checkTile)
        {
            if (checkTile != null)
            {
                if (checkTile.IsFloor() || checkTile.iTerrain == TerrainType.TT_PLAINS)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
