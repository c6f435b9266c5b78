using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Xna.Framework;

namespace DungeonMans {
    /// <summary>
    /// Stamps a fixed 10x10 armory into the level, with walls, racks, a door, a promoted boss and
    /// encounters.
    /// </summary>
    public class dmRoom_DungeonArmory : dmDungeonRoom {
        private int xCorner;
        private int yCorner;
        private dmDungeonLevel level;

        public dmRoom_DungeonArmory() {
            init();
        }

        protected override void init() {
            base.init();

            this.bRoomHasBeenLit = true;
            this.bRoomHasAmbientLight = true;
            this.bHasPurpose = true;
            this.bForbidStairs = true;
            this.strClassNameForSaving = "dmRoom_DungeonArmory";
        }

        public override void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
            //do nothing
        }

        // - - - SPECIAL ROOM GENERATION IS BELOW HERE - - -
        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel) {
            //this function is going to make an ARMORY.
            //we need to first find a big empty spot that we can use; and band it off as a square

            //so we're going to put a 10x10 block somewhere on the map (in the +5 -5 inset)
            this.xCorner = 5 + (dmUtilities.RandomInt() % (iWorldSizeX - 30));
            // Each corner is drawn from its own world size, which must exceed 30 or the modulo
            // fails.
            this.yCorner = 5 + (dmUtilities.RandomInt() % (iWorldSizeY - 30));

            this.level = owningLevel;

            dmGame theGame = dmUtilities.theGame;

            int farCornerX = this.xCorner + 9;
            int farCornerY = this.yCorner + 9;

            //start with the walls:
            for (int x = xCorner; x <= farCornerX; x++)
            {
                
                for (int y = yCorner; y <= farCornerY;y++)
                {
                    TerrainType theType = TerrainType.TT_FLOOR;
                    if (x == xCorner || x == farCornerX || y == yCorner || y == farCornerY)
                    {
                        theType = TerrainType.TT_WALL;
                    }
                    // The terrain change puts a new tile in the grid; that new tile is the one
                    // recorded as owned.
                    WorldTile thatTile = owningLevel.ChangeTileToArchetype(x, y, theType, false);

                    this.tilesInRoom.Add(thatTile.iTileID);
                    thatTile.iOwningRoom = iRoomID; //set this tile up as belonging to us
                }
            }

            //build some expansion stubs to keep the room from expanding out too fast

            RoomCT(0, 3, TerrainType.TT_DUNGEON_BASE);
            RoomCT(0, 6, TerrainType.TT_DUNGEON_BASE);

            RoomCT(9, 3, TerrainType.TT_DUNGEON_BASE);
            RoomCT(9, 6, TerrainType.TT_DUNGEON_BASE);

            RoomCT(2, 0, TerrainType.TT_DUNGEON_BASE);
            RoomCT(7, 0, TerrainType.TT_DUNGEON_BASE);

            RoomCT(2, 9, TerrainType.TT_DUNGEON_BASE);
            RoomCT(7, 9, TerrainType.TT_DUNGEON_BASE);

            RoomCT(1, 4, TerrainType.TT_WALL);
            RoomCT(1, 5, TerrainType.TT_WALL);
            RoomCT(8, 4, TerrainType.TT_WALL);
            RoomCT(8, 5, TerrainType.TT_WALL);
            RoomCT(2, 2, TerrainType.TT_WALL);
            RoomCT(7, 2, TerrainType.TT_WALL);
            RoomCT(2, 7, TerrainType.TT_WALL);
            RoomCT(7, 7, TerrainType.TT_WALL);
            RoomCT(3, 4, TerrainType.TT_WALL);
            RoomCT(6, 4, TerrainType.TT_WALL);
            RoomCT(3, 5, TerrainType.TT_WALL);
            RoomCT(6, 5, TerrainType.TT_WALL);

            //and banded racks on the outer walls:
            for (int i = 3; i <=6; i++)
            {
                RoomCT(i, 3, TerrainType.TT_WALL);
                RoomCT(i, 6, TerrainType.TT_WALL);
            }

            // The door sits inside the rack band on row 6, reopening a tile that the loop just
            // walled.
            int doorX = xCorner + 5;
            int doorY = yCorner + 6;

            //put a door on the +5 +6:
            level.ChangeTileToArchetype(doorX, doorY, TerrainType.TT_FLOOR, false);
            dmActor doorActa = theGame.SpawnActorFromArchetype(owningLevel.dunData.doorType);
            level.AddObjectToTile(doorActa, doorX, doorY);

            // The centre rack takes different arguments from the other five.
            level.PlaceGearRack(xCorner + 4, yCorner + 4, 100, 4);
            level.PlaceGearRack(xCorner + 5, yCorner + 4, 50, 0);

            level.PlaceGearRack(xCorner + 3, yCorner + 2, 50, 0);
            level.PlaceGearRack(xCorner + 6, yCorner + 2, 50, 0);
            level.PlaceGearRack(xCorner + 3, yCorner + 7, 50, 0);
            level.PlaceGearRack(xCorner + 6, yCorner + 7, 50, 0);

            //okay! now we need to add a boss which is guarding the innermost area:
            
            String toSpawn = dmUtilities.GetTableEntry("generic_humanoid_boss", owningLevel.DetermineThreatFromLocation(0,0));
            dmMonster bossMan = (dmMonster)theGame.SpawnActorFromArchetype(toSpawn);
            level.AddObjectToTile(bossMan, xCorner + 5,yCorner + 5);
            PromoteToArmoryBoss(bossMan);
            
            // and some critters around the armory racks:
            dmUtilities.PlaceEncounterInArea(level.dunData.strEncounterTable, level.GetTile(xCorner + 4,yCorner + 4), 4, 4, level);
            dmUtilities.PlaceEncounterInArea(level.dunData.strEncounterTable, level.GetTile(xCorner + 4,yCorner + 4), 4, 4, level);
            dmUtilities.PlaceEncounterInArea(level.dunData.strEncounterTable, level.GetTile(xCorner + 4,yCorner + 4), 4, 4, level);

            //done!
        }

        /// <summary>
        /// x and y are offsets from the room corner; the tile at that offset is overwritten, and
        /// dungeon base also seeds expansion.
        /// </summary>
        private void RoomCT(int x, int y, TerrainType terrain) {
            this.level.ChangeTileToArchetype(this.xCorner + x, this.yCorner + y, terrain, false);

            if (terrain == TerrainType.TT_DUNGEON_BASE) {
                this.level.MarkAsExpansionSeed(this.xCorner + x, this.yCorner + y, this.iRoomID);
            }
        }

        private void PromoteToArmoryBoss(dmMonster monstar)
        {
            dmGame theGame = dmUtilities.theGame;


            monstar.PromoteToChampion(theGame, true, level);

            monstar.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_armory_boss"));

            monstar.Name = "Master Armorer " + monstar.Name;

            // Boss level 3 per metal tier, clamped to tables 01..05; e.g. level 14 gives 4, level
            // 2 gives 1.
            int metalLevel = monstar.iLevel / 3;
            if (metalLevel == 0)
                metalLevel = 1;
            if (metalLevel > 5)
                metalLevel = 5;

            // 3d2 means three to six drops.
            int dropScore = dmUtilities.RollDice("3d2");

            for (int i = 0; i < dropScore; i++)
            {
                string toDrop = dmUtilities.RollOnTable("table_metal_drop_0" + metalLevel.ToString(), 0);
                monstar.AddItemToForceDropOnDeath(theGame.SpawnItemFromArchetype(toDrop));

                // While the durability modifier is on and hammers are not disabled, each metal
                // drop comes with a repair hammer.
                if (dmPay2Lose.GetModifier(EPay2LoseModifiers.weapon_durability) > 0 &&
                    dmPay2Lose.GetModifier(EPay2LoseModifiers.weapon_durability_no_hammers) < 1)
                {
                    monstar.AddItemToForceDropOnDeath(theGame.SpawnItemFromArchetype("p2l_repair_hammer"));
                }
            }
        }

        private void PlaceBookshelf(int x, int y, dmDungeonLevel owningLevel)
        {
            dmBookshelf bookyboi = (dmBookshelf)dmUtilities.theGame.SpawnActorFromArchetype("usable_bookshelf");

            bookyboi.Location = new LocValue(x, y);


            owningLevel.AddObjectToTile(bookyboi, owningLevel.GetTile(bookyboi.Location));
        }

    }
}
