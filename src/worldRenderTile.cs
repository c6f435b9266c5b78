namespace DungeonMans
{
    /// <summary>
    /// Per-tile terrain score bitmask used to choose tile borders from neighbouring terrain.
    /// </summary>
    public class worldRenderTile
    {
        public int iTopLeftTile;
                
        public char[] terrainScores;

        /// <summary>
        /// Each terrain slot gets the neighbour's bit value ORed in; a null neighbour, such as one
        /// off the map, adds nothing.
        /// </summary>
        public void ApplyScoresForTile(WorldTile tile, char value)
        {
            if (tile == null)
            {
                return;
            }

            if (tile.pathTerrain != TerrainType.TT_NONE)
            {
                terrainScores[(int)tile.pathTerrain] |= value;
            }
            else
            {
                int iTerrain = (int)tile.iTerrain;
                terrainScores[iTerrain] |= value;

                // Interior walls also count as ordinary walls, so wall borders still meet them.
                if (tile.iTerrain == TerrainType.TT_WALL_INTERIOR)
                {
                    terrainScores[(int)TerrainType.TT_WALL] |= value;
                }

                // forest mountain weights are super wonky.
                // always use forest, and clear the mountain score.
                if (tile.iTerrain == TerrainType.TT_FORESTMOUNTAIN)
                {
                    terrainScores[(int)TerrainType.TT_FOREST] |= value;
                    // AND with zero clears the mountain score fully, including bits set by earlier
                    // neighbours.
                    terrainScores[(int)TerrainType.TT_MOUNTAIN] &= (char)(0);
                }

                // CHEST BORDERS ON SECRET! Chest is the weakest, secret raises to water level
                // and water always wins. there's never a reason to not put
                // secret borders around a chest.
                terrainScores[(int)TerrainType.TT_SECRET] |= terrainScores[(int)TerrainType.TT_CHEST];
                // These two lines run after every non-path neighbour, so any chest or water bit
                // already present is copied into the secret slot too.
                terrainScores[(int)TerrainType.TT_SECRET] |= terrainScores[(int)TerrainType.TT_WATER];


            }



        }
    }
}
