/*
 * Defines a fortress siege level that is read entirely from one baked layout, plus the data type
 * that names its layout and guard archetypes. The data type reads these names from definition keys
 * in any letter case and copies them between archetypes. GenerateWorld walks the layout cell by
 * cell, turning marker characters into terrain and spawn lists. It then spawns a battering ram
 * with its crew, linked castle doors, guards, siegebros and a commander. Wall soldiers and the
 * commander are tracked by reference while the game runs, and saved as actor ids that
 * PostLoadMapCleanup turns back into references. CastleGateDestroyed is the one-time reaction to
 * the gate falling, and BossIsSlain shows the victory dialog.
 */
namespace DungeonMans {
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

public class dmEnemyFortressData : dmDungeonData
{
    public string strLayoutBakedRoom;
    public string strMeleeType;
    public string strRangedType;
    public string strWizardType;
    public string strWallArcherType;
    public string strCommanderType;

    /// <summary>
    /// Keys are lowercased before comparison and values are lowercased before storing. Unknown keys
    /// are skipped but still advanced past, so the loop always reaches the end of the definition.
    /// </summary>
    public override void BuildFromEntityDef (dvDefInfo def)
    {
        string key = null;
        string keyValue = null;

        def.ResetCounter ();
        while (def.GetKeyAndValue (ref key, ref keyValue))
        {
            key = key.ToLowerInvariant ();
            if (key == "fortresslayout")
            {
                strLayoutBakedRoom = keyValue.ToLowerInvariant ();
            }
            else if (key == "guard_melee")
            {
                strMeleeType = keyValue.ToLowerInvariant ();
            }
            else if (key == "guard_ranged")
            {
                strRangedType = keyValue.ToLowerInvariant ();
            }
            else if (key == "guard_wizard")
            {
                strWizardType = keyValue.ToLowerInvariant ();
            }
            else if (key == "guard_wall")
            {
                strWallArcherType = keyValue.ToLowerInvariant ();
            }
            else if (key == "commander")
            {
                strCommanderType = keyValue.ToLowerInvariant ();
            }

            def.Advance ();
        }
        base.BuildFromEntityDef (def);
    }

    /// <summary>
    /// The cast assumes the archetype is itself fortress data. Any other generator data type would
    /// throw here.
    /// </summary>
    public override void InitFromArchetype (dmGeneratorData _arc)
    {
        dmEnemyFortressData arc = (dmEnemyFortressData)_arc;

        strLayoutBakedRoom = arc.strLayoutBakedRoom;
        strCommanderType = arc.strCommanderType;
        strMeleeType = arc.strMeleeType;
        strRangedType = arc.strRangedType;
        strWizardType = arc.strWizardType;
        strWallArcherType = arc.strWallArcherType;

        base.InitFromArchetype (_arc);
    }
}

public class dmEnemyFortress : dmDungeonLevel
{
    /// <summary>
    /// Both are set in InitializeFromData and are needed by GenerateWorld, which reads the layout's
    /// cells.
    /// </summary>
    public dmEnemyFortressData fortData;
    public dmBakedRoomInfo fortLayout;
    List<dmCreature> wallSoldiers;
    public dmMonster commander;
    /// <summary>
    /// Actor ids read from a save, kept only until PostLoadMapCleanup resolves them. A commander id
    /// of 0 means no commander was saved.
    /// </summary>
    List<int> id_wallSoldiers;
    int id_commander = 0;

    /// <summary>
    /// This stays true until CastleGateDestroyed runs once, and it is saved so the gate reaction
    /// does not repeat after a load.
    /// </summary>
    public bool bGateStillStanding;
    public LocValue ramDestinationLocation;

    public override void InitializeFromData (dmGame theGame)
    {
        fortData = (dmEnemyFortressData)genData;
        fortLayout = theGame.GetSpecialBakedRoom (fortData.strLayoutBakedRoom);

        // The world takes the exact size of the layout, so layout index i matches tile index i.
        iWorldSizeX = fortLayout.iRoomWide;
        iWorldSizeY = fortLayout.iRoomTall;
        InitializeWorld (iWorldSizeX, iWorldSizeY, levelName, theGame);
        base.InitializeFromData (theGame);
    }

    public override void GenerateWorld (int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
    {
        DoBaseGenerateWorldFunctionsForDungeon (WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

        List<WorldTile> doorReferences = new List<WorldTile> ();
        List<WorldTile> wallSoldierSpawn = new List<WorldTile> ();
        List<WorldTile> meleeSpawn = new List<WorldTile> ();
        List<WorldTile> rangedSpawn = new List<WorldTile> ();
        List<WorldTile> rangedSpawn_Alt = new List<WorldTile> ();
        List<WorldTile> wizardSpawn = new List<WorldTile> ();
        List<WorldTile> commanderSiegebro1 = new List<WorldTile> ();
        List<WorldTile> commanderSiegebro2 = new List<WorldTile> ();
        LocValue commanderLocation = new LocValue ();

        wallSoldiers = new List<dmCreature> ();

        // Each layout cell becomes a fresh tile at (i mod width, i div width). For a 60-wide
        // layout, cell 125 is at (5,2). Spawn markers are only collected into lists here, and
        // their creatures are spawned after every tile exists.
        for (int i = 0; i < fortLayout.areaData.Length; i++)
        {
            worldTileData [i] = new WorldTile ();
            worldTileData [i].iTileID = i;
            worldTileData [i].Location = new LocValue (i % iWorldSizeX, i / iWorldSizeX);
            worldTileData [i].iTerrain = TerrainType.TT_FLOOR;

            switch (fortLayout.areaData [i])
            {
                case '.':
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR2, true);
                    break;
                case ',':
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR, true);
                    break;
                case '-':
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR3, true);
                    break;
                case 'a':
                    wallSoldierSpawn.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR3, true);
                    break;
                case 'W':
                    ChangeTileToArchetype (i, TerrainType.TT_WALL, true);
                    break;
                case 'D':
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR, true);
                    CreateDoorAtLocation (worldTileData [i], theGame);
                    break;
                case 'd':
                    doorReferences.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR2, true);
                    break;
                case 'm':
                    meleeSpawn.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR2, true);
                    break;
                case 'M':
                    meleeSpawn.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR, true);
                    break;
                case 'r':
                    rangedSpawn.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR2, true);
                    break;
                case 'R':
                    rangedSpawn_Alt.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR, true);
                    break;
                case 'w':
                    wizardSpawn.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR2, true);
                    break;
                case 'S':
                    wizardSpawn.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR, true);
                    break;
                case 'X':
                    commanderLocation = worldTileData [i].Location;
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR, true);
                    break;
                case '1':
                    commanderSiegebro1.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR2, true);
                    break;

                case '2':
                    commanderSiegebro2.Add (worldTileData [i]);
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR2, true);
                    break;

                case 'x':
                    ramDestinationLocation = worldTileData [i].Location;
                    ChangeTileToArchetype (i, TerrainType.TT_FLOOR2, true);
                    break;
                // Unlisted characters leave the tile as the plain floor set just above.
                default:
                    break;
            }
        }

        // A hidden gateway at (0,0) serves as the way out of the area.
        gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype ("overworld_gateway");
        gatewayOutOfArea.Location.X = 0;
        gatewayOutOfArea.Location.Y = 0;

        gatewayOutOfArea.bDontDrawMe = true;
        AddObjectToTile (gatewayOutOfArea, 0, 0);

        // The ram's start cell 'b' and the hero's start cell 's' are not handled in the switch, so
        // they get their floor archetype here.
        LocValue ramStart = fortLayout.GetLocationOfTileMarked ('b');
        ChangeTileToArchetype (ramStart.X, ramStart.Y, TerrainType.TT_FLOOR2, true);

        startLocation = fortLayout.GetLocationOfTileMarked ('s');
        ChangeTileToArchetype (startLocation.X, startLocation.Y, TerrainType.TT_FLOOR2, true);

        dmBatteringRamController myRamController = (dmBatteringRamController)SpawnCreature (ramStart, "battering_ram");
        // The four crewmen stand on the four diagonal tiles around the ram.
        myRamController.AssignRamsmens (SpawnCreature (new LocValue (ramStart.X + 1, ramStart.Y - 1), "battering_ram_crewman"),
            SpawnCreature (new LocValue (ramStart.X + 1, ramStart.Y + 1), "battering_ram_crewman"),
            SpawnCreature (new LocValue (ramStart.X - 1, ramStart.Y + 1), "battering_ram_crewman"),
            SpawnCreature (new LocValue (ramStart.X - 1, ramStart.Y - 1), "battering_ram_crewman"));

        myRamController.ramDestination = ramDestinationLocation;

        List<dmCastleDoor> doorList = new List<dmCastleDoor> ();
        foreach (WorldTile i in doorReferences)
        {
            // The first door spawned becomes the ram's target. Every door then receives the full
            // door list, itself included, so each one knows the whole gate.
            dmCastleDoor newDoor = (dmCastleDoor)SpawnCreature (i.Location, "castle_door_monster", 0);
            doorList.Add (newDoor);

            if (myRamController.mainDoorTarget == null)
            {
                myRamController.mainDoorTarget = newDoor;
            }
        }

        foreach (dmCastleDoor i in doorList)
        {
            dmUtilities.AddAllItemsFrom (i.allDoors, doorList);
        }

        foreach (WorldTile i in wallSoldierSpawn)
        {
            // Only wall archers are kept in wallSoldiers. CastleGateDestroyed and saving rely on
            // this list.
            wallSoldiers.Add (SpawnCreature (i.Location, fortData.strWallArcherType, 1));
        }

        foreach (WorldTile i in meleeSpawn)
        {
            SpawnCreature (i.Location, fortData.strMeleeType);
        }

        foreach (WorldTile i in rangedSpawn)
        {
            SpawnCreature (i.Location, fortData.strRangedType);
        }

        foreach (WorldTile i in rangedSpawn_Alt)
        {
            dmCreature spawnedMonster = SpawnCreature (i.Location, fortData.strRangedType);
            // Alt ranged guards and both siegebro kinds are anchored to the hero with a range of
            // 5.
            spawnedMonster.SetAnchorLocation (theGame.dungeonMans, 5); // it should already be set running to the ai type but let's be super damn sure
        }

        foreach (WorldTile i in wizardSpawn)
        {
            SpawnCreature (i.Location, fortData.strWizardType);
        }

        foreach (WorldTile i in commanderSiegebro1)
        {
            dmCreature spawnedMonster = SpawnCreature (i.Location, "academy_siegebro_melee");
            spawnedMonster.SetAnchorLocation (theGame.dungeonMans, 5); // it should already be set running to the ai type but let's be super damn sure
            spawnedMonster.bFacingRight = true;
        }

        foreach (WorldTile i in commanderSiegebro2)
        {
            dmCreature spawnedMonster = SpawnCreature (i.Location, "academy_siegebro_archer");
            spawnedMonster.SetAnchorLocation (theGame.dungeonMans, 5); // it should already be set running to the ai type but let's be super damn sure
            spawnedMonster.bFacingRight = true;
        }

        commander = (dmMonster)SpawnCreature (commanderLocation, "warlord_conqueror");
        // The commander is the level's boss. When it dies all monsters are cleared, which leads to
        // BossIsSlain.
        commander.PromoteToBossMonster (this);
        commander.bClearAllMonstersWhenIDie = true;
        bGateStillStanding = true;
        LightEverything (true);
        FinalizeDownStairwellCount ();

        ApplyWallAndFloorVariants ();

        GenerateRenderTiles ();
    }

    public override void ApplyWallAndFloorVariants ()
    {
        for (int i = 0; i < iMaxTiles; i++)
        {
            // Each wall copies the style of the floor directly south of it. A wall above a FLOOR2
            // tile becomes WALL2, a wall above FLOOR3 becomes WALL3, and any other wall keeps its
            // archetype.
            WorldTile myTile = worldTileData [i];
            if (myTile.IsWall () == true)
            {
                WorldTile deeperTile = GetTileNeighbor (myTile, CompassDirection.CD_S);
                if (deeperTile != null)
                {
                    if (deeperTile.iTerrain == TerrainType.TT_FLOOR2)
                    {
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_WALL2, true);
                    }
                    else if (deeperTile.iTerrain == TerrainType.TT_FLOOR3)
                    {
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_WALL3, true);
                    }

                    // Inside the fixed block where x is at least 50 and y is from 7 to 28, a wall
                    // next to FLOOR2 in any direction from CD_N through CD_NW stops blocking line
                    // of sight. This check only runs for walls that have a tile to the south.
                    if (myTile.Location.X >= 50 && myTile.Location.Y <= 28 && myTile.Location.Y >= 7)
                    {
                        for (CompassDirection j = CompassDirection.CD_N; j <= CompassDirection.CD_NW; j++)
                        {
                            WorldTile deeperTile2 = GetTileNeighbor (myTile, j);
                            if (deeperTile2 != null)
                            {
                                if (deeperTile2.iTerrain == TerrainType.TT_FLOOR2)
                                {
                                    myTile.ForceSetBlocksLOS (false);
                                }
                            }
                        }
                    }
                }
            }
        }

        base.ApplyWallAndFloorVariants ();
    }

    public override void Update (GameTime gameTime, dmGame theGame)
    {
        // The reference is dropped once the commander is flagged for removal, so later code can
        // test it for null.
        if (commander != null)
        {
            if (commander.bRemove == true)
            {
                commander = null;
            }
        }

        // Removed soldiers are pruned every update, so the gate barks and the save only cover
        // living ones.
        wallSoldiers.RemoveAll ((dmCreature r) => r.bRemove);

        base.Update (gameTime, theGame);
    }

    public override LocValue GetStartLocation (dmGateway stairwell)
    {
        return startLocation;
    }

    public override void CreateCymeroRenderDataForTiles ()
    {
        for (int i = 0; i < iMaxTiles; i++)
        {
            WorldTile myTile = GetTile (i);
            if (myTile == null)
            {
                continue;
            }

            if (myTile.IsFloor () == true)
            {
                DetermineCymeroFloorData (myTile);

                // A floor tile that has path terrain also gets wall render data, with true passed
                // for that case.
                if (myTile.pathTerrain != TerrainType.TT_NULL)
                {
                    DetermineCymeroWallData (myTile, true);
                }
            }
            else if (myTile.IsWall () == true)
            {
                DetermineCymeroWallData (myTile, false);
                WorldTile tileR = GetTileNeighbor (myTile, CompassDirection.CD_E);
                WorldTile tileL = GetTileNeighbor (myTile, CompassDirection.CD_W);
                WorldTile tileDR = GetTileNeighbor (myTile, CompassDirection.CD_SE);
                WorldTile tileDL = GetTileNeighbor (myTile, CompassDirection.CD_SW);

                // The left edge of a wall looks at the west tile, then the south-west tile. FLOOR2
                // is checked before FLOOR3, so a wall with FLOOR3 to the west and FLOOR2 to the
                // south-west still gets WALL2. With neither floor nearby it falls back to plain
                // WALL. The right edge uses the east and south-east tiles the same way.
                if (tileL != null && tileL.iTerrain == TerrainType.TT_FLOOR2)
                {
                    myTile.leftWallTerrain = TerrainType.TT_WALL2;
                }
                else if (tileDL != null && tileDL.iTerrain == TerrainType.TT_FLOOR2)
                {
                    myTile.leftWallTerrain = TerrainType.TT_WALL2;
                }
                else if (tileL != null && tileL.iTerrain == TerrainType.TT_FLOOR3)
                {
                    myTile.leftWallTerrain = TerrainType.TT_WALL3;
                }
                else if (tileDL != null && tileDL.iTerrain == TerrainType.TT_FLOOR3)
                {
                    myTile.leftWallTerrain = TerrainType.TT_WALL3;
                }
                else
                {
                    myTile.leftWallTerrain = TerrainType.TT_WALL;
                }

                if (tileR != null && tileR.iTerrain == TerrainType.TT_FLOOR2)
                {
                    myTile.rightWallTerrain = TerrainType.TT_WALL2;
                }
                else if (tileDR != null && tileDR.iTerrain == TerrainType.TT_FLOOR2)
                {
                    myTile.rightWallTerrain = TerrainType.TT_WALL2;
                }
                else if (tileR != null && tileR.iTerrain == TerrainType.TT_FLOOR3)
                {
                    myTile.rightWallTerrain = TerrainType.TT_WALL3;
                }
                else if (tileDR != null && tileDR.iTerrain == TerrainType.TT_FLOOR3)
                {
                    myTile.rightWallTerrain = TerrainType.TT_WALL3;
                }
                else
                {
                    myTile.rightWallTerrain = TerrainType.TT_WALL;
                }
            }
        }
    }

    /// <summary>
    /// Called when the gate breaks. The flag check makes any later call do nothing.
    /// </summary>
    public void CastleGateDestroyed ()
    {
        if (bGateStillStanding == false)
        {
            return;
        }

        bGateStillStanding = false;
        // One random bark is logged for each wall soldier still alive, so three soldiers give
        // three log lines.
        foreach (dmCreature i in wallSoldiers)
        {
            string strWallGuardianBark = dmUtilities.RollOnTable ("wall_guardian_gate_break_bark");
            theGame.AddStringToLog ("Wall Guardian frets ^3'" + strWallGuardianBark + "'^7");
        }
        if (commander != null)
        {
            commander.bActivated = true;
        }

        dmUtilities.theGame.StartSongAndDance (SongAndDanceType.castle_gate_down);
        // Logic updates stop for the rest of this tick once the castle-gate scene starts.
        dmUtilities.theGame.StopGameLogicUpdatingThisTick ();
    }

    /// <summary>
    /// The write order is gate flag, ram destination X and Y, soldier count, soldier ids, then
    /// commander id, with 0 for none. ReadFromBinaryFile must read the same fields in the same
    /// order.
    /// </summary>
    public override void WriteToBinaryFile (ref System.IO.BinaryWriter w)
    {
        w.Write (bGateStillStanding);
        w.Write (ramDestinationLocation.X);
        w.Write (ramDestinationLocation.Y);

        w.Write (wallSoldiers.Count);
        foreach (dmCreature i in wallSoldiers)
        {
            w.Write (i.m_id);
        }

        if (commander != null)
        {
            w.Write (commander.m_id);
        }
        else
        {
            w.Write (0);
        }

        base.WriteToBinaryFile (ref w);
    }

    public override void ReadFromBinaryFile (ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
    {
        bGateStillStanding = r.ReadBoolean ();

        ramDestinationLocation.X = r.ReadInt32 ();
        ramDestinationLocation.Y = r.ReadInt32 ();

        // When the count is 0 the id list stays unset. PostLoadMapCleanup accepts that case and
        // leaves wallSoldiers empty.
        int iNumWallSoldiers = r.ReadInt32 ();
        if (iNumWallSoldiers > 0)
        {
            id_wallSoldiers = new List<int> ();
            for (int i = 0; i < iNumWallSoldiers; i++)
            {
                id_wallSoldiers.Add (r.ReadInt32 ());
            }
        }

        id_commander = r.ReadInt32 ();
        base.ReadFromBinaryFile (ref r, _theGame, SavedVersion);
    }

    public override void PostLoadMapCleanup (dmGame theGame)
    {
        // Saved ids are turned back into live actors here, after loading, because the actors may
        // not exist while the level itself is being read.
        wallSoldiers = new List<dmCreature> ();
        if (id_wallSoldiers != null && id_wallSoldiers.Count > 0)
        {
            foreach (int i in id_wallSoldiers)
            {
                wallSoldiers.Add ((dmCreature)dmUtilities.GetGameActorByID (i));
            }
        }
        if (id_commander > 0)
        {
            commander = (dmMonster)dmUtilities.GetGameActorByID (id_commander);
        }

        base.PostLoadMapCleanup (theGame);
    }

    /// <summary>
    /// Plays the victory track and queues the academy track, then opens a dialog with one reply.
    /// Returning true reports that the boss death was handled.
    /// </summary>
    public override bool BossIsSlain (dmMonster boss)
    {
        dmAudio.StopMusic ();
        dmAudio.PlayTrack (TrackListing.dungeon_victory_01);
        dmAudio.QueueTrack (TrackListing.academy);
        dmDialogBox myDialog = new dmDialogBox ();
        myDialog.strDialogText = "The cruel Warlord in charge of " + dunData.strName + " has fallen! The sound of weapons and other loots clattering to the ground echo through the castle walls as the now leaderless rabble flees in terror.";
        myDialog.dialogInstigator = theGame.dungeonMans;
        myDialog.iNumResponses = 1;
        myDialog.dialogResponses [0] = "Sic semper jabronus! This will make a fine outpost for the Academy, just gotta get some junior candidate Sweepermens in here to tidy up.";

        theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
        theGame.SpawnDialog (myDialog);
        return true;
    }
}
}
