/*
 * Builds a small fixed outdoor area around one rundown house. GenerateWorld seeds the generator
 * and sets genData, then calls InitializeFromData, which sizes the map from that data with a
 * ten-tile margin. GenerateWorld then lays grass with random clutter, clips the top and bottom
 * rows, builds one room with a door and the house, and strews trash around it. Update keeps every
 * tile explored, visible and lit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmHermitHouse : dmTown
    {
        public override void InitializeFromData(dmGame theGame)
        {
            iTownSizeX = dmUtilities.GetIntValue(((dmTownData)genData).townDimensions);
            iTownSizeY = dmUtilities.GetIntValue(((dmTownData)genData).townDimensions);

            // A 10-tile margin surrounds the town on each side: a 30-tile town gives a 50x50 world
            // with its north-west corner at (10,10) and its centre at (25,25).
            iWorldSizeX = iTownSizeX + 20;
            iWorldSizeY = iTownSizeY + 20;

            townNWCorner.X = 10;
            townNWCorner.Y = 10;
            townCenter.X = iWorldSizeX / 2;
            townCenter.Y = iWorldSizeY / 2;

            // Set up default misc variables
            InitializeWorld(iWorldSizeX, iWorldSizeY, "HermitHouse", theGame);
            iWalledCityChance = 60;

            // Init our dungeon room list
            ListOfRooms = new List<dmDungeonRoom>();

            // Init list of NPCs
            ListOfNPCs = new List<dmTownsmans>();

            // Set up the gates for the town
            townGates = new int[4];

            // Set up colors
            unlitColor = genData.unlitColor;
            dungeonBGColor = genData.bgColor;

            // Run base
            base.InitializeFromData(theGame);
        }


        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            dmUtilities.SeedWorldGenerator(WorldGenSeed);
            // genData must be set before InitializeFromData, which reads townDimensions and the
            // colours from it.
            genData = (dmAreaData)theGame.GetNewGenerationDataArchetype(strGenData);

            InitializeFromData(theGame);

            bAlwaysVisible = true;

            levelName = strAreaName;
            saveName = levelName.Replace(' ', '_');
            saveName += "_F_0";

            //fill out the level with grass and some clutter

            for (int i = 0; i < iMaxTiles; ++i)
            {
                // Tiles are stored row by row: index i maps to (i % width, i / width), so with a
                // width of 50, index 123 is (23,2).
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = (i % iWorldSizeX);
                worldTileData[i].Location.Y = (i / iWorldSizeX);
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = true;
                worldTileData[i].bIsLit = true;

                // A d100 roll of 1 to 10 gives each tile about a 10% chance of one clutter actor
                // from the grass clutter table.
                if (dmUtilities.RollDice("1d100") <= 10)
                {
                    string thingToSpawnString = dmUtilities.RollOnTable("outdoor_grass_clutter");
                    dmActor theActor = theGame.SpawnActorFromArchetype(thingToSpawnString);
                    theActor.Location = worldTileData[i].Location;
                    worldTileData[i].AddObjectToContainedList(theActor);
                }
            }

            //block off the edges

            for (int e = 0; e < iWorldSizeY; e += (iWorldSizeY - 1))
            {
                for (int f = 0; f < iWorldSizeX; ++f)
                {
                    // The outer loop steps by height minus one, so e only takes row 0 and the last
                    // row; the top and bottom edges are clipped, but the side columns are not.
                    worldTileData[f + (e * iWorldSizeX)].bClipped = true;
                }
            }

            //place the first room

            dmDungeonRoom newRoom = new dmDungeonRoom();
            newRoom.iRoomID = ListOfRooms.Count;

            BuildRoom(15, 15, 8, 8, theGame, TerrainType.TT_FLOOR, ref newRoom);

            ListOfRooms.Add(newRoom);
            // The door goes on the side of the room chosen relative to townCenter.
            LocValue doorLoc = newRoom.ReturnDoorLocBasedOnPositionRelativeTo(townCenter);
            AddDoorToRoom(GetTile(doorLoc), newRoom, theGame);

            BuildRundownHouse(ref newRoom, theGame);

            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            startLocation.SetVal(25, 20);

            // Dump items around the house
            for (int i = 0; i < 40; ++i)
            {
                // Each item starts at (19,19) and moves 6 to 15 steps along a random compass
                // direction, then -5 to 5 steps along a neighbouring direction, which spreads
                // items around that point.
                LocValue dumpLoc = new LocValue(19, 19);
                CompassDirection search360 = (CompassDirection)dmUtilities.RollDice("1d8-1");
                Vector2 OffsetVector;
                OffsetVector.X = OffsetVector.Y = dmUtilities.RollDice("1d10+5");
                OffsetVector *= dmUtilities.GetVectorFromCompassDirection(search360);
                dumpLoc += OffsetVector;
                // Moves to the next or previous compass value; adding 8 before the modulo turns 0
                // - 1 into 7 rather than -1.
                search360 = (CompassDirection)(((int)search360 + ((dmUtilities.RollDice("1d100") > 50) ? 1 : -1) + 8) % 8);
                dumpLoc += (dmUtilities.GetVectorFromCompassDirection(search360) * dmUtilities.RollDice("1d11-6"));
                // Ok, should be off from the hermit now

                // Let's drop a random item on this space
                WorldTile checkTile = GetTile(dumpLoc);
                // Missing or occupied tiles are skipped, so fewer than 40 items can appear.
                if (checkTile != null && checkTile.IsEmpty())
                {
                    string thingToSpawnString = dmUtilities.RollOnTable("outdoor_battlefield_trash");
                    dmActor theActor = theGame.SpawnActorFromArchetype(thingToSpawnString);
                    theActor.Location = dumpLoc;
                    checkTile.AddObjectToContainedList(theActor);
                }
                
            }
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, dmGame theGame)
        {
            // Reapplied on each Update, and base.Update is not called, so the whole map stays
            // revealed.
            for (int i = 0; i < iMaxTiles; ++i)
            {
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = true;
                worldTileData[i].bIsLit = true;
            }
        }
    }
}
