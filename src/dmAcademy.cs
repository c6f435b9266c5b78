/*
 * Builds and runs the academy town, a fixed 200 by 200 map that is fully lit and explored, whose
 * rooms, hallways, yards and NPCs GenerateWorld lays out from hard-coded coordinates and from the
 * unlock and hero-record state read through dmGazetteer. Rooms come from BuildAcademyRoom, which
 * writes the tile just outside each door into the recentRoom anchor fields. Callers read those
 * anchors right after each call to attach the next hallway or room, so the order of the Build
 * calls decides where everything lands. Ghost-teacher rooms grow from queues of such anchors, one
 * room per teacher record while the queues hold anchors. At play time, CheckPotentialHeroPosition
 * makes the map's outer band an exit zone with a confirmation dialog, and Update shows queued
 * reward messages one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Overrides the dmTown hooks for generation, hero start, exit checks, rendering and saving.
    /// Most geometry is fixed coordinates on the 200 by 200 grid, centred on the main hall at
    /// (100,170).
    /// </summary>
    public class dmAcademy : dmTown
    {
        /// <summary>
        /// Tile IDs just outside the main hall's four doors, copied from the recentRoom fields
        /// right after the hall is built. East and west are later replaced by the doorway tiles at
        /// the ends of the two side hallways, so the library and the alchemy lab attach to those
        /// doorways rather than to the hall itself.
        /// </summary>
        private int mainHallEastAnchorTileID;
        private int mainHallWestAnchorTileID;
        private int mainHallNorthAnchorTileID;
        private int mainHallSouthAnchorTileID;
        /// <summary>
        /// Written by every BuildAcademyRoom call: the tile one step beyond the middle of each
        /// side, e.g. (105,170) east of the main hall. North and south keep their previous values
        /// when a room is built without north and south doors, so they still describe the room
        /// built before it.
        /// </summary>
        private int recentRoomEastAnchorTileID;
        private int recentRoomWestAnchorTileID;
        private int recentRoomNorthAnchorTileID;
        private int recentRoomSouthAnchorTileID;
        /// <summary>
        /// Number of pedestal bookstands placed so far by this instance. BuildGrandLibraryBookArea
        /// uses the value before incrementing as the index into
        /// dmGazetteer.academyBookstandsLooted, and the incremented value as the stand's ID.
        /// </summary>
        private int iNumBookstandsCreated;

        public override string GetWorldArchetype()
        {
            return ("dmAcademy");
        }

        /// <summary>
        /// Line of sight is not enforced here; generation also marks every tile explored, in hero
        /// LOS and lit, so the whole academy is seen from the start.
        /// </summary>
        public override bool enforceLOS()
        {
            return (false);
        }

        /// <summary>
        /// Fixes the size at 200 by 200 before InitializeWorld receives it, then creates empty room
        /// and NPC lists. GenerateWorld calls this first, so every generation starts with fresh
        /// lists.
        /// </summary>
        public override void InitializeFromData(dmGame _theGame)
        {
            iWorldSizeX = 200;
            iWorldSizeY = 200;

            //Should always be called first
            theGame = _theGame;
            InitializeWorld(iWorldSizeX, iWorldSizeY, "Dungeonmans Academy", theGame);

            ListOfRooms = new List<dmDungeonRoom>();
            ListOfNPCs = new List<dmTownsmans>();
        }

        /// <summary>
        /// Lays out the academy in a fixed order: the main hall and its north annex, the southern
        /// path, the east wing (library, optional research room), the west wing (alchemy lab,
        /// armory, optional museum), the memorial square, the graveyard, the two yards, the
        /// ghost-teacher rooms, and last the walls, light and render data. strGenData picks the
        /// generation data archetype.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            InitializeFromData(_theGame);

            // Set only when a hero of level 13 or more exists and FOOMWARDENS has no unlock yet.
            // It places a treasure holding that unlock item on the main hall's south doorstep.
            // With no hero it stays false.
            bool bDemoHack = false;

            if (_theGame.dungeonMans != null)
            if (_theGame.dungeonMans.iLevel >= 13 && dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS) == 0)
                bDemoHack = true;

            // Counts the ghost-teacher rooms placed so far and picks each room's direction. The
            // queues hold anchor tile IDs to grow those rooms from: QSI eastward, QSTwo westward,
            // QSThree northward and QSOne southward. Each Dequeue uses up an anchor, so a
            // direction whose queue is empty ends placement.
            int iNumGhostTalks = 0;
            Queue<int> HallwayGrowthQSI = new Queue<int>();
            Queue<int> HallwayGrowthQSOne = new Queue<int>();
            Queue<int> HallwayGrowthQSTwo = new Queue<int>();
            Queue<int> HallwayGrowthQSThree = new Queue<int>();
            //World Gen

            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            // strGenData must name an archetype that yields dmAcademyData, or the cast throws.
            // dunData holds the same object seen as dmDungeonData.
            this.genData = (dmAcademyData)theGame.GetNewGenerationDataArchetype(strGenData);
            this.dunData = this.genData as dmDungeonData;

            //Create basic floor tiles + the portal out
            for (int iCurTile = 0; iCurTile < iMaxTiles; ++iCurTile)
            {
                // Every tile starts as the first terrain archetype of the generation data. Its ID
                // and its (X,Y) come from the index, e.g. index 401 is (1,2). Each tile is flagged
                // explored, in hero LOS, lit and at full brightness.
                this.worldTileData[iCurTile] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
                worldTileData[iCurTile].iTileID = iCurTile;
                worldTileData[iCurTile].Location.X = iCurTile % iWorldSizeX;
                worldTileData[iCurTile].Location.Y = iCurTile / iWorldSizeX;
                worldTileData[iCurTile].bExplored = true;
                worldTileData[iCurTile].bHasHeroLOS = true;
                worldTileData[iCurTile].bIsLit = true;
                worldTileData[iCurTile].fBrightness = 1.0f;

                // Checkerboard lawn selector: the X parity plus the Y parity. For example, (3,4)
                // gives 1 and (3,5) gives 2. iCurTile / iWorldSizeY is the Y coordinate here
                // because both sizes are 200. CreateCymeroRenderDataForTiles maps 0, 1 and 2 to
                // three grass cells.
                worldTileData[iCurTile].cymeroAcademyLawnValue = (iCurTile % iWorldSizeX) % 2 + (iCurTile / iWorldSizeY) % 2; //0, 1, or 2
            }

            // The exit gateway is created but not put on any tile. CheckPotentialHeroPosition
            // hands it to the game as the activated gateway when the hero enters the exit zone.
            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");

            dmActor cActor = null;

            //main hall
            BuildAcademyRoom(9, 13, 100, 170, true);

            // The 9 by 13 main hall built just above, centred on (100,170), spans x 96..104 and y
            // 164..176. With carpet, its inner block x 98..102, y 166..174 is FLOOR2, and the ring
            // just inside the walls stays FLOOR.
            int iBookTorchID = 1;
            // Numbers the 3 by 3 block around the headmaster (99..101, 169..171) from 1 to 9. A
            // nonzero seal makes CreateCymeroRenderDataForTiles draw multi-tile art there instead of
            // carpet.
            for (int iRow = 169; iRow <= 171; ++iRow)
            {
                for (int iCol = 99; iCol <= 101; ++iCol)
                {
                    GetTile(iCol, iRow).iFancyFloorSealIDX = iBookTorchID;
                    ++iBookTorchID;
                }
            }

            // Saved now because every later BuildAcademyRoom call overwrites the recentRoom
            // fields. For this hall they are (105,170) east, (95,170) west, (100,163) north and
            // (100,177) south.
            mainHallEastAnchorTileID = recentRoomEastAnchorTileID;
            mainHallWestAnchorTileID = recentRoomWestAnchorTileID;
            mainHallNorthAnchorTileID = recentRoomNorthAnchorTileID;
            mainHallSouthAnchorTileID = recentRoomSouthAnchorTileID;

            //lightbulbs
            for (int i = 0; i < 4; ++i)
            {
                // Four candle stands near the hall's inner corners. i%2 picks x 98 or 102, and i>1
                // picks y 165 or 175, giving (98,165), (102,165), (98,175) and (102,175), all on
                // the uncarpeted ring.
                cActor = theGame.SpawnActorFromArchetype("fancy_candle_stand");
                int x = 98 + (i % 2) * 4;
                int y = 165+ ((i > 1) ? 10 : 0);
                LocValue locV = new LocValue(x, y);
                GetTile(locV).AddObjectToContainedList(cActor);
                cActor.Location = locV;
            }

            //headsman
            dmTownsmans cHead = (dmTownsmans)theGame.SpawnActorFromArchetype("npc_academy_headmaster");
            // The headmaster stands at the hall centre, the middle tile of the 3 by 3 seal block.
            LocValue locVarH = new LocValue(100, 170);
            GetTile(locVarH).AddObjectToContainedList(cHead);
            cHead.Location = locVarH;
            cHead.SetAnchorLocation(locVarH, 3);

            if (dmGazetteer.bFiniteDungeonPortalCreated == true)
            {
                // The finite-dungeon gateway goes on (100,169), the seal tile directly north of
                // the headmaster. The achievement grant runs on every generation that finds the
                // portal flag set.
                dmGateway cGateway = (dmGateway)theGame.SpawnActorFromArchetype("gateway_to_finite_dungeon");

                AddObjectToTile(cGateway, 100, 169);

                dmChievo.GrantAchievement(AchievementEnum.OPEN_PANDEMONIUM);

            }

            //guards
            LocValue locG = GetTile(mainHallNorthAnchorTileID).Location;
            // locG is the north doorstep (100,163). These guards stand at (99,165) and (101,165),
            // just inside the north door. The war chest goes at (100,167), and the pig shop NPC,
            // when PIGFARM has any unlock, goes at (97,167).
            SpawnTownsmans(new LocValue(locG.X - 1, locG.Y + 2), "npc_academy_guard");
            SpawnTownsmans(new LocValue(locG.X + 1, locG.Y + 2), "npc_academy_guard");

            //Treasurechest - NORTH CAPPY
            SpawnActorProp(locG.X, locG.Y + 4, "academy_warchest");

            //Unlocked pigkeeper
            if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PIGFARM) > 0)
            SpawnTownsmans(new LocValue(locG.X - 3, locG.Y + 4), "npc_academy_piggy_bank_shop");

            //Build the two Hallways east and west from the MAINHALL
            mainHallEastAnchorTileID = BuildAcademyHallway(mainHallEastAnchorTileID, 3, 0, true);
            // Each side hallway runs three tiles out from a hall doorstep and ends in a doorway.
            // The anchor fields now hold those doorway tiles, (108,170) east and (92,170) west,
            // which the library and the alchemy lab use as their shared door.
            mainHallWestAnchorTileID = BuildAcademyHallway(mainHallWestAnchorTileID, -3, 0, true);

            // The north doorstep (100,163). The annex below is built relative to it without
            // BuildAcademyRoom and reaches up to seven rows north.
            WorldTile hallway = GetTile(mainHallNorthAnchorTileID);

            //Wall o' text!
            SpawnActorProp(hallway.Location.X, hallway.Location.Y - 5, "wall_of_text_2");

            {
                // Six columns, x 98..103, get cells from textures/walloftext. Row y-3 uses atlas
                // row 192 and row y-4 atlas row 128, stepping 64 pixels per column, so iD 0..5
                // covers atlas x 64..384. Invisible props take x 98..102 on row y-5 and two tiles
                // on row y-4. The nonzero special texture makes the academy render pass leave
                // these tiles as set here.
                int iD = 0;
                for (int i = hallway.Location.X - 2; i <= hallway.Location.X + 3; ++i)
                {

                    if (iD < 5)
                        SpawnActorProp(i, hallway.Location.Y - 5, "wall_of_text_invisible");

                    WorldTile wtWall = GetTile(i, hallway.Location.Y - 3);
                    wtWall.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/walloftext");
                    wtWall.rectCymeroFloor = new Rectangle(64 + iD * 64, 192, 64, 64);

                    WorldTile wtWall2 = GetTile(i, hallway.Location.Y - 4);
                    wtWall2.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/walloftext");
                    wtWall2.rectCymeroFloor = new Rectangle(64 + iD * 64, 128, 64, 64);

                    ++iD;
                    
                }
                SpawnActorProp(hallway.Location.X - 2, hallway.Location.Y - 4, "wall_of_text_invisible");
                SpawnActorProp(hallway.Location.X + 2, hallway.Location.Y - 4, "wall_of_text_invisible");
            
            }

            //The streamer reward
            dmTreasure cRingTreasure = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
            // The treasure lands at (100,157), the northernmost row left open inside the annex
            // walls built below.
            dmItem cRingItem = theGame.SpawnItemFromArchetype("ring_of_streamer", -1);
            cRingTreasure.AssignItem(cRingItem, hallway.Location);
            AddObjectToTile(cRingTreasure, hallway.Location.X, hallway.Location.Y - 6);

            // The star orb stands at (100,162), one tile inside the annex from the north doorstep.
            SpawnActorProp(hallway.Location.X, hallway.Location.Y - 1, "academy_star_orb");

            SpawnTownsmans(new LocValue(locG.X - 2, locG.Y - 2), "npc_academy_guard");
            SpawnTownsmans(new LocValue(locG.X + 2, locG.Y - 2), "npc_academy_guard");
            // Three wall lines close the annex: columns x 96 and 104 from y 164 up to 156, and row
            // y 156 between them. This leaves x 97..103, y 157..163 open, reached through the
            // hall's north door at (100,164).
            ConvertLineToTerrain(new LocValue(hallway.Location.X - 4, hallway.Location.Y + 1), new LocValue(hallway.Location.X - 4, hallway.Location.Y - 7), TerrainType.TT_WALL, 1);
            ConvertLineToTerrain(new LocValue(hallway.Location.X + 4, hallway.Location.Y + 1), new LocValue(hallway.Location.X + 4, hallway.Location.Y - 7), TerrainType.TT_WALL, 1);
            ConvertLineToTerrain(new LocValue(hallway.Location.X - 4, hallway.Location.Y - 7), new LocValue(hallway.Location.X + 4, hallway.Location.Y - 7), TerrainType.TT_WALL, 1);

            //SOUTHERN BUILD EXCURSION - the south gets two guards by the wrought iron fences
            WorldTile haw = GetTile(mainHallSouthAnchorTileID);
            // These two guards flank the south doorstep (100,177). The same tile also holds the
            // bDemoHack treasure when that flag is set.
            SpawnTownsmans(new LocValue(haw.Location.X - 1, haw.Location.Y), "npc_academy_guard");
            SpawnTownsmans(new LocValue(haw.Location.X + 1, haw.Location.Y), "npc_academy_guard");

            if (bDemoHack == true)
            {
                dmTreasure cTreasure = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
                dmItem cItm = theGame.SpawnItemFromArchetype("academyitem_foomwardens", -1);
                cTreasure.AssignItem(cItm, haw.Location);
                AddObjectToTile(cTreasure, haw.Location.X, haw.Location.Y);
            }

            // Two long fence rows, y 196 and y 152, run from x 40 to 180 and bound the grounds to
            // the south and north. Two short posts at x 97 and 103 run from y 196 up to 192 beside
            // the southern path.
            ConvertLineToTerrain(GetTile(40, iWorldSizeY - 4), GetTile(180, iWorldSizeY - 4), TerrainType.TT_FENCE2, 1);
            ConvertLineToTerrain(GetTile(40, iWorldSizeY - 48), GetTile(180, iWorldSizeY - 48), TerrainType.TT_FENCE2, 1);
            ConvertLineToTerrain(GetTile(haw.Location.X - 3, iWorldSizeY - 4), GetTile(haw.Location.X - 3, iWorldSizeY - 8), TerrainType.TT_FENCE2, 1);
            ConvertLineToTerrain(GetTile(haw.Location.X + 3, iWorldSizeY - 4), GetTile(haw.Location.X + 3, iWorldSizeY - 8), TerrainType.TT_FENCE2, 1);

            int iTreeCounter = 0;
            // The walk starts one tile south of the south doorstep, at (100,178), and runs to the
            // map's last row. Each row gets a three-wide PATH1 strip at x 99..101.
            haw = GetTileNeighbor(haw, CompassDirection.CD_S);

            for (; haw != null && haw.Location.Y < 200; haw = GetTileNeighbor(haw, CompassDirection.CD_S))
            {
                ChangeTileToArchetype(ref haw, TerrainType.TT_PATH1, true);
                ChangeTileToArchetype(GetTileNeighbor(haw, CompassDirection.CD_E).iTileID, TerrainType.TT_PATH1, true);
                ChangeTileToArchetype(GetTileNeighbor(haw, CompassDirection.CD_W).iTileID, TerrainType.TT_PATH1, true);

                    // Trees go on even rows only and stop after nine pairs, rows 178 through 194.
                    // Pairs 3 and 4 (rows 184 and 186) stand at x 97 and 103 instead of 98 and
                    // 102, which leaves the five-wide memorial square at x 98..102, y 183..187
                    // clear.
                    if (haw.Location.Y % 2 == 0)
                    if (iTreeCounter < 9)
                    {
                        
                        if (iTreeCounter < 3 || iTreeCounter > 4)
                        {
                            AddAcademyTree(haw.Location.X - 2, haw.Location.Y, theGame);
                            AddAcademyTree(haw.Location.X + 2, haw.Location.Y, theGame);
                        }
                        else
                        {
                            AddAcademyTree(haw.Location.X - 3, haw.Location.Y, theGame);
                            AddAcademyTree(haw.Location.X + 3, haw.Location.Y, theGame);
                        
                        }
                        ++iTreeCounter;
                    }

            }

            //Library off the east hallway
            LocValue hallwayLC = GetTile(mainHallEastAnchorTileID).Location;
            // Whatever the library rank, the library's west wall lies on x 108, so the east
            // hallway's doorway is also the library's west door.
            BuildLibrary(hallwayLC);

            // The research room needs library rank 4 or more plus a FOOMWARDENS unlock. It
            // attaches at the library's east anchor and has no north or south doors, so the
            // recentRoom north anchor still describes the library.
            if (dmGazetteer.academyProgress.GetLibraryRank() >= 4 && dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS) > 0)
            {
                hallwayLC = GetTile(recentRoomEastAnchorTileID).Location;
                BuildResearchRoom(hallwayLC);
            }

            // QSI gets the easternmost anchor, the research room's if it was built and the
            // library's otherwise. QSThree gets the library's north doorstep. These seed the first
            // two ghost rooms.
            HallwayGrowthQSI.Enqueue(recentRoomEastAnchorTileID);
            HallwayGrowthQSThree.Enqueue(recentRoomNorthAnchorTileID);

            //PLACE THE ALCHEMY LAB BRANCH TO THE WEST
            hallwayLC = GetTile(mainHallWestAnchorTileID).Location;
            // The lab is built west of the doorway at (92,170) with its east wall on x 92. For
            // example, the 7 wide variant centred on x 89 spans x 86..92.
            BuildAlchemyLab(hallwayLC);

            //BUILDING THE ARMORY
            hallwayLC = GetTile(recentRoomWestAnchorTileID).Location;
            // The armory takes the alchemy lab's west doorstep and shares the lab's west wall; see
            // BuildArmory.
            BuildArmory(hallwayLC);

            // The museum uses the armory's north doorstep only as a reference point. QSTwo then
            // gets the museum's west doorstep. That queue is read only from the fourth ghost
            // teacher on, so without a museum it is empty at that point.
            if (dmGazetteer.IsMuseumUnlocked())
            {
                BuildMuseum(recentRoomNorthAnchorTileID);
                HallwayGrowthQSTwo.Enqueue(recentRoomWestAnchorTileID);
            }

            // QSThree gets its second north anchor: the museum's if one was built, otherwise the
            // armory's. The third ghost room uses it.
            HallwayGrowthQSThree.Enqueue(recentRoomNorthAnchorTileID);

            //Memorial square
            int iMemorialTile = 100 + 185 * iWorldSizeX;
            for (int iX = 98; iX < 103; ++iX)
            {
                for (int iY = 183; iY < 188; ++iY)
                {
                    ChangeTileToArchetype(iX, iY, TerrainType.TT_PATH1, false);
                }
            }
            ChangeTileToArchetype(iMemorialTile, TerrainType.TT_PLAINS, false);

            dmMemorialStone cMemorial = (dmMemorialStone)theGame.SpawnActorFromArchetype("usable_memorial_stone");
            cMemorial.GenerateCrushfeldMemorial();
            AddObjectToTile(cMemorial, GetTile(iMemorialTile));

            // The graveyard starts at (90,185), on the memorial square's centre row, and extends
            // westward; see BuildGraveyard.
            BuildGraveyard(90 + 185 * iWorldSizeX);

            //ADD FIGHTING PIT
            BuildFightingPit(theGame, new LocValue(106,181));

            // The poultry yard's corner (119,181) is just east of the fighting pit, which spans x
            // 106..115.
            if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.POULTRY) > 0)
            {
                BuildPoultryArea(theGame, new LocValue(119, 181));
            }

//<pro> dmAcademy 
try
{
    // Only records flagged as teachers get rooms, in the order the gazetteer returns them. The
    // first three use fixed anchors: north from QSThree, east from QSI, then north again from
    // QSThree. From the fourth on, the directions cycle west, north, south. An empty queue makes
    // Dequeue throw InvalidOperationException, which the catch absorbs, so the remaining teachers
    // get no room.
    foreach (RecordOfPlayerCharacter p in dmGazetteer.GetDeadAndRetiredHeroCharacters())
    {

        if (p.bIsTeacher == true)
        {

            if (iNumGhostTalks < 3)
            {
                //first ghost teacher is north
                switch (iNumGhostTalks)
                {
                    case 0:
                        {
                            BuildGhostTeacherRoom(HallwayGrowthQSThree.Dequeue(), CompassDirection.CD_N, p);
                            break;
                        }
                    case 1:
                        {
                            BuildGhostTeacherRoom(HallwayGrowthQSI.Dequeue(), CompassDirection.CD_E, p);
                            HallwayGrowthQSI.Enqueue(recentRoomWestAnchorTileID);
                            break;
                        }
                    case 2:
                        {
                            // The third teacher takes the second QSThree entry, the museum's or
                            // armory's north doorstep.
                            BuildGhostTeacherRoom(HallwayGrowthQSThree.Dequeue(), CompassDirection.CD_N, p);
                            break;
                        }

                }
            }
            else
            {
                switch (iNumGhostTalks % 3)
                {
                    case 0:
                        {
                            // A west room grows from the QSTwo anchor, and its own west doorstep
                            // replaces that anchor in QSTwo. Its north and south doorsteps become
                            // the only entries of QSThree and QSOne, so the next two teachers get
                            // rooms north and south of this one.
                            BuildGhostTeacherRoom(HallwayGrowthQSTwo.Dequeue(), CompassDirection.CD_W, p);
                            HallwayGrowthQSTwo.Enqueue(recentRoomWestAnchorTileID);
                            HallwayGrowthQSThree.Clear();
                            HallwayGrowthQSThree.Enqueue(recentRoomNorthAnchorTileID);

                            HallwayGrowthQSOne.Clear();
                            HallwayGrowthQSOne.Enqueue(recentRoomSouthAnchorTileID);
                            break;
                        }
                    case 1:
                        {
                            BuildGhostTeacherRoom(HallwayGrowthQSThree.Dequeue(), CompassDirection.CD_N, p);
                            break;
                        }
                    case 2:
                        {
                            BuildGhostTeacherRoom(HallwayGrowthQSOne.Dequeue(), CompassDirection.CD_S, p);
                            break;
                        }
                }
            }

            ++iNumGhostTalks;

        }


    }
}
catch
{
}
//</pro>
if (theGame.dungeonMans != null && theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true" && theGame.dungeonMans.GetScriptVar("have_defeated_horseless_headsmans") != "true")
{
    // With a hero, the ghost appears at (100,191) on the southern path when the hero's
    // is_halloween script variable is "true" and its defeat variable is not "true".
    SpawnTownsmans(new LocValue(100, 191), "npc_horseless_headsmans_ghost");
}
else if (theGame.dungeonMans == null)
{
    // Without a hero, the local system clock decides instead, using the fixed calendar window
    // tested below.
    DateTime dateTime = DateTime.Now;
    if ((dateTime.Month == 11 && dateTime.Day <= 2) ||
        (dateTime.Month == 10 && dateTime.Day >= 17))
    {
        SpawnTownsmans(new LocValue(100, 191), "npc_horseless_headsmans_ghost");
    }
}


            //Exterior walls vs Interior Walls
            FinalizeWalls();

            //Light and render
            LightEverything(true);
            // FinalizeWalls and LightEverything run first, so the render data sees final terrain.
            // CreateCymeroRenderDataForTiles then replaces floor and wall cells with the academy
            // style. After that, startLocation is set to (100,171), one tile south of the
            // headmaster.
            GenerateRenderTiles();

            CreateCymeroRenderDataForTiles();


            //<pro>
            startLocation = new LocValue(100, 171);
            //</pro>
        }

        /// <summary>
        /// After a load, every door actor in the game's actor list is asked to close, with null
        /// passed as the closer.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            foreach(dmActor a in theGame.allActors)
            {
                if (a is dmDoor)
                {
                    ((dmDoor)a).TryCloseDoor(null);
                }
            }
        }


        /// <summary>
        /// Turns each tile that IsWallAnOutsideWall accepts into TT_WALL and leaves fences and
        /// walls with floor directly south as they are. For example, the main hall's top wall at y
        /// 164 stays interior because y 165 is floor, while its bottom wall at y 176 faces the lawn
        /// at y 177.
        /// </summary>
        private void FinalizeWalls()
        {
            WorldTile wtTile = null;
            for (int iCurTile = 0; iCurTile < iMaxTiles; ++iCurTile)
            {
                wtTile = GetTile(iCurTile);
                if (IsWallAnOutsideWall(wtTile))
                {
                    ChangeTileToArchetype(iCurTile, TerrainType.TT_WALL, true);
                }
            }
        }

		/// <summary>
		/// eastDoor is the alchemy lab's west doorstep. One step east puts it on the lab's west
		/// wall. Centring the 7 wide room three tiles west of that makes the armory's east wall
		/// that same column, so the two rooms share the wall and its door. The anvil sits at the
		/// centre, with tables on either side and forges two rows north.
		/// </summary>
		private void BuildArmory(LocValue eastDoor)
		{
            int roomSize = 7;
			eastDoor.X++;
            BuildAcademyRoom(7, 7, eastDoor.X - (roomSize / 2), eastDoor.Y, false);
            LocValue locV = new LocValue((eastDoor.X - (roomSize/2)), eastDoor.Y);

            SpawnActorProp(locV, "blacksmith_anvil");
            SpawnActorProp(locV.X - 1, locV.Y, "blacksmith_table");
            SpawnActorProp(locV.X + 1, locV.Y, "blacksmith_table");
            SpawnActorProp(locV.X - 1, locV.Y - 2, "blacksmith_forge");
            SpawnActorProp(locV.X + 1, locV.Y - 2, "blacksmith_forge");

            SpawnTownsmans(new LocValue(eastDoor.X - 2, eastDoor.Y - 2), "npc_academy_armorer", 2);
            
		}


		private string SpawnBlacksmithyThing()
		{
            int iType = dmUtilities.RandomInt() % 3;

            switch(iType)
            {
                case 0:
                {
                    return "blacksmith_anvil";
                }
                case 1:
                {
                    return "blackmisth_forge";
                }
                case 2:
                {
                    return "blacksmith_table";
                }
                default:
                return "blacksmith_table";
            }

		}


		/// <summary>
		/// Floors the anchor tile as a one-tile hallway and walls its neighbours. It then builds a
		/// 7 by 7 room centred four tiles away in the given direction, so the room's near wall
		/// touches the anchor and that wall's middle door meets it. Going north from (x,y), the
		/// centre is (x,y-4), the room covers rows y-7..y-1, and its south door is at (x,y-1).
		/// </summary>
		private void BuildGhostTeacherRoom(int iStartTile, CompassDirection cStartTileEdge, RecordOfPlayerCharacter r)
		{
            WorldTile wtAnchor = GetTile(iStartTile);
            LocValue lStart = new LocValue(0,0);
            switch(cStartTileEdge)
            {
                case CompassDirection.CD_N:
                    BuildAcademyHallway(iStartTile, 0, -1, false);
                    lStart.X = wtAnchor.Location.X;
                    lStart.Y = wtAnchor.Location.Y - 4;
                    break;
                case CompassDirection.CD_E:
                    BuildAcademyHallway(iStartTile, 1, 0, false);
                    lStart.X = wtAnchor.Location.X + 4;
                    lStart.Y = wtAnchor.Location.Y;
                    break;
                case CompassDirection.CD_W:
                    BuildAcademyHallway(iStartTile, -1, 0, false);
                    lStart.X = wtAnchor.Location.X - 4;
                    lStart.Y = wtAnchor.Location.Y;
                    break;
                case CompassDirection.CD_S:
                    BuildAcademyHallway(iStartTile, 0, 1, false);
                    lStart.X = wtAnchor.Location.X ;
                    lStart.Y = wtAnchor.Location.Y + 4;
                    break;
            }

            BuildAcademyRoom(7, 7, lStart.X, lStart.Y, false);

            //prop
            SpawnActorProp(lStart.X - 1, lStart.Y + 1, "cluttered_desk_prop");
            SpawnActorProp(lStart.X + 1, lStart.Y + 1, "cluttered_desk_prop");

            //<pro>
            //put 2 seeds of trainee/apprentice/junior/temp
            SpawnTownsmans(new LocValue(lStart.X - 1, lStart.Y + 2), RandomAcademyStudentType(), 1);
            SpawnTownsmans(new LocValue(lStart.X + 1, lStart.Y + 2), RandomAcademyStudentType(), 1);
            // The teacher stands one row north of the centre, below the blackboard and wall
            // decoration on the top inner row, and is then rebuilt from the hero record. Two
            // random students stand two rows south of the centre, behind the desks.
            NPCAcademyGhostTeacher npcGT = (NPCAcademyGhostTeacher)SpawnTownsmans(new LocValue(lStart.X, lStart.Y - 1), "npc_academy_ghost_teacher");
            //</pro>
            npcGT.BuildFromPlayerCharacterRecord(r);
            
            SpawnActorProp(lStart.X + 1, lStart.Y - 2, "walldecoration_academy_blackboard");
            SpawnActorProp(lStart.X - 1, lStart.Y - 2, "walldecoration_academy_interior");

		}

        /// <summary>
        /// Picks one of four student archetypes from RandomInt modulo 4. The default branch returns
        /// the male trainee for any other remainder.
        /// </summary>
        private string RandomAcademyStudentType()
        {
            switch (dmUtilities.RandomInt() % 4)
            {
                case 0:
                    {
                        return "npc_academy_trainee_male";
                    }
                case 1:
                    {
                        return "npc_academy_trainee_female";
                    }
                case 2:
                    {
                        return "npc_academy_apprentice";
                    }
                case 3:
                    {
                        return "npc_academy_junior_scientist";
                    }
                default:
                    {
                        return "npc_academy_trainee_male";
                    }
            }
        }

		/// <summary>
		/// Fills a width by length rectangle around the centre with floor, an optional carpet and
		/// an interior-wall border. Unless infinite dungeon mode is on, it puts a door in the
		/// middle of each side. It records the four doorsteps in the recentRoom fields and returns
		/// the top-left corner. Odd sizes centre exactly, while even sizes reach one tile further
		/// up or left: width 8 at x 50 spans 46..53. The last flag skips the north and south doors
		/// and leaves the north and south anchors unchanged.
		/// </summary>
		protected Vector2 BuildAcademyRoom(int iHallWidth, int iHallLength, int hallCenterX, int hallCenterY, bool bAddCarpet, bool jimIsTiredNoDoorInTheNorth = false)
		{

			int left = hallCenterX - iHallWidth / 2;
			int right = left + iHallWidth - 1;

			int top = hallCenterY - iHallLength / 2;
			int bottom = top + iHallLength - 1;

			for (int widthCTR = left; widthCTR <= right; ++widthCTR)
			{

				for (int lengthCTR = top; lengthCTR <= bottom; ++lengthCTR)
				{
					

					int i = widthCTR + lengthCTR * iWorldSizeX;

					WorldTile wt = worldTileData[i];

					ChangeTileToArchetype(ref wt, TerrainType.TT_FLOOR, true);
                    if (bAddCarpet)
                    {
                        // With carpet, the ring one tile inside the border stays plain FLOOR and
                        // everything inside that ring becomes FLOOR2, which the render pass draws
                        // as carpet or seal art. The border row and column are overwritten by
                        // walls just below.
                        if (widthCTR == left + 1 || widthCTR == right - 1 || lengthCTR == top + 1 || lengthCTR == bottom - 1)
                        {
                            this.ChangeTileToArchetype(ref wt, TerrainType.TT_FLOOR, true);
                        }
                        else
                        {
                            this.ChangeTileToArchetype(ref wt, TerrainType.TT_FLOOR2, true);
                        }
                    }

                    if (widthCTR == right || widthCTR == left || lengthCTR == top || lengthCTR == bottom)
                    {
                        if (wt.iTerrain != TerrainType.TT_DOOR)
                        {
                            ChangeTileToArchetype(ref wt, TerrainType.TT_WALL_INTERIOR, true);
                        }
                    }
				
				}
			}

			// These always equal the centre coordinates passed in, since left plus width/2 is the
			// centre. For 9 by 13 at (100,170), the north and south doors are on x 100 and the
			// east and west doors on y 170.
			int northSouthX = left + iHallWidth / 2;
			int eastWestY = top + iHallLength / 2;

			//Doors sit in the middle of each side
			if (!dmFiniteDungeon.bInfiniteDungeonMode) {
				if (!jimIsTiredNoDoorInTheNorth)
				{
	            CreateDoorAtLocation(GetTile(northSouthX, top), theGame);
	            CreateDoorAtLocation(GetTile(northSouthX, bottom), theGame);
				}
            CreateDoorAtLocation(GetTile(left, eastWestY), theGame);
            CreateDoorAtLocation(GetTile(right, eastWestY), theGame);
			}

            // Each anchor lies one tile beyond its door, e.g. right+1 on the door's row. A room or
            // hallway built later at that anchor uses it as its doorway position.
            recentRoomEastAnchorTileID = right + 1 + eastWestY * iWorldSizeX;
            recentRoomWestAnchorTileID = left - 1 + eastWestY * iWorldSizeX;
            if (jimIsTiredNoDoorInTheNorth == false)
            {
                recentRoomNorthAnchorTileID = northSouthX + (top - 1) * iWorldSizeY;
                recentRoomSouthAnchorTileID = northSouthX + (bottom + 1) * iWorldSizeY;
            }

			// The top-left corner is returned for callers that lay out contents from it, as
			// BuildMuseum does with its statue grid.
			return (new Microsoft.Xna.Framework.Vector2(left, top));
		}

		/// <summary>
		/// Walks from the start tile toward start plus the delta, one step per axis per pass
		/// (diagonally when both deltas are set), flooring each visited tile except the end tile.
		/// Neighbours of the floored tiles that aren't floor, hallway or door become interior
		/// walls, sealing the corridor's sides. The end tile gets a door when requested, and its ID
		/// is returned. Example: start (105,170) with delta (3,0) floors x 105..107, walls rows 169
		/// and 171, and puts a door at (108,170).
		/// </summary>
		private int BuildAcademyHallway(int iStartTile, int _xDelta, int _yDelta, bool bEndWithDoorway)
		{
			WorldTile wtOuterStart = GetTile(iStartTile);

			LocValue lvEndLocation = wtOuterStart.Location + new LocValue(_xDelta, _yDelta);

			WorldTile wtOuterEnd = GetTile(lvEndLocation);
			LocValue lvCurrentWalker = wtOuterStart.Location;
			List<int> alFloorIDs = new List<int>();

			int addX = 0;
			if (_xDelta != 0)
			{
				addX = _xDelta > 0 ? 1 : -1;
			}

			int addY = 0;
			if (_yDelta != 0)
			{
				addY = _yDelta > 0 ? 1 : -1;
			}

			while (lvCurrentWalker != lvEndLocation)
			{
				WorldTile wt = this.GetTile(lvCurrentWalker);
				ChangeTileToArchetype(ref wt, TerrainType.TT_FLOOR, false);
				
				alFloorIDs.Add(wt.iTileID);

				if (lvCurrentWalker.X != lvEndLocation.X)
					lvCurrentWalker.X += addX;
				if (lvCurrentWalker.Y != lvEndLocation.Y)
					lvCurrentWalker.Y += addY;

			}

			foreach (int iTile in alFloorIDs)
			{
				WorldTile wt = this.GetTile(iTile);
				if (wt != wtOuterEnd || !bEndWithDoorway)
				{
					for (int i = 0; i < 8; ++i)
					{
						WorldTile loopNeighbor = this.GetTileNeighbor(wt, i);
						if (loopNeighbor.iTerrain != TerrainType.TT_FLOOR && loopNeighbor.iTerrain != TerrainType.TT_HALLWAY && loopNeighbor.iTerrain != TerrainType.TT_DOOR)
						{
							ChangeTileToArchetype(ref loopNeighbor, TerrainType.TT_WALL_INTERIOR, false);
						}
					}
				}
			}
			if (bEndWithDoorway)
				CreateDoorAtLocation(wtOuterEnd, theGame);
			return wtOuterEnd.iTileID;
		}

		/// <summary>
		/// Room size and furniture follow the library rank, 0 through 4. In every rank the room's
		/// west wall is on westDoor.X, because each centre is westDoor.X plus half the width
		/// rounded down. The librarian is spawned last at hallwayLC, the tile each case picks on
		/// the door's row.
		/// </summary>
		private void BuildLibrary(LocValue westDoor)
		{
            LocValue hallwayLC = default(LocValue);

            switch (dmGazetteer.academyProgress.GetLibraryRank())
            {
                case 0:
                    {
                        // Rank 0: a 7 by 6 room, x X..X+6 and y Y-3..Y+2. Shelves come in pairs on
                        // rows Y-2 and Y+1, leaving column X+3 clear as an aisle.
                        BuildAcademyRoom(7, 6, westDoor.X + 3, westDoor.Y, false);

                        SpawnActorProp(westDoor.X + 1, westDoor.Y - 2, "usable_bookshelf_dusty");
                        SpawnActorProp(westDoor.X + 2, westDoor.Y - 2, "usable_bookshelf_empty");

                        SpawnActorProp(westDoor.X + 4, westDoor.Y - 2, "usable_bookshelf_empty");
                        SpawnActorProp(westDoor.X + 5, westDoor.Y - 2, "usable_bookshelf_dusty");

                        SpawnActorProp(westDoor.X + 1, westDoor.Y + 1, "usable_bookshelf_dusty");
                        SpawnActorProp(westDoor.X + 2, westDoor.Y + 1, "usable_bookshelf_empty");

                        SpawnActorProp(westDoor.X + 4, westDoor.Y + 1, "usable_bookshelf_empty");
                        SpawnActorProp(westDoor.X + 5, westDoor.Y + 1, "usable_bookshelf_dusty");

                        hallwayLC = new LocValue(westDoor.X + 3, westDoor.Y); //should always be the center
                        break;
                    }
                case 1:
                    {
                        // Rank 1: a 9 by 7 room. Shelves fill rows Y-2 and Y+2 at X+1..X+3 and
                        // X+5..X+7, and four more stand on the door's row at X+2, X+3, X+5 and
                        // X+6, keeping column X+4 clear.
                        BuildAcademyRoom(9, 7, westDoor.X + 4, westDoor.Y, false);

                        SpawnActorProp(westDoor.X + 1, westDoor.Y - 2, "usable_bookshelf_dusty");
                        SpawnActorProp(westDoor.X + 2, westDoor.Y - 2, "usable_bookshelf");
                        SpawnActorProp(westDoor.X + 3, westDoor.Y - 2, "usable_bookshelf");
                        SpawnActorProp(westDoor.X + 5, westDoor.Y - 2, "usable_bookshelf_empty");
                        SpawnActorProp(westDoor.X + 6, westDoor.Y - 2, "usable_bookshelf_neat");
                        SpawnActorProp(westDoor.X + 7, westDoor.Y - 2, "usable_bookshelf_empty");

                        SpawnActorProp(westDoor.X + 1, westDoor.Y + 2, "usable_bookshelf");
                        SpawnActorProp(westDoor.X + 2, westDoor.Y + 2, "usable_bookshelf_neat");
                        SpawnActorProp(westDoor.X + 3, westDoor.Y + 2, "usable_bookshelf_empty");
                        SpawnActorProp(westDoor.X + 5, westDoor.Y + 2, "usable_bookshelf_neat");
                        SpawnActorProp(westDoor.X + 6, westDoor.Y + 2, "usable_bookshelf");
                        SpawnActorProp(westDoor.X + 7, westDoor.Y + 2, "usable_bookshelf_dusty");


                        SpawnActorProp(westDoor.X + 2, westDoor.Y, "usable_bookshelf_empty");
                        SpawnActorProp(westDoor.X + 3, westDoor.Y, "usable_bookshelf_empty");

                        SpawnActorProp(westDoor.X + 5, westDoor.Y, "usable_bookshelf");
                        SpawnActorProp(westDoor.X + 6, westDoor.Y, "usable_bookshelf_empty");

                        hallwayLC = new LocValue(westDoor.X + 3, westDoor.Y);
                        break;
                    }
                case 2:
                    {
                        BuildAcademyRoom(13, 9, westDoor.X + 6, westDoor.Y, false);

                        // Rank 2: a 13 by 9 room, x X..X+12, with candles near the four inner
                        // corners. The loop puts shelves at x X+2..X+10, except the centre column
                        // X+6, on rows Y-3, Y-1, Y+1 and Y+3. Each shelf is neat when
                        // RandomInt()%10 gives 0 through 5. Two more shelves flank the centre on
                        // row Y.
                        SpawnActorProp(westDoor.X + 1, westDoor.Y - 3, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 11, westDoor.Y - 3, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 1, westDoor.Y + 3, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 11, westDoor.Y + 3, "fancy_candle_stand");

                        for (int i = 0; i < 9; ++i)
                        {
                            if (i + westDoor.X + 2 != westDoor.X + 6)
                            {
                                SpawnActorProp(i + westDoor.X + 2, westDoor.Y - 3, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                SpawnActorProp(i + westDoor.X + 2, westDoor.Y + 3, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");


                                SpawnActorProp(i + westDoor.X + 2, westDoor.Y - 1, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                SpawnActorProp(i + westDoor.X + 2, westDoor.Y + 1, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                            }
                        }

                        SpawnActorProp(westDoor.X + 5, westDoor.Y, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                        SpawnActorProp(westDoor.X + 7, westDoor.Y, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");

                        hallwayLC = new LocValue(westDoor.X + 6, westDoor.Y); //should always be the center

                        SpawnTownsmans(new LocValue(westDoor.X + 2, westDoor.Y - 2), "npc_academy_apprentice",4);
                        SpawnTownsmans(new LocValue(westDoor.X + 9, westDoor.Y + 2), "npc_academy_apprentice",4);
                        break;
                    }
                case 3:
                    {
                        // Rank 3: a 13 by 11 room. End columns X+1 and X+11 hold shelves on rows
                        // ±2 and ±3. Other columns except X+6 hold shelves on rows ±4, columns X+3
                        // and X+9 add a block on rows -1..+1, and columns other than X+2 and X+10
                        // add rows ±2. The candles on X+1 and X+11 at rows ±1 and ±4 fill spots
                        // the loop leaves empty.
                        BuildAcademyRoom(13, 11, westDoor.X + 6, westDoor.Y, false);

                        for (int i = 1; i <= 11; ++i)
                        {
                            if (i == 1 || i == 11)
                            {
                                SpawnActorProp(westDoor.X + i , westDoor.Y - 2, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                SpawnActorProp(westDoor.X + i , westDoor.Y + 2, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");

                                SpawnActorProp(westDoor.X + i , westDoor.Y - 3, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                SpawnActorProp(westDoor.X + i , westDoor.Y + 3, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                            }
                            else if (i != 6)
                            {
                                SpawnActorProp(westDoor.X + i , westDoor.Y - 4, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                SpawnActorProp(westDoor.X + i , westDoor.Y + 4, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");


                                if (i == 3 || i == 9)
                                {
                                    SpawnActorProp(westDoor.X + i, westDoor.Y - 1, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                    SpawnActorProp(westDoor.X + i, westDoor.Y + 1, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                    SpawnActorProp(westDoor.X + i, westDoor.Y, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                }

                                if (i != 2 && i != 10)
                                {
                                    SpawnActorProp(westDoor.X + i, westDoor.Y - 2, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                    SpawnActorProp(westDoor.X + i, westDoor.Y + 2, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                                }
                            }
                        }

                        SpawnActorProp(westDoor.X + 5, westDoor.Y, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");
                        SpawnActorProp(westDoor.X + 7, westDoor.Y, (dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf");

                        SpawnActorProp(westDoor.X + 1, westDoor.Y - 4, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 1, westDoor.Y + 4, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 1, westDoor.Y - 1, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 1, westDoor.Y + 1, "fancy_candle_stand");

                        SpawnActorProp(westDoor.X + 11, westDoor.Y - 4, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 11, westDoor.Y + 4, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 11, westDoor.Y - 1, "fancy_candle_stand");
                        SpawnActorProp(westDoor.X + 11, westDoor.Y + 1, "fancy_candle_stand");

                        hallwayLC = new LocValue(westDoor.X + 6, westDoor.Y); //should always be the center

                        SpawnTownsmans(new LocValue(westDoor.X + 2, westDoor.Y - 3), "npc_academy_apprentice",4);
                        SpawnTownsmans(new LocValue(westDoor.X + 2, westDoor.Y + 3), "npc_academy_apprentice",4);
                        SpawnTownsmans(new LocValue(westDoor.X + 6, westDoor.Y - 2), "npc_academy_apprentice",4);
                        SpawnTownsmans(new LocValue(westDoor.X + 10, westDoor.Y + 2), "npc_academy_apprentice",4);
                        break;
                    }
                case 4:
                    {
                        // Rank 4: a 19 by 19 carpeted room, x X..X+18 and y Y-9..Y+9, with a 5 by
                        // 5 book area in each quadrant. Shelves run along rows Y±1 from X+2 to
                        // X+16, except X+8..X+10, and along columns X+8 and X+10 from Y-7 to Y+7,
                        // except Y-1..Y+1. This leaves crossing aisles on row Y and column X+9
                        // that meet at the librarian's centre tile.
                        BuildAcademyRoom(19, 19, westDoor.X + 9, westDoor.Y, true);


                        BuildGrandLibraryBookArea(new LocValue(westDoor.X + 2, westDoor.Y - 7));
                        BuildGrandLibraryBookArea(new LocValue(westDoor.X + 12, westDoor.Y - 7));
                        BuildGrandLibraryBookArea(new LocValue(westDoor.X + 2, westDoor.Y + 3));
                        BuildGrandLibraryBookArea(new LocValue(westDoor.X + 12, westDoor.Y + 3));


                        for (int chanaleur = westDoor.X + 2; chanaleur <= westDoor.X + 16; ++chanaleur)
                        {
                            if (chanaleur < westDoor.X + 8 || chanaleur > westDoor.X + 10)
                            {
                                SpawnActorProp(chanaleur, westDoor.Y + 1, "usable_bookshelf_neat");
                                SpawnActorProp(chanaleur, westDoor.Y - 1, "usable_bookshelf_neat");
                            }
                        }
                        for (int i = -7; i <= 7; ++i)
                        {
                            if (i < -1 || i > 1)
                                {
                                SpawnActorProp(westDoor.X + 8, westDoor.Y + i, "usable_bookshelf_neat");
                                SpawnActorProp(westDoor.X + 10, westDoor.Y + i, "usable_bookshelf_neat");
                            }
                        }

                        hallwayLC = new LocValue(westDoor.X + 9, westDoor.Y); //should always be the center
                        break;
                    }
            }

            SpawnTownsmans(hallwayLC, "npc_academy_librarian", 3);
		}

		/// <summary>
		/// lTopRight is used as the block's top-left corner, with offsets 0..4 running right and
		/// down. Three-shelf L shapes fill the four corners, a bookstand pedestal sits in the
		/// middle at (+2,+2), and an apprentice stands just north of it.
		/// </summary>
		private void BuildGrandLibraryBookArea(LocValue lTopRight)
		{
			SpawnActorProp(lTopRight.X, lTopRight.Y, "usable_bookshelf_neat");
            SpawnActorProp(lTopRight.X, lTopRight.Y + 1, "usable_bookshelf_neat");
            SpawnActorProp(lTopRight.X + 1, lTopRight.Y, "usable_bookshelf_neat");
           
            SpawnActorProp(lTopRight.X, lTopRight.Y + 3, "usable_bookshelf_neat");
            SpawnActorProp(lTopRight.X, lTopRight.Y + 4, "usable_bookshelf_neat");
            SpawnActorProp(lTopRight.X + 1, lTopRight.Y + 4, "usable_bookshelf_neat");

            SpawnActorProp(lTopRight.X + 3, lTopRight.Y, "usable_bookshelf_neat");
            SpawnActorProp(lTopRight.X + 4, lTopRight.Y + 1, "usable_bookshelf_neat");
            SpawnActorProp(lTopRight.X + 4, lTopRight.Y, "usable_bookshelf_neat");

            SpawnActorProp(lTopRight.X + 3, lTopRight.Y + 4, "usable_bookshelf_neat");
            SpawnActorProp(lTopRight.X + 4, lTopRight.Y + 4, "usable_bookshelf_neat");
            SpawnActorProp(lTopRight.X + 4, lTopRight.Y + 3, "usable_bookshelf_neat");


            dmContainer bookStand = (dmContainer)SpawnActorProp(lTopRight.X + 2, lTopRight.Y + 2, "usable_book_on_pedestal_academy");

            // Looted state is read by creation order from index 0 before the counter increments,
            // while the stand's ID is the incremented value. So the first stand reads index 0 and
            // gets ID 1. A stand recorded as looted is exhausted as soon as it is generated.
            if (dmGazetteer.academyBookstandsLooted[iNumBookstandsCreated] == true)
            {
                bookStand.Exhaust(null, theGame);
            }
            bookStand.iBookstandID = ++iNumBookstandsCreated;

            SpawnTownsmans(new LocValue(lTopRight.X + 2, lTopRight.Y + 1), "npc_academy_apprentice",5);

		}

		/// <summary>
		/// Centred three tiles east of the library's east doorstep, the 8 by 8 room's west wall is
		/// x westDoor.X-1, which is the library's east wall, so the two rooms share it. The room
		/// gets doors only east and west. Four desk props form a 2 by 2 set at x+2..x+3 on rows y-1
		/// and y.
		/// </summary>
		private void BuildResearchRoom(LocValue westDoor)
		{
            BuildAcademyRoom(8, 8, westDoor.X + 3, westDoor.Y, false, true);

			SpawnActorProp(westDoor.X + 2, westDoor.Y, "usable_research_desk_bl");
			SpawnActorProp(westDoor.X + 3, westDoor.Y, "usable_research_desk_br");

			SpawnActorProp(westDoor.X + 2, westDoor.Y-1, "usable_research_desk_tl");
			SpawnActorProp(westDoor.X + 3, westDoor.Y-1, "usable_research_desk_tr");

			SpawnActorProp(westDoor.X + 1, westDoor.Y-3, "research_prop_01");
			SpawnActorProp(westDoor.X + 4, westDoor.Y-3, "research_prop_02");
		}

		/// <summary>
		/// Size and staff grow with the ALCHEMIST unlock count. At 0 it is a 7 by 6 room with one
		/// alchemist; at 1, a 9 by 6 room with a junior scientist; at any other count, a 9 by 8
		/// room with two bench rows and two junior scientists. Every variant is centred so its east
		/// wall is on eastDoor.X.
		/// </summary>
		private void BuildAlchemyLab(LocValue eastDoor)
		{
            switch( dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST))
            {
                case 0:
                    {
                        BuildAcademyRoom(7, 6, eastDoor.X - 3, eastDoor.Y, false);
                        
                        SpawnActorProp(eastDoor.X - 4, eastDoor.Y, "cluttered_desk_prop");
                        SpawnActorProp(eastDoor.X - 3, eastDoor.Y, "chemistry_set_01");
                        
                        SpawnTownsmans(new LocValue(eastDoor.X - 3, eastDoor.Y - 2), "npc_academy_alchemist", 2);
                        break;
                    }
                case 1:
                    {
                        BuildAcademyRoom(9, 6, eastDoor.X - 4, eastDoor.Y, false);
                        SpawnActorProp(eastDoor.X - 6, eastDoor.Y, "chemistry_set_01");
                        SpawnActorProp(eastDoor.X - 5, eastDoor.Y, "chemistry_set_02");
                        SpawnActorProp(eastDoor.X - 4, eastDoor.Y, "cluttered_desk_prop");
                        SpawnActorProp(eastDoor.X - 3, eastDoor.Y, "chemistry_set_01");

                        SpawnTownsmans(new LocValue(eastDoor.X - 4, eastDoor.Y - 2), "npc_academy_alchemist", 2);
                        SpawnTownsmans(new LocValue(eastDoor.X - 5, eastDoor.Y + 1), "npc_academy_junior_scientist", 2);
                        break;
                    }
                default:
                    {
                        BuildAcademyRoom(9, 8, eastDoor.X - 4, eastDoor.Y, false);
                        
                        SpawnActorProp(eastDoor.X - 6, eastDoor.Y + 1, "chemistry_set_01");
                        SpawnActorProp(eastDoor.X - 5, eastDoor.Y + 1, "chemistry_set_02");
                        SpawnActorProp(eastDoor.X - 4, eastDoor.Y + 1, "cluttered_desk_prop");
                        SpawnActorProp(eastDoor.X - 3, eastDoor.Y + 1, "chemistry_set_01");

                        SpawnActorProp(eastDoor.X - 6, eastDoor.Y - 1, "cluttered_desk_prop");
                        SpawnActorProp(eastDoor.X - 5, eastDoor.Y - 1, "chemistry_set_02");
                        SpawnActorProp(eastDoor.X - 4, eastDoor.Y - 1, "chemistry_set_01");
                        SpawnActorProp(eastDoor.X - 3, eastDoor.Y - 1, "cluttered_desk_prop");
                        
                        SpawnTownsmans(new LocValue(eastDoor.X - 4, eastDoor.Y - 2), "npc_academy_alchemist", 2);
                        SpawnTownsmans(new LocValue(eastDoor.X - 6, eastDoor.Y), "npc_academy_junior_scientist", 2);
                        SpawnTownsmans(new LocValue(eastDoor.X - 2, eastDoor.Y + 2), "npc_academy_junior_scientist", 2);
                        break;
                    }
            }
		}

		/// <summary>
		/// Centring the 13 by 13 carpeted room at (x-9, y+4) from the armory's north doorstep (x,
		/// y) lands it on the armory's row, with its east wall on x-3, the armory's west wall. For
		/// example, with no alchemist unlock the armory is centred on x 83, so the museum spans x
		/// 68..80.
		/// </summary>
		private void BuildMuseum(int iSouthernDoorID)
		{
            WorldTile wt = GetTile(iSouthernDoorID);
            Vector2 topLeftCorner = BuildAcademyRoom(13, 13, wt.Location.X - 9, wt.Location.Y + 4, true);
            
			//Fill the room with 16 monster statues
            dmGazetteer.IsAllMonsterKnowledgeCollected();
            List<dmMonsterKnowledge> lMatrixedMonsters = dmGazetteer.SortListOfMonsterKnowledges();
            Vector2 lSelector = topLeftCorner;
            lSelector.X += 3;
            lSelector.Y += 3;
            int iCount = 0;
            // Sixteen statues stand on a 4 by 4 grid two tiles apart, starting three tiles in from
            // the corner, filling each column top to bottom. They cover x left+3..left+9 and y
            // top+3..top+9. The sorted knowledge list must hold at least 16 entries; entry n goes
            // to column n/4, row n%4.
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 4; ++j)
                {
                    dmMonsterStatue dms = (dmMonsterStatue)theGame.SpawnActorFromArchetype("academy_base_monster_statue");
                    dms.SetKnowledge(lMatrixedMonsters[iCount]);
                    AddObjectToTile(dms, GetTile((LocValue)lSelector));
                    ++iCount;
                    lSelector.Y += 2;
                }
                lSelector.X += 2;
                lSelector.Y = topLeftCorner.Y + 3;
            }

            // The curator stands at the museum's centre tile.
            SpawnTownsmans(new LocValue(wt.Location.X - 9, wt.Location.Y + 4), "npc_academy_curator", 3);
 
		}

		/// <summary>
		/// Lays a PATH1 walkway east from the start tile until it reaches a tile whose path terrain
		/// is already PATH1, and puts a gravedigger three tiles west of the start. It then builds
		/// the graveyard westward: a fence column with a gate on the start row, two empty columns,
		/// one column per pair of memorials, fence rows two tiles above and below, and a closing
		/// fence column. It returns that closing column's start-row tile ID.
		/// </summary>
		private int BuildGraveyard(int iStartTile)
		{
            //Path to the graveyard
            for (WorldTile tile = GetTile(iStartTile); (tile != null) && (tile.pathTerrain != TerrainType.TT_PATH1); tile = this.GetTileNeighbor(tile, CompassDirection.CD_E))
                ChangeTileToArchetype(ref tile, TerrainType.TT_PATH1, true);

            //Gravedigger to the left of the graveyard
            SpawnTownsmans(GetTile(iStartTile - 3).Location, "npc_academy_gravedigger", 3);

            int iGraveTile = iStartTile;

            // Fences go from two rows above to two rows below the start tile, skipping the start
            // row itself, which stays open as the gate. With start (90,185), they go on y 183,
            // 184, 186 and 187.
            for (int i = iGraveTile - WorldSizeX * 2; i < iGraveTile + WorldSizeX * 3; i += WorldSizeX)
            {
                if (i != iGraveTile)
                {
                    ChangeTileToArchetype(i, TerrainType.TT_FENCE, false);
                }
            }

            iGraveTile -= 1;

            List<RecordOfPlayerCharacter> lGraveyardLegends = dmGazetteer.GetDeadAndRetiredHeroCharacters();
            RecordOfPlayerCharacter rGrumpyOldBastard = dmGazetteer.GetFirstDeadAndForgottenDungeonmans();

            lGraveyardLegends.RemoveAll(p => p.careerStatus != HeroCareerStatus.dead_and_buried
                && p.careerStatus != HeroCareerStatus.dead_and_ghost_teacher); // keep only the buried and haunting heroes
            // When a first dead-and-forgotten hero exists, it goes to index 0, so its stone is the
            // first one placed.
            if(rGrumpyOldBastard != null)
            lGraveyardLegends.Insert(0, rGrumpyOldBastard); //Add first dead dude to the top of the list

            int maxLoops = lGraveyardLegends.Count;
            // i starts at -4, so the first two passes place no stones and leave two empty columns
            // beside the gate. Each pass puts legend i one row above the gate row and legend i+1
            // one row below it, adds fence segments two rows out on this column and the next one
            // west, then moves two columns west. With three legends: x 89 and 87 stay empty, x 85
            // holds legends 0 and 1, x 83 holds legend 2, and the closing fence is at x 81.
            for(int i = -4; i < maxLoops; i+=2)
            {
                dmMemorialStone cTreasure = null;
                WorldTile wt = null;

                if (i >= 0)
                {
                    cTreasure = (dmMemorialStone)theGame.SpawnActorFromArchetype("usable_memorial_stone");
                    cTreasure.GenerateMemorial(lGraveyardLegends[i]);
                    wt = GetTile(iGraveTile - WorldSizeX);
                    AddObjectToTile(cTreasure, wt);
                }

                if (i + 1 > 0 && i + 1 < maxLoops)
                {
                    cTreasure = (dmMemorialStone)theGame.SpawnActorFromArchetype("usable_memorial_stone");
                    cTreasure.GenerateMemorial(lGraveyardLegends[i + 1]);
                    wt = GetTile(iGraveTile + WorldSizeX);
                    AddObjectToTile(cTreasure, wt);
                }

                 ChangeTileToArchetype(iGraveTile + WorldSizeX * 2, TerrainType.TT_FENCE, false);
                 ChangeTileToArchetype(iGraveTile - WorldSizeX * 2, TerrainType.TT_FENCE, false);
                 ChangeTileToArchetype(iGraveTile - 1 + WorldSizeX * 2, TerrainType.TT_FENCE, false);
                 ChangeTileToArchetype(iGraveTile - 1 - WorldSizeX * 2, TerrainType.TT_FENCE, false);
                    iGraveTile -= 2;
            }
                // The closing column is fenced on all five rows, including the gate row.
                for (int i = iGraveTile - WorldSizeX * 2; i < iGraveTile + WorldSizeX * 3; i += WorldSizeX)
                {
                    ChangeTileToArchetype(i, TerrainType.TT_FENCE, false);
                 
                }

            return iGraveTile;
		}

		/// <summary>
		/// Builds a 10 by 10 fence square from the corner, e.g. (106,181) to (115,190), with an 8
		/// by 8 PATH2 floor inside. PLAINS gaps on row y+4 of the west and east sides serve as
		/// gates. The top and bottom loops stop one short of x+9, and the side loops fill that
		/// corner column.
		/// </summary>
		private void BuildFightingPit(dmGame theGame, LocValue topLeftCorner)
		{
            for(int i = topLeftCorner.X; i < (topLeftCorner.X + 9); ++i)
            {
                ChangeTileToArchetype(i, topLeftCorner.Y, TerrainType.TT_FENCE2, false);
                ChangeTileToArchetype(i, topLeftCorner.Y + 9, TerrainType.TT_FENCE2, false);
            }

            for (int i = topLeftCorner.Y; i < (topLeftCorner.Y + 10); ++i)
            {
                ChangeTileToArchetype(topLeftCorner.X, i, TerrainType.TT_FENCE2, false);
                ChangeTileToArchetype(topLeftCorner.X + 9, i, TerrainType.TT_FENCE2, false);
            }

            for (int i = topLeftCorner.X + 1; i < (topLeftCorner.X + 9); ++i)
            {
                for (int j = topLeftCorner.Y + 1; j < (topLeftCorner.Y + 9); ++j)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_PATH2, false);
                }
            }
		
            //Make the gates for entry and holding the outside fighters
            ChangeTileToArchetype(topLeftCorner.X, topLeftCorner.Y + 4, TerrainType.TT_PLAINS, false);
            ChangeTileToArchetype(topLeftCorner.X + 9, topLeftCorner.Y + 4, TerrainType.TT_PLAINS, false);

            //ADD THE FACULTY MEMBER IN CHARGE
            SpawnTownsmans(new LocValue(topLeftCorner.X + 2, topLeftCorner.Y + 4), "npc_academy_drill_sgt", 1);


            //ADD THE TRAINEES INSIDE
            SpawnCreature(new LocValue(topLeftCorner.X + 3, topLeftCorner.Y + 5), "npc_academy_trainee_male",1);
            SpawnCreature(new LocValue(topLeftCorner.X + 4, topLeftCorner.Y + 5), "npc_academy_trainee_female",1);

            SpawnCreature(new LocValue(topLeftCorner.X + 3, topLeftCorner.Y + 1), "punching_bag",1);
            SpawnCreature(new LocValue(topLeftCorner.X + 6, topLeftCorner.Y + 1), "punching_bag",1);
			
		}

		/// <summary>
		/// Encloses the same 10 by 10 footprint with trees instead of fences: the top and bottom
		/// rows, the full east column, and a west column with a gap at y+3..y+5 as the entrance.
		/// The if guards only the west-column tree.
		/// </summary>
		private void BuildPoultryArea(dmGame theGame, LocValue topLeftCorner)
		{
            for (int i = topLeftCorner.X; i < (topLeftCorner.X + 9); ++i)
            {
                AddAcademyTree(i, topLeftCorner.Y, theGame);
                AddAcademyTree(i, topLeftCorner.Y + 9, theGame);
            }

            for (int i = topLeftCorner.Y; i < (topLeftCorner.Y + 10); ++i)
            {
                if (i < topLeftCorner.Y + 3 || i > topLeftCorner.Y + 5)
                AddAcademyTree(topLeftCorner.X, i, theGame);
                AddAcademyTree(topLeftCorner.X + 9, i, theGame);
            }

            int tileID = theGame.theRenderer.GetIDFromTexturePath("textures/forest_grass");
            int maxImages = 6;
            // Each interior tile gets forest_grass with one of six 64-pixel cells from the atlas's
            // top row (x 0..320) and a 1d2 roll for mirroring. The nonzero special texture makes
            // the academy render pass leave these cells as set.
            for (int curX = topLeftCorner.X + 1; curX < (topLeftCorner.X + 9); ++curX)
            {
                for (int curY = topLeftCorner.Y + 1; curY < (topLeftCorner.Y + 9); ++curY)
                {
                    WorldTile wt = GetTile(curX, curY);
                    wt.iSpecialSnowflakeTexture = tileID;
                    wt.rectCymeroFloor.X = (dmUtilities.RandomInt() % maxImages) * 64;
                    wt.rectCymeroFloor.Y = 0;
                    wt.rectCymeroFloor.Width = 64;
                    wt.rectCymeroFloor.Height = 64;
                    wt.bMirrorFloorTile = (dmUtilities.RollDice("1d2") == 1) ? true : false;
                }
            }

            // The hatch NPC builds its poultry list from this map right after being spawned inside
            // the yard.
            NPCAcademyHatch npcAH = (NPCAcademyHatch)SpawnTownsmans(new LocValue(topLeftCorner.X + 5, topLeftCorner.Y + 4), "npc_academy_hatch", 5);
            npcAH.UpdateWanderingPoultryList(this);

            SpawnActorProp(new LocValue(topLeftCorner.X + 8, topLeftCorner.Y + 1), "chicken_chromafication_device");

            // With more than one PIGFARM unlock, a pig farmer runs a shop here. Its stock is
            // restored from the overworld's academy_pigshop script variable when that variable is
            // set. A stored "empty" and a missing value both use the one-argument
            // ForceShopToPrestige(2); any other stored stock uses the form with false.
            if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PIGFARM) > 1)
            {
                dmPigkeeper npcPK = (dmPigkeeper)SpawnTownsmans(new LocValue(topLeftCorner.X + 3, topLeftCorner.Y + 2), "npc_pig_farmer", 5);
                npcPK.Name = "Dr. Hayseed Farmswell"; //Make her proper Academician
                string strWildernessShopInventory = dmGazetteer.GetMapScriptVar_String("academy_pigshop", "overworld");
                if (strWildernessShopInventory != null)
                {
                    npcPK.LoadInventoryFromString(strWildernessShopInventory);
                    if (strWildernessShopInventory == "empty")
                        npcPK.ForceShopToPrestige(2);
                    else
                        npcPK.ForceShopToPrestige(2, false);
                }
                else
                {
                    npcPK.ForceShopToPrestige(2);
                }
            }

		}

        /// <summary>
        /// A hero who has never left the academy begins at startLocation, south of the headmaster.
        /// Everyone else, and a missing hero, arrives at (100,195) near the bottom of the southern
        /// path.
        /// </summary>
        public override LocValue GetStartLocation(dmGateway entry)
        {
            if (theGame.dungeonMans != null && theGame.dungeonMans.bNeverLeftAcademy)
            {
                return startLocation;
            }
            else
            {
                return new LocValue(100, 195);
            }
            
        }

        /// <summary>
        /// After the base update, this shows at most one queued reward message per call, and only
        /// while bDialogBoxMode is false. Several queued rewards therefore come up one box at a
        /// time.
        /// </summary>
        public override void Update(GameTime gameTime, dmGame theGame)
        {
            base.Update(gameTime, theGame);

            if (theGame.bDialogBoxMode == false && dmGazetteer.academyRewardsInfo.Count > 0)
            {
                string strReward = dmGazetteer.academyRewardsInfo.Dequeue();

                dmDialogBox newBox = new dmDialogBox();
                newBox.strDialogText = strReward;
                newBox.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("chest_warchest_sprite"));
                newBox.iNumResponses = 1;
                newBox.dialogResponses[0] = "Great!";
                theGame.SpawnDialog(newBox);
            }
        }

        /// <summary>
        /// The exit zone is x 20 or less, x 180 or more, y under 155, or within two tiles of any
        /// edge; of the edge tests, only the bottom one adds tiles (y 199). The return value says
        /// whether the move may go ahead. The first step into the zone is refused and raises a
        /// leave dialog, the next step is allowed, and stepping back out resets the flag. The zone
        /// branch reads theGame.dungeonMans, so a hero must exist.
        /// </summary>
        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            bool bPotentiallyAttemptToExit = false;

            if (iXLoc < 2 || iWorldSizeX - iXLoc < 2 || iYLoc < 2 || iWorldSizeY - iYLoc < 2)
            {
                bPotentiallyAttemptToExit = true;
            }

            if(iXLoc >= 180)
            {
                bPotentiallyAttemptToExit = true;
            }
            if (iXLoc <= 20)
            {
                bPotentiallyAttemptToExit = true;
            }

            if (iYLoc < 155)
            {
                bPotentiallyAttemptToExit = true;
            }

            if (bPotentiallyAttemptToExit)
            {

                //<pro>
                theGame.dungeonMans.SetScriptVar_Old("last_academy_visit_level", theGame.dungeonMans.iLevel.ToString(), dmScriptVar.EVarFlags_Action.action_none);
                //</pro>
                if (bInExitAreaButDeclined)
                {
                    return (true);
                }
                else
                {
                    bInExitAreaButDeclined = true;

                    // The warning box is chosen when mastery points are unspent or the right-hand
                    // or chest slot is empty; otherwise the plain box is shown. In both cases the
                    // out-of-area gateway becomes the activated gateway.
                    if (theGame.dungeonMans.iUnspentMasteryPoints > 0)
                    {
                        SpawnWarningExitDialog();
                    }
                    else if (theGame.dungeonMans.GetItemForSlot(ESlot.ES_RightHand) == null)
                    {
                        SpawnWarningExitDialog();
                    }
                    else if (theGame.dungeonMans.GetItemForSlot(ESlot.ES_Chest) == null)
                    {
                        SpawnWarningExitDialog();
                    }
                    else
                    {
                        SpawnNormalExitDialog();
                    }
                    theGame.currentActivatedGateway = gatewayOutOfArea;

                    return (false);
                }
            }
            else
            {
                bInExitAreaButDeclined = false;
                return (true);
            }
        }

        /// <summary>
        /// Shows a small two-response box naming the area. The hero's dialogReason is set to
        /// HERODR_LeaveArea so the reply is handled as a leave request.
        /// </summary>
        private void SpawnNormalExitDialog()
        {
            string[] strResponse = new string[2];
            strResponse[0] = "To the Overworld!";
            strResponse[1] = "Don't leave yet.";

            dmDialogBox dbTemp = new dmDialogBox(theGame.dungeonMans, "Are you ready to leave " + levelName + "?", strResponse);
            theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
            dbTemp.bUseSmallBox = true;
            theGame.SpawnDialog(dbTemp);
        }

        private void SpawnWarningExitDialog()
        {
            string strDialog = "Really leave the Academy";
            string strParticular = "";
            bool bThrough2Different = false;

            if (theGame.dungeonMans.GetItemForSlot(ESlot.ES_RightHand) == null)
            {
                strParticular += " ^1with no equipped weapon";
                bThrough2Different = true;
            }

            if (theGame.dungeonMans.GetItemForSlot(ESlot.ES_Chest) == null)
            {
                bThrough2Different = true;
                if (strParticular == "")
                    strParticular += " ^1with no equipped chest armor";
                else
                    strParticular += " or chest armor";
            }

            int iMastery = theGame.dungeonMans.iUnspentMasteryPoints;

            if (iMastery > 0)
            {
                if (strParticular == "")
                {
                    strParticular += (" ^1with " + iMastery.ToString() + " unspent Mastery " + dmUtilities.Pluralize("Point", iMastery));
                }
                else
                {
                    strParticular += (" AND " + iMastery.ToString() + " unspent Mastery " + dmUtilities.Pluralize("Point", iMastery));
                }

            }

            strDialog += (strParticular + "?^7");

            string[] strResponse = new string[2];
            if (iMastery == 1 && !bThrough2Different)
            {
                strResponse[0] = "I'm saving it for something!";
                strResponse[1] = "Oooooh, whoops!";
            }
            else
            {
                strResponse[0] = "Like a boss.";
                strResponse[1] = "Oooooh, whoops!";
            }
            dmDialogBox dbTemp = new dmDialogBox(theGame.dungeonMans, strDialog, strResponse);
            theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
            dbTemp.bUseInstigatorSpriteList = true;
            dbTemp.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("npc_academy_headmaster"));
            dbTemp.bUseSmallBox = true;
            theGame.SpawnDialog(dbTemp);
        }

        /// <summary>
        /// Leaving marks the hero as having left and as having heard the introductory talk, so
        /// later visits start at (100,195).
        /// </summary>
        public override void LeaveArea(dmGame theGame)
        {
            if (theGame.dungeonMans != null)
            {
                theGame.dungeonMans.bNeverLeftAcademy = false;
                theGame.dungeonMans.bHeardIntroductoryTalk = true;
            }

                base.LeaveArea(theGame);
        }

        /// <summary>
        /// Delegates to the base only when the instance is a dmAcademyPitstop; for any other
        /// academy this override writes nothing. ReadFromBinaryFile below uses the same test, so
        /// reads and writes stay paired.
        /// </summary>
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
          if( this is dmAcademyPitstop)
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, DungeonmansWorldVersions SavedVersion)
        {
            if (this is dmAcademyPitstop)
                base.ReadFromBinaryFile(ref r, theGame, SavedVersion);
        }

        /// <summary>
        /// Uses the generation data's tree type, or spooky_tree while the hero's is_halloween
        /// script variable is "true". Every tree is drawn 16 pixels off its sprite bottom.
        /// </summary>
        public void AddAcademyTree(int x, int y, dmGame theGame)
        {
            string name = genData.treeActorType;

            if (theGame.dungeonMans != null && theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true")
                name = "spooky_tree";

            SpawnActorProp(x,y, name).iVerticalOffsetFromBottomOfSprite = -16;
        }

        public override string GetAreaStringForTitleBar()
        {
            return "The Dungeonmans Academy";
        }

        /// <summary>
        /// Only sets the epitaph text, built from the player name, level and class name.
        /// </summary>
        public override void HandleDeadHero(dmHero victim, dmActor killer)
        {
            theGame.strEpitaph = "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName + ", who somehow got [himself] killed in the Academy. Probably the safest place in the game. Not bad!";
        }

        /// <summary>
        /// Runs with bCymeroRendering_ForceNoFancyWalls set and clears it at the end. Tiles with a
        /// special texture, such as the wall of text and the poultry grass, are skipped so their
        /// cells survive. Other tiles first get the shared floor, wall and path data, then
        /// academy-specific replacements by terrain type.
        /// </summary>
        public override void CreateCymeroRenderDataForTiles()
        {
            bCymeroRendering_ForceNoFancyWalls = true;
            for (int iTile = 0; iTile < this.iMaxTiles; iTile++)
            {
                WorldTile wtTile = this.GetTile(iTile);
                if ((wtTile != null) && (wtTile.iSpecialSnowflakeTexture == 0))
                {
                    if (wtTile.IsFloor() || (wtTile.iTerrain == TerrainType.TT_EXTERIOR_NORMAL))
                        this.DetermineCymeroFloorData(wtTile);
                    else if (wtTile.IsWall())
                        this.DetermineCymeroWallData(wtTile, false);
                    if (wtTile.pathTerrain != TerrainType.TT_NONE)
                        this.DetermineCymeroWallData(wtTile, true);

                    if (wtTile.iTerrain == TerrainType.TT_WALL_INTERIOR)
                        this.PointWallTileAtInteriorWallTexture(wtTile);
                    else if (wtTile.iTerrain == TerrainType.TT_FLOOR)
                    {
                        // Below a north neighbour whose bottom wall style isn't wall_middle_01, a
                        // bottom_middle_01 shadow becomes bottom_middle_02 at atlas x 128 before
                        // the interior floor remap. Floors with no shadow are reset to unmirrored
                        // atlas x 0.
                        if (wtTile.floorShadowStyle == WorldTile.cymeroTileShadow.bottom_middle_01 && this.GetTileNeighbor(wtTile,CompassDirection.CD_N).bottomWallStyle != WorldTile.cymeroBottomWallStyle.wall_middle_01)
                        {
                            wtTile.floorShadowStyle = WorldTile.cymeroTileShadow.bottom_middle_02;
                            wtTile.rectCymeroFloor.X = 128;
                        }
                        this.PointRegularFloorAtInteriorFloor(wtTile);
                        if (wtTile.floorShadowStyle == WorldTile.cymeroTileShadow.none)
                        {
                            wtTile.bMirrorFloorTile = false;
                            wtTile.rectCymeroFloor.X = 0;
                        }
                    }
                    else if (wtTile.iTerrain == TerrainType.TT_FLOOR2)
                    {
                        // FLOOR2 is carpet. Tiles without a seal index get plain carpet cells;
                        // seal tiles, such as the 3 by 3 block around the headmaster, get
                        // multi-tile art from atlas offset (192,0).
                        if (wtTile.iFancyFloorSealIDX == 0)
                            this.ConvertFloorToSpecialCarpetTile(wtTile, new Vector2(0, 0));
                        else
                            this.ConvertFloorToMutliTileArt(wtTile, new Vector2(192, 0));

                    }
                    else
                    {
                        if (IsExteriorFloorTile(wtTile))
                        {
                            WorldTile northTile = GetTileNeighbor(wtTile, CompassDirection.CD_N);
                            // Exterior floor gets no shadow when it lies under a fence or on the
                            // top row.
                            if (northTile == null || northTile.iTerrain == TerrainType.TT_FENCE || northTile.iTerrain == TerrainType.TT_FENCE2)
                            {
                                wtTile.floorShadowStyle = WorldTile.cymeroTileShadow.none;
                            }

                            if (wtTile.floorShadowStyle == WorldTile.cymeroTileShadow.bottom_middle_01 ||
                                wtTile.floorShadowStyle == WorldTile.cymeroTileShadow.bottom_middle_02)
                            {
                                WorldTile ne = GetTileNeighbor(wtTile, CompassDirection.CD_NE);
                                WorldTile n = GetTileNeighbor(wtTile, CompassDirection.CD_N);
                                WorldTile e = GetTileNeighbor(wtTile, CompassDirection.CD_E);

                                bool bUseSpecialShadow = false;

                                // A remaining bottom-middle shadow becomes
                                // academy_exception_corner when the NE, N or E neighbour is
                                // missing, when NE and N differ in terrain, or when NE, N and E
                                // all share one terrain.
                                if (ne == null || n == null || e == null) {
                                    bUseSpecialShadow = true;
                                }
                                else if (ne.iTerrain != n.iTerrain) {
                                    bUseSpecialShadow = true;
                                }
                                else if (ne.iTerrain == n.iTerrain && ne.iTerrain == e.iTerrain) {
                                    bUseSpecialShadow = true;
                                }

                                if (bUseSpecialShadow)
                                {
                                    wtTile.floorShadowStyle = WorldTile.cymeroTileShadow.academy_exception_corner;
                                }
                            }

                            this.ConvertTileFloorTextureDataToExteriorFloor(wtTile);
                            // Shadowed exterior tiles keep the shadow cell chosen above; only
                            // shadow-free ones get a lawn cell.
                            if (wtTile.floorShadowStyle != WorldTile.cymeroTileShadow.none)
                                continue;

                            //LAWN ROW
                            switch (wtTile.cymeroAcademyLawnValue)
                            {
                                // Lawn cells follow cymeroAcademyLawnValue: 0 uses (320,384), 1
                                // uses (320,448) and 2 uses (384,320). Any other value keeps the
                                // converted exterior cell.
                                case 0:
                                {
                                    wtTile.rectCymeroFloor.X = 320;
                                    wtTile.rectCymeroFloor.Y = 384;
                                    break;
                                }
                                case 1:
                                {
                                    wtTile.rectCymeroFloor.X = 320; 
                                    wtTile.rectCymeroFloor.Y = 384 + 64;
                                    break;
                                }
                                case 2:
                                {
                                    wtTile.rectCymeroFloor.X = 320 + 64; 
                                    wtTile.rectCymeroFloor.Y = 384 - 64;
                                    break;
                                }
                                default: { break; }
                            }
                            continue;
                        }
                        // Any other wall except the three fence types, such as the TT_WALL tiles
                        // from FinalizeWalls, points at the exterior wall texture.
                        if (wtTile.IsWall() && wtTile.iTerrain != TerrainType.TT_FENCE && wtTile.iTerrain != TerrainType.TT_FENCE2 && wtTile.iTerrain != TerrainType.TT_FENCE3)
                        {
                            this.PointRegularWallAtExteriorWallTexture(wtTile);
                        }
                    }
                }
            }
            bCymeroRendering_ForceNoFancyWalls = false;
        }

        public override bool IsWallAnOutsideWall(WorldTile checkTile)
        {
            // A null tile, a non-wall and any of the three fence types are never outside walls. A
            // wall on the bottom row, which has no south neighbour, isn't one either.
            if (checkTile == null || !checkTile.IsWall()) { return false; }
            if (checkTile.iTerrain == TerrainType.TT_FENCE || checkTile.iTerrain == TerrainType.TT_FENCE2 || checkTile.iTerrain == TerrainType.TT_FENCE3) 
            { 
                return false; 
            }

            //A wall is an outside wall when the tile south of it isn't interior floor
            WorldTile checkSouth = GetTileNeighbor(checkTile, CompassDirection.CD_S);
            if (checkSouth != null && checkSouth.iTerrain != TerrainType.TT_FLOOR && checkSouth.iTerrain != TerrainType.TT_FLOOR2)
                return true;

            return false;
        }

        public override bool IsExteriorFloorTile(WorldTile checkTile)
        {
            
            // Only TT_EXTERIOR_NORMAL terrain counts as exterior floor here.
            if (checkTile.iTerrain == TerrainType.TT_EXTERIOR_NORMAL)
                return true;

            return false;
        }

        public override bool IsFloorTile(WorldTile checkTile)
        {
            // A tile counts as floor when IsFloor accepts it or its terrain is TT_EXTERIOR_NORMAL;
            // null counts as not floor.
            if (checkTile == null || (!checkTile.IsFloor() && checkTile.iTerrain != TerrainType.TT_EXTERIOR_NORMAL))
                return false;

            return true;
        }
    }
}
