using System;

namespace DungeonMans
{
    /// <summary>
    /// The Academy as an Ironmans hero finds it: only the main hall still stands, its walls
    /// broken open and the floor strewn with rubble, and in its middle the ruined statue of the
    /// headmaster, where Proofs of Stremf are handed in and spent. Like the Academy it is built
    /// anew on every visit and left through the edges of the map.
    /// </summary>
    public class dmRuinedAcademy : dmAcademy
    {
        public override string GetWorldArchetype()
        {
            return ("dmRuinedAcademy");
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            InitializeFromData(_theGame);

            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            this.genData = (dmAcademyData)theGame.GetNewGenerationDataArchetype(strGenData);
            this.dunData = this.genData as dmDungeonData;

            for (int iCurTile = 0; iCurTile < iMaxTiles; ++iCurTile)
            {
                this.worldTileData[iCurTile] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
                worldTileData[iCurTile].iTileID = iCurTile;
                worldTileData[iCurTile].Location.X = iCurTile % iWorldSizeX;
                worldTileData[iCurTile].Location.Y = iCurTile / iWorldSizeX;
                worldTileData[iCurTile].bExplored = true;
                worldTileData[iCurTile].bHasHeroLOS = true;
                worldTileData[iCurTile].bIsLit = true;
                worldTileData[iCurTile].fBrightness = 1.0f;
            }

            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");

            // The old main hall, in the same place as in the Academy.
            BuildAcademyRoom(9, 13, 100, 170, false);

            // Vandals and weather have broken about a third of its walls down to the floor, and
            // weeds and litter lie about the hall (the path down the middle stays clear).
            for (int x = 95; x <= 105; ++x)
            {
                for (int y = 163; y <= 177; ++y)
                {
                    WorldTile tile = GetTile(x, y);
                    if (tile.IsWall() && dmUtilities.RollDice("1d3") == 1)
                    {
                        ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                    }
                    else if (!tile.IsWall() && (x != 100 || y < 168 || y > 174) && dmUtilities.RollDice("1d10") == 1)
                    {
                        string strClutter = dmUtilities.RollOnTable("outdoor_grass_clutter");
                        if (!string.IsNullOrEmpty(strClutter))
                        {
                            SpawnActorProp(x, y, strClutter);
                        }
                    }
                }
            }

            SpawnActorProp(100, 170, "ruined_headmaster");

            // A few of the old trees still line the way south.
            for (int y = 180; y < 196; y += 4)
            {
                AddAcademyTree(97, y, theGame);
                AddAcademyTree(103, y, theGame);
            }

            // Walls on the outside of the hall are plain walls.
            for (int iCurTile = 0; iCurTile < iMaxTiles; ++iCurTile)
            {
                if (IsWallAnOutsideWall(GetTile(iCurTile)))
                {
                    ChangeTileToArchetype(iCurTile, TerrainType.TT_WALL, true);
                }
            }

            LightEverything(true);
            GenerateRenderTiles();

            CreateCymeroRenderDataForTiles();

            startLocation = new LocValue(100, 173);
        }

        public override string GetAreaStringForTitleBar()
        {
            return "The Academy Ruins";
        }
    }
}
