/*
 * Holds one area's tiles as a flat row-major array (index = x + y * width) and provides the
 * services other code calls on that grid: tile and neighbour lookup, tile replacement by
 * archetype, flood-fill reachability, a sorted best-first path search, two line-of-sight methods,
 * and choosing sprite-sheet rectangles for walls, floors and paths. InitializeWorld or
 * CreateNewFromLevelEditor must run first, because they size worldTileData and set iMaxTiles,
 * which every loop and bounds check reads. The render-data passes and the search methods read
 * neighbouring tiles and dereference every slot, so the grid must be fully filled before they run.
 * The searches share per-tile scratch fields (bClosed, bInOpenList, dPathingCost, pathPrev,
 * fExtraFlavorCost), so only one search may use them at a time. Generation itself is left to
 * virtual hooks, and the t_ fields let a worker thread run GenerateWorldViaThread after
 * PrepareForThread has stored its arguments.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.Windows.Forms;

namespace DungeonMans
{
    /// <summary>
    /// Base class for an area's map; subclasses override the virtual generation, threat,
    /// sight-radius and texture hooks, while the grid, search and render-data logic here is shared.
    /// </summary>
    public class wgWorldData
    {
        public enum TileObjectType
        {
            TT_TOWN,
            TT_RUIN,
            TT_CAVE,
            TT_TOWER,
        }

        /// <summary>
        /// When true, DetermineCymeroWallData never picks the random decorated middle walls
        /// (middle_03 to middle_07) and only alternates middle_01 and middle_02 by column parity.
        /// </summary>
        public bool bCymeroRendering_ForceNoFancyWalls;
        
        /// <summary>
        /// Indices of tiles whose bExplored flag ExecuteMapSteal cleared, kept so RestoreStolenMap
        /// can set them back; created on first use.
        /// </summary>
        protected List<int> stolenTiles;

        protected int iWorldSizeX;      // world width
        protected int iWorldSizeY;      // world height
        /// <summary>
        /// Always width * height; every index loop and GetTile(int) bounds check uses it, so it
        /// must match the length of worldTileData.
        /// </summary>
        protected int iMaxTiles;        // width * height
        /// <summary>
        /// Tile indices; Update drops an index once no creature on that tile still has
        /// iRevealedDespiteLOSRounds above zero.
        /// </summary>
        public List<int> forcedRevealedTilesList = new List<int>();

        // Array of WorldTiles, containing all tiles in the
        // world for the current level being played.
        public WorldTile[] worldTileData;
        /// <summary>
        /// One worldRenderTile per tile index, rebuilt wholesale by GenerateRenderTiles; each entry
        /// scores the 2x2 block whose top-left is that tile.
        /// </summary>
        public worldRenderTile[] renderTileData;

        protected Random randObj;
        /// <summary>
        /// Returned unchanged by the base GetStartLocation; subclasses are expected to assign it
        /// during generation.
        /// </summary>
        protected LocValue startLocation;

        /// <summary>
        /// Created empty by InitializeWorld; CheckForFreeArea rejects any rectangle that contains a
        /// tile listed here.
        /// </summary>
        private List<WorldTile> WallList;

        /// <summary>
        /// Kept if already set when InitializeWorld runs; otherwise derived from levelName with
        /// spaces turned into underscores, e.g. "Old Keep" becomes "Old_Keep".
        /// </summary>
        public string saveName;
        
        public string levelName;
        public string overworldName;        

        // If true, when the traveler is scanning for good places to step to
        // it will allow him to use a "local search", instead of searching for
        // a path to the *ideal* goal tile, it will settle for a path to the closest
        // tile to that goal tile.
        public bool bUseLocalPathing;
        /// <summary>
        /// Only read while bUseLocalPathing is true; FindBestPath then ignores children more than
        /// 50 tiles (2500 squared) from this location, so it must lie inside the map.
        /// </summary>
        public LocValue pathingCenter;

        // Trap table to use for this area.
        public string trapTable;
        public string trapHallTable;

        public Color dungeonBGColor;
        public Color unlitColor;

        /// <summary>
        /// Seventeen sprite-sheet offsets filled by InitLocValuesByBitValue; stays null until that
        /// method runs.
        /// </summary>
        public LocValue[] LocValuesByBitValue;

        /// <summary>
        /// Stays -1 until Update finds an entry for levelName in the gazetteer; the lookup repeats
        /// on every Update while the value is still negative.
        /// </summary>
        public int myIDInGazetteer = -1;

        // for updated world threading system........
        public int t_WorldGenSeed;
        public dmGame theGame;
        public string t_strAreaName;
        public int t_floorNum;
        public string t_strGenData;
        public dmMenace t_menace;
        public dmAreaData genData;
        public int baseThreat;
        public bool bAlwaysVisible;
        //...................

        public List<DungeonSenseMessage> strDungeonSenseMessages;

        /// <summary>
        /// Archetype names queued by AddPolymorphicActorArcToUpdate; Update processes every queued
        /// name once and then clears the list.
        /// </summary>
        protected List<string> polymorphicActorsThatNeedUpdating;

        public Func<dmHero, dmActor, bool> onPlayerDiedHereFunc;
        public Func<dmMonster, dmActor, bool> onBossDiedHereFunc;

        /// <summary>
        /// DetermineCymeroFloorData asks this when a floor tile has no tile below it (bottom row);
        /// returning true makes the map edge draw a hanging wall edge as if a wall were there.
        /// </summary>
        public virtual bool ShouldDrawHangingEdgeTileIfTileUnderMeIsNull()
        {
            return true;
        }

        /// <summary>
        /// Walks every tile once: floor tiles get floor, shadow and hanging-edge data, wall tiles
        /// get wall data, and then any tile whose pathTerrain is not plains gets a second pass in
        /// path mode. The path pass runs after the floor pass and overwrites rectCymeroWall, the
        /// half-wall rectangles and bottomWallStyle, so path edges win over the wall sprites.
        /// Random choices inside make repeated calls produce different floor and wall variants.
        /// </summary>
        public virtual void CreateCymeroRenderDataForTiles()
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile testTile = GetTile(i);
                if (testTile != null)
                {
                    if (IsFloorTile(testTile))
                    {
                        DetermineCymeroFloorData(testTile);
                    }
                    else if (testTile.IsWall())
                        DetermineCymeroWallData(testTile, false);

                    // Runs for floor tiles too, not just walls, so a plains floor carrying a road
                    // or other path terrain gets path-edge rectangles on top of its floor data.
                    if (testTile.pathTerrain != TerrainType.TT_PLAINS)
                        DetermineCymeroWallData(testTile, true);
                }
            }           
        }

        // Does the same as CreateCymeroRenderDataForTiles, but only sets up the passed in tile and not all tiles in the map
        public virtual void CreateCymeroRenderDataForThisOneTileHereOnly(WorldTile justMe)
        {
            // Same per-tile steps as the whole-map pass; neighbours are read but not updated, so
            // changing one tile can leave its neighbours' sprites stale until they are recomputed.
            if (justMe == null)
                return;

             if (IsFloorTile(justMe))
            {
                 DetermineCymeroFloorData(justMe);
            }
            else if (justMe.IsWall())
            {
                DetermineCymeroWallData(justMe, false);
            }

             if (justMe.pathTerrain != TerrainType.TT_PLAINS)
                 DetermineCymeroWallData(justMe, true);
        }

        /// <summary>
        /// Two modes share this method: wall mode treats IsWall() tiles as "same", path mode treats
        /// tiles whose pathTerrain is not plains as "same". If a south neighbour exists and is not
        /// the same kind, the tile is a bottom face and gets a bottomWallStyle from its east and
        /// west neighbours; otherwise it gets left and right half styles from the side and
        /// diagonal-south neighbours. The chosen styles are then turned into sprite rectangles,
        /// from the path sheet in path mode.
        /// </summary>
        protected virtual void DetermineCymeroWallData(WorldTile wallTile, bool bActuallyDeterminePathData)
        {
            WorldTile southTile = 
                GetTileNeighbor(wallTile, CompassDirection.CD_S);

            // True when the tile below is the same kind (wall below a wall, path below a path);
            // such tiles, and tiles on the bottom row with no south neighbour, go to the half-wall
            // branch instead of getting a bottom face.
            bool weArentHandlingThisYet = southTile != null && (bActuallyDeterminePathData ? 
                southTile.pathTerrain != TerrainType.TT_PLAINS : 
                southTile.IsWall());

            if (southTile != null && !weArentHandlingThisYet)
            {
                // Bit 1 is set when the east neighbour is missing or the same kind, bit 2 for the
                // west. Example: wall to the east, floor to the west gives 1, which picks
                // wall_left; both sides walls gives 3, a middle piece. The map edge counts as the
                // same kind, so a wall at column 0 always has bit 2.
                int iCYMEROData = 0;
                WorldTile eastOrWestTile = null;

                if (bActuallyDeterminePathData)
                {
                    // Figure out how wide the wall is

                    // Right portion of tile
                    eastOrWestTile = GetTileNeighbor(wallTile, CompassDirection.CD_E);
                    if (eastOrWestTile == null ||
                        eastOrWestTile.pathTerrain != TerrainType.TT_PLAINS)
                        iCYMEROData ^= 0x1;

                    // Left portion of tile
                    eastOrWestTile = GetTileNeighbor(wallTile, CompassDirection.CD_W);
                    if (eastOrWestTile == null ||
                        eastOrWestTile.pathTerrain != TerrainType.TT_PLAINS)
                        iCYMEROData ^= 0x2;
                }
                else
                {
                    // Figure out how wide the wall is

                    // Right portion of tile
                    eastOrWestTile = GetTileNeighbor(wallTile, CompassDirection.CD_E);

                    if (eastOrWestTile == null || eastOrWestTile.IsWall())
                        iCYMEROData ^= 0x1;

                    // Left portion of tile
                    eastOrWestTile = GetTileNeighbor(wallTile, CompassDirection.CD_W);
                    if (eastOrWestTile == null || eastOrWestTile.IsWall())
                        iCYMEROData ^= 0x2;
                }

                // Now pick the texture we are going to use
                if (iCYMEROData == 0)  
                    wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_narrow;
                else if (iCYMEROData == 1) // right
                    wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_left;
                else if (iCYMEROData == 2) // left
                    wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_right;
                else // (iCYMEROData == 3) // middle
                {
                    // Path mode always uses middle_01. Wall mode usually alternates middle_01 and
                    // middle_02 by even or odd column so runs of wall don't repeat one sprite;
                    // about one time in ten, unless the force flag is set, one of five decorated
                    // middles is drawn at random instead.
                    if (bActuallyDeterminePathData)
                        wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_01;
                    else if (bCymeroRendering_ForceNoFancyWalls || dmUtilities.RandomInt() % 10 != 0)
                    {
                        if (wallTile.Location.X % 2 == 0)
                            wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_01;
                        else
                            wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_02;

                    }
                    else
                    {
                        // Five equally likely cases, so each decorated middle appears on roughly
                        // one in fifty plain middle positions.
                        switch (dmUtilities.RandomInt() % 5)
                        {
                            case 0:
                                wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_03;
                                break;
                            case 1:
                                wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_04;
                                break;
                            case 2:
                                wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_05;
                                break;
                            case 3:
                                wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_06;
                                break;
                            case 4:
                                wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_07;
                                break;
                        }
                    }
                }
            }
            else
            {
                // Only reached for tiles without a bottom face; each half looks at the horizontal
                // neighbour and the diagonal below it on that side.
                wallTile.leftWallHalf = bActuallyDeterminePathData ?
                    DeterminePathHalf(wallTile, CompassDirection.CD_W, CompassDirection.CD_SW) :
                    DetermineWallHalf(wallTile, CompassDirection.CD_W, CompassDirection.CD_SW);

                wallTile.rightWallHalf = bActuallyDeterminePathData ?
                    DeterminePathHalf(wallTile, CompassDirection.CD_E, CompassDirection.CD_SE) :
                    DetermineWallHalf(wallTile, CompassDirection.CD_E, CompassDirection.CD_SE);
            }

            // Default the rectangle (which sprite to render) to the a nothing sprite
            wallTile.rectCymeroWall = new Rectangle(0, 0, 64, 64);

            // Path tiles take their offsets from DeterminePathRenderRectangles and leave here,
            // because the wall-sheet offsets below do not apply to them.
            if (bActuallyDeterminePathData)
            {
                DeterminePathRenderRectangles(wallTile);
                return;
            }

            // Only set this if we are going to draw a sprite at that bottom
            // otherwise, the nothing rect is already set from the above 
            // assignment in this method
            if (wallTile.bottomWallStyle != WorldTile.cymeroBottomWallStyle.none)
            {
                // fences can be special
                if (wallTile.IsFence() && (int)wallTile.bottomWallStyle > 2 && (int)wallTile.bottomWallStyle <= 7)
                    wallTile.bottomWallStyle = WorldTile.cymeroBottomWallStyle.wall_middle_02;

                // Maps the style to a 64x64 cell on the wall sheet; a style without a case keeps
                // the (0, 0) cell assigned above.
                switch (wallTile.bottomWallStyle)
                {
                    case WorldTile.cymeroBottomWallStyle.wall_left:
                        wallTile.rectCymeroWall.X = 0;
                        wallTile.rectCymeroWall.Y = 192;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_right:
                        wallTile.rectCymeroWall.X = 192;
                        wallTile.rectCymeroWall.Y = 192;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_narrow:
                        wallTile.rectCymeroWall.X = 320;
                        wallTile.rectCymeroWall.Y = 128;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_middle_01:
                        wallTile.rectCymeroWall.X = 64;
                        wallTile.rectCymeroWall.Y = 192;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_middle_02:
                        wallTile.rectCymeroWall.X = 128;
                        wallTile.rectCymeroWall.Y = 192;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_middle_03:
                        wallTile.rectCymeroWall.X = 384;
                        wallTile.rectCymeroWall.Y = 256;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_middle_04:
                        wallTile.rectCymeroWall.X = 448;
                        wallTile.rectCymeroWall.Y = 256;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_middle_05:
                        wallTile.rectCymeroWall.X = 320;
                        wallTile.rectCymeroWall.Y = 320;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_middle_06:
                        wallTile.rectCymeroWall.X = 384;
                        wallTile.rectCymeroWall.Y = 320;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_middle_07:
                        wallTile.rectCymeroWall.X = 448;
                        wallTile.rectCymeroWall.Y = 320;
                        break;
                }
            }

            // Half rectangles are 32x64, so the left and right halves of one cell sit 32 pixels
            // apart: none is (64,64) on the left and (96,64) on the right, corner_north is
            // (320,256) and (352,256).
            wallTile.rectCymeroLeftWallHalf = new Rectangle(0, 0, 32, 64);

            // Every cymeroSolidWallHalf value that DetermineWallHalf can return has a case, so
            // each wall tile ends with a defined left half.
            switch (wallTile.leftWallHalf)
            {
                case WorldTile.cymeroSolidWallHalf.none:
                    wallTile.rectCymeroLeftWallHalf.X = 64;
                    wallTile.rectCymeroLeftWallHalf.Y = 64;
                    break;
                case WorldTile.cymeroSolidWallHalf.corner_north:
                    wallTile.rectCymeroLeftWallHalf.X = 320;
                    wallTile.rectCymeroLeftWallHalf.Y = 256;
                    break;
                case WorldTile.cymeroSolidWallHalf.corner_south:
                    wallTile.rectCymeroLeftWallHalf.X = 320;
                    wallTile.rectCymeroLeftWallHalf.Y = 192;
                    break;
                case WorldTile.cymeroSolidWallHalf.edge:
                    wallTile.rectCymeroLeftWallHalf.X = 0;
                    wallTile.rectCymeroLeftWallHalf.Y = 64;
                    break;
            }

            wallTile.rectCymeroRightWallHalf = new Rectangle(0, 0, 32, 64);

            switch (wallTile.rightWallHalf)
            {
                case WorldTile.cymeroSolidWallHalf.none:
                    wallTile.rectCymeroRightWallHalf.X = 96;
                    wallTile.rectCymeroRightWallHalf.Y = 64;                    
                    break;
                case WorldTile.cymeroSolidWallHalf.corner_north:
                    wallTile.rectCymeroRightWallHalf.X = 352;
                    wallTile.rectCymeroRightWallHalf.Y = 256;
                    break;
                case WorldTile.cymeroSolidWallHalf.corner_south:
                    wallTile.rectCymeroRightWallHalf.X = 352;
                    wallTile.rectCymeroRightWallHalf.Y = 192;
                    break;
                case WorldTile.cymeroSolidWallHalf.edge:
                    wallTile.rectCymeroRightWallHalf.X = 224;
                    wallTile.rectCymeroRightWallHalf.Y = 64;
                    break;
            }
        }

        /// <summary>
        /// Path-sheet version of the rectangle mapping. The path branch of DetermineCymeroWallData
        /// only produces narrow, left, right and middle_01 bottoms, so only those have cases; any
        /// other style keeps the (0,0) cell the caller set.
        /// </summary>
        private void DeterminePathRenderRectangles(WorldTile pathFloorTile)
        {
            if (pathFloorTile.bottomWallStyle != WorldTile.cymeroBottomWallStyle.none)
            {
                switch (pathFloorTile.bottomWallStyle)
                {
                    case WorldTile.cymeroBottomWallStyle.wall_left:
                        pathFloorTile.rectCymeroWall.X = 0;
                        pathFloorTile.rectCymeroWall.Y = 64;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_right:
                        pathFloorTile.rectCymeroWall.X = 128;
                        pathFloorTile.rectCymeroWall.Y = 64;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_narrow:
                        pathFloorTile.rectCymeroWall.X = 192;
                        pathFloorTile.rectCymeroWall.Y = 0;
                        break;
                    case WorldTile.cymeroBottomWallStyle.wall_middle_01:
                        pathFloorTile.rectCymeroWall.X = 64;
                        pathFloorTile.rectCymeroWall.Y = 128;
                        break;
                }
            }

            // Same 32-pixel left/right pairing as the wall sheet: corner_north is (192,64) on the
            // left and (224,64) on the right.
            pathFloorTile.rectCymeroLeftWallHalf = new Rectangle(0, 0, 32, 64);

            switch (pathFloorTile.leftWallHalf)
            {
                case WorldTile.cymeroSolidWallHalf.none:
                    pathFloorTile.rectCymeroLeftWallHalf.X = 64;
                    pathFloorTile.rectCymeroLeftWallHalf.Y = 64;
                    break;
                case WorldTile.cymeroSolidWallHalf.corner_north:
                    pathFloorTile.rectCymeroLeftWallHalf.X = 192;
                    pathFloorTile.rectCymeroLeftWallHalf.Y = 64;
                    break;
                case WorldTile.cymeroSolidWallHalf.corner_south:
                    pathFloorTile.rectCymeroLeftWallHalf.X = 192;
                    pathFloorTile.rectCymeroLeftWallHalf.Y = 128;
                    break;
                case WorldTile.cymeroSolidWallHalf.edge:
                    pathFloorTile.rectCymeroLeftWallHalf.X = 0;
                    pathFloorTile.rectCymeroLeftWallHalf.Y = 64;
                    break;
            }

            pathFloorTile.rectCymeroRightWallHalf = new Rectangle(0, 0, 32, 64);

            switch (pathFloorTile.rightWallHalf)
            {
                case WorldTile.cymeroSolidWallHalf.none:
                    pathFloorTile.rectCymeroRightWallHalf.X = 96;
                    pathFloorTile.rectCymeroRightWallHalf.Y = 64;
                    break;
                case WorldTile.cymeroSolidWallHalf.corner_north:
                    pathFloorTile.rectCymeroRightWallHalf.X = 224;
                    pathFloorTile.rectCymeroRightWallHalf.Y = 64;
                    break;
                case WorldTile.cymeroSolidWallHalf.corner_south:
                    pathFloorTile.rectCymeroRightWallHalf.X = 224;
                    pathFloorTile.rectCymeroRightWallHalf.Y = 128;
                    break;
                case WorldTile.cymeroSolidWallHalf.edge:
                    pathFloorTile.rectCymeroRightWallHalf.X = 160;
                    pathFloorTile.rectCymeroRightWallHalf.Y = 64;
                    break;
            }
        }

        /// <summary>
        /// Classifies one side of a wall from its horizontal neighbour H and the diagonal-south
        /// neighbour D on that side, where a missing tile counts as wall. H open and D wall gives
        /// corner_north; H open and D open gives edge; H wall and D wall gives none; H wall and D
        /// open gives corner_south.
        /// </summary>
        private WorldTile.cymeroSolidWallHalf DetermineWallHalf(WorldTile wallTile,
            CompassDirection checkDirectionHorizontal,
            CompassDirection checkDirectionSouthHorizontal)
        {
            WorldTile horizontalTile = GetTileNeighbor(wallTile,
                checkDirectionHorizontal);
            WorldTile southHorizontalTile = GetTileNeighbor(wallTile,
                checkDirectionSouthHorizontal);

            WorldTile.cymeroSolidWallHalf whichHalf = WorldTile.cymeroSolidWallHalf.none;

            // tiles on both sides of tile are not walls, like doorways
            if (horizontalTile != null && !horizontalTile.IsWall())
            {
                // The only wall is behind us
                if (southHorizontalTile == null || southHorizontalTile.IsWall())
                {
                    whichHalf = WorldTile.cymeroSolidWallHalf.corner_north;
                }
                else // The only wall is in front of us there is no wall in any direction
                {
                    whichHalf = WorldTile.cymeroSolidWallHalf.edge;
                }
            }
            else
            {
                // Only the tile on the opposite half of the doorway is a wall
                if (southHorizontalTile == null || southHorizontalTile.IsWall())
                {
                    whichHalf = WorldTile.cymeroSolidWallHalf.none;
                }
                else // There is south tile side tile that is not a wall... it is a corner
                {
                    whichHalf = WorldTile.cymeroSolidWallHalf.corner_south;
                }
            }

            return whichHalf;
        }

        /// <summary>
        /// Same four-way table as DetermineWallHalf, but "open" means pathTerrain is plains and
        /// "solid" means a path tile or no tile at all.
        /// </summary>
        private WorldTile.cymeroSolidWallHalf DeterminePathHalf(WorldTile wallTile,
            CompassDirection checkDirectionHorizontal,
            CompassDirection checkDirectionSouthHorizontal)
        {
            WorldTile horizontalTile = GetTileNeighbor(wallTile,
                checkDirectionHorizontal);
            WorldTile southHorizontalTile = GetTileNeighbor(wallTile,
                checkDirectionSouthHorizontal);

            WorldTile.cymeroSolidWallHalf whichHalf = WorldTile.cymeroSolidWallHalf.none;

            // tiles on both sides of tile are not walls, like doorways
            if (horizontalTile != null && horizontalTile.pathTerrain == TerrainType.TT_PLAINS)
            {
                // The only wall is behind us
                if (southHorizontalTile == null ||
                    southHorizontalTile.pathTerrain != TerrainType.TT_PLAINS)
                {
                    whichHalf = WorldTile.cymeroSolidWallHalf.corner_north;
                }
                else // The only wall is in front of us there is no wall in any direction
                {
                    whichHalf = WorldTile.cymeroSolidWallHalf.edge;
                }
            }
            else
            {
                // Only the tile on the opposite half of the doorway is a wall
                if (southHorizontalTile == null ||
                    southHorizontalTile.pathTerrain != TerrainType.TT_PLAINS)
                {
                    whichHalf = WorldTile.cymeroSolidWallHalf.none;
                }
                else // There is south tile side tile that is not a wall... it is a corner
                {
                    whichHalf = WorldTile.cymeroSolidWallHalf.corner_south;
                }
            }

            return whichHalf;
        }

        /// <summary>
        /// Picks a random basic floor variant (style 4 about one time in ten, otherwise 0 to 3 with
        /// random mirroring), then a hanging wall edge from the south, south-east and south-west
        /// neighbours, then a shadow from the north, north-west and west neighbours. The shadow
        /// cell, when there is one, replaces the basic floor cell and turns mirroring off.
        /// </summary>
        protected virtual void DetermineCymeroFloorData(WorldTile floorTile)
        {
            WorldTile southTile = GetTileNeighbor(floorTile, CompassDirection.CD_S);
            //  if nothing is under us then we should draw hang over sprite

            if (dmUtilities.RandomInt() % 10 == 1)
            {
                // Style 4 leaves bMirrorFloorTile at its previous value, because only the other
                // branch assigns it.
                floorTile.basicFloorStyle = 4;
            }
            else
            {
                floorTile.basicFloorStyle = dmUtilities.RandomInt() % 4;
                floorTile.bMirrorFloorTile = dmUtilities.RandomInt() % 10 > 4;
            }

            // If the tile we are checking isn't a wall, we have to determine if we need to
            // put a hanging wall edge piece on this tile
            if (!floorTile.IsWall())
            {
                // A hanging edge is drawn on floor whose south neighbour is a wall, or on the
                // bottom row when the subclass hook allows it, so the top of the wall below
                // appears to overlap the floor.
                if ((southTile == null && ShouldDrawHangingEdgeTileIfTileUnderMeIsNull()) || (southTile != null && southTile.IsWall()))
                {
                    // Bit 1 when the south-east tile is missing or a wall, bit 2 for the
                    // south-west. Example: wall to the south-east, floor to the south-west gives
                    // 1, edge_left; both walls gives 3, a middle edge alternating by column
                    // parity.
                    int hangIndex = 0;
                    WorldTile cornerTile = null;

                    cornerTile = GetTileNeighbor(floorTile, CompassDirection.CD_SE);
                    if (cornerTile == null || cornerTile.IsWall())
                        hangIndex ^= 0x1;

                    cornerTile = GetTileNeighbor(floorTile, CompassDirection.CD_SW);
                    if (cornerTile == null || cornerTile.IsWall())
                        hangIndex ^= 0x2;

                    if (hangIndex == 0)
                        floorTile.hangingWallEdgeStyle = WorldTile.cymeroTopWallStyle.edge_narrow;
                    else if (hangIndex == 1)
                        floorTile.hangingWallEdgeStyle = WorldTile.cymeroTopWallStyle.edge_left;
                    else if (hangIndex == 2)
                        floorTile.hangingWallEdgeStyle = WorldTile.cymeroTopWallStyle.edge_right;
                    else
                    {
                        if (floorTile.Location.X % 2 == 0)
                            floorTile.hangingWallEdgeStyle = WorldTile.cymeroTopWallStyle.edge_middle_01;
                        else
                            floorTile.hangingWallEdgeStyle = WorldTile.cymeroTopWallStyle.edge_middle_02;
                    }
                }
                else
                    floorTile.hangingWallEdgeStyle = WorldTile.cymeroTopWallStyle.none;
            }
            else
                floorTile.hangingWallEdgeStyle = WorldTile.cymeroTopWallStyle.none;

            WorldTile northTile = null;
            WorldTile northWestTile = null;
            WorldTile westTile = null;

            //determine if there is a wall that is forcing a shadow
            int iXORData = 0;

            // Check north tile
            northTile = GetTileNeighbor(floorTile, CompassDirection.CD_N);
            // Bits: north = 1, north-west = 2, west = 4; a missing tile counts as a wall, but
            // fences never cast a shadow. Example: walls to the north and west with open
            // north-west gives 5, kitty_corner; all three gives 7, inner_corner.
            if (northTile == null || (northTile.IsWall() && !northTile.IsFence()))
                iXORData ^= 0x1;

            // Check north west tile
            northWestTile = GetTileNeighbor(floorTile, CompassDirection.CD_NW);
            if (northWestTile == null || (northWestTile.IsWall() && !northWestTile.IsFence()))
                iXORData ^= 0x2;

            // Check west tile
            westTile = GetTileNeighbor(floorTile, CompassDirection.CD_W);
            if (westTile == null || (westTile.IsWall() && !westTile.IsFence()))
                iXORData ^= 0x4;

            switch (iXORData)
            {
                case 1:
                    floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.bottom_left;
                    break;
                case 2:
                    floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.bottom_right;
                    break;
                case 3:
                    if (floorTile.Location.X % 2 == 0)
                        floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.bottom_middle_01;
                    else
                        floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.bottom_middle_02;
                    break;
                case 4:
                    floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.right_top;
                    break;
                case 5:
                    floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.kitty_corner;
                    break;
                case 6: // north middle                        
                    // The north-middle case alternates on row parity, unlike the bottom-middle
                    // case above which uses column parity.
                    if (floorTile.Location.Y % 2 == 0)
                        floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.right_middle_1;
                    else
                        floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.right_middle_2;
                    break;
                case 7:
                    floorTile.floorShadowStyle = WorldTile.cymeroTileShadow.inner_corner;
                    break;
            }            

            // Both rectangles reset to the (0,0) cell first, so a style with no case below ends up
            // drawing that cell.
            floorTile.rectCymeroFloor = new Rectangle(0, 0, 64, 64);
            floorTile.rectCymeroHangingWall = new Rectangle(0, 0, 64, 64);

            // Shadowed floor always uses its shadow cell and is never mirrored, so the shadow edge
            // stays on the side of the wall that casts it.
            if (floorTile.floorShadowStyle != WorldTile.cymeroTileShadow.none)
            {
                // If there is a wall above this one we don't want to do a mirror drawing. They look odd.
                if (floorTile.bMirrorFloorTile)
                    floorTile.bMirrorFloorTile = false;

                switch (floorTile.floorShadowStyle)
                {
                    case WorldTile.cymeroTileShadow.bottom_middle_01:
                        floorTile.rectCymeroFloor.X = 64;
                        floorTile.rectCymeroFloor.Y = 256;
                        break;
                    case WorldTile.cymeroTileShadow.bottom_middle_02:
                        floorTile.rectCymeroFloor.X = 128;
                        floorTile.rectCymeroFloor.Y = 256;
                        break;
                    case WorldTile.cymeroTileShadow.bottom_left:
                        floorTile.rectCymeroFloor.X = 0;
                        floorTile.rectCymeroFloor.Y = 256;
                        break;
                    case WorldTile.cymeroTileShadow.bottom_right:
                        floorTile.rectCymeroFloor.X = 256;
                        floorTile.rectCymeroFloor.Y = 256;
                        break;
                    case WorldTile.cymeroTileShadow.right_middle_1:
                        floorTile.rectCymeroFloor.X = 256;
                        floorTile.rectCymeroFloor.Y = 192;
                        break;
                    case WorldTile.cymeroTileShadow.right_middle_2:
                        floorTile.rectCymeroFloor.X = 256;
                        floorTile.rectCymeroFloor.Y = 128;
                        break;
                    case WorldTile.cymeroTileShadow.right_top:
                        floorTile.rectCymeroFloor.X = 0;
                        floorTile.rectCymeroFloor.Y = 384;
                        break;
                    case WorldTile.cymeroTileShadow.kitty_corner:
                        floorTile.rectCymeroFloor.X = 256;
                        floorTile.rectCymeroFloor.Y = 384;
                        break;
                    case WorldTile.cymeroTileShadow.inner_corner:
                        floorTile.rectCymeroFloor.X = 256;
                        floorTile.rectCymeroFloor.Y = 320;
                        break;
                }
            }
            else
            {
                // Style 4 points at the same cell as style 1, (64,320).
                switch (floorTile.basicFloorStyle)
                {
                    case 0:
                        floorTile.rectCymeroFloor.X = 0;
                        floorTile.rectCymeroFloor.Y = 320;
                        break;
                    case 1:
                        floorTile.rectCymeroFloor.X = 64;
                        floorTile.rectCymeroFloor.Y = 320;
                        break;
                    case 2:
                        floorTile.rectCymeroFloor.X = 128;
                        floorTile.rectCymeroFloor.Y = 320;
                        break;
                    case 3:
                        floorTile.rectCymeroFloor.X = 192;
                        floorTile.rectCymeroFloor.Y = 320;
                        break;
                    case 4:
                        floorTile.rectCymeroFloor.X = 64;
                        floorTile.rectCymeroFloor.Y = 320;
                        break;
                }
            }

            // A hanging style of none has no case, so rectCymeroHangingWall keeps the (0,0) cell.
            switch (floorTile.hangingWallEdgeStyle)
            {
                case WorldTile.cymeroTopWallStyle.edge_left:
                    floorTile.rectCymeroHangingWall.X = 0;
                    floorTile.rectCymeroHangingWall.Y = 0;
                    break;
                case WorldTile.cymeroTopWallStyle.edge_middle_01:
                    floorTile.rectCymeroHangingWall.X = 64;
                    floorTile.rectCymeroHangingWall.Y = 0;
                    break;
                case WorldTile.cymeroTopWallStyle.edge_middle_02:
                    floorTile.rectCymeroHangingWall.X = 128;
                    floorTile.rectCymeroHangingWall.Y = 0;
                    break;
                case WorldTile.cymeroTopWallStyle.edge_right:
                    floorTile.rectCymeroHangingWall.X = 192;
                    floorTile.rectCymeroHangingWall.Y = 0;
                    break;
                case WorldTile.cymeroTopWallStyle.edge_narrow:
                    floorTile.rectCymeroHangingWall.X = 320;
                    floorTile.rectCymeroHangingWall.Y = 0;
                    break;
            }
        }

        /// <summary>
        /// Builds a mask from the four orthogonal neighbours with the same iTerrain: stepping the
        /// compass by two visits N, E, S, W (bits 1, 2, 4, 8, as in DeterminePolymorphicState).
        /// Example: same terrain east, south and west but not north gives 14, which adds 64 to X.
        /// The offset is added to the given sheet corner and written to rectCymeroFloor and
        /// texCoords; the vector is a struct parameter, so the caller's copy is not changed.
        /// </summary>
        protected virtual void ConvertFloorToSpecialCarpetTile(WorldTile checkTile, Vector2 vTopLeftSourceCorner)
        {
            int iData = 0;
            int mod = 1;
            for (CompassDirection dir = CompassDirection.CD_N;
                dir < CompassDirection.CD_MAX;
                dir = (CompassDirection)((int)dir + 2))
            {
                WorldTile test = GetTileNeighbor(checkTile, dir);
                if (test != null && test.iTerrain == checkTile.iTerrain)
                    iData |= mod;

                mod *= 2;
            }

            // Mask 6 (same terrain east and south) keeps the base corner with no offset; every
            // mask without its own case, including 15, uses the centre cell at +64,+64.
            switch (iData)
            {
                case 14: // Inner Top Right Corner
                    vTopLeftSourceCorner.X += 64;
                    break;
                case 12: // Inner Top Left Corner
                    vTopLeftSourceCorner.X += 128;
                    break;
                case 13: // Inner Bottom Right Corner
                    vTopLeftSourceCorner.X += 128;
                    vTopLeftSourceCorner.Y += 64;
                    break;
                case 9: // Inner Bottom Left Corner
                    vTopLeftSourceCorner.X += 128;
                    vTopLeftSourceCorner.Y += 128;
                    break;
                case 11: // Outer Bottom Right Corner
                    vTopLeftSourceCorner.X += 64;
                    vTopLeftSourceCorner.Y += 128;
                    break;
                case 3: // Outer Top Right Corner
                    vTopLeftSourceCorner.Y += 128;
                    break;
                case 7: // Bottom Outer Link
                    vTopLeftSourceCorner.Y += 64;
                    break;
                case 6: // No neighbors of the same Material
                    break;
                default: // Just anything else we do this
                    vTopLeftSourceCorner.X += 64;
                    vTopLeftSourceCorner.Y += 64;
                    break;
            }
            checkTile.rectCymeroFloor.X = (int)vTopLeftSourceCorner.X;
            checkTile.rectCymeroFloor.Y = (int)vTopLeftSourceCorner.Y;
            checkTile.texCoords = (LocValue)vTopLeftSourceCorner;
            checkTile.bMirrorFloorTile = false;
        }

        /// <summary>
        /// iFancyFloorSealIDX is 1-based and indexes a grid of 64-pixel cells three columns wide.
        /// Example: index 5 gives misc 4, column 4 % 3 = 1 and row 4 / 3 = 1, so the cell is the
        /// corner plus (64,64). Index 0 would give misc -1, and C# integer remainder keeps the
        /// sign, so the X offset would be -64.
        /// </summary>
        protected virtual void ConvertFloorToMutliTileArt(WorldTile checkTile, Vector2 vTopLeftSourceCorner)
        {
            int misc = checkTile.iFancyFloorSealIDX - 1;
            vTopLeftSourceCorner.X += (float)((misc % 3) * 64);
            vTopLeftSourceCorner.Y += (float)((misc / 3) * 64);
            checkTile.rectCymeroFloor.X = (int)vTopLeftSourceCorner.X;
            checkTile.rectCymeroFloor.Y = (int)vTopLeftSourceCorner.Y;
            checkTile.bMirrorFloorTile = false;
        }

        /// <summary>
        /// Moves a floor whose shadow style is already chosen onto the exterior rows of the sheet;
        /// both right_middle variants share one cell, and any style without a case keeps its
        /// current rectangle.
        /// </summary>
        protected virtual void ConvertTileFloorTextureDataToExteriorFloor(WorldTile checkTile)
        {
            switch (checkTile.floorShadowStyle)
            {
                case WorldTile.cymeroTileShadow.bottom_left:
                    checkTile.rectCymeroFloor.X = 0;
                    checkTile.rectCymeroFloor.Y = 448;
                    break;
                case WorldTile.cymeroTileShadow.bottom_middle_01:
                    checkTile.rectCymeroFloor.X = 64;
                    checkTile.rectCymeroFloor.Y = 448;
                    break;
                case WorldTile.cymeroTileShadow.bottom_middle_02:
                    checkTile.rectCymeroFloor.X = 128;
                    checkTile.rectCymeroFloor.Y = 448;
                    break;
                case WorldTile.cymeroTileShadow.academy_exception_corner:
                    checkTile.rectCymeroFloor.X = 192;
                    checkTile.rectCymeroFloor.Y = 448;
                    break;
                case WorldTile.cymeroTileShadow.bottom_right:
                    checkTile.rectCymeroFloor.X = 256;
                    checkTile.rectCymeroFloor.Y = 448;
                    break;
                case WorldTile.cymeroTileShadow.right_middle_1:
                case WorldTile.cymeroTileShadow.right_middle_2:
                    checkTile.rectCymeroFloor.X = 256;
                    checkTile.rectCymeroFloor.Y = 384;
                    break;
                case WorldTile.cymeroTileShadow.inner_corner:
                    checkTile.rectCymeroFloor.X = 256;
                    checkTile.rectCymeroFloor.Y = 320;
                    break;
                case WorldTile.cymeroTileShadow.right_top:
                    checkTile.rectCymeroFloor.X = 384;
                    checkTile.rectCymeroFloor.Y = 320;
                    break;
                case WorldTile.cymeroTileShadow.kitty_corner:
                    checkTile.rectCymeroFloor.X = 448;
                    checkTile.rectCymeroFloor.Y = 256;
                    break;
                case WorldTile.cymeroTileShadow.none:
                    checkTile.rectCymeroFloor.X = 320;
                    checkTile.rectCymeroFloor.Y = 384;
                    break;
            }
        }

        public int WorldSizeX { get { return iWorldSizeX; } }
        public int WorldSizeY { get { return iWorldSizeY; } }
        /// <summary>
        /// Convenience overload that names the world after the game's active world.
        /// </summary>
        public void InitializeWorld(int XSize, int YSize, string _levelName, dmGame theGame)
        {
            InitializeWorld(XSize, YSize, _levelName, theGame.strActiveWorldName, theGame);
        }
        
        /// <summary>
        /// Sets up an empty grid: sizes of zero or less are clamped to 1 (0 x 5 becomes 1 x 5), so
        /// iMaxTiles is at least 1. The arrays hold null slots; generation must fill every one
        /// before any method that dereferences tiles runs. Calling it again replaces the grid, the
        /// wall list and the forced-reveal list.
        /// </summary>
        public void InitializeWorld(int XSize, int YSize, string _levelName, string worldName, dmGame _theGame)
        {
            theGame = _theGame;

            iWorldSizeX = XSize > 0 ? XSize : 1;
            iWorldSizeY = YSize > 0 ? YSize : 1;

            iMaxTiles = iWorldSizeY * iWorldSizeX;

            worldTileData = new WorldTile[iMaxTiles];
            renderTileData = new worldRenderTile[iMaxTiles];

            WallList = new List<WorldTile>();

            levelName = _levelName;
            overworldName = worldName;

            if(saveName == null || saveName == "")
                saveName = levelName.Replace(' ', '_');

            forcedRevealedTilesList = new List<int>();
        }

        /// <summary>
        /// The base version only records the threat value that the base DetermineThreatFromLocation
        /// returns; subclasses do the actual tile generation.
        /// </summary>
        public virtual void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            baseThreat = iBaseThreat;
        }

        public virtual void GenerateHandmadeMap(dmGateway originGateway)
        {
        }

        public virtual void AddRoadblocksAndCamps(bool bAddRoadblocksWhenWorldLoaded) { }

        /// <summary>
        /// Unlike InitializeWorld, sizes are not clamped and renderTileData is left as it was.
        /// Every slot gets a lit "nodraw_tile" with its index and coordinates: on a width of 5,
        /// index 13 becomes (3, 2).
        /// </summary>
        public virtual void CreateNewFromLevelEditor(int xSize, int ySize)
        {
            theGame = dmUtilities.theGame;
            iWorldSizeX = xSize;
            iWorldSizeY = ySize;
            iMaxTiles = xSize * ySize;
            worldTileData = new WorldTile[iMaxTiles];
           
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype("nodraw_tile");
                worldTileData[i].iTileID = i;
                worldTileData[i].bIsLit = true;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
            }
        }

        /// <summary>
        /// Both lookup overloads hand their tile to the WorldTile version, which dereferences it,
        /// so the location or index must be inside the map.
        /// </summary>
        public virtual dmGateway PlaceAreaEntranceForDataType(LocValue loc, string strDataArc)
        {
            WorldTile placeTile = this.GetTile(loc);
            return this.PlaceAreaEntranceForDataType(placeTile, strDataArc);
        }

        public virtual dmGateway PlaceAreaEntranceForDataType(int iTileNumber, string strDataArc)
        {
            WorldTile placeTile = this.GetTile(iTileNumber);
            return this.PlaceAreaEntranceForDataType(placeTile, strDataArc);
        }

        /// <summary>
        /// Spawns a default gateway, gives it the area's overworld sprite unless that is null or
        /// "none", points it at the area's world archetype and generation data key, and places it
        /// on the tile. Nothing is recorded in the gazetteer here.
        /// </summary>
        public virtual dmGateway PlaceAreaEntranceForDataType(WorldTile placeTile, string strDataArc)
        {
            dmAreaData areaGenData = (dmAreaData)theGame.GetNewGenerationDataArchetype(strDataArc);
            dmGateway entrance = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");

            if (areaGenData.strOverworldGatewaySprite != null && areaGenData.strOverworldGatewaySprite != "none")
                entrance.AssignSprite(areaGenData.strOverworldGatewaySprite);

            entrance.worldArchetypeToLoad = areaGenData.worldArchetype;
            entrance.areaGenerationData = strDataArc;
            entrance.Location = placeTile.Location;
            placeTile.AddObjectToContainedList(entrance);

            return entrance;
        }

        /// <summary>
        /// A message with zero rounds is shown at once and never stored; otherwise it is queued and
        /// EndOfHeroTurnUpdate updates it each hero turn while its countdown is above zero.
        /// </summary>
        public void AddDungeonSenseMessage(string strMessage, int iRounds = 0)
        {
            if (strDungeonSenseMessages == null)
                strDungeonSenseMessages = new List<DungeonSenseMessage>();

            DungeonSenseMessage message = new DungeonSenseMessage();
            message.strMessage = strMessage;
            message.iCountDown = iRounds;

            if (message.iCountDown == 0)
                message.Update(theGame);
            else
                strDungeonSenseMessages.Add(message);
        }

        public virtual bool ShouldDrawBackdrop() 
        {
            return false;
        }

        /// <summary>
        /// Builds a two-mouthed cave: the threat is the integer mean of both ends (5 and 8 give 6),
        /// one gazetteer entry is made at the west tile, and both gateways share its id and its
        /// save name. The save name is the location name with spaces made underscores plus "_f_1",
        /// e.g. "Dark Hollow" becomes "Dark_Hollow_f_1". Each gateway stores both exit locations so
        /// either mouth knows where the other is.
        /// </summary>
        public virtual void BuildCaveEastAndWestEntrances(WorldTile eastTile, WorldTile westTile, string strCaveArc)
        {
            int iTempThreatEast = this.DetermineThreatFromLocation(eastTile.Location);
            int iTempThreatWest = this.DetermineThreatFromLocation(westTile.Location);

            int iParamThreat = (iTempThreatEast + iTempThreatWest) / 2;

            int genDataNumWest = dmGazetteer.GenerateDungeonEntryForLocation(westTile, iParamThreat, strCaveArc, null);
            GazetteerDungeonEntry Gazette = dmGazetteer.GetGDEForDungeon(genDataNumWest);
            
            dmAreaData caveGenData = (dmAreaData)theGame.GetNewGenerationDataArchetype(strCaveArc);
            dmCaveGateway caveWest = (dmCaveGateway)theGame.SpawnActorFromArchetype("default_cave_west");

            if (caveGenData.strOverworldGatewaySprite != null && caveGenData.strOverworldGatewaySprite != "none")
                caveWest.AssignSprite(caveGenData.strOverworldGatewaySprite);

            string strLevelName = Gazette.strLocationName;
            strLevelName = strLevelName.Replace(' ', '_');
            strLevelName += "_f_1";

            caveWest.levelName = Gazette.strLocationName;
            caveWest.saveName = strLevelName;
            caveWest.worldArchetypeToLoad = caveGenData.worldArchetype;
            caveWest.areaGenerationData = strCaveArc;
            caveWest.Location = westTile.Location;
            caveWest.iDestinationFloor = 1;
            westTile.AddObjectToContainedList(caveWest);

            dmCaveGateway caveEast = (dmCaveGateway)theGame.SpawnActorFromArchetype("default_cave_east");
            if (caveGenData.strOverworldGatewaySprite != null && caveGenData.strOverworldGatewaySprite != "none")
                caveEast.AssignSprite(caveGenData.strOverworldGatewaySprite);

            caveEast.levelName = Gazette.strLocationName;
            caveEast.saveName = strLevelName;
            caveEast.worldArchetypeToLoad = caveGenData.worldArchetype;
            caveEast.areaGenerationData = strCaveArc;
            caveEast.Location = eastTile.Location;
            caveEast.iDestinationFloor = 1;
            eastTile.AddObjectToContainedList(caveEast);

            caveEast.eastExitLocation = caveEast.Location;
            caveEast.westExitLocation = caveWest.Location;

            caveWest.eastExitLocation = caveEast.Location;
            caveWest.westExitLocation = caveWest.Location;

            caveEast.locationDataID = genDataNumWest;
            caveWest.locationDataID = genDataNumWest;
        }

        /// <summary>
        /// Names already queued are ignored, so an archetype is processed at most once per Update
        /// however often it is added.
        /// </summary>
        public virtual void AddPolymorphicActorArcToUpdate(string strArc)
        {
            if (polymorphicActorsThatNeedUpdating == null)
                polymorphicActorsThatNeedUpdating = new List<string>();

            if (!polymorphicActorsThatNeedUpdating.Contains(strArc))
                polymorphicActorsThatNeedUpdating.Add(strArc);
        }

        /// <summary>
        /// The gateway gets fixed values and a gazetteer entry at (10, 10), but it is not added to
        /// any tile here; the caller must place it. On a map smaller than 11 x 11, GetTile returns
        /// null for that location.
        /// </summary>
        public dmGateway GenerateAcademyRuins()
        {
            dmGateway ruins = (dmGateway)theGame.SpawnActorFromArchetype("overworld_academy_ruins");
            ruins.Location = new LocValue(10, 10);
            ruins.iDestinationFloor = 1;
            ruins.levelName = "The Academy Ruins";
            ruins.saveName = ruins.levelName.Replace(' ', '_');
            ruins.areaGenerationData = "ruined_academy_data";
            ruins.worldArchetypeToLoad = "dmRuinedAcademy";
            ruins.direction = GatewayDirection.down;

            dmGazetteer.GenerateDungeonEntryForLocation(GetTile(ruins.Location),
                1,
                "ruined_academy_data",
                "Academy Ruins", 9998881, null);

            return ruins;
        }

        /// <summary>
        /// Only the first call for a tile does any work, since bExplored is set at once. Seeing a
        /// gateway promotes its gazetteer status from unvisited or rumored to unvisited_but_seen so
        /// it appears on the map.
        /// </summary>
        public virtual void OnTileExplored(WorldTile explored)
        {
            if (explored.bExplored)
                return;

            explored.bExplored = true;
            explored.ChangeTileLighting(true); 

            foreach (dmObject obj in explored.ContainedObjects())
            {
                if (obj is dmGateway)
                {
                    dmGateway gateway = (dmGateway)obj;

                    GazetteerLocationEntry gle = dmGazetteer.GetLocationEntry(gateway.locationDataID);
                    // A gateway with no gazetteer entry is removed from the game and the method
                    // returns at once, so any later objects on the same tile are not examined.
                    if (gle == null)
                    {
                        gateway.RemoveMeFromGame(theGame);
                        return;
                    }

                    if (gle.status == LocationStatus.unvisited || gle.status == LocationStatus.rumored) // If you haven't been there, but now you saw it, change status and put on map.
                        gle.status = LocationStatus.unvisited_but_seen;
                }
            }
        }

        // Threats through 5 are categorized as beginners dungeons
        public virtual int DetermineThreatFromLocation(LocValue loc)
        {
            return DetermineThreatFromLocation(loc.X, loc.Y);
        }

        public virtual int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            // The base version ignores the coordinates and returns the same value for every tile.
            return baseThreat;
        }

        /// <summary>
        /// Reallocates the array and fills every index, so it must run after the tiles exist;
        /// PostLoadMapCleanup calls it after loading.
        /// </summary>
        public virtual void GenerateRenderTiles()
        {
            renderTileData = new worldRenderTile[iMaxTiles];

            for (int i = 0; i < iMaxTiles; i++)
                CreateSingleRenderTile(i);
        }

        // Creates a single render tile based on the tile index and the tiles to the E, SE, and S
        public virtual void CreateSingleRenderTile(int iTileIdx)
        {
            // Out-of-range indices are ignored. Bits passed to ApplyScoresForTile mark the tile's
            // place in the 2x2 block: self 1, east 2, south-east 4, south 8.
            if (iTileIdx < 0 || iTileIdx >= iMaxTiles)
                return;

            int iScoresSize = 42; // extra scores needed to account for terrains that count as the same type as our one being scored.  (e.g. carpet counts as floor)

            renderTileData[iTileIdx] = new worldRenderTile();
            worldRenderTile renderTile = renderTileData[iTileIdx];
            renderTile.terrainScores    = new char[iScoresSize];
            renderTile.iTopLeftTile     = iTileIdx;
            
            renderTile.ApplyScoresForTile(worldTileData[iTileIdx], (char)(1 << 0));
            int iTileE = iTileIdx + 1;
            int iTileS = iTileIdx + iWorldSizeX;
            int iTileSE = iTileIdx + 1 + iWorldSizeX;

            // An east index that is a multiple of the width has wrapped onto the next row, so the
            // east and south-east tiles are skipped. Example with width 10: tile 9 gives east
            // index 10, and 10 % 10 == 0.
            if (iTileE % iWorldSizeX != 0)
            {
                renderTile.ApplyScoresForTile(worldTileData[iTileE], (char)(1 << 1));
                if (iTileSE < iMaxTiles)
                    renderTile.ApplyScoresForTile(worldTileData[iTileSE], (char)(1 << 2));
            }

            // On the bottom row the south index is at least iMaxTiles and is skipped, leaving only
            // the self and east scores.
            if (iTileS < iMaxTiles)
                renderTile.ApplyScoresForTile(worldTileData[iTileS], (char)(1 << 3));
         }

        public virtual dmDungeonData GetAreaDungeonData() { return null; }
        public virtual void BossHasSightedPlayer(dmMonster boss) {}
        public virtual bool BossIsSlain(dmMonster boss) { return false; }

        /// <summary>
        /// Stores arguments for GenerateWorldViaThread; the menace argument is not copied here.
        /// </summary>
        public virtual void PrepareForThread(
            int WorldGenSeed, dmGame _theGame, string strAreaName, int floorNum, string strGenData, dmMenace menace)
        {
            t_WorldGenSeed = WorldGenSeed;
            theGame = _theGame;
            t_strAreaName = strAreaName;
            t_floorNum = floorNum;
            t_strGenData = strGenData;
        }

        /// <summary>
        /// Generates with a base threat of 0, saves the map under the area name, and only then
        /// raises the done flag, so code waiting on the flag runs after the save has returned.
        /// </summary>
        public virtual void GenerateWorldViaThread()
        {
            GenerateWorld(t_WorldGenSeed, theGame, t_strAreaName, t_floorNum, t_strGenData, 0);
            theGame.SaveNewWorldMap(t_strAreaName);
            theGame.bWorldGenThreadDone = true;
        }

        public virtual void ProcessFogOfWar(dmGame theGame) { }

        /// <summary>
        /// Per-frame work: re-sprites queued polymorphic archetypes, retries the gazetteer lookup
        /// while no id is known, and prunes the forced-reveal list.
        /// </summary>
        public virtual void Update(GameTime gameTime, dmGame theGame)
        {
            if (polymorphicActorsThatNeedUpdating == null)
                polymorphicActorsThatNeedUpdating = new List<string>();

            if (polymorphicActorsThatNeedUpdating.Count > 0)
            {
                foreach (string strArc in polymorphicActorsThatNeedUpdating)
                {
                    UpdatePolymorphicActorsOfType(strArc);
                }
            }

            // Clearing after the loop means an archetype queued during processing is also
            // discarded rather than handled next frame.
            polymorphicActorsThatNeedUpdating.Clear();

            if (myIDInGazetteer < 0)
            {
                GazetteerLocationEntry log = dmGazetteer.GetLocationEntry<GazetteerLocationEntry>(levelName, ref myIDInGazetteer);
            }

            // An index stays only while some creature on that tile still has reveal rounds left; a
            // tile with no such creature is removed.
            forcedRevealedTilesList.RemoveAll(i =>
            {
                foreach (dmCreature creature in worldTileData[i].ContainedObjects())
                {
                    if (creature != null && creature.iRevealedDespiteLOSRounds > 0)
                        return false;
                }

                return true;
            });
        }

        /// <summary>
        /// Two passes over every actor of the archetype. The first flags actors with more than two
        /// matching orthogonal neighbours as unmatchable; those are then dropped, and the second
        /// pass sets sprites for the rest while ignoring flagged neighbours. The second pass relies
        /// on every flag from the first being set, so the order matters. The flag is only ever set
        /// here, never cleared.
        /// </summary>
        protected void UpdatePolymorphicActorsOfType(string strArc)
        {
            List<dmActor> selectedForUpdate = new List<dmActor>();
            foreach (dmActor _temp in theGame.allActors)
            {
                if (_temp.ArchetypeName == strArc)
                    selectedForUpdate.Add(_temp);
            }

            // First check to see if they are possible T-Junctions.
            foreach (dmActor _actor in selectedForUpdate)
            {
                DeterminePolymorphicState(_actor, true);
            }

            // Actors that can't be matched are cut off ahead of time.
            selectedForUpdate.RemoveAll(a => a.polymorphicSprite_cantBeMatched);

            // Now update the actors that are allowed to react to all the rest of the orthogonal neighbors.
            foreach (dmActor _actor in selectedForUpdate)
            {
                DeterminePolymorphicState(_actor, false);
            }
        }

        /// <summary>
        /// Builds a mask of orthogonal neighbours holding an unflagged object of the same
        /// archetype: N = 1, E = 2, S = 4, W = 8. Example: matches north and south give 5, a
        /// straight vertical piece. iMatchCount counts objects, not tiles, so two matching objects
        /// in one neighbour tile count twice while setting the bit once.
        /// </summary>
        private void DeterminePolymorphicState(dmActor sourceActor, bool bOnlyCheckForTJunctions)
        {
            WorldTile sourceTile = GetTile(sourceActor.Location);
            if (sourceTile == null) return;

            int iMatching = 0x0;
            int iMod = 1;
            int iMatchCount = 0;

            for (CompassDirection dir = CompassDirection.CD_N; dir <= CompassDirection.CD_W; dir = (CompassDirection)((int)dir + 2))
            {
                WorldTile neighborTile = GetTileNeighbor(sourceTile, dir);
                if (neighborTile != null)
                {
                    foreach (dmObject obj in neighborTile.ContainedObjects())
                    {
                        if (obj.ArchetypeName == sourceActor.ArchetypeName)
                        {
                            if (!((dmActor)obj).polymorphicSprite_cantBeMatched)
                            {
                                iMatching |= iMod;
                                iMatchCount++;
                            }
                        }
                    }
                }
                iMod *= 2; // North = 1, East = 2, South = 4, West = 8
            }

            // Three or more matches means a junction; the actor gets the centre cell (192, 128)
            // and is excluded from everyone else's matching from then on.
            if (iMatchCount > 2) // Can't be matched, means you have too many neighbors, meaning you aren't on the end of the wall.
            {
                sourceActor.polymorphicSprite_cantBeMatched = true;
                sourceActor.sprite.xLoc = 192;
                sourceActor.sprite.yLoc = 128;
            }

            // In the T-junction pass only the flag and centre cell are set; sprites for the other
            // actors are chosen in the second pass.
            if (!bOnlyCheckForTJunctions)
            {
                switch (iMatching)
                {
                    case 0: // Nothing
                        sourceActor.sprite.xLoc = 192;
                        sourceActor.sprite.yLoc = 128;
                        break;
                    case 1: // North
                        sourceActor.sprite.xLoc = 192;
                        sourceActor.sprite.yLoc = 64;
                        break;
                    case 2: // East
                        sourceActor.sprite.xLoc = 0;
                        sourceActor.sprite.yLoc = 192;
                        break;
                    case 3: // East + North
                        sourceActor.sprite.xLoc = 0;  // Inner turn
                        sourceActor.sprite.yLoc = 128;
                        break;
                    case 4: // South
                        sourceActor.sprite.xLoc = 192;
                        sourceActor.sprite.yLoc = 0;
                        break;
                    case 5: // Equidistant Match (empty space between actors)
                        // The stored random number's parity picks X 0 or 128, so neighbouring
                        // straight pieces can use different variants.
                        sourceActor.sprite.xLoc = sourceActor.polymorhpicSprite_randomNumber % 2 * 128;
                        sourceActor.sprite.yLoc = 64;
                        break;
                    case 6: // South + East
                        sourceActor.sprite.xLoc = 0; // Outer L
                        sourceActor.sprite.yLoc = 0;
                        break;
                    case 8: // West
                        sourceActor.sprite.xLoc = 64;
                        sourceActor.sprite.yLoc = 192;
                        break;
                    case 9: // North + West
                        sourceActor.sprite.xLoc = 128;
                        sourceActor.sprite.yLoc = 128;
                        break;
                    case 10: // West + East
                        sourceActor.sprite.xLoc = 64;
                        sourceActor.sprite.yLoc = sourceActor.polymorhpicSprite_randomNumber % 2 * 128;
                        break;
                    case 12: // South + West
                        sourceActor.sprite.xLoc = 128; // Outer L
                        sourceActor.sprite.yLoc = 0;
                        break;
                    // Reached for masks 7, 11, 13, 14 and 15, which have three or more neighbours.
                    default: // We shouldn't really get here, but we default to a center tile, just in case
                        sourceActor.sprite.xLoc = 192;
                        sourceActor.sprite.yLoc = 128;
                        break;
                }
            }
        }

        // This methods finds all tiles that your actor can walk to, but does not consider distances.
        // Useful for checking to make sure beaten areas are not hidden, and are reachable by the player.
        public List<WorldTile> GetAllReachableTilesFromStartPoint(LocValue startPoint, bool bDoorsBlockAccess, bool bUseVoronoiFlagAsReachableHack, bool bCheckForBlockingObjects = false)
        {
            // Flood fill over all eight directions from the start, skipping clipped, wall, water,
            // mountain and forest-mountain tiles. With bDoorsBlockAccess, door tiles are added to
            // the result but not expanded; with bCheckForBlockingObjects, tiles holding a blocking
            // actor are left out entirely. The start tile is listed first. Every slot in
            // worldTileData must be non-null because every tile's flags are reset.
            List<WorldTile> returnList = new List<WorldTile>();

            List<WorldTile> open = new List<WorldTile>();
            
            // Initialize all the tiles
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile checkTile = GetTile(i);
                // Set all the basic-openlist stuff
                checkTile.bClosed = false;
                checkTile.bInOpenList = false;                
                // With the Voronoi flag, bUsedInVoronoiAlready is reset on every tile and then set
                // on each reached neighbour, so after the call it marks reachable tiles; the start
                // tile itself is not marked.
                if (bUseVoronoiFlagAsReachableHack)
                    checkTile.bUsedInVoronoiAlready = false;
            }

            // Set up the first tile on our path
            WorldTile sourceTile = GetTile(startPoint);
            if (sourceTile == null)
                return returnList;

            open.Add(sourceTile);
            sourceTile.bInOpenList = true;
            returnList.Add(sourceTile);

            while(open.Count > 0)
            {
                WorldTile currentTile = open[0];
                currentTile.bInOpenList = false;

                // Removes the head by moving the last entry into its place, which avoids shifting
                // the list; visit order is then neither FIFO nor LIFO, which is fine because only
                // reachability is reported.
                open[0] = open[open.Count - 1];
                open.RemoveAt(open.Count - 1);

                for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_MAX; dir++)
                {
                    WorldTile neighbor = GetTileNeighbor(currentTile, dir);
                    if (neighbor != null && !neighbor.bClipped && !neighbor.IsWall() &&
                        neighbor.iTerrain != TerrainType.TT_WATER &&
                        neighbor.iTerrain != TerrainType.TT_MOUNTAIN &&
                        neighbor.iTerrain != TerrainType.TT_FORESTMOUNTAIN &&
                        !neighbor.bClosed &&
                        !neighbor.bInOpenList)
                    {
                        bool bIdontEvenAddThisOneShortCircuit = false;
                        // Object contents are inspected only when one of the blocking options is
                        // on, so with both off actors never stop the fill.
                        if (bDoorsBlockAccess || bCheckForBlockingObjects)
                        {
                            foreach (dmActor obj in neighbor.ContainedObjects())
                            {
                                if (bDoorsBlockAccess && obj is dmDoor)
                                {
                                    // The door tile is recorded as reachable and closed, so the
                                    // fill reaches a door but does not pass through it.
                                    returnList.Add(neighbor);
                                    neighbor.bClosed = true;
                                    bIdontEvenAddThisOneShortCircuit = true;
                                }
                                else if (bCheckForBlockingObjects && obj.bBlockTileEntry)
                                {
                                    neighbor.bClosed = true;
                                    bIdontEvenAddThisOneShortCircuit = true;
                                }
                            }
                        }

                        if (!bIdontEvenAddThisOneShortCircuit)
                        {
                            open.Add(neighbor);
                            neighbor.bInOpenList = true;
                            returnList.Add(neighbor);
                            neighbor.bClosed = true;

                            if (bUseVoronoiFlagAsReachableHack)
                                neighbor.bUsedInVoronoiAlready = true;
                        }
                    }
                }
            }

            // Clean up
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile checkTile = GetTile(i);
                checkTile.bClosed = false;
            }

            return returnList;
        }

        public virtual void HandleDeadHero(dmHero victim, dmActor killer){}
        
        public virtual string GetTrueBossName() { return null; }
        
        public virtual bool enforceLOS() { return true; }
       
        /// <summary>
        /// The base version returns the stored start location whatever gateway is given.
        /// </summary>
        public virtual LocValue GetStartLocation(dmGateway gateway = null) { return startLocation; }

        public virtual string GetNameOfPreviousFloor() { return null; }
        public virtual string GetNameOfNextFloor() { return null; }
    
        /// <summary>
        /// Every slot must hold a tile. Brightness is only raised when asked, so a plain call marks
        /// tiles lit but keeps their current brightness.
        /// </summary>
        public virtual void LightEverything(bool bAlsoChangeBrightnessToMax)
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].bIsLit = true;
                if(bAlsoChangeBrightnessToMax)
                    worldTileData[i].fBrightness = 1f;
            }
        }

        /// <summary>
        /// All overloads resolve a tile and funnel into the WorldTile version, which returns null
        /// for an off-map tile or a failed spawn.
        /// </summary>
        public virtual dmActor SpawnActorProp(int iTileID, string arch) { WorldTile test = GetTile(iTileID); return SpawnActorProp(test, arch); }
        public virtual dmActor SpawnActorProp(int x, int y, string arch) { WorldTile test = GetTile(x, y); return SpawnActorProp(test, arch); }
        public virtual dmActor SpawnActorProp(LocValue location, string arch) { return SpawnActorProp(GetTile(location), arch); }
        public virtual dmActor SpawnActorProp(WorldTile tile, string arch)
        {
            if (tile == null)
                return null;

            dmActor actor = dmUtilities.theGame.SpawnActorFromArchetype(arch);
            if (actor == null)
                return null;                        

            actor.Location = tile.Location;
            AddObjectToTile(actor, tile);

            return actor;
        }

        /// <summary>
        /// Wraps a freshly spawned item in a "standard_treasure" actor placed on the tile; returns
        /// null when the tile is null or the item archetype yields nothing.
        /// </summary>
        public virtual dmTreasure SpawnItem(WorldTile wt, string arch)
        {
            if (wt == null)
                return null;

            dmItem theGear = dmUtilities.theGame.SpawnItemFromArchetype(arch, -1);
            if (theGear == null)
                return null;

            dmTreasure drop = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
            drop.AssignItem(theGear, wt.Location);
            drop.Location = wt.Location;
            wt.AddObjectToContainedList(drop);

            return drop;
        }

        /// <summary>
        /// Flattens (x, y) row-major: on a width of 20, (3, 2) becomes 43. Off-map coordinates
        /// return false without touching anything.
        /// </summary>
        public bool AddObjectToTile(dmObject _object, int xLoc, int yLoc)
        {
            if (CoordinatesInBounds(xLoc, yLoc))
                return AddObjectToTile(_object, worldTileData[xLoc + yLoc * iWorldSizeX]);

            return false;
        }

        /// <summary>
        /// Refuses an object already on the tile, so adding twice leaves one entry and returns
        /// false; otherwise the object's Location is set to match the tile. The tile must not be
        /// null.
        /// </summary>
        public bool AddObjectToTile(dmObject _object, WorldTile tile)
        {
            if (tile.ContainsObject(_object))
                return false;

            tile.AddObjectToContainedList(_object);
            _object.Location = tile.Location;

            return true;
        }

        /// <summary>
        /// Off-map coordinates are ignored. The tile is stored as given, so its own id and Location
        /// must already match the slot.
        /// </summary>
        public void WriteTile(int xLoc, int yLoc, WorldTile tileData)
        {
            if (CoordinatesInBounds(xLoc, yLoc))
                worldTileData[xLoc + yLoc * iWorldSizeX] = tileData;
        }

        /// <summary>
        /// Uses the threat at (0, 0), which in the base class is baseThreat. Trivial means the
        /// creature's level is more than 2 above it: threat 5 with level 8 gives -3, true; level 7
        /// gives -2, false.
        /// </summary>
        public virtual bool IsTrivial(dmCreature dmans)
        {            
            if (DetermineThreatFromLocation(0, 0) - dmans.iLevel < -2)
                return true;

            return false;
        }

        /// <summary>
        /// Clamps in place; if min is greater than max the result ends at max, since the upper
        /// check runs last.
        /// </summary>
        public void BoundsPlease(ref int i, int min, int max)
        {
            if (i < min)
                i = min;
            if (i > max)
                i = max;
        }

        // TERRAIN FILL FUNCTIONS

        public bool CheckForFreeArea(int x1, int y1, int width, int height, bool bUseAdditionalDataAsCheck)
        {
            // With an empty allowed list only plains and dungeon-base tiles count as free.
            List<TerrainType> okTypes = new List<TerrainType>();
            return CheckForFreeArea(x1, y1, width, height, bUseAdditionalDataAsCheck, okTypes);
        }

        /// <summary>
        /// Checks the rectangle from (x1, y1) covering width x height tiles, end exclusive. It
        /// fails on any off-map tile, any tile in WallList, any tile with nonzero iAdditionalData
        /// when that check is on, or any terrain that is neither plains, dungeon base nor listed in
        /// okTerrains. A zero width or height checks nothing and returns true.
        /// </summary>
        public bool CheckForFreeArea(int x1, int y1, int width, int height, bool bUseAdditionalDataAsCheck, List<TerrainType> okTerrains)
        {
            for (int xPos = x1; xPos < x1 + width; xPos++)
            {
                for (int yPos = y1; yPos < y1 + height; yPos++)
                {
                    WorldTile checkTile = GetTile(xPos, yPos);

                    if (checkTile == null) return false;

                    if (WallList.Contains(checkTile)) return false;
                    if (bUseAdditionalDataAsCheck && checkTile.iAdditionalData != 0) return false;

                    TerrainType type = checkTile.iTerrain;
                    bool bAlreadyGood = false;
                    for (int j = 0; j < okTerrains.Count; j++)
                    {
                        if (type == okTerrains[j])
                            bAlreadyGood = true;
                    }

                    if(!bAlreadyGood)
                        if (type != TerrainType.TT_PLAINS && type != TerrainType.TT_DUNGEON_BASE)
                            return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts both indices to coordinates first. Example with width 10: tile 3 is (3,0) and
        /// tile 47 is (7,4), so dx = dy = 4 and the distance is sqrt(32), about 5.66.
        /// </summary>
        public double DistanceFrom(int iFirstTile, int iSecondTile)
        {
            int x1 = iFirstTile % iWorldSizeX, y1 = iFirstTile / iWorldSizeX;
            int x2 = iSecondTile % iWorldSizeX, y2 = iSecondTile / iWorldSizeX;

            return Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }

        /// <summary>
        /// Same conversion without the square root, so the tiles 3 and 47 on width 10 give 32;
        /// FindBestPath compares it against 50 * 50 to avoid the root.
        /// </summary>
        public int SquareDistanceFrom(int iFirstTile, int iSecondTile)
        {
            int x1 = iFirstTile % iWorldSizeX, y1 = iFirstTile / iWorldSizeX;
            int x2 = iSecondTile % iWorldSizeX, y2 = iSecondTile / iWorldSizeX;

            return (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
        }        

        public void FillWorldWithRandomTiles()
        {
        }

        /// <summary>
        /// Both axes are checked before flattening because an x past the width would otherwise wrap
        /// onto the next row: on width 10, (12, 0) would flatten to 12, which is tile (2, 1).
        /// </summary>
        public WorldTile GetTile(LocValue location)
        {
            if (location.X < 0 || location.X >= iWorldSizeX ||
                location.Y < 0 || location.Y >= iWorldSizeY)
            {
                return null;
            }

            return GetTile(location.X + location.Y * iWorldSizeX);
        }

        public WorldTile GetTile(int xLoc, int yLoc)
        {
            if (xLoc < 0 || xLoc >= iWorldSizeX ||
                yLoc < 0 || yLoc >= iWorldSizeY)
            {
                return null;
            }

            return worldTileData[xLoc + yLoc * iWorldSizeX];
        }

        /// <summary>
        /// Returns null rather than throwing for indices outside 0 .. iMaxTiles - 1.
        /// </summary>
        public WorldTile GetTile(int iTileToGrab)
        {
            if (iTileToGrab < 0 || iTileToGrab >= iMaxTiles)
                return null;

            return worldTileData[iTileToGrab];
        }

        /// <summary>
        /// An off-map coordinate yields a null tile, which the WorldTile overload dereferences, so
        /// callers must pass in-map coordinates.
        /// </summary>
        public bool IsTileBlocked(int xLoc, int yLoc)
        {
            WorldTile tile = GetTile(xLoc, yLoc);
            return IsTileBlocked(tile);
        }

        /// <summary>
        /// Clipped tiles count as blocked whatever they contain; otherwise any one object with
        /// bBlockTileEntry blocks the tile.
        /// </summary>
        public bool IsTileBlocked(WorldTile tile)
        {
            if (tile.bClipped)
                return true;

            foreach (dmObject _object in tile.ContainedObjects())
            {
                if (_object.bBlockTileEntry)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only the flattened index is range-checked, so the coordinates must be inside the map.
        /// </summary>
        public TerrainType GetTerrain(int xLoc, int yLoc)
        {
            return GetTile(xLoc + yLoc * iWorldSizeX).iTerrain;
        }

        public bool CoordinatesInBounds(int x, int y)
        {
            if (x >= 0 && x < iWorldSizeX &&
                y >= 0 && y < iWorldSizeY)
            {
                return true;
            }

            return false;
        }

        public void FillWorldWith(TerrainType ttTerrain)
        {
        }

        protected void SetTerrain(int x, int y, TerrainType ttTerrain)
        {
        }

        protected void SetTerrain(int iPos, TerrainType ttTerrain)
        {
        }


        /// <summary>
        /// Covers the inclusive rectangle from (x1, y1) to (x2, y2), skipping off-map cells. With
        /// no filter every cell is set; with onlyTerrain only matching cells; with avoidTerrain
        /// every cell except that terrain. When both filters are given, a cell is set if either
        /// test passes.
        /// </summary>
        protected void AddTerrainFromPointToPoint(int x1, int y1, int x2, int y2, TerrainType ttTerrain, TerrainType? onlyTerrain, TerrainType? avoidTerrain)
        {            
            for (int xPos = x1; xPos <= x2; xPos++)
            {
                for (int yPos = y1; yPos <= y2; yPos++)
                {
                    if (CoordinatesInBounds(xPos, yPos))
                    {
                        if (onlyTerrain == null && avoidTerrain == null)
                        {
                            SetTerrain(xPos, yPos, ttTerrain);
                            continue;
                        }

                        if (onlyTerrain != null && GetTile(xPos, yPos).iTerrain == onlyTerrain)
                        {
                            SetTerrain(xPos, yPos, ttTerrain);
                            continue;
                        }

                        if (avoidTerrain != null && GetTile(xPos, yPos).iTerrain != avoidTerrain)
                        {
                            SetTerrain(xPos, yPos, ttTerrain);
                            continue;
                        }
                    }
                }
            }
        }

        public int GetBorderQuadrantToDrawFromDirections(WorldTile checkTile, CompassDirection dir1, CompassDirection dir2)
        {
            // DEFAULT DATA
            //       0 1 2
            //       3   5
            //       6 7 8
            // SPECIAL WALL DATA
            //     3
            //    0 1
            //     2

            TerrainType typeDir1 = GetTileNeighbor(checkTile, dir1) != null ? GetTileNeighbor(checkTile, dir1).iTerrain : checkTile.iTerrain;
            // A missing neighbour is treated as the tile's own terrain, so map edges never produce
            // a border.
            TerrainType typeDir2 = GetTileNeighbor(checkTile, dir2) != null ? GetTileNeighbor(checkTile, dir2).iTerrain : checkTile.iTerrain;

            // NW corner
            if (typeDir1 == checkTile.iTerrain && typeDir2 == checkTile.iTerrain)
                return 1;

            // N side
            if (typeDir1 == checkTile.iTerrain && typeDir2 != checkTile.iTerrain)
                return 0;

            // W side
            if (typeDir1 != checkTile.iTerrain && typeDir2 == checkTile.iTerrain)
                return 4;

            // both are mismatched to tile
            return 5;
        }

        public LocValue FindClearSpaceAdjacentTo(LocValue sourceLocation, bool bOKIfSpaceHasBlockingActors = false, bool bOKIfSpaceHasAnyActors = true)
        {            
            // Starts from a random direction and tries all eight neighbours in compass order,
            // wrapping at CD_MAX back to CD_N, so no direction is favoured. The direction is
            // advanced before the first check. The source tile must exist, since GetTileNeighbor
            // dereferences it.
            CompassDirection dir = (CompassDirection)dmUtilities.RollDice("1d8-1");
            WorldTile sourceTile = GetTile(sourceLocation);

            for (int i = 0; i < 8; i++)
            {
                dir += 1;
                if (dir == CompassDirection.CD_MAX)
                    dir = CompassDirection.CD_N;

                WorldTile neighbor = GetTileNeighbor(sourceTile, dir);
                if (neighbor != null && !neighbor.bClipped && !neighbor.IsWall() && !neighbor.IsSky())
                {
                    // With the defaults any occupied tile is acceptable except one holding a
                    // blocking actor; with bOKIfSpaceHasAnyActors false only tiles where IsEmpty()
                    // is true qualify.
                    if (bOKIfSpaceHasAnyActors || neighbor.IsEmpty())
                    {
                        bool bBlockedByActor = false;
                        if (!bOKIfSpaceHasBlockingActors)
                        {
                            foreach (dmObject obj in neighbor.ContainedObjects())
                            {
                                if (((dmActor)obj).bBlockTileEntry)
                                    bBlockedByActor = true;
                            }
                        }

                        if (!bBlockedByActor)
                            return neighbor.Location;
                    }
                }
            }
            // Falling back to the source location means callers get a valid position even when all
            // eight neighbours are unusable.
            return sourceLocation;
        }

        public virtual bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            return true;
        }

        public virtual void LeaveArea(dmGame theGame) 
        {
        }

        /// <summary>
        /// Only messages still counting down are updated; nothing is removed from the list here.
        /// </summary>
        public virtual void EndOfHeroTurnUpdate()
        {
            if (strDungeonSenseMessages != null)
            {
                for (int i = 0; i < strDungeonSenseMessages.Count; i++)
                {
                    DungeonSenseMessage checkMe = strDungeonSenseMessages[i];
                    if (checkMe.iCountDown > 0)
                        checkMe.Update(theGame);
                }
            }
        }

        /// <summary>
        /// Fills indices 0 to 16 in order. From index 7 onward the index no longer equals the mask
        /// written beside it (index 7 is labelled 0x0008), so callers must translate a mask to an
        /// index themselves. Indices 15 and 16 both hold (0, 0).
        /// </summary>
        public void InitLocValuesByBitValue()
        {
            LocValuesByBitValue = new LocValue[17];

            // 0x0000      
            LocValuesByBitValue[0] = new LocValue(0, 0);

            // 0x0001      SE == SAME
            LocValuesByBitValue[1] = new LocValue(192, 192);

            // 0x0002      E  == SAME
            LocValuesByBitValue[2] = new LocValue(0, 192);

            // 0x0003      E SE == SAME
            LocValuesByBitValue[3] = new LocValue(64, 64);

            // 0x0004      S == SAME
            LocValuesByBitValue[4] = new LocValue(64, 192);

            // 0x0005      S SE == SAME
            LocValuesByBitValue[5] = new LocValue(128, 128);

            // 0x0006      S E == SAME
            LocValuesByBitValue[6] = new LocValue(64, 0);

            // 0x0008      SW == SAME
            LocValuesByBitValue[7] = new LocValue(0, 128);

            // 0x0009      SE SW == SAME
            LocValuesByBitValue[8] = new LocValue(128, 192);

            // 0x000A      E SW == SAME
            LocValuesByBitValue[9] = new LocValue(128, 0);

            // 0x000B      E SW SE == SAME
            LocValuesByBitValue[10] = new LocValue(192, 128);

            // 0x000C      S SW == SAME
            LocValuesByBitValue[11] = new LocValue(192, 64);

            // 0x000D      S SW SE == SAME
            LocValuesByBitValue[12] = new LocValue(0, 64);

            // 0x000E      ES SW == SAME
            LocValuesByBitValue[13] = new LocValue(128, 64);

            // 0x000F      All == SAME
            LocValuesByBitValue[14] = new LocValue(64, 128);

            // 0x0010       N == SAME
            LocValuesByBitValue[15] = new LocValue(0, 0);

            // 0x0020       NE == SAME
            LocValuesByBitValue[16] = new LocValue(0, 0);
        }

        /// <summary>
        /// Orders tiles by ascending dPathingCost, returning 1, -1 or 0 as List.Sort expects.
        /// </summary>
        private static int CompareWorldTileCosts(WorldTile a, WorldTile b)
        {
            if (a.dPathingCost > b.dPathingCost)
                return 1;
            else if (b.dPathingCost > a.dPathingCost)
                return -1;
            return 0;
        }

        // This function uses the new linked list in order to move this tile to the correct sorted spot in the list
        private void AddWorldTileSorted(LinkedList<WorldTile> addList, WorldTile node)
        {
            // Progress through list until it runs out or finds the place to do up.
            LinkedListNode<WorldTile> cur = addList.First;
            // Insertion sort into a linked list: the scan passes every node whose cost is less
            // than or equal to the new one, so equal costs leave in insertion order. Example:
            // costs 1, 3, 3, 5 with a new 3 puts it after the second 3. Each insert is linear in
            // the list length.
            node.bInOpenList = true;
            for (; cur != null && cur.Value.dPathingCost <= node.dPathingCost; cur = cur.Next)
            { }

            // Way at the end... add last
            if (cur == null)
            {
                addList.AddLast(node);
                return;
            }

            // Found the spot, add before
            addList.AddBefore(cur, node);
        }

        /// <summary>
        /// Follows pathPrev from the goal back to the start, pushing onto the traveller's stack, so
        /// the first Pop returns the step next to the start. Example: start A, then B, then goal C
        /// pushes C and B, skips A because the traveller stands there, and pops B then C.
        /// </summary>
        public void BuildPathForActorFromWorldTile(WorldTile goalTile, dmCreature pTraveler)
        {
            pTraveler.currentPath.Clear();

            while (goalTile != null)
            {
                LocValue local = new LocValue();
                local.X = goalTile.Location.X;
                local.Y = goalTile.Location.Y;

                if (local.X != pTraveler.Location.X || local.Y != pTraveler.Location.Y)
                    pTraveler.currentPath.Push(local);

                goalTile = goalTile.pathPrev;
            }
        }

        /// <summary>
        /// Default cap used by FindBestPath's search on this map; FindBestPath itself reads the
        /// traveller's MaxPathfindingTries, not this one.
        /// </summary>
        protected virtual int MaxPathfindingTries()
        {
            return 65536;
        }

        /// <summary>
        /// Local pathing is switched on only for the length of this call and switched off
        /// afterwards, so later searches are unaffected.
        /// </summary>
        public bool FindBestPath_Local(WorldTile startPoint, WorldTile goalPoint, dmCreature pTraveler, bool bNoDiagonals, LocValue centerLocation)
        {
            bUseLocalPathing = true;
            pathingCenter = centerLocation;
            bool ret = FindBestPath(startPoint, goalPoint, pTraveler, bNoDiagonals);
            bUseLocalPathing = false;

            return ret;
        }
        
        public bool FindBestPath(WorldTile startPoint, WorldTile goalPoint, dmCreature pTraveler)
        {
            return FindBestPath(startPoint, goalPoint, pTraveler, false);
        }

        /// <summary>
        /// Best-first search over eight neighbours (four with bNoDiagonals). A child's cost is its
        /// parent's cost plus its straight-line distance to the goal times fExtraFlavorCost, and
        /// the open list stays sorted on that value. Example: parent cost 1, child 3 tiles from the
        /// goal with flavour 1 gives 4. On success the path is built into pTraveler.currentPath; on
        /// failure currentPath is left as it was.
        /// </summary>
        public bool FindBestPath(WorldTile startPoint, WorldTile goalPoint, dmCreature pTraveler, bool bNoDiagonals)
        {
            if (pTraveler == null || startPoint == null || goalPoint == null)
                return false;

            LinkedList<WorldTile> open = new LinkedList<WorldTile>();

            // Clean tiles for each tile
            foreach (WorldTile wt in worldTileData)
            {
                wt.bClosed = false;
                wt.bInOpenList = false;
                wt.fExtraFlavorCost = 0;
            }

            // Update source point.
            startPoint.dPathingCost = 1;
            startPoint.pathPrev = null;

            // Add starting space
            AddWorldTileSorted(open, startPoint);
            int timesSearched = 0;
            int distanceToGoal = startPoint.Location.FlatTileDistanceFrom(goalPoint.Location);
            // The expansion budget is (distance + 1) squared, at least 16 and at most the
            // traveller's own cap. Example: distance 2 gives 9, raised to 16; distance 10 gives
            // 121. The hero always gets the full cap.
            int maxTries = Math.Min(Math.Max(16, (distanceToGoal+1) * (distanceToGoal+1)), pTraveler.MaxPathfindingTries());

            if (pTraveler == dmUtilities.theGame.dungeonMans)
                maxTries = pTraveler.MaxPathfindingTries();
                
            while (open.Count > 0 && timesSearched < maxTries)
            {
                timesSearched++;                
                WorldTile current = open.First.Value;

                open.Remove(current);
                current.bInOpenList = false;

                // This is the check that breaks the loop when we find the goal to prematurely
                // end the search.
                if (current.Location == goalPoint.Location)
                {
                    BuildPathForActorFromWorldTile(current, pTraveler);
                    return true;
                }

                current.bClosed = true;

                // Search for new children tiles we will store in our open list for search, if available.
                for (int xPos = 1; xPos > -2; xPos--)
                {
                    for (int yPos = -1; yPos < 2; yPos++)
                    {
                        if (xPos == 0 && yPos == 0)
                            continue;

                        // Second adjustment for "no diagonals"
                        if (bNoDiagonals && xPos != 0 && yPos != 0)
                            continue;

                        int iChildXLocation = current.Location.X + xPos;
                        int iChildYLocation = current.Location.Y + yPos;

                        // Make sure the tile fits in the map bounds
                        if (iChildXLocation < 0 || iChildXLocation >= iWorldSizeX ||
                            iChildYLocation < 0 || iChildYLocation >= iWorldSizeY)
                            continue;

                        WorldTile child = GetTile(iChildXLocation, iChildYLocation);

                        // Check to be sure the tile is not empty (if it is we can't put it in our
                        // list as a child) (should not happen)
                        if (child == null)
                            continue;

                        // Local pathing drops children more than 50 tiles from pathingCenter,
                        // compared as squared distance against 2500.
                        if (bUseLocalPathing && SquareDistanceFrom(child.iTileID, GetTile(pathingCenter).iTileID) > 50 * 50)
                            continue;
                               
                        // The flavour cost is computed once per tile per search, the first time
                        // any parent reaches it, so a later parent does not change it.
                        if (child.fExtraFlavorCost == 0f)
                            child.fExtraFlavorCost = 1f;    // Mark us as calculated for this pass

                            // Road builders pay 5 for any step that is not a straight
                            // continuation. The direction from the tile to its predecessor plus 4,
                            // wrapped by 8, is the opposite direction: arriving from the west
                            // gives W, plus 4 gives E, so only the east child keeps cost 1.
                            if (pTraveler is dmTownRoadBuilder && current.pathPrev != null)
                            {
                                CompassDirection prevDir = dmUtilities.GetDirectionFrom(current.Location, current.pathPrev.Location);
                                prevDir += 4;
                                if (prevDir >= CompassDirection.CD_MAX)
                                    prevDir -= 8;

                                if (dmUtilities.GetDirectionFrom(current.Location, child.Location) != prevDir)
                                    child.fExtraFlavorCost = 5f;
                            }

                        // The traveller may raise or lower the flavour cost through the ref
                        // argument as well as refusing the tile.
                        bool bPathable = pTraveler.CanPathThroughTile(child, ref child.fExtraFlavorCost);

                        double childCost = current.dPathingCost + DistanceFrom(child.iTileID, goalPoint.iTileID) * child.fExtraFlavorCost;

                        // A closed tile is skipped only if the new cost is no better; a cheaper
                        // route reopens it.
                        if (child.bClosed && childCost >= child.dPathingCost)
                            continue;

                        // Let the actual tile decide if we can advance onto it, but make sure
                        // if it is the end script tile that we allow it.
                        if (child != goalPoint && !bPathable)
                        {
                            child.bClosed = true;
                            continue;
                        }

                        // If we already exist in the open list and our new cost is worse, we will ignore
                        // this new tile.
                        if (child.bInOpenList && childCost >= child.dPathingCost)
                            continue;

                        // An improved open tile gets a new cost and parent but stays at its old
                        // list position.
                        child.dPathingCost = childCost;
                        child.pathPrev = current;
                        if (!child.bInOpenList)
                        {
                            AddWorldTileSorted(open, child);
                            child.bInOpenList = true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when costs never decrease from head to tail; an empty or single-node list
        /// counts as sorted.
        /// </summary>
        private bool DebugCheckThatListIsTrueSorted(LinkedList<WorldTile> checkList)
        {
            LinkedListNode<WorldTile> cur = checkList.First;
            while (cur != null)
            {
                if (cur.Next == null)
                    cur = cur.Next;
                else if (cur.Value.dPathingCost <= cur.Next.Value.dPathingCost)
                    cur = cur.Next;
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the slot with a new "dungeon_floor" tile of door terrain at the same id and
        /// location, removes "simple_wall" actors from the old tile, and puts a "simple_door" actor
        /// on the new tile. Other objects on the old tile are not moved across. The room, when
        /// given, records the door's tile index.
        /// </summary>
        public virtual dmDoor AddDoorToRoom(WorldTile checkTile, dmDungeonRoom room, dmGame theGame)
        {
            WorldTile door = theGame.CreateTileFromArchetype("dungeon_floor");
            door.iTerrain = TerrainType.TT_DOOR;
            door.iTileID = checkTile.iTileID;
            door.Location = checkTile.Location;

            foreach (dmActor obj in checkTile.ContainedObjects())
            {
                if (obj.ArchetypeName == "simple_wall")
                    obj.RemoveMeFromGame(theGame);
            }

            dmActor myDoor = theGame.SpawnActorFromArchetype("simple_door");
            AddObjectToTile(myDoor, door);
            worldTileData[door.iTileID] = door;
            
            if(room != null)
                room.doorsInRoom.Add(door.iTileID);
            return (dmDoor)myDoor;
        }

        /// <summary>
        /// Adds the direction's unit offset to the base tile's coordinates; stepping off the map
        /// returns null. The base tile must not be null.
        /// </summary>
        public WorldTile GetTileNeighbor(WorldTile baseTile, int iDirection)
        {
            Vector2 dir = dmUtilities.GetVectorFromCompassDirection((CompassDirection)iDirection);
            LocValue baseLoc = baseTile.Location;
            return GetTile(baseLoc.X + (int)dir.X, baseLoc.Y + (int)dir.Y);
        }

        public WorldTile GetTileNeighbor(WorldTile baseTile, CompassDirection iDirection)
        {
            Vector2 dir = dmUtilities.GetVectorFromCompassDirection(iDirection);
            LocValue baseLoc = baseTile.Location;
            return GetTile(baseLoc.X + (int)dir.X, baseLoc.Y + (int)dir.Y);
        }

        public WorldTile GetTileNeighbor(LocValue originLoc, CompassDirection iDirection)
        {
            Vector2 dir = dmUtilities.GetVectorFromCompassDirection(iDirection);
            return GetTile(originLoc.X + (int)dir.X, originLoc.Y + (int)dir.Y);
        }

        /// <summary>
        /// An off-map location returns false rather than throwing.
        /// </summary>
        public bool IsTileOfType(LocValue location, TerrainType tType)
        {
            if (GetTile(location) != null)
                if (GetTile(location).iTerrain == tType)
                    return true;

            return false;
        }

        public bool IsTileOfType(int x, int y, TerrainType tType)
        {
            LocValue loc = new LocValue();
            loc.SetVal(x, y);
            return IsTileOfType(loc, tType);
        }

        /// <summary>
        /// Samples up to iMaxTiles random indices, possibly repeating some, looking for a tile with
        /// no contained objects. When none is found the returned LocValue is left invalidated, so
        /// callers must check it before use.
        /// </summary>
        public LocValue FindClearSpace()
        {
            bool bFoundOne = false;
            int i = 0, randToCheck = 0;
            LocValue ret = new LocValue();
            ret.Invalidate();
            while (!bFoundOne && i < iMaxTiles)
            {
                i++;
                randToCheck = dmUtilities.RandomInt() % iMaxTiles;
                bFoundOne = true;
                // Make sure the random space is empty
                foreach (dmObject _object in GetTile(randToCheck).ContainedObjects())
                    bFoundOne = false;
            }
            if (bFoundOne)
                ret = GetTile(randToCheck).Location;

            return ret;
        }

        // Used to get a name string for gateways when they
        // are rendered on the map for the map editor/game
        public string GetNameOfLocation(LocValue location)
        {
            // Returns the levelName of the first gateway on the tile, or null when there is none;
            // the location must be inside the map.
            string locationString = null;
            foreach (dmObject _object in GetTile(location).ContainedObjects())
            {
                if (_object is dmGateway)
                {
                    locationString = ((dmGateway)_object).levelName;
                    break;
                }
            }
            return locationString;
        }

        public virtual string GetDescriptionString()
        {
            return "Base wgWorldData String :( ";
        }

        public virtual string GetAreaStringForTitleBar()
        {
            return levelName;
        }

        // Makes the tile a road, carries over (non-gateway) contained objects and tileID
        public void TurnTileToRoad(int iTileID, dmGame theGame)
        {
            // Uses the default "grass_road" archetype; the tile index must be valid because the
            // result is dereferenced.
            WorldTile tToTurn = GetTile(iTileID);
            TurnTileToRoad(ref tToTurn, theGame);
        }

        /// <summary>
        /// Both coordinate and index overloads return null for an off-map tile and otherwise return
        /// the new tile now stored in the grid.
        /// </summary>
        public WorldTile ChangeTileToArchetype(int x, int y, TerrainType ttype, bool bCarryActors = false)
        {
            WorldTile tToTurn = GetTile(x, y);

            if (tToTurn != null)
                ChangeTileToArchetype(ref tToTurn, ttype, bCarryActors);

            return tToTurn;
        }

        public WorldTile ChangeTileToArchetype(int iNum, TerrainType ttype, bool bCarryActors = false)
        {
            WorldTile tToTurn = GetTile(iNum);

            if (tToTurn != null)
                ChangeTileToArchetype(ref tToTurn, ttype, bCarryActors);

            return tToTurn;
        }

        /// <summary>
        /// Picks the tile archetype from genData.terrainTileTypes by terrain, so genData must be
        /// set. Objects move to the new tile when bCarryActors is true; level-editor actors always
        /// move; all others are removed from the game. Path terrains are stored in pathTerrain over
        /// plains, every other terrain goes in iTerrain with pathTerrain reset to plains, so a tile
        /// holds at most one path type.
        /// </summary>
        public WorldTile ChangeTileToArchetype(ref WorldTile changeTile, TerrainType ttype, bool bCarryActors = false)
        {
            string strArchetype = genData.terrainTileTypes[(int)ttype];

            WorldTile newTile = theGame.CreateTileFromArchetype(strArchetype);

            foreach (dmObject obj in changeTile.CopyContainedObjects())
            {
                if (bCarryActors || obj is dmLevelEditorActor)
                {
                    newTile.AddObjectToContainedList(obj);
                }
                else
                {
                    obj.RemoveMeFromGame(theGame);
                }
            }

            // The replaced tile's list is emptied so it no longer lists objects that now belong to
            // the new tile.
            changeTile.ClearContainedObjectsList();

            newTile.CopyActiveInformation(changeTile);            
            
            if (ttype == TerrainType.TT_PATH1 || ttype == TerrainType.TT_PATH2)
            {
                newTile.pathTerrain = ttype;
                newTile.iTerrain = TerrainType.TT_PLAINS;
            }
            else
            {
                newTile.iTerrain = ttype;
                newTile.pathTerrain = TerrainType.TT_PLAINS;
            }

            // The slot written is newTile.iTileID, so this relies on CopyActiveInformation giving
            // the new tile the old tile's id.
            worldTileData[newTile.iTileID] = newTile;
            changeTile = newTile;
            return changeTile;
        }

        // This should be called after you change a single tile in the middle of the game
        // using the ChangeTileToArchetype function.
        public virtual void UpdateTileNeighborsAfterGameplayTerrainChange(WorldTile changeTile)
        {
        }

        /// <summary>
        /// Shorthand for the default "grass_road" archetype.
        /// </summary>
        public void TurnTileToRoad(ref WorldTile changeTile, dmGame theGame)
        {
            TurnTileToRoad(ref changeTile, theGame, "grass_road");
        }

        /// <summary>
        /// Scenery actors (overworld and simple trees, palms, simple walls and mountains) are
        /// removed from the game; the contained-object list is carried onto the road tile. Only id,
        /// location, explored, hero LOS and lit flags are copied; every other tile field comes from
        /// the road archetype.
        /// </summary>
        public virtual WorldTile TurnTileToRoad(ref WorldTile changeTile, dmGame theGame, string roadTileType)
        {
            WorldTile road = theGame.CreateTileFromArchetype(roadTileType);
            foreach (dmObject obj in changeTile.ContainedObjects())
            {
                if (obj.ArchetypeName == "overworld_tree" || obj.ArchetypeName == "simple_wall" ||
                    obj.ArchetypeName == "simple_mountain" || obj.ArchetypeName == "simple_tree" || obj.ArchetypeName == "palm_tree")
                {
                        obj.RemoveMeFromGame(theGame);
                }
                road.AddObjectToContainedList(obj);
            }

            road.iTileID            = changeTile.iTileID;
            road.Location           = changeTile.Location;
            road.bExplored          = changeTile.bExplored;
            road.bHasHeroLOS        = changeTile.bHasHeroLOS;
            road.bIsLit             = changeTile.bIsLit;
            worldTileData[road.iTileID] = road;

            changeTile = road;
            return road;
        }

        /// <summary>
        /// Consumes the traveller's path, so currentPath is empty afterwards. Each popped location
        /// must be inside the map. Actors are carried across, then trees, walls and mountains on
        /// the new tile are removed from the game.
        /// </summary>
        public void GenerateTerrainAlongPath(dmCreature pathMaker, dmGame theGame, bool bForOverworld, TerrainType terrain)
        {
            while (pathMaker.currentPath.Count > 0)
            {
                LocValue newLoc = pathMaker.currentPath.Pop();
                WorldTile change = GetTile(newLoc.X, newLoc.Y);
                ChangeTileToArchetype(ref change, terrain, true);

                foreach (dmObject obj in change.ContainedObjects())
                {
                    if (obj.ArchetypeName == "overworld_tree" ||
                        obj.ArchetypeName == "simple_wall" ||
                        obj.ArchetypeName == "simple_mountain")
                            obj.RemoveMeFromGame(theGame);
                }
            }
        }

        public virtual void CreateWalkablePath(dmCreature pathMaker, dmGame theGame, bool bForOverworld)
        {
        }

        /// <summary>
        /// Consumes the path like GenerateTerrainAlongPath; on the overworld each road tile's id is
        /// also registered with the game's road list.
        /// </summary>
        public void GenerateRoadAlongPath(dmCreature pathMaker, dmGame theGame, bool bForOverworld, string roadTileType)
        {
            while (pathMaker.currentPath.Count > 0)
            {
                LocValue newLoc = pathMaker.currentPath.Pop();
                WorldTile change = GetTile(newLoc.X, newLoc.Y);
                TurnTileToRoad(ref change, theGame, roadTileType);
                               
                if (bForOverworld)
                    theGame.AddTileIDToRoadList(change.iTileID);
            }
        }

        /// <summary>
        /// Only iTerrain changes: mountain becomes badlands and water becomes plains, while the
        /// tile object and its sprite data stay as they were.
        /// </summary>
        public void ConvertUnwalkableTerrainToWalkableAlongPath(dmCreature pathMaker, dmGame theGame)
        {
            while (pathMaker.currentPath.Count > 0)
            {
                LocValue newLoc = pathMaker.currentPath.Pop();
                WorldTile change = GetTile(newLoc.X, newLoc.Y);
                if (change.iTerrain == TerrainType.TT_MOUNTAIN)
                    change.iTerrain = TerrainType.TT_BADLANDS;
                else if (change.iTerrain == TerrainType.TT_WATER)
                    change.iTerrain = TerrainType.TT_PLAINS;
            }
        }

        /// <summary>
        /// Runs one search and one road for every unordered pair, so n points cost n(n-1)/2
        /// searches: 4 points give 6. Each road empties currentPath, so after the first pair a
        /// failed search leaves nothing to build and no tiles change.
        /// </summary>
        public virtual void GenerateRoadsBetweenTiles(LinkedList<WorldTile> roadPoints, dmGame theGame)
        {
            dmRoadBuilder pathMaker = new dmRoadBuilder();

            for (LinkedListNode<WorldTile> outer = roadPoints.First; outer != null; outer = outer.Next)
            {
                LinkedListNode<WorldTile> inner = outer.Next;
                while (inner != null)
                {
                    FindBestPath(outer.Value, inner.Value, pathMaker, true);
                    GenerateRoadAlongPath(pathMaker, theGame, true, "grass_road");
                    inner = inner.Next;
                }
            }
        }

        /// <summary>
        /// Every object on the tile is cast to dmActor; each one with the given archetype is passed
        /// to the single-actor version.
        /// </summary>
        public void CleanUpWallTiles(ref WorldTile wallTile, string strWallTile)
        {
            foreach (dmObject o in wallTile.ContainedObjects())
            {
                dmActor temp = (dmActor)o;
                if (temp.ArchetypeName == strWallTile)
                    CleanUpWallTiles(ref temp);
            }
        }

        /// <summary>
        /// When the tile directly south has been explored and is not wall terrain, the wall actor's
        /// sprite row is set to 64; otherwise the sprite is left alone.
        /// </summary>
        public void CleanUpWallTiles(ref dmActor wall)
        {
            LocValue tempLoc = wall.Location;
            tempLoc.Y = tempLoc.Y + 1;
            WorldTile temp = GetTile(tempLoc.X, tempLoc.Y);
            if (temp != null)
            {
                if (temp.bExplored && temp.iTerrain != TerrainType.TT_WALL)
                {
                    wall.sprite.yLoc = 64;
                }
            }
        }

        public bool LineOfSightBetween(LocValue aLoc, LocValue bLoc)
        {
            return LineOfSightBetween(GetTile(aLoc), GetTile(bLoc));
        }

        // You do not need to call twice...........
        public bool LineOfSightBetween(WorldTile a, WorldTile b)
        {
            // Tracing both ways means line of sight counts as present if either direction reaches
            // the other tile, so the result does not depend on argument order.
            return this.LineOfSightBetween_Internal(a, b) || this.LineOfSightBetween_Internal(b, a);
        }

        public bool LineOfSightBetween_Internal(WorldTile a, WorldTile b)
        {
            // Off-map endpoints give false.
            if (a == null || b == null)
                return false;

            // Added 0.5f to each axis so it traces the center of both creatures, and not from a corner of one tile to
            // a corner of the other tile.  This helps prevent "blind shots" where part of the creature was visible (AND) part
            // was not.
            Vector2 aStart = (Vector2)a.Location;
            aStart.X += 0.5f;
            aStart.Y += 0.5f;

            Vector2 bEnd = (Vector2)b.Location;
            bEnd.X += 0.5f;
            bEnd.Y += 0.5f;

            // The step is a unit vector, so the trace advances about one tile length per step
            // toward the target centre.
            Vector2 aStep = bEnd - aStart;
            aStep.Normalize();
            Vector2 blockLocation = Vector2.Zero, traceLocation = Vector2.Zero;

            dmUtilities.GetTilesInLineForLOSAndMovement(aStart, aStep, -1, ref blockLocation, ref traceLocation, false, true, false, true, false, false, b.Location);

            LocValue traceVal = (LocValue)traceLocation;

            // Visible only when the trace stops on the target tile itself.
            if (traceVal == b.Location)
                return true;

            return false;
        }

        public LocValue GetLineMovementBetween(LocValue aLoc, LocValue bLoc, out LocValue blockerLoc, bool bAllowJumpable, bool bCrushBreakablesDuringMove, bool bAllowMovementThroughCreatures = false)
        {
            LocValue returnVal = GetLineMovementBetween_Internal(aLoc, bLoc, out blockerLoc, bAllowJumpable, bCrushBreakablesDuringMove, bAllowMovementThroughCreatures);
            return returnVal;
        }

        /// <summary>
        /// Traces from centre to centre like the LOS check but with movement settings. Returns b
        /// when the trace reaches it, otherwise the tile where it stopped. blockerLoc is left
        /// invalidated when either endpoint is off the map.
        /// </summary>
        public LocValue GetLineMovementBetween_Internal(LocValue aLoc, LocValue bLoc, out LocValue blockerLoc, bool bAllowJumpable, bool bCrushBreakablesDuringMove, bool bAllowMovementThroughCreatures)
        {
            WorldTile a = GetTile(aLoc);
            WorldTile b = GetTile(bLoc);

            blockerLoc = new LocValue();
            blockerLoc.Invalidate();

            if (a == null || b == null)
                return aLoc;

            // Added 0.5f to each axis so it traces the center of both creatures, and not from a corner of one tile to
            // a corner of the other tile.  This helps prevent "blind shots" where part of the creature was visible (AND) part
            // was not.
            Vector2 aStart = (Vector2)a.Location;
            aStart.X += 0.5f;
            aStart.Y += 0.5f;

            Vector2 bEnd = (Vector2)b.Location;
            bEnd.X += 0.5f;
            bEnd.Y += 0.5f;

            Vector2 aStep = bEnd - aStart;
            aStep.Normalize();
            Vector2 blockLocation = Vector2.Zero, traceLocation = Vector2.Zero;

            dmUtilities.GetTilesInLineForLOSAndMovement(aStart, aStep, -1, ref blockLocation, ref traceLocation, !bAllowJumpable, false, true, bAllowJumpable, bCrushBreakablesDuringMove, bAllowMovementThroughCreatures,
                b.Location);

            blockerLoc = (LocValue)blockLocation;
            if ((LocValue)traceLocation == b.Location)
                return b.Location;

            return (LocValue)traceLocation;
        }

        /// <summary>
        /// Shadow casting for one octant: row d runs along mainDirection and holds d + 1 cells
        /// stepping along subDirection. Cell i covers slopes i/(d+1) to (i+1)/(d+1); for d = 3 the
        /// width is 0.25 and cell 1 spans 0.25 to 0.5 with middle 0.375. Only cells not yet seen or
        /// that block LOS are evaluated, so a tile made visible by an earlier octant stays visible.
        /// iLightRadius only affects the origin tile's lighting.
        /// </summary>
        public virtual void DetermineLOSForOctant(CompassDirection mainDirection, CompassDirection subDirection, LocValue originLocation, int iLightRadius , int iSightRadius)
        {
            // The origin tile is always visible to the viewer.
            WorldTile originTile = this.GetTile(originLocation);
            if (originTile != null)
            {
                originTile.bHasHeroLOS = true;
                originTile.ChangeTileLighting(iLightRadius > 0 ? true : false);
            }

            float current_alpha = 1f;
            Vector2 traceOut = dmUtilities.GetVectorFromCompassDirection(mainDirection);
            Vector2 orthoCheck = dmUtilities.GetVectorFromCompassDirection(subDirection);

            // At most 50 separate shadow intervals are checked per octant, matching the stack
            // size.
            const int iMaxViewMasks = 50;
            float[] fLowShadowStack = new float[iMaxViewMasks];
            float[] fHighShadowStack = new float[iMaxViewMasks];

            int iShadowStackPointer = 0;
            float fShadowLowWarmarkFromCaster = 0f;
            float fShadowHighWarmarkFromCaster = 1f;

            // Tracing the main axis
            for (int iDistanceOut = 1; iDistanceOut <= iSightRadius; iDistanceOut++)
            {
                current_alpha = 1f / (float)(iDistanceOut + 1.0f);
                LocValue locToCheck = originLocation + (traceOut * (float)iDistanceOut);
                for (int i = 0; i <= iDistanceOut; i++)
                {
                    WorldTile tileToCheck = GetTile(locToCheck + (orthoCheck * (float)i));
                    if (tileToCheck != null)
                    {
                        // Dungeon-base tiles are skipped entirely: never marked and never cast
                        // shadow.
                        if (tileToCheck.iTerrain != TerrainType.TT_DUNGEON_BASE)
                        {
                            if (tileToCheck.bHasHeroLOS == false || tileToCheck.BlocksLOS() == true)
                            {
                                float fBaseAngle = i * current_alpha;
                                float fSlopeMiddle = fBaseAngle + current_alpha * 0.5f;
                                float fSlopeHigh = fBaseAngle + current_alpha;

                                bool bBlocked = false;

                                // Check 1: Can't see it immediately if it isn't within the bounds of all view space.
                                if (fShadowHighWarmarkFromCaster <= fShadowLowWarmarkFromCaster) bBlocked = true;
                                if (fSlopeHigh <= fShadowLowWarmarkFromCaster) bBlocked = true;
                                if (fBaseAngle >= fShadowHighWarmarkFromCaster) bBlocked = true;

                                if (!bBlocked) // Perform another check to see if it blocked by any shadows
                                {
                                    for (int shadowCheck = 0; shadowCheck < iShadowStackPointer && !bBlocked && shadowCheck < iMaxViewMasks; shadowCheck++)
                                    {
                                        // The cell is tested at three slopes: base, middle and
                                        // high. Each point inside this shadow removes one from the
                                        // count, and the base and high points also count when they
                                        // sit against the warmarks. A transparent cell starts at
                                        // 2, so two covered points hide it; an opaque cell starts
                                        // at 3 and needs all three.
                                        int iBlocked = 2; // Assume fully blocked

                                        // Inside the shadow = double blocked
                                        if (tileToCheck.BlocksLOS() == true) iBlocked = 3;

                                        // Perfectly equal with warmarks always "blocks".
                                        if (fBaseAngle <= fShadowLowWarmarkFromCaster || (fBaseAngle >= fLowShadowStack[shadowCheck] &&
                                            fBaseAngle <= fHighShadowStack[shadowCheck])) iBlocked--;

                                        if (fSlopeMiddle >= fLowShadowStack[shadowCheck] &&
                                            fSlopeMiddle <= fHighShadowStack[shadowCheck])
                                                iBlocked--;
                                        if (fSlopeHigh >= fShadowHighWarmarkFromCaster || (fSlopeHigh >= fLowShadowStack[shadowCheck] && fSlopeHigh <= fHighShadowStack[shadowCheck]))
                                            iBlocked--;

                                        // if it is so hidden that full blocked is met, then mark it so
                                        if(iBlocked <= 0)
                                            bBlocked = true;
                                    }
                                }

                                // Finalize the result, visible or not?
                                if (bBlocked)
                                {
                                    tileToCheck.bHasHeroLOS = false;
                                }
                                else
                                {
                                    // Visible tiles are set to full brightness.
                                    tileToCheck.bHasHeroLOS = true;
                                    tileToCheck.fBrightness = 1;
                                }

                                // Handle Fogs of war automatically here
                                if (tileToCheck.bHasHeroLOS && tileToCheck.bIsLit)
                                    OnTileExplored(tileToCheck);
                                
                                // Adjust shadow if it blocks LOS or not
                                if (tileToCheck.BlocksLOS() == true)
                                {
                                    // A blocker touching the low warmark raises it to the cell's
                                    // high slope, one touching the high warmark lowers it to the
                                    // cell's base slope, and any other visible blocker pushes a
                                    // shadow interval widened by 5 percent each way. Hidden
                                    // blockers add no shadow.
                                    if (fBaseAngle <= fShadowLowWarmarkFromCaster && fSlopeHigh > fShadowLowWarmarkFromCaster)
                                        fShadowLowWarmarkFromCaster = fSlopeHigh;
                                    else if (fSlopeHigh >= fShadowHighWarmarkFromCaster && fBaseAngle < fShadowHighWarmarkFromCaster)
                                        fShadowHighWarmarkFromCaster = fBaseAngle;
                                    else if (!bBlocked)
                                    {
                                        fLowShadowStack[iShadowStackPointer] = fBaseAngle * 0.95f;  // Make Dark Line that much smaller to prevent botched vision
                                        fHighShadowStack[iShadowStackPointer++] = fSlopeHigh * 1.05f;  // Make Dark Line that much smaller to prevent botched vision
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Anything other than the eight compass directions, such as CD_MAX, returns CD_MAX.
        /// </summary>
        public CompassDirection GetOpposingCompassDirection(CompassDirection direction)
        {
            switch (direction)
            {
                case CompassDirection.CD_N:
                    return CompassDirection.CD_S;
                case CompassDirection.CD_NE:
                    return CompassDirection.CD_SW;
                case CompassDirection.CD_E:
                    return CompassDirection.CD_W;
                case CompassDirection.CD_SE:
                    return CompassDirection.CD_NW;
                case CompassDirection.CD_S:
                    return CompassDirection.CD_N;
                case CompassDirection.CD_SW:
                    return CompassDirection.CD_NE;
                case CompassDirection.CD_W:
                    return CompassDirection.CD_E;
                case CompassDirection.CD_NW:
                    return CompassDirection.CD_SE;
            }
            return CompassDirection.CD_MAX;
        }

        /// <summary>
        /// Calculation types other than hero LOS and lighting are ignored.
        /// </summary>
        public void SetTileVariableForLOSCalculationType(WorldTile ThisTile, LOSCalculationType CalcType, bool inValue)
        {
            switch (CalcType)
            {
                case LOSCalculationType.LOSCalc_HeroLOS: 
                    ThisTile.bHasHeroLOS = inValue; 
                    break;
                case LOSCalculationType.LOSCalc_IsLit: 
                    ThisTile.ChangeTileLighting(inValue); 
                    break;
            }
        }

        /// <summary>
        /// Recursively walks tile by tile from ThisTile toward EndTile, working in pixels at 64 per
        /// tile. Tile (2, 3) has its centre at (160, 224). A tile inside MaximumDistance is visible
        /// when at least two of the four lines from the start centre to its corners miss every
        /// opaque tile collected so far. Each call appends to TilesTraveled, so tiles earlier on
        /// the walk shadow later ones. InWall is the side the walk entered through and is never
        /// chosen as the exit.
        /// </summary>
        public int CalculateLOSAlongSegment(WorldTile ThisTile, LOSCalculationType CalculationType, WorldTile StartTile, WorldTile EndTile, int MaximumDistance, List<WorldTile> TilesTraveled, CompassDirection InWall, GameTime ThisFrameTime)
        {
            Vector2 originLocation = new Vector2((StartTile.Location.X*64)+32f, (StartTile.Location.Y*64)+32f);
            int iReturn = 0;

            // The distance test is strict and uses squares, so a tile exactly MaximumDistance away
            // counts as out of range.
            if (ThisTile.Location.SquareDistanceFrom(StartTile.Location) < MaximumDistance * MaximumDistance)
            {
                Vector2 vTileTopLeft = new Vector2((ThisTile.Location.X * 64), (ThisTile.Location.Y * 64));
                Vector2 vTileTopRight = new Vector2((ThisTile.Location.X * 64) + 64, (ThisTile.Location.Y * 64));
                Vector2 vTileBottomLeft = new Vector2((ThisTile.Location.X * 64), (ThisTile.Location.Y * 64) + 64);
                Vector2 vTileBottomRight = new Vector2((ThisTile.Location.X * 64) + 64, (ThisTile.Location.Y * 64) + 64);

                List<LineSegment> lineSegmentList = new List<LineSegment>();
                LineSegment segment1 = new LineSegment(originLocation, vTileTopLeft);
                lineSegmentList.Add(segment1);
                LineSegment segment2 = new LineSegment(originLocation, vTileTopRight);
                lineSegmentList.Add(segment2);
                LineSegment segment3 = new LineSegment(originLocation, vTileBottomLeft);
                lineSegmentList.Add(segment3);
                LineSegment segment4 = new LineSegment(originLocation, vTileBottomRight);
                lineSegmentList.Add(segment4);

                int iVisusSides = 0;

                List<WorldTile> worldTilesToCheckListForOpacity = new List<WorldTile>();

                // Opaque tiles already walked, plus their opaque orthogonal neighbours other than
                // the tile being tested, become the blocker set; the neighbours catch lines that
                // graze the walls beside the walk.
                foreach (WorldTile WT in TilesTraveled)
                {
                    if (WT.BlocksLOS())
                    {
                        if (!worldTilesToCheckListForOpacity.Contains(WT))
                            worldTilesToCheckListForOpacity.Add(WT);

                        WorldTile WTNorth = GetTileNeighbor(WT, CompassDirection.CD_N);
                        WorldTile WTEast = GetTileNeighbor(WT, CompassDirection.CD_E);
                        WorldTile WTSouth = GetTileNeighbor(WT, CompassDirection.CD_S);
                        WorldTile WTWest = GetTileNeighbor(WT, CompassDirection.CD_W);

                        if (WTNorth != null &&
                            WTNorth != ThisTile && WTNorth.BlocksLOS() &&
                            !worldTilesToCheckListForOpacity.Contains(WTNorth))
                            worldTilesToCheckListForOpacity.Add(WTNorth);

                        if (WTEast != null &&
                            WTEast != ThisTile && WTEast.BlocksLOS() &&
                            !worldTilesToCheckListForOpacity.Contains(WTEast))
                            worldTilesToCheckListForOpacity.Add(WTEast);

                        if (WTSouth != null &&
                            WTSouth != ThisTile && WTSouth.BlocksLOS() &&
                            !worldTilesToCheckListForOpacity.Contains(WTSouth))
                            worldTilesToCheckListForOpacity.Add(WTSouth);

                        if (WTWest != null &&
                            WTWest != ThisTile && WTWest.BlocksLOS() &&
                            !worldTilesToCheckListForOpacity.Contains(WTWest))
                            worldTilesToCheckListForOpacity.Add(WTWest);
                    }
                }

                foreach (LineSegment ls in lineSegmentList)
                {
                    bool bHitOpaque = false;
                    foreach (WorldTile WT in worldTilesToCheckListForOpacity)
                    {
                        // Each blocker rectangle is inset 2 pixels on every side, so a corner line
                        // that only touches a blocker's edge does not count as blocked.
                        Vector2 blockerVectPositionFirst = new Vector2((WT.Location.X*64)+2, (WT.Location.Y*64)+2);
                        Vector2 blockerVectPositionSecond = new Vector2((WT.Location.X*64)+64-2, (WT.Location.Y*64)+64-2);
                        if (dmUtilities.SegmentIntersectRectangle(ref blockerVectPositionFirst, ref blockerVectPositionSecond, ls) == true)
                        {
                            bHitOpaque = true;
                            break;
                        }
                    }

                    if (!bHitOpaque)
                        iVisusSides++;
                }

                // If we have two or more lines pass on through then set the LOS flag for this tile
                if (iVisusSides > 1)
                {
                    SetTileVariableForLOSCalculationType(ThisTile, CalculationType, true);
                }
                else
                    SetTileVariableForLOSCalculationType(ThisTile, CalculationType, false);
            }
            else
                SetTileVariableForLOSCalculationType(ThisTile, CalculationType, false);

            if (ThisTile.bHasHeroLOS && ThisTile.bIsLit)
                OnTileExplored(ThisTile);

            // Records the game time of this check on the tile.
            ThisTile.LastTimeLOSChecked = ThisFrameTime.TotalGameTime;

            TilesTraveled.Add(ThisTile);

            if (ThisTile == EndTile)
                return iReturn;

            CompassDirection NextDirection = CompassDirection.CD_MAX;

            // First we have to determine which direction we are going to trace .......
            // in our case lets just resolve this cast by going N, S, W, or E.

            if (ThisTile.Location.X == EndTile.Location.X)
            {
                if (ThisTile.Location.Y < EndTile.Location.Y)
                    NextDirection = CompassDirection.CD_S;
                else
                    NextDirection = CompassDirection.CD_N;
            }
            else
            {
                if (ThisTile.Location.Y == EndTile.Location.Y)
                {
                    if (ThisTile.Location.X < EndTile.Location.X)
                        NextDirection = CompassDirection.CD_E;
                    else
                        NextDirection = CompassDirection.CD_W;
                }
                else
                {
                    // Otherwise the line from the start centre to the end centre is crossed with
                    // each side of the current tile, except the side it entered; the crossing
                    // nearest the target wins. returnTarget starts at the start centre, so any
                    // crossing closer to the target than that is accepted.
                    Vector2 target, topLeft, topRight, bottomLeft, bottomRight;
                    target = new Vector2();
                    target.X = EndTile.Location.X * 64 + 32; target.Y = EndTile.Location.Y * 64 + 32;
                    topLeft = new Vector2(); topRight = new Vector2();
                    bottomLeft = new Vector2(); bottomRight = new Vector2();
                    topLeft.X = bottomLeft.X = ThisTile.Location.X * 64;
                    topRight.X = bottomRight.X = topLeft.X + 64;
                    topLeft.Y = topRight.Y = ThisTile.Location.Y * 64;
                    bottomLeft.Y = bottomRight.Y = topLeft.Y + 64;


                    LineSegment N_Line = new LineSegment(originLocation, target);
                    LineSegment Northern_Line = new LineSegment(topLeft, topRight);
                    LineSegment Eastern_Line = new LineSegment(topRight, bottomRight);
                    LineSegment Southern_Line = new LineSegment(bottomRight, bottomLeft);
                    LineSegment Western_Line = new LineSegment(topLeft, bottomLeft);

                    Vector2 newTarget = new Vector2();
                    Vector2 returnTarget = originLocation;

                    if (InWall != CompassDirection.CD_N)
                    {
                        if (dmUtilities.SegmentIntersectSegment(Northern_Line, N_Line, ref newTarget) == true)
                        {
                            if ((target - newTarget).LengthSquared() < (target - returnTarget).LengthSquared())
                            {
                                returnTarget = newTarget;
                                NextDirection = CompassDirection.CD_N;
                            }
                        }
                    }

                    if (InWall != CompassDirection.CD_S)
                    {
                        if (dmUtilities.SegmentIntersectSegment(Southern_Line, N_Line, ref newTarget) == true)
                        {
                            if ((target - newTarget).LengthSquared() < (target - returnTarget).LengthSquared())
                            {
                                returnTarget = newTarget;
                                NextDirection = CompassDirection.CD_S;
                            }
                        }
                    }

                    if (InWall != CompassDirection.CD_E)
                    {
                        if (dmUtilities.SegmentIntersectSegment(Eastern_Line, N_Line, ref newTarget) == true) 
                        {
                            if ((target - newTarget).LengthSquared() < (target - returnTarget).LengthSquared())
                            {
                                returnTarget = newTarget;
                                NextDirection = CompassDirection.CD_E;
                            }
                        }
                    }

                    if (InWall != CompassDirection.CD_W)
                    {
                        if (dmUtilities.SegmentIntersectSegment(Western_Line, N_Line, ref newTarget) == true)
                        {
                            if ((target - newTarget).LengthSquared() < (target - returnTarget).LengthSquared())
                            {
                                returnTarget = newTarget;
                                NextDirection = CompassDirection.CD_W;
                            }
                        }
                    }
                }

            }

            // No exit side found returns -1 without visiting further tiles; otherwise the result
            // is the sum of the recursive calls, which is 0 unless some deeper call returned -1.
            if (NextDirection == CompassDirection.CD_MAX)
                return -1;

            if (NextDirection != CompassDirection.CD_MAX)
            {
                // The side the walk leaves through becomes the entry side of the next tile, so the
                // opposite direction is passed as InWall.
                CompassDirection BlockingDirection = GetOpposingCompassDirection(NextDirection);

                WorldTile NT = GetTileNeighbor(ThisTile, NextDirection);
                iReturn += CalculateLOSAlongSegment(NT, CalculationType, StartTile, EndTile, MaximumDistance, TilesTraveled, BlockingDirection, ThisFrameTime);
            }

            return iReturn;
        }

        /// <summary>
        /// Base sight radius in tiles; DoLineOfSightCalcuationForActorFromLocation uses it as both
        /// light and sight radius.
        /// </summary>
        public virtual int GetSightRadiusForMapType()
        {
            return 20;
        }

        public void DoLineOfSightCalcuationForActor(dmActor SourceActor, LOSCalculationType CalcType, int MaximumLOSRange, dmGame theGame)
        {
            // Uses the actor's world position converted to a tile location as the viewpoint.
            LocValue sourceLocation = (LocValue)SourceActor.GetWorldPosition();
            DoLineOfSightCalcuationForActorFromLocation(SourceActor, sourceLocation, CalcType, MaximumLOSRange, theGame);
        }

        public void DoLineOfSightCalcuationForActorFromLocation(dmActor SourceActor, LocValue sourceLoc, LOSCalculationType CalcType, int MaximumLOSRange, dmGame theGame)
        {
            // Eight octants cover the full circle: each main axis is paired with both
            // perpendicular directions. The origin tile is reset to visible in every call.
            int iMaxSightRange = GetSightRadiusForMapType();

           // Distribute to each octant
            DetermineLOSForOctant(CompassDirection.CD_N, CompassDirection.CD_E, sourceLoc, iMaxSightRange, iMaxSightRange);
            DetermineLOSForOctant(CompassDirection.CD_N, CompassDirection.CD_W, sourceLoc, iMaxSightRange, iMaxSightRange);
            DetermineLOSForOctant(CompassDirection.CD_S, CompassDirection.CD_E, sourceLoc, iMaxSightRange, iMaxSightRange);
            DetermineLOSForOctant(CompassDirection.CD_S, CompassDirection.CD_W, sourceLoc, iMaxSightRange, iMaxSightRange);

            DetermineLOSForOctant(CompassDirection.CD_E, CompassDirection.CD_N, sourceLoc, iMaxSightRange, iMaxSightRange);
            DetermineLOSForOctant(CompassDirection.CD_E, CompassDirection.CD_S, sourceLoc, iMaxSightRange, iMaxSightRange);
            DetermineLOSForOctant(CompassDirection.CD_W, CompassDirection.CD_N, sourceLoc, iMaxSightRange, iMaxSightRange);
            DetermineLOSForOctant(CompassDirection.CD_W, CompassDirection.CD_S, sourceLoc, iMaxSightRange, iMaxSightRange);

            return;
        }

        /// <summary>
        /// Offsets come from dice strings, e.g. xrange 3 builds "1d6 - 3". Every rejected tile
        /// counts toward a limit of 100 tries, while successful plants do not, so the call ends
        /// with fewer seeds when too many targets are rejected. Acceptable terrain TT_MAX means any
        /// terrain.
        /// </summary>
        public virtual void PlantPowersAtRandomAroundLocation(string strPower, int iCount, LocValue center, int xrange, int yrange, TerrainType acceptableTerrain, string strDelayDice, dmCreature planter, int iDangerTileRadius = 0, bool bTileMustBeEmpty = true, bool bCanPlantMultipleTimesInTile = false)
        {
            int tries = 0;
            LocValue target = center;

            while (iCount > 0 && tries < 100)
            {
                int xOffset = dmUtilities.RollDice("1d" + (xrange * 2).ToString() + " - " + xrange.ToString());
                int yOffset = dmUtilities.RollDice("1d" + (yrange * 2).ToString() + " - " + yrange.ToString());

                target.X = center.X + xOffset;
                target.Y = center.Y + yOffset;

                WorldTile wt = GetTile(target);

                // Off-map, clipped and wall tiles are always rejected, whatever the other options
                // say.
                if (wt == null || wt.bClipped || wt.IsWall())
                {
                    tries++;
                    continue;
                }

                if (acceptableTerrain != TerrainType.TT_MAX)
                {
                    if (wt.iTerrain != acceptableTerrain)
                    {
                        tries++;
                        continue;
                    }
                }

                if (bTileMustBeEmpty)
                {
                    if(wt.IsEmpty() == false)
                    {
                        tries++;
                        continue;
                    }
                }

                // Unless multiple plants are allowed, a tile already holding a power seed is
                // rejected.
                if (bCanPlantMultipleTimesInTile == false)
                {
                    bool bAlreadyHasSeed = false;
                    foreach (dmObject obj in wt.ContainedObjects())
                    {
                        if (obj is dmPowerSeed)
                            bAlreadyHasSeed = true;
                    }

                    if (bAlreadyHasSeed)
                    {
                        tries++;
                        continue;
                    }
                }

                    planter.PlantPowerSeed(strPower, target,
                        dmUtilities.RollDice(strDelayDice), iDangerTileRadius, false);
                    iCount--;
            }
        }


        /// <summary>
        /// The range runs from -iHowClose up to iHowClose - 1 on each axis, so the square is one
        /// tile larger on the low side: iHowClose 2 checks x - 2 to x + 1. A value of 0 checks
        /// nothing and returns false.
        /// </summary>
        public bool SlowlyCheckToSeeIfWallsAreNearThisTile(WorldTile checkMe, int iHowClose)
        {
            for (int x = checkMe.Location.X - iHowClose; x < checkMe.Location.X + iHowClose; x++)
            {
                for (int y = checkMe.Location.Y - iHowClose; y < checkMe.Location.Y + iHowClose; y++)
                {
                    WorldTile checkMeOut = GetTile(x, y);

                    if (checkMeOut != null && checkMeOut.IsWall())
                        return true;
                }
            }
            return false;
        }

        public virtual bool IsWallAnOutsideWall(WorldTile checkTile)
        {
            return false;
        }

        public virtual bool IsExteriorFloorTile(WorldTile checkTile)
        {
            return false;
        }

        /// <summary>
        /// A null tile counts as not a floor, so callers need no separate null check.
        /// </summary>
        public virtual bool IsFloorTile(WorldTile checkTile)
        {
            if (checkTile != null)
            {
                if (checkTile.IsFloor())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the wall rectangle up one 64-pixel row on the sheet.
        /// </summary>
        public virtual void PointWallTileAtInteriorWallTexture(WorldTile checkTile)
        {
            checkTile.rectCymeroWall.Y -= 64;
        }

        /// <summary>
        /// Moves the floor up one row, then replaces the cell outright for some shadow styles; a
        /// floor with no shadow gets a random column from 0 to 4 on row 256.
        /// </summary>
        public virtual void PointRegularFloorAtInteriorFloor(WorldTile checkTile)
        {
            checkTile.rectCymeroFloor.Y -= 64;
            
            switch (checkTile.floorShadowStyle)
            {
                case WorldTile.cymeroTileShadow.inner_corner:
                    checkTile.rectCymeroFloor.Y = 64;
                    break;
                case WorldTile.cymeroTileShadow.right_middle_2:
                    checkTile.rectCymeroFloor.Y = 128;
                    break;
                case WorldTile.cymeroTileShadow.right_top:
                    checkTile.rectCymeroFloor.X = 384;
                    checkTile.rectCymeroFloor.Y = 256;
                    break;
                case WorldTile.cymeroTileShadow.kitty_corner:
                    checkTile.rectCymeroFloor.X = 448;
                    checkTile.rectCymeroFloor.Y = 256;
                    break;
                case WorldTile.cymeroTileShadow.none:
                    checkTile.rectCymeroFloor.Y = 256;
                    checkTile.rectCymeroFloor.X = dmUtilities.RandomInt() % 5 * 64;
                    break;
            }
        }

        /// <summary>
        /// Moves both the wall and the floor rectangle down three 64-pixel rows.
        /// </summary>
        public virtual void PointRegularWallAtExteriorWallTexture(WorldTile checkTile)
        {
            checkTile.rectCymeroWall.Y += 192;
            checkTile.rectCymeroFloor.Y += 192;
        }

        /// <summary>
        /// The base save writes no render data, so render tiles are rebuilt from the loaded tiles.
        /// </summary>
        public virtual void PostLoadMapCleanup(dmGame theGame)
        {
            this.GenerateRenderTiles();
        }

        /// <summary>
        /// Writes a bool then an Int32; ReadFromBinaryFile must read them back in the same order,
        /// and overrides must keep this prefix.
        /// </summary>
        public virtual void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {
            w.Write(bAlwaysVisible);
            w.Write(baseThreat);
        }

        /// <summary>
        /// Mirrors WriteToBinaryFile exactly; the saved version is not consulted here.
        /// </summary>
        public virtual void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame theGame, DungeonmansWorldVersions SavedVersion)
        {
            bAlwaysVisible = r.ReadBoolean();
            baseThreat = r.ReadInt32();
        }

        /// <summary>
        /// genData must be set, otherwise this dereferences null.
        /// </summary>
        public virtual string GetWorldArchetype()
        {
            return genData.worldArchetype;
        }

        /// <summary>
        /// Records every explored tile and clears its flag so the map looks unexplored. A second
        /// call before RestoreStolenMap clears the first list, so tiles hidden by the first call
        /// are not restored.
        /// </summary>
        public void ExecuteMapSteal()
        {
            // Make sure we have a list to keep track of the map items we steal
            if (stolenTiles == null)
                stolenTiles = new List<int>();

            // Make sure it is a clear list
            stolenTiles.Clear();

            // Iterate through all tiles in the world
            for (int i = 0; i < iMaxTiles; i++)
            {
                // Check for reveal of tile
                if (worldTileData[i].bExplored)
                {
                    // Add to list for restore and hide it
                    stolenTiles.Add(i);
                    worldTileData[i].bExplored = false;
                }
            }
        }

        /// <summary>
        /// Re-marks only the recorded tiles, then empties the list so a second restore does
        /// nothing; tiles explored while the map was hidden stay explored.
        /// </summary>
        public void RestoreStolenMap()
        {
            if (stolenTiles != null)
            {
                // Iterate through all tiles we stole and make them explored again.
                foreach (int i in stolenTiles)
                {
                    worldTileData[i].bExplored = true;
                }

                stolenTiles.Clear();
            }
        }

        /// <summary>
        /// The short overloads carry actors and do not clip; all forward to the LocValue version.
        /// </summary>
        public virtual void ConvertLineToTerrain(WorldTile startTile, WorldTile endTile, TerrainType convertToThis, bool bCarryActors, bool bClipTiles, int iLineWidth = 1)
        {
            ConvertLineToTerrain(startTile.Location, endTile.Location, convertToThis, bCarryActors, bClipTiles, iLineWidth);
        }

        public virtual void ConvertLineToTerrain(WorldTile startTile, WorldTile endTile, TerrainType convertToThis, int iLineWidth = 1)
        {
            ConvertLineToTerrain(startTile.Location, endTile.Location, convertToThis, true, false, iLineWidth);
        }

        public virtual void ConvertLineToTerrain(LocValue startLoc, LocValue endLoc, TerrainType convertToThis, int iLineWidth = 1)
        {
            ConvertLineToTerrain(startLoc, endLoc, convertToThis, true, false, iLineWidth);
        }

        /// <summary>
        /// Steps a float trace from start to end, converting each new tile it enters; clipped tiles
        /// are skipped and left unchanged. After each tile the direction is recomputed from the
        /// current float position to the end and the trace advances one unit at a time until it
        /// enters another tile. The end tile is converted after the loop, so start equal to end
        /// converts just that tile. Every traced location must be inside the map.
        /// </summary>
        public virtual void ConvertLineToTerrain(LocValue startLoc, LocValue endLoc, TerrainType convertToThis, bool bCarryActors, bool bClipArea, int iLineWidth = 1)
        {
            Vector2 vDiff = (Vector2)(endLoc - startLoc);
            LocValue locTrace = startLoc;
            Vector2 vLineTrace = (Vector2)locTrace;

            vDiff.Normalize();
            while (locTrace != endLoc)
            {
                WorldTile tile = GetTile(locTrace);
                if (tile.bClipped == false)
                {
                    ChangeTileToArchetype(ref tile, convertToThis, bCarryActors);

                    if (bClipArea)
                        tile.bClipped = true;

                    // Widths above 1 also convert a square of radius width / 2 around each tile
                    // (width 3 gives radius 1, a 3x3 block), without the clipped check.
                    if (iLineWidth > 1)
                    {
                        // The line will want a width, so call this method on every tile in the radius
                        this.GetTilesInRadius(tile.Location, iLineWidth / 2, false).ForEach(wt =>
                        {
                            // The &= never sets bClipped: with bClipArea false it clears the flag,
                            // and with true it leaves the flag as it was.
                            this.ChangeTileToArchetype(wt.iTileID, convertToThis, bCarryActors).bClipped &= bClipArea;
                        }
                        );
                    }
                }

                vDiff = (Vector2)(endLoc - vLineTrace);
                vDiff.Normalize();
                vLineTrace += vDiff;
                while ((int)vLineTrace.X == locTrace.X && (int)vLineTrace.Y == locTrace.Y)
                    vLineTrace += vDiff;
                locTrace = (LocValue)vLineTrace;
            }

            WorldTile tileOut = GetTile(endLoc.X, endLoc.Y);
            if (tileOut.bClipped == false)
            {
                ChangeTileToArchetype(ref tileOut, convertToThis, bCarryActors);

                if (bClipArea)
                    tileOut.bClipped = true;
            }
        }

        /// <summary>
        /// Samples 8r random spots for each radius r from iMinimumDistance to 9, with offsets up to
        /// r on each axis and a random sign. Offsets can be zero, so the origin tile itself may be
        /// returned. If no unclipped, non-wall, empty tile is hit, the origin tile is returned
        /// anyway.
        /// </summary>
        public WorldTile GetEmptyTileSortOfNearHere(LocValue origin, int iMinimumDistance = 1)
        {
            for (int r = iMinimumDistance; r < 10; r++)
            {
                for (int i = 0; i < 8 * r; i++)
                {
                    int xCheck = origin.X;
                    int yCheck = origin.Y;

                    xCheck += (dmUtilities.RandomInt() % (r + 1))   * (dmUtilities.RandomDouble() < 0.5 ? 1 : -1);
                    yCheck += (dmUtilities.RandomInt() % (r + 1)) * (dmUtilities.RandomDouble() < 0.5 ? 1 : -1);

                    WorldTile checkMe = GetTile(xCheck, yCheck);
                    if (checkMe != null)
                    {
                        if (!checkMe.bClipped && !checkMe.IsWall() && checkMe.IsEmpty())
                            return checkMe;
                    }
                }
            }

            return GetTile(origin);
        }

        // bRequireLOS will force the resulting tile list to be calculated for LOS within the given radius
        public List<WorldTile> GetTilesInRadius(LocValue centerLoc, int iRadius, bool bRequireLOS = false)
        {
            // The area is a square, not a circle: radius 1 gives up to 9 tiles, centre included.
            // Off-map cells are skipped; with bRequireLOS each tile must also pass
            // LineOfSightBetween from the centre.
            List<WorldTile> returnList = new List<WorldTile>();

            for (int x = centerLoc.X - iRadius; x <= centerLoc.X + iRadius; x++)
            {
                for (int y = centerLoc.Y - iRadius; y <= centerLoc.Y + iRadius; y++)
                {
                    WorldTile tile = this.GetTile(x, y);
                    if (tile != null)
                    {
                        if (!bRequireLOS || this.LineOfSightBetween(centerLoc, new LocValue(x, y)))
                            returnList.Add(tile);
                    }
                }
            }

            return returnList;
        }

        public virtual void OnCreatureAwake(dmCreature c)
        {
        }

        public virtual void OnCreatureDied(dmCreature c)
        {
        }

        /// <summary>
        /// Breadth-first search over flat indices, expanding to eight neighbours by adding plus or
        /// minus 1 and plus or minus width. Neighbours on the row edge wrap to the far end of the
        /// adjacent row, since only the total index range is checked. Matching tiles are recorded
        /// in possibleSuccesses and not expanded. Tiles beyond iMaximumDistance are passed to
        /// SetTerrain with forest and not expanded; a distance of 0 or less means no limit. The
        /// lists are ref parameters so callers can accumulate across calls.
        /// </summary>
        private void FindNearestTilesWithTerrain(int iCurrentTile, TerrainType ttTarget,
            ref List<int> alreadyLookedHere, ref List<int> possibleSuccesses, int iMaximumDistance)
        {
            Queue<int> thingsToCheck = new Queue<int>();
            int iStartTile = iCurrentTile;
            thingsToCheck.Enqueue(iCurrentTile);


            while (thingsToCheck.Count > 0)
            {
                iCurrentTile = thingsToCheck.Dequeue();

                // Checking alreadyLookedHere at dequeue rather than enqueue lets one index be
                // queued several times; later copies are simply skipped.
                if (alreadyLookedHere.Contains(iCurrentTile) ||
                    iCurrentTile < 0 || iCurrentTile >= iMaxTiles)
                    continue;

                alreadyLookedHere.Add(iCurrentTile);

                if (iMaximumDistance > 0 && SquareDistanceFrom(iStartTile, iCurrentTile) > iMaximumDistance * iMaximumDistance)
                {
                    SetTerrain(iCurrentTile, TerrainType.TT_FOREST);
                    continue;
                }

                if (GetTile(iCurrentTile).iTerrain == ttTarget)
                {
                    possibleSuccesses.Add(iCurrentTile);

                    continue;
                }

                thingsToCheck.Enqueue((iCurrentTile - 1));
                thingsToCheck.Enqueue((iCurrentTile + 1));
                thingsToCheck.Enqueue((iCurrentTile - iWorldSizeX));
                thingsToCheck.Enqueue((iCurrentTile + iWorldSizeX));
                thingsToCheck.Enqueue((iCurrentTile - 1 + iWorldSizeX));
                thingsToCheck.Enqueue((iCurrentTile + 1 + iWorldSizeX));
                thingsToCheck.Enqueue((iCurrentTile - 1 - iWorldSizeX));
                thingsToCheck.Enqueue((iCurrentTile + 1 - iWorldSizeX));
            }
        }
    }
}
