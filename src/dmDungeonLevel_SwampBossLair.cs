/*
 * Builds a fixed 80-by-80 swamp level with one hand-drawn boss arena and handles that boss from
 * spawn to death. GenerateWorld first lays a clear base map, then stamps the arena onto it, spawns
 * the boss, and finally fills any tile left without terrain with swamp before render data is
 * built. Swamp tiles carry the path archetype but are then retagged as swamp. PostLoadMapCleanup
 * applies the same two steps after a load, and IsFloorTile treats swamp as walkable. Each hero
 * turn, every actor with the boss archetype is woken. When the boss dies, a portal back to the
 * overworld appears next to the hero.
 */
namespace DungeonMans {
using Microsoft.Xna.Framework;

public class dmDungeonLevel_SwampBossLair : dmDungeonLevel
{
    public dmMonster bossCreature;
    public int id_bossCreature = 0;
    /// <summary>
    /// Holds the area name passed to GenerateWorld, saved before any generation step runs.
    /// </summary>
    public string strAboveSwampName;

    public override void InitializeFromData (dmGame theGame)
    {
        // The size must be set before InitializeWorld, which allocates the tile grid from these
        // values.
        iRoomCount = 1;
        iWorldSizeX = 80;
        iWorldSizeY = 80;

        InitializeWorld (iWorldSizeX, iWorldSizeY, levelName, theGame);
        base.InitializeFromData (theGame);
    }

    public override void GenerateWorld (int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
    {
        strAboveSwampName = strAreaName;

        DoBaseGenerateWorldFunctionsForDungeon (WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

        GenerateClearDungeonBaseMap (dunData.terrainTileTypes [27]);
        BuildBossRoom ();
        // These steps run in this order because the arena and pyres overwrite tiles of the clear
        // base map. Variants and render tiles are then derived from the finished terrain.
        BuildPyresForEachFallenDungeonmans ();

        ApplyWallAndFloorVariants ();

        GenerateRenderTiles ();
        CreateCymeroRenderDataForTiles ();
    }

    void BuildBossRoom ()
    {
        LocValue mySpawnPoint = new LocValue ();
        dmBakedRoomInfo myBakedRoom = theGame.GetSpecialBakedRoom ("swamp_boss_arena");

        // The arena's top-left corner sits at tile (10,10), so a layout cell at column c and row r
        // lands on world tile (10+c, 10+r).
        LocValue offsetPoint = new LocValue (10, 10);
        // The layout index starts at -1 and is raised before each use. It walks the arena's
        // areaData row by row, so the first cell read is index 0.
        int myIndex = -1;
        for (int y = offsetPoint.Y; y < offsetPoint.Y + myBakedRoom.iRoomTall; y++)
        {
            for (int x = offsetPoint.X; x < offsetPoint.X + myBakedRoom.iRoomWide; x++)
            {
                myIndex++;
                // Cells the layout marks this way keep whatever the base map already put there.
                if (myBakedRoom.DontWorryAboutTileForRoomSpacing (myIndex) == true)
                {
                    continue;
                }

                WorldTile myTile = GetTile (x, y);

                switch (myBakedRoom.areaData [myIndex])
                {
                    case '.':
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_FLOOR, false);
                        break;
                    case 'o':
                        // The path archetype is applied first for its tile behaviour. The terrain
                        // is then overwritten with swamp, so later passes such as
                        // PostLoadMapCleanup and IsFloorTile recognise the tile as swamp.
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_PATH1, false);
                        myTile.iTerrain = TerrainType.TT_SWAMP;
                        SpawnActorProp (myTile, "swamp_boss_bubble");
                        break;
                    case 'b':
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_FLOOR, false);
                        // A 'b' cell fixes the boss spawn point. If the layout had several, the
                        // last one read would win.
                        mySpawnPoint = myTile.Location;
                        break;
                    case 's':
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_FLOOR, false);
                        startLocation = myTile.Location;
                        break;
                    case '\'':
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_PATH1, false);
                        myTile.iTerrain = TerrainType.TT_SWAMP;
                        break;
                    case 'W':
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_WALL, false);
                        break;
                    default:
                        ChangeTileToArchetype (ref myTile, TerrainType.TT_FLOOR, false);
                        break;
                }
            }
        }

        // Only a level changed by the adventure map rescales the boss to the threat at its spawn
        // point and adds perks. Otherwise the boss keeps its archetype's default strength.
        if (myGDE.bDungeonHasBeenModdedByAdventureMap == true)
        {
            bossCreature = (dmMonster)SpawnCreature (mySpawnPoint, "lizardmans_pope");
            bossCreature.ScaleMonsterToThreatLevel (DetermineThreatFromLocation (mySpawnPoint), true);
            myGDE.AddPerksToSpawnedCreature (bossCreature);
        }
        else
        {
            bossCreature = (dmMonster)SpawnCreature (mySpawnPoint, "lizardmans_pope");
        }

        string myItem = "";
        // A 1d3 roll chooses one of three legendary items with equal odds. The item is built at
        // the boss's level and is forced to drop on its death.
        switch (dmUtilities.RollDice ("1d3"))
        {
            case 1:
                myItem = "helm_legendary_pope";
                break;
            case 2:
                myItem = "ring_legendary_pope";
                break;
            case 3:
                myItem = "gloves_legendary_pope";
                break;
        }
        dmItem newItem = theGame.SpawnItemFromArchetype (myItem, bossCreature.iLevel);
        bossCreature.AddItemToForceDropOnDeath (newItem);

        bossCreature.PromoteToBossMonster (this);
    }

    public override LocValue GetStartLocation (dmGateway stairwell)
    {
        return startLocation;
    }

    public override void ApplyWallAndFloorVariants ()
    {
        // Tiles that got no terrain from the base map or the arena become swamp here, before the
        // base class picks variants from terrain.
        for (int i = 0; i < iMaxTiles; i++)
        {
            WorldTile myTile = GetTile (i);
            if (myTile != null && myTile.iTerrain == TerrainType.TT_NULL)
            {
                myTile.iTerrain = TerrainType.TT_SWAMP;
            }
        }

        base.ApplyWallAndFloorVariants ();
    }

    public override void PostLoadMapCleanup (dmGame theGame)
    {
        // Swamp tiles are rebuilt after a load in the same way as in BuildBossRoom. The path
        // archetype is applied with the final argument true, and then the swamp tag is restored.
        for (int i = 0; i < iMaxTiles; i++)
        {
            WorldTile myTile = GetTile (i);
            if (myTile != null)
            {
                if (myTile.iTerrain == TerrainType.TT_SWAMP)
                {
                    ChangeTileToArchetype (myTile.iTileID, TerrainType.TT_PATH1, true);
                    myTile.iTerrain = TerrainType.TT_SWAMP;
                }
            }
        }
        GenerateRenderTiles ();
        base.PostLoadMapCleanup (theGame);
    }

    public override bool IsFloorTile (WorldTile checkTile)
    {
        if (checkTile == null)
        {
            return false;
        }
        // Swamp counts as floor here even though the base check might not accept it.
        if (checkTile.iTerrain == TerrainType.TT_SWAMP)
        {
            return true;
        }

        return base.IsFloorTile (checkTile);
    }

    public override void EndOfHeroTurnUpdate ()
    {
        base.EndOfHeroTurnUpdate ();

        // This runs after every hero turn and activates each actor with the boss archetype. The
        // boss wakes on the first turn it exists, whatever it could perceive.
        foreach (dmUpdateActor i in theGame.allUpdateActors)
        {
            if (i.ArchetypeName == "lizardmans_pope")
            {
                (i as dmMonster).bActivated = true;
            }
        }
    }

    public override bool IsTrivial (dmCreature dmans)
    {
        return false;
    }

    /// <summary>
    /// This is an overriden function called only by monsters considered bosses after they have been killed
    /// </summary>
    /// <param name="boss"></param>
    public override void OnBossKilled (dmMonster boss)
    {
        // The portal is placed on a clear tile next to the hero, not next to the dead boss, and it
        // is flagged to send the hero to the overworld.
        dmGateway myPortal = (dmGateway)theGame.SpawnActorFromArchetype ("post_boss_portal");
        myPortal.bSendToOverworld = true;
        myPortal.Location = FindClearSpaceAdjacentTo (theGame.dungeonMans.Location, false, true);
        myPortal.direction = GatewayDirection.portal;
        AddObjectToTile (myPortal, myPortal.Location.X, myPortal.Location.Y);
    }
}
}
