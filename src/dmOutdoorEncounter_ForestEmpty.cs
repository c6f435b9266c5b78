using Microsoft.Xna.Framework;	//required for input
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	/// <summary>
	/// Forest Area - an empty forest with clipped edges and nothing placed in it
	/// </summary>
	public class dmOutdoorEncounter_ForestEmpty : dmOutdoorEncounter_Forest
	{
		/// <summary>
		/// Replaces forest generation with plain grass and no props, gateway or encounters.
		/// </summary>
		public override void GenerateWorld( int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat )
		{
			DoBaseGenerateWorldFunctionsForDungeon( WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat );

			//setup the world size
			worldTileData = new WorldTile[iMaxTiles];

			for ( int i = 0; i < iMaxTiles; i++ )
			{
				int thisX = i % iWorldSizeX;
				// Divides by iWorldSizeY, which matches the row width only because the forest is
				// square at 60 by 60.
				int thisY = i / iWorldSizeY;
				worldTileData[i] = theGame.CreateTileFromArchetype( genData.terrainTileTypes[(int)TerrainType.TT_WILDGRASS] );
				worldTileData[i].iTileID = i;
				worldTileData[i].Location.X = thisX;
				worldTileData[i].Location.Y = thisY;
				worldTileData[i].bExplored = true;	//required so the CYMERO is rendered properly
				worldTileData[i].bHasHeroLOS = true;	//required so the CYMERO is rendered properly
				worldTileData[i].bIsLit = true;	//required so the CYMERO is rendered properly
				worldTileData[i].fBrightness = 1.0f;
				worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
				// The outer three tiles on each side are clipped, leaving columns and rows 3 to 56
				// playable.
				if ( thisX < 3 || thisX > ( iWorldSizeX - 4 ) || thisY < 3 || thisY > ( iWorldSizeY - 4 ) )
				{
					worldTileData[i].bClipped = true;
				}
			}

			// Fixed start inside the unclipped area.
			startLocation = new LocValue( 50, 50 );

			LightEverything( true );
			ApplyWallAndFloorVariants();	//make sure the to-be-added variants are applied.

			// let's get some orthographic things built!
			GenerateRenderTiles();
			CreateCymeroRenderDataForTiles();
		}

	}
}
