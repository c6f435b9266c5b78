/*
 * Keeps one dungeon floor's map state on top of wgWorldData: setup of generation data, threat and
 * save names, stairways, doors, chests, barrels, shops, room population, fog of war with a faded
 * light edge, wandering monsters, saving and loading, and hero death.
 * DoBaseGenerateWorldFunctionsForDungeon or GenerateHandmadeMap must run first, since they set
 * theGame, dunData, floorNum and levelName, which most other methods read. ListOfRooms is indexed
 * by the room ids that tiles store in iOwningRoom, and stair list positions match each gateway's
 * gatewayIdForLevel, which GetStartLocation relies on. After ReadFromBinaryFile,
 * PostLoadMapCleanup refills the stair lists and the out-of-area gateway from the loaded actors.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    /// <summary>
    /// The first member is the locked state: the WanderingMonsterRules setter ignores writes while
    /// the field holds it. Because it is the first member, it is also the value a field of this
    /// enum type has before any assignment.
    /// </summary>
    public enum EWanderingMonsterRules { never_wandering_monsters_dont_change_this, no_wandering_monsters, yes_wandering_monsters };

    public class dmDungeonLevel : wgWorldData
    {
        public int						iRoomCount;
        public int						difficulty;
        /// <summary>
        /// One-based floor number. Floor 1's up stairs lead to the Overworld, and save names,
        /// threat, stair destinations and the gazetteer per-floor array index (floorNum - 1) are
        /// all derived from it.
        /// </summary>
        public int						floorNum;
        /// <summary>
        /// Indexed by room id: GetRoomFromID, tile iOwningRoom values and each room's
        /// connectedRooms all refer to positions in this list.
        /// </summary>
        protected List<dmDungeonRoom>	ListOfRooms;          // List of all the rooms enclosed in this dungeon
        protected List<dmDungeonHall>	ListOfHalls;          // List of all the hallways in this dungeon
        /// <summary>
        /// Holds the same object as the inherited genData, cast to dmDungeonData so its dungeon
        /// fields (colors, terrain archetype list, chest, door and stair sprites, treasure table)
        /// can be read directly.
        /// </summary>
        public dmDungeonData			dunData;	          // Information on how to generate map terrain, encounters, loot, etc

        /// <summary>
        /// Found by levelName in InitializeFromData and PostLoadMapCleanup. Threat, boss claiming,
        /// epitaphs and memorials read it, and DetermineThreatFromLocation returns 1 when it is
        /// null.
        /// </summary>
        public GazetteerDungeonEntry myGDE;                 // The reference Gazetteer Dungeon Entry for this mapfile
        public dmMenace menace;

        /// <summary>
        /// BuildUpStairway and BuildDownStairway give each gateway a gatewayIdForLevel equal to its
        /// position here. After a load, PostLoadMapCleanup rebuilds and sorts both lists from the
        /// gateway actors. GetStartLocation picks entries by that index.
        /// </summary>
        public List<dmGateway> stairsUp;
        public List<dmGateway> stairsDown;
        public dmGateway gatewayOutOfArea;
        /// <summary>
        /// The out-of-area gateway's m_id as read from a save, where zero means none.
        /// PostLoadMapCleanup turns it back into gatewayOutOfArea by matching actor ids.
        /// </summary>
        public int iGatewayOutOfAreaID;

        /// <summary>
        /// Overwritten with the generation data's master area treasure table each time PopulateRoom
        /// gets past its encounter step.
        /// </summary>
        public string treasureTable;
        public string[] strTerrainArchetypeList;
        public string strSpecialRoomClass;

        public bool bInExitAreaButDeclined;
        public bool bIntroMessagePlayed;
        public bool bRandomChampionSpawned;
        public bool bHasDungeonBoss;

        /// <summary>
        /// Reachable only through the WanderingMonsterRules property, whose setter refuses to leave
        /// the locked first value.
        /// </summary>
        EWanderingMonsterRules wanderingMonsterRules;

        /// <summary>
        /// Decremented once per hero turn by UpdateWanderingMonsterCheck. A spawn is tried when it
        /// reaches zero or below, and after a spawn it is reset to at least 30.
        /// </summary>
        public int iTicksTillWanderingMonster;

        /// <summary>
        /// InitializeFromData replaces it with an empty list. CreateRandomChampions draws promotion
        /// candidates from it and does nothing while it is empty.
        /// </summary>
        public List<dmCreature> listOfCreaturesDuringSpawning;      // temporary list used during spawning process...

        /// <summary>
        /// SetThreatLevel sets it to floorNum + base threat - 1, with a minimum of 1. Every
        /// DetermineThreatFromLocation call made with a gazetteer entry overwrites it with that
        /// method's result.
        /// </summary>
        public int iActualThreat;   // Difficulty threat level for this floor - based on base threat and floor number

        /// <summary>
        /// Copies the unlit and background colors from dunData when one is set, looks the gazetteer
        /// entry up by the current levelName, and gives the level a fresh spawning list. Callers
        /// assign levelName before calling this, because the lookup uses whatever name is stored at
        /// that moment. The index returned through the ref argument is not kept.
        /// </summary>
        public virtual void InitializeFromData(dmGame theGame)
        {
            if (dunData != null)
            {
                unlitColor = dunData.unlitColor;
                dungeonBGColor = dunData.bgColor;
            }
            int dummy = 0;
            myGDE = dmGazetteer.GetGDEForDungeon(levelName, ref dummy);
            listOfCreaturesDuringSpawning = new List<dmCreature>();
        }

        /// <summary>
        /// Reads always return the field. Writes are dropped while the stored value is
        /// never_wandering_monsters_dont_change_this, so that value cannot be left through this
        /// property. UpdateWanderingMonsterCheck spawns only when it reads yes_wandering_monsters.
        /// </summary>
        public EWanderingMonsterRules WanderingMonsterRules
        {
            get { return wanderingMonsterRules; }
            set
            {
                if (wanderingMonsterRules != EWanderingMonsterRules.never_wandering_monsters_dont_change_this)
                    wanderingMonsterRules = value;
            }
        }
        /// <summary>
        /// Three overloads, taking a tile, coordinates or a LocValue plus a room number. All three
        /// are empty at this level.
        /// </summary>
        public virtual void MarkAsExpansionSeed(ref WorldTile thisTile, int iRoomNum) { }
        public virtual void MarkAsExpansionSeed(int x, int y, int iRoomNum) { }
        public virtual void MarkAsExpansionSeed(LocValue vHere, int iRoomNum) { }
        /// <summary>
        /// Sets up a procedurally generated floor before any building. Seeding comes first so every
        /// later random roll repeats for the same seed. floorNum is set before SetThreatLevel reads
        /// it, and levelName before the save name is made and before InitializeFromData looks up
        /// the gazetteer entry. Example: area "Dank Cave" on floor 3 gives the save name
        /// "Dank_Cave_F_3".
        /// </summary>
        public virtual void DoBaseGenerateWorldFunctionsForDungeon(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            dmUtilities.SeedWorldGenerator(WorldGenSeed);
            theGame = _theGame;

            // The archetype named by strGenData has to be a dmDungeonData; any other type makes
            // the cast throw.
            genData = (dmDungeonData)theGame.GetNewGenerationDataArchetype(strGenData);

            dunData = (dmDungeonData)genData;
            baseThreat = iBaseThreat;

            floorNum = _floorNum;
            SetThreatLevel(iBaseThreat);
            levelName = strAreaName;
            saveName = levelName.Replace(' ', '_');
            saveName += "_F_" + floorNum.ToString();

            InitializeFromData(theGame);
        }
        protected virtual void GenerateClearDungeonBaseMap(string baseArc)
        {
            GenerateClearDungeonBaseMap(baseArc, true);
        }
        /// <summary>
        /// Allocates a new array of iMaxTiles tiles made from baseArc. Each tile is lit, takes its
        /// index as its id, and gets coordinates from that index: X is the remainder and Y the
        /// quotient of dividing by iWorldSizeX. Example: width 100 and index 205 give (5, 2).
        /// </summary>
        protected virtual void GenerateClearDungeonBaseMap(string baseArc, bool bWallEdges)
        {
            worldTileData = new WorldTile[iMaxTiles];

            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype(baseArc);
                worldTileData[i].iTileID = i;
                worldTileData[i].bIsLit = true;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
                if (bWallEdges)
                {
                    // Walls the two outermost columns and rows on each side. On a 100 by 80 map,
                    // columns 0, 1, 98 and 99 and rows 0, 1, 78 and 79 become walls, since 97 =
                    // 100 - 3 and 77 = 80 - 3 are the last interior values.
                    if (i % iWorldSizeX < 2 ||
                        i / iWorldSizeX < 2 ||
                        i % iWorldSizeX > iWorldSizeX - 3 ||
                        i / iWorldSizeX > iWorldSizeY - 3)
                    {
                        ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a floor from an editor map instead of generating one. Floor number, threat,
        /// names, generation data and the map to load all come from the gateway the hero used. The
        /// map starts filled with terrain entry 27 and no wall edges, then the editor load is
        /// attempted. The hero is then placed on the entry object, and render tiles are made once
        /// everything is in place.
        /// </summary>
        public override void GenerateHandmadeMap(dmGateway originGateway)
        {
            // The level's own theGame is set, since the base map below is made through it.
            theGame = dmUtilities.theGame;

            genData = (dmDungeonData)theGame.GetNewGenerationDataArchetype(originGateway.areaGenerationData);

            dunData = (dmDungeonData)genData;

            floorNum = originGateway.iDestinationFloor;
            SetThreatLevel(originGateway.nextAreaThreat);
            levelName = originGateway.levelName;
            saveName = originGateway.saveName;

            InitializeFromData(theGame);
            // Terrain entry 27 fills the blank map before the load. bWallEdges is false, so no
            // border walls are added here.
            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27], false);

            // When the editor load fails, a 5 by 5 floor patch from (48, 48) to (52, 52) is carved
            // and the hero is moved to its middle at (50, 50), so there is still somewhere to
            // stand.
            if (!theGame.EditMode_LoadLevel(originGateway.strHandmadeMapToLoad, this))
            {
                for (int x = 48; x <= 52; x++)
                {
                    for (int y = 48; y <= 52; y++)
                    {
                        ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                    }
                }
                theGame.MoveActorToTile(theGame.dungeonMans, 50, 50, false);
            }

            theGame.EditMode_PulseAllEditorActors(this);

            // Every actor whose archetype equals the gateway's entry object becomes the only up
            // stairway. The list is recreated on each match, so with several matches the last one
            // decides both stairsUp and startLocation.
            foreach (dmActor v in theGame.allActors)
            {
                if (v.ArchetypeName == originGateway.strHandmadeEntryObject)
                {
                    stairsUp = new List<dmGateway>();
                    dmGateway v2 = v as dmGateway;
                    // An entry marked as sending to the Overworld gets the level name "Overworld",
                    // the same as BuildUpStairway gives on floor 1.
                    if (v2.bSendToOverworld)
                        v2.levelName = "Overworld";
                    stairsUp.Add(v2);
                    startLocation = v2.Location;

                    // The active gateway is saved before moving the hero and restored after, so
                    // the move leaves theGame.currentActivatedGateway as it was.
                    dmGateway oldActivatedGateway = theGame.currentActivatedGateway;
                    theGame.MoveActorToTile(theGame.dungeonMans, startLocation.X, startLocation.Y, false);
                    theGame.currentActivatedGateway = oldActivatedGateway;
                }
            }


            GenerateRenderTiles();
            CreateCymeroRenderDataForTiles();
        }

        public override dmDungeonData GetAreaDungeonData()
        {
            return dunData;
        }

        /// <summary>
        /// Example: floor 3 with base threat 2 gives 3 + 2 - 1 = 4. Floor 1 with base 0 gives 0,
        /// which is raised to 1. floorNum must already hold the new floor.
        /// </summary>
        protected void SetThreatLevel(int iBaseThreat)
        {
            iActualThreat = (floorNum + iBaseThreat) - 1;
            if (iActualThreat < 1)
                iActualThreat = 1;
        }

        /// <summary>
        /// Stores the gazetteer entry and forwards its dungeonArchetype as the generation data
        /// name. The string overload at this level only sets threat and builds render tiles.
        /// </summary>
        public virtual void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int _floorNum, GazetteerDungeonEntry gde, int iBaseThreat)
        {
            myGDE = gde;
            GenerateWorld(WorldGenSeed, theGame, strAreaName, _floorNum, gde.dungeonArchetype, iBaseThreat);
        }

        /// <summary>
        /// Threat is based on the floorNum already stored, not on _floorNum. The other parameters
        /// are not read here.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            SetThreatLevel(iBaseThreat);
            GenerateRenderTiles();
        }

        /// <summary>
        /// At this level this only decides ambient light. The room is lit when RandomInt() % 100
        /// exceeds 25, which for non-negative rolls means results 26 to 99.
        /// </summary>
        protected virtual void BuildRoom(int iXCorner, int iYCorner, int iWidth, int iHeight, dmGame theGame, TerrainType floorType, ref dmDungeonRoom room)
        {
            room.bRoomHasAmbientLight = (dmUtilities.RandomInt() % 100) > 25;
        }

        /// <summary>
        /// Places an up stairway and returns its index in stairsUp, which is also its
        /// gatewayIdForLevel. Teleportals on the tile are removed first. On floor 1 it leads to the
        /// Overworld; on any other floor it leads to floor - 1 of the same level. For example, from
        /// floor 4 the save name ends in "_F_3" and iDestinationFloor is 3. The gateway also
        /// carries this floor's generation data and world archetype names.
        /// </summary>
        protected virtual int BuildUpStairway(LocValue location)
        {
            WorldTile upStairLocTile = GetTile(location);

            foreach (dmActor dummy in upStairLocTile.ContainedObjects())
            {
                if (dummy is dmTeleportal)
                {
                    dummy.RemoveMeFromGame(theGame);
                }
            }

            dmGateway stairway;

            stairway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");
            // A sprite name of null or "none" keeps the default gateway's look.
            if (dunData.stairsUpSprite != null && dunData.stairsUpSprite != "none")
                stairway.AssignSprite(dunData.stairsUpSprite);

            if (floorNum == 1)
            {
                stairway.bSendToOverworld = true;
                stairway.levelName = "Overworld";
            }
            else
            {
                stairway.bSendToOverworld = false;
                stairway.levelName = levelName;
                stairway.saveName = stairway.levelName.Replace(' ', '_');
                stairway.saveName += "_F_" + (floorNum - 1).ToString();
            }

            stairway.Location = location;
            // On floor 1 this gives 0, alongside the Overworld flag set above.
            stairway.iDestinationFloor = floorNum - 1;
            stairway.direction = GatewayDirection.up;
            AddObjectToTile(stairway, upStairLocTile);

            // The list is created on first use so the first stairway gets id 0. Each id is the
            // count before adding, so ids run 0, 1, 2 in build order.
            if (stairsUp == null) stairsUp = new List<dmGateway>();

            stairway.gatewayIdForLevel = stairsUp.Count;
            stairway.areaGenerationData = dunData.ArchetypeName;
            stairway.worldArchetypeToLoad = dunData.worldArchetype;

            stairsUp.Add(stairway);

            return stairway.gatewayIdForLevel;
        }

        /// <summary>
        /// Same steps as BuildUpStairway but for the floor below. It always stays within this level
        /// and never leads to the Overworld, and it returns the gateway itself rather than its
        /// index. Example: on floor 2 the destination is floor 3, with a save name ending in
        /// "_F_3".
        /// </summary>
        protected virtual dmGateway BuildDownStairway(LocValue location)
        {
            WorldTile downStairLocTile = GetTile(location);

            foreach (dmActor dummy in downStairLocTile.ContainedObjects())
            {
                if (dummy is dmTeleportal)
                {
                    dummy.RemoveMeFromGame(theGame);
                }
            }

            dmGateway stairway;

            stairway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");
            if (dunData.stairsDownSprite != null && dunData.stairsDownSprite != "none")
                stairway.AssignSprite(dunData.stairsDownSprite);

            stairway.bSendToOverworld = false;
            stairway.iDestinationFloor = floorNum + 1;
            stairway.levelName = levelName;
            stairway.saveName = stairway.levelName.Replace(' ', '_');
            stairway.saveName += "_F_" + (floorNum + 1).ToString();
            stairway.Location = location;
            stairway.direction = GatewayDirection.down;
            AddObjectToTile(stairway, downStairLocTile);

            if (stairsDown == null)
                stairsDown = new List<dmGateway>();

            stairway.gatewayIdForLevel = stairsDown.Count;
            stairway.areaGenerationData = dunData.ArchetypeName;
            stairway.worldArchetypeToLoad = dunData.worldArchetype;

            stairsDown.Add(stairway);

            return stairway;
        }

        /// <summary>
        /// Writes how many down stairways this floor has into the gazetteer entry's per-floor array
        /// at floorNum - 1, so floor 1 uses index 0. A null list counts as zero. Infinite dungeon
        /// mode skips the write; outside that mode, myGDE must be set.
        /// </summary>
        protected void FinalizeDownStairwellCount()
        {
            if (dmFiniteDungeon.bInfiniteDungeonMode)
                return;

            if (stairsDown == null)
            {
                myGDE.downStairwaysOnFloor[floorNum - 1] = 0;
                return;
            }
            myGDE.downStairwaysOnFloor[floorNum - 1] = stairsDown.Count;
        }

        /// <summary>
        /// Returns null for a null room or when the room reports no valid free space. Otherwise it
        /// delegates to CreateTreasureChestAtLocation.
        /// </summary>
        public virtual dmContainer CreateTreasureChestInRoom(dmDungeonRoom TargetRoom, string strOptionalChestArc = null, string strOptionalNumItemsDieRoll = null)
        {
            if (TargetRoom == null)
                return null;

            LocValue chestLoc = TargetRoom.GetFreeSpaceInRoom(this);

            if (!chestLoc.IsValid())
                return null;

            return CreateTreasureChestAtLocation(chestLoc, strOptionalChestArc, strOptionalNumItemsDieRoll);
        }
        /// <summary>
        /// Spawns a chest on the given spot using the area's master treasure table. The archetype
        /// is dunData.chestType unless one is given. Rank is the threat at that location, and the
        /// item count is 2+1d3 (3 to 5) unless a die string is given. When bit 512 of the hero's
        /// enabledClassFeatures is set, rank and count each rise by one: threat 4 and a roll of 2
        /// give rank 5 and 5 items.
        /// </summary>
        public dmContainer CreateTreasureChestAtLocation(LocValue chestLoc, string strOptionalChestArc, string strOptionalNumItemsDieRoll = null)
        {
            string chestArchetype = strOptionalChestArc == null ? dunData.chestType : strOptionalChestArc;

            dmContainer theChest;

            theChest = (dmContainer)theGame.SpawnActorFromArchetype(chestArchetype);

            // A null spawn result passes through the cast, so the method returns null before
            // anything is placed.
            if (theChest == null)
                return null;

            theChest.treasureTable = dunData.masterAreaTreasureTable;

            theChest.iTreasureRank = DetermineThreatFromLocation(chestLoc);

            theChest.numItems = strOptionalNumItemsDieRoll == null ? dmUtilities.RollDice("2+1d3") : dmUtilities.RollDice(strOptionalNumItemsDieRoll);

            //increase treasure from chest in all ways for this class feature
            if (theGame.dungeonMans != null && (theGame.dungeonMans.enabledClassFeatures & 512UL) != 0)
            {
                theChest.iTreasureRank++;
                theChest.numItems++;
            }

            AddObjectToTile(theChest, chestLoc.X, chestLoc.Y);
            return theChest;
        }
        public override WorldTile TurnTileToRoad(ref WorldTile changeTile, dmGame theGame, string roadTileType)
        {
            bool bWasWall = false;
            // Terrain is read before the base call replaces the tile, because afterwards the old
            // wall or door state is gone.
            if (changeTile.iTerrain == TerrainType.TT_WALL || changeTile.iTerrain == TerrainType.TT_DOOR)
                bWasWall = true;

            WorldTile newTile = base.TurnTileToRoad(ref changeTile, theGame, roadTileType);
            if (bWasWall)
            {
                // A road cut through a wall or door gets a door on the new tile.
                CreateDoorAtLocation(newTile, theGame);
            }
            return newTile;
        }
        /// <summary>
        /// Replaces a tile with terrain entry 0 holding a tree. Every actor on the old tile is
        /// removed first. The new tile takes the old tile's active information, the tree gets the
        /// tile's coordinates and is added, and the new tile is stored at the old tile's id.
        /// </summary>
        public virtual dmActor CreateTreeAtLocation(WorldTile checkTile, dmGame theGame, string treeArchetype)
        {
            foreach (dmObject dummy in checkTile.ContainedObjects())
            {
                dmActor v = (dmActor)dummy;
                v.RemoveMeFromGame(theGame);
            }

            WorldTile newTile = theGame.CreateTileFromArchetype(this.dunData.terrainTileTypes[0]);
            newTile.CopyActiveInformation(checkTile);



            dmActor newTree = theGame.SpawnActorFromArchetype(treeArchetype);

            newTree.Location.X = newTile.Location.X;
            newTree.Location.Y = newTile.Location.Y;
            newTile.Location = newTree.Location;


            if (newTree != null)
                AddObjectToTile(newTree, newTile);

            worldTileData[checkTile.iTileID] = newTile;

            return newTree;
        }
        /// <summary>
        /// Works like CreateTreeAtLocation but uses terrain entry 13 and dunData.doorType. The
        /// array slot comes from newTile.iTileID, so CopyActiveInformation has to carry the old id
        /// over for the door tile to land in the right place. The final cast requires doorType to
        /// spawn a dmDoor.
        /// </summary>
        public virtual dmDoor CreateDoorAtLocation(WorldTile checkTile, dmGame theGame)
        {
            foreach (dmObject dummy in checkTile.ContainedObjects())
            {
                dmActor v = (dmActor)dummy;
                v.RemoveMeFromGame(theGame);
            }

            WorldTile newTile = theGame.CreateTileFromArchetype(this.dunData.terrainTileTypes[13]);
            newTile.CopyActiveInformation(checkTile);

            dmActor newDoor = theGame.SpawnActorFromArchetype(this.dunData.doorType);

            AddObjectToTile(newDoor, newTile);

            worldTileData[newTile.iTileID] = newTile;

            return (dmDoor)newDoor;
        }
        /// <summary>
        /// The room remembers the door by the original tile id. AddDungeonMerchantToRoom and
        /// ConvertRoomToShop read these ids to find the doors again. A null room just gets the
        /// door.
        /// </summary>
        public override dmDoor AddDoorToRoom(WorldTile checkTile, dmDungeonRoom room, dmGame theGame)
        {
            dmDoor newDoor = CreateDoorAtLocation(checkTile, theGame);
            if (room != null)
                room.doorsInRoom.Add(checkTile.iTileID);
            return newDoor;
        }
        /// <summary>
        /// Lights each room tile and all eight of its neighbours (directions 0 to 7), so the
        /// surrounding walls are lit along with the floor. The room is then marked as lit.
        /// </summary>
        public virtual void LightUpRoom(dmDungeonRoom chkRoom, dmGame theGame)
        {
            foreach (int i in chkRoom.tilesInRoom)
            {
                WorldTile checkTile = worldTileData[i];
                checkTile.ChangeTileLighting(true);

                for (int rotationdir = 0; rotationdir < 8; rotationdir++)
                {
                    WorldTile neighborTile = GetTileNeighbor(checkTile, rotationdir);
                    if (neighborTile != null)
                    {
                        neighborTile.ChangeTileLighting(true);
                    }
                }
            }
            chkRoom.bRoomHasBeenLit = true;
        }
        /// <summary>
        /// Randomises wall sprites, then reorients doors and rebuilds render data. When
        /// dunData.iFloorVariant is positive and rooms exist, tiles inside rooms with a purpose are
        /// skipped. Wall tiles that pass the roll shift any contained actor with terrain entry 27's
        /// archetype right by 64 times a variant from 1 to iWallVariant. With iWallVariant 3 and a
        /// roll of 7, 7 % 3 + 1 = 2, which gives +128.
        /// </summary>
        public virtual void ApplyWallAndFloorVariants()
        {
            for (int i = 0; i < worldTileData.Length; i++)
            {
                WorldTile tile = worldTileData[i];

                if (dunData.iFloorVariant > 0 && tile.iOwningRoom >= 0 && ListOfRooms.Count > 0)
                {
                    dmDungeonRoom room = ListOfRooms[tile.iOwningRoom];
                    if (room != null && room.bHasPurpose)
                        continue;
                }

                // The roll passes only when RandomInt() % 10 is zero or below.
                if (dmUtilities.RandomInt() % 10 <= 0 && tile.iTerrain == TerrainType.TT_WALL && dunData.iWallVariant > 0)
                {
                    foreach (dmActor v in tile.ContainedObjects())
                    {
                        if (v.ArchetypeName == dunData.terrainTileTypes[27])
                            v.sprite.xLoc += 64 * ((dmUtilities.RandomInt() % dunData.iWallVariant) + 1);
                    }
                }
            }

            // Every door actor in the game recomputes its orientation against this level once the
            // wall pass is done.
            foreach (dmActor actor in theGame.allActors)
            {
                if (actor is dmDoor)
                {
                    ((dmDoor)actor).GetDoorOrientation(this);
                }
            }

            CreateCymeroRenderDataForTiles();
        }
        /// <summary>
        /// Two-stage roll: when RandomInt() % 10 is below 5, the variance is 0 to 3; otherwise it
        /// is 0 to 5 (for non-negative rolls). As a result, 0 to 3 come up more often than 4 and 5.
        /// </summary>
        protected virtual int GetOutdoorWildGrassTileVariance()
        {
            if (dmUtilities.RandomInt() % 10 < 5)
                return dmUtilities.RandomInt() % 4;

            return dmUtilities.RandomInt() % 6;
        }

        /// <summary>
        /// Makes gatewayOutOfArea the active gateway and raises the change-map and world-update
        /// flags, then lets the game deal with its actors for the area change.
        /// </summary>
        public override void LeaveArea(dmGame theGame)
        {
            theGame.currentActivatedGateway = gatewayOutOfArea;
            theGame.bChangeMapThisFrame = true;
            theGame.bUpdateWorldThisTick = true;
            theGame.HandleActorsOnAreaChange();
        }
        /// <summary>
        /// Runs from Update. While HalfDoneSmoothMoving is false, it only re-shows creatures whose
        /// iRevealedDespiteLOSRounds is positive, then returns. Otherwise, in a square around the
        /// hero, it darkens tiles, runs the hero's line of sight, forces listed tiles visible,
        /// reveals tiles that are both visible and lit, and tells their actors they were seen. It
        /// then keeps the hero's tile at full brightness, fades the edge in four passes and hands
        /// the result to the renderer.
        /// </summary>
        public override void ProcessFogOfWar(dmGame theGame)
        {
            if (!theGame.dungeonMans.HalfDoneSmoothMoving())
            {
                //this step allows us to reveal a monster who has had their LOS fogged-revealed by the player for now...
                for (int i = 0; i < theGame.allUpdateActors.Count; i++)
                {
                    dmCreature creature = theGame.allUpdateActors[i] as dmCreature;
                    if (creature != null && creature.iRevealedDespiteLOSRounds > 0)
                    {
                        WorldTile tile = GetTile(creature.Location);
                        tile.bHasHeroLOS = true;
                        tile.fBrightness = 1.0f;
                    }
                }
                return;
            }
            LocValue heroLoc = (LocValue)theGame.dungeonMans.GetWorldPosition();

            // Half the window width in 64-pixel tiles, plus 2. A 1280-wide window gives 1280 / 64
            // = 20, halved to 10, plus 2 = 12. X then runs from hero - 12 up to hero + 11, because
            // the loops exclude the maximum.
            int fTileRadius = (int)(((double)theGame.theRenderer.fWindowXSize / 64) / 2) + 2;

            int minX = heroLoc.X - fTileRadius;
            int maxX = heroLoc.X + fTileRadius;
            int minY = heroLoc.Y - fTileRadius;
            int maxY = heroLoc.Y + fTileRadius;

            for (int x = minX; x < maxX; x++)
            {
                for (int y = minY; y < maxY; y++)
                {
                    WorldTile checkTile = GetTile(x, y);
                    if (checkTile == null)
                        continue;

                    if (enforceLOS())
                    {
                        checkTile.bHasHeroLOS = false;
                        // 0.2 marks explored but unseen tiles, and 0.0 marks unexplored ones.
                        // FadeLightingOverArea recognises dark explored tiles by exact equality
                        // with 0.2, so these values must stay matched.
                        checkTile.fBrightness = checkTile.bExplored ? 0.2f : 0.0f;
                    }
                    else
                    {
                        // Without LOS enforcement, every tile in the square counts as seen.
                        checkTile.bHasHeroLOS = true;
                    }

                    checkTile.tintColor = Color.White;
                }
            }

            if (enforceLOS())
                DoLineOfSightCalcuationForActor(theGame.dungeonMans, LOSCalculationType.LOSCalc_IsLit, theGame.dungeonMans.iLightRadius, theGame);

            foreach (int revealedTile in forcedRevealedTilesList)
            {
                WorldTile checkTile = worldTileData[revealedTile];
                checkTile.bHasHeroLOS = true;
                checkTile.fBrightness = 1.0f;
            }

            for (int x = minX; x < maxX; x++)
            {
                for (int y = minY; y < maxY; y++)
                {
                    WorldTile checkTile = GetTile(x, y);
                    if (checkTile == null)
                        continue;

                    checkTile.tintColor = Color.White;

                    // A tile is revealed only when it is both in the hero's sight and lit. Debug
                    // mode tints revealed tiles pink and all others cyan.
                    if (checkTile.bHasHeroLOS && checkTile.bIsLit)
                    {
                        RevealTile(ref checkTile);

                        foreach (dmActor v in checkTile.ContainedObjects())
                        {
                            v.SeenBy(theGame.dungeonMans, theGame);
                        }
                        if (theGame.dungeonMans.bDebugMode)
                        {
                            checkTile.tintColor = Color.Pink;
                        }
                    }
                    else
                    {
                        if (theGame.dungeonMans.bDebugMode)
                        {
                            checkTile.tintColor = EvlatroColor.Cyan;
                        }
                    }
                }
            }

            // Set after the reveal so the hero's own tile is at full brightness whatever the LOS
            // pass gave it.
            WorldTile heroTile = GetTile(heroLoc);
            if (heroTile != null)
                heroTile.fBrightness = 1.0f;

            if (enforceLOS())
            {
                // Four passes step the threshold from 0.9 to 0.75, 0.4 and 0.2. The first may dim
                // LOS tiles at the edge down to 0.9. The later ones let dark explored tiles next
                // to brighter ones rise, so each pass pushes the gradient one ring outward.
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.9f, true, false);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.75f, false, true);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.4f, false, true);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.2f, false, true);
            }

            theGame.theRenderer.AdjustFOWColorArray(this, true, false, false);
        }
        /// <summary>
        /// Used only when LOS is enforced. Repeats the fog reset, line-of-sight run and four fade
        /// passes twice: first in a 40 by 40 square around the origin (20 each way, maximum
        /// excluded), then around the destination, with the hero's sight computed from each spot.
        /// Each round ends with a renderer fog update using different flags. Finally it sets
        /// bDebugBlendFOWHasBeenSet.
        /// </summary>
        public void CreateLOSGradientFromOriginToDest(LocValue originLoc, LocValue destLoc)
        {
            if (enforceLOS())
            {
                int BOXSIZE = 20;
                int minX = originLoc.X - BOXSIZE;
                int maxX = originLoc.X + BOXSIZE;
                int minY = originLoc.Y - BOXSIZE;
                int maxY = originLoc.Y + BOXSIZE;

                for (int x = minX; x < maxX; x++)
                {
                    for (int y = minY; y < maxY; y++)
                    {
                        WorldTile checkTile = GetTile(x, y);
                        if (checkTile == null)
                            continue;
                        checkTile.fBrightness = checkTile.bExplored ? 0.2f : 0.0f;
                        checkTile.tintColor = Color.White;
                        checkTile.bHasHeroLOS = false;
                    }
                }

                DoLineOfSightCalcuationForActorFromLocation(theGame.dungeonMans, originLoc, LOSCalculationType.LOSCalc_IsLit, theGame.dungeonMans.iLightRadius, theGame);

                WorldTile originTile = GetTile(originLoc);
                originTile.fBrightness = 1.0f;

                FadeLightingOverArea(minX, maxX, minY, maxY, 0.9f, true, false);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.75f, false, true);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.4f, false, true);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.2f, false, true);

                theGame.theRenderer.AdjustFOWColorArray(this, false, true, false);

                minX = destLoc.X - BOXSIZE;
                maxX = destLoc.X + BOXSIZE;
                minY = destLoc.Y - BOXSIZE;
                maxY = destLoc.Y + BOXSIZE;

                for (int x = minX; x < maxX; x++)
                {
                    for (int y = minY; y < maxY; y++)
                    {
                        WorldTile checkTile = GetTile(x, y);
                        if (checkTile == null)
                            continue;
                        checkTile.fBrightness = checkTile.bExplored ? 0.2f : 0.0f;
                        checkTile.tintColor = Color.White;
                        checkTile.bHasHeroLOS = false;
                    }
                }

                DoLineOfSightCalcuationForActorFromLocation(theGame.dungeonMans, destLoc, LOSCalculationType.LOSCalc_IsLit, theGame.dungeonMans.iLightRadius, theGame);

                WorldTile toTile = GetTile(destLoc);
                toTile.fBrightness = 1.0f;

                FadeLightingOverArea(minX, maxX, minY, maxY, 0.9f, true, false);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.75f, false, true);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.4f, false, true);
                FadeLightingOverArea(minX, maxX, minY, maxY, 0.2f, false, true);

                theGame.theRenderer.AdjustFOWColorArray(this, false, false, true);
                theGame.theRenderer.bDebugBlendFOWHasBeenSet = true;
            }
        }


        /// <summary>
        /// One fade pass. Candidates are tiles at exactly 0.2 (dark explored) and tiles at or above
        /// the threshold. A dark tile becomes a target when any of its eight neighbours is brighter
        /// than 0.2; a bright tile becomes one when any neighbour is below the threshold. Targets
        /// are then set to the threshold, subject to the two flags. Example with threshold 0.75 and
        /// no dimming: a 0.2 tile beside a 1.0 tile rises to 0.75, while the 1.0 tile is also a
        /// target but keeps its brightness.
        /// </summary>
        private void FadeLightingOverArea(int x1, int x2, int y1, int y2, float fLightThreshold, bool bAllowTileDimming, bool bAllowNonLOSTilesToBeThisBright)
        {
            List<int> dimTileIndices = new List<int>();

            for (int x = x1; x < x2; x++)
            {
                for (int y = y1; y < y2; y++)
                {
                    WorldTile tile = GetTile(x, y);
                    if (tile == null)
                        continue;

                    bool bIsNonLOSTile = (tile.fBrightness == 0.2f); //we won't get this tile unless we are in the right box, or it's a non-LOS tile that meets the screening qualifications early in this loop
                    // Tiles below the threshold that are not at exactly 0.2, including unexplored
                    // tiles at 0.0, are never changed.
                    if (!bIsNonLOSTile && tile.fBrightness < fLightThreshold)
                        continue;

                    bool bIsTarget = false;

                    for (int inner_x = x - 1; inner_x <= x + 1; inner_x++)
                    {
                        for (int inner_y = y - 1; inner_y <= y + 1; inner_y++)
                        {
                            WorldTile innerTile = GetTile(inner_x, inner_y);
                            if (innerTile != null && innerTile != tile)
                            {
                                if (bIsNonLOSTile && innerTile.fBrightness > 0.2f) //it is a non-LOS tile, and it is adjacent to an LOS tile - start darkening it
                                    bIsTarget = true;
                                else if (!bIsNonLOSTile && innerTile.fBrightness < fLightThreshold) // it is an LOS tile, and it is adjacent to something lower - start darkening it
                                    bIsTarget = true;
                            }
                        }
                    }

                    if (bIsTarget && !dimTileIndices.Contains(tile.iTileID))
                        dimTileIndices.Add(tile.iTileID);

                }
            }

            // Targets are gathered before any brightness changes, so a tile raised in this pass
            // cannot make its neighbours targets until the next pass.
            foreach (int i in dimTileIndices)
            {
                WorldTile thisTile = worldTileData[i];
                // Without dimming, targets already brighter than the threshold keep their
                // brightness.
                if (!bAllowTileDimming && thisTile.fBrightness > fLightThreshold)
                    continue;
                // Unless this is allowed, tiles outside the hero's sight are not raised to this
                // level.
                if (!bAllowNonLOSTilesToBeThisBright && !thisTile.bHasHeroLOS)
                    continue;
                thisTile.fBrightness = fLightThreshold;
            }
        }

        /// <summary>
        /// Places the dungeon merchant at a free spot that avoids walls and the exit. Every door of
        /// the room is set to alert the merchant when opened, and a merchant torch goes on the
        /// tiles east and west of it. The room is then marked with a purpose, which excludes it
        /// from wall variants, random free-space picks, wandering monster spawns and later shop
        /// searches.
        /// </summary>
        public virtual void AddDungeonMerchantToRoom(dmGame theGame, ref dmDungeonRoom thisRoom)
        {
            LocValue merchantLoc = thisRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this, false);

            dmShopkeeper theMerchant;

            theMerchant = (dmShopkeeper)theGame.SpawnActorFromArchetype("npc_dungeon_merchant");

            AddObjectToTile(theMerchant, merchantLoc.X, merchantLoc.Y);

            List<dmDoor> doorsAdded = new List<dmDoor>();
            // Door tile ids come from room.doorsInRoom, which AddDoorToRoom fills.
            foreach (var doorTileIdx in thisRoom.doorsInRoom)
            {
                foreach (var actor in GetTile(doorTileIdx).ContainedObjects())
                {
                    if (actor is dmDoor)
                    {
                        ((dmDoor)actor).actorsToAlertWhenIAmOpened.Add(theMerchant);
                    }
                }
            }

            WorldTile merchantTile = GetTile(merchantLoc);

            WorldTile merchantLightLoc = GetTileNeighbor(merchantTile, CompassDirection.CD_E);
            dmActor theTorch = theGame.SpawnActorFromArchetype("dungeon_merchant_torch");

            AddObjectToTile(theTorch, merchantLightLoc);
            // The torch's location is set to its tile's coordinates after it is added.
            theTorch.Location = merchantLightLoc.Location;

            merchantLightLoc = GetTileNeighbor(merchantTile, CompassDirection.CD_W);
            theTorch = theGame.SpawnActorFromArchetype("dungeon_merchant_torch");

            AddObjectToTile(theTorch, merchantLightLoc);
            theTorch.Location = merchantLightLoc.Location;

            thisRoom.bHasPurpose = true;

        }
        /// <summary>
        /// Returns null for -1, when there is no room list, or for an id at or past the end of the
        /// list.
        /// </summary>
        public dmDungeonRoom GetRoomFromID(int roomid)
        {
            if (roomid == -1)
                return null;

            if (ListOfRooms == null || roomid >= ListOfRooms.Count)
                return null;

            return ListOfRooms[roomid];
        }
        public override void Update(GameTime gameTime, dmGame theGame)
        {
            // Fog of war is recomputed before the base update runs.
            ProcessFogOfWar(theGame);

            base.Update(gameTime, theGame);
        }
        /// <summary>
        /// Marks the tile explored through OnTileExplored. Walls also get CleanUpWallTiles with
        /// terrain entry 27, the same entry this class uses to identify wall archetypes elsewhere.
        /// </summary>
        public void RevealTile(ref WorldTile tile)
        {
            OnTileExplored(tile);
            if (tile.iTerrain == TerrainType.TT_WALL)
                CleanUpWallTiles(ref tile, dunData.terrainTileTypes[27]);
        }
        /// <summary>
        /// Writes the floor in the exact order ReadFromBinaryFile reads it. First come the
        /// generation data name (length, then characters), floor, size, level name, start location
        /// and visibility flag. Then, per tile: terrain, explored flag, texture coordinates and
        /// owning room. Then each room's id, class name and data, then down and up stair positions,
        /// and finally the out-of-area gateway id.
        /// </summary>
        public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {
            char[] tileTypeString;

            tileTypeString = this.dunData.ArchetypeName.ToCharArray();

            // The length comes from genData and the characters from dunData, which are the same
            // object, so they agree.
            w.Write(genData.ArchetypeName.Length);
            w.Write(tileTypeString);
            w.Write(floorNum);

            w.Write(WorldSizeX);

            w.Write(WorldSizeY);

            w.Write(levelName);

            w.Write(startLocation.X);

            w.Write(startLocation.Y);

            w.Write(bAlwaysVisible);

            for (int i = 0; i < worldTileData.Length; i++)
            {
                WorldTile thisTile = GetTile(i);
                int iTileType = (int)thisTile.iTerrain;

                // Terrain is stored as one byte, so terrain values above 255 would lose their high
                // bits. On loading, the same number selects the tile archetype.
                w.Write((byte)iTileType);

                w.Write((byte)(thisTile.bExplored ? 1 : 0));
                w.Write(thisTile.texCoords.X);
                w.Write(thisTile.texCoords.Y);
                w.Write(thisTile.iOwningRoom);
            }

            // A missing room list is written as a count of 0, which loads back as an empty list.
            if (ListOfRooms == null)
                w.Write(0);
            else
            {
                w.Write(ListOfRooms.Count);
                foreach (dmDungeonRoom iRoom in ListOfRooms)
                {
                    w.Write(iRoom.iRoomID);
                    // An empty class name is written as "none", which the reader turns into a
                    // plain dmDungeonRoom.
                    if (iRoom.strClassNameForSaving == "")
                        w.Write("none");
                    else
                        w.Write(iRoom.strClassNameForSaving);
                    iRoom.WriteToBinaryFile(ref w);
                }
            }

            // Stair counts are single bytes, so at most 255 positions per direction round-trip
            // correctly.
            if (stairsDown == null)
                w.Write((byte)0);
            else
            {
                w.Write((byte)stairsDown.Count);
                for (int i = 0; i < stairsDown.Count; i++)
                {
                    w.Write(stairsDown[i].Location.X);
                    w.Write(stairsDown[i].Location.Y);
                }
            }

            if (stairsUp == null)
                w.Write((byte)0);
            else
            {
                w.Write((byte)stairsUp.Count);
                for (int i = 0; i < stairsUp.Count; i++)
                {
                    w.Write(stairsUp[i].Location.X);
                    w.Write(stairsUp[i].Location.Y);
                }
            }

            // 0 stands for no out-of-area gateway, and PostLoadMapCleanup ignores id 0 when
            // matching.
            if (gatewayOutOfArea != null)
            {
                w.Write(gatewayOutOfArea.m_id);
            }
            else
            {
                w.Write(0);
            }
        }

        /// <summary>
        /// Reads back what WriteToBinaryFile wrote, in the same order. The generation data is
        /// resolved first because each tile's archetype is looked up in dunData.terrainTileTypes at
        /// the saved terrain number. Stair positions are read and dropped, leaving empty lists for
        /// PostLoadMapCleanup to refill from gateway actors. The out-of-area gateway is likewise
        /// kept only as an id for that step.
        /// </summary>
        public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            int typelength = r.ReadInt32();

            string tileTypeStr = new string(r.ReadChars(typelength)); //read a string length, then the actual number of chars

            theGame = _theGame;


            genData = (dmDungeonData)theGame.GetNewGenerationDataArchetype(tileTypeStr);

            dunData = (dmDungeonData)genData;




            int floor = r.ReadInt32();
            floorNum = floor;

            int iWorldSizeX = r.ReadInt32();
            int iWorldSizeY = r.ReadInt32();
            string strAreaName = r.ReadString();

            // The world is initialised with the saved size before the tile loop writes into
            // worldTileData.
            InitializeWorld(iWorldSizeX, iWorldSizeY, strAreaName, theGame);


            startLocation.X = r.ReadInt32();
            startLocation.Y = r.ReadInt32();
            bAlwaysVisible = r.ReadBoolean();

            {
                int num_tiles = iWorldSizeX * iWorldSizeY;

                for (int i = 0; i < num_tiles; i++)
                {
                    int v = r.ReadByte();

                    // The saved byte serves both as the index into the terrain archetype list and
                    // as the tile's TerrainType.
                    worldTileData[i] = theGame.CreateTileFromArchetype(dunData.terrainTileTypes[v]);
                    worldTileData[i].iTileID = i;
                    worldTileData[i].iTerrain = (TerrainType)v;
                    worldTileData[i].Location.X = i % iWorldSizeX;
                    worldTileData[i].Location.Y = i / iWorldSizeX;
                    worldTileData[i].bExplored = (r.ReadByte() == 1 ? true : false);
                    worldTileData[i].bIsLit = true;
                    worldTileData[i].texCoords.X = r.ReadInt32();
                    worldTileData[i].texCoords.Y = r.ReadInt32();
                    // The owning room is present only in saves from Version_30328 on. The check
                    // reads theGame.Global_WorldVersionInSaveFile rather than the SavedVersion
                    // parameter. For older saves, iOwningRoom keeps whatever value the new tile
                    // already has.
                    if (theGame.Global_WorldVersionInSaveFile >= DungeonmansWorldVersions.Version_30328)
                    {
                        worldTileData[i].iOwningRoom = r.ReadInt32();
                    }
                }
            }

            // Halls are not saved, so after a load the hall list is empty.
            ListOfRooms = new List<dmDungeonRoom>();
            ListOfHalls = new List<dmDungeonHall>();

            {
                int numRooms = r.ReadInt32();
                for (int i = 0; i < numRooms; i++)
                {
                    dmDungeonRoom theRoom = null;

                    int iRoomIndex = r.ReadInt32();

                    string tempName = r.ReadString();
                    // A saved class name is instantiated by reflection as "DungeonMans." plus the
                    // name. Because no assembly name is given, the type is looked up in the
                    // executing assembly. "none" gives a plain dmDungeonRoom.
                    if (tempName != "none")
                        theRoom = (dmDungeonRoom)Activator.CreateInstance(null, "DungeonMans." + tempName).Unwrap();
                    else
                        theRoom = new dmDungeonRoom();

                    // Each room reads its own data and is cleaned up right away.
                    // PostLoadMapCleanup later runs PostLoadCleanup on every room again.
                    theRoom.ReadFromBinaryFile(ref r, theGame, this, iRoomIndex);
                    theRoom.PostLoadCleanup(this);

                    ListOfRooms.Add(theRoom);
                }
            }

            {
                int DownLocations = r.ReadByte();
                stairsDown = new List<dmGateway>();
                for (int i = 0; i < DownLocations; i++)
                {
                    // The positions are read only to keep the reader aligned with the data that
                    // follows.
                    r.ReadInt32();
                    r.ReadInt32();
                }
            }

            {
                int UpLocations = r.ReadByte();
                stairsUp = new List<dmGateway>();
                for (int i = 0; i < UpLocations; i++)
                {
                    r.ReadInt32();
                    r.ReadInt32();
                }
            }

            iGatewayOutOfAreaID = r.ReadInt32();

        }

        /// <summary>
        /// Finishes a load once the level's actors exist in theGame.allActors. Colors are taken
        /// from dunData again, and an empty levelName falls back to the current level's name before
        /// the gazetteer lookup. The stair lists are rebuilt from every gateway actor by direction,
        /// then sorted with dmUtilities.SortStairways, because GetStartLocation selects stairs by
        /// index. Rooms are then cleaned up, wall variants applied and render data rebuilt.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            unlitColor = dunData.unlitColor;
            dungeonBGColor = dunData.bgColor;

            if (levelName == null || levelName == "")
                levelName = theGame.theCurrentLevel.levelName;
            int dummy = 0;
            myGDE = dmGazetteer.GetGDEForDungeon(levelName, ref dummy);

            stairsDown = new List<dmGateway>();
            stairsUp = new List<dmGateway>();

            foreach (dmActor act in theGame.allActors)
            {
                if (act is dmGateway)
                {
                    dmGateway v = (dmGateway)act;

                    if (v.direction == GatewayDirection.down)
                        stairsDown.Add(v);
                    else if (v.direction == GatewayDirection.up)
                        stairsUp.Add(v);
                }
                // Id 0 is skipped because the writer uses it to mean no gateway.
                if (iGatewayOutOfAreaID != 0 && act.m_id == iGatewayOutOfAreaID)
                {
                    gatewayOutOfArea = (dmGateway)act;
                }
            }

            stairsDown.Sort(dmUtilities.SortStairways);
            stairsUp.Sort(dmUtilities.SortStairways);

            if (ListOfRooms != null)
            {
                foreach (dmDungeonRoom theRoom in ListOfRooms)
                {
                    theRoom.PostLoadCleanup(this);
                }
            }

            ApplyWallAndFloorVariants();

            CreateCymeroRenderDataForTiles();
            GenerateRenderTiles();
        }

        public override void CreateNewFromLevelEditor(int xSize, int ySize)
        {
            base.CreateNewFromLevelEditor(xSize, ySize);
        }

        //-----------------------------------
        //Use this procedure to take an existing dungeon with no defined rooms, and define rooms by grouping sets of connected tiles
        //together in rooms.
        //-----------------------------------
        public virtual void SortTilesIntoDynamicRooms()
        {
            // Replaces any previous room list. Each open tile not yet assigned seeds a flood of
            // all tiles reachable from it, and each flood becomes one room. Example: an
            // unconnected 5-tile chamber and a 3-tile closet become rooms 0 and 1, and their
            // tiles' iOwningRoom values become 0 and 1.
            ListOfRooms = new List<dmDungeonRoom>();
            List<int> TilesThatAreFinalized = new List<int>();
            int maxRoomID = 0;

            // Any open tile not yet assigned starts a new room from everything reachable from it;
            // ids start at 0, matching each room's index in the room list.
            for (int i = 0; i < iMaxTiles; i++)
            {
                if (!TilesThatAreFinalized.Contains(i))
                {
                    WorldTile chkTile = GetTile(i);
                    // Clipped tiles and walls are only marked as done and belong to no room.
                    if (chkTile.bClipped || chkTile.IsWall())
                        TilesThatAreFinalized.Add(i);
                    else
                    {
                        List<WorldTile> tilesInRoom = GetAllReachableTilesFromStartPoint(chkTile.Location, true, false, false);
                        dmDungeonRoom Room = new dmDungeonRoom();
                        Room.iRoomID = (maxRoomID++);
                        foreach (WorldTile tile in tilesInRoom)
                        {
                            Room.tilesInRoom.Add(tile.iTileID);
                            tile.iOwningRoom = Room.iRoomID;
                            TilesThatAreFinalized.Add(tile.iTileID);
                        }
                        ListOfRooms.Add(Room);
                        // The log uses maxRoomID after the increment, so room 0 is reported as
                        // "#1".
                        theGame.AddStringToLog("Added room #" + maxRoomID.ToString(), null, false);
                    }

                }
            }
        }

        /// <summary>
        /// The creature is added directly to the tile's contained list and then given the location.
        /// An anchor is set only for a range of 0 or more, so the default of -1 leaves it
        /// unanchored.
        /// </summary>
        public virtual dmCreature SpawnCreature(LocValue location, string arch, int anchorRange = -1)
        {
            dmCreature ret = (dmCreature)theGame.SpawnActorFromArchetype(arch);
            WorldTile checkTile = GetTile(location);
            checkTile.AddObjectToContainedList(ret);
            ret.Location = location;
            if (anchorRange >= 0)
            {
                ret.SetAnchorLocation(location, anchorRange);
            }
            return ret;
        }

        /// <summary>
        /// Places one hero memorial for each uncollected fallen hero the gazetteer records for this
        /// entry and floor, and builds each memorial from its record. A null list means there is
        /// nothing to do.
        /// </summary>
        public virtual void BuildPyresForEachFallenDungeonmans()
        {
            List<RecordOfPlayerCharacter> defeatedCharacters = dmGazetteer.GetUncollectedDungeonmansWhoDiedHere(myGDE, this.floorNum);
            if (defeatedCharacters == null)
                return;

            LocValue stairwellLoc = startLocation;

            // The fallback spot is a clear tile next to the first up stairway when one exists, and
            // startLocation otherwise.
            if (stairsUp != null && stairsUp.Count > 0)
                if (stairsUp[0] != null)
                    stairwellLoc = FindClearSpaceAdjacentTo(stairsUp[0].Location, false, true);

            foreach (RecordOfPlayerCharacter player in defeatedCharacters)
            {
                dmDeadDungeonmansMemorial monument;

                monument = (dmDeadDungeonmansMemorial)theGame.SpawnActorFromArchetype("hero_memorial");


                // Each memorial goes to a random free spot. If the search finds none, the stairway
                // fallback is used, so several memorials can end up sharing it.
                LocValue locOnMap = GetFreeSpaceInLevel();
                if (!locOnMap.IsValid())
                    locOnMap = stairwellLoc;

                AddObjectToTile(monument, locOnMap.X, locOnMap.Y);

                monument.BuildFromHeroRecord(player);
            }
        }

        #region GetSpawningAreaInLevel

        /// <summary>
        /// Picks random tiles, up to 10000 tries, and returns the first acceptable one, or an
        /// invalid location if none is found. Rejected tiles are: null, clipped, wall and
        /// dungeon-base tiles; tiles flagged bNotFreeSpaceOrStairs; tiles holding a blocking actor
        /// or a door; and tiles whose room has a purpose or forbids stairs.
        /// </summary>
        public LocValue GetFreeSpaceInLevel()
        {
            bool bFoundSpace = false;

            LocValue result = new LocValue(); result.Invalidate();

            int iChk = 0;

            while (!bFoundSpace && iChk < 10000)
            {
                iChk++;
                int ranX = dmUtilities.RandomInt() % iWorldSizeX;
                int ranY = dmUtilities.RandomInt() % iWorldSizeY;

                WorldTile checkTile = GetTile(ranX, ranY);

                if (checkTile == null || checkTile.bClipped || checkTile.IsWall())
                    continue;

                if (checkTile.iTerrain == TerrainType.TT_DUNGEON_BASE)
                    continue;

                if (checkTile.bNotFreeSpaceOrStairs)
                    continue;

                bool bRejectTile = false;
                foreach (dmActor actor in checkTile.ContainedObjects())
                {
                    if (actor == null)
                        continue;

                    if (actor.bBlockTileEntry)
                        bRejectTile = true;
                    if (actor is dmDoor)
                        bRejectTile = true;
                }
                // The room check applies only to ids above 0 that fall within the room list, so
                // tiles of room 0 pass it.
                if (checkTile.iOwningRoom > 0)
                {
                    int owningRoom = checkTile.iOwningRoom;
                    if (ListOfRooms != null)
                    {
                        if (ListOfRooms.Count > owningRoom)
                        {
                            dmDungeonRoom v = ListOfRooms[owningRoom];
                            if (v.bHasPurpose || v.bForbidStairs)
                                bRejectTile = true;
                        }
                    }
                }


                if (!bRejectTile)
                {
                    result = checkTile.Location;
                    bFoundSpace = true;
                }


            }
            return result;
        }

        /// <summary>
        /// For each ring i from 0 to iBorderThickness - 1, converts four lines: row i, row
        /// bottomRow - i, column i, and a line from column rightColumn - i on the top row to the
        /// bottom-right corner. Example for 10 wide, 8 tall, thickness 2: rows 0, 1, 7 and 6 and
        /// columns 0, 1 and 9 are converted, and the i = 1 right-side line runs from (8, 0) to (9,
        /// 7).
        /// </summary>
        public virtual void CreateBorderAroundMap(int iBorderThickness, TerrainType newTerrain)
        {
            int bottomRow = iWorldSizeY - 1;
            int rightColumn = iWorldSizeX - 1;

            for (int i = 0; i < iBorderThickness; i++)
            {
                WorldTile clearTile = GetTile(i * iWorldSizeX);
                WorldTile clearTile2 = GetTile((iWorldSizeX - 1) + i * iWorldSizeX);
                ConvertLineToTerrain(clearTile, clearTile2, newTerrain, false, true, 1);

                clearTile = GetTile((bottomRow - i) * iWorldSizeX);
                clearTile2 = GetTile(((bottomRow - i) * iWorldSizeX) + rightColumn);
                ConvertLineToTerrain(clearTile, clearTile2, newTerrain, false, true, 1);

                clearTile = GetTile(i);
                clearTile2 = GetTile((bottomRow * iWorldSizeX) + i);
                ConvertLineToTerrain(clearTile, clearTile2, newTerrain, false, true, 1);

                clearTile = GetTile(rightColumn - i);
                clearTile2 = GetTile((bottomRow * iWorldSizeX) + rightColumn);
                ConvertLineToTerrain(clearTile, clearTile2, newTerrain, false, true, 1);

            }
        }

        /// <summary>
        /// Attempts to find an empty space within the area defined by the rectangle covered by x/y width/height.
        /// Features considered unavailable include: an occupied tile (if bEmpty is set to true), obstacles, doors,
        /// walls, trees, mountains, and blank spaces.
        /// </summary>
        public LocValue GetFreeSpaceInArea(int xMin, int yMin, int width, int height, bool bEmpty)
        {
            // Samples up to 1000 random tiles with X from xMin to xMin + width - 1 and Y from yMin
            // to yMin + height - 1, and returns the first acceptable one or an invalid location.
            // Negative corners fail at once, and a width or height below 1 counts as 1. Tiles with
            // wall, forest or mountain terrain are rejected. Level-editor actors, location-only
            // actors and actors marked for removal are ignored when checking a tile's contents.
            bool bFoundSpace = false;

            LocValue result = new LocValue(); result.Invalidate();

            if (xMin < 0 || yMin < 0)
                return result;

            int iChk = 0;

            if (width < 1) width = 1;
            if (height < 1) height = 1;

            while (!bFoundSpace && iChk < 1000)
            {
                iChk++;
                int xLoc = xMin + (dmUtilities.RandomInt() % width);
                int yLoc = yMin + (dmUtilities.RandomInt() % height);

                WorldTile checkTile = GetTile(xLoc, yLoc);

                if (checkTile == null || checkTile.iTerrain == TerrainType.TT_WALL ||
                    checkTile.iTerrain == TerrainType.TT_FOREST || checkTile.iTerrain == TerrainType.TT_MOUNTAIN)
                    continue;

                bool bRejectTile = false;
                foreach (dmActor actor in checkTile.ContainedObjects())
                {
                    if (actor == null || (actor is dmLevelEditorActor) || actor.bRemove || (actor is dmLocationOnlyActor))
                        continue;

                    // With bEmpty, any remaining actor rejects the tile; without it, only blocking
                    // actors and doors do.
                    if (bEmpty)
                        bRejectTile = true;
                    if (actor.bBlockTileEntry)
                        bRejectTile = true;
                    if (actor is dmDoor)
                        bRejectTile = true;
                }


                if (!bRejectTile)
                {
                    result = checkTile.Location;
                    bFoundSpace = true;
                }


            }
            return result;
        }
        #endregion

        /// <summary>
        /// Chooses where the hero appears when entering through stairwell; null gives
        /// startLocation. Handmade areas use one tile below the first actor matching the entry
        /// object, otherwise the last dmForceStartLocation found, otherwise (20, 20) with a log
        /// message. For other areas, arriving by a down gateway lands on the up stairway with the
        /// same gatewayIdForLevel, and arriving by an up gateway lands on the matching down
        /// stairway. Out-of-range ids fall back to index 0: a down gateway with id 2 into a floor
        /// with two up stairways lands on stairsUp[0].
        /// </summary>
        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            int idx = 0;
            if (stairwell == null) return startLocation;

            if (!string.IsNullOrEmpty(stairwell.strHandmadeEntryObject) || !string.IsNullOrEmpty(stairwell.strHandmadeMapToLoad))
            {
                LocValue result = new LocValue(-1, -1);
                foreach (dmActor v in theGame.allActors)
                {
                    if (v.ArchetypeName == stairwell.strHandmadeEntryObject)
                    {
                        result = v.Location;
                        // The hero starts one tile below the entry object rather than on top of
                        // it.
                        result.Y = result.Y + 1;
                        return result;
                    }
                }

                //It's possible to have a handmade map without any stairways specified
                //we only want to check for a forced starting location if this is the entrance object
                //to this handmade area
                for (int i = 0; i < iMaxTiles; i++)
                {
                    // Every tile is scanned, and the last dmForceStartLocation found wins.
                    foreach (dmActor v in GetTile(i).ContainedObjects())
                    {
                        if (v is dmForceStartLocation)
                            result = v.Location;
                    }
                }
                if (!result.IsValid())
                {
                    theGame.AddStringToLog("^1No Player Spawn entrance in this map!^7", null, false);
                    return new LocValue(20, 20);
                }


                return result;
            }
            else
            {
                // With no stairs in either direction, the stored startLocation is used, or (20,
                // 20) when it is invalid.
                if (stairsDown == null || stairsDown.Count == 0)
                {
                    if (stairsUp == null || stairsUp.Count == 0)
                    {
                        //Should have been set elsewhere
                        if (startLocation.IsValid())
                            return startLocation;

                        return new LocValue(20, 20);
                    }
                }
            }

            if (stairwell.direction == GatewayDirection.down)
            {
                if (stairsUp == null || stairsUp.Count == 0)
                {//If there are no matching up stairs

                    // Without up stairs, the first down stairway is used; in infinite dungeon
                    // mode, startLocation is returned instead.
                    if (stairsDown != null && !dmFiniteDungeon.bInfiniteDungeonMode)
                        return stairsDown[0].Location;
                    return startLocation;
                }

                if (stairwell.gatewayIdForLevel < stairsUp.Count)
                    idx = stairwell.gatewayIdForLevel;
                else
                    idx = 0;

                return stairsUp[idx].Location;
            }
            else if (stairwell.direction == GatewayDirection.up)
            {
                if (stairwell.gatewayIdForLevel < stairsDown.Count)
                    idx = stairwell.gatewayIdForLevel;
                else
                    idx = 0;

                return stairsDown[idx].Location;
            }
            else
            {
                theGame.AddStringToLog("^1Whoops: GetStartLocation is confused about finding a stairwell here^7", null, false);
            }
            // Reached only after the log above, for a gateway whose direction is neither up nor
            // down.
            return stairsUp[0].Location;
        }

        /// <summary>
        /// Links two rooms both ways, adding each id to the other's connectedRooms only once.
        /// Linking a room to itself does nothing, and a negative id throws SystemException. Both
        /// ids index ListOfRooms directly.
        /// </summary>
        public void RecordConnectionBetweenRooms(int iRoomID1, int iRoomID2)
        {
            if (iRoomID2 == iRoomID1)
                return;

            if (iRoomID1 < 0 || iRoomID2 < 0)
                throw new System.SystemException("Trying to connect a room to room -1");

            dmDungeonRoom room1 = ListOfRooms[iRoomID1];
            dmDungeonRoom room2 = ListOfRooms[iRoomID2];

            if (!room1.connectedRooms.Contains(iRoomID2))
                room1.connectedRooms.Add(iRoomID2);
            if (!room2.connectedRooms.Contains(iRoomID1))
                room2.connectedRooms.Add(iRoomID1);

        }

        public void ListAllRoomConnections()
        {
            foreach (dmDungeonRoom theRoom in ListOfRooms)
            {
                foreach (int rm in theRoom.connectedRooms)
                {
                }
            }
        }

        /// <summary>
        /// Spreads depth from the entrance through connectedRooms. A neighbour whose depth is unset
        /// (-1) or greater than this room's depth + 1 takes this room's depth + 1 and is visited in
        /// turn. Depths therefore settle at the fewest hops from the starting room, whose depth the
        /// caller has to set first. Example: entrance 0 is linked to A and B, and A to B. Visiting
        /// A first gives A depth 1 and B depth 2; then, from the entrance, B drops to 1 and its
        /// tiles are rewritten.
        /// </summary>
        public void DetermineRoomDepth(ref dmDungeonRoom thisRoom)
        {

            foreach(int iTestID in thisRoom.connectedRooms)
            {
                dmDungeonRoom testRoom = ListOfRooms[iTestID];
                if(testRoom.iRoomDepthFromEntrance == -1 || testRoom.iRoomDepthFromEntrance > (thisRoom.iRoomDepthFromEntrance + 1))
                {
                    testRoom.iRoomDepthFromEntrance = (thisRoom.iRoomDepthFromEntrance + 1);
                    DetermineRoomDepth(ref testRoom);
                }
            }

            //Set the room and tiles iDepthFromCenter value:
            foreach (int iTileID in thisRoom.tilesInRoom)
            {
                this.GetTile(iTileID).iDepthFromCenter = thisRoom.iRoomDepthFromEntrance;
            }
        }

        /// <summary>
        /// Fills a room with encounters, traps, treasure and sometimes barrels. Each roll section
        /// ends the method early when its single roll fails. A room that misses its encounter roll
        /// therefore also gets no traps, treasure or barrels, and one that misses its treasure roll
        /// gets no barrels. Rooms at depth 0 get no treasure or barrels.
        /// </summary>
        public virtual void PopulateRoom(ref dmDungeonRoom room, dmGame theGame)
        {
            //No encounters, obstacles, or treasures in the first room of floor 1
            if (room.iRoomDepthFromEntrance == 0 && floorNum == 1)
                return;

            // EXPERIMENTAL CONTROLLABLE ENCOUNTERS
            int iOddsOfEncounter = 70 + (10 * room.iRoomDepthFromEntrance);
            // Larger and deeper rooms get better odds, since half the tile count is added. Above
            // 100, the odds are doubled and divided by 100 to give a count, with no roll: depth 2
            // and 40 tiles give 70 + 20 + 20 = 110, then 220, so 2 encounters. At 100 or below,
            // there is one encounter unless RandomInt() % 100 exceeds the odds.
            int iSizeBonus = room.tilesInRoom.Count / 2;
            int numEncountersToCreate = 0;

            iOddsOfEncounter += iSizeBonus;
            if (iOddsOfEncounter > 100) // Attempt to spawn more than 1 mob per room
            {
                iOddsOfEncounter *= 2;
                numEncountersToCreate = iOddsOfEncounter / 100;
            }
            else
            {
                if (dmUtilities.RandomInt() % 100 > iOddsOfEncounter) return;
                numEncountersToCreate = 1;
            }

            while (numEncountersToCreate > 0)
            {
                dmDungeonLevel thisLevel = this;
                dmUtilities.PlaceEncounterInThisRoom(room, thisLevel, myGDE, null, true);

                numEncountersToCreate--;
            }

            // Traps are placed only when this level has a trap table.
            if (this.trapTable != null)
            {
                dmDungeonLevel thisLevel = this;
                dmUtilities.PlaceTrapsInThisRoom(this.trapTable, ref room, theGame, ref thisLevel);
            }

            // Treasure threat is taken from the room's north-west corner.
            int iThreatLevel = this.DetermineThreatFromLocation(room.NWCorner);

            // treasurecheck 
            treasureTable = this.genData.masterAreaTreasureTable;
            if (room.iRoomDepthFromEntrance == 0)
                return;

            // Treasure odds are 40, plus 20 per depth, plus the full tile count, and are forced to
            // 0 when the level is trivial for the hero. Depth 1 with 30 tiles gives 90 and a
            // single roll. Depth 3 with 50 tiles gives 150, doubled to 300, so 3 placements.
            int oddsOfTreasure = 40 + (20 * room.iRoomDepthFromEntrance);
            oddsOfTreasure += room.tilesInRoom.Count;
            numEncountersToCreate = 0;

            if (this.IsTrivial(theGame.dungeonMans))
                oddsOfTreasure = 0;
            // EXPERIMENTAL CONTROLLABLE TREASURE
            if (oddsOfTreasure > 100) // Attempt to spawn more than 1 treasure per room
            {
                oddsOfTreasure *= 2;
                numEncountersToCreate = oddsOfTreasure / 100;
            }
            else
            {
                if (dmUtilities.RandomInt() % 100 > oddsOfTreasure) return;
                numEncountersToCreate = 1;
            }
            // Without bit 512 of enabledClassFeatures, only the first item actually placed can be
            // a chest, at 5 in 100; after that the odds drop to 0. With the bit set, the odds are
            // reset to 15 before every roll, so each placed item has that chance. Placements with
            // no free space still count but place nothing.
            int iOddsOfMimic = 5;
            while (numEncountersToCreate > 0)
            {
                LocValue itemPlacement = room.GetFreeSpaceInRoom(this);

                if (itemPlacement.IsValid())
                {
                    // this class feature has a better chance for Treasure Chests
                    if (theGame.dungeonMans != null && (theGame.dungeonMans.enabledClassFeatures & 512UL) != 0)
                        iOddsOfMimic = 15;

                    if (dmUtilities.RollDice("1d100") <= iOddsOfMimic)
                    {
                        CreateTreasureChestAtLocation(itemPlacement, null, null);
                    }
                    else
                    {
                        dmUtilities.GenerateItemFromMasterTable(dunData.masterAreaTreasureTable, iThreatLevel, GetTile(itemPlacement), null, null, this, null);
                    }
                    iOddsOfMimic = 0;
                }

                numEncountersToCreate--;
            }

            int barrelChance = 15;

            int diceRoll = dmUtilities.RandomInt() % 100;
            // Passes 15 times in 100 for non-negative rolls (0 to 14). A pass then rolls 3d4,
            // giving 3 to 12 barrel attempts.
            if (diceRoll >= barrelChance) return;

            int numBarrelsToSpawn = dmUtilities.RollDice("3d4");
            while (numBarrelsToSpawn > 0)
            {
                LocValue itemPlacement = room.GetFreeSpaceInRoom(this);
                if (itemPlacement.IsValid())
                {
                    SpawnLootBarrel(itemPlacement, "barrel_short", dunData.masterAreaTreasureTable);
                }

                numBarrelsToSpawn--;
            }
        }

        /// <summary>
        /// Spawns a barrel prop and sometimes makes it a loot container. Any dunData archetype
        /// whose name contains "spire" forces barrel_dread over the requested archetype. A 1d100
        /// roll below the chance fills it: a chance of 40 gives 39 in 100, and the bIsBunnizaurs
        /// bonus raises it to 65, which gives 64 in 100. Unfilled barrels still spawn and are
        /// returned.
        /// </summary>
        public dmActor SpawnLootBarrel(LocValue barrelLoc, string strOptionalArc, string optionalTable)
        {
            dmGame theGame = dmUtilities.theGame;
            if (String.IsNullOrEmpty(strOptionalArc))
                strOptionalArc = "barrel_short";
            if (dunData.ArchetypeName.Contains("spire"))
                strOptionalArc = "barrel_dread";

            if (String.IsNullOrEmpty(optionalTable))
                optionalTable = "scrobold_warren_master_barrel_table";

            dmContainer theLoot = SpawnActorProp(barrelLoc.X, barrelLoc.Y, (strOptionalArc)) as dmContainer;
            if (theLoot == null)
                return null;

            int barrelChance = 40;
            bool bIsBunnizaurs = (theGame != null && theGame.dungeonMans != null && (theGame.dungeonMans.enabledClassFeatures & 65536UL) != 0);
            if (bIsBunnizaurs) barrelChance += 25;

            if (dmUtilities.RollDice("1d100") < barrelChance)
            {
                theLoot.treasureTable = optionalTable;
                theLoot.iTreasureRank = DetermineThreatFromLocation(barrelLoc);
                theLoot.bSpawnContentsOnLocation = true;

                if (bIsBunnizaurs)
                {
                    // 1d6-4 adds items only on a 5 or 6 (1 or 2 extra), and 1d10-8 adds ranks only
                    // on a 9 or 10 (1 or 2 more).
                    int numBonusItems = dmUtilities.RollDice("1d6-4");
                    if (numBonusItems > 0)
                        theLoot.numItems += numBonusItems;
                    int bonusRanks = dmUtilities.RollDice("1d10-8");
                    if (bonusRanks > 0)
                        theLoot.iTreasureRank += bonusRanks;
                }
            }

            return theLoot;
        }

        /// <summary>
        /// Places an NPC at the room center or at a random free spot, adding it directly to the
        /// tile's contained list. With bAssignToRoom, it is tied to the room id and the room gets a
        /// purpose.
        /// </summary>
        public dmTownsmans SpawnNPCInRoom(dmGame theGame, dmDungeonRoom room, string npcArc, bool bAssignToRoom, bool bSpawnInCenter)
        {
            dmTownsmans theCreature = (dmTownsmans)theGame.SpawnActorFromArchetype(npcArc);

            LocValue npcLoc = bSpawnInCenter ? room.roomCenter : room.GetFreeSpaceInRoom(this);

            WorldTile npcTile = GetTile(npcLoc);
            npcTile.AddObjectToContainedList(theCreature);
            theCreature.Location = npcLoc;
            if (bAssignToRoom)
            {
                theCreature.assignedRoom = room.iRoomID;
                room.bHasPurpose = true;
            }

            return theCreature;
        }

        /// <summary>
        /// Turns a room into a shop by placing a shopkeeper assigned to it. With a model creature,
        /// the shopkeeper copies its sprite, name, level-based stock and inventory items. Every
        /// door in the room whose exact type is dmDoor (subclasses fail the GetType comparison)
        /// alerts the shopkeeper when opened. Around the first such door, directions from CD_N
        /// stepping by two up to but not including 8 are checked, and the sign goes on the first
        /// neighbouring wall. If no wall is found, there is no sign.
        /// </summary>
        public dmShopkeeper ConvertRoomToShop(dmGame theGame, ref dmDungeonRoom room, string npcArc, string signArc, dmCreature creatureToModelShopkeeperOfOff)
        {
            dmShopkeeper newShopkeeper = (dmShopkeeper)SpawnNPCInRoom(theGame, room, npcArc, true, false);

            if (creatureToModelShopkeeperOfOff != null)
            {
                newShopkeeper.sprite = creatureToModelShopkeeperOfOff.sprite;
                newShopkeeper.Name = creatureToModelShopkeeperOfOff.Name;
                newShopkeeper.PrepareShopInventory(theGame, creatureToModelShopkeeperOfOff.iLevel);

                IList<dmItem> copiedInventory = creatureToModelShopkeeperOfOff.GetInventoryList();

                foreach (dmItem itm in copiedInventory)
                {
                    newShopkeeper.AddItemToInventoryList(itm);
                }
            }

            int numEntranceDoors = 0;
            LocValue signLoc = new LocValue(-1, -1);
            foreach (int d in room.doorsInRoom)
            {
                foreach (dmActor v in this.GetTile(d).ContainedObjects())
                {
                    if (v.GetType() == typeof(dmDoor))
                    {
                        ((dmDoor)v).actorsToAlertWhenIAmOpened.Add(newShopkeeper);

                        if (numEntranceDoors == 0)
                        {
                            for (int i = (int)CompassDirection.CD_N; i < 8; i += 2)
                            {
                                Vector2 vCompass = dmUtilities.GetVectorFromCompassDirection((CompassDirection)i);
                                LocValue checkLoc = v.Location + vCompass;
                                if (this.GetTile(checkLoc).iTerrain == TerrainType.TT_WALL)
                                {
                                    signLoc = checkLoc;
                                    break;
                                }
                            }
                        }
                        numEntranceDoors++;
                    }
                }
            }
            room.bHasPurpose = true;

            if (signLoc.IsValid())
            {
                dmBillboard shopSign = (dmBillboard)theGame.SpawnActorFromArchetype(signArc);
                shopSign.Location = signLoc;
                GetTile(signLoc).AddObjectToContainedList(shopSign);
            }

            return newShopkeeper;
        }

        public virtual LocValue BuildCountertop(ref dmDungeonRoom room, int width, int height, dmGame theGame, dmShopkeeper shopkeeper)
        {

            LocValue counterLoc = new LocValue();
            counterLoc.Invalidate();

            // The room needs at least width + 2 by height + 2 tiles.
            if (room.roomWidth < width + 2 || room.roomHeight < height + 2)
                return counterLoc;


            bool bSuccess = false;

            // Four corners are tried in order, starting at the north-west. Each attempt covers an
            // inclusive rectangle of width + 1 by height + 1 tiles, checked with walls allowed,
            // and places counters along the two sides facing the room's inside. Example: NW corner
            // (10, 5), width 3, height 2. The rectangle spans x 10 to 13 and y 5 to 7; counters go
            // at (13, 6), (13, 7), (11, 7) and (12, 7), four pieces in all, and (11, 6) is
            // returned.
            counterLoc = room.NWCorner;
            if (CheckRoomAreaForEmptyness(room, counterLoc, width, height, true))
            {
                for (int xInc = counterLoc.X; xInc <= counterLoc.X + width; xInc++)
                {
                    for (int yInc = counterLoc.Y; yInc <= counterLoc.Y + height; yInc++)
                    {
                        if ((xInc == counterLoc.X + width && yInc > counterLoc.Y) || (xInc > counterLoc.X && yInc == counterLoc.Y + height))
                        {
                            dmUsableActor newCounter = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_countertop");
                            newCounter.Location.X = xInc;
                            newCounter.Location.Y = yInc;
                            AddObjectToTile(newCounter, GetTile(xInc, yInc));
                        }
                    }
                }

                // The returned spot is one tile in from the corner, where the shopkeeper will be
                // tied. The same offset is added for all four corners.
                counterLoc.X += 1;
                counterLoc.Y += 1;  //get starting point for tying the shopkeeper to the counter
                bSuccess = true;
            }

            if (!bSuccess)
            {
                // counterLoc still holds the NW corner at this point, so this shifts it east by
                // roomWidth - width.
                counterLoc.X += (room.roomWidth - width);
                if (CheckRoomAreaForEmptyness(room, counterLoc, width, height, true))
                {
                    for (int xInc = counterLoc.X; xInc <= counterLoc.X + width; xInc++)
                    {
                        for (int yInc = counterLoc.Y; yInc <= counterLoc.Y + height; yInc++)
                        {
                            if ((xInc == counterLoc.X && yInc > counterLoc.Y) || (xInc < counterLoc.X + width && yInc == counterLoc.Y + height))
                            {
                                dmUsableActor newCounter = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_countertop");
                                newCounter.Location.X = xInc;
                                newCounter.Location.Y = yInc;
                                AddObjectToTile(newCounter, GetTile(xInc, yInc));
                            }
                        }
                    }

                    counterLoc.X += 1;
                    counterLoc.Y += 1;  //get starting point for tying the shopkeeper to the counter
                    bSuccess = true;
                }
            }

            if (!bSuccess)
            {
                // In this attempt, the rectangle ends at room.SECorner.
                counterLoc = room.SECorner;
                counterLoc.X -= width;
                counterLoc.Y -= height;
                if (CheckRoomAreaForEmptyness(room, counterLoc, width, height, true))
                {
                    for (int xInc = counterLoc.X; xInc <= counterLoc.X + width; xInc++)
                    {
                        for (int yInc = counterLoc.Y; yInc <= counterLoc.Y + height; yInc++)
                        {
                            if ((xInc == counterLoc.X && yInc < counterLoc.Y + height) || (xInc < counterLoc.X + width && yInc == counterLoc.Y))
                            {
                                dmUsableActor newCounter = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_countertop");
                                newCounter.Location.X = xInc;
                                newCounter.Location.Y = yInc;
                                AddObjectToTile(newCounter, GetTile(xInc, yInc));
                            }
                        }
                    }

                    counterLoc.X += 1;
                    counterLoc.Y += 1;  //get starting point for tying the shopkeeper to the counter
                    bSuccess = true;
                }
            }

            if (!bSuccess)
            {
                // In this attempt, X comes from the NW corner and the rectangle's bottom edge lies
                // on the SE corner's row.
                counterLoc = room.SECorner;
                counterLoc.X = room.NWCorner.X;
                counterLoc.Y -= height;
                if (CheckRoomAreaForEmptyness(room, counterLoc, width, height, true))
                {
                    for (int xInc = counterLoc.X; xInc <= counterLoc.X + width; xInc++)
                    {
                        for (int yInc = counterLoc.Y; yInc <= counterLoc.Y + height; yInc++)
                        {
                            if ((xInc == counterLoc.X + width && yInc < counterLoc.Y + height) || (xInc > counterLoc.X && yInc == counterLoc.Y))
                            {
                                dmUsableActor newCounter = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_countertop");
                                newCounter.Location.X = xInc;
                                newCounter.Location.Y = yInc;
                                AddObjectToTile(newCounter, GetTile(xInc, yInc));
                            }
                        }
                    }

                    counterLoc.X += 1;
                    counterLoc.Y += 1;  //get starting point for tying the shopkeeper to the counter
                    bSuccess = true;
                }
            }

            if (!bSuccess)
            {
                counterLoc.Invalidate();
                return counterLoc;//Failed to find a suitable wall area to attach a counter to.  Return invalid location
            }


            //If we built this counterloc, set up counter directions to aim at the hookup paint tile
            for (int dummy = 0; dummy < room.tilesInRoom.Count; dummy++)
            {
                // Every countertop in the room is processed, including ones that were there before
                // this call, and each is given the shopkeeper as an owner.
                var testTile = GetTile(room.tilesInRoom[dummy]);
                foreach (dmObject dummy2 in testTile.ContainedObjects())
                {
                    if (dummy2.ArchetypeName == "usable_countertop")
                    {
                        dmUsableActor counter = (dmUsableActor)dummy2;
                        if (shopkeeper != null)
                            counter.actorsWhoOwnMe.Add(shopkeeper);

                        //if the tiles above and below are counters, this is a horizontal run
                        if (IsObjectOfArchetypeInTile(GetTile(testTile.Location.X, testTile.Location.Y - 1), "usable_countertop"))
                        {
                            // Pieces with a counter above get +64; a west neighbour then adds 128
                            // more, or an east neighbour adds 128 and makes the piece face right.
                            // Pieces with a counter only below get +64, plus another 64 for a side
                            // neighbour. Pieces with neither keep the base sprite.
                            counter.sprite.xLoc += 64;
                            if (IsObjectOfArchetypeInTile(GetTile(testTile.Location.X - 1, testTile.Location.Y), "usable_countertop"))
                            {
                                counter.sprite.xLoc += 128;
                            }
                            else if (IsObjectOfArchetypeInTile(GetTile(testTile.Location.X + 1, testTile.Location.Y), "usable_countertop"))
                            {
                                counter.sprite.xLoc += 128;
                                counter.bFacingRight = true;
                            }
                        }
                        else if (IsObjectOfArchetypeInTile(GetTile(testTile.Location.X, testTile.Location.Y + 1), "usable_countertop"))
                        {
                            counter.sprite.xLoc += 64;
                            if (IsObjectOfArchetypeInTile(GetTile(testTile.Location.X - 1, testTile.Location.Y), "usable_countertop"))
                            {
                                counter.sprite.xLoc += 64;
                            }
                            else if (IsObjectOfArchetypeInTile(GetTile(testTile.Location.X + 1, testTile.Location.Y), "usable_countertop"))
                            {
                                counter.sprite.xLoc += 64;
                                counter.bFacingRight = true;
                            }
                        }
                    }
                }
            }

            return counterLoc;
        }

        public bool IsObjectOfArchetypeInTile(WorldTile checkTile, string archetype)
        {
            // Compares each contained object's archetype and returns true on the first match.
            foreach (dmObject dummy in checkTile.ContainedObjects())
            {
                if (dummy.ArchetypeName == archetype)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Casts rays from center for angles 0 to 6.28 radians in steps of fStepValue. For each,
        /// the vector (0, 1) is rotated, scaled by radius, and the line to its end is carved to
        /// floor; the end tile is recorded once in endPoints. fStepValue has to be positive for the
        /// loop to end. A step of 0.5 gives 13 rays, at 0 through 6.0.
        /// </summary>
        public virtual void GenerateCircularArea(WorldTile center, int radius, List<int> endPoints, float fStepValue)
        {
            for (float fDegree = 0.0f; fDegree <= 6.28f; fDegree += fStepValue)
            {
                Vector2 startVector = new Vector2(0.0f, 1.0f);
                startVector = dmUtilities.RotateVector(startVector, fDegree);
                startVector *= radius;
                WorldTile endTile = GetTile((center.Location + startVector));
                // The first ray that ends off the map stops the method, so later angles are not
                // carved.
                if (endTile == null)
                    return;

                ConvertLineToTerrain(center, endTile, TerrainType.TT_FLOOR, 1);
                if (!endPoints.Contains(endTile.iTileID))
                    endPoints.Add(endTile.iTileID);
            }
        }

        /// <summary>
        /// Checks the inclusive rectangle of width + 1 by height + 1 tiles from the given corner.
        /// It fails on door terrain, any door actor, walls when bWallsOk is false, and blocking
        /// actors on non-wall tiles. Actors marked for removal are ignored.
        /// </summary>
        public virtual bool CheckRoomAreaForEmptyness(dmDungeonRoom room, LocValue nwCornerOfRect, int width, int height, bool bWallsOk)
        {
            for (int xInc = nwCornerOfRect.X; xInc <= nwCornerOfRect.X + width; xInc++)
            {
                for (int yInc = nwCornerOfRect.Y; yInc <= nwCornerOfRect.Y + height; yInc++)
                {
                    bool bIsWall = false;
                    if (GetTile(xInc, yInc).iTerrain == TerrainType.TT_WALL)
                    {
                        if (!bWallsOk)
                            return false;
                        bIsWall = true;
                    }

                    if (GetTile(xInc, yInc).iTerrain == TerrainType.TT_DOOR)
                        return false;

                    foreach (dmObject dmObj in GetTile(xInc, yInc).ContainedObjects())
                    {
                        if (!dmObj.bRemove)
                        {
                            if (dmObj is dmDoor)
                                return false;
                            if (!bIsWall && dmObj.bBlockTileEntry)
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Promotes up to iChampionCount creatures from the spawning list. Each attempt picks at
        /// random and retries up to 100 times while the pick is null or already a champion; if none
        /// qualifies, that attempt is skipped. Promotion effort is the larger of the floor threat
        /// and the monster's level, so threat 6 and level 8 give 8. Each champion's room gets a
        /// chest. A single champion and several champions trigger different sense messages.
        /// </summary>
        public virtual void CreateRandomChampions(int iChampionCount)
        {
            if (listOfCreaturesDuringSpawning.Count == 0)
                return;

            // DetermineThreatFromLocation at this level ignores coordinates, so (0, 0) yields the
            // floor's threat.
            int iChampionEffort = DetermineThreatFromLocation(0, 0);
            int numChampionsCreated = 0;

            for (int i = 0; i < iChampionCount; i++)
            {
                //If we have 100 fails, just give up
                int iChkNum = 100;
                int iPtr = dmUtilities.RandomInt() % listOfCreaturesDuringSpawning.Count;
                dmCreature mon = listOfCreaturesDuringSpawning[iPtr];

                while ((mon == null || mon.iChampionTier > 0) && iChkNum > 0) //We can only promote champions with this method
                {
                    iChkNum--;
                    iPtr = dmUtilities.RandomInt() % listOfCreaturesDuringSpawning.Count;
                    mon = listOfCreaturesDuringSpawning[iPtr];
                }

                if (mon != null && mon.iChampionTier <= 0)
                {
                    mon.PromoteToChampion(theGame, true, Math.Max(iChampionEffort, mon.iLevel), this);
                    numChampionsCreated++;

                    WorldTile championTile = GetTile(mon.Location);

                    //Spawn-treasure Reward for champions is no matter what the dungeon treasure rank is, you can get better loot if you fought and won a tougher monster
                    if (championTile != null && championTile.iOwningRoom >= 0)
                    {
                        // The chest goes to a free spot in the champion's room, not on the
                        // champion's tile.
                        dmDungeonRoom theRoom = ListOfRooms[championTile.iOwningRoom];
                        if (theRoom != null)
                            CreateTreasureChestInRoom(theRoom, null, null);
                    }

                    dmUtilities.Halloween_AddHeadsmans(mon.Location, mon.iLevel);


                }
            }
            if (numChampionsCreated == 1)
            {
                AddDungeonSenseMessage("The air is tense with a powerful evil...", dmUtilities.RollDice("20d6"));
            }
            else if (numChampionsCreated > 1)
            {
                AddDungeonSenseMessage("You get the feeling that many particularly dangerous foes are laying in wait...", dmUtilities.RollDice("20d6"));
            }
        }
        /// <summary>
        /// Looks for a room for the dungeon merchant with up to 1000 random draws. A room qualifies
        /// at depth 2 or more, with no purpose, and at least 6 by 6. The room list must not be
        /// empty, since each draw is a remainder of its count. When a room is found, the merchant
        /// and a sense message are added.
        /// </summary>
        public virtual void CreateRandomShopInDungeon(dmGame theGame)
        {

            int iNumTries = 0;
            dmDungeonRoom destRoom = null;

            while (iNumTries < 1000 && destRoom == null)
            {
                int iRoomIdx = dmUtilities.RandomInt() % ListOfRooms.Count;
                dmDungeonRoom testRoom = ListOfRooms[iRoomIdx];

                if (testRoom.iRoomDepthFromEntrance < 2 || testRoom.bHasPurpose)
                    iNumTries++;
                else
                {
                    if (testRoom.roomWidth < 6 || testRoom.roomHeight < 6)
                        iNumTries++;
                    else
                        destRoom = testRoom;
                }
            }

            if (destRoom != null)
            {
                AddDungeonMerchantToRoom(theGame, ref destRoom);
                AddDungeonSenseMessage("The jingle of coins echoes down the halls...", dmUtilities.RollDice("20d6"));
            }

        }

        /// <summary>
        /// Runs at the end of each hero turn. When the countdown reaches zero, it collects
        /// candidate tiles and, if there are any, spawns an encounter on one at random and resets
        /// the countdown. With no candidates, the countdown stays at zero or below, so it tries
        /// again next turn. If 8d8 + 20 is read as dice, it yields 28 to 84, and the floor of 30
        /// lifts only 28 and 29.
        /// </summary>
        public virtual void UpdateWanderingMonsterCheck()
        {
            if (WanderingMonsterRules != EWanderingMonsterRules.yes_wandering_monsters)
                return;
            iTicksTillWanderingMonster--;
            if (iTicksTillWanderingMonster <= 0)
            {
                LocValue heroLoc = theGame.dungeonMans.Location;
                WorldTile heroTile = GetTile(heroLoc);

                // Nothing happens while the hero's tile is null; the countdown stays spent.
                if (heroTile == null)
                    return;

                List<int> tilesInRangeForNewMonster = new List<int>();

                // With the teleport modifier, candidates are the open, unclipped tiles of the 3 by
                // 3 block around and including the hero, and a poof effect marks the spawn.
                bool teleportingMobs = dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_wandering_teleport) > 0;
                if (teleportingMobs == false)
                {
                    // Searches a 120 by 120 square around the hero (maximum excluded). It keeps
                    // explored open tiles the hero can't currently see, outside purpose rooms,
                    // outside the hero's room when its id is above 0, and at least 9 tiles from
                    // the hero and 10 from any up stairway.
                    int minX = heroLoc.X - 60;
                    int maxX = heroLoc.X + 60;
                    int minY = heroLoc.Y - 60;
                    int maxY = heroLoc.Y + 60;

                    for (int x = minX; x < maxX; x++)
                    {
                        for (int y = minY; y < maxY; y++)
                        {
                            WorldTile checkTile = GetTile(x, y);
                            if (checkTile == null)
                                continue;

                            if (checkTile.iOwningRoom >= 0 && ListOfRooms != null && ListOfRooms.Count > 0 && ListOfRooms[checkTile.iOwningRoom].bHasPurpose)
                                continue;
                            if ((checkTile.iOwningRoom > 0) && (checkTile.iOwningRoom == heroTile.iOwningRoom)) //Don't spawn wanderers in the same room as the player...
                                continue;
                            if (checkTile.Location.FlatTileDistanceFrom(heroLoc) < 9) //Don't spawn wanderers within immediate combat range
                                continue;
                            bool bAddTile = true;
                            if (stairsUp != null)
                            {
                                foreach (dmGateway stairs in stairsUp)
                                {
                                    if (stairs.Location.FlatTileDistanceFrom(checkTile.Location) < 10) //Don't spawn Wanderers near exits (just upwards)
                                        bAddTile = false;
                                }
                            }
                            if (!bAddTile)
                                continue;
                            if (checkTile.bHasHeroLOS)
                                continue;
                            if (!checkTile.bExplored)  //make sure at one point the player explored this tile
                                continue;
                            if (checkTile.IsWall())  //Except for teleport, we can only target open terrain (not on walls, trees, arches, etc)
                                continue;
                            tilesInRangeForNewMonster.Add(checkTile.iTileID);
                        }
                    }
                }
                else
                {
                    for (int x = heroLoc.X - 1; x <= heroLoc.X + 1; x++)
                    {
                        for (int y = heroLoc.Y - 1; y <= heroLoc.Y + 1; y++)
                        {
                            WorldTile checkTile = GetTile(x, y);
                            if (checkTile == null || checkTile.bClipped || checkTile.IsWall())
                                continue;

                            tilesInRangeForNewMonster.Add(checkTile.iTileID);
                        }
                    }
                }

                if (tilesInRangeForNewMonster.Count > 0)
                {
                    int idx = dmUtilities.RandomInt() % tilesInRangeForNewMonster.Count;
                    int spawnTileID = tilesInRangeForNewMonster[idx];

                    WorldTile theTile = GetTile(spawnTileID);

                    SpawnWanderingMonsterAtLocation(theTile.Location, theGame);

                    if (teleportingMobs)
                    {
                        dmEmitter poof = theGame.SpawnEmitterFromArchetype("summoning_poof");
                        dmAudio.PlayFX("poof_appear", 0f);

                        poof.Location = theTile.Location;
                    }

                    iTicksTillWanderingMonster = dmUtilities.GetIntValue("8d8 + 20");

                    if (iTicksTillWanderingMonster < 30)
                        iTicksTillWanderingMonster = 30;
                }
            }
        }

        /// <summary>
        /// Returns the archetype template, not a spawned actor, of one random element of this
        /// floor's encounter table. Returns null if the table is missing or the archetype is not a
        /// creature.
        /// </summary>
        public dmCreature GetSpecificCreatureArchetypeFromRandomEncounterForThisFloor()
        {
            string strEncounterTable = dmUtilities.GetEncounterForThisFloor(this, 0, false);

            dmEncounterData encData = (dmEncounterData)theGame.GetNewGenerationDataArchetype(strEncounterTable);

            if (encData == null)
            {
                theGame.AddStringToConsole("^1Missing encounter " + strEncounterTable + "!^7");
                return null;
            }

            int encIndex = dmUtilities.RandomInt() % encData.encounterElements.Count;


            string strArchName = encData.encounterElements[encIndex].monster;

            dmCreature chosenMon = theGame.GetActorArchetype(strArchName) as dmCreature;

            return chosenMon;
        }

        /// <summary>
        /// Spawns a whole encounter on one tile: the first element always, and each later one with
        /// a 30% chance of being skipped. Monsters get gazetteer perks when there is an entry and
        /// are scaled to the threat at that spot. Each has a one-in-two chance to be activated with
        /// no action points, and activated ones within 60 tiles of the hero target it. A missing
        /// archetype logs a warning and stops the remaining elements.
        /// </summary>
        public void SpawnWanderingMonsterAtLocation(LocValue location, dmGame theGame)
        {
            string strEncounterTable = dmUtilities.GetEncounterForThisFloor(this, 0, false);

            dmEncounterData encData = (dmEncounterData)theGame.GetNewGenerationDataArchetype(strEncounterTable);

            if (encData == null)
            {
                theGame.AddStringToConsole("^1Missing encounter " + strEncounterTable + "!^7");
                return;
            }

            for (int i = 0; i < encData.encounterElements.Count; ++i)
            {
                // first monster always spawns; subsequent have a chance to spawn
                if (i > 0 && dmUtilities.RandomDouble() < 0.3)
                    continue;

                dmEncounterElement tableEntry = encData.encounterElements[i];

                dmMonster gfx = (dmMonster)theGame.SpawnActorFromArchetype(tableEntry.monster);
                if (gfx == null)
                {
                    theGame.AddStringToLog("^1WARNING: Tried to spawn a '" + tableEntry.monster + "' from encounter '" + encData.ArchetypeName + "' but there is no such thing.", null, false);
                    return;
                }

                gfx.Location = location;
                if (myGDE != null)
                {
                    myGDE.AddPerksToSpawnedCreature(gfx);
                    gfx.ScaleMonsterToThreatLevel(DetermineThreatFromLocation(location), myGDE.bDungeonHasBeenModdedByAdventureMap);
                }
                else
                    gfx.ScaleMonsterToThreatLevel(DetermineThreatFromLocation(location), false);

                GetTile(location).AddObjectToContainedList(gfx);

                // half chance they'll be "awake" - able to move/act on the hero's turn
                if (dmUtilities.RandomDouble() < 0.5)
                {
                    gfx.bActivated = true;
                    gfx.iCurrentAP = 0;
                    if (gfx.Location.FlatTileDistanceFrom(theGame.dungeonMans.Location) <= 60) gfx.goalObject = theGame.dungeonMans;//instantly turn wanderers towards hero
                }
            }
        }

        public override string GetDescriptionString()
        {
            string strRes = "";

            // Floors 1 to 3 are written out; higher floors use the ordinal helper. Infinite
            // dungeon mode replaces the whole text.
            switch (floorNum)
            {
                case 1: strRes = "The 1st floor of "; break;
                case 2: strRes = "The 2nd floor of "; break;
                case 3: strRes = "The 3rd floor of "; break;
                default: strRes = "Deep in the " + dmUtilities.GetPositionNumStNdRdTh(floorNum) + " floor of "; break;
            }

            if (dmFiniteDungeon.bInfiniteDungeonMode)
            {

                strRes = "Deep in the " + dmUtilities.GetPositionNumStNdRdTh(dmFiniteDungeon.iDungeonFloor) + " plane of ^9Amaranth Pandemonium^7";
                return strRes;
            }

            return strRes + levelName;
        }

        /// <summary>
        /// Checked in order: infinite dungeon mode, a special area name, mountain or outdoor
        /// archetypes shown by level name alone, and finally the name plus basement floor. For
        /// example, floor 3 of "Dank Cave" gives "Dank Cave B3F".
        /// </summary>
        public override string GetAreaStringForTitleBar()
        {
            if (dmFiniteDungeon.bInfiniteDungeonMode)
                return ("Amaranth Pandemonium " + dmFiniteDungeon.iDungeonFloor.ToString());

            if (dunData != null && !String.IsNullOrEmpty(dunData.strSpecialAreaName))
            {
                return dunData.strSpecialAreaName;
            }

            if (dunData.ArchetypeName.Contains("mountain_") || dunData.ArchetypeName.Contains("outdoor_"))
                return levelName;
            return levelName + " B" + this.floorNum.ToString() + "F";
        }

        /// <summary>
        /// Floor 1 leads back to "The Overworld"; floor 4 of "Dank Cave" gives "Dank Cave B3F".
        /// </summary>
        public override string GetNameOfPreviousFloor()
        {
            if (this.floorNum == 1)
                return "The Overworld";

            return (levelName + " B" + (this.floorNum - 1).ToString() + "F");
        }

        /// <summary>
        /// Names floor + 1 of this level.
        /// </summary>
        public override string GetNameOfNextFloor()
        {
            return (levelName + " B" + (this.floorNum + 1).ToString() + "F");
        }

        /// <summary>
        /// Ignores the coordinates. With a gazetteer entry, the threat is base + floor - 1, at
        /// least 1, so base 5 on floor 4 gives 8. At 13 or more, or in a dungeon modded by an
        /// adventure map, it becomes base + floor / 3 instead: base 10 on floor 6 gives 15, which
        /// is replaced by 10 + 2 = 12. The result is also stored in iActualThreat. With no entry,
        /// it returns 1 and leaves iActualThreat alone.
        /// </summary>
        public override int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            if (myGDE == null)
                return 1;

            int theThreat = myGDE.baseThreat + floorNum - 1; //Floor starts at 1 in the gazetteer.
            if (theThreat < 1)
                theThreat = 1;
            if (theThreat >= 13 || myGDE.bDungeonHasBeenModdedByAdventureMap) //If the area's threat is above the cap, or the area is randomly modded, we need to cap it by floors instead of threat
                theThreat = myGDE.baseThreat + (floorNum / 3);                //This may accidently result in some lower deeper areas being overpowered, but we can adjust for that as needed

            iActualThreat = theThreat;
            return theThreat;
        }

        public override void EndOfHeroTurnUpdate()
        {
            // The wandering check runs before the base end-of-turn update.
            UpdateWanderingMonsterCheck();

            base.EndOfHeroTurnUpdate();
        }

        /// <summary>
        /// The coordinates are not used. Every room checks its special conditions against the hero,
        /// and the result is always true.
        /// </summary>
        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            //See if there are any rooms needing special attention based on the heroes' coordinates...

            if (ListOfRooms != null)
            {
                foreach (dmDungeonRoom iRoom in ListOfRooms)
                {
                    iRoom.CheckSpecialConditionsBasedOnHeroPosition(this, theGame.dungeonMans);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when there is no gazetteer entry or no boss name is set.
        /// </summary>
        public override string GetTrueBossName()
        {
            if (myGDE == null)
                return null;
            if (!String.IsNullOrEmpty(myGDE.strNameOfDungeonBoss))
                return myGDE.strNameOfDungeonBoss;
            return null;
        }

        /// <summary>
        /// Builds the death text, checking in order: infinite dungeon mode, no killer, then a
        /// self-inflicted death. Otherwise, monster killers that are not bosses, champions or
        /// overseers get a generated name. Gazetteer ids strictly between 20000 and 30000, and ids
        /// 30000 to 30199, get fixed texts. Any other death gives the floor and killer, followed by
        /// either the boss lineage with a title for each defeated hero, the overseer text, or the
        /// leaderless-throne text.
        /// </summary>
        public virtual string GenerateEpitaphBasedOnDungeonDeath(dmHero victim, dmActor killer)
        {
            dmUtilities.GenerateRIPData(victim, killer);


            if (dmFiniteDungeon.bInfiniteDungeonMode)
            {
                return "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName + ", on the " + dmUtilities.GetPositionNumStNdRdTh(dmFiniteDungeon.iDungeonFloor) + " plane of Amaranth Pandemonium. Lost forever to the void, but remembered for all time at the Dungeonmans Academy.";
            }

            if (killer == null) //This person died to some kind of area Kill_Me_Now actor, like lava or something
                return "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName + ", on floor " + this.floorNum.ToString() + " of " + theGame.theCurrentLevel.levelName + ". \n\n Slain by forces unknown!";

            if (victim == killer) //If the person killed themselves from something they did
                return "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName + ", on floor " + this.floorNum.ToString() + " of " + theGame.theCurrentLevel.levelName + ", face frozen in a death mask of shock and betrayal.";

            if (killer is dmMonster)
            {
                dmMonster theMon = (dmMonster)killer;
                if (!theMon.bIsBossMonster && theMon.iChampionTier == 0 && !dmUtilities.IsOverseerMonster(theMon))
                    theMon.GenerateAndAssignName();
            }

            if (this.myGDE.id > 20000 && this.myGDE.id < 30000)
            {
                return "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName + ", bested by ^1" + killer.Name + "^7 and dragged screaming into an eternal sunless hell for the amusement of the terrible ^9Dread Cyriro^7. Unfortunate!";
            }

            if (this.myGDE.id >= 30000 && this.myGDE.id <= 30199)
            {
                return "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName + ", bested by ^1" + killer.Name + "^7, another victim of the terrible machine of evil that is The Mountain Fortress. ";
            }

            string rval;
            //Else, they did something like step on a trap, and were killed by a monster
            rval = "And so ends the journey of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName + ", on floor " + this.floorNum.ToString() + " of " + theGame.theCurrentLevel.levelName + ". ";

            //Put in the details about what killed them - who they were, what was special about them, etc
            rval += "\n\n Defeated by ^1" + killer.Name + "^7, ";

            // The lineage is used only when the dungeon already has defeated heroes and a boss
            // name.
            int iNumDefeatedDungeonmans = myGDE.NumDefeatedDungeonmens();
            if (iNumDefeatedDungeonmans > 0 && !String.IsNullOrEmpty(myGDE.strNameOfDungeonBoss))
            {
                if (killer.Name == myGDE.strNameOfDungeonBoss)
                {
                    rval += "who is also known as ";
                }
                else
                {
                    rval += "who is a minion of the great ^1" + myGDE.strNameOfDungeonBoss + "^7, ";
                }

                string[] theCreatures = new string[1];
                // Titles are joined with ", " and with ", and " before the last one. Three titles
                // give "A, B, and C"; two give "A, and B".
                for (int i = 0; i < iNumDefeatedDungeonmans; i++)
                {
                    theCreatures[0] = myGDE.GetDefeatedDungeonmansByIdx(i);
                    string optArc = ", ";
                    if (i == 0)
                        optArc = "";
                    else if (i == iNumDefeatedDungeonmans - 1)
                        optArc = ", and ";

                    rval += optArc + dmUtilities.GetTableEntry("boss_titles_for_hero_kills", i, theCreatures);
                }
                rval += ". Will any Academy graduate be able to stop ^1" + myGDE.strNameOfDungeonBoss + "'s^7 reign of terror and avenge [his] fallen comrades?";

            }
            else if (dmUtilities.IsOverseerMonster(killer))
            {
                rval += "carefully placed by powers long forgotten in order to murder those who were not Careful, Cautious, and On Guard.";
            }
            else
            {
                rval += "who now claims the throne of this leaderless dungeon, uniting the forces of evil with a tremendous show of Dungeonmans-slaying power.";
            }


            return rval;
        }
        /// <summary>
        /// Records a hero's death in the gazetteer. In infinite dungeon mode, the record gets the
        /// plane floor, entry id 999999 and dead-and-buried status, plus the epitaph, and nothing
        /// else happens. Otherwise it records the floor and entry id and marks the dungeon
        /// unavenged unless the hero was already dead and forgotten. A qualifying killer may then
        /// claim the dungeon as its boss.
        /// </summary>
        public override void HandleDeadHero(dmHero victim, dmActor killer)
        {
            RecordOfPlayerCharacter RECORD2 = dmGazetteer.GetRecordOfPlayerCharacter(victim.Name, false);

            if (dmFiniteDungeon.bInfiniteDungeonMode)
            {
                theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath(victim, killer);

                RECORD2.iDeathLocation_Floor = dmFiniteDungeon.iDungeonFloor;
                RECORD2.iDeathLocation_GDE_ID = 999999;
                RECORD2.bIsAlive = false;
                RECORD2.careerStatus = HeroCareerStatus.dead_and_buried;

                return;
            }

            RECORD2.iDeathLocation_Floor = this.floorNum;
            RECORD2.iDeathLocation_GDE_ID = myGDE.id;
            if (RECORD2.careerStatus != HeroCareerStatus.dead_and_forgotten) //If they're not already dead and forgotten, they're unavenged now...
                myGDE.status = LocationStatus.unavenged;

            //If the dungeonMans was killed by a trap or something, or they killed themself, the dungeon is still available for somebody else to claim a boss for it...
            if (victim != killer && killer != null && killer.ShouldReactToKillingHero(victim))
            {
                // ShouldReactToKillingHero must be true only for dmMonster killers, or this cast
                // throws. A claim also needs the area to allow boss claiming, the entry to be
                // still claimable, and the hero to have no boss engagement.
                dmMonster theMonster = (dmMonster)killer;
                //If the dungeon still allows boss claiming, and hasn't claimed one yet, the killer of this dungeonMans becomes that boss!
                if (dunData.bAllowBossClaiming && myGDE.bCanBeClaimedByDmansKiller && victim.engagedWithBosses == 0)
                {
                    // The boss name and archetype are stored and claiming is closed, so later
                    // deaths cannot claim the dungeon again.
                    myGDE.strNameOfDungeonBoss = theMonster.GenerateAndAssignName();
                    myGDE.strArchetypeOfDungeonBoss = theMonster.ArchetypeName;
                    myGDE.bCanBeClaimedByDmansKiller = false;

                    //When claiming a boss, remove any bosses previously in this dungeon
                    if (ListOfRooms != null)
                    {
                        // Every boss arena's boss is removed unless it is the killer, which leaves
                        // the killer as the only boss.
                        foreach (dmDungeonRoom room in ListOfRooms)
                        {
                            if (room is dmRoom_BossArena)
                            {
                                dmRoom_BossArena arena = (dmRoom_BossArena)room;
                                if (arena.bossCreature != null && arena.bossCreature != killer)
                                    arena.bossCreature.RemoveMeFromGame(theGame);
                            }
                        }
                    }

                    theMonster.PromoteToBossMonster(this, 0f);
                }
            }

            // The epitaph is built after any claim, so it uses the new boss name, and before this
            // hero joins the defeated list, so the lineage lists only earlier victims.
            theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath(victim, killer);

            myGDE.AddDefeatedDungeonmansToList(victim);               //Add this new dead to the list, which changes who is listed as being at the shrine, and what the epitaph is upon death
        }
        public override int GetSightRadiusForMapType()
        {
            // Fixed sight radius for dungeon floors.
            return 8;
        }
        public virtual bool AreaHasStairs()
        {
            return true;
        }
        /// <summary>
        /// Starts the battle in every boss arena on the floor, whichever boss saw the player.
        /// </summary>
        public override void BossHasSightedPlayer(dmMonster boss)
        {
            if (ListOfRooms != null)
            {
                foreach (dmDungeonRoom room in ListOfRooms)
                {
                    if (room is dmRoom_BossArena)
                    {
                        ((dmRoom_BossArena)room).StartBossBattle(this);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook at this level, as is OnMonsterKilled below.
        /// </summary>
        public virtual void OnBossKilled(dmMonster boss)
        {
        }
        public virtual void OnMonsterKilled(dmMonster foe)
        {
        }

        /// <summary>
        /// Collects hallway tiles with exactly one open neighbour by NumAdjacentOpenTiles' rules,
        /// without counting blocking objects.
        /// </summary>
        public List<int> GetDeadEndHallways()
        {
            List<int> retList = new List<int>();
            foreach (WorldTile wt in worldTileData)
            {
                if (wt == null || wt.iTerrain != TerrainType.TT_HALLWAY)
                    continue;
                if (NumAdjacentOpenTiles(wt) == 1)
                    retList.Add(wt.iTileID);
            }
            return retList;
        }
        /// <summary>
        /// Counts open neighbours in every compass direction and stops at the second, so it answers
        /// whether exactly one exists. Unlike NumAdjacentOpenTiles, it does not exclude expansion
        /// seeds, mountains or water.
        /// </summary>
        public bool HasOneAdjacentEmptyTile(WorldTile wt)
        {
            int iNumAdjacentOpen = 0;

            for (var i = CompassDirection.CD_N; i < CompassDirection.CD_NumDirs; i++)
            {
                WorldTile neighbor = GetTileNeighbor(wt, i);

                if (neighbor == null)
                    continue;
                if (neighbor.bClipped || neighbor.IsFence() || neighbor.IsWall())
                    continue;

                iNumAdjacentOpen++;
                if (iNumAdjacentOpen > 1)
                    return false;
            }

            return iNumAdjacentOpen == 1;
        }
        /// <summary>
        /// Counts neighbours in every compass direction that are not null, clipped, fence, wall,
        /// expansion seed, mountain, forest-mountain or water. With bCheckBlockingObjects, a
        /// neighbour holding a blocking actor is not counted either.
        /// </summary>
        public int NumAdjacentOpenTiles(WorldTile wt, bool bCheckBlockingObjects = false)
        {
            int iNumAdjacentOpen = 0;

            for (var i = CompassDirection.CD_N; i < CompassDirection.CD_NumDirs; i++)
            {
                WorldTile neighbor = GetTileNeighbor(wt, i);

                if (neighbor == null)
                    continue;
                if ((neighbor.bClipped) || (neighbor.IsFence()) || (neighbor.IsWall()))
                    continue;

                // we only really need to check for these special terrains since portals / gateways are placed on "default" terrain
                if ((neighbor.iTerrain == TerrainType.TT_DUNGEON_EXPANSION_SEED) || (neighbor.iTerrain == TerrainType.TT_MOUNTAIN) ||
                    (neighbor.iTerrain == TerrainType.TT_FORESTMOUNTAIN) || (neighbor.iTerrain == TerrainType.TT_WATER))
                    continue;

                if (bCheckBlockingObjects && neighbor.ContainedObjects().Any(a => a.bBlockTileEntry == true))
                    continue;

                iNumAdjacentOpen++;
            }
            return iNumAdjacentOpen;
        }

        /// <summary>
        /// Places an armor rack on a 1d10 roll of 1 to 5 and a weapon rack on 6 to 10, each with
        /// its generic table and 1d3 items. Clipped, wall or null tiles give null. Rank is the
        /// threat at the rack's location plus iThreatBonus, so threat 4 with a bonus of 2 gives 6.
        /// </summary>
        public virtual dmActor PlaceGearRack(int x, int y, int iChance, int iThreatBonus)
        {
            dmGame theGame = dmUtilities.theGame;
            WorldTile checkTile = GetTile(x, y);
            if (checkTile == null || checkTile.bClipped || checkTile.IsWall())
                return null;

            dmContainer newRack;
            int mn = dmUtilities.RollDice("1d10");
            if (mn <= 5)
            {
                newRack = (dmContainer)theGame.SpawnActorFromArchetype("new_container_armor_rack");
                newRack.treasureTable = "generic_armor_rack_table";
            }
            else
            {
                newRack = (dmContainer)theGame.SpawnActorFromArchetype("new_container_weapon_rack");
                newRack.treasureTable = "generic_weapon_rack_table";
            }
            newRack.numItems = dmUtilities.RollDice("1d3");


            AddObjectToTile(newRack, checkTile);


            newRack.iTreasureRank = this.DetermineThreatFromLocation(newRack.Location) + iThreatBonus;
            return newRack;
        }
    }
}
