/*
 * Each tile is one map cell: its terrain, the art pieces chosen to draw it, pathfinding scratch
 * values, visibility flags and the objects standing on it. Assigning iTerrain recomputes a cached
 * terrain-blocks-sight flag, and BlocksLOS combines that flag with the tile's objects, such as
 * closed doors and sight-blocking actors, to answer line-of-sight queries. The object list is
 * created on the first add and set back to null when RemoveObjectFromContainedList takes out the
 * last entry, so readers use ContainedObjects, IsEmpty or a null check. Tiles sort by
 * fCompareValue, and the two copy methods carry over different groups of fields.
 */
using System.Collections.Generic;
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public sealed class WorldTile : IComparable<WorldTile>
    {
        public enum cymeroTileShadow {
            none,
            bottom_left,
            bottom_middle_01,
            bottom_middle_02,
            bottom_right,
            right_middle_1,
            right_middle_2,
            right_top,
            inner_corner,
            kitty_corner,
            academy_exception_corner,
        }

        public cymeroTileShadow floorShadowStyle = cymeroTileShadow.none;


        public enum cymeroTopWallStyle
        {
            none,
            edge_middle_01,
            edge_middle_02,
            edge_left,
            edge_right,
            edge_narrow,
        }
        public cymeroTopWallStyle hangingWallEdgeStyle = cymeroTopWallStyle.none;


        public enum cymeroBottomWallStyle {
            none,
            wall_middle_01,
            wall_middle_02,
            wall_middle_03,
            wall_middle_04,
            wall_middle_05,
            wall_middle_06,
            wall_middle_07,
            wall_3part_01,
            wall_3part_02,
            wall_3part_03,
            wall_2part_01,
            wall_2part_02,
            wall_left,
            wall_right,
            wall_narrow,
        }

        public cymeroBottomWallStyle bottomWallStyle = cymeroBottomWallStyle.none;


        public enum cymeroRoofTile {
            none,
            use_side_halves,
            roof_01,
            roof_02,
            roof_03,
            roof_04,
        }

        public cymeroRoofTile roofStyle = cymeroRoofTile.none;


        public enum cymeroSolidWallHalf {
            none,
            edge,
            corner_south,
            corner_north,
        }

        public cymeroSolidWallHalf leftWallHalf = cymeroSolidWallHalf.none;
        public cymeroSolidWallHalf rightWallHalf = cymeroSolidWallHalf.none;
        public TerrainType leftWallTerrain = TerrainType.TT_NOTHING;    // if Left/Right are different from the current TerrainType, then this is the edge color (used for doors)
        public TerrainType rightWallTerrain = TerrainType.TT_NOTHING;


        /// <summary>
        /// Fixed 64 by 64 regions of a sprite sheet, given in pixel coordinates.
        /// </summary>
        public static Rectangle texRectCliffBottom = new Rectangle(384, 448, 64, 64);
        public static Rectangle texRectCliffTop = new Rectangle(320, 448, 64, 64);



        public int basicFloorStyle = 1;

        public bool bMirrorFloorTile = true;


        public Rectangle rectCymeroWall = dmUtilities.texRectEmptyDefault;
        public Rectangle rectCymeroLeftWallHalf = dmUtilities.texRectEmptyDefault;
        public Rectangle rectCymeroRightWallHalf = dmUtilities.texRectEmptyDefault;
        public Rectangle rectCymeroFloor = dmUtilities.texRectEmptyDefault;


        public Rectangle rectCymeroHangingWall = dmUtilities.texRectEmptyDefault;

        public int iFancyFloorSealIDX = -1;


        public int iSpecialSnowflakeTexture = 0;


        public int cymeroAcademyLawnValue = 0;

        public TerrainType pathTerrain;

        public string Archetype;
        /// <summary>
        /// Backing field for iTerrain. Code in this class writes terrain through the property,
        /// including CopyTile, so the cached terrainBlocksLOS flag stays in step with the terrain.
        /// </summary>
        TerrainType _iTerrain;
        public int iTextureID; //draw this texture here. 
        public bool bBorderTile;//true if this tile is part of a border cycle
        public int[] borderTextureID; //bordering texture
        public LocValue texCoords;
        public int iXVariance;//different sections have different ranges of variance wrt iX
        public int iDepthFromCenter;
        public int iOwningRoom;
        public int iAdditionalData;
        public bool bMonsterClip;//creatures cannot walk on this tile

        public bool bClipped;
        /// <summary>
        /// Stays null until AddObjectToContainedList first needs it, which avoids allocating a list
        /// for every empty tile.
        /// </summary>
        List<dmObject> containedObjects;
        public double dPathingCost;
        public bool bClosed;
        public bool bInOpenList;
        public float fExtraFlavorCost;
        public LocValue Location;
        public int iTileID;
        public WorldTile pathNext;
        public WorldTile pathPrev;
        public Color tintColor;
        public float fBrightness; //[0,1] alpha for drawing a light mask over this tile
        public int iTimesUsedAsDungeonDoorway;//When a dungeon is being generated, how many times the tile has been used as a doorway, this is the counter on how frequently doorways appear, we DON'T want too many Doorways
        //used for generating the overworld tiles
        public bool bUsedInVoronoiAlready;//variable to identify if this already belongs to some Voronoi region or not
        public float fVoronoiExpansionChance;//variable to decide how likely this tile is going to expand to a neighboring tile (used only in the Voronoi algorithm)
        public bool bUsedInClump;
        public int iWildernessRank;//variable to know which "wilderness rank" this tile is placed in (e.g. Terrain change from Flower to Tree or Flower to Dirt)

        public bool bHasHeroLOS;

        public bool bIsLit;
        public bool bExplored;
        public bool bIsInOverworld;

        /// <summary>
        /// Cached result of SetBlocksLOS. ForceSetBlocksLOS can override it until the next
        /// assignment to iTerrain.
        /// </summary>
        bool terrainBlocksLOS;

        //used for depth-tiered spawn system
        public System.TimeSpan LastTimeLOSChecked;

        public Color bannerTintColor;

        public int iBannerCount = 0;

        public bool bPreventDungeonExpansion;

        public bool bNotFreeSpaceOrStairs;

        /// <summary>
        /// Sort key read only by CompareTo.
        /// </summary>
        public float fCompareValue;

        public TerrainType iTerrain {
            get { return _iTerrain; }
            // Recomputes the sight cache on every assignment, even when the value is unchanged.
            set { _iTerrain = value; SetBlocksLOS(); }
        }

        public WorldTile()
        {
            Init();
        }

        /// <summary>
        /// Orders tiles by fCompareValue, smallest first. For example, if this tile has 2.0 and
        /// other has 5.0, the result is -1, so this tile sorts earlier. If either value is NaN,
        /// both tests fail and the result is 0.
        /// </summary>
        public int CompareTo(WorldTile other) {
            if (other.fCompareValue < fCompareValue) {
                return +1;
            }
            if (other.fCompareValue > fCompareValue) {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Copies an existing WorldTile
        /// </summary>
        /// <param name="_copy">The reference to copy.</param>
        public WorldTile(WorldTile _copy)
        {

            // Init runs first so that fields CopyTile does not copy keep their defaults. A null
            // source yields a plain default tile.
            Init();
            if (_copy != null) {
                CopyTile(_copy);
            }

        }

        /// <summary>
        /// Overrides the terrain-based sight flag directly. Any later assignment to iTerrain
        /// recomputes the flag and discards this override.
        /// </summary>
        public void ForceSetBlocksLOS(bool bBlocks) {

            terrainBlocksLOS = bBlocks;

        }

        /// <summary>
        /// Walls block sight except those in the portcullis-to-pillar range, which is the same
        /// range IsFence checks. Forest and mountain also block sight, and all other terrain is
        /// clear. Both range tests depend on the declaration order of TerrainType.
        /// </summary>
        void SetBlocksLOS() {

            if (IsWall()) {

                if (iTerrain >= TerrainType.TT_GATE_PORTCULLIS_NS_CLOSED && iTerrain <= TerrainType.TT_GATE_PILLAR_2) {
                    terrainBlocksLOS = false;
                } else {
                    terrainBlocksLOS = true;
                }
            }
            else if (iTerrain == TerrainType.TT_FOREST || iTerrain == TerrainType.TT_MOUNTAIN) {
                terrainBlocksLOS = true;
            } else {
                terrainBlocksLOS = false;
            }
                
        }

        /// <summary>
        /// Any non-wall tile can be jumped, and so can any terrain in the fence range. All other
        /// wall terrain cannot.
        /// </summary>
        public bool CanBeJumped() {

            if (!IsWall()) {
                return true;
            }

            if (IsFence()) {
                return true;
            }

            return false;

        }

        /// <summary>
        /// When the tile has no list, a shared fallback list from dmUtilities is returned. Adding
        /// to that result therefore never attaches anything to this tile.
        /// </summary>
        public List<dmObject> ContainedObjects() {

            return containedObjects ?? dmUtilities.emptyContainedObjectsList;

        }

        /// <summary>
        /// Scans the objects in list order and returns the first one that blocks entry. When
        /// crushing is requested, doors and containers are handled first: each one met has
        /// MarkForCrushing called on it. It is skipped if that call returns true or if it does not
        /// block, and returned otherwise. The scan stops at the first actor returned, so doors and
        /// containers after it are not marked.
        /// </summary>
        public dmActor GetBlockingActorFromContainedObjects(bool bShouldCrushBreakables = false) {

            if (containedObjects == null) {
                return null;
            }

            foreach (dmActor a in containedObjects) {
                if (bShouldCrushBreakables && (a is dmDoor || a is dmContainer)) {
                    if (a.MarkForCrushing(null) || !a.bBlockTileEntry) {
                        continue;
                    }
                    return a;
                }
                if (a.bBlockTileEntry) {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first object, in list order, that the hero can target and damage, or null if
        /// none can.
        /// </summary>
        public dmActor GetActorThatCanBeDamagedFromContainsObjects() {

            if (containedObjects == null) {
                return null;
            }
            foreach (dmActor a in containedObjects) {
                if (a.CanBeTargetedAndDamagedByHero()) {
                    return a;
                }
            }
            return null;

        }

        /// <summary>
        /// Returns a new shallow list of the same objects. Callers can iterate it while objects are
        /// added to or removed from the tile.
        /// </summary>
        public List<dmObject> CopyContainedObjects() {

            List<dmObject> objects = new List<dmObject>();

            if (containedObjects == null) {
                return objects;
            }

            foreach (dmObject o in containedObjects) {
                objects.Add(o);
            }

            return objects;
        }


        /// <summary>
        /// Rejects duplicates and returns false for them. When a creature is added whose
        /// reveal-despite-LOS counter is positive, this tile's id goes into the current level's
        /// forced-reveal list. This happens on every such add, so the same id can be listed more
        /// than once.
        /// </summary>
        public bool AddObjectToContainedList(dmObject newObj) {

            if (containedObjects == null) {
                containedObjects = new List<dmObject>();
            }

            if (containedObjects.Contains(newObj)) {
                return false;
            }
            containedObjects.Add(newObj);

            dmCreature newCreature = newObj as dmCreature;
            if (newCreature != null && newCreature.iRevealedDespiteLOSRounds > 0) {
                dmUtilities.theGame.theCurrentLevel.forcedRevealedTilesList.Add(iTileID);
            }

            return true;

        }

        /// <summary>
        /// Returns false when the object is not on the tile. Taking out the last object sets the
        /// list back to null, restoring the empty-tile state that other methods test for.
        /// </summary>
        public bool RemoveObjectFromContainedList(dmObject newObj) {

            if (containedObjects == null || !containedObjects.Contains(newObj)) {
                return false;
            }

            containedObjects.Remove(newObj);
            if (containedObjects.Count == 0) {
                containedObjects = null;
            }

            return true;

        }

        /// <summary>
        /// Removes every non-null entry but keeps the list instance allocated, unlike
        /// RemoveObjectFromContainedList.
        /// </summary>
        public void ClearContainedObjectsList() {

            if (containedObjects != null) {
                containedObjects.RemoveAll(a => a != null);
            }

        }

        public bool ContainsObject(dmObject o) {

            return containedObjects != null && containedObjects.Contains(o);

        }

        public bool IsEmpty() {

            return containedObjects == null || containedObjects.Count == 0;

        }


        /// <summary>
        /// Like IsWall, IsFence and IsSky, this is an inclusive range test over the order of the
        /// TerrainType members.
        /// </summary>
        public bool IsFloor()
        {
            return iTerrain >= TerrainType.TT_COBBLE && iTerrain <= TerrainType.TT_ROOF_TOP;
        }

        public bool IsWall()
        {
            return iTerrain >= TerrainType.TT_SOLIDWALL && iTerrain <= TerrainType.TT_GATE_ARCH_NOBBLE;
        }

        public bool IsFence() {

            return iTerrain >= TerrainType.TT_GATE_PORTCULLIS_NS_CLOSED && iTerrain <= TerrainType.TT_GATE_PILLAR_2;

        }

        public bool IsSky()
        {
            return iTerrain >= TerrainType.TT_SPARKLER && iTerrain <= TerrainType.TT_STEAM;
        }

        /// <summary>
        /// Formats the tile as "(x, y)" from Location, for example "(3, 7)".
        /// </summary>
        public override string ToString() {

            return "(" + Location.X.ToString() + ", " + Location.Y.ToString() + ")";

        }

        /// <summary>
        /// Copies the layout and visibility fields. Terrain is set through the property, so the
        /// sight cache is recomputed. The contained objects, tint, art-style fields and pathing
        /// costs are not copied.
        /// </summary>
        public void CopyTile(WorldTile _copy)
        {

            Archetype = _copy.Archetype;
            bClipped = _copy.bClipped;
            iTerrain = _copy.iTerrain;
            texCoords = _copy.texCoords;
            iTextureID= _copy.iTextureID;
            iXVariance = _copy.iXVariance;
            bBorderTile = _copy.bBorderTile;
            bClosed = _copy.bClosed;
            iDepthFromCenter = _copy.iDepthFromCenter;
            iOwningRoom = _copy.iOwningRoom;

            Location = _copy.Location;
            iTileID = _copy.iTileID;

            bHasHeroLOS = _copy.bHasHeroLOS;
            bIsLit = _copy.bIsLit;
            bExplored = _copy.bExplored;
            pathTerrain = _copy.pathTerrain;

        }

        /// <summary>
        /// Copies live state such as tint, exploration, sight, lighting, room and generation flags
        /// onto this tile. It leaves the terrain and the sight cache untouched.
        /// </summary>
        public void CopyActiveInformation(WorldTile _copy) {

            tintColor = _copy.tintColor;
            bExplored = _copy.bExplored;
            bHasHeroLOS = _copy.bHasHeroLOS;
            bIsLit = _copy.bIsLit;
            bIsInOverworld = _copy.bIsInOverworld;

            bClosed = _copy.bClosed;

            iDepthFromCenter = _copy.iDepthFromCenter;
            iOwningRoom = _copy.iOwningRoom;
            Location = _copy.Location;
            iTileID = _copy.iTileID;
            bUsedInVoronoiAlready = _copy.bUsedInVoronoiAlready;
            bUsedInClump = _copy.bUsedInClump;
            iWildernessRank = _copy.iWildernessRank;
            bPreventDungeonExpansion = _copy.bPreventDungeonExpansion;

        }

        /// <summary>
        /// Resets the flags and allocates four border texture slots. iOwningRoom starts at -1, and
        /// the object list starts unallocated.
        /// </summary>
        private void Init()
        {

            tintColor = Color.White;

            bExplored = false;
            bHasHeroLOS = false;
            bIsLit = false;

            borderTextureID = new int[4];
            bBorderTile = false;
            bClosed = false;
            iDepthFromCenter = 0;
            iOwningRoom = -1;
            bUsedInVoronoiAlready = false;
            bUsedInClump = false;
            containedObjects = null;
        }

        /// <summary>
        /// Turning lighting on always applies. Turning it off always applies in dungeons, but in
        /// the overworld only on unexplored tiles. For example, an explored overworld tile called
        /// with false stays lit.
        /// </summary>
        public void ChangeTileLighting(bool bLit) {

            if (bLit) {
                bIsLit = true;
                return;
            }

            if (bIsInOverworld && !bExplored) {
                bIsLit = false;
                return;
            } else if (!bIsInOverworld) {
                bIsLit = false;
                return;
            }

        }

        /// <summary>
        /// Terrain is checked first; if it blocks sight, the objects are never inspected. Otherwise
        /// the whole list is scanned, because a hero anywhere on the tile makes it transparent,
        /// even beside a closed door. An actor that blocks sight only counts once it has finished
        /// its smooth move. A closed door always counts.
        /// </summary>
        public bool BlocksLOS() {

            if (terrainBlocksLOS) {
                return true;
            }
            if (IsEmpty()) {
                return false;
            }

            bool bIsBlocked = false;
            foreach (dmActor a in containedObjects) {
                if (a is dmHero) {
                    return false;
                }
                if (a.bBlockLOS && a.DoneSmoothMoving()) {
                    bIsBlocked = true;
                }
                if (a is dmDoor && !((dmDoor)a).bOpen) {
                    bIsBlocked = true;
                }
            }

            return bIsBlocked;

        }

    };



}
