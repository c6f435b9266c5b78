/*
 * Drives a menu that turns stored mysterious items of ranks 1 to 5 into identified loot.
 * OpenDialog loads the five rank icons once and resets the selection. HandleInput moves a
 * zero-based selection, skipping ranks whose count in dmGazetteer.museumIdentifiedItemsCount is
 * zero. On confirm it calls StartIdentifyItemOfZeroBasedRank, which spends one stored item, builds
 * an identified item from a master table and tosses it onto a tile near the hero. Drawing is
 * handed to the renderer, which receives the whole dialog.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	public class ui_identifyMysteriousItemsDialog
	{
		public float fIdentifyTimer = 0;
		public bool bActive = false;
		public int iSelectedItemRank = 0;

		public dmSprite[] itemIcons;

		public void OpenDialog()
		{
			dmGame theGame = dmUtilities.theGame;
			// Icons load only on the first open. Their names end in 01 to 05 for ranks 1 to 5.
			if( itemIcons ==null )
			{
				itemIcons = new dmSprite[ 5 ];
				for( int t = 0; t < 5; t++ )
				{
					itemIcons[t] = theGame.theRenderer.GetSpriteByName( "academy_item_mysterious_item_0"+(t+1).ToString());
				}
			}

			iSelectedItemRank = 0;
			bActive = true;
			// CloseDialog does not clear this flag; only the Close input path in HandleInput does.
			theGame.bMuseumItemMode = true;
		}
		
		public void CloseDialog()
		{
			bActive = false;
		}
		
		public void Draw()
		{
			dmUtilities.theGame.theRenderer.Museum_DrawRevealItemsMenu(this);
		}
		
		public bool HasItemsOfRank( int iRank )
		{
			// iRank is one-based here, so rank 1 reads index 0; callers pass iSelectedItemRank +
			// 1.
			return dmGazetteer.museumIdentifiedItemsCount[ iRank-1 ] > 0;
		}
		
		public int GetMuseumItemCount( int iRank )
		{
			return dmGazetteer.museumIdentifiedItemsCount[ iRank-1 ]; 
		}
		
		public void HandleInput ()
		{
			dmGame theGame = dmUtilities.theGame;
			dmInput theInput = theGame.theInput;
			
			int iOldValue = iSelectedItemRank;
			if( theInput.ExecutedActions.Contains( ActionButton.Right) || theInput.ExecutedActions.Contains( ActionButton.GamepadTargetRight) )
				iSelectedItemRank++;
			else if( theInput.ExecutedActions.Contains( ActionButton.Left) || theInput.ExecutedActions.Contains( ActionButton.GamepadTargetLeft)  )
				iSelectedItemRank--;
			
			// Clamping happens before the search. Pressing past either end therefore leaves the
			// value unchanged and skips the search below.
			if( iSelectedItemRank < 0)
				iSelectedItemRank = 0;
			else if( iSelectedItemRank > 4)
				iSelectedItemRank = 4;
			
			if( iOldValue != iSelectedItemRank )
			{
				int iDelta = iSelectedItemRank - iOldValue;
				int iTries = 0;
				// Steps further in the pressed direction, wrapping around. Example: from 1, Left
				// gives 0; if rank 1 is empty, 0 - 1 becomes 4, and 4 % 5 stays 4. Going right
				// from an empty 4 gives 5 % 5 = 0.
				while( HasItemsOfRank( iSelectedItemRank+1 )==false && iTries < 4 )
				{
					iTries++;
					iSelectedItemRank+= iDelta;
					if( iSelectedItemRank < 0 )
						iSelectedItemRank = 4;
					
					iSelectedItemRank %= 5;				
				}
				
				// After four steps the previous selection is restored and no sound plays.
				if( iTries == 4)
				{
					iSelectedItemRank = iOldValue;
				}
				else
				{
				dmAudio.PlayUIFX("ui_increase_01");
				}
			}
			
			if( theInput.ExecutedActions.Contains( ActionButton.Enter) || theInput.ExecutedActions.Contains( ActionButton.Select)  )
			{
				if( HasItemsOfRank( iSelectedItemRank + 1 ) )
				{
					StartIdentifyItemOfZeroBasedRank( iSelectedItemRank );
				}
				else
				{
					dmAudio.PlayUIFX("ui_failure");
				}
			}
			else if( theInput.ExecutedActions.Contains( ActionButton.Close) )
			{
				CloseDialog();
				theGame.bMuseumItemMode = false;
			}
		}
		
		public void StartIdentifyItemOfZeroBasedRank( int iRank )
		{
			dmGame theGame = dmUtilities.theGame;
			// The index is zero-based here, and one stored item is spent before the treasure is
			// created.
			dmGazetteer.museumIdentifiedItemsCount[ iRank ]--;
			
			// create an item of that rank
			dmItem theTreasure = CreateTreasureBasedOnRank( iRank );
		
			LocValue location = theGame.dungeonMans.Location;
			WorldTile foundTile = dmUtilities.GetSuitableNearbyTileForLootToss( location );
			
			dmUtilities.TossLoot( location, foundTile.Location, theTreasure, false );
		}
		
		public dmItem CreateTreasureBasedOnRank( int iRank )
		{
			// The table rank is one-based, so zero-based rank 2 asks the table for rank 3. Items
			// come out already identified.
			dmItem toReturn = dmUtilities.GenerateItemFromMasterTable( 
				"generic_mysterious_item_id_table", iRank + 1, null, null, null, (object)dmUtilities.theGame.theCurrentLevel as dmDungeonLevel, null );
			
			toReturn.bIsIdentified = true;
			
			return toReturn;
		}
	}
}
