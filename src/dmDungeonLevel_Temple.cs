/*
 * Builds and runs a temple dungeon level whose layout depends on the floor number. GenerateWorld
 * gives floor 1 a fixed grid of eight chambers joined by randomly patterned core hallways. It then
 * grows the rest of the floor around a central isle, adds a trapped corridor sealed by two doors,
 * and places doors, chests, flame-pillar traps and a champion in rooms 1 to 7. Any other floor
 * gets a single boss arena instead. The sealed doors and the room-7 champion, the warden, live in
 * fields that survive saving as actor IDs and are turned back into actors in PostLoadMapCleanup.
 * Update watches the warden and unseals the doors once it dies.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
/// <summary>
/// Hooks into the structured level through overrides for setup, save and load, per-frame updates,
/// world generation, threat, stairways and the start location.
/// </summary>
public class dmDungeonLevel_Temple : dmDungeonLevel_Structured
{
    /// <summary>
    /// The two sealed doors in the center chamber's bottom wall on floor 1; Update unlocks them
    /// when the warden dies.
    /// </summary>
    private List<dmDoor> lockedDoors;
    /// <summary>
    /// Door IDs read from a save, held until PostLoadMapCleanup resolves them; left unset when the
    /// saved count is zero.
    /// </summary>
    private List<int> id_lockedDoors;

    /// <summary>
    /// Set back to null once its death has been handled, so the unsealing in Update happens only
    /// once.
    /// </summary>
    private dmMonster doorWarden;
    /// <summary>
    /// A value of -1 means no living warden was saved.
    /// </summary>
    private int id_doorWarden;

    /// <summary>
    /// Fixes the world at 100 by 100 and starts with empty room, hall, seed and treasure lists. The
    /// expansion limits set here cap both TryExpanding loops in GenerateWorld.
    /// </summary>
    public override void InitializeFromData(dmGame theGame)
    {
        iRoomCount = 1;
        iWorldSizeX = 100;
        iWorldSizeY = 100;
        InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
        ListOfRooms = new List<dmDungeonRoom>();
        ListOfHalls = new List<dmDungeonHall>();
        SeedTiles = new List<WorldTile>();
        TreasureTiles = new List<WorldTile>();
        MAX_FLOOR_SECTIONS = 1000;
        MAX_FAILED_EXPANSIONS = 10000;
        WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;

        // Colors are taken from dunData only when it is present; otherwise the inherited values
        // stay.
        if (dunData != null)
        {
            unlitColor = dunData.unlitColor;
            dungeonBGColor = dunData.bgColor;
        }
        // GetGDEForDungeon needs a ref int; the value it leaves there is not used.
        int temp = 0;
        myGDE = dmGazetteer.GetGDEForDungeon(levelName, ref temp);
        listOfCreaturesDuringSpawning = new List<dmCreature>();
    }

    /// <summary>
    /// Writes, in order, a count of non-null locked doors, that many door IDs, the warden ID or -1,
    /// then the base level data; ReadFromBinaryFile reads in the same order.
    /// </summary>
    public override void WriteToBinaryFile(ref BinaryWriter w)
    {
        if (lockedDoors == null || lockedDoors.Count == 0)
        {
            w.Write(0);
        }
        else
        {
            // Nulls are counted first in a separate pass so that the count written matches the
            // number of IDs that follow.
            int iCount = 0;
            foreach (dmDoor I in lockedDoors)
            {
                if (I != null)
                {
                    iCount++;
                }
            }

            w.Write(iCount);
            foreach (dmDoor I in lockedDoors)
            {
                if (I != null)
                {
                   w.Write(I.m_id);
                }
            }
        }


        // A dead or absent warden is written as -1, the marker that PostLoadMapCleanup treats as
        // having no warden.
        if (doorWarden == null || doorWarden.bDead)
        {
            w.Write(-1);
        }
        else
        {
            w.Write(doorWarden.m_id);
        }
        base.WriteToBinaryFile(ref w);
    }

    /// <summary>
    /// Only fills the ID fields; the actors themselves are looked up later in PostLoadMapCleanup,
    /// once they exist.
    /// </summary>
    public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
    {
        int iCount = r.ReadInt32();
        if (iCount > 0)
        {
            id_lockedDoors = new List<int>();
            for (int i = 0; i < iCount; i++)
            {
               id_lockedDoors.Add(r.ReadInt32());
            }
        }

        id_doorWarden = r.ReadInt32();

        base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
    }

    /// <summary>
    /// Turns the saved IDs back into actor references through GetGameActorByID and casts them to
    /// their expected types. It also reapplies the wandering-monster rule, which is not part of
    /// this class's saved data.
    /// </summary>
    public override void PostLoadMapCleanup(dmGame theGame)
    {
        if (id_lockedDoors != null)
        {
            lockedDoors = new List<dmDoor>();
            foreach (int i in id_lockedDoors)
            {
                lockedDoors.Add((dmDoor)dmUtilities.GetGameActorByID(i));
            }
        }

        if (id_doorWarden > -1)
        {
            doorWarden = (dmMonster)dmUtilities.GetGameActorByID(id_doorWarden);
        }

        WanderingMonsterRules = EWanderingMonsterRules.yes_wandering_monsters;
        base.PostLoadMapCleanup(theGame);
    }

    /// <summary>
    /// When the warden is found dead, both sealed doors become ordinary doors: unlocked, tossable,
    /// crushable, damageable and passable. A one-response dialog is shown, and the field is cleared
    /// so this runs only once.
    /// </summary>
    public override void Update(GameTime gameTime, dmGame theGame)
    {
        if (doorWarden != null && doorWarden.bDead)
        {
            foreach (dmDoor it in lockedDoors)
            {
                it.bLocked = false;
                it.bCanNeverBeTossed = false;
                it.bCantBeCrushed = false;
                it.bCanTakeDamage = true;
                it.bBlockTileEntry = false;
            }

            dmDialogBox db = new dmDialogBox();
            db.dialogInstigator = doorWarden;
            db.strDialogText = "The Door Warden is crushed, and the power that once sealed the inner sanctum of the temple is no more.";
            db.iNumResponses = 1;
            db.dialogResponses[0] = "Awesome! I bet that's where they keep the good stuff.";
            theGame.SpawnDialog(db, 0f);
            doorWarden = null;
        }
        base.Update(gameTime, theGame);
    }

    /// <summary>
    /// Used for every floor other than 1. It places one arena room as room 0 sized to the whole
    /// world and fixes the start at (50,50), which GetStartLocation returns for floors above 1. It
    /// finishes with the same steps that end floor 1.
    /// </summary>
    private void CreateTempleBossFloor()
    {
        dmRoom_TempleBossArena db = new dmRoom_TempleBossArena();
        db.iRoomDepthFromEntrance = 0;
        db.iRoomID = 0;
        db.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);
        db.strClassNameForSaving = "dmRoom_TempleBossArena";
        db.bArenaDoorsLocked = true;
        ListOfRooms.Add(db);
        iRoomCount = 1;

        startLocation = new LocValue(50, 50);

        FinalizeDownStairwellCount();
        ApplyWallAndFloorVariants();
        BuildPyresForEachFallenDungeonmans();
        GenerateRenderTiles();
        CreateCymeroRenderDataForTiles();
    }

    /// <summary>
    /// Returns the first arena found in ListOfRooms, or null when there is none, as on floor 1.
    /// </summary>
    public dmRoom_TempleBossArena GetBossRoom()
    {
        foreach (dmDungeonRoom I in ListOfRooms)
        {
            if (I is dmRoom_TempleBossArena)
            {
                return I as dmRoom_TempleBossArena;
            }
        }
        return null;
    }

    /// <summary>
    /// Clears the map to dunData.terrainTileTypes[18] before building. Floor 1 gets the temple
    /// layout and any other floor number gets the boss arena.
    /// </summary>
    public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
    {
        DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
        GenerateClearDungeonBaseMap(dunData.terrainTileTypes[18]);

        if (_floorNum != 1)
        {
            CreateTempleBossFloor();
        }
        else
        {
            //Create the eight core temple chambers
            //  1)  Center mid
            dmDungeonRoom startroom = BuildLargeTempleChamber(new Rectangle(44, 74, 11, 15), 0);
            startroom.iRoomID = 0;

            // Doors to Sealed Sanctuary
            ChangeTileToArchetype(48, 88, TerrainType.TT_WALL);
            ChangeTileToArchetype(51, 88, TerrainType.TT_WALL);

            //  2)  Top Left
            BuildLargeTempleChamber(new Rectangle(11, 74, 12, 15), 0).iRoomID = 1;
            //  3)  Top Right
            BuildLargeTempleChamber(new Rectangle(76, 74, 12, 15), 0).iRoomID = 2;
            //  4)  Middle Left
            BuildLargeTempleChamber(new Rectangle(11, 38, 12, 15), 0).iRoomID = 3;
            //  5)  Middle Right
            BuildLargeTempleChamber(new Rectangle(76, 38, 12, 15), 0).iRoomID = 4;
            //  6)  Bottom Left
            BuildLargeTempleChamber(new Rectangle(11, 2, 12, 15), 0).iRoomID = 5;
            //  7)  Bottom Right
            BuildLargeTempleChamber(new Rectangle(76, 2, 12, 15), 0).iRoomID = 6;
            //  8)  Bottom Center
            BuildLargeTempleChamber(new Rectangle(44, 2, 11, 15), 0).iRoomID = 7;

            //Create the four horizontal core hallways
            GenerateHorizontalCoreHallway(new Rectangle(23, 78, 22, 6), 0);
            GenerateHorizontalCoreHallway(new Rectangle(55, 78, 22, 6), 0);
            GenerateHorizontalCoreHallway(new Rectangle(23, 7, 22, 6), 0);
            GenerateHorizontalCoreHallway(new Rectangle(55, 7, 22, 6), 0);

            //Create the four vertical core hallways
            GenerateVerticalCoreHallway(new Rectangle(14, 53, 6, 22), 0);
            GenerateVerticalCoreHallway(new Rectangle(79, 53, 6, 22), 0);
            GenerateVerticalCoreHallway(new Rectangle(14, 17, 6, 22), 0);
            GenerateVerticalCoreHallway(new Rectangle(79, 17, 6, 22), 0);

            //Generate the central isle
            for (int i = 24; i < (74 + 2); i++)
            {
                for (int j = 18; j < (72 + 2); j++)
                {
                    GetTile(i, j).bPreventDungeonExpansion = true;
                }
            }
            int ctSuccesses = 0;
            int ctFails = 0;
            // Each round stops after MAX_FLOOR_SECTIONS successes, after MAX_FAILED_EXPANSIONS
            // failures, or when no seed tiles remain.
            while ((ctSuccesses < MAX_FLOOR_SECTIONS) && (ctFails < MAX_FAILED_EXPANSIONS) && (SeedTiles.Count > 0))
            {
                if (TryExpanding(false))
                {
                    ctSuccesses++;
                }
                else
                {
                    ctFails++;
                }
            }

            // THE STAIRWELL
            lockedDoors = new List<dmDoor>();
            ChangeTileToArchetype(48 + 1, 74, TerrainType.TT_FLOOR);
            lockedDoors.Add((dmDoor)SpawnActorProp(48 + 1, 74, "temple_sealed_door"));
            ChangeTileToArchetype(48 + 2, 74, TerrainType.TT_FLOOR);
            lockedDoors.Add((dmDoor)SpawnActorProp(48 + 2, 74, "temple_sealed_door"));

            // Carves a corridor south of the doors. Rows 59 to 70 use columns 47 to 52, and rows
            // 71 to 73 only columns 49 and 50, forming a two-wide neck up to the doors. Columns 47
            // and 52 become walls that seed expansion for room 0. Each floor tile gets a spike
            // trap, giving 12×4 plus 3×2, or 54 traps.
            for (int i = (48 - 1); i <= (48 + 4); i++)
            {
                for (int j = 59; j < 74; j++)
                {
                    if ((j <= 70) || ((i > (48)) && (i < (48 + 3))))
                    {
                        if ((i == (48 - 1)) || (i == (48 + 4)))
                        {
                            ChangeTileToArchetype(i, j, TerrainType.TT_WALL, true);
                            WorldTile t = GetTile(i, j);
                            t.iOwningRoom = 0;
                            SeedTiles.Add(t);
                        }
                        else
                        {
                            ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, true);

                            // ADD TRAPS HERE
                            dmOscillatingTrap trap = (dmOscillatingTrap)SpawnActorProp(i, j, "trap_oscillating_spike");
                            // Each trap starts in a random one of its two states.
                            trap.ForceTrapState(dmUtilities.RandomDouble() < 0.5, 2);

                        }
                    }
                }
            }

            // Reopens only x 27 to 72, y 21 to 70 for the second round. A three-tile border of the
            // central block stays blocked, keeping the inner area apart from the outer ring.
            for (int i = (24 + 3); i < (74 - 1); i++)
            {
                for (int j = (18 + 3); j < (72 - 1); j++)
                {
                    GetTile(i, j).bPreventDungeonExpansion = false;
                }
            }

            ctSuccesses = 0;
            ctFails = 0;
            while ((ctSuccesses < MAX_FLOOR_SECTIONS) && (ctFails < MAX_FAILED_EXPANSIONS) && (SeedTiles.Count > 0))
            {
                if (TryExpanding(false))
                {
                    ctSuccesses++;
                }
                else
                {
                    ctFails++;
                }
            }

            // Build up our stairwell
            WorldTile stairwellTile = GetTile(50, 27);
            while (stairwellTile.iTerrain != TerrainType.TT_FLOOR)
            {
                int dir = dmUtilities.RollDice("1d8-1");
                stairwellTile = GetTileNeighbor(stairwellTile, (CompassDirection)dir);
            }

            int iStairNorth = stairwellTile.Location.X;
            int iStairWest = stairwellTile.Location.Y;

            // Around the stair tile, in a 7 by 7 square, the outer ring only loses its contained
            // actors. The inner 5 by 5 becomes floor, clearing the space around the down stairway.
            for (int i = iStairNorth - 3; i <= iStairNorth + 3; i++)
            {
                for (int j = iStairWest - 3; j <= iStairWest + 3; j++)
                {
                    if ((i == (iStairNorth - 3)) || (i == (iStairNorth + 3)) || (j == (iStairWest - 3)) || (j == (iStairWest + 3)))
                    {
                        foreach (dmObject obj in GetTile(i, j).ContainedObjects())
                        {
                            ((dmActor)obj).RemoveMeFromGame(theGame);
                        }
                    }
                    else
                    {
                        ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR);
                    }
                }
            }
            BuildDownStairway(stairwellTile.Location);
            // Built on the two tiles left open between the walls placed at row 88 in the center
            // chamber.
            BuildUpStairway(new LocValue(48 + 1, 88));
            BuildUpStairway(new LocValue(48 + 2, 88));


            // CONVERT ALL REACHABLE TILES INTO DECOR FLOOR OR WALL VARIANTS
            List<int> deadEnds = GetDeadEndHallways();
            for (int i = 0; i < iMaxTiles; i++)
            {
                if ((worldTileData[i].iTerrain == TerrainType.TT_DUNGEON_EXPANSION_SEED) || (worldTileData[i].iTerrain == TerrainType.TT_DUNGEON_BASE))
                {
                    ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
                }
                else if (worldTileData[i].iTerrain == TerrainType.TT_HALLWAY)
                {
                    ChangeTileToArchetype(i, TerrainType.TT_FLOOR, true);
                }
            }

            // Place Doors
            int desiredDoors = 40;
            int ctDoors = 0;
            int iOriginalBudget = 10000;
            int iSanityCheck = iOriginalBudget;
            List<WorldTile> doorCandidates = FindWallTilesThatCouldConnectTwoRooms(true);
            while ((ctDoors < desiredDoors) && (iSanityCheck > 0))
            {
                iSanityCheck--;
                WorldTile candidate = doorCandidates[dmUtilities.RandomInt() % doorCandidates.Count];
                int A, B;
                // A and B receive the two rooms this wall tile would join.
                IsTileNeighboredByMoreThanOneRoom(candidate, true, true, out A, out B);

                bool actAllowed = true;
                // A candidate is refused if any door within 4 tiles is adjacent to it, or if such
                // a door already joins the same two rooms in either order. For example, a
                // candidate between rooms 3 and 5 is refused when a door three tiles away joins 5
                // and 3.
                List<dmDoor> doorsInRange = dmUtilities.GetAllActorsOfTypeInRange<dmDoor>(candidate.Location, 4, false, this);
                foreach (dmDoor door in doorsInRange)
                {
                    if (door.Location.FlatTileDistanceFrom(candidate.Location) <= 1)
                    {
                        actAllowed = false;
                    }
                    WorldTile doorLocTile = GetTile(door.Location);
                    int X, Y;
                    IsTileNeighboredByMoreThanOneRoom(doorLocTile, false, false, out X, out Y);
                    if ((((X == A) && (Y == B)) || ((Y == A) && (X == B))))
                    {
                        actAllowed = false;
                    }
                }

                if (actAllowed == true)
                {
                    ctDoors++;
                    CreateDoorAtLocation(candidate, theGame);
                    doorCandidates.Remove(candidate);
                }
            }

            // Create chests at dead ends
            if (deadEnds != null)
            {
                foreach (int i in deadEnds)
                {
                    // Only dead ends with exactly one adjacent open tile get a chest.
                    if (NumAdjacentOpenTiles(GetTile(i)) == 1)
                    {
                        CreateTreasureChestAtLocation(GetTile(i).Location, null);
                    }
                }
            }

            // Place Animated Rotating Flame Pillar Traps
            int equipmentLimit = 20;
            int ctPillars = 0;
            int ctPillarAttempts = 0;
            while ((ctPillars < equipmentLimit) && (ctPillarAttempts < (2000)))
            {
                ctPillarAttempts++;
                WorldTile trapLoc = GetTile(dmUtilities.RandomInt() % worldTileData.Length);
                if ((trapLoc != null) && (trapLoc.bClipped == false))
                {
                    bool isEmpty = true;
                    // Stops at the first neighbour that fails, or after all eight directions.
                    for (CompassDirection dir = CompassDirection.CD_N; ((int)dir < 8) && (isEmpty != false); dir++)
                    {
                        WorldTile neighbor = GetTileNeighbor(trapLoc, dir);
                        if ((neighbor == null) || (neighbor.bClipped == true) || (neighbor.IsWall() == true) || (neighbor.IsEmpty() == false))
                        {
                            isEmpty = false;
                        }
                    }
                    if (isEmpty == true)
                    {
                        ChangeTileToArchetype(ref trapLoc, TerrainType.TT_FLOOR, false);
                        dmRotatingThrowTrap trap = (dmRotatingThrowTrap)SpawnActorProp(trapLoc.Location.X, trapLoc.Location.Y, "trap_rotating_flame_pillar");
                        // The starting facing is one of the even direction values 0, 2, 4 or 6.
                        trap.SetTrapStartingRotation(dmUtilities.RandomDouble() > 0.5, 1, (CompassDirection)((dmUtilities.RandomInt() % 4) * 2));
                        ctPillars++;
                    }
                }
            }

            DetermineRoomDepth(ref startroom);

            // A budget of upgrades shared by rooms 1 to 7: an omega champion costs 2 and an ultra
            // champion costs 1.
            int ctBosses = 3;

            for (int roomID = 1; roomID <= 7; roomID++)
            {
                dmDungeonRoom tempRoom = ListOfRooms[roomID];

                //Place monsters
                dmCreature roomBoss = null;
                // On a modded dungeon, the monster comes from the modifier's replacement table and
                // is promoted from a 1d100 roll. A roll of 1 gives an omega champion when at least
                // 2 budget remains. Below 10 it gives an ultra champion when at least 1 remains.
                // Otherwise it gives a plain champion. For example, an early roll of 1 leaves
                // budget 1; a second roll of 1 then falls through to ultra and empties the budget,
                // and every later room gets a plain champion.
                if (myGDE.bDungeonHasBeenModdedByAdventureMap == true)
                {
                    string tempTableName = dmUtilities.RollOnTable(myGDE.GetDungeonModifier().strTableToReplaceEncountersWith, 0);
                    dmEncounterData tempEncData = theGame.ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria(tempTableName) as dmEncounterData;
                    roomBoss = SpawnCreature(tempRoom.roomCenter, tempEncData.encounterElements[0].monster, -1);

                    int roll = dmUtilities.RollDice("1d100");
                    if ((roll <= 1) && (ctBosses >= 2))
                    {
                        roomBoss.PromoteToOmegaChampion(theGame, true, iActualThreat + 5, this);
                        ctBosses -= 2;
                    }
                    else if ((roll < 10) && (ctBosses >= 1))
                    {
                        roomBoss.PromoteToUltraChampion(theGame, true, iActualThreat + 3, this);
                        ctBosses--;
                    }
                    else
                    {
                        roomBoss.PromoteToChampion(theGame, true, iActualThreat + 1, this);
                    }
                    AddObjectToTile(roomBoss, tempRoom.roomCenter.X, tempRoom.roomCenter.Y);
                }

                // Without a modded encounter, a generic humanoid boss is drawn at iActualThreat +
                // 1 and made a champion. DetermineThreatFromLocation sets iActualThreat to the
                // base threat.
                if (roomBoss == null)
                {
                    string bossName = dmUtilities.GetTableEntry("generic_humanoid_boss", iActualThreat + 1, null);
                    roomBoss = SpawnCreature(tempRoom.roomCenter, bossName);
                    roomBoss.PromoteToChampion(theGame, true, iActualThreat + 1, this);
                    AddObjectToTile(roomBoss, tempRoom.roomCenter.X, tempRoom.roomCenter.Y);
                }

                // Room 7, the bottom-center chamber, holds the warden. Its death opens the sealed
                // doors through Update, and its perk and name prefix mark it out.
                if (tempRoom.iRoomID == 7)
                {
                    doorWarden = (dmMonster)roomBoss;
                    doorWarden.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_temple_portal_guardian"));
                    doorWarden.GenerateAndAssignName();
                    doorWarden.Name = "Temple Guardian " + doorWarden.Name;
                }

                //Place Encounters
                dmUtilities.PlaceEncounterInThisRoom(tempRoom, this, myGDE);
                dmUtilities.PlaceEncounterInThisRoom(tempRoom, this, myGDE);
                dmUtilities.PlaceEncounterInThisRoom(tempRoom, this, myGDE);
                dmUtilities.PlaceEncounterInThisRoom(tempRoom, this, myGDE);
            }

            // Every room, room 0 included, gets one more encounter and a 50% chance of a second.
            foreach (dmDungeonRoom room in ListOfRooms)
            {
                dmUtilities.PlaceEncounterInThisRoom(room, this, myGDE);
                if (dmUtilities.RollDice("1d100") <= 50)
                {
                    dmUtilities.PlaceEncounterInThisRoom(room, this, myGDE);
                }
            }

            FinalizeDownStairwellCount();
            ApplyWallAndFloorVariants();
            BuildPyresForEachFallenDungeonmans();
            GenerateRenderTiles();
            CreateCymeroRenderDataForTiles();
        }
    }

    /// <summary>
    /// XNA's Right and Bottom are X+Width and Y+Height, and both loops are inclusive, so the area
    /// is one tile larger each way. The outer ring is only blocked from expansion; the interior
    /// becomes floor. For (44,74,11,15), tiles run x 44 to 55 and y 74 to 89, the floor is 10 by
    /// 14, or 140 tiles, and the center is (49,81). Floor tiles are stored as i + j*WorldSizeX.
    /// </summary>
    private dmDungeonRoom BuildLargeTempleChamber(Rectangle rectIncludingWalls, int iDepthFromEntrance)
    {
        dmDungeonRoom Dungeonroom = new dmDungeonRoom();
        for (int i = rectIncludingWalls.X; i <= rectIncludingWalls.Right; i++)
        {
            for (int j = rectIncludingWalls.Y; j <= rectIncludingWalls.Bottom; j++)
            {
                GetTile(i, j).bPreventDungeonExpansion = true;
                if ((i != rectIncludingWalls.X) && (i != rectIncludingWalls.Right) && (j != rectIncludingWalls.Y) && (j != rectIncludingWalls.Bottom))
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, true);
                    Dungeonroom.tilesInRoom.Add(i + (j * WorldSizeX));
                }
            }
        }

        ListOfRooms.Add(Dungeonroom);
        Dungeonroom.iRoomDepthFromEntrance = iDepthFromEntrance;
        Dungeonroom.roomCenter = new LocValue(rectIncludingWalls.Center.X, rectIncludingWalls.Center.Y);
        return Dungeonroom;
    }

    /// <summary>
    /// Returns 1 when there is no GDE. Otherwise it records the base threat in iActualThreat and
    /// adds 2 strictly inside x 28 to 72, y 22 to 70. With base 4, (50,50) gives 6 and (10,10)
    /// gives 4.
    /// </summary>
    public override int DetermineThreatFromLocation(int xLoc, int yLoc)
    {
        if (myGDE == null)
        {
            return 1;
        }

        int threat = myGDE.baseThreat;
        iActualThreat = threat;
        if ((xLoc > 27) && (xLoc < (73)) && (yLoc > 21) && (yLoc < (71)))
        {
            threat += 2;
        }
        return threat;
    }

    /// <summary>
    /// The tile is made floor before the base class builds the gateway, so a stairway never sits on
    /// a wall.
    /// </summary>
    protected override int BuildUpStairway(LocValue location)
    {
        ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR);
        return base.BuildUpStairway(location);
    }

    protected override dmGateway BuildDownStairway(LocValue location)
    {
        ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR);
        return base.BuildDownStairway(location);
    }

    /// <summary>
    /// Draws one of four horizontal patterns. Afterwards, any top or bottom edge tile left as
    /// non-floor becomes an expansion seed for the given room; every call here passes room 0.
    /// </summary>
    private void GenerateHorizontalCoreHallway(Rectangle coreRect, int iRoomNum)
    {
        switch (dmUtilities.RandomInt() % 4)
        {
            case 0:
                HorizontalHallway1(coreRect, iRoomNum);
                break;
            case 1:
                HorizontalHallway2(coreRect, iRoomNum);
                break;
            case 2:
                HorizontalHallway3(coreRect, iRoomNum);
                break;
            case 3:
                HorizontalHallway4(coreRect, iRoomNum);
                break;
        }
        ConvertHorizontalCoreHallwayNSEdgesIntoExpansionTiles(coreRect, iRoomNum);

    }

    /// <summary>
    /// Builds the vertical pattern, then seeds the non-floor east and west edge tiles for the given
    /// room.
    /// </summary>
    private void GenerateVerticalCoreHallway(Rectangle coreRect, int iRoomNum)
    {
        switch (dmUtilities.RandomInt() % 4)
        {
            case 0:
                VerticalHallway1(coreRect, iRoomNum);
                break;
            case 1:
                VerticalHallway1(coreRect, iRoomNum);
                break;
            case 2:
                VerticalHallway1(coreRect, iRoomNum);
                break;
            case 3:
                VerticalHallway1(coreRect, iRoomNum);
                break;
        }
        ConvertVerticalCoreHallwayEWEdgesIntoExpansionTiles(coreRect, iRoomNum);
    }

    /// <summary>
    /// Fills each column from Y+1 to Bottom-1 and puts paired wall pillars on row Y+3 where x mod 6
    /// is 1 or 2. For width 22, that means offsets 1, 2, 7, 8, 13, 14, 19 and 20.
    /// </summary>
    private void HorizontalHallway1(Rectangle hallway, int iRoomNum)
    {
        for (int x = 0; x < hallway.Width; x++)
        {
            ConvertLineToTerrain(new LocValue(hallway.X + x, hallway.Y + 1), new LocValue(hallway.X + x, hallway.Bottom - 1), TerrainType.TT_FLOOR);
            if (((x % 6) == 1) || ((x % 6) == 2))
                ChangeTileToArchetype(hallway.X + x, hallway.Y + 3, TerrainType.TT_WALL, true);
        }
    }

    /// <summary>
    /// Makes two lanes along rows Y+2 and Bottom-2, joined by a full-height section from 40% to 60%
    /// of the width. For width 22, that section covers offsets 8 to 12, since (int)8.8 is 8 and
    /// (int)13.2 is 13.
    /// </summary>
    private void HorizontalHallway2(Rectangle hallway, int iRoomNum)
    {
        ConvertLineToTerrain(new LocValue(hallway.X, hallway.Y + 2), new LocValue(hallway.Right, hallway.Y + 2), TerrainType.TT_FLOOR);
        ConvertLineToTerrain(new LocValue(hallway.X, hallway.Bottom - 2), new LocValue(hallway.Right, hallway.Bottom - 2), TerrainType.TT_FLOOR);
        for (int x = (int)(hallway.Width * 0.4f) + hallway.X; x < ((int)(hallway.Width * 0.6f) + hallway.X); x++)
        {
            ConvertLineToTerrain
                (new LocValue(x, hallway.Y + 1),
                new LocValue(x, hallway.Bottom - 1), TerrainType.TT_FLOOR);
        }
    }

    /// <summary>
    /// Fills rows Y+1 to Bottom-1 across the whole width. It adds pillars at offsets 2, 4, 6 and 8
    /// from each end on rows Y+2 and Bottom-2, then sets offsets 9 to 13 of both edge rows to base
    /// terrain.
    /// </summary>
    private void HorizontalHallway3(Rectangle hallway, int iRoomNum)
    {
        for (int y = hallway.Y + 1; y <= (hallway.Bottom - 1); y++)
        {
            ConvertLineToTerrain(new LocValue(hallway.X, y), new LocValue(hallway.Right, y), TerrainType.TT_FLOOR);
        }

        for (int x = 2; x <= 8; x += 2)
        {
            ChangeTileToArchetype(hallway.X + x, hallway.Y + 2, TerrainType.TT_WALL);
            ChangeTileToArchetype(hallway.X + x, hallway.Bottom - 2, TerrainType.TT_WALL);
            ChangeTileToArchetype(hallway.Right - x, hallway.Y + 2, TerrainType.TT_WALL);
            ChangeTileToArchetype(hallway.Right - x, hallway.Bottom - 2, TerrainType.TT_WALL);
        }

        for (int x = 9; x <= 13; x++)
        {
            ChangeTileToArchetype(hallway.X + x, hallway.Y, TerrainType.TT_DUNGEON_BASE);
            ChangeTileToArchetype(hallway.X + x, hallway.Bottom, TerrainType.TT_DUNGEON_BASE);
        }
    }

    /// <summary>
    /// Fills the interior, then raises two wall blocks three columns wide: offsets 5 to 7 from the
    /// left and 6 to 8 back from Right. Each block covers three rows from each edge, so at height 6
    /// only row Y+3 stays open through each block.
    /// </summary>
    private void HorizontalHallway4(Rectangle hallway, int iRoomNum)
    {
        for (int y = hallway.Y + 1; y <= (hallway.Bottom - 1); y++)
        {
            ConvertLineToTerrain(new LocValue(hallway.X, y), new LocValue(hallway.Right, y), TerrainType.TT_FLOOR);
        }

        for (int x = 6; x < 9; x++)
        {
            ChangeTileToArchetype(hallway.X + (x - 1), hallway.Y, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.X + (x - 1), hallway.Y + 1, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.X + (x - 1), hallway.Y + 2, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.X + (x - 1), hallway.Bottom - 2, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.X + (x - 1), hallway.Bottom - 1, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.X + (x - 1), hallway.Bottom, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.Right - x, hallway.Y, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.Right - x, hallway.Y + 1, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.Right - x, hallway.Y + 2, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.Right - x, hallway.Bottom - 2, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.Right - x, hallway.Bottom - 1, TerrainType.TT_WALL, true);
            ChangeTileToArchetype(hallway.Right - x, hallway.Bottom, TerrainType.TT_WALL, true);
        }
    }

    /// <summary>
    /// The vertical form of HorizontalHallway1: rows are filled from X+1 to Right-1, and paired
    /// pillars sit on column X+3 where y mod 6 is 1 or 2.
    /// </summary>
    private void VerticalHallway1(Rectangle hallway, int iRoomNum)
    {
        for (int y = 0; y < hallway.Height; y++)
        {
            ConvertLineToTerrain(new LocValue(hallway.X + 1, hallway.Y + y), new LocValue(hallway.Right - 1, hallway.Y + y), TerrainType.TT_FLOOR);
            if (((y % 6) == 1) || ((y % 6) == 2))
                ChangeTileToArchetype(hallway.X + 3, hallway.Y + y, TerrainType.TT_WALL, true);
        }
    }

    private void VerticalHallway2(Rectangle hallway, int iRoomNum)
    {
        for (int y = 0; y < hallway.Height; y++)
        {
            ConvertLineToTerrain(new LocValue(hallway.X + 1, hallway.Y + y), new LocValue(hallway.Right - 1, hallway.Y + y), TerrainType.TT_FLOOR);
            if (((y % 6) == 1) || ((y % 6) == 2))
                ChangeTileToArchetype(hallway.X + 3, hallway.Y + y, TerrainType.TT_WALL, true);
        }
    }

    private void ConvertVerticalCoreHallwayEWEdgesIntoExpansionTiles(Rectangle hallway, int iRoomNum)
    {
        // Corner tiles are skipped because y runs from Y+1 to Bottom-1; only non-floor edge tiles
        // become seeds.
        for (int y = hallway.Y + 1; y < hallway.Bottom; y++)
        {
            if (GetTile(hallway.X, y).iTerrain != TerrainType.TT_FLOOR)
            {
                MarkAsExpansionSeed(new LocValue(hallway.X, y), iRoomNum);
            }
            if (GetTile(hallway.Right, y).iTerrain != TerrainType.TT_FLOOR)
            {
                MarkAsExpansionSeed(new LocValue(hallway.Right, y), iRoomNum);
            }
        }
    }

    private void ConvertHorizontalCoreHallwayNSEdgesIntoExpansionTiles(Rectangle hallway, int iRoomNum)
    {
        // As with the vertical version, x runs from X+1 to Right-1, so corners are skipped; only
        // non-floor edge tiles become seeds.
        for (int x = hallway.X + 1; x < hallway.Right; x++)
        {
            if (GetTile(x, hallway.Y).iTerrain != TerrainType.TT_FLOOR)
            {
                MarkAsExpansionSeed(new LocValue(x, hallway.Y), iRoomNum);
            }
            if (GetTile(x, hallway.Bottom).iTerrain != TerrainType.TT_FLOOR)
            {
                MarkAsExpansionSeed(new LocValue(x, hallway.Bottom), iRoomNum);
            }
        }
    }

    /// <summary>
    /// Floors above 1 use the fixed arena start set in CreateTempleBossFloor; lower floors use the
    /// base placement.
    /// </summary>
    public override LocValue GetStartLocation(dmGateway stairwell)
    {
        if (floorNum > 1)
        {
            return startLocation;
        }
        return base.GetStartLocation(stairwell);
    }
}
}
