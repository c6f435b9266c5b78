/*
 * Builds and runs special dungeon rooms: a walled boss arena, a warlord variant for tower levels,
 * a bookshelf library and a two-boss final chamber. Level generation calls CreateSpecialRoomType
 * to lay terrain and spawn actors. Afterwards CheckSpecialConditionsBasedOnHeroPosition is called
 * with the hero, starting the fight when the hero stands inside rectBossAnnounceTrigger and
 * calling BossDefeated once the tracked boss is gone. The battle flags, bossCreature and bossID
 * are shared by these steps and by the subclasses. Saving writes a subclass's fields before its
 * base's, ReadFromBinaryFile reads them back in that same order, and PostLoadCleanup turns the
 * saved actor ids back into references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using dmActorStateID = DungeonMans.EActorState;
using dmTerrainType = DungeonMans.TerrainType;

namespace DungeonMans
{
    // ***********************************************************************
    //  BOSS BATTLE ARENA
    // ***********************************************************************
    #region Boss Arena

    /// <summary>
    /// An area with one entrance that summons a boss. Stronger boss used for purple % tower
    /// </summary>
    public class dmRoom_BossArena : dmDungeonRoom
    {
        /// <summary>
        /// Set by StartBossBattle; once true, the position check no longer starts the battle, so
        /// the taunt and music play once.
        /// </summary>
        public bool bBossAnnouncementMade;
        /// <summary>
        /// True from the start of the battle until BossDefeated clears it; while it is set, the
        /// position check keeps testing the boss's health. It is set even when
        /// bArenaNeedsToLockDoors is false.
        /// </summary>
        public bool bArenaDoorsLocked;
        public bool bFightIsOn; // The boss battle will start when the hero comes in range (boss taunts), and then stop when the boss is dead
        /// <summary>
        /// World tile coordinates; Rectangle.Contains excludes the right and bottom edges, so the
        /// last covered column is X + Width - 1.
        /// </summary>
        public Rectangle rectBossAnnounceTrigger; // Most of the boss arena - once the hero's standing in is, boss should taunt
        public dmMonster bossCreature;
        /// <summary>
        /// Actor id kept so the boss survives a save; 0 stands for no boss and is skipped by
        /// PostLoadCleanup.
        /// </summary>
        public int bossID;
        /// <summary>
        /// Tile whose dmDoor objects get closed when the fight starts and unlocked and opened on
        /// victory.
        /// </summary>
        public LocValue doorLocation;
        /// <summary>
        /// Kept so the boss can be regenerated at the same tile, and used as the preferred portal
        /// spot.
        /// </summary>
        public LocValue bossSpawnLocation;
        /// <summary>
        /// When false, StartBossBattle and BossDefeated leave the doors on doorLocation alone.
        /// </summary>
        public bool bArenaNeedsToLockDoors;
        /// <summary>
        /// Archetype written into the level data before regenerating a boss that StartBossBattle
        /// finds missing.
        /// </summary>
        public string defaultBossArchetype;

        /// <summary>
        /// base.init runs first so the flags below override whatever the base room sets.
        /// </summary>
        protected override void init()
        {
            base.init();

            bRoomHasAmbientLight = true;
            bHasPurpose = true; // Hack! Having a "room purpose" prevents the dungeon from murdering this room!
            bForbidStairs = true;
            strClassNameForSaving = "dmRoom_BossArena";
            bArenaNeedsToLockDoors = true;
            defaultBossArchetype = "scrobold_berserker";
        }

        /// <summary>
        /// Subclasses override this to pick different boss music; StartBossBattle plays the result.
        /// </summary>
        public virtual TrackListing GetBossTrack()
        {
            return TrackListing.boss_01;
        }

        /// <summary>
        /// Create a boss arena (basically a big empty room, with some support pillars
        /// </summary>
        /// <param name="owningLevel"></param>
        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {
            // For a non-negative roll and a 100-wide world the modulus is 65, so upperLeftX falls
            // in 10..74 and lowerRightX in 34..98.
            int upperLeftX = 10 + ((dmUtilities.RandomInt() % (iWorldSizeX - 35)));
            // The Y origin falls in [5, iWorldSizeY - 26], so the 11-tile-tall arena stays above
            // the bottom edge.
            int upperLeftY = 5 + ((dmUtilities.RandomInt() % (iWorldSizeY - 30)));
            // Both corners are inclusive, making the arena 25 tiles wide and 11 tall.
            int lowerRightX = upperLeftX + 24;
            int lowerRightY = upperLeftY + 10;

            for (int i = upperLeftX; i <= lowerRightX; i++)
            {
                for (int j = upperLeftY; j <= lowerRightY; j++)
                {
                    WorldTile curTile = owningLevel.GetTile(i, j);
                    // Every tile in the box becomes floor, joins tilesInRoom and is claimed by
                    // this room before walls and openings are chosen.
                    owningLevel.ChangeTileToArchetype(ref curTile, dmTerrainType.TT_FLOOR, true);
                    tilesInRoom.Add(curTile.iTileID);
                    curTile.iOwningRoom = iRoomID;

                    // Create an encampment exterior perimiter wall for the whole thing
                    if ((i == upperLeftX) || (i == lowerRightX) || (j == upperLeftY) || (j == lowerRightY))
                    {
                        owningLevel.ChangeTileToArchetype(ref curTile, dmTerrainType.TT_WALL, true);
                    }

                    // Rows +4 to +6 of the west wall form a three-tile opening; each tile is an
                    // expansion seed where the level can connect corridors.
                    if (j >= upperLeftY + 4 && j <= upperLeftY + 6 && i == upperLeftX)
                    {
                        // Written straight to iTerrain, replacing the wall archetype just applied
                        // to this perimeter tile.
                        curTile.iTerrain = dmTerrainType.TT_DUNGEON_BASE;
                        owningLevel.MarkAsExpansionSeed(i, j, iRoomID);

                        // Create the door out
                        if (j == upperLeftY + 5)
                        {
                            doorLocation = new LocValue(i, j);
                        }
                    }
                }
            }

            //Add some pillars
            owningLevel.ChangeTileToArchetype(upperLeftX + 20 + (upperLeftY + 4) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            // Tiles are addressed by flat index x + y * WorldSizeX; these three calls raise a wall
            // segment at column +20, rows +4 to +6, facing the west opening.
            owningLevel.ChangeTileToArchetype(upperLeftX + 20 + (upperLeftY + 5) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(upperLeftX + 20 + (upperLeftY + 6) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);

            // Pillars at columns +4, +8 and +12, on rows +2 and +7, two tiles in from the north
            // and south walls.
            owningLevel.ChangeTileToArchetype(upperLeftX + 4 + (upperLeftY + 2) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(upperLeftX + 4 + (upperLeftY + 7) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(upperLeftX + 8 + (upperLeftY + 2) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(upperLeftX + 8 + (upperLeftY + 7) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(upperLeftX + 12 + (upperLeftY + 2) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(upperLeftX + 12 + (upperLeftY + 7) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(upperLeftX + 12 + (upperLeftY + 2) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(upperLeftX + 12 + (upperLeftY + 7) * owningLevel.WorldSizeX, dmTerrainType.TT_WALL, true);

            // Covers columns +2 to +24 and rows +1 to +9, so a hero entering at the doorway column
            // and stepping to column +1 does not yet trigger the fight; the next step east does.
            rectBossAnnounceTrigger = new Rectangle(upperLeftX + 2, upperLeftY + 1, 23, 9);
            // NWCorner must be set before GenerateBoss, because the boss position is taken from
            // it.
            NWCorner = new LocValue( upperLeftX, upperLeftY );
            // The boss stands at offset (11, 5), near the middle of the arena on the doorway's
            // row.
            GenerateBoss(owningLevel, new LocValue(NWCorner.X + 11, NWCorner.Y + 5));
            // Runs after the boss is placed on its tile.
            GenerateBossPosse(owningLevel);

            // Carve it out
            for (int t = 0; t < tilesInRoom.Count; t++)
            {
                // Runs last, so the flag covers every tile of the room, walls and doorway
                // included.
                owningLevel.GetTile(tilesInRoom[t]).bNotFreeSpaceOrStairs = true;
            }
        }

        /// <summary>
        /// Places four encounters in this room through the shared encounter helper.
        /// </summary>
        private void GenerateBossPosse(dmDungeonLevel owningLevel)
        {
            dmUtilities.PlaceEncounterInThisRoom(this, owningLevel, owningLevel.myGDE, null, true);
            dmUtilities.PlaceEncounterInThisRoom(this, owningLevel, owningLevel.myGDE, null, true);
            dmUtilities.PlaceEncounterInThisRoom(this, owningLevel, owningLevel.myGDE, null, true);
            dmUtilities.PlaceEncounterInThisRoom(this, owningLevel, owningLevel.myGDE, null, true);
        }

        /// <summary>
        /// Chooses an archetype, spawns and promotes the boss, stores its name and archetype back
        /// into the level data, and puts it on its tile.
        /// </summary>
        protected virtual void GenerateBoss(dmDungeonLevel owningLevel, LocValue bossloc)
        {
            string bossName = owningLevel.myGDE.strNameOfDungeonBoss;
            string bossArchetype = owningLevel.myGDE.strArchetypeOfDungeonBoss; // Using <archetype="name"> as an <overworld_location> tag
            // With no stored archetype, one is drawn from the generic boss table using the threat
            // at tile (0, 0).
            if (bossArchetype == null || bossArchetype == "")
            {
                bossArchetype = dmUtilities.GetTableEntry("generic_humanoid_boss", owningLevel.DetermineThreatFromLocation(0, 0));   // Using the [threat]
            }
            bossSpawnLocation = bossloc;
            this.bossCreature = (dmMonster)dmUtilities.theGame.SpawnActorFromArchetype(bossArchetype);

            // If the spawn call returned null, a plain archetype stands in at one level above the
            // hero.
            if (bossCreature == null)
            { 
                // Fallback
                bossArchetype = "scrobold_normal";
                bossCreature = (dmMonster)dmUtilities.theGame.SpawnActorFromArchetype(bossArchetype);
                bossCreature.iLevel = dmUtilities.theGame.dungeonMans.iLevel + 1; // Worst case scenario
            }
            this.bossCreature.Location = bossloc;
            
            // Decided before promotion: only when no name is stored does PromoteToChampion get
            // asked to generate one.
            bool bGenerateName = string.IsNullOrEmpty(bossName);
            owningLevel.myGDE.AddPerksToSpawnedCreature(bossCreature);

            // Threat scaling happens only in dungeons modified by the adventure map.
            if (owningLevel.myGDE.bDungeonHasBeenModdedByAdventureMap)
            {
                bossCreature.ScaleMonsterToThreatLevel(owningLevel.DetermineThreatFromLocation(bossloc));
            }
            // The champion level is at least 3: a level 1 boss is promoted at 3, a level 5 boss at
            // 6.
            int iPromotionLevel = Math.Max(bossCreature.iLevel + 1, 3);
            bossCreature.PromoteToChampion(dmUtilities.theGame, bGenerateName, iPromotionLevel, owningLevel); // This is where the boss's level is determined

            // A stored name replaces whatever name promotion produced.
            if (!bGenerateName)
                bossCreature.Name = bossName;

            // Writing these back makes the level data remember the boss, so a later GenerateBoss
            // call reuses the same name.
            owningLevel.myGDE.strNameOfDungeonBoss = this.bossCreature.Name;
            owningLevel.myGDE.strArchetypeOfDungeonBoss = bossArchetype;
            bossCreature.PromoteToBossMonster(owningLevel);
            bossCreature.iBossTreasureRank = 1;

            owningLevel.AddObjectToTile(this.bossCreature, this.bossCreature.Location.X, this.bossCreature.Location.Y);
            // Taken after the boss is added to the level so the saved id matches the placed actor.
            bossID = this.bossCreature.m_id;
        }

        /// <summary>
        /// Field order here must match ReadFromBinaryFile exactly: three flags, boss id, trigger
        /// rectangle, door, spawn point, then the base room.
        /// </summary>
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            w.Write(bBossAnnouncementMade);
            w.Write(bArenaDoorsLocked);
            w.Write(bFightIsOn);
            // A missing boss is saved as id 0.
            if (this.bossCreature != null)
                w.Write(bossCreature.m_id);
            else
                w.Write((int)0);

            w.Write(rectBossAnnounceTrigger.X);
            w.Write(rectBossAnnounceTrigger.Y);
            w.Write(rectBossAnnounceTrigger.Width);
            w.Write(rectBossAnnounceTrigger.Height);
            w.Write(doorLocation.X);
            w.Write(doorLocation.Y);

            w.Write(bossSpawnLocation.X);
            w.Write(bossSpawnLocation.Y);

            // The base room data follows this class's fields in the stream.
            base.WriteToBinaryFile(ref w);
        }

        /// <summary>
        /// Reads the same sequence WriteToBinaryFile writes; only the id is restored here, and
        /// bossCreature is linked later.
        /// </summary>
        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
        {
            bBossAnnouncementMade = r.ReadBoolean();
            bArenaDoorsLocked = r.ReadBoolean();
            bFightIsOn = r.ReadBoolean();
            // Resolved into bossCreature by PostLoadCleanup, once all actors exist.
            bossID = r.ReadInt32();
            
            rectBossAnnounceTrigger = new Rectangle();
            rectBossAnnounceTrigger.X = r.ReadInt32();
            rectBossAnnounceTrigger.Y = r.ReadInt32();
            rectBossAnnounceTrigger.Width = r.ReadInt32();
            rectBossAnnounceTrigger.Height = r.ReadInt32();
            doorLocation = new LocValue(r.ReadInt32(), r.ReadInt32());

            bossSpawnLocation = new LocValue(r.ReadInt32(), r.ReadInt32());

            base.ReadFromBinaryFile(ref r, theGame, owningLevel, roomID);
        }

        /// <summary>
        /// base.PostLoadCleanup runs first; then a non-zero bossID is turned back into the boss
        /// reference.
        /// </summary>
        public override void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
            base.PostLoadCleanup(owningLevel);
            if (this.bossID != 0)
                this.bossCreature = (dmMonster)dmUtilities.GetGameActorByID(this.bossID);
        }

        
        /// <summary>
        /// BEGIN THE BATTLE!
        /// </summary>
        public virtual void StartBossBattle(dmDungeonLevel owningLevel)
        {
            // && binds tighter than ||, so this returns when the fight is already on, or when a
            // boss exists but is dead or removed; a null boss falls through and is regenerated.
            if (this.bFightIsOn || bossCreature != null && (bossCreature.bRemove || bossCreature.bDead))
            {
                // Try to fight the same boss more than once, nice try, ya goof! >_<
                return;
            }

            // For example when the saved id was 0 or did not resolve: a boss of
            // defaultBossArchetype is made at the stored spawn point.
            if (bossCreature == null)
            {
                owningLevel.myGDE.strArchetypeOfDungeonBoss = defaultBossArchetype;
                GenerateBoss(owningLevel, bossSpawnLocation);
            }

            // The guard above keeps this count from rising twice for one battle.
            owningLevel.theGame.dungeonMans.engagedWithBosses++;

            this.bBossAnnouncementMade = true;
            this.bArenaDoorsLocked = true;
            // bFightIsOn is never cleared here or in BossDefeated, so after victory the guard
            // above blocks a second battle.
            this.bFightIsOn = true;

            // The exact-type test below skips subclasses of dmDoor, and TryCloseDoor is given the
            // boss.
            if (bArenaNeedsToLockDoors)
            {
                foreach (dmObject o in owningLevel.GetTile(doorLocation).ContainedObjects())
                {
                    if (o.GetType() == typeof(dmDoor)) 
                    { 
                        ((dmDoor)o).TryCloseDoor(bossCreature); // DO LOCK THE DOOR!
                    }
                }
            }

            // Any playing audio stops before the boss track starts.
            dmAudio.StopEverything();
            dmAudio.PlayTrack(GetBossTrack());

            // A boss whose taunt was already shown at creation carries this script variable and
            // skips the regular banter.
            if(bossCreature.GetScriptVar_String("do_special_banter") != "true")
            {

                // Banter! Get the banter thing, going if you have it
                string table_to_use = bossCreature.GetScriptVar("boss_banter_id");
                // The boss_banter_id script variable takes precedence; otherwise the creature's
                // banter tag names the tables.
                if (string.IsNullOrEmpty(table_to_use))
                {
                    table_to_use = bossCreature.strBanterTag;
                }
                // With tag "orc", the tables are "orc_boss_banter_table" and
                // "orc_boss_response_table"; an empty table leaves the default strings below.
                int iMaxTableSize = dmUtilities.GetNumberOfTableEntries(table_to_use + "_boss_banter_table");

                string strTaunt = "Default boss taunt string!";
                string strResponse = "Default response! Take that!";
                if (iMaxTableSize > 0)
                {
                    // One roll indexes both tables, so a taunt is matched by the reply on the same
                    // row: with 4 entries and a roll of 3, row 3 of each.
                    int throw1 = dmUtilities.RollDice("1d" + iMaxTableSize);
                    strTaunt = dmUtilities.GetTableEntry(table_to_use + "_boss_banter_table", throw1);
                    strResponse = dmUtilities.GetTableEntry(table_to_use + "_boss_response_table", throw1);
                }

                // Single-response dialog spoken by the boss.
                dmDialogBox boss_banter_box = new dmDialogBox();
                boss_banter_box.strDialogText = strTaunt;
                boss_banter_box.dialogInstigator = bossCreature;
                boss_banter_box.iNumResponses = 1;
                boss_banter_box.dialogResponses[0] = strResponse;
                dmUtilities.theGame.SpawnDialog(boss_banter_box, 0);
            }
        }

        /// <summary>
        /// THEY DID IT - THEY FINALLY DID IT!
        /// </summary>
        public virtual void BossDefeated(dmDungeonLevel owningLevel, dmHero hero)
        {
            // Called from the position check once the boss is gone; clearing bArenaDoorsLocked
            // stops that check from calling it again.
            dmGame game = dmUtilities.theGame;
            this.bArenaDoorsLocked = false;

            // Doors are unlocked and opened only if this room locked them.
            if(bArenaNeedsToLockDoors)
            {
                // Unlock doors
                foreach (dmObject o in owningLevel.GetTile(doorLocation).ContainedObjects())
                {
                    if (o.GetType() == typeof(dmDoor))
                    {
                        dmDoor asDoor = (dmDoor)o;
                        asDoor.bLocked = false;
                        asDoor.SetOpenDoor();
                    }
                }
            }

            //Open the victory portal!
            dmGateway portal = (dmGateway)game.SpawnActorFromArchetype("post_boss_portal");
            // The portal returns the hero to the overworld.
            portal.bSendToOverworld = true;

            // The portal goes on the boss spawn tile when it is valid and within 10 tiles of the
            // hero; a hero 12 tiles away instead gets a clear space next to them.
            if (bossSpawnLocation.IsValid() && bossSpawnLocation.FlatTileDistanceFrom(hero.Location) <= 10)
            {
                portal.Location = bossSpawnLocation;
            } else
            {
                portal.Location = owningLevel.FindClearSpaceAdjacentTo(hero.Location);
            }

            // Remove whatever is on the tile from the game, since ... sure.
            List<dmActor> removeThese = new List<dmActor>();
            // Blocking actors on the portal tile are removed, but creatures stay.
            foreach (dmActor obj in owningLevel.GetTile(portal.Location).ContainedObjects())
            {
                if (obj != null && !(obj is dmCreature) && obj.bBlockTileEntry)
                {
                    removeThese.Add(obj);
                }

            }
            // Removal happens in a second loop, so RemoveMeFromGame is not called while
            // ContainedObjects is being enumerated.
            foreach(dmActor remove_this in removeThese)
            {
                remove_this.RemoveMeFromGame(game);
            }

            // Activate the gateway as a level exit
            owningLevel.AddObjectToTile(portal, portal.Location.X, portal.Location.Y);
        }

        /// <summary>
        /// Runs the whole battle from the hero's position: the trigger starts the fight, and the
        /// boss's health ends it.
        /// </summary>
        public override void CheckSpecialConditionsBasedOnHeroPosition(dmDungeonLevel owningLevel, dmHero hero)
        {
            dmGame game = dmUtilities.theGame;

            // Converts the hero's tile to a Point because Rectangle.Contains works on Points.
            if (!this.bBossAnnouncementMade && this.rectBossAnnounceTrigger.Contains(new Point(hero.Location.X, hero.Location.Y)))
            {
                StartBossBattle(owningLevel);
            }

            // A null boss or health at or below 0 counts as a win.
            if (this.bArenaDoorsLocked)
            {
                if (bossCreature == null || bossCreature.health <= 0)
                {
                    BossDefeated(owningLevel, hero);
                }
            }
        }

    }

    /// <summary>
    /// Boss for the purple % tower
    /// </summary>
    public class dmRoom_TowerBossArena : dmRoom_BossArena
    {
        /// <summary>
        /// Same arena logic, but without doors to lock and with a warlord as the default boss.
        /// </summary>
        protected override void init()
        {
            base.init();

            bRoomHasAmbientLight = true;
            strClassNameForSaving = "dmRoom_TowerBossArena";
            // The tower arena has no door; doorLocation is never set here, so the door code must
            // stay disabled.
            bArenaNeedsToLockDoors = false;
            defaultBossArchetype = "warlord_conqueror";
        }

        public override TrackListing GetBossTrack()
        {
            return TrackListing.boss_big;
        }

        /// <summary>
        /// No terrain is carved and no posse is placed; only the trigger and the boss are set up.
        /// </summary>
        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {
            // Covers tiles 0..99 on both axes, so on a level that size any hero position starts
            // the battle.
            rectBossAnnounceTrigger = new Rectangle(0, 0, 100, 100);
            // The boss is placed at the fixed tile (49, 47).
            GenerateBoss(owningLevel, new LocValue(49, 47));
        }

        /// <summary>
        /// Picks a warlord archetype and threat, builds the boss, applies the modifiers from
        /// dmPay2Lose and possibly a weapon-based taunt and buff.
        /// </summary>
        protected override void GenerateBoss(dmDungeonLevel owningLevel, LocValue bossloc)
        {
            dmGame game = dmUtilities.theGame;
            string bossName = owningLevel.myGDE.strNameOfDungeonBoss;
            string bossArchetype = owningLevel.myGDE.strArchetypeOfDungeonBoss; // Using <archetype="name"> as an <overworld_location> tag
            // Default threat is two above the hero's level; the purple plot tower lowers it to one
            // below.
            int iThreat = game.dungeonMans.iLevel + 2; // Default

            if (owningLevel.dunData.ArchetypeName == "purple_plot_tower_dungeon_data")
            {
                bossArchetype = "warlord_sorceror_purple";
                bossName = "Warlord Ganamat, Corrupted Fool";
                iThreat = game.dungeonMans.iLevel - 1;
            }
            else if (string.IsNullOrEmpty(bossArchetype) || !bossArchetype.Contains("warlord"))
            {
                // A non-warlord or empty stored archetype is replaced by a random warlord, and the
                // stored name is dropped so promotion generates a fresh one.
                bossName = null;
                // Rolls 1 to 2, 3 to 4, 5 to 6 and 7 to 8 each give 2 chances in 9;
                // warlord_commander gets only the 9.
                switch (dmUtilities.RollDice("1d9"))
                {
                    case 1:
                    case 2:
                        bossArchetype = "warlord_conqueror";
                        break;
                    case 3:
                    case 4:
                        bossArchetype = "warlord_sorceror";
                        break;
                    case 5:
                    case 6:
                        bossArchetype = "warlord_herald";
                        break;
                    case 7:
                    case 8:
                        bossArchetype = "warlord_harrier";
                        break;
                    case 9:
                        bossArchetype = "warlord_commander";
                        break;
                    default:
                        break;
                }
            }

            this.bossCreature = (dmMonster)dmUtilities.theGame.SpawnActorFromArchetype(bossArchetype);
            this.bossCreature.Location = bossloc;
            // Threat sets both the scaling and the champion level, and promotion is asked to
            // generate a name.
            this.bossCreature.ScaleMonsterToThreatLevel(iThreat);
            this.bossCreature.PromoteToChampion(game, true, iThreat, owningLevel);

            // With no fixed name, the generated one is stored in the level data; otherwise the
            // fixed name overwrites it.
            if (string.IsNullOrEmpty(bossName))
            {
                owningLevel.myGDE.strNameOfDungeonBoss = this.bossCreature.Name;
            }
            else
            {
                this.bossCreature.Name = bossName;
            }
            owningLevel.myGDE.strArchetypeOfDungeonBoss = bossArchetype;
            // Unlike the base arena, a second argument of 2 is passed here.
            bossCreature.PromoteToBossMonster(owningLevel, 2);
            bossCreature.iBossTreasureRank = 1;

            owningLevel.AddObjectToTile(this.bossCreature, this.bossCreature.Location.X, this.bossCreature.Location.Y);
            // The id is stored before the modifiers below change health and may add companion
            // warlords on the same tile.
            bossID = this.bossCreature.m_id;

            // Let's update the boss so proper the p2l modifiers are applies
            P2L_AdjustWarlordBoss(owningLevel, bossCreature);

            // Do special boss renown weapon!
            dmHero hero = dmUtilities.theGame.dungeonMans;
            // The purple plot warlord never gets the weapon taunt, the buff or the stolen-item
            // roll.
            if (hero != null && bossArchetype != "warlord_sorceror_purple")
            {
                // The right hand, left hand and ranged slots are checked in that order; the first
                // weapon with a non-zero RenownRank is used.
                dmWeapon bossNemesisWeapon = hero.GetItemForSlot(ESlot.ES_RightHand) as dmWeapon;
                bool foundWeapon = true;
                if (bossNemesisWeapon == null || bossNemesisWeapon.RenownRank == 0)
                {
                    bossNemesisWeapon = hero.GetItemForSlot(ESlot.ES_LeftHand) as dmWeapon;
                    if (bossNemesisWeapon == null || bossNemesisWeapon.RenownRank == 0)
                    {
                        bossNemesisWeapon = hero.GetItemForSlot(ESlot.ES_Ranged) as dmWeapon;
                        if (bossNemesisWeapon == null || bossNemesisWeapon.RenownRank == 0)
                        {
                            foundWeapon = false;
                        }
                    }
                }

                // Do special boss transformation stuff
                if (foundWeapon)
                {
                    // Tells StartBossBattle to skip its regular banter, since this taunt is shown
                    // now.
                    bossCreature.SetScriptVar_String("do_special_banter", "true");
                    int iMaxTableSize = dmUtilities.GetNumberOfTableEntries("warlord_renown_boss_banter_table");
                    string strTaunt = "Default boss taunt string!";
                    string strResponse = "Default response! Take that!";
                    if (iMaxTableSize > 0)
                    {
                        // One roll indexes both the taunt and the response table, keeping them
                        // paired.
                        int throw1 = dmUtilities.RollDice("1d" + iMaxTableSize);
                        strTaunt = dmUtilities.GetTableEntry("warlord_renown_boss_banter_table", throw1);
                        strResponse = dmUtilities.GetTableEntry("warlord_renown_boss_response_table", throw1);
                    }

                    // Replace the keyword "[wep]" with the weapon name!
                    strTaunt = strTaunt.Replace("[wep]", bossNemesisWeapon.GetName());

                    dmDialogBox boss_banter_box = new dmDialogBox();
                    boss_banter_box.strDialogText = strTaunt;
                    boss_banter_box.dialogInstigator = bossCreature;
                    boss_banter_box.iNumResponses = 1;
                    boss_banter_box.dialogResponses[0] = strResponse;
                    dmUtilities.theGame.SpawnDialog(boss_banter_box, 0);

                    // Doubling comes after the dmPay2Lose health bonus, so it doubles the raised
                    // value, and health is refilled to match.
                    bossCreature.maxHealth *= 2;
                    bossCreature.health = bossCreature.maxHealth;
                    bossCreature.fScale_AdjustDamage += 0.2f;

                    // Attacks use the highest of level threat, boss level and hero level: threat
                    // 8, boss 10 and hero 12 give 12.
                    dmDefaultMonsterStats.SetMonsterAttacksByLevel(bossCreature, Math.Max((Math.Max(owningLevel.iActualThreat, bossCreature.iLevel)), game.dungeonMans.iLevel));
                }
                // A 1d100 roll below 10 hits 9 of 100 outcomes; this is rolled whether or not a
                // renown weapon was found.
                if (dmUtilities.RollDice("1d100") < 10)
                {
                    dmItem weapon = dmGazetteer.GetRandomLostRenownWeaponAndOptionallyAssignItToCreature();
                    if (weapon != null)
                    {
                        bossCreature.AddStolenItemToReturn(weapon);
                    }
                }
            }

        }

        /// <summary>
        /// Applies the dmPay2Lose modifiers: a percentage health bonus, companion warlords, then
        /// the final stat scaling.
        /// </summary>
        private void P2L_AdjustWarlordBoss(dmDungeonLevel owningLevel, dmCreature warlord)
        {
            // The boss battle opponent gets a health increase
            int fWarlordMaxHealth = dmPay2Lose.GetModifier(EPay2LoseModifiers.warlord_max_health);
            if (fWarlordMaxHealth > 0)
            {
                // The modifier is a percentage and the result is truncated: 25 on 200 max health
                // adds 50, giving 250.
                warlord.maxHealth += (int)(warlord.maxHealth * (fWarlordMaxHealth / 100.0f));
                warlord.health = warlord.maxHealth;
            }

            // Spawn in more warlord buddies
            int iWarlordBuddies = dmPay2Lose.GetModifier(EPay2LoseModifiers.warlord_buddies);
            if (iWarlordBuddies > 0)
            {
                // warlord_commander is not listed, so a commander boss removes nothing and all
                // four stay candidates.
                List<string> AllWarlords = new List<string>();
                AllWarlords.Add("warlord_conqueror");
                AllWarlords.Add("warlord_sorceror");
                AllWarlords.Add("warlord_herald");
                AllWarlords.Add("warlord_harrier");

                // Remove this warlord from list so we don't have two of ourselves
                AllWarlords.Remove(warlord.ArchetypeName);

                // Spawn a few others
                for (int i = 0; i < iWarlordBuddies; i++)
                {
                    // Each pick is removed from the list, so no companion archetype repeats.
                    string nextWarlord = AllWarlords[(dmUtilities.RandomInt() % AllWarlords.Count)];
                    AllWarlords.Remove(nextWarlord);

                    dmMonster spawnWarlord = (dmMonster)dmUtilities.theGame.SpawnActorFromArchetype(nextWarlord);
                    // Companions share the boss's tile and are scaled and promoted to the boss's
                    // level.
                    spawnWarlord.Location = warlord.Location;
                    spawnWarlord.ScaleMonsterToThreatLevel(warlord.iLevel);
                    spawnWarlord.PromoteToChampion(dmUtilities.theGame, true, warlord.iLevel, owningLevel);
                    // Companions are flagged with bNoDropNoXP.
                    spawnWarlord.bNoDropNoXP = true;
                    owningLevel.AddObjectToTile(spawnWarlord, spawnWarlord.Location.X, spawnWarlord.Location.Y);
                }
            }

            // Scale his damage + health
            warlord.P2LScaleStats();
        }
    }
    #endregion

    // ***********************************************************************
    //  DUNGEON LIBRARY
    // ***********************************************************************
    /// <summary>
    /// Fairly large room with bookshelves all around. Could be a bonus room, or an easter egg maybe...
    /// </summary>
    public class dmRoom_DungeonLibrary : dmDungeonRoom
    {
        /// <summary>
        /// The constructor calls init itself.
        /// </summary>
        public dmRoom_DungeonLibrary()
        {
            init();
        }

        /// <summary>
        /// bRoomHasBeenLit starts true here, unlike the arenas.
        /// </summary>
        protected override void init()
        {
            base.init();
            bRoomHasBeenLit = true;
            bRoomHasAmbientLight = true;
            bHasPurpose = true; // Hack! Having a "room purpose" prevents the dungeon from murdering this room!
            bForbidStairs = true;
            strClassNameForSaving = "dmRoom_DungeonLibrary";
        }

        /// <summary>
        /// After a load, every plain floor tile in the room is turned back into TT_FLOOR5.
        /// </summary>
        public override void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
            foreach (int tileindex in tilesInRoom)
            {
                WorldTile tile = owningLevel.GetTile(tileindex);
                if(tile.iTerrain == TerrainType.TT_FLOOR)
                {
                    owningLevel.ChangeTileToArchetype(ref tile, TerrainType.TT_FLOOR5, true);
                }
            }
        }
        /// <summary>
        /// Random square room, with bookshelves in number along the perimeter, and some interior shelves at random
        /// </summary>
        /// <param name="owningLevel"></param>
        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel )
        {
            // The room is 15 x 10 tiles. Each origin is reduced modulo its own world size.
            int nwX = 5 + dmUtilities.RandomInt() % (iWorldSizeX - 30);
            // For a non-negative roll and an 80-wide world, nwX falls in 5..54, so seX reaches at
            // most 68.
            int nwY = 5 + dmUtilities.RandomInt() % (iWorldSizeY - 30);

            // Corners are inclusive: 15 tiles wide, 10 tall.
            int seY = nwY + 9;
            int seX = nwX + 14;

            for ( int i = nwX; i <= seX; i++ )
            {
                for ( int j = nwY; j <= seY; j++ )
                {
                    WorldTile curTile = owningLevel.GetTile(i, j);
                    // Every tile starts as TT_FLOOR5 and belongs to this room before walls and
                    // exits are marked.
                    owningLevel.ChangeTileToArchetype(ref curTile, TerrainType.TT_FLOOR5, true);
                    tilesInRoom.Add(curTile.iTileID);
                    curTile.iOwningRoom = iRoomID;

                    // Create an encampment exterior perimiter wall for the whole thing
                    if ((i == nwX) || (i == seX) || (j == nwY) || (j == seY))
                    {
                        // Written directly to iTerrain rather than through ChangeTileToArchetype.
                        curTile.iTerrain = TerrainType.TT_WALL;
                    }

                    // Plan exit
                    if ((j == nwY + 5 && i == seX) || 
                        (i == nwX + 7 && j == seY) ||
                        (j == nwY + 5 && i == nwX))
                    {
                        // Three exits: the east and west walls at row +5 and the south wall at
                        // column +7, each an expansion seed for connecting corridors.
                        curTile.iTerrain = dmTerrainType.TT_DUNGEON_BASE;
                        owningLevel.MarkAsExpansionSeed( i, j, iRoomID ); // Mark as a seeding point
                    }
                }
            }

            // Corner pillars
            owningLevel.GetTile(nwX + 1, nwY + 1).iTerrain = TerrainType.TT_WALL;
            // A wall pillar sits one tile in from each corner.
            owningLevel.GetTile(seX - 1, nwY + 1).iTerrain = TerrainType.TT_WALL;
            owningLevel.GetTile(nwX + 1, seY - 1).iTerrain = TerrainType.TT_WALL;
            owningLevel.GetTile(seX - 1, seY - 1).iTerrain = TerrainType.TT_WALL;



            // Shelves along interior wall tiles, filling in gaps around them
            // **** NORTH
            for (int i = nwX+2; i < seX - 1; i++)
            {
                // Shelves fill row +1 from column +2 to +12, between the two northern pillars.
                PlaceBookshelf(i, nwY + 1, owningLevel);
            }

            // ***** EAST & WEST
            for (int j = nwY + 2; j < seY - 1; j++)
            {
                // Rows +2 to +7 on both sides get shelves, except row +5, which lines up with the
                // east and west exits.
                if(j != nwY + 5) // Skip middle for the entrance
                {
                    PlaceBookshelf(nwX + 1, j, owningLevel);
                    PlaceBookshelf(seX - 1, j, owningLevel);
                }
            }
            
            // **** SOUTH (two long "aisles")
            for (int i = nwX + 4; i < seX - 3; i++)
            {
                // Shelves fill columns +4 to +10 on row +6, and on row +3 with a gap at column +7.
                PlaceBookshelf(i, seY - 3, owningLevel);
                if (i != nwX + 7) // Skip middle for the entrance
                    PlaceBookshelf(i, nwY + 3, owningLevel);
            }
            
        }

        /// <summary>
        /// Spawns a bookshelf archetype at (x, y) and adds it to that tile.
        /// </summary>
        private void PlaceBookshelf( int x, int y, dmDungeonLevel owningLevel )
        {
            dmBookshelf shelf = (dmBookshelf)dmUtilities.theGame.SpawnActorFromArchetype("dungeon_bookshelf_lowchance_01");
            shelf.Location = new LocValue(x, y);

            owningLevel.AddObjectToTile(shelf, owningLevel.GetTile(shelf.Location));
        }
    }

    /// <summary>
    /// Post-game final boss room, with the two bosses Cyriro and Mazzik
    /// </summary>
    public class dmRoom_FinalBossRoom : dmRoom_BossArena
    {
        /// <summary>
        /// The two bosses; bossCreature points at whichever one is being tracked.
        /// </summary>
        dmMonster dreadCyriro;
        dmMonster mazzik;
        /// <summary>
        /// Saved ids read by ReadFromBinaryFile and resolved in PostLoadCleanup.
        /// </summary>
        int cyriroID;
        int mazzikID;

        /// <summary>
        /// Set by BossDefeated to stop repeated victory handling; WriteToBinaryFile does not save
        /// it, so it starts false after a load.
        /// </summary>
        private bool bBossesCrushed;


        /// <summary>
        /// No doors are locked in this room.
        /// </summary>
        protected override void init()
        {
            base.init();

            strClassNameForSaving = "dmRoom_FinalBossRoom";
            bArenaNeedsToLockDoors = false;
        }
        /// <summary>
        /// The write order is mazzik then dreadCyriro, before the base data. ReadFromBinaryFile must
        /// read in the same order.
        /// </summary>
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            // A missing boss is written as id 0.
            if (this.mazzik != null)
                w.Write(mazzik.m_id);
            else
                w.Write((int)0);

            if (this.dreadCyriro != null)
                w.Write(dreadCyriro.m_id);
            else
                w.Write((int)0);


            base.WriteToBinaryFile(ref w);
        }

        /// <summary>
        /// Reads the two ids in write order, then lets the base arena read its own data.
        /// </summary>
        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
        {
            mazzikID = r.ReadInt32();
            cyriroID = r.ReadInt32();

            base.ReadFromBinaryFile(ref r, theGame, owningLevel, roomID);
        }

        /// <summary>
        /// The base call first sets bossCreature from bossID; the code below replaces it.
        /// </summary>
        public override void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
            base.PostLoadCleanup(owningLevel);

            if (mazzikID != 0)
                mazzik = (dmMonster)dmUtilities.GetGameActorByID(mazzikID);

            if (cyriroID != 0)
                dreadCyriro = (dmMonster)dmUtilities.GetGameActorByID(cyriroID);

            // Whichever of the pair still exists after loading is tracked as the active boss, with
            // dreadCyriro preferred.
            if (dreadCyriro == null)
                bossCreature = mazzik;
            else
                bossCreature = dreadCyriro;
        }

        /// <summary>
        /// Carves a fixed 30 by 30 chamber at tile (140, 140), spawns both bosses and scatters
        /// crystals.
        /// </summary>
        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {
            dmGame game = dmUtilities.theGame;

            // BIG NOTE TO PROGRAMMERS. This room assumes that the level this room is spawning into is IDENTICAL in size to that of the post-game villan's palace
            // You must change the tile coordinates then, it's not that hard to figure out (just let player go to final place in game, then dump out their location
            int nwX = 140;
            int nwY = 140;
            // A 40 by 40 block of wall from 135 to 174, so a 5-tile wall border stays around the
            // floor below.
            for (int i = nwX - 5; i < nwX + 35; i++)
            {
                for (int j = nwY - 5; j < nwY + 35; j++)
                {
                    owningLevel.ChangeTileToArchetype(i, j, dmTerrainType.TT_WALL);
                }
            }
            // Floor covers 140..169 on both axes.
            for (int i = nwX; i < nwX + 30; i++)
            {
                for (int j = nwY; j < nwY + 30; j++)
                {
                    owningLevel.ChangeTileToArchetype(i, j, dmTerrainType.TT_FLOOR); // THIS COULD BE BAD! Depends on whether or not the final room uses a special terrain for the room comprising "base dungeon" items
                }
            }
            // The trigger matches the floor area exactly.
            rectBossAnnounceTrigger = new Rectangle(140, 140, 30, 30);
            // The wizard stands at (155, 155) and the warrior three tiles south at (155, 158).
            dreadCyriro = (dmMonster)owningLevel.SpawnCreature(new LocValue(155,155), "boss_wizard");
            mazzik = (dmMonster)owningLevel.SpawnCreature(new LocValue(155, 158), "boss_warrior");

            // Crystals! Lots of crystals!
            for (int i = 150; i < 160; i++)
            {
                // A row of small crystals on row 156, columns 150 to 159, between the two bosses.
                owningLevel.SpawnActorProp(i, 156, "dungeon_crystal_small");
            }
            // Large crystals flank the wizard on either side.
            owningLevel.SpawnActorProp(154, 155, "dungeon_crystal_large");
            owningLevel.SpawnActorProp(156, 155, "dungeon_crystal_large");

            for (int i = 0; i < 30; i++)
            {
                // For a non-negative roll, 140..167 on each axis.
                int rand_x = dmUtilities.RandomInt() % (28) + 140;  // +- 1 due to wall
                int rand_y = dmUtilities.RandomInt() % (28) + 140;  // +- 1 due to wall
                // Row 155, column 155 and occupied tiles are skipped, so fewer than 30 crystals
                // may appear.
                if (rand_x == 155 || rand_y == 155 || !owningLevel.GetTile(rand_x, rand_y).IsEmpty())
                    continue;

                // A 1d100 roll below 15 gives a large crystal 14 times in 100.
                string crystal_archetype = dmUtilities.RollDice("1d100") < 15 ? "dungeon_crystal_large" : "dungeon_crystal_small";
                owningLevel.SpawnActorProp(rand_x, rand_y, crystal_archetype);
            }

            // Tracking starts on the wizard.
            bossCreature = dreadCyriro;
        }

        /// <summary>
        /// When the tracked boss is gone, tracking moves to the other one, and victory comes only
        /// when that one is gone too. The base check still runs afterwards to start the fight.
        /// </summary>
        public override void CheckSpecialConditionsBasedOnHeroPosition(dmDungeonLevel owningLevel, dmHero hero)
        {
            if (!bBossesCrushed)
            {
                // Note - Are both cyriro AND mazzik dead???
                if (bossCreature == null || bossCreature.health < 0 || bossCreature.bRemove)
                {
                    // Check if the other boss is dead - the second to die is the one who'll count for the "boss battle logic"
                    if (this.bossCreature == mazzik)
                    {
                        // Example: the wizard dies first, so tracking moves to the warrior, who is
                        // alive, and nothing more happens until he dies.
                        this.bossCreature = dreadCyriro;
                    }
                    else if (this.bossCreature == dreadCyriro)
                    {
                        this.bossCreature = mazzik;
                    }

                    // Check for death
                    if (this.bossCreature == null || this.bossCreature.health < 0 || this.bossCreature.bRemove)
                    {
                        // Reached only when the newly tracked boss is also gone.
                        BossDefeated(owningLevel, hero);
                    }
                    
                }
            }

            // The base check starts the battle on entry and can also call the overridden
            // BossDefeated, which the flag guards.
            base.CheckSpecialConditionsBasedOnHeroPosition(owningLevel, hero);
        }

        /// <summary>
        /// Replaces the base victory handling, so no doors are touched and the portal goes straight
        /// onto the hero's tile.
        /// </summary>
        public override void BossDefeated(dmDungeonLevel owningLevel, dmHero hero)
        {
            // Note, bossCreature is referring to cyriro && mazzik depending on whether one of them has died - use of helper variable below
            if (this.bBossesCrushed)
            {
                return;
            }
            dmGame game = dmUtilities.theGame;

            // Set first so a repeat call returns at once.
            bBossesCrushed = true;
            dmGateway portal = (dmGateway)game.SpawnActorFromArchetype("post_boss_portal");
            portal.bSendToOverworld = true;
            portal.Location = hero.Location;
            owningLevel.AddObjectToTile(portal, hero.Location.X, hero.Location.Y);

            // Only the music stops before the victory track plays.
            dmAudio.StopMusic();
            dmAudio.PlayTrack(TrackListing.dungeon_victory_01);

            dmDialogBox endgame_box = new dmDialogBox();
            endgame_box.strDialogText = @"Congratulations! You've cleared the end boss of the Dungeonmans Preview Build. Thank you for playing! Here's a portal out of the tower, the world is yours to explore. I bet you have some excellent feedback, you should send it over! What would *you* like to see in a Dungeonmans end game?";
            endgame_box.dialogInstigator = null;
            endgame_box.instigatorSprites.Add(game.theRenderer.GetSpriteByName("scorpion_compy_sprite"));
            endgame_box.iNumResponses = 1;
            endgame_box.dialogResponses[0] = "I'm only to happy to do my part to help independent developers!";
            // The hero's dialog reason is set before the dialog opens.
            game.dungeonMans.dialogReason = HeroDialogReason.HERODR_SendFeedback;
            game.SpawnDialog(endgame_box, 0);
        }
    }
}
