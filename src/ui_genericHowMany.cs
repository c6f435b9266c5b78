/*
 * Runs a modal "how many?" picker for handing part of one item archetype's stack from a hero to
 * another actor. InitDialog snapshots the hero's count of that archetype. IncreaseGiveCount and
 * DecreaseGiveCount then move one unit at a time between the kept count and the give count, so
 * within this class the two always add up to the starting count. Draw renders both numbers each
 * frame and re-registers mouse frames wired to the GenericHowManyUI callbacks, while HandleInput
 * maps keyboard actions to the same steps. CommitItemExchange writes the kept count back and
 * notifies both actors; CancelItemExchange only closes the dialog modes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Steamworks;

namespace DungeonMans
{
public class ui_genericHowMany
{
	dmGame theGame;

	wg2DRenderer theRenderer;
	dmUIMouseFrameManager theUIFrames;
	
	dmHero giver;
	dmActor taker;

	dmSprite tradeItemSprite;

	dmSprite  swordSprite;

	/// <summary>
	/// Vertical pixel offset added to the left arrow's y while drawing. It is set to 16 on a
	/// successful step and reduced by one on each Draw, so the arrow drops and settles back over 16
	/// draws.
	/// </summary>
	int iLeftBounce;
	int iRightBounce;
	
	int iStartingItemInHeroInventory;
	/// <summary>
	/// How many units the hero keeps if the exchange is committed; CommitItemExchange writes this
	/// value back.
	/// </summary>
	int iCurrentItemInHeroInventory;
	int iGiveAmount;

	dmItem arcItem;
	/// <summary>
	/// Cap on iGiveAmount. Zero or less means no cap, because IncreaseGiveCount applies the cap
	/// only when it is positive.
	/// </summary>
	public int iMaximumGiveable; 
	
	public ui_genericHowMany()
	{
		theGame = dmUtilities.theGame;
	}
	
	/// <summary>
	/// iMaximumGiveable is not reset here, so a value left from an earlier
	/// exchange carries into the next one unless set elsewhere.
	/// </summary>
	public void InitDialog( dmHero _giver, dmActor _taker, string strItemArchetype  )
	{
		theGame 		= dmUtilities.theGame;
		theRenderer 	= theGame.theRenderer;
		theUIFrames 	= theGame.theUIFrames;
		giver 			= _giver;
		taker 			= _taker;
		swordSprite 	= theGame.theRenderer.GetSpriteByName( "ui_sword" );
		// arcItem must be non-null. Its sprite is read on the next line, and Draw and
		// CommitItemExchange use its name and archetype.
		arcItem 		= giver.GetItemInInventoryOfThisArchetype( strItemArchetype );
		tradeItemSprite = arcItem.sprite;
		
		iStartingItemInHeroInventory = giver.GetItemQuantity(strItemArchetype);
		iCurrentItemInHeroInventory  = iStartingItemInHeroInventory;
		iGiveAmount                  = 0;
	}

	public bool IncreaseGiveCount()
	{
		// Refuses once nothing is left to give. Returning false makes HandleInput play the back
		// sound instead of bouncing the arrow.
		if( iCurrentItemInHeroInventory == 0 )
			return false;
		
		// Both ifs must hold to refuse. With iMaximumGiveable 3 and iGiveAmount 3 the step is
		// refused; with iMaximumGiveable 0 the cap is ignored and only the inventory count limits
		// it.
		if( iGiveAmount == iMaximumGiveable )
		if( iMaximumGiveable > 0 )
			return false;
		
		iCurrentItemInHeroInventory--;
		iGiveAmount++;
		
		return true;
	}
	
	public bool DecreaseGiveCount()
	{
		// Floors the give count at zero, mirroring the inventory check in IncreaseGiveCount.
		if( iGiveAmount == 0 )
			return false;
		
		iCurrentItemInHeroInventory++;
		iGiveAmount--;
		
		return true;
	}
	public void Draw()
	{
		theRenderer.BeginSpriteBatch();
		
		theRenderer.bForceDropShadows = true;
		theRenderer.DrawParchmentBox( 440,164,16,7);
		
		theRenderer.SetActiveFont( theRenderer.fontNyala24	);

		// draw icon for trade element and dude
		theRenderer.DrawSpriteToScreenCoordinates( tradeItemSprite, 456,172, 64,64, true );
		// The taker's sprite is drawn at its own width and height, unlike the item icon, which is
		// fixed at 64 by 64.
		theRenderer.DrawSpriteToScreenCoordinates( taker.sprite, 856,172, taker.sprite.Width, taker.sprite.Height, true);
		
		theRenderer.DrawStringCentered( "How many will you give to " + taker.Name + "?" , new Vector2( 700, 209), Color.White, -1);
		theRenderer.DrawStringCentered( arcItem.GetName() , new Vector2( 700, 169), Color.White, -1);
		
		// draw eligible to give
		theRenderer.SetActiveFont( theRenderer.fontNyala48  );
		
		theRenderer.DrawLine(440,255,950,255, 2, Color.White );
		theRenderer.DrawString( iCurrentItemInHeroInventory.ToString(), new Vector2(476,290), Color.White );
		
		theRenderer.DrawString( "<-", new Vector2(576,290+iLeftBounce), Color.White);
		// Frames are added again on every Draw. RemoveIfFalse ties each one to GameInGiveUIMode,
		// so ui_mouseFrame.Update deactivates it once give mode is off.
		ui_mouseFrame buttonIncrease_subtract =  theUIFrames.AddFrame( 576,280,64,64,2,"giveui_subtract" ); // id brilliantly recycled
		buttonIncrease_subtract.RemoveIfFalse = dmUICallbacks.GameInGiveUIMode;
		buttonIncrease_subtract.funcOnClick = dmUICallbacks.GenericHowManyUI_Subtract;
		
		theRenderer.DrawString( "->", new Vector2(776,290+iRightBounce), Color.White );	
		ui_mouseFrame buttonIncrease_add =  theUIFrames.AddFrame( 776,280,64,64,2,"giveui_add" ); // id brilliantly recycled
		buttonIncrease_add.RemoveIfFalse = dmUICallbacks.GameInGiveUIMode;
		buttonIncrease_add.funcOnClick = dmUICallbacks.GenericHowManyUI_Add;
		
		// Bounce decay runs inside Draw, so the animation speed follows the draw rate.
		if( iLeftBounce > 0)
			iLeftBounce--;
		
		if( iRightBounce > 0)
			iRightBounce--;
		
		theRenderer.DrawString( iGiveAmount.ToString(), new Vector2(876,290), Color.White );
		
		// cancel button
		theRenderer.SetActiveFont( theRenderer.fontNyala18);
		theRenderer.DrawString("X", new Vector2(920, 168), Color.White );
		ui_mouseFrame buttonCancel =  theUIFrames.AddFrame(920,168, 32, 32, 2, "giveui_cancel" ); // id brilliantly recycled
		buttonCancel.RemoveIfFalse = dmUICallbacks.GameInGiveUIMode; 
		buttonCancel.funcOnClick = dmUICallbacks.GenericHowManyUI_Cancel;
		
		//confirm/ok
		theRenderer.DrawStringCentered("Ok!" ,new Vector2(690,350), Color.White );
		ui_mouseFrame buttonConfirm =  theUIFrames.AddFrame( 680,350,24,20,2,"giveui_confirm" ); // id brilliantly recycled
		buttonConfirm.RemoveIfFalse = dmUICallbacks.GameInGiveUIMode;
		buttonConfirm.funcOnClick = dmUICallbacks.GenericHowManyUI_Confirm;
		
		theRenderer.EndSpriteBatch();
	}
	
	public void CommitItemExchange()
	{
		// The kept count is written to theGame.dungeonMans by archetype name. The dialog modes are
		// then turned off, and both actors are told about iGiveAmount.
		theGame.dungeonMans.SetItemQuantity(arcItem.ArchetypeName, iCurrentItemInHeroInventory );

		theGame.TurnOffAllDialogModes();
		dmAudio.PlayFX("ui_confirm");

		giver.UI_FinishGivingItemsTo( taker, arcItem.ArchetypeName, iGiveAmount );
		taker.UI_ReceiveItemsFrom( giver, arcItem.ArchetypeName, iGiveAmount  );
		
		// After this, Draw and another commit need a fresh InitDialog, since both dereference
		// arcItem.
		arcItem = null;
	}
	
	public void CancelItemExchange()
	{
		arcItem = null;
		theGame.TurnOffAllDialogModes();
	}

	public void HandleInput()
	{
		List<ActionButton> acts = theGame.theInput.ExecutedActions;

	 	// Only one action is handled per call, checked in the order Right, Left, Enter, Close.
	 	if ( acts.Contains( ActionButton.Right) )	
		{
			if( IncreaseGiveCount() )	
			{
				dmAudio.PlayUIFX("ui_increase_02");
				iRightBounce = 16;
			}
			else
				dmAudio.PlayUIFX("ui_back_02");
		}
		else if( acts.Contains( ActionButton.Left) )	
		{
			if( DecreaseGiveCount() )		{
				dmAudio.PlayUIFX("ui_decrease_02");
				iLeftBounce = 16;
			}
			else
				dmAudio.PlayUIFX("ui_back_02");
		}
		else if( acts.Contains( ActionButton.Enter) )	
			CommitItemExchange();
		else if( acts.Contains( ActionButton.Close) )	
			CancelItemExchange();
		
	}
}                
}
