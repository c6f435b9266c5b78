/*
 * Builds a crypt boss arena as a 14x14 square anchored at the crypt level's boss arena corner,
 * spawns an undead boss with a level-scaled perk and forced weapon drop, and tethers that boss
 * during the fight. CreateSpecialRoomType carves floor, places statues and walls, sets the
 * announce trigger and spawn point, then calls GenerateBoss, which needs that spawn point already
 * set. Saving writes this room's fields before the base data, loading reads them in the same
 * order, and PostLoadCleanup turns the saved boss id back into an actor link. Each hero-position
 * check shares bHeroInCombatArea and iTauntTimer to decide between chasing the hero and taunting
 * from the center.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Xna.Framework;

namespace DungeonMans {
    public class dmRoom_CryptBossArena : dmRoom_BossArena {

        /// <summary>
        /// Northwest corner of the 14x14 arena; every layout offset below is relative to it.
        /// </summary>
        public LocValue entranceLoc;
        /// <summary>
        /// Copied from the centered spawn point and saved, so the boss is tethered to the same tile
        /// after loading.
        /// </summary>
        public LocValue cryptBossAnchorLoc;
        
        protected override void init() {
            base.init();

            this.strClassNameForSaving = "dmRoom_CryptBossArena";

            this.defaultBossArchetype = "displeased_ghost";
            this.bArenaNeedsToLockDoors = false;
            // One slot that later holds the boss name as the argument for the taunt table roll.
            this.tauntString = new string[1];
        }

        /// <summary>
        /// Recomputed on every check while the fight is on; it is not saved.
        /// </summary>
        private bool bHeroInCombatArea;
        /// <summary>
        /// Starts at 0, so the first check with the hero outside taunts at once unless the hero was
        /// inside first, which sets it to 2.
        /// </summary>
        private int iTauntTimer;

        private string[] tauntString;

        public override TrackListing GetBossTrack()
        {
            return TrackListing.boss_02;
        }

        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel) {
            // The cast requires a crypt level; any other level type throws here.
            dmDungeonLevel_Crypt level = (dmDungeonLevel_Crypt)owningLevel;
            dmDungeonData data = level.dunData;

            this.entranceLoc = level.bossArenaNWCorner;

            // Covers offsets 0 to 13 on both axes; with a corner at (20,30) it floors x 20..33 and
            // y 30..43.
            for (int x = this.entranceLoc.X; x < this.entranceLoc.X + 14; x++)
            {
                for (int y = this.entranceLoc.Y; y < this.entranceLoc.Y + 14; y++)
                {
                    level.ChangeTileToArchetype(x,y, TerrainType.TT_FLOOR, false);
                }
            }

            // One statue on each of the four corner tiles, offsets (0,0), (13,0), (13,13) and
            // (0,13).
            level.SpawnActorProp(this.entranceLoc, "graveyard_statue");
            level.SpawnActorProp(entranceLoc.X + 13, entranceLoc.Y, "graveyard_statue");
            level.SpawnActorProp(entranceLoc.X + 13, entranceLoc.Y + 13, "graveyard_statue");
            level.SpawnActorProp(entranceLoc.X, entranceLoc.Y + 13, "graveyard_statue");

            int baseX, baseY;

            baseX = this.entranceLoc.X;
            baseY = this.entranceLoc.Y;

            //build truncated walls all the way around, leaving 4 walls per quadrant, and making a
            //two-tile wall in the corner to make it look cooler
            level.ConvertLineToTerrain(level.GetTile(baseX + 5, baseY + 1), level.GetTile(baseX + 8, baseY + 1), TerrainType.TT_WALL, 1);
            // Each line spans offsets 5 to 8, a four-tile wall centered on a side one tile in from
            // the edge, at row 1, row 12, column 1 and column 12.
            level.ConvertLineToTerrain(level.GetTile(baseX + 5, baseY + 12), level.GetTile(baseX + 8, baseY + 12), TerrainType.TT_WALL, 1);
            level.ConvertLineToTerrain(level.GetTile(baseX + 1, baseY + 5), level.GetTile(baseX + 1, baseY + 8), TerrainType.TT_WALL, 1);
            level.ConvertLineToTerrain(level.GetTile(baseX + 12, baseY + 5), level.GetTile(baseX + 12, baseY + 8), TerrainType.TT_WALL, 1);

            //build outside-corner walls:
            level.ChangeTileToArchetype(baseX + 4, baseY + 4, TerrainType.TT_WALL, false);
            // These twelve tiles make L-shaped corners at offsets 4 and 9 around the center,
            // leaving gaps at offsets 6 and 7 on each side.
            level.ChangeTileToArchetype(baseX + 5, baseY + 4, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 8, baseY + 4, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 9, baseY + 4, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 4, baseY + 5, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 9, baseY + 5, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 4, baseY + 8, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 9, baseY + 8, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 4, baseY + 9, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 5, baseY + 9, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 8, baseY + 9, TerrainType.TT_WALL, false);
            level.ChangeTileToArchetype(baseX + 9, baseY + 9, TerrainType.TT_WALL, false);


            // The announce trigger covers the whole 14x14 square.
            rectBossAnnounceTrigger = new Rectangle(this.entranceLoc.X, this.entranceLoc.Y, 14, 14);
            // Offset 7 is the center; a corner at (20,30) puts the boss at (27,37).
            this.bossSpawnLocation.X = this.entranceLoc.X + 7;
            this.bossSpawnLocation.Y = this.entranceLoc.Y + 7;
            this.cryptBossAnchorLoc = this.bossSpawnLocation;

            //once we're done playing around in the layout over here we generate a boss - also important
            this.GenerateBoss(owningLevel, this.bossSpawnLocation);
        }

        protected override void GenerateBoss(dmDungeonLevel owningLevel, LocValue bossloc) {
            // The boss archetype and name are rolled only when none is stored yet, so later calls
            // reuse the ones kept in myGDE.
            if (owningLevel.myGDE.strArchetypeOfDungeonBoss == null) {
                owningLevel.myGDE.strArchetypeOfDungeonBoss = dmUtilities.GetTableEntry("undead_boss", owningLevel.DetermineThreatFromLocation(0, 0));
                owningLevel.myGDE.strNameOfDungeonBoss = dmUtilities.RollOnTable("undead_name_chart", 0);
            }

            // The base call creates bossCreature; the perk and drop code below relies on it.
            base.GenerateBoss(owningLevel, bossloc);

            dmGame theGame = dmUtilities.theGame;

            // Perk switches at level 10 and weapon tiers at 8 and 13; a level 9 boss gets
            // perk_crypt_boss_01 and souldrinking_bolster_weapon_02.
            if (bossCreature.iLevel < 10)
            {
                bossCreature.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_crypt_boss_01"));
            }
            else
            {
                bossCreature.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_crypt_boss_02"));
            }

            dmItem theSword = null;
            if (bossCreature.iLevel < 8)
            {
                theSword = theGame.SpawnItemFromArchetype("souldrinking_bolster_weapon_01");
            }
            else if (bossCreature.iLevel < 13)
            {
                theSword = theGame.SpawnItemFromArchetype("souldrinking_bolster_weapon_02");
            }
            else
            {
                theSword = theGame.SpawnItemFromArchetype("souldrinking_bolster_weapon_03");
            }
            bossCreature.AddItemToForceDropOnDeath(theSword);
        }
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            // Order is two flags, boss id, four trigger ints, two anchor ints, then base data;
            // ReadFromBinaryFile must read in exactly this order.
            w.Write(this.bBossAnnouncementMade);
            w.Write(this.bArenaDoorsLocked);

            if (this.bossCreature != null)
                w.Write(this.bossCreature.m_id);
            else
                w.Write((int)0);

            w.Write(this.rectBossAnnounceTrigger.X);
            w.Write(this.rectBossAnnounceTrigger.Y);
            w.Write(this.rectBossAnnounceTrigger.Width);
            w.Write(this.rectBossAnnounceTrigger.Height);

            w.Write(this.cryptBossAnchorLoc.X);
            w.Write(this.cryptBossAnchorLoc.Y);

            base.WriteToBinaryFile(ref w);
        }
        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
        {
            this.bBossAnnouncementMade = r.ReadBoolean();
            this.bArenaDoorsLocked = r.ReadBoolean();
            // Only the id is kept here; 0 means no boss, and PostLoadCleanup resolves a nonzero id
            // to the actor.
            this.bossID = r.ReadInt32();

            this.rectBossAnnounceTrigger = new Rectangle();
            this.rectBossAnnounceTrigger.X = r.ReadInt32();
            this.rectBossAnnounceTrigger.Y = r.ReadInt32();
            this.rectBossAnnounceTrigger.Width = r.ReadInt32();
            this.rectBossAnnounceTrigger.Height = r.ReadInt32();

            this.cryptBossAnchorLoc = new LocValue(r.ReadInt32(), r.ReadInt32());

            base.ReadFromBinaryFile(ref r, theGame, owningLevel, roomID);
        }

        public override void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
            base.PostLoadCleanup(owningLevel);

            //convert the bossID into a link to our boss actor:
            if (this.bossID != 0)
            {
                this.bossCreature = (dmMonster)dmUtilities.GetGameActorByID(this.bossID);
            }
        }
        public override void CheckSpecialConditionsBasedOnHeroPosition(dmDungeonLevel owningLevel, dmHero hero) {
            // Nothing past the first branch runs unless the fight is on and the boss exists and is
            // alive.
            base.CheckSpecialConditionsBasedOnHeroPosition(owningLevel, hero);

            //while the fight is on we need to set the anchor
            if (this.bFightIsOn && this.bossCreature != null && !bossCreature.bDead)
            {
                // The hero counts as inside the combat area at 6 or fewer flat tiles from the
                // anchor.
                bossCreature.SetAnchorLocation(this.cryptBossAnchorLoc, 7);
                if (this.cryptBossAnchorLoc.FlatTileDistanceFrom(hero.Location) > 6)
                    this.bHeroInCombatArea = false;
                else
                    this.bHeroInCombatArea = true;
            }
            else
                return;

            if (this.bHeroInCombatArea)
            {
                // With the hero inside, the leash widens to 8, the boss may aggro anywhere, and
                // the taunt timer resets to 2 checks.
                bossCreature.SetAnchorLocation(this.cryptBossAnchorLoc, 8);
                bossCreature.bOnlyAggroInAnchorRange = false;
                iTauntTimer = 2;
            }
            else
            {
                //here also we want to do our taunting:
                bossCreature.bOnlyAggroInAnchorRange = true;
                // With the hero outside, the boss is pulled to radius 3 around the center and only
                // aggroes within it.
                bossCreature.SetAnchorLocation(cryptBossAnchorLoc, 3);
                iTauntTimer--;

                if (iTauntTimer <= 0)
                {
                    // The boss name is passed to the taunt table through this one-element array.
                    tauntString[0] = this.bossCreature.Name;
                    string logMessage = "^3" + dmUtilities.RollOnTable("undead_boss_taunt_table", 0, this.tauntString) + "^D";
                    dmUtilities.theGame.AddStringToLog(logMessage);

                    // 1d5+3 plants 4 to 8 bursts.
                    int iSpikesToPlant = dmUtilities.RollDice("1d5+3");

                    owningLevel.theGame.camShakeTime += 0.3f;

                    string spikeType = "sp_grave_burst_zombie";
                    
                    // Above level 10 uses rank 3, levels 8 to 10 rank 2, and lower levels the base
                    // burst.
                    if (bossCreature.iLevel > 10)
                        spikeType = "sp_grave_burst_zombie_rank_3";
                    else if (bossCreature.iLevel > 7)
                        spikeType = "sp_grave_burst_zombie_rank_2";

                    // Bursts are planted around the hero's location rather than the arena, so
                    // distance from the arena does not escape them.
                    owningLevel.PlantPowersAtRandomAroundLocation(spikeType, iSpikesToPlant, hero.Location, 4, 4, TerrainType.TT_FLOOR, "1d3", bossCreature, 0, true);
                    // Sets 16 to 21 more outside checks before the next taunt.
                    iTauntTimer = dmUtilities.RollDice("1d6+15");
                }
            }
        }
    }
}
