/*
 * Gives the per-tile rules a path search uses for this creature: clipped, floor and blocked tiles
 * refuse entry, existing hallway passes with fExtraCost set to the multiplier, and walls pass only
 * when bTurnWallsIntoDoors is set.
 */
namespace DungeonMans
{
    public class dmDungeonHallwayBuilder : dmCreature
    {
        public dmDungeonHallwayBuilder() : base()
        {
            bTurnWallsIntoDoors = false;
            fCostMultiplierForExistingHallway = 0.5f;
        }

        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped)
            {
                return false;
            }

            // Returns before the object check, so objects on an existing hallway tile never block
            // it.
            if (tile.iTerrain == TerrainType.TT_HALLWAY)
            {
                fExtraCost = fCostMultiplierForExistingHallway;
                return true;
            }

            if (tile.IsWall())
            {
                if (bTurnWallsIntoDoors)
                {
                    // A wall crossing costs 10, against 0.5 for reused hallway by default.
                    fExtraCost = 10.0f;
                    return true;
                }
                return false;
            }

            if (tile.iTerrain == TerrainType.TT_FLOOR)
            {
                return false;
            }

            foreach (dmObject obj in tile.ContainedObjects())
            {
                if (obj.bBlockTileEntry)
                {
                    return false;
                }
            }

            return true;
        }

        public bool bTurnWallsIntoDoors;
        public float fCostMultiplierForExistingHallway;
    }
}
