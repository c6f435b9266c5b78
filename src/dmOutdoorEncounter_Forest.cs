using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;	//required for input
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace DungeonMans
{
	/// <summary>
	/// Forest Area
	/// </summary>
	public class dmOutdoorEncounter_Forest : dmOutdoorEncounter
	{
		private List<LocValue> clearingCenters;

		public override void InitializeFromData( dmGame theGame )
		{
			// Sized before base initialization, which relies on these dimensions.
			iWorldSizeX = 60;
			iWorldSizeY = 60;
			iMaxTiles = iWorldSizeX * iWorldSizeY;
			base.InitializeFromData( theGame );
		}

		//We want to limit the amount of dark spots
		protected override int GetOutdoorWildGrassTileVariance()
		{
			// Half the time the variance is limited to 0 to 3 instead of 0 to 5, so the darker
			// variants come up less often.
			if ( dmUtilities.RandomInt() % 10 < 5 )
			{
				return ( dmUtilities.RandomInt() % 4 );
			}
			return ( dmUtilities.RandomInt() % 6 );
		}

		public override void GenerateWorld( int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat )
		{
			DoBaseGenerateWorldFunctionsForDungeon( WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat );

			//setup the world size
			worldTileData = new WorldTile[iMaxTiles];

			for ( int i = 0; i < iMaxTiles; i++ )
			{
				worldTileData[i] = theGame.CreateTileFromArchetype( genData.terrainTileTypes[(int)TerrainType.TT_WILDGRASS] );
				worldTileData[i].iTileID = i;
				worldTileData[i].Location.X = i % iWorldSizeX;
				worldTileData[i].Location.Y = i / iWorldSizeX;
				// These flags must be set before CreateCymeroRenderDataForTiles runs at the end of
				// generation.
				worldTileData[i].bExplored = true;	//required so the CYMERO is rendered properly
				worldTileData[i].bHasHeroLOS = true;	//required so the CYMERO is rendered properly
				worldTileData[i].bIsLit = true;	//required so the CYMERO is rendered properly
				worldTileData[i].fBrightness = 1.0f;
				worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
			}

			//Setup the out of area data
			gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype( "overworld_gateway" );
			gatewayOutOfArea.Location.X = 0;
			gatewayOutOfArea.Location.Y = 0;
			AddObjectToTile( gatewayOutOfArea, 0, 0 );

			// Ambush starts go to x = 30, normal starts to x = 5; the condition is reset
			// afterwards so the next map starts normally.
			if ( theGame.oe_startCondition == OverworldEncounterStartCondition.normal )
			{
				startLocation = new LocValue( 5, iWorldSizeY / 2 );
			}
			else
			{
				startLocation = new LocValue( 30, iWorldSizeY / 2 );
			}
			theGame.oe_startCondition = OverworldEncounterStartCondition.normal;

			List<WorldTile> tilesForTree = new List<WorldTile>();
			List<WorldTile> tilesForBush = new List<WorldTile>();
			List<WorldTile> tilesForRock = new List<WorldTile>();

			//pick our locations
			for ( int i = 0; i < iMaxTiles; i++ )
			{
				// About 15 percent of tiles stay bare; the rest are split 7:1:2 between trees,
				// bushes and rocks.
				if ( dmUtilities.RandomDouble() < 0.15 ) { continue; }
				WorldTile wt = GetTile( i );
				int val = dmUtilities.RandomInt() % 10 + 1;
				if ( val < 8 )
				{
					tilesForTree.Add( wt );
				}
				else if ( val < 9 )
				{
					tilesForBush.Add( wt );
				}
				else
				{
					tilesForRock.Add( wt );
				}
			}

			clearingCenters = new List<LocValue>();
			// The first clearing entries are the west side, the east side and the start;
			// PlaceEncountersInField skips only index 0.
			clearingCenters.Add( new LocValue( 4, iWorldSizeY / 2 ) );
			clearingCenters.Add( new LocValue( iWorldSizeX - 5, iWorldSizeY / 2 ) );
			clearingCenters.Add( startLocation );
			for ( int i = 0; i < 7; i++ )
			{
				// Random centres lie from 4 to iWorldSizeX - 9, keeping a full clearing inside the
				// map.
				int x = ( dmUtilities.RandomInt() % ( iWorldSizeX - 12 ) ) + 4;
				int y = ( dmUtilities.RandomInt() % ( iWorldSizeY - 12 ) ) + 4;
				clearingCenters.Add( new LocValue( x, y ) );
			}

			//Make some clearings.  We start with a 4 grid around the start the player enters in, and the exit.
			foreach ( LocValue center in clearingCenters )
			{
				int centerX = center.X;
				int centerY = center.Y;
				//make our clearing around the middle.
				for ( int x = centerX - 5; x <= centerX + 5; x++ )
				{
					for ( int y = centerY - 3; y <= centerY + 3; y++ )
					{
						WorldTile wt = GetTile( x, y );
						if ( wt == null )
							continue;
						bool bValidity = false;

						// The cross through the centre is always cleared; other cells are cleared
						// when 1d5 reaches their horizontal distance, so the edges come out
						// ragged.
						if ( Math.Abs( centerX - x ) < 2 || Math.Abs( centerY - y ) < 2 )
						{
							bValidity = true;
						}
						else
						{
							if ( dmUtilities.RollDice( "1d5" ) >= Math.Abs( centerX - x ) )
							{
								bValidity = true;
							}
						}
						if ( bValidity )
						{
							tilesForTree.Remove( wt );
							tilesForBush.Remove( wt );
							tilesForRock.Remove( wt );
						}
					}
				}

				//build a line to each other points, clearing everything in between.
				foreach ( LocValue otherCenter in clearingCenters )
				{
					if ( otherCenter == center )
						continue;
					// Walks a float point toward the other centre one step at a time, clearing
					// each tile it crosses, so every pair of clearings gets linked by a path.
					Microsoft.Xna.Framework.Vector2 direction = (Microsoft.Xna.Framework.Vector2)( otherCenter - center );
					LocValue curVal = center;
					Microsoft.Xna.Framework.Vector2 fCurVal = (Microsoft.Xna.Framework.Vector2)( curVal );
					direction.Normalize();
					while ( curVal != otherCenter )
					{
						WorldTile curTile = GetTile( curVal );
						tilesForTree.Remove( curTile );
						tilesForBush.Remove( curTile );
						tilesForRock.Remove( curTile );
						direction = (Microsoft.Xna.Framework.Vector2)( otherCenter - fCurVal );
						direction.Normalize();
						fCurVal += direction;
						//it SHOULD move floating point enough to actually advance to the next node, but not always
						while ( (int)fCurVal.X == curVal.X && (int)fCurVal.Y == curVal.Y )
						{
							fCurVal += direction;
						}
						curVal = (LocValue)fCurVal;
					}
				}
			}


			for ( int i = 0; i < tilesForTree.Count; i++ )
			{
				AddTree( tilesForTree[i] );
			}
			for ( int i = 0; i < tilesForBush.Count; i++ )
			{
				SpawnActorProp( tilesForBush[i], "outdoor_bush" );
			}

			for ( int i = 0; i < tilesForRock.Count; i++ )
			{
				SpawnActorProp( tilesForRock[i], "outdoor_rock" );
			}


			PlaceEncountersInField();

			LightEverything( true );
			ApplyWallAndFloorVariants();	//make sure the to-be-added variants are applied.

			// let's get some orthographic things built!
			GenerateRenderTiles();
			CreateCymeroRenderDataForTiles();

		}

		// Generates a start location
		public override LocValue GetStartLocation( dmGateway stairwell )
		{
			return startLocation;
		}

		/// <summary>
		/// This returns the start location to send the player to if an ambush is rolled from the overworld.
		/// </summary>
		public override LocValue GetAmbushPlayerStart()
		{
			return ( new LocValue( 40, iWorldSizeY / 2 ) );
		}

		public override void WriteToBinaryFile( ref BinaryWriter w )
		{
			base.WriteToBinaryFile( ref w );
		}

		public override void ReadFromBinaryFile( ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion )
		{
			base.ReadFromBinaryFile( ref r, _theGame, SavedVersion );
		}

		/// <summary>
		/// This function places variants for walls and floors simulating a more varied tileset without generating a ton of tiles.
		/// </summary>
		public override void ApplyWallAndFloorVariants()
		{
			List<int> tileIDsForPathing = new List<int>();
			foreach ( WorldTile wt in worldTileData )
			{
				foreach ( dmActor a in wt.ContainedObjects() )
				{
					if ( a.ArchetypeName == "outdoor_tree_01" )
					{
						tileIDsForPathing.Add( wt.iTileID );
						a.iVerticalOffsetFromBottomOfSprite = dmUtilities.RollDice( "1d22-2" ) * -1;
						a.iHorizontalOffsetFromLeftOfTile = dmUtilities.RollDice( "1d32-16" );
					}
				}
				if ( wt.iTerrain == TerrainType.TT_WILDGRASS )
				{
					wt.iXVariance = GetOutdoorWildGrassTileVariance();
				}
			}

			// Tree tiles are converted to path terrain after the loop so the tile array is not
			// changed while it is being walked.
			foreach ( int id in tileIDsForPathing )
			{
				ChangeTileToArchetype( id, TerrainType.TT_PATH1, true );
			}

			AddPolymorphicActorArcToUpdate( "obstacle_barricade" );

			base.ApplyWallAndFloorVariants();
		}

		public override void PostLoadMapCleanup( dmGame theGame )
		{
			// Variants are reapplied before the base cleanup so the barricade update and the tree
			// offsets are in place when it runs.
			ApplyWallAndFloorVariants();
			base.PostLoadMapCleanup( theGame );
			GenerateRenderTiles();
		}

		public override void PlaceEncountersInField()
		{
			// Starts at 1, so the clearing at the western edge gets no encounter.
			for ( int i = 1; i < clearingCenters.Count; i++ )
			{
				WorldTile wt = GetTile( clearingCenters[i] );
				dmUtilities.PlaceEncounterInArea( dunData.strEncounterTable, wt, 2, 2, this );
			}
			base.PlaceEncountersInField();
		}

	}
}
