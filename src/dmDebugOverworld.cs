/*
 * Builds a flat test overworld where every tile becomes an explored, lit grass tile. Seven town
 * gateways are then spawned in a column at x = 25, at y = 25 to 43 in steps of 3, and each is
 * registered with dmGazetteer. Roads between the towns are generated once per game. Later calls
 * replay them from the game's saved road tile list, so they come out the same.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmDebugOverworld : dmOverworldArea
    {
        public override void GenerateWorld( int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat )
        {
            dmUtilities.SeedWorldGenerator( WorldGenSeed );

            for( int i = 0; i < iMaxTiles; i++ )
            {
                worldTileData[i] = theGame.CreateTileFromArchetype( "grass_tile" );
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
                worldTileData[i].bExplored = true;
                worldTileData[i].bIsLit = true;
            }

            // AddFirst reverses the spawn order, so the town at y = 43 heads the list handed to
            // GenerateRoadsBetweenTiles.
            townList = new LinkedList<WorldTile>();
            for( int i = 25; i <= 43; i += 3 )
            {
                dmGateway sg = (dmGateway)theGame.SpawnActorFromArchetype( "simple_town" );
                sg.Location.X = 25;
                sg.Location.Y = i;
                sg.levelName = theGame.GenerateTownName();
                // The save name is the town name with spaces turned into underscores, so "Old
                // Mill" becomes "Old_Mill".
                sg.saveName = sg.levelName.Replace( ' ', '_' );
                sg.areaGenerationData = "town_generation_data";
                townList.AddFirst( GetTile( 25, i ) );
                AddObjectToTile( sg, 25, i );

                sg.locationDataID = dmGazetteer.AddTownInfo( sg.levelName, "town_generation_data", sg.Location, DetermineThreatFromLocation( sg.Location ) );
            }

            if( !theGame.bOverworldRoadsHaveBeenGenerated )
            {
                GenerateRoadsBetweenTiles( townList, theGame );
                theGame.bOverworldRoadsHaveBeenGenerated = true;
            }
            else
            {
                foreach( int roadTileID in theGame.overworldRoadTileList )
                {
                    TurnTileToRoad( roadTileID, theGame );
                }
            }

            CleanUpGatewayTiles();
        }
    }
}
