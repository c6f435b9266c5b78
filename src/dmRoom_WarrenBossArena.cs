/*
 * Builds the boss arena for a Warren level in the corner opposite the first up stairs. It carves a
 * circular walled area, adds four wall tiles around the centre and removes treasure and usable
 * actors nearby. It then opens a 5x5 floor entrance toward the level's interior, makes that square
 * the announce trigger, places four totems and spawns the boss at the centre. Saving writes this
 * class's fields before calling the base class, and loading reads them back in the same order. The
 * boss reference is restored from its saved id in PostLoadCleanup rather than during the read.
 */
using System.Collections.Generic;
using System.IO;

namespace DungeonMans
{
    public class dmRoom_WarrenBossArena : dmRoom_BossArena
    {
        // entrance location so the boss arena can adjust itself properly
        public LocValue entranceLoc;

        /// <summary>
        /// Sets the fallback boss archetype and turns off door locking for this arena.
        /// </summary>
        protected override void init()
        {
            base.init();
            strClassNameForSaving = "dmRoom_WarrenBossArena";
            defaultBossArchetype = "scrobold_berserker";
            bArenaNeedsToLockDoors = false;
        }


        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {
            // The cast requires the owning level to be a dmDungeonLevel_Warren.
            dmDungeonLevel_Warren dungeonLevel = (dmDungeonLevel_Warren)owningLevel;
            // Determine which boss this level will have.  Set the overall dungeon definition to have it as well
            if (dungeonLevel.myGDE.strArchetypeOfDungeonBoss == null || dungeonLevel.myGDE.strArchetypeOfDungeonBoss == "")
            {
                // Stores the default boss on the level's definition when none was chosen, so that
                // definition names this boss too.
                dungeonLevel.myGDE.strArchetypeOfDungeonBoss = "scrobold_berserker";
            }

            // Reads stairsUp[0], so the level must already have at least one up staircase.
            LocValue uptarget = dungeonLevel.stairsUp[0].Location;
            LocValue arenaSpot = new LocValue(0, 0);

            // Each axis goes 12 tiles in from the edge farther from the stairs. For example, in an
            // 80x60 world with stairs at (70,10): 70 > 40 gives X = 12, and 10 > 30 is false, so Y
            // = 48.
            if (uptarget.X > iWorldSizeX / 2)
            {
                arenaSpot.X = 12;
            }
            else
            {
                arenaSpot.X = iWorldSizeX - 12;
            }

            if (uptarget.Y > iWorldSizeY / 2)
            {
                arenaSpot.Y = 12;
            }
            else
            {
                arenaSpot.Y = iWorldSizeY - 12;
            }

            CompassDirection Arenafacing;
            // The facing points diagonally from the chosen corner toward the interior. In the
            // example above, X == 12 and Y != 12, so the facing is CD_NE.
            if (arenaSpot.X == 12)
            {
                if (arenaSpot.Y == 12)
                {
                    Arenafacing = CompassDirection.CD_SE;
                }
                else
                {
                    Arenafacing = CompassDirection.CD_NE;
                }
            }
            else
            {
                if (arenaSpot.Y == 12)
                {
                    Arenafacing = CompassDirection.CD_SW;
                }
                else
                {
                    Arenafacing = CompassDirection.CD_NW;
                }
            }

            List<int> walltiles = new List<int>();
            // Builds a circular area of radius 5 around the centre, collecting wall tile ids in
            // walltiles. The loop below then turns each collected id into a wall.
            dungeonLevel.GenerateCircularArea(dungeonLevel.GetTile(arenaSpot), 5, walltiles, 0.08f);
            foreach (int thewalltile in walltiles)
            {
                dungeonLevel.ChangeTileToArchetype(thewalltile, TerrainType.TT_WALL, true);
            }

            LocValue currspot;

            currspot = arenaSpot;
            currspot.X += 2;
            // Walls in the four tiles two steps from the centre, visited as (x+2,y), (x-2,y),
            // (x,y-2) and (x,y+2).
            dungeonLevel.ChangeTileToArchetype(dungeonLevel.GetTile(currspot).iTileID, TerrainType.TT_WALL, false);
            currspot.X -= 4;
            dungeonLevel.ChangeTileToArchetype(dungeonLevel.GetTile(currspot).iTileID, TerrainType.TT_WALL, false);
            currspot.X += 2;
            currspot.Y -= 2;
            dungeonLevel.ChangeTileToArchetype(dungeonLevel.GetTile(currspot).iTileID, TerrainType.TT_WALL, false);

            currspot.Y += 4;
            dungeonLevel.ChangeTileToArchetype(dungeonLevel.GetTile(currspot).iTileID, TerrainType.TT_WALL, false);

            // clear a large area around the boss room of junk.
            int searchRange = 8;
            // Scans a 17x17 square (searchRange 8 either side) around the centre. Only tiles that
            // are not clipped and not walls are checked, and treasure and usable actors on them
            // are removed.
            for (int h = arenaSpot.X - searchRange; h <= arenaSpot.X + searchRange; h++)
            {
                for (int n = arenaSpot.Y - searchRange; n <= arenaSpot.Y + searchRange; n++)
                {
                    WorldTile checktile = owningLevel.GetTile(h, n);
                    if (checktile != null)
                    {
                        if ((checktile.bClipped == false) && (checktile.IsWall() == false))
                        {
                            foreach (dmActor anActor in checktile.ContainedObjects())
                            {
                                if (anActor is dmTreasure || anActor is dmUsableActor)     // all actors are including non-actor things like secrets!
                                {
                                    anActor.RemoveMeFromGame(dmUtilities.theGame);
                                }
                            }
                        }
                    }
                }
            }


            // The entrance sits 4 times the facing direction's step from the centre, on the side
            // toward the interior.
            entranceLoc = arenaSpot + dmUtilities.GetVectorFromCompassDirection(Arenafacing) * 4;
            for (int i = entranceLoc.X - 2; i <= entranceLoc.X + 2; i++)
            {
                for (int j = entranceLoc.Y - 2; j <= entranceLoc.Y + 2; j++)
                {
                    // Floors a 5x5 square from entranceLoc-2 to entranceLoc+2, cutting the opening
                    // through the ring of walls.
                    dungeonLevel.ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, true);
                }
            }

            // The announce trigger covers exactly that 5x5 entrance square.
            rectBossAnnounceTrigger.X = entranceLoc.X - 2;
            rectBossAnnounceTrigger.Y = entranceLoc.Y - 2;
            rectBossAnnounceTrigger.Width = 5;
            rectBossAnnounceTrigger.Height = 5;

            // Totems go on the four diagonal neighbours of the entrance centre.
            dungeonLevel.SpawnActorProp(new LocValue(entranceLoc.X - 1, entranceLoc.Y - 1), "scrobold_totem_01");
            dungeonLevel.SpawnActorProp(new LocValue(entranceLoc.X + 1, entranceLoc.Y - 1), "scrobold_totem_01");
            dungeonLevel.SpawnActorProp(new LocValue(entranceLoc.X - 1, entranceLoc.Y + 1), "scrobold_totem_01");
            dungeonLevel.SpawnActorProp(new LocValue(entranceLoc.X + 1, entranceLoc.Y + 1), "scrobold_totem_01");

            bossSpawnLocation = arenaSpot;

            // The boss spawns at the arena centre stored in bossSpawnLocation.
            GenerateBoss(owningLevel, bossSpawnLocation);
        }

        /// <summary>
        /// Write order is: announcement flag, doors-locked flag, boss id, four trigger ints, two
        /// door ints, then the base class. ReadFromBinaryFile must read in exactly this order.
        /// </summary>
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            w.Write(bBossAnnouncementMade);
            w.Write(bArenaDoorsLocked);
            if (bossCreature != null)
            {
                w.Write(bossCreature.m_id);
            }
            else
            {
                // Writes 0 when there is no boss. PostLoadCleanup skips the lookup for id 0.
                w.Write((int)0);
            }
            w.Write(rectBossAnnounceTrigger.X);
            w.Write(rectBossAnnounceTrigger.Y);
            w.Write(rectBossAnnounceTrigger.Width);
            w.Write(rectBossAnnounceTrigger.Height);
            w.Write(doorLocation.X);
            w.Write(doorLocation.Y);
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
        {
            bBossAnnouncementMade = r.ReadBoolean();
            bArenaDoorsLocked = r.ReadBoolean();
            // Only the id is read here. The creature itself is looked up in PostLoadCleanup.
            bossID = r.ReadInt32();
            rectBossAnnounceTrigger = new Microsoft.Xna.Framework.Rectangle();
            rectBossAnnounceTrigger.X = r.ReadInt32();
            rectBossAnnounceTrigger.Y = r.ReadInt32();
            rectBossAnnounceTrigger.Width = r.ReadInt32();
            rectBossAnnounceTrigger.Height = r.ReadInt32();
            doorLocation = new LocValue(r.ReadInt32(), r.ReadInt32());
            base.ReadFromBinaryFile(ref r, theGame, owningLevel, roomID);
        }

        public override void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
            // Runs base cleanup first, then turns the saved bossID back into the monster
            // reference.
            base.PostLoadCleanup(owningLevel);
            if (bossID != 0)
            {
                bossCreature = (dmMonster)dmUtilities.GetGameActorByID(bossID);
            }
        }

    }
}
