using System.IO;
using Microsoft.Xna.Framework;	//required for input
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	/// <summary>
	/// A rocky open area walled in along its top and bottom edges.
	/// </summary>
	public class dmOutdoorEncounter_Badlands : dmOutdoorEncounter
	{
		public override void InitializeFromData( dmGame theGame )
		{
			iWorldSizeX = 60;
			// The badlands are wider than tall, at 60 by 40.
			iWorldSizeY = 40;
			iMaxTiles = iWorldSizeX * iWorldSizeY;
			base.InitializeFromData( theGame );
		}

		//We want to limit the amount of dark spots
		protected int GetOutdoorBadlandsTileVariance()
		{
			// Four times in ten the variance is 0 to 5; otherwise it is 0 to 2.
			if ( dmUtilities.RandomInt() % 10 < 4 )
			{
				return ( dmUtilities.RandomInt() % 6 );
			}
			return ( dmUtilities.RandomInt() % 3 );
		}

		public override void GenerateWorld( int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat )
		{
			DoBaseGenerateWorldFunctionsForDungeon( WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat );

			//setup the world size
			worldTileData = new WorldTile[iMaxTiles];

			for ( int i = 0; i < iMaxTiles; i++ )
			{
				// Index 5 is used directly rather than a named TerrainType.
				worldTileData[i] = theGame.CreateTileFromArchetype( genData.terrainTileTypes[5] );
				worldTileData[i].iTileID = i;
				worldTileData[i].Location.X = i % iWorldSizeX;
				worldTileData[i].Location.Y = i / iWorldSizeX;
				worldTileData[i].bExplored = true;	//required so the CYMERO is rendered properly
				worldTileData[i].bHasHeroLOS = true;	//required so the CYMERO is rendered properly
				worldTileData[i].bIsLit = true;	//required so the CYMERO is rendered properly
				worldTileData[i].fBrightness = 1.0f;
				worldTileData[i].iXVariance = GetOutdoorBadlandsTileVariance();
			}

			//Setup the out of area data
			gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype( "overworld_gateway" );
			gatewayOutOfArea.Location.X = 0;
			gatewayOutOfArea.Location.Y = 0;
			AddObjectToTile( gatewayOutOfArea, 0, 0 );

			startLocation = new LocValue( 5, iWorldSizeY / 2 );

			//build the walls along the top and bottom edges, column by column.
			int iTopOpening = 10;
			int iBottomOpening = iWorldSizeY - 10;
			int iMidPoint = iWorldSizeX / 2;
			for ( int x = 0; x < iWorldSizeX; x++ )
			{
				int iDirectionTendency = 0;
				// The first 12 columns drift the walls outward and columns past 45 drift them
				// inward, with 1d3-2 adding a random shift of -1 to +1.
				if ( x < iMidPoint * 0.4 )
				{
					iDirectionTendency = 1;
				}
				if ( x > iMidPoint * 1.5 )
				{
					iDirectionTendency = -1;
				}
				iTopOpening += dmUtilities.RollDice( "1d3-2" ) + iDirectionTendency;
				if ( iTopOpening < 2 )
				{
					iTopOpening = 2;
				}
				// The top wall stays within rows 2 to 16 and the bottom wall within rows 24 to 38,
				// so a corridor at least 8 rows high always remains open.
				if ( iTopOpening > iWorldSizeY * 0.4 )
				{
					iTopOpening = (int)( iWorldSizeY * 0.4 );
				}
				iBottomOpening -= dmUtilities.RollDice( "1d3-2" ) + iDirectionTendency;
				if ( iBottomOpening > iWorldSizeY - 2 )
				{
					iBottomOpening = iWorldSizeY - 2;
				}
				if ( iBottomOpening < (int)( iWorldSizeY * 0.6 ) )
				{
					iBottomOpening = (int)( iWorldSizeY * 0.6 );
				}

				ConvertLineToTerrain( new LocValue( x, 0 ), new LocValue( x, iTopOpening ), TerrainType.TT_WALL, 1 );
				ConvertLineToTerrain( new LocValue( x, iBottomOpening ), new LocValue( x, iWorldSizeY - 1 ), TerrainType.TT_WALL, 1 );
			}

			//make walls!
			for ( int rollsForWalls = 0; rollsForWalls < 3; rollsForWalls++ )
			{
				// Three short wall blocks of 5 to 10 columns start between x = 24 and x = 45, near
				// the vertical middle.
				int curMinX = (int)( iMidPoint * 0.8 ) + ( dmUtilities.RandomInt() % ( (int)( iMidPoint * 0.75 ) ) );
				int curMinY = ( iWorldSizeY / 2 ) - 4 + dmUtilities.RandomInt() % 8;
				int iWall = curMinX + 4 + dmUtilities.RollDice( "1d6" );
				for ( int curX = curMinX; curX < iWall; curX++ )
				{
					ConvertLineToTerrain( new LocValue( curX, curMinY - dmUtilities.RollDice( "1d2-1" ) ), new LocValue( curX, curMinY + dmUtilities.RollDice( "1d3-1" ) ), TerrainType.TT_WALL, 1 );
				}
			}

			// 100 attempts, not 100 rocks; walls and occupied tiles are skipped.
			for ( int rocksIHaveBeenTold = 0; rocksIHaveBeenTold < 100; rocksIHaveBeenTold++ )
			{
				int randX = dmUtilities.RandomInt() % iWorldSizeX;
				int randY = dmUtilities.RandomInt() % iWorldSizeY;
				WorldTile wt = GetTile( randX, randY );
				if ( wt.IsWall() || !wt.IsEmpty() )
					continue;
				SpawnActorProp( wt, "badlands_rock" );
			}

			PlaceEncountersInField();
			CreateCymeroRenderDataForTiles();

			LightEverything( true );
			ApplyWallAndFloorVariants();	//make sure the to-be-added variants are applied.

			// let's get some orthographic things built!
			GenerateRenderTiles();

		}

		// Generates a start location
		public override LocValue GetStartLocation( dmGateway stairwell )
		{
			return ( new LocValue( 5, iWorldSizeY / 2 ) );
		}

		/// <summary>
		/// This returns the start location to send the player to if an ambush is rolled from the overworld.
		/// </summary>
		public override LocValue GetAmbushPlayerStart()
		{
			return ( new LocValue( 40, 15 ) );
		}

		public override void WriteToBinaryFile( ref BinaryWriter w )
		{
			base.WriteToBinaryFile( ref w );
		}

		public override void ReadFromBinaryFile( ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion )
		{
			base.ReadFromBinaryFile( ref r, _theGame, SavedVersion );
		}

		public override void PlaceEncountersInField()
		{
			//an encounter or two up in the streets to start them guys out.
			WorldTile wt = GetTile( 15, 15 );
			dmUtilities.PlaceEncounterInArea( dunData.strEncounterTable, wt, 5, 3, this );
			wt = GetTile( 25, 15 );
			dmUtilities.PlaceEncounterInArea( dunData.strEncounterTable, wt, 5, 3, this );

			//some random scrappings throughout vanity zone
			for ( int i = 0; i < 8; i++ )
			{
				// Random spots between 2 and the map size, so some may fall inside the walls.
				wt = GetTile( 2 + dmUtilities.RandomInt() % ( WorldSizeX - 2 ), 2 + dmUtilities.RandomInt() % ( WorldSizeY - 2 ) );
				dmUtilities.PlaceEncounterInArea( dunData.strEncounterTable, wt, 3, 3, this );
			}

			base.PlaceEncountersInField();
		}

	}
}
