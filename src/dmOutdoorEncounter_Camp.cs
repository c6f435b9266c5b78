/*
 * Generates a forest camp encounter from one of two baked layouts, and the data type that adds the
 * camp's banner and ranged archetypes. GenerateWorld picks the layout, builds fully lit and
 * explored grass tiles, and places trees and barricades from layout markers. It then spawns a
 * lookout, rolled encounters, barrels, chests and a promoted boss leader. The chosen layout name
 * is saved, because InitializeFromData needs it to size the world after a load. Tree sprite
 * offsets and grass variance are rolled again each time ApplyWallAndFloorVariants runs, so they
 * are never saved.
 */
namespace DungeonMans {
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

public class dmOutdoorAreaCampData : dmOutdoorAreaData
{
    public string strBannerType;
    public string strRangedGuy;

    /// <summary>
    /// Keys and values are lowercased. Only the banner and ranged_guy keys are read here, and all
    /// other keys go on to the base class.
    /// </summary>
    public override void BuildFromEntityDef (dvDefInfo def)
    {
        string key = null;
        string keyValue = null;

        def.ResetCounter ();
        while (def.GetKeyAndValue (ref key, ref keyValue))
        {
            key = key.ToLowerInvariant ();
            if (key == "banner")
            {
                strBannerType = keyValue.ToLowerInvariant ();
            }
            else if (key == "ranged_guy")
            {
                strRangedGuy = keyValue.ToLowerInvariant ();
            }
            
            def.Advance ();
        }
        base.BuildFromEntityDef (def);
    }

    public override void InitFromArchetype (dmGeneratorData _arc)
    {
        dmOutdoorAreaCampData arc = (dmOutdoorAreaCampData)_arc;

        strBannerType = arc.strBannerType;
        strRangedGuy = arc.strRangedGuy;
        
        base.InitFromArchetype (_arc);
    }
}

public class dmOutdoorEncounter_Camp : dmOutdoorEncounter
{
    /// <summary>
    /// Name of the chosen baked layout. InitializeFromData needs it set first, and GenerateWorld
    /// and ReadFromBinaryFile each set it before calling into the base class.
    /// </summary>
    string strBakedAreaName;

    public override bool enforceLOS ()
    {
        return true;
    }

    public override void InitializeFromData (dmGame theGame)
    {
        dmBakedRoomInfo bakedRoom = theGame.GetSpecialBakedRoom (strBakedAreaName);
        iWorldSizeX = bakedRoom.iRoomWide;
        iWorldSizeY = bakedRoom.iRoomTall;
        // The tile count is the layout's width times its height. For a 40-by-30 layout that gives
        // 1200 tiles.
        iMaxTiles = iWorldSizeX * iWorldSizeY;
        base.InitializeFromData (theGame);
    }

    public override void GenerateWorld (int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
    {
        
        // A 1d10 roll of 5 or less picks the first layout, so each layout has an even chance.
        strBakedAreaName = dmUtilities.RollDice("1d10") <= 5? "forest_camp_01":"forest_camp_02";
        DoBaseGenerateWorldFunctionsForDungeon (WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

        worldTileData = new WorldTile [iMaxTiles];
        dmBakedRoomInfo bakedRoom = theGame.GetSpecialBakedRoom (strBakedAreaName);
        dmOutdoorAreaCampData camperData = (dmOutdoorAreaCampData)genData;

        for (int i = 0; i < iMaxTiles; i++)
        {
            // Every cell starts as the first terrain type of the generator data, already explored,
            // fully lit and at full brightness. The layout char at the same index then adds trees
            // or barricades on top.
            worldTileData [i] = theGame.CreateTileFromArchetype (genData.terrainTileTypes [0]);
            worldTileData [i].iTileID = i;
            worldTileData [i].Location.X = i % iWorldSizeX;
            worldTileData [i].Location.Y = i / iWorldSizeX;
            worldTileData [i].bExplored = true;
            worldTileData [i].bHasHeroLOS = false;
            worldTileData [i].bIsLit = true;
            worldTileData [i].fBrightness = 1.0f;
            worldTileData [i].iXVariance = GetOutdoorWildGrassTileVariance ();
            if (bakedRoom.areaData [i] == 'T')
            {
                AddTree (worldTileData [i]);
            }
            else if (bakedRoom.areaData [i] == 't')
            {
                // A 't' cell gets a tree only when 1d100 rolls 40 or less.
                if (dmUtilities.RollDice ("1d100") <= 40)
                {
                    AddTree (worldTileData [i]);
                }
            }
            else if (bakedRoom.areaData [i] >= '0' && bakedRoom.areaData [i] <= '9')
            {
                SpawnActorProp (worldTileData [i], "obstacle_barricade");
            }

        }

        //generate the ranged guy up on the look out.
        foreach (LocValue i in bakedRoom.GetListOfTilesMarked ('r'))
        {
            SpawnCreature (i, camperData.strRangedGuy, 1);
        }

        //create each special encounter.
        foreach (LocValue i in bakedRoom.GetListOfTilesMarked ('c'))
        {
            string encounterName = dmUtilities.RollOnTable (camperData.strEncounterTable);
            dmUtilities.PlaceSpecifcEncounterInArea (encounterName, GetTile (i.X, i.Y), 3, 3, this, i);
        }

        //create some barrels
        foreach (LocValue i in bakedRoom.GetListOfTilesMarked ('['))
        {
            SpawnLootBarrel (i, "barrel_short", dunData.masterAreaTreasureTable);
        }

        // generate the fancy chest
        foreach (LocValue i in bakedRoom.GetListOfTilesMarked ('C'))
        {
            CreateTreasureChestAtLocation (i, camperData.chestType, "1d3");
        }

        // generate the boss
        foreach (LocValue i in bakedRoom.GetListOfTilesMarked ('B'))
        {
            dmMonster newLeader = SpawnCreature (i, camperData.bossArchetype) as dmMonster;
            // The leader becomes a champion at one level above its own, or at the threat level of
            // tile (0,0) if that is higher. A level-4 leader in a threat-7 area becomes a level-7
            // champion.
            newLeader.PromoteToChampion (dmUtilities.theGame, true, Math.Max (newLeader.iLevel + 1, DetermineThreatFromLocation (0, 0)), this);
            newLeader.PromoteToBossMonster (this);

            if (newLeader.tags.Contains ("can_be_rejected_pc") == true)
            {
                // Only leaders with the can_be_rejected_pc tag can be renamed, with a 1-in-10
                // chance. An applicant is marked used so another camp does not reuse it. If none
                // is left, the name stays unchanged.
                if (dmUtilities.RollDice ("1d10") == 1)
                {
                    RecordOfPlayerCharacter theRejectedApplicant = dmGazetteer.GetRandomUnusedRejectedApplicant ();
                    if (theRejectedApplicant != null)
                    {
                        newLeader.Name = theRejectedApplicant.strClassName;
                        theRejectedApplicant.bIsUsedInWorld = true;
                    }
                }
            }
        }

        gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype ("overworld_gateway");
        gatewayOutOfArea.Location.X = 0;
        gatewayOutOfArea.Location.Y = 0;
        gatewayOutOfArea.bDontDrawMe = true;
        AddObjectToTile (gatewayOutOfArea, 0, 0);

        startLocation = bakedRoom.GetLocationOfTileMarked ('s');

        LightEverything (true);
        ApplyWallAndFloorVariants ();
        GenerateRenderTiles ();
        CreateCymeroRenderDataForTiles ();
    }

    public override LocValue GetStartLocation (dmGateway stairwell)
    {
        return startLocation;
    }

    public override void WriteToBinaryFile (ref System.IO.BinaryWriter w)
    {
        // The name is saved as a character count followed by its characters. ReadFromBinaryFile
        // reads the count and then that many characters.
        char [] strBuf = strBakedAreaName.ToCharArray ();
        w.Write (strBakedAreaName.Length);
        w.Write (strBuf);

        base.WriteToBinaryFile (ref w);
    }

    public override void ReadFromBinaryFile (ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
    {
        int iBakedAreaStringLength = r.ReadInt32 ();
        char [] strBakedAreaArray = r.ReadChars (iBakedAreaStringLength);
        strBakedAreaName = new string (strBakedAreaArray);
        base.ReadFromBinaryFile (ref r, _theGame, SavedVersion);

        // Grass variance is not saved, so each floor tile rolls it again after loading.
        for (int i = 0; i < iMaxTiles; i++)
        {
            if (worldTileData [i].iTerrain == TerrainType.TT_FLOOR)
            {
                worldTileData [i].iXVariance = GetOutdoorWildGrassTileVariance ();
            }
        }
    }

    public override void PostLoadMapCleanup (dmGame theGame)
    {
        // Variants are reapplied before the base cleanup because tree offsets and barricade update
        // registration are not restored from the save.
        ApplyWallAndFloorVariants ();
        base.PostLoadMapCleanup (theGame);
        GenerateRenderTiles ();
    }

    public override void ApplyWallAndFloorVariants ()
    {
        // Tree tiles are collected during the scan and converted to the path archetype only after
        // it ends. The tile scan is therefore finished before any tile is changed.
        List<int> treeLocations = new List<int> ();

        foreach (WorldTile i in worldTileData)
        {
            foreach (dmActor j in i.ContainedObjects ())
            {
                if (j.ArchetypeName == "outdoor_tree_01")
                {
                    treeLocations.Add (i.iTileID);

                    // Each tree gets a new random vertical and horizontal sprite offset, so trees
                    // look different each time this runs.
                    j.iVerticalOffsetFromBottomOfSprite = dmUtilities.RollDice ("1d22-2")*-1;
                    j.iHorizontalOffsetFromLeftOfTile = dmUtilities.RollDice ("1d32-16");
                }
            }

            if (i.iTerrain == TerrainType.TT_NULL)
            {
                i.iXVariance = GetOutdoorWildGrassTileVariance ();
            }
        }

        foreach (int i in treeLocations)
        {
            ChangeTileToArchetype (i, TerrainType.TT_PATH1, true);
        }

        AddPolymorphicActorArcToUpdate ("obstacle_barricade");
    }

    public override void HandleDeadHero (dmHero victim, dmActor killer)
    {
        base.HandleDeadHero (victim, killer);
    }

    public override void OnBossKilled (dmMonster boss)
    {
        base.OnBossKilled (boss);

        // Flags the encounter for removal from the game once its boss dies, if it is linked to
        // one.
        if (myGDE != null)
        {
            myGDE.bNeedsToBeRemovedFromGame = true;
        }
    }
}
}
