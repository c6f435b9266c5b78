/*
 * Supplies a pathing cost rule for a creature type: clipped world tiles are impassable, and every
 * other tile is passable, with an extra cost set by its terrain.
 */
namespace DungeonMans
{
    public class dmOverworldRiverBuilder : dmCreature
    {
        public float fCostMultiplierForExistingRiver;
        public dmOverworldRiverBuilder()
        {
            fCostMultiplierForExistingRiver = 0.1f;
        }
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped == true)
                return false;

            // The random part is drawn again on each call, so one tile can cost differently each
            // time; a desert tile adds 3 plus ten times the draw, while water adds a fixed 1.
            // Terrain not listed keeps whatever fExtraCost the caller passed in.
            if (tile.iTerrain == TerrainType.TT_CORRUPT_PLAINS) fExtraCost = 3.0f + 10.0f * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_PLAINS) fExtraCost = 1.0f + 1.0f * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_WATER) fExtraCost = 1.0f;
            if (tile.iTerrain == TerrainType.TT_FOREST) fExtraCost = 1.0f + 2.0f * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_MOUNTAIN) fExtraCost = 2.0f + 3.0f * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_DESERT) fExtraCost = 3.0f + 10.0f * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_SWAMP) fExtraCost = 1.0f + 8.0f * (float)dmUtilities.RandomDouble();

            return true;
        }
    }
}
